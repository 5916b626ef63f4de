/*
 * Makes one call to ListRulesetsForServiceId on a RulesDataService proxy, packaged as a
 * single-path process component with one string input, serviceId. Run first works out the
 * serviceId argument from its usage mode, then resolves Url, Timeout and an optional
 * SecurityToken, builds the proxy, and can attach a client certificate from an X509 store. It then
 * stores the RulesetData array reply in the variable named by Result. GetAddedData declares that
 * variable to the designer with CanReturnNull as its nullability. RunValidation checks the
 * certificate and serviceId settings, and WriteToStream and ReadFromStream persist all settings
 * under matching string keys.
 */
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Security;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.DynamicType;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Framework;
using LogicBase.Components.Default.Security;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel;
using System;

namespace RulesDataServiceDynamicService
{
    [PropertyPageJoin("Directory Service",new string[]{"Session"})]
    [PropertyPageJoin("Configuration",new string[]{"relative url","headers","inputs","outputs"})]
    [PropertyPageJoin("Advanced",new string[]{"Others"})]
    [PropertyPageOrder(new string[]{"Configuration","Advanced","Settings"})]
    [VirtuosoComponentDescription]
    [PropertyPageJoin("Security",new string[]{"Client Credentials", "Service Credentials","Request","Response","Fault","More Security"})]
    [PropertyPageJoin("Params Usage",new string[]{"input params", "output params"})]
    public class ListRulesetsForServiceIdComponent : AbstractSinglePathProcessComponent, ISinglePathDataAdded
    {
        // Either a fixed Int32 or a variable; Run resolves it each execution and passes the
        // number, 30000 by default, to the proxy's Timeout.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(System.Int32), 30000);
        [VariableOrValueNotEmptyRule]
		[Category("Others")]
        [VariableType(typeof(System.Int32),false,false)]
        public VariableOrValueDataType Timeout{
            get{return _Timeout;}
            set{_Timeout = value;IsValid(true);}
        }
        // Selects how serviceId is supplied; the default is Variable, and ByReference both hides
        // the serviceId box and makes Run send null instead of the resolved value.
        WebParamUsageType _usage_Input_serviceId = WebParamUsageType.Variable;
		[Category("input params")] 
        [PropertyEditor(typeof(RadioButtonGroup))] 	
		[DisplayName("serviceId")]
        public WebParamUsageType Usage_Input_serviceId   
        {
            get { return _usage_Input_serviceId; }
            set { _usage_Input_serviceId = value; IsValid(true);}
        }
		
		// Holds the serviceId as a literal string or a variable name; RunValidation judges its
		// emptiness differently per usage mode.
		VariableOrValueDataType _serviceId = new VariableOrValueDataType(
typeof(System.String));
		[Category("inputs")]						
		[HideIfValueIs("Usage_Input_serviceId",WebParamUsageType.ByReference)]
		[VariableType(typeof(System.String), false, false)]
		public VariableOrValueDataType serviceId
		{
			get { return _serviceId; }
			set { _serviceId = value; IsValid(true);}
		}
		
		// No default outside design mode; the constructor fills one only in the designer, and Run
		// overrides the proxy's address with the resolved value.
		private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(System.String));
        [VariableOrValueNotEmptyRule]
		[Category("relative url")]
        [VariableType(typeof(System.String),false,false)]
        public VariableOrValueDataType Url{
            get{return _Url;}
            set{_Url = value;IsValid(true);}
        }
// Optional: when not filled in, Run hands ProxyFactory a null token.
private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
		[Category("Security")]
		[VariableType(typeof(ProxySecurityToken))]
		public VariableOrValueDataType SecurityToken
		{
			get { return _securityToken; }
			set { _securityToken = value; IsValid(true);}
		}
		// Turns on the certificate lookup in Run and the FindValue check in RunValidation, and
		// when false hides the four store settings below.
		private bool useClientCertificate = false;
        
        [Category("Client Certificate")]
        [PropertyIndex(0)]
        public bool UseClientCertificate
        {
            get{return useClientCertificate;}
            set{useClientCertificate = value;IsValid(true);}
        }
        
