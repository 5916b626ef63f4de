using System;
using LogicBase.Core.Messaging.Implementations;

namespace SD.DataTypesCore.Data.Incident
{
    /// <summary>What every ServiceDesk incident has: a close code and an SLA; closing is done here.</summary>
    [Serializable]
    public abstract class BaseServiceDeskIncident : AbstractRelationalMappingObject
    {
        private SLA sla = new SLA();

        public SLA SLA
        {
            get { return sla; }
            set { sla = value; }
        }

        /// <summary>Empty while the incident is open.</summary>
        public abstract string CloseCode { get; set; }

        /// <summary>Gives an open incident the close code "Closed" and satisfies its current SLA level and its overall SLA.</summary>
        public static void CloseIncident(BaseServiceDeskIncident incident)
        {
            if (incident == null)
            {
                throw new ArgumentNullException("incident");
            }
            if (string.IsNullOrEmpty(incident.CloseCode))
            {
                incident.CloseCode = "Closed";
            }
            if (incident.SLA != null)
            {
                SLAData current = AbstractSLADataWithSLALevels.GetCurrentSLA(incident.SLA);
                if (current != null)
                {
                    current.Satisfy();
                }
                incident.SLA.Satisfy();
            }
            incident.MarkDirty();
        }
    }
}
