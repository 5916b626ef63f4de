/*
 * Fetches every subtask template from the incident data service and stores the result in the run
 * data under the variable named by AllSubTaskTemplates, which defaults to "AllSubTaskTemplates".
 * GetAddedData adds that variable, typed SubTaskTemplate, to the base class's declarations so
 * later steps can use it. The variable name is persisted under its own key.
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
    public class GetAllSubTaskTemplate : IncidentProcessComponent
    {
        private string _allSubTaskTemplate = "AllSubTaskTemplates";
        

        [Category("Output")]
        [VariableType(typeof(SubTaskTemplate), true, true)]
        public string AllSubTaskTemplates
        {
            get { return this._allSubTaskTemplate; }
            set { this._allSubTaskTemplate = value; }
        }

        #region Persistable Members

        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream info)
        {
            base.ReadFromStream(info);
            this.AllSubTaskTemplates = info.GetString("AllSubTaskTemplates");
        }

        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("AllSubTaskTemplates", this.AllSubTaskTemplates);
        }
        #endregion
       public override void DoRun(IncidentManagementDataService imDataService, IData data)
        {
            // The service's result is stored as returned, including an empty result, and it
            // replaces any earlier value held under that variable name.
            data[AllSubTaskTemplates] = imDataService.GetAllSubTaskTemplates();
        }

        public override DataDefinition[] GetAddedData()
        {
            // The base class's declarations are kept and this variable is appended. DoRun and this
            // declaration both read AllSubTaskTemplates, so a renamed variable stays consistent.
            List<DataDefinition> v = new List<DataDefinition>(base.GetAddedData());
            v.Add(new DataDefinition(this.AllSubTaskTemplates, typeof(SubTaskTemplate), true));
            return v.ToArray();
        }
    }
}
