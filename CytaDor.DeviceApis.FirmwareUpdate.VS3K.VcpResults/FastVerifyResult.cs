/*
 * Turns the text printed by a fast-verify-bank run into a result object. Parse splits the output
 * into trimmed, non-empty lines and looks first for a success line, then for a failure line. A
 * failure line yields a result with IsSuccess false and zeroed fields. A success line leads on to
 * reading the bank number, version, fingerprint and optional elapsed time. TryParse wraps Parse,
 * and ToString formats either outcome.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults
{
    /// <summary>
    /// Parsed result of Fast Verify bank command
    /// </summary>
    public class FastVerifyResult
    {
        /// <summary>
        /// On success this holds the number read from the output line, not expectedBankNumber; only
        /// the failure path copies expectedBankNumber.
        /// </summary>
        public byte BankNumber { get; set; }

        public FirmwareVersion Version { get; set; }

        public string DeviceFingerprint { get; set; }

        public TimeSpan TimeElapsed { get; set; }

        /// <summary>
        /// Defaults to true, so a result built directly, outside Parse, reads as successful until
        /// set otherwise.
        /// </summary>
        public bool IsSuccess { get; set; } = true;

        public string? ErrorMessage { get; set; }

        /// <summary>
        /// Parses the output from fastverifybank command
        /// </summary>
        /// <param name="output">Raw output from VcpSdkCmd</param>
        /// <param name="expectedBankNumber">The bank number that was verified</param>
        /// <returns>FastVerifyResult with parsed data</returns>
        /// <exception cref="ArgumentException">Thrown when output cannot be parsed</exception>
        public static FastVerifyResult Parse(string output, byte expectedBankNumber)
        {
            if (string.IsNullOrWhiteSpace(output))
            {
                throw new ArgumentException("Output cannot be null or whitespace", nameof(output));
            }

            // Splitting on '\n' alone leaves '\r' on lines from CRLF output; Trim removes it and
            // blank lines are dropped, so the StartsWith checks below see clean text.
            var lines = output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                              .Select(l => l.Trim())
                              .ToList();

            // Find the success/failure line: "Fast Verify bank 1 succeeded"
            var successLine = lines.FirstOrDefault(l =>
                l.StartsWith("Fast Verify bank", StringComparison.OrdinalIgnoreCase) &&
                l.IndexOf("succeeded", StringComparison.OrdinalIgnoreCase) >= 0);

            // The success line is searched first, so if the output holds both a succeeded and a
            // failed line, the success path wins.
            if (successLine == null)
            {
                // Check for failure
                var failureLine = lines.FirstOrDefault(l =>
                    l.StartsWith("Fast Verify bank", StringComparison.OrdinalIgnoreCase) &&
                    l.IndexOf("failed", StringComparison.OrdinalIgnoreCase) >= 0);

                if (failureLine != null)
                {
                    return new FastVerifyResult
                    {
                        BankNumber = expectedBankNumber,
                        Version = new FirmwareVersion { ProductNumber = 0, Major = 0, Minor = 0, Patch = 0 },
                        DeviceFingerprint = string.Empty,
                        TimeElapsed = TimeSpan.Zero,
                        IsSuccess = false,
                        ErrorMessage = failureLine
                    };
                }

                throw new ArgumentException("Could not find Fast Verify success or failure line in output");
            }

            // Parse bank number from success line
            var bankNumberMatch = Regex.Match(successLine, @"bank\s+(\d+)", RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1));
            if (!bankNumberMatch.Success)
            {
                throw new ArgumentException("Could not parse bank number from success line");
            }
            // The group holds digits only, but a value above 255, such as bank 300, makes
            // byte.Parse throw OverflowException rather than ArgumentException.
            byte parsedBankNumber = byte.Parse(bankNumberMatch.Groups[1].Value);

            // Parse version line: "Device is: VS3K 13.5.1 [AED5A598F379E172]"
            var versionLine = lines.FirstOrDefault(l =>
                l.IndexOf("VS3K", StringComparison.OrdinalIgnoreCase) >= 0 &&
                l.Contains("["));

            // The first line containing both VS3K and a bracket is taken; the version and the
            // fingerprint are both read from that one line.
            if (versionLine == null)
            {
                throw new ArgumentException("Could not find version line in output");
            }

            // Parse version: "VS3K 13.5.1"
            var versionMatch = Regex.Match(versionLine, @"VS3K\s+([\d.]+)", RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1));
            if (!versionMatch.Success)
            {
                throw new ArgumentException("Could not parse firmware version from version line");
            }
            var versionString = versionMatch.Groups[1].Value;
            var firmwareVersion = FirmwareVersion.Parse(versionString, productNumber: 13);

            // Parse device fingerprint: extract value between brackets [...]
            var fingerprintMatch = Regex.Match(versionLine, @"\[([0-9A-Fa-f]+)\]", RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1));
            if (!fingerprintMatch.Success)
            {
                throw new ArgumentException("Could not parse device fingerprint from version line");
            }
            // Upper-casing makes the stored fingerprint independent of the case the tool printed.
            string fingerprint = fingerprintMatch.Groups[1].Value.ToUpperInvariant();

            // Parse time elapsed: "Time elapsed: 0.0105855 seconds"
            var timeElapsedLine = lines.FirstOrDefault(l =>
                l.StartsWith("Time elapsed:", StringComparison.OrdinalIgnoreCase));

            // Elapsed time is optional: a missing line, an unmatched pattern or an unparsable
            // number all leave TimeSpan.Zero instead of failing.
            TimeSpan elapsed = TimeSpan.Zero;
            if (timeElapsedLine != null)
            {
                // Extract number before "seconds"
                var timeMatch = Regex.Match(timeElapsedLine, @"([\d.]+)\s+seconds?", RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1));
                if (timeMatch.Success)
                {
                    if (double.TryParse(timeMatch.Groups[1].Value, out double seconds))
                    {
                        elapsed = TimeSpan.FromSeconds(seconds);
                    }
                }
            }

            return new FastVerifyResult
            {
                BankNumber = parsedBankNumber,
                Version = firmwareVersion,
                DeviceFingerprint = fingerprint,
                TimeElapsed = elapsed,
                IsSuccess = true
            };
        }

        /// <summary>
        /// Tries to parse the output from fastverifybank command
        /// </summary>
        /// <param name="output">Raw output from VcpSdkCmd</param>
        /// <param name="expectedBankNumber">The bank number that was verified</param>
        /// <param name="result">FastVerifyResult if parsing succeeds</param>
        /// <returns>True if parsing succeeded, False otherwise</returns>
        public static bool TryParse(string output, byte expectedBankNumber, out FastVerifyResult? result)
        {
            // Every exception is caught, including OverflowException from the bank number and
            // RegexMatchTimeoutException from the one-second regex limits, so callers only see
            // false with a null result.
            try
            {
                result = Parse(output, expectedBankNumber);
                return true;
            }
            catch
            {
                result = null;
                return false;
            }
        }

        public override string ToString()
        {
            if (!IsSuccess)
            {
                return $"Fast Verify failed for bank {BankNumber}: {ErrorMessage}";
            }
            // TotalSeconds:F3 rounds to three decimals, so 0.0105855 s shows as 0.011s.
            return $"Bank {BankNumber}: Version {Version}, Fingerprint [{DeviceFingerprint}], Time: {TimeElapsed.TotalSeconds:F3}s";
        }
    }
}
