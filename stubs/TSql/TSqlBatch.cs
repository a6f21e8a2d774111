// Stand-in: a small T-SQL batch interpreter over SQLite for the stand-in SQL Server (DECLARE, SET,
// SELECT @v =, IF/ELSE, WHILE, BEGIN/END, cursors and @@FETCH_STATUS, #temp tables, SELECT ... INTO,
// EXEC through a procedure table). Plain statements go through TSqlToSqlite.
using System;
using System.Collections.Generic;
using System.Globalization;
using Mono.Data.Sqlite;

namespace TSqlStandIn
{
    /// <summary>One result of a batch: a row set, or a row count.</summary>
    public class TSqlResult
    {
        public bool IsQuery;
        public string Command = "";
        public List<string> Columns = new List<string>();
        public List<string> DeclTypes = new List<string>();
        public List<object[]> Rows = new List<object[]>();
        public List<string> BaseTables, BaseColumns;   // browse mode (SET NO_BROWSETABLE ON)
        public int RowCount = -1;
    }

    public class TSqlError : Exception
    {
        public readonly int Number;
        public TSqlError(int number, string message) : base(message) { Number = number; }
    }

    /// <summary>A stored procedure: the connection, the batch (for variables) and the argument tokens.</summary>
    public delegate void TSqlProcedure(TSqlBatch batch, List<List<Tok>> args, List<TSqlResult> results);

    public class TSqlBatch
    {
        static readonly HashSet<string> Starts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "ELSE", "WHILE", "BEGIN", "END", "EXEC", "EXECUTE",
            "OPEN", "FETCH", "CLOSE", "DEALLOCATE", "DROP", "CREATE", "ALTER", "RETURN", "BREAK", "CONTINUE", "PRINT", "TRUNCATE", "COMMIT", "ROLLBACK"
        };

        class Cursor
        {
            public List<Tok> Query;
            public List<object[]> Rows;
            public int Pos;
        }

        class Stmt
        {
            public string Kind;           // SQL, BLOCK, IF, WHILE
            public List<Tok> Toks;        // the statement, or the IF/WHILE condition
            public List<Stmt> Body = new List<Stmt>();
            public Stmt Else;
        }

        class Flow : Exception { public readonly string Kind; public Flow(string kind) { Kind = kind; } }

        public readonly SqliteConnection Connection;
        public readonly Dictionary<string, object> Vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Cursor> cursors = new Dictionary<string, Cursor>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, TSqlProcedure> procedures;
        int fetchStatus = -1, rowCount;
        bool fmtOnly, browse;

        public TSqlBatch(SqliteConnection connection, Dictionary<string, TSqlProcedure> procedures)
        {
            Connection = connection;
            this.procedures = procedures ?? new Dictionary<string, TSqlProcedure>(StringComparer.OrdinalIgnoreCase);
        }

        public List<TSqlResult> Run(string sql, IDictionary<string, object> parameters)
        {
            if (parameters != null)
                foreach (var kv in parameters) Vars[kv.Key.StartsWith("@") ? kv.Key : "@" + kv.Key] = kv.Value;
            var toks = TSqlToSqlite.Tokenize(sql);
            int pos = 0;
            var results = new List<TSqlResult>();
            var all = new List<Stmt>();
            while (pos < toks.Count) { var s = Parse(toks, ref pos); if (s != null) all.Add(s); }
            try { foreach (var s in all) Exec(s, results); }
            catch (Flow) { }
            return results;
        }

        // ---- parsing ----

        Stmt Parse(List<Tok> t, ref int pos)
        {
            while (pos < t.Count && t[pos].Is(";")) pos++;
            if (pos >= t.Count) return null;
            Tok k = t[pos];
            if (k.Is("BEGIN") && !(pos + 1 < t.Count && (t[pos + 1].Is("TRAN") || t[pos + 1].Is("TRANSACTION"))))
            {
                var block = new Stmt { Kind = "BLOCK" };
                pos++;
                while (pos < t.Count && !t[pos].Is("END"))
                {
                    var s = Parse(t, ref pos);
                    if (s != null) block.Body.Add(s);
                }
                pos++;
                return block;
            }
            if (k.Is("IF") || k.Is("WHILE"))
            {
                var s = new Stmt { Kind = k.Upper };
                pos++;
                s.Toks = Until(t, ref pos, true);
                s.Body.Add(Parse(t, ref pos));
                while (pos < t.Count && t[pos].Is(";")) pos++;
                if (s.Kind == "IF" && pos < t.Count && t[pos].Is("ELSE"))
                {
                    pos++;
                    s.Else = Parse(t, ref pos);
                }
                return s;
            }
            int start = pos;
            pos++;
            var rest = Until(t, ref pos, false);
            rest.Insert(0, t[start]);
            return new Stmt { Kind = "SQL", Toks = rest };
        }

