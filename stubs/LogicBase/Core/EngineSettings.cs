// Stand-in for the workflow engine's SDK: the engine's settings (server addresses, where exchanges keep data).
using System.Collections.Generic;
using System.Configuration;

namespace LogicBase.Core
{
    /// <summary>Reads the host's appSettings; a value set here (by a test run in-process) takes precedence.</summary>
    public static class EngineSettings
    {
        private static readonly Dictionary<string, string> overrides = new Dictionary<string, string>();

        public static string Get(string name)
        {
            lock (overrides)
            {
                string value;
                if (overrides.TryGetValue(name, out value))
                {
                    return value;
                }
            }
            return ConfigurationManager.AppSettings[name];
        }

        public static void Set(string name, string value)
        {
            lock (overrides)
            {
                overrides[name] = value;
            }
        }
    }
}
