/*
 * A process step that owns one data service of type TService, created together with the step, and
 * points that service at the configured exchange before each run. The subclass does its work in
 * DoRun with that service and the step's data. The exchange name is written to and read back from
 * the step's stream along with the base values, and it starts as "local.orm".
 */
using System.ComponentModel;
using LogicBase.Core;
using LogicBase.Core.Data;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    /// <summary>A step working through a data service of type TService on the exchange ExchangeName.</summary>
    public abstract class ExchangeProcessComponent<TService> : AbstractSinglePathProcessComponent where TService : ExchangeDataService, new()
    {
        /// <summary>
        /// Used until the property is set or a stream is read that holds another name.
        /// </summary>
        private string _exchangeName = "local.orm";
        /// <summary>
        /// There is one service per step, and every run reuses it.
        /// </summary>
        private readonly TService _dataService = new TService();

        [Category("Storage")]
        public string ExchangeName
        {
            get { return _exchangeName; }
            set { _exchangeName = value; }
        }

        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream info)
        {
            base.WriteToStream(info);
            // The key "ExchangeName" must stay the same as the one ReadFromStream asks for, or a
            // saved name is lost on reload.
            info.AddValue("ExchangeName", ExchangeName);
        }

        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream info)
        {
            base.ReadFromStream(info);
            // Reads in the same pattern as WriteToStream: the base values first, then this key.
            ExchangeName = info.GetString("ExchangeName");
        }

        public override void Run(IData data)
        {
            // Set on every run, so a changed ExchangeName takes effect on the next run without
            // building a new service.
            _dataService.ExchangeName = ExchangeName;
            DoRun(_dataService, data);
        }

        public abstract void DoRun(TService dataService, IData data);
    }
}
