/// <summary>
/// Callbacks for reporting messages, warnings, errors, on/off state, device name, status and
/// presence text, and refresh requests.
/// </summary>
internal interface ISoftphoneCallbacks
{
    void NotifyMessage(string message);

    void NotifyWarning(string warning);

    void NotifyError(string error);

    void NotifyStateChanged(bool state);

    void NotifyDeviceName(string deviceName);

    void NotifyStatusText(string statusText);

    void NotifyPresenceText(string presenceText);

    void NotifyRefresh();
}
