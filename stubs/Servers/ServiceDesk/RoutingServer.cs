// Stands in for the ServiceDesk routing rules service (/SD.RoutingRules/Routing.asmx): assignment and escalation from data/routing-rules.xml.
using System;
using System.Collections.Generic;
using System.Xml;
using Brareza.ServiceDesk.Data;
using SD.Components.ServiceDeskRoutingRules;
using SD.DataTypesCore.Data.Common;

namespace Servers.ServiceDesk
{
    public class RoutingServer
    {
        public const string ServicePath = "/SD.RoutingRules/Routing.asmx";
        public static readonly string Namespace = ServiceDeskStore.Namespace(typeof(Routing));
        private readonly string rulesFile;

        public RoutingServer(string dataDirectory)
        {
            rulesFile = Services.DataFile(dataDirectory, "routing-rules.xml");
        }

        public AssignmentTarget[] DetermineAssignment(ServiceDeskIncident Incident)
        {
            return Targets(Incident, "assign");
        }

        public AssignmentTarget[] DetermineEscalation(ServiceDeskIncident Incident)
        {
            return Targets(Incident, "escalate");
        }

        private AssignmentTarget[] Targets(ServiceDeskIncident incident, string kind)
        {
            if (incident == null)
            {
                throw new ArgumentException("An incident is required.");
            }
            var rules = new XmlDocument();
            rules.Load(rulesFile);
            var targets = new List<AssignmentTarget>();
            foreach (XmlElement rule in rules.SelectNodes("/routing/rule"))
            {
                if (Is(rule, "grouping", incident.Grouping) && Is(rule, "priority", incident.Priority) && Is(rule, "source", incident.Source)
                    && (!rule.HasAttribute("keyword") || (incident.Name + " " + incident.Description).IndexOf(rule.GetAttribute("keyword"), StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    foreach (XmlElement target in rule.SelectNodes(kind))
                    {
                        targets.Add(new AssignmentTarget { TargetType = target.GetAttribute("type"), TargetID = target.GetAttribute("id"), TargetName = target.GetAttribute("name") });
                    }
                    break;
                }
            }
            return targets.ToArray();
        }

        private static bool Is(XmlElement rule, string attribute, string value)
        {
            return !rule.HasAttribute(attribute) || string.Equals(rule.GetAttribute(attribute), value, StringComparison.OrdinalIgnoreCase);
        }
    }
}
