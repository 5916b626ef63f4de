// Stands in for the ServiceDesk knowledge base request service (/SD.KBServices/KnowledgeBase.asmx): keeps article requests.
using System;
using SD.Components.ServiceDeskKBServices;

namespace Servers.ServiceDesk
{
    public class KnowledgeBaseServer
    {
        public const string ServicePath = "/SD.KBServices/KnowledgeBase.asmx";
        public static readonly string Namespace = ServiceDeskStore.Namespace(typeof(KnowledgeBase));
        private int count;

        /// <summary>Starts a request for a new article; returns its tracking id (KB-nnnnnn).</summary>
        public string Execute(string Title, string Source, string ReferenceType, string Submitter, string BodyText, string ReferenceID, string FromTaskID)
        {
            if (string.IsNullOrEmpty(Title))
            {
                throw new ArgumentException("A knowledge base request needs a title.");
            }
            string trackingId = "KB-" + System.Threading.Interlocked.Increment(ref count).ToString("D6");
            string about = ReferenceID == null ? "" : " (" + ReferenceType + " " + ReferenceID + ")";
            ServiceDeskStore.Register(Guid.NewGuid().ToString(), trackingId, Title, BodyText + about, "Review by " + (Submitter ?? Source));
            return trackingId;
        }

        /// <summary>The process id of a request's tracking id; null for one not started here.</summary>
        public string get_Global_ReportProcessID(string workflowTrackingID)
        {
            ProcessInfo process = ServiceDeskStore.Find(workflowTrackingID);
            return process == null ? null : process.ProcessId;
        }
    }
}
