// Stand-in for the SQL Server that holds the CPORT database: just enough of TDS 7.4, as Mono's
// System.Data.SqlClient speaks it without encryption, to answer the stored procedure
// Melmevik_SP_Get_NetSuite_Dealer_InterestType from the table in InterestTypes.txt.
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TordaDor.Stubs
{
    public class SqlServerStub : IDisposable
    {
        private const string Procedure = "Melmevik_SP_Get_NetSuite_Dealer_InterestType";
        private readonly string[][] interestTypes = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InterestTypes.txt"))
            .Select(line => line.Split('\t')).ToArray();
        private readonly TcpListener listener;

        public SqlServerStub()
        {
            string dataSource = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["CPORTConnectionString"].ConnectionString).DataSource;
            listener = new TcpListener(IPAddress.Loopback, int.Parse(dataSource.Split(',')[1]));
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] message;
                    // Messages of any other type, such as a plain SQL batch, get no reply here, so
                    // a client that sends one waits, whereas SQL Server answers them.
                    while ((message = Receive(stream, out type)) != null)
                    {
                        if (type == 0x12)
                        {
                            // PRELOGIN: VERSION 15.0.2000.0 and ENCRYPTION not supported (2).
                            Send(stream, new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 2 });
                        }
                        else if (type == 0x10)
                        {
                            // Any login is acknowledged without checking the user or password,
                            // unlike SQL Server, which rejects bad credentials.
                            Send(stream, LoginAck());
                        }
                        else if (type == 0x03)
                        {
                            Send(stream, Call(message));
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// One message: the data of its packets up to the one with the end-of-message bit.
        /// </summary>
        private static byte[] Receive(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                if (!Fill(stream, header))
                {
                    type = 0;
                    return null;
                }
                byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                Fill(stream, data);
                message.Write(data, 0, data.Length);
            } while ((header[1] & 1) == 0);
            type = header[0];
            return message.ToArray();
        }

        private static bool Fill(Stream stream, byte[] buffer)
        {
            for (int read = 0, count; read < buffer.Length; read += count)
            {
                if ((count = stream.Read(buffer, read, buffer.Length - read)) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends the tokens as one tabular result packet.
        /// </summary>
        private static void Send(Stream stream, byte[] data)
        {
            int length = data.Length + 8;
            stream.Write(new byte[] { 0x04, 1, (byte)(length >> 8), (byte)length, 0, 0, 1, 0 }, 0, 8);
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// ENVCHANGE to the collation SQL_Latin1_General_CP1_CI_AS, LOGINACK for TDS 7.4, DONE.
        /// </summary>
        private static byte[] LoginAck()
        {
            MemoryStream tokens = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(tokens);
            writer.Write(new byte[] { 0xE3, 8, 0, 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 });
            string name = "CPORT stand-in";
            writer.Write((byte)0xAD);
            writer.Write((ushort)(10 + 2 * name.Length));
            writer.Write(new byte[] { 1, 0x74, 0, 0, 4, (byte)name.Length });
            writer.Write(Encoding.Unicode.GetBytes(name));
            writer.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            Done(writer, 0, 0);
            return tokens.ToArray();
        }

        /// <summary>
        /// An RPC: ALL_HEADERS, the procedure's name, its option flags, then the first parameter,
        /// an nvarchar: its name, status, type, maximum length, collation and value.
        /// </summary>
        private byte[] Call(byte[] message)
        {
            int position = BitConverter.ToInt32(message, 0);
            int nameLength = BitConverter.ToUInt16(message, position);
            string procedure = nameLength == 0xFFFF ? "" : Encoding.Unicode.GetString(message, position + 2, 2 * nameLength);
            MemoryStream tokens = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(tokens);

            if (procedure != Procedure)
            {
                string text = "Could not find stored procedure '" + procedure + "'.";
                writer.Write((byte)0xAA);
                writer.Write((ushort)(14 + 2 * text.Length));
                writer.Write(2812);
                writer.Write(new byte[] { 62, 16 });
                writer.Write((ushort)text.Length);
                writer.Write(Encoding.Unicode.GetBytes(text));
                writer.Write(new byte[] { 0, 0 });
                writer.Write(1);
                Done(writer, 2, 0);
                return tokens.ToArray();
            }

            // Only the first parameter's value is used; its declared type is not checked as SQL
            // Server would, and any further parameters are ignored.
            position += 2 + 2 * nameLength + 2;
            position += 1 + 2 * message[position] + 1 + 1 + 2 + 5;
            int valueLength = BitConverter.ToUInt16(message, position);
            string description = valueLength == 0xFFFF ? null : Encoding.Unicode.GetString(message, position + 2, valueLength);

            // COLMETADATA: one column, user type 0, no flags, INT4, named InterestValue.
            writer.Write(new byte[] { 0x81, 1, 0, 0, 0, 0, 0, 0, 0, 0x38, 13 });
            writer.Write(Encoding.Unicode.GetBytes("InterestValue"));
            int rows = 0;
            foreach (string[] interestType in interestTypes.Where(t => string.Equals(t[0], description, StringComparison.OrdinalIgnoreCase)))
            {
                writer.Write((byte)0xD1);
                writer.Write(int.Parse(interestType[1]));
                rows++;
            }
            // SQL Server ends a procedure's reply with RETURNSTATUS and DONEPROC tokens; this stub
            // sends only a DONE with the row count.
            Done(writer, 0x10, rows);
            return tokens.ToArray();
        }

        private static void Done(BinaryWriter writer, ushort status, long rows)
        {
            writer.Write((byte)0xFD);
            writer.Write(status);
            writer.Write((ushort)0);
            writer.Write(rows);
        }
    }
}
