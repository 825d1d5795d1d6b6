namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.Phases
{
	/// <summary>
	/// VS3K FoR device firmware upgrade.
	/// </summary>
	public class VS3KForUpgradePhase : VS3KDeviceUpgradeBase
	{
		/// <inheritdoc />
		protected override string DeviceName => "FoR";

		/// <inheritdoc />
		protected override MacAddress? GetDeviceMacAddress(FirmwareUpdateContext context)
		{
			// May be null before discovery. The base class throws with the name "FoR" in that
			// case.
			return context.ForMac;
		}
	}
}
