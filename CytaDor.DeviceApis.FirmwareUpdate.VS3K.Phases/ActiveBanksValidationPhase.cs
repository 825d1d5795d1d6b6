/*
 * Reads the active firmware bank and the active UPT bank of the CoR and FoR devices one after
 * another through context.Updater. Each read is compared with a fixed expected number, and every
 * read value and match flag is written back into the context. ExecuteAsync owns the order and the
 * storage, while ValidateDeviceBankAsync does a single read, reports progress and returns a
 * BankValidationResult. A mismatch only sets a false flag and is reported; it does not throw, so
 * the phase ends with a summary either way. Both MAC addresses must already be set in the context.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.Phases
{
    using System.Threading.Tasks;

    /// <summary>
    /// Final phase that validates the active bank of both CoR and FoR devices after firmware update.
    /// Checks the active firmware and UPT banks against the expected bank numbers.
    /// </summary>
    public class ActiveBanksValidationPhase : IFirmwareUpdatePhase
    {
        /// <summary>
        /// Used as the phase title in every progress report this phase sends.
        /// </summary>
        private const string PhaseDescription = "Active Banks Validation";

        // Expected banks after firmware update
        private const byte ExpectedBankNumber = 1;
        /// <summary>
        /// Firmware banks are expected to read 1 and UPT banks to read 2; the comparison is an
        /// exact byte match.
        /// </summary>
        private const byte ExpectedUptBankNumber = 2;

        /// <summary>
        /// Selects which Updater read ValidateDeviceBankAsync makes and which label it prints.
        /// </summary>
        private enum BankType
        {
            Firmware,
            Upt
        }

        public async Task ExecuteAsync(FirmwareUpdateContext context, int currentPhase, int totalPhases)
        {
            // This is checked before any device read, so a missing MAC stops the phase without
            // touching the context's bank fields.
            if (!context.CorMac.HasValue || !context.ForMac.HasValue)
            {
                throw new System.InvalidOperationException("MAC addresses not available. Discovery phase must be completed first.");
            }

            // The four reads run one after another in a fixed order: CoR firmware, CoR UPT, FoR
            // firmware, FoR UPT. Nothing here catches exceptions, so one thrown by a read
            // propagates and the later fields are not written by this run.
            var corFirmwareValidation = await ValidateDeviceBankAsync(
                context: context,
                currentPhase: currentPhase,
                totalPhases: totalPhases,
                deviceMac: context.CorMac.Value,
                deviceName: "CoR",
                bankType: BankType.Firmware,
                expectedBankNumber: ExpectedBankNumber).ConfigureAwait(false);

            // Results are stored in the context, and the summary below reads them back from there.
            context.CorActiveBankNumber = corFirmwareValidation.ActiveBankNumber;
            context.IsCorFirmwareBankValid = corFirmwareValidation.IsValid;

            var corUptValidation = await ValidateDeviceBankAsync(
                context: context,
                currentPhase: currentPhase,
                totalPhases: totalPhases,
                deviceMac: context.CorMac.Value,
                deviceName: "CoR",
                bankType: BankType.Upt,
                expectedBankNumber: ExpectedUptBankNumber).ConfigureAwait(false);

            context.CorActiveUptBankNumber = corUptValidation.ActiveBankNumber;
            context.IsCorUptBankValid = corUptValidation.IsValid;

            var forFirmwareValidation = await ValidateDeviceBankAsync(
                context: context,
                currentPhase: currentPhase,
                totalPhases: totalPhases,
                deviceMac: context.ForMac.Value,
                deviceName: "FoR",
                bankType: BankType.Firmware,
                expectedBankNumber: ExpectedBankNumber).ConfigureAwait(false);

            context.ForActiveBankNumber = forFirmwareValidation.ActiveBankNumber;
            context.IsForFirmwareBankValid = forFirmwareValidation.IsValid;

            var forUptValidation = await ValidateDeviceBankAsync(
                context: context,
                currentPhase: currentPhase,
                totalPhases: totalPhases,
                deviceMac: context.ForMac.Value,
                deviceName: "FoR",
                bankType: BankType.Upt,
                expectedBankNumber: ExpectedUptBankNumber).ConfigureAwait(false);

            context.ForActiveUptBankNumber = forUptValidation.ActiveBankNumber;
            context.IsForUptBankValid = forUptValidation.IsValid;

            // Summary message
            var overallValidity = context.IsCorFirmwareBankValid && context.IsCorUptBankValid && context.IsForFirmwareBankValid && context.IsForUptBankValid
                ? "All banks validated"
                : "Active bank validation completed with mismatches";

            // Sends one line with all four actual and expected banks. The prefix says all banks
            // were validated only when all four flags are true.
            context.ReportProgress(
                currentPhase,
                totalPhases,
                PhaseDescription,
                $"{overallValidity} - CoR: FW bank {context.CorActiveBankNumber} (expected {ExpectedBankNumber}), UPT bank {context.CorActiveUptBankNumber} (expected {ExpectedUptBankNumber}); FoR: FW bank {context.ForActiveBankNumber} (expected {ExpectedBankNumber}), UPT bank {context.ForActiveUptBankNumber} (expected {ExpectedUptBankNumber})");
        }

        /// <summary>
        /// Performs one bank read for one device and returns the value together with whether it
        /// matched. A mismatch is not treated as an error here.
        /// </summary>
        private static async Task<BankValidationResult> ValidateDeviceBankAsync(
            FirmwareUpdateContext context,
            int currentPhase,
            int totalPhases,
            MacAddress deviceMac,
            string deviceName,
            BankType bankType,
            byte expectedBankNumber)
        {
            var bankTypeLabel = bankType == BankType.Firmware ? "firmware" : "UPT";
            context.ReportProgress(
                currentPhase,
                totalPhases,
                PhaseDescription,
                $"Reading active {bankTypeLabel} bank for {deviceName} device");

            // Only one of the two Updater calls runs, chosen by bankType, and its BankNumber
            // becomes the active bank.
            var actualBankNumber = bankType == BankType.Firmware
                ? (await context.Updater.GetFirmwareBankAsync(context.PortId, deviceMac).ConfigureAwait(false)).BankNumber
                : (await context.Updater.GetUptBankAsync(context.PortId, deviceMac).ConfigureAwait(false)).BankNumber;

            context.ReportProgress(
                currentPhase,
                totalPhases,
                PhaseDescription,
                $"{deviceName} active {bankTypeLabel} bank: {actualBankNumber}");

            // Example: a firmware read of 2 against the expected 1 gives false, reports a mismatch
            // line and returns (2, false).
            var isBankValid = actualBankNumber == expectedBankNumber;
            if (!isBankValid)
            {
                context.ReportProgress(
                    currentPhase,
                    totalPhases,
                    PhaseDescription,
                    $"{deviceName} {bankTypeLabel} bank mismatch. Active: {actualBankNumber}, Expected: {expectedBankNumber}");
            }
            else
            {
                context.ReportProgress(
                    currentPhase,
                    totalPhases,
                    PhaseDescription,
                    $"{deviceName} is correctly running on {bankTypeLabel} bank {expectedBankNumber}");
            }

            return new BankValidationResult(actualBankNumber, isBankValid);
        }

        /// <summary>
        /// Immutable pair of the read bank number and whether it matched, returned to ExecuteAsync.
        /// </summary>
        private sealed class BankValidationResult
        {
            public BankValidationResult(byte activeBankNumber, bool isValid)
            {
                ActiveBankNumber = activeBankNumber;
                IsValid = isValid;
            }

            public byte ActiveBankNumber { get; }

            public bool IsValid { get; }
        }
    }
}
