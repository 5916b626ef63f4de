/*
 * Deletes one rule constraint value map through the rules data web service, as a single-path
 * process step. At design time the properties below are edited and checked by RunValidation, and
 * the settings are saved and restored through the object stream. At run time Run resolves each
 * setting against the process data: the map id, URL, timeout and optional security token. It then
 * builds a RulesDataService proxy through ProxyFactory, can attach the first matching client
 * certificate from a local X509 store, and calls DeleteRuleConstraintValueMap. Any exception
 * inside Run is logged and rethrown, so a service failure still reaches the caller.
 */
using System;

namespace RulesDataServiceDynamicService
{
    [LogicBase.Core.PropertySheets.PropertyPageJoinAttribute("Params Usage", new string[] {
            "input params",
            "output params"})]
    [LogicBase.Core.Utilities.DynamicType.VirtuosoComponentDescriptionAttribute()]
    [LogicBase.Core.PropertySheets.PropertyPageJoinAttribute("Security", new string[] {
            "Client Credentials",
            "Service Credentials",
            "Request",
            "Response",
            "Fault",
            "More Security"})]
    [LogicBase.Core.PropertySheets.PropertyPageJoinAttribute("Directory Service", new string[] {
            "Session"})]
    [LogicBase.Core.PropertySheets.PropertyPageOrderAttribute(new string[] {
            "Configuration",
            "Advanced",
            "Settings"})]
    [LogicBase.Core.PropertySheets.PropertyPageJoinAttribute("Configuration", new string[] {
            "relative url",
            "headers",
            "inputs",
            "outputs"})]
    [LogicBase.Core.PropertySheets.PropertyPageJoinAttribute("Advanced", new string[] {
            "Others"})]
    public class DeleteRuleConstraintValueMapComponent : LogicBase.Core.AbstractSinglePathProcessComponent, LogicBase.Framework.IStorable
    {
		#region Variables

		// Turns on two things: the certificate lookup in Run and the FindValue check in
		// RunValidation. It is false by default, so no client certificate is sent unless the
		// setting is enabled.
		private bool useClientCertificate;

        // Resolved to an int in Run and assigned to client.Timeout. The 30000 is only the starting
        // value for a new component and is replaced when ReadFromStream reads _Timeout.
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _Timeout = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(int), 30000);
		// Controls how the id input is handled. Ignored makes Run send a null id and hides the id
		// property. Required makes an empty id a validation error. NotConnected, the default,
		// makes an empty id only a possible problem.
		private LogicBase.Framework.WebParamUsageType _usage_Input_ruleConstraintValueMapId = LogicBase.Framework.WebParamUsageType.NotConnected;

