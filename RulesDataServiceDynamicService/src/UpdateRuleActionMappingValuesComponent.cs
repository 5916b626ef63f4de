/*
 * Calls UpdateRuleActionMappingValues on a RulesDataService proxy from ProxyFactory, passing a
 * session ID and a RuleActionMappingValues object. Designer properties hold each input as a
 * variable-or-value with a usage mode, and their setters call IsValid(true) so RunValidation's
 * reasons follow edits. WriteToStream and ReadFromStream persist the settings under fixed keys.
 * Run resolves every value against the process data, configures URL, timeout, security token and
 * an optional client certificate on the proxy, then makes the call; any exception is logged and
 * rethrown.
 */
using System;
using LogicBase.Core;
using LogicBase.Core.Utilities;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Framework;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Core.PropertySheets;
using System.IO;
using System.Web.Services;
using System.Web.Services.Protocols;
using LogicBase.Components.Default.Security;


namespace RulesDataServiceDynamicService
{
	/// <summary>
	/// Each PropertyPageJoin gathers the listed Category names into one property page, so these
	/// strings must match the Category attributes on the properties below, for example "inputs" on
	/// sessionID and "Others" on Timeout.
	/// </summary>
	[LogicBase.Core.Utilities.DynamicType.VirtuosoComponentDescription()]
	[PropertyPageJoin("Params Usage", new string[] {
		"input params",
		"output params"})]
	[PropertyPageJoin("Configuration", new string[] {
		"relative url",
		"headers",
		"inputs",
		"outputs"})]
	[PropertyPageOrder(new string[] {
		"Configuration",
		"Advanced",
		"Settings"})]
	[PropertyPageJoin("Directory Service", new string[] {
		"Session"})]
	[PropertyPageJoin("Advanced", new string[] {
		"Others"})]
	[PropertyPageJoin("Security", new string[] {
		"Client Credentials",
		"Service Credentials",
		"Request",
		"Response",
		"Fault",
		"More Security"})]
	public class UpdateRuleActionMappingValuesComponent : LogicBase.Core.AbstractSinglePathProcessComponent , IStorable
	{
		//Clinet Cert
		bool useClientCertificate;
		
