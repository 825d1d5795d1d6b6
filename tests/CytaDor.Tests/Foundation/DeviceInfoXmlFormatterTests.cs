/*
 * Checks a round trip: a JSON device list is deserialized into FirmwareUpdaterConfiguration
 * objects, serialized to XML by DeviceInfoXmlFormatter and parsed back by DeviceInfoParser.Parse.
 * The assertions check both the XML text and the parsed values. The expected values match those of
 * DeviceInfoParserTests, so the formatter's output and the hand-written fixture parse alike.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using DeviceInfoXmlFormatter;
using Xunit;

namespace CytaDor.Tests.Foundation
{
    public class DeviceInfoXmlFormatterTests
    {
        /// <summary>
        /// Ids are given here as decimals. 2830 is 0x0B0E, 9376 is 0x24A0, 9377 is 0x24A1, 11570 is
        /// 0x2D32, and 16 and 17 are 0x0010 and 0x0011. The asserts below expect exactly those hex
        /// values. The productTypeId "12-34" is expected back as ProductTypeId(0x1234).
        /// </summary>
        private const string DeviceListJson = @"[
  {
    ""name"": ""Test Headset"",
    ""vendorId"": 2830,
    ""productId"": 9376,
    ""dfuVendorId"": 2830,
    ""dfuProductId"": 9377,
    ""productTypeId"": ""12-34"",
    ""minimumFirmwareUpdaterAppVersionWindows"": ""3.1.0"",
    ""primaryGnpAddress"": 8,
    ""firmwareUpdateProtocolId"": 10,
    ""alternativeFirmwareUpdateProtocolIds"": [7, 16],
    ""firmwareUpdateCommandType"": ""gnp_event"",
    ""requiresLanguagePackRegion"": true,
    ""requiresTunePackRegion"": true,
    ""hasDFUMode"": true,
    ""isDongle"": false,
    ""mustBeDockedInCradleAfterUpdate"": true
  },
  {
    ""name"": ""Test Speaker"",
    ""vendorId"": 11570,
    ""productId"": 16,
    ""dfuVendorId"": 11570,
    ""dfuProductId"": 17,
    ""minimumFirmwareUpdaterAppVersionWindows"": ""2.0"",
    ""primaryGnpAddress"": 1,
    ""firmwareUpdateProtocolId"": 1,
    ""firmwareUpdateCommandType"": ""hid_feature"",
    ""isSelfPowered"": true
  }
]";

        [Fact]
        public void Converts_a_json_device_list_to_DeviceInfo_xml_that_the_parser_reads()
        {
            // The JSON keys must bind to FirmwareUpdaterConfiguration's properties. The flags
            // asserted below only come through if they do.
            var configurations = JsonSerializer.Deserialize<List<FirmwareUpdaterConfiguration>>(DeviceListJson);

            // The full name is needed because the namespace and the class are both called
            // DeviceInfoXmlFormatter.
            var xml = DeviceInfoXmlFormatter.DeviceInfoXmlFormatter.SerializeToXml(
                new FenlarioDeviceFirmwareUpdateInfo { Configurations = configurations });
            // Parse takes the XML string itself, so this test needs no temporary file.
            var devices = new DeviceInfoParser().Parse(xml).ToList();

            // The decimal 2830 must be written as the four-digit hex attribute value the parser
            // reads.
            Assert.Contains(@"usbVendorId=""0x0B0E""", xml);
            // Booleans are written capitalised, as bool.ToString gives them, and the parser must
            // accept that form.
            Assert.Contains("<requiresLanguagePackRegion>True</requiresLanguagePackRegion>", xml);
            Assert.Equal(new[] { "Test Headset", "Test Speaker" }, devices.Select(d => d.Name));

            var headset = devices[0];
            Assert.Equal(VendorId.Fenlario, headset.VendorId);
            Assert.Equal(new ProductId(0x24A0), headset.ProductId);
            Assert.Equal(VendorId.Fenlario, headset.DfuVendorId);
            Assert.Equal(new ProductId(0x24A1), headset.DfuProductId);
            Assert.Equal(new ProductTypeId(0x1234), headset.ProductTypeId);
            Assert.Equal(8, headset.PrimaryGnpAddress);
            Assert.Same(UpdateProtocol.QcsHid, headset.Protocol);
            // Both alternative ids survive in their JSON order: 7 maps to CsrOta and 16 to
            // CsrOtaExtChunkNumbers.
            Assert.Equal(new[] { UpdateProtocol.CsrOta, UpdateProtocol.CsrOtaExtChunkNumbers }, headset.AlternativeProtocols);
            Assert.Same(UpdateModeCommandType.GnpEvent, headset.UpdateModeCommandType);
            Assert.True(headset.RequiresLanguagePackRegion);
            Assert.True(headset.RequiresTunePackRegion);
            // mustBeDockedInCradleAfterUpdate in JSON comes back as
            // MustBeDockedInCradleAfterFwUpdate. The flag has to be carried through XML under
            // whatever element name the two sides share.
            Assert.True(headset.MustBeDockedInCradleAfterFwUpdate);
            Assert.False(headset.IsDongle);
            Assert.Equal(new System.Version(3, 1, 0), headset.MinFwuAppVersion);

            var speaker = devices[1];
            Assert.Equal(VendorId.AltiaSystems, speaker.VendorId);
            Assert.Equal(new ProductId(0x0010), speaker.ProductId);
            Assert.Equal(new ProductId(0x0011), speaker.DfuProductId);
            Assert.Equal(ProductTypeId.None, speaker.ProductTypeId);
            Assert.Same(UpdateProtocol.CsrDfu, speaker.Protocol);
            Assert.Empty(speaker.AlternativeProtocols);
            Assert.Same(UpdateModeCommandType.HidFeature, speaker.UpdateModeCommandType);
            Assert.True(speaker.IsSelfPowered);
            // The speaker's JSON has no requiresTunePackRegion, so it ends up false after the
            // round trip.
            Assert.False(speaker.RequiresTunePackRegion);
        }
    }
}
