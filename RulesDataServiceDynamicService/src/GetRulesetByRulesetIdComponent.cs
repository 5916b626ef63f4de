/*
 * Calls GetRulesetByRulesetId on a RulesDataService proxy as one process step and stores the
 * returned RulesetData in the process data under the variable name held in Result. Designer
 * properties hold the URL, timeout, rulesetId input, security token and client-certificate
 * settings, and most setters re-run validation. WriteToStream and ReadFromStream persist those
 * fields under matching keys, and GetAddedData declares the output variable for later steps. Run
 * resolves each value against the runtime data, configures the proxy, may attach a certificate,
 * then makes the call and writes the result.
 */
namespace RulesDataServiceDynamicService {
    using System;
    using LogicBase.Framework;
    using System.Xml.Serialization;
    using LogicBase.Core;
    using LogicBase.Core.PropertySheets;
    using LogicBase.Core.Data.DataTypes;
    using System.ComponentModel;
    using System.Collections.Generic;
    using LogicBase.Core.Utilities.PropertySheets;
    using LogicBase.Core.Data.TypeEditors;
    using System.Drawing.Design;
    using LogicBase.Components.Default;
    using LogicBase.Components.Default.Security;
    using LogicBase.Core.Security;
    using LogicBase.Core.Utilities;
    using System.Web.Services.Protocols;
    using LogicBase.Core.Utilities.ConnectionPointStructures;
    using LogicBase.Core.Utilities.DynamicType;
    using System.Security.Cryptography.X509Certificates;
    
    
    [PropertyPageJoinAttribute("Params Usage", new string[] {
            "input params",
            "output params"})]
    [PropertyPageJoinAttribute("Directory Service", new string[] {
            "Session"})]
    [PropertyPageOrderAttribute(new string[] {
            "Configuration",
            "Advanced",
            "Settings"})]
    [PropertyPageJoinAttribute("Configuration", new string[] {
            "relative url",
            "headers",
            "inputs",
            "outputs"})]
    [PropertyPageJoinAttribute("Advanced", new string[] {
            "Others"})]
    [PropertyPageJoinAttribute("Security", new string[] {
            "Client Credentials",
            "Service Credentials",
            "Request",
            "Response",
            "Fault",
            "More Security"})]
    [VirtuosoComponentDescriptionAttribute()]
    public class GetRulesetByRulesetIdComponent : AbstractSinglePathProcessComponent, IStorable, ISinglePathDataAdded {
        
        // Defaults to 30000 ms, which is 30 seconds. Run unboxes the resolved value as an int and
        // assigns it to the proxy's Timeout.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), ((object)(30000)));
        
        // The default accepts an empty rulesetId with only a NoBreak warning. With None, Run
        // ignores the configured value and sends null.
        private WebParamUsageType _usage_Input_rulesetId = WebParamUsageType.ProcessAttributeAllowEmpty;
        
        private VariableOrValueDataType _rulesetId = new VariableOrValueDataType(typeof(string));
        
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
        
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
        
        private StoreName _StoreName = StoreName.My;
        
        private StoreLocation _StoreLocation = StoreLocation.CurrentUser;
        
        private X509FindType _FindType = X509FindType.FindBySubjectName;
        
        private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(string));
        
        // Default name of the output variable. GetAddedData declares it and Run writes the service
        // reply into data under this key.
        private string _Result = "GetRulesetByRulesetIdComponentResult";
        
        // Gates two things: the FindValue check in RunValidation and the certificate lookup in
        // Run. The HideIfValueIs attributes hide the store settings in the designer while it is
        // false.
        private bool useClientCertificate;
        // Passed to the output DataDefinition and used by Run to decide whether a null reply is
        // stored or raised as an error.
        private bool _canReturnNull;
        
        // The default URL is seeded only in design mode. At runtime Url keeps whatever
        // ReadFromStream loaded.
        public GetRulesetByRulesetIdComponent() {
            if (DesignMode.IsInDesignMode) {
                this.Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
            }
        }
        
        /// <summary>
        /// request timeout (ms)
        /// </summary>
        [VariableTypeAttribute(typeof(int), false, false)]
        [VariableOrValueNotEmptyRuleAttribute()]
        [System.ComponentModel.CategoryAttribute("Others")]
        public VariableOrValueDataType Timeout {
            get {
                return this._Timeout;
            }
            set {
                this._Timeout = value;
                this.IsValid(true);
            }
        }
        
