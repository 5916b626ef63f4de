/*
 * Calls the AddEmailTemplate operation of a RulesDataService web proxy with a session id and an
 * email template, then stores the returned string in the process data under a name the designer
 * sets. Each input is a variable-or-value property paired with a usage setting. That setting
 * decides whether the input is read, sent as null, or only flagged when empty. RunValidation
 * checks these settings, and WriteToStream and ReadFromStream persist them under matching keys.
 * GetAddedData declares the output entry. Run resolves every property against the current IData,
 * builds the proxy with an optional security token and client certificate, and makes the call.
 */
namespace RulesDataServiceDynamicService{
using System;
using System.Xml.Serialization;
using System.Web.Services;
using System.ComponentModel;
using System.Reflection.Emit;
using LogicBase.Core;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.DynamicType;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Framework;
using LogicBase.Core.Commands;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Security;
using LogicBase.Components.Default.Security;
using System.Security.Cryptography.X509Certificates;

    [VirtuosoComponentDescription()]
	[PropertyPageJoinAttribute("Directory Service", new string[] { "Session" })] 
	[PropertyPageOrderAttribute(new string[] {"Configuration", "Advanced","Settings"})] 
	[PropertyPageJoin("Configuration",new string[]{"relative url","headers","inputs","outputs"})]
	[PropertyPageJoin("Advanced",new string[]{"Others"})]
	[PropertyPageJoin("Security",new string[]{"Client Credentials","Service Credentials","Request","Response","Fault","More Security"})]
	[PropertyPageJoin("Params Usage",new string[]{"input params","output params"})]
	public class AddEmailTemplateComponent:AbstractSinglePathProcessComponent,IStorable,ISinglePathDataAdded{
	// When true, Run attaches a certificate found through StoreName, StoreLocation, FindType and
	// FindValue, and RunValidation requires FindValue to be filled in.
	private bool useClientCertificate;
	private bool _canReturnNull;
	// The 30000 default is copied into the proxy's Timeout on every Run. Both usage fields default
	// to UseEmptieOrZero, so an empty input yields only a validation warning.
	private VariableOrValueDataType _Timeout  = new VariableOrValueDataType(typeof(int),30000);private WebParamUsageType _usage_Input_sessionId = WebParamUsageType.UseEmptieOrZero;
private VariableOrValueDataType _sessionId = new VariableOrValueDataType(typeof(String));private WebParamUsageType _usage_Input_emailTemplate = WebParamUsageType.UseEmptieOrZero;
private VariableOrValueDataType _emailTemplate = new VariableOrValueDataType(typeof(EmailTemplate));private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
private VariableOrValueDataType _securityToken=new VariableOrValueDataType(typeof(ProxySecurityToken));
private StoreName _StoreName=StoreName.My;
private StoreLocation _StoreLocation=StoreLocation.CurrentUser;
private X509FindType _FindType=X509FindType.FindBySubjectName;
private VariableOrValueDataType _FindValue=new VariableOrValueDataType(typeof(string));
// This holds the name of the data entry that receives the call's return value, not the value
// itself. GetAddedData and Run both key on it.
private string _Result="AddEmailTemplateComponentResult";
	// The Url default is seeded only in design mode. Outside the designer, Url stays empty until
	// it is set or loaded by ReadFromStream.
	public AddEmailTemplateComponent() : base(){if(DesignMode.IsInDesignMode){Url.DefaultValue=@"http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";}}
		// Like most setters here, this one calls IsValid(true) after storing the value. The
		// StoreName, StoreLocation and FindType setters do not.
		[VariableOrValueNotEmptyRule]
		[VariableType(typeof(System.Int32), false, false)]
		[Category("Others")]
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
// Shown as radio buttons. Choosing UseNull hides sessionId in the property sheet and makes Run
// send null. The other choices change how RunValidation reacts when sessionId is empty.
[System.ComponentModel.Category("input params")]
[System.ComponentModel.DisplayName("sessionId")]
[PropertyEditor(typeof(RadioButtonGroup))]
public  WebParamUsageType Usage_Input_sessionId{
	get{
		return _usage_Input_sessionId;
	}
	set{
		_usage_Input_sessionId = value;
		IsValid(true);
	}
}

// Run reads this value even when the usage is UseNull, but then discards it in favour of null.
[LogicBase.Core.VariableType(typeof(string), false, false)]
[HideIfValueIs("Usage_Input_sessionId",WebParamUsageType.UseNull)]
[System.ComponentModel.Category("inputs")]
public  VariableOrValueDataType sessionId{
	get{
		return _sessionId;
	}
	set{
		_sessionId = value;
		IsValid(true);
	}
}
// Plays the same role for emailTemplate that Usage_Input_sessionId plays for sessionId.
[System.ComponentModel.Category("input params")]
[System.ComponentModel.DisplayName("emailTemplate")]
[PropertyEditor(typeof(RadioButtonGroup))]
public  WebParamUsageType Usage_Input_emailTemplate{
	get{
		return _usage_Input_emailTemplate;
	}
	set{
		_usage_Input_emailTemplate = value;
		IsValid(true);
	}
}

[LogicBase.Core.VariableType(typeof(EmailTemplate), false, false)]
[HideIfValueIs("Usage_Input_emailTemplate",WebParamUsageType.UseNull)]
[System.ComponentModel.Category("inputs")]
public  VariableOrValueDataType emailTemplate{
	get{
		return _emailTemplate;
	}
	set{
		_emailTemplate = value;
		IsValid(true);
	}
}
		// Resolved on every Run and assigned to the proxy, so a variable here can point each call
		// at a different service address.
		[VariableOrValueNotEmptyRule]
		[VariableType(typeof(string), false, false)]
		[Category("relative url")]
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
		
