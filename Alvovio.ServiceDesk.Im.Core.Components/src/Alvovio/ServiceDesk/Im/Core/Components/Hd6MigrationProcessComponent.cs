using LogicBase.Core;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    /// <summary>A step working on incidents migrated from the earlier helpdesk through a Hd6MigratedIncidentDataService on the exchange ExchangeName.</summary>
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Configuration", "Storage", "Input", "Output")]
    [ComponentCategory("Alvovio.ServiceDesk.HD6 Migration")]
    public abstract class Hd6MigrationProcessComponent : ExchangeProcessComponent<Hd6MigratedIncidentDataService>
    {
    }
}
