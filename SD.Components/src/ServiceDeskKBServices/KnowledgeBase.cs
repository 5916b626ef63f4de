/*
 * Synchronous SOAP client for the knowledge base service, with two wrapped document/literal
 * operations that each return a string.
 */
namespace SD.Components.ServiceDeskKBServices {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="KnowledgeBaseSoap", Namespace="http://servicedesk.local/KnowledgeBase/")]
    public class KnowledgeBase : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://servicedesk.local/KnowledgeBase/Execute", RequestNamespace="http://servicedesk.local/KnowledgeBase/", ResponseNamespace="http://servicedesk.local/KnowledgeBase/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string Execute(string Title, string Source, string ReferenceType, string Submitter, string BodyText, string ReferenceID, string FromTaskID) {
            // All seven values are strings, and Invoke pairs them with the parameters by position,
            // so this array must follow the signature's order.
            object[] results = this.Invoke("Execute", new object[] {
                        Title,
                        Source,
                        ReferenceType,
                        Submitter,
                        BodyText,
                        ReferenceID,
                        FromTaskID});
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The underscored name is the operation name itself: it appears in the action URI and as
        /// the request element, so renaming the method breaks the call. It sends one workflow
        /// tracking ID and returns the string the service gives for it.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://servicedesk.local/KnowledgeBase/get_Global_ReportProcessID", RequestNamespace="http://servicedesk.local/KnowledgeBase/", ResponseNamespace="http://servicedesk.local/KnowledgeBase/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string get_Global_ReportProcessID(string workflowTrackingID) {
            object[] results = this.Invoke("get_Global_ReportProcessID", new object[] {
                        workflowTrackingID});
            return ((string)(results[0]));
        }
    }
}