        // StoreName, StoreLocation and FindType are enums whose setters, unlike the rest, do not
        // call IsValid(true).
        private StoreName _StoreName = StoreName.My;
        [Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
        [PropertyIndex(1)]
        public StoreName StoreName
        {
            get{return _StoreName;}
            set{_StoreName = value;}
        }

        private StoreLocation _StoreLocation = StoreLocation.CurrentUser;
        [Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
        [PropertyIndex(2)]
        public StoreLocation StoreLocation
        {
            get{return _StoreLocation;}
            set{_StoreLocation = value;}
        }

        private X509FindType _FindType = X509FindType.FindBySubjectName;
        [Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
        [PropertyIndex(3)]
        public X509FindType FindType
        {
            get{return _FindType;}
            set{_FindType = value;}
        }

        // Resolved per run and used as the search value for Find, interpreted according to
        // FindType.
        private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(System.String));
        [Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
        [PropertyIndex(4)]
        [VariableType(typeof(System.String))]
        public VariableOrValueDataType FindValue
        {
            get{return _FindValue;}
            set{_FindValue = value;IsValid(true);}
        }
					// When false, a null reply makes Run fail. When true, a null reply is stored in
					// the Result variable.
					private bool _canReturnNull = false;
			[Category("outputs")]
			[PropertyIndex(0)]
			public bool CanReturnNull
			{
				get{return _canReturnNull;}
				set{_canReturnNull = value;IsValid(true);}
			}
	// Name of the variable that receives the reply; left empty, GetAddedData declares nothing.
	private String _Result = "ListRulesetsForServiceIdComponentResult";
		[Category("outputs")]
		[VariableType(typeof(RulesetData),true,true)] 
		[StringNotEmptyRule]
		[Editor(typeof(VariableTypeEditor),typeof(UITypeEditor))]
		public String Result
		{
			get { return _Result; }
			set { _Result = value; IsValid(true);}
		}
		public ListRulesetsForServiceIdComponent()
        {
            // The local default address is set only while running inside the designer.
            if (DesignMode.IsInDesignMode)
            {
                Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
            }
        }

		protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList reasons = new InvalidReasonsList();
			// A MustFix reason is raised when certificates are enabled but FindValue is null or
			// empty.
			if (useClientCertificate)
			{
				if (_FindValue == null || !_FindValue.IsFilledIn())
					reasons.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.MustFix, 
 nameof(FindValue)));
			}
			
					// When serviceId is empty: AssignValueToVariable adds a reason with no
					// explicit break level, Variable adds a NoBreak warning, and ByReference adds
					// nothing because Run sends null anyway.
					if(!_serviceId.IsFilledIn())
		{
			if(_usage_Input_serviceId == LogicBase.Framework.WebParamUsageType.AssignValueToVariable)
				reasons.Add(new InvalidReason(this, "'serviceId' must be filled in", 
nameof(serviceId)));
			else if(_usage_Input_serviceId == LogicBase.Framework.WebParamUsageType.Variable)
reasons.Add(new InvalidReason(this, "'serviceId' is empty", BreakLevel.NoBreak, 
nameof(serviceId)));

		}
		
			return reasons.GetInvalidReasons();
		}

		public override void WriteToStream(ObjectWriteStream stream)
		{
			// Base state goes first, matching the order in ReadFromStream.
			base.WriteToStream(stream);
			stream.AddValue("_Url", this._Url);
			
			stream.AddValue("_Timeout", this._Timeout);
			
			stream.AddValue("_canReturnNull", this._canReturnNull);
			stream.AddValue("_Result", this._Result);
			// The usage mode and serviceId are written next to the other settings and read back
			// under the same key names.
			stream.AddValue("_usage_Input_serviceId", this._usage_Input_serviceId);
			stream.AddValue("_serviceId", this._serviceId);
								
			stream.AddValue("StoreName", this._StoreName);
			stream.AddValue("StoreLocation", this._StoreLocation);
			stream.AddValue("FindType", this._FindType);
			stream.AddValue("FindValue", this._FindValue);
			
			stream.AddValue("useClientCertificate", this.useClientCertificate);
			
			stream.AddValue("_securityToken", this._securityToken);
		}

		public override void ReadFromStream(ObjectReadStream stream)
		{
			base.ReadFromStream(stream);
			this._Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
			this._Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
			if(stream.ContainsValue("_canReturnNull")) this._canReturnNull = stream.GetBoolean("_canReturnNull");
			
			this._Result = (String)stream.GetValue("_Result", typeof(String));
			// Guarded like the certificate keys, so a stream without these entries keeps the
			// Variable mode and an empty serviceId from the initializers.
			if(stream.ContainsValue("_usage_Input_serviceId")) this._usage_Input_serviceId = 
(WebParamUsageType)stream.GetValue("_usage_Input_serviceId", 
typeof(WebParamUsageType));
			if(stream.ContainsValue("_serviceId")) this._serviceId = (VariableOrValueDataType)stream.GetValue("_serviceId", typeof(VariableOrValueDataType));
						
			if(stream.ContainsValue("StoreName")) this._StoreName = stream.GetValue<StoreName>("StoreName");
			if(stream.ContainsValue("StoreLocation")) this._StoreLocation = stream.GetValue<StoreLocation>("StoreLocation");
			if(stream.ContainsValue("FindType")) this._FindType = stream.GetValue<X509FindType>("FindType");
			if(stream.ContainsValue("FindValue")) this._FindValue = stream.GetValue<VariableOrValueDataType>("FindValue");
			
			if(stream.ContainsValue("useClientCertificate")) this.useClientCertificate = stream.GetBoolean("useClientCertificate");
			
			if(stream.ContainsValue("_securityToken")) this._securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
		}
				#region ISinglePathDataAdded Members

