// Stand-in for the SQL Server database "Pubmed" that the text explorer (BTermServices) reads through
// System.Data.SqlClient: a TDS 7.4 endpoint without encryption on 127.0.0.1 that logs any user in, runs each
// batch and sp_executesql call on a local PostgreSQL database seeded from pubmed.sql, rewriting the T-SQL dialect
// the given queries use (TOP(n), CROSS APPLY), and returns the rows as int, float and nvarchar columns.
//   SqlServerStandIn.exe [port (1433)] [PostgreSQL connection string]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Npgsql;

namespace SqlServerStandIn
{
    public static class Program
    {
        static string pgConnection;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
            pgConnection = args.Length > 1 ? args[1] : "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";
            Seed();
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0}", port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>Creates the database "pubmed" when missing and loads pubmed.sql into it.</summary>
        static void Seed()
        {
            using (var conn = new NpgsqlConnection(pgConnection + ";Database=postgres"))
            {
                conn.Open();
                if (new NpgsqlCommand("SELECT 1 FROM pg_database WHERE datname = 'pubmed'", conn).ExecuteScalar() == null)
                    new NpgsqlCommand("CREATE DATABASE pubmed", conn).ExecuteNonQuery();
            }
            using (var conn = new NpgsqlConnection(pgConnection + ";Database=pubmed"))
            {
                conn.Open();
                new NpgsqlCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pubmed.sql")), conn).ExecuteNonQuery();
            }
        }

        /// <summary>TOP(n) becomes a LIMIT at the end of its SELECT, CROSS APPLY a lateral join.</summary>
        public static string Rewrite(string sql)
        {
            sql = Regex.Replace(sql, @"\bCROSS\s+APPLY\b", "CROSS JOIN LATERAL", RegexOptions.IgnoreCase);
            Match top;
            while ((top = Regex.Match(sql, @"\bSELECT\s+TOP\s*\(\s*(\d+)\s*\)", RegexOptions.IgnoreCase)).Success)
            {
                int depth = 0, end = top.Index + top.Length;
                for (; end < sql.Length; end++)
                {
                    if (sql[end] == '(') depth++;
                    else if (sql[end] == ')' && depth-- == 0) break;
                    else if (sql[end] == ';' && depth == 0) break;
                }
                sql = sql.Substring(0, top.Index) + "SELECT" + sql.Substring(top.Index + top.Length, end - top.Index - top.Length).TrimEnd()
                    + " LIMIT " + top.Groups[1].Value + " " + sql.Substring(end);
            }
            return sql;
        }

        // ---- TDS messages ----

        class Connection
        {
            public NetworkStream Stream;
            public int PacketSize = 4096;
            public NpgsqlConnection Pg;
        }

