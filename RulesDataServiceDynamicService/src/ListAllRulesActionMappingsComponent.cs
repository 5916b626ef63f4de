/*
 * Calls the ListAllRulesActionMappings operation of a RulesDataService proxy and stores the
 * returned RuleActionMapping array in the run's data, under the variable name held in Result. The
 * configured properties are checked by RunValidation, saved and loaded by WriteToStream and
 * ReadFromStream, and resolved against the run's data inside Run. GetAddedData tells the
 * surrounding process which output variable the component adds. Run builds the proxy, applies the
 * URL and timeout, and may attach a client certificate taken from a local X509 store. It then
 * makes the call and applies the CanReturnNull rule to a null reply.
 */
namespace RulesDataServiceDynamicService {
  
  [global::LogicBase.Core.PropertySheets.PropertyPageJoin("Configuration", new string[]{"relative url", "headers", "inputs", "outputs"})]
  [global::LogicBase.Core.PropertySheets.PropertyPageJoin("Advanced", new string[]{"Others"})]
  [global::LogicBase.Core.PropertySheets.PropertyPageJoin("Security", new string[]{"Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security"})]
  [global::LogicBase.Core.PropertySheets.PropertyPageOrder("Configuration", "Advanced", "Settings")]
  [global::LogicBase.Core.Utilities.DynamicType.VirtuosoComponentDescription()]
  [global::LogicBase.Core.PropertySheets.PropertyPageJoin("Params Usage", new string[]{"input params", "output params"})]
  [global::LogicBase.Core.PropertySheets.PropertyPageJoin("Directory Service", new string[] {"Session"})]
  public class ListAllRulesActionMappingsComponent : global::LogicBase.Core.AbstractSinglePathProcessComponent, global::LogicBase.Core.ISinglePathDataAdded, global::LogicBase.Framework.IStorable {
    
    // Fallback for the Timeout property; Run passes the resolved value straight to proxy.Timeout
    // without converting it.
    private const int DEFAULT_TIMEOUT = 30000;
  	// Holds either a fixed int or a reference to a process variable; Run resolves it with
  	// GetValue(data) on each call and casts the result to int.
  	private global::LogicBase.Core.Data.DataTypes.VariableOrValueDataType _Timeout = new global::LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(int), DEFAULT_TIMEOUT);
    [global::System.ComponentModel.Category("Others")]
  	[global::LogicBase.Core.Data.DataTypes.VariableOrValueNotEmptyRuleAttribute()]
  	[global::LogicBase.Core.VariableType(typeof(int), false, false)]
  	public global::LogicBase.Core.Data.DataTypes.VariableOrValueDataType Timeout {
  		get { return _Timeout;}
  		// Each setter that calls IsValid(true) refreshes the component's validation state as soon
  		// as the property changes.
  		set { _Timeout = value; IsValid(true); }
  	}
    
    
  	// Applied only by the constructor, and only in design mode.
  	private const string DEFAULT_URL = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
  	// Starts with no value. Outside design mode it stays empty until it is set or read back from a
  	// stream.
  	private global::LogicBase.Core.Data.DataTypes.VariableOrValueDataType _Url = new global::LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
    [global::System.ComponentModel.Category("relative url")]
  	[global::LogicBase.Core.VariableType(typeof(string), false, false)]
    [global::LogicBase.Core.Data.DataTypes.VariableOrValueNotEmptyRuleAttribute()]
  	public global::LogicBase.Core.Data.DataTypes.VariableOrValueDataType Url {
  		get { return _Url;}
  		set { _Url = value; IsValid(true); }
  	}

    public ListAllRulesActionMappingsComponent() {
      // Outside the designer the constructor sets no default, so a component loaded at run time
      // depends on the _Url value read in ReadFromStream.
      if (global::LogicBase.Core.Utilities.DesignMode.IsInDesignMode) {
        Url.DefaultValue = DEFAULT_URL;
      }
    }
    
