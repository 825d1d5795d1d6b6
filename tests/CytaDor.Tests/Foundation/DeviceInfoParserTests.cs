/*
 * Writes a two-device XML fixture to a temporary file, loads it with DeviceInfoParser.LoadFrom,
 * checks every parsed field and then looks one device up by its DFU ids. xUnit makes a new
 * instance of the class for each test and disposes it afterwards, so each run gets its own file,
 * and Dispose deletes that file. The headset element carries the optional elements, and the
 * speaker leaves several of them out. That way the same test covers the parsed values and the
 * defaults used for missing elements.
 */
using System;
using System.IO;
using System.Linq;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using Xunit;

namespace CytaDor.Tests.Foundation
{
    public class DeviceInfoParserTests : IDisposable
    {
        /// <summary>
        /// The speaker has no productTypeId, minFWUAppVersionWindows or
        /// alternativeFwUpdateProtocolIds, so its asserts check the parser's defaults. The headset
        /// mixes "True" and "false", so both capitalisations must parse.
        /// </summary>
        private const string DeviceInfoXml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<FenlarioDeviceFirmwareUpdateInfo Version=""1.0"">
  <device name=""Test Headset"" usbVendorId=""0x0B0E"" usbProductId=""0x24A0"" usbDfuVendorId=""0x0B0E"" usbDfuProductId=""0x24A1"" productTypeId=""0x1234"" minFWUAppVersionWindows=""3.1.0"">
    <primaryGnpAddress>8</primaryGnpAddress>
    <fwUpdateProtocolId>10</fwUpdateProtocolId>
    <alternativeFwUpdateProtocolIds>
      <fwUpdateProtocolId>7</fwUpdateProtocolId>
    </alternativeFwUpdateProtocolIds>
    <fwUpdateModeCommandType>gnp_event</fwUpdateModeCommandType>
    <requiresLanguagePackRegion>True</requiresLanguagePackRegion>
    <isDongle>false</isDongle>
  </device>
  <device name=""Test Speaker"" usbVendorId=""0x2D32"" usbProductId=""0x0010"" usbDfuVendorId=""0x2D32"" usbDfuProductId=""0x0011"">
    <primaryGnpAddress>1</primaryGnpAddress>
    <fwUpdateProtocolId>1</fwUpdateProtocolId>
    <fwUpdateModeCommandType>hid_feature</fwUpdateModeCommandType>
    <isSelfPowered>true</isSelfPowered>
  </device>
</FenlarioDeviceFirmwareUpdateInfo>";

        /// <summary>
        /// A fresh GUID in the name keeps tests that run in parallel, or leftovers from earlier
        /// runs, from sharing one file.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "DeviceInfo-" + Guid.NewGuid().ToString("N") + ".xml");

        public void Dispose() => File.Delete(file);

        [Fact]
        public void Parses_the_devices_of_a_DeviceInfo_xml_file()
        {
            // The file must exist before LoadFrom reads it, so the write comes first in the test
            // body rather than in the constructor.
            File.WriteAllText(file, DeviceInfoXml);

            var repository = new DeviceInfoParser().LoadFrom(file);

            var devices = repository.ToList();
            // The devices come back in document order, which makes devices[0] the headset and
            // devices[1] the speaker below.
            Assert.Equal(new[] { "Test Headset", "Test Speaker" }, devices.Select(d => d.Name));

            var headset = devices[0];
            // The hex attribute usbVendorId="0x0B0E" must become the VendorId constant named here.
            // usbDfuVendorId has the same value, so it maps to the same constant.
            Assert.Equal(VendorId.Fenlario, headset.VendorId);
            Assert.Equal(new ProductId(0x24A0), headset.ProductId);
            Assert.Equal(VendorId.Fenlario, headset.DfuVendorId);
            Assert.Equal(new ProductId(0x24A1), headset.DfuProductId);
            Assert.Equal(new ProductTypeId(0x1234), headset.ProductTypeId);
            Assert.Equal(8, headset.PrimaryGnpAddress);
            // Assert.Same checks reference identity, so protocol id 10 must resolve to the shared
            // UpdateProtocol.QcsHid instance, not to an equal copy.
            Assert.Same(UpdateProtocol.QcsHid, headset.Protocol);
            // The single nested fwUpdateProtocolId 7 under alternativeFwUpdateProtocolIds becomes
            // a one-element list holding UpdateProtocol.CsrOta.
            Assert.Equal(new[] { UpdateProtocol.CsrOta }, headset.AlternativeProtocols);
            Assert.Same(UpdateModeCommandType.GnpEvent, headset.UpdateModeCommandType);
            Assert.True(headset.RequiresLanguagePackRegion);
            Assert.False(headset.IsDongle);
            // minFWUAppVersionWindows="3.1.0" parses into a three-part Version(3, 1, 0).
            Assert.Equal(new Version(3, 1, 0), headset.MinFwuAppVersion);

            var speaker = devices[1];
            Assert.Equal(VendorId.AltiaSystems, speaker.VendorId);
            Assert.Equal(new ProductId(0x0010), speaker.ProductId);
            Assert.Equal(new ProductId(0x0011), speaker.DfuProductId);
            // A missing productTypeId attribute yields ProductTypeId.None, not an exception.
            Assert.Equal(ProductTypeId.None, speaker.ProductTypeId);
            Assert.Same(UpdateProtocol.CsrDfu, speaker.Protocol);
            // A missing alternativeFwUpdateProtocolIds element gives an empty list, not null, so
            // callers can enumerate it directly.
            Assert.Empty(speaker.AlternativeProtocols);
            Assert.Same(UpdateModeCommandType.HidFeature, speaker.UpdateModeCommandType);
            Assert.True(speaker.IsSelfPowered);
            // Unlike the list above, a missing minimum app version stays null.
            Assert.Null(speaker.MinFwuAppVersion);

            // GetDfuDevices matches the DFU vendor and product pair (0x2D32, 0x0011). It must
            // return the very same object that enumerating the repository gave, and Single
            // requires exactly one match.
            Assert.Same(speaker, repository.GetDfuDevices(VendorId.AltiaSystems, new ProductId(0x0011)).Single());
        }
    }
}
