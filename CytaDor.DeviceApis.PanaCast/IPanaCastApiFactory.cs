/*
 * Creates device API instances and releases the resources they share when disposed.
 */
using System;

namespace CytaDor.DeviceApis.PanaCast
{
    public interface IPanaCastApiFactory : IDisposable
    {
        IPanaCastApi CreateApi();
    }
}
