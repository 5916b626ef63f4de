using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace Alvovio.ServiceDesk.Im.Core.IncidentManagementService
{
    /// <summary>Client of the incident management service's ruleset operations.</summary>
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "IncidentManagementSoap", Namespace = Ns)]
    public class IncidentManagement : SoapHttpClientProtocol
    {
        public const string Ns = "http://servicedesk.local/ImCore/IncidentManagement/";

        /// <summary>Runs the OnTicketEdited ruleset for the incident of the workflow session.</summary>
        [SoapDocumentMethod(Ns + "InvokeOnTicketEditedRuleset", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void InvokeOnTicketEditedRuleset(string incidentSessionId)
        {
            Invoke("InvokeOnTicketEditedRuleset", new object[] { incidentSessionId });
        }
    }
}
