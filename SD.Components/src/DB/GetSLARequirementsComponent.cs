/*
 * Two workflow components call the SetupSLARequirements operation of a service desk web service
 * and return what it sends back. Both keep the same settings as fields: endpoint URL, timeout,
 * optional proxy security token, the incident input with its usage mode, the output variable name
 * and a null-allowed flag. Each setter revalidates, RunValidation checks the incident against its
 * usage mode, WriteToStream and ReadFromStream persist the fields under matching keys, and
 * GetAddedData declares the output variable to the workflow. At run time Run resolves every input
 * from the data, builds a proxy, calls the service and writes the result.
 * GetSLARequirementsComponent stores the returned requirements as they are, while
 * SetupSLARequirementsComponent copies them into the incident's SLA and stores the incident.
 */
#pragma warning disable 1591

namespace SD.Components.DB {
    using System;
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Drawing.Design;
    using LogicBase.Core;
    using LogicBase.Core.Licensing;
    using LogicBase.Core.Licensing.New.Attributes;
    using LogicBase.Core.Data;
    using LogicBase.Core.Data.DataTypes;
    using LogicBase.Core.PropertySheets;
    using LogicBase.Core.Security;
    using LogicBase.Core.Data.TypeEditors;
    using LogicBase.Core.Utilities;
    using LogicBase.Core.Utilities.PropertySheets;
    using LogicBase.Core.LogicBranching;
    using LogicBase.Framework;
    
    
        /// <summary>
        /// Model definition for GetSLARequirementsComponent.
        /// </summary>
    [Serializable(), LogicBase.Core.BrarezaPublisher(), PropertyPageJoin("Advanced", new string[] {
            "Others"}), ServiceContext("ServiceDesk"), ComponentCategory("ServiceDesk.Data.Incidents"), PropertyPageJoin("Configuration", new string[] {
            "relative url",
            "headers",
            "inputs",
            "outputs"}), PropertyPageJoin("Security", new string[] {
            "Client Credentials",
            "Service Credentials",
            "Request",
            "Response",
            "Fault",
            "More Security"}), PropertyPageJoin("Params Usage", new string[] {
            "input params",
            "output params"}), PropertyPageJoin("Directory Service", new string[] {
            "Session"}), PropertyPageOrder(new string[] {
            "Configuration",
            "Advanced",
            "Settings"})]
    public class GetSLARequirementsComponent : AbstractSinglePathProcessComponent, ISinglePathDataAdded {
        
        // Timeout as a variable or literal int, starting at 10000. Run unboxes it to int and
        // passes it unchanged to the proxy's Timeout property.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000);
        
        // Decides how the Incident input is treated. It starts as DefaultValue, which validation
        // reports as a Major break when the incident is empty. Value reports an empty incident
        // with the default break level. Ignore makes Run send null instead of the configured
        // incident.
        private WebParamUsageType _usage_Input_Incident = WebParamUsageType.DefaultValue;
        
        // The incident sent to the service. It is read from the workflow data in Run, and the read
        // happens even when the usage mode is Ignore.
        private VariableOrValueDataType _Incident = new VariableOrValueDataType(typeof(Brareza.ServiceDesk.Data.ServiceDeskIncident));
        
        // Service endpoint. It has no runtime default, so outside design mode the value must come
        // from configuration or from ReadFromStream.
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
        
