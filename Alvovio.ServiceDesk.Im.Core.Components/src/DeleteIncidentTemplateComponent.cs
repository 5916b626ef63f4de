/*
 * Deletes an incident template by id. The TemplateId input, either a variable or a literal string,
 * is resolved against the run data and passed to the incident data service's delete call. The
 * input's configuration is written and read under the "TemplateId" key, so a saved workflow
 * reloads it.
 */
using System.Text;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Framework;
using LogicBase.Core.Data.DataTypes;
using Alvovio.ServiceDesk.Im.Core.DataTypes;
using LogicBase.Core.Ensemble.ReportingStorageGateway;
using System.ComponentModel;
using LogicBase.Components.Ensemble.WorkFlowTasks;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    [ComponentName("Delete Incident Template")]
    public class DeleteIncidentTemplateComponent : IncidentProcessComponent
    {
        private VariableOrValueDataType _templateId = new VariableOrValueDataType(typeof(string));

        [Category("Input")]
        [VariableType(typeof(string))]
        public VariableOrValueDataType TemplateId
        {
            get { return this._templateId; }
            set { this._templateId = value; }
        }

        public override void DoRun(IncidentManagementDataService imDataService, IData data)
        {
            // The id is resolved with GetString at run time, so a variable-bound input uses
            // whatever value the variable holds when this component runs.
            imDataService.DeleteIncidentTemplate(TemplateId.GetString(data));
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
            // The key read here must match the one WriteToStream writes, after the base class has
            // read its own values.
            this.TemplateId = info.GetValue<VariableOrValueDataType>("TemplateId");
        }

        #endregion
    }
}
