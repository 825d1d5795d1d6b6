/*
 * Constructs the client that links the softphone's COM events to the call logic. It keeps the form
 * and status callback, binds its handler methods to delegate fields, subscribes to the COM
 * object's events and builds the reconnect timer. It then starts the Mono dispatcher pump on the
 * same thread so that the timer's ticks are delivered.
 */
namespace GaldeviaOneXIntegration_Part.Integration
{
    using HeadSetInterfaceLib;
    using System;
    using System.Collections.Generic;
    using System.Windows.Threading;

    internal partial class GaldeviaClient
    {
        /// <summary>
        /// Runs on the form's thread (MainForm.Initialize), so the retry timer ticks there. Creates
        /// the softphone's COM object and hooks its events; nothing talks to the softphone until
        /// Connect arms the timer and a tick finds the softphone running.
        /// </summary>
        public GaldeviaClient(MainForm mainForm, UpdateStatusMessageDelegate statusMessageDelegate)
        {
            this.mainForm = mainForm;
            this.statusMessageDelegate = statusMessageDelegate;
            // Starts empty; per-line call states are added later.
            phoneLines = new List<CallStateHelper>();
            // The same shared CallManager that HeadsetProvider hands the current headset to.
            callManager = CallManager.Instance;

            // Each handler method is bound to a delegate once and stored in a field, so one
            // instance per method exists for the client's lifetime.
            acceptCallDel = AcceptCallD;
            rejectCallDel = RejectCallD;
            endCallDel = EndCallD;
            setCallOnHoldDel = SetCallOnHoldD;
            resumeHeldCallDel = ResumeHeldCallD;
            dialDel = DialD;
            setMicrophoneMuteDel = SetMicrophoneMuteD;

            galdeviaEstablishedEventDel = GaldeviaEstablishedEventD;
            galdeviaHeldEventDel = GaldeviaHeldEventD;
            galdeviaIncomingSessionEventDel = GaldeviaIncomingSessionEventD;
            galdeviaMuteStateEventDel = GaldeviaMuteStateEventD;
            galdeviaSessionCreatedEventDel = GaldeviaSessionCreatedEventD;
            galdeviaSessionEndedEventDel = GaldeviaSessionEndedEventD;
            galdeviaSessionUpdatedEventExDel = GaldeviaSessionUpdatedEventExD;
            galdeviaUnheldEventDel = GaldeviaUnheldEventD;

            // Eight events are hooked. The Ex variants of SessionCreated and IncomingSession are
            // not hooked, and SessionUpdatedEventEx is used in place of SessionUpdatedEvent.
            galdeviaInterface = new GaldeviaHeadsetInterface();
            galdeviaInterface.IncomingSessionEvent += GaldeviaIncomingSessionEvent;
            galdeviaInterface.SessionCreatedEvent += GaldeviaSessionCreatedEvent;
            galdeviaInterface.SessionEndedEvent += GaldeviaSessionEndedEvent;
            galdeviaInterface.SessionUpdatedEventEx += GaldeviaSessionUpdatedEventEx;
            galdeviaInterface.EstablishedEvent += GaldeviaEstablishedEvent;
            galdeviaInterface.HeldEvent += GaldeviaHeldEvent;
            galdeviaInterface.UnheldEvent += GaldeviaUnheldEvent;
            galdeviaInterface.MuteStateEvent += GaldeviaMuteStateEvent;

            // Created stopped, and a DispatcherTimer ticks on the dispatcher of the creating
            // thread, here the form's thread.
            connectRetryTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(CONNECT_RETRY_INTERVAL_MS) };
            connectRetryTimer.Tick += Reconnect;
            // Under Mono this lets this thread's dispatcher deliver the timer's ticks; elsewhere
            // it returns at once.
            MonoDispatcherPump.StartOnCurrentThread();
        }
    }
}
