/*
 * Wraps an internal USB HID telephony device behind the public ITelephonyDevice contract. The
 * constructor opens a USB HID device from the given device info and asks the internal factory for
 * a telephony wrapper. When one comes back, it copies identity and capability values into fixed
 * properties and subscribes to the wrapper's two events. Live state reads and all commands forward
 * to the wrapped device on each call. The event handlers translate internal enums to public ones
 * by member name and re-raise them with this object as sender. Dispose detaches, disposes and
 * clears the wrapped device, so it ends the object's use.
 */
using System;

namespace ValmeRen
{
  
  internal class TelephonyDevice : ITelephonyDevice
  {
    /// <summary>
    /// Set once in the constructor and cleared by Dispose. It stays null when the internal factory
    /// returns none, and then every copied property keeps its default, such as a null Name and
    /// false flags.
    /// </summary>
    private UsbHidTelephonyDevice.ITelephonyDevice internalDevice;


    public TelephonyDevice(CytaDor.DeviceApis.UsbDeviceInformation.UsbHidDeviceInfo usbHidDeviceInfo)
    {
      // A NullLogger is passed, so anything the USB HID device logs is discarded.
      var usbDevice = new CytaDor.DeviceApis.UsbHidDevices.UsbHidDevice(Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance, usbHidDeviceInfo);

      // The result may be null; the check below handles that case.
      this.internalDevice = UsbHidTelephonyDevice.TelephonyDeviceFactory.CreateInstance(usbDevice);

      // With no wrapper, nothing is copied and no handlers are attached; TelephonyDeviceFactory
      // then sees an empty Name, disposes this object and returns null.
      if (this.internalDevice != null)
      {
        // Values from here down to the capability flags are read once; later changes on the
        // wrapped device are not seen through these properties.
        this.ProductId = this.internalDevice.ProductId;
        this.Name = this.internalDevice.Name;
        this.AudioDeviceName = this.internalDevice.AudioDeviceName;
        this.FirmwareVersion = this.internalDevice.FirmwareVersion;
        this.UsbDevicePath = this.internalDevice.UsbDevicePath;
        this.DeviceInstanceId = this.internalDevice.DeviceInstanceId;
        this.SerialNumber = this.internalDevice.SerialNumber;
        this.HasProprietaryHidTelephonyInterface = this.internalDevice.HasProprietaryHidTelephonyInterface;

        this.IsLyncCompliant = this.internalDevice.IsLyncCompliant;

        this.IsInBandRingerSupported = this.internalDevice.IsInBandRingerSupported;
        this.IsOutBandRingerSupported = this.internalDevice.IsOutBandRingerSupported;
        // TelephonyDeviceFactory discards a device whose IsHookStateSupported and
        // IsQDConnectionStateSupported are both false, so these two copies decide whether the
        // caller gets an instance at all.
        this.IsHookStateSupported = this.internalDevice.IsHookStateSupported;
        this.IsMicrophoneMuteSupported = this.internalDevice.IsMicrophoneMuteSupported;
        this.IsCallOnHoldSupported = this.internalDevice.IsCallOnHoldSupported;
        this.IsCallerIdSupported = this.internalDevice.IsCallerIdSupported;
        this.IsLineBusySupported = this.internalDevice.IsLineBusySupported;
        this.IsOutOfRangeSupported = this.internalDevice.IsOutOfRangeSupported;
        this.IsAudioLinkSupported = this.internalDevice.IsAudioLinkSupported;
        this.IsMessageWaitingSupported = this.internalDevice.IsMessageWaitingSupported;
        this.IsQDConnectionStateSupported = this.internalDevice.IsQDConnectionStateSupported;
        this.IsJackConnectionStateSupported = this.internalDevice.IsJackConnectionStateSupported;
        this.IsCommunicationLinkSupported = this.internalDevice.IsCommunicationLinkSupported;

        // Subscribing after all the copies means any event handled from here on comes from a fully
        // initialised object.
        this.internalDevice.ButtonInput += InternalDevice_ButtonInput;
        this.internalDevice.StateChanged += InternalDevice_StateChanged;
      }
    }


