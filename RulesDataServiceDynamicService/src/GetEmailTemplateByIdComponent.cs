/*
 * Configures and runs a workflow step that calls GetEmailTemplateById on a RulesDataService proxy
 * and stores the returned EmailTemplate in the workflow data under a configurable variable name.
 * Each input is held as a variable-or-value setting, and most setters call IsValid(true) so
 * RunValidation re-checks the step as it is edited. WriteToStream and ReadFromStream save and load
 * the same keys, and most reads are guarded by ContainsValue so streams lacking a key keep the
 * field defaults. GetAddedData declares the output variable to later steps. Run resolves every
 * setting against the runtime data, builds the proxy, can attach a client certificate, calls the
 * service and writes the result.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.ComponentModel;
using LogicBase.Core;
using LogicBase.Core.Components;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.EditorControl;
using LogicBase.Core.EditorControl.UITypeEditors;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Security;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.DynamicType;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Framework;
using System.Web.Services.Protocols;
using System.Web.Services;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using LogicBase.Components.Default.Security;

namespace RulesDataServiceDynamicService
{
    /// <summary>
    /// The PropertyPageJoin attributes gather the listed property categories onto named editor
    /// pages, which the category names on the properties below must match.
    /// </summary>
    [VirtuosoComponentDescriptionAttribute]
	[PropertyPageJoinAttribute("Configuration", new string[]{"relative url","headers","inputs","outputs"})]
	[PropertyPageJoinAttribute("Params Usage",new string[]{"input params","output params"})]
	[PropertyPageJoinAttribute("Security",new string[]{"Client Credentials", "Service Credentials","Request", "Response", "Fault" , "More Security"})]
	[PropertyPageJoinAttribute("Directory Service",new string[]{"Session"})]
[PropertyPageJoinAttribute("Advanced",new string[]{"Others"})]
[PropertyPageOrderAttribute(new string[]{"Configuration","Advanced", "Settings"})]
	public class GetEmailTemplateByIdComponent :  AbstractSinglePathProcessComponent, IStorable, ISinglePathDataAdded, ISinglePathComponent, IOrchestrationComponent, IValidWithNofication, IValid
{

		private bool useClientCertificate = false;
		private StoreName _StoreName = StoreName.My;
		private StoreLocation _StoreLocation = StoreLocation.CurrentUser;
		private X509FindType _FindType = X509FindType.FindBySubjectName;
		// Search value for the client certificate; Run resolves it from the data and passes it to
		// X509Certificate2Collection.Find together with FindType.
		private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(string));
private bool _canReturnNull = false;
		// Default of 30000, which Run casts to int and assigns unchanged to the proxy's Timeout.
		private VariableOrValueDataType _Timeout  = new VariableOrValueDataType(typeof(int), 30000);
		// The usage mode decides validation and Run: Input gives a warning when empty,
		// InputIsRequired gives an error, and Ignored hides the value and sends null instead.
		private WebParamUsageType _usage_Input_sessionId = WebParamUsageType.Input;
		private VariableOrValueDataType _sessionId = new VariableOrValueDataType(typeof(string) );
		private WebParamUsageType _usage_Input_emailTemplateId = WebParamUsageType.Input;
		private VariableOrValueDataType _emailTemplateId = new VariableOrValueDataType(typeof(string) );
		private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string) );
		private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
		// Name of the data variable that receives the EmailTemplate; an empty name makes
		// GetAddedData declare nothing and fails the not-empty rule on Result.
		private string _Result = "GetEmailTemplateByIdComponentResult";


		// The default service address is set only when the designer is running; ReadFromStream
		// replaces _Url in any case when a saved step is loaded.
		public GetEmailTemplateByIdComponent()
{
	if (DesignMode.IsInDesignMode)
		{
					Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
				}
}

		// Must be filled in, and whatever it resolves to in Run is cast to int, so a variable of
		// another type fails there.
		[VariableOrValueNotEmptyRuleAttribute]
		[VariableType(typeof(System.Int32), false, false)]
		[Category("Others")]
		public VariableOrValueDataType Timeout 
		{
			get { return _Timeout ; }
			// Replacing the value re-runs validation so the designer's error list stays current.
			set
			{
				_Timeout = value;
				IsValid(true);
			}
		}

		/// <summary>
		/// sessionId.
		/// </summary>
		[PropertyEditor(typeof(RadioButtonGroup))]
		[DisplayName("sessionId")]
		[Category("input params")]
		public WebParamUsageType Usage_Input_sessionId
		{
			get { return _usage_Input_sessionId; }
			set 
			{
				_usage_Input_sessionId = value; 
				IsValid(true);
			}
		}

		/// <summary>
		/// sessionId.
		/// </summary>
		[HideIfValueIs("Usage_Input_sessionId", WebParamUsageType.Ignored)]
		[VariableType(typeof(string), false, false)]
		[Category("inputs")]
		public VariableOrValueDataType sessionId 
		{
			// Hidden in the editor when Usage_Input_sessionId is Ignored, though Run still
			// resolves it before discarding it.
			get { return _sessionId;  }
			set 
			{ 
				_sessionId = value; 
				IsValid(true);
			}
		}

		/// <summary>
		/// emailTemplateId.
		/// </summary>
		[PropertyEditor(typeof(RadioButtonGroup))]
		[DisplayName("emailTemplateId")]
		[Category("input params")]
		public WebParamUsageType Usage_Input_emailTemplateId
		{
			get { return _usage_Input_emailTemplateId; }
			set 
			{
				_usage_Input_emailTemplateId = value; 
				IsValid(true);
			}
		}

		/// <summary>
		/// emailTemplateId.
		/// </summary>
		[HideIfValueIs("Usage_Input_emailTemplateId", WebParamUsageType.Ignored)]
		[VariableType(typeof(string), false, false)]
		[Category("inputs")]
		public VariableOrValueDataType emailTemplateId 
		{
			get { return _emailTemplateId;  }
			set 
			{ 
				_emailTemplateId = value; 
				IsValid(true);
			}
		}

		// Required; Run assigns the resolved string directly as the proxy's Url.
		[VariableOrValueNotEmptyRuleAttribute]
		[VariableType(typeof(System.String), false, false)]
		[Category("relative url")]
		public VariableOrValueDataType Url
		{
			get { return _Url ; }
			set
			{
				_Url = value;
				IsValid(true);
			}
		}

		// Optional; Run resolves it only when filled in and otherwise asks ProxyFactory for a
		// proxy with a null token.
		[VariableType(typeof(ProxySecurityToken))]
		[Category("Security")]
		public VariableOrValueDataType SecurityToken
		{
			get { return _securityToken ; }
			set
			{
				_securityToken = value;
				IsValid(true);
			}
		}
		// Turning this on shows the four certificate settings below and makes RunValidation
		// require FindValue.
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
		[PropertyIndex(1)]
		[HideIfValueIs("UseClientCertificate", false)]
		public StoreName StoreName
		{
			get { return _StoreName; }
			// Unlike most setters, the StoreName, StoreLocation and FindType setters do not
			// trigger validation.
			set { _StoreName = value; }
		}
		[Category("Client Certificate")]
		[PropertyIndex(2)]
		[HideIfValueIs("UseClientCertificate", false)]
		public StoreLocation StoreLocation
		{
			get { return _StoreLocation; }
			set { _StoreLocation = value; }
		}
		[Category("Client Certificate")]
		[PropertyIndex(3)]
		[HideIfValueIs("UseClientCertificate", false)]
		public X509FindType FindType
		{
			get { return _FindType; }
			set { _FindType = value; }
		}
				
		[PropertyIndex(4)]
		[VariableType(typeof(String))]
		[HideIfValueIs("UseClientCertificate", false)]
		[Category("Client Certificate")]
		public VariableOrValueDataType FindValue
		{
			get { return _FindValue; }
			set { _FindValue = value; 	IsValid(true); }
		}

        // Also passed as the nullable flag of the DataDefinition built in GetAddedData, so later
        // steps see whether the variable may hold null.
        [PropertyIndex(0)]
		[Category("outputs")]
        public bool CanReturnNull
        {
            get { return _canReturnNull;; }
            set { _canReturnNull = value;
		IsValid(true);
		}
        }

		/// <summary>
		/// GetEmailTemplateByIdResult.
		/// </summary>
		/// <remarks>
		/// EmailTemplate GetEmailTemplateById(string sessionId, string emailTemplateId)</remarks>
		[VariableType(typeof(EmailTemplate), false, true)]
		[Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
		[StringNotEmptyRuleAttribute]
		[Category("outputs")]
		public string Result
		{
			get { return _Result ; }
			set
			{
				_Result = value;
				IsValid(true);
			}
		}



		// Collects reasons in order: the certificate check first, then sessionId, then
		// emailTemplateId. For example, with UseClientCertificate on, FindValue empty, sessionId
		// empty under Input and emailTemplateId empty under InputIsRequired, it returns a
		// MissingData reason, a Warning and a reason with the default break level; any input set
		// to Ignored adds nothing.
		protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList al = new InvalidReasonsList();
				if (useClientCertificate) 
			{ 
				// The null test on FindValue comes first so IsFilledIn is never called on a null
				// value.
				if(FindValue==null || !_FindValue.IsFilledIn())
					al.Add(new InvalidReason(this, "Client Certificate not set",BreakLevel.MissingData, "FindValue"));
			}
   
						if(!_sessionId.IsFilledIn())
			{
				if(_usage_Input_sessionId == WebParamUsageType.InputIsRequired)
					al.Add(new InvalidReason(this, "'sessionId' must be filled in", "sessionId"));
				else if(_usage_Input_sessionId == WebParamUsageType.Input)
					al.Add(new InvalidReason(this, "'sessionId' is empty", BreakLevel.Warning, "sessionId"));
			}
						if(!_emailTemplateId.IsFilledIn())
			{
				if(_usage_Input_emailTemplateId == WebParamUsageType.InputIsRequired)
					al.Add(new InvalidReason(this, "'emailTemplateId' must be filled in", "emailTemplateId"));
				else if(_usage_Input_emailTemplateId == WebParamUsageType.Input)
					al.Add(new InvalidReason(this, "'emailTemplateId' is empty", BreakLevel.Warning, "emailTemplateId"));
			}


			return al.GetInvalidReasons();
		}

		// Base state is written first; every key here must match the key ReadFromStream asks for,
		// and the certificate keys are written without the underscore prefix.
		public override void WriteToStream(ObjectWriteStream stream)
		{
			base.WriteToStream(stream);

			stream.AddValue("_Url", _Url);
			stream.AddValue("_Timeout", _Timeout );
			stream.AddValue("_canReturnNull", _canReturnNull );
			stream.AddValue("_Result", _Result);
			stream.AddValue("_usage_Input_sessionId", _usage_Input_sessionId );
			stream.AddValue("_sessionId", _sessionId);
			stream.AddValue("_usage_Input_emailTemplateId", _usage_Input_emailTemplateId );
			stream.AddValue("_emailTemplateId", _emailTemplateId);
			stream.AddValue("StoreName", _StoreName);
			stream.AddValue("StoreLocation", _StoreLocation);
			stream.AddValue("FindType", _FindType);
			stream.AddValue("FindValue", _FindValue);
			stream.AddValue("useClientCertificate", useClientCertificate);

			stream.AddValue("_securityToken",_securityToken);	
		}
		// _Url, _Timeout and _Result are read without a ContainsValue check, while every later key
		// is optional and leaves the constructor's default when absent.
		public override void ReadFromStream(ObjectReadStream stream)
		{
			base.ReadFromStream(stream);

			_Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
			_Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
			if (stream.ContainsValue("_canReturnNull")) _canReturnNull = stream.GetBoolean("_canReturnNull");
			_Result = (string)stream.GetValue("_Result", typeof(string));
			if (stream.ContainsValue("_usage_Input_sessionId")) _usage_Input_sessionId = (WebParamUsageType)stream.GetValue("_usage_Input_sessionId", typeof(WebParamUsageType));
			if (stream.ContainsValue("_sessionId")) _sessionId = (VariableOrValueDataType)stream.GetValue("_sessionId", typeof(VariableOrValueDataType));
			if (stream.ContainsValue("_usage_Input_emailTemplateId")) _usage_Input_emailTemplateId = (WebParamUsageType)stream.GetValue("_usage_Input_emailTemplateId", typeof(WebParamUsageType));
			if (stream.ContainsValue("_emailTemplateId")) _emailTemplateId = (VariableOrValueDataType)stream.GetValue("_emailTemplateId", typeof(VariableOrValueDataType));
			if (stream.ContainsValue("StoreName"))_StoreName = stream.GetValue<StoreName>("StoreName");
			if (stream.ContainsValue("StoreLocation"))_StoreLocation = stream.GetValue<StoreLocation>("StoreLocation");
			if (stream.ContainsValue("FindType"))_FindType = stream.GetValue<X509FindType>("FindType");
			if (stream.ContainsValue("FindValue"))_FindValue = stream.GetValue<VariableOrValueDataType>("FindValue");
			if (stream.ContainsValue("useClientCertificate")) useClientCertificate = stream.GetBoolean("useClientCertificate");
			if (stream.ContainsValue("_securityToken")) _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
		}

        // Returns a single definition of type EmailTemplate named after Result, or an empty array
        // when Result is null or empty.
        public DataDefinition[] GetAddedData()
		{
			List<DataDefinition> list = new List<DataDefinition>();
			if (Result != null && Result != "")
				list.Add(new DataDefinition(Result, typeof(EmailTemplate), false, CanReturnNull));
			return list.ToArray();
		}

			// Resolves inputs, then URL, timeout and token, builds and configures the proxy,
			// optionally adds the certificate, and only then makes the call; any exception is
			// logged and rethrown.
			public override void Run(IData data)
			{

				try
				{


					// Stays null and serves as the value sent for a parameter whose usage is
					// Ignored.
					object objData = null;
					// The value is resolved even when the parameter is Ignored; the else branch
					// below then overwrites it.
					string tempsessionId = (string)sessionId.GetValue(data);
					if (_usage_Input_sessionId != WebParamUsageType.Ignored)
					{
						if (IsDebugEnabled) 
						{
						if (tempsessionId != null)
							LogDebug(data, string.Format("Param {0} of type = {1} and value is set", "sessionId", typeof(string)));
						else
							LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "sessionId", typeof(string)));
						}
					}
					else
					{
					    // string is a reference type, so this check does not throw and the
					    // parameter becomes null.
					    if (typeof(string).IsValueType) 
						    throw new Exception("ValueType webparam cannot be ignored");
						    tempsessionId = (string)objData;
					}
							
					string tempemailTemplateId = (string)emailTemplateId.GetValue(data);
					if (_usage_Input_emailTemplateId != WebParamUsageType.Ignored)
					{
						if (IsDebugEnabled) 
						{
						if (tempemailTemplateId != null)
							LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "emailTemplateId", typeof(string), tempemailTemplateId));
						else
							LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "emailTemplateId", typeof(string)));
						}
					}
					else
					{
					    // As for sessionId, the check does not throw for string and the id sent is
					    // null.
					    if (typeof(string).IsValueType) 
						    throw new Exception("ValueType webparam cannot be ignored");
						    tempemailTemplateId = (string)objData;
					}
				string tempUrl = (string)Url.GetValue(data);
					    if (IsDebugEnabled) LogDebug(data, "Url = " + tempUrl);
				// A resolved value that is not a boxed int throws InvalidCastException here, which
				// the catch block logs and rethrows.
				int tempTimeout = (int)Timeout.GetValue(data);
					    if (IsDebugEnabled) LogDebug(data, "Timeout = " + tempTimeout);
					ProxySecurityToken tempToken = null;
				    if (_securityToken.IsFilledIn())
				    {
					    tempToken = (ProxySecurityToken)_securityToken.GetValue(data);
				    }
				    
					// The factory receives the token, null when SecurityToken is not filled in,
					// and its result is cast to RulesDataService.
					RulesDataService proxyClass = (RulesDataService)ProxyFactory.GetProxy(typeof(RulesDataService), tempToken);
					proxyClass.Url = tempUrl;
					proxyClass.Timeout = tempTimeout;
					
					
					if (useClientCertificate) 
				    {
					    // The store is opened read-only, and Find is called with validOnly set to
					    // true, so only certificates that pass validation count.
					    X509Store store = new X509Store(StoreName, StoreLocation);
					    store.Open(OpenFlags.ReadOnly);
					    X509Certificate2Collection col = store.Certificates.Find(FindType, FindValue.GetValue(data), true);
					    // With no match the run fails; with several, the first in the collection
					    // is attached.
					    if (col.Count<1) throw new Exception("Client Certificate is not found!");
					    proxyClass.ClientCertificates.Add(col[0]);
				    }
				
				    // Blocks until the service replies or the configured timeout elapses.
				    EmailTemplate returnValue = proxyClass.GetEmailTemplateById(tempsessionId, tempemailTemplateId);
					// With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
					if (returnValue!=null || CanReturnNull) 
					    data[Result] = returnValue;
				    else if (!CanReturnNull) 
				    {
					    // The exception is logged here in full, and the catch block then logs its
					    // message once more before rethrowing.
					    Exception exc = new Exception("Null return is not allowed");
					    if (IsErrorEnabled) LogError(data, exc);
					    throw exc;
				    }
					if (IsDebugEnabled) LogDebug(data, "done!");
				}
				
				catch (Exception ex)
				{
					// A bare throw passes the original exception and stack trace on to the caller
					// after logging.
					if (IsErrorEnabled) LogError(data, "Exception at Run method with message :" + ex.Message);
					throw;
				}
			}

}

}
