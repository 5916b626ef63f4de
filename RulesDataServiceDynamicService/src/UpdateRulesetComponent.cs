/*
 * Sends one RulesetData to the UpdateRuleset call of a RulesDataService proxy as a single-path
 * process step. Settings are held as VariableOrValueDataType values and are resolved against the
 * step's IData when Run executes. RunValidation checks the ruleset input and the client
 * certificate settings. WriteToStream and ReadFromStream persist the fields under shared string
 * keys. Run obtains the proxy with an optional security token, applies Url, Timeout and an
 * optional store certificate, and makes a single call; any exception is logged and rethrown.
 */
using System;
using LogicBase.Framework;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Components.Default.Security;
using System.ComponentModel;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Core.Utilities.DynamicType;
using System.Security.Cryptography.X509Certificates;

namespace RulesDataServiceDynamicService
{
	/// <summary>
	/// Assigns the property categories below to named pages and orders those pages; "inputs" and
	/// "relative url" both land on the Configuration page.
	/// </summary>
	[PropertyPageJoinAttribute("Configuration", "relative url", "headers", "inputs", "outputs")]
	[PropertyPageOrderAttribute("Configuration", "Advanced", "Settings")]
	[PropertyPageJoinAttribute("Advanced", "Others")]
	[PropertyPageJoinAttribute("Directory Service", "Session")]
	[PropertyPageJoinAttribute("Security", "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security")]
	[PropertyPageJoinAttribute("Params Usage", "input params", "output params")]
	[VirtuosoComponentDescriptionAttribute()]
	public class UpdateRulesetComponent : AbstractSinglePathProcessComponent , IStorable
	{
		/// <summary>
		/// The local RulesDataService endpoint becomes Url's default only in design mode; outside
		/// it, Url must be configured explicitly.
		/// </summary>
		public UpdateRulesetComponent()
		{
			if (DesignMode.IsInDesignMode)
			{
				this.Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
			}
		}
		/// <summary>
		/// Int32 value or variable with a default of 30000; Run casts the resolved value to int
		/// before assigning it to the proxy.
		/// </summary>
		private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(System.Int32), 30000);

		[Category("Others")]
		[VariableOrValueNotEmptyRule()]
		[VariableType(typeof(System.Int32))]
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
		/// <summary>
		/// None hides the ruleset property and makes Run send null; Variable turns an empty ruleset
		/// into a validation reason; CanBeEmpty, the default, only reports an Information-level
		/// reason.
		/// </summary>
		private WebParamUsageType _usage_Input_ruleset = WebParamUsageType.CanBeEmpty;
		[DisplayName("ruleset")]
		[Category("input params")]
		[PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
		public WebParamUsageType Usage_Input_ruleset
		{
			get { return _usage_Input_ruleset; }
			set
			{
				_usage_Input_ruleset = value;
				IsValid(true);
			}
		}

		private VariableOrValueDataType _ruleset = new VariableOrValueDataType(typeof(RulesetData)); 
		[Category("inputs"), VariableType(typeof(RulesetData)), HideIfValueIs("Usage_Input_ruleset", WebParamUsageType.None)]
		public VariableOrValueDataType ruleset
		{
			get
			{
				return _ruleset;
			}
			set
			{
				_ruleset = value;
				IsValid(true);
			}
		}

		private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(System.String));
		[Category("relative url")]
		[VariableOrValueNotEmptyRule()]
		[VariableType(typeof(System.String))]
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

		private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
		[VariableType(typeof(ProxySecurityToken))]
		[Category("Security")]
		public VariableOrValueDataType SecurityToken
		{
			get { return _securityToken; }
			set
			{
				_securityToken = value;
				IsValid(true);
			}
		}

		/// <summary>
		/// Turning this on makes Run attach a certificate found with the store, location, find type
		/// and value below, and makes FindValue mandatory in RunValidation.
		/// </summary>
		private bool useClientCertificate = false;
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

		private StoreName _StoreName = StoreName.My;
		[Category("Client Certificate"), PropertyIndex(1), HideIfValueIs("UseClientCertificate", false)]
		public StoreName StoreName
		{
			get { return _StoreName; }
			set { _StoreName = value; }
		}

		private StoreLocation _StoreLocation = StoreLocation.CurrentUser;
		[Category("Client Certificate"), PropertyIndex(2), HideIfValueIs("UseClientCertificate", false)]
		public StoreLocation StoreLocation
		{
			get { return _StoreLocation; }
			set { _StoreLocation = value; }
		}

		private X509FindType _FindType = X509FindType.FindBySubjectName;
		[Category("Client Certificate"), PropertyIndex(3), HideIfValueIs("UseClientCertificate", false)]
		public X509FindType FindType
		{
			get { return _FindType; }
			set { _FindType = value; }
		}

