/*
 * Exception with a fixed message for failure to create the log file or its directory.
 */
using System;

namespace CydaZo.Logging
{
    public class LogFileCreationException : Exception
    {
        public LogFileCreationException() : base("Could not create log file or log directory")
        {
        }
    }
}
