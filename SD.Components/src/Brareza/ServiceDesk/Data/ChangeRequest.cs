/*
 * Maps a change request onto one row of ServiceDeskChangeManagement, whose key column is
 * ServiceDeskChangeManagement_id. Each property with a RelationalColumn attribute is stored in the
 * column it names. ChangeRequestSearchResult reads the same columns, except
 * is_available_as_template.
 */
using System;
using LogicBase.Core.Messaging.Implementations;

namespace Brareza.ServiceDesk.Data
{
    /// <summary>A change request: one row of ServiceDeskChangeManagement.</summary>
    [Serializable]
    [RelationalTable("ServiceDeskChangeManagement", "ServiceDeskChangeManagement_id")]
    public class ChangeRequest : AbstractRelationalMappingObject
    {
        [RelationalColumn("change_request_id")]
        public string ChangeRequestId { get; set; }

        [RelationalColumn("ticket_id")]
        public string TicketId { get; set; }

        [RelationalColumn("tracking_id")]
        public string TrackingId { get; set; }

        [RelationalColumn("process_id")]
        public string ProcessId { get; set; }

        [RelationalColumn("change_title")]
        public string Title { get; set; }

        [RelationalColumn("change_description")]
        public string Description { get; set; }

        /// <summary>
        /// When the row is read through ChangeRequestSearchResult, this reads as true only when the
        /// column value is the string "True".
        /// </summary>
        [RelationalColumn("change_done")]
        public bool ChangeDone { get; set; }

        [RelationalColumn("is_available_as_template")]
        public bool IsAvailableAsTemplate { get; set; }

        /// <summary>
        /// Nullable, so a change with no scheduled date holds null instead of a default DateTime;
        /// the same holds for ImplementationEndDate.
        /// </summary>
        [RelationalColumn("scheduled_date")]
        public DateTime? ScheduledDate { get; set; }

        [RelationalColumn("implementation_end_date")]
        public DateTime? ImplementationEndDate { get; set; }

        [RelationalColumn("task_idof_implementation_action")]
        public string TaskIdOfImplementationAction { get; set; }

        /// <summary>
        /// For example, tracking id "C12" and title "Patch" give "C12 Patch".
        /// </summary>
        public override string ToString()
        {
            return TrackingId + " " + Title;
        }
    }
}
