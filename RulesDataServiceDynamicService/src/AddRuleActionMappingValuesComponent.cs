/*
 * A process component that calls the remote operation AddRuleActionMappingValues with a session ID
 * and a RuleActionMappingValues object, then stores the returned string in process data. Each
 * setting is a property whose setter re-runs validation. WriteToStream and ReadFromStream persist
 * those settings under fixed keys. GetAddedData tells the designer which string variable the
 * component adds, named by Result. Run resolves every setting against the current data, builds a
 * proxy, optionally attaches a client certificate found in a local store, makes the call, and
 * writes the reply to data[Result] or throws when a null reply is not allowed.
 */
namespace RulesDataServiceDynamicService
{	
	/// <summary>
	/// The category names given here ("inputs", "input params", "outputs", "Others" and so on) are
	/// the same strings used in the properties' Category attributes below, so renaming either side
	/// changes how the properties are grouped into pages.
	/// </summary>
	[LogicBase.Core.PropertySheets.PropertyPageJoinAttribute("Configuration", new string[] {
			"relative url",
			"headers",
			"inputs",
			"outputs"})]
	[LogicBase.Core.PropertySheets.PropertyPageOrderAttribute(new string[] {
			"Configuration",
			"Advanced",
			"Settings"})]
	[LogicBase.Core.PropertySheets.PropertyPageJoinAttribute("Advanced", new string[] {
			"Others"})]
	[LogicBase.Core.PropertySheets.PropertyPageJoinAttribute("Directory Service", new string[] {
			"Session"})]
	[LogicBase.Core.Utilities.DynamicType.VirtuosoComponentDescriptionAttribute()]
	[LogicBase.Core.PropertySheets.PropertyPageJoinAttribute("Security", new string[] {
			"Client Credentials",
			"Service Credentials",
			"Request",
			"Response",
			"Fault",
			"More Security"})]
	[LogicBase.Core.PropertySheets.PropertyPageJoinAttribute("Params Usage", new string[] {
			"input params",
			"output params"})]
	public class AddRuleActionMappingValuesComponent : LogicBase.Core.AbstractSinglePathProcessComponent, LogicBase.Framework.IStorable, LogicBase.Core.ISinglePathDataAdded, LogicBase.Core.ISinglePathComponent, LogicBase.Core.IOrchestrationComponent, LogicBase.Framework.IValidWithNofication, LogicBase.Framework.IValid
	{		
		// When true, Run searches the certificate store and attaches the first match to the proxy,
		// and RunValidation requires FindValue to be filled in.
		private bool useClientCertificate;
		// Drives two things: the nullability flag of the variable declared in GetAddedData, and
		// whether Run accepts a null reply from the service.
		private bool _canReturnNull;
		// The default of 30000 is resolved in Run and assigned unchanged to proxy.Timeout.
		private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _Timeout = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(int), ((object)(30000)));
		// Optional means an empty sessionID gives only a NoError notice in validation. Required
		// makes it an error. Ignorable makes Run pass null to the service whatever value is set.
		private LogicBase.Framework.WebParamUsageType _usage_Input_sessionID = LogicBase.Framework.WebParamUsageType.Optional;
		private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _sessionID = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
		private LogicBase.Framework.WebParamUsageType _usage_Input_ruleActionMappingValues = LogicBase.Framework.WebParamUsageType.Optional;
		// Holds either a literal or a variable reference that Run resolves to a
		// RuleActionMappingValues object through GetValue(data).
		private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _ruleActionMappingValues = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(RuleActionMappingValues));
		private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _Url = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
		private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _securityToken = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken));
		// These three defaults search the current user's personal (My) store by subject name. They
		// apply unless they are changed or a stored value replaces them in ReadFromStream.
		private System.Security.Cryptography.X509Certificates.StoreName _StoreName = System.Security.Cryptography.X509Certificates.StoreName.My;
		private System.Security.Cryptography.X509Certificates.StoreLocation _StoreLocation = System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser;
		private System.Security.Cryptography.X509Certificates.X509FindType _FindType = System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectName;
		private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _FindValue = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
		// The name of the process variable that receives the reply. GetAddedData declares it only
		// when this name is not null or empty.
		private string _Result = "AddRuleActionMappingValuesComponentResult";
		public  AddRuleActionMappingValuesComponent()
		{
			// A default URL is filled in only while running inside the designer. At run time Url
			// starts without a default and must come from stored settings.
			if (LogicBase.Core.Utilities.DesignMode.IsInDesignMode)
			{
				this.Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
			}
		}
		[System.ComponentModel.Category("Others")]
		[LogicBase.Core.Data.DataTypes.VariableOrValueNotEmptyRuleAttribute()]
		[LogicBase.Core.VariableTypeAttribute(typeof(int), false, false)]
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType Timeout
		{
			get
			{
				return this._Timeout;
			}
			set
			{
				this._Timeout = value;
				// Every setter that calls IsValid(true) refreshes the validation state, so the
				// designer shows changed errors right after an edit.
				this.IsValid(true);
			}
		}
		[System.ComponentModel.Category("input params")]
		[LogicBase.Core.PropertySheets.PropertyEditorAttribute(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
		[System.ComponentModel.DisplayName("sessionID")]
		public LogicBase.Framework.WebParamUsageType Usage_Input_sessionID
		{
			get
			{
				return this._usage_Input_sessionID;
			}
			set
			{
				this._usage_Input_sessionID = value;
				this.IsValid(true);
			}
		}
		[System.ComponentModel.Category("inputs")]
		[LogicBase.Core.Utilities.PropertySheets.HideIfValueIsAttribute("Usage_Input_sessionID", ((object)(LogicBase.Framework.WebParamUsageType.Ignorable)))]
		[LogicBase.Core.VariableTypeAttribute(typeof(string), false, false)]
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType sessionID
		{
			get
			{
				return this._sessionID;
			}
			set
			{
				this._sessionID = value;
				this.IsValid(true);
			}
		}
		[System.ComponentModel.DisplayName("ruleActionMappingValues")]
		[System.ComponentModel.Category("input params")]
		[LogicBase.Core.PropertySheets.PropertyEditorAttribute(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
		public LogicBase.Framework.WebParamUsageType Usage_Input_ruleActionMappingValues
		{
			get
			{
				return this._usage_Input_ruleActionMappingValues;
			}
			set
			{
				this._usage_Input_ruleActionMappingValues = value;
				this.IsValid(true);
			}
		}
		[System.ComponentModel.Category("inputs")]
		[LogicBase.Core.Utilities.PropertySheets.HideIfValueIsAttribute("Usage_Input_ruleActionMappingValues", ((object)(LogicBase.Framework.WebParamUsageType.Ignorable)))]
		[LogicBase.Core.VariableTypeAttribute(typeof(RuleActionMappingValues), false, false)]
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType ruleActionMappingValues
		{
			get
			{
				return this._ruleActionMappingValues;
			}
			set
			{
				this._ruleActionMappingValues = value;
				this.IsValid(true);
			}
		}
		[System.ComponentModel.Category("relative url")]
		[LogicBase.Core.VariableTypeAttribute(typeof(string), false, false)]
		[LogicBase.Core.Data.DataTypes.VariableOrValueNotEmptyRuleAttribute()]
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType Url
		{
			get
			{
				return this._Url;
			}
			set
			{
				this._Url = value;
				this.IsValid(true);
			}
		}
		[System.ComponentModel.Category("Security")]
		[LogicBase.Core.VariableTypeAttribute(typeof(LogicBase.Components.Default.Security.ProxySecurityToken))]
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType SecurityToken
		{
			get
			{
				return this._securityToken;
			}
			set
			{
				this._securityToken = value;
				this.IsValid(true);
			}
		}
		[System.ComponentModel.Category("Client Certificate")]
		[LogicBase.Core.PropertySheets.PropertyIndexAttribute(0)]
		public bool UseClientCertificate
		{
			get
			{
				return this.useClientCertificate;
			}
			set
			{
				this.useClientCertificate = value;
				this.IsValid(true);
			}
		}
		[System.ComponentModel.Category("Client Certificate")]
		[LogicBase.Core.PropertySheets.PropertyIndexAttribute(1)]
		[LogicBase.Core.Utilities.PropertySheets.HideIfValueIsAttribute("UseClientCertificate", ((object)(false)))]
		public System.Security.Cryptography.X509Certificates.StoreName StoreName
		{
			get
			{
				return this._StoreName;
			}
			set
			{
				// The setter does not call IsValid. RunValidation reads no store, location or
				// find-type settings, so re-running it would give the same result.
				this._StoreName = value;
			}
		}
		[System.ComponentModel.Category("Client Certificate")]
		[LogicBase.Core.PropertySheets.PropertyIndexAttribute(2)]
		[LogicBase.Core.Utilities.PropertySheets.HideIfValueIsAttribute("UseClientCertificate", ((object)(false)))]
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
		[System.ComponentModel.Category("Client Certificate")]
		[LogicBase.Core.PropertySheets.PropertyIndexAttribute(3)]
		[LogicBase.Core.Utilities.PropertySheets.HideIfValueIsAttribute("UseClientCertificate", ((object)(false)))]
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
		[System.ComponentModel.Category("Client Certificate")]
		[LogicBase.Core.PropertySheets.PropertyIndexAttribute(4)]
		[LogicBase.Core.Utilities.PropertySheets.HideIfValueIsAttribute("UseClientCertificate", ((object)(false)))]
		[LogicBase.Core.VariableTypeAttribute(typeof(string))]
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType FindValue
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
		[System.ComponentModel.Category("outputs")]
		[LogicBase.Core.PropertySheets.PropertyIndexAttribute(0)]
		public bool CanReturnNull
		{
			get
			{
				return this._canReturnNull;
			}
			set
			{
				this._canReturnNull = value;
				this.IsValid(true);
			}
		}
		[System.ComponentModel.Category("outputs")]
		[System.ComponentModel.Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[LogicBase.Framework.StringNotEmptyRule()]
		[LogicBase.Core.VariableTypeAttribute(typeof(string), false, true)]
		public string Result
		{
			get
			{
				return this._Result;
			}
			set
			{
				this._Result = value;
				this.IsValid(true);
			}
		}
		// Builds a list of problems. Example: UseClientCertificate true with FindValue empty adds
		// a ValidationError on "FindValue". An empty sessionID adds an error-level reason when its
		// usage is Required and a NoError notice when Optional. Ignorable adds nothing.
		// ruleActionMappingValues follows the same three cases.
		protected override LogicBase.Framework.InvalidReason[] RunValidation()
		{
			LogicBase.Framework.InvalidReasonsList invalidReasons = new LogicBase.Framework.InvalidReasonsList();
			if (this.useClientCertificate)
			{
				// FindValue is checked for null before IsFilledIn is called, so a null field
				// counts as not set instead of throwing.
				if ((((this._FindValue == null) 
							|| (this._FindValue.IsFilledIn() == false)) 
							== true))
				{
					invalidReasons.Add(new LogicBase.Framework.InvalidReason(this, "Client Certificate not set", LogicBase.Framework.BreakLevel.ValidationError, new string[] {
									"FindValue"}));
				}
			}
			if ((this._sessionID.IsFilledIn() == false))
			{
				if ((this._usage_Input_sessionID == LogicBase.Framework.WebParamUsageType.Required))
				{
					// This overload gives no BreakLevel, so the severity is whatever InvalidReason
					// uses by default. The Optional branch asks for NoError explicitly.
					invalidReasons.Add(new LogicBase.Framework.InvalidReason(this, "\'sessionID\' must be filled in", new string[] {
									"sessionID"}));
				}
				else
				{
					if ((this._usage_Input_sessionID == LogicBase.Framework.WebParamUsageType.Optional))
					{
						invalidReasons.Add(new LogicBase.Framework.InvalidReason(this, "\'sessionID\' is empty", LogicBase.Framework.BreakLevel.NoError, new string[] {
										"sessionID"}));
					}
				}
			}
			if ((this._ruleActionMappingValues.IsFilledIn() == false))
			{
				if ((this._usage_Input_ruleActionMappingValues == LogicBase.Framework.WebParamUsageType.Required))
				{
					invalidReasons.Add(new LogicBase.Framework.InvalidReason(this, "\'ruleActionMappingValues\' must be filled in", new string[] {
									"ruleActionMappingValues"}));
				}
				else
				{
					if ((this._usage_Input_ruleActionMappingValues == LogicBase.Framework.WebParamUsageType.Optional))
					{
						invalidReasons.Add(new LogicBase.Framework.InvalidReason(this, "\'ruleActionMappingValues\' is empty", LogicBase.Framework.BreakLevel.NoError, new string[] {
										"ruleActionMappingValues"}));
					}
				}
			}
			return invalidReasons.GetInvalidReasons();
		}
		// The base state is written first. The keys used here must match the keys ReadFromStream
		// looks for exactly, or the values are lost on reload.
		public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream)
		{
			base.WriteToStream(stream);
			stream.AddValue("_Url", this._Url);
			stream.AddValue("_Timeout", this._Timeout);
			stream.AddValue("_canReturnNull", this._canReturnNull);
			stream.AddValue("_Result", this._Result);
			stream.AddValue("_usage_Input_sessionID", this._usage_Input_sessionID);
			stream.AddValue("_sessionID", this._sessionID);
			stream.AddValue("_usage_Input_ruleActionMappingValues", this._usage_Input_ruleActionMappingValues);
			stream.AddValue("_ruleActionMappingValues", this._ruleActionMappingValues);
			stream.AddValue("StoreName", this._StoreName);
			stream.AddValue("StoreLocation", this._StoreLocation);
			stream.AddValue("FindType", this._FindType);
			stream.AddValue("FindValue", this._FindValue);
			stream.AddValue("useClientCertificate", this.useClientCertificate);
			stream.AddValue("_securityToken", this._securityToken);
		}
		public override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream)
		{
			// Reads the base state first, in the same order WriteToStream writes it.
			base.ReadFromStream(stream);
			// _Url, _Timeout and _Result are read without a ContainsValue check, so every stored
			// stream must contain these keys.
			this._Url = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_Url", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
			this._Timeout = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_Timeout", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
			// Each guarded key is read only when present. If a key is missing, the field keeps its
			// initializer value. For example, a stream without "StoreName" leaves StoreName.My,
			// and one without "useClientCertificate" leaves it false.
			if (stream.ContainsValue("_canReturnNull"))
			{
				this._canReturnNull = stream.GetBoolean("_canReturnNull");
			}
			this._Result = ((string)(stream.GetValue("_Result", typeof(string))));
			if (stream.ContainsValue("_usage_Input_sessionID"))
			{
				this._usage_Input_sessionID = ((LogicBase.Framework.WebParamUsageType)(stream.GetValue("_usage_Input_sessionID", typeof(LogicBase.Framework.WebParamUsageType))));
			}
			if (stream.ContainsValue("_sessionID"))
			{
				this._sessionID = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_sessionID", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
			}
			if (stream.ContainsValue("_usage_Input_ruleActionMappingValues"))
			{
				this._usage_Input_ruleActionMappingValues = ((LogicBase.Framework.WebParamUsageType)(stream.GetValue("_usage_Input_ruleActionMappingValues", typeof(LogicBase.Framework.WebParamUsageType))));
			}
			if (stream.ContainsValue("_ruleActionMappingValues"))
			{
				this._ruleActionMappingValues = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_ruleActionMappingValues", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
			}
			if (stream.ContainsValue("StoreName"))
			{
				this._StoreName = stream.GetValue<System.Security.Cryptography.X509Certificates.StoreName>("StoreName");
			}
			if (stream.ContainsValue("StoreLocation"))
			{
				this._StoreLocation = stream.GetValue<System.Security.Cryptography.X509Certificates.StoreLocation>("StoreLocation");
			}
			if (stream.ContainsValue("FindType"))
			{
				this._FindType = stream.GetValue<System.Security.Cryptography.X509Certificates.X509FindType>("FindType");
			}
			if (stream.ContainsValue("FindValue"))
			{
				this._FindValue = stream.GetValue<LogicBase.Core.Data.DataTypes.VariableOrValueDataType>("FindValue");
			}
			if (stream.ContainsValue("useClientCertificate"))
			{
				this.useClientCertificate = stream.GetBoolean("useClientCertificate");
			}
			if (stream.ContainsValue("_securityToken"))
			{
				this._securityToken = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_securityToken", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
			}
		}
		// Returns at most one definition: a string variable named by Result, nullable when
		// CanReturnNull is true. When Result is null or "", it returns an empty array, so the
		// designer sees no added data.
		public LogicBase.Core.Data.DataDefinition[] GetAddedData()
		{
			System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition> retVal = new System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition>();
			if (((this.Result != null) 
						&& (this.Result != "")))
			{
				retVal.Add(new LogicBase.Core.Data.DataDefinition(this.Result, typeof(string), false, this.CanReturnNull));
			}
			return retVal.ToArray();
		}
		public override void Run(LogicBase.Core.Data.IData data)
		{
			try
			{
				// Stays null. It is the value that replaces any parameter whose usage is
				// Ignorable.
				object virtuosoInternalTempValue = null;
				// The value is resolved from data even when the usage is Ignorable. It is then
				// overwritten with null in the else branch.
				string tempsessionID = ((string)(this.sessionID.GetValue(data)));
				if ((this._usage_Input_sessionID != LogicBase.Framework.WebParamUsageType.Ignorable))
				{
					if (this.IsDebugEnabled)
					{
						if ((tempsessionID != null))
						{
							// The session value is logged as "***" and never written out. The
							// mapping values object below is logged through string.Format, which
							// calls its ToString.
							this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "sessionID", typeof(string), "***"));
						}
						else
						{
							this.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "sessionID", typeof(string)));
						}
					}
				}
				else
				{
					// For string this test is false, so the branch never throws and simply sets
					// the parameter to null.
					if (typeof(string).IsValueType)
					{
						throw new System.Exception("ValueType webparam cannot be ignored");
					}
					tempsessionID = ((string)(virtuosoInternalTempValue));
				}
				RuleActionMappingValues tempruleActionMappingValues = ((RuleActionMappingValues)(this.ruleActionMappingValues.GetValue(data)));
				if ((this._usage_Input_ruleActionMappingValues != LogicBase.Framework.WebParamUsageType.Ignorable))
				{
					if (this.IsDebugEnabled)
					{
						if ((tempruleActionMappingValues != null))
						{
							this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "ruleActionMappingValues", typeof(RuleActionMappingValues), tempruleActionMappingValues));
						}
						else
						{
							this.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "ruleActionMappingValues", typeof(RuleActionMappingValues)));
						}
					}
				}
				else
				{
					if (typeof(RuleActionMappingValues).IsValueType)
					{
						throw new System.Exception("ValueType webparam cannot be ignored");
					}
					tempruleActionMappingValues = ((RuleActionMappingValues)(virtuosoInternalTempValue));
				}
				// Url and Timeout are resolved from data on every run, so they may be process
				// variables rather than fixed values.
				string tempUrl = ((string)(this.Url.GetValue(data)));
				if (this.IsDebugEnabled)
				{
					this.LogDebug(data, ("Url = " 										+ tempUrl));
				}
				// An unboxing cast. The resolved value must be a boxed int, or an
				// InvalidCastException is raised and caught below.
				System.Int32 tempTimeout = ((System.Int32)(this.Timeout.GetValue(data)));
				if (this.IsDebugEnabled)
				{
					this.LogDebug(data, ("Timeout = " 										+ tempTimeout.ToString()));
				}
				// The token is optional. When it is not filled in, null is passed to ProxyFactory.
				LogicBase.Components.Default.Security.ProxySecurityToken proxySecToken = null;
				if (this._securityToken.IsFilledIn())
				{
					proxySecToken = ((LogicBase.Components.Default.Security.ProxySecurityToken)(this._securityToken.GetValue(data)));
				}
				// The URL and timeout are assigned after the proxy is created, so they replace
				// whatever the factory set.
				RulesDataService proxy = ((RulesDataService)(LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(RulesDataService), proxySecToken)));
				proxy.Url = tempUrl;
				proxy.Timeout = tempTimeout;
				if (this.useClientCertificate)
				{
					System.Security.Cryptography.X509Certificates.X509Store store = new System.Security.Cryptography.X509Certificates.X509Store(this.StoreName, this.StoreLocation);
					// The store is opened read-only because it is only searched here.
					store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
					// With validOnly set to true, Find returns only certificates that pass
					// validation. With the default FindBySubjectName, the resolved FindValue must
					// be a string.
					System.Security.Cryptography.X509Certificates.X509Certificate2Collection certCol = store.Certificates.Find(this.FindType, this.FindValue.GetValue(data), true);
					// No match throws, which the catch below logs and rethrows. With several
					// matches, only the first is attached.
					if ((certCol.Count < 1))
					{
						throw new System.Exception("Client Certificate is not found!");
					}
					proxy.ClientCertificates.Add(certCol[0]);
				}
				string returnValue;
				// Both arguments may be null here, either because the usage is Ignorable or
				// because the resolved value was null.
				returnValue = proxy.AddRuleActionMappingValues(tempsessionID, tempruleActionMappingValues);
				// With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
				if ((returnValue != null) || this.CanReturnNull)
				{
					// Writes the reply, possibly null, to the variable named by Result, the same
					// name GetAddedData declared.
					data[this.Result] = returnValue;
				}
				else
				{
					if ((this.CanReturnNull == false))
					{
						// This exception is logged in full here. The catch below then logs its
						// message again before rethrowing.
						System.Exception nonNullAllowed = new System.Exception("Null return is not allowed");
						if (this.IsErrorEnabled)
						{
							this.LogError(data, nonNullAllowed);
						}
						throw nonNullAllowed;
					}
				}
				if (this.IsDebugEnabled)
				{
					this.LogDebug(data, "done!");
				}
			}
			catch (System.Exception ex)
			{
				// Every failure in Run is logged with its message when error logging is on. The
				// rethrow keeps the original exception and stack trace for the caller.
				if (this.IsErrorEnabled)
				{
					this.LogError(data, ("Exception at Run method with message :" + ex.Message));
				}
				throw;
			}
		}
	}
}
