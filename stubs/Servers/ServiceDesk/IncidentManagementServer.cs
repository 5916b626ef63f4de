// Stands in for the ServiceDesk incident management service (/SD.IncidentManagementProcess/IncidentManagement.asmx): creates incidents.
using System;
using System.Linq;
using Brareza.ServiceDesk.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Ensemble.ReportingStorageGateway;
using SD.Components.ServiceDeskIncidentManagement;
using SD.DataTypesCore.Data.Common;

namespace Servers.ServiceDesk
{
    public class IncidentManagementServer
    {
        public const string ServicePath = "/SD.IncidentManagementProcess/IncidentManagement.asmx";
        public static readonly string Namespace = ServiceDeskStore.Namespace(typeof(IncidentManagement));

        /// <summary>Stores a new incident (tracking id IM-nnnnnn); the submitter is the contact's e-mail unless the incident names one.</summary>
        public static ProcessInfo Create(ServiceDeskIncident incident, string submitterEmail, string source, string stage)
        {
            if (incident == null || string.IsNullOrEmpty(incident.Name))
            {
                throw new ArgumentException("An incident needs a name.");
            }
            incident.SubmitterEmail = string.IsNullOrEmpty(incident.SubmitterEmail) ? submitterEmail : incident.SubmitterEmail;
            incident.Source = string.IsNullOrEmpty(incident.Source) ? source : incident.Source;
            incident.CloseCode = incident.CloseCode ?? "";
            return ServiceDeskStore.Store(incident, "IM", stage);
        }

        private static string Email(ReportProcessContact contact)
        {
            return contact == null ? null : contact.Email;
        }

        private static TrackingIDAndProcessID Ids(ProcessInfo process)
        {
            return new TrackingIDAndProcessID { WorkflowTrackingID = process.TrackingId, ProcessID = process.ProcessId };
        }

        /// <summary>An incident about the process (or ticket) with that process id.</summary>
        public string CreateIncidentFromID(string ProcessID, ReportProcessContact SubmittingContact, ReportProcessContact AffectedUser)
        {
            ProcessInfo from = ServiceDeskStore.Find(ProcessID, typeof(ServiceDeskIncident), typeof(ChangeRequest), typeof(ProblemTicket));
            if (from == null)
            {
                throw new ArgumentException("No process with id " + ProcessID + ".");
            }
            var incident = new ServiceDeskIncident { Name = from.Title, Description = from.Description + " (from " + from.TrackingId + ")" };
            return Create(incident, Email(SubmittingContact ?? AffectedUser), "Process", "Submitted").TrackingId;
        }

        public string CreateIncidentSimple(string name, string description, string contactEmail, string affectedUserEmail)
        {
            var incident = new ServiceDeskIncident { Name = name, Description = description };
            return Create(incident, contactEmail ?? affectedUserEmail, "Simple", "Submitted").TrackingId;
        }

        public TrackingIDAndProcessID SubmitIncidentAndReturnPID(ServiceDeskIncident incident, FileDataType[] attachments, ReportProcessContact submittingContact, AssignmentTarget[] specificAssignment, ReportProcessReference[] processReferences, ReportProcessReference locationAffected, bool startFromAdvanced, ReportProcessContact affectedUser)
        {
            return Ids(Create(incident, Email(submittingContact ?? affectedUser), "Process", startFromAdvanced ? "Advanced" : Assigned(specificAssignment)));
        }

        public TrackingIDAndProcessID CreateIncidentAdvancedAndReturnPID(ServiceDeskIncident incident, AssignmentTarget[] specificAssignments, ReportProcessContact primaryContact, ReportProcessContact[] additionalContacts, int minutesWorked, string[] comments, ReportProcessReference[] processReferences, string[] relevantArticleIDs, FileDataType[] attachments, string[] classicClassificationCategories, BusinessServiceSearchResult[] businessServices, ReportProcessReference locationReference)
        {
            if (incident != null && comments != null && comments.Length > 0)
            {
                incident.Description += Environment.NewLine + string.Join(Environment.NewLine, comments);
            }
            return Ids(Create(incident, Email(primaryContact), "Advanced", Assigned(specificAssignments)));
        }

        private static string Assigned(AssignmentTarget[] targets)
        {
            return targets == null || targets.Length == 0 ? "Submitted" : "Assigned to " + string.Join(", ", targets.Select(t => t.TargetName).ToArray());
        }
    }
}
