// Stand-in for the workflow engine's relational-mapper exchange: ORM objects, SQL statements and messages kept in one SQLite file.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using LogicBase.Core.Messaging;
using Mono.Data.Sqlite;

namespace LogicBase.Core.Messaging.Implementations
{
    /// <summary>Maps an ORM class to its table and the table's text primary key.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RelationalTableAttribute : Attribute
    {
        public RelationalTableAttribute(string table, string keyColumn)
        {
            Table = table;
            KeyColumn = keyColumn;
        }

        public string Table { get; private set; }
        public string KeyColumn { get; private set; }
    }

    /// <summary>Maps an ORM property to a column; values that are not simple are kept as XML text.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RelationalColumnAttribute : Attribute
    {
        public RelationalColumnAttribute(string column)
        {
            Column = column;
        }

        public string Column { get; private set; }
    }

    /// <summary>An object stored as one table row; the exchange gives it its key on the first Put.</summary>
    public abstract class AbstractRelationalMappingObject
    {
        private bool newObject = true;

        /// <summary>True until the object is stored in or read from an exchange.</summary>
        [XmlIgnore]
        public bool NewObject
        {
            get { return newObject; }
        }

        public string PrimaryKeyID { get; set; }

        /// <summary>Nothing to record: Put always writes the whole row.</summary>
        public void MarkDirty()
        {
        }

        internal void MarkStored(string id)
        {
            PrimaryKeyID = id;
            newObject = false;
        }
    }

    internal class RelationalMapping
    {
        private static readonly Dictionary<Type, RelationalMapping> mappings = new Dictionary<Type, RelationalMapping>();

        public string Table;
        public string KeyColumn;
        public readonly List<KeyValuePair<string, PropertyInfo>> Columns = new List<KeyValuePair<string, PropertyInfo>>();

        /// <summary>The mapping of an ORM type, or null for any other payload type.</summary>
        public static RelationalMapping For(Type type)
        {
            lock (mappings)
            {
                RelationalMapping mapping;
                if (!mappings.TryGetValue(type, out mapping))
                {
                    RelationalTableAttribute table = (RelationalTableAttribute)Attribute.GetCustomAttribute(type, typeof(RelationalTableAttribute));
                    if (table != null)
                    {
                        mapping = new RelationalMapping { Table = table.Table, KeyColumn = table.KeyColumn };
                        foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                        {
                            RelationalColumnAttribute column = (RelationalColumnAttribute)Attribute.GetCustomAttribute(property, typeof(RelationalColumnAttribute));
                            if (column != null)
                            {
                                mapping.Columns.Add(new KeyValuePair<string, PropertyInfo>(column.Column, property));
                            }
                        }
                    }
                    mappings[type] = mapping;
                }
                return mapping;
            }
        }

        /// <summary>The column of an attribute name: a mapped property's name gives its column, any other name is the column.</summary>
        public string ColumnOf(string name)
        {
            foreach (KeyValuePair<string, PropertyInfo> column in Columns)
            {
                if (column.Value.Name == name)
                {
                    return column.Key;
                }
            }
            return name;
        }
    }

    /// <summary>Builds one parameterised command; knows the tables behind aliases to convert values for date columns.</summary>
    internal class SqlBuilder
    {
        private readonly RelationalMapperExchange exchange;
        private readonly Dictionary<string, string> aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly SqliteCommand Command;
        public string Table;

        public SqlBuilder(RelationalMapperExchange exchange, SqliteCommand command, string table)
        {
            this.exchange = exchange;
            Command = command;
            Table = table;
        }

        public static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        public void Alias(JoinSelectStatement.TableDefinition table)
        {
            aliases[string.IsNullOrEmpty(table.Alias) ? table.Name : table.Alias] = table.Name;
        }

        public string Column(string field)
        {
            return string.Join(".", Array.ConvertAll(field.Split('.'), Quote));
        }

