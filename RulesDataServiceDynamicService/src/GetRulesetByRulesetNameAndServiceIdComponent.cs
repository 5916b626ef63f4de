/*
 * Calls a rules data web service to fetch one ruleset and exposes that call as a single-path
 * process component. Run reads the ruleset name and service id from process data and builds a
 * RulesDataService proxy with a URL, a timeout, an optional security token and an optional client
 * certificate. It then stores the RulesetData reply under the variable named by Result. Most
 * property setters re-run validation through IsValid(true), which feeds RunValidation.
 * WriteToStream and ReadFromStream persist the same fields under matching keys, and GetAddedData
 * declares the Result variable so later steps can read it.
 */
using System;
using System.Collections.Generic;

using System.Security.Cryptography.X509Certificates;
using System.Drawing.Design;
using System.ComponentModel;

using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Components;
using LogicBase.Core.Security;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Core.Utilities.DynamicType;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities;
using LogicBase.Framework;
using LogicBase.Components.Default.Security;

namespace RulesDataServiceDynamicService{
	/// <summary>
	/// Each PropertyPageJoin gathers the listed property categories onto one named property page,
	/// and PropertyPageOrder sets the order in which the pages appear.
	/// </summary>
	[VirtuosoComponentDescription]
	[PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" })]
	[PropertyPageJoin("Advanced", new string[] { "Others" })]
	[PropertyPageJoin("Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" })]
	[PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
	[PropertyPageJoin("Directory Service", new string[] { "Session" })]
	[PropertyPageOrder(new string[] { "Configuration", "Advanced", "Settings" })]
	public class GetRulesetByRulesetNameAndServiceIdComponent : AbstractSinglePathProcessComponent, IStorable, ISinglePathDataAdded
	{
		#region Methods

		// The Url default is applied only while the component is being designed, so a component
		// loaded at runtime gets its Url from ReadFromStream instead.
		public GetRulesetByRulesetNameAndServiceIdComponent()
			: base()
		{
            //If initial definition, set the Url
            if(DesignMode.IsInDesignMode){
                
                
                Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
            }   
        }

		#region IValidWithNofication Members

		// Builds the list of problems shown to the designer. A missing certificate find value is
		// Fatal. An empty input is an error when its usage is Required, a NotAnError notice when
		// it is Nillable, and not reported at all when it is Omit.
		protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList rl = new InvalidReasonsList();

            // The certificate check runs only when a client certificate is in use, because Run
            // reads FindValue only in that case.
            if (useClientCertificate)
            {
                if (_FindValue == null || !_FindValue.IsFilledIn())
                {
                    rl.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.Fatal,new string[] { "FindValue" }));
                }
            }            
            // For example, an empty rulesetName with the default Nillable usage yields only the
            // "'rulesetName' is empty" notice. With Required it yields "must be filled in",
            // created without an explicit BreakLevel.
            if(!_rulesetName.IsFilledIn()){
                if(_usage_Input_rulesetName == WebParamUsageType.Required){
                    rl.Add(new InvalidReason(this, "'rulesetName' must be filled in", new string[] { "rulesetName" }));
                }else if(_usage_Input_rulesetName == WebParamUsageType.Nillable){
                    rl.Add(new InvalidReason(this, "'rulesetName' is empty", BreakLevel.NotAnError, new string[] { "rulesetName" }));
                }
            }
            // Same usage rule as rulesetName, applied to serviceId.
            if(!_serviceId.IsFilledIn()){
                if(_usage_Input_serviceId == WebParamUsageType.Required){
                    rl.Add(new InvalidReason(this, "'serviceId' must be filled in", new string[] { "serviceId" }));
                }else if(_usage_Input_serviceId == WebParamUsageType.Nillable){
                    rl.Add(new InvalidReason(this, "'serviceId' is empty", BreakLevel.NotAnError, new string[] { "serviceId" }));
                }
            }
			return rl.GetInvalidReasons();
		}

		#endregion

		/// <summary>
		/// Persists the component properties into the stream.
		/// </summary>
		/// <param name="stream">The stream to which the component properties will be persisted.</param>
		public override void WriteToStream(ObjectWriteStream stream)
		{
			// The base state is written first. Every key here must match the key ReadFromStream
			// looks up; the certificate keys carry no leading underscore.
			base.WriteToStream(stream);
			stream.AddValue("_Url", _Url);
			stream.AddValue("_Timeout", _Timeout);
			stream.AddValue("_canReturnNull", _canReturnNull);
			stream.AddValue("_Result", _Result);
            stream.AddValue("_usage_Input_rulesetName", _usage_Input_rulesetName);
            stream.AddValue("_rulesetName", _rulesetName);
            stream.AddValue("_usage_Input_serviceId", _usage_Input_serviceId);
            stream.AddValue("_serviceId", _serviceId);
            stream.AddValue("StoreName", _StoreName);
            stream.AddValue("StoreLocation", _StoreLocation);
            stream.AddValue("FindType", _FindType);
            stream.AddValue("FindValue", _FindValue);
            stream.AddValue("useClientCertificate", useClientCertificate);
            stream.AddValue("_securityToken", _securityToken);
		}

		/// <summary>
		/// Reads the component properties from the stream.
		/// </summary>
		/// <param name="stream">The stream containing the component information.</param>
		public override void ReadFromStream(ObjectReadStream stream)
		{
			// The base state is read first to mirror WriteToStream. _Url, _Timeout and _Result are
			// read without a ContainsValue check. Every other key is guarded, so a stream that
			// lacks it keeps the field initializer's default.
			base.ReadFromStream(stream);
			_Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
			_Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
			// If the key is absent, _canReturnNull keeps its false default, so a null reply will
			// fail the run.
			if(stream.ContainsValue("_canReturnNull")){
				_canReturnNull = stream.GetBoolean("_canReturnNull");
			}
			_Result = (string)stream.GetValue("_Result", typeof(string));
            // If the usage keys are missing, both inputs stay Nillable by default.
            if (stream.ContainsValue("_usage_Input_rulesetName"))
            {
                _usage_Input_rulesetName = (WebParamUsageType)stream.GetValue("_usage_Input_rulesetName", typeof(WebParamUsageType));
            }
            if (stream.ContainsValue("_rulesetName"))
            {
                _rulesetName = (VariableOrValueDataType)stream.GetValue("_rulesetName", typeof(VariableOrValueDataType));
            }
            if (stream.ContainsValue("_usage_Input_serviceId"))
            {
                _usage_Input_serviceId = (WebParamUsageType)stream.GetValue("_usage_Input_serviceId", typeof(WebParamUsageType));
            }
            if (stream.ContainsValue("_serviceId"))
            {
                _serviceId = (VariableOrValueDataType)stream.GetValue("_serviceId", typeof(VariableOrValueDataType));
            }


            // If the certificate keys are absent, the settings fall back to StoreName.My,
            // StoreLocation.CurrentUser, FindBySubjectName and certificate use switched off.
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
            if (stream.ContainsValue("useClientCertificate"))
            {
                useClientCertificate = stream.GetBoolean("useClientCertificate");
            }

            // If this key is absent, the token stays an unfilled ProxySecurityToken slot, and Run
            // then passes null to ProxyFactory.
            if (stream.ContainsValue("_securityToken"))
            {
                _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
            }
        }

		#endregion

		#region ISinglePathDataAdded

		// Declares the one output variable this step adds: it is named by Result, typed
		// RulesetData, and nullable exactly when CanReturnNull is set. A null or empty Result
		// returns an empty array, so no variable is declared.
		public DataDefinition[] GetAddedData()
		{
			List<DataDefinition> ret=new List<DataDefinition>();
			if(Result!=null && Result!=""){
				ret.Add(new DataDefinition(Result, typeof(RulesetData), false, CanReturnNull));
			}

			return ret.ToArray();
		}

		#endregion

		// Resolves both inputs, URL, timeout and token against the current process data. It then
		// configures the proxy, optionally attaches a certificate, calls the service and stores
		// the reply. Any exception is logged and rethrown with its original stack intact.
		public override void Run(IData data)
		{
			try
			{
                // Stays null throughout; omitted parameters are overwritten with it so that the
                // service receives null for them.
                object webParamNullValue = null;

                // The value is read before the usage check, so GetValue runs even when the
                // parameter will be omitted.
                string rulesetNameValue = (string)rulesetName.GetValue(data);
                if (_usage_Input_rulesetName != WebParamUsageType.Omit)
                {
                    if (IsDebugEnabled)
                    {
                        if (rulesetNameValue != null)
                        {
                            LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "rulesetName", typeof(string), rulesetNameValue));
                        }
                        else
                        {
                            LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "rulesetName", typeof(string)));
                        }
                    }
                }
                else
                {
                    // string is a reference type, so this test is false and an omitted rulesetName
                    // is always sent as null rather than throwing.
                    if (typeof(string).IsValueType)
                    {
                        throw new Exception("ValueType webparam cannot be ignored");
                    }
                    else
                    {
                        rulesetNameValue = (string)webParamNullValue;
                    }
                }


                // Same handling as rulesetName: values are logged when debug is on, and an Omit
                // usage replaces the value with null.
                string serviceIdValue = (string)serviceId.GetValue(data);
                if (_usage_Input_serviceId != WebParamUsageType.Omit)
                {
                    if (IsDebugEnabled)
                    {
                        if (serviceIdValue != null)
                        {
                            LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "serviceId", typeof(string), serviceIdValue));
                        }
                        else
                        {
                            LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "serviceId", typeof(string)));
                        }
                    }
                }
                else
                {
                    if (typeof(string).IsValueType)
                    {
                        throw new Exception("ValueType webparam cannot be ignored");
                    }
                    else
                    {
                        serviceIdValue = (string)webParamNullValue;
                    }
                }



                string _proxyUrl = (string)Url.GetValue(data);
				if (IsDebugEnabled)
				{
					LogDebug(data, "Url = " + _proxyUrl);
				}
				// Timeout is cast straight to int; its field default is 30000.
				int _proxyTimeout = (int)Timeout.GetValue(data);
				if (IsDebugEnabled)
				{
					LogDebug(data, "Timeout = " + _proxyTimeout);
				}

				ProxySecurityToken _securityTokenToUse = null;
				// The token is only resolved when one has been configured; otherwise ProxyFactory
				// receives null.
				if (_securityToken.IsFilledIn())
				{
					_securityTokenToUse = (ProxySecurityToken)_securityToken.GetValue(data);                    
				}

				// The URL and timeout are assigned after ProxyFactory returns, so they override
				// whatever the factory set on the proxy.
				RulesDataService _proxy = (RulesDataService)ProxyFactory.GetProxy(typeof(RulesDataService), _securityTokenToUse);                
                _proxy.Url = _proxyUrl;
                _proxy.Timeout = _proxyTimeout;                    

                X509Store store;
                X509Certificate2Collection certs;
                // The store is opened read-only. Find is called with validOnly true, so only
                // certificates that pass validation can match. The first match is attached, and
                // zero matches throws, which the catch below logs and rethrows.
                if (useClientCertificate)
                {
                    store = new X509Store(StoreName, StoreLocation);
                    store.Open(OpenFlags.ReadOnly);

                    certs = store.Certificates.Find(FindType, FindValue.GetValue(data), true);
                    if (certs.Count < 1)
                        throw new Exception("Client Certificate is not found!");

                    _proxy.ClientCertificates.Add(certs[0]);
                }

				
                    // Each argument is the resolved input value, or null when its usage is Omit.
                    RulesetData _result=_proxy.GetRulesetByRulesetNameAndServiceId((string)rulesetNameValue,(string)serviceIdValue);					
					// With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
					if (_result != null || CanReturnNull)
					{
						// The reply is written under whatever variable name Result currently
						// holds, which is the same name GetAddedData declared.
						data[Result] = _result;
					}
					else if (!CanReturnNull)
					{
						// This is reached only for a null reply with CanReturnNull false. The
						// error is logged here and again by the outer catch before it propagates.
						Exception nonNullNullReturnEx = new Exception("Null return is not allowed");
						if (IsErrorEnabled)
						{
							LogError(data, nonNullNullReturnEx);
						}
						throw nonNullNullReturnEx;
					}
                				

				if (IsDebugEnabled)
				{
					LogDebug(data, "done!");
				}
			}
			catch (Exception ex)
			{
				if (IsErrorEnabled)
				{
					// Only the message is logged here, and the exception is rethrown unchanged.
					LogError(data, "Exception at " + "Run" + " method with message :" + ex.Message);
				}
				throw;
			}
		}

		#region Properties

		#region ProxyFields

		// Field defaults: a 30000 timeout, both inputs Nillable and unset, and a string-typed Url
		// slot that Run reads as the proxy address.
		private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), (30000));		
		private WebParamUsageType _usage_Input_rulesetName = WebParamUsageType.Nillable;
		private VariableOrValueDataType _rulesetName = new VariableOrValueDataType(typeof(string));		
		private WebParamUsageType _usage_Input_serviceId = WebParamUsageType.Nillable;
		private VariableOrValueDataType _serviceId = new VariableOrValueDataType(typeof(string));		
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));        
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken)); 
        // This is the default output variable name that GetAddedData declares and Run writes to.
        private string _Result = "GetRulesetByRulesetNameAndServiceIdComponentResult";
		#endregion

        #region Client Certificate
        // Client certificate use is off by default; the store, location and find type below matter
        // only when it is turned on.
        private bool useClientCertificate;
        private StoreName _StoreName = StoreName.My;
        private StoreLocation _StoreLocation = StoreLocation.CurrentUser;
        private X509FindType _FindType = X509FindType.FindBySubjectName;
        private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(string));
        #endregion


        // VariableOrValueNotEmptyRule makes an empty Timeout a validation problem, since Run casts
        // it to int unconditionally.
        [VariableType(typeof(int), false, false)]
        [VariableOrValueNotEmptyRule]
        [Category("Others")]
        public VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            set { _Timeout = value; IsValid(true); }
        }

        [PropertyEditor(typeof(RadioButtonGroup))]
        [Category("input params")]
        [DisplayName("rulesetName")]
        public WebParamUsageType Usage_Input_rulesetName
        {
            get { return _usage_Input_rulesetName; }
            set { _usage_Input_rulesetName = value; IsValid(true); }
        }

        // The input editor is hidden when its usage is Omit, because Run discards the value in
        // that case.
        [Category("inputs")]
        [HideIfValueIs("Usage_Input_rulesetName", WebParamUsageType.Omit)]
        [VariableType(typeof(string), false, false)]
        public VariableOrValueDataType rulesetName
        {
            get { return _rulesetName; }
            set { _rulesetName = value; IsValid(true); }
        }

        [Category("input params")]
        [DisplayName("serviceId")]
        [PropertyEditor(typeof(RadioButtonGroup))]
        public WebParamUsageType Usage_Input_serviceId
        {
            get { return _usage_Input_serviceId; }
            set { _usage_Input_serviceId = value; IsValid(true); }
        }

        [HideIfValueIs("Usage_Input_serviceId", WebParamUsageType.Omit)]
        [VariableType(typeof(string), false, false)]
        [Category("inputs")]
        public VariableOrValueDataType serviceId
        {
            get { return _serviceId; }
            set { _serviceId = value; IsValid(true); }
        }

        [Category("relative url")]
        [VariableType(typeof(string), false, false)]
        [VariableOrValueNotEmptyRule]
        public VariableOrValueDataType Url
        {
            get { return _Url; }
            set { _Url = value; IsValid(true); }
        }

        [Category("Security")]
        [VariableType(typeof(ProxySecurityToken))]
        public VariableOrValueDataType SecurityToken
        {
            get { return _securityToken; }
            set { _securityToken = value; IsValid(true); }
        }

        // Turning this on makes RunValidation require FindValue and makes Run search the
        // certificate store.
        [PropertyIndex(0)]
        [Category("Client Certificate")]
        public bool UseClientCertificate
        {
            get { return useClientCertificate; }
            set { useClientCertificate = value; IsValid(true); }
        }

        // Unlike most setters, StoreName, StoreLocation and FindType do not call IsValid, and
        // RunValidation does not inspect them.
        [PropertyIndex(1)]
        [Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
        public StoreName StoreName
        {
            get { return _StoreName; }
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
        [Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
        public X509FindType FindType
        {
            get { return _FindType; }
            set { _FindType = value; }
        }

        // The search term passed to X509Certificate2Collection.Find together with FindType. It is
        // resolved against process data at run time.
        [PropertyIndex(4)]
        [Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
        [VariableType(typeof(string))]
        public VariableOrValueDataType FindValue
		{
            get { return _FindValue; }
            set { _FindValue = value; IsValid(true); }
		}


		// This one flag controls both whether the declared output variable is nullable and whether
		// Run accepts a null reply.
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

		// StringNotEmptyRule flags an empty name. An empty name would also make GetAddedData
		// declare nothing while Run still writes data[Result].
		[Category("outputs")]
		[Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
		[StringNotEmptyRule]
		[VariableType(typeof(RulesetData), false, true)]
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


		// With the false default, a null service reply makes Run throw "Null return is not
		// allowed".
		private bool _canReturnNull = false;

		#endregion	
	}
}
