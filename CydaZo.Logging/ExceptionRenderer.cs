/*
 * Formats a log event's exception chain from the outermost exception inward. Each exception adds a
 * new line, "TypeName: message" and its stack trace, plus a dashed separator when an inner
 * exception follows.
 */
using System;
using System.Text;
using NLog;
using NLog.Common;
using NLog.Config;
using NLog.LayoutRenderers;

namespace CydaZo.Logging
{
    /// <summary>
    /// Referenced in layouts as ${cytador-exception}; found once NLogSetup registers this assembly.
    /// </summary>
    [LayoutRenderer("cytador-exception")]
    [ThreadAgnostic]
    public class ExceptionRenderer : LayoutRenderer
    {
        /// <summary>
        /// At most five exceptions of the chain are printed. The fifth one still ends with the
        /// separator when it has an inner exception.
        /// </summary>
        private const int MaxDepth = 5;

        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            // Events without an exception add nothing to the line.
            if (logEvent.Exception == null)
            {
                return;
            }

            Flatten(builder, logEvent.Exception);
        }

        private static void Flatten(StringBuilder builder, Exception exception)
        {
            var depth = 0;
            while (exception != null && depth < MaxDepth)
            {
                PrintException(builder, exception);
                exception = exception.InnerException;
                depth++;
            }
        }

        private static void PrintException(StringBuilder builder, Exception ex)
        {
            builder.AppendLine();
            builder.AppendLine($"{ex.GetType().Name}: {ex.Message}");
            builder.Append(ex.StackTrace);
            if (ex.InnerException != null)
            {
                builder.AppendLine();
                builder.Append("--------");
            }
        }
    }
}
