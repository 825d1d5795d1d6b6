namespace PrineFen
{
    /// <summary>
    /// Status text for the form. MainForm.UpdateSoftphoneStatus turns the exact texts "Connected"
    /// and "No headset available" into integration states; any other text counts as not connected.
    /// </summary>
    internal delegate void UpdateStatusMessageDelegate(string msg);
}
