/*
 * Calls ListEmailTemplatesForService on a RulesDataService proxy as one step of a process and
 * stores the returned EmailTemplate array in the process data, under the name held in Result.
 * Design-time properties hold the endpoint, timeout, serviceId input, security token and
 * client-certificate lookup. Most setters re-run validation through IsValid(true). WriteToStream
 * and ReadFromStream save and restore those settings by key, and GetAddedData tells the workflow
 * which variable Run will create. At run time, Run resolves each setting against the current data,
 * configures the proxy, optionally attaches a certificate, makes the call and applies the
 * CanReturnNull rule to a null reply.
 */
namespace RulesDataServiceDynamicService {
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using LogicBase.Components.Default;
    using LogicBase.Components.Default.Exceptions;
    using LogicBase.Core;
    using LogicBase.Core.Data;
    using LogicBase.Core.Data.DataTypes;
    using LogicBase.Core.IO;
    using LogicBase.Core.Orchestration.WorkingSet;
    using LogicBase.Core.PropertySheets;
    using LogicBase.Core.Runtime.Logging;
    using LogicBase.Core.Runtime.Scripting;
    using LogicBase.Core.Security;
    using LogicBase.Core.Services.ServiceConfigs.WebService;
    using LogicBase.Core.Transaction;
    using LogicBase.Core.Utilities;
    using LogicBase.Core.Utilities.DynamicType;
    using LogicBase.Core.Utilities.Expressions;
    using LogicBase.Core.Utilities.PropertySheets;
    using LogicBase.Framework;
    using System.Security.Cryptography.X509Certificates;


    /// <summary>
    /// The PropertyPageJoin attributes gather the Category names used on the properties below onto
    /// named property pages, and PropertyPageOrder sets the order in which those pages appear.
    /// </summary>
    [VirtuosoComponentDescriptionAttribute()]
    [PropertyPageJoin("Configuration", new string[] {
                "relative url",
                "headers",
                "inputs",
                "outputs"})]
    [PropertyPageJoin("Advanced", new string[] {
                "Others"})]
    [PropertyPageOrder(new string[] {
                "Configuration",
                "Advanced",
                "Settings"})]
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
    [PropertyPageJoin("Directory Service", new string[] {
                "Session"})]
    public class ListEmailTemplatesForServiceComponent0 : AbstractSinglePathProcessComponent, IStorable, ISinglePathDataAdded, ISinglePathComponent, IOrchestrationComponent, IValidWithNofication, IValid {

        // Holds either a literal or a variable reference typed as int, defaulting to the literal
        // 30000; Run casts the resolved value to int and assigns it to the proxy's Timeout.
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _Timeout = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(int), ((object)(30000)));

