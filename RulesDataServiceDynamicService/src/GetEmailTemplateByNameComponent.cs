/*
 * Calls the GetEmailTemplateByName SOAP method through a RulesDataService proxy and stores the
 * returned EmailTemplate in the process data under the variable named by Result. Designer
 * properties hold the URL, the timeout, the template name and its usage mode, an optional security
 * token and optional client-certificate lookup settings, and most of their setters re-run
 * validation. WriteToStream and ReadFromStream persist these fields under fixed keys, and
 * ReadFromStream overwrites optional fields only when their key is present. GetAddedData declares
 * the output variable, and Run resolves the inputs from the data, builds and configures the proxy,
 * makes the call and writes the reply.
 */
#pragma warning disable 1591

namespace RulesDataServiceDynamicService {
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    using LogicBase.Core.Data;
    using LogicBase.Framework;
    using LogicBase.Components.Default.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.Collections.Generic;
    using LogicBase.Core.Data.DataTypes;
    
    
    /// <remarks/>
    [LogicBase.Core.Utilities.DynamicType.VirtuosoComponentDescription()]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Params Usage", new string[] {
            "input params",
            "output params"})]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Directory Service", new string[] {
            "Session"})]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Advanced", new string[] {
            "Others"})]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Configuration", new string[] {
            "relative url",
            "headers",
            "inputs",
            "outputs"})]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Security", new string[] {
            "Client Credentials",
            "Service Credentials",
            "Request",
            "Response",
            "Fault",
            "More Security"})]
    [LogicBase.Core.PropertySheets.PropertyPageOrder(new string[] {
            "Configuration",
            "Advanced",
            "Settings"})]
    public class GetEmailTemplateByNameComponent : LogicBase.Core.AbstractSinglePathProcessComponent, LogicBase.Framework.IStorable, LogicBase.Core.ISinglePathDataAdded, LogicBase.Core.ISinglePathComponent, LogicBase.Core.IOrchestrationComponent, LogicBase.Framework.IValidWithNofication, LogicBase.Framework.IValid {
        
        // When true, Run searches an X509 store using StoreName, StoreLocation, FindType and
        // FindValue and attaches the first match to the proxy, and RunValidation then requires
        // FindValue to be filled in.
        private bool useClientCertificate;
        
        // Lets a null SOAP reply be written to the output variable instead of failing the run, and
        // GetAddedData passes it on as the output's nullable flag.
        private bool _canReturnNull;
        
        // Starts as the constant 30000, which Run unboxes as an int and hands unchanged to
        // proxy.Timeout.
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _Timeout = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(int), ((object)(30000)));
        
        // Controls how an empty template name is treated: Optional yields a NotABreak warning,
        // Required yields an error, and Ignore makes Run send null regardless of the configured
        // value.
        private LogicBase.Framework.WebParamUsageType _usage_Input_emailTemplateName = LogicBase.Framework.WebParamUsageType.Optional;
        
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _emailTemplateName = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
        
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _Url = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
        
        // Read in Run only when filled in, so with no token configured the proxy factory receives
        // null.
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _securityToken = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken));
        
        // Together with the next three fields, this defaults the certificate search to the current
        // user's personal store, matching by subject name.
        private System.Security.Cryptography.X509Certificates.StoreName _StoreName = System.Security.Cryptography.X509Certificates.StoreName.My;
        
        private System.Security.Cryptography.X509Certificates.StoreLocation _StoreLocation = System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser;
        
        private System.Security.Cryptography.X509Certificates.X509FindType _FindType = System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectName;
        
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _FindValue = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
        
        // Name of the process variable that receives the EmailTemplate, and StringNotEmptyRule on
        // Result requires it to be non-empty.
        private string _Result = "GetEmailTemplateByNameComponentResult";
        

        public GetEmailTemplateByNameComponent() : 
                base() {
            // The localhost default URL is applied only in the designer, so at run time Url starts
            // empty and must be set, which its VariableOrValueNotEmptyRule enforces.
            if (LogicBase.Core.Utilities.DesignMode.IsInDesignMode) {
                this.Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
            }
        }

        [LogicBase.Core.VariableType(typeof(int), false, false)]
        [LogicBase.Core.Data.DataTypes.VariableOrValueNotEmptyRule()]
        [System.ComponentModel.Category("Others")]
        public LogicBase.Core.Data.DataTypes.VariableOrValueDataType Timeout {
            get {
                return this._Timeout;
            }
            set {
                this._Timeout = value;
                // Each setter that calls IsValid(true) refreshes the component's validation state
                // right after the change, so designer errors track the current values.
                this.IsValid(true);
            }
        }
        
        [System.ComponentModel.Category("input params")]
        [LogicBase.Core.PropertySheets.PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        [System.ComponentModel.DisplayName("emailTemplateName")]
        public LogicBase.Framework.WebParamUsageType Usage_Input_emailTemplateName {
            get {
                return this._usage_Input_emailTemplateName;
            }
            set {
                this._usage_Input_emailTemplateName = value;
                this.IsValid(true);
            }
        }
        
        // Hidden in the property sheet when usage is Ignore, because Run then sends null instead
        // of this value.
        [LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("Usage_Input_emailTemplateName", LogicBase.Framework.WebParamUsageType.Ignore)]
        [System.ComponentModel.Category("inputs")]
        [LogicBase.Core.VariableType(typeof(string), false, false)]
        public LogicBase.Core.Data.DataTypes.VariableOrValueDataType emailTemplateName {
            get {
                return this._emailTemplateName;
            }
            set {
                this._emailTemplateName = value;
                this.IsValid(true);
            }
        }
        
        [LogicBase.Core.VariableType(typeof(string), false, false)]
        [System.ComponentModel.Category("relative url")]
        [LogicBase.Core.Data.DataTypes.VariableOrValueNotEmptyRule()]
        public LogicBase.Core.Data.DataTypes.VariableOrValueDataType Url {
            get {
                return this._Url;
            }
            set {
                this._Url = value;
                this.IsValid(true);
            }
        }

        [LogicBase.Core.VariableType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken))]
        [System.ComponentModel.Category("Security")]
        public LogicBase.Core.Data.DataTypes.VariableOrValueDataType SecurityToken {
            get {
                return this._securityToken;
            }
            set {
                this._securityToken = value;
                this.IsValid(true);
            }
        }
        
        /// <summary>
        /// getter and setter for 'UseClientCertificate'
        /// </summary>
        [LogicBase.Core.PropertySheets.PropertyIndex(0)]
        [System.ComponentModel.Category("Client Certificate")]
        public bool UseClientCertificate {
            get {
                return this.useClientCertificate;
            }
            set {
                this.useClientCertificate = value;
                this.IsValid(true);
            }
        }
        
        /// <summary>
        /// getter and setter for 'StoreName'
        /// </summary>
        [System.ComponentModel.Category("Client Certificate")]
        [LogicBase.Core.PropertySheets.PropertyIndex(1)]
        [LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("UseClientCertificate", false)]
        public System.Security.Cryptography.X509Certificates.StoreName StoreName {
            // This setter and the StoreLocation and FindType setters skip IsValid, since
            // RunValidation does not look at these values.
            get {
                return this._StoreName;
            }
            set {
                this._StoreName = value;
            }
        }
        
        /// <summary>
        /// getter and setter for 'StoreLocation'
        /// </summary>
        [LogicBase.Core.PropertySheets.PropertyIndex(2)]
        [System.ComponentModel.Category("Client Certificate")]
        [LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("UseClientCertificate", false)]
        public System.Security.Cryptography.X509Certificates.StoreLocation StoreLocation {
            get {
                return this._StoreLocation;
            }
            set {
                this._StoreLocation = value;
            }
        }
        
        /// <summary>
        /// getter and setter for 'FindType'
        /// </summary>
        [System.ComponentModel.Category("Client Certificate")]
        [LogicBase.Core.PropertySheets.PropertyIndex(3)]
        [LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("UseClientCertificate", false)]
        public System.Security.Cryptography.X509Certificates.X509FindType FindType {
            get {
                return this._FindType;
            }
            set {
                this._FindType = value;
            }
        }
        
        /// <summary>
        /// getter and setter for 'FindValue'
        /// </summary>
        [LogicBase.Core.VariableType(typeof(string))]
        [LogicBase.Core.PropertySheets.PropertyIndex(4)]
        [LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("UseClientCertificate", false)]
        [System.ComponentModel.Category("Client Certificate")]
        public LogicBase.Core.Data.DataTypes.VariableOrValueDataType FindValue {
            get {
                return this._FindValue;
            }
            set {
                this._FindValue = value;
                this.IsValid(true);
            }
        }
        
        /// <summary>
        /// getter and setter for 'CanReturnNull'
        /// </summary>
        [LogicBase.Core.PropertySheets.PropertyIndex(0)]
        [System.ComponentModel.Category("outputs")]
        public bool CanReturnNull {
            get {
                return this._canReturnNull;
            }
            set {
                this._canReturnNull = value;
                this.IsValid(true);
            }
        }
        
        /// <summary>
        /// getter and setter for 'Result'
        /// </summary>
        [System.ComponentModel.Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [LogicBase.Core.VariableType(typeof(EmailTemplate), false, true)]
        [System.ComponentModel.Category("outputs")]
        [LogicBase.Framework.StringNotEmptyRule()]
        public string Result {
            get {
                return this._Result;
            }
            set {
                this._Result = value;
                this.IsValid(true);
            }
        }
        
        // Collects reasons in two independent checks: certificate settings, then the template name
        // against its usage mode. For example, with usage Required and an empty name there is one
        // error using the default break level; with Optional the reason is only a NotABreak
        // warning; with Ignore nothing is added.
        protected override LogicBase.Framework.InvalidReason[] RunValidation() {
            LogicBase.Framework.InvalidReasonsList reasons = new LogicBase.Framework.InvalidReasonsList();
            if (useClientCertificate) {
                // A null FindValue counts the same as an unfilled one, and the StopRun break level
                // marks the missing certificate search value as blocking execution.
                if (((this._FindValue == null) || (this._FindValue.IsFilledIn() == false))) {
                    reasons.Add(new LogicBase.Framework.InvalidReason(this, "Client Certificate not set", LogicBase.Framework.BreakLevel.StopRun, new string[] {
                                "FindValue"}));
                }
            }
            // Only an unfilled name is examined here, and Ignore falls through both branches, so
            // it never produces a reason.
            if ((this._emailTemplateName.IsFilledIn() == false)) {
                if ((this._usage_Input_emailTemplateName == LogicBase.Framework.WebParamUsageType.Required)) {
                    reasons.Add(new LogicBase.Framework.InvalidReason(this, "\'emailTemplateName\' must be filled in", new string[] {
                                "emailTemplateName"}));
                }
                else if ((this._usage_Input_emailTemplateName == LogicBase.Framework.WebParamUsageType.Optional)) {
                    reasons.Add(new LogicBase.Framework.InvalidReason(this, "\'emailTemplateName\' is empty", LogicBase.Framework.BreakLevel.NotABreak, new string[] {
                                "emailTemplateName"}));
                }
            }
            return reasons.GetInvalidReasons();
        }
        
        // Keys written here must match those read in ReadFromStream exactly; changing a key name
        // would make previously saved components lose that value.
        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream) {
            base.WriteToStream(stream);
            stream.AddValue("_Url", ((object)(this._Url)));
            stream.AddValue("_Timeout", ((object)(this._Timeout)));
            stream.AddValue("_canReturnNull", this._canReturnNull);
            stream.AddValue("_Result", this._Result);
            stream.AddValue("_usage_Input_emailTemplateName", ((object)(this._usage_Input_emailTemplateName)));
            stream.AddValue("_emailTemplateName", ((object)(this._emailTemplateName)));
            stream.AddValue("StoreName", ((object)(this._StoreName)));
            stream.AddValue("StoreLocation", ((object)(this._StoreLocation)));
            stream.AddValue("FindType", ((object)(this._FindType)));
            stream.AddValue("FindValue", ((object)(this._FindValue)));
            stream.AddValue("useClientCertificate", this.useClientCertificate);
            stream.AddValue("_securityToken", ((object)(this._securityToken)));
        }
        
        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream) {
            base.ReadFromStream(stream);
            // _Url, _Timeout and _Result are read without a ContainsValue guard, so saved data is
            // expected to contain these three keys.
            _Url = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_Url", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
            _Timeout = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_Timeout", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
            // Each guarded read leaves the field at its initializer value when the key is absent,
            // so data saved without a key loads with that default, for example usage Optional or
            // store My.
            if (stream.ContainsValue("_canReturnNull")) {
                _canReturnNull = stream.GetBoolean("_canReturnNull");
            }
            _Result = ((string)(stream.GetValue("_Result", typeof(string))));
            if (stream.ContainsValue("_usage_Input_emailTemplateName")) {
                _usage_Input_emailTemplateName = ((LogicBase.Framework.WebParamUsageType)(stream.GetValue("_usage_Input_emailTemplateName", typeof(LogicBase.Framework.WebParamUsageType))));
            }
            if (stream.ContainsValue("_emailTemplateName")) {
                _emailTemplateName = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_emailTemplateName", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
            }
            if (stream.ContainsValue("StoreName")) {
                _StoreName = stream.GetValue<System.Security.Cryptography.X509Certificates.StoreName>("StoreName");
            }
            if (stream.ContainsValue("StoreLocation")) {
                _StoreLocation = stream.GetValue<System.Security.Cryptography.X509Certificates.StoreLocation>("StoreLocation");
            }
            if (stream.ContainsValue("FindType")) {
                _FindType = stream.GetValue<System.Security.Cryptography.X509Certificates.X509FindType>("FindType");
            }
            if (stream.ContainsValue("FindValue")) {
                _FindValue = stream.GetValue<LogicBase.Core.Data.DataTypes.VariableOrValueDataType>("FindValue");
            }
            if (stream.ContainsValue("useClientCertificate")) {
                useClientCertificate = stream.GetBoolean("useClientCertificate");
            }
            if (stream.ContainsValue("_securityToken")) {
                _securityToken = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_securityToken", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
            }
        }
        
        // This method returns the component's output data.
        public LogicBase.Core.Data.DataDefinition[] GetAddedData() {
            // Returns an empty array when Result is null or empty; with the default name it
            // returns one definition of that name, typed EmailTemplate and nullable according to
            // CanReturnNull.
            System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition> definitions = new System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition>();
            if (((Result != null) 
                        && !(Result.Equals("")))) {
                definitions.Add(new LogicBase.Core.Data.DataDefinition(Result, typeof(EmailTemplate), false, CanReturnNull));
            }
            return definitions.ToArray();
        }
        
        public override void Run(LogicBase.Core.Data.IData data) {
            try {
                // prepare input parameters
                // input parameter emailTemplateName of type string
                object VALUEemailTemplateName = null;
                // The name is resolved from the data even when usage is Ignore; in that case the
                // else branch below replaces it with null.
                string SCALARemailTemplateName = ((string)(emailTemplateName.GetValue(data)));
                // With Required or Optional usage, the resolved value is only logged when debug is
                // on, and null is logged explicitly rather than formatted.
                if ((this._usage_Input_emailTemplateName != LogicBase.Framework.WebParamUsageType.Ignore)) {
                    if (IsDebugEnabled) {
                        if (SCALARemailTemplateName != null) {
                            LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "emailTemplateName", typeof(string), SCALARemailTemplateName));
                        }
                        else {
                            LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "emailTemplateName", typeof(string)));
                        }
                    }
                }
                else {
                    // typeof(string).IsValueType is false, so this check does not throw for this
                    // string parameter.
                    if (typeof(string).IsValueType) {
                        throw new System.Exception("ValueType webparam cannot be ignored");
                    }
                    // VALUEemailTemplateName is still null here, so an ignored parameter is sent
                    // to the service as null.
                    SCALARemailTemplateName = ((string)(VALUEemailTemplateName));
                }
                // get url
                string strUrl = ((string)(Url.GetValue(data)));
                if (IsDebugEnabled) {
                    LogDebug(data, ("Url = " 
                                    + strUrl));
                }
                // get Timeout
                int intTimeout = ((int)(Timeout.GetValue(data)));
                if (IsDebugEnabled) {
                    LogDebug(data, ("Timeout = " 
                                    + Convert.ToString(intTimeout)));
                }
                // Building Proxy
                LogicBase.Components.Default.Security.ProxySecurityToken _proxySecurityToken = null;
                if (this._securityToken.IsFilledIn()) {
                    _proxySecurityToken = ((LogicBase.Components.Default.Security.ProxySecurityToken)(_securityToken.GetValue(data)));
                }
                // The factory receives the resolved token, or null when none is configured, and
                // the URL and timeout are applied to the returned proxy afterwards.
                RulesDataService proxy = ((RulesDataService)(LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(RulesDataService), _proxySecurityToken)));
                proxy.Url = strUrl;
                proxy.Timeout = intTimeout;
                if (useClientCertificate) {
                    // The store is opened read-only, and passing true to Find limits matches to
                    // certificates that are currently valid.
                    X509Store x509Store = new X509Store(StoreName, StoreLocation);
                    x509Store.Open(OpenFlags.ReadOnly);
                    X509Certificate2Collection findResult = x509Store.Certificates.Find(FindType, FindValue.GetValue(data), true);
                    // An empty search result stops the run instead of calling the service without
                    // a certificate; when several certificates match, only the first is attached.
                    if ((findResult.Count < 1)) {
                        throw new System.Exception("Client Certificate is not found!");
                    }
                    proxy.ClientCertificates.Add(findResult[0]);
                }
                // Calling Soap Method
                EmailTemplate soapResult = proxy.GetEmailTemplateByName(SCALARemailTemplateName);
                // With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
                if ((soapResult != null) || CanReturnNull) {
                    data[Result] = soapResult;
                }
                else if ((CanReturnNull == false)) {
                    // Reached only when the reply is null and CanReturnNull is false; the error is
                    // logged here and then logged again as a message by the outer catch.
                    System.Exception exc = new System.Exception("Null return is not allowed");
                    if (IsErrorEnabled) {
                        LogError(data, exc);
                    }
                    throw exc;
                }
                // end of RUN
                if (IsDebugEnabled) {
                    // Written only after the result has been stored, so this line marks a
                    // completed call.
                    LogDebug(data, "done!");
                }
            }
            catch (System.Exception e) {
                // Every failure in Run, including validation-style throws above, is logged with
                // its message and rethrown with throw, which preserves the original stack trace
                // for the caller.
                if (IsErrorEnabled) {
                    this.LogError(data, ("Exception at Run method with message :" + e.Message));
                }
                throw;
            }
        }
    }
}

#pragma warning restore 1591
