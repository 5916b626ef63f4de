/*
 * Synchronous SOAP client for problem management. Its one call submits a problem ticket with its
 * contacts and gets back a tracking/process ID pair typed in this namespace.
 */
namespace SD.Components.ServiceDeskProblemManagement {
    using Brareza.ServiceDesk.Data;
    using LogicBase.Core.Ensemble.ReportingStorageGateway;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ProblemManagementSoap", Namespace="http://servicedesk.local/ProblemManagement/")]
    public class ProblemManagement : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://servicedesk.local/ProblemManagement/SubmitNewProblemAndReturnPID", RequestNamespace="http://servicedesk.local/ProblemManagement/", ResponseNamespace="http://servicedesk.local/ProblemManagement/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TrackingIDAndProcessID SubmitNewProblemAndReturnPID(ProblemTicket problem, ReportProcessContact[] processContacts) {
            // processContacts is sent as an array element after the problem. The response is read
            // into this namespace's TrackingIDAndProcessID, not into the same-named types
            // elsewhere.
            object[] results = this.Invoke("SubmitNewProblemAndReturnPID", new object[] {
                        problem,
                        processContacts});
            return ((TrackingIDAndProcessID)(results[0]));
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://servicedesk.local/ProblemManagement/")]
    public partial class TrackingIDAndProcessID {
        
        /// <summary>
        /// Separate from the same-named classes in other namespaces; the XmlType attribute binds it
        /// to the ProblemManagement XML namespace.
        /// </summary>
        public string WorkflowTrackingID { get; set; }
        
        public string ProcessID { get; set; }
    }
}
