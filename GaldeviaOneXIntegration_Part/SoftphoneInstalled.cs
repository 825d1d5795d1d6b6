namespace GaldeviaOneXIntegration_Part
{
    /// <summary>
    /// Which Galdevia softphone the registry scan found; it picks the softphone name shown to the
    /// host.
    /// </summary>
    internal enum SoftphoneInstalled
    {
        Fallback,
        GaldeviaOneXAgent,
        GaldeviaOneXCommunicator,
        GaldeviaCommunicator,
        GaldeviaAuraAgentDesktop,
        GaldeviaMicrosoftLync2013
    }
}
