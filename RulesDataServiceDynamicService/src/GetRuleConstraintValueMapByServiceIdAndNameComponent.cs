/*
 * A process component that calls the RulesDataService web method
 * GetRuleConstraintValueMapByServiceIdAndName with two string inputs and stores the returned
 * RuleConstraintValueMap in the process data under the name held in Result. Designer properties
 * hold the inputs, the service address, the timeout, an optional security token and an optional
 * client-certificate lookup. RunValidation checks these settings, and WriteToStream and
 * ReadFromStream save and load them under matching keys. GetAddedData declares the output
 * variable. At run time, Run resolves each setting against the data, builds the proxy, attaches a
 * certificate if one is asked for, makes the call, and then either stores the reply or throws.
 */
namespace RulesDataServiceDynamicService
{
	/// <summary>
	/// Summary of GetRuleConstraintValueMapByServiceIdAndNameComponent
	/// <para>
	/// Description of GetRuleConstraintValueMapByServiceIdAndName:
	///   Gets a constraint value map by name and return the resulting object
	/// It is usable for external calls, for example a webservice
	/// </para>
	/// </summary>
	[LogicBase.Core.Utilities.DynamicType.VirtuosoComponentDescription]
	[LogicBase.Core.PropertySheets.PropertyPageOrderAttribute(new string [] {
				"Configuration",
				"Advanced",
				"Settings"})]
	[LogicBase.Core.PropertySheets.PropertyPageJoin("Configuration", new string [] {
				"relative url",
				"headers",
				"inputs",
				"outputs"})]
	[LogicBase.Core.PropertySheets.PropertyPageJoin("Security", new string [] {
				"Client Credentials",
				"Service Credentials",
				"Request",
				"Response",
				"Fault",
				"More Security"})]
	[LogicBase.Core.PropertySheets.PropertyPageJoin("Advanced", new string [] {
				"Others"})]
	[LogicBase.Core.PropertySheets.PropertyPageJoin("Directory Service", new string [] {
				"Session"})]
	[LogicBase.Core.PropertySheets.PropertyPageJoin("Params Usage", new string [] {
				"input params",
				"output params"})]
	public class GetRuleConstraintValueMapByServiceIdAndNameComponent : LogicBase.Core.AbstractSinglePathProcessComponent, LogicBase.Core.ISinglePathDataAdded
	{
		// Backs UseClientCertificate. When true, Run looks a certificate up in a store and
		// RunValidation requires FindValue. It is saved under the key "useClientCertificate",
		// which has no underscore, unlike most other keys.
		private bool useClientCertificate;
		public GetRuleConstraintValueMapByServiceIdAndNameComponent()
        {
// Url can be used here because field initializers run before the constructor body. The default
// address is set only in design mode, so an instance built at run time gets its Url from
// ReadFromStream.
if (LogicBase.Core.Utilities.DesignMode.IsInDesignMode)
			{
				Url.DefaultValue = @"http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
			}
		}
		#region "Other"
		// The default of 30000 means 30 seconds. Run casts the resolved value to int and passes it
		// unchanged to the proxy's Timeout.
		private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _Timeout = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(int), 30000);
		
