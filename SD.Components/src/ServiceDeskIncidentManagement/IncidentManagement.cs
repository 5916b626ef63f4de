/*
 * Synchronous SOAP client for incident management with four ways to create an incident, plus the
 * tracking/process ID pair that two of them return. Each method hands its arguments to Invoke in
 * declared order. Invoke serializes them as literal elements of a wrapped request in the
 * IncidentManagement namespace, and the method casts the first response part to its return type.
 * The two string-returning calls take only simple values or contacts. The two ID-returning calls
 * take a full ServiceDeskIncident together with attachments, assignments and references.
 */
namespace SD.Components.ServiceDeskIncidentManagement {
    using Brareza.ServiceDesk.Data;
    using LogicBase.Core.Data.DataTypes;
    using LogicBase.Core.Ensemble.ReportingStorageGateway;
    using SD.DataTypesCore.Data.Common;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="IncidentManagementSoap", Namespace="http://servicedesk.local/IncidentManagement/")]
    public class IncidentManagement : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://servicedesk.local/IncidentManagement/CreateIncidentFromID", RequestNamespace="http://servicedesk.local/IncidentManagement/", ResponseNamespace="http://servicedesk.local/IncidentManagement/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CreateIncidentFromID(string ProcessID, ReportProcessContact SubmittingContact, ReportProcessContact AffectedUser) {
            // Invoke pairs values with parameters by position, so the order ProcessID,
            // SubmittingContact, AffectedUser must match the signature.
            object[] results = this.Invoke("CreateIncidentFromID", new object[] {
                        ProcessID,
                        SubmittingContact,
                        AffectedUser});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://servicedesk.local/IncidentManagement/CreateIncidentSimple", RequestNamespace="http://servicedesk.local/IncidentManagement/", ResponseNamespace="http://servicedesk.local/IncidentManagement/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CreateIncidentSimple(string name, string description, string contactEmail, string affectedUserEmail) {
            object[] results = this.Invoke("CreateIncidentSimple", new object[] {
                        name,
                        description,
                        contactEmail,
                        affectedUserEmail});
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Array parameters such as attachments and processReferences are sent as elements holding
        /// repeated items, and the bool startFromAdvanced is sent as an element like the rest.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://servicedesk.local/IncidentManagement/SubmitIncidentAndReturnPID", RequestNamespace="http://servicedesk.local/IncidentManagement/", ResponseNamespace="http://servicedesk.local/IncidentManagement/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TrackingIDAndProcessID SubmitIncidentAndReturnPID(ServiceDeskIncident incident, FileDataType[] attachments, ReportProcessContact submittingContact, AssignmentTarget[] specificAssignment, ReportProcessReference[] processReferences, ReportProcessReference locationAffected, bool startFromAdvanced, ReportProcessContact affectedUser) {
            object[] results = this.Invoke("SubmitIncidentAndReturnPID", new object[] {
                        incident,
                        attachments,
                        submittingContact,
                        specificAssignment,
                        processReferences,
                        locationAffected,
                        startFromAdvanced,
                        affectedUser});
            return ((TrackingIDAndProcessID)(results[0]));
        }
        
        /// <summary>
        /// Twelve parameters; minutesWorked is an int boxed into the argument array. If the array
        /// order drifted from the parameter order, values would go under the wrong element names,
        /// or serialization would fail on a type mismatch.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://servicedesk.local/IncidentManagement/CreateIncidentAdvancedAndReturnPID", RequestNamespace="http://servicedesk.local/IncidentManagement/", ResponseNamespace="http://servicedesk.local/IncidentManagement/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TrackingIDAndProcessID CreateIncidentAdvancedAndReturnPID(ServiceDeskIncident incident, AssignmentTarget[] specificAssignments, ReportProcessContact primaryContact, ReportProcessContact[] additionalContacts, int minutesWorked, string[] comments, ReportProcessReference[] processReferences, string[] relevantArticleIDs, FileDataType[] attachments, string[] classicClassificationCategories, BusinessServiceSearchResult[] businessServices, ReportProcessReference locationReference) {
            object[] results = this.Invoke("CreateIncidentAdvancedAndReturnPID", new object[] {
                        incident,
                        specificAssignments,
                        primaryContact,
                        additionalContacts,
                        minutesWorked,
                        comments,
                        processReferences,
                        relevantArticleIDs,
                        attachments,
                        classicClassificationCategories,
                        businessServices,
                        locationReference});
            // The cast targets this namespace's TrackingIDAndProcessID, which is the type the
            // response is deserialized into here.
            return ((TrackingIDAndProcessID)(results[0]));
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://servicedesk.local/IncidentManagement/")]
    public partial class TrackingIDAndProcessID {
        
        /// <summary>
        /// This partial class is a separate type from the same-named classes in other namespaces,
        /// and its XmlType attribute ties it to the IncidentManagement XML namespace, so it is not
        /// interchangeable with them.
        /// </summary>
        public string WorkflowTrackingID { get; set; }
        
        public string ProcessID { get; set; }
    }
}
