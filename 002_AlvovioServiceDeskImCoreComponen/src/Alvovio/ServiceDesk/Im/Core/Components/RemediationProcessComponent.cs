using System.ComponentModel;
using LogicBase.Core;
using LogicBase.Core.Data;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    /// <summary>A step working on remediation requests through a RemediationDataService on the exchange ExchangeName.</summary>
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Configuration", "Storage", "Input", "Output")]
    [ComponentCategory("Alvovio.ServiceDesk.Remediation")]
    public abstract class RemediationProcessComponent : AbstractSinglePathProcessComponent
    {
        private string _exchangeName = "local.orm";
        private readonly RemediationDataService _remediationDataService = new RemediationDataService();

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
            _remediationDataService.ExchangeName = ExchangeName;
            DoRun(_remediationDataService, data);
        }

        public abstract void DoRun(RemediationDataService rDataService, IData data);
    }
}
