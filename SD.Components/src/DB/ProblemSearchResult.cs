/*
 * Maps one problem row, from a DataRow or a DataTableReader's current row, onto typed properties
 * through one private constructor that reads each column by name. Text and date columns use "as",
 * so a DBNull becomes null.
 */
using System;
using System.Data;

namespace SD.Components.DB
{
    /// <summary>One problem row of a search: the columns in Fields.</summary>
    [Serializable]
    public class ProblemSearchResult
    {
        public static readonly string[] Fields =
        {
            "tracking_id", "process_id", "title", "description", "date_created", "resolved", "change_ticket_tracking_id", "task_id"
        };

        public ProblemSearchResult()
        {
        }

        public ProblemSearchResult(DataRow row) : this(name => row[name])
        {
        }

        private ProblemSearchResult(Func<string, object> value)
        {
            TrackingId = value("tracking_id") as string;
            ProcessId = value("process_id") as string;
            Title = value("title") as string;
            Description = value("description") as string;
            DateCreated = value("date_created") as DateTime?;
            // Resolved is true only when the value prints as exactly "True". A bool true passes,
            // while DBNull (printed as ""), the string "true" or the number 1 all give false.
            Resolved = Convert.ToString(value("resolved")) == bool.TrueString;
            ChangeTicketTrackingId = value("change_ticket_tracking_id") as string;
            TaskId = value("task_id") as string;
        }

        public string TrackingId { get; set; }
        public string ProcessId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public DateTime? DateCreated { get; set; }
        public bool Resolved { get; set; }
        public string ChangeTicketTrackingId { get; set; }
        public string TaskId { get; set; }

        public static ProblemSearchResult BuildFromDataReader(DataTableReader reader)
        {
            return new ProblemSearchResult(name => reader[name]);
        }

        public override string ToString()
        {
            // Example: TrackingId "P7", Title "Disk full" and Resolved true give "P7 Disk full
            // (resolved)".
            return TrackingId + " " + Title + (Resolved ? " (resolved)" : "");
        }
    }
}
