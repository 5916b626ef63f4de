// Stand-in for the workflow engine's SDK: the running project (its setup properties, from the host's settings) and per-thread shared data.
using System;
using System.Collections.Generic;

namespace LogicBase.Core
{
    /// <summary>Values a step shares with later steps on the same thread (e.g. a connection or transaction under a prefixed key).</summary>
    public class ThreadDataHolder
    {
        [ThreadStatic]
        private static ThreadDataHolder instance;

        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static ThreadDataHolder GetInstance()
        {
            return instance ?? (instance = new ThreadDataHolder());
        }

        public object this[string key]
        {
            get
            {
                object value;
                return key != null && values.TryGetValue(key, out value) ? value : null;
            }
            set { values[key] = value; }
        }
    }

    public class CurrentProjectHolder
    {
        private static readonly CurrentProjectHolder instance = new CurrentProjectHolder();
        private readonly AbstractOrchestrationProject project = new EngineProject();

        public static CurrentProjectHolder GetInstance()
        {
            return instance;
        }

        public AbstractOrchestrationProject Project
        {
            get { return project; }
        }

        /// <summary>The value a process variable named PROPERTY_PREFIX + property name reads, or null.</summary>
        internal static object GetPropertyVariable(string name)
        {
            string prefix = LogicBase.Components.Default.Security.Constants.PROPERTY_PREFIX;
            if (name == null || !name.StartsWith(prefix, StringComparison.Ordinal))
            {
                return null;
            }
            Property property = instance.project.ProjectSetupData.FindProperty(name.Substring(prefix.Length));
            return property == null ? null : property.Value;
        }

        private class EngineProject : AbstractOrchestrationProject
        {
        }
    }

    public abstract class AbstractOrchestrationProject
    {
        private readonly ProjectSetupData setupData = new ProjectSetupData();

        public ProjectSetupData ProjectSetupData
        {
            get { return setupData; }
        }
    }

    /// <summary>The project's setup properties: those added, else the host setting named PROPERTY_PREFIX + name.</summary>
    public class ProjectSetupData
    {
        private readonly Dictionary<string, Property> properties = new Dictionary<string, Property>();

        public string Name
        {
            get { return EngineSettings.Get("ProjectName"); }
        }

        public Property FindProperty(string name)
        {
            lock (properties)
            {
                Property property;
                if (properties.TryGetValue(name, out property))
                {
                    return property;
                }
            }
            string value = EngineSettings.Get(LogicBase.Components.Default.Security.Constants.PROPERTY_PREFIX + name);
            return value == null ? null : new Property(name, value);
        }

        public void AddProperty(Property property)
        {
            lock (properties)
            {
                properties[property.Name] = property;
            }
        }
    }

    public class Property
    {
        public Property(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; set; }
    }
}

namespace LogicBase.Components.Default.Security
{
    public static class Constants
    {
        /// <summary>Variables named with this prefix read the project's setup property of the rest of the name.</summary>
        public const string PROPERTY_PREFIX = "ProjectProperties.";
        public const string CONNECTION_PREFIX = "Connection:";
        public const string TRANSACTION_PREFIX = "Transaction:";
    }
}
