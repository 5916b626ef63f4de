/*
 * Maps a template onto one row of ServiceDeskIncidentTemplate, keyed by
 * ServiceDeskIncidentTemplate_id. IncidentTicket.ApplyTemplate copies IncidentName, Description
 * and Priority onto a ticket, taking each one only where it is not empty.
 */
using System;
using LogicBase.Core.Messaging.Implementations;

namespace Brareza.ServiceDesk.Data
{
    /// <summary>A named set of values for new incidents: one row of ServiceDeskIncidentTemplate.</summary>
    [Serializable]
    [RelationalTable("ServiceDeskIncidentTemplate", "ServiceDeskIncidentTemplate_id")]
    public class IncidentTemplate : AbstractRelationalMappingObject
    {
        /// <summary>
        /// CreateOrUpdateIncidentTemplate looks up this column to find the row to replace, so two
        /// saves with the same name update one row.
        /// </summary>
        [RelationalColumn("template_name")]
        public string TemplateName { get; set; }

        [RelationalColumn("incident_name")]
        public string IncidentName { get; set; }

        [RelationalColumn("incident_description")]
        public string IncidentDescription { get; set; }

        [RelationalColumn("priority")]
        public string Priority { get; set; }

        public override string ToString()
        {
            return TemplateName + ": " + IncidentName;
        }
    }
}
