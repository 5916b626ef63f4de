// Stand-in for the workflow engine's SDK: component catalogue attributes and the component log.
using System;

namespace LogicBase.Core
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ComponentCategoryAttribute : Attribute
    {
        public ComponentCategoryAttribute(string category)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ComponentNameAttribute : Attribute
    {
        public ComponentNameAttribute(string name)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BrarezaPublisherAttribute : Attribute
    {
    }

    /// <summary>A named log writing to standard error; debug lines only when debug logging is on.</summary>
    public class Log
    {
        private readonly string name;

        public Log(string name)
        {
            this.name = name;
        }

        public bool IsDebugEnabled
        {
            get { return AbstractProcessComponent.DebugLogging; }
        }

        public void LogDebug(object source, string message)
        {
            if (IsDebugEnabled)
            {
                Console.Error.WriteLine("DEBUG " + name + ": " + message);
            }
        }

        public void LogWarn(object source, string message)
        {
            Console.Error.WriteLine("WARN " + name + ": " + message);
        }

        public void LogError(object source, string message)
        {
            Console.Error.WriteLine("ERROR " + name + ": " + message);
        }

        public void LogError(object source, Exception error)
        {
            LogError(source, error.Message);
        }

        public void LogError(object source, Exception error, string message)
        {
            LogError(source, message + ": " + error.Message);
        }
    }
}

namespace LogicBase.Core.Licensing.New.Attributes
{
    public enum ServicesDefinition
    {
        ServiceDesk
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceContextAttribute : Attribute
    {
        public ServiceContextAttribute(string service)
        {
        }

        public ServiceContextAttribute(ServicesDefinition service)
        {
        }
    }
}