		// Optional. Run resolves it only when filled in. Otherwise the proxy factory receives a
		// null token.
		[VariableType(typeof(ProxySecurityToken))]
		[Category("Security")]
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

		// The four certificate properties below are hidden while this is false.
		[Category("Client Certificate")]
		[PropertyIndex(0)]
		public bool UseClientCertificate
		{
			get
			{
				return useClientCertificate;
			}
			set
			{
				useClientCertificate = value;
				IsValid(true);
			}
		}

		[Category("Client Certificate")]
		[HideIfValueIs("UseClientCertificate", false)]
		[PropertyIndex(1)]
		public StoreName StoreName
		{
			get
			{
				return _StoreName;
			}
			set
			{
				_StoreName = value;
			}
		}

		[Category("Client Certificate")]
		[HideIfValueIs("UseClientCertificate", false)]
		[PropertyIndex(2)]
		public StoreLocation StoreLocation
		{
			get
			{
				return _StoreLocation;
			}
			set
			{
				_StoreLocation = value;
			}
		}

		[Category("Client Certificate")]
		[HideIfValueIs("UseClientCertificate", false)]
		[PropertyIndex(3)]
		public X509FindType FindType
		{
			get
			{
				return _FindType;
			}
			set
			{
				_FindType = value;
			}
		}

		// Run passes the resolved value to X509Certificate2Collection.Find with validOnly set to
		// true. Certificates that fail chain validation are therefore never matched.
		[Category("Client Certificate")]
		[HideIfValueIs("UseClientCertificate", false)]
		[VariableType(typeof(String))]
		[PropertyIndex(4)]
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
        // This flag is copied into the output DataDefinition. In Run, it also decides whether a
        // null return is stored or raised as an error.
        [Category("outputs")]
		[PropertyIndex(0)]
		public bool CanReturnNull{
			get{
				return _canReturnNull;
			}
			set{
				_canReturnNull = value;
				IsValid(true);
			}
		}

		
				// The name must be non-empty for validation. GetAddedData also skips declaring an
				// output when it is empty.
				[StringNotEmptyRule]
				[VariableType(typeof(string), false, true)]
				[System.ComponentModel.Editor(
					typeof(VariableTypeEditor), 
					typeof(System.Drawing.Design.UITypeEditor))]
				[Category("outputs")]
        public string Result{
						get{
							return _Result;
						}
						set{
							_Result = value;
							IsValid(true);
						}
					}
	
