// Stand-in for the workflow engine's relational-mapper statements: where conditions and sets, select, join and update statements.
using System;
using System.Collections.Generic;
using LogicBase.Core.Messaging;

namespace LogicBase.Core.Messaging.Implementations
{
    public abstract class WhereCondition
    {
        /// <summary>The SQL of the condition, or null when it puts no limit (an empty set).</summary>
        internal abstract string ToSql(SqlBuilder sql);

        /// <summary>The SQL comparing a column with a right-hand expression (a parameter or another column).</summary>
        internal static string Compare(string column, MessageQueryAttributeQueryType op, string right)
        {
            switch (op)
            {
                case MessageQueryAttributeQueryType.EQUALS_IGNORE_CASE:
                    return column + " = " + right + " COLLATE NOCASE";
                case MessageQueryAttributeQueryType.Contains:
                    return column + " LIKE '%' || " + right + " || '%'";
                case MessageQueryAttributeQueryType.StartsWith:
                    return column + " LIKE " + right + " || '%'";
                case MessageQueryAttributeQueryType.Like:
                    return column + " LIKE " + right;
                case MessageQueryAttributeQueryType.GreaterThanEquals:
                    return column + " >= " + right;
                case MessageQueryAttributeQueryType.LessThan:
                    return column + " < " + right;
                case MessageQueryAttributeQueryType.LessEqualsThan:
                    return column + " <= " + right;
                case MessageQueryAttributeQueryType.Null:
                    return "(" + column + " IS NULL OR " + column + " = '')";
                case MessageQueryAttributeQueryType.HasValue:
                    return "(" + column + " IS NOT NULL AND " + column + " <> '')";
                default:
                    return right == null ? column + " IS NULL" : column + " = " + right;
            }
        }
    }

    /// <summary>A field compared with a value; the field may carry a table alias ("ic.emailaddress").</summary>
    public class FieldWhereCondition : WhereCondition
    {
        public FieldWhereCondition(string field, MessageQueryAttributeQueryType queryType, object value)
        {
            Field = field;
            QueryType = queryType;
            Value = value;
        }

        public string Field { get; set; }
        public MessageQueryAttributeQueryType QueryType { get; set; }
        public object Value { get; set; }

        internal override string ToSql(SqlBuilder sql)
        {
            bool isNull = Value == null && QueryType == MessageQueryAttributeQueryType.Equals;
            return Compare(sql.Column(Field), QueryType, isNull ? null : sql.Parameter(Field, Value));
        }
    }

    public class FieldToFieldWhereCondition : WhereCondition
    {
        public FieldToFieldWhereCondition(string leftField, string rightField, MessageQueryAttributeQueryType queryType)
        {
            LeftField = leftField;
            RightField = rightField;
            QueryType = queryType;
        }

        public string LeftField { get; set; }
        public string RightField { get; set; }
        public MessageQueryAttributeQueryType QueryType { get; set; }

        internal override string ToSql(SqlBuilder sql)
        {
            return Compare(sql.Column(LeftField), QueryType, sql.Column(RightField));
        }
    }

    /// <summary>Conditions joined by AND or OR; sets nest, and an empty set puts no limit.</summary>
    public abstract class AbstractWhereSet : WhereCondition
    {
        private readonly List<WhereCondition> conditions;
        private readonly string joiner;

        protected AbstractWhereSet(string joiner, WhereCondition[] conditions)
        {
            this.joiner = joiner;
            this.conditions = new List<WhereCondition>(conditions ?? new WhereCondition[0]);
        }

        public IList<WhereCondition> WhereConditions
        {
            get { return conditions; }
        }

        internal override string ToSql(SqlBuilder sql)
        {
            return Join(sql, joiner, conditions);
        }

        internal static string Join(SqlBuilder sql, string joiner, IEnumerable<WhereCondition> conditions)
        {
            List<string> parts = new List<string>();
            foreach (WhereCondition condition in conditions)
            {
                string part = condition == null ? null : condition.ToSql(sql);
                if (part != null)
                {
                    parts.Add(part);
                }
            }
            return parts.Count == 0 ? null : "(" + string.Join(joiner, parts.ToArray()) + ")";
        }
    }

    public class AndWhereSet : AbstractWhereSet
    {
        public AndWhereSet(params WhereCondition[] conditions) : base(" AND ", conditions)
        {
        }
    }

    public class OrWhereSet : AbstractWhereSet
    {
        public OrWhereSet(params WhereCondition[] conditions) : base(" OR ", conditions)
        {
        }
    }

    /// <summary>The where argument of a select: one set, an array of sets (ANDed) or null.</summary>
    public class WhereSets
    {
        internal readonly AbstractWhereSet[] Sets;

        private WhereSets(AbstractWhereSet[] sets)
        {
            Sets = sets ?? new AbstractWhereSet[0];
        }

        public static implicit operator WhereSets(AbstractWhereSet set)
        {
            return new WhereSets(set == null ? null : new[] { set });
        }

        public static implicit operator WhereSets(AbstractWhereSet[] sets)
        {
            return new WhereSets(sets);
        }
    }

    public class FieldSetValue
    {
        public FieldSetValue(string field, object value)
        {
            Field = field;
            Value = value;
        }

