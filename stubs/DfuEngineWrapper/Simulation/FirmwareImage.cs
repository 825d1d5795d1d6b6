// Shared by the vendor wrapper stand-ins (stubs/SitelHidFwuWrapper, stubs/MxUvcFwuWrapper): which
// firmware version the simulated device runs after an image is written to it. As the headset
// simulator does for a file sent over the GN protocol, the version is the text after "version"
// and '=', ':', '"' or spaces in the image, made of digits and dots.
using System.Text;

namespace HeadsetSimulation
{
    internal static class FirmwareImage
    {
        /// <returns>The version the image names, or null when it names none.</returns>
        public static string FindVersion(byte[] image)
        {
            var text = Encoding.ASCII.GetString(image);
            for (var i = text.IndexOf("version", System.StringComparison.OrdinalIgnoreCase);
                 i >= 0;
                 i = text.IndexOf("version", i + 1, System.StringComparison.OrdinalIgnoreCase))
            {
                var j = i + 7;
                var separators = 0;
                while (j < text.Length && separators < 4 && "=:\"' ".IndexOf(text[j]) >= 0)
                {
                    j++;
                    separators++;
                }

                if (separators == 0 || j >= text.Length || !char.IsDigit(text[j]))
                {
                    continue;
                }

                var version = new StringBuilder();
                while (j < text.Length && (char.IsDigit(text[j]) || text[j] == '.'))
                {
                    version.Append(text[j++]);
                }

                var found = version.ToString().TrimEnd('.');
                if (found.Contains("."))
                {
                    return found;
                }
            }

            return null;
        }
    }
}
