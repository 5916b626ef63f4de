// Stands in for the ServiceDesk problem management service (/SD.ProblemManagement/ProblemManagement.asmx): submits problems.
using System;
using System.Linq;
using Brareza.ServiceDesk.Data;
using LogicBase.Core.Ensemble.ReportingStorageGateway;
using SD.Components.ServiceDeskProblemManagement;

namespace Servers.ServiceDesk
{
    public class ProblemManagementServer
    {
        public const string ServicePath = "/SD.ProblemManagement/ProblemManagement.asmx";
        public static readonly string Namespace = ServiceDeskStore.Namespace(typeof(ProblemManagement));

        /// <summary>Stores the problem (tracking id PM-nnnnnn); it stands with the contacts given, or unassigned.</summary>
        public TrackingIDAndProcessID SubmitNewProblemAndReturnPID(ProblemTicket problem, ReportProcessContact[] processContacts)
        {
            if (problem == null || string.IsNullOrEmpty(problem.Title))
            {
                throw new ArgumentException("A problem needs a title.");
            }
            string stage = processContacts == null || processContacts.Length == 0 ? "Unassigned" : "Investigation by " + string.Join(", ", processContacts.Select(c => c.Email).ToArray());
            ProcessInfo process = ServiceDeskStore.Store(problem, "PM", stage);
            return new TrackingIDAndProcessID { WorkflowTrackingID = process.TrackingId, ProcessID = process.ProcessId };
        }
    }
}