		// Holds either a fixed string or a process variable; Run resolves it with GetValue and
		// passes the result as the id to delete.
		private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _ruleConstraintValueMapId = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _Url = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
        // Optional; Run resolves it only when IsFilledIn is true, and otherwise asks ProxyFactory
        // for a proxy with a null token.
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _securityToken = new  LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken));
 
		// This field, _StoreLocation, _FindType and _FindValue together pick the certificate. The
		// store is opened by name and location, then searched by FindType for the resolved
		// FindValue; defaults are My, CurrentUser and subject name.
		private System.Security.Cryptography.X509Certificates.StoreName _StoreName = System.Security.Cryptography.X509Certificates.StoreName.My;
		private System.Security.Cryptography.X509Certificates.StoreLocation _StoreLocation = System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser;
		private System.Security.Cryptography.X509Certificates.X509FindType _FindType = System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectName;
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _FindValue = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));

		#endregion

        public DeleteRuleConstraintValueMapComponent()
        {
            // Url gets a local endpoint default only in design mode; outside it, Url must come
            // from ReadFromStream or the setter.
            if (LogicBase.Core.Utilities.DesignMode.IsInDesignMode)
            {
                Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
            }
        }

        [LogicBase.Core.Data.DataTypes.VariableOrValueNotEmptyRuleAttribute()]
        [System.ComponentModel.Category("Others")]
        [LogicBase.Core.VariableType(typeof(int), false, false)]
        public LogicBase.Core.Data.DataTypes.VariableOrValueDataType Timeout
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

		// Shown as a radio button group; the setter re-runs validation because RunValidation's
		// verdict on an empty id depends on this value.
		[System.ComponentModel.Category("input params")]
		[LogicBase.Core.PropertySheets.PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
		[System.ComponentModel.DisplayName("ruleConstraintValueMapId")]
		public LogicBase.Framework.WebParamUsageType Usage_Input_ruleConstraintValueMapId
		{
			get
			{
				return _usage_Input_ruleConstraintValueMapId;
			}
			set
			{
				_usage_Input_ruleConstraintValueMapId = value;
				IsValid(true);
			}
		}

		// Hidden while usage is Ignored, because Run then throws away the resolved value and sends
		// null.
		[LogicBase.Core.Utilities.PropertySheets.HideIfValueIsAttribute("Usage_Input_ruleConstraintValueMapId", LogicBase.Framework.WebParamUsageType.Ignored)]
		[System.ComponentModel.Category("inputs")]
		[LogicBase.Core.VariableType(typeof(string), false, false)]
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType ruleConstraintValueMapId
		{
			get
			{
				return _ruleConstraintValueMapId;
			}
			set
			{
				_ruleConstraintValueMapId = value;
				IsValid(true);
			}
		}


		// Resolved in Run and set on client.Url just before the call; replacing it re-runs
		// validation.
		[LogicBase.Core.Data.DataTypes.VariableOrValueNotEmptyRuleAttribute()]
		[System.ComponentModel.Category("relative url")]
		[LogicBase.Core.VariableType(typeof(string), false, false)]
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType Url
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

        // Resolved in Run only when filled in, and the result is handed to ProxyFactory.GetProxy.
        [System.ComponentModel.Category("Security")]
        [LogicBase.Core.VariableType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken))]
        public LogicBase.Core.Data.DataTypes.VariableOrValueDataType SecurityToken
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

        #region ClientCertificate
        // Index 0 puts it first among the certificate properties; the four after it are hidden
        // while it is false.
        [LogicBase.Core.PropertySheets.PropertyIndex(0)]
        [System.ComponentModel.Category("Client Certificate")]
        public Boolean UseClientCertificate
        {
            get
            {
                return this.useClientCertificate;
            }
            set
            {
                this.useClientCertificate = value;
                IsValid(true);
            }
        }


        // The StoreName, StoreLocation and FindType setters do not call IsValid, and RunValidation
        // reads none of these three values.
        [LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("UseClientCertificate", false)]
        [LogicBase.Core.PropertySheets.PropertyIndex(1)]
        [System.ComponentModel.Category("Client Certificate")]
        public System.Security.Cryptography.X509Certificates.StoreName StoreName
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


        [LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("UseClientCertificate", false)]
        [LogicBase.Core.PropertySheets.PropertyIndex(2)]
        [System.ComponentModel.Category("Client Certificate")]
        public System.Security.Cryptography.X509Certificates.StoreLocation StoreLocation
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


        [LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("UseClientCertificate", false)]
        [LogicBase.Core.PropertySheets.PropertyIndex(3)]
        [System.ComponentModel.Category("Client Certificate")]
        public System.Security.Cryptography.X509Certificates.X509FindType FindType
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


        // Must be filled in while UseClientCertificate is true, otherwise RunValidation adds a
        // Setup-level reason; the setter re-runs validation so that reason appears or clears at
        // once.
        [LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("UseClientCertificate", false)]
        [LogicBase.Core.PropertySheets.PropertyIndex(4)]
        [System.ComponentModel.Category("Client Certificate")]
        [LogicBase.Core.VariableType(typeof(string))]
        public LogicBase.Core.Data.DataTypes.VariableOrValueDataType FindValue
        {
            get
            {
                return this._FindValue;
            }
            set
            {
                this._FindValue = value;
                IsValid(true);
            }
        }
        #endregion


		//Validation methods
		protected override LogicBase.Framework.InvalidReason[] RunValidation()
		{
			// Reasons are collected and returned together. An empty id with usage Ignored adds
			// nothing. Example: Required and no id gives "must be filled in", built without a
			// break level, while NotConnected and no id gives only a PossibleProblem.
			LogicBase.Framework.InvalidReasonsList _invalidReasonsList = new LogicBase.Framework.InvalidReasonsList();
			if (useClientCertificate)
			{
				// The null test comes before IsFilledIn so a null FindValue counts as not set
				// instead of throwing here.
				if (_FindValue == null || _FindValue.IsFilledIn() == false)
				{
					_invalidReasonsList.Add(new LogicBase.Framework.InvalidReason(this, "Client Certificate not set", LogicBase.Framework.BreakLevel.Setup, new string[] {"FindValue"}));
				}
			}
		
			// The id field is used without a null check, so it is expected to always hold an
			// object, as the initializer and ReadFromStream provide.
			if (this._ruleConstraintValueMapId.IsFilledIn() == false)
			{
				if (this._usage_Input_ruleConstraintValueMapId == LogicBase.Framework.WebParamUsageType.Required)
				{
					_invalidReasonsList.Add(new LogicBase.Framework.InvalidReason(this, "'ruleConstraintValueMapId' must be filled in", new string[] {
							"ruleConstraintValueMapId"}));
				}
				else if (this._usage_Input_ruleConstraintValueMapId == LogicBase.Framework.WebParamUsageType.NotConnected)
				{
					_invalidReasonsList.Add(new LogicBase.Framework.InvalidReason(this, "'ruleConstraintValueMapId' is empty", LogicBase.Framework.BreakLevel.PossibleProblem, new string[] {
							"ruleConstraintValueMapId"}));
				}
			}

			return _invalidReasonsList.GetInvalidReasons();
		}

		//WriteToStream in the xml chunk
		public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream)
		{
			// Base state goes first, matching the read order in ReadFromStream; each key written
			// here must equal the key read there, or that value falls back to its default on
			// reload.
			base.WriteToStream(stream);
			stream.AddValue("_Url", _Url);
			stream.AddValue("_Timeout", _Timeout);
			stream.AddValue("_usage_Input_ruleConstraintValueMapId", _usage_Input_ruleConstraintValueMapId);
			stream.AddValue("_ruleConstraintValueMapId", _ruleConstraintValueMapId);
			stream.AddValue("StoreName", _StoreName);
			stream.AddValue("StoreLocation", _StoreLocation);
			stream.AddValue("FindType", _FindType);
			stream.AddValue("FindValue", _FindValue);
			stream.AddValue("useClientCertificate", useClientCertificate);
			stream.AddValue("_securityToken", _securityToken);
		}

		//ReadFromStream from the xml chunk
		public override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream)
		{
			// _Url and _Timeout are read without a ContainsValue check, so a saved stream is
			// expected to carry them. The other keys are optional; when one is absent the field
			// keeps its initializer value, for example usage stays NotConnected and the store
			// stays My in CurrentUser.
			base.ReadFromStream(stream);
			_Url = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Url", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
			_Timeout = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Timeout", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
			if (stream.ContainsValue("_usage_Input_ruleConstraintValueMapId"))
				_usage_Input_ruleConstraintValueMapId = (LogicBase.Framework.WebParamUsageType)stream.GetValue("_usage_Input_ruleConstraintValueMapId", typeof(LogicBase.Framework.WebParamUsageType));
			if (stream.ContainsValue("_ruleConstraintValueMapId"))
				_ruleConstraintValueMapId = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_ruleConstraintValueMapId", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
			if (stream.ContainsValue("StoreName"))
			{
				_StoreName = stream.GetValue<System.Security.Cryptography.X509Certificates.StoreName>("StoreName");
			}
			if (stream.ContainsValue("StoreLocation"))
			{
				_StoreLocation = stream.GetValue<System.Security.Cryptography.X509Certificates.StoreLocation>("StoreLocation");
			}
			if (stream.ContainsValue("FindType"))
			{
				_FindType = stream.GetValue<System.Security.Cryptography.X509Certificates.X509FindType>("FindType");
			}
			if (stream.ContainsValue("FindValue"))
			{
				_FindValue = stream.GetValue<LogicBase.Core.Data.DataTypes.VariableOrValueDataType>("FindValue");
			}
			if (stream.ContainsValue("useClientCertificate"))
			{
				useClientCertificate = stream.GetBoolean("useClientCertificate");
			}
			if (stream.ContainsValue("_securityToken"))
				_securityToken = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_securityToken", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
		}

		// Order of steps: resolve the id, URL, timeout and token from data, get a proxy, set URL
		// and timeout, and attach a certificate if enabled. Only then is the delete called, so a
		// missing certificate stops the step before any request is sent.
		public override void Run(LogicBase.Core.Data.IData data)
		{
			try
			{
				object returnValue = null;
                // The id is resolved before the usage check, so a bound variable is still read
                // when usage is Ignored, and its value is then replaced by null.
                string _local_ruleConstraintValueMapId = (String)ruleConstraintValueMapId.GetValue(data); 
				if (this._usage_Input_ruleConstraintValueMapId != LogicBase.Framework.WebParamUsageType.Ignored)
                {
				    if (IsDebugEnabled)
                    {
					    if (_local_ruleConstraintValueMapId != null)
                        {
						    // ToString is reached only after the null test, so a null id logs the
						    // "is NULL" message instead.
						    LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "ruleConstraintValueMapId", typeof(String), _local_ruleConstraintValueMapId.ToString()));
					    }
					    else	
                        {
						    LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "ruleConstraintValueMapId", typeof(String)));
					    }
				    }
                }
                else
                {
                    if (typeof(String).IsValueType)
                    {
                        throw new System.Exception("ValueType webparam cannot be ignored");
                    }
                    // returnValue is still null at this point, so with usage Ignored the service
                    // receives a null id.
                    _local_ruleConstraintValueMapId = (String)returnValue; 
                }
                string _local_Url = (String)Url.GetValue(data);
				if (IsDebugEnabled) LogDebug(data,"Url = " + _local_Url);
				int _local_Timeout = (int)Timeout.GetValue(data);
				if (IsDebugEnabled) LogDebug(data,"Timeout = " + _local_Timeout);
				LogicBase.Components.Default.Security.ProxySecurityToken _local_ProxySecurityToken = null;
                if(_securityToken.IsFilledIn())
                {
   				    _local_ProxySecurityToken = (LogicBase.Components.Default.Security.ProxySecurityToken)_securityToken.GetValue(data);
                }
				// The token is null when none is configured. Url and Timeout are assigned after
				// the proxy is obtained, so the resolved values are the ones the call uses.
				RulesDataService client = (RulesDataService)LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(RulesDataService), _local_ProxySecurityToken);
				client.Url = _local_Url;
				client.Timeout = _local_Timeout;
				if (this.useClientCertificate)
				{
                    string findValue =(string) FindValue.GetValue(data);
					System.Security.Cryptography.X509Certificates.X509Store store = new System.Security.Cryptography.X509Certificates.X509Store(StoreName, StoreLocation);
					store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
					// validOnly is true, so only certificates that pass validation are returned;
					// if several match, the first in the collection is attached.
					System.Security.Cryptography.X509Certificates.X509Certificate2Collection findcollection = store.Certificates.Find(FindType, findValue, true);
					if (findcollection.Count < 1)
					{
						throw new System.Exception("Client Certificate is not found!");
					}
					client.ClientCertificates.Add(findcollection[0]);
				}
				// Any result of the service call is not read; success is only reported by the
				// "done!" debug line.
				client.DeleteRuleConstraintValueMap(_local_ruleConstraintValueMapId);

				if (IsDebugEnabled) LogDebug(data,"done!");
            }
            catch (System.Exception error)
            {
				if (IsErrorEnabled) LogError(data, "Exception at Run method with message :" + error.Message);
                // A bare throw rethrows the same exception with its stack trace after logging.
                throw;
            }
		}
    }
}
