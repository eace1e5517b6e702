// Part of the System.Data.SqlServerCe stand-in (see SqlCe.cs): turns SQL in SQL CE's dialect into SQL
// with the same meaning in SQLite's.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeDialect
    {
        internal enum ScalarKind
        {
            Other,
            Count,
            Identity
        }

        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
        private static readonly Regex LineComment = new Regex(@"--[^\r\n]*", Options);
        private static readonly Regex NoCount = new Regex(@"\bSET\s+NOCOUNT\s+(ON|OFF)\b\s*;?", Options);
        private static readonly Regex Top = new Regex(@"^(\s*SELECT\s+(?:DISTINCT\s+)?)TOP\s*\(?\s*(\d+)\s*\)?\s+", Options);
        private static readonly Regex Output = new Regex(@"\s+OUTPUT\s+Inserted\.(\[?\w+\]?)", Options);
        private static readonly Regex Identity = new Regex(@"\b(?:bigint|int)\s+(?:NOT\s+NULL\s+)?IDENTITY\s*(?:\(\s*\d+\s*,\s*\d+\s*\))?(?:\s+NOT\s+NULL)?\s+PRIMARY\s+KEY", Options);
        private static readonly Regex AddConstraintPrimaryKey = new Regex(@"\bCONSTRAINT\s+\[?\w+\]?\s+PRIMARY\s+KEY\b", Options);
        private static readonly Regex CharacterType = new Regex(@"(?<!\[)\b(?:n?varchar|n?char|n?text)\b(?:\s*\(\s*(?:\d+|max)\s*\))?(?!\])", Options);

        // SQL CE's catalogue views, answered from SQLite's: user tables, and their columns (type
        // without its length).
        private const string InformationSchemaTables = "(SELECT name AS TABLE_NAME, 'TABLE' AS TABLE_TYPE FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%')";
        private const string InformationSchemaColumns = "(SELECT m.name AS TABLE_NAME, c.name AS COLUMN_NAME, lower(trim(substr(c.type, 1, instr(c.type || '(', '(') - 1))) AS DATA_TYPE, "
            + "CASE WHEN c.\"notnull\" THEN 'NO' ELSE 'YES' END AS IS_NULLABLE FROM sqlite_master m, pragma_table_info(m.name) c WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite_%')";

        /// <summary>Which SQL CE type the single value of a scalar query has, where SQLite's differs.</summary>
        internal static ScalarKind ScalarKindOf(string sql)
        {
            var text = LineComment.Replace(sql ?? string.Empty, string.Empty).Trim();
            if (Regex.IsMatch(text, @"^SELECT\s+@@IDENTITY\b", Options))
            {
                return ScalarKind.Identity;
            }

            return Regex.IsMatch(text, @"^SELECT\s+(?:TOP\s*\(?\s*\d+\s*\)?\s+)?COUNT\s*\(", Options) ? ScalarKind.Count : ScalarKind.Other;
        }

        internal static string ToSqlite(string sql)
        {
            if (string.IsNullOrEmpty(sql))
            {
                return sql;
            }

            // Comments go first: the clauses moved to the end of a statement must not land in one.
            var text = sql.IndexOf('\'') < 0 ? LineComment.Replace(sql, string.Empty) : sql;
            text = NoCount.Replace(text, string.Empty).Trim();
            text = text.TrimEnd(';', ' ', '\t', '\r', '\n');

            var result = new StringBuilder();
            // Literals may hold ';', so text with literals stays one statement.
            foreach (var statement in text.IndexOf('\'') < 0 ? text.Split(';') : new[] { text })
            {
                var s = statement.Trim();
                if (s.Length == 0)
                {
                    continue;
                }

                if (result.Length > 0)
                {
                    result.Append("; ");
                }

                result.Append(Statement(s));
            }

            return result.ToString();
        }

        private static string Statement(string s)
        {
            // SELECT TOP n … → SELECT … LIMIT n
            string limit = null;
            var top = Top.Match(s);
            if (top.Success)
            {
                limit = top.Groups[2].Value;
                s = top.Groups[1].Value + s.Substring(top.Length);
            }

            // INSERT … OUTPUT Inserted.col VALUES (…) → INSERT … VALUES (…) RETURNING col
            string returning = null;
            var output = Output.Match(s);
            if (output.Success)
            {
                returning = output.Groups[1].Value;
                s = s.Remove(output.Index, output.Length);
            }

            s = s.Replace("@@IDENTITY", "last_insert_rowid()");
            s = Regex.Replace(s, @"\bGETDATE\s*\(\s*\)", "datetime('now','localtime')", Options);
            s = Regex.Replace(s, @"\bGETUTCDATE\s*\(\s*\)", "datetime('now')", Options);
            s = Regex.Replace(s, @"\bNEWID\s*\(\s*\)", "randomblob(16)", Options);
            // Binary literals: 0x0A1B → X'0A1B'.
            s = Regex.Replace(s, @"\b0x([0-9A-Fa-f]+)\b", "X'$1'", Options);
            s = Regex.Replace(s, @"\bINFORMATION_SCHEMA\.TABLES\b", InformationSchemaTables, Options);
            s = Regex.Replace(s, @"\bINFORMATION_SCHEMA\.COLUMNS\b", InformationSchemaColumns, Options);

            if (Regex.IsMatch(s, @"^CREATE\s+TABLE\b", Options))
            {
                // An identity key is SQLite's rowid; named primary key constraints stay as plain PRIMARY KEY.
                s = Identity.Replace(s, "INTEGER PRIMARY KEY AUTOINCREMENT");
                s = AddConstraintPrimaryKey.Replace(s, "PRIMARY KEY");
                s = Regex.Replace(s, @"\bROWGUIDCOL\b", string.Empty, Options);
                // SQL CE's default collation ignores case: character columns compare without it.
                s = CharacterType.Replace(s, "$0 COLLATE NOCASE");
            }

            if (limit != null)
            {
                s += string.Format(CultureInfo.InvariantCulture, " LIMIT {0}", limit);
            }

            if (returning != null)
            {
                s += " RETURNING " + returning;
            }

            return s;
        }
    }
}
