/*
 * Runs one call to a rules data web service as a step in a process: it reads a sessionID and a
 * mappingId from the process data and passes them to the service proxy's
 * GetRuleActionMappingValues. The returned array is stored back into the data under the variable
 * name held in Result. Designer-facing properties feed two groups of methods. RunValidation
 * reports configuration problems, and WriteToStream and ReadFromStream persist the settings under
 * matching keys. GetAddedData declares the output variable to later steps. At run time, Run
 * resolves every value against the current data, builds and configures the proxy, optionally
 * attaches a client certificate, then makes the call.
 */
namespace RulesDataServiceDynamicService {
    using LogicBase.Core;
    using LogicBase.Framework;
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Security.Cryptography.X509Certificates;
    using LogicBase.Core.Utilities.DynamicType;
    using LogicBase.Core.Utilities;
    using LogicBase.Core.Data.DataTypes;
    using LogicBase.Core.Data.Xml;
    using LogicBase.Core.Data;
    using LogicBase.Core.PropertySheets;
    using LogicBase.Core.Utilities.PropertySheets;
    using LogicBase.Core.Converters;
    using LogicBase.Core.Security;

    [LogicBase.Core.PropertySheets.PropertyPageJoin("Advanced", "Others")]
    [PropertyPageOrder("Configuration", "Advanced", "Settings")]
    [LogicBase.Core.Utilities.DynamicType.VirtuosoComponentDescription]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Configuration", "relative url", "headers", "inputs", "outputs")]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Directory Service", "Session")]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Security", "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security")]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Params Usage", "input params", "output params")]
    public class GetRuleActionMappingValuesComponent : AbstractSinglePathProcessComponent, LogicBase.Framework.IStorable, LogicBase.Core.ISinglePathDataAdded, LogicBase.Core.ISinglePathComponent, LogicBase.Core.IOrchestrationComponent, LogicBase.Framework.IValidWithNofication, LogicBase.Framework.IValid {
        /// <summary>
        /// When true, Run opens the certificate store picked by StoreName and StoreLocation and
        /// attaches the first certificate matching FindType and FindValue. RunValidation then also
        /// requires FindValue to be filled in.
        /// </summary>
        private bool useClientCertificate = false;
        /// <summary>
        /// Resolved to an int in Run and assigned unchanged to the proxy's Timeout.
        /// </summary>
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(System.Int32), 30000);
        /// <summary>
        /// Each usage value (Mandatory, Optional or Ignored) sets how severe the empty-value reason
        /// in RunValidation is. It also decides whether Run passes the resolved input or null.
        /// </summary>
        private WebParamUsageType _usage_Input_sessionID = WebParamUsageType.Optional;
        private VariableOrValueDataType _sessionID = new VariableOrValueDataType(typeof(System.String));
        private WebParamUsageType _usage_Input_mappingId = WebParamUsageType.Optional;
        private VariableOrValueDataType _mappingId = new VariableOrValueDataType(typeof(System.String));
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(System.String));
        /// <summary>
        /// Left empty, this gives a null security provider when the proxy is created in Run.
        /// </summary>
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken));
        private StoreName _StoreName = StoreName.My;
        private StoreLocation _StoreLocation = StoreLocation.CurrentUser;
        private X509FindType _FindType = X509FindType.FindBySubjectName;
        private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(System.String));
        private bool _canReturnNull = false;
        /// <summary>
        /// This is the name of the process variable that receives the service result, not the
        /// result itself.
        /// </summary>
        private string _Result = "GetRuleActionMappingValuesComponentResult";

        public GetRuleActionMappingValuesComponent() {
            // The default endpoint is seeded only in the designer, so a new instance shows a
            // starting URL. A deserialized instance gets its Url from ReadFromStream instead.
            if (DesignMode.IsInDesignMode) {
                this.Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
            }
        }
        
        [Category("Others")]
        [VariableType(typeof(System.Int32), false, false)]
        [VariableOrValueNotEmptyRule()]
        public VariableOrValueDataType Timeout {
            get {
                return _Timeout;
            }
            set {
                _Timeout = value;
                // Validation is triggered after each change, so the reasons built by RunValidation
                // reflect the new value.
                this.IsValid(true);
            }
        }

        [LogicBase.Core.PropertySheets.PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        [Category("input params")]
        [DisplayName("sessionID")]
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
        [VariableType(typeof(System.String), false, false)]
        [HideIfValueIs("Usage_Input_sessionID", WebParamUsageType.Ignored)]
        public VariableOrValueDataType sessionID {
            get {
                return this._sessionID;
            }
            set {
                this._sessionID = value;
                this.IsValid(true);
            }
        }
        
        [LogicBase.Core.PropertySheets.PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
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

        [VariableType(typeof(System.String), false, false)]
        [HideIfValueIs("Usage_Input_mappingId", WebParamUsageType.Ignored)]
        [Category("inputs")]
        public VariableOrValueDataType mappingId {
            get {
                return this._mappingId;
            }
            set {
                this._mappingId = value;
                this.IsValid(true);
            }
        }
        
        [VariableType(typeof(System.String), false, false)]
        [VariableOrValueNotEmptyRule()]
        [Category("relative url")]
        public VariableOrValueDataType Url {
            get {
                return _Url;
            }
            set {
                _Url = value;
                this.IsValid(true);
            }
        }
    
        [VariableType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken))]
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
                return useClientCertificate;
            }
            set {
                useClientCertificate = value;
                this.IsValid(true);
            }
        }
        
        [PropertyIndex(1)]
        [Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
        public StoreName StoreName {
            get {
                return _StoreName;
            }
            set {
                // Unlike most setters, this one does not re-run validation, since RunValidation
                // never reads the store, location or find type.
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
        [PropertyIndex(3)]
        [HideIfValueIs("UseClientCertificate", false)]
        public X509FindType FindType {
            get {
                return _FindType;
            }
            set {
                _FindType = value;
            }
        }

        [HideIfValueIs("UseClientCertificate", false)]
        [VariableType(typeof(System.String))]
        [PropertyIndex(4)]
        [Category("Client Certificate")]
        public VariableOrValueDataType FindValue {
            get {
                return _FindValue;
            }
            set {
                _FindValue = value;
                this.IsValid(true);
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
                this.IsValid(true);
            }
        }

        [System.ComponentModel.Category("outputs")]
        [LogicBase.Core.VariableType(typeof(RulesDataServiceDynamicService.RuleActionMappingValues), true, true)]
        [StringNotEmptyRule()]
        [Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string Result {
            get {
                return _Result;
            }
            set {
                _Result = value;
                this.IsValid(true);
            }
        }

        /// <summary>
        /// Reasons are collected rather than thrown, so several problems can be reported at once.
        /// </summary>
        protected override InvalidReason[] RunValidation() {
            InvalidReasonsList reasonsList = new InvalidReasonsList();
            if (useClientCertificate) {
                // Only FindValue is checked here, and only with BreakLevel.Break while the client
                // certificate is in use.
                if ((_FindValue == null) || (!_FindValue.IsFilledIn()))
                    reasonsList.Add(new LogicBase.Framework.InvalidReason(this, "Client Certificate not set", LogicBase.Framework.BreakLevel.Break, "FindValue"));
            }

            // Example: with sessionID empty and usage Mandatory, a reason is added using the
            // constructor without a break level. With usage Optional, the reason is added at
            // BreakLevel.None. With usage Ignored, nothing is added, because Run sends null
            // anyway.
            if (!_sessionID.IsFilledIn()) {
                if (this._usage_Input_sessionID == WebParamUsageType.Mandatory) {
                    reasonsList.Add(new LogicBase.Framework.InvalidReason(this, "\'sessionID\' must be filled in", "sessionID"));
                }
                else if (this._usage_Input_sessionID == WebParamUsageType.Optional) {
                    reasonsList.Add(new LogicBase.Framework.InvalidReason(this, "\'sessionID\' is empty", LogicBase.Framework.BreakLevel.None, "sessionID"));
                }
            }
            
            // This applies the same three-way rule as sessionID, using the mappingId usage
            // setting.
            if (!_mappingId.IsFilledIn()) {
                if (this._usage_Input_mappingId == WebParamUsageType.Mandatory) {
                    reasonsList.Add(new LogicBase.Framework.InvalidReason(this, "\'mappingId\' must be filled in", "mappingId"));
                }
                else if (this._usage_Input_mappingId == WebParamUsageType.Optional) {
                    reasonsList.Add(new LogicBase.Framework.InvalidReason(this, "\'mappingId\' is empty", LogicBase.Framework.BreakLevel.None, "mappingId"));
                }
            }
            return reasonsList.GetInvalidReasons();
        }

        /// <summary>
        /// The base state is written first, then each field under a fixed key. ReadFromStream must
        /// use the same keys for a saved component to load back correctly.
        /// </summary>
        public override void WriteToStream(ObjectWriteStream stream) {
            base.WriteToStream(stream);
            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);
            stream.AddValue("_canReturnNull", _canReturnNull);
            stream.AddValue("_Result", _Result);
            stream.AddValue("_usage_Input_sessionID", this._usage_Input_sessionID);
            stream.AddValue("_sessionID", this._sessionID);
            stream.AddValue("_usage_Input_mappingId", this._usage_Input_mappingId);
            stream.AddValue("_mappingId", this._mappingId);
            stream.AddValue("StoreName", _StoreName);
            stream.AddValue("StoreLocation", _StoreLocation);
            stream.AddValue("FindType", _FindType);
            stream.AddValue("FindValue", _FindValue);
            stream.AddValue("useClientCertificate", useClientCertificate);
            stream.AddValue("_securityToken", this._securityToken);
        }

        public override void ReadFromStream(ObjectReadStream stream) {
            // The base state is read before this class's own fields, in the same order
            // WriteToStream used.
            base.ReadFromStream(stream);
            _Url = ((VariableOrValueDataType)(stream.GetValue("_Url", typeof(VariableOrValueDataType))));
            _Timeout = ((VariableOrValueDataType)(stream.GetValue("_Timeout", typeof(VariableOrValueDataType))));
            // Keys read behind ContainsValue may be absent from a stream, and then the field keeps
            // its initializer default. For example, a stream without useClientCertificate leaves
            // the certificate turned off. Url, Timeout and Result are read without this check.
            if (stream.ContainsValue("_canReturnNull")) {
                _canReturnNull = stream.GetBoolean("_canReturnNull");
            }
            _Result = ((string)(stream.GetValue("_Result", typeof(System.String))));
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

        /// <summary>
        /// Tells the process which variable this step adds, using the same Result name and
        /// CanReturnNull flag that Run honours when storing.
        /// </summary>
        public DataDefinition[] GetAddedData() {
            List<DataDefinition> definitionList = new List<DataDefinition>();
            if ((Result != null) && (Result != "")) {
                definitionList.Add(new DataDefinition(Result, typeof(RuleActionMappingValues), true, this.CanReturnNull));
            }
            return definitionList.ToArray();
        }
        
        public override void Run(IData data) {
            // Every failure in the body, including the explicit throws, passes through the catch
            // below before propagating.
            try {
                object _null = null;
                
                // The value is resolved before the usage check, so GetValue runs even when the
                // parameter is Ignored. The result is then replaced with null.
                string sessionID_tmp = ((string)(this.sessionID.GetValue(data)));
                if (this._usage_Input_sessionID != WebParamUsageType.Ignored) {
                    if (this.IsDebugEnabled) {
                        if (sessionID_tmp != null) {
                            // For sessionID, the debug log records only whether a value is
                            // present, never the value itself.
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value is set", "sessionID", typeof(System.String)));
                        }
                        else {
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "sessionID", typeof(System.String)));
                        }
                    }
                } else {
                    if (typeof(System.String).IsValueType) {
                        throw new Exception("ValueType webparam cannot be ignored");
                    }
                    sessionID_tmp = ((string)(_null));
                }
                
                string mappingId_tmp = ((string)(this.mappingId.GetValue(data)));
                if (this._usage_Input_mappingId != WebParamUsageType.Ignored) {
                    if (this.IsDebugEnabled) {
                        if (mappingId_tmp != null) {
                            // Unlike sessionID, the debug log here includes the actual mappingId
                            // value.
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "mappingId", typeof(System.String), mappingId_tmp));
                        }
                        else {
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "mappingId", typeof(System.String)));
                        }
                    }
                } else {
                    if (typeof(System.String).IsValueType) {
                        throw new Exception("ValueType webparam cannot be ignored");
                    }
                    mappingId_tmp = ((string)(_null));
                }

                string strUrl = ((string)(Url.GetValue(data)));
                if (this.IsDebugEnabled) {
                    this.LogDebug(data, "Url = " + strUrl);
                }
                
                // This cast assumes the resolved Timeout is a boxed Int32, which the VariableType
                // on the property declares.
                int timeout = ((int)(Timeout.GetValue(data)));
                if (this.IsDebugEnabled) {
                    this.LogDebug(data, "Timeout = " + timeout.ToString());
                }

                LogicBase.Components.Default.Security.ProxySecurityToken securityToken = null;
                // The token is resolved only when configured, so an unset token stays null and the
                // proxy is requested without a provider.
                if (this._securityToken.IsFilledIn()) {
                    securityToken = ((LogicBase.Components.Default.Security.ProxySecurityToken)(this._securityToken.GetValue(data)));
                }

                LogicBase.Core.Security.IProxySecurityProvider securityManager = ((LogicBase.Core.Security.IProxySecurityProvider)(securityToken));
                // The proxy factory builds the service proxy and is given the security provider.
                // The returned object is then cast to the concrete RulesDataService type so Url,
                // Timeout and certificates can be set.
                object proxy = LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(RulesDataServiceDynamicService.RulesDataService), securityManager);

                RulesDataService serice =((RulesDataService) (proxy));
                serice.Url = strUrl;
                serice.Timeout = timeout;
                if (useClientCertificate) {
                    //Get the certificate from the certificate store using the configured search criteria.
                    X509Store store = new X509Store(StoreName, StoreLocation);
                    store.Open(OpenFlags.ReadOnly);
                    // The last argument (validOnly true) restricts the search to certificates that
                    // pass validation. When several match, only the first is used.
                    X509Certificate2Collection certificates = store.Certificates.Find(FindType, FindValue.GetValue(data), true);
                    if (certificates.Count < 1) {
                        // An empty search result stops the run here, before any service call is
                        // made.
                        throw new Exception("Client Certificate is not found!");
                    }
                    serice.ClientCertificates.Add(certificates[0]);
                }

                // Both inputs are passed as null when their usage is Ignored.
                RuleActionMappingValues[] result = serice.GetRuleActionMappingValues(sessionID_tmp, mappingId_tmp);
                // Example: a null result with CanReturnNull false reaches the else branch and
                // throws "Null return is not allowed". A null result with CanReturnNull true
                // stores null under Result. Any non-null array is stored either way.
                if (result != null || this.CanReturnNull) {
                    data[this.Result]=result;
                } else {
                    if (!(this.CanReturnNull)) {
                        Exception exception = new Exception("Null return is not allowed");
                        if (IsErrorEnabled) {
                            // With error logging on, this exception is logged here and logged
                            // again by the catch below.
                            LogError(data, exception);
                        }
                        throw exception;
                    }
                }
                
                if (this.IsDebugEnabled) {
                    this.LogDebug(data, "done!");
                }
                
            }
            catch (Exception e) {
                // Only the message is logged here; the bare throw then rethrows the original
                // exception with its stack trace intact, so callers still see the failure.
                if (IsErrorEnabled) {
                    LogError(data, "Exception at Run method with message :" + e.Message);
                }
                throw;
            }
        }
    }
}