    // Optional. Run reads it only when IsFilledIn is true; otherwise it passes null to
    // ProxyFactory.GetProxy.
    private global::LogicBase.Core.Data.DataTypes.VariableOrValueDataType _securityToken = new global::LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken));
    [global::LogicBase.Core.VariableType(typeof(global::LogicBase.Components.Default.Security.ProxySecurityToken))]
    [global::System.ComponentModel.Category("Security")]
    public global::LogicBase.Core.Data.DataTypes.VariableOrValueDataType SecurityToken {
  		get { return _securityToken;}
      set { _securityToken = value; IsValid(true); }
    }

    // Gates the whole certificate path. HideIfValueIs hides the four certificate properties when
    // it is false, RunValidation demands FindValue only when it is true, and Run opens a store
    // only when it is true.
    bool useClientCertificate;
    [global::LogicBase.Core.PropertySheets.PropertyIndex(0)]
    [global::System.ComponentModel.Category("Client Certificate")]
    public bool UseClientCertificate {
      get {
        return this.useClientCertificate;
      }
      set {
        this.useClientCertificate = value;
        this.IsValid(true);
      }
    }

    // StoreName, StoreLocation and FindType are plain enums rather than variable-or-value types,
    // so they are fixed at design time. Their setters do not revalidate because RunValidation
    // never reads them.
    global::System.Security.Cryptography.X509Certificates.StoreName _StoreName = global::System.Security.Cryptography.X509Certificates.StoreName.My;
    [global::LogicBase.Core.PropertySheets.PropertyIndex(1)]
    [global::System.ComponentModel.Category("Client Certificate")]
    [global::LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("UseClientCertificate", false)]
    public global::System.Security.Cryptography.X509Certificates.StoreName StoreName {
  		get { return _StoreName;}
  		set { _StoreName = value;}
  	}
    
    global::System.Security.Cryptography.X509Certificates.StoreLocation _StoreLocation = global::System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser;
    [global::LogicBase.Core.PropertySheets.PropertyIndex(2)]
    [global::System.ComponentModel.Category("Client Certificate")]
    [global::LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("UseClientCertificate", false)]
    public global::System.Security.Cryptography.X509Certificates.StoreLocation StoreLocation {
      get { return _StoreLocation;}
      set { _StoreLocation = value; }
    }

    global::System.Security.Cryptography.X509Certificates.X509FindType _FindType = global::System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectName;
    [global::LogicBase.Core.PropertySheets.PropertyIndex(3)]
    [global::System.ComponentModel.Category("Client Certificate")]
    [global::LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("UseClientCertificate", false)]
    public global::System.Security.Cryptography.X509Certificates.X509FindType FindType {
      get { return _FindType;}
      set { _FindType = value; }
    }

    // Resolved against the run's data in Run and passed to X509Certificate2Collection.Find as the
    // value to match under FindType, for example a subject name under FindBySubjectName.
    global::LogicBase.Core.Data.DataTypes.VariableOrValueDataType _FindValue = new global::LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
    [global::LogicBase.Core.VariableType(typeof(string))]
    [global::LogicBase.Core.PropertySheets.PropertyIndex(4)]
    [global::System.ComponentModel.Category("Client Certificate")]
    [global::LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("UseClientCertificate", false)]
    public global::LogicBase.Core.Data.DataTypes.VariableOrValueDataType FindValue {
      get { return _FindValue;}
      set { _FindValue = value; IsValid(true); }
    }

  	// Used in two places: GetAddedData passes it as the nullability of the declared output
  	// variable, and Run reads it to decide whether a null reply is stored or rejected.
  	global::System.Boolean _canReturnNull = false;
  	/// <summary>
  	/// CanReturnNull
  	/// </summary>
    [global::LogicBase.Core.PropertySheets.PropertyIndex(0)]
    [global::System.ComponentModel.Category("outputs")]
  	public global::System.Boolean CanReturnNull {
  		get { return _canReturnNull;}
  		set { _canReturnNull = value; IsValid(true); }
  	}
  	
  	// Holds the name of the output variable, not its value. Run writes the service result to
  	// data[Result].
  	private string _Result = "ListAllRulesActionMappingsComponentResult";
  	/// <summary>
  	/// Result
  	/// </summary>
  	[global::LogicBase.Framework.StringNotEmptyRuleAttribute()]
  	[global::LogicBase.Core.VariableType(typeof(RuleActionMapping), true, true)]
    [global::System.ComponentModel.Category("outputs")]
  	[global::System.ComponentModel.Editor(typeof(global::LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(global::System.Drawing.Design.UITypeEditor))]
  	public string Result {
  		get { return _Result;}
  		set { _Result = value; IsValid(true); }
  	}

    // Only the certificate rule is checked here. With UseClientCertificate on and FindValue null
    // or not filled in, the method returns a single High reason pointing at FindValue. With the
    // flag off, the returned list is empty.
    protected override global::LogicBase.Framework.InvalidReason[] RunValidation() {
      global::LogicBase.Framework.InvalidReasonsList reasons = new global::LogicBase.Framework.InvalidReasonsList();
      if (useClientCertificate) {
        if (_FindValue == null || !_FindValue.IsFilledIn()) {
          reasons.Add(new global::LogicBase.Framework.InvalidReason(this, "Client Certificate not set", global::LogicBase.Framework.BreakLevel.High, "FindValue"));
        }
      }
      return reasons.GetInvalidReasons();
    }
    
  	// The keys written here must match, character for character, the keys that ReadFromStream
  	// looks up; a renamed key would leave that field at its default after loading.
  	public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream) {
      base.WriteToStream(stream);
  		stream.AddValue("_Url", _Url);
  		stream.AddValue("_Timeout", _Timeout);
  		stream.AddValue("_canReturnNull", _canReturnNull);
  		stream.AddValue("_Result", _Result);
      
      stream.AddValue("StoreName", _StoreName);
      stream.AddValue("StoreLocation", _StoreLocation);
      stream.AddValue("FindType", _FindType);
      stream.AddValue("FindValue", _FindValue);
      
      stream.AddValue("useClientCertificate", this.useClientCertificate);
      stream.AddValue("_securityToken", _securityToken);
  	}

  	// _Url, _Timeout and _Result are read without a presence check. Every other key is read only
  	// if ContainsValue finds it, so a stream without those keys keeps the field initialisers: My,
  	// CurrentUser, FindBySubjectName, client certificate off and an empty security token.
  	public override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream) {
  		base.ReadFromStream(stream);
  		_Url = (global::LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Url", typeof(global::LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
  		_Timeout = (global::LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Timeout", typeof(global::LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
  		if (stream.ContainsValue("_canReturnNull"))
  			_canReturnNull = stream.GetBoolean("_canReturnNull");
  		_Result = (string)stream.GetValue("_Result", typeof(string));
      
      if (stream.ContainsValue("StoreName"))
  			_StoreName = (global::System.Security.Cryptography.X509Certificates.StoreName)stream.GetValue<global::System.Security.Cryptography.X509Certificates.StoreName>("StoreName");
      if (stream.ContainsValue("StoreLocation"))
  			_StoreLocation = (global::System.Security.Cryptography.X509Certificates.StoreLocation)stream.GetValue<global::System.Security.Cryptography.X509Certificates.StoreLocation>("StoreLocation");
      if (stream.ContainsValue("FindType"))
  			_FindType = (global::System.Security.Cryptography.X509Certificates.X509FindType)stream.GetValue<global::System.Security.Cryptography.X509Certificates.X509FindType>("FindType");
      if (stream.ContainsValue("FindValue"))
  			_FindValue = (global::LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue<global::LogicBase.Core.Data.DataTypes.VariableOrValueDataType>("FindValue");
        
      if (stream.ContainsValue("useClientCertificate")) {
        useClientCertificate = stream.GetBoolean("useClientCertificate");
      }
      if (stream.ContainsValue("_securityToken")) {
        _securityToken = (global::LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_securityToken", typeof(global::LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
      }
  	}
    
    
  	/// <summary>
  	/// GetAddedData
  	/// </summary>
  	public global::LogicBase.Core.Data.DataDefinition[] GetAddedData() {
    	// The list holds at most one definition.
    	global::System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition> dataDefinitionList = new global::System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition>();
  		// A null or empty Result yields an empty array, so the component declares no output
  		// variable.
  		if (Result != null && Result != "") {
  			dataDefinitionList.Add(new global::LogicBase.Core.Data.DataDefinition(Result, typeof(RuleActionMapping), true, CanReturnNull));
  		}
  		return dataDefinitionList.ToArray();
  	}
    
  	/// <summary>
  	/// Run
  	/// </summary>
  	/// <param name="data"></param>
  	public override void Run(global::LogicBase.Core.Data.IData data) {
      // Any failure below, including the certificate and null-reply exceptions, is logged by the
      // catch block and rethrown to the caller.
      try {
        // Casts the resolved value directly, so a value that is not a string throws an
        // InvalidCastException here before any call is made.
        string url = (string)Url.GetValue(data);
        if (this.IsDebugEnabled) this.LogDebug(data, "Url = " + url);
        int nTimeout = (int)Timeout.GetValue(data);
        if (this.IsDebugEnabled) this.LogDebug(data, "Timeout = " + nTimeout.ToString());
    		LogicBase.Components.Default.Security.ProxySecurityToken securityToken = null;
      	if (_securityToken.IsFilledIn()) {
      		securityToken = (LogicBase.Components.Default.Security.ProxySecurityToken)_securityToken.GetValue(data);
      	}
    		
    		// The proxy is built by ProxyFactory with the token, or with null when no token was
    		// configured. URL and timeout are set afterwards, so they override whatever the
    		// factory set.
    		RulesDataService proxy = (RulesDataService)global::LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(RulesDataService), securityToken);
        proxy.Url = url;
        proxy.Timeout = nTimeout;
        
        if (this.useClientCertificate) {
          global::System.Security.Cryptography.X509Certificates.X509Store store = new global::System.Security.Cryptography.X509Certificates.X509Store(this.StoreName, this.StoreLocation);
          // Opened read-only because the store is only searched, never changed.
          store.Open(global::System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
          // The third argument to Find, validOnly, is true, so only certificates that pass chain
          // validation are returned. An expired certificate that matches FindValue is therefore
          // dropped, and the count check below throws.
          global::System.Security.Cryptography.X509Certificates.X509Certificate2Collection certs = store.Certificates.Find(this.FindType, this.FindValue.GetValue(data), true);
          if (certs.Count < 1) {
            throw new global::System.Exception("Client Certificate is not found!");
          }
          
          // When several valid certificates match, only the first in the collection is attached.
          proxy.ClientCertificates.Add(certs[0]);
        }
        // The call runs synchronously and waits at most for the configured timeout.
        RuleActionMapping[] proxyResult = proxy.ListAllRulesActionMappings();
        // With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
        if (proxyResult != null || CanReturnNull) {
        	data[Result] = proxyResult;
        }
        else if (!CanReturnNull) {
          // This branch runs only when the reply is null and CanReturnNull is false. The error is
          // logged here, then the outer catch logs the message a second time before rethrowing.
          global::System.Exception exception = new global::System.Exception("Null return is not allowed");
          if (this.IsErrorEnabled) this.LogError(data, exception);
          throw exception;
        }
        
        if (this.IsDebugEnabled) this.LogDebug(data, "done!");
      }
      catch (global::System.Exception ex) {
        // Only the message is logged here; the bare throw rethrows the original exception with its
        // stack trace intact.
        if (this.IsErrorEnabled) this.LogError(data, "Exception at Run method with message :" + ex.Message);
        throw;
      }
    }
  }
}
