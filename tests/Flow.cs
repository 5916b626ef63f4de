using System.IO;
using LogicBase.Core.Data;
using WorkflowHost;
using Xunit;

// The engine's settings and the servers' ports are process-wide, so test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Enterprise.Tests
{
    /// <summary>Runs a workflow text through the host's loader, as the program does.</summary>
    public static class Flow
    {
        public static Workflow Run(string xml)
        {
            Workflow workflow = WorkflowLoader.LoadXml(xml);
            workflow.Run(TextWriter.Null);
            return workflow;
        }

        /// <summary>Runs one step given by its component type and set lines; returns the path taken (null if single-path).</summary>
        public static string Step(IData data, string component, string sets)
        {
            Workflow workflow = WorkflowLoader.LoadXml("<workflow><step component=\"" + component + "\">" + sets + "</step></workflow>");
            foreach (string name in data.Keys)
            {
                workflow.Data[name] = data[name];
            }
            string path = workflow.Run(TextWriter.Null)[0];
            foreach (string name in workflow.Data.Keys)
            {
                data[name] = workflow.Data[name];
            }
            return path;
        }
    }
}
