/*
 * Deletes a service queue. DoRun resolves the QueueId input to a string from the run data and
 * passes it to the incident data service's delete call. The input's configuration is persisted
 * under the "QueueId" key, so a saved workflow reloads it.
 */
using System.Text;
using LogicBase.Core;
using LogicBase.Components.Ensemble.WorkFlowTasks;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Framework;
using Alvovio.ServiceDesk.Im.Core.DataTypes;
using System.ComponentModel;


namespace Alvovio.ServiceDesk.Im.Core.Components
{
    public class DeleteServiceQueue : IncidentProcessComponent
    {
        private VariableOrValueDataType _QueueId = new VariableOrValueDataType(typeof(string));
        
        [Category("Input")]
        [VariableType(typeof(string))]
        public VariableOrValueDataType QueueId
        {
            get { return this._QueueId; }
            set { this._QueueId = value; }
        }
      

        
        public override void DoRun(IncidentManagementDataService imDataService, IData data)
        {
            // GetString resolves the input at run time, so a variable-bound QueueId deletes
            // whichever queue id the variable holds at that moment.
            imDataService.DeleteServiceQueue(QueueId.GetString(data));
        }


        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("QueueId", this.QueueId);
        }

        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream info)
        {
            base.ReadFromStream(info);
            this.QueueId = info.GetValue<VariableOrValueDataType>("QueueId");
        }
    }
}
