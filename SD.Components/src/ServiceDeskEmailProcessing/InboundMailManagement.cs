/*
 * Synchronous SOAP client with one operation, which sends an EmailDataType message to the inbound
 * mail service and returns the service's string reply.
 */
namespace SD.Components.ServiceDeskEmailProcessing {
    using LogicBase.Components.Email;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="InboundMailManagementSoap", Namespace="http://servicedesk.local/InboundMailManagement/")]
    public class InboundMailManagement : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Use and ParameterStyle are set explicitly to literal and wrapped, so the email travels
        /// as one element inside a ProcessInboundEmail request element in the InboundMailManagement
        /// namespace.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://servicedesk.local/InboundMailManagement/ProcessInboundEmail", RequestNamespace="http://servicedesk.local/InboundMailManagement/", ResponseNamespace="http://servicedesk.local/InboundMailManagement/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ProcessInboundEmail(EmailDataType email) {
            object[] results = this.Invoke("ProcessInboundEmail", new object[] {
                        email});
            // The first response part is the return value, and the cast throws if it is not a
            // string.
            return ((string)(results[0]));
        }
    }
}
