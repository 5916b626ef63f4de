/*
 * Configures and runs one workflow step that sends a migrated service desk incident, together with
 * NS connection settings and close codes, to a web service's Execute operation and stores the
 * string reply in a workflow variable. At design time each property setter stores an input or its
 * usage mode and then calls IsValid(true), and RunValidation turns unfilled Mandatory or Optional
 * inputs into reasons. WriteToStream and ReadFromStream persist all nineteen fields under fixed
 * keys, and GetAddedData declares the output variable that Run later fills. At run time Run
 * resolves each input against the data, builds a proxy with an optional security token, calls the
 * service and then either stores the reply or rejects a null one.
 */
namespace SD.Components.ServiceCalls
{
  
  using Brareza.ServiceDesk.Data;
  
  using LogicBase.Components.Default.Security;
  using LogicBase.Core;
  using LogicBase.Core.Data;
  using LogicBase.Core.Data.DataTypes;
  using LogicBase.Core.Licensing.New.Attributes;
  using LogicBase.Core.PropertySheets;
  using LogicBase.Core.Utilities;
  using LogicBase.Core.Utilities.PropertySheets;
  using LogicBase.Framework;
  using SD.Components.ServiceDeskMonitorMigratedIncidents;
  using System;
  using System.ComponentModel;

