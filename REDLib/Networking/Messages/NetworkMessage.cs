using System;
using System.IO;
using System.Text;

namespace REDLib.Networking.Messages
{
    /// <summary>One packet: read from what a Client received, or written to be sent.</summary>
    public partial class NetworkMessage : IDisposable
    {
        private readonly MemoryStream Stream;
        private readonly BinaryReader Reader;
        private readonly BinaryWriter Writer;

        public NETCOMMAND Command { get; }

        /// <summary>The connection a received message came from.</summary>
        public Client Client { get; }

        public NetworkMessage(NETCOMMAND command)
        {
            Command = command;
            Stream = new MemoryStream();
            Writer = new BinaryWriter(Stream);
        }

        public NetworkMessage(Client client, NETCOMMAND command, byte[] payload)
        {
            Client = client;
            Command = command;
            Stream = new MemoryStream(payload, false);
            Reader = new BinaryReader(Stream);
        }

        public int Length => (int)Stream.Length;

        public int RemainingBytes => (int)(Stream.Length - Stream.Position);

        #region Read

        public byte ReadByte() => Reader.ReadByte();
        public bool ReadBoolean() => Reader.ReadByte() != 0;
        public ushort ReadUInt16() => Reader.ReadUInt16();
        public int ReadInt32() => Reader.ReadInt32();
        public uint ReadUInt32() => Reader.ReadUInt32();
        public long ReadInt64() => Reader.ReadInt64();
        public ulong ReadUInt64() => Reader.ReadUInt64();

        public byte[] ReadBytes(int count)
        {
            if (count > RemainingBytes)
                throw new EndOfStreamException();
            return Reader.ReadBytes(count);
        }

        /// <summary>A string of a fixed length, padded with 0 bytes.</summary>
        public string ReadString(int length)
        {
            byte[] bytes = ReadBytes(length);
            int end = Array.IndexOf(bytes, (byte)0);
            return System.Text.Encoding.UTF8.GetString(bytes, 0, end < 0 ? bytes.Length : end);
        }

        /// <summary>Reads a structure: T is made by its constructor that takes the message.</summary>
        public T Construct<T>() => (T)Activator.CreateInstance(typeof(T), this);

        #endregion

        #region Write

        public void Write(byte value) => Writer.Write(value);
        public void Write(sbyte value) => Writer.Write(value);
        public void Write(bool value) => Writer.Write((byte)(value ? 1 : 0));
        public void Write(short value) => Writer.Write(value);
        public void Write(ushort value) => Writer.Write(value);
        public void Write(int value) => Writer.Write(value);
        public void Write(uint value) => Writer.Write(value);
        public void Write(long value) => Writer.Write(value);
        public void Write(ulong value) => Writer.Write(value);
        public void Write(float value) => Writer.Write(value);
        public void Write(byte[] value) => Writer.Write(value);

        /// <summary>Writes a string into a fixed length, cut or padded with 0 bytes.</summary>
        public void Write(string value, int length)
        {
            var bytes = new byte[length];
            if (value != null)
            {
                byte[] text = System.Text.Encoding.UTF8.GetBytes(value);
                Buffer.BlockCopy(text, 0, bytes, 0, Math.Min(text.Length, length));
            }
            Writer.Write(bytes);
        }

        /// <summary>Changes one byte already written into the payload (a field set after construction).</summary>
        protected void Overwrite(int offset, byte value)
        {
            Writer.Flush();
            if (offset < 0 || offset >= Stream.Length)
                throw new ArgumentOutOfRangeException(nameof(offset));
            Stream.GetBuffer()[offset] = value;
        }

        #endregion

        /// <summary>The command followed by the payload.</summary>
        public byte[] GetBody()
        {
            byte[] payload = Stream.ToArray();
            var body = new byte[payload.Length + 2];
            body[0] = (byte)((ushort)Command & 0xFF);
            body[1] = (byte)((ushort)Command >> 8);
            Buffer.BlockCopy(payload, 0, body, 2, payload.Length);
            return body;
        }

        /// <summary>Sends to a game client; a true flush sends at once, as every send here does.</summary>
        public void Send(Client client, bool flush = false) => client?.Send(this);

        /// <summary>Sends to another server (world manager, game log, another zone).</summary>
        public void SendLocal(Client client, bool flush = false) => client?.Send(this);

        public void Dispose()
        {
            Stream.Dispose();
        }
    }
}
