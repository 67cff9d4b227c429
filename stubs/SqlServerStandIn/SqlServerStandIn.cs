// Stand-in for SQL Server, which can't be had on these machines (stubs/, not part of the library).
// It speaks just the TDS that System.Data.SqlClient uses to Open a connection and ExecuteReader a query,
// hands each query's text to a SQLite database and writes the result rows back as float columns.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace Stubs
{
    /// <summary>
    /// Listens on 127.0.0.1 and answers the SQL batches of System.Data.SqlClient from a SQLite database file.
    /// Any login is accepted.
    /// </summary>
    public class SqlServerStandIn : IDisposable
    {
        private readonly TcpListener Listener;
        private readonly string DatabasePath;

        /// <summary>
        /// Starts listening on 127.0.0.1 at Port (0: a free port) and answers from the SQLite database at DatabasePath.
        /// </summary>
        public SqlServerStandIn(int Port, string DatabasePath)
        {
            this.DatabasePath = DatabasePath;
            Listener = new TcpListener(IPAddress.Loopback, Port);
            Listener.Start();
            Task.Run(AcceptClients);
        }

        /// <summary>
        /// The port listened on.
        /// </summary>
        public int Port
        {
            get { return ((IPEndPoint)Listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// <c>SqlServerStandIn PORT DATABASE</c>: serves the SQLite file DATABASE on 127.0.0.1,PORT until stopped.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn <port> <SQLite database file>");
                return 1;
            }
            using (SqlServerStandIn standIn = new SqlServerStandIn(int.Parse(args[0]), args[1]))
            {
                Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + standIn.Port);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Dispose()
        {
            Listener.Stop();
        }

        private async Task AcceptClients()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await Listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;   // stopped
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        /// <summary>
        /// Answers the client's messages on its socket until it closes it: the client's pool reuses connections.
        /// </summary>
        private void Serve(TcpClient Client)
        {
            using (Client)
            using (NetworkStream stream = Client.GetStream())
            using (SqliteConnection database = new SqliteConnection("Data Source=" + DatabasePath))
            {
                database.Open();
                byte type;
                byte[] message;
                while ((message = ReadMessage(stream, out type)) != null)
                {
                    if (type == 0x12)
                        WriteMessage(stream, PreLoginResponse());
                    else if (type == 0x10)
                        WriteMessage(stream, LoginResponse());
                    else if (type == 0x01)
                        WriteMessage(stream, Execute(database, message));
                }
            }
        }

        /// <summary>
        /// Reads the packets of one message and returns its payload, or null when the client has closed the socket.
        /// </summary>
        private static byte[] ReadMessage(Stream Stream, out byte Type)
        {
            MemoryStream payload = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                Type = 0;
                if (Stream.ReadAtLeast(header, 8, false) < 8)
                    return null;
                Type = header[0];
                byte[] packet = new byte[(header[2] << 8 | header[3]) - 8];
                Stream.ReadExactly(packet);
                payload.Write(packet);
            }
            while ((header[1] & 0x01) == 0);
            return payload.ToArray();
        }

        /// <summary>
        /// Writes Payload as a reply message (type 0x04) in packets of at most 4096 bytes.
        /// </summary>
        private static void WriteMessage(Stream Stream, byte[] Payload)
        {
            const int MaxPayload = 4096 - 8;
            byte packetId = 1;
            for (int offset = 0; offset == 0 || offset < Payload.Length; offset += MaxPayload)
            {
                int length = Math.Min(MaxPayload, Payload.Length - offset) + 8;
                byte status = (byte)(offset + MaxPayload >= Payload.Length ? 0x01 : 0x00);
                Stream.Write(new byte[] { 0x04, status, (byte)(length >> 8), (byte)length, 0, 0, packetId++, 0 });
                Stream.Write(Payload, offset, length - 8);
            }
        }

        /// <summary>
        /// PRELOGIN reply: version 14.0, encryption not supported, no MARS.
        /// </summary>
        private static byte[] PreLoginResponse()
        {
            return new byte[]
            {
                0x00, 0, 26, 0, 6,      // VERSION
                0x01, 0, 32, 0, 1,      // ENCRYPTION
                0x02, 0, 33, 0, 1,      // INSTOPT
                0x03, 0, 34, 0, 0,      // THREADID
                0x04, 0, 34, 0, 1,      // MARS
                0xFF,
                14, 0, 0, 0, 0, 0,
                0x02,
                0,
                0
            };
        }

        /// <summary>
        /// LOGIN7 reply: LOGINACK for TDS 7.4, then DONE.
        /// </summary>
        private static byte[] LoginResponse()
        {
            const string ProgramName = "SqlServerStandIn";
            MemoryStream payload = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(payload);
            writer.Write((byte)0xAD);
            writer.Write((ushort)(1 + 4 + 1 + 2 * ProgramName.Length + 4));
            writer.Write((byte)0x01);
            writer.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            writer.Write((byte)ProgramName.Length);
            writer.Write(Encoding.Unicode.GetBytes(ProgramName));
            writer.Write(new byte[] { 14, 0, 0, 0 });
            WriteDone(writer, 0, 0, 0);
            return payload.ToArray();
        }

        /// <summary>
        /// SQL batch reply: runs the query text on the SQLite database and writes its columns as FLTN(8), its rows, then DONE.
        /// </summary>
        private static byte[] Execute(SqliteConnection Database, byte[] Message)
        {
            int headersLength = BitConverter.ToInt32(Message, 0);
            string query = Encoding.Unicode.GetString(Message, headersLength, Message.Length - headersLength);
            MemoryStream payload = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(payload);
            using (SqliteCommand command = new SqliteCommand(query, Database))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                writer.Write((byte)0x81);
                writer.Write((ushort)reader.FieldCount);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    writer.Write(0);                    // user type
                    writer.Write((ushort)0x0009);       // flags: nullable, updatable
                    writer.Write((byte)0x6D);           // FLTN
                    writer.Write((byte)8);
                    writer.Write((byte)reader.GetName(i).Length);
                    writer.Write(Encoding.Unicode.GetBytes(reader.GetName(i)));
                }
                long rows = 0;
                while (reader.Read())
                {
                    writer.Write((byte)0xD1);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        if (reader.IsDBNull(i))
                        {
                            writer.Write((byte)0);
                        }
                        else
                        {
                            writer.Write((byte)8);
                            writer.Write(reader.GetDouble(i));
                        }
                    }
                    rows++;
                }
                WriteDone(writer, 0x0010, 0x00C1, rows);
            }
            return payload.ToArray();
        }

        /// <summary>
        /// DONE token: status, current command and row count.
        /// </summary>
        private static void WriteDone(BinaryWriter Writer, ushort Status, ushort CurrentCommand, long RowCount)
        {
            Writer.Write((byte)0xFD);
            Writer.Write(Status);
            Writer.Write(CurrentCommand);
            Writer.Write(RowCount);
        }
    }
}
