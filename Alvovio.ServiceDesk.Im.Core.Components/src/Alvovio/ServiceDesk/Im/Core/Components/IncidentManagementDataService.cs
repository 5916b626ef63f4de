using System;
using System.Collections.Generic;
using System.Data;
using Alvovio.ServiceDesk.Im.Core.DataTypes;
using LogicBase.Core.Messaging;
using LogicBase.Core.Messaging.Implementations;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    /// <summary>
    /// Incident tickets and templates (rows of the ServiceDesk tables), subtask templates, subtask assignments and service
    /// queues (messages). A subtask assignment belongs to the ticket it was created for.
    /// </summary>
    public class IncidentManagementDataService : ExchangeDataService
    {
        private const string IncidentTable = "ServiceDeskIncidentManagement";

        /// <summary>A ticket is known by its tracking (session) id: saving a ticket with a known id updates it.</summary>
        public void CreateOrUpdateIncidentTicket(IncidentTicket ticket)
        {
            ticket.CloseCode = ticket.CloseCode ?? "";
            PutObject(ticket, "tracking_id", ticket.TrackingId);
        }

        /// <summary>Tickets whose tracking id is the text or whose name or description contains it (all for empty text).</summary>
        public IncidentTicket[] SearchIncident(string text)
        {
            text = text ?? "";
            return (IncidentTicket[])Exchange.GetObjectsWhere(typeof(IncidentTicket), new OrWhereSet(
                new FieldWhereCondition("tracking_id", MessageQueryAttributeQueryType.Equals, text),
                new FieldWhereCondition("incident_name", MessageQueryAttributeQueryType.Contains, text),
                new FieldWhereCondition("incident_description", MessageQueryAttributeQueryType.Contains, text)));
        }

        /// <summary>The groupings the tickets use, each once, sorted.</summary>
        public string[] GetAllIncidentGroupings()
        {
            SimpleSelectStatement select = new SimpleSelectStatement(IncidentTable,
                new AndWhereSet(new FieldWhereCondition("incident_grouping", MessageQueryAttributeQueryType.HasValue, null)), new[] { "incident_grouping" });
            select.Distinct = true;
            List<string> groupings = new List<string>();
            foreach (DataRow row in Exchange.RunQuery(select).Tables[0].Rows)
            {
                groupings.Add((string)row[0]);
            }
            groupings.Sort(StringComparer.Ordinal);
            return groupings.ToArray();
        }

        /// <summary>A template is known by its name: saving one with a known name updates it.</summary>
        public void CreateOrUpdateIncidentTemplate(IncidentTemplate template)
        {
            PutObject(template, "template_name", template.TemplateName);
        }

        public void DeleteIncidentTemplate(string id)
        {
            if (!Exchange.DeleteObject(typeof(IncidentTemplate), id ?? ""))
            {
                throw new ArgumentException("No IncidentTemplate with id " + id + ".");
            }
        }

        public IncidentTemplate[] ListIncidentTemplates()
        {
            return (IncidentTemplate[])Exchange.GetAllObjects(typeof(IncidentTemplate));
        }

        /// <summary>A subtask template without an id gets a new one.</summary>
        public void CreateOrUpdateSubTaskTemplate(SubTaskTemplate template)
        {
            Require(template.Name, typeof(SubTaskTemplate), "Name");
            template.Id = NewIdIfEmpty(template.Id);
            Store(template, "Id", template.Id);
        }

        public void DeleteSubTaskTemplate(string id)
        {
            Delete(typeof(SubTaskTemplate), "Id", id);
        }

        public SubTaskTemplate[] GetAllSubTaskTemplates()
        {
            return All<SubTaskTemplate>();
        }

        /// <summary>Stores a new open subtask of the (saved) ticket under its task id.</summary>
        public void CreateSubtaskAssignment(IncidentTicket ticket, SubTaskAssignment assignment)
        {
            if (ticket == null || FindObject<IncidentTicket>("tracking_id", ticket.TrackingId ?? "") == null)
            {
                throw new ArgumentException("Subtasks can only be given to a saved incident ticket.");
            }
            assignment.IncidentTrackingId = ticket.TrackingId;
            assignment.Completed = false;
            assignment.CompletedBy = null;
            Store(assignment, "TaskId", assignment.TaskId);
        }

        /// <summary>Marks the ticket's open subtask completed by the user; the assignment given is updated too.</summary>
        public void CompleteSubtaskAssignment(IncidentTicket ticket, SubTaskAssignment assignment, string completedBy)
        {
            if (StoredSubtask(ticket, assignment).Completed)
            {
                throw new InvalidOperationException("Subtask " + assignment.TaskId + " is already completed.");
            }
            assignment.IncidentTrackingId = ticket.TrackingId;
            assignment.Completed = true;
            assignment.CompletedBy = completedBy;
            Store(assignment, "TaskId", assignment.TaskId);
        }

        public void RemoveSubtaskAssignment(IncidentTicket ticket, SubTaskAssignment assignment)
        {
            StoredSubtask(ticket, assignment);
            Delete(typeof(SubTaskAssignment), "TaskId", assignment.TaskId);
        }

        /// <summary>The subtask with the task id, or null.</summary>
        public SubTaskAssignment GetSubtaskAssignmentByTaskId(string taskId)
        {
            Message found = Find(typeof(SubTaskAssignment), "TaskId", taskId);
            return found == null ? null : (SubTaskAssignment)found.PayLoad;
        }

        /// <summary>A queue without an id gets a new one.</summary>
        public void CreateOrUpdateServiceQueue(ServiceQueue queue)
        {
            Require(queue.Name, typeof(ServiceQueue), "Name");
            queue.Id = NewIdIfEmpty(queue.Id);
            Store(queue, "Id", queue.Id);
        }

        public void DeleteServiceQueue(string id)
        {
            Delete(typeof(ServiceQueue), "Id", id);
        }

        public ServiceQueue[] GetAllServiceQueues()
        {
            return All<ServiceQueue>();
        }

        private SubTaskAssignment StoredSubtask(IncidentTicket ticket, SubTaskAssignment assignment)
        {
            SubTaskAssignment stored = GetSubtaskAssignmentByTaskId(assignment.TaskId);
            if (stored == null || ticket == null || stored.IncidentTrackingId != ticket.TrackingId)
            {
                throw new ArgumentException("Task " + assignment.TaskId + " is no subtask of incident " + (ticket == null ? null : ticket.TrackingId) + ".");
            }
            return stored;
        }
    }
}
