// Part of the ServiceDesk data service replacement (SetupSLARequirements): chooses an incident's SLA from data/sla-definitions.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Brareza.ServiceDesk.Data;
using LogicBase.Core.Data.DataTypes;
using SD.DataTypesCore.Data.Incident;

namespace Servers.DataServices
{
    public static class SlaDefinitions
    {
        /// <summary>The first definition whose Priority and Grouping (where it names them) equal the incident's; null when none fits.</summary>
        public static SLARequirements Choose(string file, ServiceDeskIncident incident)
        {
            if (incident == null)
            {
                throw new ArgumentNullException("incident");
            }
            XmlDocument document = new XmlDocument();
            document.Load(file);
            foreach (XmlElement sla in document.DocumentElement.SelectNodes("Sla"))
            {
                if (Fits(sla, "Priority", incident.Priority) && Fits(sla, "Grouping", incident.Grouping))
                {
                    var levels = new List<SLALevelRequirement>();
                    foreach (XmlElement level in sla.SelectNodes("Level"))
                    {
                        levels.Add(new SLALevelRequirement { LevelName = level.GetAttribute("Name"), ExernalID = level.GetAttribute("ExternalId"), WarnTimeSpan = Span(level, "Warn"), LateTimeSpan = Span(level, "Late") });
                    }
                    return new SLARequirements
                    {
                        Name = sla.GetAttribute("Name"),
                        SlaExternalId = sla.GetAttribute("ExternalId"),
                        WarnTimeSpan = Span(sla, "Warn"),
                        LateTimeSpan = Span(sla, "Late"),
                        Levels = levels.ToArray(),
                        StartingLevel = sla.GetAttribute("StartingLevel")
                    };
                }
            }
            return null;
        }

        private static bool Fits(XmlElement definition, string name, string value)
        {
            return !definition.HasAttribute(name) || string.Equals(definition.GetAttribute(name), value, StringComparison.OrdinalIgnoreCase);
        }

        private static BusinessTimeSpan Span(XmlElement element, string name)
        {
            return new BusinessTimeSpan(TimeSpan.Parse(element.GetAttribute(name), CultureInfo.InvariantCulture));
        }
    }
}