    public void Dispose()
    {
      // The null check makes a second Dispose, or disposing an object that never got a wrapper, do
      // nothing.
      if (this.internalDevice != null)
      {
        // Handlers are detached before disposing so the wrapped device keeps no delegates pointing
        // back at this object.
        this.internalDevice.ButtonInput -= InternalDevice_ButtonInput;
        this.internalDevice.StateChanged -= InternalDevice_StateChanged;
        
        this.internalDevice.Dispose();
        // Clearing the field is what makes a repeated Dispose skip this block.
        this.internalDevice = null;
      }
    }




    /// <summary>
    /// These snapshot properties are assigned only in the constructor; with no wrapper they stay 0,
    /// null or false.
    /// </summary>
    public int ProductId { get; private set; }
    public string Name { get; private set; }
    public string AudioDeviceName { get; private set; }
    public Version FirmwareVersion { get; private set; }
    public string UsbDevicePath { get; private set; }
    public string DeviceInstanceId { get; private set; }
    public string SerialNumber { get; private set; }
    public bool HasProprietaryHidTelephonyInterface { get; private set; }




    public bool IsLyncCompliant { get; private set; }

  
    public bool IsInBandRingerSupported { get; private set; }
    public bool IsOutBandRingerSupported { get; private set; }
    /// <summary>
    /// Not snapshotted: both get and set go to the wrapped device each time, so a value set here is
    /// read back from it.
    /// </summary>
    public bool UseInBandRinger
    {
      get
      {
        return this.internalDevice.UseInBandRinger;
      }
      set
      {
        this.internalDevice.UseInBandRinger = value;
      }
    }
    public bool IsHookStateSupported { get; private set; }
    public bool IsMicrophoneMuteSupported { get; private set; }
    public bool IsCallOnHoldSupported { get; private set; }
    public bool IsCallerIdSupported { get; private set; }
    public bool IsLineBusySupported { get; private set; }
    public bool IsOutOfRangeSupported { get; private set; }
    /// <summary>
    /// Read live instead of copied. Any exception from the wrapped device becomes false rather than
    /// reaching the caller, including a NullReferenceException once Dispose has cleared the field.
    /// </summary>
    public bool IsSetBusylightSupported
    {
      get
      {
        try
        {
          return this.internalDevice.IsSetBusylightSupported;
        }
        catch (Exception)
        {
        }

        return false;
      }
    }
    public bool IsAudioLinkSupported { get; private set; }
    public bool IsMessageWaitingSupported { get; private set; }
    public bool IsQDConnectionStateSupported { get; private set; }
    public bool IsJackConnectionStateSupported { get; private set; }
    /// <summary>
    /// From here the state properties read the wrapped device on every call, unlike the Supported
    /// flags copied at construction.
    /// </summary>
    public bool IsAudioLinkOpen
    {
      get
      {
        return this.internalDevice.IsAudioLinkOpen;
      }
    }
    public bool IsCommunicationLinkSupported { get; private set; }
    public bool IsCommunicationLinkOpen
    {
      get
      {
        return this.internalDevice.IsCommunicationLinkOpen;
      }
    }
    public bool IsMicrophoneMuted
    {
      get
      {
        return this.internalDevice.IsMicrophoneMuted;
      }
    }
    public bool IsRinging
    {
      get
      {
        return this.internalDevice.IsRinging;
      }
    }
    public bool IsOffHook
    {
      get
      {
        return this.internalDevice.IsOffHook;
      }
    }
    public bool IsOnHold
    {
      get
      {
        return this.internalDevice.IsOnHold;
      }
    }
    public bool IsLineBusy
    {
      get
      {
        return this.internalDevice.IsLineBusy;
      }
    }
    public bool IsOutOfRange
    {
      get
      {
        return this.internalDevice.IsOutOfRange;
      }
    }
    /// <summary>
    /// Unlike IsSetBusylightSupported, this read has no exception guard, so any error from the
    /// wrapped device reaches the caller.
    /// </summary>
    public bool IsBusylightOn
    {
      get
      {
        return this.internalDevice.IsBusylightOn;
      }
    }
    public bool IsHeadsetDocked
    {
      get
      {
        return this.internalDevice.IsHeadsetDocked;
      }
    }
    public bool IsHeadsetQDConnected
    {
      get
      {
        return this.internalDevice.IsHeadsetQDConnected;
      }
    }
    public bool IsHeadsetJackConnected
    {
      get
      {
        return this.internalDevice.IsHeadsetJackConnected;
      }
    }