	/// <summary>
	/// The PropertyPageJoin attributes group the Category names used on the properties below into
	/// pages, and ISinglePathDataAdded is met by GetAddedData, which declares the variable Run
	/// writes.
	/// </summary>
	[Serializable()]
	[ComponentCategory("ServiceDesk.MigratedIncidents")]
	[PropertyPageOrder(new string[] { "Configuration", "Advanced", "Settings" })]
	[PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" })]
	[PropertyPageJoin("Advanced", new string[] { "Others" })]
	[PropertyPageJoin("Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" })]
	[PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
	[PropertyPageJoin("Directory Service", new string[] { "Session" })]
	[ServiceContext("ServiceDesk")]
	public class ExecuteComponent:AbstractSinglePathProcessComponent,IStorable,ISinglePathDataAdded
	{
		// Timeout and every input are VariableOrValueDataType, resolved against the run's data
		// with GetValue in Run; Timeout starts as the int 10000, which Run passes unchanged to the
		// proxy's Timeout.
		private VariableOrValueDataType _Timeout=new VariableOrValueDataType(typeof(int),(object)10000);
		// Each input has a usage mode beside its value, and all seven start as Optional; an empty
		// Optional input gets a reason with BreakLevel.None from RunValidation, while Ignore makes
		// Run pass null instead of the resolved value.
		private WebParamUsageType _usage_Input_MigratedTicket=WebParamUsageType.Optional;
		private VariableOrValueDataType _MigratedTicket=new VariableOrValueDataType(typeof(Brareza.ServiceDesk.Data.MigratedServiceDeskIncident));
		private WebParamUsageType _usage_Input_NSAddress=WebParamUsageType.Optional;
		private VariableOrValueDataType _NSAddress=new VariableOrValueDataType(typeof(System.String));
		private WebParamUsageType _usage_Input_NSUseHTTPS=WebParamUsageType.Optional;
		private VariableOrValueDataType _NSUseHTTPS=new VariableOrValueDataType(typeof(System.Boolean));
		private WebParamUsageType _usage_Input_NSUserName=WebParamUsageType.Optional;
		private VariableOrValueDataType _NSUserName=new VariableOrValueDataType(typeof(System.String));
		private WebParamUsageType _usage_Input_NSPassword=WebParamUsageType.Optional;
		private VariableOrValueDataType _NSPassword=new VariableOrValueDataType(typeof(System.String));
		private WebParamUsageType _usage_Input_NSDomain=WebParamUsageType.Optional;
		private VariableOrValueDataType _NSDomain=new VariableOrValueDataType(typeof(System.String));
		private WebParamUsageType _usage_Input_CloseCodes=WebParamUsageType.Optional;
		private VariableOrValueDataType _CloseCodes=new VariableOrValueDataType(typeof(System.String));
		private VariableOrValueDataType _Url=new VariableOrValueDataType(typeof(System.String));
		// Holds the token whose provider is handed to ProxyFactory; it has no usage mode and is
		// not checked by RunValidation.
		private VariableOrValueDataType _securityToken=new VariableOrValueDataType(typeof(ProxySecurityToken));
		// When false, a null reply from the service fails the run; the same flag marks the
		// declared output as nullable in GetAddedData.
		private bool _canReturnNull=false;
		// Name, not value, of the output variable: GetAddedData declares a string variable with
		// this name and Run assigns data[Result], so both refer to the same variable.
		private string _Result="ExecuteComponentResult";

    public ExecuteComponent () : base()
    {
			// The default service address is set only in design mode, so a component built outside
			// the designer starts with an unset Url.
			if (DesignMode.IsInDesignMode)
      {
				Url.DefaultValue = (object)"http://localhost/SD.MonitorMigratedIncidents/MyService.asmx";
			}
		}

		// An empty Timeout is rejected by VariableOrValueNotEmptyRule; Run casts whatever it
		// resolves to straight to int.
		[VariableOrValueNotEmptyRule]
		[Category("Others")]
		[VariableTypeAttribute(typeof(int), false, false)]
		public VariableOrValueDataType Timeout
		{
			get
			{
				return _Timeout;
			}
			set
			{
				_Timeout = value;
				// Every setter in this class stores the value and then calls IsValid(true), so
				// validity is checked again after each edit; new properties should keep the same
				// pattern.
				IsValid(true);
			}
		}

		// Usage mode edited as a radio button group; the matching value property is hidden by its
		// HideIfValueIs attribute when this is Ignore.
		[DisplayName("MigratedTicket")]
		[Category("input params")]
		[PropertyEditor(typeof(RadioButtonGroup))]
		public WebParamUsageType Usage_Input_MigratedTicket
		{
			get
			{
				return _usage_Input_MigratedTicket;
			}
			set
			{
				_usage_Input_MigratedTicket = value;
				IsValid(true);
			}
		}


		// Typed to the migrated incident class; Run casts the resolved value to that type and
		// passes it as the first argument of Execute.
		[HideIfValueIs("Usage_Input_MigratedTicket", WebParamUsageType.Ignore)]
		[Category("inputs")]
		[VariableTypeAttribute(typeof(Brareza.ServiceDesk.Data.MigratedServiceDeskIncident), false, false)]
		public VariableOrValueDataType MigratedTicket
		{
			get
			{
				return _MigratedTicket;
			}
			set
			{
				_MigratedTicket = value;
				IsValid(true);
			}
		}

		[Category("input params")]
		[DisplayName("NSAddress")]
		[PropertyEditor(typeof(RadioButtonGroup))]
		public WebParamUsageType Usage_Input_NSAddress
		{
			get
			{
				return _usage_Input_NSAddress;
			}
			set
			{
				_usage_Input_NSAddress = value;
				IsValid(true);
			}
		}


		[Category("inputs")]
		[VariableTypeAttribute(typeof(System.String), false, false)]
		[HideIfValueIs("Usage_Input_NSAddress", WebParamUsageType.Ignore)]
		public VariableOrValueDataType NSAddress
		{
			get
			{
				return _NSAddress;
			}
			set
			{
				_NSAddress = value;
				IsValid(true);
			}
		}

		[DisplayName("NSUseHTTPS")]
		[Category("input params")]
		[PropertyEditor(typeof(RadioButtonGroup))]
		public WebParamUsageType Usage_Input_NSUseHTTPS
		{
			get
			{
				return _usage_Input_NSUseHTTPS;
			}
			set
			{
				_usage_Input_NSUseHTTPS = value;
				IsValid(true);
			}
		}


		// Unlike the string inputs this one is a bool, a value type, so Run cannot replace it with
		// null: an Ignore usage mode makes every run throw.
		[Category("inputs")]
		[VariableTypeAttribute(typeof(System.Boolean), false, false)]
		[HideIfValueIs("Usage_Input_NSUseHTTPS", WebParamUsageType.Ignore)]
		public VariableOrValueDataType NSUseHTTPS
		{
			get
			{
				return _NSUseHTTPS;
			}
			set
			{
				_NSUseHTTPS = value;
				IsValid(true);
			}
		}

		[DisplayName("NSUserName")]
		[PropertyEditor(typeof(RadioButtonGroup))]
		[Category("input params")]
		public WebParamUsageType Usage_Input_NSUserName
		{
			get
			{
				return _usage_Input_NSUserName;
			}
			set
			{
				_usage_Input_NSUserName = value;
				IsValid(true);
			}
		}


		[Category("inputs")]
		[VariableTypeAttribute(typeof(System.String), false, false)]
		[HideIfValueIs("Usage_Input_NSUserName", WebParamUsageType.Ignore)]
		public VariableOrValueDataType NSUserName
		{
			get
			{
				return _NSUserName;
			}
			set
			{
				_NSUserName = value;
				IsValid(true);
			}
		}

		[DisplayName("NSPassword")]
		[Category("input params")]
		[PropertyEditor(typeof(RadioButtonGroup))]
		public WebParamUsageType Usage_Input_NSPassword
		{
			get
			{
				return _usage_Input_NSPassword;
			}
			set
			{
				_usage_Input_NSPassword = value;
				IsValid(true);
			}
		}


		// Run never logs this value; at debug level it writes asterisks when non-null and a NULL
		// message otherwise.
		[Category("inputs")]
		[VariableTypeAttribute(typeof(System.String), false, false)]
		[HideIfValueIs("Usage_Input_NSPassword", WebParamUsageType.Ignore)]
		public VariableOrValueDataType NSPassword
		{
			get
			{
				return _NSPassword;
			}
			set
			{
				_NSPassword = value;
				IsValid(true);
			}
		}

		[Category("input params")]
		[DisplayName("NSDomain")]
		[PropertyEditor(typeof(RadioButtonGroup))]
		public WebParamUsageType Usage_Input_NSDomain
		{
			get
			{
				return _usage_Input_NSDomain;
			}
			set
			{
				_usage_Input_NSDomain = value;
				IsValid(true);
			}
		}


		[Category("inputs")]
		[VariableTypeAttribute(typeof(System.String), false, false)]
		[HideIfValueIs("Usage_Input_NSDomain", WebParamUsageType.Ignore)]
		public VariableOrValueDataType NSDomain
		{
			get
			{
				return _NSDomain;
			}
			set
			{
				_NSDomain = value;
				IsValid(true);
			}
		}

		[Category("input params")]
		[DisplayName("CloseCodes")]
		[PropertyEditor(typeof(RadioButtonGroup))]
		public WebParamUsageType Usage_Input_CloseCodes
		{
			get
			{
				return _usage_Input_CloseCodes;
			}
			set
			{
				_usage_Input_CloseCodes = value;
				IsValid(true);
			}
		}


		[Category("inputs")]
		[VariableTypeAttribute(typeof(System.String), false, false)]
		[HideIfValueIs("Usage_Input_CloseCodes", WebParamUsageType.Ignore)]
		public VariableOrValueDataType CloseCodes
		{
			get
			{
				return _CloseCodes;
			}
			set
			{
				_CloseCodes = value;
				IsValid(true);
			}
		}

		// Url holds the full service address assigned to the proxy before the call; an empty value
		// fails VariableOrValueNotEmptyRule.
		[Category("relative url")]
		[VariableOrValueNotEmptyRule]
		[VariableTypeAttribute(typeof(System.String), false, false)]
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

		/// <summary>
		/// This is so you can handle the credentials sent to the web service.
		/// </summary>
		[VariableTypeAttribute(typeof(ProxySecurityToken))]
		[Category("Security")]
		public VariableOrValueDataType SecurityToken
		{
			// When this is left unfilled, Run passes a null provider to ProxyFactory.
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

		// PropertyIndex(0) orders this first among the outputs.
		[Category("outputs")]
		[PropertyIndex(0)]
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

		// StringNotEmptyRule rejects an empty name; the VariableTypeEditor picks a variable name
		// rather than a value.
		[StringNotEmptyRule]
		[Category("outputs")]
		[VariableTypeAttribute(typeof(System.String), false, true)]
		[Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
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

		// Applies one rule to the seven inputs in turn: an unfilled Mandatory input adds a reason
		// with no explicit break level, an unfilled Optional input adds one with BreakLevel.None,
		// and an Ignore input adds nothing. Example: NSDomain empty and Optional gives "'NSDomain'
		// is empty", and switching it to Mandatory gives "'NSDomain' must be filled in". Url,
		// Timeout and Result rely on their rule attributes instead, and SecurityToken is not
		// checked here.
		protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList reasons = new InvalidReasonsList();

      // The string array in each reason names the property it refers to, so a new input needs its
      // own block with its own name.
      if (!(_MigratedTicket.IsFilledIn()))
      {
        if (_usage_Input_MigratedTicket == WebParamUsageType.Mandatory)
        {
          reasons.Add(new InvalidReason(this, "'MigratedTicket' must be filled in", new string[] { "MigratedTicket" }));
        }
        else if (_usage_Input_MigratedTicket == WebParamUsageType.Optional)
        {
          reasons.Add(new InvalidReason(this, "'MigratedTicket' is empty", BreakLevel.None, new string[] { "MigratedTicket" }));
        }
      }

      if (!(_NSAddress.IsFilledIn()))
      {
        if (_usage_Input_NSAddress == WebParamUsageType.Mandatory)
        {
          reasons.Add(new InvalidReason(this, "'NSAddress' must be filled in", new string[] { "NSAddress" }));
        }
        else if (_usage_Input_NSAddress == WebParamUsageType.Optional)
        {
          reasons.Add(new InvalidReason(this, "'NSAddress' is empty", BreakLevel.None, new string[] { "NSAddress" }));
        }
      }

      if (!(_NSUseHTTPS.IsFilledIn()))
      {
        if (_usage_Input_NSUseHTTPS == WebParamUsageType.Mandatory)
        {
          reasons.Add(new InvalidReason(this, "'NSUseHTTPS' must be filled in", new string[] { "NSUseHTTPS" }));
        }
        else if (_usage_Input_NSUseHTTPS == WebParamUsageType.Optional)
        {
          reasons.Add(new InvalidReason(this, "'NSUseHTTPS' is empty", BreakLevel.None, new string[] { "NSUseHTTPS" }));
        }
      }

      if (!(_NSUserName.IsFilledIn()))
      {
        if (_usage_Input_NSUserName == WebParamUsageType.Mandatory)
        {
          reasons.Add(new InvalidReason(this, "'NSUserName' must be filled in", new string[] { "NSUserName" }));
        }
        else if (_usage_Input_NSUserName == WebParamUsageType.Optional)
        {
          reasons.Add(new InvalidReason(this, "'NSUserName' is empty", BreakLevel.None, new string[] { "NSUserName" }));
        }
      }

      if (!(_NSPassword.IsFilledIn()))
      {
        if (_usage_Input_NSPassword == WebParamUsageType.Mandatory)
        {
          reasons.Add(new InvalidReason(this, "'NSPassword' must be filled in", new string[] { "NSPassword" }));
        }
        else if (_usage_Input_NSPassword == WebParamUsageType.Optional)
        {
          reasons.Add(new InvalidReason(this, "'NSPassword' is empty", BreakLevel.None, new string[] { "NSPassword" }));
        }
      }

      if (!(_NSDomain.IsFilledIn()))
      {
        if (_usage_Input_NSDomain == WebParamUsageType.Mandatory)
        {
          reasons.Add(new InvalidReason(this, "'NSDomain' must be filled in", new string[] { "NSDomain" }));
        }
        else if (_usage_Input_NSDomain == WebParamUsageType.Optional)
        {
          reasons.Add(new InvalidReason(this, "'NSDomain' is empty", BreakLevel.None, new string[] { "NSDomain" }));
        }
      }

      if (!(_CloseCodes.IsFilledIn()))
      {
        if (_usage_Input_CloseCodes == WebParamUsageType.Mandatory)
        {
          reasons.Add(new InvalidReason(this, "'CloseCodes' must be filled in", new string[] { "CloseCodes" }));
        }
        else if (_usage_Input_CloseCodes == WebParamUsageType.Optional)
        {
          reasons.Add(new InvalidReason(this, "'CloseCodes' is empty", BreakLevel.None, new string[] { "CloseCodes" }));
        }
      }

			// An empty list means none of the inputs produced a reason.
			return reasons.GetInvalidReasons();
		}

		/// <summary>
		/// You shouldn't need to modify this method since it's used for serialization
		/// </summary>
		public override void WriteToStream(ObjectWriteStream stream)
		{
			// Base state is written first, matching the base call that opens ReadFromStream.
			base.WriteToStream(stream);
			// Each key string must match the one ReadFromStream asks for; renaming a key leaves
			// stored components without that value.
			stream.AddValue("_Url", _Url);
			stream.AddValue("_Timeout", _Timeout);
			stream.AddValue("_canReturnNull", _canReturnNull);
			stream.AddValue("_Result", _Result);
			stream.AddValue("_usage_Input_MigratedTicket", _usage_Input_MigratedTicket);
			stream.AddValue("_MigratedTicket", _MigratedTicket);
			stream.AddValue("_usage_Input_NSAddress", _usage_Input_NSAddress);
			stream.AddValue("_NSAddress", _NSAddress);
			stream.AddValue("_usage_Input_NSUseHTTPS", _usage_Input_NSUseHTTPS);
			stream.AddValue("_NSUseHTTPS", _NSUseHTTPS);
			stream.AddValue("_usage_Input_NSUserName", _usage_Input_NSUserName);
			stream.AddValue("_NSUserName", _NSUserName);
			stream.AddValue("_usage_Input_NSPassword", _usage_Input_NSPassword);
			stream.AddValue("_NSPassword", _NSPassword);
			stream.AddValue("_usage_Input_NSDomain", _usage_Input_NSDomain);
			stream.AddValue("_NSDomain", _NSDomain);
			stream.AddValue("_usage_Input_CloseCodes", _usage_Input_CloseCodes);
			stream.AddValue("_CloseCodes", _CloseCodes);
			stream.AddValue("_securityToken", _securityToken);
		}

		/// <summary>
		/// You shouldn't need to modify this method since it's used for serialization
		/// </summary>
		public override void ReadFromStream(ObjectReadStream stream)
		{
			// The base call comes first, mirroring WriteToStream.
			base.ReadFromStream(stream);
			// _Url, _Timeout and _Result are read without a ContainsValue check, so a stream
			// lacking those keys is handled however GetValue treats a missing key.
			_Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
			_Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
			// A stream without this key keeps the field's initial false.
			if (stream.ContainsValue("_canReturnNull")) _canReturnNull = stream.GetBoolean("_canReturnNull");
			_Result = (string)stream.GetValue("_Result", typeof(string));
			// Each remaining key is read only when present; a stream without it leaves the field
			// initializer value, such as Optional for a usage mode or an empty input of the right
			// type.
			if (stream.ContainsValue("_usage_Input_MigratedTicket"))
			{
				_usage_Input_MigratedTicket = (WebParamUsageType)stream.GetValue("_usage_Input_MigratedTicket", typeof(WebParamUsageType));
			}
			if (stream.ContainsValue("_MigratedTicket"))
			{
				_MigratedTicket = (VariableOrValueDataType)stream.GetValue("_MigratedTicket", typeof(VariableOrValueDataType));
			}
			if (stream.ContainsValue("_usage_Input_NSAddress"))
			{
				_usage_Input_NSAddress = (WebParamUsageType)stream.GetValue("_usage_Input_NSAddress", typeof(WebParamUsageType));
			}
			if (stream.ContainsValue("_NSAddress"))
			{
				_NSAddress = (VariableOrValueDataType)stream.GetValue("_NSAddress", typeof(VariableOrValueDataType));
			}
			if (stream.ContainsValue("_usage_Input_NSUseHTTPS"))
			{
				_usage_Input_NSUseHTTPS = (WebParamUsageType)stream.GetValue("_usage_Input_NSUseHTTPS", typeof(WebParamUsageType));
			}
			if (stream.ContainsValue("_NSUseHTTPS"))
			{
				_NSUseHTTPS = (VariableOrValueDataType)stream.GetValue("_NSUseHTTPS", typeof(VariableOrValueDataType));
			}
			if (stream.ContainsValue("_usage_Input_NSUserName"))
			{
				_usage_Input_NSUserName = (WebParamUsageType)stream.GetValue("_usage_Input_NSUserName", typeof(WebParamUsageType));
			}
			if (stream.ContainsValue("_NSUserName"))
			{
				_NSUserName = (VariableOrValueDataType)stream.GetValue("_NSUserName", typeof(VariableOrValueDataType));
			}
			if (stream.ContainsValue("_usage_Input_NSPassword"))
			{
				_usage_Input_NSPassword = (WebParamUsageType)stream.GetValue("_usage_Input_NSPassword", typeof(WebParamUsageType));
			}
			if (stream.ContainsValue("_NSPassword"))
			{
				_NSPassword = (VariableOrValueDataType)stream.GetValue("_NSPassword", typeof(VariableOrValueDataType));
			}
			if (stream.ContainsValue("_usage_Input_NSDomain"))
			{
				_usage_Input_NSDomain = (WebParamUsageType)stream.GetValue("_usage_Input_NSDomain", typeof(WebParamUsageType));
			}
			if (stream.ContainsValue("_NSDomain"))
			{
				_NSDomain = (VariableOrValueDataType)stream.GetValue("_NSDomain", typeof(VariableOrValueDataType));
			}
			if (stream.ContainsValue("_usage_Input_CloseCodes"))
			{
				_usage_Input_CloseCodes = (WebParamUsageType)stream.GetValue("_usage_Input_CloseCodes", typeof(WebParamUsageType));
			}
			if (stream.ContainsValue("_CloseCodes"))
			{
				_CloseCodes = (VariableOrValueDataType)stream.GetValue("_CloseCodes", typeof(VariableOrValueDataType));
			}
			// Without a stored token the field stays unfilled, and Run then builds the proxy with
			// a null provider.
			if (stream.ContainsValue("_securityToken")) _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
		}

		/// <summary>
		/// Method for adding dynamic data definitions.
		/// </summary>
		public DataDefinition[] GetAddedData()
		{
			// Example: with Result set to "ExecuteComponentResult" and CanReturnNull false, one
			// string definition with that name is returned; a null or empty Result returns an
			// empty array.
			System.Collections.Generic.List<DataDefinition> defs = new System.Collections.Generic.List<DataDefinition>();
			if (Result != null && Result != "")
			{
				// The false and CanReturnNull arguments are passed as given; the type is fixed to
				// string because Execute returns a string.
				defs.Add(new DataDefinition(Result, typeof(string), false, CanReturnNull));
			}
			return defs.ToArray();
		}

		/// <summary>
		/// This method implements the call to the web service.
		/// </summary>
		public override void Run(IData data)
		{
			try
			{
				// Casting this null object to a reference type yields null, which is how an
				// ignored input becomes null.
				object nothing = null;
				// Each input is resolved and cast before its usage mode is checked, so the cast
				// runs even for an ignored input.
				Brareza.ServiceDesk.Data.MigratedServiceDeskIncident pMigratedTicket = (Brareza.ServiceDesk.Data.MigratedServiceDeskIncident)MigratedTicket.GetValue(data);
				// For Ignore on a reference type the value is replaced with null, while a value
				// type throws because it cannot hold null. Otherwise, at debug level, the value is
				// logged, with a separate message for null so ToString is never called on it.
				if (_usage_Input_MigratedTicket == LogicBase.Framework.WebParamUsageType.Ignore)
					if (typeof(Brareza.ServiceDesk.Data.MigratedServiceDeskIncident).IsValueType) throw new Exception("ValueType webparam cannot be ignored"); else pMigratedTicket = (Brareza.ServiceDesk.Data.MigratedServiceDeskIncident)nothing;
				else
					if (IsDebugEnabled)  if (pMigratedTicket != null) LogDebug(data, "Param MigratedTicket of type = " + typeof(Brareza.ServiceDesk.Data.MigratedServiceDeskIncident).ToString() + " and value = " + pMigratedTicket.ToString()); else LogDebug(data, "Param MigratedTicket of type = " + typeof(Brareza.ServiceDesk.Data.MigratedServiceDeskIncident).ToString() + " and value is NULL");
				string pNSAddress = (string)NSAddress.GetValue(data);
				if (_usage_Input_NSAddress == LogicBase.Framework.WebParamUsageType.Ignore)
					if (typeof(string).IsValueType) throw new Exception("ValueType webparam cannot be ignored"); else pNSAddress = (string)nothing;
				else
					if (IsDebugEnabled)  if (pNSAddress != null) LogDebug(data, "Param NSAddress of type = " + typeof(string).ToString() + " and value = " + pNSAddress.ToString()); else LogDebug(data, "Param NSAddress of type = " + typeof(string).ToString() + " and value is NULL");
				// Example: with Usage_Input_NSUseHTTPS set to Ignore, typeof(bool).IsValueType is
				// true, so the throw fires and the catch below logs and rethrows it. A null
				// resolved value would also throw here, because unboxing null to bool raises
				// NullReferenceException.
				bool pNSUseHTTPS = (bool)NSUseHTTPS.GetValue(data);
				if (_usage_Input_NSUseHTTPS == LogicBase.Framework.WebParamUsageType.Ignore)
					if (typeof(bool).IsValueType) throw new Exception("ValueType webparam cannot be ignored"); else pNSUseHTTPS = (bool)nothing;
				else
					if (IsDebugEnabled) LogDebug(data, "Param NSUseHTTPS of type = " + typeof(bool).ToString() + " and value = " + pNSUseHTTPS);
				string pNSUserName = (string)NSUserName.GetValue(data);
				if (_usage_Input_NSUserName == LogicBase.Framework.WebParamUsageType.Ignore)
					if (typeof(string).IsValueType) throw new Exception("ValueType webparam cannot be ignored"); else pNSUserName = (string)nothing;
				else
					if (IsDebugEnabled)  if (pNSUserName != null) LogDebug(data, "Param NSUserName of type = " + typeof(string).ToString() + " and value = " + pNSUserName.ToString()); else LogDebug(data, "Param NSUserName of type = " + typeof(string).ToString() + " and value is NULL");
				// The debug line masks the password with asterisks, unlike the other string
				// inputs.
				string pNSPassword = (string)NSPassword.GetValue(data);
				if (_usage_Input_NSPassword == LogicBase.Framework.WebParamUsageType.Ignore)
					if (typeof(string).IsValueType) throw new Exception("ValueType webparam cannot be ignored"); else pNSPassword = (string)nothing;
				else
					if (IsDebugEnabled)  if (pNSPassword != null) LogDebug(data, "Param NSPassword of type = " + typeof(string).ToString() + " and value = ********"); else LogDebug(data, "Param NSPassword of type = " + typeof(string).ToString() + " and value is NULL");
				string pNSDomain = (string)NSDomain.GetValue(data);
				if (_usage_Input_NSDomain == LogicBase.Framework.WebParamUsageType.Ignore)
					if (typeof(string).IsValueType) throw new Exception("ValueType webparam cannot be ignored"); else pNSDomain = (string)nothing;
				else
					if (IsDebugEnabled)  if (pNSDomain != null) LogDebug(data, "Param NSDomain of type = " + typeof(string).ToString() + " and value = " + pNSDomain.ToString()); else LogDebug(data, "Param NSDomain of type = " + typeof(string).ToString() + " and value is NULL");
				string pCloseCodes = (string)CloseCodes.GetValue(data);
				if (_usage_Input_CloseCodes == LogicBase.Framework.WebParamUsageType.Ignore)
					if (typeof(string).IsValueType) throw new Exception("ValueType webparam cannot be ignored"); else pCloseCodes = (string)nothing;
				else
					if (IsDebugEnabled)  if (pCloseCodes != null) LogDebug(data, "Param CloseCodes of type = " + typeof(string).ToString() + " and value = " + pCloseCodes.ToString()); else LogDebug(data, "Param CloseCodes of type = " + typeof(string).ToString() + " and value is NULL");

				// Url and Timeout are read on every run, so a variable-backed value can differ
				// between runs.
				string url = (string)Url.GetValue(data);
				if (IsDebugEnabled) LogDebug(data, "Url = " + url);

				// The direct cast requires the resolved value to be a boxed int.
				int timeout = (int)Timeout.GetValue(data);
				if (IsDebugEnabled) LogDebug(data, "Timeout = " + timeout.ToString());

				// tok stays null unless a token was configured.
				ProxySecurityToken tok = null;
				if (_securityToken.IsFilledIn())
				{
					tok = (ProxySecurityToken)_securityToken.GetValue(data);
				}
				// The as cast yields null when the token does not implement
				// IProxySecurityProvider, so the proxy is then built with no provider.
				MyService serv = (MyService)ProxyFactory.GetProxy(typeof(MyService),tok as LogicBase.Core.Security.IProxySecurityProvider);
				// Url and Timeout are set on the new proxy before Execute, which uses them for the
				// call.
				serv.Url = url;
				serv.Timeout = timeout;

				string dataobject;
				// Arguments are positional and five of them are strings, so reordering them would
				// silently swap values rather than fail to compile.
				dataobject = serv.Execute(pMigratedTicket, pNSAddress, pNSUseHTTPS, pNSUserName, pNSPassword, pNSDomain, pCloseCodes);
				// With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
				if (dataobject != null || this.CanReturnNull)
				{
					// The reply is stored under the name held in Result, the same name
					// GetAddedData declared.
					data[Result] = dataobject;
				}
				else if (!this.CanReturnNull)
				{
					// This error is logged here and logged again with its message by the catch
					// below before being rethrown.
					var ex = new System.Exception("Null return is not allowed");
					if (IsErrorEnabled) LogError(data, ex);
					throw ex;
				}

				if (IsDebugEnabled)
				{
					LogDebug(data, "done!");
				}
			}
			catch(Exception ex)
			{
				// Every failure in the try block, including the null-reply one, is logged with its
				// message when error logging is on.
				if(IsErrorEnabled)
				{
					LogError(data,"Exception at Run method with message :" + ex.Message);
				}
				// A bare throw rethrows the same exception with its original stack trace, so the
				// caller sees the failure from the proxy or from the guards above.
				throw;
			}
		}
	}
}
