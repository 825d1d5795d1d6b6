/*
 * Builds a zipped build vector by hand, with an info.xml, a base firmware file and a language pack
 * in a subfolder. It loads the vector with BuildVectorReader.Load into an unpack folder and checks
 * every parsed field and extracted file. The checks pin down how the reader turns the XML text
 * into values: hex product ids with or without 0x, short versions padded with zeros, the value
 * pack attribute turned into text, and each file's content mapped to a target name.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CytaDor.DeviceApis.UsbDeviceInformation;
using Xunit;

namespace CytaDor.Tests.Foundation
{
    public class BuildVectorReaderTests : IDisposable
    {
        /// <summary>
        /// The second usbPid has no 0x prefix yet is still read as 0x24A1, and version 1.0 on the
        /// language pack is read as 1.0.0.
        /// </summary>
        private const string InfoXml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<buildVector productName=""Test Headset"" releaseDate=""2024-05-01"" version=""2.10.3"" valuePack=""2"" servicePack=""0"">
  <targetUsbPids>
    <usbPid>0x24A0</usbPid>
    <usbPid>24A1</usbPid>
  </targetUsbPids>
  <files>
    <file name=""base.bin"">
      <content>firmware</content>
      <target>base</target>
      <version>2.10.3</version>
      <updateOrder>1</updateOrder>
    </file>
    <file name=""lang/de.bin"">
      <content>langpack</content>
      <target>headset</target>
      <version>1.0</version>
      <language id=""0x0407"">Deutsch</language>
    </file>
  </files>
</buildVector>";

        /// <summary>
        /// No constructor creates this folder: creating source below it also creates the missing
        /// parent, and Dispose removes the whole tree.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "bvtest-" + Guid.NewGuid().ToString("N"));

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void Reads_product_version_and_files_from_a_build_vector_zip()
        {
            var source = Directory.CreateDirectory(Path.Combine(folder, "source")).FullName;
            Directory.CreateDirectory(Path.Combine(source, "lang"));
            File.WriteAllText(Path.Combine(source, "info.xml"), InfoXml);
            File.WriteAllBytes(Path.Combine(source, "base.bin"), new byte[] { 1, 2, 3 });
            File.WriteAllBytes(Path.Combine(source, "lang", "de.bin"), new byte[] { 4 });
            var zip = Path.Combine(folder, "vector.zip");
            ZipFile.CreateFromDirectory(source, zip);
            var unpack = Path.Combine(folder, "unpack");

            // After loading, each file's Filename points to a readable file that holds the bytes
            // that were zipped.
            var vector = BuildVectorReader.Load(zip, unpack);

            Assert.False(vector.SelfVector);
            Assert.Equal("Test Headset", vector.ProductName);
            Assert.Equal("2024-05-01", vector.ReleaseDate);
            Assert.Equal(new FirmwareVersion(2, 10, 3), vector.MainVersion);
            // valuePack 2 becomes "Value Pack 2"; servicePack is 0 and adds nothing to the text.
            Assert.Equal("Value Pack 2", vector.ExtendedVersionInfo);
            Assert.Equal(new[] { 0x24A0, 0x24A1 }, vector.TargetUsbProductIds.Select(p => p.Value));
            Assert.True(vector.IsUsbPidSupported(new ProductId(0x24A1)));

            Assert.Equal(2, vector.FirmwareFiles.Count);
            var firmware = vector.GetFiles(ContentID.Firmware).Single();
            Assert.Equal(TargetID.Base, firmware.Target.Id);
            // A file with content firmware and target base gets the target name "base firmware".
            Assert.Equal("base firmware", firmware.Target.Name);
            Assert.Equal(new FirmwareVersion(2, 10, 3), firmware.Version);
            Assert.Equal(1, firmware.UpdateOrder);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(firmware.Filename));

            var languagePack = vector.GetFiles(ContentID.LanguagePack).Single();
            Assert.Equal(TargetID.Headset, languagePack.Target.Id);
            // The langpack file names target headset, yet its target name is "language pack".
            Assert.Equal("language pack", languagePack.Target.Name);
            Assert.Equal(new FirmwareVersion(1, 0, 0), languagePack.Version);
            Assert.Equal(0x0407, languagePack.Language.Id.Value);
            Assert.Equal("Deutsch", languagePack.Language.Name);
            Assert.True(File.Exists(languagePack.Filename));
            Assert.True(vector.HasLanguageSpecificFirmwareFiles);
        }
    }
}
