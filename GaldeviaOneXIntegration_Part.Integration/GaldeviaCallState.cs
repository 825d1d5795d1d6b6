namespace GaldeviaOneXIntegration_Part.Integration
{
    /// <summary>
    /// A call state number as the softphone reports it in SessionUpdatedEventEx; GaldeviaClient
    /// keeps it per line and tests for the value 8.
    /// </summary>
    internal enum GaldeviaCallState : short
    {
    }
}
