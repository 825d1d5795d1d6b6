/*
 * Polls a device until a delete requested by GnpFileService.DeleteFileAsync has finished. It
 * sleeps one second before each status read and reports estimated progress capped at 50 percent
 * through the given monitor.
 */
using System;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;

namespace CytaDor.DeviceApis.LanvaRen.Extensions.Files
{
	public class DeleteHandle
	{
		private readonly IGnProtocol gnpInterface;

		private readonly Address gnpDestinationAddress;

		private readonly FileInfo file;

		public DeleteHandle(IGnProtocol gnpInterface, Address gnpDestinationAddress, FileInfo file)
		{
			this.gnpInterface = gnpInterface;
			this.gnpDestinationAddress = gnpDestinationAddress;
			this.file = file;
		}

		public async Task AwaitFileDeletionAsync(IProgressMonitor progressMonitor)
		{
			int loopCount = 0;
			bool isFileStillBeingDeleted;
			do
			{
				System.Threading.Thread.Sleep(1000);

				loopCount++;
				if (progressMonitor.ProgressHandler != null)
				{
					// Progress grows with the poll count relative to file size and never exceeds
					// 50; e.g. Size 358400 gives 5 after one poll and 50 after ten, while a size
					// of zero or less reports 50 at once.
					progressMonitor.ProgressHandler(file.Size > 0 ? Math.Min(50, 1792000 * loopCount / file.Size) : 50, 0, 0);
				}

				var packet = GnpPacket.CreateReadPacket(FILESubcommand.DELETE, gnpDestinationAddress);
				var response = await gnpInterface.SendGnProtocolPacketAndWaitForResponseAsync(packet);
				// A first reply byte of zero means deletion is still running, so the loop polls
				// again.
				isFileStillBeingDeleted = response.Data[0] == 0;
			} while (isFileStillBeingDeleted);
		}
	}
}
