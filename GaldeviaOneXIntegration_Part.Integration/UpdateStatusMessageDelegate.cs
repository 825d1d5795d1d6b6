namespace GaldeviaOneXIntegration_Part.Integration
{
    /// <summary>
    /// Hands a status text to MainForm, which shows it and, for the softphone, maps it to the
    /// integration state.
    /// </summary>
    public delegate void UpdateStatusMessageDelegate(string msg);
}
