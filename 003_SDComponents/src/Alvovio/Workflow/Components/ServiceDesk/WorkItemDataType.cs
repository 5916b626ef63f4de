using System;

namespace Alvovio.Workflow.Components.ServiceDesk
{
    /// <summary>One saved version of a helpdesk work item (ticket): its number, version and comment.</summary>
    [Serializable]
    public class WorkItemDataType
    {
        public long Number { get; set; }

        public int Version { get; set; }

        public string Comment { get; set; }

        public override string ToString()
        {
            return Number + " v" + Version + ": " + Comment;
        }
    }
}
