/*
 * SOAP client for a change-management web service. Each public method packs its arguments into an
 * object array in signature order, sends them through the inherited Invoke under the operation
 * name, and casts the first returned element to the declared type. TrackingIDAndProcessID is the
 * reply shape of both operations called here. The CompletedEventArgs classes only forward to
 * ProxyCompletedEventArgs, whose typed Result reads element 0 of the results and throws first when
 * the call failed or was cancelled.
 */
namespace SD.Components.ServiceDeskChangeManagement {
    using Brareza.ServiceDesk.Data;
    using LogicBase.Core.Data.DataTypes;
    using LogicBase.Core.Ensemble.ReportingStorageGateway;
    
    
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these methods, and DesignerCategory("code")
    /// opens the class as code rather than in a designer. WebServiceBinding names the SOAP binding
    /// and its XML namespace, which must match the service's description.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ChangeManagementSoap", Namespace="http://servicedesk.local/ChangeManagement/")]
    public class ChangeManagement : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// The call is document/literal and wrapped. The request is one element named after the
        /// operation, in the given namespace, with one child per parameter named as that parameter.
        /// The SOAP action string must match the one the service expects.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://servicedesk.local/ChangeManagement/SubmitChangeTicketAndReturnPID", RequestNamespace="http://servicedesk.local/ChangeManagement/", ResponseNamespace="http://servicedesk.local/ChangeManagement/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TrackingIDAndProcessID SubmitChangeTicketAndReturnPID(ChangeRequest changeRequest, FileDataType[] attachedFiles) {
            // Invoke sends the request synchronously and blocks until a reply or a fault arrives;
            // a SOAP fault surfaces as a SoapException.
            object[] results = this.Invoke("SubmitChangeTicketAndReturnPID", new object[] {
                        changeRequest,
                        attachedFiles});
            // The reply's single return value sits at index 0.
            return ((TrackingIDAndProcessID)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://servicedesk.local/ChangeManagement/CloneChangeAndReturnPID", RequestNamespace="http://servicedesk.local/ChangeManagement/", ResponseNamespace="http://servicedesk.local/ChangeManagement/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TrackingIDAndProcessID CloneChangeAndReturnPID(bool skipStepScheduling, bool skipStepPlanning, bool skipStepRiskAssessment, ChangeRequest newChangeRequest, FileDataType[] attachedFiles, bool copyAssetsFromOldRFC, ReportProcessReference[] assetsToAddToThisRFC, bool skipStepCMApproval, bool skipStepCABApproval) {
            // Invoke pairs these values with the method's parameters by position. The nine values
            // must follow the parameter list exactly, and because the five skip flags are not
            // adjacent, moving one would send it under the wrong name.
            object[] results = this.Invoke("CloneChangeAndReturnPID", new object[] {
                        skipStepScheduling,
                        skipStepPlanning,
                        skipStepRiskAssessment,
                        newChangeRequest,
                        attachedFiles,
                        copyAssetsFromOldRFC,
                        assetsToAddToThisRFC,
                        skipStepCMApproval,
                        skipStepCABApproval});
            return ((TrackingIDAndProcessID)(results[0]));
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://servicedesk.local/ChangeManagement/")]
    public partial class TrackingIDAndProcessID {
        
        /// <summary>
        /// With no XmlElement attributes, each property is serialized as an element named after it,
        /// in the type's namespace.
        /// </summary>
        public string WorkflowTrackingID { get; set; }
        
        public string ProcessID { get; set; }
    }
    
    public partial class CheckAutoStartCompletedEventArgs : ProxyCompletedEventArgs<bool> {
        
        /// <summary>
        /// Only passes its arguments up. results[0] is read later, through Result, so constructing
        /// this object never throws.
        /// </summary>
        internal CheckAutoStartCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(results, exception, cancelled, userState) {
        }
    }
    
    public partial class CheckTimeoutsAndEscalationsCompletedEventArgs : ProxyCompletedEventArgs<bool> {
        
        internal CheckTimeoutsAndEscalationsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(results, exception, cancelled, userState) {
        }
    }
    
    public partial class CloneChangeAndReturnPIDCompletedEventArgs : ProxyCompletedEventArgs<TrackingIDAndProcessID> {
        
        internal CloneChangeAndReturnPIDCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(results, exception, cancelled, userState) {
        }
    }
    
    public partial class CloneChangeCompletedEventArgs : ProxyCompletedEventArgs<string> {
        
        internal CloneChangeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(results, exception, cancelled, userState) {
        }
    }
    
    public partial class GetCurrentWorkflowTaskIDsCompletedEventArgs : ProxyCompletedEventArgs<string[]> {
        
        internal GetCurrentWorkflowTaskIDsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(results, exception, cancelled, userState) {
        }
    }
    
    public partial class GetCurrentWorkflowTasksCompletedEventArgs : ProxyCompletedEventArgs<string[]> {
        
        internal GetCurrentWorkflowTasksCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(results, exception, cancelled, userState) {
        }
    }
    
    public partial class SubmitChangeTicketAndReturnPIDCompletedEventArgs : ProxyCompletedEventArgs<TrackingIDAndProcessID> {
        
        internal SubmitChangeTicketAndReturnPIDCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(results, exception, cancelled, userState) {
        }
    }
    
    public partial class SubmitChangeTicketCompletedEventArgs : ProxyCompletedEventArgs<string> {
        
        internal SubmitChangeTicketCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(results, exception, cancelled, userState) {
        }
    }
    
    public partial class TrackStatusCompletedEventArgs : ProxyCompletedEventArgs<string> {
        
        internal TrackStatusCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(results, exception, cancelled, userState) {
        }
    }
    
    public partial class get_Global_ReportProcessIDCompletedEventArgs : ProxyCompletedEventArgs<string> {
        
        /// <summary>
        /// Follows the same pattern as the other event args. Result is typed string, and reading it
        /// after a failed or cancelled call throws instead of returning a value.
        /// </summary>
        internal get_Global_ReportProcessIDCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(results, exception, cancelled, userState) {
        }
    }
}
