/*
 * Wraps a single UpdateRuleActionMapping web service call as a single-path process component whose
 * settings are edited in a property sheet. Each setting holds either a literal or a variable. Run
 * resolves each setting against the incoming IData and applies the usage mode for each input
 * (FilledIn, Empty, Ignore). It then gets a RulesDataService proxy from ProxyFactory with an
 * optional security token, sets its url and timeout, optionally attaches a client certificate from
 * a local store, and invokes the method. RunValidation reports problems from the same fields, and
 * WriteToStream and ReadFromStream persist them under fixed string keys.
 */
namespace RulesDataServiceDynamicService
{
    using System;
    using System.ComponentModel;
    using System.Configuration;
    using System.Data;
    using System.Security.Cryptography.X509Certificates;
    using LogicBase.Components.Default.Security;
    using LogicBase.Core;
    using LogicBase.Core.Data;
    using LogicBase.Core.Data.DataTypes;
    using LogicBase.Core.PropertySheets;
    using LogicBase.Core.Security;
    using LogicBase.Core.Utilities;
    using LogicBase.Core.Utilities.PropertySheets;
    using LogicBase.Core.Utilities.DynamicType;
    using LogicBase.Framework;

    /// <summary>
    /// The joins group the Category strings used on the properties below, such as "inputs" and
    /// "input params", into named property pages, and PropertyPageOrder lists the page order.
    /// </summary>
    [VirtuosoComponentDescription, PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs"}), PropertyPageJoin("Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" }), PropertyPageJoin("Params Usage", new string[] { "input params", "output params" }), PropertyPageJoin("Advanced", new string[] { "Others" }), PropertyPageJoin("Directory Service", new string[] { "Session" }), PropertyPageOrder(new string[] { "Configuration", "Advanced", "Settings" })]
    public class UpdateRuleActionMappingComponent : AbstractSinglePathProcessComponent, IStorable
    {
        #region General

        // Switches the client-certificate branch in both RunValidation and Run; it is false by
        // default, so the store fields below have no effect until it is set.
        private bool useClientCertificate = false;

        // Resolved in Run, unboxed to int and assigned to proxy.Timeout; the literal default is
        // 30000.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 30000);

        #endregion

        #region WebParamaters

        // Usage mode for sessionID. With Empty, the default, a blank value only produces a
        // BreakLevel.None note in validation. With FilledIn, a blank value is a validation reason.
        // With Ignore, the input is hidden and null is sent.
        private WebParamUsageType _usage_Input_sessionID = WebParamUsageType.Empty;
        private VariableOrValueDataType _sessionID = new VariableOrValueDataType(typeof(string));

        // Same usage-mode rules as sessionID, applied to the mapping argument of the web call.
        private WebParamUsageType _usage_Input_ruleActionMapping = WebParamUsageType.Empty;
        private VariableOrValueDataType _ruleActionMapping = new VariableOrValueDataType(typeof(RuleActionMapping));

        #endregion

        #region RequestUrl

        // Endpoint address set on the proxy before the call; VariableOrValueNotEmptyRule requires
        // it, and the constructor gives it a default only in design mode.
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));

        #endregion

        #region ProxySecurity

