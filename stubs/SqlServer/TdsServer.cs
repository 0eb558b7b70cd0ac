// Stand-in for SQL Server, which can't be had here: a small TDS listener on 127.0.0.1 that answers the
// login of System.Data.SqlClient and hands each batch's text, unchanged, to PostgreSQL through Npgsql.
// Results go back as NVARCHAR strings, errors as an ERROR token (the bytes: shared/tds.md).
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Npgsql;

namespace SqlServerStandIn
{
    /// <summary>
    /// Accepts clients in a background loop and serves each on its own task with its own PostgreSQL
    /// connection, opened at its first batch. Each client message is gathered from packets, and
    /// each reply is split into packets of at most PacketSize bytes.
    /// </summary>
    public class TdsServer : IDisposable
    {
        /// <summary>Where start-postgres.sh leaves Preactor's database; PG_CONNECTION overrides it.</summary>
        public static readonly string Postgres = Environment.GetEnvironmentVariable("PG_CONNECTION")
            ?? "Host=localhost;Username=postgres;Password=postgres;Database=interface";

        private const int PacketSize = 4096;
        private readonly TcpListener listener;

        /// <summary>Listens on 127.0.0.1 at port, 0 for any free one.</summary>
        public TdsServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(Accept);
        }

        /// <summary>What Preactor's {RAW DB CONNECT STRING} holds to reach this server.</summary>
        public string ConnectionString
        {
            get { return "Data Source=127.0.0.1," + ((IPEndPoint)listener.LocalEndpoint).Port + ";User ID=any;Password=any;Encrypt=False"; }
        }

        public void Dispose() { listener.Stop(); }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NpgsqlConnection pg = new NpgsqlConnection(Postgres))
            {
                Stream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        byte type;
                        byte[] payload = Read(stream, out type);
                        switch (type)
                        {
                            case 0x12: Send(stream, PreLogin()); break;
                            // Any login is accepted without checking the user or password, unlike
                            // SQL Server, which authenticates it.
                            case 0x10: Send(stream, LoginAck()); break;
                            // Other message types, such as remote procedure calls or attention
                            // signals, get no reply here, whereas SQL Server answers them.
                            case 0x01: Send(stream, Batch(pg, payload)); break;
                        }
                    }
                }
                catch (IOException) { }
            }
        }

        /// <summary>One client message: packets until the one whose status has bit 0x01.</summary>
        private static byte[] Read(Stream stream, out byte type)
        {
            MemoryStream payload = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                stream.ReadExactly(body);
                payload.Write(body);
            } while ((header[1] & 0x01) == 0);
            return payload.ToArray();
        }

        private static void Send(Stream stream, byte[] message)
        {
            byte id = 1;
            for (int offset = 0; offset == 0 || offset < message.Length; offset += PacketSize - 8)
            {
                int length = Math.Min(PacketSize - 8, message.Length - offset);
                bool last = offset + length >= message.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, id++, 0 });
                stream.Write(message, offset, length);
            }
        }

        private static byte[] PreLogin()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS; then their data from offset 26
            return new byte[] { 0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF,
                0x0F, 0x00, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00 };
        }

        private static byte[] LoginAck()
        {
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m, Encoding.Unicode);
            string program = "Preactor SQL stand-in";
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
            w.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
            BVarChar(w, program);
            w.Write(new byte[] { 15, 0, 7, 208 });
            WriteDone(w, 0x0000, 0);
            return m.ToArray();
        }

        private static byte[] Batch(NpgsqlConnection pg, byte[] payload)
        {
            int headers = BitConverter.ToInt32(payload, 0);
            string sql = Encoding.Unicode.GetString(payload, headers, payload.Length - headers);
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m, Encoding.Unicode);
            try
            {
                if (pg.State != System.Data.ConnectionState.Open)
                {
                    pg.Open();
                }
                using (NpgsqlCommand command = new NpgsqlCommand(sql, pg))
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0)
                        {
                            Result(w, reader);
                        }
                    } while (reader.NextResult());
                    WriteDone(w, 0x0010, Math.Max(reader.RecordsAffected, 0));
                }
            }
            catch (Exception e)
            {
                m.SetLength(0);
                w.Write((byte)0xAA);
                w.Write((ushort)(4 + 1 + 1 + 2 + e.Message.Length * 2 + 1 + 1 + 4));
                // Every error gets the same fixed number and severity, whatever PostgreSQL
                // reported, unlike SQL Server, whose errors carry their own numbers.
                w.Write(50000);
                w.Write(new byte[] { 1, 16 });
                w.Write((ushort)e.Message.Length);
                w.Write(Encoding.Unicode.GetBytes(e.Message));
                w.Write(new byte[] { 0, 0, 1, 0, 0, 0 });
                WriteDone(w, 0x0002, 0);
            }
            return m.ToArray();
        }

        /// <summary>COLMETADATA with every column as NVARCHAR, a ROW each, and a DONE that says more follows.</summary>
        private static void Result(BinaryWriter w, NpgsqlDataReader reader)
        {
            w.Write((byte)0x81);
            w.Write((ushort)reader.FieldCount);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                w.Write(new byte[] { 0, 0, 0, 0, 0x09, 0x00, 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 });
                BVarChar(w, reader.GetName(i));
            }
            long rows = 0;
            while (reader.Read())
            {
                rows++;
                w.Write((byte)0xD1);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    if (reader.IsDBNull(i))
                    {
                        w.Write((ushort)0xFFFF);
                        continue;
                    }
                    byte[] value = Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture));
                    w.Write((ushort)value.Length);
                    w.Write(value);
                }
            }
            WriteDone(w, 0x0011, rows, 0xC1);
        }

        private static void BVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }

        /// <summary>SqlClient counts the rows of a DONE as affected unless its command is SELECT (0xC1).</summary>
        private static void WriteDone(BinaryWriter w, ushort status, long rows, ushort command = 0x00)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write(command);
            w.Write(rows);
        }
    }
}
