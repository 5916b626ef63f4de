/*
 * Makes one call to ListAllRulesets on a RulesDataService proxy, packaged as a single-path process
 * component whose settings are edited in a property sheet and saved with the workflow. Run
 * resolves Url, Timeout and an optional SecurityToken against the current IData and builds the
 * proxy from them. It can also attach a client certificate found in an X509 store, then writes the
 * returned RulesetData array into the variable named by Result. GetAddedData announces that same
 * variable, taking its nullability from CanReturnNull. WriteToStream and ReadFromStream persist
 * every setting under fixed string keys, and the keys in the two methods must match.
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
using System.ComponentModel;
using System.Drawing.Design;
using System.Security.Cryptography.X509Certificates;
using System;

namespace RulesDataServiceDynamicService
{
	[PropertyPageJoin("Directory Service",new string[]{"Session"})]
	[PropertyPageJoin("Params Usage",new string[]{"input params", "output params"})]
	[PropertyPageJoin("Configuration",new string[]{"relative url","headers","inputs","outputs"})]
	[PropertyPageJoin("Advanced",new string[]{"Others"})]
	[PropertyPageJoin("Security",new string[]{"Client Credentials", "Service Credentials","Request","Response","Fault","More Security"})]
    [PropertyPageOrder(new string[]{"Configuration","Advanced","Settings"})]
    [VirtuosoComponentDescription]
	public class ListAllRulesetsComponent : AbstractSinglePathProcessComponent, ISinglePathDataAdded
	{
		// Holds either a fixed Int32 or a variable name; Run resolves it per execution and copies
		// the number, 30000 unless changed, straight into the proxy's Timeout.
		private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(System.Int32), 30000);
        [VariableOrValueNotEmptyRule]
		[Category("Others")]
        [VariableType(typeof(System.Int32),false,false)]
        public VariableOrValueDataType Timeout{
            get{return _Timeout;}
            set{_Timeout = value;IsValid(true);}
        }
		// Only a design-mode default is ever filled in, in the constructor; at run time the
		// resolved string replaces whatever address the proxy was created with.
		private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(System.String));
        [VariableOrValueNotEmptyRule]
		[Category("relative url")]
        [VariableType(typeof(System.String),false,false)]
        public VariableOrValueDataType Url{
            get{return _Url;}
            set{_Url = value;IsValid(true);}
        }
// Optional: Run resolves it only when IsFilledIn is true, so an empty setting makes ProxyFactory
// receive a null token.
private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
		[Category("Security")]
		[VariableType(typeof(ProxySecurityToken))]
		public VariableOrValueDataType SecurityToken
		{
			get { return _securityToken; }
			set { _securityToken = value; IsValid(true);}
		}
		// Drives three things: the certificate lookup in Run, the FindValue check in
		// RunValidation, and the hiding of the four store settings below when it is false.
		private bool useClientCertificate = false;
        
        [Category("Client Certificate")]
        [PropertyIndex(0)]
        public bool UseClientCertificate
        {
            get{return useClientCertificate;}
            set{useClientCertificate = value;IsValid(true);}
        }
        
        // StoreName, StoreLocation and FindType are plain enums whose setters, unlike the other
        // settings, do not call IsValid(true).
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

        // Resolved against the run's data and passed as the search value to
        // X509Certificate2Collection.Find; its meaning follows FindType, for example a subject
        // name under the default FindBySubjectName.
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
	// When false, a null reply makes Run fail. When true, it is stored in Result.
	private bool _canReturnNull = false;
		[Category("outputs")]
		[PropertyIndex(0)]
		public bool CanReturnNull
		{
			get{return _canReturnNull;}
			set{_canReturnNull = value;IsValid(true);}
		}
	// Names the process variable that receives the reply; an empty name makes GetAddedData declare
	// nothing.
	private String _Result = "ListAllRulesetsComponentResult";
		[Category("outputs")]
		[VariableType(typeof(RulesetData),true,true)] 
		[StringNotEmptyRule]
		[Editor(typeof(VariableTypeEditor),typeof(UITypeEditor))]
		public String Result
		{
			get { return _Result; }
			set { _Result = value; IsValid(true);}
		}
		public ListAllRulesetsComponent()
        {
            // The local default address is applied only while the designer is running, so a
            // component created at run time keeps an empty Url unless loaded from a stream.
            if (DesignMode.IsInDesignMode)
            {
                Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
            }
        }

		// Covers only the certificate rule: with UseClientCertificate on and FindValue null or
		// empty, a MustFix reason names FindValue; with it off, the list comes back empty.
		protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList reasons = new InvalidReasonsList();
			if (useClientCertificate)
			{
				if (_FindValue == null || !_FindValue.IsFilledIn())
					reasons.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.MustFix, 
 nameof(FindValue)));
			}
			return reasons.GetInvalidReasons();
		}

		public override void WriteToStream(ObjectWriteStream stream)
		{
			// The base class writes its own state first, and ReadFromStream reads the base in the
			// same order before these keys.
			base.WriteToStream(stream);
			stream.AddValue("_Url", this._Url);
			
			stream.AddValue("_Timeout", this._Timeout);
			
			stream.AddValue("_canReturnNull", this._canReturnNull);
			stream.AddValue("_Result", this._Result);
						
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
			// _Url, _Timeout and _Result are read without a ContainsValue check; every other key
			// is guarded, so a stream lacking it leaves the field's initializer value in place.
			this._Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
			this._Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
			if(stream.ContainsValue("_canReturnNull")) this._canReturnNull = stream.GetBoolean("_canReturnNull");
			
			this._Result = (String)stream.GetValue("_Result", typeof(String));
						
			if(stream.ContainsValue("StoreName")) this._StoreName = stream.GetValue<StoreName>("StoreName");
			if(stream.ContainsValue("StoreLocation")) this._StoreLocation = stream.GetValue<StoreLocation>("StoreLocation");
			if(stream.ContainsValue("FindType")) this._FindType = stream.GetValue<X509FindType>("FindType");
			if(stream.ContainsValue("FindValue")) this._FindValue = stream.GetValue<VariableOrValueDataType>("FindValue");
			
			if(stream.ContainsValue("useClientCertificate")) this.useClientCertificate = stream.GetBoolean("useClientCertificate");
			
			if(stream.ContainsValue("_securityToken")) this._securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
		}
				#region ISinglePathDataAdded Members

		// With the default Result name and CanReturnNull false this yields one RulesetData
		// definition marked not nullable; a null or empty Result yields an empty array.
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
				
				// Each value is resolved from data on every run, so a variable-bound Url or
				// Timeout can differ between executions.
				string wsUrl = (string)Url.GetValue(data);
				if(IsDebugEnabled) LogDebug(data, "Url = " + wsUrl);
				
				int timeout  = (int)Timeout.GetValue(data);
				if(IsDebugEnabled) LogDebug(data, "Timeout = " + timeout.ToString());
			
			  	ProxySecurityToken securityToken = null;
				if(_securityToken.IsFilledIn())
					securityToken = (ProxySecurityToken)_securityToken.GetValue(data);
				// The proxy is created first and its Url and Timeout are set afterwards,
				// overriding whatever the factory put there.
				RulesDataService service = (RulesDataService)ProxyFactory.GetProxy(typeof(RulesDataService), securityToken);
				  
				service.Url = wsUrl;
	            service.Timeout = timeout;
                X509Store store;
                X509Certificate2Collection certificateCollection;
                if (useClientCertificate)
                {
                    store = new X509Store(StoreName, StoreLocation);
                    store.Open(OpenFlags.ReadOnly);
                    // The final true restricts Find to certificates that pass validation, so an
                    // expired or untrusted match counts as not found and raises the exception
                    // below; with several matches only the first is attached.
                    certificateCollection = store.Certificates.Find(FindType, FindValue.GetValue(data), true);
                    if (certificateCollection.Count < 1)
                        throw new Exception("Client Certificate is not found!");
                    service.ClientCertificates.Add(certificateCollection[0]);
                }

				RulesetData[] responce = 
					service.ListAllRulesets();
					
								
				// Three outcomes: a non-null reply is stored; a null reply with CanReturnNull on
				// stores null; a null reply with it off is logged and thrown.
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
				// A bare throw rethrows the original exception with its stack trace after logging
				// its message.
				throw;
			}
		}

		#endregion
	}
}