		public DataDefinition[] GetAddedData()
		{
			List<DataDefinition> addedData = new List<DataDefinition>();
			if(Result != null && Result != "")
				addedData.Add(new DataDefinition(Result, typeof(RulesetData), true, CanReturnNull));

			return addedData.ToArray();
		}

		#endregion
		
		#region AbstractSinglePathProcessComponent Members
		
		public override void Run(IData data)
		{
			try{
							// Always null; it is the value substituted for serviceId in
							// ByReference mode.
							object ignored = null;
				
				// The value is resolved before the usage mode is checked, so GetValue runs even
				// when the result is about to be discarded.
				string serviceId_p = (string)serviceId.GetValue(data);
				// Outside ByReference the resolved value is sent as is, and in debug mode it is
				// logged, including an explicit NULL message when it resolved to null.
				if(Usage_Input_serviceId != WebParamUsageType.ByReference)
				{
					if(IsDebugEnabled) 
					{
						if(serviceId_p != null)
							LogDebug(data, "Param " + "serviceId" + " of type = " + typeof(string) + " and value = " + serviceId_p);
						else
							LogDebug(data, "Param " + "serviceId" + " of type = " + typeof(string) + " and value is NULL");
					}
				}
				else 
				{
					// String is a reference type, so this test is false and the branch just
					// replaces serviceId_p with null.
					if(typeof(System.String).IsValueType)
						throw new Exception("ValueType webparam cannot be ignored");
					serviceId_p = (string)ignored;
				}
			
							string wsUrl = (string)Url.GetValue(data);
				if(IsDebugEnabled) LogDebug(data, "Url = " + wsUrl);
				
				int timeout  = (int)Timeout.GetValue(data);
				if(IsDebugEnabled) LogDebug(data, "Timeout = " + timeout.ToString());
			
			  	ProxySecurityToken securityToken = null;
				if(_securityToken.IsFilledIn())
					securityToken = (ProxySecurityToken)_securityToken.GetValue(data);
				// The proxy is built before Url and Timeout are assigned, so those two settings
				// win over anything the factory set.
				RulesDataService service = (RulesDataService)ProxyFactory.GetProxy(typeof(RulesDataService), securityToken);
				  
				service.Url = wsUrl;
	            service.Timeout = timeout;
                X509Store store;
                X509Certificate2Collection certificateCollection;
                if (useClientCertificate)
                {
                    store = new X509Store(StoreName, StoreLocation);
                    store.Open(OpenFlags.ReadOnly);
                    // Passing true keeps only certificates that validate, so an expired or
                    // untrusted match leads to the not-found exception; the first of several
                    // matches is used.
                    certificateCollection = store.Certificates.Find(FindType, FindValue.GetValue(data), true);
                    if (certificateCollection.Count < 1)
                        throw new Exception("Client Certificate is not found!");
                    service.ClientCertificates.Add(certificateCollection[0]);
                }

				// serviceId_p is the resolved string, or null in ByReference mode; the proxy call
				// receives it unchanged.
				RulesetData[] responce = 
					service.ListRulesetsForServiceId(serviceId_p);
					
								
				// A non-null reply is stored; a null reply is stored only when CanReturnNull is
				// on, and otherwise it is logged and thrown.
				if (responce != null  || CanReturnNull)
				{
    				data[Result] = responce;
				}
				else if(!CanReturnNull) 
				{
				    Exception ex = new Exception("Null return is not allowed");
                    if (IsErrorEnabled) 
                        LogError(data, ex);
				    throw ex;
				}
				
							if(IsDebugEnabled) LogDebug(data, "done!");
			}
			catch(System.Exception e)
			{
				if (IsErrorEnabled) LogError(data, "Exception at Run method with message :" + e.Message);
				// Rethrows the original exception after logging, keeping its stack trace for the
				// caller.
				throw;
			}
		}

		#endregion
	}
}
