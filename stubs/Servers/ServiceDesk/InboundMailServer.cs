// Stands in for the ServiceDesk inbound mail service (/SD.EmailProcessing/InboundMailManagement.asmx): turns a mail into an incident.
using System;
using Brareza.ServiceDesk.Data;
using LogicBase.Components.Email;
using SD.Components.ServiceDeskEmailProcessing;

namespace Servers.ServiceDesk
{
    public class InboundMailServer
    {
        public const string ServicePath = "/SD.EmailProcessing/InboundMailManagement.asmx";
        public static readonly string Namespace = ServiceDeskStore.Namespace(typeof(InboundMailManagement));

        /// <summary>A new incident from the sender, named by the subject and described by the body; returns its tracking id.</summary>
        public string ProcessInboundEmail(EmailDataType email)
        {
            if (email == null || string.IsNullOrEmpty(email.From))
            {
                throw new ArgumentException("An inbound e-mail needs a sender.");
            }
            var incident = new ServiceDeskIncident { Name = string.IsNullOrEmpty(email.Subject) ? "(no subject)" : email.Subject, Description = email.Body };
            if (email.DateReceived != default(DateTime))
            {
                incident.CreateDate = email.DateReceived;
            }
            return IncidentManagementServer.Create(incident, email.From, "Email", "Submitted").TrackingId;
        }
    }
}