        public string Parameter(string field, object value)
        {
            int dot = field.LastIndexOf('.');
            string table = Table;
            if (dot >= 0 && !aliases.TryGetValue(field.Substring(0, dot), out table))
            {
                table = field.Substring(0, dot);
            }
            string name = "@p" + Command.Parameters.Count;
            Command.Parameters.Add(new SqliteParameter(name, RelationalMapperExchange.ToDb(value, exchange.IsDateColumn(table, field.Substring(dot + 1)))));
            return name;
        }

        public string Where(IEnumerable<WhereCondition> conditions)
        {
            string where = AbstractWhereSet.Join(this, " AND ", conditions);
            return where == null ? "" : " WHERE " + where;
        }
    }

    /// <summary>An attribute query on stored messages (not ORM rows).</summary>
    internal class MessageAttributeCondition : WhereCondition
    {
        private readonly ExchangeAttributeQuery query;

        public MessageAttributeCondition(ExchangeAttributeQuery query)
        {
            this.query = query;
        }

        internal override string ToSql(SqlBuilder sql)
        {
            return "EXISTS (SELECT 1 FROM exchange_message_attributes a WHERE a.message_id = m.id AND a.name = " + sql.Parameter("name", query.Attribute.Name)
                + " AND " + Compare("a.value", query.QueryType, sql.Parameter("value", query.Attribute.Value)) + ")";
        }
    }

    /// <summary>
    /// An exchange kept in one SQLite file. ORM objects (classes with RelationalTable/RelationalColumn) are rows of their tables;
    /// other payloads are messages stored as XML with the attributes DataTypeOfPayload and each simple public property.
    /// Dates are stored as "yyyy-MM-dd HH:mm:ss", so text given for a DATETIME column compares as a date; bools as "True"/"False".
    /// A new store runs every .sql resource of the loaded component assemblies (their schema files).
    /// </summary>
    public class RelationalMapperExchange : IMessageExchange
    {
        private const string DatePattern = "yyyy-MM-dd HH:mm:ss";
        private readonly object gate = new object();
        private readonly SqliteConnection connection;
        private readonly Dictionary<string, HashSet<string>> dateColumns = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

        public RelationalMapperExchange(string name, string file)
        {
            Name = name;
            connection = new SqliteConnection("Data Source=" + file + ";Version=3;Default Timeout=30");
            connection.Open();
            using (SqliteTransaction transaction = connection.BeginTransaction())
            {
                if (Scalar("SELECT COUNT(*) FROM sqlite_master WHERE name = 'exchange_messages'") == 0)
                {
                    Execute("CREATE TABLE exchange_messages (seq INTEGER PRIMARY KEY AUTOINCREMENT, id TEXT UNIQUE, payload_type TEXT, payload_class TEXT, payload TEXT);"
                        + "CREATE TABLE exchange_message_attributes (message_id TEXT, name TEXT, value TEXT)");
                    foreach (string schema in SchemaFiles())
                    {
                        Execute(schema);
                    }
                }
                transaction.Commit();
            }
        }

        public string Name { get; private set; }

        /// <summary>The ORM objects of a type whose row meets every condition (an array of that type).</summary>
        public Array GetObjectsWhere(Type type, params WhereCondition[] conditions)
        {
            return ReadObjects(type, conditions, 0);
        }

        public Array GetAllObjects(Type type)
        {
            return ReadObjects(type, null, 0);
        }

