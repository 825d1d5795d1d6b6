/*
 * Contract for per-address device file operations: listing, lookup by name, deletion with a
 * pollable handle, and writing bytes or a local file under options.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;

using CytaDor.DeviceApis.ModelBase;

using FileInfo = CytaDor.DeviceApis.LanvaRen.Extensions.Files.FileInfo;

namespace CytaDor.DeviceApis.LanvaRen.Extensions.Files
{
	public interface IGnpFileService
	{
		Task<IReadOnlyList<FileInfo>> GetFileInfoAsync(Address gnpDestinationAddress);

		Task<FileInfo> GetFileInfoAsync(Address gnpDestinationAddress, string filename);

		/// <summary>
		/// None means the name was absent; a handle means deletion was requested, not finished.
		/// </summary>
		Task<Option<DeleteHandle>> DeleteFileIfExistsAsync(Address gnpDestinationAddress, string filename);

		Task<DeleteHandle> DeleteFileAsync(Address gnpDestinationAddress, FileInfo file);

		Task WriteFileAsync(Address gnpDestinationAddress, string filename, byte[] fileData, FileWriteOptions options);

		Task WriteFileAsync(Address gnpDestinationAddress, string filepath, FileWriteOptions options);
	}
}
