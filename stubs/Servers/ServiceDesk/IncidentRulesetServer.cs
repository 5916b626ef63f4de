// Stands in for the incident management service's ruleset operations (/SD.IncidentManagement/IncidentManagement.asmx): records every ruleset run asked for.
using System;
using System.Collections.Generic;
using Alvovio.ServiceDesk.Im.Core.IncidentManagementService;

namespace Servers.ServiceDesk
{
    public class IncidentRulesetServer
    {
        public const string ServicePath = "/SD.IncidentManagement/IncidentManagement.asmx";
        public const string Namespace = IncidentManagement.Ns;

        /// <summary>The incident session ids, one per OnTicketEdited ruleset run, in order.</summary>
        public readonly List<string> OnTicketEditedRuns = new List<string>();

        public void InvokeOnTicketEditedRuleset(string incidentSessionId)
        {
            if (string.IsNullOrEmpty(incidentSessionId))
            {
                throw new ArgumentException("The ruleset needs the incident's session id.");
            }
            lock (OnTicketEditedRuns)
            {
                OnTicketEditedRuns.Add(incidentSessionId);
            }
            Console.WriteLine("OnTicketEdited ruleset run for incident session " + incidentSessionId);
        }
    }
}
