/*
 * Holds one device file's name, byte size and MD5 checksum, as parsed from a directory entry.
 */
namespace CytaDor.DeviceApis.LanvaRen.Extensions.Files
{
	public class FileInfo
	{
		public FileInfo(string name, int size, byte[] md5Checksum)
		{
			Name = name;
			Size = size;
			Md5Checksum = md5Checksum;
		}

		public string Name { get; }

		public int Size { get; }

		public byte[] Md5Checksum { get; }
	}
}