	// For each input that is not filled in, the usage setting picks the outcome.
	// EnterVariableOrValue adds a reason with no explicit break level, UseEmptieOrZero adds a
	// Warning, and UseNull adds nothing. For example, an empty sessionId with UseNull passes
	// silently. A client certificate with no FindValue is reported at ProcessNextPath.
	protected override InvalidReason[] RunValidation(){
	InvalidReasonsList result=new InvalidReasonsList();	if(useClientCertificate&&!(FindValue!=null&&FindValue.IsFilledIn())){		result.Add(new InvalidReason(this,"Client Certificate not set", BreakLevel.ProcessNextPath, new string[] { "FindValue" }));	}
if (!_sessionId.IsFilledIn()){	if (_usage_Input_sessionId == WebParamUsageType.EnterVariableOrValue){			result.Add( new InvalidReason(this, "'sessionId' must be filled in", new string[] { "sessionId" }));	} else	if (_usage_Input_sessionId == WebParamUsageType.UseEmptieOrZero){			result.Add( new InvalidReason(this, "'sessionId' is empty", BreakLevel.Warning, new string[] { "sessionId" }));	}}
if (!_emailTemplate.IsFilledIn()){	if (_usage_Input_emailTemplate == WebParamUsageType.EnterVariableOrValue){			result.Add( new InvalidReason(this, "'emailTemplate' must be filled in", new string[] { "emailTemplate" }));	} else	if (_usage_Input_emailTemplate == WebParamUsageType.UseEmptieOrZero){			result.Add( new InvalidReason(this, "'emailTemplate' is empty", BreakLevel.Warning, new string[] { "emailTemplate" }));	}}
	return result.GetInvalidReasons();
	}
			// Every key written here must match one read in ReadFromStream. The certificate
			// settings are stored under their property names rather than their field names.
			public override void WriteToStream(ObjectWriteStream stream)
			{
				base.WriteToStream (stream);

				stream.AddValue("_Url", _Url);
				stream.AddValue("_Timeout", _Timeout);
		stream.AddValue("_canReturnNull",_canReturnNull);
				stream.AddValue("_Result", _Result);
			stream.AddValue("_usage_Input_sessionId", _usage_Input_sessionId);
	stream.AddValue("_sessionId", _sessionId);
			stream.AddValue("_usage_Input_emailTemplate", _usage_Input_emailTemplate);
	stream.AddValue("_emailTemplate", _emailTemplate);
			stream.AddValue("StoreName", _StoreName);
			stream.AddValue("StoreLocation", _StoreLocation);
			stream.AddValue("FindType", _FindType);
			stream.AddValue("FindValue", _FindValue);
			stream.AddValue("useClientCertificate", useClientCertificate);
			stream.AddValue("_securityToken",_securityToken);
			}

