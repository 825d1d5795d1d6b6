namespace SametimeIntegration_Part
{
    /// <summary>
    /// Names of the device properties, as PropertyChanged reports them.
    /// </summary>
    internal static class PropertyName
    {
        public const string CallControlDevice = "CallControlDevice";
    }
}