		/// <summary>
		/// The time (in milliseconds) to wait for a synchronous Web service request to complete.
		/// </summary>
		[LogicBase.Core.VariableType(typeof(int), false, false)]
		[LogicBase.Core.Data.DataTypes.VariableOrValueNotEmptyRule()]
		[System.ComponentModel.Category("Others")]
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType Timeout
		{
			get
			{
				return _Timeout;
			}
			set
			{
				_Timeout = value;
				// Every setter in this class calls IsValid(true) after the change, except the
				// StoreName, StoreLocation and FindType setters.
				IsValid(true);
			}
		}
		#endregion
		#region "Inputs"
		// Chooses how serviceId is treated. With IgnoreParam, the serviceId property is hidden and
		// Run sends null. With Data, an empty value is a validation reason at the default break
		// level. With Normal, which is the default, an empty value only gives a NoBreak reason.
		private LogicBase.Framework.WebParamUsageType _usage_Input_serviceId = LogicBase.Framework.WebParamUsageType.Normal;
		/// <summary>
		/// The usage of this WebMethod param
		/// </summary>
		[LogicBase.Core.PropertySheets.PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
		[System.ComponentModel.DisplayName("serviceId")]
		[System.ComponentModel.Category("input params")]
		public LogicBase.Framework.WebParamUsageType Usage_Input_serviceId
		{
			get
			{
				return _usage_Input_serviceId;
			}
			set
			{
				_usage_Input_serviceId = value;
				IsValid(true);
			}
		}
		// Can hold a literal or a variable reference. Run resolves it with GetValue(data) and
		// casts the result to string.
		private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _serviceId = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
		
		/// <summary>
		/// The WebMethod param
		/// </summary>
		[LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("Usage_Input_serviceId", LogicBase.Framework.WebParamUsageType.IgnoreParam)]
		[LogicBase.Core.VariableType(typeof(string), false, false)]
		[System.ComponentModel.Category("inputs")]
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType serviceId
		{
			get
			{
				return _serviceId;
			}
			set
			{
				_serviceId = value;
				IsValid(true);
			}
		}
		// Same three-way usage rule as Usage_Input_serviceId, applied to
		// ruleConstraintValueMapName.
		private LogicBase.Framework.WebParamUsageType _usage_Input_ruleConstraintValueMapName = LogicBase.Framework.WebParamUsageType.Normal;
		/// <summary>
		/// The usage of this WebMethod param
		/// </summary>
		[LogicBase.Core.PropertySheets.PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
		[System.ComponentModel.DisplayName("ruleConstraintValueMapName")]
		[System.ComponentModel.Category("input params")]
		public LogicBase.Framework.WebParamUsageType Usage_Input_ruleConstraintValueMapName
		{
			get
			{
				return _usage_Input_ruleConstraintValueMapName;
			}
			set
			{
				_usage_Input_ruleConstraintValueMapName = value;
				IsValid(true);
			}
		}
		// Resolved and cast to string in Run, the same way as serviceId.
		private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _ruleConstraintValueMapName = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
		
		/// <summary>
		/// The WebMethod param
		/// </summary>
		[LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("Usage_Input_ruleConstraintValueMapName", LogicBase.Framework.WebParamUsageType.IgnoreParam)]
		[LogicBase.Core.VariableType(typeof(string), false, false)]
		[System.ComponentModel.Category("inputs")]
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType ruleConstraintValueMapName
		{
			get
			{
				return _ruleConstraintValueMapName;
			}
			set
			{
				_ruleConstraintValueMapName = value;
				IsValid(true);
			}
		}
		#endregion
		#region "Url"
		// Must not be empty. Run gives the resolved string to the proxy's Url exactly as it is,
		// with nothing added to it.
		private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _Url = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
		
		/// <summary>
		/// Override the Url at which to access the web service.
		/// </summary>
		[LogicBase.Core.Data.DataTypes.VariableOrValueNotEmptyRule()]
		[LogicBase.Core.VariableType(typeof(string), false, false)]
		[System.ComponentModel.Category("relative url")]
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
		#endregion
		#region "Security"
		// Read only when filled in. Otherwise Run passes a null token to ProxyFactory.GetProxy.
		private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _securityToken = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken));
		
		/// <summary>
		/// Security token with required credentials
		/// </summary>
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
		// Shown first in the Client Certificate category. When false, the store, location,
		// find-type and find-value properties below are hidden.
		[System.ComponentModel.Category("Client Certificate")]
		[LogicBase.Core.PropertySheets.PropertyIndex(0)]
		public bool UseClientCertificate {
			get {
				return useClientCertificate;
			}
			set {
				useClientCertificate = value;
				IsValid(true);
			}
		}
		// The default store is StoreName.My. It is used with StoreLocation to open the X509Store
		// in Run.
		private System.Security.Cryptography.X509Certificates.StoreName _StoreName = System.Security.Cryptography.X509Certificates.StoreName.My;
		
