// Stand-in for SQL Server, for running the push stage off Windows. It speaks just enough TDS for
// Mono's SqlClient: PRELOGIN (encryption not supported), LOGIN7 checked against the one user and
// password given on its command line, and SQL batches, each answered with DONE after its text is
// appended to the log file (followed by a GO line). It keeps no tables and returns no rows.
// Usage: dotnet SqlServer.dll PORT LOGFILE USER PASSWORD
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServer
{
    internal static class Program
    {
        private const byte PacketSqlBatch = 0x01;
        private const byte PacketReply = 0x04;
        private const byte PacketLogin7 = 0x10;
        private const byte PacketPrelogin = 0x12;

        private static readonly object LogLock = new object();
        private static string _logFile;
        private static string _user;
        private static string _password;

        private static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            _logFile = args[1];
            _user = args[2];
            _password = args[3];
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine(string.Format("Listening on 127.0.0.1:{0}", port));
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread thread = new Thread(() => Serve(client));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] message;
                    while (ReadMessage(stream, out type, out message))
                    {
                        switch (type)
                        {
                            case PacketPrelogin:
                                SendMessage(stream, Prelogin());
                                break;
                            case PacketLogin7:
                                SendMessage(stream, Login(message));
                                break;
                            case PacketSqlBatch:
                                int headersLength = BitConverter.ToInt32(message, 0);
                                string sql = Encoding.Unicode.GetString(message, headersLength, message.Length - headersLength);
                                lock (LogLock)
                                {
                                    File.AppendAllText(_logFile, sql + Environment.NewLine + "GO" + Environment.NewLine);
                                }
                                SendMessage(stream, Done(0));
                                break;
                            default:
                                SendMessage(stream, Done(0));
                                break;
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Reads packets up to the one whose status has the end-of-message bit, and joins their data.
        /// </summary>
        private static bool ReadMessage(Stream stream, out byte type, out byte[] message)
        {
            MemoryStream data = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            message = null;
            while (true)
            {
                if (!ReadExactly(stream, header, 8))
                {
                    return false;
                }
                type = header[0];
                int length = (header[2] << 8) | header[3];
                byte[] body = new byte[length - 8];
                if (!ReadExactly(stream, body, body.Length))
                {
                    return false;
                }
                data.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                {
                    message = data.ToArray();
                    return true;
                }
            }
        }

        private static bool ReadExactly(Stream stream, byte[] buffer, int count)
        {
            int offset = 0;
            while (offset < count)
            {
                int read = stream.Read(buffer, offset, count - offset);
                if (read <= 0)
                {
                    return false;
                }
                offset += read;
            }
            return true;
        }

        private static void SendMessage(Stream stream, byte[] data)
        {
            byte[] packet = new byte[data.Length + 8];
            packet[0] = PacketReply;
            packet[1] = 0x01;
            packet[2] = (byte)(packet.Length >> 8);
            packet[3] = (byte)packet.Length;
            packet[6] = 1;
            Buffer.BlockCopy(data, 0, packet, 8, data.Length);
            stream.Write(packet, 0, packet.Length);
        }

        /// <summary>
        /// VERSION and ENCRYPTION (2: not supported) options, then the terminator and their data.
        /// </summary>
        private static byte[] Prelogin()
        {
            return new byte[]
            {
                0x00, 0x00, 0x0B, 0x00, 0x06,
                0x01, 0x00, 0x11, 0x00, 0x01,
                0xFF,
                0x10, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x02
            };
        }

        private static byte[] Login(byte[] login)
        {
            string user = LoginString(login, 40, false);
            string password = LoginString(login, 44, true);
            MemoryStream reply = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(reply);
            if (user != _user || password != _password)
            {
                WriteError(writer, 18456, string.Format("Login failed for user '{0}'.", user));
                writer.Write(Done(0x0002));
                return reply.ToArray();
            }
            // ENVCHANGE 7: the collation (LCID 0x0409, case-insensitive, sort id 52).
            writer.Write((byte)0xE3);
            writer.Write((ushort)8);
            writer.Write(new byte[] { 0x07, 0x05, 0x09, 0x04, 0xD0, 0x00, 0x34, 0x00 });
            // LOGINACK for TDS 7.4.
            byte[] programName = Encoding.Unicode.GetBytes("SqlServer stand-in");
            writer.Write((byte)0xAD);
            writer.Write((ushort)(1 + 4 + 1 + programName.Length + 4));
            writer.Write((byte)0x01);
            writer.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            writer.Write((byte)(programName.Length / 2));
            writer.Write(programName);
            writer.Write(new byte[] { 0x0F, 0x00, 0x00, 0x00 });
            writer.Write(Done(0));
            return reply.ToArray();
        }

        /// <summary>
        /// A LOGIN7 string from its offset and character count at the given place in the fixed part.
        /// The password's bytes have their nibbles swapped and are XORed with 0xA5.
        /// </summary>
        private static string LoginString(byte[] login, int place, bool isPassword)
        {
            int offset = BitConverter.ToUInt16(login, place);
            int length = BitConverter.ToUInt16(login, place + 2) * 2;
            byte[] text = new byte[length];
            Buffer.BlockCopy(login, offset, text, 0, length);
            if (isPassword)
            {
                for (int i = 0; i < text.Length; i++)
                {
                    int value = text[i] ^ 0xA5;
                    text[i] = (byte)(((value << 4) | (value >> 4)) & 0xFF);
                }
            }
            return Encoding.Unicode.GetString(text);
        }

        private static void WriteError(BinaryWriter writer, int number, string text)
        {
            byte[] message = Encoding.Unicode.GetBytes(text);
            writer.Write((byte)0xAA);
            writer.Write((ushort)(4 + 1 + 1 + 2 + message.Length + 1 + 1 + 4));
            writer.Write(number);
            writer.Write((byte)1);
            writer.Write((byte)14);
            writer.Write((ushort)(message.Length / 2));
            writer.Write(message);
            writer.Write((byte)0);
            writer.Write((byte)0);
            writer.Write(0);
        }

        private static byte[] Done(ushort status)
        {
            byte[] done = new byte[13];
            done[0] = 0xFD;
            done[1] = (byte)status;
            done[2] = (byte)(status >> 8);
            return done;
        }
    }
}