        // Optional security token for the proxy. Run reads it only when it is filled in and
        // otherwise passes null to the proxy factory.
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken));
        
        // When false, a null reply from the service makes Run log and throw instead of storing
        // null in the output variable.
        private bool _canReturnNull = false;
        
        // Name of the workflow variable that Run writes and GetAddedData declares. The class name
        // embedded in this default is kept as it stands.
        private string _Result = "SetupSLARequirementsComponentResult";
        
        // Only in design mode does the URL get a default value. A component created at run time
        // keeps an empty URL until it is configured or deserialized.
        public GetSLARequirementsComponent() {
            if (DesignMode.IsInDesignMode) {
                this.Url.DefaultValue = (object)"http://10.113.0.141/SD.DataServices/ServiceDeskDataServices.asmx";
            }
        }
        
        /// <summary>
        /// Gets or sets the combinational available value to the component .
        /// </summary>
        [VariableType(typeof(int), false, false), System.ComponentModel.Category("Others"), VariableOrValueNotEmptyRule()]
        public VariableOrValueDataType Timeout {
            get {
                return this._Timeout;
            }
            // Every setter in this class stores the new value and then calls IsValid(true), so the
            // component's validity is refreshed after each edit.
            set {
                this._Timeout = value;
                this.IsValid(true);
            }
        }
        
        // Shown as a radio button group. Choosing Ignore hides the Incident property through its
        // HideIfValueIs attribute and skips the empty-incident checks in RunValidation.
        [System.ComponentModel.Category("input params"), System.ComponentModel.DisplayName("Incident"), LogicBase.Core.PropertySheets.PropertyEditorAttribute(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        public WebParamUsageType Usage_Input_Incident {
            get {
                return this._usage_Input_Incident;
            }
            set {
                this._usage_Input_Incident = value;
                this.IsValid(true);
            }
        }
        
        /// <summary>
        /// Gets or sets the value or variable of Incident.
        /// </summary>
        [VariableType(typeof(Brareza.ServiceDesk.Data.ServiceDeskIncident), false, false), System.ComponentModel.Category("inputs"), HideIfValueIs("Usage_Input_Incident", WebParamUsageType.Ignore)]
        public VariableOrValueDataType Incident {
            get {
                return this._Incident;
            }
            set {
                this._Incident = value;
                this.IsValid(true);
            }
        }
        
        /// <summary>
        /// Gets or sets the full url value to the service.
        /// </summary>
        [System.ComponentModel.Category("relative url"), VariableType(typeof(string), false, false), VariableOrValueNotEmptyRule()]
        public VariableOrValueDataType Url {
            // The URL is assigned to the proxy's Url property at run time.
            // VariableOrValueNotEmptyRule attaches an emptiness rule to this property.
            get {
                return this._Url;
            }
            set {
                this._Url = value;
                this.IsValid(true);
            }
        }
        
        // Carries no not-empty rule, unlike Url and Timeout, so the component can run without a
        // token.
        [System.ComponentModel.Category("Security"), VariableType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken))]
        public VariableOrValueDataType SecurityToken {
            get {
                return this._securityToken;
            }
            set {
                this._securityToken = value;
                this.IsValid(true);
            }
        }

        // Also passed as the nullability flag of the DataDefinition built in GetAddedData.
        [System.ComponentModel.Category("outputs"), LogicBase.Core.PropertySheets.PropertyIndex(0)]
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
        /// Gets or sets the result's variable name.
        /// </summary>
        [VariableType(typeof(SD.DataTypesCore.Data.Incident.SLA), false, true), System.ComponentModel.Category("outputs"), System.ComponentModel.Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor)), StringNotEmptyRule()]
        public string Result {
            // Used as the key for data in Run, so it must match the name that downstream steps
            // read.
            get {
                return this._Result;
            }
            set {
                this._Result = value;
                this.IsValid(true);
            }
        }
        
        // Validates only the incident. A filled-in incident yields no reasons. An empty one yields
        // a reason under Value (default level) or under DefaultValue (Major), and nothing under
        // Ignore. For example, an empty incident with usage DefaultValue gives one Major reason
        // naming the "Incident" property.
        protected override InvalidReason[] RunValidation() {
            InvalidReasonsList invalidList = new InvalidReasonsList();
            if ((this._Incident.IsFilledIn() != true)) {
                if ((this._usage_Input_Incident == WebParamUsageType.Value)) {
                    invalidList.Add(new InvalidReason(this, "\'Incident\' must be filled in", new string[] {
                                "Incident"}));
                }
                else if ((this._usage_Input_Incident == WebParamUsageType.DefaultValue)) {
                    invalidList.Add(new InvalidReason(this, "\'Incident\' is empty", BreakLevel.Major, new string[] {
                                "Incident"}));
                }
            }
            // Returns the collected reasons. When every check passes, this is the result of an
            // empty list.
            return invalidList.GetInvalidReasons();
        }
        
        // Base state is written first. The keys written here must match the keys ReadFromStream
        // looks up, since each field is restored by name.
        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream) {
            base.WriteToStream(stream);
            stream.AddValue("_Url", this._Url);
            stream.AddValue("_Timeout", this._Timeout);
            stream.AddValue("_canReturnNull", this._canReturnNull);
            stream.AddValue("_Result", this._Result);
            stream.AddValue("_usage_Input_Incident", this._usage_Input_Incident);
            stream.AddValue("_Incident", this._Incident);
            stream.AddValue("_securityToken", this._securityToken);
        }
        
        // _Url, _Timeout and _Result are read unconditionally. The other four fields are read only
        // when their key is present, so a stream without those keys leaves their field
        // initializers in place (for example _canReturnNull stays false).
        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream) {
            base.ReadFromStream(stream);
            this._Url = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_Url", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
            this._Timeout = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_Timeout", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
            if (stream.ContainsValue("_canReturnNull"))
                this._canReturnNull = stream.GetBoolean("_canReturnNull");
            this._Result = ((string)(stream.GetValue("_Result", typeof(string))));
            if (stream.ContainsValue("_usage_Input_Incident")) {
                this._usage_Input_Incident = ((WebParamUsageType)(stream.GetValue("_usage_Input_Incident", typeof(WebParamUsageType))));
            }
            if (stream.ContainsValue("_Incident")) {
                this._Incident = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_Incident", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
            }
            if (stream.ContainsValue("_securityToken"))
                this._securityToken = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_securityToken", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
        }
        
        // Declares the output only when Result is neither null nor empty, so a blank name adds no
        // variable. Otherwise exactly one definition is returned, with CanReturnNull as its last
        // argument.
        public DataDefinition[] GetAddedData() {
            System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition> list = new System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition>();
            if (((this.Result != null) 
                        && (this.Result != ""))) {
                list.Add(new DataDefinition(this.Result, typeof(SD.DataTypesCore.Data.Incident.SLARequirements), false, this.CanReturnNull));
            }
            return list.ToArray();
        }
        
        // Resolves the incident, URL, timeout and token from data in that order, then builds a
        // fresh proxy for this call, invokes SetupSLARequirements and stores or rejects the reply.
        // Any exception is logged and rethrown.
        public override void Run(IData data) {
            try {
                // Stays null. The Ignore branch uses it as the incident, so an ignored parameter
                // always reaches the service as null.
                object incidentDefaultValue = null;
                Brareza.ServiceDesk.Data.ServiceDeskIncident _incident = ((Brareza.ServiceDesk.Data.ServiceDeskIncident)(this.Incident.GetValue(data)));
                // When the parameter is not ignored, the resolved incident is only logged, and a
                // null incident is still passed on to the service.
                if ((this._usage_Input_Incident != WebParamUsageType.Ignore)) {
                    if (this.IsDebugEnabled) {
                        if ((_incident != null)) {
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "Incident", typeof(Brareza.ServiceDesk.Data.ServiceDeskIncident), _incident));
                        }
                        else {
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "Incident", typeof(Brareza.ServiceDesk.Data.ServiceDeskIncident)));
                        }
                    }
                }
                else {
                    // Null can only stand in for a reference type. This guard throws when the
                    // incident type is a value type, which cannot be left out this way.
                    if (typeof(Brareza.ServiceDesk.Data.ServiceDeskIncident).IsValueType) {
                        throw new System.Exception("ValueType webparam cannot be ignored");
                    }
                    _incident = ((Brareza.ServiceDesk.Data.ServiceDeskIncident)(incidentDefaultValue));
                }
                string _url = ((string)(this.Url.GetValue(data)));
                if (this.IsDebugEnabled) {
                    this.LogDebug(data, ("Url = " 
                                    + _url));
                }
                // Unboxing to int throws if the resolved value is null or is not a boxed int. The
                // catch block below logs that exception and rethrows it.
                int _timeout = ((int)(this.Timeout.GetValue(data)));
                if (this.IsDebugEnabled) {
                    this.LogDebug(data, ("Timeout = " 
                                    + _timeout.ToString()));
                }
                // Left null unless the token property is filled in. In that case GetProxy receives
                // null.
                LogicBase.Components.Default.Security.ProxySecurityToken _proxySecurityToken = null;
                if (this._securityToken.IsFilledIn()) {
                    _proxySecurityToken = ((LogicBase.Components.Default.Security.ProxySecurityToken)(this._securityToken.GetValue(data)));
                }
                // A new proxy is obtained on every Run. Url and Timeout are set on it before the
                // call, so each run uses the values resolved just above.
                SD.Components.ServiceDeskDataServices.ServiceDeskDataServices dataService = ((SD.Components.ServiceDeskDataServices.ServiceDeskDataServices)(LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(SD.Components.ServiceDeskDataServices.ServiceDeskDataServices), _proxySecurityToken)));
                dataService.Url = _url;
                dataService.Timeout = _timeout;
                SD.DataTypesCore.Data.Incident.SLARequirements setupSLARequirementsResult = dataService.SetupSLARequirements(_incident);
                // The reply is stored when it is non-null, or whenever null is allowed. With
                // CanReturnNull set to true, a null reply is written into the variable.
                if ((setupSLARequirementsResult != null) || this.CanReturnNull) {
                    data[this.Result] = setupSLARequirementsResult;
                }
                else {
                    // Control reaches this branch only when the reply is null and CanReturnNull is
                    // false, so this check always holds here and the exception is always thrown.
                    if ((this.CanReturnNull != true)) {
                        System.Exception noResultException = new System.Exception("Null return is not allowed");
                        if (this.IsErrorEnabled) {
                            this.LogError(data, noResultException);
                        }
                        throw noResultException;
                    }
                }
                if (this.IsDebugEnabled) {
                    this.LogDebug(data, "done!");
                }
            }
            catch (Exception exception) {
                // With error logging on, the null-reply exception is logged twice: once as the
                // exception above and once as this message. The bare throw then rethrows it with
                // its original stack trace.
                if (this.IsErrorEnabled) {
                    this.LogError(data, ("Exception at Run method with message :" + exception.Message));
                }
                throw;
            }
        }
    }
    
        /// <summary>
        /// Model definition for SetupSLARequirementsComponent.
        /// </summary>
    [Serializable(), PropertyPageJoin("Security", new string[] {
            "Client Credentials",
            "Service Credentials",
            "Request",
            "Response",
            "Fault",
            "More Security"}), PropertyPageJoin("Directory Service", new string[] {
            "Session"}), ComponentCategory("ServiceDesk.Data.Incidents"), PropertyPageJoin("Advanced", new string[] {
            "Others"}), LogicBase.Core.BrarezaPublisher(), PropertyPageJoin("Params Usage", new string[] {
            "input params",
            "output params"}), PropertyPageJoin("Configuration", new string[] {
            "relative url",
            "headers",
            "inputs",
            "outputs"}), PropertyPageOrder(new string[] {
            "Configuration",
            "Advanced",
            "Settings"}), ServiceContext("ServiceDesk")]
    public class SetupSLARequirementsComponent : AbstractSinglePathProcessComponent, ISinglePathDataAdded {
        
        // Same timeout default as the getter component: 10000, unboxed to int in Run.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000);
        
        // Protected, unlike the matching private field in GetSLARequirementsComponent, so derived
        // classes can read or replace the token setting.
        protected VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken));
        
        private WebParamUsageType _usage_Input_Incident = WebParamUsageType.DefaultValue;
        
        // Protected output name. The virtual GetAddedData and Run both read this field directly,
        // not through the Result property.
        protected string _Result = "SetupSLARequirementsComponentResult";
        
        private VariableOrValueDataType _Incident = new VariableOrValueDataType(typeof(Brareza.ServiceDesk.Data.ServiceDeskIncident));
        
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
        
        // Has no initializer, so it starts as false, and a null reply or missing incident then
        // throws in Run.
        private bool _canReturnNull;
        
        // Same design-mode-only URL default as in GetSLARequirementsComponent.
        public SetupSLARequirementsComponent() {
            if (DesignMode.IsInDesignMode) {
                this.Url.DefaultValue = (object)"http://10.113.0.141/SD.DataServices/ServiceDeskDataServices.asmx";
            }
        }
        
        /// <summary>
        /// Gets or sets the combinational available value to the component .
        /// </summary>
        [VariableType(typeof(int), false, false), System.ComponentModel.Category("Others"), VariableOrValueNotEmptyRule()]
        public VariableOrValueDataType Timeout {
            get {
                return this._Timeout;
            }
            // As in the class above, each setter here stores the value and then calls
            // IsValid(true).
            set {
                this._Timeout = value;
                this.IsValid(true);
            }
        }
        
        // Choosing Ignore hides Incident and makes Run pass null to the service. Because Run then
        // has no incident to update, the reply is treated as null.
        [System.ComponentModel.Category("input params"), System.ComponentModel.DisplayName("Incident"), LogicBase.Core.PropertySheets.PropertyEditorAttribute(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        public WebParamUsageType Usage_Input_Incident {
            get {
                return this._usage_Input_Incident;
            }
            set {
                this._usage_Input_Incident = value;
                this.IsValid(true);
            }
        }
        
        [System.ComponentModel.Category("Security"), VariableType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken))]
        public VariableOrValueDataType SecurityToken {
            get {
                return this._securityToken;
            }
            set {
                this._securityToken = value;
                this.IsValid(true);
            }
        }

        // When true, Run returns without writing the output if the reply or the incident is null,
        // so the variable keeps whatever value it had before.
        [LogicBase.Core.PropertySheets.PropertyIndex(0), System.ComponentModel.Category("outputs")]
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
        /// Gets or sets the result's variable name.
        /// </summary>
        [VariableType(typeof(Brareza.ServiceDesk.Data.ServiceDeskIncident), false, true), System.ComponentModel.Category("outputs"), StringNotEmptyRule(), System.ComponentModel.Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string Result {
            // The output variable receives the updated incident, not the requirements object, as
            // the incident VariableType on this property shows.
            get {
                return this._Result;
            }
            set {
                this._Result = value;
                this.IsValid(true);
            }
        }
        
        /// <summary>
        /// Gets or sets the value or variable of Incident.
        /// </summary>
        [VariableType(typeof(Brareza.ServiceDesk.Data.ServiceDeskIncident), false, false), System.ComponentModel.Category("inputs"), HideIfValueIs("Usage_Input_Incident", WebParamUsageType.Ignore)]
        public VariableOrValueDataType Incident {
            get {
                return this._Incident;
            }
            set {
                this._Incident = value;
                this.IsValid(true);
            }
        }
        
        /// <summary>
        /// Gets or sets the full url value to the service.
        /// </summary>
        [VariableOrValueNotEmptyRule(), System.ComponentModel.Category("relative url"), VariableType(typeof(string), false, false)]
        public VariableOrValueDataType Url {
            get {
                return this._Url;
            }
            set {
                this._Url = value;
                this.IsValid(true);
            }
        }
        
        // The same rules apply as in GetSLARequirementsComponent. An empty Incident passes
        // validation under Ignore, but Run then has no incident to update and treats the reply as null.
        protected override InvalidReason[] RunValidation() {
            InvalidReasonsList invalidList = new InvalidReasonsList();
            if ((this._Incident.IsFilledIn() != true)) {
                if ((this._usage_Input_Incident == WebParamUsageType.Value)) {
                    invalidList.Add(new InvalidReason(this, "\'Incident\' must be filled in", new string[] {
                                "Incident"}));
                }
                else if ((this._usage_Input_Incident == WebParamUsageType.DefaultValue)) {
                    invalidList.Add(new InvalidReason(this, "\'Incident\' is empty", BreakLevel.Major, new string[] {
                                "Incident"}));
                }
            }
            return invalidList.GetInvalidReasons();
        }
        
        // Writes the same keys in the same order as GetSLARequirementsComponent, so the two
        // classes share one stream layout.
        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream) {
            base.WriteToStream(stream);
            stream.AddValue("_Url", this._Url);
            stream.AddValue("_Timeout", this._Timeout);
            stream.AddValue("_canReturnNull", this._canReturnNull);
            stream.AddValue("_Result", this._Result);
            stream.AddValue("_usage_Input_Incident", this._usage_Input_Incident);
            stream.AddValue("_Incident", this._Incident);
            stream.AddValue("_securityToken", this._securityToken);
        }
        
        // Same restore rules as in the class above. Only _Url, _Timeout and _Result are read
        // unconditionally.
        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream) {
            base.ReadFromStream(stream);
            this._Url = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_Url", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
            this._Timeout = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_Timeout", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
            if (stream.ContainsValue("_canReturnNull"))
                this._canReturnNull = stream.GetBoolean("_canReturnNull");
            this._Result = ((string)(stream.GetValue("_Result", typeof(string))));
            if (stream.ContainsValue("_usage_Input_Incident")) {
                this._usage_Input_Incident = ((WebParamUsageType)(stream.GetValue("_usage_Input_Incident", typeof(WebParamUsageType))));
            }
            if (stream.ContainsValue("_Incident")) {
                this._Incident = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_Incident", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
            }
            if (stream.ContainsValue("_securityToken"))
                this._securityToken = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_securityToken", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
        }
        
        // Virtual so subclasses can declare different output. Unlike the getter's version, it adds
        // the incident-typed definition without checking whether _Result is empty.
        public virtual DataDefinition[] GetAddedData() {
            System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition> list = new System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition>();
            list.Add(new DataDefinition(this._Result, typeof(Brareza.ServiceDesk.Data.ServiceDeskIncident)));
            return list.ToArray();
        }
        
        // Follows the same resolve-and-call steps as GetSLARequirementsComponent.Run. The reply is
        // not stored directly: its SLA values are copied into the incident, and the incident is
        // stored.
        public override void Run(IData data) {
            try {
                object incidentDefaultValue = null;
                // Resolved before the usage mode is checked. Under Ignore, this value is discarded
                // and replaced by null.
                Brareza.ServiceDesk.Data.ServiceDeskIncident _incident = ((Brareza.ServiceDesk.Data.ServiceDeskIncident)(this.Incident.GetValue(data)));
                if ((this._usage_Input_Incident != WebParamUsageType.Ignore)) {
                    if (this.IsDebugEnabled) {
                        if ((_incident != null)) {
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "Incident", typeof(Brareza.ServiceDesk.Data.ServiceDeskIncident), _incident));
                        }
                        else {
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "Incident", typeof(Brareza.ServiceDesk.Data.ServiceDeskIncident)));
                        }
                    }
                }
                else {
                    if (typeof(Brareza.ServiceDesk.Data.ServiceDeskIncident).IsValueType) {
                        throw new System.Exception("ValueType webparam cannot be ignored");
                    }
                    // An ignored incident becomes null here, and the service is still called with
                    // it.
                    _incident = ((Brareza.ServiceDesk.Data.ServiceDeskIncident)(incidentDefaultValue));
                }
                string _url = ((string)(this.Url.GetValue(data)));
                if (this.IsDebugEnabled) {
                    this.LogDebug(data, ("Url = " 
                                    + _url));
                }
                int _timeout = ((int)(this.Timeout.GetValue(data)));
                if (this.IsDebugEnabled) {
                    // Concatenating the int boxes and formats it, which gives the same text as the
                    // explicit ToString used in the getter.
                    this.LogDebug(data, ("Timeout = " 
                                    + _timeout));
                }
                LogicBase.Components.Default.Security.ProxySecurityToken _proxySecurityToken = null;
                if (this._securityToken.IsFilledIn()) {
                    _proxySecurityToken = ((LogicBase.Components.Default.Security.ProxySecurityToken)(this._securityToken.GetValue(data)));
                }
                // As in the getter, a new proxy is created per run, and the token is null unless
                // the token property is filled in.
                SD.Components.ServiceDeskDataServices.ServiceDeskDataServices dataService = ((SD.Components.ServiceDeskDataServices.ServiceDeskDataServices)(LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(SD.Components.ServiceDeskDataServices.ServiceDeskDataServices), _proxySecurityToken)));
                dataService.Url = _url;
                dataService.Timeout = _timeout;
                // Named for the setup operation, but returns a requirements object. The incident
                // is updated from this object only in the branch below.
                SD.DataTypesCore.Data.Incident.SLARequirements setupSLARequirementsResult = dataService.SetupSLARequirements(_incident);
                if (((setupSLARequirementsResult != null) && (_incident != null))) {
                    // Only a non-null result and a non-null incident reach this point. Without an
                    // incident there is nothing to update, so the else branch handles it as a null
                    // reply. An incident without an SLA gets a new one first.
                    if ((_incident.SLA == null)) {
                        _incident.SLA = new SD.DataTypesCore.Data.Incident.SLA();
                    }
                    // The warn and late spans of the whole SLA are taken from the reply before any
                    // per-level values are applied.
                    _incident.SLA.SetOverallTimeSpans(setupSLARequirementsResult.WarnTimeSpan, setupSLARequirementsResult.LateTimeSpan);
                    _incident.SLA.SlaName = setupSLARequirementsResult.Name;
                    _incident.SLA.SlaExternalId = setupSLARequirementsResult.SlaExternalId;
                    // Each level in the reply is copied by its LevelName. If Levels is null, the
                    // foreach throws a NullReferenceException, which is logged and rethrown by the
                    // catch.
                    foreach (SD.DataTypesCore.Data.Incident.SLALevelRequirement level in setupSLARequirementsResult.Levels) {
                        _incident.SLA.SetTimeSpansForLevel(level.LevelName, level.WarnTimeSpan, level.LateTimeSpan, level.ExernalID);
                    }
                    // Runs after the loop, so the starting level named in the reply is applied
                    // once all levels from the reply have been copied.
                    _incident.SLA.SetLevelAsCurrent(setupSLARequirementsResult.StartingLevel, false);
                    // The incident object resolved earlier, now carrying the updated SLA, is
                    // written under the _Result name.
                    data[this._Result] = _incident;
                }
                else {
                    // Reached when the reply or the incident is null. With CanReturnNull set to
                    // true, nothing is written and Run ends normally.
                    if ((this.CanReturnNull != true)) {
                        System.Exception noResultException = new System.Exception("Null return is not allowed");
                        if (this.IsErrorEnabled) {
                            this.LogError(data, noResultException);
                        }
                        throw noResultException;
                    }
                }
                if (this.IsDebugEnabled) {
                    this.LogDebug(data, "done!");
                }
            }
            catch (Exception exception) {
                // Logs the message of any failure, including the null-reply exception already
                // logged above, and then rethrows it unchanged.
                if (this.IsErrorEnabled) {
                    this.LogError(data, ("Exception at Run method with message :" + exception.Message));
                }
                throw;
            }
        }
    }
}

#pragma warning restore 1591
