/*
 * Synchronous SOAP client with one operation, Execute, which sends a migrated incident together
 * with connection settings and close codes to the MonitorMigratedIncidents service and returns its
 * string reply.
 */
namespace SD.Components.ServiceDeskMonitorMigratedIncidents {
    using Brareza.ServiceDesk.Data;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="MyServiceSoap", Namespace="http://servicedesk.local/MonitorMigratedIncidents/")]
    public class MyService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://servicedesk.local/MonitorMigratedIncidents/Execute", RequestNamespace="http://servicedesk.local/MonitorMigratedIncidents/", ResponseNamespace="http://servicedesk.local/MonitorMigratedIncidents/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string Execute(MigratedServiceDeskIncident incident, string NSAddress, bool NSUseHTTPS, string NSUserName, string NSPassword, string NSDomain, string CloseCodes) {
            // All seven arguments go as elements of one wrapped Execute request, in the order
            // listed. NSUseHTTPS is the only bool among them, and the incident is serialized as a
            // complex element.
            object[] results = this.Invoke("Execute", new object[] {
                        incident,
                        NSAddress,
                        NSUseHTTPS,
                        NSUserName,
                        NSPassword,
                        NSDomain,
                        CloseCodes});
            return ((string)(results[0]));
        }
    }
}