    /// <summary>
    /// Lock state lives in the wrapped device; IsLocked, Lock and Unlock only forward, and Lock
    /// returns the wrapped bool unchanged.
    /// </summary>
    public bool IsLocked
    {
      get
      {
        return this.internalDevice.IsLocked;
      }
    }

    public bool Lock()
    {
      return this.internalDevice.Lock();
    }

    public void Unlock()
    {
      this.internalDevice.Unlock();
    }

    /// <summary>
    /// Commands from here on pass straight through. None is checked against its Is...Supported flag
    /// in this class, so an unsupported call behaves as the wrapped device makes it.
    /// </summary>
    public void SetHookState(bool offHook)
    {
      this.internalDevice.SetHookState(offHook);
    }

    public void SetAudioLinkState(bool linkOpen)
    {
      this.internalDevice.SetAudioLinkState(linkOpen);
    }

    public void SetCommunicationLinkState(bool linkOpen)
    {
      this.internalDevice.SetCommunicationLinkState(linkOpen);
    }

    public void SetMicrophoneMuted(bool muted)
    {
      this.internalDevice.SetMicrophoneMuted(muted);
    }

    public void SetRinger(bool ringing)
    {
      this.internalDevice.SetRinger(ringing);
    }

    public void SetRinger(bool ringing, string callerId)
    {
      this.internalDevice.SetRinger(ringing, callerId);
    }

    /// <summary>
    /// Each SetRinger overload calls the wrapped overload with the same argument types, so a bool
    /// second argument selects the no-ring-tone form and a string selects the caller ID form.
    /// </summary>
    public void SetRinger(bool ringing, bool noRingTone)
    {
      this.internalDevice.SetRinger(ringing, noRingTone);
    }

    /// <summary>
    /// The caller ID string is passed on as given, with no length or format check in this class.
    /// </summary>
    public void SetCallerId(string callerId)
    {
      this.internalDevice.SetCallerId(callerId);
    }

    public void SetCallOnHold(bool onHold)
    {
      this.internalDevice.SetCallOnHold(onHold);
    }

    public void SetMessageWaiting(bool msgWaiting)
    {
      this.internalDevice.SetMessageWaiting(msgWaiting);
    }

    public void SetBusylightState(bool on)
    {
      this.internalDevice.SetBusylightState(on);
    }

    /// <summary>
    /// Maps the public enum to the internal one by member name, not by cast, so the numeric values
    /// of the two enums need not agree.
    /// </summary>
    public string GetPhoneNumber(PhoneNumberId id)
    {
      UsbHidTelephonyDevice.PhoneNumberId internalId;

      switch (id)
      {
        case PhoneNumberId.FIRE_ALARM_NUMBER:
          internalId = UsbHidTelephonyDevice.PhoneNumberId.FIRE_ALARM_NUMBER;
          break;

        case PhoneNumberId.SPEED_DIAL_NUMBER:
          internalId = UsbHidTelephonyDevice.PhoneNumberId.SPEED_DIAL_NUMBER;
          break;

        case PhoneNumberId.VOICE_MAIL_NUMBER:
          internalId = UsbHidTelephonyDevice.PhoneNumberId.VOICE_MAIL_NUMBER;
          break;

        // Any other value, such as (PhoneNumberId)7, throws ArgumentException with "id" as its
        // message and never reaches the wrapped device.
        default:
          throw new ArgumentException("id");
      }

      // The wrapped device's result is returned unchanged.
      return this.internalDevice.GetPhoneNumber(internalId);
    }

    public void SelectProprietaryHidTelephonyInterface()
    {
      this.internalDevice.SelectProprietaryHidTelephonyInterface();
    }




    /// <summary>
    /// Both events are raised only by the two handlers below, with this object as sender rather
    /// than the wrapped device.
    /// </summary>
    public event EventHandler<ButtonInputEventArgs> ButtonInput;
    public event EventHandler<StateChangeEventArgs> StateChanged;




