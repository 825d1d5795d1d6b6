/*
 * Converts a JSON list of device configurations into a DeviceInfo XML file in a temp folder, and
 * later deletes that file. ConvertJsonConfigurationToXml stores the written path in xmlFullPath,
 * and Cleanup depends on that field. Cleanup therefore has to run on the same instance after a
 * conversion; before one, it does nothing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using DeviceInfoXmlFormatter;

namespace CydaZo.Commands
{
    internal class JsonFirmwareUpdateInfoConverter : IJsonFirmwareUpdateInfoConverter
    {
        private string xmlFullPath;

        /// <summary>
        /// The extension check ignores case, so DEVICES.JSON also counts as JSON.
        /// </summary>
        public bool IsJsonConfiguration(SaveDeviceFirmwareUpdateInfoCommandSettings settings) =>
            Path.GetExtension(settings.DeviceInfoFilename).ToLower() == ".json";

        public string ConvertJsonConfigurationToXml(SaveDeviceFirmwareUpdateInfoCommandSettings settings)
        {
            var configurations = GetWindowsConfigurationFromJson(settings.DeviceInfoFilename);

            // Sorting by name, then vendor, product and product type ids, fixes the XML order
            // whatever order the JSON used.
            var deviceXml = DeviceInfoXmlFormatter.DeviceInfoXmlFormatter.SerializeToXml(new FenlarioDeviceFirmwareUpdateInfo
            {
                Configurations = configurations
                    .OrderBy(c => c.Name)
                    .ThenBy(c => c.VendorId)
                    .ThenBy(c => c.ProductId)
                    .ThenBy(c => c.ProductTypeId)
                    .ToList()
            });

            // The XML goes to a FenlarioTempFiles folder under the temp path, named after the
            // input, e.g. devices.json becomes devices.xml there.
            xmlFullPath = GetTempFullPath(Path.ChangeExtension(settings.DeviceInfoFilename, ".xml"));
            var path = Path.GetDirectoryName(xmlFullPath);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            File.WriteAllText(xmlFullPath, deviceXml);
            return xmlFullPath;
        }

        public void Cleanup()
        {
            // Nothing is deleted unless this instance wrote a file that still exists, so a second
            // Cleanup call does no harm.
            if (string.IsNullOrEmpty(xmlFullPath) || !File.Exists(xmlFullPath))
            {
                return;
            }

            var directory = Path.GetDirectoryName(xmlFullPath);
            File.Delete(xmlFullPath);

            // The temp folder is removed only when the deleted file was its last entry; any other
            // files in it stay.
            if (!Directory.EnumerateFiles(directory).Any())
            {
                Directory.Delete(directory);
            }
        }

        /// <summary>
        /// The JSON root is read as a list. Only entries with a non-empty
        /// MinimumFirmwareUpdaterAppVersionWindows reach the XML.
        /// </summary>
        private static IEnumerable<FirmwareUpdaterConfiguration> GetWindowsConfigurationFromJson(string filename) =>
            JsonSerializer.Deserialize<IReadOnlyList<FirmwareUpdaterConfiguration>>(File.ReadAllText(filename))
                .Where(c => !string.IsNullOrEmpty(c.MinimumFirmwareUpdaterAppVersionWindows));

        /// <summary>
        /// Only the input's file name is kept, so inputs with the same name in different folders
        /// map to the same temp file.
        /// </summary>
        private static string GetTempFullPath(string filename) =>
            Path.Combine(Path.GetTempPath(), "FenlarioTempFiles", Path.ChangeExtension(Path.GetFileName(filename), ".xml"));
    }
}
