// Stand-in for the workflow engine's SDK: component storage streams, validation and the enums the components use.
using System;
using System.Collections;
using System.Collections.Generic;

namespace LogicBase.Framework
{
    public interface IStorable
    {
        void WriteToStream(ObjectWriteStream stream);
        void ReadFromStream(ObjectReadStream stream);
    }

    public interface IValid
    {
    }

    public interface IValidWithNofication
    {
    }

    /// <summary>The named values a component saves.</summary>
    public class ObjectWriteStream
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void AddValue(string name, object value)
        {
            Values[name] = value;
        }
    }

    /// <summary>Reads back what an ObjectWriteStream saved.</summary>
    public class ObjectReadStream
    {
        private readonly Dictionary<string, object> values;

        public ObjectReadStream(ObjectWriteStream written)
        {
            values = new Dictionary<string, object>(written.Values);
        }

        public bool ContainsValue(string name)
        {
            return values.ContainsKey(name);
        }

        public object GetValue(string name, Type type)
        {
            object value;
            return values.TryGetValue(name, out value) ? value : null;
        }

        public object GetValue(string name)
        {
            return GetValue(name, typeof(object));
        }

        public T GetValue<T>(string name)
        {
            object value = GetValue(name, typeof(T));
            return value == null ? default(T) : (T)value;
        }

        public T GetValue<T>(string name, T defaultValue)
        {
            return ContainsValue(name) ? GetValue<T>(name) : defaultValue;
        }

        public bool GetBoolean(string name)
        {
            return GetValue<bool>(name);
        }

        public int GetInt32(string name)
        {
            return GetValue<int>(name);
        }

        public string GetString(string name)
        {
            object value = GetValue(name, typeof(string));
            return value == null ? null : value.ToString();
        }
    }

    public class InvalidReason
    {
        public InvalidReason(object component, string message, params string[] properties)
            : this(component, message, BreakLevel.Default, properties)
        {
        }

        public InvalidReason(object component, string message, BreakLevel level, params string[] properties)
        {
            Message = message;
        }

        public string Message { get; private set; }

        public override string ToString()
        {
            return Message;
        }
    }

    public class InvalidReasonsList
    {
        private readonly List<InvalidReason> reasons = new List<InvalidReason>();

        public void Add(InvalidReason reason)
        {
            reasons.Add(reason);
        }

        public void Add(object component, string message, params string[] properties)
        {
            reasons.Add(new InvalidReason(component, message, properties));
        }

        public void AddRange(IEnumerable<InvalidReason> items)
        {
            if (items != null)
            {
                reasons.AddRange(items);
            }
        }

        public InvalidReason[] GetInvalidReasons()
        {
            return reasons.ToArray();
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class StringNotEmptyRuleAttribute : Attribute
    {
        public StringNotEmptyRuleAttribute()
        {
        }

        public StringNotEmptyRuleAttribute(string message)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CustomToStringAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEqualsAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IncludeInToStringAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IncludeInEqualsAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class LogTraceExtensionAttribute : Attribute
    {
    }

    /// <summary>How a web parameter is supplied; every name the components use, each its own value.</summary>
    public enum WebParamUsageType
    {
        AcceptEmpty,
        AlwaysSend,
        AlwaysUseDefault,
        AssignNullIfEmpty,
        AssignValueToVariable,
        ByReference,
        CONSTANT,
        CanBeEmpty,
        ConsumeFromInput,
        ContainsValue,
        Custom,
        Data,
        Default,
        DefaultSetting,
        DefaultValue,
        Delegate,
        DontUse,
        Empty,
        EmptyValue,
        Enabled,
        EnterVariableOrValue,
        Exclude,
        FilledIn,
        FixedValue,
        FromProcess,
        FromVariable,
        HardCoded,
        Hardcoded,
        HasValue,
        IGNORE,
        Ignorable,
        Ignore,
        IgnoreAndDefault,
        IgnoreAndEmpty,
        IgnoreNull,
        IgnoreParam,
        IgnoreValue,
        IgnoreWebParam,
        Ignored,
        IgnoredParam,
        In,
        Input,
        InputIsRequired,
        IsNull,
        IsOutput,
        MANDATORY,
        Mandatory,
        Method,
        MustFillIn,
        MustSetForWS,
        MustSupply,
        Never,
        NeverSend,
        Nillable,
        None,
        Normal,
        NotConnected,
        NotSupplied,
        NotUsed,
        NullableParam,
        OPTIONAL,
        Omit,
        Optional,
        OptionalParam,
        OptionalUseDefault,
        Parameter,
        ProcessAttribute,
        ProcessAttributeAllowEmpty,
        Required,
        RequiredNonEmpty,
        RequiredParam,
        SINGLE,
        Selected,
        ServiceDefinition,
        Skip,
        Static,
        Undefined,
        UsageIsIgnore,
        UsageIsNotIgnoreAndMandatory,
        UsageIsNotIgnoreAndOptional,
        UseEmptieOrZero,
        UseFixedValue,
        UseIfFilledIn,
        UseNull,
        UseValue,
        UseVariable,
        VARIABLE,
        Value,
        ValueIsExpression,
        Variable,
        VariableOnly,
        VariableOrNull,
        WebParamWithInput,
        WebParamWithNull,
        ignore,
        mandatory,
        send,
    }

    /// <summary>How far a validation reason stops the flow; every name the components use, each its own value.</summary>
    public enum BreakLevel
    {
        Abort,
        Any,
        Break,
        BreakAtInputStorage,
        BreakAtStart,
        BreakComponentInvalid,
        BreakEditor,
        BreakFlow,
        BreakNever,
        BreakPreventsFurtherValidationAndProcessing,
        BreakPreventsFurtherValidationButNotProcessing,
        BreakRunDueToMissingInput,
        BreakSingle,
        CanRunNotOptional,
        CannotContinue,
        CannotRun,
        CannotRunEver,
        CantRun,
        ComponentSet,
        Continue,
        Default,
        Design,
        DontBreakRun,
        EditorWarning,
        Error,
        Error1,
        Execution,
        Fatal,
        High,
        IgnoreableMessage,
        Info,
        Information,
        InvalidateOut,
        Level0,
        Level1,
        LevelLowest,
        Low,
        Major,
        Marked,
        Max,
        Medium,
        Min,
        Minor,
        MissingData,
        Moderate,
        MustFix,
        Mustfix,
        NoBreak,
        NoError,
        NoRun,
        None,
        Normal,
        NotABreak,
        NotAnError,
        NotApplicable,
        NotConnected,
        Possible,
        PossibleProblem,
        Prevent,
        ProcessNextPath,
        Run,
        Save,
        SavingAndNoRun,
        Setup,
        ShowStopper,
        Stop,
        StopRun,
        ThisObject,
        Undefined,
        Valid,
        ValidationError,
        Warning,
    }
}
