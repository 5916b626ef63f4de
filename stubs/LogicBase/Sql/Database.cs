// Stand-in for the workflow engine's SDK: the table/column attributes, conditions and enums of its generated SQL components.
using System;
using System.ComponentModel;
using System.Data;
using System.Reflection;

namespace LogicBase.Framework
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class TableDefinitionAttribute : Attribute
    {
        public TableDefinitionAttribute(string definition, string prefix, string suffix)
        {
            Definition = definition;
            Prefix = prefix;
            Suffix = suffix;
        }

        public string Definition { get; private set; }
        public string Prefix { get; private set; }
        public string Suffix { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnDefinitionAttribute : Attribute
    {
        private SqlDbType? dbType;

        public ColumnDefinitionAttribute(string columnName, bool useQuoting, bool isIdentity)
        {
            ColumnName = columnName;
            UseQuoting = useQuoting;
            IsIdentity = isIdentity;
        }

        public string ColumnName { get; private set; }
        public bool UseQuoting { get; private set; }
        public bool IsIdentity { get; private set; }

        /// <summary>A parameter type the column requires; unset for columns that take the value's own type.</summary>
        public SqlDbType DbType
        {
            get { return dbType ?? SqlDbType.Variant; }
            set { dbType = value; }
        }

        /// <summary>The column's declared SqlDbType (boxed), or null when it declares none.</summary>
        public static object GetDbType(PropertyInfo property)
        {
            object[] attributes = property.GetCustomAttributes(typeof(ColumnDefinitionAttribute), true);
            return attributes.Length == 0 ? null : (object)((ColumnDefinitionAttribute)attributes[0]).dbType;
        }
    }

    /// <summary>Marks a key column of a row type, or the field a component property filters on.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class KeyFieldAttribute : Attribute
    {
        public KeyFieldAttribute()
        {
        }

        public KeyFieldAttribute(string fieldName)
        {
            FieldName = fieldName;
        }

        public string FieldName { get; private set; }

        public bool IsKey
        {
            get { return true; }
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class FieldAllowsNullAttribute : Attribute
    {
        public FieldAllowsNullAttribute(bool allowsNull)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class NullValueRuleAttribute : Attribute
    {
        public NullValueRuleAttribute()
        {
        }

        public NullValueRuleAttribute(string message)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ComponentDescriptionAttribute : Attribute
    {
        public ComponentDescriptionAttribute(string description)
        {
        }
    }

    /// <summary>Text conditions; every name the components use. IsNull and IsNotNull are the other names of IS_NULL and IS_NOT_NULL (no switch names both).</summary>
    public enum StringCondition
    {
        BINARY_EQUALS,
        CASE_INSENSITIVE_EQUALS,
        LIKE,
        LIKE_INSENSITIVE,
        LIKE_STARTS_WITH,
        LIKE_INSENS_STARTS_WITH,
        LIKE_CONTAINS,
        NOT_EQUALS,
        IS_NULL,
        IS_NOT_NULL,
        ChecksumEqual,
        ChecksumNotEqual,
        Equal,
        EqualWithWildcards,
        StartsWith,
        EndsWith,
        Contains,
        NotEqual,
        EqualWithCase,
        EqualWithoutCase,
        ContainsWithCase,
        ContainsWithoutCase,
        StartsWithCase,
        EndsWithCase,
        ContainsWordWithoutCase,
        EqualUpper,
        ContainsUpper,
        StartWith,
        EndWith,
        Include,
        Null,
        NotNull,
        NotLike,
        IsNull = IS_NULL,
        IsNotNull = IS_NOT_NULL,
    }

    /// <summary>Comparisons of values; EQUALS is 0 because the SQL components rely on default(ScalarCondition) meaning "=".</summary>
    public enum ScalarCondition
    {
        EQUALS = 0,
        GREATER,
        LESS,
        GREATER_OR_EQUAL,
        LESS_OR_EQUAL,
        Equal,
        GreaterThan,
        LessThan,
        GreaterThanEqual,
        LessThanEqual,
        More,
        Less,
        MoreOrEqual,
        LessOrEqual,
        BiggerThan,
        SmallerThan,
        BiggerEqual,
        SmallerEqual,
    }

    /// <summary>Result order; None is 0 because components rely on default(SortType) meaning unsorted.</summary>
    public enum SortType
    {
        None = 0,
        UnSorted,
        Ascending,
        Asc,
        Descending,
        Desc,
    }

    /// <summary>How a step joins the thread's connection and transaction; every name used, each its own value.</summary>
    public enum TransactionParticipation
    {
        ConnectionExclusive,
        Separate,
        Never,
        MustNotParticipate,
        AdHoc,
        Required,
        MustParticipate,
        Always,
        Mandatory,
        TransactionRequired,
        RequiresNew,
        TransactionSupported,
    }

    public enum MatchesType
    {
        AnyMatches,
        AllMatches,
    }

    public enum DBAction
    {
        Insert,
        Update,
        InsertUpdate,
    }
}

namespace LogicBase.Core.Utilities.PropertySheets
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class BoolConditionalHideAttribute : Attribute
    {
        public BoolConditionalHideAttribute(string property, BoolConditionalHideType type)
        {
        }
    }

    /// <summary>Every name the components use, each its own value.</summary>
    public enum BoolConditionalHideType
    {
        HideWhenFalse,
        IsFalse,
        EqualsFalse,
        False,
        HIDE_IF_FALSE,
        Hide,
        Hide_When_Value_Is_False,
        IfFalse,
        Show,
        ShowWhenFalse,
        ShowWhenTrue,
        Visible,
        VisibleIfTrue,
    }
}

namespace LogicBase.Core.Utilities.DynamicType
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DatabaseDriverDeploymentAttribute : Attribute
    {
        public DatabaseDriverDeploymentAttribute(string driverInfo)
        {
        }
    }
}

namespace LogicBase.Core.Data.TypeEditors
{
    public class ComplexTypeListTypeConverter : TypeConverter
    {
    }

    public class PropertiesListTypeEditor : System.Drawing.Design.UITypeEditor
    {
    }
}

namespace LogicBase.Core.Data.DataTypes
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ArrayBuilderNotEmptyRuleAttribute : Attribute
    {
    }
}
