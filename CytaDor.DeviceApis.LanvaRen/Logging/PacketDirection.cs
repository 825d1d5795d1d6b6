namespace CytaDor.DeviceApis.LanvaRen.Logging
{
    /// <summary>
    /// Whether a logged packet was received (In) or sent (Out).
    /// </summary>
    public enum PacketDirection
    {
        In,
        Out,
    }
}