        /// <summary>
        /// how to set method parameter
        /// </summary>
        [PropertyEditorAttribute(typeof(RadioButtonGroup))]
        [DisplayNameAttribute("rulesetId")]
        [System.ComponentModel.CategoryAttribute("input params")]
        public WebParamUsageType Usage_Input_rulesetId {
            get {
                return this._usage_Input_rulesetId;
            }
            set {
                this._usage_Input_rulesetId = value;
                this.IsValid(true);
            }
        }
        
        /// <summary>
        /// rulesetId
        /// </summary>
        [System.ComponentModel.CategoryAttribute("inputs")]
        [HideIfValueIsAttribute("Usage_Input_rulesetId", WebParamUsageType.None)]
        [VariableTypeAttribute(typeof(string), false, false)]
        public VariableOrValueDataType rulesetId {
            get {
                return this._rulesetId;
            }
            set {
                this._rulesetId = value;
                this.IsValid(true);
            }
        }
        
        /// <summary>
        /// relative path to web service
        /// </summary>
        [VariableOrValueNotEmptyRuleAttribute()]
        [VariableTypeAttribute(typeof(string), false, false)]
        [System.ComponentModel.CategoryAttribute("relative url")]
        public VariableOrValueDataType Url {
            get {
                return this._Url;
            }
            set {
                this._Url = value;
                this.IsValid(true);
            }
        }
        
        /// <summary>
        /// token for overriding session settings
        /// </summary>
        [VariableTypeAttribute(typeof(ProxySecurityToken))]
        [System.ComponentModel.CategoryAttribute("Security")]
        public VariableOrValueDataType SecurityToken {
            get {
                return this._securityToken;
            }
            set {
                this._securityToken = value;
                this.IsValid(true);
            }
        }
        
        [PropertyIndex(0)]
        [System.ComponentModel.CategoryAttribute("Client Certificate")]
        public bool UseClientCertificate {
            get {
                return this.useClientCertificate;
            }
            set {
                this.useClientCertificate = value;
                this.IsValid(true);
            }
        }
        
        [HideIfValueIsAttribute("UseClientCertificate", false)]
        [PropertyIndex(1)]
        [System.ComponentModel.CategoryAttribute("Client Certificate")]
        public StoreName StoreName {
            get {
                return this._StoreName;
            }
            // Unlike the validated setters, this one does not call IsValid, because RunValidation
            // does not inspect the store settings.
            set {
                this._StoreName = value;
            }
        }
        
        [HideIfValueIsAttribute("UseClientCertificate", false)]
        [System.ComponentModel.CategoryAttribute("Client Certificate")]
        [PropertyIndex(2)]
        public StoreLocation StoreLocation {
            get {
                return this._StoreLocation;
            }
            set {
                this._StoreLocation = value;
            }
        }
        
        [HideIfValueIsAttribute("UseClientCertificate", false)]
        [System.ComponentModel.CategoryAttribute("Client Certificate")]
        [PropertyIndex(3)]
        public X509FindType FindType {
            get {
                return this._FindType;
            }
            set {
                this._FindType = value;
            }
        }
        
        [HideIfValueIsAttribute("UseClientCertificate", false)]
        [VariableTypeAttribute(typeof(string))]
        [System.ComponentModel.CategoryAttribute("Client Certificate")]
        [PropertyIndex(4)]
        public VariableOrValueDataType FindValue {
            get {
                return this._FindValue;
            }
            set {
                this._FindValue = value;
                this.IsValid(true);
            }
        }
        
