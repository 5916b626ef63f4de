/*
 * Maps an incident onto one row of ServiceDeskIncidentManagement, keyed by
 * ServiceDeskIncidentManagement_id. IncidentTicket derives from it. IncidentManagementDataService
 * finds tickets by tracking_id, searches incident_name and incident_description, and lists the
 * distinct incident_grouping values. The incident points to problem and change tickets through
 * their tracking ids.
 */
using System;
using LogicBase.Core.Messaging.Implementations;

namespace Brareza.ServiceDesk.Data
{
    /// <summary>
    /// An incident: one row of ServiceDeskIncidentManagement. Attribute queries may use the column names or these property
    /// names (Source, CreateDate). A submitter e-mail becomes the incident's "Submitter" contact (see ServiceDeskSchema.sql).
    /// </summary>
    [Serializable]
    [RelationalTable("ServiceDeskIncidentManagement", "ServiceDeskIncidentManagement_id")]
    public class ServiceDeskIncident : SD.DataTypesCore.Data.Incident.BaseServiceDeskIncident
    {
        /// <summary>
        /// A new incident gets the local time at which the object is built as its creation date.
        /// </summary>
        public ServiceDeskIncident()
        {
            CreateDate = DateTime.Now;
        }

        /// <summary>
        /// The key by which IncidentManagementDataService finds and replaces a stored ticket;
        /// IncidentTicket.SessionId reads and writes this same value.
        /// </summary>
        [RelationalColumn("tracking_id")]
        public string TrackingId { get; set; }

        [RelationalColumn("process_id")]
        public string ProcessId { get; set; }

        [RelationalColumn("incident_name")]
        public string Name { get; set; }

        [RelationalColumn("incident_description")]
        public string Description { get; set; }

        /// <summary>
        /// GetAllIncidentGroupings returns each non-empty value of this column once, in ordinal
        /// order.
        /// </summary>
        [RelationalColumn("incident_grouping")]
        public string Grouping { get; set; }

        [RelationalColumn("priority")]
        public string Priority { get; set; }

        [RelationalColumn("source")]
        public string Source { get; set; }

        [RelationalColumn("submitter_email")]
        public string SubmitterEmail { get; set; }

        [RelationalColumn("date_created")]
        public DateTime CreateDate { get; set; }

        [RelationalColumn("follow_the_sun")]
        public bool FollowTheSun { get; set; }

        /// <summary>Empty while the incident is open.</summary>
        [RelationalColumn("close_code")]
        public override string CloseCode { get; set; }

        [RelationalColumn("task_id")]
        public string TaskId { get; set; }

        [RelationalColumn("change_ticket_tracking_id")]
        public string ChangeTicketTrackingId { get; set; }

        [RelationalColumn("problem_ticket_tracking_id")]
        public string ProblemTicketTrackingId { get; set; }

        /// <summary>
        /// The closed part appears only when CloseCode is not empty, so "T1 Printer down" becomes
        /// "T1 Printer down (closed: Fixed)" once CloseCode is "Fixed".
        /// </summary>
        public override string ToString()
        {
            return TrackingId + " " + Name + (string.IsNullOrEmpty(CloseCode) ? "" : " (closed: " + CloseCode + ")");
        }
    }
}
