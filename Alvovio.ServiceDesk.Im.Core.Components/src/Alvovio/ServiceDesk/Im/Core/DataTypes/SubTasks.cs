using System;
using System.Xml.Serialization;
using LogicBase.Core.Ensemble.WorkflowTasks;

namespace Alvovio.ServiceDesk.Im.Core.DataTypes
{
    /// <summary>A subtask that can be given to incidents: what to do and who (which kind of assignee) does it.</summary>
    [Serializable]
    [XmlType("ImCoreSubTaskTemplate"), XmlRoot("SubTaskTemplate")]
    public class SubTaskTemplate : SD.DataTypesCore.Data.Incident.SubTaskTemplate
    {
        public string Id { get; set; }
        public PermissionType AssigneeType { get; set; }
    }

    /// <summary>A subtask of one incident, worked as a portal task with the same id.</summary>
    [Serializable]
    public class SubTaskAssignment
    {
        public string TaskId { get; set; }
        /// <summary>The incident the subtask belongs to (set when it is created).</summary>
        public string IncidentTrackingId { get; set; }
        public string TaskTitle { get; set; }
        public string TaskDescription { get; set; }
        public string Assignee { get; set; }
        public PermissionType AssigneeType { get; set; }
        public TaskPriority Priority { get; set; }
        public string LastComments { get; set; }
        public bool Completed { get; set; }
        public string CompletedBy { get; set; }

        public override string ToString()
        {
            return TaskTitle + " (" + Assignee + (Completed ? ", completed by " + CompletedBy : "") + ")";
        }
    }
}
