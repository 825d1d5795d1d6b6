/*
 * Disposable set of top-level collections that can open or close all members together. Members can
 * be found by usage page, or by report type and usage.
 */
using System;
using System.Collections.Generic;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    public interface ITopLevelCollectionCollection : IEnumerable<ITopLevelCollection>, IDisposable
    {
        void OpenAll();
        void CloseAll();
        bool Contains(UsagePage usagePage);
        ITopLevelCollection GetFirst(UsagePage usagePage);
        ITopLevelCollection TryGetFirst(UsagePage usagePage);
        IEnumerable<ITopLevelCollection> WithUsage(ReportType reportType, Usage usage);
    }
}
