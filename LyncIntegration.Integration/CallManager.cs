/*
 * Keeps the softphone's presence in step with one headset's line-busy and idle-busy states, and
 * drives that headset's busylight. It is reached only through the Instance singleton. SetSoftphone
 * and SetHeadset supply the two ends, and either may be null. The From... methods carry headset
 * events towards the softphone, and SetBusyLight and UpdateBusyLightStateOnPowerModeChange act on
 * the headset light. The last reported busy states are kept in IsDeviceBusy and IsDeviceIdleBusy,
 * so they are known even while no softphone is connected. When a newly set headset cannot yet set
 * its busylight, a timer retries the initial presence sync until it can or gives up.
 */
using System;
using System.Runtime.Remoting.Contexts;
using System.Threading;

using ValmeRen;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace LyncIntegration.Integration
{
    /// <summary>
    /// With [Synchronization] on a ContextBoundObject, the runtime lets only one thread at a time
    /// into this object's synchronisation context for calls that enter it.
    /// </summary>
    [Synchronization]
    class CallManager : ContextBoundObject, ICallManager
    {
        /// <summary>
        /// Created eagerly; the constructor is private, so Instance is the only way to reach it.
        /// </summary>
        private static readonly CallManager instance = new CallManager();
        /// <summary>
        /// Serialises the softphone presence calls made from the two headset-state handlers below.
        /// </summary>
        private readonly object lockObject = new object();
        private ITelephonyDevice headset;
        private ISoftphone softphone;

        /// <summary>
        /// Null until first read or write; the getter loads it once from the settings file and
        /// caches it.
        /// </summary>
        private bool? intelligentCallTransfer;

        // Delayed presence synchronisation
        private const int PRESENCE_SYNC_DUE_MS = 500;
        /// <summary>
        /// With a 500 ms first tick, 5000 ms between ticks and 10 attempts, the last retry fires
        /// 500 + 9 × 5000 = 45500 ms after SetHeadset starts the timer.
        /// </summary>
        private const int PRESENCE_SYNC_PERIOD_MS = 5000;
        private const int PRESENCE_SYNC_MAX_ATTEMPTS = 10;

        private Timer presenceSyncTimer;
        /// <summary>
        /// Ticks counted since the timer was last started; reset to zero whenever the timer is
        /// started or cancelled.
        /// </summary>
        private int presenceSyncAttemptCount = 0;

        private CallManager()
        {
            // Created disabled, with both times Infinite; it only ticks after SetHeadset calls
            // Change with real times.
            presenceSyncTimer = new Timer(DelayedPresenceSync, null, Timeout.Infinite, Timeout.Infinite);
            presenceSyncAttemptCount = 0;
        }

        /// <summary>
        /// False while no softphone is set; otherwise the softphone decides whether the named
        /// device is its active one.
        /// </summary>
        public bool IsActiveDevice(string name)
        {
            if (softphone == null) return false;

            return softphone.IsActiveDevice(name);
        }

        public bool SetPresenceEnabled { get; set; }

        /// <summary>
        /// Must be set before IntelligentCallTransfer is first read or written, because both paths
        /// pass it to the settings helper.
        /// </summary>
        public string SettingsFileName { private get; set; }

        public bool IntelligentCallTransfer
        {
            get
            {
                if (!intelligentCallTransfer.HasValue)
                {
                    // Only on the first read; later reads return the cached value even if the file
                    // changes.
                    intelligentCallTransfer = SettingsPersistenceHelper.GetIntelligentCallTransfer(SettingsFileName);
                }

                return intelligentCallTransfer.Value;
            }

            set
            {
                intelligentCallTransfer = value;
                // Each set is written to the settings file at once.
                SettingsPersistenceHelper.SetIntelligentCallTransfer(SettingsFileName, intelligentCallTransfer.Value);
            }
        }

        public static CallManager Instance
        {
            get { return instance; }
        }

        public bool IsDeviceBusy { get; private set; }
        public bool IsDeviceIdleBusy { get; private set; }

        public void SetSoftphone(ISoftphone softphone)
        {
            this.softphone = softphone;
            Logger.Write(softphone == null ? "LYNC connection lost" : "LYNC connection established");
        }

        public void SetHeadset(ITelephonyDevice headset)
        {
            this.headset = headset;

            // Update softphone with line status.
            if (headset != null)
            {
                IsDeviceBusy = headset.IsLineBusy;
                // A busy line is pushed to the softphone even when SetPresenceEnabled is off, and
                // the idle and busylight sync below is skipped.
                if (IsDeviceBusy)
                {
                    // Let busy state have precedence over idle
                    if (softphone != null)
                    {
                        softphone.UpdatePresence(IsDeviceBusy);
                    }
                    return;
                }

                // The idle-state sync runs only with a softphone connected and presence setting
                // enabled; otherwise no sync happens and no timer starts.
                if ((softphone != null) && SetPresenceEnabled)
                {
                    if (headset.IsSetBusylightSupported)
                    {
                        // Sync initial state 
                        PresenceSyncOnSetHeadset();
                    }
                    else
                    {
                        // Workaround: Headset reports IsSetBusylightSupported: false right after device is set. But eventually it becomes true.
                        // Sync presense on delay in order to let the device change the status for IsSetBusylightSupported.
                        Logger.Write("LYNC CallManager.SetHeadset, headset.IsSetBusylightSupported: false, starting presenceSyncTimer");
                        presenceSyncAttemptCount = 0;
                        // Counting restarts at zero; the first tick comes after 500 ms, then one
                        // every 5000 ms until DelayedPresenceSync cancels the timer.
                        presenceSyncTimer.Change(PRESENCE_SYNC_DUE_MS, PRESENCE_SYNC_PERIOD_MS);
                    }
                }
            }
            else
            {
                // With no headset there is nothing to wait for, so any pending retry is stopped.
                CancelPresenceSyncTimer();
            }
        }

        /// <summary>
        /// Reads headset and softphone without null checks, so callers check both first, as
        /// SetHeadset and DelayedPresenceSync do.
        /// </summary>
        private void PresenceSyncOnSetHeadset()
        {
            // Sync initial state
            IsDeviceIdleBusy = headset.IsBusylightOn;
            if (IsDeviceIdleBusy)
            {
                // Unlike base devices, the busylight is on when the headset is idle, so it's not a busy or line busy state.
                softphone.UpdatePresenceForIdleBusy(true);
            }
            else
            {
                // Let STMode decide whether to reflect Busy state by not specifying a specific busy state here.
                // STMode will check the softphone availability state at startup.
                softphone.UpdatePresenceBasedOnSoftphoneAvailability();
            }
        }

        private void CancelPresenceSyncTimer()
        {
            // Disables the timer without disposing it, so SetHeadset can start it again later.
            presenceSyncTimer.Change(Timeout.Infinite, Timeout.Infinite);
            presenceSyncAttemptCount = 0;
        }

        /// <summary>
        /// Timer callback. On a tick where the busylight has become settable, the timer is
        /// cancelled and the sync runs once; if the softphone is null at that moment, the timer is
        /// cancelled and no sync runs. The timer is also cancelled once the headset is gone or the
        /// tenth attempt is reached.
        /// </summary>
        private void DelayedPresenceSync(object state)
        {
            presenceSyncAttemptCount++;

            // Cancel timer when device informs us it supports busylight
            if (headset != null && headset.IsSetBusylightSupported)
            {
                CancelPresenceSyncTimer();
                if (softphone != null)
                {
                    PresenceSyncOnSetHeadset();
                }
            }
            else if (headset == null || presenceSyncAttemptCount == PRESENCE_SYNC_MAX_ATTEMPTS)
            {
                // We gave it a shot
                CancelPresenceSyncTimer();
            }
        }

        public bool IsSoftphoneAvailable()
        {
            return softphone != null;
        }

        /// <summary>
        /// Order matters. The state is saved first, and nothing is sent without a softphone. A busy
        /// line needs presence setting enabled, but a line going free is sent even with it off.
        /// Nothing is sent while the idle busylight is on.
        /// </summary>
        public void FromHeadsetLineBusyChanged(bool lineBusy)
        {
            // Save line busy state, so it can be reported to the softphone once it comes online.
            IsDeviceBusy = lineBusy;

            if (softphone == null) return;

            if (lineBusy && !SetPresenceEnabled) return;

            // Let idle busy state have precedence over line busy, since busy light is on when idle
            if (IsDeviceIdleBusy) return;

            lock (lockObject)
            {
                softphone.UpdatePresence(lineBusy);
            }
        }

        public void FromHeadsetIdleBusyChanged(bool idleBusy)
        {
            IsDeviceIdleBusy = idleBusy;

            // Unlike line busy, both true and false are dropped when presence setting is off,
            // though the state is still saved.
            if (softphone == null) return;

            if (!SetPresenceEnabled) return;

            lock (lockObject)
            {
                softphone.UpdatePresenceForIdleBusy(idleBusy);
            }
        }

        public void FromHeadsetJackConnected(bool connected)
        {
            if (softphone == null) return;

            // The first read of this property may load the setting from the settings file.
            if (!IntelligentCallTransfer)
            {
                Logger.Write("LYNC IntelligentCallTransfer is not enabled");
                return;
            }

            if (!connected)
            {
                softphone.JackDisconnected();
            }
            else
            {
                softphone.JackConnected();
            }
        }

        /// <summary>
        /// Acts only when a headset is set, presence setting is on and the headset reports it can
        /// set its busylight. An already locked headset is used as it is and left locked. Otherwise
        /// the headset is locked just for this call and unlocked after, and nothing is set if Lock
        /// returns false. Any exception is logged and not rethrown.
        /// </summary>
        public void SetBusyLight(bool state)
        {
            try
            {
                if (headset != null && SetPresenceEnabled)
                {
                    if (headset.IsSetBusylightSupported)
                    {
                        if (headset.IsLocked)
                        {
                            headset.SetBusylightState(state);
                        }
                        else if (headset.Lock())
                        {
                            headset.SetBusylightState(state);
                            headset.Unlock();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write("LYNC SetBusylightState exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Takes the same path as SetBusyLight(true), with its own log text.
        /// </summary>
        public void UpdateBusyLightStateOnPowerModeChange()
        {
            Logger.Write("LYNC UpdateBusyLightStateOnPowerModeChange:" + headset?.ToString());

            try
            {
                if (headset != null && SetPresenceEnabled)
                {
                    if (headset.IsSetBusylightSupported)
                    {
                        if (headset.IsLocked)
                        {
                            headset.SetBusylightState(true);
                        }
                        else if (headset.Lock())
                        {
                            headset.SetBusylightState(true);
                            headset.Unlock();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write("LYNC Set Busy light exception:" + ex.Message);
            }
        }
    }
}
