// STAND-IN: the world manager server, the game log server and the game client, which can't be had here.
// It listens (world manager, game log) or connects (game client), does the seed and XOR handshake, prints each packet
// it receives as its command name and payload, and sends each line typed on its standard input:
//   COMMAND_NAME field field ...   with fields  u8:N i8:N u16:N i16:N u32:N i32:N u64:N i64:N bool:0|1 strLEN:text hex:0a0b
// Usage: StandIn.exe listen PORT | StandIn.exe connect HOST PORT
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using REDLib.Networking;
using REDLib.Networking.Messages;

namespace StandIn
{
    internal static class Program
    {
        private static Socket Peer;
        private static bool Accepted;
        private static int SendIndex = -1, ReceiveIndex = -1;

        private static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "listen")
            {
                var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[1]));
                listener.Start();
                Console.WriteLine($"listening on 127.0.0.1:{args[1]}");
                new Thread(() =>
                {
                    while (true)
                    {
                        var socket = listener.AcceptSocket();
                        ushort seed = (ushort)new Random().Next(XorKey.Length);
                        Peer = socket;
                        Accepted = true;
                        ReceiveIndex = seed;
                        Console.WriteLine($"accepted {socket.RemoteEndPoint}, seed {seed}");
                        var message = new NetworkMessage(NETCOMMAND.NC_MISC_SEED_ACK);
                        message.Write(seed);
                        Send(message);
                        new Thread(() => Receive(socket)) { IsBackground = true }.Start();
                    }
                }) { IsBackground = true }.Start();
            }
            else if (args.Length == 3 && args[0] == "connect")
            {
                Peer = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                Peer.Connect(args[1], int.Parse(args[2]));
                Console.WriteLine($"connected to {args[1]}:{args[2]}");
                new Thread(() => Receive(Peer)) { IsBackground = true }.Start();
            }
            else
            {
                Console.Error.WriteLine("usage: StandIn.exe listen PORT | StandIn.exe connect HOST PORT");
                return 2;
            }

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                try
                {
                    Send(Parse(line.Trim()));
                }
                catch (Exception e)
                {
                    Console.WriteLine($"!! {e.Message}");
                }
            }
            // keep serving when standard input ends
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private static NetworkMessage Parse(string line)
        {
            string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var message = new NetworkMessage((NETCOMMAND)Enum.Parse(typeof(NETCOMMAND), parts[0]));
            for (int i = 1; i < parts.Length; i++)
            {
                int colon = parts[i].IndexOf(':');
                string type = parts[i].Substring(0, colon), value = parts[i].Substring(colon + 1);
                var ci = CultureInfo.InvariantCulture;
                switch (type)
                {
                    case "u8": message.Write(byte.Parse(value, ci)); break;
                    case "i8": message.Write(sbyte.Parse(value, ci)); break;
                    case "u16": message.Write(ushort.Parse(value, ci)); break;
                    case "i16": message.Write(short.Parse(value, ci)); break;
                    case "u32": message.Write(uint.Parse(value, ci)); break;
                    case "i32": message.Write(int.Parse(value, ci)); break;
                    case "u64": message.Write(ulong.Parse(value, ci)); break;
                    case "i64": message.Write(long.Parse(value, ci)); break;
                    case "bool": message.Write(value == "1" || value == "true"); break;
                    case "hex": message.Write(Hex(value)); break;
                    default:
                        if (!type.StartsWith("str"))
                            throw new FormatException("unknown field type " + type);
                        message.Write(value.Replace("\\s", " "), int.Parse(type.Substring(3), ci));
                        break;
                }
            }
            return message;
        }

        private static byte[] Hex(string hex)
        {
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }

        private static void Crypt(byte[] data, ref int index)
        {
            for (int i = 0; i < data.Length; i++)
            {
                data[i] ^= XorKey.Table[index];
                index = (index + 1) % XorKey.Length;
            }
        }

        private static void Send(NetworkMessage message)
        {
            byte[] body = message.GetBody();
            if (!Accepted && SendIndex >= 0)
                Crypt(body, ref SendIndex);
            var packet = new MemoryStream();
            if (body.Length < 256)
                packet.WriteByte((byte)body.Length);
            else
            {
                packet.WriteByte(0);
                packet.WriteByte((byte)(body.Length & 0xFF));
                packet.WriteByte((byte)(body.Length >> 8));
            }
            packet.Write(body, 0, body.Length);
            Peer.Send(packet.ToArray());
            Console.WriteLine($"-> {message.Command}");
        }

        private static void Receive(Socket socket)
        {
            var stream = new NetworkStream(socket);
            try
            {
                while (true)
                {
                    int length = stream.ReadByte();
                    if (length < 0)
                        break;
                    if (length == 0)
                        length = stream.ReadByte() | (stream.ReadByte() << 8);
                    var body = new byte[length];
                    for (int read = 0; read < length;)
                    {
                        int n = stream.Read(body, read, length - read);
                        if (n <= 0)
                            throw new EndOfStreamException();
                        read += n;
                    }
                    if (Accepted)
                        Crypt(body, ref ReceiveIndex);
                    var command = (NETCOMMAND)(body[0] | (body[1] << 8));
                    if (!Accepted && command == NETCOMMAND.NC_MISC_SEED_ACK)
                        SendIndex = (body[2] | (body[3] << 8)) % XorKey.Length;
                    var text = new StringBuilder();
                    for (int i = 2; i < body.Length; i++)
                        text.Append(body[i].ToString("x2"));
                    Console.WriteLine($"<- {command} {text}");
                }
            }
            catch (IOException)
            {
            }
            Console.WriteLine("connection closed");
        }
    }
}