		[System.ComponentModel.Category("Client Certificate")]
		[LogicBase.Core.PropertySheets.PropertyIndex(1)]
		[LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("UseClientCertificate", false)]
		public System.Security.Cryptography.X509Certificates.StoreName StoreName {
			get {
				return _StoreName;
			}
			set {
				_StoreName = value;
			}
		}
		// The default is CurrentUser. Together with StoreName, it picks which certificate store
		// Run opens.
		private System.Security.Cryptography.X509Certificates.StoreLocation _StoreLocation = System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser;
		
		[System.ComponentModel.Category("Client Certificate")]
		[LogicBase.Core.PropertySheets.PropertyIndex(2)]
		[LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("UseClientCertificate", false)]
		public System.Security.Cryptography.X509Certificates.StoreLocation StoreLocation {
			get {
				return _StoreLocation;
			}
			set {
				_StoreLocation = value;
			}
		}
		// Tells X509Certificate2Collection.Find how to read FindValue. The default matches on the
		// subject name.
		private System.Security.Cryptography.X509Certificates.X509FindType _FindType = System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectName;
		
		[System.ComponentModel.Category("Client Certificate")]
		[LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("UseClientCertificate", false)]
		[LogicBase.Core.PropertySheets.PropertyIndex(3)]
		public System.Security.Cryptography.X509Certificates.X509FindType FindType {
			get {
				return _FindType;
			}
			set {
				_FindType = value;
			}
		}
		// Resolved in Run and passed as an object to Find, so the resolved type must suit
		// FindType. For example, FindBySubjectName expects a string.
		private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _FindValue = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
		
		[System.ComponentModel.Category("Client Certificate")]
		[LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("UseClientCertificate", false)]
		[LogicBase.Core.VariableType(typeof(string))]
		[LogicBase.Core.PropertySheets.PropertyIndex(4)]
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType FindValue {
			get {
				return _FindValue;
			}
			set {
				_FindValue = value;
				IsValid(true);
			}
		}
		#endregion
		#region "Result"
		// Also passed as the nullable flag of the DataDefinition built in GetAddedData. The
		// run-time and declared behaviour therefore agree.
		private bool _canReturnNull = false;
		
		/// <summary>
		/// Allow the WebMethod to return empty value.
		/// When empty value is returned and it is not allowed, this component will throw exception.
		/// </summary>
		[System.ComponentModel.Category("outputs")]
		[LogicBase.Core.PropertySheets.PropertyIndex(0)]
		public bool CanReturnNull
		{
			get
			{
				return _canReturnNull;
			}
			set
			{
				_canReturnNull = value;
				IsValid(true);
			}
		}
		// The key that Run writes into the data, and the variable name that GetAddedData declares.
		// The StringNotEmptyRule attribute marks an empty name as invalid.
		private string _Result = "GetRuleConstraintValueMapByServiceIdAndNameComponentResult";
		