        /// <summary>Runs a select; Tables[0] always exists, with the selected columns in order.</summary>
        public DataSet RunQuery(ReturnSetSQLStatement statement)
        {
            lock (gate)
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = statement.ToSql(new SqlBuilder(this, command, null));
                    return Fill(command);
                }
            }
        }

        /// <summary>Answers a SimpleSelectStatementQuery with one message whose payload is the DataSet (even with no rows).</summary>
        public Message[] Get(IExchangeCustomQuery query)
        {
            SimpleSelectStatementQuery select = query as SimpleSelectStatementQuery;
            if (select == null || select.Statement == null)
            {
                throw new NotSupportedException("Only select statement queries are supported");
            }
            return new[] { new Message(RunQuery(select.Statement)) };
        }

        /// <summary>Runs an update; returns the number of rows changed.</summary>
        public int RunUpdateQuery(NoReturnSqlStatement statement)
        {
            lock (gate)
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = statement.ToSql(new SqlBuilder(this, command, null));
                    return command.ExecuteNonQuery();
                }
            }
        }

        public bool DeleteObject(Type type, object id)
        {
            RelationalMapping mapping = MappingOf(type);
            return Execute("DELETE FROM " + SqlBuilder.Quote(mapping.Table) + " WHERE " + SqlBuilder.Quote(mapping.KeyColumn) + " = @p0", Convert.ToString(id, CultureInfo.InvariantCulture)) > 0;
        }

        public string Put(Message message)
        {
            AbstractRelationalMappingObject item = message.PayLoad as AbstractRelationalMappingObject;
            if (item != null)
            {
                message.ID = Save(item);
                return message.ID;
            }
            if (message.PayLoad == null)
            {
                throw new ArgumentException("A message needs a payload");
            }
            if (string.IsNullOrEmpty(message.ID))
            {
                message.ID = Guid.NewGuid().ToString();
            }
            Type type = message.PayLoad.GetType();
            StringWriter xml = new StringWriter(CultureInfo.InvariantCulture);
            new XmlSerializer(type).Serialize(xml, message.PayLoad);
            lock (gate)
            {
                using (SqliteTransaction transaction = connection.BeginTransaction())
                {
                    Execute("DELETE FROM exchange_messages WHERE id = @p0", message.ID);
                    Execute("DELETE FROM exchange_message_attributes WHERE message_id = @p0", message.ID);
                    Execute("INSERT INTO exchange_messages (id, payload_type, payload_class, payload) VALUES (@p0, @p1, @p2, @p3)",
                        message.ID, type.FullName, type.FullName + ", " + type.Assembly.GetName().Name, xml.ToString());
                    AddAttribute(message.ID, "DataTypeOfPayload", type.FullName);
                    foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    {
                        Type valueType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                        if (property.CanRead && property.GetIndexParameters().Length == 0 && (valueType.IsPrimitive || valueType.IsEnum
                            || valueType == typeof(string) || valueType == typeof(DateTime) || valueType == typeof(Guid) || valueType == typeof(decimal)))
                        {
                            AddAttribute(message.ID, property.Name, property.GetValue(message.PayLoad, null));
                        }
                    }
                    transaction.Commit();
                }
            }
            return message.ID;
        }

        public Message Get(string id)
        {
            Message[] messages = ReadMessages(new WhereCondition[] { new FieldWhereCondition("m.id", MessageQueryAttributeQueryType.Equals, id) }, 0);
            return messages.Length == 0 ? null : messages[0];
        }

        /// <summary>The first messages (or ORM objects) of a payload type, oldest first.</summary>
        public Message[] Get(Type payloadType, int maxCount)
        {
            return Get(payloadType, new WhereCondition[0], maxCount);
        }

        /// <summary>Messages (or ORM objects: attributes are columns or mapped property names) of a type meeting the queries.</summary>
        public Message[] Get(Type payloadType, ExchangeAttributeQuery[] queries, MessageQueryType queryType)
        {
            RelationalMapping mapping = RelationalMapping.For(payloadType);
            List<WhereCondition> conditions = new List<WhereCondition>();
            foreach (ExchangeAttributeQuery query in queries ?? new ExchangeAttributeQuery[0])
            {
                conditions.Add(mapping != null ? new FieldWhereCondition(mapping.ColumnOf(query.Attribute.Name), query.QueryType, query.Attribute.Value)
                    : (WhereCondition)new MessageAttributeCondition(query));
            }
            return Get(payloadType, new[] { Combine(conditions, queryType) }, 0);
        }

        /// <summary>Stored messages of any payload type meeting the attribute queries.</summary>
        public Message[] Get(ExchangeAttributeQuery[] queries, MessageQueryType queryType)
        {
            List<WhereCondition> conditions = new List<WhereCondition>();
            foreach (ExchangeAttributeQuery query in queries ?? new ExchangeAttributeQuery[0])
            {
                conditions.Add(new MessageAttributeCondition(query));
            }
            return ReadMessages(new[] { Combine(conditions, queryType) }, 0);
        }

        public long GetCount(Type payloadType)
        {
            RelationalMapping mapping = RelationalMapping.For(payloadType);
            if (mapping != null)
            {
                return Scalar("SELECT COUNT(*) FROM " + SqlBuilder.Quote(mapping.Table));
            }
            return Scalar("SELECT COUNT(*) FROM exchange_messages WHERE payload_type = @p0", payloadType.FullName);
        }

        /// <summary>True when a message or any table's row has this key.</summary>
        public bool Contains(string id)
        {
            if (Scalar("SELECT COUNT(*) FROM exchange_messages WHERE id = @p0", id) > 0)
            {
                return true;
            }
            foreach (KeyValuePair<string, string> table in KeyedTables())
            {
                if (Scalar("SELECT COUNT(*) FROM " + SqlBuilder.Quote(table.Key) + " WHERE " + SqlBuilder.Quote(table.Value) + " = @p0", id) > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Removes the message or the rows with this key; true when something was removed.</summary>
        public bool Remove(string id)
        {
            lock (gate)
            {
                int removed = Execute("DELETE FROM exchange_messages WHERE id = @p0", id);
                Execute("DELETE FROM exchange_message_attributes WHERE message_id = @p0", id);
                foreach (KeyValuePair<string, string> table in KeyedTables())
                {
                    removed += Execute("DELETE FROM " + SqlBuilder.Quote(table.Key) + " WHERE " + SqlBuilder.Quote(table.Value) + " = @p0", id);
                }
                return removed > 0;
            }
        }

        internal bool IsDateColumn(string table, string column)
        {
            if (table == null)
            {
                return false;
            }
            lock (gate)
            {
                HashSet<string> dates;
                if (!dateColumns.TryGetValue(table, out dates))
                {
                    dates = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    foreach (object[] row in Rows("PRAGMA table_info(" + SqlBuilder.Quote(table) + ")"))
                    {
                        string type = Convert.ToString(row[2]).ToUpperInvariant();
                        if (type.Contains("DATE") || type.Contains("TIME"))
                        {
                            dates.Add((string)row[1]);
                        }
                    }
                    dateColumns[table] = dates;
                }
                return dates.Contains(column);
            }
        }

        /// <summary>A value as stored: dates as sortable text (text parsed for date columns), bools and enums as names, objects as XML.</summary>
        internal static object ToDb(object value, bool dateColumn)
        {
            DateTime date;
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString(DatePattern, CultureInfo.InvariantCulture);
            }
            if (dateColumn && value is string && (DateTime.TryParse((string)value, out date)
                || DateTime.TryParse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)))
            {
                return date.ToString(DatePattern, CultureInfo.InvariantCulture);
            }
            if (value is bool || value is Enum || value is Guid)
            {
                return value.ToString();
            }
            if (value is string || value is decimal || value.GetType().IsPrimitive)
            {
                return value;
            }
            StringWriter xml = new StringWriter(CultureInfo.InvariantCulture);
            new XmlSerializer(value.GetType()).Serialize(xml, value);
            return xml.ToString();
        }

        internal static object FromDb(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
            {
                return type.IsValueType && target == type ? Activator.CreateInstance(type) : null;
            }
            if (target.IsInstanceOfType(value))
            {
                return value;
            }
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (target == typeof(DateTime))
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            }
            if (target.IsEnum)
            {
                return Enum.Parse(target, text);
            }
            if (target == typeof(Guid))
            {
                return new Guid(text);
            }
            if (typeof(IConvertible).IsAssignableFrom(target))
            {
                return Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
            }
            return new XmlSerializer(target).Deserialize(new StringReader(text));
        }

        private static RelationalMapping MappingOf(Type type)
        {
            RelationalMapping mapping = RelationalMapping.For(type);
            if (mapping == null)
            {
                throw new ArgumentException(type.FullName + " is not mapped to a table");
            }
            return mapping;
        }

        private static WhereCondition Combine(List<WhereCondition> conditions, MessageQueryType queryType)
        {
            return queryType == MessageQueryType.OR ? (WhereCondition)new OrWhereSet(conditions.ToArray()) : new AndWhereSet(conditions.ToArray());
        }

        private Message[] Get(Type payloadType, WhereCondition[] conditions, int maxCount)
        {
            if (RelationalMapping.For(payloadType) == null)
            {
                List<WhereCondition> all = new List<WhereCondition>(conditions);
                all.Add(new FieldWhereCondition("m.payload_type", MessageQueryAttributeQueryType.Equals, payloadType.FullName));
                return ReadMessages(all.ToArray(), maxCount);
            }
            Array items = ReadObjects(payloadType, conditions, maxCount);
            Message[] messages = new Message[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                messages[i] = new Message(items.GetValue(i)) { ID = ((AbstractRelationalMappingObject)items.GetValue(i)).PrimaryKeyID };
            }
            return messages;
        }

        private string Save(AbstractRelationalMappingObject item)
        {
            RelationalMapping mapping = MappingOf(item.GetType());
            string id = string.IsNullOrEmpty(item.PrimaryKeyID) ? Guid.NewGuid().ToString() : item.PrimaryKeyID;
            lock (gate)
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    SqlBuilder sql = new SqlBuilder(this, command, mapping.Table);
                    List<string> sets = new List<string>();
                    List<string> columns = new List<string> { SqlBuilder.Quote(mapping.KeyColumn) };
                    List<string> values = new List<string> { sql.Parameter(mapping.KeyColumn, id) };
                    foreach (KeyValuePair<string, PropertyInfo> column in mapping.Columns)
                    {
                        columns.Add(SqlBuilder.Quote(column.Key));
                        values.Add(sql.Parameter(column.Key, column.Value.GetValue(item, null)));
                        sets.Add(columns[columns.Count - 1] + " = " + values[values.Count - 1]);
                    }
                    command.CommandText = "UPDATE " + SqlBuilder.Quote(mapping.Table) + " SET " + string.Join(", ", sets.ToArray()) + " WHERE " + columns[0] + " = " + values[0];
                    if (command.ExecuteNonQuery() == 0)
                    {
                        command.CommandText = "INSERT INTO " + SqlBuilder.Quote(mapping.Table) + " (" + string.Join(", ", columns.ToArray()) + ") VALUES (" + string.Join(", ", values.ToArray()) + ")";
                        command.ExecuteNonQuery();
                    }
                }
            }
            item.MarkStored(id);
            return id;
        }

        private Array ReadObjects(Type type, WhereCondition[] conditions, int maxCount)
        {
            RelationalMapping mapping = MappingOf(type);
            List<object> items = new List<object>();
            lock (gate)
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    SqlBuilder sql = new SqlBuilder(this, command, mapping.Table);
                    command.CommandText = "SELECT * FROM " + SqlBuilder.Quote(mapping.Table) + sql.Where(conditions ?? new WhereCondition[0])
                        + (maxCount > 0 ? " LIMIT " + maxCount : "");
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        Dictionary<string, int> ordinals = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            ordinals[reader.GetName(i)] = i;
                        }
                        while (reader.Read())
                        {
                            AbstractRelationalMappingObject item = (AbstractRelationalMappingObject)Activator.CreateInstance(type, true);
                            foreach (KeyValuePair<string, PropertyInfo> column in mapping.Columns)
                            {
                                int ordinal;
                                if (ordinals.TryGetValue(column.Key, out ordinal) && column.Value.CanWrite)
                                {
                                    column.Value.SetValue(item, FromDb(reader.GetValue(ordinal), column.Value.PropertyType), null);
                                }
                            }
                            item.MarkStored(Convert.ToString(reader.GetValue(ordinals[mapping.KeyColumn]), CultureInfo.InvariantCulture));
                            items.Add(item);
                        }
                    }
                }
            }
            Array result = Array.CreateInstance(type, items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                result.SetValue(items[i], i);
            }
            return result;
        }

        private Message[] ReadMessages(WhereCondition[] conditions, int maxCount)
        {
            List<object[]> rows;
            lock (gate)
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    SqlBuilder sql = new SqlBuilder(this, command, "exchange_messages");
                    sql.Alias(new JoinSelectStatement.TableDefinition("exchange_messages", "m"));
                    command.CommandText = "SELECT m.id, m.payload_class, m.payload FROM exchange_messages m" + sql.Where(conditions)
                        + " ORDER BY m.seq" + (maxCount > 0 ? " LIMIT " + maxCount : "");
                    rows = Rows(command);
                }
            }
            List<Message> messages = new List<Message>();
            foreach (object[] row in rows)
            {
                Type type = ResolveType((string)row[1]);
                object payload = new XmlSerializer(type).Deserialize(new StringReader((string)row[2]));
                messages.Add(new Message(payload) { ID = (string)row[0] });
            }
            return messages.ToArray();
        }

        private void AddAttribute(string id, string name, object value)
        {
            Execute("INSERT INTO exchange_message_attributes (message_id, name, value) VALUES (@p0, @p1, @p2)", id, name, ToDb(value, false));
        }

        /// <summary>Every table (but the message tables) with a one-column primary key: table name and key column.</summary>
        private List<KeyValuePair<string, string>> KeyedTables()
        {
            List<KeyValuePair<string, string>> tables = new List<KeyValuePair<string, string>>();
            foreach (object[] table in Rows("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%' AND name NOT LIKE 'exchange_%'"))
            {
                List<string> keys = new List<string>();
                foreach (object[] column in Rows("PRAGMA table_info(" + SqlBuilder.Quote((string)table[0]) + ")"))
                {
                    if (Convert.ToInt32(column[5]) > 0)
                    {
                        keys.Add((string)column[1]);
                    }
                }
                if (keys.Count == 1)
                {
                    tables.Add(new KeyValuePair<string, string>((string)table[0], keys[0]));
                }
            }
            return tables;
        }

        private static DataSet Fill(SqliteCommand command)
        {
            DataTable table = new DataTable("Table");
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string name = reader.GetName(i);
                    for (int n = 1; table.Columns.Contains(name); n++)
                    {
                        name = reader.GetName(i) + n;
                    }
                    table.Columns.Add(name, reader.GetFieldType(i));
                }
                object[] values = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
            }
            DataSet set = new DataSet();
            set.Tables.Add(table);
            return set;
        }

        private SqliteCommand Command(string text, object[] values)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = text;
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.Add(new SqliteParameter("@p" + i, values[i] ?? DBNull.Value));
            }
            return command;
        }

        private int Execute(string text, params object[] values)
        {
            lock (gate)
            {
                using (SqliteCommand command = Command(text, values))
                {
                    return command.ExecuteNonQuery();
                }
            }
        }

        private long Scalar(string text, params object[] values)
        {
            lock (gate)
            {
                using (SqliteCommand command = Command(text, values))
                {
                    return Convert.ToInt64(command.ExecuteScalar());
                }
            }
        }

        private List<object[]> Rows(string text)
        {
            lock (gate)
            {
                using (SqliteCommand command = Command(text, new object[0]))
                {
                    return Rows(command);
                }
            }
        }

        private static List<object[]> Rows(SqliteCommand command)
        {
            List<object[]> rows = new List<object[]>();
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
            }
            return rows;
        }

        private static Type ResolveType(string name)
        {
            Type type = Type.GetType(name, false);
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = type ?? assembly.GetType(name.Split(',')[0], false);
            }
            if (type == null)
            {
                throw new TypeLoadException("Unknown payload type " + name);
            }
            return type;
        }

        /// <summary>The text of every .sql resource of the loaded assemblies and the assemblies they reference.</summary>
        private static List<string> SchemaFiles()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
                {
                    try
                    {
                        Assembly.Load(reference);
                    }
                    catch (IOException)
                    {
                        // A reference that cannot be found carries no schema here.
                    }
                }
            }
            List<string> schemas = new List<string>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                {
                    continue;
                }
                string[] names = assembly.GetManifestResourceNames();
                Array.Sort(names, StringComparer.Ordinal);
                foreach (string resource in names)
                {
                    if (resource.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
                    {
                        using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream(resource)))
                        {
                            schemas.Add(reader.ReadToEnd());
                        }
                    }
                }
            }
            return schemas;
        }
    }
}
