// Stand-in for the ERP's stored procedures on SQL Server that lorvilioLib calls.
using System;
using System.Collections.Generic;
using TSqlStandIn;

namespace SqlServerStandIn
{
    public static class Procedures
    {
        public static readonly Dictionary<string, TSqlProcedure> All = new Dictionary<string, TSqlProcedure>(StringComparer.OrdinalIgnoreCase)
        {
            { "GETTABLEMAXVALUE", GetTableMaxValue },
            { "PERAKENDEFISIKAYDET", Accepted },
            { "UPDATESTOCKALL", Accepted },
        };

        /// <summary>GETTABLEMAXVALUE 'TABLE', 'FIELD', @ID OUTPUT: the table's next key, MAX(FIELD) + 1 (1 when empty).</summary>
        static void GetTableMaxValue(TSqlBatch batch, List<List<Tok>> args, List<TSqlResult> results)
        {
            string table = Convert.ToString(batch.Value(args[0])), field = Convert.ToString(batch.Value(args[1]));
            var r = batch.Query(TSqlToSqlite.Tokenize("SELECT ISNULL(MAX([" + field + "]), 0) + 1 FROM [" + table + "]"), true);
            batch.SetOutput(args[2], r.Rows[0][0]);
        }

        /// <summary>The ERP's own postings (retail receipt, stock totals): their bodies are not part of
        /// this project, so the stand-in accepts the call and changes nothing.</summary>
        static void Accepted(TSqlBatch batch, List<List<Tok>> args, List<TSqlResult> results)
        {
            Console.Error.WriteLine("SQL Server stand-in: procedure accepted, nothing posted (the ERP's procedure body is not part of this project).");
        }
    }
}