        // Optional; Run reads it only when filled in, otherwise the proxy factory receives a null
        // token.
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));

        #endregion

        #region ClientCertificate

        // The store name, location and find type default to the current user's personal store
        // searched by subject name; they are used only when useClientCertificate is true.
        private StoreName _StoreName = StoreName.My;

        private StoreLocation _StoreLocation = StoreLocation.CurrentUser;

        private X509FindType _FindType = X509FindType.FindBySubjectName;

        // Search value handed to X509Certificate2Collection.Find; validation requires it once the
        // certificate option is on.
        private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(string));

        #endregion


        public UpdateRuleActionMappingComponent()
        {
            // The default url is assigned only inside the designer, so instances created outside
            // it start with whatever Url holds by default or what ReadFromStream restores.
            if (DesignMode.IsInDesignMode)
            {
                Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
            }
        }

        [Category("Others"), VariableOrValueNotEmptyRule(), VariableType(typeof(int), false, false)]
        public VariableOrValueDataType Timeout
        {
            get
            {
                return _Timeout;
            }
            set
            {
                _Timeout = value;
                IsValid(true);
            }
        }

        [Category("input params"), DisplayName("sessionID"), PropertyEditor(typeof(RadioButtonGroup))]
        public WebParamUsageType Usage_Input_sessionID
        {
            get
            {
                return _usage_Input_sessionID;
            }
            set
            {
                _usage_Input_sessionID = value;
                IsValid(true);
            }
        }

        // HideIfValueIs hides this input while its usage mode is Ignore, because Run then replaces
        // the resolved value with null.
        [Category("inputs"), VariableType(typeof(string), false, false), HideIfValueIs("Usage_Input_sessionID", WebParamUsageType.Ignore)]
        public VariableOrValueDataType sessionID
        {
            get
            {
                return _sessionID;
            }
            set
            {
                _sessionID = value;
                IsValid(true);
            }
        }

        [Category("input params"), DisplayName("ruleActionMapping"), PropertyEditor(typeof(RadioButtonGroup))]
        public WebParamUsageType Usage_Input_ruleActionMapping
        {
            get
            {
                return _usage_Input_ruleActionMapping;
            }
            set
            {
                _usage_Input_ruleActionMapping = value;
                IsValid(true);
            }
        }

        [Category("inputs"), VariableType(typeof(RuleActionMapping), false, false), HideIfValueIs("Usage_Input_ruleActionMapping", WebParamUsageType.Ignore)]
        public VariableOrValueDataType ruleActionMapping
        {
            get
            {
                return _ruleActionMapping;
            }
            set
            {
                _ruleActionMapping = value;
                IsValid(true);
            }
        }

        [Category("relative url"), VariableType(typeof(string), false, false), VariableOrValueNotEmptyRule()]
        public VariableOrValueDataType Url
        {
            get
            {
                return _Url;
            }
            set
            {
                _Url = value;
                IsValid(true);
            }
        }

        [Category("Security"), VariableType(typeof(ProxySecurityToken))]
        public VariableOrValueDataType SecurityToken
        {
            get
            {
                return _securityToken;
            }
            set
            {
                _securityToken = value;
                IsValid(true);
            }
        }

        // PropertyIndex orders the certificate properties; the four that follow are hidden while
        // this flag is false.
        [Category("Client Certificate")]
        [PropertyIndex(0)]
        public bool UseClientCertificate
        {
            get { return useClientCertificate; }
            set
            {
                useClientCertificate = value;
                IsValid(true);
            }
        }

        [Category("Client Certificate")]
        [PropertyIndex(1), HideIfValueIs("UseClientCertificate", false)]
        public StoreName StoreName
        {
            get { return _StoreName; }
            // Unlike the other setters in this class, the StoreName, StoreLocation and FindType
            // setters do not call IsValid(true).
            set { _StoreName = value; }
        }

        [Category("Client Certificate")]
        [PropertyIndex(2), HideIfValueIs("UseClientCertificate", false)]
        public StoreLocation StoreLocation
        {
            get { return _StoreLocation; }
            set { _StoreLocation = value; }
        }

        [Category("Client Certificate")]
        [PropertyIndex(3), HideIfValueIs("UseClientCertificate", false)]
        public X509FindType FindType
        {
            get { return _FindType; }
            set { _FindType = value; }
        }

        [Category("Client Certificate")]
        [PropertyIndex(4), VariableType(typeof(string)), HideIfValueIs("UseClientCertificate", false)]
        public VariableOrValueDataType FindValue
        {
            get { return _FindValue; }
            set
            {
                _FindValue = value;
                IsValid(true);
            }
        }

        // Collects reasons in a list and returns them as an array; an empty array means nothing
        // was reported.
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList invalidReasons = new InvalidReasonsList();

            if (useClientCertificate)
            {
                // This is the only check here that tests for null before IsFilledIn, since the
                // FindValue setter accepts any value including null.
                if (this._FindValue == null || !this._FindValue.IsFilledIn())
                {
                    invalidReasons.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.Design, "FindValue"));
                }
            }

            // Example: with sessionID blank, usage FilledIn adds a reason with the constructor's
            // default break level, usage Empty adds one at BreakLevel.None, and usage Ignore adds
            // nothing.
            if (!this._sessionID.IsFilledIn())
            {
                if (this._usage_Input_sessionID == WebParamUsageType.FilledIn)
                {
                    invalidReasons.Add(new InvalidReason(this, "'sessionID' must be filled in", "sessionID"));
                }
                else if (this._usage_Input_sessionID == WebParamUsageType.Empty)
                {
                    invalidReasons.Add(new InvalidReason(this, "'sessionID' is empty", BreakLevel.None, "sessionID"));
                }
            }

            // Same three-way rule as sessionID, applied to the mapping input.
            if (!this._ruleActionMapping.IsFilledIn())
            {
                if (this._usage_Input_ruleActionMapping == WebParamUsageType.FilledIn)
                {
                    invalidReasons.Add(new InvalidReason(this, "'ruleActionMapping' must be filled in", "ruleActionMapping"));
                }
                else if (this._usage_Input_ruleActionMapping == WebParamUsageType.Empty)
                {
                    invalidReasons.Add(new InvalidReason(this, "'ruleActionMapping' is empty", BreakLevel.None, "ruleActionMapping"));
                }
            }

            return invalidReasons.GetInvalidReasons();
        }

        #region IStorable
        // Writes under fixed string keys that ReadFromStream looks up. The certificate keys carry
        // no underscore prefix, so renaming a key on either side stops saved values from being
        // restored.
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);

            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);

            stream.AddValue("_usage_Input_sessionID", _usage_Input_sessionID);
            stream.AddValue("_sessionID", _sessionID);

            stream.AddValue("_usage_Input_ruleActionMapping", _usage_Input_ruleActionMapping);
            stream.AddValue("_ruleActionMapping", _ruleActionMapping);

            stream.AddValue("StoreName", _StoreName);
            stream.AddValue("StoreLocation", _StoreLocation);
            stream.AddValue("FindType", _FindType);
            stream.AddValue("FindValue", _FindValue);
            stream.AddValue("useClientCertificate", this.useClientCertificate);

            stream.AddValue("_securityToken", _securityToken);

        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            // Base state is restored first, matching the base-first order in WriteToStream.
            base.ReadFromStream(stream);

            // _Url and _Timeout are read without a ContainsValue check, so the stream must hold
            // both keys; every later field is optional and keeps its initializer default when
            // absent.
            this._Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
            this._Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));

            if (stream.ContainsValue("_usage_Input_sessionID"))
            {
                this._usage_Input_sessionID = (WebParamUsageType)stream.GetValue("_usage_Input_sessionID", typeof(WebParamUsageType));
            }
            if (stream.ContainsValue("_sessionID"))
            {
                this._sessionID = (VariableOrValueDataType)stream.GetValue("_sessionID", typeof(VariableOrValueDataType));
            }

            if (stream.ContainsValue("_usage_Input_ruleActionMapping"))
            {
                this._usage_Input_ruleActionMapping = (WebParamUsageType)stream.GetValue("_usage_Input_ruleActionMapping", typeof(WebParamUsageType));
            }
            if (stream.ContainsValue("_ruleActionMapping"))
            {
                this._ruleActionMapping = (VariableOrValueDataType)stream.GetValue("_ruleActionMapping", typeof(VariableOrValueDataType));
            }

            if (stream.ContainsValue("StoreName"))
            {
                // A stream without these keys leaves the defaults, for example StoreName.My and
                // useClientCertificate false, so such a component runs without a client
                // certificate.
                this._StoreName = stream.GetValue<StoreName>("StoreName");
            }
            if (stream.ContainsValue("StoreLocation"))
            {
                this._StoreLocation = stream.GetValue<StoreLocation>("StoreLocation");
            }
            if (stream.ContainsValue("FindType"))
            {
                this._FindType = stream.GetValue<X509FindType>("FindType");
            }
            if (stream.ContainsValue("FindValue"))
            {
                this._FindValue = stream.GetValue<VariableOrValueDataType>("FindValue");
            }
            if (stream.ContainsValue("useClientCertificate"))
            {
                this.useClientCertificate = stream.GetBoolean("useClientCertificate");
            }

            if (stream.ContainsValue("_securityToken"))
            {
                this._securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
            }
        }
        #endregion

        // Any exception from resolving inputs, looking up the certificate or calling the service
        // is logged when error logging is enabled and then rethrown.
        public override void Run(IData data)
        {
            try
            {
                #region Get Params
// read input param Usage_Input_sessionID with type string and member ignore, if is simple type can't ignore
object value_Usage_Input_sessionID = null;

// read input param Usage_Input_sessionID with type string and member 
string __sessionID = (string)sessionID.GetValue(data);
// GetValue runs before the usage check, so a variable is still resolved when the parameter is
// ignored; the Ignore branch then overwrites the result.
if (this._usage_Input_sessionID != LogicBase.Framework.WebParamUsageType.Ignore)
{
    if (IsDebugEnabled) { if (__sessionID != null) { LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "sessionID", typeof(string), __sessionID)); } else { LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "sessionID", typeof(string))); }
}
}
else // we have param usage ignored
{
    // string is a reference type, so this throw cannot occur for sessionID, and the ignored value
    // becomes the null held in value_Usage_Input_sessionID.
    if (typeof(string).IsValueType)
    {
        // is not not possible to have a simple type ignored
        throw new System.Exception("ValueType webparam cannot be ignored");
    }
    else
    {
      __sessionID = (string)value_Usage_Input_sessionID;
    }
}

