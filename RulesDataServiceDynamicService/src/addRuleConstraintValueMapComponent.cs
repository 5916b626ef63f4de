/*
 * Sends one RuleConstraintValueMap to a RulesDataService web service proxy as a single step of a
 * process. Each setting is a VariableOrValueDataType that holds either a fixed value or a
 * variable; Run resolves it against the current IData. RunValidation reports missing input or
 * certificate settings at design time. WriteToStream and ReadFromStream persist every setting
 * under fixed string keys. Run then resolves the URL, timeout, optional security token and
 * optional client certificate, configures the proxy and calls AddRuleConstraintValueMap.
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
    /// The category names used on the properties below ("Others", "relative url", "inputs", "input
    /// params", "Security") are grouped onto pages by these joins. "Client Certificate" appears in
    /// no join.
    /// </summary>
    [VirtuosoComponentDescription]
    [PropertyPageJoin("Security", new System.String[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" })]
    [PropertyPageJoin("Advanced", new System.String[] { "Others" })]
    [PropertyPageOrder(new System.String[] { "Configuration", "Advanced", "Settings" })]
    [PropertyPageJoin("Configuration", new System.String[] { "relative url", "headers", "inputs", "outputs" })]
    [PropertyPageJoin("Params Usage", new System.String[] { "input params", "output params" })]
    [PropertyPageJoin("Directory Service", new System.String[] { "Session" })]
    public class AddRuleConstraintValueMapComponent : LogicBase.Core.AbstractSinglePathProcessComponent, IStorable
    {
        
        // Typed as Int32 with a default of 30000. Run unboxes the resolved value as Int32 and
        // hands it to the proxy's Timeout unchanged.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(System.Int32), 30000);

        [System.ComponentModel.Category("Others")]
        [VariableType(typeof(System.Int32))]
        [VariableOrValueNotEmptyRule]
        public VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            // The field is assigned before IsValid(true) is called, so any validation triggered
            // there sees the new value.
            set
            {
                _Timeout = value;
                IsValid(true);
            }
        }

        // Chooses how RunValidation treats an empty input. Required makes it an error.
        // DefaultSetting makes it a BreakLevel.None notice. Ignored skips the check, and Run then
        // sends null.
        private WebParamUsageType _usage_Input_ruleConstraintValueMap = WebParamUsageType.Required;

        [PropertyEditor(typeof(RadioButtonGroup))]
        [System.ComponentModel.Category("input params")]
        [System.ComponentModel.DisplayName("ruleConstraintValueMap")]
        public WebParamUsageType Usage_Input_ruleConstraintValueMap
        {
            get { return _usage_Input_ruleConstraintValueMap; }
            set
            {
                _usage_Input_ruleConstraintValueMap = value;
                IsValid(true);
            }
        }
            
        // The payload sent to the service. The HideIfValueIs attribute hides it in the editor when
        // Usage_Input_ruleConstraintValueMap is Ignored.
        private VariableOrValueDataType _ruleConstraintValueMap = new VariableOrValueDataType(typeof(RuleConstraintValueMap));

        [VariableType(typeof(RuleConstraintValueMap))]
        [HideIfValueIs("Usage_Input_ruleConstraintValueMap", WebParamUsageType.Ignored)]
        [System.ComponentModel.Category("inputs")]
        public VariableOrValueDataType ruleConstraintValueMap
        {
            get { return _ruleConstraintValueMap; }
            set
            {
                _ruleConstraintValueMap = value;
                IsValid(true);
            }
        }
        
        // Must be non-empty (VariableOrValueNotEmptyRule). The resolved string replaces the
        // proxy's Url in Run.
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(System.String));

        [System.ComponentModel.Category("relative url")]
        [VariableOrValueNotEmptyRule]
        [VariableType(typeof(System.String))]
        public VariableOrValueDataType Url
        {
            get { return _Url; }
            set
            {
                _Url = value;
                IsValid(true);
            }
        }

        // Optional. Run reads it only when IsFilledIn() is true; otherwise null is passed to
        // ProxyFactory.GetProxy.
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

        // The localhost default URL is seeded only in design mode. At run time, Url keeps whatever
        // ReadFromStream loaded.
        public AddRuleConstraintValueMapComponent()
		{
            if (DesignMode.IsInDesignMode)
            {
                Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
            }
		}

        // Both checks are independent, so one call can return two reasons. For example, if
        // certificates are on, FindValue is blank and usage is Required with the map empty, two
        // reasons come back: the certificate one at BreakLevel.Execution, then the map one.
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList invalidReasons = new InvalidReasonsList();
            
            if (useClientCertificate)
            {
                if (_FindValue == null || !_FindValue.IsFilledIn())
                    invalidReasons.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.Execution, "FindValue"));
            }

            if (!_ruleConstraintValueMap.IsFilledIn())
            {
                if (_usage_Input_ruleConstraintValueMap == WebParamUsageType.Required)
                    invalidReasons.Add(new InvalidReason(this, "'ruleConstraintValueMap' must be filled in", "ruleConstraintValueMap"));
                else if (_usage_Input_ruleConstraintValueMap == WebParamUsageType.DefaultSetting)
                    invalidReasons.Add(new InvalidReason(this, "'ruleConstraintValueMap' is empty", BreakLevel.None, "ruleConstraintValueMap"));
            }
            
            return invalidReasons.GetInvalidReasons();
        }

        // Calls the base first, then adds each field under a key. The key strings must match
        // ReadFromStream exactly. The certificate fields are stored under names without the
        // underscore ("StoreName", "FindValue", and so on).
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);
            stream.AddValue("_usage_Input_ruleConstraintValueMap", _usage_Input_ruleConstraintValueMap);
            stream.AddValue("_ruleConstraintValueMap", _ruleConstraintValueMap);
            stream.AddValue("StoreName", _StoreName);
			stream.AddValue("StoreLocation", _StoreLocation);
			stream.AddValue("FindType", _FindType);
			stream.AddValue("FindValue", _FindValue);
			stream.AddValue("useClientCertificate", useClientCertificate);
			stream.AddValue("_securityToken", _securityToken);
        }	

        // Only "_Url" and "_Timeout" are read unconditionally. Every other key is guarded by
        // ContainsValue, so a stream without it leaves the field initializer value in place. For
        // example, StoreName stays My, StoreLocation stays CurrentUser, FindType stays
        // FindBySubjectName and useClientCertificate stays false.
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            _Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
            _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
            if (stream.ContainsValue("_usage_Input_ruleConstraintValueMap"))
                _usage_Input_ruleConstraintValueMap = (WebParamUsageType)stream.GetValue("_usage_Input_ruleConstraintValueMap", typeof(WebParamUsageType));
            if (stream.ContainsValue("_ruleConstraintValueMap"))
                _ruleConstraintValueMap = (VariableOrValueDataType)stream.GetValue("_ruleConstraintValueMap", typeof(VariableOrValueDataType));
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

        // Resolves every setting against data in a fixed order: input, URL, timeout, token, proxy,
        // certificate, call. Any exception is logged and rethrown unchanged.
        public override void Run(IData data)
        {
            try
            {
                object tempValue = null;
                // The input is resolved even when its usage is Ignored. The Ignored branch below
                // then overwrites it.
                RuleConstraintValueMap ruleConstraintValueMap = (RuleConstraintValueMap)this.ruleConstraintValueMap.GetValue(data);

                if (_usage_Input_ruleConstraintValueMap != LogicBase.Framework.WebParamUsageType.Ignored)
                {
                    if (IsDebugEnabled)
                    {
                        if (ruleConstraintValueMap != null)
                            LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}",
                                "ruleConstraintValueMap",
                                typeof(RuleConstraintValueMap),
                                ruleConstraintValueMap));
                        else
                            LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL",
                                "ruleConstraintValueMap",
                                typeof(RuleConstraintValueMap)));
                    }
                }
                else
                {
                    // With usage Ignored, the service is sent null (tempValue). A value type
                    // cannot hold null, so that case is rejected outright.
                    if (typeof(RuleConstraintValueMap).IsValueType)
                        throw new System.Exception("ValueType webparam cannot be ignored");
                    ruleConstraintValueMap = (RuleConstraintValueMap)tempValue;
                }

                
                string url = (string)Url.GetValue(data);
                if(IsDebugEnabled)
                    LogDebug(data, "Url = " + url);

                

                // The explicit unbox requires the resolved value to be a boxed Int32; any other
                // boxed type throws InvalidCastException.
                System.Int32 timeout = (System.Int32)Timeout.GetValue(data);
                if(IsDebugEnabled)
                    LogDebug(data, "Timeout = " + timeout.ToString());

                
                ProxySecurityToken securityToken = null;
                if (_securityToken.IsFilledIn())
                    securityToken = (ProxySecurityToken)_securityToken.GetValue(data);

                

                // The proxy is built with the token, or with null when none is set, before its Url
                // and Timeout are assigned. The call below therefore uses the resolved values.
                RulesDataService service = (RulesDataService)ProxyFactory.GetProxy(typeof(RulesDataService), securityToken);
                service.Url = url;
                service.Timeout = timeout;
                // Opens the configured store read-only and searches it with FindType and the
                // resolved FindValue. Because validOnly is true, Find returns only certificates
                // that pass validation. The first match is attached; an empty result throws.
                if (useClientCertificate)
                {
                    X509Store store = new X509Store(StoreName, StoreLocation); 
                    store.Open(OpenFlags.ReadOnly);
                    X509Certificate2Collection certCollection = store.Certificates.Find(FindType, FindValue.GetValue(data), true);
                    if (certCollection.Count < 1)
                        throw new System.Exception("Client Certificate is not found!");
                    service.ClientCertificates.Add(certCollection[0]);
                }
                // The single service call. Everything above only prepares its argument and the
                // proxy.
                service.AddRuleConstraintValueMap(ruleConstraintValueMap);

						if (IsDebugEnabled)
							LogDebug(data, "done!");
            
					}
					catch (Exception ex)
					{
						// The bare "throw;" rethrows the original exception with its stack trace.
						// Logging happens only when error logging is enabled.
						if (IsErrorEnabled)
							LogError(data, "Exception at Run method with message :" + ex.Message);
						throw;
					}
            
				}
        // Defaults to false and is persisted. It gates both the FindValue check in RunValidation
        // and the certificate lookup in Run.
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

        [LogicBase.Core.PropertySheets.PropertyIndex(2)]
        [System.ComponentModel.Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
        public StoreLocation StoreLocation
        {
            get { return _StoreLocation; }
            set { _StoreLocation = value; }
        }

        private X509FindType _FindType = X509FindType.FindBySubjectName;

        [HideIfValueIs("UseClientCertificate", false)]
        [LogicBase.Core.PropertySheets.PropertyIndex(3)]
        [System.ComponentModel.Category("Client Certificate")]
        public X509FindType FindType
        {
            get { return _FindType; }
            set { _FindType = value; }
        }

        // Resolved at run time and passed to X509Certificate2Collection.Find as the search value
        // for FindType.
        private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(string));

        [VariableType(typeof(string))]
        [LogicBase.Core.PropertySheets.PropertyIndex(4)]
        [System.ComponentModel.Category("Client Certificate")]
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

        // The other certificate properties name "UseClientCertificate" in HideIfValueIs, so they
        // show only when this is true. Validation depends on this flag, so its setter calls
        // IsValid(true); the StoreName, StoreLocation and FindType setters do not.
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
