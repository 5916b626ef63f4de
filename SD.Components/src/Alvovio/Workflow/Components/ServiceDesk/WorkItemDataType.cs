using System;

namespace Alvovio.Workflow.Components.ServiceDesk
{
    /// <summary>A helpdesk work item (ticket) version; the ticket-history steps give an empty array of them when they fail.</summary>
    [Serializable]
    public class WorkItemDataType
    {
    }
}
