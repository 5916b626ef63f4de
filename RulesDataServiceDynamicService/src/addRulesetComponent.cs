/*
 * Sends one RulesetData to a RulesDataService web service proxy as a single process step. Settings
 * are VariableOrValueDataType values, each holding either a literal or a variable, resolved
 * against the current IData when Run executes. RunValidation checks the ruleset input and, if
 * enabled, the client certificate search value. WriteToStream and ReadFromStream persist the
 * settings under matching string keys. Run resolves the URL, timeout, optional token and optional
 * certificate, configures the proxy, and calls AddRuleset.
 */
using System;
using LogicBase.Core;
using LogicBase.Framework;
using LogicBase.Framework.Exceptions;
using LogicBase.Components.Default.Security;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data;
using LogicBase.Core.Security;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.PropertySheets;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Threading;
using System.Web.Services;
using System.Web;
using LogicBase.Core.Utilities.DynamicType;
using LogicBase.Core.NLog;
using LogicBase.Core.PropertySheets;
using System.Security.Cryptography.X509Certificates;

namespace RulesDataServiceDynamicService
{
    /// <summary>
    /// These joins group the property categories used below ("Others", "relative url", "inputs",
    /// "input params", "Security") onto property pages. "Client Certificate" is not listed in any
    /// join.
    /// </summary>
    [VirtuosoComponentDescription]
    [PropertyPageJoin("Security", new System.String[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" })]
    [PropertyPageJoin("Advanced", new System.String[] { "Others" })]
    [PropertyPageOrder(new System.String[] { "Configuration", "Advanced", "Settings" })]
    [PropertyPageJoin("Configuration", new System.String[] { "relative url", "headers", "inputs", "outputs" })]
    [PropertyPageJoin("Params Usage", new System.String[] { "input params", "output params" })]
    [PropertyPageJoin("Directory Service", new System.String[] { "Session" })]
    public class AddRulesetComponent : LogicBase.Core.AbstractSinglePathProcessComponent, IStorable
    {
        
        // Int32 setting defaulting to 30000, assigned to the proxy's Timeout in Run after an
        // unboxing cast.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(System.Int32), 30000);

        [VariableType(typeof(System.Int32))]
        [VariableOrValueNotEmptyRule]
        [System.ComponentModel.Category("Others")]
        public VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            set
            {
                _Timeout = value;
                IsValid(true);
            }
        }

        // Decides how an empty ruleset is handled. Required gives a validation error.
        // DefaultSetting gives a BreakLevel.None notice. Ignored skips validation and makes Run
        // send null.
        private WebParamUsageType _usage_Input_ruleset = WebParamUsageType.Required;

        [PropertyEditor(typeof(RadioButtonGroup))]
        [System.ComponentModel.Category("input params")]
        [System.ComponentModel.DisplayName("ruleset")]
        public WebParamUsageType Usage_Input_ruleset
        {
            get { return _usage_Input_ruleset; }
            set
            {
                _usage_Input_ruleset = value;
                IsValid(true);
            }
        }
            
        // The ruleset payload. It is hidden in the editor when Usage_Input_ruleset is Ignored.
        private VariableOrValueDataType _ruleset = new VariableOrValueDataType(typeof(RulesetData));

        [VariableType(typeof(RulesetData))]
        [HideIfValueIs("Usage_Input_ruleset", WebParamUsageType.Ignored)]
        [System.ComponentModel.Category("inputs")]
        public VariableOrValueDataType ruleset
        {
            get { return _ruleset; }
            set
            {
                _ruleset = value;
                IsValid(true);
            }
        }
        
        // Marked non-empty by VariableOrValueNotEmptyRule. Run assigns the resolved string to
        // service.Url.
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(System.String));

        [VariableOrValueNotEmptyRule]
        [VariableType(typeof(System.String))]
        [System.ComponentModel.Category("relative url")]
        public VariableOrValueDataType Url
        {
            get { return _Url; }
            set
            {
                _Url = value;
                IsValid(true);
            }
        }

        // Used only when IsFilledIn() is true; otherwise the proxy is requested with a null token.
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));

