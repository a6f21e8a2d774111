// Stand-in: the T-SQL (SQL Server and SQL Server Compact dialect) to SQLite layer shared by the
// SQL Server Compact stand-in and the stand-in SQL Server. It rewrites one statement as the
// library writes it into SQLite text with SQL Server's meaning.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace TSqlStandIn
{
    /// <summary>
    /// Statements are rewritten token by token without a full parse, so only the forms handled
    /// below get SQL Server's meaning. Any other T-SQL goes on to SQLite as written, where SQL
    /// Server would run it by its own rules.
    /// </summary>
    public enum TokKind { Word, Str, Num, Param, Sym }

    public class Tok
    {
        public TokKind Kind;
        public string Text;
        public bool Space;
        public Tok(TokKind kind, string text, bool space) { Kind = kind; Text = text; Space = space; }
        public bool Is(string s) { return (Kind == TokKind.Word || Kind == TokKind.Sym) && string.Equals(Text, s, StringComparison.OrdinalIgnoreCase); }
        public string Upper { get { return Text.ToUpperInvariant(); } }
    }

    public static class TSqlToSqlite
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        const string SqliteNow = "STRFTIME('%Y-%m-%d %H:%M:%f','now','localtime'";
        const string SqliteUtcNow = "STRFTIME('%Y-%m-%d %H:%M:%f','now'";

        static readonly string[] TextTypes = { "NVARCHAR", "VARCHAR", "NCHAR", "CHAR", "NTEXT", "TEXT" };

        // Temp views standing in for SQL Server's catalogs, created on every connection.
        public static readonly string[] CatalogViews =
        {
            "CREATE TEMP VIEW IF NOT EXISTS INFORMATION_SCHEMA_TABLES AS SELECT NAME COLLATE NOCASE AS TABLE_NAME, 'BASE TABLE' AS TABLE_TYPE FROM MAIN.SQLITE_MASTER WHERE TYPE = 'table' AND NAME NOT LIKE 'sqlite%'",
            "CREATE TEMP VIEW IF NOT EXISTS INFORMATION_SCHEMA_COLUMNS AS SELECT M.NAME COLLATE NOCASE AS TABLE_NAME, P.NAME COLLATE NOCASE AS COLUMN_NAME, P.CID + 1 AS ORDINAL_POSITION, " +
            "UPPER(CASE WHEN INSTR(P.TYPE, '(') > 0 THEN TRIM(SUBSTR(P.TYPE, 1, INSTR(P.TYPE, '(') - 1)) ELSE P.TYPE END) COLLATE NOCASE AS DATA_TYPE, " +
            "CASE WHEN INSTR(P.TYPE, '(') > 0 THEN CAST(SUBSTR(P.TYPE, INSTR(P.TYPE, '(') + 1) AS INTEGER) END AS CHARACTER_MAXIMUM_LENGTH, " +
            "CASE WHEN P.\"notnull\" THEN 'NO' ELSE 'YES' END AS IS_NULLABLE FROM MAIN.SQLITE_MASTER M, PRAGMA_TABLE_INFO(M.NAME) P WHERE M.TYPE = 'table' AND M.NAME NOT LIKE 'sqlite%'",
            "CREATE TEMP VIEW IF NOT EXISTS SYSTYPES AS SELECT COLUMN1 COLLATE NOCASE AS NAME, COLUMN2 AS XTYPE, COLUMN2 AS XUSERTYPE FROM (VALUES ('nvarchar', 231), ('varchar', 167), ('nchar', 239), ('char', 175), ('int', 56), " +
            "('bigint', 127), ('smallint', 52), ('tinyint', 48), ('bit', 104), ('float', 62), ('real', 59), ('decimal', 106), ('numeric', 108), ('money', 60), ('datetime', 61), ('smalldatetime', 58), " +
            "('date', 40), ('varbinary', 165), ('image', 34), ('text', 35), ('ntext', 99), ('uniqueidentifier', 36))",
            "CREATE TEMP VIEW IF NOT EXISTS SYSOBJECTS AS SELECT ROWID AS ID, NAME COLLATE NOCASE AS NAME, CASE TYPE WHEN 'table' THEN 'U' ELSE 'V' END AS XTYPE, '1900-01-01 00:00:00.000' AS CRDATE " +
            "FROM MAIN.SQLITE_MASTER WHERE TYPE IN ('table', 'view') AND NAME NOT LIKE 'sqlite%'",
            "CREATE TEMP VIEW IF NOT EXISTS SYS_TABLES AS SELECT ID AS OBJECT_ID, NAME, CRDATE AS CREATE_DATE, CRDATE AS MODIFY_DATE FROM SYSOBJECTS WHERE XTYPE = 'U'",
            "CREATE TEMP VIEW IF NOT EXISTS SYSCOLUMNS AS SELECT O.ID AS ID, P.NAME COLLATE NOCASE AS NAME, P.CID + 1 AS COLID, IFNULL(T.XTYPE, 231) AS XTYPE, IFNULL(T.XTYPE, 231) AS XUSERTYPE, 0 AS COLSTAT, " +
            "CASE WHEN P.TYPE LIKE '%(-1)' THEN -1 WHEN INSTR(P.TYPE, '(') > 0 THEN CAST(SUBSTR(P.TYPE, INSTR(P.TYPE, '(') + 1) AS INTEGER) * (CASE WHEN P.TYPE LIKE 'N%' THEN 2 ELSE 1 END) " +
            "WHEN T.XTYPE IN (61, 62, 127, 60) THEN 8 WHEN T.XTYPE IN (56, 58, 59) THEN 4 WHEN T.XTYPE = 52 THEN 2 WHEN T.XTYPE IN (48, 104) THEN 1 ELSE 16 END AS LENGTH " +
            "FROM SYSOBJECTS O, PRAGMA_TABLE_INFO(O.NAME) P LEFT OUTER JOIN SYSTYPES T ON T.NAME = TRIM(CASE WHEN INSTR(P.TYPE, '(') > 0 THEN SUBSTR(P.TYPE, 1, INSTR(P.TYPE, '(') - 1) ELSE P.TYPE END)",
            "CREATE TEMP VIEW IF NOT EXISTS SYSINDEXES AS SELECT O.ID AS ID, L.SEQ + 1 AS INDID, L.NAME COLLATE NOCASE AS NAME, CASE WHEN L.\"unique\" THEN 2066 ELSE 0 END AS STATUS, 1 AS GROUPID " +
            "FROM SYSOBJECTS O, PRAGMA_INDEX_LIST(O.NAME) L WHERE O.XTYPE = 'U' AND L.ORIGIN = 'c'",
            "CREATE TEMP VIEW IF NOT EXISTS SYSINDEXKEYS AS SELECT X.ID AS ID, X.INDID AS INDID, C.COLID AS COLID, K.SEQNO + 1 AS KEYNO " +
            "FROM SYSINDEXES X, PRAGMA_INDEX_INFO(X.NAME) K, SYSCOLUMNS C WHERE C.ID = X.ID AND C.NAME = K.NAME",
        };

        /// <summary>Creates the catalog views on a newly opened connection.</summary>
        public static void CreateCatalogViews(SqliteConnection c)
        {
            // The catalog views give every object the creation date 1900-01-01 and list in
            // SYSINDEXES only indexes made by CREATE INDEX. A column whose type is not in SYSTYPES
            // is taken as nvarchar (231). SQL Server records real dates and its own index rows.
            using (var cmd = c.CreateCommand())
                foreach (string view in CatalogViews)
                {
                    cmd.CommandText = view;
                    cmd.ExecuteNonQuery();
                }
        }

        public static List<Tok> Tokenize(string sql)
        {
            var list = new List<Tok>();
            int i = 0, n = sql.Length;
            bool space = false;
            while (i < n)
            {
                char c = sql[i];
                if (char.IsWhiteSpace(c)) { space = true; i++; continue; }
                if (c == '-' && i + 1 < n && sql[i + 1] == '-') { while (i < n && sql[i] != '\n') i++; space = true; continue; }
                if (c == '/' && i + 1 < n && sql[i + 1] == '*') { int e = sql.IndexOf("*/", i + 2); i = e < 0 ? n : e + 2; space = true; continue; }
                int s = i;
                TokKind kind;
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
                {
                    if (c != '\'') i++;
                    i++;
                    var sb = new StringBuilder();
                    while (i < n)
                    {
                        if (sql[i] == '\'') { if (i + 1 < n && sql[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                        sb.Append(sql[i++]);
                    }
                    list.Add(new Tok(TokKind.Str, sb.ToString(), space));
                    space = false;
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
                {
                    while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    if (i < n && (sql[i] == 'E' || sql[i] == 'e') && i + 1 < n && (char.IsDigit(sql[i + 1]) || sql[i + 1] == '-' || sql[i + 1] == '+')) { i += 2; while (i < n && char.IsDigit(sql[i])) i++; }
                    kind = TokKind.Num;
                }
                else if (c == '@' || c == ':')
                {
                    i++;
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@')) i++;
                    kind = TokKind.Param;
                }
                else if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    i++;
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '#' || sql[i] == '$')) i++;
                    kind = TokKind.Word;
                }
                else if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    int e = sql.IndexOf(close, i + 1);
                    if (e < 0) e = n - 1;
                    list.Add(new Tok(TokKind.Word, sql.Substring(i + 1, e - i - 1), space));
                    i = e + 1; space = false;
                    continue;
                }
                else
                {
                    i++;
                    if (i < n && ((c == '<' && (sql[i] == '=' || sql[i] == '>')) || ((c == '>' || c == '!') && sql[i] == '=') || (c == '|' && sql[i] == '|'))) i++;
                    kind = TokKind.Sym;
                }
                list.Add(new Tok(kind, sql.Substring(s, i - s), space));
                space = false;
            }
            return list;
        }

        public static string Quote(string s) { return "'" + s.Replace("'", "''") + "'"; }

        public static string Emit(List<Tok> toks)
        {
            var sb = new StringBuilder();
            Tok prev = null;
            foreach (var t in toks)
            {
                bool glue = prev != null && (prev.Kind == TokKind.Word || prev.Kind == TokKind.Num || prev.Kind == TokKind.Param || prev.Kind == TokKind.Str)
                    && (t.Kind == TokKind.Word || t.Kind == TokKind.Num || t.Kind == TokKind.Param || t.Kind == TokKind.Str);
                if (sb.Length > 0 && (t.Space || glue)) sb.Append(' ');
                if (t.Kind == TokKind.Str) sb.Append(Quote(t.Text));
                else if (t.Kind == TokKind.Word && NeedsQuote(t.Text)) sb.Append('"').Append(t.Text).Append('"');
                else if (t.Kind == TokKind.Param) sb.Append(t.Upper);
                else sb.Append(t.Text);
                prev = t;
            }
            return sb.ToString();
        }

        static bool NeedsQuote(string w)
        {
            foreach (char c in w) if (!(char.IsLetterOrDigit(c) || c == '_' || c == '$')) return true;
            return w.Length > 0 && char.IsDigit(w[0]);
        }

        // Index of the token closing the parenthesis opened at 'open'.
        public static int Close(List<Tok> t, int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].Is("(")) depth++;
                else if (t[i].Is(")") && --depth == 0) return i;
            }
            return t.Count - 1;
        }

        static bool Next(List<Tok> t, int i, string s) { return i < t.Count && t[i].Is(s); }

        // Parses 'dd.MM.yyyy[ HH:mm[:ss]]' as SQL Server does under the Turkish date format.
        public static bool TryTurkishDate(string s, out DateTime d)
        {
            d = DateTime.MinValue;
            return Regex.IsMatch(s, @"^\d{1,2}\.\d{1,2}\.\d{4}( \d{1,2}:\d{2}(:\d{2})?)?$")
                && DateTime.TryParseExact(s, new[] { "d.M.yyyy", "d.M.yyyy H:mm", "d.M.yyyy H:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
        }

        /// <summary>Rewrites one T-SQL statement into SQLite. Returns "" for statements SQLite has no use for.</summary>
        public static string Translate(string sql)
        {
            var t = Tokenize(sql);
            if (t.Count == 0) return "";
            // ALTER COLUMN is dropped, so a column keeps the type and nullability it was created
            // with. SQL Server changes them and checks the stored rows.
            if (t[0].Is("ALTER") && t.Count > 3 && t[3].Is("ALTER")) return "";   // ALTER TABLE T ALTER COLUMN: SQLite keeps any length
            // These SET options are dropped, so SET DATEFORMAT or SET LANGUAGE change nothing
            // here. Rewrite still reads string literals as d.M.yyyy whatever the session setting,
            // unlike SQL Server.
            if (t[0].Is("SET") && t.Count > 1 && (t[1].Upper.StartsWith("ANSI_") || t[1].Is("NOCOUNT") || t[1].Is("DATEFORMAT") || t[1].Is("LANGUAGE") || t[1].Is("ARITHABORT") || t[1].Is("QUOTED_IDENTIFIER") || t[1].Is("XACT_ABORT"))) return "";
            Rewrite(t);
            if ((t[0].Is("CREATE") && Next(t, 1, "TABLE")) || (t[0].Is("ALTER") && Next(t, 1, "TABLE")))
                ColumnTypes(t);
            return Emit(t);
        }

        static void Rewrite(List<Tok> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                Tok k = t[i];
                if (k.Kind == TokKind.Str)
                {
                    DateTime d;
                    // Any string literal of this shape becomes date text even where it is not used
                    // as a date; for example '1.2.2020' becomes '2020-02-01 00:00:00.000'. SQL
                    // Server keeps a literal as written.
                    if (TryTurkishDate(k.Text, out d)) k.Text = d.ToString(DateFormat, CultureInfo.InvariantCulture);
                    continue;
                }
                if (k.Kind != TokKind.Word) continue;
                string w = k.Upper;
                if ((w == "NOLOCK" || w == "INDEX") && i > 0 && t[i - 1].Is("(") && (w == "NOLOCK" || (i > 1 && t[i - 2].Is("WITH"))))
                {
                    int from = i > 1 && t[i - 2].Is("WITH") ? i - 2 : i - 1;
                    int to = Close(t, i - 1);
                    t.RemoveRange(from, to - from + 1);
                    i = from - 1;
                }
                else if ((w == "INFORMATION_SCHEMA" || w == "SYS") && Next(t, i + 1, "."))
                {
                    k.Text = "TEMP." + w + "_" + t[i + 2].Upper;
                    k.Kind = TokKind.Sym;
                    t.RemoveRange(i + 1, 2);
                }
                else if (w == "MAX" && i > 1 && t[i - 1].Is("(") && Next(t, i + 1, ")") && (t[i - 2].Upper.EndsWith("CHAR") || t[i - 2].Upper.EndsWith("BINARY")))
                {
                    k.Kind = TokKind.Num;
                    k.Text = "-1";
                }
                else if (w == "ISNULL" && Next(t, i + 1, "(")) k.Text = "IFNULL";
                else if (w == "LEN" && Next(t, i + 1, "(")) k.Text = "LENGTH";
                else if (w == "SUBSTRING" && Next(t, i + 1, "(")) k.Text = "SUBSTR";
                else if (w == "LEFT" && Next(t, i + 1, "("))
                {
                    k.Text = "SUBSTR";
                    int comma = TopComma(t, i + 1);
                    if (comma > 0) t.InsertRange(comma + 1, new[] { new Tok(TokKind.Num, "1", true), new Tok(TokKind.Sym, ",", false) });
                }
                else if ((w == "GETDATE" || w == "GETUTCDATE") && Next(t, i + 1, "(") && Next(t, i + 2, ")"))
                {
                    string now = w == "GETDATE" ? SqliteNow : SqliteUtcNow;
                    int end = i + 2;
                    if (end + 2 < t.Count && (t[end + 1].Is("-") || t[end + 1].Is("+")) && t[end + 2].Kind == TokKind.Num)
                    {
                        now += ",'" + t[end + 1].Text + t[end + 2].Text + " days'";
                        end += 2;
                    }
                    t.RemoveRange(i, end - i + 1);
                    t.Insert(i, new Tok(TokKind.Sym, now + ")", k.Space));
                }
                else if (w == "DATEPART" && Next(t, i + 1, "(") && i + 3 < t.Count && t[i + 3].Is(","))
                {
                    string part = t[i + 2].Upper;
                    // Any part not listed, such as WEEKDAY or QUARTER, is read as seconds, where
                    // SQL Server returns the named part.
                    string f = part == "YEAR" || part == "YY" ? "%Y" : part == "MONTH" || part == "MM" ? "%m" : part == "DAY" || part == "DD" ? "%d" : part == "HOUR" || part == "HH" ? "%H" : part == "MINUTE" || part == "MI" ? "%M" : "%S";
                    int close = Close(t, i + 1);
                    t.Insert(close + 1, new Tok(TokKind.Sym, " AS INTEGER)", false));
                    t.RemoveRange(i, 4);
                    t.InsertRange(i, new[] { new Tok(TokKind.Word, "CAST", k.Space), new Tok(TokKind.Sym, "(", false), new Tok(TokKind.Word, "STRFTIME", false), new Tok(TokKind.Sym, "(", false), new Tok(TokKind.Str, f, false), new Tok(TokKind.Sym, ",", false), new Tok(TokKind.Sym, "(", false) });
                    int c2 = Close(t, i + 6);
                    t.Insert(c2, new Tok(TokKind.Sym, ")", false));
                }
                else if (w == "CONVERT" && Next(t, i + 1, "("))
                    Convert(t, i);
                else if (w == "DELETE" && i + 1 < t.Count && t[i + 1].Kind == TokKind.Word && !t[i + 1].Is("FROM"))
                    t.Insert(i + 1, new Tok(TokKind.Word, "FROM", true));
                else if (w == "TOP" && i > 0)
                    Top(t, i);
                else if ((w == "MAX" || w == "MIN" || w == "SUM" || w == "AVG" || w == "COUNT") && Next(t, i + 1, "(") && OuterAggregate(t, i))
                {
                    // an outer query's aggregate inside a subquery: SQLite takes it in its own scalar subquery
                    int close = Close(t, i + 1);
                    t.Insert(close + 1, new Tok(TokKind.Sym, ")", false));
                    t.InsertRange(i, new[] { new Tok(TokKind.Sym, "(", k.Space), new Tok(TokKind.Word, "SELECT", false) });
                    i += 2;
                }
            }
            // '1' + 2 becomes '1' || 2, giving '12', where SQL Server converts the string to int
            // and gives 3.
            for (int i = 1; i + 1 < t.Count; i++)
                if (t[i].Is("+") && (t[i - 1].Kind == TokKind.Str || t[i + 1].Kind == TokKind.Str || (t[i - 1].Is(")") && IsStringCall(t, i - 1))))
                    t[i].Text = "||";
        }

        static bool IsStringCall(List<Tok> t, int close)
        {
            int depth = 0;
            for (int j = close; j >= 0; j--)
            {
                if (t[j].Is(")")) depth++;
                else if (t[j].Is("(") && --depth == 0) return j > 0 && (t[j - 1].Is("CAST") || t[j - 1].Is("SUBSTR") || t[j - 1].Is("TRIM")) && ContainsText(t, j, close);
            }
            return false;
        }

        static bool ContainsText(List<Tok> t, int from, int to)
        {
            for (int j = from; j <= to; j++) if (t[j].Is("TEXT")) return true;
            return false;
        }

        // True where the aggregate at i takes a column of an alias that its enclosing subquery does not declare.
        static bool OuterAggregate(List<Tok> t, int i)
        {
            if (!(i + 3 < t.Count && t[i + 2].Kind == TokKind.Word && t[i + 3].Is("."))) return false;
            int depth = 0;
            for (int open = i - 1; open >= 0; open--)
            {
                if (t[open].Is(")")) depth++;
                else if (t[open].Is("(") && depth > 0) depth--;
                else if (t[open].Is("(") && Next(t, open + 1, "SELECT"))
                {
                    for (int j = open; j <= Close(t, open); j++)
                        if (t[j].Is(t[i + 2].Text) && !Next(t, j + 1, ".")) return false;
                    return true;
                }
            }
            return false;
        }

        static int TopComma(List<Tok> t, int open)
        {
            int depth = 0;
            for (int j = open; j < t.Count; j++)
            {
                if (t[j].Is("(")) depth++;
                else if (t[j].Is(")") && --depth == 0) return -1;
                else if (depth == 1 && t[j].Is(",")) return j;
            }
            return -1;
        }

        // CONVERT(type, x [, style]) -> CAST(x AS type); dates given as dd.MM.yyyy text become ISO text.
        static void Convert(List<Tok> t, int i)
        {
            int close = Close(t, i + 1);
            int comma = TopComma(t, i + 1);
            if (comma < 0) return;
            var type = t.GetRange(i + 2, comma - i - 2);
            int styleComma = -1, depth = 0;
            for (int j = comma + 1; j < close; j++)
            {
                if (t[j].Is("(")) depth++;
                else if (t[j].Is(")")) depth--;
                else if (depth == 0 && t[j].Is(",")) { styleComma = j; break; }
            }
            // The style argument is dropped, so CONVERT(VARCHAR, d, 104) gives the stored
            // yyyy-MM-dd text rather than SQL Server's dd.mm.yyyy.
            int exprEnd = styleComma > 0 ? styleComma : close;
            var expr = t.GetRange(comma + 1, exprEnd - comma - 1);
            string tname = type.Count > 0 ? type[0].Upper : "";
            var repl = new List<Tok>();
            if (tname == "DATETIME" || tname == "SMALLDATETIME" || tname == "DATE")
            {
                repl.Add(new Tok(TokKind.Word, "TSQL_DATE", t[i].Space));
                repl.Add(new Tok(TokKind.Sym, "(", false));
                repl.AddRange(expr);
                repl.Add(new Tok(TokKind.Sym, ")", false));
            }
            else
            {
                bool text = Array.IndexOf(TextTypes, tname) >= 0;
                repl.Add(new Tok(TokKind.Word, "CAST", t[i].Space));
                repl.Add(new Tok(TokKind.Sym, "(", false));
                repl.AddRange(expr);
                repl.Add(new Tok(TokKind.Word, "AS", true));
                // A length such as VARCHAR(10) is dropped, so text is not cut to size as in SQL
                // Server. Every type not listed, BIT and UNIQUEIDENTIFIER among them, becomes
                // INTEGER.
                repl.Add(new Tok(TokKind.Word, text ? "TEXT" : tname == "FLOAT" || tname == "REAL" || tname == "MONEY" || tname == "DECIMAL" || tname == "NUMERIC" ? "REAL" : "INTEGER", true));
                repl.Add(new Tok(TokKind.Sym, ")", false));
            }
            t.RemoveRange(i, close - i + 1);
            t.InsertRange(i, repl);
        }

        // SELECT [DISTINCT] TOP n | TOP (n) ... -> SELECT ... LIMIT n, at the end of the enclosing query.
        static void Top(List<Tok> t, int i)
        {
            if (!(t[i - 1].Is("SELECT") || t[i - 1].Is("DISTINCT"))) return;
            int count;
            string n;
            if (Next(t, i + 1, "(")) { n = Emit(t.GetRange(i + 2, Close(t, i + 1) - i - 2)); count = Close(t, i + 1) - i + 1; }
            else { n = t[i + 1].Text; count = 2; }
            t.RemoveRange(i, count);
            int depth = 0, end = t.Count;
            for (int j = i; j < t.Count; j++)
            {
                if (t[j].Is("(")) depth++;
                else if (t[j].Is(")")) { if (depth == 0) { end = j; break; } depth--; }
                else if (depth == 0 && (t[j].Is("UNION") || t[j].Is(";"))) { end = j; break; }
            }
            t.InsertRange(end, new[] { new Tok(TokKind.Word, "LIMIT", true), new Tok(TokKind.Sym, n, true) });
        }

        // CREATE TABLE / ALTER TABLE ADD: text columns compare without case as in SQL Server,
        // IDENTITY (1,1) becomes SQLite's own row key.
        static void ColumnTypes(List<Tok> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Kind == TokKind.Word && Array.IndexOf(TextTypes, t[i].Upper) >= 0 && i > 0 && t[i - 1].Kind == TokKind.Word)
                {
                    int end = Next(t, i + 1, "(") ? Close(t, i + 1) : i;
                    if (!Next(t, end + 1, "COLLATE"))
                        t.InsertRange(end + 1, new[] { new Tok(TokKind.Word, "COLLATE", true), new Tok(TokKind.Word, "TSQL_NOCASE", true) });
                }
                else if (t[i].Is("IDENTITY"))
                {
                    int end = Next(t, i + 1, "(") ? Close(t, i + 1) : i;
                    t.RemoveRange(i, end - i + 1);
                    // The seed and step in IDENTITY(seed, step) are dropped, so keys start at 1
                    // and rise by 1, where SQL Server uses the given seed and step.
                    t[i - 1].Text = "INTEGER";
                    t.InsertRange(i, new[] { new Tok(TokKind.Word, "PRIMARY", true), new Tok(TokKind.Word, "KEY", true), new Tok(TokKind.Word, "AUTOINCREMENT", true) });
                }
            }
        }

        /// <summary>Value as the stand-ins store it: dates as one sortable text form, booleans as 0/1.</summary>
        public static object ToSqliteValue(object v)
        {
            if (v == null) return DBNull.Value;
            if (v is DateTime) return ((DateTime)v).ToString(DateFormat, CultureInfo.InvariantCulture);
            if (v is bool) return (bool)v ? 1 : 0;
            // Decimals are stored as double, so values past about 15 significant digits lose
            // exactness, unlike SQL Server's decimal.
            if (v is decimal) return (double)(decimal)v;
            if (v is Guid) return v.ToString();
            return v;
        }

        /// <summary>SQL CE / SQL Server wording for an SQLite error message.</summary>
        public static string Wording(string sqliteMessage)
        {
            string m = sqliteMessage ?? "";
            int nl = m.LastIndexOf('\n');
            if (nl >= 0) m = m.Substring(nl + 1);
            if (m.StartsWith("no such column: ")) return "The column name is not valid. [ Node name (if any) = ,Column name = " + m.Substring(16) + " ]";
            if (m.Contains(" has no column named ")) return "The column name is not valid. [ Node name (if any) = ,Column name = " + m.Substring(m.IndexOf(" has no column named ") + 21) + " ]";
            if (m.StartsWith("no such table: ")) return "The specified table does not exist. [ " + m.Substring(15) + " ]";
            if (m.StartsWith("UNIQUE constraint failed")) return "A duplicate value cannot be inserted into a unique index. [ " + m.Substring(m.IndexOf(':') + 1).Trim() + " ]";
            if (m.Contains("already exists")) return "The table already exists. [ " + m + " ]";
            // Messages not matched above keep SQLite's own wording.
            return m;
        }
    }

    /// <summary>TSQL_DATE(x): CONVERT(DATETIME, x[, 104]) over the stand-ins' date text.</summary>
    [SqliteFunction(Name = "TSQL_DATE", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class TSqlDateFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            object v = args[0];
            if (v == null || v is DBNull) return DBNull.Value;
            DateTime d;
            string s = v.ToString().Trim();
            if (TSqlToSqlite.TryTurkishDate(s, out d) || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                return d.ToString(TSqlToSqlite.DateFormat, CultureInfo.InvariantCulture);
            // Text that is not a date comes back unchanged, where SQL Server's CONVERT raises a
            // conversion error.
            return v;
        }
    }

    /// <summary>TSQL_NOCASE: text compared without case for every alphabet, as SQL Server's _CI_ collations do.</summary>
    [SqliteFunction(Name = "TSQL_NOCASE", FuncType = FunctionType.Collation)]
    public class TSqlNoCase : SqliteFunction
    {
        public override int Compare(string param1, string param2)
        {
            return string.Compare(param1, param2, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase);
        }
    }
}
