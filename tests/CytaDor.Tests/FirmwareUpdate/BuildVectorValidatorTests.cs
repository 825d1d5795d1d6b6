/*
 * Tests BuildVectorValidator, built over FirmwareBuildVectorValidator and
 * FirmwareConstraintsService, against a simulated headset at 2.3.0 with product ids 0x24C0 and
 * 0x24C1. ValidateAsync writes the constraints XML into the support folder, opens the headset and
 * validates a package made by FirmwareUpdateTestSupport. A pass returns normally and a refusal
 * throws. The tests cover a package for other product ids and downgrades just above and below the
 * minimum version.
 */
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Constraints;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using static CytaDor.Tests.FirmwareUpdate.FirmwareUpdateTestSupport;

namespace CytaDor.Tests.FirmwareUpdate
{
    /// <summary>
    /// 044's build vector validation as 008 runs it before an update, with the FwVersionConstraints
    /// file that 008 takes from its -c option.
    /// </summary>
    [Collection("Headset simulator")]
    public class BuildVectorValidatorTests
    {
        /// <summary>
        /// The headset (hardware 1, configuration 1, as the simulator reports) may go back to
        /// 2.2.0 at the lowest.
        /// </summary>
        private static readonly string Constraints = $@"<?xml version=""1.0"" encoding=""utf-8""?>
<FirmwareVersionConstraints>
  <device usbProductId=""{NormalPid:X4}"">
    <constraint hw_id=""1"" cfg_id=""1"">
      <minFwVersion>2.2.0</minFwVersion>
      <maxFwVersion>9.9.9</maxFwVersion>
    </constraint>
  </device>
</FirmwareVersionConstraints>";

        /// <summary>
        /// Supplies only the path of the constraints file, which is the one setting the constraints
        /// service receives here.
        /// </summary>
        private sealed class ConstraintsFile : IFirmwareConstraintsConfiguration
        {
            public ConstraintsFile(string path) => FwVersionConstraintsXmlFilename = path;

            public string FwVersionConstraintsXmlFilename { get; }
        }

        private static async Task ValidateAsync(FirmwareUpdateTestSupport support, string package)
        {
            // The constraints file is rewritten on every call under the same name, overwriting any
            // earlier copy.
            var validator = new BuildVectorValidator(NullLogger.Instance, new FirmwareBuildVectorValidator(NullLogger.Instance),
                new FirmwareConstraintsService(NullLogger.Instance, new ConstraintsFile(support.WriteFile("FwVersionConstraints.xml", Constraints))));
            using (var services = CreateServices())
            using (var device = await OpenHeadsetAsync(services))
            {
                await validator.ValidateBuildVectorFileAsync(package, device, BuildVectorConfiguration.Empty());
            }
        }

        [Fact]
        public async Task Refuses_a_package_for_other_products()
        {
            using (var support = new FirmwareUpdateTestSupport())
            {
                // 0x24D0 and 0x24D1 match neither of the headset's ids, so validation throws with
                // TargetMismatch as the missing precondition.
                var refusal = await Assert.ThrowsAsync<PreconditionNotSatisfiedException>(
                    () => ValidateAsync(support, support.MakePackage("2.4.0", 0x24D0, 0x24D1)));

                Assert.Equal(PreconditionStatusCode.TargetMismatch, refusal.MissingPrecondition);
            }
        }

        /// <summary>
        /// The headset is at 2.3.0 and the minimum is 2.2.0. 2.1.0 falls below the minimum and
        /// throws DowngradeNotAllowedException. 2.2.5 is still a downgrade, but it is within range,
        /// so it passes.
        /// </summary>
        [Theory]
        [InlineData("2.1.0", false)]
        [InlineData("2.2.5", true)]
        public async Task Allows_a_downgrade_only_within_the_constraints(string version, bool allowed)
        {
            using (var support = new FirmwareUpdateTestSupport())
            {
                var package = support.MakePackage(version);

                if (allowed)
                {
                    // A passing validation shows only as the absence of any exception.
                    await ValidateAsync(support, package);
                }
                else
                {
                    await Assert.ThrowsAsync<DowngradeNotAllowedException>(() => ValidateAsync(support, package));
                }
            }
        }
    }
}