    /// <summary>
    /// Maps each internal button to the public member of the same name and copies Value. For
    /// example, internal PhoneKeyStar becomes public PhoneKeyStar with numeric value 18. All 25
    /// public buttons have a case, and an internal button without one is not forwarded, since the
    /// switch has no default.
    /// </summary>
    private void InternalDevice_ButtonInput(object sender, UsbHidTelephonyDevice.ButtonInputEventArgs e)
    {
      // A fresh args object is built for each event, so subscribers never see the internal args;
      // ?.Invoke does nothing when no one is subscribed.
      switch (e.Button)
      {
        case UsbHidTelephonyDevice.ButtonId.CustomButton1:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.CustomButton1, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.ButtonId.CustomButton2:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.CustomButton2, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.ButtonId.CustomButton3:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.CustomButton3, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.ButtonId.FireAlarm:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.FireAlarm, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.ButtonId.Flash:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.Flash, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.ButtonId.HookSwitch:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.HookSwitch, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.ButtonId.MicMute:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.MicMute, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.ButtonId.PhoneKey0:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.PhoneKey0, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.ButtonId.PhoneKey1:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.PhoneKey1, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.ButtonId.PhoneKey2:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.PhoneKey2, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.ButtonId.PhoneKey3:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.PhoneKey3, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.ButtonId.PhoneKey4:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.PhoneKey4, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.ButtonId.PhoneKey5:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.PhoneKey5, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.ButtonId.PhoneKey6:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.PhoneKey6, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.ButtonId.PhoneKey7:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.PhoneKey7, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.ButtonId.PhoneKey8:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.PhoneKey8, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.ButtonId.PhoneKey9:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.PhoneKey9, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.ButtonId.PhoneKeyClear:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.PhoneKeyClear, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.ButtonId.PhoneKeyPound:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.PhoneKeyPound, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.ButtonId.PhoneKeyStar:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.PhoneKeyStar, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.ButtonId.Redial:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.Redial, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.ButtonId.RejectCall:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.RejectCall, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.ButtonId.SpeakerPhone:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.SpeakerPhone, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.ButtonId.SpeedDial:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.SpeedDial, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.ButtonId.VoiceMail:
          this.ButtonInput?.Invoke(this, new ButtonInputEventArgs() { Button = ButtonId.VoiceMail, Value = e.Value });
          break;
      }
    }


    /// <summary>
    /// States follow the same pattern: each of the eight public StateId members has a case matched
    /// by name, and Value is copied. An internal state with no case raises nothing.
    /// </summary>
    private void InternalDevice_StateChanged(object sender, UsbHidTelephonyDevice.StateChangeEventArgs e)
    {
      switch (e.State)
      {
        case UsbHidTelephonyDevice.StateId.AudioLink:
          // As with buttons, a new StateChangeEventArgs is built, and nothing is raised when no
          // one subscribes.
          this.StateChanged?.Invoke(this, new StateChangeEventArgs() { State = StateId.AudioLink, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.StateId.CommunicationLink:
          this.StateChanged?.Invoke(this, new StateChangeEventArgs() { State = StateId.CommunicationLink, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.StateId.HeadsetDocked:
          this.StateChanged?.Invoke(this, new StateChangeEventArgs() { State = StateId.HeadsetDocked, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.StateId.HeadsetJackConnected:
          this.StateChanged?.Invoke(this, new StateChangeEventArgs() { State = StateId.HeadsetJackConnected, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.StateId.HeadsetQDConnected:
          this.StateChanged?.Invoke(this, new StateChangeEventArgs() { State = StateId.HeadsetQDConnected, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.StateId.IdleBusy:
          this.StateChanged?.Invoke(this, new StateChangeEventArgs() { State = StateId.IdleBusy, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.StateId.LineBusy:
          this.StateChanged?.Invoke(this, new StateChangeEventArgs() { State = StateId.LineBusy, Value = e.Value });
          break;

        case UsbHidTelephonyDevice.StateId.OutOfRange:
          this.StateChanged?.Invoke(this, new StateChangeEventArgs() { State = StateId.OutOfRange, Value = e.Value });
          break;
      }
    }
  }
}
