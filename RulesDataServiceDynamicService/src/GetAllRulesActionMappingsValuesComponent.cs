/*
 * Calls the rules data service operation GetAllRulesActionMappingsValues with a session ID and
 * stores the returned RuleActionMappingValues array in the process data under the variable named
 * by Result. At design time the properties hold settings for the URL, timeout, session ID,
 * security token and an optional client certificate. Each of these settings is either a literal
 * value or a variable. Most setters re-run validation, and RunValidation turns missing values into
 * invalid reasons. WriteToStream and ReadFromStream save and restore the settings under fixed
 * keys. GetAddedData declares the output variable, and Run resolves every setting against the
 * current data, builds the proxy and makes the call.
 */
using System;
using System.IO;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using LogicBase.Core;
using LogicBase.Core.Util;
using LogicBase.Core.Data;
using LogicBase.Framework;
using LogicBase.Core.Security;
using LogicBase.Core.Drawing;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.DynamicType;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Components.Default.Security;

namespace RulesDataServiceDynamicService {
    /// <summary>
    /// These attributes group property-sheet categories into pages. For example, the "relative
    /// url", "headers", "inputs" and "outputs" categories show together on the Configuration page,
    /// which comes first in the page order.
    /// </summary>
    [VirtuosoComponentDescription()]
    [PropertyPageOrder(new string[] {
    "Configuration",
    "Advanced",
    "Settings"})]
    [PropertyPageJoin("Directory Service", new string[] {
    "Session"})]
    [PropertyPageJoin("Configuration", new string[] {
    "relative url",
    "headers",
    "inputs",
    "outputs"})]
    [PropertyPageJoin("Advanced", new string[] {
    "Others"})]
    [PropertyPageJoin("Security", new string[] {
    "Client Credentials",
    "Service Credentials",
    "Request",
    "Response",
    "Fault",
    "More Security"})]
    [PropertyPageJoin("Params Usage", new string[] {
    "input params",
    "output params"})]
    public class GetAllRulesActionMappingsValuesComponent : AbstractSinglePathProcessComponent, IStorable, ISinglePathDataAdded {
        // The default URL is set only when the component is created in the designer. At run time
        // the URL comes from the value restored by ReadFromStream.
        public GetAllRulesActionMappingsValuesComponent() {
            if (DesignMode.IsInDesignMode) {
                Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
            }
        }
        
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
        
        // The default of 30000 is handed unchanged to the proxy's Timeout in Run.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 30000);
        
        // When false, a null reply from the service throws in Run. GetAddedData also passes this
        // flag on with the output definition.
        private bool _canReturnNull;
        
        // The default is FromProcess. This choice decides whether an empty sessionID is a Mustfix
        // error, a plain error or nothing at all. Ignored also makes Run send null in place of the
        // resolved value.
        private WebParamUsageType _usage_Input_sessionID = WebParamUsageType.FromProcess;
        
        private VariableOrValueDataType _sessionID = new VariableOrValueDataType(typeof(string));
        
        // _StoreName, _StoreLocation and _FindType default to the current user's personal store,
        // searched by subject name. Run reads them only when useClientCertificate is true.
        private StoreName _StoreName = StoreName.My;
        
        private StoreLocation _StoreLocation = StoreLocation.CurrentUser;
        
        private X509FindType _FindType = X509FindType.FindBySubjectName;
        
        private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(string));
        
        // This is the name of the data variable that receives the reply. If it is null or empty,
        // GetAddedData declares no output.
        private string _Result = "GetAllRulesActionMappingsValuesComponentResult";
        
        private bool useClientCertificate;
        
        // When not filled in, Run passes a null token to ProxyFactory.
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
        
        [Category("Others")]
        [VariableOrValueNotEmptyRule()]
        [VariableType(typeof(int), false, false)]
        public VariableOrValueDataType Timeout {
            get {
                return _Timeout;
            }
            set {
                _Timeout = value;
                IsValid(true);
            }
        }
        
