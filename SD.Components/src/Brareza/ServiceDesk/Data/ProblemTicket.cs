/*
 * Maps a problem ticket onto one row of ServiceDeskProblemManagement, keyed by
 * ServiceDeskProblemManagement_id. It is linked to a change through the change's tracking id in
 * change_ticket_tracking_id.
 */
using System;
using LogicBase.Core.Messaging.Implementations;

namespace Brareza.ServiceDesk.Data
{
    /// <summary>A problem ticket: one row of ServiceDeskProblemManagement (attribute queries may use the column names).</summary>
    [Serializable]
    [RelationalTable("ServiceDeskProblemManagement", "ServiceDeskProblemManagement_id")]
    public class ProblemTicket : AbstractRelationalMappingObject
    {
        /// <summary>
        /// Sets CreateDate to the local time at which the object is built, so a new ticket needs no
        /// date set by hand.
        /// </summary>
        public ProblemTicket()
        {
            CreateDate = DateTime.Now;
        }

        [RelationalColumn("tracking_id")]
        public string TrackingId { get; set; }
        [RelationalColumn("process_id")]
        public string ProcessId { get; set; }
        [RelationalColumn("title")]
        public string Title { get; set; }
        [RelationalColumn("description")]
        public string Description { get; set; }
        /// <summary>
        /// Not nullable, so it always holds a date; the default is the one the constructor sets.
        /// </summary>
        [RelationalColumn("date_created")]
        public DateTime CreateDate { get; set; }
        [RelationalColumn("resolved")]
        public bool Resolved { get; set; }
        [RelationalColumn("change_ticket_tracking_id")]
        public string ChangeTicketTrackingId { get; set; }
        [RelationalColumn("task_id")]
        public string TaskId { get; set; }

        /// <summary>
        /// Uses the same "tracking id, space, title" form as ChangeRequest.
        /// </summary>
        public override string ToString()
        {
            return TrackingId + " " + Title;
        }
    }
}
