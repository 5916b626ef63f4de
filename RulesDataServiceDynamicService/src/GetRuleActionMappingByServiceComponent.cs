/*
 * Calls GetRuleActionMappingByService on a RulesDataService proxy from inside a flow and stores
 * the returned mappings in the flow data under a configurable variable name. Each setting is a
 * VariableOrValueDataType or plain field, and most setters rerun IsValid so the designer refreshes
 * its warnings. RunValidation checks those settings before a run, WriteToStream and ReadFromStream
 * persist them under fixed keys, and GetAddedData declares the output variable to later steps. At
 * run time Run resolves each setting against the flow data, configures the proxy with URL,
 * timeout, optional security token and optional client certificate, makes the call, then writes or
 * rejects the result.
 */
using System.Xml.Serialization;
using System;
using System.Web.Services.Protocols;

namespace RulesDataServiceDynamicService {
    using LogicBase.Core.PropertySheets;
    using LogicBase.Core.Security.PropertySheets;
    using LogicBase.Core.Data.DataTypes;
    using LogicBase.Core.Utilities;
    using LogicBase.Core.Utilities.PropertySheets;
    using LogicBase.Core.Utilities.DynamicType;
    using LogicBase.Core.Security;
    using LogicBase.Components.Default.Security;
    using LogicBase.Core;
    using LogicBase.Framework;
    using LogicBase.Framework.Flows;
    using System.Security.Cryptography.X509Certificates;


    /// <summary>
    ///<para>
    ///will call a function on webservice

    ///</para>

    ///<para>
    ///Returns value of type: RuleActionMapping
    ///</para>

    ///</summary>

    [VirtuosoComponentDescription]
    [PropertyPageOrder(new string[]{"Configuration",
        "Advanced",
        "Settings"})]
    [PropertyPageJoin("Configuration", new string[]{"relative url",
        "headers",
        "inputs",
        "outputs"})]
    [PropertyPageJoin("Advanced", new string[]{"Others"})]
    [PropertyPageJoin("Params Usage", new string[]{"input params",
        "output params"})]
    [PropertyPageJoin("Security", new string[]{"Client Credentials",
        "Service Credentials",
        "Request",
        "Response",
        "Fault",
        "More Security"})]
    [PropertyPageJoin("Directory Service", new string[]{"Session"})]
    public class GetRuleActionMappingByServiceComponent : AbstractSinglePathProcessComponent, IStorable, ISinglePathDataAdded, ISinglePathComponent, IOrchestrationComponent, IValidWithNofication, IValid {

        // Holds the call timeout as an int variable or literal, 30000 by default; Run passes the
        // resolved number unchanged to the proxy's Timeout.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 30000);
        // Usage flags decide how an empty input is judged in RunValidation and whether Run sends
        // the resolved value or null; both inputs start as optional.
        private WebParamUsageType _usage_Input_sessionID = WebParamUsageType.OptionalParam;
        private VariableOrValueDataType _sessionID = new VariableOrValueDataType(typeof(string));
        private WebParamUsageType _usage_Input_serviceId = WebParamUsageType.OptionalParam;
        private VariableOrValueDataType _serviceId = new VariableOrValueDataType(typeof(string));
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
        private bool useClientCertificate = false;
        // Optional token; when left unfilled, Run passes null to ProxyFactory.GetProxy.
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
        // The store name, location, find type and find value are read only when
        // useClientCertificate is true; the defaults search the current user's personal store by
        // subject name.
        private StoreName _StoreName = StoreName.My;
        private StoreLocation _StoreLocation = StoreLocation.CurrentUser;
        private X509FindType _FindType = X509FindType.FindBySubjectName;
        private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(string));
        // When false, a null reply from the service makes Run throw instead of storing null, and
        // GetAddedData marks the output as not nullable.
        private bool _canReturnNull = false;
        // Name of the flow variable that receives the reply; GetAddedData and Run both key on this
        // string, so renaming it renames the output.
        private string _Result = "GetRuleActionMappingByServiceComponentResult";
        
