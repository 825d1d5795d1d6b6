/*
 * Sends each log entry to the Enterprise Library logger, writing an empty string in place of a
 * null entry.
 */
using Microsoft.Practices.EnterpriseLibrary.Logging;
using SoftphoneIntegrationPartInterface;

namespace GaldeviaOneXV3Integration
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]

    public class Log : ILogger
    {
        public void Write(string logItem)
        {
            Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(logItem ?? "");
        }
    }
}