// read input param Usage_Input_ruleActionMapping with type RuleActionMapping and member ignore, if is simple type can't ignore
object value_Usage_Input_ruleActionMapping = null;

// read input param Usage_Input_ruleActionMapping with type RuleActionMapping and member 
RuleActionMapping __ruleActionMapping = (RuleActionMapping)ruleActionMapping.GetValue(data);
if (this._usage_Input_ruleActionMapping != LogicBase.Framework.WebParamUsageType.Ignore)
{
    if (IsDebugEnabled) { if (__ruleActionMapping != null) { LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "ruleActionMapping", typeof(RuleActionMapping), __ruleActionMapping)); } else { LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "ruleActionMapping", typeof(RuleActionMapping))); }
}
}
else // we have param usage ignored
{
    // Throws only if RuleActionMapping is a value type; otherwise the mapping sent to the service
    // becomes null.
    if (typeof(RuleActionMapping).IsValueType)
    {
        // is not not possible to have a simple type ignored
        throw new System.Exception("ValueType webparam cannot be ignored");
    }
    else
    {
      __ruleActionMapping = (RuleActionMapping)value_Usage_Input_ruleActionMapping;
    }
}
                #endregion

                #region Get request url
                // The cast expects the resolved url to be a string or null.
                string mUrl = (string)Url.GetValue(data);
                if (IsDebugEnabled)
                {
                    LogDebug(data, "Url = " + mUrl);
                }
                #endregion

                #region Get request timeout
                // Unboxing cast: a resolved value that is null or not a boxed int throws here, and
                // the catch below logs and rethrows it.
                int mTimeout = (int)Timeout.GetValue(data);

                if (IsDebugEnabled)
                {
                    LogDebug(data, "Timeout = " + mTimeout.ToString());
                }
                #endregion

                #region Get reference to the proxy

                ProxySecurityToken securityToken = null;

                // IsFilledIn gates the read, so an unset token reaches ProxyFactory.GetProxy as
                // null instead of being resolved from an empty value.
                if (_securityToken.IsFilledIn())
                {
                    securityToken = (ProxySecurityToken)_securityToken.GetValue(data);
                }
                RulesDataService proxy = (RulesDataService)ProxyFactory.GetProxy(typeof(RulesDataService), securityToken);
                #endregion

                #region Set the user proxy properties

                // Url and timeout are applied to the new proxy before the certificate is added and
                // before the call, so they hold for this invocation.
                proxy.Url = mUrl;
                proxy.Timeout = mTimeout;

                #endregion

                #region ClientCertificate
                if (this.useClientCertificate)
                {
                    // The store is opened read-only. Find returns certificates matching FindType
                    // and the resolved FindValue, and validOnly set to true keeps only those that
                    // pass validity checks.
                    X509Store cStore = new X509Store(StoreName, StoreLocation);
                    cStore.Open(OpenFlags.ReadOnly);
                    X509Certificate2Collection colection = cStore.Certificates.Find(FindType, FindValue.GetValue(data), true);

                    // No match is an error rather than a call without a certificate; with several
                    // matches, the first one in the collection is attached.
                    if (colection.Count < 1)
                    {
                        throw new System.Exception("Client Certificate is not found!");
                    }

                    proxy.ClientCertificates.Add(colection[0]);
                }

                #endregion

                // invoke web method UpdateRuleActionMapping
                proxy.UpdateRuleActionMapping(__sessionID, __ruleActionMapping);

                // Logged only after the web method returns without throwing.
                if (IsDebugEnabled)
                {
                    LogDebug(data, "done!");
                }

            }
            
            catch (System.Exception e)
            {
                if (IsErrorEnabled)
                {
                    LogError(data, "Exception at Run method with message :" + e.Message);
                }
                // A bare throw rethrows the same exception with its stack trace, so callers see
                // the original failure; only its message is written to the log.
                throw;
            }
        }
    }
}
