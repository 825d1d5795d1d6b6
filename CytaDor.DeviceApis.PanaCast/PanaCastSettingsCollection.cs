/*
 * Read-only, enumerable set of device settings with lookup by ID. It keeps the list it was given
 * without copying it.
 */
using System.Collections;
using System.Collections.Generic;

namespace CytaDor.DeviceApis.PanaCast
{
    public class PanaCastSettingsCollection : IEnumerable<PanaCastSetting>
    {
        private readonly IReadOnlyList<PanaCastSetting> settings;

        public PanaCastSettingsCollection(IReadOnlyList<PanaCastSetting> settings)
        {
            this.settings = settings;
        }

        public PanaCastSetting GetSetting(string id)
        {
            foreach (var setting in settings)
            {
                // Linear scan comparing IDs case-insensitively under the current culture. The
                // first match wins, and an ID that is missing or null returns null rather than
                // throwing.
                if (string.Equals(setting.Id, id, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    return setting;
                }
            }

            return null;
        }

        public IEnumerator<PanaCastSetting> GetEnumerator()
        {
            return settings.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