        [VariableType(typeof(ProxySecurityToken))]
        [System.ComponentModel.Category("Security")]
        public VariableOrValueDataType SecurityToken
        {
            get { return _securityToken; }
            set
            {
                _securityToken = value;
                IsValid(true);
            }
        }

        // The default URL is assigned only when DesignMode.IsInDesignMode is true. Outside design
        // mode, Url holds only what was configured or deserialized.
        public AddRulesetComponent()
		{
            if (DesignMode.IsInDesignMode)
            {
                Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
            }
		}

        // The certificate check runs only with useClientCertificate on. The ruleset check is
        // skipped entirely for Ignored usage, since neither branch matches it.
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList invalidReasons = new InvalidReasonsList();
            
            if (useClientCertificate)
            {
                if (_FindValue == null || !_FindValue.IsFilledIn())
                    invalidReasons.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.Execution, "FindValue"));
            }

            if (!_ruleset.IsFilledIn())
            {
                if (_usage_Input_ruleset == WebParamUsageType.Required)
                    invalidReasons.Add(new InvalidReason(this, "'ruleset' must be filled in", "ruleset"));
                else if (_usage_Input_ruleset == WebParamUsageType.DefaultSetting)
                    invalidReasons.Add(new InvalidReason(this, "'ruleset' is empty", BreakLevel.None, "ruleset"));
            }
            
            return invalidReasons.GetInvalidReasons();
        }

        // The base state is written first. Each key here must equal the key ReadFromStream looks
        // up, or the value silently falls back to its default on load.
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);
            stream.AddValue("_usage_Input_ruleset", _usage_Input_ruleset);
            stream.AddValue("_ruleset", _ruleset);
            stream.AddValue("StoreName", _StoreName);
			stream.AddValue("StoreLocation", _StoreLocation);
			stream.AddValue("FindType", _FindType);
			stream.AddValue("FindValue", _FindValue);
			stream.AddValue("useClientCertificate", useClientCertificate);
			stream.AddValue("_securityToken", _securityToken);
        }	

        // "_Url" and "_Timeout" are expected in every stream. The remaining keys are optional:
        // when absent, the field initializers stand, so certificate use stays off and the store
        // defaults to My in CurrentUser.
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            _Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
            _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
            if (stream.ContainsValue("_usage_Input_ruleset"))
                _usage_Input_ruleset = (WebParamUsageType)stream.GetValue("_usage_Input_ruleset", typeof(WebParamUsageType));
            if (stream.ContainsValue("_ruleset"))
                _ruleset = (VariableOrValueDataType)stream.GetValue("_ruleset", typeof(VariableOrValueDataType));
            if (stream.ContainsValue("StoreName"))
				_StoreName = stream.GetValue<System.Security.Cryptography.X509Certificates.StoreName>("StoreName");
			if (stream.ContainsValue("StoreLocation"))
				_StoreLocation = stream.GetValue<System.Security.Cryptography.X509Certificates.StoreLocation>("StoreLocation");
			if (stream.ContainsValue("FindType"))
				_FindType = stream.GetValue<System.Security.Cryptography.X509Certificates.X509FindType>("FindType");
			if (stream.ContainsValue("FindValue"))
				_FindValue = stream.GetValue<LogicBase.Core.Data.DataTypes.VariableOrValueDataType>("FindValue");
			if (stream.ContainsValue("useClientCertificate"))
				useClientCertificate = stream.GetBoolean("useClientCertificate");
			if (stream.ContainsValue("_securityToken"))
				_securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
        }

        // Order matters. The proxy must exist before Url, Timeout and ClientCertificates are set
        // on it, and all of these come before AddRuleset.
        public override void Run(IData data)
        {
            try
            {
                object tempValue = null;
                // Resolved before the usage check, so an Ignored ruleset is still read from data
                // and then discarded below.
                RulesetData ruleset = (RulesetData)this.ruleset.GetValue(data);

                if (_usage_Input_ruleset != LogicBase.Framework.WebParamUsageType.Ignored)
                {
                    if (IsDebugEnabled)
                    {
                        if (ruleset != null)
                            LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}",
                                "ruleset",
                                typeof(RulesetData),
                                ruleset));
                        else
                            LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL",
                                "ruleset",
                                typeof(RulesetData)));
                    }
                }
                else
                {
                    // Ignored usage sends null in place of the ruleset; that is only possible for
                    // a reference type, hence this guard.
                    if (typeof(RulesetData).IsValueType)
                        throw new System.Exception("ValueType webparam cannot be ignored");
                    ruleset = (RulesetData)tempValue;
                }

                
                string url = (string)Url.GetValue(data);
                if(IsDebugEnabled)
                    LogDebug(data, "Url = " + url);

                

                // Throws InvalidCastException if the resolved value is not a boxed Int32.
                System.Int32 timeout = (System.Int32)Timeout.GetValue(data);
                if(IsDebugEnabled)
                    LogDebug(data, "Timeout = " + timeout.ToString());

                
                ProxySecurityToken securityToken = null;
                if (_securityToken.IsFilledIn())
                    securityToken = (ProxySecurityToken)_securityToken.GetValue(data);

                

                RulesDataService service = (RulesDataService)ProxyFactory.GetProxy(typeof(RulesDataService), securityToken);
                service.Url = url;
                service.Timeout = timeout;
                // Only the first certificate from Find is attached. validOnly is true, so expired
                // or otherwise invalid matches are not returned. No match raises "Client
                // Certificate is not found!".
                if (useClientCertificate)
                {
                    X509Store store = new X509Store(StoreName, StoreLocation); 
                    store.Open(OpenFlags.ReadOnly);
                    X509Certificate2Collection certCollection = store.Certificates.Find(FindType, FindValue.GetValue(data), true);
                    if (certCollection.Count < 1)
                        throw new System.Exception("Client Certificate is not found!");
                    service.ClientCertificates.Add(certCollection[0]);
                }
                // The service call that the whole method prepares for.
                service.AddRuleset(ruleset);

						if (IsDebugEnabled)
							LogDebug(data, "done!");
            
					}
					catch (Exception ex)
					{
						// Logs only the exception message. "throw;" keeps the original stack trace
						// for the caller.
						if (IsErrorEnabled)
							LogError(data, "Exception at Run method with message :" + ex.Message);
						throw;
					}
            
				}
        // Persisted flag, false by default, that switches on certificate validation and lookup.
        private bool useClientCertificate;
        private StoreName _StoreName = StoreName.My;

        [System.ComponentModel.Category("Client Certificate")]
        [LogicBase.Core.PropertySheets.PropertyIndex(1)]
        [HideIfValueIs("UseClientCertificate", false)]
        public StoreName StoreName
        {
            get { return _StoreName; }
            set { _StoreName = value; }
        }

        private StoreLocation _StoreLocation = StoreLocation.CurrentUser;

        [System.ComponentModel.Category("Client Certificate")]
        [LogicBase.Core.PropertySheets.PropertyIndex(2)]
        [HideIfValueIs("UseClientCertificate", false)]
        public StoreLocation StoreLocation
        {
            get { return _StoreLocation; }
            set { _StoreLocation = value; }
        }

        private X509FindType _FindType = X509FindType.FindBySubjectName;

        [System.ComponentModel.Category("Client Certificate")]
        [LogicBase.Core.PropertySheets.PropertyIndex(3)]
        [HideIfValueIs("UseClientCertificate", false)]
        public X509FindType FindType
        {
            get { return _FindType; }
            set { _FindType = value; }
        }

        // String search value, resolved per run and passed to Find alongside FindType.
        private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(string));

        [System.ComponentModel.Category("Client Certificate")]
        [VariableType(typeof(string))]
        [LogicBase.Core.PropertySheets.PropertyIndex(4)]
        [HideIfValueIs("UseClientCertificate", false)]
        public VariableOrValueDataType FindValue
        {
            get
            {
                return _FindValue;
            }
            set
            {
                _FindValue = value;
                IsValid(true);
            }
        }

        // The HideIfValueIs attributes on the four certificate settings key off this property. Its
        // setter, unlike those of StoreName, StoreLocation and FindType, calls IsValid(true),
        // because RunValidation reads the flag.
        [System.ComponentModel.Category("Client Certificate")]
        [LogicBase.Core.PropertySheets.PropertyIndex(0)]
        public bool UseClientCertificate
        {
            get { return useClientCertificate; }
            set
            {
                useClientCertificate = value;
                IsValid(true);
            }
        }


    }
}
