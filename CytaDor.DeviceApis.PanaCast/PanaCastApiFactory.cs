/*
 * Hands out wrappers that all share one reference-counted PanaCastAPI.PanaCast instance, guarded
 * by a static lock. Each wrapper gets its own UvcMutex handle. Disposing a wrapper lowers the
 * count, and the shared instance is disposed when the count reaches zero. Disposing the factory
 * disposes the instance at once, whatever the count, and resets the count.
 */
using System;
using PanaCastAPI;

namespace CytaDor.DeviceApis.PanaCast
{
    public class PanaCastApiFactory : IPanaCastApiFactory
    {
        private static readonly object instanceLock = new object();
        private static PanaCastAPI.PanaCast instance;

        /// <summary>
        /// Number of wrappers currently holding the shared instance; it is only changed under
        /// instanceLock.
        /// </summary>
        private static int apiReferences;

        public IPanaCastApi CreateApi()
        {
            var api = GetApi();
            var mutex = new UvcMutex();
            var apiWrapper = new PanaCastApiWrapper(api, mutex);
            apiWrapper.Disposed += (sender, e) =>
            {
                lock (instanceLock)
                {
                    // After the factory is disposed, or the instance is recreated, a wrapper built
                    // on an older instance no longer matches. Disposing it then leaves the current
                    // count untouched. ReleaseApi takes the same lock again, which works because
                    // Monitor locks are re-entrant.
                    if (ReferenceEquals(instance, api))
                    {
                        ReleaseApi(sender, e);
                    }
                }
            };

            return apiWrapper;
        }

        private PanaCastAPI.PanaCast GetApi()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new PanaCastAPI.PanaCast();
                }

                apiReferences++;
                return instance;
            }
        }

        private void ReleaseApi(object sender, EventArgs e)
        {
            lock (instanceLock)
            {
                apiReferences--;

                if (apiReferences == 0)
                {
                    instance.Dispose();
                    instance = null;
                }
            }
        }

        public void Dispose()
        {
            lock (instanceLock)
            {
                instance?.Dispose();
                instance = null;
                apiReferences = 0;
            }
        }
    }
}
