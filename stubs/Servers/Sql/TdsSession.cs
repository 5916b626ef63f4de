// Stands in for SQL Server (TDS over SQLite): one client connection speaking TDS 7.4 without encryption.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Servers.Sql
{
    internal sealed class TdsSession : IDisposable
    {
        // SQL_Latin1_General_CP1_CI_AS, the default collation of SQL Server.
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        private static long lastTransaction;

        private readonly Stream stream;
        private readonly string dataDirectory;
        private SqliteCatalog catalog;
        private int packetSize = 4096;
        private long transaction;

        public TdsSession(Stream stream, string dataDirectory)
        {
            this.stream = stream;
            this.dataDirectory = dataDirectory;
        }

        public void Dispose()
        {
            if (catalog != null)
            {
                catalog.Dispose();
            }
        }

        public void Run()
        {
            byte type, status;
            byte[] message;
            while ((message = ReadMessage(out type, out status)) != null)
            {
                // A pooled connection is reset before reuse: an open transaction is rolled back.
                if ((status & 0x18) != 0 && transaction != 0)
                {
                    catalog.Run("ROLLBACK", null);
                    transaction = 0;
                }
                switch (type)
                {
                    case 0x12: Send(PreLogin()); break;
                    case 0x10: Send(Login(message)); break;
                    case 0x01: Send(Batch(message)); break;
                    case 0x03: Send(Rpc(message)); break;
                    case 0x0E: Send(TransactionRequest(message)); break;
                    case 0x06: Send(Tokens(w => Done(w, 0xFD, 0x20, 0, 0))); break;
                    default: return;
                }
            }
        }

        private byte[] PreLogin()
        {
            // Options VERSION, ENCRYPTION (2 = not supported), INSTOPT, MARS.
            byte[][] values = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            byte[] ids = { 0, 1, 2, 4 };
            MemoryStream m = new MemoryStream();
            int offset = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                m.Write(new[] { ids[i], (byte)(offset >> 8), (byte)offset, (byte)0, (byte)values[i].Length }, 0, 5);
                offset += values[i].Length;
            }
            m.WriteByte(0xFF);
            foreach (byte[] value in values)
            {
                m.Write(value, 0, value.Length);
            }
            return m.ToArray();
        }

        /// <summary>
        /// The login is accepted whatever user name and password it carries, because only the
        /// packet size and database name are read from it; SQL Server checks the credentials and
        /// refuses a login that fails.
        /// </summary>
        private byte[] Login(byte[] m)
        {
            int size = BitConverter.ToInt32(m, 8);
            string database = Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, 68), 2 * BitConverter.ToUInt16(m, 70));
            if (database.Length == 0)
            {
                // An empty database name opens a file named master here, whereas SQL Server falls
                // back to the login's default database.
                database = "master";
            }
            catalog = new SqliteCatalog(Path.Combine(dataDirectory, Regex.Replace(database, @"[^\w.-]", "_") + ".db"));
            return Tokens(w =>
            {
                EnvChange(w, 1, database, "master");
                w.Write((byte)0xE3);
                w.Write((ushort)8);
                w.Write((byte)7);
                w.Write((byte)5);
                w.Write(Collation);
                w.Write((byte)0);
                string program = "TDS over SQLite";
                w.Write((byte)0xAD);
                w.Write((ushort)(10 + 2 * program.Length));
                w.Write(new byte[] { 1, 0x74, 0, 0, 4 });
                BVarChar(w, program);
                w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
                EnvChange(w, 4, size.ToString(), "4096");
                Done(w, 0xFD, 0, 0, 0);
                packetSize = size;
            });
        }

        private byte[] Batch(byte[] m)
        {
            int start = AllHeaders(m);
            string sql = Encoding.Unicode.GetString(m, start, m.Length - start);
            return Tokens(w => Execute(w, sql, null, 0xFD));
        }

        private byte[] Rpc(byte[] m)
        {
            Reader r = new Reader(m, AllHeaders(m));
            int length = r.UShort();
            string procedure = length == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "#") : r.Chars(length);
            r.UShort();
            return Tokens(w =>
            {
                bool ok = false;
                try
                {
                    List<object> args = new List<object>();
                    Dictionary<string, object> parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    while (!r.End)
                    {
                        string name = r.Chars(r.Byte());
                        bool missing = (r.Byte() & 2) != 0;
                        object value = Value(r);
                        if (missing)
                        {
                            // SqlClient flags a parameter whose Value is null as "use the default"; sp_executesql has none.
                            throw new SqlError(8178, "The parameterized query expects the parameter '" + name + "', which was not supplied.");
                        }
                        if (args.Count < 2)
                        {
                            args.Add(value);
                        }
                        else
                        {
                            parameters[name] = value;
                        }
                    }
                    // Only sp_executesql can be called: any other procedure name, or a call whose
                    // first argument is not a string, ends in error 2812, whereas SQL Server runs
                    // any stored procedure that exists.
                    if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || !(args[0] is string))
                    {
                        throw new SqlError(2812, "Could not find stored procedure '" + procedure + "'.");
                    }
                    ok = Execute(w, (string)args[0], parameters, 0xFF);
                }
                catch (Exception e)
                {
                    Error(w, e as SqlError ?? new SqlError(8009, "Malformed RPC request: " + e.Message));
                }
                if (ok)
                {
                    w.Write((byte)0x79);
                    w.Write(0);
                }
                Done(w, 0xFE, ok ? 0 : 2, 0, 0);
            });
        }

        // Transaction manager requests: 5 begin, 7 commit, 8 rollback (each may begin a new one).
        private byte[] TransactionRequest(byte[] m)
        {
            Reader r = new Reader(m, AllHeaders(m));
            int request = r.UShort();
            return Tokens(w =>
            {
                try
                {
                    // A begin request is not read past its type, so an isolation level sent with
                    // it has no effect and every transaction starts with BEGIN IMMEDIATE; SQL
                    // Server applies the requested level.
                    if (request == 5)
                    {
                        Begin(w);
                    }
                    else if (request == 7 || request == 8)
                    {
                        r.Chars(r.Byte());
                        int flags = r.End ? 0 : r.Byte();
                        catalog.Run(request == 7 ? "COMMIT" : "ROLLBACK", null);
                        TransactionChange(w, request == 7 ? 9 : 10, 0, transaction);
                        transaction = 0;
                        if ((flags & 1) != 0)
                        {
                            Begin(w);
                        }
                    }
                    else
                    {
                        // Other transaction manager requests, such as saving a point within a
                        // transaction, end in error 3906 here, while SQL Server carries them out.
                        throw new SqlError(3906, "Transaction request " + request + " is not supported.");
                    }
                    Done(w, 0xFD, 0, 0, 0);
                }
                catch (SqlError e)
                {
                    Error(w, e);
                    Done(w, 0xFD, 2, 0, 0);
                }
            });
        }

        private void Begin(BinaryWriter w)
        {
            catalog.Run("BEGIN IMMEDIATE", null);
            transaction = Interlocked.Increment(ref lastTransaction);
            TransactionChange(w, 8, transaction, 0);
        }

        private bool Execute(BinaryWriter w, string sql, Dictionary<string, object> parameters, byte doneToken)
        {
            int more = doneToken == 0xFF ? 1 : 0;
            SqliteCatalog.Result result;
            try
            {
                result = catalog.Run(sql, parameters);
            }
            catch (SqlError e)
            {
                Error(w, e);
                Done(w, doneToken, 2 | more, 0, 0);
                return false;
            }
            if (result.Names != null)
            {
                w.Write((byte)0x81);
                w.Write((ushort)result.Names.Length);
                for (int i = 0; i < result.Names.Length; i++)
                {
                    w.Write(0);
                    w.Write((ushort)1);
                    // Each column is described as one of five kinds or else as nvarchar(max) with
                    // the default collation, so SQL Server's own column types, lengths and
                    // collations never reach the client.
                    TypeInfo(w, result.Kinds[i], result.Scales[i]);
                    BVarChar(w, result.Names[i].Length > 128 ? result.Names[i].Substring(0, 128) : result.Names[i]);
                }
                foreach (object[] row in result.Rows)
                {
                    w.Write((byte)0xD1);
                    for (int i = 0; i < row.Length; i++)
                    {
                        WriteValue(w, result.Kinds[i], result.Scales[i], row[i]);
                    }
                }
            }
            Done(w, doneToken, more | (result.Count >= 0 ? 0x10 : 0), result.Command, Math.Max(result.Count, 0));
            return true;
        }

        private static void TypeInfo(BinaryWriter w, char kind, int scale)
        {
            switch (kind)
            {
                case 'i': w.Write(new byte[] { 0x26, 4 }); break;
                case 'l': w.Write(new byte[] { 0x26, 8 }); break;
                case 'b': w.Write(new byte[] { 0x68, 1 }); break;
                case 'f': w.Write(new byte[] { 0x6D, 8 }); break;
                case 'n': w.Write(new byte[] { 0x6C, 17, 38, (byte)scale }); break;
                default:
                    w.Write(new byte[] { 0xE7, 0xFF, 0xFF });
                    w.Write(Collation);
                    break;
            }
        }

        private static void WriteValue(BinaryWriter w, char kind, int scale, object value)
        {
            if (kind == 's')
            {
                // nvarchar(max): partially length-prefixed, one chunk.
                byte[] text = value == null ? null : Encoding.Unicode.GetBytes((string)value);
                w.Write(text == null ? ulong.MaxValue : (ulong)text.Length);
                if (text != null && text.Length > 0)
                {
                    w.Write(text.Length);
                    w.Write(text);
                }
                if (text != null)
                {
                    w.Write(0);
                }
                return;
            }
            if (value == null)
            {
                w.Write((byte)0);
                return;
            }
            switch (kind)
            {
                case 'i': w.Write((byte)4); w.Write((int)value); break;
                case 'l': w.Write((byte)8); w.Write((long)value); break;
                case 'b': w.Write((byte)1); w.Write((bool)value); break;
                case 'f': w.Write((byte)8); w.Write((double)value); break;
                default:
                    // Add a zero of the column's scale, so the 96-bit integer is at exactly that scale.
                    decimal d = (decimal)value + new decimal(0, 0, 0, false, (byte)scale);
                    int[] bits = decimal.GetBits(d);
                    w.Write((byte)17);
                    w.Write((byte)(d < 0 ? 0 : 1));
                    w.Write(bits[0]);
                    w.Write(bits[1]);
                    w.Write(bits[2]);
                    w.Write(0);
                    break;
            }
        }

        // One RPC parameter value: its TYPE_INFO followed by the value.
        private static object Value(Reader r)
        {
            byte type = r.Byte();
            switch (type)
            {
                case 0x24:
                case 0x26:
                case 0x68:
                case 0x6D:
                case 0x6F:
                {
                    r.Byte();
                    int n = r.Byte();
                    byte[] v = r.Bytes(n);
                    DateTime epoch = new DateTime(1900, 1, 1);
                    if (n == 0)
                    {
                        return DBNull.Value;
                    }
                    switch (type)
                    {
                        case 0x24: return new Guid(v);
                        case 0x68: return v[0] != 0;
                        case 0x6D: return n == 4 ? BitConverter.ToSingle(v, 0) : BitConverter.ToDouble(v, 0);
                        case 0x6F:
                            return n == 4 ? epoch.AddDays(BitConverter.ToUInt16(v, 0)).AddMinutes(BitConverter.ToUInt16(v, 2))
                                : epoch.AddDays(BitConverter.ToInt32(v, 0)).AddMilliseconds(BitConverter.ToUInt32(v, 4) * 10 / 3.0);
                    }
                    return n == 1 ? v[0] : n == 2 ? BitConverter.ToInt16(v, 0) : n == 4 ? BitConverter.ToInt32(v, 0) : (object)BitConverter.ToInt64(v, 0);
                }
                case 0x6A:
                case 0x6C:
                {
                    r.Bytes(2);
                    byte scale = r.Byte();
                    int n = r.Byte();
                    if (n == 0)
                    {
                        return DBNull.Value;
                    }
                    bool negative = r.Byte() == 0;
                    byte[] m = new byte[16];
                    Buffer.BlockCopy(r.Bytes(n - 1), 0, m, 0, n - 1);
                    return new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), negative, scale);
                }
                case 0xA5:
                case 0xA7:
                case 0xAD:
                case 0xAF:
                case 0xE7:
                case 0xEF:
                case 0x22:
                case 0x23:
                case 0x63: // statements over 4000 characters come as ntext
                {
                    bool large = type < 0x70, text = type != 0xA5 && type != 0xAD && type != 0x22;
                    int max = large ? r.Int() : r.UShort();
                    if (text)
                    {
                        r.Bytes(5);
                    }
                    byte[] v;
                    if (max == 0xFFFF && !large)
                    {
                        v = Plp(r);
                    }
                    else
                    {
                        int n = large ? r.Int() : r.UShort();
                        v = n == -1 || n == 0xFFFF && !large ? null : r.Bytes(n);
                    }
                    if (v == null)
                    {
                        return DBNull.Value;
                    }
                    return !text ? (object)v : (type == 0xE7 || type == 0xEF || type == 0x63 ? Encoding.Unicode : Latin1).GetString(v);
                }
                // Only the types listed above are read; any other, such as date, time, datetime2,
                // datetimeoffset or a table-valued parameter, ends in error 8016, whereas SQL
                // Server accepts them.
                default:
                    throw new SqlError(8016, "Parameter type 0x" + type.ToString("X2") + " is not supported.");
            }
        }

        private static byte[] Plp(Reader r)
        {
            if (BitConverter.ToInt64(r.Bytes(8), 0) == -1)
            {
                return null;
            }
            MemoryStream m = new MemoryStream();
            for (int n = r.Int(); n > 0; n = r.Int())
            {
                m.Write(r.Bytes(n), 0, n);
            }
            return m.ToArray();
        }

        private static int AllHeaders(byte[] m)
        {
            return BitConverter.ToInt32(m, 0);
        }

        private static byte[] Tokens(Action<BinaryWriter> write)
        {
            MemoryStream m = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(m, Encoding.Unicode))
            {
                write(w);
            }
            return m.ToArray();
        }

        private static void BVarChar(BinaryWriter w, string s)
        {
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        private static void EnvChange(BinaryWriter w, byte type, string value, string old)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + 2 * (value.Length + old.Length)));
            w.Write(type);
            BVarChar(w, value);
            BVarChar(w, old);
        }

        private static void TransactionChange(BinaryWriter w, int type, long value, long old)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + (value != 0 ? 8 : 0) + (old != 0 ? 8 : 0)));
            w.Write((byte)type);
            foreach (long id in new[] { value, old })
            {
                w.Write((byte)(id != 0 ? 8 : 0));
                if (id != 0)
                {
                    w.Write(id);
                }
            }
        }

        private static void Done(BinaryWriter w, byte token, int status, int command, long count)
        {
            w.Write(token);
            w.Write((ushort)status);
            w.Write((ushort)command);
            w.Write(count);
        }

        private static void Error(BinaryWriter w, SqlError e)
        {
            // Every error names this fixed address as its server, whereas SQL Server reports its
            // own server name.
            string server = "127.0.0.1";
            w.Write((byte)0xAA);
            w.Write((ushort)(14 + 2 * (e.Message.Length + server.Length)));
            w.Write(e.Number);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)e.Message.Length);
            w.Write(Encoding.Unicode.GetBytes(e.Message));
            BVarChar(w, server);
            BVarChar(w, "");
            w.Write(1);
        }

        private byte[] ReadMessage(out byte type, out byte status)
        {
            MemoryStream body = new MemoryStream();
            byte[] header = new byte[8];
            type = status = 0;
            do
            {
                if (!ReadFully(header))
                {
                    return null;
                }
                if (body.Length == 0)
                {
                    type = header[0];
                    status = header[1];
                }
                byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(data))
                {
                    return null;
                }
                body.Write(data, 0, data.Length);
            }
            while ((header[1] & 1) == 0);
            return body.ToArray();
        }

        private bool ReadFully(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                if ((n = stream.Read(buffer, read, buffer.Length - read)) <= 0)
                {
                    return false;
                }
            }
            return true;
        }

        private void Send(byte[] data)
        {
            int max = packetSize - 8, id = 1;
            for (int offset = 0; ; offset += max)
            {
                int n = Math.Min(max, data.Length - offset);
                bool last = offset + n >= data.Length;
                byte[] packet = new byte[n + 8];
                packet[0] = 4;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[5] = 51;
                packet[6] = (byte)id++;
                Buffer.BlockCopy(data, offset, packet, 8, n);
                stream.Write(packet, 0, packet.Length);
                if (last)
                {
                    break;
                }
            }
            stream.Flush();
        }

        private sealed class Reader
        {
            private readonly byte[] data;
            private int position;

            public Reader(byte[] data, int position)
            {
                this.data = data;
                this.position = position;
            }

            public bool End
            {
                get { return position >= data.Length; }
            }

            public byte Byte()
            {
                return data[position++];
            }

            public int UShort()
            {
                return BitConverter.ToUInt16(Bytes(2), 0);
            }

            public int Int()
            {
                return BitConverter.ToInt32(Bytes(4), 0);
            }

            public string Chars(int count)
            {
                return Encoding.Unicode.GetString(Bytes(2 * count));
            }

            public byte[] Bytes(int count)
            {
                byte[] result = new byte[count];
                Buffer.BlockCopy(data, position, result, 0, count);
                position += count;
                return result;
            }
        }
    }
}
