/*
 * Sends one RuleConstraintValueMap to the UpdateRuleConstraintValueMap call of a RulesDataService
 * proxy as a single-path process step. Each setting is kept as a VariableOrValueDataType, which
 * Run resolves against the step's IData at execution time. RunValidation checks the input and
 * certificate settings. WriteToStream and ReadFromStream persist the same fields under matching
 * string keys. At run time the proxy is obtained with an optional security token, given the
 * resolved Url and Timeout, optionally given a client certificate from a local store, and then
 * called once; any exception is logged and rethrown.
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
	/// Groups the property categories used below into named pages and sets the page order; for
	/// example "relative url" and "inputs" both appear on the Configuration page.
	/// </summary>
	[PropertyPageJoinAttribute("Configuration", "relative url", "headers", "inputs", "outputs")]
	[PropertyPageOrderAttribute("Configuration", "Advanced", "Settings")]
	[PropertyPageJoinAttribute("Advanced", "Others")]
	[PropertyPageJoinAttribute("Directory Service", "Session")]
	[PropertyPageJoinAttribute("Security", "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security")]
	[PropertyPageJoinAttribute("Params Usage", "input params", "output params")]
	[VirtuosoComponentDescriptionAttribute()]
	public class UpdateRuleConstraintValueMapComponent : AbstractSinglePathProcessComponent , IStorable
	{
		/// <summary>
		/// Only in design mode is Url given a default pointing at a local RulesDataService
		/// endpoint; outside design mode Url must come from its configured value or variable.
		/// </summary>
		public UpdateRuleConstraintValueMapComponent()
		{
			if (DesignMode.IsInDesignMode)
			{
				this.Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
			}
		}
		/// <summary>
		/// Holds the timeout as an Int32 value or variable with a default of 30000; Run casts the
		/// resolved value to int and assigns it to the proxy's Timeout.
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
		/// Chooses how the input is treated: None hides the input property and makes Run pass null,
		/// Variable makes an empty input a validation reason, and CanBeEmpty, the default, only
		/// adds an Information-level reason.
		/// </summary>
		private WebParamUsageType _usage_Input_ruleConstraintValueMap = WebParamUsageType.CanBeEmpty;
		[DisplayName("ruleConstraintValueMap")]
		[Category("input params")]
		[PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
		public WebParamUsageType Usage_Input_ruleConstraintValueMap
		{
			get { return _usage_Input_ruleConstraintValueMap; }
			set
			{
				_usage_Input_ruleConstraintValueMap = value;
				IsValid(true);
			}
		}

		private VariableOrValueDataType _ruleConstraintValueMap = new VariableOrValueDataType(typeof(RuleConstraintValueMap)); 
		[Category("inputs"), VariableType(typeof(RuleConstraintValueMap)), HideIfValueIs("Usage_Input_ruleConstraintValueMap", WebParamUsageType.None)]
		public VariableOrValueDataType ruleConstraintValueMap
		{
			get
			{
				return _ruleConstraintValueMap;
			}
			set
			{
				_ruleConstraintValueMap = value;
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
		/// When true, Run loads a certificate from the store described by the next four properties,
		/// and RunValidation requires FindValue to be filled in.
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

		/// <summary>
		/// The search value passed to the certificate lookup; with the default FindBySubjectName it
		/// is matched against certificate subject names.
		/// </summary>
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
		/// Collects every reason instead of stopping at the first: with UseClientCertificate on,
		/// FindValue empty and usage Variable with an empty input, two reasons come back. Url and
		/// Timeout are not checked here; they carry VariableOrValueNotEmptyRule attributes instead.
		/// </summary>
		protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList tmpResults = new InvalidReasonsList();
			if (useClientCertificate)
			{
				if (_FindValue == null || !_FindValue.IsFilledIn())
					tmpResults.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.Error, "FindValue"));
			}
			if (!_ruleConstraintValueMap.IsFilledIn())
			{
				if (_usage_Input_ruleConstraintValueMap == WebParamUsageType.Variable)
					tmpResults.Add(new InvalidReason(this, "'ruleConstraintValueMap' must be filled in", "ruleConstraintValueMap"));
				else if (_usage_Input_ruleConstraintValueMap == WebParamUsageType.CanBeEmpty)
					tmpResults.Add(new InvalidReason(this, "'ruleConstraintValueMap' is empty", BreakLevel.Information, "ruleConstraintValueMap"));
			}
			return tmpResults.GetInvalidReasons();
		}

		/// <summary>
		/// Writes base state first, then each field under a fixed key; ReadFromStream looks values
		/// up by these same keys, so renaming a key here without changing it there stops that value
		/// from loading.
		/// </summary>
		public override void WriteToStream(ObjectWriteStream stream)
		{
			base.WriteToStream(stream);
			stream.AddValue("_Url", _Url);
			stream.AddValue("_Timeout", _Timeout);
			stream.AddValue("_usage_Input_ruleConstraintValueMap", _usage_Input_ruleConstraintValueMap);
			stream.AddValue("_ruleConstraintValueMap", _ruleConstraintValueMap);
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
			// From here on each key is read only if present, so a stream without it keeps the
			// field initializer default; _Url and _Timeout above are read unconditionally.
			if (stream.ContainsValue("_usage_Input_ruleConstraintValueMap"))
			{
				_usage_Input_ruleConstraintValueMap = (WebParamUsageType)stream.GetValue("_usage_Input_ruleConstraintValueMap", typeof(WebParamUsageType));
			}
			if (stream.ContainsValue("_ruleConstraintValueMap"))
			{
				_ruleConstraintValueMap = (VariableOrValueDataType)stream.GetValue("_ruleConstraintValueMap", typeof(VariableOrValueDataType));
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
		/// Resolves every input against data, configures the proxy and makes the one service call;
		/// nothing is written back to data.
		/// </summary>
		public override void Run(IData data)
		{
			try
			{
				System.Object paramValue1;
				// The input is resolved even when its usage is None; in that case the value is
				// discarded below.
				paramValue1 = (System.Object)ruleConstraintValueMap.GetValue(data);
				RuleConstraintValueMap ruleConstraintValueMap1;
				if (_usage_Input_ruleConstraintValueMap != WebParamUsageType.None)
				{
					if (this.IsDebugEnabled)
					{
						if (paramValue1 != null)
							LogDebug(data,  string.Format("Param {0} of type = {1} and value = {2}", "ruleConstraintValueMap", typeof(RuleConstraintValueMap), paramValue1));
						else
							LogDebug(data,  string.Format("Param {0} of type = {1} and value is NULL", "ruleConstraintValueMap", typeof(RuleConstraintValueMap)));
					}
					ruleConstraintValueMap1 = (RuleConstraintValueMap)paramValue1;
				}
				else
				{
					// With usage None the call receives null, and null cannot stand for a value
					// type, so that case throws instead.
					if (typeof(RuleConstraintValueMap).IsValueType == true)
					{
						throw new Exception("ValueType webparam cannot be ignored");
					}

					ruleConstraintValueMap1 = null;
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
				// The token stays null unless SecurityToken is filled in, and the proxy is
				// requested with whatever token results.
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
					// Passing true to Find returns only certificates that pass chain validation,
					// so an expired or untrusted match counts as not found; if several match, only
					// the first is attached.
					X509Certificate2Collection certs = store.Certificates.Find(FindType, FindValue.GetValue(data), true);
					if (certs.Count < 1)
						throw new Exception("Client Certificate is not found!");
					tmp1.ClientCertificates.Add(certs[0]);
				}
				tmp1.UpdateRuleConstraintValueMap(ruleConstraintValueMap1);
				if (this.IsDebugEnabled)
					LogDebug(data, "done!");
			}
			catch (Exception ex)
			{
				// Only the message is logged; the bare throw rethrows the original exception with
				// its stack trace intact.
				if (this.IsErrorEnabled)
					LogError(data, "Exception at Run method with message :" + ex.Message);
				throw;
			}
		}
	}
}
