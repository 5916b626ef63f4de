/*
 * Deletes rule action mapping values by calling DeleteRuleActionMappingValues on a
 * RulesDataService proxy, as a single-path workflow component with two string inputs, sessionID
 * and mappingValueId. Designer-facing properties hold the URL, timeout, inputs, their usage modes,
 * an optional security token and optional client-certificate lookup settings, and most setters
 * re-run validation through IsValid. RunValidation turns missing inputs or a missing certificate
 * search value into invalid reasons. WriteToStream and ReadFromStream persist the same fields
 * under matching keys. Run resolves each value against the current IData, builds and configures
 * the proxy, attaches a certificate when asked, makes the call, and logs then rethrows any
 * failure.
 */
namespace RulesDataServiceDynamicService
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using LogicBase.Components.Utilities;
	using LogicBase.Core;
	using LogicBase.Core.Data;
	using LogicBase.Core.Data.DataTypes;
	using LogicBase.Core.PropertySheets;
	using LogicBase.Core.Security;
	using LogicBase.Core.Utilities;
	using LogicBase.Core.Utilities.DynamicType;
	using LogicBase.Core.Utilities.PropertySheets;
	using LogicBase.Framework;
	using LogicBase.Framework.Rules;
	using System.Security.Cryptography.X509Certificates;
	using System.Web.Services.Protocols;

	[PropertyPageOrder(new string[] { "Configuration", "Advanced", "Settings" })]
	[PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" })]
	[PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
	[PropertyPageJoin("Directory Service", new string[] { "Session" })]
	[VirtuosoComponentDescription()]
	[PropertyPageJoin("Advanced", new string[] { "Others" })]
	[PropertyPageJoin("Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" })]
	public class DeleteRuleActionMappingValuesComponent : AbstractSinglePathProcessComponent, IStorable
	{
		// When true, Run searches the certificate store described by the four certificate fields,
		// and RunValidation requires FindValue to be filled in.
		bool useClientCertificate = false;
		// Holds the default of 30000, which Run resolves per execution and passes unchanged to the
		// proxy's Timeout.
		private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(Int32),30000);
		// UseIfFilledIn is the default, and RunValidation treats an empty value under it as
		// a soft reason that does not block.
		private WebParamUsageType _usage_Input_sessionID = WebParamUsageType.UseIfFilledIn;
		// Resolved per run and sent as the first argument of the service call.
		private VariableOrValueDataType _sessionID = new VariableOrValueDataType(typeof(string));
		private WebParamUsageType _usage_Input_mappingValueId = WebParamUsageType.UseIfFilledIn;
		private VariableOrValueDataType _mappingValueId = new VariableOrValueDataType(typeof(string));
		private VariableOrValueDataType _Url = new VariableOrValueDataType( typeof( System.String ) );
    // Read only when filled in; otherwise Run passes a null token to ProxyFactory.
    VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken));


		// By default the current user's personal store is searched by subject name, using the
		// per-run value of FindValue.
		private StoreName _StoreName = StoreName.My;
		private StoreLocation _StoreLocation = StoreLocation.CurrentUser;
		private X509FindType _FindType = X509FindType.FindBySubjectName;
		private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(string));


		// Only in design mode does Url get a default pointing at a local RulesDataService
		// endpoint; at runtime it stays as configured or as loaded from the stream.
		public DeleteRuleActionMappingValuesComponent()
		{
			if(DesignMode.IsInDesignMode)
				Url.DefaultValue = @"http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";

		}


		[Category("Others")]
		[VariableOrValueNotEmptyRule]
		[VariableType(typeof(Int32),false,false)]
		public VariableOrValueDataType Timeout
		{
			get{return _Timeout;}
			// Each change calls IsValid so the designer's validation state matches the new value.
			set{_Timeout = value;IsValid();}
		}


		[PropertyEditor(typeof(RadioButtonGroup))]
		[DisplayName("sessionID")]
		[Category("input params")]
		public WebParamUsageType Usage_Input_sessionID
		{
			get{return _usage_Input_sessionID;}
			set{_usage_Input_sessionID = value;IsValid();}
		}

        // Hidden when its usage is Ignore, matching Run, which replaces an ignored value with
        // null.
        [HideIfValueIs("Usage_Input_sessionID", WebParamUsageType.Ignore)]
		[VariableType(typeof(string),false,false)]
		[Category("inputs")]
		public VariableOrValueDataType sessionID
		{
			get{return _sessionID;}
			set{_sessionID = value;IsValid();}
		}


		[PropertyEditor(typeof(RadioButtonGroup))]
		[DisplayName("mappingValueId")]
		[Category("input params")]
		public WebParamUsageType Usage_Input_mappingValueId
		{
			get{return _usage_Input_mappingValueId;}
			set{_usage_Input_mappingValueId = value;IsValid();}
		}

        [HideIfValueIs("Usage_Input_mappingValueId", WebParamUsageType.Ignore)]
		[VariableType(typeof(string),false,false)]
		[Category("inputs")]
		public VariableOrValueDataType mappingValueId
		{
			get{return _mappingValueId;}
			set{_mappingValueId = value;IsValid();}
		}

		[Category("relative url")]
		[VariableType(typeof(string),false,false)]
		[VariableOrValueNotEmptyRule]
		public VariableOrValueDataType Url
		{
			get { return _Url; }
			set { _Url = value; IsValid(); }
		}

		[Category("Security")]
		[VariableType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken))]
		public VariableOrValueDataType SecurityToken
		{
			get { return _securityToken; }
			set { _securityToken = value; IsValid(); }
		}

		#region Client Credentials


		[Category("Client Certificate")]
		[PropertyIndex(0)]
		public bool UseClientCertificate
		{
			get { return useClientCertificate; }
			set { useClientCertificate = value; IsValid(); }
		}


		[PropertyIndex(1)]
        [HideIfValueIs("UseClientCertificate", false)]
		[Category("Client Certificate")]
		public StoreName StoreName
		{
			get { return _StoreName; }
			// Unlike most setters here, this one and the next two do not call IsValid;
			// RunValidation never reads these fields.
			set { _StoreName = value; }
		}

		[PropertyIndex(2)]
		[Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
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

		[VariableType(typeof(string))]
        [HideIfValueIs("UseClientCertificate", false)]
		[PropertyIndex(4)]
		[Category("Client Certificate")]
		public VariableOrValueDataType FindValue
		{
			get { return _FindValue; }
			set { _FindValue = value; IsValid(); }
		}
		#endregion


		// With MustFillIn, an empty input blocks the run entirely (CannotRunEver), which is
		// stricter than UseIfFilledIn. UseIfFilledIn adds a reason without a break level. Ignore adds no
		// reason at all.
		protected override InvalidReason[] RunValidation()
		{
			// Collects every problem found instead of stopping at the first, so the designer can
			// show all of them at once.
			InvalidReasonsList invalidReasons = new InvalidReasonsList();
			if (useClientCertificate)
			{
				// A null FindValue counts the same as an empty one; this check applies only while
				// client certificates are switched on.
				if ((_FindValue == null) || (!_FindValue.IsFilledIn()))
					invalidReasons.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.NoRun, new string[] { "FindValue" }));
			}

			// For example, an empty sessionID with usage Ignore adds no reason, and one with
			// MustFillIn adds a CannotRunEver reason.
			if (!_sessionID.IsFilledIn())
			{
				if (_usage_Input_sessionID == WebParamUsageType.MustFillIn)
					invalidReasons.Add(new InvalidReason(this, "'sessionID' must be filled in",BreakLevel.CannotRunEver, new string[]{"sessionID"}));
				else if (_usage_Input_sessionID == WebParamUsageType.UseIfFilledIn)
					invalidReasons.Add(new InvalidReason(this, "'sessionID' is empty", new string[]{"sessionID"}));
			}
			if (!_mappingValueId.IsFilledIn())
			{
				if (_usage_Input_mappingValueId == WebParamUsageType.MustFillIn)
					invalidReasons.Add(new InvalidReason(this, "'mappingValueId' must be filled in",BreakLevel.CannotRunEver, new string[]{"mappingValueId"}));
				else if (_usage_Input_mappingValueId == WebParamUsageType.UseIfFilledIn)
					invalidReasons.Add(new InvalidReason(this, "'mappingValueId' is empty", new string[]{"mappingValueId"}));
			}

			return invalidReasons.GetInvalidReasons();
		}

		public override void WriteToStream(ObjectWriteStream stream)
		{
			// The base state is written first, and ReadFromStream reads in the same order; every
			// key here must match the key read back there.
			base.WriteToStream(stream);
			stream.AddValue("_Url", _Url);
			stream.AddValue("_Timeout", _Timeout);
			stream.AddValue("_usage_Input_sessionID", _usage_Input_sessionID);
			stream.AddValue("_sessionID", _sessionID);
			stream.AddValue("_usage_Input_mappingValueId", _usage_Input_mappingValueId);
			stream.AddValue("_mappingValueId", _mappingValueId);
			// The certificate keys carry no underscore prefix, unlike the other keys, and
			// ReadFromStream uses these same names.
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
			// _Url and _Timeout are read without a ContainsValue check, so the stream must contain
			// both keys.
			_Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
			_Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));

			// Each remaining key is read only if present, so a stream lacking it keeps the field's
			// initializer value, such as UseIfFilledIn or StoreName.My.
			if (stream.ContainsValue("_usage_Input_sessionID"))
				_usage_Input_sessionID = (WebParamUsageType)stream.GetValue("_usage_Input_sessionID", typeof(WebParamUsageType));
			if (stream.ContainsValue("_sessionID"))
				_sessionID = (VariableOrValueDataType)stream.GetValue("_sessionID", typeof(VariableOrValueDataType));
			if (stream.ContainsValue("_usage_Input_mappingValueId"))
				_usage_Input_mappingValueId = (WebParamUsageType)stream.GetValue("_usage_Input_mappingValueId", typeof(WebParamUsageType));
			if (stream.ContainsValue("_mappingValueId"))
				_mappingValueId = (VariableOrValueDataType)stream.GetValue("_mappingValueId", typeof(VariableOrValueDataType));


			if (stream.ContainsValue("StoreName"))
				_StoreName = stream.GetValue<StoreName>("StoreName");
			if (stream.ContainsValue("StoreLocation"))
				_StoreLocation = stream.GetValue<StoreLocation>("StoreLocation");
			if (stream.ContainsValue("FindType"))
				_FindType = stream.GetValue<X509FindType>("FindType");
			if (stream.ContainsValue("FindValue"))
				_FindValue = stream.GetValue<VariableOrValueDataType >("FindValue");
			if (stream.ContainsValue("useClientCertificate"))
				useClientCertificate = stream.GetBoolean("useClientCertificate");
			if (stream.ContainsValue("_securityToken"))
				_securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
		}

		public override void Run(IData data)
		{
			try
			{
				object objectdefaultvalue__ = null;
                // The value is resolved before the usage mode is checked, so an ignored input is
                // still read from the data and then overwritten.
                string sessionID__ = ((string)sessionID.GetValue(data));
                if (_usage_Input_sessionID != WebParamUsageType.Ignore)
				{
					// With debug logging on, a null value is logged with its own message rather
					// than formatted as an empty value.
					if (IsDebugEnabled)
					{
						if (sessionID__ != null)
							LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "sessionID", typeof(string), sessionID__));
						else
							LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "sessionID", typeof(string)));
					}
				}
				else
				{
					 // string is a reference type, so this check does not throw and the parameter
					 // becomes null.
					 if (typeof(string).IsValueType)
						throw new Exception("ValueType webparam cannot be ignored");

					sessionID__ = (string)objectdefaultvalue__;
				}
                string mappingValueId__ = ((string)mappingValueId.GetValue(data));
                if (_usage_Input_mappingValueId != WebParamUsageType.Ignore)
				{
					if (IsDebugEnabled)
					{
						if (mappingValueId__ != null)
							LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "mappingValueId", typeof(string), mappingValueId__));
						else
							LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "mappingValueId", typeof(string)));
					}
				}
				else
				{
					 if (typeof(string).IsValueType)
						throw new Exception("ValueType webparam cannot be ignored");

					mappingValueId__ = (string)objectdefaultvalue__;
				}


				// Url and Timeout are resolved against the current data each run, so they may come
				// from process variables.
				String strUrlValue = (string)Url.GetValue(data);
				if (IsDebugEnabled)
					LogDebug(data, "Url = " + strUrlValue);

				// The resolved value is cast straight to Int32, so a variable holding another type
				// fails here and lands in the catch block.
				Int32 iTimeoutValue = (Int32)Timeout.GetValue(data);
				if (IsDebugEnabled)
					LogDebug(data, "Timeout = " + iTimeoutValue.ToString());

               
								LogicBase.Components.Default.Security.ProxySecurityToken securityToken = null;
								if (_securityToken.IsFilledIn())
									securityToken = (LogicBase.Components.Default.Security.ProxySecurityToken)_securityToken.GetValue(data);
				
				// The proxy comes from ProxyFactory with the optional token; the URL and timeout
				// are set on it before any request is sent.
				RulesDataService service = (RulesDataService)LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(RulesDataService), securityToken);
				service.Url = strUrlValue;
				service.Timeout = iTimeoutValue;

				if (useClientCertificate)
				{
					// The store is opened read-only and the search passes validOnly as true, so
					// only certificates that pass validation can match.
					X509Store certStore = new X509Store(StoreName, StoreLocation);
					certStore.Open(OpenFlags.ReadOnly);
					X509Certificate2Collection certColl = certStore.Certificates.Find(FindType, FindValue.GetValue(data), true);

					// An empty result aborts the run with an exception, which the catch block
					// below logs and rethrows.
					if (certColl.Count < 1)
						throw new Exception("Client Certificate is not found!");
					
					// When several certificates match, only the first in the collection is
					// attached.
					service.ClientCertificates.Add(certColl[0]);
				}

				// Both arguments go to the service as they stand, including nulls from ignored or
				// empty inputs.
				service.DeleteRuleActionMappingValues( sessionID__,  mappingValueId__ );

				if (IsDebugEnabled)
					LogDebug(data, "done!");
			}
			catch (Exception exe)
			{
				// Only the exception message is logged; the bare throw below keeps the original
				// stack trace for the caller.
				if (IsErrorEnabled)
					LogError(data, "Exception at Run method with message :" + exe.Message);

				throw;
			}
		}
	}
}
