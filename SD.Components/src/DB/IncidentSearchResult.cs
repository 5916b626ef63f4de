/*
 * Maps one incident row, from a DataRow or from the current row of a DataTableReader, onto typed
 * properties. Both sources are turned into a name-to-value function, so one private constructor
 * reads every column for either source.
 */
using System;
using System.Data;

namespace SD.Components.DB
{
    /// <summary>One incident row of a search: the columns in Fields.</summary>
    [Serializable]
    public class IncidentSearchResult
    {
        /// <summary>
        /// These are the column names the private constructor reads, in the same order; a source
        /// lacking any one of them makes the indexer throw.
        /// </summary>
        public static readonly string[] Fields =
        {
            "tracking_id", "process_id", "incident_name", "incident_description", "priority", "date_created", "close_code",
            "change_ticket_tracking_id", "problem_ticket_tracking_id"
        };

        public IncidentSearchResult()
        {
        }

        public IncidentSearchResult(DataRow row) : this(name => row[name])
        {
        }

        /// <summary>
        /// Each value is cast with "as", so a DBNull or a value of another type becomes null
        /// instead of throwing; a DBNull date gives a null DateCreated.
        /// </summary>
        private IncidentSearchResult(Func<string, object> value)
        {
            TrackingId = value("tracking_id") as string;
            ProcessId = value("process_id") as string;
            Name = value("incident_name") as string;
            Description = value("incident_description") as string;
            Priority = value("priority") as string;
            DateCreated = value("date_created") as DateTime?;
            CloseCode = value("close_code") as string;
            ChangeTicketTrackingId = value("change_ticket_tracking_id") as string;
            ProblemTicketTrackingId = value("problem_ticket_tracking_id") as string;
        }

        public string TrackingId { get; set; }
        public string ProcessId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Priority { get; set; }
        public DateTime? DateCreated { get; set; }
        public string CloseCode { get; set; }
        public string ChangeTicketTrackingId { get; set; }
        public string ProblemTicketTrackingId { get; set; }

        public static IncidentSearchResult BuildFromDataReader(DataTableReader reader)
        {
            // Reads whichever row the reader is on, so Read must already have returned true.
            return new IncidentSearchResult(name => reader[name]);
        }

        public override string ToString()
        {
            return TrackingId + " " + Name;
        }
    }
}