		/// <summary>
		/// The Result data of GetRuleConstraintValueMapByServiceIdAndName
		/// </summary>
		[System.ComponentModel.Category("outputs")]
		[LogicBase.Core.VariableType(typeof(RuleConstraintValueMap), false, true)]
		[LogicBase.Framework.StringNotEmptyRule()]
		[System.ComponentModel.Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string Result
		{
			get
			{
				return _Result;
			}
			set
			{
				_Result = value;
				IsValid(true);
			}
		}
		#endregion
		// Builds the list of problems that can be checked at design time. For each input, an empty
		// value gives an error under Data, a NoBreak notice under Normal, and nothing under
		// IgnoreParam. For example, an empty serviceId with usage Data adds "'serviceId' must be
		// filled in".
		protected override LogicBase.Framework.InvalidReason[] RunValidation()
		{
			LogicBase.Framework.InvalidReasonsList lstInvalidReasons = new LogicBase.Framework.InvalidReasonsList();
			if (useClientCertificate) {
				// The reason is Minor, so a missing certificate find value is reported but flagged
				// at a lower level than a required input.
				if (_FindValue == null || !_FindValue.IsFilledIn()) {
					lstInvalidReasons.Add(new LogicBase.Framework.InvalidReason(this, "Client Certificate not set", LogicBase.Framework.BreakLevel.Minor, new string [] {
								"FindValue"
							}));
				}
			}
			// The usage mode is consulted only when the value is empty. A filled-in value is
			// accepted whatever the mode.
			if (!_serviceId.IsFilledIn()) {
				if (_usage_Input_serviceId == LogicBase.Framework.WebParamUsageType.Data) {
					lstInvalidReasons.Add(new LogicBase.Framework.InvalidReason(this, "'serviceId' must be filled in", new string [] {
								"serviceId"
							}));
				} else if (_usage_Input_serviceId == LogicBase.Framework.WebParamUsageType.Normal) {
					lstInvalidReasons.Add(new LogicBase.Framework.InvalidReason(this, "'serviceId' is empty", LogicBase.Framework.BreakLevel.NoBreak, new string [] {
								"serviceId"
							}));
				}
			}
			if (!_ruleConstraintValueMapName.IsFilledIn()) {
				if (_usage_Input_ruleConstraintValueMapName == LogicBase.Framework.WebParamUsageType.Data) {
					lstInvalidReasons.Add(new LogicBase.Framework.InvalidReason(this, "'ruleConstraintValueMapName' must be filled in", new string [] {
								"ruleConstraintValueMapName"
							}));
				} else if (_usage_Input_ruleConstraintValueMapName == LogicBase.Framework.WebParamUsageType.Normal) {
					lstInvalidReasons.Add(new LogicBase.Framework.InvalidReason(this, "'ruleConstraintValueMapName' is empty", LogicBase.Framework.BreakLevel.NoBreak, new string [] {
								"ruleConstraintValueMapName"
							}));
				}
			}
			// Returns the collected reasons. When every check passes, nothing has been added to
			// the list.
			return lstInvalidReasons.GetInvalidReasons();
		}
		// The base state is written first. Each key here must match the key that ReadFromStream
		// reads. The certificate settings are written under names without a leading underscore.
		public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream)
		{
			base.WriteToStream(stream);
			stream.AddValue("_Url", _Url);
			stream.AddValue("_Timeout", _Timeout);
			stream.AddValue("_canReturnNull", _canReturnNull);
			stream.AddValue("_Result", _Result);
			stream.AddValue("_usage_Input_serviceId", _usage_Input_serviceId);
			stream.AddValue("_serviceId", _serviceId);
			stream.AddValue("_usage_Input_ruleConstraintValueMapName", _usage_Input_ruleConstraintValueMapName);
			stream.AddValue("_ruleConstraintValueMapName", _ruleConstraintValueMapName);
			stream.AddValue("StoreName", _StoreName);
			stream.AddValue("StoreLocation", _StoreLocation);
			stream.AddValue("FindType", _FindType);
			stream.AddValue("FindValue", _FindValue);
			stream.AddValue("useClientCertificate", useClientCertificate);
			stream.AddValue("_securityToken", _securityToken);
		}
		// _Url, _Timeout and _Result are read without a presence check, so a stream is expected to
		// contain them. The later keys are read only if present; when a key is absent, its field
		// keeps the default from its initializer.
		public override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream)
		{
			base.ReadFromStream(stream);
			_Url = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Url", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
			_Timeout = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Timeout", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
			// If the key is missing, _canReturnNull keeps its default of false, so null replies
			// still make the run fail.
			if (stream.ContainsValue("_canReturnNull")) {
				_canReturnNull = stream.GetBoolean("_canReturnNull");
			}
			_Result = (string)stream.GetValue("_Result", typeof(string));
			if (stream.ContainsValue("_usage_Input_serviceId")) {
				_usage_Input_serviceId = (LogicBase.Framework.WebParamUsageType)stream.GetValue("_usage_Input_serviceId", typeof(LogicBase.Framework.WebParamUsageType));
			}
			if (stream.ContainsValue("_serviceId")) {
				_serviceId = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_serviceId", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
			}
			if (stream.ContainsValue("_usage_Input_ruleConstraintValueMapName")) {
				_usage_Input_ruleConstraintValueMapName = (LogicBase.Framework.WebParamUsageType)stream.GetValue("_usage_Input_ruleConstraintValueMapName", typeof(LogicBase.Framework.WebParamUsageType));
			}
			if (stream.ContainsValue("_ruleConstraintValueMapName")) {
				_ruleConstraintValueMapName = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_ruleConstraintValueMapName", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
			}
			if (stream.ContainsValue("StoreName")) {
				_StoreName = stream.GetValue<System.Security.Cryptography.X509Certificates.StoreName>("StoreName");
			}
			if (stream.ContainsValue("StoreLocation")) {
				_StoreLocation = stream.GetValue<System.Security.Cryptography.X509Certificates.StoreLocation>("StoreLocation");
			}
			if (stream.ContainsValue("FindType")) {
				_FindType = stream.GetValue<System.Security.Cryptography.X509Certificates.X509FindType>("FindType");
			}
			if (stream.ContainsValue("FindValue")) {
				_FindValue = stream.GetValue<LogicBase.Core.Data.DataTypes.VariableOrValueDataType>("FindValue");
			}
			if (stream.ContainsValue("useClientCertificate")) {
				useClientCertificate = stream.GetBoolean("useClientCertificate");
			}
			if (stream.ContainsValue("_securityToken")) {
				_securityToken = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_securityToken", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
			}
		}
		// Declares the variable that Run will set, typed RuleConstraintValueMap. If Result is null
		// or "", the returned array is empty and no output is declared.
		public LogicBase.Core.Data.DataDefinition[] GetAddedData()
		{
			System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition> lstData = new System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition>();
			if ((Result != null) && (Result != "")) {
				lstData.Add(new LogicBase.Core.Data.DataDefinition(Result, typeof(RuleConstraintValueMap), false, this.CanReturnNull));
			}
			return lstData.ToArray();
		}
		// Resolves the inputs, builds the proxy, optionally attaches a certificate, calls the web
		// method, and stores or rejects the reply. Any exception is logged and rethrown.
		public override void Run(LogicBase.Core.Data.IData data)
		{
			try {
				// This null is what an ignored parameter is sent as.
				object IGNORE_PARAM_OBJECT = null;
				// The value is resolved before the usage is checked, so GetValue runs even when
				// the parameter is then ignored.
				string TMP_serviceId = ((string)(serviceId.GetValue(data)));
				if ((_usage_Input_serviceId != LogicBase.Framework.WebParamUsageType.IgnoreParam)) {
					if ((base.IsDebugEnabled == true)) {
						if ((TMP_serviceId != null)) {
							base.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "serviceId", typeof(string), TMP_serviceId));
						} else {
							base.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "serviceId", typeof(string)));
						}
					}
				} else {
					// string is a reference type, so this check never throws here. An ignored
					// parameter simply becomes null.
					if (typeof(string).IsValueType) {
						throw new System.Exception("ValueType webparam cannot be ignored");
					}
					TMP_serviceId = ((string)(IGNORE_PARAM_OBJECT));
				}
				// Handled exactly like serviceId: it is resolved first, then logged or replaced
				// with null according to its usage mode.
				string TMP_ruleConstraintValueMapName = ((string)(ruleConstraintValueMapName.GetValue(data)));
				if ((_usage_Input_ruleConstraintValueMapName != LogicBase.Framework.WebParamUsageType.IgnoreParam)) {
					if ((base.IsDebugEnabled == true)) {
						if ((TMP_ruleConstraintValueMapName != null)) {
							base.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "ruleConstraintValueMapName", typeof(string), TMP_ruleConstraintValueMapName));
						} else {
							base.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "ruleConstraintValueMapName", typeof(string)));
						}
					}
				} else {
					if (typeof(string).IsValueType) {
						throw new System.Exception("ValueType webparam cannot be ignored");
					}
					TMP_ruleConstraintValueMapName = ((string)(IGNORE_PARAM_OBJECT));
				}
				// Despite the variable's name, this string becomes the whole proxy Url.
				string TMP_relativeUrl = ((string)(Url.GetValue(data)));
				if ((base.IsDebugEnabled == true)) {
					base.LogDebug(data, ("Url = " 
									+ TMP_relativeUrl));
				}
				// The cast expects the resolved value to be a boxed int. The
				// VariableType(typeof(int)) attribute on Timeout limits what can be bound to it.
				int timeoutInMilliseconds = ((int)(Timeout.GetValue(data)));
				if ((base.IsDebugEnabled == true)) {
					base.LogDebug(data, ("Timeout = " 
									+ timeoutInMilliseconds));
				}
				LogicBase.Components.Default.Security.ProxySecurityToken TMP_token = null;
				if (_securityToken.IsFilledIn()) {
					TMP_token = ((LogicBase.Components.Default.Security.ProxySecurityToken)(_securityToken.GetValue(data)));
				}
				// The token may be null when SecurityToken was left empty. The proxy's Url and
				// Timeout are then overwritten from this component's settings.
				RulesDataService TMP_proxy = ((RulesDataService)(LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(RulesDataService), TMP_token)));
				TMP_proxy.Url = TMP_relativeUrl;
				TMP_proxy.Timeout = timeoutInMilliseconds;
				if (useClientCertificate) {
					// Opened read-only, because Run only searches the store.
					System.Security.Cryptography.X509Certificates.X509Store MyStore = new System.Security.Cryptography.X509Certificates.X509Store(StoreName, StoreLocation);
					MyStore.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
					// validOnly is true, so certificates that fail validation are left out. When
					// several match, the first one is attached.
					System.Security.Cryptography.X509Certificates.X509Certificate2Collection MyCertificate = MyStore.Certificates.Find(FindType, FindValue.GetValue(data), true);
					// An empty result stops the run with an exception, which the catch below logs
					// again.
					if (MyCertificate.Count < 1) {
						throw new System.Exception("Client Certificate is not found!");
					}
					TMP_proxy.ClientCertificates.Add(MyCertificate[0]);
				}
				// The two strings may be null, either because a parameter is ignored or because a
				// variable resolved to null.
				RuleConstraintValueMap TMP_res = TMP_proxy.GetRuleConstraintValueMapByServiceIdAndName(TMP_serviceId, TMP_ruleConstraintValueMapName);
				// With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
				if ((TMP_res != null) || CanReturnNull) {
										data[Result] = TMP_res;
				} else {
					if (CanReturnNull == false) {
						// This error is logged here, and then again by the catch block with its
						// message prefixed.
						System.Exception NullReturnException = new System.Exception("Null return is not allowed");
						if ((base.IsErrorEnabled == true)) {
							base.LogError(data, NullReturnException);
						}
						throw NullReturnException;
					}
				}
				if ((base.IsDebugEnabled == true)) {
					base.LogDebug(data, "done!");
				}
			} catch (System.Exception ex) {
				// Logs only the message. The bare throw then rethrows the same exception with its
				// stack trace kept, so callers see the original failure.
				if ((base.IsErrorEnabled == true)) {
					base.LogError(data, ("Exception at Run method with message :" 
									+ ex.Message));
				}
				throw;
			}
		}
	}
}