        // The tokens up to the start of the next statement.
        List<Tok> Until(List<Tok> t, ref int pos, bool condition)
        {
            var list = new List<Tok>();
            int depth = 0, cases = 0;
            Tok first = condition ? null : (pos > 0 ? t[pos - 1] : null);
            bool setTaken = false, selectTaken = false;
            while (pos < t.Count)
            {
                Tok k = t[pos];
                if (k.Is("(")) depth++;
                else if (k.Is(")")) depth--;
                else if (k.Is("CASE")) cases++;
                else if (k.Is("END") && cases > 0) { cases--; list.Add(k); pos++; continue; }
                else if (depth == 0 && k.Is(";")) break;
                else if (depth == 0 && cases == 0 && k.Kind == TokKind.Word && Starts.Contains(k.Text))
                {
                    Tok prev = list.Count > 0 ? list[list.Count - 1] : first;
                    bool belongs = false;
                    if (!condition && first != null)
                    {
                        if (k.Is("SET") && first.Is("UPDATE") && !setTaken) { belongs = true; setTaken = true; }
                        else if (k.Is("SELECT") && prev != null && (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") || prev.Is("FOR") || prev.Is("AS"))) belongs = true;
                        else if (k.Is("SELECT") && first.Is("INSERT") && !selectTaken) { belongs = true; selectTaken = true; }
                        else if ((k.Is("CLOSE") || k.Is("OPEN")) && prev != null && prev.Is("CURSOR")) belongs = true;
                    }
                    if (!belongs) break;
                }
                list.Add(k);
                pos++;
            }
            return list;
        }

        // ---- execution ----

        void Exec(Stmt s, List<TSqlResult> results)
        {
            if (s == null) return;
            if (s.Kind == "BLOCK") { foreach (var b in s.Body) Exec(b, results); return; }
            if (s.Kind == "IF")
            {
                if (Truth(s.Toks)) Exec(s.Body[0], results);
                else Exec(s.Else, results);
                return;
            }
            if (s.Kind == "WHILE")
            {
                for (int guard = 0; Truth(s.Toks); guard++)
                {
                    if (guard > 1000000) throw new TSqlError(50000, "WHILE loop did not end.");
                    try { Exec(s.Body[0], results); }
                    catch (Flow f) { if (f.Kind == "BREAK") break; if (f.Kind != "CONTINUE") throw; }
                }
                return;
            }
            Simple(s.Toks, results);
        }

        void Simple(List<Tok> t, List<TSqlResult> results)
        {
            Tok k = t[0];
            string w = k.Upper;
            if (w == "BREAK" || w == "CONTINUE" || w == "RETURN") throw new Flow(w);
            // PRINT is dropped silently here, while SQL Server sends the text to the client as an
            // informational message.
            if (w == "PRINT" || w == "END") return;
            if (w == "DECLARE") { Declare(t); return; }
            if (w == "SET" && t.Count > 2 && (t[1].Is("FMTONLY") || t[1].Is("NO_BROWSETABLE")))
            {
                if (t[1].Is("FMTONLY")) fmtOnly = t[2].Is("ON"); else browse = t[2].Is("ON");
                return;
            }
            if (w == "SET" && t.Count > 2 && t[1].Kind == TokKind.Param && t[2].Is("="))
            {
                Assign(t[1].Text, Scalar(t.GetRange(3, t.Count - 3)));
                return;
            }
            if (w == "EXEC" || w == "EXECUTE") { Procedure(t, results); return; }
            if (w == "OPEN") { Open(t[1].Text); return; }
            if (w == "FETCH") { Fetch(t); return; }
            // CLOSE leaves the cursor's rows in place, so a FETCH after CLOSE still returns rows;
            // in SQL Server, CLOSE releases the result set, and FETCH then fails until the cursor
            // is opened again.
            if (w == "CLOSE" || w == "DEALLOCATE") { if (w == "DEALLOCATE") cursors.Remove(t[t.Count - 1].Text); return; }
            if ((w == "COMMIT" || w == "ROLLBACK") || (w == "BEGIN" && t.Count > 1))
            {
                Run(w == "BEGIN" ? "BEGIN" : w, results, false);
                return;
            }
            if (w == "CREATE" && t.Count > 2 && t[1].Is("TABLE") && t[2].Text.StartsWith("#"))
                t.Insert(1, new Tok(TokKind.Word, "TEMP", true));
            if (w == "SELECT" && t.Count > 2 && t[1].Kind == TokKind.Param && t[2].Is("="))
            {
                SelectAssign(t);
                return;
            }
            if (w == "SELECT")
            {
                int into = IndexAtDepth0(t, "INTO");
                if (into > 0)
                {
                    var name = t[into + 1];
                    var rewritten = new List<Tok> { new Tok(TokKind.Word, "CREATE", false), new Tok(TokKind.Word, name.Text.StartsWith("#") ? "TEMP" : "", true), new Tok(TokKind.Word, "TABLE", true), name, new Tok(TokKind.Word, "AS", true) };
                    rewritten.AddRange(t.GetRange(0, into));
                    rewritten.AddRange(t.GetRange(into + 2, t.Count - into - 2));
                    t = rewritten;
                    w = "CREATE";
                }
            }
            var r = Query(t, w == "SELECT");
            r.Command = w;
            rowCount = r.IsQuery ? r.Rows.Count : r.RowCount;
            results.Add(r);
        }

        static int IndexAtDepth0(List<Tok> t, string word)
        {
            int depth = 0;
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Is("(")) depth++;
                else if (t[i].Is(")")) depth--;
                else if (depth == 0 && t[i].Is(word)) return i;
            }
            return -1;
        }

