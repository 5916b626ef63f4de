namespace RulesDataServiceDynamicService {
    using LogicBase.Core;
    using LogicBase.Core.PropertySheets;
    using LogicBase.Core.Utilities.PropertySheets;
    using LogicBase.Core.Utilities.DynamicType;
    using LogicBase.Core.Data;
    using LogicBase.Core.Data.DataTypes;
    using LogicBase.Core.Data.TypeEditors;
    using LogicBase.Core.Security;
    using LogicBase.Core.Utilities;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Security.Cryptography.X509Certificates;
    using LogicBase.Framework;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    [VirtuosoComponentDescription()]
    [PropertyPageJoin("Directory Service", "Session")]
    [PropertyPageJoin("Advanced", "Others")]
    [PropertyPageJoin("Params Usage", "input params", "output params")]
    [PropertyPageOrder(new string[] { "Configuration", "Advanced", "Settings" })]
    [PropertyPageJoin("Configuration", "relative url", "headers", "inputs", "outputs")]
    [PropertyPageJoin("Security", "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security")]
    public class GetAllRulesActionMappingByKeysComponent : AbstractSinglePathProcessComponent, IStorable, ISinglePathDataAdded {
        
        private bool useClientCertificate;
        
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), ((object)(30000)));
        
        private WebParamUsageType _usage_Input_sessionID = ((WebParamUsageType)(Enum.Parse(typeof(WebParamUsageType), "Empty", true)));
        
        private VariableOrValueDataType _sessionID = new VariableOrValueDataType(typeof(String));
        
        private WebParamUsageType _usage_Input_mappingId = ((WebParamUsageType)(Enum.Parse(typeof(WebParamUsageType), "Empty", true)));
        
        private VariableOrValueDataType _mappingId = new VariableOrValueDataType(typeof(String));
        
        private WebParamUsageType _usage_Input_key1 = ((WebParamUsageType)(Enum.Parse(typeof(WebParamUsageType), "Empty", true)));
        
        private VariableOrValueDataType _key1 = new VariableOrValueDataType(typeof(String));
        
        private WebParamUsageType _usage_Input_key2 = ((WebParamUsageType)(Enum.Parse(typeof(WebParamUsageType), "Empty", true)));
        
        private VariableOrValueDataType _key2 = new VariableOrValueDataType(typeof(String));
        
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
        
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken));
        
        private StoreName _StoreName = ((StoreName)(Enum.Parse(typeof(StoreName), "My", true)));
        
        private StoreLocation _StoreLocation = ((StoreLocation)(Enum.Parse(typeof(StoreLocation), "CurrentUser", true)));
        
        private X509FindType _FindType = ((X509FindType)(Enum.Parse(typeof(X509FindType), "FindBySubjectName", true)));
        
        private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(String));
        
        private bool _canReturnNull;
        
        private string _Result = "GetAllRulesActionMappingByKeysComponentResult";
        
        public GetAllRulesActionMappingByKeysComponent() {
            if (DesignMode.IsInDesignMode) {
                this.Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
            }
        }
        
        [VariableTypeAttribute(typeof(int), false, false)]
        [Category("Others")]
        [VariableOrValueNotEmptyRule()]
        public VariableOrValueDataType Timeout {
            get {
                return this._Timeout;
            }
            set {
                this._Timeout = value;
                this.IsValid(true);
            }
        }
        
        [PropertyEditor(typeof(RadioButtonGroup))]
        [DisplayName("sessionID")]
        [Category("input params")]
        public WebParamUsageType Usage_Input_sessionID {
            get {
                return this._usage_Input_sessionID;
            }
            set {
                this._usage_Input_sessionID = value;
                this.IsValid(true);
            }
        }
        
        [Category("inputs")]
        [HideIfValueIs("Usage_Input_sessionID", WebParamUsageType.Skip)]
        [VariableTypeAttribute(typeof(String), false, false)]
        public VariableOrValueDataType sessionID {
            get {
                return this._sessionID;
            }
            set {
                this._sessionID = value;
                this.IsValid(true);
            }
        }
        
        [PropertyEditor(typeof(RadioButtonGroup))]
        [DisplayName("mappingId")]
        [Category("input params")]
        public WebParamUsageType Usage_Input_mappingId {
            get {
                return this._usage_Input_mappingId;
            }
            set {
                this._usage_Input_mappingId = value;
                this.IsValid(true);
            }
        }
        
        [Category("inputs")]
        [HideIfValueIs("Usage_Input_mappingId", WebParamUsageType.Skip)]
        [VariableTypeAttribute(typeof(String), false, false)]
        public VariableOrValueDataType mappingId {
            get {
                return this._mappingId;
            }
            set {
                this._mappingId = value;
                this.IsValid(true);
            }
        }
        
        [PropertyEditor(typeof(RadioButtonGroup))]
        [DisplayName("key1")]
        [Category("input params")]
        public WebParamUsageType Usage_Input_key1 {
            get {
                return this._usage_Input_key1;
            }
            set {
                this._usage_Input_key1 = value;
                this.IsValid(true);
            }
        }
        
        [Category("inputs")]
        [HideIfValueIs("Usage_Input_key1", WebParamUsageType.Skip)]
        [VariableTypeAttribute(typeof(String), false, false)]
        public VariableOrValueDataType key1 {
            get {
                return this._key1;
            }
            set {
                this._key1 = value;
                this.IsValid(true);
            }
        }
        
        [PropertyEditor(typeof(RadioButtonGroup))]
        [DisplayName("key2")]
        [Category("input params")]
        public WebParamUsageType Usage_Input_key2 {
            get {
                return this._usage_Input_key2;
            }
            set {
                this._usage_Input_key2 = value;
                this.IsValid(true);
            }
        }
        
        [Category("inputs")]
        [HideIfValueIs("Usage_Input_key2", WebParamUsageType.Skip)]
        [VariableTypeAttribute(typeof(String), false, false)]
        public VariableOrValueDataType key2 {
            get {
                return this._key2;
            }
            set {
                this._key2 = value;
                this.IsValid(true);
            }
        }
        
        [VariableTypeAttribute(typeof(string), false, false)]
        [Category("relative url")]
        [VariableOrValueNotEmptyRule()]
        public VariableOrValueDataType Url {
            get {
                return this._Url;
            }
            set {
                this._Url = value;
                this.IsValid(true);
            }
        }
        
        [VariableTypeAttribute(typeof(LogicBase.Components.Default.Security.ProxySecurityToken))]
        [Category("Security")]
        public VariableOrValueDataType SecurityToken {
            get {
                return this._securityToken;
            }
            set {
                this._securityToken = value;
                this.IsValid(true);
            }
        }
        
        [Category("Client Certificate")]
        [PropertyIndex(0)]
        public bool UseClientCertificate {
            get {
                return this.useClientCertificate;
            }
            set {
                this.useClientCertificate = value;
                this.IsValid(true);
            }
        }
        
        [HideIfValueIs("UseClientCertificate", false)]
        [Category("Client Certificate")]
        [PropertyIndex(1)]
        public StoreName StoreName {
            get {
                return this._StoreName;
            }
            set {
                this._StoreName = value;
            }
        }
        
        [HideIfValueIs("UseClientCertificate", false)]
        [Category("Client Certificate")]
        [PropertyIndex(2)]
        public StoreLocation StoreLocation {
            get {
                return this._StoreLocation;
            }
            set {
                this._StoreLocation = value;
            }
        }
        
        [HideIfValueIs("UseClientCertificate", false)]
        [Category("Client Certificate")]
        [PropertyIndex(3)]
        public X509FindType FindType {
            get {
                return this._FindType;
            }
            set {
                this._FindType = value;
            }
        }
        
        [VariableTypeAttribute(typeof(String))]
        [HideIfValueIs("UseClientCertificate", false)]
        [Category("Client Certificate")]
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
        
        [Category("outputs")]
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
        
        [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        [StringNotEmptyRule()]
        [VariableTypeAttribute(typeof(RuleActionMappingValues), false, true)]
        [Category("outputs")]
        public string Result {
            get {
                return this._Result;
            }
            set {
                this._Result = value;
                this.IsValid(true);
            }
        }
        
        protected override InvalidReason[] RunValidation() {
            InvalidReasonsList invalidReasonsList = new InvalidReasonsList();
            if (this.useClientCertificate) {
                if (((this._FindValue != null) 
                            && this._FindValue.IsFilledIn())) {
                }
                else {
                    invalidReasonsList.Add(new InvalidReason(this, "Client Certificate not set", LogicBase.Framework.BreakLevel.Error1, new string[] {
                                    "FindValue"}));
                }
            }
            if (!this._sessionID.IsFilledIn()) {
                if ((this._usage_Input_sessionID == WebParamUsageType.Custom)) {
                    invalidReasonsList.Add(new InvalidReason(this, "\'sessionID\' must be filled in", new string[] {
                                    "sessionID"}));
                }
                else {
                    if ((this._usage_Input_sessionID == WebParamUsageType.Empty)) {
                        invalidReasonsList.Add(new InvalidReason(this, "\'sessionID\' is empty", LogicBase.Framework.BreakLevel.Warning, new string[] {
                                        "sessionID"}));
                    }
                }
            }
            if (!this._mappingId.IsFilledIn()) {
                if ((this._usage_Input_mappingId == WebParamUsageType.Custom)) {
                    invalidReasonsList.Add(new InvalidReason(this, "\'mappingId\' must be filled in", new string[] {
                                    "mappingId"}));
                }
                else {
                    if ((this._usage_Input_mappingId == WebParamUsageType.Empty)) {
                        invalidReasonsList.Add(new InvalidReason(this, "\'mappingId\' is empty", LogicBase.Framework.BreakLevel.Warning, new string[] {
                                        "mappingId"}));
                    }
                }
            }
            if (!this._key1.IsFilledIn()) {
                if ((this._usage_Input_key1 == WebParamUsageType.Custom)) {
                    invalidReasonsList.Add(new InvalidReason(this, "\'key1\' must be filled in", new string[] {
                                    "key1"}));
                }
                else {
                    if ((this._usage_Input_key1 == WebParamUsageType.Empty)) {
                        invalidReasonsList.Add(new InvalidReason(this, "\'key1\' is empty", LogicBase.Framework.BreakLevel.Warning, new string[] {
                                        "key1"}));
                    }
                }
            }
            if (!this._key2.IsFilledIn()) {
                if ((this._usage_Input_key2 == WebParamUsageType.Custom)) {
                    invalidReasonsList.Add(new InvalidReason(this, "\'key2\' must be filled in", new string[] {
                                    "key2"}));
                }
                else {
                    if ((this._usage_Input_key2 == WebParamUsageType.Empty)) {
                        invalidReasonsList.Add(new InvalidReason(this, "\'key2\' is empty", LogicBase.Framework.BreakLevel.Warning, new string[] {
                                        "key2"}));
                    }
                }
            }
            return invalidReasonsList.GetInvalidReasons();
        }
        
        public override void WriteToStream(ObjectWriteStream stream) {
            base.WriteToStream(stream);
            stream.AddValue("_Url", this._Url);
            stream.AddValue("_Timeout", this._Timeout);
            stream.AddValue("_canReturnNull", this._canReturnNull);
            stream.AddValue("_Result", this._Result);
            stream.AddValue("_usage_Input_sessionID", this._usage_Input_sessionID);
            stream.AddValue("_sessionID", this._sessionID);
            stream.AddValue("_usage_Input_mappingId", this._usage_Input_mappingId);
            stream.AddValue("_mappingId", this._mappingId);
            stream.AddValue("_usage_Input_key1", this._usage_Input_key1);
            stream.AddValue("_key1", this._key1);
            stream.AddValue("_usage_Input_key2", this._usage_Input_key2);
            stream.AddValue("_key2", this._key2);
            stream.AddValue("StoreName", this._StoreName);
            stream.AddValue("StoreLocation", this._StoreLocation);
            stream.AddValue("FindType", this._FindType);
            stream.AddValue("FindValue", this._FindValue);
            stream.AddValue("useClientCertificate", this.useClientCertificate);
            stream.AddValue("_securityToken", this._securityToken);
        }
        
        public override void ReadFromStream(ObjectReadStream stream) {
            base.ReadFromStream(stream);
            this._Url = ((VariableOrValueDataType)(stream.GetValue("_Url", typeof(VariableOrValueDataType))));
            this._Timeout = ((VariableOrValueDataType)(stream.GetValue("_Timeout", typeof(VariableOrValueDataType))));
            if (stream.ContainsValue("_canReturnNull")) {
                this._canReturnNull = stream.GetBoolean("_canReturnNull");
            }
            this._Result = ((string)(stream.GetValue("_Result", typeof(string))));
            if (stream.ContainsValue("_usage_Input_sessionID")) {
                this._usage_Input_sessionID = ((WebParamUsageType)(stream.GetValue("_usage_Input_sessionID", typeof(WebParamUsageType))));
            }
            if (stream.ContainsValue("_sessionID")) {
                this._sessionID = ((VariableOrValueDataType)(stream.GetValue("_sessionID", typeof(VariableOrValueDataType))));
            }
            if (stream.ContainsValue("_usage_Input_mappingId")) {
                this._usage_Input_mappingId = ((WebParamUsageType)(stream.GetValue("_usage_Input_mappingId", typeof(WebParamUsageType))));
            }
            if (stream.ContainsValue("_mappingId")) {
                this._mappingId = ((VariableOrValueDataType)(stream.GetValue("_mappingId", typeof(VariableOrValueDataType))));
            }
            if (stream.ContainsValue("_usage_Input_key1")) {
                this._usage_Input_key1 = ((WebParamUsageType)(stream.GetValue("_usage_Input_key1", typeof(WebParamUsageType))));
            }
            if (stream.ContainsValue("_key1")) {
                this._key1 = ((VariableOrValueDataType)(stream.GetValue("_key1", typeof(VariableOrValueDataType))));
            }
            if (stream.ContainsValue("_usage_Input_key2")) {
                this._usage_Input_key2 = ((WebParamUsageType)(stream.GetValue("_usage_Input_key2", typeof(WebParamUsageType))));
            }
            if (stream.ContainsValue("_key2")) {
                this._key2 = ((VariableOrValueDataType)(stream.GetValue("_key2", typeof(VariableOrValueDataType))));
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
        
        public DataDefinition[] GetAddedData() {
            List<DataDefinition> items = new List<DataDefinition>();
            if (((this.Result != null) 
                        && (this.Result != ""))) {
                items.Add(new DataDefinition(this.Result, typeof(RuleActionMappingValues), false, this.CanReturnNull));
            }
            return items.ToArray();
        }
        
        public override void Run(IData data) {
            try {
                object __usageIgnoredData = null;
                RuleActionMappingValues result = null;
                String _sessionIDValue = ((String)(this.sessionID.GetValue(data)));
                if ((this._usage_Input_sessionID != WebParamUsageType.Skip)) {
                    if (this.IsDebugEnabled) {
                        if ((_sessionIDValue != null)) {
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "sessionID", typeof(String), _sessionIDValue));
                        }
                        else {
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "sessionID", typeof(String)));
                        }
                    }
                }
                else {
                    if (typeof(String).IsValueType) {
                        throw new Exception("ValueType webparam cannot be ignored");
                    }
                    _sessionIDValue = ((String)(__usageIgnoredData));
                }
                String _mappingIdValue = ((String)(this.mappingId.GetValue(data)));
                if ((this._usage_Input_mappingId != WebParamUsageType.Skip)) {
                    if (this.IsDebugEnabled) {
                        if ((_mappingIdValue != null)) {
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "mappingId", typeof(String), _mappingIdValue));
                        }
                        else {
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "mappingId", typeof(String)));
                        }
                    }
                }
                else {
                    if (typeof(String).IsValueType) {
                        throw new Exception("ValueType webparam cannot be ignored");
                    }
                    _mappingIdValue = ((String)(__usageIgnoredData));
                }
                String _key1Value = ((String)(this.key1.GetValue(data)));
                if ((this._usage_Input_key1 != WebParamUsageType.Skip)) {
                    if (this.IsDebugEnabled) {
                        if ((_key1Value != null)) {
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "key1", typeof(String), _key1Value));
                        }
                        else {
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "key1", typeof(String)));
                        }
                    }
                }
                else {
                    if (typeof(String).IsValueType) {
                        throw new Exception("ValueType webparam cannot be ignored");
                    }
                    _key1Value = ((String)(__usageIgnoredData));
                }
                String _key2Value = ((String)(this.key2.GetValue(data)));
                if ((this._usage_Input_key2 != WebParamUsageType.Skip)) {
                    if (this.IsDebugEnabled) {
                        if ((_key2Value != null)) {
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "key2", typeof(String), _key2Value));
                        }
                        else {
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "key2", typeof(String)));
                        }
                    }
                }
                else {
                    if (typeof(String).IsValueType) {
                        throw new Exception("ValueType webparam cannot be ignored");
                    }
                    _key2Value = ((String)(__usageIgnoredData));
                }
                string UrlValue = ((string)(this.Url.GetValue(data)));
                if (this.IsDebugEnabled) {
                    this.LogDebug(data, ("Url = " 
                                    + UrlValue));
                }
                int TimeoutValue = ((int)(this.Timeout.GetValue(data)));
                if (this.IsDebugEnabled) {
                    this.LogDebug(data, ("Timeout = " 
                                    + TimeoutValue.ToString()));
                }
                LogicBase.Components.Default.Security.ProxySecurityToken proxySecurityToken = null;
                if (_securityToken.IsFilledIn()) {
                    proxySecurityToken = ((LogicBase.Components.Default.Security.ProxySecurityToken)(this._securityToken.GetValue(data)));
                }
                RulesDataService theProxy = ((RulesDataService)(LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(RulesDataService), proxySecurityToken)));
                theProxy.Url = UrlValue;
                theProxy.Timeout = TimeoutValue;
                if (this.useClientCertificate) {
                    X509Store X509store = new X509Store(this.StoreName, this.StoreLocation);
                    X509store.Open(OpenFlags.ReadOnly);
                    X509Certificate2Collection X509certificates = X509store.Certificates.Find(this.FindType, this.FindValue.GetValue(data), true);
                    if ((X509certificates.Count < 1)) {
                        throw new Exception("Client Certificate is not found!");
                    }
                    theProxy.ClientCertificates.Add(X509certificates[0]);
                }
                result = theProxy.GetAllRulesActionMappingByKeys(_sessionIDValue, _mappingIdValue, _key1Value, _key2Value);
                if ((result != null) || this.CanReturnNull) {
                    data[this.Result] = result;
                }
                else {
                    if ((this.CanReturnNull == false)) {
                        Exception e = new Exception("Null return is not allowed");
                        if (this.IsErrorEnabled) {
                            this.LogError(data, e);
                        }
                        throw e;
                    }
                }
                if (this.IsDebugEnabled) {
                    this.LogDebug(data, "done!");
                }
            }
            catch (System.Exception ex) {
                if (this.IsErrorEnabled) {
                    this.LogError(data, ("Exception at Run method with message :" 
                                    + ex.Message));
                }
                throw;
            }
        }
    }

	[System.CodeDom.Compiler.GeneratedCodeAttribute("LogicBase.Tool.Generator", "7.5.2001.0")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://transparentlogic.com/ensemble")]
	[System.FlagsAttribute()]
	public enum DataEventType {
		
		None = 0,
		
		CommentAdded = 1,
		
		ContactAdded = 2,
		
		DocumentAdded = 3,
		
		ProcessReferenceCreated = 4,
		
		ProcessRelationshipCreated = 5,
		
		TaskAssignmentChanged = 6,
		
		TaskCreated = 7,
		
		TaskCompleted = 8,
		
		SLAMissed = 9,
		
		SLACompletedLate = 10,
		
		AllTaskEvents = 11,
		
		AllSLA = 12,
		
		AllEvents = 13,
	}
}
