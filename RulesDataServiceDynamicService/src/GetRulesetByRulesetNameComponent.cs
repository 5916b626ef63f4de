/*
 * Calls the rules data web service's GetRulesetByRulesetName method and stores the returned
 * RulesetData in the process data under a configurable variable name. Designer-facing properties
 * hold each setting, mostly as variable-or-value objects resolved against the data at run time,
 * and their setters re-run validation as they are edited. WriteToStream and ReadFromStream persist
 * the same fields under fixed keys. Run resolves the ruleset name, URL, timeout and optional
 * security token, gets a proxy from ProxyFactory, can attach a client certificate from a local
 * store, and then maps the result. GetAddedData declares the output variable so later steps can
 * see its type and nullability.
 */
namespace RulesDataServiceDynamicService {
    using LogicBase.Core;
    using LogicBase.Core.Data;
    using LogicBase.Core.Data.DataTypes;
    using LogicBase.Core.PropertySheets;
    using LogicBase.Core.Utilities;
    using LogicBase.Core.Utilities.DynamicType;
    using LogicBase.Core.Utilities.PropertySheets;
    using LogicBase.Core.VariableTypes;
    using LogicBase.Framework;
    using LogicBase.Components.Default.Security;
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml.Serialization;

    [VirtuosoComponentDescription()]
    [PropertyPageOrder("Configuration", "Advanced", "Settings")]
    [PropertyPageJoin("Configuration", "relative url", "headers", "inputs", "outputs")]
    [PropertyPageJoin("Security", "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security")]
    [PropertyPageJoin("Advanced", "Others")]
    [PropertyPageJoin("Params Usage", "input params", "output params")]
    [PropertyPageJoin("Directory Service", "Session")]
    public class GetRulesetByRulesetNameComponent : LogicBase.Core.AbstractSinglePathProcessComponent, LogicBase.Framework.IStorable, LogicBase.Core.ISinglePathDataAdded, LogicBase.Core.ISinglePathComponent, LogicBase.Core.IOrchestrationComponent, LogicBase.Framework.IValidWithNofication, LogicBase.Framework.IValid {
        /// <summary>
        /// Gates both the certificate lookup in Run and the FindValue check in RunValidation; while
        /// false the store, location, find-type and find-value properties are hidden in the
        /// designer.
        /// </summary>
        private bool useClientCertificate;
        /// <summary>
        /// When true, a null service result is still written to the output variable and the
        /// declared output is marked nullable; when false, a null result makes Run throw.
        /// </summary>
        private bool _canReturnNull;
        /// <summary>
        /// The default of 30000 is resolved in Run, cast to int and passed unchanged to the proxy's
        /// Timeout.
        /// </summary>
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _Timeout = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(int), ((object)(30000)));
        /// <summary>
        /// Starting at Empty means an unfilled rulesetName only yields an informational reason
        /// (BreakLevel.None) until the usage is switched to In.
        /// </summary>
        private LogicBase.Framework.WebParamUsageType _usage_Input_rulesetName = LogicBase.Framework.WebParamUsageType.Empty;
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _rulesetName = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _Url = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
        /// <summary>
        /// Optional; Run reads it only when filled in and otherwise hands a null token to
        /// ProxyFactory.
        /// </summary>
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _securityToken = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken));
        private System.Security.Cryptography.X509Certificates.StoreName _StoreName = System.Security.Cryptography.X509Certificates.StoreName.My;
        // Defaults
        private System.Security.Cryptography.X509Certificates.StoreLocation _StoreLocation = System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser;
        // Defaults
        private System.Security.Cryptography.X509Certificates.X509FindType _FindType = System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectName;
        // Defaults
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _FindValue = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
        /// <summary>
        /// Name of the data variable that receives the result; GetAddedData declares the same name,
        /// so renaming it changes what downstream steps see.
        /// </summary>
        private string _Result = "GetRulesetByRulesetNameComponentResult";

        /// <summary>
        /// The URL default is set only in design mode; loading from a stream replaces _Url
        /// wholesale in ReadFromStream, so a stored URL wins over this default.
        /// </summary>
        public GetRulesetByRulesetNameComponent() {
            if (LogicBase.Core.Utilities.DesignMode.IsInDesignMode) {
                // This is a special case where have to set the dynamic default value
                // for 'Url' propery
                this.Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
            }
        }

        [VariableType(typeof(int), false, false)]
        [VariableOrValueNotEmptyRuleAttribute()]
        [System.ComponentModel.Category("Others")]
        public LogicBase.Core.Data.DataTypes.VariableOrValueDataType Timeout {
            get {
                return this._Timeout;
            }
            // Setters for settings that RunValidation reads call IsValid(true) so the designer's
            // reasons refresh; the store name, store location and find-type setters skip it
            // because validation never looks at them.
            set {
                this._Timeout = value;
                this.IsValid(true);
            }
        }

        #region rulesetName Input web param

        /// <summary>
        /// Usage drives both validation and Run: Ignore hides rulesetName and makes Run send null,
        /// In turns an unfilled value into an error, Empty turns it into an informational reason
        /// only.
        /// </summary>
        [LogicBase.Core.PropertySheets.PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        [System.ComponentModel.Category("input params")]
        [System.ComponentModel.DisplayName("rulesetName")]
        public LogicBase.Framework.WebParamUsageType Usage_Input_rulesetName {
            get {
                return this._usage_Input_rulesetName;
            }
            set {
                this._usage_Input_rulesetName = value;
                this.IsValid(true);
            }
        }

        [System.ComponentModel.Category("inputs")]
        [VariableType(typeof(string), false, false)]
        [HideIfValueIs("Usage_Input_rulesetName", LogicBase.Framework.WebParamUsageType.Ignore)]
        public LogicBase.Core.Data.DataTypes.VariableOrValueDataType rulesetName {
            get {
                return this._rulesetName;
            }
            set {
                this._rulesetName = value;
                this.IsValid(true);
            }
        }


        #endregion rulesetName Input web param






        #region Url request property
        /// <summary>
        /// An unfilled URL is caught by the not-empty rule at design time; Run itself does not
        /// check the resolved string before assigning it to the proxy.
        /// </summary>
        [VariableOrValueNotEmptyRule()]
        [VariableType(typeof(string), false, false)]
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
        #endregion Url request property

        [VariableType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken))]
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

        #region Client Certificate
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

        [PropertyIndex(1)]
        [HideIfValueIs("UseClientCertificate", false)]
        [System.ComponentModel.Category("Client Certificate")]
        public System.Security.Cryptography.X509Certificates.StoreName StoreName {
            get {
                return this._StoreName;
            }
            set {
                this._StoreName = value;
            }
        }

        [PropertyIndex(2)]
        [HideIfValueIs("UseClientCertificate", false)]
        [System.ComponentModel.Category("Client Certificate")]
        public System.Security.Cryptography.X509Certificates.StoreLocation StoreLocation {
            get {
                return this._StoreLocation;
            }
            set {
                this._StoreLocation = value;
            }
        }

        [PropertyIndex(3)]
        [HideIfValueIs("UseClientCertificate", false)]
        [System.ComponentModel.Category("Client Certificate")]
        public System.Security.Cryptography.X509Certificates.X509FindType FindType {
            get {
                return this._FindType;
            }
            set {
                this._FindType = value;
            }
        }

        /// <summary>
        /// Resolved against the data at run time, so the certificate search value can come from a
        /// process variable; it is passed to Find as an object, whose expected type depends on
        /// FindType.
        /// </summary>
        [PropertyIndex(4)]
        [VariableType(typeof(string))]
        [HideIfValueIs("UseClientCertificate", false)]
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
        #endregion Client Certificate

        #region Return value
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

        /// <summary>
        /// Unlike the inputs this is a plain string naming the output variable, not a
        /// variable-or-value, and must be non-empty.
        /// </summary>
        [VariableType(typeof(RulesDataServiceDynamicService.RulesetData), false, true)]
        [System.ComponentModel.Category("outputs")]
        [System.ComponentModel.Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [StringNotEmptyRule()]
        public string Result {
            get {
                return this._Result;
            }
            set {
                this._Result = value;
                this.IsValid(true);
            }
        }
        #endregion

        /// <summary>
        /// Builds the designer's list of problems. Example: UseClientCertificate true with
        /// FindValue unfilled, plus rulesetName unfilled with usage In, gives two reasons, the
        /// certificate one at Medium and the ruleset one without an explicit level; with usage
        /// Empty instead, the second reason is at BreakLevel.None.
        /// </summary>
        protected override LogicBase.Framework.InvalidReason[] RunValidation() {
            LogicBase.Framework.InvalidReasonsList list1 = new LogicBase.Framework.InvalidReasonsList();
            if (useClientCertificate) {
                // A null FindValue is treated the same as an unfilled one.
                if (_FindValue == null || _FindValue.IsFilledIn() == false) {
                    list1.Add(new LogicBase.Framework.InvalidReason(this, "Client Certificate not set", LogicBase.Framework.BreakLevel.Medium, new string[] { "FindValue" }));
                }
            }
            // check if rulesetName param usage is correct
            if ((_rulesetName.IsFilledIn() == false)) {
                // Usage Ignore produces no reason, since Run never sends the value.
                if (_usage_Input_rulesetName == WebParamUsageType.In) {
                    list1.Add(new LogicBase.Framework.InvalidReason(this, "'rulesetName' must be filled in", new string[] { "rulesetName" }));
                } else if (_usage_Input_rulesetName == WebParamUsageType.Empty) {
                    list1.Add(new LogicBase.Framework.InvalidReason(this, "'rulesetName' is empty", LogicBase.Framework.BreakLevel.None, new string[] { "rulesetName" }));
                }
            }
            return list1.GetInvalidReasons();
        }
        /// <summary>
        /// Keys written here must match ReadFromStream exactly; the certificate settings use keys
        /// without the field's underscore, so renaming either side breaks loading of stored
        /// components.
        /// </summary>
        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream) {
            base.WriteToStream(stream);
            stream.AddValue("_Url", this._Url);
            stream.AddValue("_Timeout", this._Timeout);
            stream.AddValue("_canReturnNull", this._canReturnNull);
            stream.AddValue("_Result", this._Result);
            stream.AddValue("_usage_Input_rulesetName", this._usage_Input_rulesetName);
            stream.AddValue("_rulesetName", this._rulesetName);
            stream.AddValue("StoreName", this._StoreName);
            stream.AddValue("StoreLocation", this._StoreLocation);
            stream.AddValue("FindType", this._FindType);
            stream.AddValue("FindValue", this._FindValue);
            stream.AddValue("useClientCertificate", this.useClientCertificate);
            stream.AddValue("_securityToken", this._securityToken);
        }

        /// <summary>
        /// _Url, _Timeout and _Result are read unconditionally; every other field is guarded by
        /// ContainsValue, so a stream lacking those keys keeps the field initializer defaults, for
        /// example StoreName.My and usage Empty.
        /// </summary>
        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream) {
            base.ReadFromStream(stream);
            this._Url = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_Url", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
            this._Timeout = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_Timeout", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
            if (stream.ContainsValue("_canReturnNull")) {
                this._canReturnNull = stream.GetBoolean("_canReturnNull");
            }
            this._Result = ((string)(stream.GetValue("_Result", typeof(string))));
            if (stream.ContainsValue("_usage_Input_rulesetName")) {
                this._usage_Input_rulesetName = ((LogicBase.Framework.WebParamUsageType)(stream.GetValue("_usage_Input_rulesetName", typeof(LogicBase.Framework.WebParamUsageType))));
            }
            if (stream.ContainsValue("_rulesetName")) {
                this._rulesetName = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_rulesetName", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
            }
            if (stream.ContainsValue("StoreName")) {
                this._StoreName = stream.GetValue<System.Security.Cryptography.X509Certificates.StoreName>("StoreName");
            }
            if (stream.ContainsValue("StoreLocation")) {
                this._StoreLocation = stream.GetValue<System.Security.Cryptography.X509Certificates.StoreLocation>("StoreLocation");
            }
            if (stream.ContainsValue("FindType")) {
                this._FindType = stream.GetValue<System.Security.Cryptography.X509Certificates.X509FindType>("FindType");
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


        #region ISinglePathDataAdded Members

        /// <summary>
        /// Yields zero or one definition: a null or empty Result declares nothing, otherwise one
        /// RulesetData variable whose nullability follows CanReturnNull.
        /// </summary>
        public LogicBase.Core.Data.DataDefinition[] GetAddedData() {
            List<LogicBase.Core.Data.DataDefinition> res = new List<LogicBase.Core.Data.DataDefinition>();
            if ((this.Result != null)
                        && (this.Result != "")) {
                res.Add(new LogicBase.Core.Data.DataDefinition(this.Result, typeof(RulesDataServiceDynamicService.RulesetData), false, this.CanReturnNull));
            }
            return res.ToArray();
        }

        #endregion
        /// <summary>
        /// Order matters: inputs are resolved and logged first, then the proxy is created and
        /// configured, and only then is the web method called and its result mapped, so a
        /// resolution failure stops the call before any network work.
        /// </summary>
        public override void Run(LogicBase.Core.Data.IData data) {
            try {
                object paramValue = null;


                // The value is resolved even when the parameter is ignored and is then replaced
                // below.
                string rulesetNameValue = ((string)(this.rulesetName.GetValue(data)));
                if (this._usage_Input_rulesetName != WebParamUsageType.Ignore) {
                    if (this.IsDebugEnabled) {
                        if ((rulesetNameValue != null)) {
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "rulesetName", typeof(string), rulesetNameValue));
                        } else {
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "rulesetName", typeof(string)));
                        }
                    }
                } else if (typeof(string).IsValueType) {
                    throw new Exception("ValueType webparam cannot be ignored");
                } else {
                    // paramValue is never assigned, so an ignored parameter is sent to the service
                    // as null.
                    rulesetNameValue = ((string)(paramValue));
                }
                string UrlValue = ((string)(this.Url.GetValue(data)));
                if (this.IsDebugEnabled) {
                    this.LogDebug(data, "Url = " + UrlValue);
                }
                // The cast requires the resolved timeout to be a boxed int; any other type throws
                // here and goes through the outer catch.
                int TimeoutValue = ((int)(this.Timeout.GetValue(data)));
                if (this.IsDebugEnabled) {
                    this.LogDebug(data, "Timeout = " + TimeoutValue.ToString());
                }

                // Request Security Token
                LogicBase.Components.Default.Security.ProxySecurityToken securityToken = null;
                if (this._securityToken.IsFilledIn()) {
                    securityToken = ((LogicBase.Components.Default.Security.ProxySecurityToken)(this._securityToken.GetValue(data)));
                }

                // :::::: Create Proxy instance
                RulesDataService _Proxy = ((RulesDataService)(ProxyFactory.GetProxy(typeof(RulesDataService), securityToken)));

                // Set Proxy URL and Timeout
                _Proxy.Url = UrlValue;
                _Proxy.Timeout = TimeoutValue;
                // Find is called with validOnly true, so only certificates that pass validation
                // match; when several match, the first in the collection is attached.
                if (useClientCertificate) {
                    System.Security.Cryptography.X509Certificates.X509Store store = new System.Security.Cryptography.X509Certificates.X509Store(this.StoreName, this.StoreLocation);
                    System.Security.Cryptography.X509Certificates.X509Certificate2Collection coll;
                    store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
                    coll = store.Certificates.Find(this.FindType, this.FindValue.GetValue(data), true);
                    // A missing certificate aborts before the service call; the outer catch logs
                    // the message and rethrows.
                    if ((coll.Count < 1)) {
                        throw new Exception("Client Certificate is not found!");
                    }
                    _Proxy.ClientCertificates.Add(coll[0]);
                }

                // :::::: Call Proxy Method
                RulesetData webMethodResult = _Proxy.GetRulesetByRulesetName(rulesetNameValue);

                // :::::: Map web method result
                if (webMethodResult != null || this.CanReturnNull) {
                    // With CanReturnNull true a null result is still assigned, so the variable is
                    // set to null rather than left unchanged.
                    data[this.Result] = webMethodResult;
                }
                // :::::: Null Return check
                else if (this.CanReturnNull == false) {
                    // This error is logged here and then a second time by the outer catch with its
                    // message.
                    Exception e = new Exception("Null return is not allowed");
                    if (this.IsErrorEnabled) {
                        this.LogError(data, e);
                    }
                    throw e;
                }

                if (this.IsDebugEnabled) {
                    this.LogDebug(data, "done!");
                }
            } catch (System.Exception e) {
                // Every failure in Run, including the null-return and certificate errors, passes
                // through here.
                if (this.IsErrorEnabled) {
                    this.LogError(data, "Exception at Run method with message :" + e.Message);
                }
                // A bare throw rethrows the original exception with its stack trace intact, so
                // callers see the real failure point.
                throw;
            }
        }
    }
}
