using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SoftphoneIntegrationPartInterface;

/// <summary>
/// The worker side of the form: the part's device and focus events run on the form's thread.
/// </summary>
internal sealed partial class MainForm
{
    /// <summary>
    /// Called from the host's thread; the form's thread applies the focus.
    /// </summary>
    public void QueueSoftphoneInFocusState(bool inFocus)
    {
        BeginInvoke(new Action<bool>(EnableCallController), inFocus);
    }

    public void DeviceAdd(List<string> usbDevicePaths)
    {
        _devicesManager.DeviceAdded(usbDevicePaths);
    }

    public void DeviceRemove(List<string> usbDevicePaths)
    {
        _devicesManager.DeviceRemoved(usbDevicePaths);
    }

    /// <summary>
    /// Releases the devices, closes the plugin connection and the form. Runs on the form's thread.
    /// </summary>
    public void StopAndClose()
    {
        _devicesManager.Stop();
        _eventListener.Disconnect();
        Close();
    }

    /// <summary>
    /// The headset's buttons go to Sametime only while it is the softphone in focus.
    /// </summary>
    private void EnableCallController(bool enable)
    {
        CallController.GetInstance().Enable(enable);
    }

    /// <summary>
    /// The plugin connection starts trying once the form has its window.
    /// </summary>
    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        if (_eventListener != null)
        {
            _eventListener.SetWindowHandle(Handle);
        }
    }

    /// <summary>
    /// The device manager reports the name of the device in use.
    /// </summary>
    private void DeviceChanged(string message)
    {
        if (InvokeRequired)
        {
            BeginInvoke(new LogMessageHandler(DeviceChanged), message);
            return;
        }
        _hookStatusTextBox.Text = message;
    }

    /// <summary>
    /// The plugin connection reports its state; it is connected once the plugin has set up the
    /// call connection.
    /// </summary>
    private void ConnectionStatusChanged(string message)
    {
        if (InvokeRequired)
        {
            if (IsHandleCreated)
            {
                BeginInvoke(new LogMessageHandler(ConnectionStatusChanged), message);
            }
            return;
        }
        _commStatusTextBox.Text = message;
        bool connected = message == StringTable.Get(-1650369868);
        _sametimeIntegration.UpdateIntegrationState(new IntegrationState(connected, connected ? string.Empty :
            string.Format(global::SametimeIntegration_Part.Properties.Resources.SyncStateMessage, _sametimeIntegration.SoftphoneName)));
    }
}
