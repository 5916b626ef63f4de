namespace SD.Components.ServiceDeskCreateChatTask {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ChatTaskSoap", Namespace="http://Alvovio.Altiris.Integration.ChatTask")]
    public partial class ChatTask : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services.Design", "4.0.30319.1")]
        public ChatTask() {
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://Alvovio.Altiris.Integration.ChatTask/CreateChatTask", RequestNamespace="http://Alvovio.Altiris.Integration.ChatTask", ResponseNamespace="http://Alvovio.Altiris.Integration.ChatTask", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CreateChatTask(string ChatRoom, string ChatURL, string InvitedParticipant, string Requester) {
            object[] results = this.Invoke("CreateChatTask", new object[] {
                        ChatRoom,
                        ChatURL,
                        InvitedParticipant,
                        Requester});
            return ((string)(results[0]));
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
        public System.IAsyncResult BeginCreateChatTask(string ChatRoom, string ChatURL, string InvitedParticipant, string Requester, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CreateChatTask", new object[] {
                        ChatRoom,
                        ChatURL,
                        InvitedParticipant,
                        Requester}, callback, asyncState);
        }
        
        public string EndCreateChatTask(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services.Design", "4.0.30319.1")]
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
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services.Design", "4.0.30319.1")]
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
    }
}