        void Declare(List<Tok> t)
        {
            if (t.Count > 2 && t[1].Kind == TokKind.Word && IndexAtDepth0(t, "CURSOR") > 0)
            {
                int f = IndexAtDepth0(t, "FOR");
                cursors[t[1].Text] = new Cursor { Query = t.GetRange(f + 1, t.Count - f - 1) };
                return;
            }
            int i = 1;
            while (i < t.Count)
            {
                string name = t[i].Text;
                int depth = 0, j = i + 1;
                var type = new List<Tok>();
                List<Tok> init = null;
                for (; j < t.Count; j++)
                {
                    if (t[j].Is("(")) depth++;
                    else if (t[j].Is(")")) depth--;
                    if (depth == 0 && t[j].Is(",")) break;
                    if (depth == 0 && t[j].Is("=") && init == null) { init = new List<Tok>(); continue; }
                    if (init != null) init.Add(t[j]); else type.Add(t[j]);
                }
                types[name] = type.Count > 0 ? type[0].Upper : "";
                if (type.Count > 0 && type[0].Is("TABLE")) throw new TSqlError(50000, "Table variables are not supported by the stand-in.");
                Vars[name] = null;
                if (init != null) Assign(name, Scalar(init));
                i = j + 1;
            }
        }

        void Assign(string name, object value)
        {
            string type;
            types.TryGetValue(name, out type);
            if (value == null || value is DBNull) { Vars[name] = null; return; }
            try
            {
                // Numbers are rounded to the nearest whole value (2.7 becomes 3) and not checked
                // against the type's range, so a BIT can hold 5. SQL Server truncates
                // numeric-to-integer conversions (2.7 gives 2), turns any non-zero BIT value into
                // 1, and raises an overflow error for values outside the range.
                if (type == "INT" || type == "BIGINT" || type == "SMALLINT" || type == "TINYINT" || type == "BIT")
                    value = Convert.ToInt64(Math.Round(Convert.ToDouble(value, CultureInfo.InvariantCulture)));
                else if (type == "FLOAT" || type == "REAL" || type == "DECIMAL" || type == "NUMERIC" || type == "MONEY")
                    value = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                else if (type == "DATETIME" || type == "SMALLDATETIME" || type == "DATE")
                    value = new TSqlDateFunction().Invoke(new[] { value });
                else if (type.EndsWith("CHAR") || type == "TEXT" || type == "NTEXT")
                    value = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            catch (FormatException) { throw new TSqlError(245, "Conversion failed when converting the value '" + value + "' to data type " + type.ToLowerInvariant() + "."); }
            Vars[name] = value;
        }

        bool Truth(List<Tok> cond)
        {
            var q = new List<Tok>(TSqlToSqlite.Tokenize("SELECT CASE WHEN ("));
            q.AddRange(cond);
            q.AddRange(TSqlToSqlite.Tokenize(") THEN 1 ELSE 0 END"));
            return Convert.ToInt64(Query(q, true).Rows[0][0]) == 1;
        }

        object Scalar(List<Tok> expr)
        {
            var q = new List<Tok> { new Tok(TokKind.Word, "SELECT", false) };
            q.AddRange(expr);
            var r = Query(q, true);
            return r.Rows.Count > 0 ? r.Rows[0][0] : null;
        }

        void SelectAssign(List<Tok> t)
        {
            var names = new List<string>();
            var q = new List<Tok> { t[0] };
            int depth = 0, i = 1;
            bool atItem = true;
            for (; i < t.Count; i++)
            {
                if (t[i].Is("(")) depth++;
                else if (t[i].Is(")")) depth--;
                if (depth == 0 && (t[i].Is("FROM") || t[i].Is("WHERE") || t[i].Is("ORDER") || t[i].Is("GROUP"))) break;
                if (atItem && t[i].Kind == TokKind.Param && i + 1 < t.Count && t[i + 1].Is("="))
                {
                    names.Add(t[i].Text);
                    i++;
                    atItem = false;
                    continue;
                }
                atItem = depth == 0 && t[i].Is(",");
                q.Add(t[i]);
            }
            q.AddRange(t.GetRange(i, t.Count - i));
            var r = Query(q, true);
            rowCount = r.Rows.Count;
            if (r.Rows.Count == 0) return;
            object[] last = r.Rows[r.Rows.Count - 1];
            for (int n = 0; n < names.Count; n++) Assign(names[n], last[n]);
        }

        void Open(string name)
        {
            Cursor c;
            if (!cursors.TryGetValue(name, out c)) throw new TSqlError(16916, "A cursor with the name '" + name + "' does not exist.");
            c.Rows = Query(c.Query, true).Rows;
            c.Pos = -1;
        }

        void Fetch(List<Tok> t)
        {
            int i = 1;
            string dir = "NEXT";
            int n = 0;
            if (t[i].Is("NEXT") || t[i].Is("PRIOR") || t[i].Is("FIRST") || t[i].Is("LAST")) dir = t[i++].Upper;
            else if (t[i].Is("ABSOLUTE") || t[i].Is("RELATIVE"))
            {
                dir = t[i++].Upper;
                bool neg = t[i].Is("-");
                if (neg) i++;
                n = Convert.ToInt32(t[i].Kind == TokKind.Param ? Vars[t[i].Text] : t[i].Text, CultureInfo.InvariantCulture) * (neg ? -1 : 1);
                i++;
            }
            if (t[i].Is("FROM")) i++;
            Cursor c;
            if (!cursors.TryGetValue(t[i].Text, out c) || c.Rows == null) throw new TSqlError(16917, "Cursor is not open.");
            i++;
            switch (dir)
            {
                case "NEXT": c.Pos++; break;
                case "PRIOR": c.Pos--; break;
                case "FIRST": c.Pos = 0; break;
                case "LAST": c.Pos = c.Rows.Count - 1; break;
                case "ABSOLUTE": c.Pos = n > 0 ? n - 1 : c.Rows.Count + n; break;
                case "RELATIVE": c.Pos += n; break;
            }
            if (c.Pos < -1) c.Pos = -1;
            if (c.Pos > c.Rows.Count) c.Pos = c.Rows.Count;
            bool ok = c.Pos >= 0 && c.Pos < c.Rows.Count;
            fetchStatus = ok ? 0 : -1;
            if (!ok || i >= t.Count || !t[i].Is("INTO")) return;
            int col = 0;
            for (i++; i < t.Count; i++)
                if (t[i].Kind == TokKind.Param) Assign(t[i].Text, c.Rows[c.Pos][col++]);
        }

        void Procedure(List<Tok> t, List<TSqlResult> results)
        {
            int i = 1;
            if (i + 2 < t.Count && t[i + 1].Is("=") && t[i].Kind == TokKind.Param) i += 2;   // EXEC @r = proc
            string name = t[i].Text;
            while (i + 2 < t.Count && t[i + 1].Is(".")) { i += 2; name = t[i].Text; }
            TSqlProcedure proc;
            if (!procedures.TryGetValue(name, out proc)) throw new TSqlError(2812, "Could not find stored procedure '" + name + "'.");
            var args = new List<List<Tok>>();
            var cur = new List<Tok>();
            for (i++; i < t.Count; i++)
            {
                if (t[i].Is(",")) { args.Add(cur); cur = new List<Tok>(); }
                else cur.Add(t[i]);
            }
            if (cur.Count > 0) args.Add(cur);
            proc(this, args, results);
        }

        /// <summary>The value of a procedure argument (a literal or a variable).</summary>
        public object Value(List<Tok> arg)
        {
            if (arg.Count > 0 && arg[0].Kind == TokKind.Param) { object v; Vars.TryGetValue(arg[0].Text, out v); return v; }
            return Scalar(arg);
        }

        public void SetOutput(List<Tok> arg, object value)
        {
            if (arg.Count > 0 && arg[0].Kind == TokKind.Param) Assign(arg[0].Text, value);
        }

        public TSqlResult Query(List<Tok> t, bool isQuery)
        {
            var bound = new List<Tok>(t.Count);
            foreach (var k in t)
            {
                if (k.Kind == TokKind.Param && k.Text.StartsWith("@@"))
                {
                    // @@TRANCOUNT always reads 0 here, even inside BEGIN TRAN, and any other @@
                    // name becomes NULL; SQL Server reports the number of open transactions and
                    // supports many more @@ functions.
                    string v = k.Upper == "@@FETCH_STATUS" ? fetchStatus.ToString() : k.Upper == "@@ROWCOUNT" ? rowCount.ToString() : k.Upper == "@@TRANCOUNT" ? "0" : "NULL";
                    bound.Add(new Tok(v.StartsWith("-") ? TokKind.Sym : TokKind.Num, v, k.Space));
                }
                else bound.Add(k);
            }
            string sql = TSqlToSqlite.Translate(TSqlToSqlite.Emit(bound));
            var r = new TSqlResult { IsQuery = isQuery };
            if (sql.Length == 0) { r.RowCount = 0; return r; }
            try
            {
                using (var cmd = Connection.CreateCommand())
                {
                    cmd.CommandText = sql;
                    foreach (var k in bound)
                        if (k.Kind == TokKind.Param && !cmd.Parameters.Contains(k.Upper))
                        {
                            object v;
                            if (!Vars.TryGetValue(k.Text, out v)) throw new TSqlError(137, "Must declare the scalar variable \"" + k.Text + "\".");
                            cmd.Parameters.Add(new SqliteParameter(k.Upper, TSqlToSqlite.ToSqliteValue(v)));
                        }
                    if (!isQuery) { r.RowCount = cmd.ExecuteNonQuery(); return r; }
                    using (var reader = cmd.ExecuteReader())
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            r.Columns.Add(reader.GetName(i));
                            r.DeclTypes.Add(reader.GetDataTypeName(i) ?? "");
                        }
                        if (browse)
                        {
                            r.BaseTables = new List<string>();
                            r.BaseColumns = new List<string>();
                            foreach (System.Data.DataRow col in reader.GetSchemaTable().Rows)
                            {
                                r.BaseTables.Add(Convert.ToString(col["BaseTableName"]));
                                r.BaseColumns.Add(Convert.ToString(col["BaseColumnName"]));
                            }
                        }
                        while (!fmtOnly && reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            for (int i = 0; i < row.Length; i++)
                            {
                                object v = reader.GetValue(i);
                                if (v is DateTime) v = ((DateTime)v).ToString(TSqlToSqlite.DateFormat, CultureInfo.InvariantCulture);
                                else if (v is bool) v = (bool)v ? 1L : 0L;
                                row[i] = v;
                            }
                            r.Rows.Add(row);
                        }
                    }
                }
            }
            catch (SqliteException e) { throw new TSqlError(Number(e.Message), ServerWording(e.Message)); }
            return r;
        }

        static int Number(string m)
        {
            if (m.Contains("no such column") || m.Contains("has no column named")) return 207;
            if (m.Contains("no such table")) return 208;
            if (m.Contains("UNIQUE constraint")) return 2627;
            if (m.Contains("already exists")) return 2714;
            // Any SQLite error not matched above is reported as number 102 (incorrect syntax),
            // whereas SQL Server gives each kind of error its own number.
            return 102;
        }

        /// <summary>SQL Server's wording for an SQLite error message.</summary>
        public static string ServerWording(string sqliteMessage)
        {
            string m = sqliteMessage ?? "";
            int nl = m.LastIndexOf('\n');
            if (nl >= 0) m = m.Substring(nl + 1);
            if (m.StartsWith("no such column: ")) return "Invalid column name '" + m.Substring(16) + "'.";
            if (m.Contains(" has no column named ")) return "Invalid column name '" + m.Substring(m.IndexOf(" has no column named ") + 21) + "'.";
            if (m.StartsWith("no such table: ")) return "Invalid object name '" + m.Substring(15) + "'.";
            if (m.StartsWith("UNIQUE constraint failed")) return "Violation of UNIQUE KEY constraint. Cannot insert duplicate key (" + m.Substring(m.IndexOf(':') + 1).Trim() + ").";
            if (m.Contains("already exists")) return "There is already an object named " + m + " in the database.";
            return "Incorrect syntax or statement: " + m;
        }

        void Run(string sql, List<TSqlResult> results, bool query)
        {
            results.Add(Query(TSqlToSqlite.Tokenize(sql), query));
        }
    }
}
