using System;
using System.Xml.Serialization;
using Brareza.ServiceDesk.Data;

namespace Alvovio.ServiceDesk.Im.Core.DataTypes
{
    /// <summary>An incident as incident management works on it (a row of ServiceDeskIncidentManagement); its workflow session is its tracking id.</summary>
    [Serializable]
    public class IncidentTicket : ServiceDeskIncident
    {
        [XmlIgnore]
        public string SessionId
        {
            get { return TrackingId; }
            set { TrackingId = value; }
        }

        /// <summary>Takes the template's incident name, description and priority, each where the template gives one.</summary>
        public void ApplyTemplate(IncidentTemplate template)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }
            Name = string.IsNullOrEmpty(template.IncidentName) ? Name : template.IncidentName;
            Description = string.IsNullOrEmpty(template.IncidentDescription) ? Description : template.IncidentDescription;
            Priority = string.IsNullOrEmpty(template.Priority) ? Priority : template.Priority;
            MarkDirty();
        }
    }

    /// <summary>Named values for incidents (a row of ServiceDeskIncidentTemplate); its id is PrimaryKeyID.</summary>
    [Serializable]
    [XmlType("ImCoreIncidentTemplate"), XmlRoot("IncidentTemplate")]
    public class IncidentTemplate : Brareza.ServiceDesk.Data.IncidentTemplate
    {
    }
}
