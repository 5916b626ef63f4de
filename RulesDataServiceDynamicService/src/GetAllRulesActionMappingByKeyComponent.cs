/*
 * Calls the rules data service's GetAllRulesActionMappingByKey operation as a single-path process
 * component and writes the returned RuleActionMappingValues into the process data. Design-time
 * properties hold the URL, the timeout, three string inputs with their usage modes, an optional
 * proxy security token and optional client-certificate search settings. RunValidation reports
 * missing inputs from the same fields. WriteToStream and ReadFromStream persist those fields under
 * fixed keys. GetAddedData declares the output variable named by Result. At run time, Run resolves
 * every value against the incoming IData, configures a proxy, makes the call and then stores the
 * reply or throws.
 */
namespace RulesDataServiceDynamicService {
    using System;
    using LogicBase.Core;
    using LogicBase.Core.Data;
    using LogicBase.Framework; 
    using LogicBase.Core.Data.DataTypes;
    using LogicBase.Core.PropertySheets;
    using LogicBase.Core.Utilities.DynamicType;
    using System.Collections.Generic;
    using System.Security.Cryptography.X509Certificates;
    using LogicBase.Core.Utilities;
    using LogicBase.Core.Utilities.PropertySheets;
    using LogicBase.Components.Default.Security;

    #region Description Attributes (do not change)
    // These attributes group the Category names used on the properties below, such as "inputs",
    // "input params", "relative url" and "Others", into the named property pages and set the order
    // of those pages.
    [PropertyPageOrder("Configuration","Advanced","Settings")]
    [PropertyPageJoin("Configuration", new string[] {"relative url","headers","inputs","outputs" })]
    [PropertyPageJoin("Advanced", new string[] {"Others"})]
    [PropertyPageJoin("Directory Service", new string[] {"Session"})]
    [VirtuosoComponentDescription()][PropertyPageJoin("Security", new string[] {"Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security"})]
     [PropertyPageJoin("Params Usage", new string[] {"input params", "output params"})]    
    #endregion
    public class GetAllRulesActionMappingByKeyComponent : AbstractSinglePathProcessComponent, IStorable, ISinglePathDataAdded, ISinglePathComponent, IOrchestrationComponent, IValidWithNofication {
        // When true, Run loads a certificate from the configured X509 store and attaches it to the
        // proxy, and RunValidation requires FindValue to be filled in.
        private bool useClientCertificate;
        
        // Decides what happens to a null reply: if true it is written to the data as null, and if
        // false Run logs and throws.
        private bool _canReturnNull;
        
        // Starts as a fixed int value of 30000; Run casts it to int and assigns it to
        // proxy.Timeout.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 30000);
        
        // Each usage mode starts as Value; Ignore makes Run pass null for that argument and hides
        // the matching input property in the editor.
        private WebParamUsageType _usage_Input_sessionID = WebParamUsageType.Value;
        
        // The three inputs are string-typed values that Run resolves against the process data and
        // passes, in the order sessionID, mappingId, key1, to the service call.
        private VariableOrValueDataType _sessionID = new VariableOrValueDataType(typeof(string));
        
        private WebParamUsageType _usage_Input_mappingId = WebParamUsageType.Value;
        
        private VariableOrValueDataType _mappingId = new VariableOrValueDataType(typeof(string));
        
        private WebParamUsageType _usage_Input_key1 = WebParamUsageType.Value;
        
        private VariableOrValueDataType _key1 = new VariableOrValueDataType(typeof(string));
        
        // Has no default outside design mode, because only the design-mode branch of the
        // constructor fills in a default URL.
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
        
        // Optional; Run reads it and hands it to the proxy factory only when it is filled in, and
        // otherwise passes null.
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
        
        // The certificate search defaults to the personal store of the current user, matched by
        // subject name; these three settings are read only when useClientCertificate is true.
        private System.Security.Cryptography.X509Certificates.StoreName _StoreName =  System.Security.Cryptography.X509Certificates.StoreName.My;
        
        private System.Security.Cryptography.X509Certificates.StoreLocation _StoreLocation =  System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser;
        
        private System.Security.Cryptography.X509Certificates.X509FindType _FindType =  System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectName;
        
        // The search value passed to X509Certificate2Collection.Find; RunValidation raises a fatal
        // reason if it is null or empty while client certificates are on.
        private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(string));
        
        // The name of the output variable: Run stores the reply under it and GetAddedData declares
        // it with that name.
        private string _Result = "GetAllRulesActionMappingByKeyComponentResult";
        

