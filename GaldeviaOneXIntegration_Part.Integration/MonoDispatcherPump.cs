using System;
using System.Windows.Threading;

namespace GaldeviaOneXIntegration_Part.Integration
{
    /// <summary>
    /// On Windows the WinForms message loop also delivers the thread's Dispatcher work (a
    /// DispatcherTimer ticks through a window message). Mono's WindowsBase keeps that work in a
    /// queue that only Dispatcher.Run or PushFrame empties, so under Mono a WinForms timer on the
    /// same thread lets the dispatcher run what is due. Does nothing on .NET Framework.
    /// </summary>
    internal static class MonoDispatcherPump
    {
        private const int PUMP_INTERVAL_MS = 100;

        public static void StartOnCurrentThread()
        {
            if (Type.GetType("Mono.Runtime") == null)
            {
                return;
            }

            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            var pump = new System.Windows.Forms.Timer { Interval = PUMP_INTERVAL_MS };
            pump.Tick += (sender, e) =>
            {
                // The frame ends once everything queued before it has run.
                var frame = new DispatcherFrame();
                dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, (Action)(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
            };
            pump.Start();
        }
    }
}