		// Resolved in Run, cast to int and assigned unchanged to the proxy's Timeout; the default
		// value is 30000.
		VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(Int32), 30000);
		// Usage modes drive validation and Run: IgnoreValue hides the input and sends null,
		// ConsumeFromInput makes an empty value an error, and EmptyValue, the default, only warns.
		WebParamUsageType _usage_Input_sessionID = WebParamUsageType.EmptyValue;
		VariableOrValueDataType _sessionID = new VariableOrValueDataType(typeof(String));
		WebParamUsageType _usage_Input_ruleActionMappingValues = WebParamUsageType.EmptyValue;
		VariableOrValueDataType _ruleActionMappingValues = new VariableOrValueDataType(typeof(RuleActionMappingValues));
		VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(String));
		VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
		 
		// Client certificate search defaults: the My store of the CurrentUser location, matched by
		// subject name against FindValue, which is resolved from process data at run time.
		System.Security.Cryptography.X509Certificates.StoreName _StoreName = System.Security.Cryptography.X509Certificates.StoreName.My;
		System.Security.Cryptography.X509Certificates.StoreLocation _StoreLocation = System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser;		
		System.Security.Cryptography.X509Certificates.X509FindType _FindType = System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectName;
		VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(String));
		
		public UpdateRuleActionMappingValuesComponent()
		{
			// The URL default is applied only in the designer; at run time Url comes from saved
			// data, and its VariableOrValueNotEmptyRule flags an empty value.
			if (DesignMode.IsInDesignMode)
			{
				Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
			}
		}
		
		///<summary>
		/// sets timeout of the invocation
		///</summary>
		[System.ComponentModel.Category("Others")]
		[LogicBase.Core.VariableType(typeof(Int32), false, false)]
		[VariableOrValueNotEmptyRule()]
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
		
		[PropertyEditor(typeof(RadioButtonGroup))]
		[System.ComponentModel.Category("input params")]
		[System.ComponentModel.DisplayName("sessionID")]
		public WebParamUsageType Usage_Input_sessionID
		{
			get { return _usage_Input_sessionID; }
			set 
			{
				_usage_Input_sessionID = value;
				IsValid(true);
			}
		}		
		
		[System.ComponentModel.Category("inputs")]
		[HideIfValueIs("Usage_Input_sessionID", WebParamUsageType.IgnoreValue)]	
		[LogicBase.Core.VariableType(typeof(String), false, false)]
		public VariableOrValueDataType sessionID
		{
			set { _sessionID = value; IsValid(true); }
			get => _sessionID;
		}
		
		[PropertyEditor(typeof(RadioButtonGroup))]
		[System.ComponentModel.Category("input params")]
		[System.ComponentModel.DisplayName("ruleActionMappingValues")]
		public WebParamUsageType Usage_Input_ruleActionMappingValues
		{
			get { return _usage_Input_ruleActionMappingValues; }
			set 
			{
				_usage_Input_ruleActionMappingValues = value;
				IsValid(true);
			}
		}		
		
		[System.ComponentModel.Category("inputs")]
		[HideIfValueIs("Usage_Input_ruleActionMappingValues", WebParamUsageType.IgnoreValue)]	
		[LogicBase.Core.VariableType(typeof(RuleActionMappingValues), false, false)]
		public VariableOrValueDataType ruleActionMappingValues
		{
			set { _ruleActionMappingValues = value; IsValid(true); }
			get => _ruleActionMappingValues;
		}
		
		/// <summary>
		/// Relative URL for the invocation
		/// </summary>
		[System.ComponentModel.Category("relative url")]
		[LogicBase.Core.VariableType(typeof(System.String), false, false)]
		[VariableOrValueNotEmptyRule()]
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
		
		[System.ComponentModel.Category("Security")]
		[LogicBase.Core.VariableType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken))]
		public VariableOrValueDataType SecurityToken
		{
			get => _securityToken;
			set {
			_securityToken = value;
			IsValid(true);
			}
		}
		
		// Toggling this re-runs validation because RunValidation checks FindValue only while the
		// flag is set; the four search properties after it are hidden while it is false.
		[PropertyIndex(0)]
		[System.ComponentModel.Category("Client Certificate")]
		public bool UseClientCertificate
		{
			get => useClientCertificate; 
			set
			{				
				useClientCertificate = value;
				IsValid(true);
			}
		}
		
		[PropertyIndex(1)]
		[System.ComponentModel.Category("Client Certificate")]
		[HideIfValueIs("UseClientCertificate", false)]
		public System.Security.Cryptography.X509Certificates.StoreName StoreName
		{
			// StoreName, StoreLocation and FindType setters skip IsValid because RunValidation
			// does not read them.
			get => _StoreName;set =>_StoreName=value;
		}
		
		[PropertyIndex(2)]
		[System.ComponentModel.Category("Client Certificate")]
		[HideIfValueIs("UseClientCertificate", false)]
		public System.Security.Cryptography.X509Certificates.StoreLocation StoreLocation
		{
			get => _StoreLocation; set =>_StoreLocation=value;
		}
		
		[PropertyIndex(3)]
		[System.ComponentModel.Category("Client Certificate")]
		[HideIfValueIs("UseClientCertificate", false)]
		public System.Security.Cryptography.X509Certificates.X509FindType FindType
		{
			get => _FindType; set =>_FindType=value;
		}
		
		[PropertyIndex(4)]
		[HideIfValueIs("UseClientCertificate", false)]
		[LogicBase.Core.VariableType(typeof(System.String))]
		[System.ComponentModel.Category("Client Certificate")]
		public VariableOrValueDataType FindValue
		{
			get => _FindValue; set 
			{ 
				_FindValue = value;

				IsValid(true);
			}
		}

		// Builds the reasons from current field values only; nothing here resolves variables
		// against process data.
		protected override LogicBase.Framework.InvalidReason[] RunValidation()
		{
			InvalidReasonsList result = new InvalidReasonsList();


			// The FindValue check applies only when UseClientCertificate is on, and a null
			// FindValue counts the same as one not filled in.
			if (useClientCertificate) { //If are set to use Client Cert set validation to invalid if _FindValue is empty
				if (_FindValue==null || !_FindValue.IsFilledIn())
				{
					result.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.NotConnected, new string[] {"FindValue"}));
				}
			}
			
		
		// For an empty sessionID: ConsumeFromInput adds an error using the constructor without a
		// break level, EmptyValue adds a NoBreak notice, and IgnoreValue adds nothing since Run
		// sends null anyway.
		if (!_sessionID.IsFilledIn())
				{
					if (_usage_Input_sessionID == WebParamUsageType.ConsumeFromInput)
					{
						result.Add(new InvalidReason(this, "'sessionID' must be filled in", new string[] {"sessionID"}));
					}
					else if (_usage_Input_sessionID == WebParamUsageType.EmptyValue)
					{
						result.Add(new InvalidReason(this, "'sessionID' is empty", BreakLevel.NoBreak, new string[] {"sessionID"}));
					}
				}
		
		// Same three-way rule as sessionID, applied to ruleActionMappingValues.
		if (!_ruleActionMappingValues.IsFilledIn())
				{
					if (_usage_Input_ruleActionMappingValues == WebParamUsageType.ConsumeFromInput)
					{
						result.Add(new InvalidReason(this, "'ruleActionMappingValues' must be filled in", new string[] {"ruleActionMappingValues"}));
					}
					else if (_usage_Input_ruleActionMappingValues == WebParamUsageType.EmptyValue)
					{
						result.Add(new InvalidReason(this, "'ruleActionMappingValues' is empty", BreakLevel.NoBreak, new string[] {"ruleActionMappingValues"}));
					}
				}
		return result.GetInvalidReasons();}

		// Key names here must match those read back in ReadFromStream; the certificate keys and
		// useClientCertificate are written without a leading underscore.
		public override void WriteToStream(ObjectWriteStream stream)
		{
			base.WriteToStream(stream);
			stream.AddValue("_Url", _Url);
			stream.AddValue("_Timeout", _Timeout);
			stream.AddValue("_usage_Input_sessionID", _usage_Input_sessionID);
			stream.AddValue("_sessionID", _sessionID);
			stream.AddValue("_usage_Input_ruleActionMappingValues", _usage_Input_ruleActionMappingValues);
			stream.AddValue("_ruleActionMappingValues", _ruleActionMappingValues);
			stream.AddValue("StoreName", _StoreName);
			stream.AddValue("StoreLocation", _StoreLocation);
			stream.AddValue("FindType", _FindType);
			stream.AddValue("FindValue", _FindValue);

			stream.AddValue("useClientCertificate", useClientCertificate);

			stream.AddValue("_securityToken", _securityToken);
		}

		public override void ReadFromStream(ObjectReadStream stream)
		{
			base.ReadFromStream(stream);
			// _Url and _Timeout are read without a ContainsValue guard, while every later key is
			// optional, so a stream without them keeps the field's initial value.
			_Url = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Url", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
			_Timeout = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Timeout", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
			if (stream.ContainsValue("_usage_Input_sessionID")) {
				_usage_Input_sessionID = (WebParamUsageType)stream.GetValue("_usage_Input_sessionID", typeof(WebParamUsageType));
			}
			if (stream.ContainsValue("_sessionID")) {
				_sessionID = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_sessionID", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType)); 
			}
			if (stream.ContainsValue("_usage_Input_ruleActionMappingValues")) {
				_usage_Input_ruleActionMappingValues = (WebParamUsageType)stream.GetValue("_usage_Input_ruleActionMappingValues", typeof(WebParamUsageType));
			}
			if (stream.ContainsValue("_ruleActionMappingValues")) {
				_ruleActionMappingValues = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_ruleActionMappingValues", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType)); 
			}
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

			// Streams lacking the token key keep the empty VariableOrValueDataType from the field
			// initializer, which Run treats as no token.
			if (stream.ContainsValue("_securityToken")) {
				_securityToken = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_securityToken", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType)); 
			}
		}
		// The locals declared below shadow the fields of the same name, so inside Run the
		// unqualified names refer to resolved values, and the fields are reached through this or
		// the properties.
		public override void Run(LogicBase.Core.Data.IData data)
		{
			try
			{
				object nullObject = null;
				
				// The value is resolved before the usage check; when the usage is IgnoreValue the
				// resolved value is discarded and null is sent instead.
				String _sessionID =  (String)sessionID.GetValue(data);
				if (_usage_Input_sessionID != WebParamUsageType.IgnoreValue) { if (this.IsDebugEnabled) { if (_sessionID != null) {  LogDebug(data, String.Format("Param {0} of type = {1} and value = {2}", "sessionID", typeof(String), _sessionID)); } else { LogDebug(data, String.Format("Param {0} of type = {1} and value is NULL", "sessionID", typeof(String))); }}} else {
					// Null cannot stand for an ignored value-type parameter, so such a case
					// throws; String is a reference type, so this branch never throws here.
					if (typeof(String).IsValueType) { throw new System.Exception("ValueType webparam cannot be ignored");} 
					
					_sessionID = (String) nullObject; 
        				}
						
				// Same resolve, log and null-on-ignore pattern as sessionID; debug logging prints
				// the object through String.Format.
				RuleActionMappingValues _ruleActionMappingValues =  (RuleActionMappingValues)ruleActionMappingValues.GetValue(data);
				if (_usage_Input_ruleActionMappingValues != WebParamUsageType.IgnoreValue) { if (this.IsDebugEnabled) { if (_ruleActionMappingValues != null) {  LogDebug(data, String.Format("Param {0} of type = {1} and value = {2}", "ruleActionMappingValues", typeof(RuleActionMappingValues), _ruleActionMappingValues)); } else { LogDebug(data, String.Format("Param {0} of type = {1} and value is NULL", "ruleActionMappingValues", typeof(RuleActionMappingValues))); }}} else {
					if (typeof(RuleActionMappingValues).IsValueType) { throw new System.Exception("ValueType webparam cannot be ignored");} 
					
					_ruleActionMappingValues = (RuleActionMappingValues) nullObject; 
        				}
						
				string _Url = (string)Url.GetValue(data);
				if (this.IsDebugEnabled)
					LogDebug(data, "Url = " + _Url);
				
				// The cast to int matches the Int32 variable type declared on Timeout.
				int _Timeout = (int) Timeout.GetValue(data);
				if (this.IsDebugEnabled)
					LogDebug(data, "Timeout = " + _Timeout);

				// The token stays null unless the SecurityToken property is filled in, and that
				// null is what ProxyFactory receives.
				LogicBase.Components.Default.Security.ProxySecurityToken _securityToken = null;
				if (this._securityToken.IsFilledIn())
				{
					_securityToken = (LogicBase.Components.Default.Security.ProxySecurityToken) this._securityToken.GetValue(data); 
				}

				RulesDataService RulesDataServiceCloudproxy = (RulesDataService)ProxyFactory.GetProxy(typeof(RulesDataService), _securityToken);
				RulesDataServiceCloudproxy.Url = _Url;
				RulesDataServiceCloudproxy.Timeout = _Timeout;
				// The store is opened read-only, and Find is called with validOnly true, so only
				// certificates that pass validity checks match; the first match is attached and
				// zero matches throw.
				if (useClientCertificate) {
					System.Security.Cryptography.X509Certificates.X509Store store = new System.Security.Cryptography.X509Certificates.X509Store(StoreName, StoreLocation);
					store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
					System.Security.Cryptography.X509Certificates.X509Certificate2Collection certs = store.Certificates.Find(FindType, FindValue.GetValue(data), true);
					if (certs.Count < 1) {
						throw new System.Exception("Client Certificate is not found!");
					}
					RulesDataServiceCloudproxy.ClientCertificates.Add(certs[0]);
				}

				// The service call's return, if any, is not read; the component produces no
				// outputs, and a completed call is logged as done.
				RulesDataServiceCloudproxy.UpdateRuleActionMappingValues(_sessionID , _ruleActionMappingValues );
				
				if (this.IsDebugEnabled)
					LogDebug(data, "done!");
			}
			catch (System.Exception ex)
			{
				// The error is logged only when error logging is enabled, and the bare throw
				// rethrows the same exception with its stack trace so the caller still sees the
				// failure.
				if (IsErrorEnabled)
				{
					LogError(data, "Exception at Run method with message :" + ex.Message);					
				}
				throw;
			}
		}
	}
}
