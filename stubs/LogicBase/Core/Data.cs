// Stand-in for the workflow engine's SDK: process data (IData), data definitions and data handlers.
using System;
using System.Collections.Generic;

namespace LogicBase.Core.Data
{
    public interface IData
    {
        object this[string name] { get; set; }
        bool ContainsKey(string name);
        IEnumerable<string> Keys { get; }
    }

    /// <summary>The engine's process data: a plain dictionary of variables.</summary>
    public class DataHolder : IData
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly List<string> order = new List<string>();

        public object this[string name]
        {
            get
            {
                object value;
                return name != null && values.TryGetValue(name, out value) ? value : CurrentProjectHolder.GetPropertyVariable(name);
            }
            set
            {
                if (!values.ContainsKey(name))
                {
                    order.Add(name);
                }
                values[name] = value;
            }
        }

        public bool ContainsKey(string name)
        {
            return values.ContainsKey(name);
        }

        public IEnumerable<string> Keys
        {
            get { return order.ToArray(); }
        }
    }

    public class DataDefinition
    {
        public DataDefinition(string name, Type type, bool isArray, bool canBeNull)
        {
            Name = name;
        }

        public DataDefinition(string name, Type type, bool isArray) : this(name, type, isArray, false)
        {
        }

        public DataDefinition(string name, Type type) : this(name, type, false, false)
        {
        }

        public string Name { get; set; }
    }

    public interface IDataHandler
    {
    }

    public interface IMultipleValueDataHandler
    {
    }

    public interface ISingleValueDataHandler
    {
    }

    public abstract class AbstractDataHandler : IDataHandler
    {
        public abstract Type DataType { get; }

        public virtual object CreateNew(bool array)
        {
            return array ? (object)Array.CreateInstance(DataType, 0) : Activator.CreateInstance(DataType);
        }

        protected virtual bool CanConvertFrom(Type type)
        {
            return DataType.IsAssignableFrom(type);
        }
    }

    public abstract class AbstractSimpleDataHandler : AbstractDataHandler
    {
        public abstract Type[] ConvertFromTypes();

        public abstract object Convert(object value);
    }
}
