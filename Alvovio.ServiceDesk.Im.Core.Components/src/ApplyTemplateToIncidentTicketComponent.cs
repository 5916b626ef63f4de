/*
 * Applies an incident template to an incident ticket and stores the result. DoRun resolves both
 * inputs from the run's data, calls ApplyTemplate on the ticket and then saves the ticket through
 * the incident data service. That service comes from the base class's Run, which sets its exchange
 * name before DoRun is called. Both inputs are persisted by key, so a saved workflow reloads which
 * ticket and template it uses.
 */
using LogicBase.Core;
using Alvovio.ServiceDesk.Im.Core.DataTypes;
using LogicBase.Core.Data;
using LogicBase.Components.Ensemble.WorkFlowTasks;
using LogicBase.Core.Ensemble.WorkflowTasks;
using LogicBase.Framework;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.PropertySheets;
using System.ComponentModel;


namespace Alvovio.ServiceDesk.Im.Core.Components
{
    [ComponentName("Apply Template To Incident Ticket")]
    public class ApplyTemplateToIncidentTicketComponent:IncidentProcessComponent
    {
        private VariableOrValueDataType _incidentTicket = new VariableOrValueDataType(typeof(IncidentTicket));
        private VariableOrValueDataType _template = new VariableOrValueDataType(typeof(IncidentTemplate));

        [DisplayName("Incident Ticket to Modify")]
        [Category("Input")]
        [VariableType(typeof(IncidentTicket))]
        [PropertyIndex(0)]
        public VariableOrValueDataType IncidentTicket
        {
            get { return this._incidentTicket; }
            set { this._incidentTicket = value; }
        }

        [DisplayName("Template to Apply")]
        [Category("Input")]
        [VariableType(typeof(IncidentTemplate))]
        [PropertyIndex(1)]
        public VariableOrValueDataType Template
        {
            get { return this._template; }
            set { this._template = value; }
        }

        public override void DoRun(IncidentManagementDataService imDataService, IData data)
        {
            IncidentTicket incidentTicket = IncidentTicket.GetValue<IncidentTicket>(data);
            IncidentTemplate template = Template.GetValue<IncidentTemplate>(data);
            // The save on the next line has to follow ApplyTemplate so that whatever the template
            // changed on the ticket object is what gets stored.
            incidentTicket.ApplyTemplate(template);
            // The same ticket object is saved back through create-or-update rather than a separate
            // create.
            imDataService.CreateOrUpdateIncidentTicket(incidentTicket);
        }


        #region Persistable Members

        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("IncidentTicket", IncidentTicket);
            info.AddValue("Template", Template);
        }

        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream info)
        {
            base.ReadFromStream(info);
            // These keys must match the ones WriteToStream writes, and the base class's values are
            // read first in both methods, so the read order mirrors the write order.
            IncidentTicket = info.GetValue<VariableOrValueDataType>("IncidentTicket");
            Template = info.GetValue<VariableOrValueDataType>("Template");
        }

        #endregion
    }
}
