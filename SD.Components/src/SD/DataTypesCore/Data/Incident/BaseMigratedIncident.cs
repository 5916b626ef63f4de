using System;

namespace SD.DataTypesCore.Data.Incident
{
    /// <summary>An incident brought over from the earlier helpdesk, as that system held it.</summary>
    [Serializable]
    public class BaseMigratedIncident
    {
        public string LegacyIncidentID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Priority { get; set; }
        public string Status { get; set; }
        public string ContactEmail { get; set; }
        public DateTime DateCreated { get; set; }

        public override string ToString()
        {
            return LegacyIncidentID + " " + Title + " (" + Status + ")";
        }
    }
}
