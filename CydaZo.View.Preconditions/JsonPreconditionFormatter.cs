/*
 * Serializes a precondition view to indented JSON with camelCase names, so the view's ExitCodes
 * property is written as exitCodes.
 */
using System.Text.Json;

namespace CydaZo.View.Preconditions
{
    internal class JsonPreconditionFormatter : IPreconditionFormatter
    {
        /// <summary>
        /// A single options instance shared by every call.
        /// </summary>
        private static readonly JsonSerializerOptions serializeOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true
        }; 

        public string Format(PreconditionStatusView statusView)
            => JsonSerializer.Serialize(statusView, serializeOptions);
    }
}
