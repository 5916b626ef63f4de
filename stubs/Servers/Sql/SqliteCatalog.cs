// Stands in for SQL Server (TDS over SQLite): one catalog in one SQLite file, running part 001's T-SQL shapes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Servers.Sql
{
    internal sealed class SqlError : Exception
    {
        public readonly int Number;

        public SqlError(int number, string message)
            : base(message)
        {
            Number = number;
        }
    }

    internal sealed class SqliteCatalog : IDisposable
    {
        private const string Identity = "nullif(last_insert_rowid(),0)";
        private const RegexOptions Ci = RegexOptions.IgnoreCase;
        private static readonly Regex Token = new Regex(@"'(?:[^']|'')*'|\[(?:[^\]]|\]\])*\]|""(?:[^""]|"""")*""|@@?\w+|\w+|\s+|.", RegexOptions.Singleline);
        private static readonly string Name = @"(""(?:[^""]|"""")*""|\w+)";
        // SQLite messages and the SQL Server errors they stand for.
        private static readonly string[][] Errors =
        {
            new[] { "no such table: (.*)", "208", "Invalid object name '$1'." },
            new[] { "no such column: (.*)", "207", "Invalid column name '$1'." },
            new[] { "table (.*) already exists", "2714", "There is already an object named '$1' in the database." },
            new[] { "(?:UNIQUE|PRIMARY KEY).* failed: (.*)", "2627", "Violation of PRIMARY KEY constraint. Cannot insert duplicate key in '$1'." },
            new[] { "NOT NULL constraint failed: (.*)", "515", "Cannot insert the value NULL into column '$1'; column does not allow nulls." },
            new[] { "(near .*syntax error)", "102", "Incorrect syntax: $1." },
        };

        private readonly SqliteConnection connection;

        public SqliteCatalog(string file)
        {
            connection = new SqliteConnection("Data Source=" + file + ";Version=3;Default Timeout=30");
            connection.Open();
        }

        public void Dispose()
        {
            connection.Dispose();
        }

        public Result Run(string sql, IDictionary<string, object> parameters)
        {
            string text = Translate(sql, parameters);
            Result result = new Result();
            string verb = Regex.Match(sql, @"^\s*(\w*)").Groups[1].Value.ToUpperInvariant();
            result.Command = verb == "SELECT" ? 0xC1 : verb == "INSERT" ? 0xC3 : verb == "DELETE" ? 0xC4 : verb == "UPDATE" ? 0xC5 : 0;
            try
            {
                if (verb == "INSERT")
                {
                    CheckIdentityInsert(text);
                }
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = text;
                    foreach (KeyValuePair<string, object> p in parameters ?? new Dictionary<string, object>())
                    {
                        SqliteParameter parameter = command.CreateParameter();
                        parameter.ParameterName = p.Key;
                        parameter.Value = Bind(p.Value);
                        command.Parameters.Add(parameter);
                    }
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.FieldCount > 0)
                        {
                            // Only the first result set is read, whereas SQL Server returns one
                            // result set for each SELECT in a batch.
                            Read(reader, result);
                        }
                        result.Count = result.Rows != null ? result.Rows.Count : result.Command != 0 ? reader.RecordsAffected : -1;
                    }
                }
            }
            catch (Exception e) when (!(e is SqlError))
            {
                foreach (string[] map in Errors)
                {
                    Match m = Regex.Match(e.Message, map[0]);
                    if (m.Success)
                    {
                        throw new SqlError(int.Parse(map[1]), m.Result(map[2]));
                    }
                }
                // Any SQLite failure not matched above becomes error 50000 with SQLite's own text,
                // where SQL Server would give its own error number and message.
                throw new SqlError(50000, e.Message.Replace("\r", "").Replace("\n", " "));
            }
            return result;
        }

        private static void Read(SqliteDataReader reader, Result result)
        {
            int count = reader.FieldCount;
            string[] declared = new string[count];
            result.Names = new string[count];
            for (int i = 0; i < count; i++)
            {
                declared[i] = reader.GetDataTypeName(i);
                result.Names[i] = reader.GetName(i);
            }
            result.Rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[count];
                reader.GetValues(row);
                result.Rows.Add(row);
            }
            result.Kinds = new char[count];
            result.Scales = new int[count];
            for (int i = 0; i < count; i++)
            {
                result.Kinds[i] = Kind(declared[i], result.Names[i], result.Rows.Select(r => r[i]).FirstOrDefault(v => !(v is DBNull)));
                foreach (object[] row in result.Rows)
                {
                    row[i] = Convert(row[i], result.Kinds[i]);
                    if (row[i] is decimal)
                    {
                        result.Scales[i] = Math.Max(result.Scales[i], decimal.GetBits((decimal)row[i])[3] >> 16 & 0xFF);
                    }
                }
                if (result.Names[i] == Identity)
                {
                    result.Names[i] = "";
                }
            }
        }

        // The SQL Server type of a result column: from its declared type, else from its values.
        private static char Kind(string declared, string name, object value)
        {
            string d = (declared ?? "").ToUpperInvariant();
            if (name == Identity)
            {
                return 'n';
            }
            if (d.Contains("BIGINT"))
            {
                return 'l';
            }
            if (d.Contains("INT"))
            {
                return 'i';
            }
            if (d.Contains("BIT") || d.Contains("BOOL"))
            {
                return 'b';
            }
            if (d.Contains("CHAR") || d.Contains("TEXT"))
            {
                return 's';
            }
            if (d.Contains("REAL") || d.Contains("FLOA") || d.Contains("DOUB"))
            {
                return 'f';
            }
            if (d.Contains("DEC") || d.Contains("NUM"))
            {
                return 'n';
            }
            if (value is long)
            {
                return (long)value == (int)(long)value ? 'i' : 'l';
            }
            return value is double ? 'f' : value is decimal ? 'n' : value is bool ? 'b' : value is int ? 'i' : 's';
        }

        private static object Convert(object value, char kind)
        {
            if (value is DBNull)
            {
                return null;
            }
            CultureInfo c = CultureInfo.InvariantCulture;
            switch (kind)
            {
                case 'i': return System.Convert.ToInt32(value, c);
                case 'l': return System.Convert.ToInt64(value, c);
                case 'b': return System.Convert.ToInt64(value, c) != 0;
                case 'f': return System.Convert.ToDouble(value, c);
                case 'n': return System.Convert.ToDecimal(value, c);
                default: return System.Convert.ToString(value, c);
            }
        }

        private static object Bind(object value)
        {
            if (value is bool)
            {
                return (bool)value ? 1L : 0L;
            }
            if (value is decimal)
            {
                decimal d = (decimal)value;
                // A decimal with a fraction is bound as a double, so it keeps only about 15 to 17
                // significant digits, unlike SQL Server's exact decimal.
                return d == decimal.Truncate(d) && Math.Abs(d) <= long.MaxValue ? (object)(long)d : (double)d;
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
            if (value is Guid)
            {
                return value.ToString();
            }
            return value is byte || value is short || value is int ? System.Convert.ToInt64(value) : value is float ? (double)(float)value : value;
        }

        // T-SQL to SQLite: [x]]y] names, + next to a string literal, @@Identity, BINARY_CHECKSUM(a) = BINARY_CHECKSUM(b),
        // and in CREATE TABLE: IDENTITY columns and case-insensitive text columns.
        private static string Translate(string sql, IDictionary<string, object> parameters)
        {
            List<string> t = Token.Matches(sql).Cast<Match>().Select(m => m.Value).ToList();
            for (int i = 0; i < t.Count; i++)
            {
                string s = t[i];
                if (s[0] == '[')
                {
                    t[i] = "\"" + s.Substring(1, s.Length - 2).Replace("]]", "]").Replace("\"", "\"\"") + "\"";
                }
                else if (s == "+" && (Next(t, i, -1).StartsWith("'") || Next(t, i, 1).StartsWith("'")))
                {
                    // Only a + with a string literal on one side becomes ||. SQL Server also
                    // concatenates with + between two string columns, which stays numeric addition
                    // here.
                    t[i] = "||";
                }
                else if (s.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase))
                {
                    // last_insert_rowid reflects an insert into any rowid table on this
                    // connection, while SQL Server's @@IDENTITY is NULL after an insert into a
                    // table with no identity column.
                    t[i] = Identity;
                }
                else if (s.StartsWith("@") && !s.StartsWith("@@") && s.Length > 1 && (parameters == null || !parameters.ContainsKey(s)))
                {
                    // A variable declared with DECLARE inside the batch also fails here, since
                    // only passed parameters count.
                    throw new SqlError(137, "Must declare the scalar variable \"" + s + "\".");
                }
                else if (s.Equals("BINARY_CHECKSUM", StringComparison.OrdinalIgnoreCase) && Next(t, i, 1) == "(")
                {
                    // Equal checksums stand for equal values compared case-sensitively.
                    t[i] = "";
                    // The call becomes its parenthesised argument with COLLATE BINARY, so it
                    // yields the value itself and not SQL Server's integer checksum.
                    for (int j = t.IndexOf("(", i), depth = 0; j < t.Count; j++)
                    {
                        depth += t[j] == "(" ? 1 : t[j] == ")" ? -1 : 0;
                        if (depth == 0)
                        {
                            t[j] = ") COLLATE BINARY";
                            break;
                        }
                    }
                }
            }
            List<string> words = t.Where(s => s.Trim().Length > 0).Take(2).Select(s => s.ToUpperInvariant()).ToList();
            if (words.Count == 2 && words[0] == "CREATE" && words[1] == "TABLE" && t.Contains("("))
            {
                return CreateTable(t);
            }
            return string.Concat(t);
        }

        private static string CreateTable(List<string> t)
        {
            int open = t.IndexOf("(");
            StringBuilder sql = new StringBuilder(string.Concat(t.Take(open + 1)));
            StringBuilder column = new StringBuilder();
            for (int i = open + 1, depth = 0; i < t.Count; i++)
            {
                if (depth == 0 && (t[i] == "," || t[i] == ")"))
                {
                    sql.Append(Column(column.ToString())).Append(t[i]);
                    column.Clear();
                    if (t[i] == ")")
                    {
                        return sql.Append(string.Concat(t.Skip(i + 1))).ToString();
                    }
                    continue;
                }
                depth += t[i] == "(" ? 1 : t[i] == ")" ? -1 : 0;
                column.Append(t[i]);
            }
            return sql.Append(column).ToString();
        }

        private static string Column(string c)
        {
            string type = @"^(\s*" + Name + @"\s+)";
            if (Regex.IsMatch(c, @"\bIDENTITY\b", Ci))
            {
                // The seed and increment are dropped, so numbering starts at 1 and steps by 1. The
                // column also always becomes the primary key, which SQL Server does not require of
                // an IDENTITY column.
                c = Regex.Replace(c, @"\bIDENTITY\s*(\(\s*\d+\s*,\s*\d+\s*\))?", "", Ci);
                c = Regex.Replace(c, type + @"INT\b", "$1INTEGER", Ci);
                return Regex.IsMatch(c, @"PRIMARY\s+KEY", Ci) ? Regex.Replace(c, @"PRIMARY\s+KEY", "PRIMARY KEY AUTOINCREMENT", Ci) : c + " PRIMARY KEY AUTOINCREMENT";
            }
            // SQLite's NOCASE folds only ASCII letters, unlike SQL Server's case-insensitive
            // collations.
            return Regex.IsMatch(c, type + @"(N?VARCHAR|N?CHAR|N?TEXT)\b", Ci) && !Regex.IsMatch(c, @"\bCOLLATE\b", Ci) ? c + " COLLATE NOCASE" : c;
        }

        // SQL Server refuses an explicit value for an IDENTITY column (IDENTITY_INSERT is OFF).
        private void CheckIdentityInsert(string text)
        {
            Match insert = Regex.Match(text, @"^\s*INSERT\s+INTO\s+" + Name + @"\s*\(([^)]*)\)", Ci);
            if (!insert.Success)
            {
                return;
            }
            string table = Unquote(insert.Groups[1].Value);
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @name COLLATE NOCASE";
                command.Parameters.Add(new SqliteParameter("@name", table));
                Match identity = Regex.Match(command.ExecuteScalar() as string ?? "", Name + @"\s+INTEGER\s[^,]*AUTOINCREMENT", Ci);
                if (identity.Success && insert.Groups[2].Value.Split(',').Any(c => Unquote(c.Trim()).Equals(Unquote(identity.Groups[1].Value), StringComparison.OrdinalIgnoreCase)))
                {
                    // There is no SET IDENTITY_INSERT ON here, so an explicit value for the
                    // identity column is always refused.
                    throw new SqlError(544, "Cannot insert explicit value for identity column in table '" + table + "' when IDENTITY_INSERT is set to OFF.");
                }
            }
        }

        private static string Unquote(string name)
        {
            return name.StartsWith("\"") ? name.Substring(1, name.Length - 2).Replace("\"\"", "\"") : name;
        }

        private static string Next(List<string> t, int i, int step)
        {
            for (i += step; i >= 0 && i < t.Count; i += step)
            {
                if (t[i].Trim().Length > 0)
                {
                    return t[i];
                }
            }
            return "";
        }

        internal sealed class Result
        {
            public string[] Names;
            public char[] Kinds;
            public int[] Scales;
            public List<object[]> Rows;
            public int Count;
            public int Command;
        }
    }
}
