using System;
using SD.DataTypesCore.Data.Incident;

namespace Brareza.ServiceDesk.Data
{
    /// <summary>A migrated incident as the desk monitors it: the earlier system's data.</summary>
    [Serializable]
    public class MigratedServiceDeskIncident : BaseMigratedIncident
    {
    }
}