        [System.ComponentModel.CategoryAttribute("outputs")]
        [PropertyIndex(0)]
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
        /// GetRulesetByRulesetIdResult
        /// </summary>
        [VariableTypeAttribute(typeof(RulesetData), false, true)]
        [System.ComponentModel.EditorAttribute(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        [System.ComponentModel.CategoryAttribute("outputs")]
        [StringNotEmptyRuleAttribute()]
        public string Result {
            get {
                return this._Result;
            }
            set {
                this._Result = value;
                this.IsValid(true);
            }
        }
        
        // Builds its list from two independent checks. A missing certificate search value is a
        // ShowStopper. An empty rulesetId is reported only when its usage asks for a value.
        protected override InvalidReason[] RunValidation() {
            InvalidReasonsList y = new InvalidReasonsList();
            
            if (this.useClientCertificate) {
                // The null test comes first so IsFilledIn is never called on a null FindValue.
                if ((this._FindValue == null) 
                            || (this._FindValue.IsFilledIn() == false)) {
                    y.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.ShowStopper, new string[] {
                                    "FindValue"}));
                }
            }
            if (_rulesetId.IsFilledIn() == false) {
                // ProcessAttribute requires a value, so this reason uses the constructor without
                // an explicit break level. Usage None adds no reason at all.
                if (_usage_Input_rulesetId == WebParamUsageType.ProcessAttribute) {
                    y.Add(new InvalidReason(this, "\'rulesetId\' must be filled in", new string[] {
                                    "rulesetId"}));
                }
                else if (_usage_Input_rulesetId == WebParamUsageType.ProcessAttributeAllowEmpty) {
                    // With ProcessAttributeAllowEmpty the empty value is legal, so the reason is
                    // NoBreak and only informs.
                    y.Add(new InvalidReason(this, "\'rulesetId\' is empty", BreakLevel.NoBreak, new string[] {
                                    "rulesetId"}));
                }
            }
            
            return y.GetInvalidReasons();
        }
        
        // The base state is written first. Every key here must match the key ReadFromStream looks
        // up, or that field silently falls back to its default on load.
        public override void WriteToStream(ObjectWriteStream stream) {
            base.WriteToStream(stream);
            stream.AddValue("_Url", this._Url);
            stream.AddValue("_Timeout", this._Timeout);
            stream.AddValue("_canReturnNull", this._canReturnNull);
            stream.AddValue("_Result", this._Result);
            stream.AddValue("_usage_Input_rulesetId", this._usage_Input_rulesetId);
            stream.AddValue("_rulesetId", this._rulesetId);
            stream.AddValue("StoreName", this._StoreName);
            stream.AddValue("StoreLocation", this._StoreLocation);
            stream.AddValue("FindType", this._FindType);
            stream.AddValue("FindValue", this._FindValue);
            stream.AddValue("useClientCertificate", useClientCertificate);
            stream.AddValue("_securityToken", this._securityToken);
        }
        
        // _Url, _Timeout and _Result are read unconditionally. Every other field is read only if
        // its key exists, so a stream without it keeps the field initializer. For example, a
        // stream lacking "StoreName" leaves StoreName.My in place.
        public override void ReadFromStream(ObjectReadStream stream) {
            base.ReadFromStream(stream);
            this._Url = ((VariableOrValueDataType)(stream.GetValue("_Url", typeof(VariableOrValueDataType))));
            this._Timeout = ((VariableOrValueDataType)(stream.GetValue("_Timeout", typeof(VariableOrValueDataType))));
            if (stream.ContainsValue("_canReturnNull")) {
                this._canReturnNull = stream.GetBoolean("_canReturnNull");
            }
            this._Result = ((string)(stream.GetValue("_Result", typeof(string))));
            if (stream.ContainsValue("_usage_Input_rulesetId")) {
                this._usage_Input_rulesetId = ((WebParamUsageType)(stream.GetValue("_usage_Input_rulesetId", typeof(WebParamUsageType))));
            }
            if (stream.ContainsValue("_rulesetId")) {
                this._rulesetId = ((VariableOrValueDataType)(stream.GetValue("_rulesetId", typeof(VariableOrValueDataType))));
            }
            if (stream.ContainsValue("StoreName")) {
                this._StoreName = stream.GetValue<StoreName>("StoreName");
            }
            if (stream.ContainsValue("StoreLocation")) {
                this._StoreLocation = stream.GetValue<StoreLocation>("StoreLocation");
            }
            if (stream.ContainsValue("FindType")) {
                this._FindType = stream.GetValue<X509FindType>("FindType");
            }
            if (stream.ContainsValue("FindValue")) {
                this._FindValue = stream.GetValue<VariableOrValueDataType>("FindValue");
            }
            if (stream.ContainsValue("useClientCertificate")) {
                this.useClientCertificate = stream.GetBoolean("useClientCertificate");
            }
            if (stream.ContainsValue("_securityToken")) {
                this._securityToken = ((VariableOrValueDataType)(stream.GetValue("_securityToken", typeof(VariableOrValueDataType))));
            }
        }
        
        // Returns one definition when Result names a variable, and an empty array when Result is
        // null or "". The definition's nullability follows CanReturnNull.
        public LogicBase.Core.Data.DataDefinition[] GetAddedData() {
            List<LogicBase.Core.Data.DataDefinition> dataDefs = new List<LogicBase.Core.Data.DataDefinition>();
            if ((this.Result != null) 
                        && (this.Result != "")) {
                dataDefs.Add(new LogicBase.Core.Data.DataDefinition(Result, typeof(RulesetData), false, CanReturnNull));
            }
            return dataDefs.ToArray();
        }
        
