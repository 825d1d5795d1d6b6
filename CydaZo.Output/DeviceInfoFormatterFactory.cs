/*
 * Maps an output format to one of the two formatter instances injected at construction. The same
 * instance comes back on every call, so callers share it. Any format other than Tabular or Json
 * throws InvalidOperationException.
 */
using System;

namespace CydaZo.Output
{
    public class DeviceInfoFormatterFactory : IDeviceInfoFormatterFactory
    {
        private readonly TabularDeviceInfoFormatter tabularFormatter;
        private readonly JsonDeviceInfoFormatter jsonFormatter;

        public DeviceInfoFormatterFactory(TabularDeviceInfoFormatter tabularFormatter, JsonDeviceInfoFormatter jsonFormatter)
        {
            this.tabularFormatter = tabularFormatter;
            this.jsonFormatter = jsonFormatter;
        }

        public IDeviceInfoFormatter Create(OutputFormat outputFormat)
        {
            switch (outputFormat)
            {
                case OutputFormat.Tabular:
                    return tabularFormatter;
                case OutputFormat.Json:
                    return jsonFormatter;
                default:
                    throw new InvalidOperationException($"Unknown output format: {outputFormat}");
            }
        }
    }
}
