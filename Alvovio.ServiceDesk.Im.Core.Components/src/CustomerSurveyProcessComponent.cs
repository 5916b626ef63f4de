/*
 * Abstract base for customer survey workflow components. Each instance owns one
 * CustomerSurveyDataService. Run copies the configured ExchangeName, which defaults to
 * "local.orm", onto that service and then calls the subclass's DoRun with it and the run data.
 * ExchangeName is persisted by key, so a saved component reloads it.
 */
using System.Text;
using LogicBase.Core.Data;
using System.ComponentModel;
using LogicBase.Core;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Configuration", "Storage", "Input", "Output")]
    [ComponentCategory("Alvovio.ServiceDesk.Customer Survey")]
    public abstract class CustomerSurveyProcessComponent : AbstractSinglePathProcessComponent
    {
        private string _exchangeName = "local.orm";
        private readonly CustomerSurveyDataService _surveyDataService = new CustomerSurveyDataService();

        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("ExchangeName", ExchangeName);
        }

        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream info)
        {
            base.ReadFromStream(info);
            ExchangeName=info.GetString("ExchangeName");
        }

        [Category("Storage")]
        public string ExchangeName
        {
            get
            {
                return _exchangeName;
            }
            set
            {
                _exchangeName = value;
            }
        }
        public override void Run(IData data)
        {
            // The name is copied on every run, so a changed ExchangeName takes effect on the next
            // run of the same instance.
            _surveyDataService.ExchangeName = ExchangeName;
            DoRun(_surveyDataService, data);
        }

        public abstract void DoRun(CustomerSurveyDataService rDataService, IData data);
    }
}
