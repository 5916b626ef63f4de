/*
 * Fetches every service queue from the incident data service and stores the result in the run data
 * under the variable named by AllServiceQueues, which defaults to "AllServiceQueues". GetAddedData
 * adds that variable, typed ServiceQueue, to the base class's declarations so later steps can use
 * it. The variable name is persisted under its own key.
 */
using System.Collections.Generic;
using System.Text;
using LogicBase.Core;
using Alvovio.ServiceDesk.Im.Core.DataTypes;
using LogicBase.Core.Data;
using LogicBase.Components.Ensemble.WorkFlowTasks;
using LogicBase.Core.Ensemble.WorkflowTasks;
using LogicBase.Framework;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.PropertySheets;
using System.ComponentModel;
using LogicBase.Core.Ensemble.ReportingStorageGateway;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    [ComponentName("Get All Service Queues")]
    public class GetAllServiceQueues : IncidentProcessComponent
    {
        private string _allServiceQueues = "AllServiceQueues";
        

        [Category("Output")]
        [VariableType(typeof(ServiceQueue), true, true)]
        public string AllServiceQueues
        {
            get { return this._allServiceQueues; }
            set { this._allServiceQueues = value; }
        }

        #region Persistable Members

        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream info)
        {
            base.ReadFromStream(info);
            this.AllServiceQueues = info.GetString("AllServiceQueues");
        }

        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("AllServiceQueues", this.AllServiceQueues);
        }
        #endregion

        public override void DoRun(IncidentManagementDataService imDataService, IData data)
        {
            // The service's result is stored as returned, including an empty result, and it
            // replaces any earlier value held under that variable name.
            data[AllServiceQueues] = imDataService.GetAllServiceQueues();
        }

        public override DataDefinition[] GetAddedData()
        {
            // The base class's declarations are kept and this variable is appended, so outputs
            // declared by the base still appear. Renaming AllServiceQueues changes both the
            // declared name and the name DoRun writes to.
            List<DataDefinition> v = new List<DataDefinition>(base.GetAddedData());
            v.Add(new DataDefinition(this.AllServiceQueues, typeof(ServiceQueue), true));
            return v.ToArray();
        }
    }
}
