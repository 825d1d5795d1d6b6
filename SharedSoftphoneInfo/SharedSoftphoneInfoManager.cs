using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace SharedSoftphoneInfo
{
    /// <summary>
    /// The softphone information shared between the softphone's headset driver and the integration
    /// parts of other processes: one file per user under a well-known folder, read and written under
    /// a file lock, so every instance in every process sees the same values. Each write raises
    /// SharedInfoUpdated in every instance, in this and in other processes. The shared state lives as
    /// long as a client is registered; when the last one unregisters it starts over empty.
    /// </summary>
    public class SharedSoftphoneInfoManager : IDisposable
    {
        /// <summary>
        /// File locks keep other processes out; instances of one process share the lock holder, so
        /// they also wait for each other here.
        /// </summary>
        private static readonly object ProcessLock = new object();

        private const int PollIntervalMs = 100;

        private readonly string sharedFilePath;
        private readonly Timer pollTimer;
        private long lastSeenVersion;
        private Guid clientId;
        private bool disposed;

        public event EventHandler SharedInfoUpdated;

        public SharedSoftphoneInfoManager()
        {
            sharedFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "SharedSoftphoneInfo", "SharedSoftphoneInfo.dat");
            Directory.CreateDirectory(Path.GetDirectoryName(sharedFilePath));
            lastSeenVersion = Read().Version;
            pollTimer = new Timer(Poll, null, PollIntervalMs, Timeout.Infinite);
        }

        /// <summary>
        /// Number of registered clients, in all processes.
        /// </summary>
        public int ReferenceCount => Read().Clients.Count;

        public string SoftphoneName
        {
            get => Read().SoftphoneName;
            set => Update(s => s.SoftphoneName = value ?? string.Empty);
        }

        public bool IsSoftphoneConnected
        {
            get => Read().IsSoftphoneConnected;
            set => Update(s => s.IsSoftphoneConnected = value);
        }

        public bool IsSoftphoneReady
        {
            get => Read().IsSoftphoneReady;
            set => Update(s => s.IsSoftphoneReady = value);
        }

        public bool IsInFocus
        {
            get => Read().IsInFocus;
            set => Update(s => s.IsInFocus = value);
        }

        public string CallControlDeviceName
        {
            get => Read().CallControlDeviceName;
            set => Update(s => s.CallControlDeviceName = value ?? string.Empty);
        }

        public string AudioInputDeviceName
        {
            get => Read().AudioInputDeviceName;
            set => Update(s => s.AudioInputDeviceName = value ?? string.Empty);
        }

        public string AudioOutputDeviceName
        {
            get => Read().AudioOutputDeviceName;
            set => Update(s => s.AudioOutputDeviceName = value ?? string.Empty);
        }

        /// <summary>
        /// Counts this instance as a client under the given id until UnregisterClient.
        /// </summary>
        public void RegisterClient(Guid id)
        {
            clientId = id;
            Update(s => s.Clients.Add(id));
        }

        public void UnregisterClient()
        {
            Update(s =>
            {
                s.Clients.Remove(clientId);
                if (s.Clients.Count == 0)
                {
                    s.Clear();
                }
            });
        }

        public void Dispose()
        {
            lock (pollTimer)
            {
                disposed = true;
                pollTimer.Dispose();
            }
        }

        private void Poll(object state)
        {
            long version = Read().Version;
            if (version != lastSeenVersion)
            {
                lastSeenVersion = version;
                SharedInfoUpdated?.Invoke(this, EventArgs.Empty);
            }

            lock (pollTimer)
            {
                if (!disposed)
                {
                    pollTimer.Change(PollIntervalMs, Timeout.Infinite);
                }
            }
        }

        private SharedState Read()
        {
            SharedState state = null;
            WithLockedFile(file => state = SharedState.Load(file));
            return state;
        }

        private void Update(Action<SharedState> change)
        {
            WithLockedFile(file =>
            {
                var state = SharedState.Load(file);
                change(state);
                state.Version++;
                state.Save(file);
            });
        }

        private void WithLockedFile(Action<FileStream> action)
        {
            lock (ProcessLock)
            {
                using (var file = new FileStream(sharedFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    // LockFile does not wait; another process holds the lock only for one read or
                    // write.
                    while (true)
                    {
                        try
                        {
                            file.Lock(0, 1);
                            break;
                        }
                        catch (IOException)
                        {
                            Thread.Sleep(1);
                        }
                    }

                    try
                    {
                        action(file);
                    }
                    finally
                    {
                        file.Unlock(0, 1);
                    }
                }
            }
        }

        private sealed class SharedState
        {
            public long Version;
            public List<Guid> Clients = new List<Guid>();
            public string SoftphoneName = string.Empty;
            public bool IsSoftphoneConnected;
            public bool IsSoftphoneReady;
            public bool IsInFocus;
            public string CallControlDeviceName = string.Empty;
            public string AudioInputDeviceName = string.Empty;
            public string AudioOutputDeviceName = string.Empty;

            /// <summary>
            /// Everything but the version, which keeps counting so that every instance sees the
            /// change.
            /// </summary>
            public void Clear()
            {
                Clients.Clear();
                SoftphoneName = CallControlDeviceName = AudioInputDeviceName = AudioOutputDeviceName = string.Empty;
                IsSoftphoneConnected = IsSoftphoneReady = IsInFocus = false;
            }

            /// <summary>
            /// An empty file is the initial state.
            /// </summary>
            public static SharedState Load(FileStream file)
            {
                var state = new SharedState();
                if (file.Length == 0)
                {
                    return state;
                }

                file.Position = 0;
                var reader = new BinaryReader(file);
                state.Version = reader.ReadInt64();
                int clients = reader.ReadInt32();
                for (int i = 0; i < clients; i++)
                {
                    state.Clients.Add(new Guid(reader.ReadBytes(16)));
                }
                state.SoftphoneName = reader.ReadString();
                state.IsSoftphoneConnected = reader.ReadBoolean();
                state.IsSoftphoneReady = reader.ReadBoolean();
                state.IsInFocus = reader.ReadBoolean();
                state.CallControlDeviceName = reader.ReadString();
                state.AudioInputDeviceName = reader.ReadString();
                state.AudioOutputDeviceName = reader.ReadString();
                return state;
            }

            public void Save(FileStream file)
            {
                var buffer = new MemoryStream();
                var writer = new BinaryWriter(buffer);
                writer.Write(Version);
                writer.Write(Clients.Count);
                foreach (var client in Clients)
                {
                    writer.Write(client.ToByteArray());
                }
                writer.Write(SoftphoneName);
                writer.Write(IsSoftphoneConnected);
                writer.Write(IsSoftphoneReady);
                writer.Write(IsInFocus);
                writer.Write(CallControlDeviceName);
                writer.Write(AudioInputDeviceName);
                writer.Write(AudioOutputDeviceName);
                writer.Flush();

                file.Position = 0;
                file.SetLength(0);
                buffer.WriteTo(file);
                file.Flush();
            }
        }
    }
}
