// Stand-in for the workflow engine's SDK: the component base classes the engine creates and runs.
using System;
using LogicBase.Core.Data;
using LogicBase.Framework;

namespace LogicBase.Core
{
    public interface IOrchestrationComponent
    {
    }

    public interface ISinglePathComponent
    {
    }

    public interface IMultiPathComponent
    {
    }

    public interface ISinglePathDataAdded
    {
        DataDefinition[] GetAddedData();
    }

    public interface IMultiPathDataAdded
    {
        DataDefinition[] GetAddedData(string path);
    }

    /// <summary>What every component shares: saving, validation and logging.</summary>
    public abstract class AbstractProcessComponent : IStorable, IValid, IOrchestrationComponent
    {
        /// <summary>On when the environment variable WORKFLOW_DEBUG is 1; debug lines are written only then.</summary>
        public static bool DebugLogging = Environment.GetEnvironmentVariable("WORKFLOW_DEBUG") == "1";

        protected readonly Log log;

        protected AbstractProcessComponent()
        {
            log = new Log(GetType().Name);
        }

        public virtual void WriteToStream(ObjectWriteStream stream)
        {
        }

        public virtual void ReadFromStream(ObjectReadStream stream)
        {
        }

        protected virtual InvalidReason[] RunValidation()
        {
            return new InvalidReason[0];
        }

        public InvalidReason[] GetInvalidReasons()
        {
            return RunValidation() ?? new InvalidReason[0];
        }

        public bool IsValid(bool notify)
        {
            return GetInvalidReasons().Length == 0;
        }

        public bool IsValid()
        {
            return IsValid(true);
        }

        public bool IsDebugEnabled
        {
            get { return DebugLogging; }
        }

        public bool IsInfoEnabled
        {
            get { return DebugLogging; }
        }

        public bool IsErrorEnabled
        {
            get { return true; }
        }

        public void LogDebug(IData data, string message)
        {
            if (DebugLogging)
            {
                Console.Error.WriteLine("DEBUG " + GetType().Name + ": " + message);
            }
        }

        public void LogInfo(IData data, string message)
        {
            LogDebug(data, message);
        }

        public void LogError(IData data, string message)
        {
            Console.Error.WriteLine("ERROR " + GetType().Name + ": " + message);
        }

        public void LogError(IData data, Exception error)
        {
            LogError(data, error.Message);
        }
    }

    public abstract class AbstractSinglePathProcessComponent : AbstractProcessComponent, ISinglePathComponent
    {
        public abstract void Run(IData data);
    }

    /// <summary>A component that returns the name of the path it took.</summary>
    public abstract class AbstractMultiPathProcessComponent : AbstractProcessComponent, IMultiPathComponent
    {
        public abstract string Run(IData data);

        public abstract string[] GetConnectionPaths();
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class VariableTypeAttribute : Attribute
    {
        public VariableTypeAttribute(Type type) : this(type, false, false)
        {
        }

        public VariableTypeAttribute(Type type, bool isArray) : this(type, isArray, false)
        {
        }

        public VariableTypeAttribute(Type type, bool isArray = false, bool isOutput = false, bool allowValue = true)
        {
            Type = type;
        }

        /// <summary>The type is the value of the component's property of that name.</summary>
        public VariableTypeAttribute(string typeProperty, bool isArray, bool isOutput = false)
        {
        }

        public Type Type { get; private set; }
        public bool New { get; set; }
    }
}

namespace LogicBase.Core.PropertySheets
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class PropertyPageJoinAttribute : Attribute
    {
        public PropertyPageJoinAttribute(string page, params string[] categories)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PropertyPageOrderAttribute : Attribute
    {
        public PropertyPageOrderAttribute(params string[] pages)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyEditorAttribute : Attribute
    {
        public PropertyEditorAttribute(Type editor, params object[] arguments)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyIndexAttribute : Attribute
    {
        public PropertyIndexAttribute(int index)
        {
        }
    }
}

namespace LogicBase.Core.Utilities.PropertySheets
{
    public class RadioButtonGroup
    {
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class HideIfValueIsAttribute : Attribute
    {
        public HideIfValueIsAttribute(string property, object value)
        {
        }
    }
}

namespace LogicBase.Core.Utilities.DynamicType
{
    [AttributeUsage(AttributeTargets.Class)]
    public class VirtuosoComponentDescriptionAttribute : Attribute
    {
    }
}