        [Category("input params")]
        [DisplayName("sessionID")]
        [PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        public WebParamUsageType Usage_Input_sessionID {
            get {
                return _usage_Input_sessionID;
            }
            set {
                _usage_Input_sessionID = value;
                IsValid(true);
            }
        }
        
        // This field is hidden in the property sheet while Usage_Input_sessionID is Ignored.
        [Category("inputs")]
        [HideIfValueIs("Usage_Input_sessionID", WebParamUsageType.Ignored)]
        [VariableType(typeof(string), false, false)]
        public VariableOrValueDataType sessionID {
            get {
                return _sessionID;
            }
            set {
                _sessionID = value;
                IsValid(true);
            }
        }
        
        [Category("relative url")]
        [VariableType(typeof(string), false, false)]
        [VariableOrValueNotEmptyRule()]
        public VariableOrValueDataType Url {
            get {
                return _Url;
            }
            set {
                _Url = value;
                IsValid(true);
            }
        }
        
        [VariableType(typeof(ProxySecurityToken))]
        [Category("Security")]
        public VariableOrValueDataType SecurityToken {
            get {
                return _securityToken;
            }
            set {
                _securityToken = value;
                IsValid(true);
            }
        }
        
        // Setting this to true shows the four certificate fields below it. It also makes
        // RunValidation require FindValue.
        [PropertyIndex(0)]
        [Category("Client Certificate")]
        public bool UseClientCertificate {
            get {
                return useClientCertificate;
            }
            set {
                useClientCertificate = value;
                IsValid(true);
            }
        }
        
        [HideIfValueIs("UseClientCertificate", false)]
        [PropertyIndex(1)]
        [Category("Client Certificate")]
        public StoreName StoreName {
            // RunValidation reads none of StoreName, StoreLocation or FindType, and these setters
            // do not call IsValid.
            get {
                return _StoreName;
            }
            set {
                _StoreName = value;
            }
        }
        
        [HideIfValueIs("UseClientCertificate", false)]
        [Category("Client Certificate")]
        [PropertyIndex(2)]
        public StoreLocation StoreLocation {
            get {
                return _StoreLocation;
            }
            set {
                _StoreLocation = value;
            }
        }
        
        [Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
        [PropertyIndex(3)]
        public X509FindType FindType {
            get {
                return _FindType;
            }
            set {
                _FindType = value;
            }
        }
        
        // At run time this is resolved and used as the search value for FindType in the chosen
        // store.
        [HideIfValueIs("UseClientCertificate", false)]
        [PropertyIndex(4)]
        [Category("Client Certificate")]
        [VariableType(typeof(string))]
        public VariableOrValueDataType FindValue {
            get {
                return _FindValue;
            }
            set {
                _FindValue = value;
                IsValid(true);
            }
        }
        
        [Category("outputs")]
        [PropertyIndex(0)]
        public bool CanReturnNull {
            get {
                return _canReturnNull;
            }
            set {
                _canReturnNull = value;
                IsValid(true);
            }
        }
        
        // StringNotEmptyRule flags an empty name. The variable it names is declared by
        // GetAddedData and written by Run.
        [Category("outputs")]
        [StringNotEmptyRule()]
        [VariableType(typeof(RuleActionMappingValues), true, true)]
        [Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string Result {
            get {
                return _Result;
            }
            set {
                _Result = value;
                IsValid(true);
            }
        }
        
        // Builds the list of invalid reasons from the current field values. A missing FindValue
        // only produces a Warning, and only while the client certificate is in use.
        protected override InvalidReason[] RunValidation() {
            InvalidReasonsList result = new InvalidReasonsList();
            if (useClientCertificate) {
                if (((_FindValue == null) 
                            || !_FindValue.IsFilledIn())) {
                    
                    result.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.Warning, new string[] {
                                        "FindValue"}));
                }
            }
            // An empty sessionID is judged by its usage. Mandatory adds a reason without an
            // explicit break level, FromProcess adds a Mustfix reason, and Ignored adds nothing.
            if (!_sessionID.IsFilledIn()) {
                if ((_usage_Input_sessionID == WebParamUsageType.Mandatory)) {
                    
                    result.Add(new InvalidReason(this, "\'sessionID\' must be filled in", new string[] {
                                        "sessionID"}));
                }
                else if ((_usage_Input_sessionID == WebParamUsageType.FromProcess)) {
                    
                    result.Add(new InvalidReason(this, "\'sessionID\' is empty", BreakLevel.Mustfix, new string[] {
                                        "sessionID"}));
                }
            }
            return result.GetInvalidReasons();
        }
        
        // The keys written here must match the ones ReadFromStream looks up. The certificate keys
        // have no leading underscore, so renaming a key would orphan values that were already
        // saved.
        public override void WriteToStream(ObjectWriteStream stream) {
            base.WriteToStream(stream);
            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);
            stream.AddValue("_canReturnNull", _canReturnNull);
            stream.AddValue("_Result", _Result);
            stream.AddValue("_usage_Input_sessionID", _usage_Input_sessionID);
            stream.AddValue("_sessionID", _sessionID);
            stream.AddValue("StoreName", _StoreName);
            stream.AddValue("StoreLocation", _StoreLocation);
            stream.AddValue("FindType", _FindType);
            stream.AddValue("FindValue", _FindValue);
            stream.AddValue("useClientCertificate", useClientCertificate);
            stream.AddValue("_securityToken", _securityToken);
        }
        