        // Decides how serviceId is treated: RunValidation grades an empty serviceId by this value,
        // and when it is AlwaysUseDefault Run discards the resolved value and sends null.
        private WebParamUsageType _usage_Input_serviceId = WebParamUsageType.OptionalUseDefault;

        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _serviceId = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));

        // Starts with no value at run time; only the design-mode constructor gives it a default
        // endpoint, so a working instance gets its URL from ReadFromStream or the property sheet.
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _Url = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));

        // Optional; Run resolves it only when it is filled in, and otherwise passes a null token
        // to ProxyFactory.
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _securityToken = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken));

        // These three lookup settings and _FindValue are read only when useClientCertificate is
        // true; the defaults search the current user's personal store by subject name.
        private StoreName _StoreName = StoreName.My;

        private StoreLocation _StoreLocation = StoreLocation.CurrentUser;

        private X509FindType _FindType = X509FindType.FindBySubjectName;

        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _FindValue = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));

        // When false, GetAddedData declares the output as non-nullable and Run throws if the
        // service returns null.
        private bool _canReturnNull = false;

        // This is the name of the data variable that receives the result, not the result itself;
        // GetAddedData and Run both key on it.
        private string _Result = "ListEmailTemplatesForServiceComponent0Result";

        public ListEmailTemplatesForServiceComponent0() {
            // The check keeps the localhost default out of instances created outside the designer.
            if (DesignMode.IsInDesignMode) {
                this.Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
            }
        }

        [VariableTypeAttribute(typeof(int), false, false)]
        [Category("Others")]
        [VariableOrValueNotEmptyRuleAttribute()]
        public LogicBase.Core.Data.DataTypes.VariableOrValueDataType Timeout {
            get {
                return this._Timeout;
            }
            set {
                this._Timeout = value;
                // Each setter that calls IsValid(true) re-runs RunValidation at once; StoreName,
                // StoreLocation and FindType do not, so changing them alone does not re-check the
                // component.
                this.IsValid(true);
            }
        }

        [Category("input params")]
        [DisplayName("serviceId")]
        [LogicBase.Core.PropertySheets.PropertyEditorAttribute(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        public WebParamUsageType Usage_Input_serviceId {
            get {
                return this._usage_Input_serviceId;
            }
            set {
                this._usage_Input_serviceId = value;
                this.IsValid(true);
            }
        }

        // The property sheet hides this input when usage is AlwaysUseDefault, which matches Run
        // ignoring the value in that mode.
        [VariableTypeAttribute(typeof(string), false, false)]
        [Category("inputs")]
        [LogicBase.Core.Utilities.PropertySheets.HideIfValueIsAttribute("Usage_Input_serviceId", WebParamUsageType.AlwaysUseDefault)]
        public LogicBase.Core.Data.DataTypes.VariableOrValueDataType serviceId {
            get {
                return this._serviceId;
            }
            set {
                this._serviceId = value;
                this.IsValid(true);
            }
        }

        // VariableOrValueNotEmptyRule makes an unset URL a validation error; Run uses the resolved
        // string as the proxy endpoint.
        [VariableTypeAttribute(typeof(string), false, false)]
        [VariableOrValueNotEmptyRuleAttribute()]
        [Category("relative url")]
        public LogicBase.Core.Data.DataTypes.VariableOrValueDataType Url {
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
        public LogicBase.Core.Data.DataTypes.VariableOrValueDataType SecurityToken {
            get {
                return this._securityToken;
            }
            set {
                this._securityToken = value;
                this.IsValid(true);
            }
        }

        private bool useClientCertificate;

        [LogicBase.Core.PropertySheets.PropertyIndexAttribute(0)]
        [Category("Client Certificate")]
        public bool UseClientCertificate {
            get {
                return this.useClientCertificate;
            }
            set {
                this.useClientCertificate = value;
                this.IsValid(true);
            }
        }

        [LogicBase.Core.PropertySheets.PropertyIndexAttribute(1)]
        [HideIfValueIsAttribute("UseClientCertificate", false)]
        [Category("Client Certificate")]
        public StoreName StoreName {
            get {
                return this._StoreName;
            }
            set {
                this._StoreName = value;
            }
        }

        [HideIfValueIsAttribute("UseClientCertificate", false)]
        [Category("Client Certificate")]
        [LogicBase.Core.PropertySheets.PropertyIndexAttribute(2)]
        public StoreLocation StoreLocation {
            get {
                return this._StoreLocation;
            }
            set {
                this._StoreLocation = value;
            }
        }

        [HideIfValueIsAttribute("UseClientCertificate", false)]
        [Category("Client Certificate")]
        [LogicBase.Core.PropertySheets.PropertyIndexAttribute(3)]
        public X509FindType FindType {
            get {
                return this._FindType;
            }
            set {
                this._FindType = value;
            }
        }

        [VariableTypeAttribute(typeof(string))]
        [HideIfValueIsAttribute("UseClientCertificate", false)]
        [Category("Client Certificate")]
        [LogicBase.Core.PropertySheets.PropertyIndexAttribute(4)]
        public LogicBase.Core.Data.DataTypes.VariableOrValueDataType FindValue {
            get {
                return this._FindValue;
            }
            set {
                this._FindValue = value;
                this.IsValid(true);
            }
        }

        [Category("outputs")]
        [LogicBase.Core.PropertySheets.PropertyIndexAttribute(0)]
        public bool CanReturnNull {
            get {
                return this._canReturnNull;
            }
            set {
                this._canReturnNull = value;
                this.IsValid(true);
            }
        }

        // Only the variable name is stored here; StringNotEmptyRule flags an empty name, and
        // GetAddedData skips declaring an output for a null or empty name.
        [VariableTypeAttribute(typeof(EmailTemplate), true, true)]
        [Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [StringNotEmptyRule()]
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

        // Builds the list of problems the framework shows for this component. The certificate
        // check uses a break level that stops processing. The serviceId check depends on usage.
        // For example, an empty serviceId with usage Never gives "must be filled in" at the
        // default level. With OptionalUseDefault it gives "is empty", whose level still lets the
        // process run. With AlwaysUseDefault it adds no reason.
        protected override InvalidReason[] RunValidation() {
            InvalidReasonsList _reasons = new InvalidReasonsList();
            if (this.useClientCertificate) {
                // The null test guards against the FindValue setter having been given null.
                if (((this._FindValue == null) || (this._FindValue.IsFilledIn() == false))) {
                    _reasons.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.BreakPreventsFurtherValidationAndProcessing, "FindValue"));
                }
            }
            if ((this._serviceId.IsFilledIn() == false)) {
                if ((this._usage_Input_serviceId == WebParamUsageType.Never)) {
                    _reasons.Add(new InvalidReason(this, "\'serviceId\' must be filled in", "serviceId"));
                }
                else {
                    if ((this._usage_Input_serviceId == WebParamUsageType.OptionalUseDefault)) {
                        _reasons.Add(new InvalidReason(this, "\'serviceId\' is empty", BreakLevel.BreakPreventsFurtherValidationButNotProcessing, "serviceId"));
                    }
                }
            }
            return _reasons.GetInvalidReasons();
        }

        public override void WriteToStream(ObjectWriteStream stream) {
            // The base class writes its own state first. Keys are matched by name in
            // ReadFromStream, so each key string here must stay identical to the one read there.
            // The certificate fields use keys without the underscore prefix.
            base.WriteToStream(stream);
            stream.AddValue("_Url", this._Url);
            stream.AddValue("_Timeout", this._Timeout);
            stream.AddValue("_canReturnNull", this._canReturnNull);
            stream.AddValue("_Result", this._Result);
            stream.AddValue("_usage_Input_serviceId", this._usage_Input_serviceId);
            stream.AddValue("_serviceId", this._serviceId);
            stream.AddValue("StoreName", this._StoreName);
            stream.AddValue("StoreLocation", this._StoreLocation);
            stream.AddValue("FindType", this._FindType);
            stream.AddValue("FindValue", this._FindValue);
            stream.AddValue("useClientCertificate", this.useClientCertificate);
            stream.AddValue("_securityToken", this._securityToken);
        }

        public override void ReadFromStream(ObjectReadStream stream) {
            base.ReadFromStream(stream);
            // _Url, _Timeout and _Result are read without a ContainsValue check, while every later
            // key is optional. For example, a stream without "useClientCertificate" leaves that
            // flag at its field default of false.
            this._Url = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_Url", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
            this._Timeout = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_Timeout", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
            if (stream.ContainsValue("_canReturnNull")) {
                this._canReturnNull = stream.GetBoolean("_canReturnNull");
            }
            this._Result = ((string)(stream.GetValue("_Result", typeof(string))));
            if (stream.ContainsValue("_usage_Input_serviceId")) {
                this._usage_Input_serviceId = ((WebParamUsageType)(stream.GetValue("_usage_Input_serviceId", typeof(WebParamUsageType))));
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

        // Declares at most one new variable: the name in Result, typed EmailTemplate, nullable
        // according to CanReturnNull. A null or empty name yields an empty array, so no output is
        // announced.
        public LogicBase.Core.Data.DataDefinition[] GetAddedData() {
            List<LogicBase.Core.Data.DataDefinition> _newdata = new List<LogicBase.Core.Data.DataDefinition>();
            if (((this.Result != null)
                        && (this.Result != ""))) {
                _newdata.Add(new LogicBase.Core.Data.DataDefinition(this.Result, typeof(EmailTemplate), true, this.CanReturnNull));
            }
            return _newdata.ToArray();
        }

        public override void Run(LogicBase.Core.Data.IData data) {
            try {
                object null_value = null;
                // The value is resolved and cast to string before the usage mode is checked, so a
                // variable of the wrong type fails here even in AlwaysUseDefault mode.
                string p_serviceId = ((string)(this.serviceId.GetValue(data)));
                // In every mode except AlwaysUseDefault the resolved value is sent as it is,
                // including null; debug logging records which of the two cases occurred.
                if ((this._usage_Input_serviceId != WebParamUsageType.AlwaysUseDefault)) {
                    if (this.IsDebugEnabled) {
                        if ((p_serviceId != null)) {
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "serviceId", typeof(string), p_serviceId));
                        }
                        else {
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "serviceId", typeof(string)));
                        }
                    }
                }
                else {
                    // typeof(string).IsValueType is false, so for this string parameter the branch
                    // always goes on to set p_serviceId to null rather than throwing.
                    if (typeof(string).IsValueType) {
                        throw new Exception("ValueType webparam cannot be ignored");
                    }
                    p_serviceId = ((string)(null_value));
                }
                string soapURL = ((string)(this.Url.GetValue(data)));
                if (this.IsDebugEnabled) {
                    this.LogDebug(data, ("Url = " + soapURL));
                }
                // The unboxing cast requires the resolved Timeout value to be an int; any other
                // type throws and is logged by the catch below.
                int operationTimeout = ((int)(this.Timeout.GetValue(data)));
                if (this.IsDebugEnabled) {
                    this.LogDebug(data, ("Timeout = " + operationTimeout.ToString()));
                }
                LogicBase.Components.Default.Security.ProxySecurityToken _sstoken = null;
                if (this._securityToken.IsFilledIn()) {
                    _sstoken = ((LogicBase.Components.Default.Security.ProxySecurityToken)(this._securityToken.GetValue(data)));
                }
                // The proxy comes from ProxyFactory with the optional token. Url and Timeout are
                // then set on it before any call is made.
                RulesDataService axy_webservice = ((RulesDataService)(LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(RulesDataService), _sstoken)));
                axy_webservice.Url = soapURL;
                axy_webservice.Timeout = operationTimeout;
                if (this.useClientCertificate) {
                    // The store is opened read-only. Find is called with validOnly set to true, so
                    // only certificates that pass validation can match.
                    X509Store store = new X509Store(StoreName, StoreLocation);
                    store.Open(OpenFlags.ReadOnly);
                    X509Certificate2Collection certificates = store.Certificates.Find(FindType, FindValue.GetValue(data), true);
                    // No match aborts the run. When several certificates match, only the first,
                    // certificates[0], is attached.
                    if ((certificates.Count < 1)) {
                        throw new Exception("Client Certificate is not found!");
                    }
                    axy_webservice.ClientCertificates.Add(certificates[0]);
                }
                // The service call is made only after the URL, timeout and any certificate are set
                // on the proxy.
                EmailTemplate[] result = axy_webservice.ListEmailTemplatesForService(p_serviceId);
                // With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
                if ((result != null) || this.CanReturnNull) {
                    data[this.Result] = result;
                }
                else {
                    // This test is always true here, because reaching the else branch means the
                    // result was null and CanReturnNull was false.
                    if ((this.CanReturnNull == false)) {
                        Exception _exception = new Exception("Null return is not allowed");
                        if (this.IsErrorEnabled) {
                            // The exception is logged here and then logged again by the catch
                            // below. With error logging on, a null reply produces two log entries.
                            this.LogError(data, _exception);
                        }
                        throw _exception;
                    }
                }
                if (this.IsDebugEnabled) {
                    this.LogDebug(data, "done!");
                }
            }
            catch (System.Exception exception) {
                // Any failure, whether from resolving values, certificate lookup, the service call
                // or the null check, is logged by message and rethrown with throw, which keeps the
                // original stack trace for the caller.
                if (this.IsErrorEnabled) {
                    this.LogError(data, ("Exception at Run method with message :" + exception.Message));
                }
                throw;
            }
        }
    }
}
