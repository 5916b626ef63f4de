using System;

namespace Alvovio.ServiceDesk.Im.Core.DataTypes
{
    /// <summary>An incident brought over from the earlier helpdesk (HD6), known by its legacy incident id.</summary>
    [Serializable]
    public class Hd6MigratedIncident : SD.DataTypesCore.Data.Incident.BaseMigratedIncident
    {
    }
}
