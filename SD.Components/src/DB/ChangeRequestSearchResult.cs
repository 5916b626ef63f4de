/*
 * Holds one change row from a query, built either from a DataRow or from a DataTableReader. Both
 * routes go through the private constructor, which takes a function from column name to value, so
 * the conversion of each column is written only once. Fields lists the columns that constructor
 * reads.
 */
using System;
using System.Data;

namespace SD.Components.DB
{
    /// <summary>One change row of a search: the columns in Fields.</summary>
    [Serializable]
    public class ChangeRequestSearchResult
    {
        /// <summary>
        /// Each name here must be a column the private constructor reads, because reading a column
        /// absent from the result fails.
        /// </summary>
        public static readonly string[] Fields =
        {
            "change_request_id", "ticket_id", "tracking_id", "process_id", "change_title", "change_description", "change_done",
            "scheduled_date", "implementation_end_date", "task_idof_implementation_action"
        };

        /// <summary>
        /// Leaves every property at its default: null, or false for ChangeDone.
        /// </summary>
        public ChangeRequestSearchResult()
        {
        }

        /// <summary>
        /// The lambda captures the row, so each column is read from it by name.
        /// </summary>
        public ChangeRequestSearchResult(DataRow row) : this(name => row[name])
        {
        }

        /// <summary>
        /// The "as" casts turn DBNull, or a value of another type, into null instead of throwing.
        /// </summary>
        private ChangeRequestSearchResult(Func<string, object> value)
        {
            ChangeRequestId = value("change_request_id") as string;
            TicketId = value("ticket_id") as string;
            TrackingId = value("tracking_id") as string;
            ProcessId = value("process_id") as string;
            Title = value("change_title") as string;
            Description = value("change_description") as string;
            // True only when the value is exactly the string "True"; null, DBNull, or any other
            // value gives false.
            ChangeDone = bool.TrueString.Equals(value("change_done"));
            // A DBNull date gives null.
            ScheduledDate = value("scheduled_date") as DateTime?;
            ImplementationEndDate = value("implementation_end_date") as DateTime?;
            TaskIdOfImplementationAction = value("task_idof_implementation_action") as string;
        }

        public string ChangeRequestId { get; set; }
        public string TicketId { get; set; }
        public string TrackingId { get; set; }
        public string ProcessId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool ChangeDone { get; set; }
        public DateTime? ScheduledDate { get; set; }
        public DateTime? ImplementationEndDate { get; set; }
        public string TaskIdOfImplementationAction { get; set; }

        /// <summary>
        /// Reads the row the reader is on at the time of the call.
        /// </summary>
        public static ChangeRequestSearchResult BuildFromDataReader(DataTableReader reader)
        {
            return new ChangeRequestSearchResult(name => reader[name]);
        }

        public override string ToString()
        {
            return TrackingId + " " + Title;
        }
    }
}
