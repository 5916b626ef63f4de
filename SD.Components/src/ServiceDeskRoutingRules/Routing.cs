#pragma warning disable 1591

namespace SD.Components.ServiceDeskRoutingRules {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Web.Services;
    using SD.DataTypesCore.Data.Common;
    using Brareza.ServiceDesk.Data;
    using SD.Components.ServiceDeskRoutingRules;
    
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="RoutingSoap", Namespace="www.alvovio.com")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LogicBase.Framework.AbstractValidationObject))]
    public class Routing : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback ExecuteOperationCompleted;
        
        private System.Threading.SendOrPostCallback DetermineAssignmentOperationCompleted;
        
        private System.Threading.SendOrPostCallback DetermineEscalationOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public Routing() {
            this.Url = global::SD.Components.Properties.Settings.Default.SD_Components_ServiceDeskRoutingRules_Routing;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        /// <remarks/>
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event ExecuteCompletedEventHandler ExecuteCompleted;
        
        /// <remarks/>
        public event DetermineAssignmentCompletedEventHandler DetermineAssignmentCompleted;
        
        /// <remarks/>
        public event DetermineEscalationCompletedEventHandler DetermineEscalationCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.alvovio.com/Execute", RequestNamespace="www.alvovio.com", ResponseNamespace="www.alvovio.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void Execute() {
            this.Invoke("Execute", new object[0]);
        }
        
        /// <remarks/>
        public void ExecuteAsync() {
            this.ExecuteAsync(null);
        }
        
        /// <remarks/>
        public void ExecuteAsync(object userState) {
            if ((this.ExecuteOperationCompleted == null)) {
                this.ExecuteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnExecuteOperationCompleted);
            }
            this.InvokeAsync("Execute", new object[0], this.ExecuteOperationCompleted, userState);
        }
        
        private void OnExecuteOperationCompleted(object arg) {
            if ((this.ExecuteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ExecuteCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.alvovio.com/DetermineAssignment", RequestNamespace="www.alvovio.com", ResponseNamespace="www.alvovio.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public AssignmentTarget[] DetermineAssignment(ServiceDeskIncident Incident) {
            object[] results = this.Invoke("DetermineAssignment", new object[] {
                        Incident});
            return ((AssignmentTarget[])(results[0]));
        }
        
        /// <remarks/>
        public void DetermineAssignmentAsync(ServiceDeskIncident Incident) {
            this.DetermineAssignmentAsync(Incident, null);
        }
        
        /// <remarks/>
        public void DetermineAssignmentAsync(ServiceDeskIncident Incident, object userState) {
            if ((this.DetermineAssignmentOperationCompleted == null)) {
                this.DetermineAssignmentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDetermineAssignmentOperationCompleted);
            }
            this.InvokeAsync("DetermineAssignment", new object[] {
                        Incident}, this.DetermineAssignmentOperationCompleted, userState);
        }
        
        private void OnDetermineAssignmentOperationCompleted(object arg) {
            if ((this.DetermineAssignmentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DetermineAssignmentCompleted(this, new DetermineAssignmentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.alvovio.com/DetermineEscalation", RequestNamespace="www.alvovio.com", ResponseNamespace="www.alvovio.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public AssignmentTarget[] DetermineEscalation(ServiceDeskIncident Incident) {
            object[] results = this.Invoke("DetermineEscalation", new object[] {
                        Incident});
            return ((AssignmentTarget[])(results[0]));
        }
        
        /// <remarks/>
        public void DetermineEscalationAsync(ServiceDeskIncident Incident) {
            this.DetermineEscalationAsync(Incident, null);
        }
        
        /// <remarks/>
        public void DetermineEscalationAsync(ServiceDeskIncident Incident, object userState) {
            if ((this.DetermineEscalationOperationCompleted == null)) {
                this.DetermineEscalationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDetermineEscalationOperationCompleted);
            }
            this.InvokeAsync("DetermineEscalation", new object[] {
                        Incident}, this.DetermineEscalationOperationCompleted, userState);
        }
        
        private void OnDetermineEscalationOperationCompleted(object arg) {
            if ((this.DetermineEscalationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DetermineEscalationCompleted(this, new DetermineEscalationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class DetermineAssignmentCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal DetermineAssignmentCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public AssignmentTarget[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((AssignmentTarget[])(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class DetermineEscalationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal DetermineEscalationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public AssignmentTarget[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((AssignmentTarget[])(this.results[0]));
            }
        }
    }
}

#pragma warning restore 1591