        static void Serve(TcpClient client)
        {
            var c = new Connection { Stream = client.GetStream() };
            try
            {
                using (client)
                using (c.Pg = new NpgsqlConnection(pgConnection + ";Database=pubmed"))
                {
                    c.Pg.Open();
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(c.Stream, out type)) != null)
                    {
                        switch (type)
                        {
                            case 0x12: Send(c, PreLoginReply()); break;
                            case 0x10: Send(c, LoginReply(c, message)); break;
                            case 0x01: Send(c, Execute(c, Encoding.Unicode.GetString(message, SkipHeaders(message), message.Length - SkipHeaders(message)), null)); break;
                            case 0x03: Send(c, Rpc(c, message)); break;
                            // An attention request is only acknowledged and nothing is cancelled,
                            // because each batch has already run to completion before the next
                            // message is read; SQL Server stops the request that is still running.
                            case 0x06: Send(c, Done(0x0020, 0, 0)); break;
                            default: Send(c, Error("Unsupported TDS message type " + type).Concat(Done(0x0002, 0, 0)).ToArray()); break;
                        }
                    }
                }
            }
            catch (Exception e) { Console.WriteLine("connection closed: " + e.Message); }
        }

        static byte[] ReadExactly(Stream s, int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = s.Read(buffer, read, count - read);
                if (n == 0) return null;
                read += n;
            }
            return buffer;
        }

        /// <summary>Reads the packets of one message up to the one marked end-of-message.</summary>
        static byte[] ReadMessage(Stream s, out byte type)
        {
            var message = new MemoryStream();
            type = 0;
            while (true)
            {
                var header = ReadExactly(s, 8);
                if (header == null) return null;
                type = header[0];
                var body = ReadExactly(s, ((header[2] << 8) | header[3]) - 8);
                if (body == null) return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) return message.ToArray();
            }
        }

        /// <summary>Writes a tabular-result message in packets of the negotiated size.</summary>
        static void Send(Connection c, byte[] data)
        {
            int max = c.PacketSize - 8, packetId = 1;
            for (int offset = 0; offset < data.Length || offset == 0; offset += max)
            {
                int len = Math.Min(max, data.Length - offset);
                bool last = offset + len >= data.Length;
                var packet = new byte[len + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((len + 8) >> 8);
                packet[3] = (byte)((len + 8) & 0xFF);
                packet[6] = (byte)(packetId++ & 0xFF);
                Array.Copy(data, offset, packet, 8, len);
                c.Stream.Write(packet, 0, packet.Length);
                if (last) break;
            }
            c.Stream.Flush();
        }

        static int SkipHeaders(byte[] message)
        {
            return BitConverter.ToInt32(message, 0);
        }

        /// <summary>
        /// Pre-login tells the client that encryption is not supported, so the whole session, login
        /// included, runs unencrypted, whereas a real SQL Server can negotiate TLS at this step and
        /// may require it.
        /// </summary>
        static byte[] PreLoginReply()
        {
            // options: version, encryption (not supported), instance (ok), thread id (none), MARS (off)
            var data = new List<byte> { 0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF };
            data.AddRange(new byte[] { 15, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00 });
            return data.ToArray();
        }

        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        static byte[] LoginReply(Connection c, byte[] login)
        {
            // Any login is accepted without checking user name or password, and the database is
            // always reported as Pubmed whatever the client asked for, unlike SQL Server, which
            // authenticates the login and can refuse it or the database.
            int requested = BitConverter.ToInt32(login, 8);
            if (requested >= 512 && requested <= 32767) c.PacketSize = requested;
            var w = new TokenWriter();
            w.EnvChange(1, "Pubmed", "master");
            w.EnvChange(4, c.PacketSize.ToString(), c.PacketSize.ToString());
            w.Byte(0xE3); w.UShort(8); w.Byte(7); w.Byte(5); w.Bytes(Collation); w.Byte(0);
            var ack = new TokenWriter();
            ack.Byte(1); ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); ack.BVarChar("SQL Server stand-in"); ack.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
            w.Byte(0xAD); w.UShort(ack.Length); w.Bytes(ack.ToArray());
            w.Bytes(Done(0, 0, 0));
            return w.ToArray();
        }

        /// <summary>sp_executesql: the statement, the parameter declarations, then the parameter values.</summary>
        static byte[] Rpc(Connection c, byte[] msg)
        {
            var r = new Reader(msg, SkipHeaders(msg));
            int nameLen = r.UShort();
            // The procedure name or ID is skipped, and every call is run as sp_executesql with the
            // first value as the statement and the second, the declarations, dropped; SQL Server
            // runs whichever procedure is named.
            if (nameLen == 0xFFFF) r.UShort(); else r.Skip(nameLen * 2);
            r.UShort();
            var values = new List<KeyValuePair<string, object>>();
            while (!r.End)
            {
                string name = r.BVarChar();
                r.Byte();
                values.Add(new KeyValuePair<string, object>(name, r.TypedValue()));
            }
            var parameters = values.Skip(2).Select(v => new NpgsqlParameter(v.Key.TrimStart('@'), v.Value ?? DBNull.Value)).ToList();
            return Execute(c, (string)values[0].Value, parameters);
        }

        static byte[] Execute(Connection c, string sql, List<NpgsqlParameter> parameters)
        {
            var w = new TokenWriter();
            try
            {
                // Statements run on PostgreSQL after Rewrite, so T-SQL beyond TOP(n) and CROSS
                // APPLY that PostgreSQL rejects comes back as an error where SQL Server would run
                // it.
                using (var command = new NpgsqlCommand(Rewrite(sql), c.Pg))
                {
                    if (parameters != null) command.Parameters.AddRange(parameters.ToArray());
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.FieldCount == 0)
                        {
                            w.Bytes(Done(0x0010, 0, reader.RecordsAffected < 0 ? 0 : reader.RecordsAffected));
                            return w.ToArray();
                        }
                        var kinds = Enumerable.Range(0, reader.FieldCount).Select(i => Kind(reader.GetFieldType(i))).ToArray();
                        w.Byte(0x81); w.UShort(reader.FieldCount);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            w.UInt(0); w.UShort(0x0001);
                            // Only integer and floating types keep their own type; every other
                            // column, dates and booleans included, is sent as nvarchar(4000) with
                            // its text cut to 4000 characters, unlike SQL Server, which reports
                            // each column's actual type.
                            if (kinds[i] == 'i') { w.Byte(0x26); w.Byte(4); }
                            else if (kinds[i] == 'l') { w.Byte(0x26); w.Byte(8); }
                            else if (kinds[i] == 'f') { w.Byte(0x6D); w.Byte(8); }
                            else { w.Byte(0xE7); w.UShort(8000); w.Bytes(Collation); }
                            w.BVarChar(reader.GetName(i));
                        }
                        long rows = 0;
                        while (reader.Read())
                        {
                            rows++;
                            w.Byte(0xD1);
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                bool isNull = reader.IsDBNull(i);
                                if (kinds[i] == 'i') { if (isNull) w.Byte(0); else { w.Byte(4); w.UInt((uint)Convert.ToInt32(reader.GetValue(i))); } }
                                else if (kinds[i] == 'l') { if (isNull) w.Byte(0); else { w.Byte(8); w.Bytes(BitConverter.GetBytes(Convert.ToInt64(reader.GetValue(i)))); } }
                                else if (kinds[i] == 'f') { if (isNull) w.Byte(0); else { w.Byte(8); w.Bytes(BitConverter.GetBytes(Convert.ToDouble(reader.GetValue(i)))); } }
                                else if (isNull) w.UShort(0xFFFF);
                                else
                                {
                                    var text = Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture);
                                    var bytes = Encoding.Unicode.GetBytes(text.Length > 4000 ? text.Substring(0, 4000) : text);
                                    w.UShort(bytes.Length); w.Bytes(bytes);
                                }
                            }
                        }
                        w.Bytes(Done(0x0010, 0xC1, rows));
                    }
                }
            }
            catch (Exception e)
            {
                w = new TokenWriter();
                w.Bytes(Error(e.Message));
                w.Bytes(Done(0x0002, 0, 0));
            }
            return w.ToArray();
        }

        static char Kind(Type t)
        {
            if (t == typeof(int) || t == typeof(short) || t == typeof(byte)) return 'i';
            if (t == typeof(long)) return 'l';
            if (t == typeof(double) || t == typeof(float) || t == typeof(decimal)) return 'f';
            return 's';
        }

        static byte[] Done(int status, int command, long rows)
        {
            var w = new TokenWriter();
            w.Byte(0xFD); w.UShort(status); w.UShort(command); w.Bytes(BitConverter.GetBytes(rows));
            return w.ToArray();
        }

        static byte[] Error(string message)
        {
            var body = new TokenWriter();
            body.UInt(50000); body.Byte(1); body.Byte(16);
            body.UShort(message.Length); body.Bytes(Encoding.Unicode.GetBytes(message));
            body.BVarChar("stand-in"); body.BVarChar(""); body.UInt(1);
            var w = new TokenWriter();
            w.Byte(0xAA); w.UShort(body.Length); w.Bytes(body.ToArray());
            return w.ToArray();
        }

        class TokenWriter
        {
            readonly MemoryStream ms = new MemoryStream();
            public int Length { get { return (int)ms.Length; } }
            public void Byte(int b) { ms.WriteByte((byte)b); }
            public void Bytes(byte[] b) { ms.Write(b, 0, b.Length); }
            public void UShort(int v) { Bytes(BitConverter.GetBytes((ushort)v)); }
            public void UInt(uint v) { Bytes(BitConverter.GetBytes(v)); }
            public void BVarChar(string s) { Byte(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
            public void EnvChange(int type, string newValue, string oldValue)
            {
                Byte(0xE3); UShort(3 + 2 * (newValue.Length + oldValue.Length)); Byte(type); BVarChar(newValue); BVarChar(oldValue);
            }
            public byte[] ToArray() { return ms.ToArray(); }
        }

        class Reader
        {
            readonly byte[] data;
            int pos;
            public Reader(byte[] data, int pos) { this.data = data; this.pos = pos; }
            public bool End { get { return pos >= data.Length; } }
            public int Byte() { return data[pos++]; }
            public int UShort() { pos += 2; return BitConverter.ToUInt16(data, pos - 2); }
            public void Skip(int n) { pos += n; }
            public string BVarChar() { int n = Byte(); pos += 2 * n; return Encoding.Unicode.GetString(data, pos - 2 * n, 2 * n); }

            /// <summary>A parameter's TYPE_INFO and value: the int, float, bit and (n)varchar types the client sends.</summary>
            public object TypedValue()
            {
                int type = Byte();
                switch (type)
                {
                    case 0x26: case 0x6D: case 0x68:
                    {
                        Byte();
                        int len = Byte();
                        pos += len;
                        if (len == 0) return null;
                        if (type == 0x68) return data[pos - 1] != 0;
                        if (type == 0x6D) return len == 8 ? BitConverter.ToDouble(data, pos - 8) : BitConverter.ToSingle(data, pos - 4);
                        return len == 8 ? BitConverter.ToInt64(data, pos - 8) : len == 4 ? BitConverter.ToInt32(data, pos - 4) : len == 2 ? BitConverter.ToInt16(data, pos - 2) : (object)data[pos - 1];
                    }
                    case 0xE7: case 0xA7:
                    {
                        int max = UShort();
                        pos += 5;
                        var enc = type == 0xE7 ? Encoding.Unicode : Encoding.UTF8;
                        if (max != 0xFFFF)
                        {
                            int len = UShort();
                            if (len == 0xFFFF) return null;
                            pos += len;
                            return enc.GetString(data, pos - len, len);
                        }
                        ulong total = BitConverter.ToUInt64(data, pos);
                        pos += 8;
                        if (total == ulong.MaxValue) return null;
                        var ms = new MemoryStream();
                        for (int chunk; (chunk = BitConverter.ToInt32(data, pos)) != 0;)
                        {
                            ms.Write(data, pos + 4, chunk);
                            pos += 4 + chunk;
                        }
                        pos += 4;
                        return enc.GetString(ms.ToArray());
                    }
                    default:
                        throw new NotSupportedException("Unsupported parameter type " + type);
                }
            }
        }
    }
}
