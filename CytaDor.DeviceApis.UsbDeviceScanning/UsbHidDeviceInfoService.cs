/*
 * Lists attached USB HID devices by querying the injected IUsbDeviceService, mapping each device
 * to its HidInfo and wrapping those kept by WhereSome in a DeviceCollection; IsAttached builds on
 * that listing.
 */
using System;
using System.Linq;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using Microsoft.Extensions.Logging;
using CytaDor.DeviceApis.UsbDeviceScanning.Devices;
using CytaDor.DeviceApis.ModelBase;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
	public class UsbHidDeviceInfoService : IUsbHidDeviceInfoService
	{
		private readonly IUsbDeviceService usbDeviceService;

		public UsbHidDeviceInfoService(IUsbDeviceService usbDeviceService)
		{
			this.usbDeviceService = usbDeviceService;
		}

		public DeviceCollection<UsbHidDeviceInfo> GetAttachedHidDevices(params VendorId[] vendorIds)
		{
			return new DeviceCollection<UsbHidDeviceInfo>(
				usbDeviceService.GetAttachedUsbDevices(vendorIds).Select(d => d.HidInfo).WhereSome());
		}

		public bool IsAttached(VendorId vendorId, ProductId productId)
		{
			// Scans with just this one vendor id, then asks the resulting collection whether it
			// contains the product id.
			return GetAttachedHidDevices(vendorId).Contains(productId);
		}
	}
}