		private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(System.String));
		[Category("Client Certificate")]
		[VariableType(typeof(System.String))]
		[HideIfValueIs("UseClientCertificate", false)]
		[PropertyIndex(4)]
		public VariableOrValueDataType FindValue
		{
			get { return _FindValue; }
			set
			{
				_FindValue = value;
				IsValid(true);
			}
		}
	
		/// <summary>
		/// All reasons are gathered into one list, so for example a missing FindValue and an empty
		/// ruleset under usage CanBeEmpty yield an Error reason and an Information reason together.
		/// </summary>
		protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList tmpResults = new InvalidReasonsList();
			if (useClientCertificate)
			{
				if (_FindValue == null || !_FindValue.IsFilledIn())
					tmpResults.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.Error, "FindValue"));
			}
			if (!_ruleset.IsFilledIn())
			{
				if (_usage_Input_ruleset == WebParamUsageType.Variable)
					tmpResults.Add(new InvalidReason(this, "'ruleset' must be filled in", "ruleset"));
				else if (_usage_Input_ruleset == WebParamUsageType.CanBeEmpty)
					tmpResults.Add(new InvalidReason(this, "'ruleset' is empty", BreakLevel.Information, "ruleset"));
			}
			return tmpResults.GetInvalidReasons();
		}

		/// <summary>
		/// Keys written here must match those read in ReadFromStream; base state is written before
		/// the component's own fields.
		/// </summary>
		public override void WriteToStream(ObjectWriteStream stream)
		{
			base.WriteToStream(stream);
			stream.AddValue("_Url", _Url);
			stream.AddValue("_Timeout", _Timeout);
			stream.AddValue("_usage_Input_ruleset", _usage_Input_ruleset);
			stream.AddValue("_ruleset", _ruleset);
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
			_Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
			_Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
			// Each remaining key is read only when the stream holds it, otherwise the field keeps
			// its initializer value, such as CanBeEmpty or StoreName.My.
			if (stream.ContainsValue("_usage_Input_ruleset"))
			{
				_usage_Input_ruleset = (WebParamUsageType)stream.GetValue("_usage_Input_ruleset", typeof(WebParamUsageType));
			}
			if (stream.ContainsValue("_ruleset"))
			{
				_ruleset = (VariableOrValueDataType)stream.GetValue("_ruleset", typeof(VariableOrValueDataType));
			}
			if (stream.ContainsValue("StoreName"))
				_StoreName = stream.GetValue<StoreName>("StoreName");
			if (stream.ContainsValue("StoreLocation"))
				_StoreLocation = stream.GetValue<StoreLocation>("StoreLocation");
			if (stream.ContainsValue("FindType"))
				_FindType = stream.GetValue<X509FindType>("FindType");
			if (stream.ContainsValue("FindValue"))
				_FindValue = stream.GetValue<VariableOrValueDataType>("FindValue");
			if (stream.ContainsValue("useClientCertificate"))
			{
				useClientCertificate = stream.GetBoolean("useClientCertificate");
			}
			if (stream.ContainsValue("_securityToken"))
			{
				_securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
			}
		}

		/// <summary>
		/// Resolves the inputs against data, prepares the proxy and calls UpdateRuleset once; no
		/// result is stored back into data.
		/// </summary>
		public override void Run(IData data)
		{
			try
			{
				System.Object paramValue1;
				// Resolution happens before the usage check, so it runs even when usage is None
				// and the value is then dropped.
				paramValue1 = (System.Object)ruleset.GetValue(data);
				RulesetData ruleset1;
				if (_usage_Input_ruleset != WebParamUsageType.None)
				{
					if (this.IsDebugEnabled)
					{
						if (paramValue1 != null)
							LogDebug(data,  string.Format("Param {0} of type = {1} and value = {2}", "ruleset", typeof(RulesetData), paramValue1));
						else
							LogDebug(data,  string.Format("Param {0} of type = {1} and value is NULL", "ruleset", typeof(RulesetData)));
					}
					ruleset1 = (RulesetData)paramValue1;
				}
				else
				{
					// Usage None means sending null, which a value type cannot hold, so that
					// combination throws.
					if (typeof(RulesetData).IsValueType == true)
					{
						throw new Exception("ValueType webparam cannot be ignored");
					}

					ruleset1 = null;
				}
				string Url1;
				Url1 = (string)this.Url.GetValue(data);
				if (this.IsDebugEnabled)
				{
					LogDebug(data, "Url = " + Url1);
				}
				int Timeout1;
				Timeout1 = (int)this.Timeout.GetValue(data);
				if (this.IsDebugEnabled)
				{
					LogDebug(data, "Timeout = " + Timeout1.ToString());
				}
				// A null token is passed to the proxy factory whenever SecurityToken is not filled
				// in.
				ProxySecurityToken stok=null;
				if(this.SecurityToken.IsFilledIn())
					stok = (ProxySecurityToken)SecurityToken.GetValue(data);
				RulesDataService tmp1 = (RulesDataService)ProxyFactory.GetProxy(typeof(RulesDataService), stok);
				tmp1.Url = Url1;
				tmp1.Timeout = Timeout1;
				if(useClientCertificate)
				{
					X509Store store = new X509Store(StoreName, StoreLocation);
					store.Open(OpenFlags.ReadOnly);
					// Only certificates that pass chain validation are returned because validOnly
					// is true; zero matches throws, and with several matches the first one is
					// used.
					X509Certificate2Collection certs = store.Certificates.Find(FindType, FindValue.GetValue(data), true);
					if (certs.Count < 1)
						throw new Exception("Client Certificate is not found!");
					tmp1.ClientCertificates.Add(certs[0]);
				}
				tmp1.UpdateRuleset(ruleset1);
				if (this.IsDebugEnabled)
					LogDebug(data, "done!");
			}
			catch (Exception ex)
			{
				// Logs just the exception message when error logging is on, then rethrows the same
				// exception to the caller.
				if (this.IsErrorEnabled)
					LogError(data, "Exception at Run method with message :" + ex.Message);
				throw;
			}
		}
	}
}