        // Any exception in the body, including the certificate and null-reply errors, is logged by
        // the catch below and rethrown. The "Null return is not allowed" error is therefore logged
        // twice when error logging is on.
        public override void Run(LogicBase.Core.Data.IData data) {
            try {
                object webParam = null;
                // The value is resolved before the usage is checked. With usage None it is then
                // overwritten by the null held in webParam.
                string rulesetId = ((string)(this.rulesetId.GetValue(data)));
                if (_usage_Input_rulesetId != WebParamUsageType.None) {
                    if (this.IsDebugEnabled) {
                        if (rulesetId != null) {
                            this.LogDebug(data,System.String.Format("Param {0} of type = {1} and value = {2}", "rulesetId", typeof(string), rulesetId));
                        }
                        else {
                            this.LogDebug(data,System.String.Format("Param {0} of type = {1} and value is NULL", "rulesetId", typeof(string)));
                        }
                    }
                }
                else {
                    // string is a reference type, so this test is false and the branch always ends
                    // with rulesetId set to null.
                    if (typeof(string).IsValueType) {
                        throw new System.Exception("ValueType webparam cannot be ignored");
                    }
                    rulesetId = ((string)(webParam));
                }
                string url = ((string)(this.Url.GetValue(data)));
                if (this.IsDebugEnabled) {
                    this.LogDebug(data, "Url = " + url);
                }
                // The unboxing cast requires the resolved timeout to be a boxed int. Any other
                // type throws InvalidCastException, which goes to the catch.
                int timeout = ((int)(this.Timeout.GetValue(data)));
                if (this.IsDebugEnabled) {
                    this.LogDebug(data, "Timeout = " + timeout);
                }
                ProxySecurityToken pst = null;
                // The token is resolved only when configured. Otherwise pst stays null and is
                // handed to ProxyFactory unchanged.
                if (_securityToken.IsFilledIn()) {
                    pst = ((ProxySecurityToken)(_securityToken.GetValue(data)));
                }
                // The proxy is configured with the resolved URL and timeout before any certificate
                // is attached or the method is called.
                RulesDataService serviceProxy = ((RulesDataService)(ProxyFactory.GetProxy(typeof(RulesDataService), ((IProxySecurityProvider)(pst)))));
                serviceProxy.Url = url;
                serviceProxy.Timeout = timeout;
                if (this.useClientCertificate) {
                    // The store is opened read-only, which is enough for the certificate search.
                    X509Store certStore = new X509Store(this.StoreName, this.StoreLocation);
                    certStore.Open(OpenFlags.ReadOnly);
                    // Passing true to Find keeps only certificates that pass validation, so an
                    // expired or untrusted match counts as not found. FindValue is passed as the
                    // raw resolved object, so its type must suit FindType, such as a string for
                    // FindBySubjectName.
                    X509Certificate2Collection certCollection = certStore.Certificates.Find(this.FindType, this.FindValue.GetValue(data), true);
                    // When several certificates match, only the first one in the collection is
                    // attached.
                    if (certCollection.Count < 1) {
                        throw new System.Exception("Client Certificate is not found!");
                    }
                    else {
                        serviceProxy.ClientCertificates.Add(((X509Certificate)(certCollection[0])));
                    }
                }
                // Method execution
                RulesetData result = serviceProxy.GetRulesetByRulesetId(rulesetId);
                // With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
                if (result != null || CanReturnNull) {
                    // A null reply reaches this line only when CanReturnNull is true, in which
                    // case the variable is set to null rather than left unset.
                    data[Result] = result;
                }
                else if (!CanReturnNull) {
                    // The error is logged here with the exception object and then thrown to the
                    // catch, which logs its message again.
                    Exception ex = new Exception("Null return is not allowed");
                    if (IsErrorEnabled) {
                        LogError(data, ex);
                    }
                    throw ex;
                }
                if (this.IsDebugEnabled) {
                    this.LogDebug(data, "done!");
                }
            }
            catch (System.Exception ex) {
                if (this.IsErrorEnabled) {
                    this.LogError(data, "Exception at Run method with message :" + ex.Message);
                }
                throw;
            }
        }
    }
}
