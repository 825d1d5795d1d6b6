/*
 * Serializes devices as indented JSON with camelCase property names, such as "serialNumber". A
 * single device is wrapped in a one-element array, so the output is always a JSON array.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace CydaZo.Output
{
    public class JsonDeviceInfoFormatter : IDeviceInfoFormatter
    {
        private static readonly JsonSerializerOptions serializeOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true
        };

        public string Format(DeviceInfo device)
        {
            return Format(new [] {device});
        }   
        public string Format(IEnumerable<DeviceInfo> devices)
        {
            return JsonSerializer.Serialize(devices, serializeOptions);
        }
    }
}
