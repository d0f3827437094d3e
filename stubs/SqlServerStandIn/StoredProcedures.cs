// Stand-in for Microsoft SQL Server: the stored procedures the code runs (EXEC [dbo].[relatorio_*]), each one SQLite query in Procedures/<name>.sql.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public static class StoredProcedures
    {
        private const string Marker = "-- procedure ";
        private static readonly Regex Exec = new Regex(@"^\s*EXEC\s+\[dbo\]\.\[(\w+)\](.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex Argument = new Regex(@"@(\w+)\s*=\s*@(\w+)");

        // EF's SqlQuery sends "EXEC [dbo].[x] @a = @p0, @b = @p1": the command becomes x's query, its parameters named @a, @b.
        public static void Rewrite(DbCommand command)
        {
            var exec = Exec.Match(command.CommandText);
            if (!exec.Success)
                return;
            var stream = typeof(StoredProcedures).Assembly.GetManifestResourceStream(exec.Groups[1].Value + ".sql");
            // Without an embedded query for the procedure, the command is left as an EXEC, which
            // SQLite cannot run, unlike SQL Server.
            if (stream == null)
                return;
            foreach (Match argument in Argument.Matches(exec.Groups[2].Value))
                command.Parameters[argument.Groups[2].Value].ParameterName = argument.Groups[1].Value;
            using (var reader = new StreamReader(stream))
                command.CommandText = Marker + exec.Groups[1].Value + "\n" + reader.ReadToEnd();
        }

        // SQL Server answers int for COUNT and integer expressions where SQLite answers Int64: a procedure's rows are handed on with them as Int32.
        public static DbDataReader Result(DbCommand command, DbDataReader reader)
        {
            if (reader == null || !command.CommandText.StartsWith(Marker))
                return reader;
            var table = new DataTable();
            using (reader)
            {
                for (var i = 0; i < reader.FieldCount; i++)
                    table.Columns.Add(reader.GetName(i), typeof(object));
                while (reader.Read())
                    table.Rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetValue(i) is long ? Convert.ToInt32(reader.GetValue(i)) : reader.GetValue(i)).ToArray());
            }
            return table.CreateDataReader();
        }
    }
}