        public GetRuleActionMappingByServiceComponent() {
            // The default URL is filled in only inside the designer; at run time Url keeps
            // whatever value was read from the stream or set.
            if (DesignMode.IsInDesignMode) {
                Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
            }
        }

        [VariableType(typeof(int), false, false)]
        [VariableOrValueNotEmptyRule()]
        [System.ComponentModel.Category("Others")]
        public LogicBase.Core.Data.DataTypes.VariableOrValueDataType Timeout {
            get {
                return this._Timeout;
            }
            set {
                this._Timeout = value;
                // Revalidating on every change keeps the designer's list of invalid reasons in
                // step with the new value; the other setters that call IsValid do the same.
                this.IsValid(true);
            }
        }


        [PropertyEditor(typeof(RadioButtonGroup))]
        [System.ComponentModel.DisplayName("sessionID")]
        [System.ComponentModel.Category("input params")]
        public LogicBase.Framework.WebParamUsageType Usage_Input_sessionID {
            get {
                return this._usage_Input_sessionID;
            }
            set {
                this._usage_Input_sessionID = value;
                this.IsValid(true);
            }
        }


        // Hidden in the editor when the usage is IgnoredParam, because Run then sends null
        // regardless of this value.
        [HideIfValueIs("Usage_Input_sessionID", WebParamUsageType.IgnoredParam)]
        [VariableType(typeof(string), false, false)]
        [System.ComponentModel.Category("inputs")]
        public LogicBase.Core.Data.DataTypes.VariableOrValueDataType sessionID {
            get {
                return this._sessionID;
            }
            set {
                this._sessionID = value;
                this.IsValid(true);
            }
        }


        [PropertyEditor(typeof(RadioButtonGroup))]
        [System.ComponentModel.DisplayName("serviceId")]
        [System.ComponentModel.Category("input params")]
        public LogicBase.Framework.WebParamUsageType Usage_Input_serviceId {
            get {
                return this._usage_Input_serviceId;
            }
            set {
                this._usage_Input_serviceId = value;
                this.IsValid(true);
            }
        }


        // Same pattern as sessionID: hidden when ignored, and Run sends null in that case.
        [HideIfValueIs("Usage_Input_serviceId", WebParamUsageType.IgnoredParam)]
        [VariableType(typeof(string), false, false)]
        [System.ComponentModel.Category("inputs")]
        public LogicBase.Core.Data.DataTypes.VariableOrValueDataType serviceId {
            get {
                return this._serviceId;
            }
            set {
                this._serviceId = value;
                this.IsValid(true);
            }
        }


        [VariableType(typeof(string), false, false)]
        [VariableOrValueNotEmptyRule()]
        [System.ComponentModel.Category("relative url")]
        public LogicBase.Core.Data.DataTypes.VariableOrValueDataType Url {
            get {
                return this._Url;
            }
            set {
                this._Url = value;
                this.IsValid(true);
            }
        }


        [VariableType(typeof(ProxySecurityToken))]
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


        [PropertyIndex(0)]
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


        // Shown only when UseClientCertificate is true; these three enum setters do not call
        // IsValid, as RunValidation does not inspect them.
        [HideIfValueIs("UseClientCertificate", false)]
        [PropertyIndex(1)]
        [System.ComponentModel.Category("Client Certificate")]
        public StoreName StoreName {
            get {
                return this._StoreName;
            }
            set {
                this._StoreName = value;
            }
        }


        [HideIfValueIs("UseClientCertificate", false)]
        [PropertyIndex(2)]
        [System.ComponentModel.Category("Client Certificate")]
        public StoreLocation StoreLocation {
            get {
                return this._StoreLocation;
            }
            set {
                this._StoreLocation = value;
            }
        }


        [HideIfValueIs("UseClientCertificate", false)]
        [PropertyIndex(3)]
        [System.ComponentModel.Category("Client Certificate")]
        public X509FindType FindType {
            get {
                return this._FindType;
            }
            set {
                this._FindType = value;
            }
        }


