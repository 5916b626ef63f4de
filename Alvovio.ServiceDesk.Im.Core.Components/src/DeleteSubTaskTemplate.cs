/*
 * Deletes a subtask template by id. DoRun resolves the TemplateId input, a variable or a literal
 * string, to a string from the run data and passes it to the incident data service's delete call.
 * The input's configuration is persisted under the "TemplateId" key, so a saved workflow reloads
 * it.
 */
using System.Text;
using LogicBase.Core;
using Alvovio.ServiceDesk.Im.Core.DataTypes;
using LogicBase.Core.Ensemble.Common;
using LogicBase.Core.Data;
using LogicBase.Components.Ensemble.WorkFlowTasks;
using LogicBase.Core.Ensemble.WorkflowTasks;
using LogicBase.Framework;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.PropertySheets;
using System.ComponentModel;


namespace Alvovio.ServiceDesk.Im.Core.Components
{
    public class DeleteSubTaskTemplate : IncidentProcessComponent
    {
        private VariableOrValueDataType _TemplateId = new VariableOrValueDataType(typeof(string));


        [Category("Input")]
        [VariableType(typeof(string))]
        public VariableOrValueDataType TemplateId
        {
            get { return this._TemplateId; }
            set { this._TemplateId = value; }
        }
        public override void DoRun(IncidentManagementDataService imDataService, IData data)
        {
            // The id is resolved when this component runs, so a variable-bound input uses the
            // variable's value at that point in the workflow.
            imDataService.DeleteSubTaskTemplate(TemplateId.GetString(data));
        }



        #region Persistable Members
        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("TemplateId", this.TemplateId);
        }

        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream info)
        {
            base.ReadFromStream(info);
            // The key read here must match the one WriteToStream writes, and the base class reads
            // its own values first, mirroring the write order.
            this.TemplateId = info.GetValue<VariableOrValueDataType>("TemplateId");
        }

        #endregion
    }
}
