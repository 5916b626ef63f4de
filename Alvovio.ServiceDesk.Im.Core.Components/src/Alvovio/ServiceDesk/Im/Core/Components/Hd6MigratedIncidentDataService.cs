using Alvovio.ServiceDesk.Im.Core.DataTypes;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    /// <summary>Incidents migrated from the earlier helpdesk, kept as messages known by their legacy incident id.</summary>
    public class Hd6MigratedIncidentDataService : ExchangeDataService
    {
        public void CreateOrUpdateHelpdesk6IncidentTicket(Hd6MigratedIncident incident)
        {
            Store(incident, "LegacyIncidentID", incident.LegacyIncidentID);
        }
    }
}
