// Stand-in for Microsoft SQL Server: a small TDS 7.4 server on 127.0.0.1 for Mono's own
// System.Data.SqlClient. Each database is an SQLite file in the data folder; statements run
// through the shared T-SQL layer (stubs/TSql). No encryption, any login.
//   mono SqlServer.exe PORT DATAFOLDER
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;
using TSqlStandIn;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: mono SqlServer.exe PORT DATAFOLDER");
                return 2;
            }
            SqliteFunction.RegisterFunction(typeof(TSqlDateFunction));
            SqliteFunction.RegisterFunction(typeof(TSqlNoCase));
            Directory.CreateDirectory(args[1]);
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0], CultureInfo.InvariantCulture));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + args[0] + ", data in " + args[1]);
            Console.Out.Flush();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                var session = new TdsSession(client, args[1]);
                new Thread(session.Serve) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>One client connection.</summary>
    public class TdsSession
    {
        const byte SqlBatch = 0x01, Rpc = 0x03, Attention = 0x06, Login7 = 0x10, TransactionManager = 0x0E, PreLogin = 0x12;

        readonly TcpClient client;
        readonly Stream stream;
        readonly string dataFolder;
        int packetSize = 4096;
        SqliteConnection db;
        long transaction;
        static long nextTransaction;

        public TdsSession(TcpClient client, string dataFolder)
        {
            this.client = client;
            this.dataFolder = dataFolder;
            stream = client.GetStream();
        }

        public void Serve()
        {
            try
            {
                byte type;
                byte[] message;
                while (Read(out type, out message))
                {
                    var w = new TdsWriter();
                    try
                    {
                        switch (type)
                        {
                            case PreLogin: PreLoginAnswer(w); break;
                            case Login7: Login(message, w); break;
                            case SqlBatch: Batch(message, w); break;
                            case Rpc: Procedure(message, w); break;
                            case TransactionManager: Transaction(message, w); break;
                            case Attention: w.Done(0x0020); break;
                            default: w.Error(50000, "Unsupported TDS message " + type, 16); w.Done(0x0002); break;
                        }
                    }
                    catch (TSqlError e) { w.Error(e.Number, e.Message, 16); w.Done(0x0002); }
                    catch (SqliteException e) { w.Error(50000, TSqlBatch.ServerWording(e.Message), 16); w.Done(0x0002); }
                    Send(w.ToArray());
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                if (db != null) db.Close();
                client.Close();
            }
        }

        bool Read(out byte type, out byte[] message)
        {
            var ms = new MemoryStream();
            type = 0;
            message = null;
            var header = new byte[8];
            while (true)
            {
                if (!Fill(header, 8)) return false;
                type = header[0];
                int length = (header[2] << 8) | header[3];
                var body = new byte[length - 8];
                if (!Fill(body, body.Length)) return false;
                ms.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) break;
            }
            message = ms.ToArray();
            return true;
        }

        bool Fill(byte[] buffer, int count)
        {
            int got = 0;
            while (got < count)
            {
                int n = stream.Read(buffer, got, count - got);
                if (n <= 0) return false;
                got += n;
            }
            return true;
        }

        void Send(byte[] data)
        {
            int max = packetSize - 8, offset = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(max, data.Length - offset);
                bool last = offset + n >= data.Length;
                var packet = new byte[n + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[5] = 0x33;
                packet[6] = id++;
                Buffer.BlockCopy(data, offset, packet, 8, n);
                stream.Write(packet, 0, packet.Length);
                offset += n;
            } while (offset < data.Length);
            stream.Flush();
        }

        void PreLoginAnswer(TdsWriter w)
        {
            // options: VERSION, ENCRYPTION (2 = not supported), INSTOPT, THREADID, MARS; then the data
            byte[][] data = { new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = data.Length * 5 + 1;
            for (int i = 0; i < data.Length; i++)
            {
                w.Byte((byte)i);
                w.Byte((byte)(offset >> 8)); w.Byte((byte)offset);
                w.Byte((byte)(data[i].Length >> 8)); w.Byte((byte)data[i].Length);
                offset += data[i].Length;
            }
            w.Byte(0xFF);
            foreach (var d in data) w.Bytes(d);
        }

        static string LoginString(byte[] m, int at)
        {
            int offset = BitConverter.ToUInt16(m, at), length = BitConverter.ToUInt16(m, at + 2);
            return Encoding.Unicode.GetString(m, offset, length * 2);
        }

        /// <summary>
        /// Any user name and password is accepted, since only the packet size and database are read
        /// from the login. SQL Server checks the credentials and answers a bad login with error
        /// 18456.
        /// </summary>
        void Login(byte[] m, TdsWriter w)
        {
            int requested = BitConverter.ToInt32(m, 8);
            if (requested >= 512 && requested <= 32767) packetSize = requested;
            string database = LoginString(m, 68);
            if (database.Length == 0) database = "master";
            Use(database);
            w.EnvChange(1, database, "master");
            w.EnvChangeBytes(7, TdsWriter.Collation, new byte[0]);
            w.LoginAck();
            w.EnvChange(4, packetSize.ToString(CultureInfo.InvariantCulture), packetSize.ToString(CultureInfo.InvariantCulture));
            w.Done(0);
        }

        void Use(string database)
        {
            foreach (char c in database)
                if (!(char.IsLetterOrDigit(c) || c == '_' || c == '-'))
                    throw new TSqlError(4060, "Cannot open database \"" + database + "\" requested by the login.");
            if (db != null) db.Close();
            // In this stub, a database name with no file yet is opened as a new, empty SQLite
            // file. SQL Server instead refuses an unknown database with error 4060.
            db = new SqliteConnection("Data Source=" + Path.Combine(dataFolder, database + ".db"));
            db.Open();
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = "PRAGMA busy_timeout=30000";
                cmd.ExecuteNonQuery();
            }
            TSqlToSqlite.CreateCatalogViews(db);
        }

        TSqlBatch NewBatch() { return new TSqlBatch(db, Procedures.All); }

        static int SkipAllHeaders(byte[] m)
        {
            return m.Length >= 4 ? BitConverter.ToInt32(m, 0) : 0;
        }

        void Batch(byte[] m, TdsWriter w)
        {
            int at = SkipAllHeaders(m);
            string sql = Encoding.Unicode.GetString(m, at, m.Length - at);
            Results(NewBatch().Run(sql, null), w, false);
        }

        void Results(List<TSqlResult> results, TdsWriter w, bool inProc)
        {
            if (results.Count == 0) { if (!inProc) w.Done(0); return; }
            for (int i = 0; i < results.Count; i++)
            {
                var r = results[i];
                bool more = inProc || i < results.Count - 1;
                if (r.IsQuery) w.ResultSet(r);
                bool counted = r.IsQuery || r.Command == "INSERT" || r.Command == "UPDATE" || r.Command == "DELETE";
                ushort status = (ushort)((more ? 0x0001 : 0) | (counted ? 0x0010 : 0));
                ushort command = (ushort)(r.IsQuery ? 0xC1 : r.Command == "INSERT" ? 0xC3 : r.Command == "DELETE" ? 0xC4 : r.Command == "UPDATE" ? 0xC5 : 0xC6);
                long rows = counted ? (r.IsQuery ? r.Rows.Count : r.RowCount) : 0;
                w.Done(status, rows, command, inProc ? TdsWriter.DoneInProcToken : TdsWriter.DoneToken);
            }
        }

        void Procedure(byte[] m, TdsWriter w)
        {
            var r = new TdsReader(m, SkipAllHeaders(m));
            ushort nameLength = r.UShort();
            string name;
            if (nameLength == 0xFFFF) name = r.UShort() == 10 ? "sp_executesql" : "?";
            else name = r.Unicode(nameLength);
            r.UShort();
            var values = new List<KeyValuePair<string, object>>();
            while (!r.End)
            {
                string pname = r.Unicode(r.Byte());
                r.Byte();
                values.Add(new KeyValuePair<string, object>(pname, r.Value()));
            }
            // Only sp_executesql is run here. Every other procedure name gives error 2812, which
            // SQL Server reports only for procedures that do not exist.
            if (!name.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0)
                throw new TSqlError(2812, "Could not find stored procedure '" + name + "'.");
            var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // The parameter declaration string at index 1 is skipped, so declared types and OUTPUT
            // markers have no effect and no output values are sent back, unlike SQL Server.
            for (int i = 2; i < values.Count; i++) parameters[values[i].Key] = values[i].Value;
            Results(NewBatch().Run(Convert.ToString(values[0].Value), parameters), w, true);
            w.ReturnStatus(0);
            w.Done(0, 0, 0xC1, TdsWriter.DoneProcToken);
        }

        void Transaction(byte[] m, TdsWriter w)
        {
            int at = SkipAllHeaders(m);
            ushort request = BitConverter.ToUInt16(m, at);
            using (var cmd = db.CreateCommand())
            {
                // Only begin (5), commit (7) and rollback (8) do anything. Any other
                // transaction-manager request just gets DONE, and the isolation level and name
                // sent with a begin are ignored, unlike SQL Server.
                if (request == 5)
                {
                    cmd.CommandText = "BEGIN";
                    cmd.ExecuteNonQuery();
                    transaction = Interlocked.Increment(ref nextTransaction);
                    w.EnvChangeBytes(8, BitConverter.GetBytes(transaction), new byte[0]);
                }
                else if (request == 7 || request == 8)
                {
                    cmd.CommandText = request == 7 ? "COMMIT" : "ROLLBACK";
                    try { cmd.ExecuteNonQuery(); }
                    catch (SqliteException) { if (request == 7) throw; }
                    w.EnvChangeBytes((byte)(request == 7 ? 9 : 10), new byte[0], BitConverter.GetBytes(transaction));
                    transaction = 0;
                }
            }
            w.Done(0);
        }
    }

    /// <summary>Reads RPC parameter values (TYPE_INFO followed by the value).</summary>
    public class TdsReader
    {
        readonly byte[] m;
        int pos;
        public TdsReader(byte[] message, int start) { m = message; pos = start; }
        public bool End { get { return pos >= m.Length || m[pos] == 0x80 || m[pos] == 0xFF; } }
        public byte Byte() { return m[pos++]; }
        public ushort UShort() { pos += 2; return BitConverter.ToUInt16(m, pos - 2); }
        public string Unicode(int chars) { pos += chars * 2; return Encoding.Unicode.GetString(m, pos - chars * 2, chars * 2); }
        byte[] Take(int n) { var b = new byte[n]; Buffer.BlockCopy(m, pos, b, 0, n); pos += n; return b; }

        byte[] Plp()
        {
            ulong total = BitConverter.ToUInt64(m, pos);
            pos += 8;
            if (total == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            while (true)
            {
                int chunk = BitConverter.ToInt32(m, pos);
                pos += 4;
                if (chunk == 0) break;
                ms.Write(m, pos, chunk);
                pos += chunk;
            }
            return ms.ToArray();
        }

        public object Value()
        {
            byte type = Byte();
            switch (type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                    {
                        Byte();
                        int len = Byte();
                        if (len == 0) return null;
                        byte[] b = Take(len);
                        if (type == 0x26) return len == 1 ? b[0] : len == 2 ? BitConverter.ToInt16(b, 0) : len == 4 ? BitConverter.ToInt32(b, 0) : BitConverter.ToInt64(b, 0);
                        if (type == 0x68) return b[0] != 0;
                        if (type == 0x6D) return len == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                        if (type == 0x6E) return len == 4 ? BitConverter.ToInt32(b, 0) / 10000.0 : ((long)BitConverter.ToInt32(b, 0) << 32 | BitConverter.ToUInt32(b, 4)) / 10000.0;
                        // A uniqueidentifier parameter reaches the statement as text here, not as
                        // a GUID value.
                        if (type == 0x24) return new Guid(b).ToString();
                        if (len == 4) return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                        return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10 / 3.0));
                    }
                case 0x6A: case 0x6C:
                    {
                        Byte(); Byte();
                        int scale = Byte(), len = Byte();
                        if (len == 0) return null;
                        bool positive = Byte() == 1;
                        byte[] b = Take(len - 1);
                        decimal v = 0;
                        for (int i = b.Length - 1; i >= 0; i--) v = v * 256 + b[i];
                        for (int i = 0; i < scale; i++) v /= 10;
                        // Decimal and numeric parameters come back as double in this stub, so
                        // values beyond about 15 significant digits lose precision. SQL Server
                        // keeps them exact.
                        return (double)(positive ? v : -v);
                    }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                    {
                        ushort max = UShort();
                        bool text = type != 0xA5 && type != 0xAD;
                        if (text) Take(5);
                        byte[] b;
                        if (max == 0xFFFF) b = Plp();
                        else { ushort len = UShort(); b = len == 0xFFFF ? null : Take(len); }
                        if (b == null) return null;
                        if (!text) return b;
                        return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(b) : Encoding.GetEncoding(1252).GetString(b);
                    }
                case 0x63: case 0x23: case 0x22:
                    {
                        pos += 4;
                        if (type != 0x22) Take(5);
                        int len = BitConverter.ToInt32(m, pos);
                        pos += 4;
                        if (len < 0) return null;
                        byte[] b = Take(len);
                        return type == 0x63 ? (object)Encoding.Unicode.GetString(b) : type == 0x23 ? (object)Encoding.GetEncoding(1252).GetString(b) : b;
                    }
                case 0xF1:
                    {
                        if (Byte() != 0) throw new TSqlError(50000, "Typed XML parameters are not supported by the stand-in.");
                        byte[] b = Plp();
                        return b == null ? null : Encoding.Unicode.GetString(b);
                    }
                default:
                    throw new TSqlError(50000, "Unsupported parameter type 0x" + type.ToString("X2") + ".");
            }
        }
    }

    /// <summary>Builds the token stream of one answer.</summary>
    public class TdsWriter
    {
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // Latin1_General, CI_AS
        readonly MemoryStream ms = new MemoryStream();

        public byte[] ToArray() { return ms.ToArray(); }
        public void Byte(byte b) { ms.WriteByte(b); }
        public void Bytes(byte[] b) { ms.Write(b, 0, b.Length); }
        void UShort(int v) { Bytes(BitConverter.GetBytes((ushort)v)); }
        void Int(int v) { Bytes(BitConverter.GetBytes(v)); }
        void BVarChar(string s) { Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        void UsVarChar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        byte[] Token(Action<TdsWriter> body)
        {
            var inner = new TdsWriter();
            body(inner);
            return inner.ToArray();
        }

        void WithLength(byte token, byte[] body) { Byte(token); UShort(body.Length); Bytes(body); }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            WithLength(0xE3, Token(t => { t.Byte(type); t.BVarChar(newValue); t.BVarChar(oldValue); }));
        }

        public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
        {
            WithLength(0xE3, Token(t => { t.Byte(type); t.Byte((byte)newValue.Length); t.Bytes(newValue); t.Byte((byte)oldValue.Length); t.Bytes(oldValue); }));
        }

        public void LoginAck()
        {
            WithLength(0xAD, Token(t =>
            {
                t.Byte(1);
                t.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                t.BVarChar("Microsoft SQL Server");
                t.Bytes(new byte[] { 16, 0, 0x07, 0xD0 });
            }));
        }

        public void Error(int number, string message, byte severity)
        {
            WithLength(severity > 10 ? (byte)0xAA : (byte)0xAB, Token(t =>
            {
                t.Int(number);
                t.Byte(1);
                t.Byte(severity);
                t.UsVarChar(message);
                t.BVarChar("lorvilio-standin");
                t.BVarChar("");
                t.Int(1);
            }));
        }

        public const byte DoneToken = 0xFD, DoneProcToken = 0xFE, DoneInProcToken = 0xFF;

        /// <summary>DONE, DONEPROC or DONEINPROC: status, current command (0xC1 SELECT) and row count.</summary>
        public void Done(ushort status, long rows = 0, ushort command = 0xC1, byte token = DoneToken)
        {
            Byte(token);
            UShort(status);
            UShort(command);
            Bytes(BitConverter.GetBytes(rows));
        }

        public void ReturnStatus(int value) { Byte(0x79); Int(value); }

        enum Kind { Int, BigInt, Float, Bit, DateTime, Text, LongText, Binary }

        static bool IsDateText(object v)
        {
            string s = v as string;
            DateTime d;
            return s != null && s.Length >= 19 && s[4] == '-' && s[10] == ' '
                && DateTime.TryParseExact(s, new[] { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.fff" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
        }

        /// <summary>
        /// Column types are guessed from the declared SQLite type and the row values, not read from
        /// a table definition as SQL Server does, so one column can differ between results. With no
        /// declared type, a column holding only 5 and 7 goes out as int. If any row holds text, the
        /// whole column goes out as nvarchar.
        /// </summary>
        static Kind KindOf(TSqlResult r, int c)
        {
            string decl = r.DeclTypes[c].ToUpperInvariant();
            bool anyLong = false, anyDouble = false, anyText = false, anyBytes = false, allDates = true, bigInts = false, longText = false;
            foreach (var row in r.Rows)
            {
                object v = row[c];
                if (v == null || v is DBNull) continue;
                if (v is long) { anyLong = true; long l = (long)v; if (l > int.MaxValue || l < int.MinValue) bigInts = true; }
                else if (v is int || v is short || v is byte) anyLong = true;
                else if (v is double || v is float || v is decimal) anyDouble = true;
                else if (v is byte[]) anyBytes = true;
                else { anyText = true; if (v.ToString().Length > 4000) longText = true; }
                if (!IsDateText(v)) allDates = false;
            }
            if (decl.Contains("DATE") || decl.Contains("TIME")) return allDates || !anyText ? Kind.DateTime : Kind.Text;
            if (decl == "BIT" || decl == "BOOLEAN") return Kind.Bit;
            if (anyBytes || decl.Contains("BINARY") || decl == "IMAGE" || decl == "BLOB") return anyText ? Kind.Text : Kind.Binary;
            if (anyText) return longText ? Kind.LongText : (allDates && decl.Length == 0 ? Kind.DateTime : Kind.Text);
            if (decl.Contains("CHAR") || decl.Contains("TEXT")) return Kind.Text;
            if (anyDouble || decl.Contains("FLOAT") || decl.Contains("REAL") || decl.Contains("DOUBLE") || decl.Contains("DEC") || decl.Contains("NUMERIC") || decl.Contains("MONEY")) return Kind.Float;
            if (decl == "BIGINT" || bigInts) return Kind.BigInt;
            if (anyLong || decl.Contains("INT")) return Kind.Int;
            return Kind.Text;
        }

        public void ResultSet(TSqlResult r)
        {
            var kinds = new Kind[r.Columns.Count];
            Byte(0x81);
            UShort(r.Columns.Count);
            for (int c = 0; c < kinds.Length; c++)
            {
                kinds[c] = KindOf(r, c);
                Int(0);
                UShort(0x0001 | 0x0008);
                switch (kinds[c])
                {
                    case Kind.Int: Byte(0x26); Byte(4); break;
                    case Kind.BigInt: Byte(0x26); Byte(8); break;
                    case Kind.Float: Byte(0x6D); Byte(8); break;
                    case Kind.Bit: Byte(0x68); Byte(1); break;
                    case Kind.DateTime: Byte(0x6F); Byte(8); break;
                    case Kind.Text: Byte(0xE7); UShort(8000); Bytes(Collation); break;
                    case Kind.LongText: Byte(0xE7); UShort(0xFFFF); Bytes(Collation); break;
                    case Kind.Binary: Byte(0xA5); UShort(0xFFFF); break;
                }
                BVarChar(r.Columns[c]);
            }
            if (r.BaseTables != null) BrowseInfo(r);
            foreach (var row in r.Rows)
            {
                Byte(0xD1);
                for (int c = 0; c < kinds.Length; c++) Value(kinds[c], row[c]);
            }
        }

        // TABNAME and COLINFO: the base table and column of each result column.
        void BrowseInfo(TSqlResult r)
        {
            var tables = new List<string>();
            foreach (string table in r.BaseTables)
                if (table.Length > 0 && !tables.Contains(table)) tables.Add(table);
            WithLength(0xA4, Token(t => { foreach (string table in tables) { t.Byte(1); t.UsVarChar(table); } }));
            WithLength(0xA5, Token(t =>
            {
                for (int c = 0; c < r.Columns.Count; c++)
                {
                    int table = tables.IndexOf(r.BaseTables[c]) + 1;
                    bool renamed = table > 0 && r.BaseColumns[c] != r.Columns[c];
                    t.Byte((byte)(c + 1));
                    t.Byte((byte)table);
                    t.Byte((byte)((table == 0 ? 0x04 : 0) | (renamed ? 0x20 : 0)));
                    if (renamed) t.BVarChar(r.BaseColumns[c]);
                }
            }));
        }

        void Value(Kind kind, object v)
        {
            bool isNull = v == null || v is DBNull;
            switch (kind)
            {
                case Kind.Int: if (isNull) Byte(0); else { Byte(4); Int((int)Convert.ToInt64(v, CultureInfo.InvariantCulture)); } break;
                case Kind.BigInt: if (isNull) Byte(0); else { Byte(8); Bytes(BitConverter.GetBytes(Convert.ToInt64(v, CultureInfo.InvariantCulture))); } break;
                case Kind.Float:
                    {
                        double d;
                        if (isNull || !double.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) Byte(0);
                        else { Byte(8); Bytes(BitConverter.GetBytes(d)); }
                        break;
                    }
                case Kind.Bit: if (isNull) Byte(0); else { Byte(1); Byte((byte)(Convert.ToInt64(v, CultureInfo.InvariantCulture) != 0 ? 1 : 0)); } break;
                case Kind.DateTime:
                    {
                        DateTime d;
                        // Text that does not parse and dates before 1753 are sent as NULL in this
                        // stub. A SQL Server datetime column never holds such values in the first
                        // place.
                        if (isNull || !DateTime.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out d) || d.Year < 1753) Byte(0);
                        else
                        {
                            Byte(8);
                            Int((int)(d.Date - new DateTime(1900, 1, 1)).TotalDays);
                            Bytes(BitConverter.GetBytes((uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3)));
                        }
                        break;
                    }
                case Kind.Text:
                    if (isNull) UShort(0xFFFF);
                    else { byte[] b = Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture)); UShort(b.Length); Bytes(b); }
                    break;
                case Kind.LongText:
                case Kind.Binary:
                    if (isNull) { Bytes(BitConverter.GetBytes(ulong.MaxValue)); break; }
                    byte[] data = v as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                    Bytes(BitConverter.GetBytes((ulong)data.Length));
                    if (data.Length > 0) { Int(data.Length); Bytes(data); }
                    Int(0);
                    break;
            }
        }
    }
}