        // _Url, _Timeout and _Result are read without a presence check. Every other key is guarded
        // by ContainsValue, so a stream lacking that key leaves the field at its initializer
        // default. For example, useClientCertificate stays false and _usage_Input_sessionID stays
        // FromProcess.
        public override void ReadFromStream(ObjectReadStream stream) {
            base.ReadFromStream(stream);
            _Url = ((VariableOrValueDataType)(stream.GetValue("_Url", typeof(VariableOrValueDataType))));
            _Timeout = ((VariableOrValueDataType)(stream.GetValue("_Timeout", typeof(VariableOrValueDataType))));
            if (stream.ContainsValue("_canReturnNull")) {
                _canReturnNull = stream.GetBoolean("_canReturnNull");
            }
            _Result = ((string)(stream.GetValue("_Result", typeof(string))));
            if (stream.ContainsValue("_usage_Input_sessionID")) {
                _usage_Input_sessionID = ((WebParamUsageType)(stream.GetValue("_usage_Input_sessionID", typeof(WebParamUsageType))));
            }
            if (stream.ContainsValue("_sessionID")) {
                _sessionID = ((VariableOrValueDataType)(stream.GetValue("_sessionID", typeof(VariableOrValueDataType))));
            }
            if (stream.ContainsValue("StoreName")) {
                _StoreName = ((StoreName)(stream.GetValue<StoreName>("StoreName")));
            }
            if (stream.ContainsValue("StoreLocation")) {
                _StoreLocation = ((StoreLocation)(stream.GetValue<StoreLocation>("StoreLocation")));
            }
            if (stream.ContainsValue("FindType")) {
                _FindType = ((X509FindType)(stream.GetValue<X509FindType>("FindType")));
            }
            if (stream.ContainsValue("FindValue")) {
                _FindValue = ((VariableOrValueDataType)(stream.GetValue<VariableOrValueDataType>("FindValue")));
            }
            if (stream.ContainsValue("useClientCertificate")) {
                useClientCertificate = stream.GetBoolean("useClientCertificate");
            }
            if (stream.ContainsValue("_securityToken")) {
                _securityToken = ((VariableOrValueDataType)(stream.GetValue("_securityToken", typeof(VariableOrValueDataType))));
            }
        }
        
        // Returns either an empty array, when Result is null or "", or a single definition. That
        // definition uses the Result name, the RuleActionMappingValues type, the value true, and
        // CanReturnNull.
        public DataDefinition[] GetAddedData() {
            List<DataDefinition> result = new List<DataDefinition>();
            if (((Result != null) 
                        && (Result != ""))) {
                result.Add(new DataDefinition(this.Result, typeof(RuleActionMappingValues), true, this.CanReturnNull));
            }
            return result.ToArray();
        }
        