			// _Url, _Timeout and _Result are read unconditionally. Every other key is read only
			// when present, so a stream lacking one keeps the field's initializer value, for
			// example StoreName.My or UseEmptieOrZero.
			public override void ReadFromStream(ObjectReadStream stream)
			{
				base.ReadFromStream (stream);
				_Url = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Url",typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
			_Timeout = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType) stream.GetValue("_Timeout",typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
			if(stream.ContainsValue("_canReturnNull")){_canReturnNull=stream.GetBoolean("_canReturnNull");
			}
				_Result = (String)stream.GetValue("_Result", typeof(String));
					if (stream.ContainsValue("_usage_Input_sessionId")) {	_usage_Input_sessionId = (WebParamUsageType)stream.GetValue("_usage_Input_sessionId", typeof(WebParamUsageType));}
	if(stream.ContainsValue("_sessionId")){	_sessionId = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_sessionId", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));}
		if (stream.ContainsValue("_usage_Input_emailTemplate")) {	_usage_Input_emailTemplate = (WebParamUsageType)stream.GetValue("_usage_Input_emailTemplate", typeof(WebParamUsageType));}
	if(stream.ContainsValue("_emailTemplate")){	_emailTemplate = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_emailTemplate", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));}
			
		if(stream.ContainsValue("StoreName")){	_StoreName = stream.GetValue<StoreName>("StoreName");}
	if(stream.ContainsValue("StoreLocation")){	_StoreLocation = stream.GetValue<StoreLocation>("StoreLocation");}
	if(stream.ContainsValue("FindType")){	_FindType = stream.GetValue<X509FindType>("FindType");}
	if(stream.ContainsValue("FindValue")){	_FindValue = stream.GetValue<VariableOrValueDataType>("FindValue");}
		if(stream.ContainsValue("useClientCertificate")){useClientCertificate=stream.GetBoolean("useClientCertificate");}
		if(stream.ContainsValue("_securityToken")){_securityToken=(LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_securityToken",typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));}
			}
			// Returns at most one definition: a string entry named by Result, marked nullable
			// according to CanReturnNull. Returns an empty array when Result is null or "".
			public DataDefinition[] GetAddedData()
			{
				System.Collections.Generic.List<DataDefinition> list=new System.Collections.Generic.List<DataDefinition>();
			    if (Result != null && Result != "") 
				{
					list.Add(new DataDefinition(Result, typeof (string), false, CanReturnNull));
				}
				return list.ToArray();
			}

			// Resolves the inputs, Url and Timeout in that order before any proxy is created. A
			// failing resolution therefore aborts before any network work.
			public override void Run(IData data)
			{
				try
				{
				// This stays null and is the value substituted for any parameter whose usage is
				// UseNull.
				object input=null;
				// String is a reference type, so the value-type check never throws here, and
				// UseNull simply replaces the resolved value with null. Debug logging of the value
				// happens only for the other usage choices.
				string sessionId_Temp=(String)sessionId.GetValue(data); if(_usage_Input_sessionId!=WebParamUsageType.UseNull){if(IsDebugEnabled){if(sessionId_Temp!=null){LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "sessionId", typeof(String), (String)sessionId_Temp));}else{LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "sessionId", typeof(String)));}}}else{if(typeof(String).IsValueType){throw new Exception("ValueType webparam cannot be ignored");}sessionId_Temp=(String)input;}
 // The same pattern applies to emailTemplate. If EmailTemplate were a value type, choosing UseNull
 // would throw here instead of passing null.
 EmailTemplate emailTemplate_Temp=(EmailTemplate)emailTemplate.GetValue(data); if(_usage_Input_emailTemplate!=WebParamUsageType.UseNull){if(IsDebugEnabled){if(emailTemplate_Temp!=null){LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "emailTemplate", typeof(EmailTemplate), (EmailTemplate)emailTemplate_Temp));}else{LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "emailTemplate", typeof(EmailTemplate)));}}}else{if(typeof(EmailTemplate).IsValueType){throw new Exception("ValueType webparam cannot be ignored");}emailTemplate_Temp=(EmailTemplate)input;}

				string url=(System.String)Url.GetValue(data);
				if(IsDebugEnabled){
					LogDebug(data, "Url = " + url);
				}
				// The cast requires the resolved value to be a boxed Int32. Any other type throws
				// and is logged by the catch block below.
				int timeout=(System.Int32)Timeout.GetValue(data);
				if(IsDebugEnabled){
					LogDebug(data, "Timeout = " + timeout);
				}
				
ProxySecurityToken pst=null;
if (_securityToken.IsFilledIn())
{
pst=(ProxySecurityToken) _securityToken.GetValue(data);
}
// The proxy comes from ProxyFactory with the optional token. Url and Timeout are set on it
// afterwards, so they override whatever the factory configured.
RulesDataService rulesDataService=(RulesDataService)ProxyFactory.GetProxy(typeof(RulesDataService), pst);
				rulesDataService.Url=url;
				rulesDataService.Timeout=timeout;
if (useClientCertificate)
{
// The store is opened read-only. Only the first matching certificate is attached, and zero matches
// throw before the web call is made.
X509Store store = new X509Store(StoreName, StoreLocation);
store.Open(OpenFlags.ReadOnly);
X509Certificate2Collection certificates = store.Certificates.Find(FindType, FindValue.GetValue(data), true);
if (certificates.Count < 1)
{ throw new Exception("Client Certificate is not found!");}
rulesDataService.ClientCertificates.Add(certificates[0]);
}
				// The session id and template are passed in this order; a null result is stored
				// only when CanReturnNull is set, and rejected otherwise.
				String result = (String)(rulesDataService.AddEmailTemplate(sessionId_Temp, emailTemplate_Temp));
						// A non-null result is always stored. A null result is stored only when
						// CanReturnNull is true. Otherwise the else branch raises.
						if (result != null  || CanReturnNull) 
						{ data[Result]=result;
					}	else if (!CanReturnNull)
					{
						// This exception is logged once here with the exception object, and again
						// by the catch block below with its message, before being rethrown.
						Exception exception = new Exception("Null return is not allowed");
						if (IsErrorEnabled) 
						{
							LogError(data, exception);
						}
						throw exception;
					}
			if(IsDebugEnabled){
				LogDebug(data,"done!");
			}
			} catch (Exception e) {
				// Logs only the message. The bare throw then rethrows the original exception with
				// its stack trace intact.
				if(IsErrorEnabled){
				LogError(data,"Exception at Run method with message :"+ e.Message);
				}
				throw;
			} 
			}
	}
}
