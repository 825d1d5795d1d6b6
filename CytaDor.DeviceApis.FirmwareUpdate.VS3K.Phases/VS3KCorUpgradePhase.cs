namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.Phases
{
	/// <summary>
	/// VS3K CoR device firmware upgrade.
	/// </summary>
	public class VS3KCorUpgradePhase : VS3KDeviceUpgradeBase
	{
		/// <inheritdoc />
		protected override string DeviceName => "CoR";

		/// <inheritdoc />
		protected override MacAddress? GetDeviceMacAddress(FirmwareUpdateContext context)
		{
			// May be null before discovery. The base class throws with the name "CoR" in that
			// case.
			return context.CorMac;
		}
	}
}
