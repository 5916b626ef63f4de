/*
 * Saves one service queue during a workflow run. The ServiceQueue input may name a variable or
 * hold a literal value. DoRun resolves it against the run's data and hands it to the incident data
 * service's create-or-update call. The input's configuration is written and read under the
 * "ServiceQueue" key, so a saved workflow reloads it.
 */
using System.Collections.Generic;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Framework;
using LogicBase.Core.Data.DataTypes;
using Alvovio.ServiceDesk.Im.Core.DataTypes;
using LogicBase.Core.Ensemble.ReportingStorageGateway;
using System.ComponentModel;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    [ComponentName("Save Service Queue")]
    public class AddServiceQueue : IncidentProcessComponent
    {
        [Category("Input")]
        [VariableType(typeof(ServiceQueue))]
        public VariableOrValueDataType ServiceQueue
        {
            get { return this._ServiceQueue; }
            set {this._ServiceQueue = value;}
        }
        private VariableOrValueDataType _ServiceQueue = new VariableOrValueDataType(typeof(ServiceQueue));



        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("ServiceQueue" ,ServiceQueue);
        }

        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream info)
        {
            base.ReadFromStream(info);
            // The key read here must match the one WriteToStream writes, and the base class reads
            // its own values first, mirroring the write order; a renamed key on either side would
            // break loading.
            ServiceQueue = info.GetValue<VariableOrValueDataType>("ServiceQueue");
        }

        public override void DoRun(IncidentManagementDataService imDataService, IData data)
        {
            ServiceQueue serviceQueue = ServiceQueue.GetValue<ServiceQueue>(data);
            
            imDataService.CreateOrUpdateServiceQueue(serviceQueue);
        }
    }
}
