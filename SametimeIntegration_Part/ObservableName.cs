namespace SametimeIntegration_Part
{
    /// <summary>
    /// Names of the observable properties, as PropertyChanged reports them.
    /// </summary>
    internal static class ObservableName
    {
        public const string CurrentIntegrationState = "CurrentIntegrationState";
        public const string AudioInputDevice = "AudioInputDevice";
    }
}
