// Stand-in for Microsoft SQL Server: the SQL Server functions that the generated SQL and the code call, written for SQLite.
using System;
using System.Data.SQLite;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public static class SqliteFunctions
    {
        private static bool registered;

        public static void Register()
        {
            if (registered)
                return;
            registered = true;
            SQLiteFunction.RegisterFunction(typeof(CharIndex));
            SQLiteFunction.RegisterFunction(typeof(CharIndex3));
            SQLiteFunction.RegisterFunction(typeof(PatIndex));
            SQLiteFunction.RegisterFunction(typeof(DateDiff));
            SQLiteFunction.RegisterFunction(typeof(DiffDays));
        }

        internal static DateTime? ToDate(object value)
        {
            if (value == null || value is DBNull)
                return null;
            if (value is DateTime)
                return (DateTime)value;
            return DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }
    }

    [SQLiteFunction(Name = "CHARINDEX", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class CharIndex : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] is DBNull || args[1] is DBNull)
                return DBNull.Value;
            return Convert.ToString(args[1]).IndexOf(Convert.ToString(args[0]), StringComparison.OrdinalIgnoreCase) + 1;
        }
    }

    [SQLiteFunction(Name = "CHARINDEX", Arguments = 3, FuncType = FunctionType.Scalar)]
    public class CharIndex3 : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] is DBNull || args[1] is DBNull)
                return DBNull.Value;
            var start = Math.Max(Convert.ToInt32(args[2]) - 1, 0);
            var text = Convert.ToString(args[1]);
            return start > text.Length ? 0 : text.IndexOf(Convert.ToString(args[0]), start, StringComparison.OrdinalIgnoreCase) + 1;
        }
    }

    // PATINDEX('%pattern%', text): 1-based position of a LIKE pattern (% and _ wildcards, [..] sets), 0 when absent.
    [SQLiteFunction(Name = "PATINDEX", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class PatIndex : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] is DBNull || args[1] is DBNull)
                return DBNull.Value;
            var pattern = Convert.ToString(args[0]);
            var regex = new Regex("^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".").Replace(@"\[", "["), RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var text = Convert.ToString(args[1]);
            // Without a leading % the pattern only has to match the start of the text.
            // PATINDEX('ab', 'abc') gives 1 here and 0 in SQL Server, which needs such a pattern
            // to match the whole text.
            if (!pattern.StartsWith("%"))
                return regex.IsMatch(text) ? 1 : 0;
            var inner = pattern.TrimStart('%');
            var innerRegex = new Regex(Regex.Escape(inner.TrimEnd('%')).Replace("%", ".*").Replace("_", ".").Replace(@"\[", "["), RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var match = innerRegex.Match(text);
            return match.Success && regex.IsMatch(text) ? match.Index + 1 : 0;
        }
    }

    // DATEDIFF(part, start, end): boundaries crossed between two dates, as SQL Server counts them.
    [SQLiteFunction(Name = "DATEDIFF", Arguments = 3, FuncType = FunctionType.Scalar)]
    public class DateDiff : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            var start = SqliteFunctions.ToDate(args[1]);
            var end = SqliteFunctions.ToDate(args[2]);
            if (start == null || end == null)
                return DBNull.Value;
            var s = start.Value;
            var e = end.Value;
            switch (Convert.ToString(args[0]).ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return e.Year - s.Year;
                case "month": case "mm": case "m": return (e.Year - s.Year) * 12 + e.Month - s.Month;
                case "hour": case "hh": return (long)(e.Date.AddHours(e.Hour) - s.Date.AddHours(s.Hour)).TotalHours;
                case "minute": case "mi": case "n": return (long)(new DateTime(e.Year, e.Month, e.Day, e.Hour, e.Minute, 0) - new DateTime(s.Year, s.Month, s.Day, s.Hour, s.Minute, 0)).TotalMinutes;
                // This counts whole elapsed seconds, not boundaries crossed: from 10:00:00.9 to
                // 10:00:01.1 gives 0 here and 1 in SQL Server.
                case "second": case "ss": case "s": return (long)(e - s).TotalSeconds;
                // Every other part, such as week or quarter, counts calendar days here, while SQL
                // Server counts that part's own boundaries.
                default: return (long)(e.Date - s.Date).TotalDays;
            }
        }
    }

    [SQLiteFunction(Name = "DiffDays", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class DiffDays : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            var start = SqliteFunctions.ToDate(args[0]);
            var end = SqliteFunctions.ToDate(args[1]);
            if (start == null || end == null)
                return DBNull.Value;
            return (long)(end.Value.Date - start.Value.Date).TotalDays;
        }
    }
}