        // In the designer, a new instance gets a default service URL, while instances created
        // elsewhere leave Url without a default.
        public GetAllRulesActionMappingByKeyComponent(){
            if (DesignMode.IsInDesignMode){

                this.Url.DefaultValue ="http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
            }
        }

        #region Component Properties

        // VariableOrValueNotEmptyRule flags an empty timeout; the value must resolve to an int, or
        // the cast in Run fails.
        [VariableOrValueNotEmptyRule()]
        [System.ComponentModel.Category("Others")]
        [VariableType(typeof(int))]
        public VariableOrValueDataType Timeout {
            get {
                return _Timeout;
            }
            set {
                _Timeout = value;
                this.IsValid(true);
            }
        }
        
        // Shown as a radio group; the chosen mode drives both the severity of the empty-value
        // check in RunValidation and whether Run sends the value or null.
        [LogicBase.Core.PropertySheets.PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        [System.ComponentModel.Category("input params")]
        [System.ComponentModel.DisplayName("sessionID")]
        public WebParamUsageType Usage_Input_sessionID {
            get {
                return this._usage_Input_sessionID;
            }
            set {
                this._usage_Input_sessionID = value;
                this.IsValid(true);
            }
        }
        
        // Hidden in the editor when its usage is Ignore, because Run then replaces the value with
        // null.
        [HideIfValueIs("Usage_Input_sessionID", WebParamUsageType.Ignore)]
        [System.ComponentModel.Category("inputs")]
        [VariableType(typeof(string))]
        public VariableOrValueDataType sessionID {
            get {
                return this._sessionID;
            }
            set {
                this._sessionID = value;
                this.IsValid(true);
            }
        }

        // Same pattern as Usage_Input_sessionID, applied to mappingId.
        [LogicBase.Core.PropertySheets.PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        [System.ComponentModel.Category("input params")]
        [System.ComponentModel.DisplayName("mappingId")]
        public WebParamUsageType Usage_Input_mappingId {
            get {
                return this._usage_Input_mappingId;
            }
            set {
                this._usage_Input_mappingId = value;
                this.IsValid(true);
            }
        }
        
        // Hidden when Usage_Input_mappingId is Ignore.
        [HideIfValueIs("Usage_Input_mappingId", WebParamUsageType.Ignore)]
        [System.ComponentModel.Category("inputs")]
        [VariableType(typeof(string))]
        public VariableOrValueDataType mappingId {
            get {
                return this._mappingId;
            }
            set {
                this._mappingId = value;
                this.IsValid(true);
            }
        }

        // Same pattern as Usage_Input_sessionID, applied to key1.
        [LogicBase.Core.PropertySheets.PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        [System.ComponentModel.Category("input params")]
        [System.ComponentModel.DisplayName("key1")]
        public WebParamUsageType Usage_Input_key1 {
            get {
                return this._usage_Input_key1;
            }
            set {
                this._usage_Input_key1 = value;
                this.IsValid(true);
            }
        }
        
        // Hidden when Usage_Input_key1 is Ignore.
        [HideIfValueIs("Usage_Input_key1", WebParamUsageType.Ignore)]
        [System.ComponentModel.Category("inputs")]
        [VariableType(typeof(string))]
        public VariableOrValueDataType key1 {
            get {
                return this._key1;
            }
            set {
                this._key1 = value;
                this.IsValid(true);
            }
        }

        // Resolved to a string in Run and assigned to proxy.Url; VariableOrValueNotEmptyRule flags
        // it when empty.
        [VariableType(typeof(string))]
        [VariableOrValueNotEmptyRule()]
        [System.ComponentModel.Category("relative url")]
        public VariableOrValueDataType Url {
            get {
                return _Url;
            }
            set {
                this._Url = value;
                this.IsValid(true);
            }
        }

        // Must resolve to a ProxySecurityToken, because Run casts the resolved value to that type.
        [VariableType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken))]
        [System.ComponentModel.Category("Security")]
        public VariableOrValueDataType SecurityToken {
            get {
                return _securityToken;
            }
            set {
                this._securityToken = value;
                this.IsValid(true);
            }
        }

               
        // PropertyIndex 0 places this switch first in its category; the four certificate
        // properties below are hidden while it is false.
        [System.ComponentModel.Category("Client Certificate")]
        [PropertyIndex(0)]
        public bool UseClientCertificate
        {
            get
            {
                return useClientCertificate;
            }
            set
            {
                this.useClientCertificate = value;
                this.IsValid(true);
            }
        }

        // Unlike most setters here, the setters for StoreName, StoreLocation and FindType do not
        // call IsValid, and RunValidation does not read these three values.
        [PropertyIndex(1)]
        [System.ComponentModel.Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
        public StoreName StoreName
        {
            get
            {
                return this._StoreName;
            }
            set
            {
                this._StoreName = value;
            }
        }

        [PropertyIndex(2)]
        [System.ComponentModel.Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
        public StoreLocation StoreLocation
        {
            get
            {
                return this._StoreLocation;
            }
            set
            {
                this._StoreLocation = value;
            }
        }

        [PropertyIndex(3)]
        [System.ComponentModel.Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
        public X509FindType FindType
        {
            get
            {
                return this._FindType;
            }
            set
            {
                this._FindType = value;
            }
        }

        // Resolved against the process data at run time, so the search value can come from a
        // variable.
        [PropertyIndex(4)]
        [VariableType(typeof(string))]
        [System.ComponentModel.Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
        public VariableOrValueDataType FindValue
        {
            get
            {
                return this._FindValue;
            }
            set
            {
                this._FindValue = value;
                this.IsValid(true);
            }
        }

        // Also passed as the fourth DataDefinition argument in GetAddedData, alongside the output
        // name and type.
        [System.ComponentModel.Category("outputs")]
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

        // StringNotEmptyRule flags an empty name; the VariableTypeEditor lets the user pick a
        // variable of type RuleActionMappingValues.
        [LogicBase.Framework.StringNotEmptyRule]
        [System.ComponentModel.Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [VariableType(typeof(RuleActionMappingValues), false, true)]
        [System.ComponentModel.Category("outputs")]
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


        #region IValid Members

        // Collects the reasons into one list and returns them together. A missing certificate
        // search value is Fatal, an input left empty in ValueIsExpression mode gets a reason with
        // no explicit level, and an input left empty in Value mode gets LevelLowest.
        protected override LogicBase.Framework.InvalidReason[] RunValidation() {
            LogicBase.Framework.InvalidReasonsList invalidReasons = new LogicBase.Framework.InvalidReasonsList();

            // The null check comes before IsFilledIn, so a FindValue that is null after a load is
            // reported instead of raising an exception.
            if (useClientCertificate)
            {
                if (_FindValue == null || !_FindValue.IsFilledIn())
                {
                    invalidReasons.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.Fatal, new string[]{"FindValue"}));
                }
            }


            // Example: if sessionID is empty and its mode is ValueIsExpression, the reason
            // "'sessionID' must be filled in" is added; in mode Value the LevelLowest "is empty"
            // reason is added; in mode Ignore nothing is added.
            if (!this._sessionID.IsFilledIn()) {
                if (this._usage_Input_sessionID == WebParamUsageType.ValueIsExpression) {
                    invalidReasons.Add(new InvalidReason(this, "'sessionID' must be filled in", new string[]{"sessionID"}));
                }
                else if (this._usage_Input_sessionID == WebParamUsageType.Value) {
                    invalidReasons.Add(new InvalidReason(this, "'sessionID' is empty", BreakLevel.LevelLowest, new string[]{"sessionID"}));
                }
            }
            // Same three-way check as sessionID, applied to mappingId.
            if (!this._mappingId.IsFilledIn()) {
                if (this._usage_Input_mappingId == WebParamUsageType.ValueIsExpression) {
                    invalidReasons.Add(new InvalidReason(this, "'mappingId' must be filled in", new string[]{"mappingId"}));
                }
                else if (this._usage_Input_mappingId == WebParamUsageType.Value) {
                    invalidReasons.Add(new InvalidReason(this, "'mappingId' is empty", BreakLevel.LevelLowest, new string[]{"mappingId"}));
                }
            }
            // Same three-way check as sessionID, applied to key1.
            if (!this._key1.IsFilledIn()) {
                if (this._usage_Input_key1 == WebParamUsageType.ValueIsExpression) {
                    invalidReasons.Add(new InvalidReason(this, "'key1' must be filled in", new string[]{"key1"}));
                }
                else if (this._usage_Input_key1 == WebParamUsageType.Value) {
                    invalidReasons.Add(new InvalidReason(this, "'key1' is empty", BreakLevel.LevelLowest, new string[]{"key1"}));
                }
            }
            return invalidReasons.GetInvalidReasons();
        }

        #endregion

        #region Storage Reader/Writer Members

        // Writes the base state first, then each field under a key that ReadFromStream must look
        // up unchanged; the certificate settings use keys without the leading underscore.
        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream) {
            base.WriteToStream(stream);
            stream.AddValue("_Url", this._Url);
            stream.AddValue("_Timeout", this._Timeout);
            stream.AddValue("_canReturnNull", _canReturnNull);
            stream.AddValue("_Result", this._Result);
            stream.AddValue("_usage_Input_sessionID", this._usage_Input_sessionID);
            stream.AddValue("_sessionID", this._sessionID);
            stream.AddValue("_usage_Input_mappingId", this._usage_Input_mappingId);
            stream.AddValue("_mappingId", this._mappingId);
            stream.AddValue("_usage_Input_key1", this._usage_Input_key1);
            stream.AddValue("_key1", this._key1);
            stream.AddValue("StoreName", this._StoreName);
            stream.AddValue("StoreLocation", this._StoreLocation);
            stream.AddValue("FindType", this._FindType);
            stream.AddValue("FindValue", this._FindValue);
            stream.AddValue("useClientCertificate", this.useClientCertificate);
			stream.AddValue("_securityToken", this._securityToken);
        }

        // Reads the base state first, to mirror WriteToStream.
        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream) {
            base.ReadFromStream(stream);
            // _Url, _Timeout and _Result are read without a ContainsValue check, so the stream is
            // expected to contain those three keys.
            this._Url = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Url", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
            this._Timeout = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Timeout", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
            // Each guarded read keeps the field's initial value when the stream lacks its key; for
            // example, a stream without "_usage_Input_key1" leaves that mode at Value.
            if (stream.ContainsValue("_canReturnNull")) {
                _canReturnNull = stream.GetBoolean("_canReturnNull");
            }
            this._Result = (string)stream.GetValue("_Result", typeof(string));
            if (stream.ContainsValue("_usage_Input_sessionID")) {
                this._usage_Input_sessionID = (LogicBase.Framework.WebParamUsageType)stream.GetValue("_usage_Input_sessionID", typeof(LogicBase.Framework.WebParamUsageType));
            }
            if (stream.ContainsValue("_sessionID")) {
                this._sessionID = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_sessionID", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
            }
            if (stream.ContainsValue("_usage_Input_mappingId")) {
                this._usage_Input_mappingId = (LogicBase.Framework.WebParamUsageType)stream.GetValue("_usage_Input_mappingId", typeof(LogicBase.Framework.WebParamUsageType));
            }
            if (stream.ContainsValue("_mappingId")) {
                this._mappingId = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_mappingId", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
            }
            if (stream.ContainsValue("_usage_Input_key1")) {
                this._usage_Input_key1 = (LogicBase.Framework.WebParamUsageType)stream.GetValue("_usage_Input_key1", typeof(LogicBase.Framework.WebParamUsageType));
            }
            if (stream.ContainsValue("_key1")) {
                this._key1 = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_key1", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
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
            if (stream.ContainsValue("useClientCertificate"))
            {
                this.useClientCertificate = stream.GetBoolean("useClientCertificate");
            }
            // If "_securityToken" is absent, the field keeps its empty initial value, so Run does
            // not use a security token.
            if (stream.ContainsValue("_securityToken")) {
                this._securityToken = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_securityToken", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
            }
        }

        #endregion
        // Declares the output only when Result is a non-empty name; with a null or empty name the
        // returned array is empty.
        public DataDefinition[] GetAddedData() {
            List<DataDefinition> ret = new List<DataDefinition>();
            if (this.Result != null && this.Result != "") {
                ret.Add(new DataDefinition(this.Result, typeof(RulesDataServiceDynamicService.RuleActionMappingValues), false, this.CanReturnNull));
            }
            return ret.ToArray();
        }
        
        // Resolves the three inputs, the URL, the timeout and the optional token against the data,
        // builds and configures the proxy, optionally attaches a client certificate, calls the
        // service, and then stores the reply or throws.
        public override void Run(IData data) {
            try {
                // -------------------- param handling --------------------
                object val_null_placeholder = null; // will contain null, just usable as a reference target
                // The value is resolved before the usage mode is checked, so it is evaluated even
                // when the mode is Ignore and then discarded.
                string param_sessionID = (string)this.sessionID.GetValue(data);
                if (this._usage_Input_sessionID != WebParamUsageType.Ignore) {
                    if (IsDebugEnabled) {
                        if (param_sessionID != null) {
                            // For sessionID the debug log records only whether a value is present,
                            // while for mappingId and key1 it also prints the value.
                            LogDebug(data, string.Format("Param {0} of type = {1} and value is set", "sessionID", typeof(string)));
                        }
                        else  {
                            LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "sessionID", typeof(string)));
                        }
                    }
                }
                else {
                    // typeof(string).IsValueType is false, so for these string parameters this
                    // throw is never reached and the Ignore branch always sends null.
                    if (typeof(string).IsValueType) {
                        throw new Exception("ValueType webparam cannot be ignored");
                    }
                    param_sessionID = (string)val_null_placeholder;
                }
                string param_mappingId = (string)this.mappingId.GetValue(data);
                if (this._usage_Input_mappingId != WebParamUsageType.Ignore) {
                    if (IsDebugEnabled) {
                        if (param_mappingId != null) {
                            // Logs the resolved value itself when debug logging is enabled.
                            LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "mappingId", typeof(string), param_mappingId));
                        }
                        else  {
                            LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "mappingId", typeof(string)));
                        }
                    }
                }
                else {
                    if (typeof(string).IsValueType) {
                        throw new Exception("ValueType webparam cannot be ignored");
                    }
                    param_mappingId = (string)val_null_placeholder;
                }
                string param_key1 = (string)this.key1.GetValue(data);
                if (this._usage_Input_key1 != WebParamUsageType.Ignore) {
                    if (IsDebugEnabled) {
                        if (param_key1 != null) {
                            LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "key1", typeof(string), param_key1));
                        }
                        else  {
                            LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "key1", typeof(string)));
                        }
                    }
                }
                else {
                    if (typeof(string).IsValueType) {
                        throw new Exception("ValueType webparam cannot be ignored");
                    }
                    param_key1 = (string)val_null_placeholder;
                }
                
                // ---------------------------------------------------------------

                // -------------------- security token handling --------------------
                string par_url = (string)this.Url.GetValue(data);
				if (IsDebugEnabled) {
					LogDebug(data, "Url = " + par_url);
				}
                // The resolved timeout must be an int; any other type makes this cast throw, and
                // the catch block below logs and rethrows it.
                int par_timeout = (int)this.Timeout.GetValue(data);
				if (IsDebugEnabled) {
					LogDebug(data, "Timeout = " + par_timeout);
				}
				ProxySecurityToken proxyToken = null;
				// An unfilled token leaves proxyToken null, and that null is what the proxy
				// factory receives.
				if (this._securityToken.IsFilledIn()) {
					proxyToken = (LogicBase.Components.Default.Security.ProxySecurityToken)this._securityToken.GetValue(data);
				}

                // The factory result is cast to RulesDataService before its Url and Timeout are
                // set from the resolved values.
                RulesDataService proxy = ((RulesDataService)(LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(RulesDataService), proxyToken)));
                proxy.Url = par_url;
                proxy.Timeout = par_timeout;
                if (useClientCertificate)
                {
                    // The store is opened read-only and searched with validOnly set to true, so
                    // only certificates that pass validation are returned.
                    X509Store store = new X509Store(this.StoreName,this.StoreLocation);
                    store.Open(OpenFlags.ReadOnly);
                    X509Certificate2Collection Results = store.Certificates.Find(this.FindType, this.FindValue.GetValue(data), true);
                    // If no certificate matches, the call is not made and this exception goes to
                    // the catch block below.
                    if (Results.Count < 1)
                    {
                        throw new Exception("Client Certificate is not found!");
                    }
                    // If several certificates match, only the first in the returned collection is
                    // attached.
                    proxy.ClientCertificates.Add(Results[0]);
                }
                // -------------------------------------------------------------------
                
                // -------------------- web service call --------------------
                RuleActionMappingValues ret = proxy.GetAllRulesActionMappingByKey(param_sessionID, param_mappingId, param_key1);
                // ----------------------------------------------------------
                if( ret != null  || this.CanReturnNull) {
                    // A non-null reply is always stored; a null reply is stored only when
                    // CanReturnNull is true, and the name used as the key is Result.
                    data[this.Result] = ret;
                }
                else if (!this.CanReturnNull) {
                    // This branch runs only for a null reply with CanReturnNull false; the error
                    // is logged here and logged again by the outer catch.
                    Exception ex = new Exception("Null return is not allowed");
                    if (IsErrorEnabled) {
                        LogError(data, ex);
                    }
                    throw ex;
                }
                if (IsDebugEnabled) {
                    LogDebug(data, "done!");
                }
            }
            catch (Exception e) {
                // Every failure inside Run, including the ones thrown above, is logged with its
                // message at this point.
                if (IsErrorEnabled) {
                    LogError(data, "Exception at Run method with message :" + e.Message);
                }
                // The bare throw rethrows the same exception with its stack trace, so the caller
                // still receives the failure.
                throw;
            }
        }
    }
}
