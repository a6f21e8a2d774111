// Stand-in for Microsoft SQL Server Compact (System.Data.SqlServerCe), whose native engine runs on
// Windows only. It keeps the local database in an SQLite file (the connection's Data Source)
// through Mono.Data.Sqlite and speaks SQL CE's dialect through the shared T-SQL layer (stubs/TSql).
// Only the members that lorvilioLib calls are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Mono.Data.Sqlite;
using TSqlStandIn;

namespace System.Data.SqlServerCe
{
    public enum RepairOption { DeleteCorruptedRows, RecoverCorruptedRows }
    public enum RdaTrackOption { TrackingOff, TrackingOn }
    [Flags] public enum ResultSetOptions { None = 0, Updatable = 1, Scrollable = 2, Sensitive = 4, Insensitive = 8 }
    public enum DbInsertOptions { KeepCurrentPosition, PositionOnInsertedRow }

    public class SqlCeError
    {
        internal SqlCeError(string message) { Message = message; }
        public int HResult { get { return unchecked((int)0x80004005); } }
        public string Message { get; private set; }
        /// <summary>
        /// Always 0 here, whereas the real SqlCeError carries the engine's native error number.
        /// </summary>
        public int NativeError { get { return 0; } }
        public string Source { get { return "SQL Server Compact ADO.NET Data Provider"; } }
        public int[] NumericErrorParameters { get { return new int[3]; } }
        public string[] ErrorParameters { get { return new[] { "", "", "" }; } }
    }

    public class SqlCeErrorCollection : IEnumerable
    {
        readonly List<SqlCeError> errors = new List<SqlCeError>();
        internal SqlCeErrorCollection(SqlCeError e) { errors.Add(e); }
        public int Count { get { return errors.Count; } }
        public IEnumerator GetEnumerator() { return errors.GetEnumerator(); }
    }

    public class SqlCeException : Exception
    {
        public SqlCeException(string message) : base(message) { Errors = new SqlCeErrorCollection(new SqlCeError(message)); }
        public SqlCeErrorCollection Errors { get; private set; }

        internal static SqlCeException From(SqliteException e) { return new SqlCeException(TSqlToSqlite.Wording(e.Message)); }
    }

    public class SqlCeConnection : IDisposable
    {
        static SqlCeConnection()
        {
            SqliteFunction.RegisterFunction(typeof(TSqlDateFunction));
            SqliteFunction.RegisterFunction(typeof(TSqlNoCase));
        }

        internal SqliteConnection Inner;
        internal SqlCeTransaction Pending;

        public SqlCeConnection() { ConnectionString = ""; }
        public SqlCeConnection(string connectionString) { ConnectionString = connectionString; }

        public string ConnectionString { get; set; }
        public ConnectionState State { get { return Inner == null ? ConnectionState.Closed : Inner.State; } }
        public string Database { get { return DataSource(ConnectionString); } }

        internal static string DataSource(string connectionString)
        {
            foreach (string part in (connectionString ?? "").Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && string.Equals(part.Substring(0, eq).Trim(), "Data Source", StringComparison.OrdinalIgnoreCase))
                    return part.Substring(eq + 1).Trim();
            }
            return "";
        }

        internal static SqliteConnection OpenFile(string path)
        {
            var c = new SqliteConnection("Data Source=" + path);
            c.Open();
            TSqlToSqlite.CreateCatalogViews(c);
            return c;
        }

        public void Open()
        {
            if (State == ConnectionState.Open) throw new InvalidOperationException("The connection is already open.");
            string path = Database;
            if (!File.Exists(path))
                throw new SqlCeException("The database file cannot be found. Check the path to the database. [ Data Source = " + path + " ]");
            Inner = OpenFile(path);
        }

        public void Close()
        {
            if (Inner != null) Inner.Close();
            Inner = null;
            Pending = null;
        }

        public SqlCeTransaction BeginTransaction()
        {
            if (Inner == null) throw new InvalidOperationException("The connection is not open.");
            if (Pending != null) return Pending;   // a transaction begun inside a pending one joins it
            Pending = new SqlCeTransaction(this, Inner.BeginTransaction());
            return Pending;
        }

