/*
 * Supplies the transport-independent half of a protocol connection: subclasses push packets out
 * through DoSendAsync and feed incoming ones to OnPacketReceived. Every send first passes
 * PrepareSend, is logged, and is then handed to the subclass. Each send is bracketed by the
 * OnBeforeSendAsync/OnAfterSendAsync hooks, whose state object travels from one to the other. The
 * request/response path also waits on a PacketAwaiter and maps timeouts and NACK replies to
 * exceptions.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.LanvaRen.Logging;
using static System.TimeSpan;

namespace CytaDor.DeviceApis.LanvaRen
{
    public abstract class GnProtocolBase : IGnProtocol, IGnProtocolListener
    {
        private bool isDisposed;
        private readonly PacketIdSequence packetIdSequence = PacketIdSequence.New();
        private readonly IGnpPacketLogger packetLogger = GnpPacketLogger.Create();
        private readonly PacketAwaiter awaiter;
        private readonly TaskScheduler stateTaskScheduler;

        public TimeSpan ResponseTimeout { get; set; } = FromSeconds(5);
        public event EventHandler<GnProtocolPacketInputEventArgs> GnProtocolEventPacketReceived;
        public event EventHandler<GnProtocolPacketInputEventArgs> GnProtocolReplyPacketReceived;

        protected abstract Task DoSendAsync(GnpPacket packet, CancellationToken cancellationToken);

        /// <summary>
        /// Captures TaskScheduler.Current at construction; the request/response path later runs its
        /// send hooks on that scheduler.
        /// </summary>
        protected GnProtocolBase() : this(TaskScheduler.Current)
        {
        }

        protected GnProtocolBase(TaskScheduler stateTaskScheduler)
        {
            awaiter = new PacketAwaiter(this);
            this.stateTaskScheduler = stateTaskScheduler;
        }

        /// <summary>
        /// Sends without awaiting a reply, and runs the hooks on the caller's context rather than
        /// the captured scheduler. OnAfterSendAsync still runs when the send throws.
        /// </summary>
        public async Task SendGnProtocolPacketAsync(GnpPacket packet, CancellationToken cancellationToken)
        {
            PrepareSend(packet);
            var state = await OnBeforeSendAsync();
            try
            {
                await Send(packet, cancellationToken);
            }
            finally
            {
                await OnAfterSendAsync(state);
            }
        }

        /// <summary>
        /// Whatever this returns is passed unchanged to OnAfterSendAsync for the same send; the
        /// base returns null.
        /// </summary>
        protected virtual Task<object> OnBeforeSendAsync()
        {
            return Task.FromResult<object>(null);
        }

        private async Task Send(GnpPacket packet, CancellationToken cancellationToken)
        {
            packetLogger.LogGnpPacket(PacketDirection.Out, packet);
            await DoSendAsync(packet, cancellationToken);
        }

        protected virtual Task OnAfterSendAsync(object state)
        {
            return Task.CompletedTask;
        }

        public async Task<GnpPacket> SendGnProtocolPacketAndWaitForResponseAsync(
            GnpPacket packet,
            TimeSpan responseTimeout,
            CancellationToken cancellationToken)
        {
            PrepareSend(packet);
            object state = await TaskRunner.Run(OnBeforeSendAsync, stateTaskScheduler);
            using (CancellationTokenSource timeoutSource = new CancellationTokenSource(responseTimeout))
            {
                CancellationTokenSource linkedSource =
                    CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutSource.Token);
                using (linkedSource)
                {
                    // The wait starts before the packet is sent, so the awaiter is already
                    // listening if the reply arrives while Send is finishing. Either the caller's
                    // token or the timeout cancels it.
                    Task<GnpPacket> replyTask = awaiter.WaitForReplyTo(packet, linkedSource.Token);
                    GnpPacket reply;
                    try
                    {
                        await Send(packet, linkedSource.Token);
                        try
                        {
                            reply = await replyTask;
                        }
                        catch (OperationCanceledException)
                        {
                            // Only the timeout source decides here: if it has fired, the
                            // cancellation becomes a TimeoutException even when the caller also
                            // cancelled. A cancellation by the caller alone is rethrown as is.
                            if (timeoutSource.IsCancellationRequested)
                            {
                                throw new TimeoutException($"No reply received after {responseTimeout}");
                            }
                            throw;
                        }
                    }
                    finally
                    {
                        // Runs after a reply, a timeout or a send failure alike, so every before
                        // hook is paired with an after hook.
                        await TaskRunner.Run(() => OnAfterSendAsync(state), stateTaskScheduler);
                    }

                    // A NACK arrives as an ordinary reply and is turned into an exception only
                    // after the after hook has run; any other reply, ACK included, is returned.
                    switch (reply.Subcommand)
                    {
                        case NACKSubcommand nackSubcommand: throw new GnpNackException(nackSubcommand);
                        default: return reply;
                    }
                }
            }
        }

        private void PrepareSend(GnpPacket packet)
        {
            if (isDisposed)
            {
                throw new ConnectionClosedException();
            }
            if (packet == null)
            {
                throw new ArgumentNullException(nameof(packet));
            }

            // Ids come from this instance's own sequence, so separate connections draw from
            // separate counters.
            packet.PacketId.EnsureId(packetIdSequence);
        }

        protected void OnPacketReceived(GnpPacket packet)
        {
            packetLogger.LogGnpPacket(PacketDirection.In, packet);
            // Only Reply and Event packets raise events; any other type is logged and then
            // dropped.
            if (packet.Type == PacketType.Reply)
            {
                GnProtocolReplyPacketReceived?.Invoke(this, 
                    new GnProtocolPacketInputEventArgs(packet));
            }
            else if (packet.Type == (byte)PacketType.Event)
            {
                GnProtocolEventPacketReceived?.Invoke(this, 
                    new GnProtocolPacketInputEventArgs(packet));
            }
        }

        protected void CancelWaitingReplies() => awaiter.CancelAllWaitHandles();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path disposes the awaiter and marks the instance closed, and it does
        /// so at most once. The finalizer's call with false does nothing in this class.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !isDisposed)
            {
                awaiter.Dispose();
                isDisposed = true;
            }
        }

        ~GnProtocolBase()
        {
            Dispose(false);
        }
    }
}
