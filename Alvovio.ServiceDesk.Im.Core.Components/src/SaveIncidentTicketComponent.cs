/*
 * Saves an incident ticket as a process step. When run, it takes the IncidentTicket from the
 * IncidentTicket input, using the current data, and passes it to the incident management data
 * service to create or update the ticket. The input setting is persisted after the base state by
 * WriteToStream and restored in the same order by ReadFromStream.
 */
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.Configuration;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.Dx;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Framework;
using Alvovio.ServiceDesk.Im.Core.DataTypes;
using System.ComponentModel;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    /// <summary>
    /// SaveIncidentTicketComponent
    /// </summary>
    [ComponentName("Save Incident Ticket")]
    public class SaveIncidentTicketComponent : IncidentProcessComponent
    {
        /// <summary>
        /// The input is typed to IncidentTicket from the start, so it has that type before any
        /// configuration is loaded.
        /// </summary>
        private VariableOrValueDataType _incidentTicket = new VariableOrValueDataType(typeof(IncidentTicket));

        [Category("Input")]
        [VariableType(typeof(IncidentTicket))]
        public VariableOrValueDataType IncidentTicket
        {
            get
            {
                return _incidentTicket;
            }
            set
            {
                _incidentTicket = value;
            }
        }

        #region Run Methods

        public override void DoRun(IncidentManagementDataService imDataService, IData data)
        {
            // The ticket comes from the data of this run rather than from the component, so the
            // saved ticket can change from one run to the next.
            IncidentTicket incidentTicket = this.IncidentTicket.GetValue<IncidentTicket>(data);
            imDataService.CreateOrUpdateIncidentTicket(incidentTicket);
        }

        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);

            // The "IncidentTicket" key here must stay the same as in ReadFromStream, which reads
            // back what this method writes, in the same order.
            info.AddValue("IncidentTicket", this.IncidentTicket);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);

            this.IncidentTicket = info.GetValue<VariableOrValueDataType>("IncidentTicket");
        }

        #endregion
    }
}