        // Value handed to X509Certificate2Collection.Find together with FindType, for example a
        // subject name when FindType is FindBySubjectName.
        [HideIfValueIs("UseClientCertificate", false)]
        [PropertyIndex(4)]
        [VariableType(typeof(string))]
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


        [PropertyIndex(0)]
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


        // The editor lets the user pick or name a variable of type RuleActionMapping;
        // StringNotEmptyRule flags an empty name.
        [System.ComponentModel.Category("outputs")]
        [VariableType(typeof(RuleActionMapping), true, true)]
        [StringNotEmptyRule()]
        [System.ComponentModel.Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string Result {
            get {
                return this._Result;
            }
            set {
                this._Result = value;
                this.IsValid(true);
            }
        }
        
        /// <summary>
        ///<para>
        ///Validating component before run
        ///</para>

        ///</summary>
        protected override LogicBase.Framework.InvalidReason[] RunValidation() {
            // Collects every problem instead of stopping at the first one, so the designer can
            // show all of them at once.
            LogicBase.Framework.InvalidReasonsList reasons = new LogicBase.Framework.InvalidReasonsList();
            if (useClientCertificate) {
                // With a certificate requested, a null or unfilled FindValue breaks the flow,
                // since Run would otherwise search the store with no value.
                if ((_FindValue == null) || (!(_FindValue.IsFilledIn()))) {
                    reasons.Add(new LogicBase.Framework.InvalidReason(this, "Client Certificate not set", LogicBase.Framework.BreakLevel.BreakFlow, new string[] {
                                "FindValue"}));
                }
            }
            // An empty input is an error only when the usage is RequiredParam; OptionalParam
            // yields a notice with BreakLevel.None, and IgnoredParam adds nothing.
            if ((!(_sessionID.IsFilledIn()))) {
                if ((_usage_Input_sessionID == LogicBase.Framework.WebParamUsageType.RequiredParam)) {
                    // This reason is built without an explicit break level, unlike the optional
                    // case below.
                    reasons.Add(new LogicBase.Framework.InvalidReason(this, "\'sessionID\' must be filled in", new string[] {
                                "sessionID"}));
                }
                else if ((_usage_Input_sessionID == LogicBase.Framework.WebParamUsageType.OptionalParam)) {
                    reasons.Add(new LogicBase.Framework.InvalidReason(this, "\'sessionID\' is empty", LogicBase.Framework.BreakLevel.None, new string[] {
                                "sessionID"}));
                }
            }
            // Same three-way rule as sessionID: required and empty is an error, optional and empty
            // is a notice, ignored is skipped.
            if ((!(_serviceId.IsFilledIn()))) {
                if ((_usage_Input_serviceId == LogicBase.Framework.WebParamUsageType.RequiredParam)) {
                    reasons.Add(new LogicBase.Framework.InvalidReason(this, "\'serviceId\' must be filled in", new string[] {
                                "serviceId"}));
                }
                else if ((_usage_Input_serviceId == LogicBase.Framework.WebParamUsageType.OptionalParam)) {
                    reasons.Add(new LogicBase.Framework.InvalidReason(this, "\'serviceId\' is empty", LogicBase.Framework.BreakLevel.None, new string[] {
                                "serviceId"}));
                }
            }
            return reasons.GetInvalidReasons();
        }
        
        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream) {
            // The base class writes its own state first; ReadFromStream reads in the same order,
            // base first.
            base.WriteToStream(stream);
            stream.AddValue("_Url", this._Url);
            stream.AddValue("_Timeout", this._Timeout);
            stream.AddValue("_canReturnNull", this._canReturnNull);
            stream.AddValue("_Result", this._Result);
            stream.AddValue("_usage_Input_sessionID", this._usage_Input_sessionID);
            stream.AddValue("_sessionID", this._sessionID);
            stream.AddValue("_usage_Input_serviceId", this._usage_Input_serviceId);
            stream.AddValue("_serviceId", this._serviceId);
            // These four keys have no underscore prefix, and ReadFromStream looks them up by the
            // same strings, so both sides must change together.
            stream.AddValue("StoreName", this._StoreName);
            stream.AddValue("StoreLocation", this._StoreLocation);
            stream.AddValue("FindType", this._FindType);
            stream.AddValue("FindValue", this._FindValue);
            stream.AddValue("useClientCertificate", this.useClientCertificate);
            stream.AddValue("_securityToken", this._securityToken);
        }

        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream) {
            base.ReadFromStream(stream);
            // Url, Timeout and Result are read without a ContainsValue check, so a stream must
            // carry these three keys.
            this._Url = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_Url", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
            this._Timeout = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_Timeout", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
            // Each key guarded by ContainsValue is optional: when a stream lacks it, the field
            // keeps its initializer default, for example usage OptionalParam or StoreName.My.
            if (stream.ContainsValue("_canReturnNull")) {
                this._canReturnNull = stream.GetBoolean("_canReturnNull");
            }
            this._Result = ((string)(stream.GetValue("_Result", typeof(string))));
            if (stream.ContainsValue("_usage_Input_sessionID")) {
                this._usage_Input_sessionID = ((LogicBase.Framework.WebParamUsageType)(stream.GetValue("_usage_Input_sessionID", typeof(LogicBase.Framework.WebParamUsageType))));
            }
            if (stream.ContainsValue("_sessionID")) {
                this._sessionID = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_sessionID", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
            }
            if (stream.ContainsValue("_usage_Input_serviceId")) {
                this._usage_Input_serviceId = ((LogicBase.Framework.WebParamUsageType)(stream.GetValue("_usage_Input_serviceId", typeof(LogicBase.Framework.WebParamUsageType))));
            }
            if (stream.ContainsValue("_serviceId")) {
                this._serviceId = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_serviceId", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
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
                this._FindValue = stream.GetValue<LogicBase.Core.Data.DataTypes.VariableOrValueDataType>("FindValue");
            }
            if (stream.ContainsValue("useClientCertificate")) {
                this.useClientCertificate = stream.GetBoolean("useClientCertificate");
            }
            if (stream.ContainsValue("_securityToken")) {
                this._securityToken = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_securityToken", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
            }
        }
        
        // Declares the variable this component adds to the flow, so later steps can see its name
        // and type before a run.
        public LogicBase.Core.Data.DataDefinition[] GetAddedData() {
            System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition> result = new System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition>();
            // A null or empty Result name declares nothing and returns an empty array; with the
            // default name one definition is returned, nullable only when CanReturnNull is true.
            if (((this.Result != null) 
                        && (this.Result != ""))) {
                result.Add(new LogicBase.Core.Data.DataDefinition(this.Result, typeof(RuleActionMapping), true, this.CanReturnNull));
            }
            return result.ToArray();
        }
        
        public override void Run(LogicBase.Core.Data.IData data) {
            try {
                // A null object that is cast to the parameter type when a parameter is ignored, so
                // an ignored input is sent as null.
                object dummy_Need_For_ValueTypes = null;
                // The value is resolved from the flow data before the usage check, so a variable
                // is read even when the parameter is ignored.
                string sessionID_toSend = ((string)(this.sessionID.GetValue(data)));
                if ((this._usage_Input_sessionID != LogicBase.Framework.WebParamUsageType.IgnoredParam)) {
                    if (this.IsDebugEnabled) {
                        if ((sessionID_toSend != null)) {
                            // The session ID value is masked as "***" in the debug log, while the
                            // serviceId value below is logged as is.
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "sessionID", typeof(string), "***"));
                        }
                        else {
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "sessionID", typeof(string)));
                        }
                    }
                }
                else {
                    // Since string is a reference type, this test is false and the ignored
                    // parameter falls through to being set to null.
                    if (typeof(string).IsValueType) {
                        throw new System.Exception("ValueType webparam cannot be ignored");
                    }
                    sessionID_toSend = ((string)(dummy_Need_For_ValueTypes));
                }
                string serviceId_toSend = ((string)(this.serviceId.GetValue(data)));
                if ((this._usage_Input_serviceId != LogicBase.Framework.WebParamUsageType.IgnoredParam)) {
                    if (this.IsDebugEnabled) {
                        if ((serviceId_toSend != null)) {
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "serviceId", typeof(string), serviceId_toSend));
                        }
                        else {
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "serviceId", typeof(string)));
                        }
                    }
                }
                else {
                    if (typeof(string).IsValueType) {
                        throw new System.Exception("ValueType webparam cannot be ignored");
                    }
                    serviceId_toSend = ((string)(dummy_Need_For_ValueTypes));
                }
                // URL and timeout are resolved per run, so either may come from a flow variable
                // rather than a fixed value.
                string webServiceUrl = ((string)(this.Url.GetValue(data)));
                if (this.IsDebugEnabled) {
                    this.LogDebug(data, ("Url = " 
                                    + webServiceUrl));
                }
                // The cast requires the resolved value to be a boxed int; Timeout is declared as
                // an int variable or value for this reason.
                int webServiceTimeout = ((int)(this.Timeout.GetValue(data)));
                if (this.IsDebugEnabled) {
                    this.LogDebug(data, ("Timeout = " 
                                    + webServiceTimeout));
                }
                ProxySecurityToken estoken = null;
                // An unfilled token slot leaves estoken null rather than resolving an empty value.
                if (this._securityToken.IsFilledIn()) {
                    estoken = ((ProxySecurityToken)(this._securityToken.GetValue(data)));
                }
                // ProxyFactory builds the proxy from its type and the optional token; Url and
                // Timeout are then set on that instance before the call.
                RulesDataServiceDynamicService.RulesDataService elem = ((RulesDataServiceDynamicService.RulesDataService)(ProxyFactory.GetProxy(typeof(RulesDataServiceDynamicService.RulesDataService), estoken)));
                elem.Url = webServiceUrl;
                elem.Timeout = webServiceTimeout;
                if (useClientCertificate) {
                    X509Store store = new X509Store(StoreName, StoreLocation);
                    // The store is opened read-only, since it is only searched for a certificate.
                    store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
                    // The final argument true restricts the search to valid certificates, so an
                    // expired or untrusted match is not returned.
                    X509Certificate2Collection ccoll = store.Certificates.Find(FindType, FindValue.GetValue(data), true);
                    // With no match the run fails with an exception; with several matches only the
                    // first one in the collection is attached.
                    if (ccoll.Count < 1) {
                        throw new System.Exception("Client Certificate is not found!");
                    }
                    elem.ClientCertificates.Add(ccoll[0]);
                }
                // The single web call; sessionID and serviceId go in as resolved above, possibly
                // null when ignored or empty.
                RuleActionMapping[] returnValue = elem.GetRuleActionMappingByService(sessionID_toSend, serviceId_toSend);
                // With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
                if ((returnValue != null) || this.CanReturnNull) {
                    // The array is stored under the variable named by Result, overwriting any
                    // earlier value in that slot.
                    data[this.Result] = returnValue;
                }
                else {
                    // Reached only when the reply is null and CanReturnNull is false; the error is
                    // logged here and logged again by the catch block below.
                    if (!(this.CanReturnNull)) {
                        System.Exception ex = new System.Exception("Null return is not allowed");
                        if (this.IsErrorEnabled) {
                            this.LogError(data, ex);
                        }
                        throw ex;
                    }
                }
                if (this.IsDebugEnabled) {
                    this.LogDebug(data, "done!");
                }
            }
            catch (System.Exception ex) {
                // Every failure, from resolving values to the web call, is logged with its message
                // and then rethrown with throw, which keeps the original stack trace for the
                // caller.
                if (this.IsErrorEnabled) {
                    this.LogError(data, ("Exception at Run method with message :" 
                                    + ex.Message));
                }
                throw;
            }
        }
    }
}
