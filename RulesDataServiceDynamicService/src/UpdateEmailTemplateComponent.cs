/*
 * Calls UpdateEmailTemplate on a RulesDataService web-service proxy as one workflow step. The
 * designer edits the properties, and most of their setters call IsValid(true). RunValidation
 * reports missing inputs or a missing certificate search value. WriteToStream and ReadFromStream
 * save and load the settings under fixed string keys. Run takes values from the process data,
 * builds the proxy with an optional security token and client certificate, makes the call, and
 * logs then rethrows any exception.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Data;
using Microsoft.Win32;

using System.Web.Services;
using System.Web.Services.Protocols;

using LogicBase.Core;
using LogicBase.Framework;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Core.Utilities.DynamicType;
using LogicBase.Core.Security;

using LogicBase.Components.Default.Security;

using System.Security.Cryptography.X509Certificates;

namespace RulesDataServiceDynamicService
{
	[PropertyPageJoin("Params Usage", "input params", "output params")]
	[VirtuosoComponentDescription]
	[PropertyPageJoin("Security", "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security")]
	[PropertyPageJoin("Configuration", "relative url", "headers", "inputs", "outputs")]
	[PropertyPageJoin("Advanced", "Others")]
	[PropertyPageJoin("Directory Service", "Session")]
	[PropertyPageOrder("Configuration", "Advanced", "Settings")]
	public class UpdateEmailTemplateComponent : LogicBase.Core.AbstractSinglePathProcessComponent, IStorable
	{
		private bool useClientCertificate;
		
		/// <summary>
		/// Defaults to 30000. Run passes this value unchanged to the proxy's Timeout.
		/// </summary>
		private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(System.Int32), 30000);
		
		/// <summary>
		/// Optional means an empty sessionId only gives a Continue-level validation message.
		/// UseFixedValue makes Run ignore the bound value and send null.
		/// </summary>
		private WebParamUsageType _usage_Input_sessionId = WebParamUsageType.Optional;
		private VariableOrValueDataType _sessionId = new VariableOrValueDataType(typeof(System.String));

		/// <summary>
		/// Follows the same rules as _usage_Input_sessionId, but for the emailTemplate parameter.
		/// </summary>
		private WebParamUsageType _usage_Input_emailTemplate = WebParamUsageType.Optional;
		private VariableOrValueDataType _emailTemplate = new VariableOrValueDataType(typeof(RulesDataServiceDynamicService.EmailTemplate));

		private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(System.String));

		/// <summary>
		/// Only used when filled in; otherwise Run passes a null token to ProxyFactory.GetProxy.
		/// </summary>
		private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
		private StoreName _StoreName = StoreName.My;
		private StoreLocation _StoreLocation = StoreLocation.CurrentUser;
		private X509FindType _FindType = X509FindType.FindBySubjectName;
		private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(System.String));

		 public UpdateEmailTemplateComponent() 
		 {
				// The localhost default URL is only set inside the designer. At run time Url has
				// no default, and VariableOrValueNotEmptyRule requires the user to fill it in.
				if(DesignMode.IsInDesignMode)
				{
				 	Url.DefaultValue = @"http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
				} 
		 }
		[VariableType(typeof(Int32), false, false)]
		[Category("Others")]
		[VariableOrValueNotEmptyRule]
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
		[Category("input params")]
		[DisplayName("sessionId")]
		public WebParamUsageType Usage_Input_sessionId
		{
			get
			{
				return _usage_Input_sessionId;
			}
			set
			{
				_usage_Input_sessionId = value;
				IsValid(true);
			}
		}
		
		[VariableType(typeof(System.String), false, false)]
		[Category("inputs")]
		[HideIfValueIs("Usage_Input_sessionId", WebParamUsageType.UseFixedValue)]
		public VariableOrValueDataType sessionId
		{
			get
			{
				return _sessionId;
			}
			set
			{
				_sessionId = value;
				IsValid(true);
			}
		}
		
		[PropertyEditor(typeof(RadioButtonGroup))]
		[Category("input params")]
		[DisplayName("emailTemplate")]
		public WebParamUsageType Usage_Input_emailTemplate
		{
			get
			{
				return _usage_Input_emailTemplate;
			}
			set
			{
				_usage_Input_emailTemplate = value;
				IsValid(true);
			}
		}
		
		[VariableType(typeof(RulesDataServiceDynamicService.EmailTemplate), false, false)]
		[Category("inputs")]
		[HideIfValueIs("Usage_Input_emailTemplate", WebParamUsageType.UseFixedValue)]
		public VariableOrValueDataType emailTemplate
		{
			get
			{
				return _emailTemplate;
			}
			set
			{
				_emailTemplate = value;
				IsValid(true);
			}
		}
		
		[VariableType(typeof(System.String), false, false)]
		[Category("relative url")]
		[VariableOrValueNotEmptyRule]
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
		
		

		[Category("Security")]
		[VariableType(typeof(ProxySecurityToken))]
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

		/// <summary>
		/// When true, RunValidation requires FindValue and Run attaches a certificate from the
		/// configured store. The four certificate properties below are hidden while this is false.
		/// </summary>
		[Category("Client Certificate"), PropertyIndex(0)]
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

		[PropertyIndex(1)]
		[Category("Client Certificate")]
		[HideIfValueIs("UseClientCertificate", false)]
		public StoreName StoreName
		{
			get 
			{ 
				return _StoreName; 
			}
			set 
			{ 
				// Unlike most setters, this one does not call IsValid. RunValidation never checks
				// StoreName, StoreLocation or FindType.
				_StoreName = value; 
			}
		}
		
		[PropertyIndex(2)]
		[Category("Client Certificate")]
		[HideIfValueIs("UseClientCertificate", false)]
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

		[PropertyIndex(3)]
		[Category("Client Certificate")]
		[HideIfValueIs("UseClientCertificate", false)]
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
		
		[VariableType(typeof(string))]
		[PropertyIndex(4)]
		[HideIfValueIs("UseClientCertificate", false)]
		[Category("Client Certificate")]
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

		/// <summary>
		/// Builds its list from three independent checks. A missing certificate search value is an
		/// Abort-level reason. A Required parameter left empty adds a reason with no explicit break
		/// level. An Optional one left empty adds a Continue-level reason. UseFixedValue adds
		/// nothing, because Run never reads that value.
		/// </summary>
		protected override  InvalidReason[] RunValidation()
		{
			InvalidReasonsList list = new InvalidReasonsList();

			if (useClientCertificate)
			{ 
				// This is checked only when useClientCertificate is set. A null FindValue counts
				// the same as an empty one.
				if (_FindValue == null || !_FindValue.IsFilledIn())
				{
					list.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.Abort, "FindValue"));
				}
			}

			if (!_sessionId.IsFilledIn())
			{
				if (_usage_Input_sessionId == WebParamUsageType.Required)
				{
					list.Add(new InvalidReason(this, "'sessionId' must be filled in", "sessionId"));
				}
				else if (_usage_Input_sessionId == WebParamUsageType.Optional)
				{
					list.Add(new InvalidReason(this, "'sessionId' is empty", BreakLevel.Continue, "sessionId"));
				}
			}
			
			if (!_emailTemplate.IsFilledIn())
			{
				if (_usage_Input_emailTemplate == WebParamUsageType.Required)
				{
					list.Add(new InvalidReason(this, "'emailTemplate' must be filled in", "emailTemplate"));
				}
				else if (_usage_Input_emailTemplate == WebParamUsageType.Optional)
				{
					list.Add(new InvalidReason(this, "'emailTemplate' is empty", BreakLevel.Continue, "emailTemplate"));
				}
			}
			
			
			
			return list.GetInvalidReasons();
		}
		/// <summary>
		/// The base state is written first, then each field under a string key. ReadFromStream must
		/// look up exactly the same key strings, so renaming a key on one side breaks loading of
		/// saved values.
		/// </summary>
		public override void WriteToStream(ObjectWriteStream stream)
		{
			base.WriteToStream (stream);
			stream.AddValue("_Url", _Url);
			stream.AddValue("_Timeout", _Timeout);
			
			stream.AddValue("_usage_Input_sessionId", _usage_Input_sessionId);
			stream.AddValue("_sessionId", _sessionId);
			
			stream.AddValue("_usage_Input_emailTemplate", _usage_Input_emailTemplate);
			stream.AddValue("_emailTemplate", _emailTemplate);
			
			stream.AddValue("StoreName", _StoreName);
			stream.AddValue("StoreLocation", _StoreLocation);
			stream.AddValue("FindType", _FindType);
			stream.AddValue("FindValue", _FindValue);

			stream.AddValue("useClientCertificate", useClientCertificate);

			stream.AddValue("_securityToken", _securityToken);
			
			
			
		}
		public override void ReadFromStream(ObjectReadStream stream)
		{
			base.ReadFromStream (stream);
			// _Url and _Timeout are read without a ContainsValue guard, so the stream must hold
			// both keys. Every later field is guarded: if its key is absent, the field keeps its
			// initializer value, such as Optional usage, StoreName.My or FindBySubjectName.
			_Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
			_Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
			
			if(stream.ContainsValue("_usage_Input_sessionId"))
				_usage_Input_sessionId = (WebParamUsageType)stream.GetValue("_usage_Input_sessionId", typeof(WebParamUsageType));
			
			if(stream.ContainsValue("_sessionId"))
				_sessionId = (VariableOrValueDataType)stream.GetValue("_sessionId", typeof(VariableOrValueDataType));

			if(stream.ContainsValue("_usage_Input_emailTemplate"))
				_usage_Input_emailTemplate = (WebParamUsageType)stream.GetValue("_usage_Input_emailTemplate", typeof(WebParamUsageType));
			
			if(stream.ContainsValue("_emailTemplate"))
				_emailTemplate = (VariableOrValueDataType)stream.GetValue("_emailTemplate", typeof(VariableOrValueDataType));

			if (stream.ContainsValue("StoreName"))
			{
				_StoreName = stream.GetValue<StoreName>("StoreName");
			}
			if (stream.ContainsValue("StoreLocation"))
			{
				_StoreLocation = stream.GetValue<StoreLocation>("StoreLocation");
			}
			if (stream.ContainsValue("FindType"))
			{
				_FindType = stream.GetValue<X509FindType>("FindType");
			}
			if (stream.ContainsValue("FindValue"))
			{
				_FindValue = stream.GetValue<VariableOrValueDataType>("FindValue");
			}

			// If the stream has no useClientCertificate key, the flag stays false and no
			// certificate is attached at run time.
			if (stream.ContainsValue("useClientCertificate"))
			{
				useClientCertificate = stream.GetBoolean("useClientCertificate");
			}

			if(stream.ContainsValue("_securityToken"))
				_securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));

			
			
			
		}
		/// <summary>
		/// The steps run in this order: resolve both inputs, then Url and Timeout, then the
		/// optional security token, then create the proxy, set its Url and Timeout, optionally add
		/// a client certificate, and finally call UpdateEmailTemplate.
		/// </summary>
		public override void Run(LogicBase.Core.Data.IData data)
		{
			try
			{	  		
				object nullValue = null;
				
				#region Read Input Arguments
				
				// The value is resolved before the usage is checked. With UseFixedValue it is
				// replaced by null below, and the debug log is skipped.
				string arg_sessionId = (string) sessionId.GetValue(data);
				if(_usage_Input_sessionId != WebParamUsageType.UseFixedValue)
				{
					if(this.IsDebugEnabled)
					{
						if(arg_sessionId != null)
							this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "sessionId", typeof(string), arg_sessionId));
						else
							this.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "sessionId", typeof(string)));
					}
				}
				else
				{
					// This guard throws only for value-type parameters, which could not hold null.
					// string and EmailTemplate take the null branch.
					if(typeof(string).IsValueType)
						throw new Exception("ValueType webparam cannot be ignored");
					arg_sessionId = (string)nullValue;
				}
					
				
				RulesDataServiceDynamicService.EmailTemplate arg_emailTemplate = (RulesDataServiceDynamicService.EmailTemplate) emailTemplate.GetValue(data);
				if(_usage_Input_emailTemplate != WebParamUsageType.UseFixedValue)
				{
					if(this.IsDebugEnabled)
					{
						if(arg_emailTemplate != null)
							this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "emailTemplate", typeof(RulesDataServiceDynamicService.EmailTemplate), arg_emailTemplate));
						else
							this.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "emailTemplate", typeof(RulesDataServiceDynamicService.EmailTemplate)));
					}
				}
				else
				{
					if(typeof(RulesDataServiceDynamicService.EmailTemplate).IsValueType)
						throw new Exception("ValueType webparam cannot be ignored");
					arg_emailTemplate = (RulesDataServiceDynamicService.EmailTemplate)nullValue;
				}
				#endregion
				#region Read Config
				
				
				// Both config values are cast directly. A variable that resolves to another type
				// makes the cast throw, and the catch below logs and rethrows that exception.
				string url = (string) Url.GetValue(data);
				if(this.IsDebugEnabled)
					LogDebug(data, "Url = " + url);
				
				int timeout = (int) Timeout.GetValue(data);
				if(this.IsDebugEnabled)
					LogDebug(data, "Timeout = " + timeout);
				#endregion
				
				LogicBase.Components.Default.Security.ProxySecurityToken securityToken = null;
				
				if (_securityToken.IsFilledIn())
				{
					securityToken = (LogicBase.Components.Default.Security.ProxySecurityToken)_securityToken.GetValue(data);
				}
				
				RulesDataService o;
				// The token is null unless _securityToken was filled in. The proxy comes from
				// ProxyFactory rather than being constructed here.
				o = (RulesDataService)ProxyFactory.GetProxy(typeof(RulesDataService), securityToken);
				
				
				
				
				// Url and Timeout are set on the proxy after it is created, so any value the
				// factory set is overwritten by the configured ones.
				o.Url = url;
				o.Timeout = timeout;
				
				if (useClientCertificate)
				{
					// The store is opened read-only. Find is called with validOnly set to true, so
					// only certificates that pass validation are returned. When several match, the
					// first one is added; when none match, the call is aborted with an exception.
					X509Store store = new X509Store(StoreName, StoreLocation);
					store.Open(OpenFlags.ReadOnly);
					X509Certificate2Collection certificates = store.Certificates.Find(FindType, FindValue.GetValue(data), true);
					if (certificates.Count < 1)
					{
						throw new Exception("Client Certificate is not found!");
					}
					o.ClientCertificates.Add(certificates[0]);
				}
				
				// When a usage is UseFixedValue, null is sent for that argument.
				o.UpdateEmailTemplate(arg_sessionId, arg_emailTemplate);
				
				if(this.IsDebugEnabled)
					LogDebug(data, "done!");
			}
			catch(Exception ex)
			{
				// Only the message is logged. The bare throw rethrows the same exception with its
				// original stack trace, so the process engine still sees the failure.
				if(this.IsErrorEnabled)
					LogError(data, "Exception at Run method with message :" + ex.Message);
				throw;
			} 
		}
	}
} 
