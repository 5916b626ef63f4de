using System;
using SD.DataTypesCore.Data.Incident;

namespace Brareza.ServiceDesk.Data
{
    /// <summary>A migrated incident as the desk monitors it: the earlier system's data and the desk's tracking id once migrated.</summary>
    [Serializable]
    public class MigratedServiceDeskIncident : BaseMigratedIncident
    {
        public string TrackingId { get; set; }

        public override string ToString()
        {
            return base.ToString() + (string.IsNullOrEmpty(TrackingId) ? "" : " as " + TrackingId);
        }
    }
}
