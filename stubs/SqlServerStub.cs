// Stand-in for SQL Server, not the real server: it speaks just enough of the TDS protocol for
// System.Data.SqlClient under Mono (prelogin without TLS, any login, SQL batches) and answers
// "SELECT <columns> FROM <table>" from the tab-separated file <folder>/<table>.tsv, whose first
// line holds the column names. Every value is sent as nvarchar.
// Usage: mono SqlServerStub.exe <port> <folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Start(Convert.ToInt32(args[0]), args[1]);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on the loopback port and serves every connection on a thread of its own.
        /// </summary>
        public static TcpListener Start(int port, string folder)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => Serve(client, folder)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                    // The listener was stopped.
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Serve(TcpClient client, string folder)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] payload;
                    while ((payload = ReadMessage(stream, out type)) != null)
                    {
                        // Any LOGIN7 message is answered with a login acknowledgement and no
                        // credentials are checked, unlike SQL Server, which rejects a failed login
                        // with an error.
                        if (type == 0x12)
                            // PRELOGIN: VERSION at offset 11, ENCRYPTION at 17 set to "not supported".
                            Send(stream, new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 });
                        else if (type == 0x10)
                            Send(stream, Concat(LoginAck(), Done(0, 0, 0)));
                        else if (type == 0x01)
                        {
                            // The query text follows ALL_HEADERS, whose first 4 bytes give its length.
                            int headersLength = BitConverter.ToInt32(payload, 0);
                            Send(stream, Select(Encoding.Unicode.GetString(payload, headersLength, payload.Length - headersLength), folder));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure ends the connection after printing the message here, with no error
                    // token sent to the client, unlike SQL Server, which reports query errors in
                    // the response stream and keeps the connection open.
                    Console.Error.WriteLine(ex.Message);
                }
            }
        }

        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream payload = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                if (!ReadExactly(stream, header))
                {
                    type = 0;
                    return null;
                }
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                ReadExactly(stream, body);
                payload.Write(body, 0, body.Length);
            } while ((header[1] & 1) == 0);
            type = header[0];
            return payload.ToArray();
        }

        private static bool ReadExactly(Stream stream, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0)
                    return false;
            return true;
        }

        /// <summary>
        /// Sends a tabular result (type 0x04) in packets of at most 4096 bytes.
        /// </summary>
        private static void Send(Stream stream, byte[] payload)
        {
            const int max = 4096 - 8;
            for (int offset = 0; offset < payload.Length; offset += max)
            {
                int length = Math.Min(max, payload.Length - offset);
                bool last = offset + length >= payload.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = 1;
                Array.Copy(payload, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
            }
        }

        private static byte[] LoginAck()
        {
            byte[] name = Encoding.Unicode.GetBytes("stub");
            List<byte> body = new List<byte> { 1, 0x74, 0x00, 0x00, 0x04, (byte)(name.Length / 2) };
            body.AddRange(name);
            body.AddRange(new byte[] { 1, 0, 0, 0 });
            return Concat(new byte[] { 0xAD }, BitConverter.GetBytes((ushort)body.Count), body.ToArray());
        }

        private static byte[] Done(ushort status, ushort command, long rowCount)
        {
            return Concat(new byte[] { 0xFD }, BitConverter.GetBytes(status), BitConverter.GetBytes(command), BitConverter.GetBytes(rowCount));
        }

        /// <summary>
        /// Answers the query with the asked columns of the table's file, read anew each time.
        /// </summary>
        private static byte[] Select(string sql, string folder)
        {
            // Only this single SELECT ... FROM form is understood, with no WHERE, joins or
            // expressions, unlike SQL Server. Any other text leaves the groups empty and makes the
            // file lookup below fail, which ends in the exception handler of Serve.
            Match match = Regex.Match(sql, @"^\s*SELECT\s+(.+?)\s*FROM\s+(\S+?)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            string[] columns = match.Groups[1].Value.Split(',').Select(Unquote).ToArray();
            string table = Unquote(match.Groups[2].Value.Split('.').Last());
            string[] lines = File.ReadAllLines(Path.Combine(folder, table + ".tsv"));
            List<string> header = lines[0].Split('\t').ToList();
            int[] indexes = columns.Select(c => header.FindIndex(h => h.Equals(c, StringComparison.OrdinalIgnoreCase))).ToArray();

            MemoryStream result = new MemoryStream();
            result.WriteByte(0x81);
            Write(result, BitConverter.GetBytes((ushort)columns.Length));
            foreach (string column in columns)
            {
                // User type 0, flags nullable, NVARCHAR(4000) with a Latin1_General collation.
                Write(result, new byte[] { 0, 0, 0, 0, 1, 0, 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34, (byte)column.Length });
                Write(result, Encoding.Unicode.GetBytes(column));
            }

            int rows = 0;
            foreach (string line in lines.Skip(1))
            {
                string[] values = line.Split('\t');
                result.WriteByte(0xD1);
                foreach (int index in indexes)
                {
                    byte[] value = Encoding.Unicode.GetBytes(index < values.Length ? values[index] : string.Empty);
                    Write(result, BitConverter.GetBytes((ushort)value.Length));
                    Write(result, value);
                }
                rows++;
            }
            Write(result, Done(0x10, 0xC1, rows));
            return result.ToArray();
        }

        private static string Unquote(string name)
        {
            return name.Trim().Trim('[', ']');
        }

        private static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }

        private static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }
    }
}
