/*
 * Declares the SetupAPI, kernel32 and WinUSB entry points, structures and constants needed to find
 * a USB device interface, open it and move data over its pipes. The native APIs expect this order:
 * SetupDiGetClassDevs, SetupDiEnumDeviceInterfaces and SetupDiGetDeviceInterfaceDetail to get a
 * device path, then CreateFile with the overlapped flag, then WinUsb_Initialize on the raw handle.
 * Pipe queries and transfers follow, and the sequence ends with WinUsb_Free and
 * SetupDiDestroyDeviceInfoList. Every import sets SetLastError, so a false return is explained by
 * Marshal.GetLastWin32Error read right after the call.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.Native
{
    internal class NativeMethods
    {
        /// <summary>
        /// The caller must set cbSize before passing this structure to SetupDiEnumDeviceInterfaces.
        /// Sequential layout keeps the field order the native structure uses.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct SP_DEVICE_INTERFACE_DATA
        {
            public uint cbSize;
            public Guid InterfaceClassGuid;
            public uint Flags;
            public IntPtr Reserved;
        }

        /// <summary>
        /// Holds the device path inline as up to 260 UTF-16 characters. cbSize must hold the size
        /// of the native fixed header, not the size of this managed struct, or
        /// SetupDiGetDeviceInterfaceDetail rejects it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct SP_DEVICE_INTERFACE_DETAIL_DATA
        {
            public UInt32 cbSize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string DevicePath;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct SP_DEVINFO_DATA
        {
            public uint cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;
        }

        /// <summary>
        /// Ordinals 0 to 3 follow the native enumeration order, so PipeType values from
        /// WinUsb_QueryPipe map directly onto these members.
        /// </summary>
        internal enum USBD_PIPE_TYPE
        {
            Control,
            Isochronous,
            Bulk,
            Interrupt
        }

        /// <summary>
        /// Fields follow the USB standard device descriptor order, as read through
        /// WinUsb_GetDescriptor with USB_DEVICE_DESCRIPTOR_TYPE.
        /// </summary>
        internal struct USB_DEVICE_DESCRIPTOR
        {
            public byte bLength;
            public byte bDescriptorType;
            public ushort bcdUSB;
            public byte bDeviceClass;
            public byte bDeviceSubClass;
            public byte bDeviceProtocol;
            public byte bMaxPacketSize0;
            public ushort idVendor;
            public ushort idProduct;
            public ushort bcdDevice;
            public byte iManufacturer;
            public byte iProduct;
            public byte iSerialNumber;
            public byte bNumConfigurations;
        }

        /// <summary>
        /// Filled by WinUsb_QueryInterfaceSettings; bNumEndpoints is the number of pipe indexes to
        /// pass to WinUsb_QueryPipe.
        /// </summary>
        internal struct USB_INTERFACE_DESCRIPTOR
        {
            public byte bLength;
            public byte bDescriptorType;
            public byte bInterfaceNumber;
            public byte bAlternateSetting;
            public byte bNumEndpoints;
            public byte bInterfaceClass;
            public byte bInterfaceSubClass;
            public byte bInterfaceProtocol;
            public byte iInterface;
        }

        /// <summary>
        /// PipeId is the endpoint address later passed to the read, write, abort, flush, reset and
        /// policy calls.
        /// </summary>
        internal struct WINUSB_PIPE_INFORMATION
        {
            public USBD_PIPE_TYPE PipeType;
            public byte PipeId;
            public ushort MaximumPacketSize;
            public byte Interval;
        }

        /// <summary>
        /// With bWait true this blocks until the transfer bound to lpOverlapped finishes, then
        /// reports the bytes moved. A pending ReadPipe or WritePipe cannot return that count
        /// itself.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetOverlappedResult(
            IntPtr hFile,
            ref NativeOverlapped lpOverlapped,
            out int lpNumberOfBytesTransferred,
            bool bWait);

        /// <summary>
        /// The SafeFileHandle closes the device on disposal, and it must stay open for as long as
        /// the WinUSB interface handle made from it is in use.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern SafeFileHandle CreateFile(
                    string lpFileName,
                    uint dwDesiredAccess,
                    uint dwShareMode,
                    IntPtr lpSecurityAttributes,
                    uint dwCreationDisposition,
                    uint dwFlagsAndAttributes,
                    IntPtr hTemplateFile);

        /// <summary>
        /// With DIGCF_PRESENT and DIGCF_DEVICEINTERFACE this returns a set of present devices
        /// exposing the interface class; the set must be released with
        /// SetupDiDestroyDeviceInfoList.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr SetupDiGetClassDevs(
            ref Guid ClassGuid,
            IntPtr Enumerator,
            IntPtr hwndParent,
            uint Flags);

        /// <summary>
        /// MemberIndex counts up from zero, and a false return once it passes the last interface
        /// ends the enumeration.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool SetupDiEnumDeviceInterfaces(
            IntPtr DeviceInfoSet,
            IntPtr DeviceInfoData,
            ref Guid InterfaceClassGuid,
            uint MemberIndex,
            ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData);

        /// <summary>
        /// This overload accepts IntPtr.Zero and a size of zero, so the call only fills
        /// requiredSize.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool SetupDiGetDeviceInterfaceDetail(
            IntPtr deviceInfoSet,
            ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData,
            IntPtr deviceInterfaceDetailData,
            uint deviceInterfaceDetailDataSize,
            out uint requiredSize,
            IntPtr deviceInfoData);

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool SetupDiGetDeviceInterfaceDetail(
            IntPtr deviceInfoSet,
            ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData,
            ref SP_DEVICE_INTERFACE_DETAIL_DATA deviceInterfaceDetailData,
            uint deviceInterfaceDetailDataSize,
            out uint requiredSize,
            ref SP_DEVINFO_DATA deviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiDestroyDeviceInfoList(
            IntPtr DeviceInfoSet);

        /// <summary>
        /// Takes the raw handle from CreateFile, which must be opened with FILE_FLAG_OVERLAPPED,
        /// and returns the interface handle that every other WinUsb call takes.
        /// </summary>
        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_Initialize(
            IntPtr DeviceHandle,
            out IntPtr InterfaceHandle);

        /// <summary>
        /// Call this before the file handle from CreateFile is disposed.
        /// </summary>
        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_Free(
            IntPtr InterfaceHandle);

        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_QueryInterfaceSettings(
            IntPtr InterfaceHandle,
            byte AlternateSettingNumber,
            out USB_INTERFACE_DESCRIPTOR UsbAltInterfaceDescriptor);

        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_QueryPipe(
            IntPtr InterfaceHandle,
            byte AlternateSettingNumber,
            byte PipeIndex,
            out WINUSB_PIPE_INFORMATION PipeInformation);

        /// <summary>
        /// On an overlapped handle this may return false while the transfer is still pending; the
        /// transferred length then comes from GetOverlappedResult.
        /// </summary>
        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_ReadPipe(
            IntPtr interfaceHandle,
            byte pipeId,
            byte[] buffer,
            int bufferLength,
            out int lengthTransferred,
            ref NativeOverlapped Overlapped);

        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_WritePipe(
            IntPtr interfaceHandle,
            byte pipeId,
            byte[] buffer,
            int bufferLength,
            out int lengthTransferred,
            ref NativeOverlapped Overlapped);

        /// <summary>
        /// Access, share, creation and flag values combined in CreateFile to open the device for
        /// overlapped reading and writing.
        /// </summary>
        internal const uint GENERIC_READ = 0x80000000;
        internal const uint GENERIC_WRITE = 0x40000000;

        internal const uint FILE_SHARE_READ = 0x0001;
        internal const uint FILE_SHARE_WRITE = 0x0002;

        internal const uint OPEN_EXISTING = 3;

        internal const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
        internal const uint FILE_FLAG_OVERLAPPED = 0x40000000;

        internal const uint DIGCF_PRESENT = 0x00000002;
        internal const uint DIGCF_DEVICEINTERFACE = 0x00000010;

        /// <summary>
        /// Policy type for WinUsb_SetPipePolicy, whose Value is the transfer timeout in
        /// milliseconds, with zero meaning no timeout.
        /// </summary>
        internal const uint PIPE_TRANSFER_TIMEOUT = 0x03;

        /// <summary>
        /// Value is passed by reference as a uint, so ValueLength must be 4.
        /// </summary>
        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_SetPipePolicy(
            IntPtr InterfaceHandle,
            byte PipeID,
            uint PolicyType,
            uint ValueLength,
            ref uint Value);

        /// <summary>
        /// Writes into an unmanaged buffer. LanguageID matters for string descriptors, and
        /// LengthTransferred tells how much of BufferLength was filled.
        /// </summary>
        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_GetDescriptor(
            IntPtr InterfaceHandle,
            byte DescriptorType,
            byte Index,
            ushort LanguageID,
            IntPtr Buffer,
            uint BufferLength,
            out uint LengthTransferred);

        [DllImport("winusb.dll", SetLastError = true)]
        public static extern bool WinUsb_AbortPipe(IntPtr interfaceHandle, byte PipeID);

        [DllImport("winusb.dll", SetLastError = true)]
        public static extern bool WinUsb_FlushPipe(IntPtr interfaceHandle, byte PipeID);

        [DllImport("winusb.dll", SetLastError = true)]
        public static extern bool WinUsb_ResetPipe(IntPtr interfaceHandle, byte PipeID);

        /// <summary>
        /// Codes passed as DescriptorType to WinUsb_GetDescriptor.
        /// </summary>
        internal const byte USB_DEVICE_DESCRIPTOR_TYPE = 0x01;
        internal const byte USB_STRING_DESCRIPTOR_TYPE = 0x03;
    }
}
