using System.ComponentModel;
using LogicBase.Core;
using LogicBase.Core.Data;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    /// <summary>A step working on incidents migrated from the earlier helpdesk through a Hd6MigratedIncidentDataService on the exchange ExchangeName.</summary>
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Configuration", "Storage", "Input", "Output")]
    [ComponentCategory("Alvovio.ServiceDesk.HD6 Migration")]
    public abstract class Hd6MigrationProcessComponent : AbstractSinglePathProcessComponent
    {
        private string _exchangeName = "local.orm";
        private readonly Hd6MigratedIncidentDataService _migrationDataService = new Hd6MigratedIncidentDataService();

        [Category("Storage")]
        public string ExchangeName
        {
            get { return _exchangeName; }
            set { _exchangeName = value; }
        }

        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("ExchangeName", ExchangeName);
        }

        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream info)
        {
            base.ReadFromStream(info);
            ExchangeName = info.GetString("ExchangeName");
        }

        public override void Run(IData data)
        {
            _migrationDataService.ExchangeName = ExchangeName;
            DoRun(_migrationDataService, data);
        }

        public abstract void DoRun(Hd6MigratedIncidentDataService migrationDataService, IData data);
    }
}
