/*
 * Calls the GetRuleActionMapping web method of a RulesDataService proxy with a session ID and a
 * mapping ID, and stores the returned RuleActionMapping in the process data under the variable
 * named by Result. The designer edits the URL, timeout, inputs and their usage modes, security
 * token, client certificate search and output settings through the properties. RunValidation
 * checks those settings, and WriteToStream and ReadFromStream persist them. GetAddedData declares
 * the output variable to later steps, and Run resolves every setting against the live data before
 * making the call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.Services.Protocols;

using LogicBase.Core;
using LogicBase.Framework;
using LogicBase.Core.Forms;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Security;
using System.Security.Cryptography.X509Certificates;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.DynamicType;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Core.PropertySheets;
using LogicBase.Components.Default.Security;


namespace RulesDataServiceDynamicService
{
	/// <summary>
	/// The attributes group the property categories into designer pages, so category names used on
	/// the properties below must match these strings to land on the intended page.
	/// </summary>
	[VirtuosoComponentDescription()]
	[PropertyPageJoin("Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" })]
	[PropertyPageJoin("Directory Service", new string[] { "Session" })]
	[PropertyPageOrder(new string[] { "Configuration", "Advanced", "Settings" })]
	[PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" })]
	[PropertyPageJoin("Advanced", new string[] { "Others" })]
	[PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
	public class GetRuleActionMappingComponent : AbstractSinglePathProcessComponent, IStorable, ISinglePathDataAdded
	{
		private bool useClientCertificate;
		private bool _canReturnNull = false;
		// Holds an int resolved at run time and assigned to the proxy's Timeout; the default is
		// 30000.
		VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 30000);
		VariableOrValueDataType _Url =
			new VariableOrValueDataType(typeof(string));
		// Usage mode for sessionID: with Optional, an empty value only produces a non-blocking
		// warning, while Ignore makes Run send null.
		private WebParamUsageType _usage_Input_sessionID = WebParamUsageType.Optional;
		VariableOrValueDataType _sessionID =
			new VariableOrValueDataType(typeof(string));
		private WebParamUsageType _usage_Input_mappingId = WebParamUsageType.Optional;
		VariableOrValueDataType _mappingId =
			new VariableOrValueDataType(typeof(string));

		// Optional; when left unfilled, Run passes a null token to ProxyFactory.
		VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));

		private StoreName _StoreName = StoreName.My;
		private StoreLocation _StoreLocation = StoreLocation.CurrentUser;
		private X509FindType _FindType = X509FindType.FindBySubjectName;
		private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(string));

		// Default name of the output variable; GetAddedData declares it only while the name is
		// non-empty.
		private string _Result = "GetRuleActionMappingComponentResult";


		public GetRuleActionMappingComponent()
		{
			// Gives the endpoint a default only when the component is created inside the designer;
			// at run time the URL comes from the Url value itself.
			if (DesignMode.IsInDesignMode)
			{
				Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
			}
		}

		[Category("Others")]
		[VariableOrValueNotEmptyRule()]
		[VariableType(typeof(int), false, false)]
		public VariableOrValueDataType Timeout
		{
			get { return _Timeout; }
			set
			{
				_Timeout = value;
				// Each setter here calls IsValid(true) so the designer re-runs validation after
				// the change.
				this.IsValid(true);
			}
		}

		[Category("input params")]
		[PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
		[DisplayName("sessionID")]
		public WebParamUsageType Usage_Input_sessionID
		{
			get { return _usage_Input_sessionID; }
			set
			{
				_usage_Input_sessionID = value;
				this.IsValid(true);
			}
		}

		[Category("inputs")]
		[VariableType(typeof(string), false, false)]
		[LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("Usage_Input_sessionID", WebParamUsageType.Ignore)]
		public VariableOrValueDataType sessionID
		{
			get { return _sessionID; }
			set
			{
				_sessionID = value;
				this.IsValid(true);
			}
		}

		[Category("input params")]
		[PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
		[DisplayName("mappingId")]
		public WebParamUsageType Usage_Input_mappingId
		{
			get { return _usage_Input_mappingId; }
			set
			{
				_usage_Input_mappingId = value;
				this.IsValid(true);
			}
		}

		[Category("inputs")]
		[VariableType(typeof(string), false, false)]
		[LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("Usage_Input_mappingId", WebParamUsageType.Ignore)]
		public VariableOrValueDataType mappingId
		{
			get { return _mappingId; }
			set
			{
				_mappingId = value;
				this.IsValid(true);
			}
		}



		// Must be filled in; Run reads it as a string and assigns it directly to the proxy's Url.
		[VariableOrValueNotEmptyRule()]
		[VariableType(typeof(string), false, false)]
		[Category("relative url")]
		public VariableOrValueDataType Url
		{
			get { return _Url; }
			set
			{
				_Url = value;
				this.IsValid(true);
			}
		}

		[VariableType(typeof(ProxySecurityToken))]
		[Category("Security")]
		public VariableOrValueDataType SecurityToken
		{
			get { return _securityToken; }
			set
			{
				_securityToken = value;
				this.IsValid(true);
			}
		}

		[PropertyIndex(0)]
		[Category("Client Certificate")]
		public bool UseClientCertificate
		{
			get { return useClientCertificate; }
			set { useClientCertificate = value; this.IsValid(true); }
		}

		// Unlike the other setters, StoreName, StoreLocation and FindType do not re-run
		// validation, since RunValidation does not check them.
		[PropertyIndex(1)]
		[HideIfValueIs("UseClientCertificate", false)]
		[Category("Client Certificate")]
		public StoreName StoreName
		{
			get { return _StoreName; }
			set { _StoreName = value; }
		}

		[PropertyIndex(2)]
		[HideIfValueIs("UseClientCertificate", false)]
		[Category("Client Certificate")]
		public StoreLocation StoreLocation
		{
			get { return _StoreLocation; }
			set { _StoreLocation = value; }
		}

		[PropertyIndex(3)]
		[HideIfValueIs("UseClientCertificate", false)]
		[Category("Client Certificate")]
		public X509FindType FindType
		{
			get { return _FindType; }
			set { _FindType = value; }
		}

		[PropertyIndex(4)]
		[HideIfValueIs("UseClientCertificate", false)]
		[Category("Client Certificate")]
		[VariableType(typeof(string))]
		public VariableOrValueDataType FindValue
		{
			get { return _FindValue; }
			set { _FindValue = value; this.IsValid(true); }
		}


		// Besides allowing a null reply in Run, this flag becomes the nullable flag of the data
		// definition that GetAddedData declares.
		[PropertyIndex(0)]
		[Category("outputs")]
		public bool CanReturnNull
		{
			get { return _canReturnNull; }
			set
			{
				_canReturnNull = value;
				this.IsValid(true);
			}
		}

		[Category("outputs")]
		[System.ComponentModel.Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor),
			typeof(System.Drawing.Design.UITypeEditor))]
		//Changed the return of the output to use the definition attribute.
		[VariableType(typeof(RuleActionMapping), false, true)]
		[StringNotEmptyRule()]
		public string Result
		{
			get { return _Result; }
			set
			{
				_Result = value;
				this.IsValid(true);
			}
		}

		// Collects every problem instead of stopping at the first one; an empty result means the
		// component is valid.
		protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList returnValue = new InvalidReasonsList();
			
			// A missing search value only matters when client certificates are switched on, and
			// then it blocks with BreakLevel.Prevent.
			if (useClientCertificate)
			{
				if (_FindValue == null || !_FindValue.IsFilledIn())
					returnValue.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.Prevent, new string[] { "FindValue" }));
			}

			// An empty input is reported according to its usage mode: Enabled gives an error,
			// Optional a NoBreak warning, and Ignore nothing.
			if (!_sessionID.IsFilledIn())
			{
				if (_usage_Input_sessionID == WebParamUsageType.Enabled)
					returnValue.Add(new InvalidReason(this, "'sessionID' must be filled in", new string[] { "sessionID" }));
				else if (_usage_Input_sessionID == WebParamUsageType.Optional)
				returnValue.Add(new InvalidReason(this, "'sessionID' is empty", BreakLevel.NoBreak, new string[] { "sessionID" }));
			}
			if (!_mappingId.IsFilledIn())
			{
				if (_usage_Input_mappingId == WebParamUsageType.Enabled)
					returnValue.Add(new InvalidReason(this, "'mappingId' must be filled in", new string[] { "mappingId" }));
				else if (_usage_Input_mappingId == WebParamUsageType.Optional)
				returnValue.Add(new InvalidReason(this, "'mappingId' is empty", BreakLevel.NoBreak, new string[] { "mappingId" }));
			}

			return returnValue.GetInvalidReasons();
		}

		#region IStorable Members
		// Each key written here must match the key ReadFromStream looks up; the certificate fields
		// use keys without the field's underscore.
		public override void WriteToStream(ObjectWriteStream stream)
		{
			base.WriteToStream(stream);
			stream.AddValue("_Url", _Url);
			stream.AddValue("_Timeout", _Timeout);

			stream.AddValue("_canReturnNull", _canReturnNull);
			stream.AddValue("_Result", _Result);

			stream.AddValue("_usage_Input_sessionID", _usage_Input_sessionID);
			stream.AddValue("_sessionID", _sessionID);
			stream.AddValue("_usage_Input_mappingId", _usage_Input_mappingId);
			stream.AddValue("_mappingId", _mappingId);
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

			// _Url, _Timeout and _Result are read without a ContainsValue check, so a stream must
			// carry those keys.
			_Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
			_Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));


			// The remaining values are read only when present, so a stream lacking a key keeps the
			// field initializer default, for example Optional usage or StoreName.My.
			if (stream.ContainsValue("_canReturnNull"))
				_canReturnNull = stream.GetBoolean("_canReturnNull");

			_Result = (string)stream.GetValue("_Result", typeof(string));

			if (stream.ContainsValue("_usage_Input_sessionID"))
				_usage_Input_sessionID = (WebParamUsageType)stream.GetValue("_usage_Input_sessionID", typeof(WebParamUsageType));
			if (stream.ContainsValue("_sessionID"))
				_sessionID = (VariableOrValueDataType)stream.GetValue("_sessionID", typeof(VariableOrValueDataType));
			if (stream.ContainsValue("_usage_Input_mappingId"))
				_usage_Input_mappingId = (WebParamUsageType)stream.GetValue("_usage_Input_mappingId", typeof(WebParamUsageType));
			if (stream.ContainsValue("_mappingId"))
				_mappingId = (VariableOrValueDataType)stream.GetValue("_mappingId", typeof(VariableOrValueDataType));

			if (stream.ContainsValue("StoreName"))
				_StoreName = stream.GetValue<StoreName>("StoreName");

			if (stream.ContainsValue("StoreLocation"))
				_StoreLocation = stream.GetValue<StoreLocation>("StoreLocation");

			if (stream.ContainsValue("FindType"))
				_FindType = stream.GetValue<X509FindType>("FindType");

			if (stream.ContainsValue("FindValue"))
				_FindValue = stream.GetValue<VariableOrValueDataType>("FindValue");

			if (stream.ContainsValue("useClientCertificate"))
				useClientCertificate = stream.GetBoolean("useClientCertificate");

			if (stream.ContainsValue("_securityToken"))
				_securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
		}

		#endregion

		#region ISinglePathDataAdded Members

		// For example, with Result "Mapping" and CanReturnNull false this yields one definition
		// named "Mapping" of type RuleActionMapping that is not nullable; an empty Result yields
		// an empty array.
		public LogicBase.Core.Data.DataDefinition[] GetAddedData()
		{		
			System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition> returnValue = new
				System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition>();

			if (Result != null && Result != "")
				returnValue.Add(new LogicBase.Core.Data.DataDefinition(Result, typeof(RuleActionMapping), false,
						CanReturnNull));

			
			return returnValue.ToArray();
		}

		public override void Run(LogicBase.Core.Data.IData data)
		{
			try
			{
				object ignoreValue = null;

				// The local variable shadows the field of the same name; the value is resolved
				// from the data before the usage mode is checked.
				string _sessionID = (string)sessionID.GetValue(data);
				if (_usage_Input_sessionID != WebParamUsageType.Ignore)
				{
					// The session ID value is masked as "***" in the debug log, whereas mappingId
					// below is logged with its real value.
					if (IsDebugEnabled)
						if (_sessionID != null)
							LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "sessionID", typeof(string), "***"));
						else
							LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "sessionID", typeof(string)));
				}
				else
				{
					// Because string is a reference type, the Ignore mode results in null being
					// sent for this parameter.
					if (typeof(string).IsValueType)
						throw new Exception("ValueType webparam cannot be ignored");
					else
						_sessionID = (string)ignoreValue;
				}

				string _mappingId = (string)mappingId.GetValue(data);
				if (_usage_Input_mappingId != WebParamUsageType.Ignore)
				{
					if (IsDebugEnabled)
						if (_mappingId != null)
							LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "mappingId", typeof(string), _mappingId));
						else
							LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "mappingId", typeof(string)));
				}
				else
				{
					if (typeof(string).IsValueType)
						throw new Exception("ValueType webparam cannot be ignored");
					else
						_mappingId = (string)ignoreValue;
				}

				string url = (string)Url.GetValue(data);
				if (IsDebugEnabled)
					LogDebug(data, "Url = " + url);

				// The resolved value is unboxed straight to int, so it must already be an int.
				int timeoutValue = (int)Timeout.GetValue(data);
				if (IsDebugEnabled)
					LogDebug(data, "Timeout = " + timeoutValue.ToString());

				ProxySecurityToken securityToken = null;

				// When no token is configured, securityToken stays null, and the proxy is
				// requested with a null security provider.
				if (_securityToken.IsFilledIn())
					securityToken = (ProxySecurityToken)_securityToken.GetValue(data);

				// URL and timeout are applied to the proxy before any certificate is attached and
				// before the call is made.
				RulesDataService proxy = (RulesDataService)ProxyFactory.GetProxy(typeof(RulesDataService), (IProxySecurityProvider)securityToken);
				proxy.Url = url;
				proxy.Timeout = timeoutValue;

				if (useClientCertificate)
				{

					// The store is opened read-only, and Find with validOnly true returns only
					// certificates that pass validation.
					X509Store store = new X509Store(StoreName, StoreLocation);
					store.Open(OpenFlags.ReadOnly);
					
					X509Certificate2Collection certificate = store.Certificates.Find(FindType, FindValue.GetValue(data), true);
					
					// When no valid certificate matches, the run fails before the web method is
					// called; otherwise the first match is attached.
					if (certificate.Count < 1)
						throw new Exception("Client Certificate is not found!");

					proxy.ClientCertificates.Add(certificate[0]);
				}

				// The two inputs are passed in the web method's order: session ID, then mapping
				// ID.
				RuleActionMapping returnValue =  proxy.GetRuleActionMapping(
					_sessionID, _mappingId);

				// With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
				if (returnValue != null || CanReturnNull)
					data[Result] = returnValue;
				else if(!CanReturnNull)
				{
					// This error is logged here and again by the catch block below before it
					// propagates.
					Exception ex = new Exception("Null return is not allowed");
					if (IsErrorEnabled) LogError(data, ex);
					throw ex;
				}

				if (IsDebugEnabled)
					LogDebug(data, "done!");
			}
			catch (Exception ex)
			{
                // Any failure, including a web service fault or a missing certificate, is logged
                // with its message and rethrown with a bare throw, which keeps the original stack
                // trace.
                if (IsErrorEnabled) 
					LogError(data, "Exception at Run method with message :" + 
					ex.Message);
                throw;
			}
		}

		#endregion

	}
}
