// Stand-in for the exceptions of the vendor's PanaCastAPI.dll (the PanaCast camera SDK).
using System;

namespace PanaCastAPI
{
    public class DeviceNotFoundManagedException : Exception
    {
        public DeviceNotFoundManagedException(string message) : base(message) { }
    }

    public class DeviceBusyManagedException : Exception
    {
        public DeviceBusyManagedException(string message) : base(message) { }
    }

    public class ImageFileNotFoundManagedException : Exception
    {
        public ImageFileNotFoundManagedException(string message) : base(message) { }
    }

    public class InvalidImageFileManagedException : Exception
    {
        public InvalidImageFileManagedException(string message) : base(message) { }
    }
}
