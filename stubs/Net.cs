// Stand-in for XNA's Microsoft.Xna.Framework.Net (network session: plain stand-in): packets are
// real binary data, and the session is this machine alone: what a local gamer sends is delivered,
// at the next Update, to every local gamer of the session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Microsoft.Xna.Framework.Net
{
    public enum SendDataOptions
    {
        ReliableInOrder
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream(), Encoding.UTF8)
        {
        }

        // Returns the bytes written so far and empties the writer, as sending does in XNA.
        internal byte[] TakeData()
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            Flush();
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream(), Encoding.UTF8)
        {
        }

        public int Length
        {
            get { return (int)BaseStream.Length; }
        }

        public int Position
        {
            get { return (int)BaseStream.Position; }
        }

        internal void SetData(byte[] data)
        {
            BaseStream.SetLength(0);
            BaseStream.Write(data, 0, data.Length);
            BaseStream.Position = 0;
        }
    }

    public class NetworkGamer
    {
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        private NetworkSession session;
        private Queue<KeyValuePair<NetworkGamer, byte[]>> received = new Queue<KeyValuePair<NetworkGamer, byte[]>>();

        internal LocalNetworkGamer(NetworkSession session)
        {
            this.session = session;
        }

        public bool IsDataAvailable
        {
            get { return received.Count > 0; }
        }

        public void SendData(PacketWriter data, SendDataOptions options)
        {
            session.Send(this, data.TakeData());
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            if (received.Count == 0)
                throw new InvalidOperationException("No packet is available.");
            KeyValuePair<NetworkGamer, byte[]> packet = received.Dequeue();
            sender = packet.Key;
            data.SetData(packet.Value);
            return packet.Value.Length;
        }

        internal void Deliver(KeyValuePair<NetworkGamer, byte[]> packet)
        {
            received.Enqueue(packet);
        }
    }

    public class NetworkSession
    {
        private List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        private List<KeyValuePair<NetworkGamer, byte[]>> outgoing = new List<KeyValuePair<NetworkGamer, byte[]>>();

        private NetworkSession()
        {
        }

        /// <summary>
        /// Creates a session of this machine with one local gamer.
        /// </summary>
        public static NetworkSession Create()
        {
            NetworkSession session = new NetworkSession();
            session.localGamers.Add(new LocalNetworkGamer(session));
            return session;
        }

        public IList<LocalNetworkGamer> LocalGamers
        {
            get { return localGamers; }
        }

        internal void Send(NetworkGamer sender, byte[] packet)
        {
            outgoing.Add(new KeyValuePair<NetworkGamer, byte[]>(sender, packet));
        }

        /// <summary>
        /// Delivers the packets sent since the last Update.
        /// </summary>
        public void Update()
        {
            foreach (KeyValuePair<NetworkGamer, byte[]> packet in outgoing)
                foreach (LocalNetworkGamer gamer in localGamers)
                    gamer.Deliver(packet);
            outgoing.Clear();
        }
    }
}
