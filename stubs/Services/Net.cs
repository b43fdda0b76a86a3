// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Net (written from the game's call sites): no session is ever found, created or joined, and no traffic leaves the process.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType { PlayerMatch }
    public enum NetworkSessionState { Lobby, Playing }
    public enum NetworkSessionEndReason { HostEndedSession, Disconnected }

    [Flags]
    public enum SendDataOptions { None = 0, Reliable = 1, InOrder = 2, ReliableInOrder = 3 }

    public class NetworkSessionProperties
    {
        readonly int?[] values = new int?[8];

        public int? this[int index] { get { return values[index]; } set { values[index] = value; } }
    }

    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(IList<T> gamers) : base(gamers) { }
    }

    public class NetworkMachine
    {
        public GamerCollection<NetworkGamer> Gamers { get; } = new GamerCollection<NetworkGamer>(new List<NetworkGamer>());
    }

    public class NetworkGamer : Gamer
    {
        internal NetworkGamer() { }

        public byte Id { get; internal set; }
        public bool IsLocal { get { return this is LocalNetworkGamer; } }
        public bool HasLeftSession { get; internal set; }
        public NetworkMachine Machine { get; internal set; }
        public NetworkSession Session { get; internal set; }
        /// <summary>
        /// Always zero in this stub, whereas XNA measures the round trip to that gamer.
        /// </summary>
        public TimeSpan RoundtripTime { get { return TimeSpan.Zero; } }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        internal LocalNetworkGamer() { }

        public SignedInGamer SignedInGamer { get; internal set; }
        public bool IsReady { get; set; }
        public bool IsDataAvailable { get { return false; } }

        // Nothing is sent anywhere; the writer is emptied as after a real send.
        public void SendData(PacketWriter data, SendDataOptions options) { data.Clear(); }
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient) { data.Clear(); }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            throw new InvalidOperationException("No network data is available.");
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; private set; }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        public NetworkSessionEndedEventArgs(NetworkSessionEndReason reason) { EndReason = reason; }
        public NetworkSessionEndReason EndReason { get; private set; }
    }

    public class AvailableNetworkSession
    {
        internal AvailableNetworkSession() { }

        public int CurrentGamerCount { get { return 0; } }
        public NetworkSessionProperties SessionProperties { get; } = new NetworkSessionProperties();
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection() : base(new List<AvailableNetworkSession>()) { }

        public void Dispose() { }
    }

    public class NetworkSession : IDisposable
    {
        readonly List<NetworkGamer> allGamers = new List<NetworkGamer>();
        readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();

        // No session ever exists, so neither is raised.
        public event EventHandler<GamerJoinedEventArgs> GamerJoined { add { } remove { } }
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded { add { } remove { } }

        NetworkSession() { }

        public static IAsyncResult BeginFind(NetworkSessionType type, IEnumerable<SignedInGamer> localGamers,
            NetworkSessionProperties properties, AsyncCallback callback, object state)
        {
            return CompletedCall.Start(callback, state, new AvailableNetworkSessionCollection());
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return (AvailableNetworkSessionCollection)CompletedCall.End(result);
        }

        public static IAsyncResult BeginCreate(NetworkSessionType type, IEnumerable<SignedInGamer> localGamers,
            int maxGamers, int privateSlots, NetworkSessionProperties properties, AsyncCallback callback, object state)
        {
            // The failure is carried inside the result and only thrown when EndCreate calls
            // CompletedCall.End. The same happens with BeginJoin and EndJoin.
            return CompletedCall.Start(callback, state, new InvalidOperationException("Network play is not available."));
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return (NetworkSession)CompletedCall.End(result);
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession session, AsyncCallback callback, object state)
        {
            return CompletedCall.Start(callback, state, new InvalidOperationException("Network play is not available."));
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            return (NetworkSession)CompletedCall.End(result);
        }

        public GamerCollection<NetworkGamer> AllGamers { get { return new GamerCollection<NetworkGamer>(allGamers); } }
        public GamerCollection<LocalNetworkGamer> LocalGamers { get { return new GamerCollection<LocalNetworkGamer>(localGamers); } }
        public GamerCollection<NetworkGamer> RemoteGamers { get { return new GamerCollection<NetworkGamer>(allGamers.FindAll(g => !g.IsLocal)); } }
        public NetworkSessionProperties SessionProperties { get; } = new NetworkSessionProperties();
        public NetworkSessionState SessionState { get; private set; }
        /// <summary>
        /// Fixed true in this stub, whereas XNA reports whether this machine hosts the session.
        /// </summary>
        public bool IsHost { get { return true; } }
        public bool IsEveryoneReady { get { return localGamers.TrueForAll(g => g.IsReady); } }
        public bool IsDisposed { get; private set; }
        public bool AllowHostMigration { get; set; }
        public bool AllowJoinInProgress { get; set; }
        /// <summary>
        /// Fixed at zero and read-only in this stub, whereas XNA lets it be set to add artificial
        /// delay.
        /// </summary>
        public TimeSpan SimulatedLatency { get { return TimeSpan.Zero; } }

        public NetworkGamer FindGamerById(byte id)
        {
            return allGamers.Find(g => g.Id == id);
        }

        public void StartGame() { SessionState = NetworkSessionState.Playing; }
        /// <summary>
        /// Does nothing in this stub, whereas XNA's Update pumps network traffic and raises the
        /// session's events.
        /// </summary>
        public void Update() { }
        public void Dispose() { IsDisposed = true; }
    }

    // Packets are written to memory and read back in the same order (strings length-prefixed UTF-8); a send only empties the writer.
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream()) { }

        public void Write(Vector3 value)
        {
            Write(value.X); Write(value.Y); Write(value.Z);
        }

        internal void Clear() { BaseStream.SetLength(0); }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream()) { }

        public int Length { get { return (int)BaseStream.Length; } }
        public int Position { get { return (int)BaseStream.Position; } }

        public Vector3 ReadVector3()
        {
            return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        }
    }
}
