// Stand-in for the workflow engine's SDK: the component usage attribute and a namespace that the exchange components import.
using System;

namespace LogicBase.Core
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    public class ComponentUsageAttribute : Attribute
    {
        public ComponentUsageAttribute(string usage)
        {
        }
    }
}

namespace Alvovio.Workflow.Core.Exceptions { internal static class ExchangeImportMarker { } }