        // Resolves the inputs against data in this order: session ID, URL, timeout, then token. It
        // then configures the proxy, optionally attaches a certificate, calls the service, and
        // stores or rejects the reply. Any exception is logged and rethrown.
        public override void Run(IData data) {
            try {
                object __webParamValue = null;
                // The value is resolved even when the parameter is Ignored. In that case it is
                // overwritten with null in the else branch.
                string __sessionID_paramValue = ((string)(sessionID.GetValue(data)));
                if ((this._usage_Input_sessionID != WebParamUsageType.Ignored)) {
                    if (IsDebugEnabled) {
                        if ((__sessionID_paramValue != null)) {
                            this.LogDebug(data, (("Param " + "sessionID") 
                                            + (((" of type = " + typeof(string)) + " and value = ") + __sessionID_paramValue)));
                        }
                        else {
                            this.LogDebug(data, (("Param " + "sessionID") 
                                            + (" of type = " + (typeof(string) + " and value is NULL"))));
                        }
                    }
                }
                else {
                    // string is not a value type, so this check passes. The parameter is then sent
                    // as null, taken from __webParamValue.
                    if (typeof(string).IsValueType) {
                        throw new System.Exception("ValueType webparam cannot be ignored");
                    }
                    __sessionID_paramValue = ((string)(__webParamValue));
                }
                string _actual_Url = ((string)(Url.GetValue(data)));
                if (IsDebugEnabled) {
                    this.LogDebug(data, ("Url = " + _actual_Url));
                }
                // The resolved value is cast to int. A resolved value that is not a boxed int
                // makes this cast throw, and the catch below handles it.
                int _actual_Timeout = ((int)(Timeout.GetValue(data)));
                if (IsDebugEnabled) {
                    this.LogDebug(data, ("Timeout = " + _actual_Timeout.ToString()));
                }
                // The token is resolved only when the field is filled in. Otherwise null is passed
                // to ProxyFactory.GetProxy.
                ProxySecurityToken _actualSecurityToken = null;
                if (_securityToken.IsFilledIn()) {
                    _actualSecurityToken = ((ProxySecurityToken)(_securityToken.GetValue(data)));
                }
                // URL and timeout are set on the proxy after it is obtained, so they override
                // whatever the factory set.
                RulesDataService _actProxyRulesDataService = ((RulesDataService)(ProxyFactory.GetProxy(typeof(RulesDataService), _actualSecurityToken)));
                _actProxyRulesDataService.Url = _actual_Url;
                _actProxyRulesDataService.Timeout = _actual_Timeout;
                if (useClientCertificate) {
                    // The store is opened read-only. Find is called with validOnly true, so only
                    // certificates that pass validation match, and the first match is attached.
                    X509Store store = new X509Store(StoreName, StoreLocation);
                    store.Open(OpenFlags.ReadOnly);
                    X509Certificate2Collection certs = store.Certificates.Find(FindType, FindValue.GetValue(data), true);
                    // With no matching certificate the run fails here, before the service is
                    // called.
                    if ((certs.Count < 1)) {
                        throw new System.Exception("Client Certificate is not found!");
                    }
                    _actProxyRulesDataService.ClientCertificates.Add(certs[0]);
                }
                RuleActionMappingValues[] result = _actProxyRulesDataService.GetAllRulesActionMappingsValues(__sessionID_paramValue);
                // With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
                if (((result != null) || this.CanReturnNull)) {
                    data[Result] = result;
                }
                else if ((this.CanReturnNull) 
                            == false) {
                    // When error logging is on, this exception is logged here and then logged
                    // again by the catch block below.
                    System.Exception x = new System.Exception("Null return is not allowed");
                    if (IsErrorEnabled) {
                        this.LogError(data, x);
                    }
                    throw x;
                }
                if (IsDebugEnabled) {
                    this.LogDebug(data, "done!");
                }
            }
            catch (System.Exception _exception) {
                // Only the message is logged here. The plain rethrow keeps the original exception
                // and its stack trace for the caller.
                if (IsErrorEnabled) {
                    this.LogError(data, ("Exception at Run method with message :" + _exception.Message));
                }
                throw;
            }
        }
    }
}