        public void Dispose() { Close(); }
    }

    public class SqlCeTransaction : IDisposable
    {
        readonly SqlCeConnection conn;
        internal SqliteTransaction Inner;
        internal SqlCeTransaction(SqlCeConnection c, SqliteTransaction t) { conn = c; Inner = t; }

        public void Commit() { Inner.Commit(); Done(); }
        public void Rollback() { Inner.Rollback(); Done(); }
        void Done() { if (conn.Pending == this) conn.Pending = null; }
        /// <summary>
        /// Dispose does nothing here, so an uncommitted transaction stays pending on its
        /// connection; a real SqlCeTransaction rolls back an uncommitted transaction when it is
        /// disposed.
        /// </summary>
        public void Dispose() { }
    }

    public class SqlCeParameter
    {
        public SqlCeParameter() { }
        public SqlCeParameter(string name, object value) { ParameterName = name; Value = value; }
        public string ParameterName { get; set; }
        public object Value { get; set; }
        public int Size { get; set; }
        public SqlDbType SqlDbType { get; set; }
    }

    public class SqlCeParameterCollection : IEnumerable
    {
        readonly List<SqlCeParameter> list = new List<SqlCeParameter>();
        public SqlCeParameter Add(string name, object value)
        {
            var p = new SqlCeParameter(name, value);
            list.Add(p);
            return p;
        }
        public int Count { get { return list.Count; } }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    public class SqlCeCommand : IDisposable
    {
        public SqlCeCommand() { Parameters = new SqlCeParameterCollection(); CommandType = CommandType.Text; }
        public SqlCeCommand(string commandText, SqlCeConnection connection) : this() { CommandText = commandText; Connection = connection; }

        public string CommandText { get; set; }
        public CommandType CommandType { get; set; }
        public UpdateRowSource UpdatedRowSource { get; set; }
        public SqlCeConnection Connection { get; set; }
        public SqlCeTransaction Transaction { get; set; }
        public SqlCeParameterCollection Parameters { get; private set; }

        internal SqliteCommand Build()
        {
            if (Connection == null || Connection.Inner == null) throw new InvalidOperationException("ExecuteNonQuery requires an open and available Connection.");
            string sql = CommandType == CommandType.TableDirect ? "SELECT * FROM " + CommandText : CommandText;
            var cmd = Connection.Inner.CreateCommand();
            cmd.CommandText = TSqlToSqlite.Translate(sql);
            if (Transaction != null && Transaction.Inner.Connection != null) cmd.Transaction = Transaction.Inner;
            foreach (SqlCeParameter p in Parameters)
            {
                string name = p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName;
                cmd.Parameters.Add(new SqliteParameter(name.ToUpperInvariant(), TSqlToSqlite.ToSqliteValue(p.Value)));
            }
            return cmd;
        }

        public int ExecuteNonQuery()
        {
            try
            {
                using (var cmd = Build())
                    return cmd.CommandText.Length == 0 ? 0 : cmd.ExecuteNonQuery();
            }
            catch (SqliteException e) { throw SqlCeException.From(e); }
        }

        /// <summary>
        /// The options argument is ignored, and for any CommandType other than TableDirect the
        /// table name passed on is null; the real ExecuteResultSet runs the command and honours
        /// options such as Scrollable and Updatable.
        /// </summary>
        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
        {
            return new SqlCeResultSet(Connection, CommandType == CommandType.TableDirect ? CommandText : null);
        }

        public void Dispose() { }
    }

    public class SqlCeDataAdapter : IDisposable
    {
        public SqlCeCommand SelectCommand { get; set; }

        public int Fill(DataSet dataSet)
        {
            try
            {
                using (var cmd = SelectCommand.Build())
                using (var adapter = new SqliteDataAdapter(cmd))
                    return adapter.Fill(dataSet);
            }
            catch (SqliteException e) { throw SqlCeException.From(e); }
        }

        public void Dispose() { }
    }

    public class ResultSetView
    {
        internal ResultSetView(string[] columns) { Columns = columns; }
        public string[] Columns { get; private set; }
    }

    public class SqlCeUpdatableRecord
    {
        internal readonly object[] Values;
        internal SqlCeUpdatableRecord(int count) { Values = new object[count]; }
        public int FieldCount { get { return Values.Length; } }
        public void SetValue(int ordinal, object value) { Values[ordinal] = value; }
    }

    /// <summary>A table opened with CommandType.TableDirect, taking new rows.</summary>
    public class SqlCeResultSet : IDisposable
    {
        readonly SqlCeConnection conn;
        readonly string table;

        internal SqlCeResultSet(SqlCeConnection connection, string tableName)
        {
            conn = connection;
            table = tableName;
            ResultSetView = new ResultSetView(Columns(connection.Inner, tableName).ToArray());
        }

        internal static List<string> Columns(SqliteConnection c, string table)
        {
            var names = new List<string>();
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = "SELECT NAME FROM PRAGMA_TABLE_INFO(@T) ORDER BY CID";
                cmd.Parameters.Add(new SqliteParameter("@T", table));
                using (var r = cmd.ExecuteReader())
                    while (r.Read()) names.Add(r.GetString(0));
            }
            if (names.Count == 0) throw new SqlCeException("The specified table does not exist. [ " + table + " ]");
            return names;
        }

        public ResultSetView ResultSetView { get; private set; }
        /// <summary>
        /// Read always returns false in this stub, so existing rows can never be read through the
        /// result set; the real SqlCeResultSet moves to the next row and returns true while rows
        /// remain.
        /// </summary>
        public bool Read() { return false; }
        public SqlCeUpdatableRecord CreateRecord() { return new SqlCeUpdatableRecord(ResultSetView.Columns.Length); }

        public void Insert(SqlCeUpdatableRecord record, DbInsertOptions options)
        {
            var values = new Dictionary<string, object>();
            for (int i = 0; i < record.FieldCount; i++) values[ResultSetView.Columns[i]] = record.Values[i];
            try { Rows.Insert(conn.Inner, conn.Pending, table, values); }
            catch (SqliteException e) { throw SqlCeException.From(e); }
        }

        public void Dispose() { }
    }

    static class Rows
    {
        internal static void Insert(SqliteConnection c, SqlCeTransaction t, string table, IDictionary<string, object> values)
        {
            using (var cmd = c.CreateCommand())
            {
                var names = new List<string>();
                var prms = new List<string>();
                foreach (var kv in values)
                {
                    string p = "@P" + names.Count;
                    names.Add("\"" + kv.Key + "\"");
                    prms.Add(p);
                    cmd.Parameters.Add(new SqliteParameter(p, TSqlToSqlite.ToSqliteValue(kv.Value)));
                }
                cmd.CommandText = "INSERT INTO \"" + table + "\" (" + string.Join(",", names) + ") VALUES (" + string.Join(",", prms) + ")";
                if (t != null) cmd.Transaction = t.Inner;
                cmd.ExecuteNonQuery();
            }
        }
    }

    public class SqlCeEngine : IDisposable
    {
        readonly string connectionString;
        public SqlCeEngine(string connectionString) { this.connectionString = connectionString; }

        string Path { get { return SqlCeConnection.DataSource(connectionString); } }

        public void CreateDatabase()
        {
            if (File.Exists(Path)) throw new SqlCeException("The database file already exists. [ " + Path + " ]");
            SqlCeConnection.OpenFile(Path).Close();
        }

        public bool Verify()
        {
            try
            {
                if (!File.Exists(Path)) return false;
                using (var c = new SqliteConnection("Data Source=" + Path))
                {
                    c.Open();
                    using (var cmd = c.CreateCommand())
                    {
                        cmd.CommandText = "PRAGMA integrity_check";
                        return "ok".Equals(cmd.ExecuteScalar());
                    }
                }
            }
            catch (SqliteException) { return false; }
        }

        /// <summary>
        /// Both arguments are ignored and the file is only compacted with VACUUM; the real Repair
        /// rebuilds a corrupted database, deleting or recovering bad rows as the RepairOption asks.
        /// </summary>
        public void Repair(string connectionString, RepairOption option) { Shrink(); }

        public void Shrink()
        {
            using (var c = new SqliteConnection("Data Source=" + Path))
            {
                c.Open();
                using (var cmd = c.CreateCommand())
                {
                    cmd.CommandText = "VACUUM";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void Dispose() { }
    }

    /// <summary>Remote Data Access: Pull reads the SQL from the SQL Server named in the OLE DB
    /// connection string (through System.Data.SqlClient) into a new local table.</summary>
    public class SqlCeRemoteDataAccess : IDisposable
    {
        public string InternetUrl { get; set; }
        public string LocalConnectionString { get; set; }

        /// <summary>
        /// InternetUrl and trackOption are ignored: the stub connects straight to SQL Server and
        /// never records changes, while the real Pull goes through the server agent at InternetUrl
        /// and, with TrackingOn, tracks local changes so they can be pushed back.
        /// </summary>
        public void Pull(string localTableName, string sqlSelectString, string oleDbConnectionString, RdaTrackOption trackOption)
        {
            var server = new SqlConnectionStringBuilder();
            foreach (string part in oleDbConnectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq <= 0) continue;
                string key = part.Substring(0, eq).Trim().ToUpperInvariant(), value = part.Substring(eq + 1).Trim();
                if (key == "DATA SOURCE") server.DataSource = value;
                else if (key == "INITIAL CATALOG") server.InitialCatalog = value;
                else if (key == "USER ID") server.UserID = value;
                else if (key == "PASSWORD") server.Password = value;
            }
            using (var local = SqlCeConnection.OpenFile(SqlCeConnection.DataSource(LocalConnectionString)))
            using (var remote = new SqlConnection(server.ConnectionString))
            {
                remote.Open();
                using (var cmd = new SqlCommand(sqlSelectString, remote))
                using (var reader = cmd.ExecuteReader())
                {
                    var columns = new List<string>();
                    var defs = new List<string>();
                    DataTable schema = reader.GetSchemaTable();
                    foreach (DataRow col in schema.Rows)
                    {
                        string name = col["ColumnName"].ToString(), type = col["DataTypeName"].ToString().ToUpperInvariant();
                        int size = Convert.ToInt32(col["ColumnSize"]);
                        if (type == "NVARCHAR" || type == "VARCHAR" || type == "NCHAR" || type == "CHAR")
                            type = "NVARCHAR(" + (size > 4000 || size <= 0 ? 4000 : size) + ")";
                        else if (type == "DECIMAL" || type == "NUMERIC" || type == "MONEY" || type == "REAL") type = "FLOAT";
                        columns.Add(name);
                        defs.Add("[" + name + "] " + type);
                    }
                    using (var create = local.CreateCommand())
                    {
                        create.CommandText = TSqlToSqlite.Translate("CREATE TABLE " + localTableName + " (" + string.Join(", ", defs) + ")");
                        try { create.ExecuteNonQuery(); }
                        catch (SqliteException e) { throw SqlCeException.From(e); }
                    }
                    using (var tran = local.BeginTransaction())
                    {
                        while (reader.Read())
                        {
                            var values = new Dictionary<string, object>();
                            for (int i = 0; i < columns.Count; i++) values[columns[i]] = reader.GetValue(i);
                            Rows.Insert(local, null, localTableName, values);
                        }
                        tran.Commit();
                    }
                }
            }
        }

        public void Dispose() { }
    }
}

namespace ErikEJ.SqlCe
{
    using System.Data.SqlServerCe;

    [Flags] public enum SqlCeBulkCopyOptions { Default = 0, KeepIdentity = 1, CheckConstraints = 2, KeepNulls = 8 }

    /// <summary>Stand-in for ErikEJ's SqlCeBulkCopy: copies a DataTable's rows into a local table,
    /// column by column name; without KeepNulls, null values take the column's default.</summary>
    public class SqlCeBulkCopy : IDisposable
    {
        readonly SqlCeConnection conn;
        readonly SqlCeBulkCopyOptions options;

        public SqlCeBulkCopy(SqlCeConnection connection, SqlCeBulkCopyOptions copyOptions) { conn = connection; options = copyOptions; }

        public string DestinationTableName { get; set; }

        public void WriteToServer(DataTable table)
        {
            var target = SqlCeResultSet.Columns(conn.Inner, DestinationTableName);
            var sqliteTran = conn.Pending == null ? conn.Inner.BeginTransaction() : null;
            try
            {
                foreach (DataRow row in table.Rows)
                {
                    var values = new Dictionary<string, object>();
                    foreach (string col in target)
                    {
                        int i = table.Columns.IndexOf(col);
                        if (i < 0) continue;
                        if (row[i] is DBNull && (options & SqlCeBulkCopyOptions.KeepNulls) == 0) continue;
                        values[col] = row[i];
                    }
                    Rows.Insert(conn.Inner, conn.Pending, DestinationTableName, values);
                }
                if (sqliteTran != null) sqliteTran.Commit();
            }
            catch (Mono.Data.Sqlite.SqliteException e)
            {
                if (sqliteTran != null) sqliteTran.Rollback();
                throw SqlCeException.From(e);
            }
        }

        public void Dispose() { }
    }
}