        public string Field { get; set; }
        public object Value { get; set; }
    }

    public abstract class ReturnSetSQLStatement
    {
        internal abstract string ToSql(SqlBuilder sql);
    }

    public abstract class NoReturnSqlStatement
    {
        internal abstract string ToSql(SqlBuilder sql);
    }

    /// <summary>SELECT fields (all when none) FROM one table WHERE the sets, with Distinct and a row limit (Top or MaxResultSetSize).</summary>
    public class SimpleSelectStatement : ReturnSetSQLStatement
    {
        public SimpleSelectStatement(string table, WhereSets whereSets, IEnumerable<string> fields)
        {
            Table = table;
            WhereSets = whereSets == null ? new AbstractWhereSet[0] : whereSets.Sets;
            Fields = new List<string>(fields ?? new string[0]);
        }

        public string Table { get; set; }
        public AbstractWhereSet[] WhereSets { get; set; }
        public List<string> Fields { get; private set; }
        public bool Distinct { get; set; }
        public int Top { get; set; }
        public int MaxResultSetSize { get; set; }

        internal override string ToSql(SqlBuilder sql)
        {
            sql.Table = Table;
            List<string> columns = new List<string>();
            foreach (string field in Fields)
            {
                columns.Add(sql.Column(field));
            }
            string text = "SELECT " + (Distinct ? "DISTINCT " : "") + (columns.Count == 0 ? "*" : string.Join(", ", columns.ToArray()))
                + " FROM " + SqlBuilder.Quote(Table) + sql.Where(WhereSets);
            int limit = Top > 0 && (MaxResultSetSize <= 0 || Top < MaxResultSetSize) ? Top : MaxResultSetSize;
            return limit > 0 ? text + " LIMIT " + limit : text;
        }
    }

    /// <summary>SELECT * FROM a table joined to others, WHERE the conditions of WhereConditions.</summary>
    public class JoinSelectStatement : ReturnSetSQLStatement
    {
        public JoinSelectStatement(TableDefinition table)
        {
            Table = table;
            JoinList = new List<JoinDefinition>();
            WhereConditions = new AndWhereSet();
        }

        public TableDefinition Table { get; set; }
        public List<JoinDefinition> JoinList { get; private set; }
        public AbstractWhereSet WhereConditions { get; set; }

        internal override string ToSql(SqlBuilder sql)
        {
            sql.Table = Table.Name;
            sql.Alias(Table);
            string text = "SELECT * FROM " + Table.ToSql();
            foreach (JoinDefinition join in JoinList)
            {
                sql.Alias(join.Table);
                string on = join.On == null ? null : join.On.ToSql(sql);
                text += (join.Type == JoinType.Left ? " LEFT JOIN " : " INNER JOIN ") + join.Table.ToSql() + " ON " + (on ?? "1 = 1");
            }
            return text + sql.Where(new[] { WhereConditions });
        }

        public enum JoinType
        {
            Left,
        }

        public class TableDefinition
        {
            public TableDefinition(string name, string alias)
            {
                Name = name;
                Alias = alias;
            }

            public string Name { get; set; }
            public string Alias { get; set; }

            internal string ToSql()
            {
                return SqlBuilder.Quote(Name) + (string.IsNullOrEmpty(Alias) ? "" : " AS " + SqlBuilder.Quote(Alias));
            }
        }

        public class JoinDefinition
        {
            public JoinDefinition(JoinType type, TableDefinition table, AbstractWhereSet on)
            {
                Type = type;
                Table = table;
                On = on;
            }

            public JoinType Type { get; set; }
            public TableDefinition Table { get; set; }
            public AbstractWhereSet On { get; set; }
        }
    }

    /// <summary>UPDATE a table SET the values WHERE the sets (ANDed).</summary>
    public class UpdateStatement : NoReturnSqlStatement
    {
        public UpdateStatement(string table, FieldSetValue[] values, params AbstractWhereSet[] whereSets)
        {
            Table = table;
            Values = values ?? new FieldSetValue[0];
            WhereSets = whereSets ?? new AbstractWhereSet[0];
        }

        public string Table { get; set; }
        public FieldSetValue[] Values { get; set; }
        public AbstractWhereSet[] WhereSets { get; set; }

        internal override string ToSql(SqlBuilder sql)
        {
            sql.Table = Table;
            List<string> sets = new List<string>();
            foreach (FieldSetValue value in Values)
            {
                sets.Add(sql.Column(value.Field) + " = " + sql.Parameter(value.Field, value.Value));
            }
            return "UPDATE " + SqlBuilder.Quote(Table) + " SET " + string.Join(", ", sets.ToArray()) + sql.Where(WhereSets);
        }
    }

    /// <summary>A select statement asked of an exchange's Get; the answer is one message whose payload is the DataSet.</summary>
    public class SimpleSelectStatementQuery : IExchangeCustomQuery
    {
        public SimpleSelectStatementQuery()
        {
        }

        public SimpleSelectStatementQuery(ReturnSetSQLStatement statement)
        {
            Statement = statement;
        }

        public ReturnSetSQLStatement Statement { get; set; }
    }
}
