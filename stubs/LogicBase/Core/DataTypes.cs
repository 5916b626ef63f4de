// Stand-in for the workflow engine's SDK: values that are a constant or a bound process variable.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using LogicBase.Core.Data;

namespace LogicBase.Core.Data.DataTypes
{
    /// <summary>A constant (DefaultValue) or a process variable (Variables[0]) of a declared type.</summary>
    [Serializable]
    public class VariableOrValueDataType
    {
        private readonly List<string> variables = new List<string>();

        public VariableOrValueDataType(Type type)
        {
            ValueType = type;
        }

        public VariableOrValueDataType(Type type, object defaultValue)
        {
            ValueType = type;
            DefaultValue = defaultValue;
        }

        public Type ValueType { get; set; }

        public object DefaultValue { get; set; }

        /// <summary>With no variable and no constant, the value is the date now plus DateCalculationTimeSpan.</summary>
        public bool CalculateDate { get; set; }

        public BusinessTimeSpan DateCalculationTimeSpan { get; set; }

        public List<string> Variables
        {
            get { return variables; }
        }

        /// <summary>Binds the value to a process variable.</summary>
        public void Add(string variable)
        {
            variables.Add(variable);
        }

        public virtual object GetValue(IData data)
        {
            if (variables.Count > 0)
            {
                return data == null ? null : data[variables[0]];
            }
            if (DefaultValue == null && CalculateDate && DateCalculationTimeSpan != null)
            {
                return DateTime.Now + DateCalculationTimeSpan.TimeSpan;
            }
            // With nothing set, a value type's default, as the components unbox it directly.
            object value = ConvertTo(DefaultValue, ValueType);
            return value == null && ValueType != null && ValueType.IsValueType ? Activator.CreateInstance(ValueType) : value;
        }

        public T GetValue<T>(IData data)
        {
            object value = ConvertTo(GetValue(data), typeof(T));
            return value == null ? default(T) : (T)value;
        }

        public string GetString(IData data)
        {
            return (string)ConvertTo(GetValue(data), typeof(string));
        }

        public virtual bool IsFilledIn()
        {
            return variables.Count > 0 || (CalculateDate && DateCalculationTimeSpan != null) || (DefaultValue != null && !(DefaultValue is string && ((string)DefaultValue).Length == 0));
        }

        /// <summary>Converts a constant (often given as text) to the declared type.</summary>
        public static object ConvertTo(object value, Type type)
        {
            if (value == null || type == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (value is string && ((string)value).Length == 0 && type != typeof(string))
            {
                return null;
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
            {
                if (!(value is string))
                {
                    return Enum.ToObject(target, value);
                }
                return Enum.IsDefined(target, value) ? Enum.Parse(target, (string)value) : Enum.Parse(target, (string)value, true);
            }
            if (target == typeof(Guid))
            {
                return new Guid(value.ToString());
            }
            if (target == typeof(TimeSpan))
            {
                return TimeSpan.Parse(value.ToString(), CultureInfo.InvariantCulture);
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
            {
                return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            TypeConverter converter = TypeDescriptor.GetConverter(target);
            if (converter.CanConvertFrom(value.GetType()))
            {
                return converter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
            }
            return value;
        }

        public override string ToString()
        {
            return variables.Count > 0 ? "[" + variables[0] + "]" : Convert.ToString(DefaultValue);
        }
    }

    /// <summary>An array made of constant items (DefaultValue) and bound process variables.</summary>
    [Serializable]
    public class ArrayBuilderDataType
    {
        private readonly List<string> variables = new List<string>();

        public ArrayBuilderDataType(Type type)
        {
            ValueType = type;
        }

        public Type ValueType { get; set; }

        public object DefaultValue { get; set; }

        /// <summary>The constant items (the same value as DefaultValue).</summary>
        public object ConstantValues
        {
            get { return DefaultValue; }
            set { DefaultValue = value; }
        }

        public List<string> Variables
        {
            get { return variables; }
        }

        public bool IsFilledIn()
        {
            return variables.Count > 0 || DefaultValue != null;
        }

        public Array GetValue(IData data)
        {
            Type itemType = ValueType ?? typeof(object);
            ArrayList items = new ArrayList();
            AddItems(items, DefaultValue, itemType);
            foreach (string name in variables)
            {
                AddItems(items, data == null ? null : data[name], itemType);
            }
            return items.ToArray(itemType);
        }

        private static void AddItems(ArrayList items, object value, Type itemType)
        {
            if (value is IEnumerable && !(value is string))
            {
                foreach (object item in (IEnumerable)value)
                {
                    items.Add(VariableOrValueDataType.ConvertTo(item, itemType));
                }
            }
            else if (value != null)
            {
                items.Add(VariableOrValueDataType.ConvertTo(value, itemType));
            }
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class VariableOrValueNotEmptyRuleAttribute : Attribute
    {
    }
}

namespace LogicBase.Core.Data.TypeEditors
{
    public class VariableTypeEditor : System.Drawing.Design.UITypeEditor
    {
    }
}
