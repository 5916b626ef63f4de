/*
 * Two workflow components that call a rules data web service: one deletes a single rule-action
 * mapping for a given session ID and mapping ID, and the other deletes all mappings and takes no
 * arguments. Each one exposes its settings as designer properties, and attributes group those
 * properties onto property pages. RunValidation reports missing settings, and WriteToStream and
 * ReadFromStream persist them under fixed keys. At run time, Run resolves each
 * VariableOrValueDataType against the process data, gets a proxy from ProxyFactory, and applies
 * the URL, the timeout, an optional security token and an optional client certificate before
 * making the call. Any exception is logged and rethrown.
 */
#region usings
using System;
using System.ComponentModel;
using System.Web.Services.Protocols;

using LogicBase.Framework;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Core.PropertySheets;
using LogicBase.Core;
using LogicBase.Core.Security;
using LogicBase.Components.Default.Security;
using LogicBase.Core.Utilities.DynamicType;
using System.Web.Services;
#endregion

namespace RulesDataServiceDynamicService {
  /// <summary>
  /// Component that deletes one rule-action mapping. The PropertyPageJoin attributes merge the
  /// Category names used on the properties below into the named pages, so a property's Category
  /// string must match one of these lists for it to appear on the expected page.
  /// </summary>
  [PropertyPageJoin("Advanced", "Others")]
  [PropertyPageJoin("Directory Service", "Session")]
  [PropertyPageJoin("Security", "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security")]
  [PropertyPageJoin("Params Usage", "input params", "output params")]
  [PropertyPageOrder("Configuration","Advanced","Settings")]
  [VirtuosoComponentDescription()]
  [PropertyPageJoin("Configuration", "relative url", "headers", "inputs", "outputs")]
  public class DeleteRuleActionMappingComponent : AbstractSinglePathProcessComponent, IStorable {
    /// <summary>
    /// When true, Run attaches a certificate from the local certificate store, and RunValidation
    /// requires FindValue to be filled in.
    /// </summary>
    private bool useClientCertificate = false;
    /// <summary>
    /// Default of 30000 is passed unchanged to the proxy's Timeout property in Run.
    /// </summary>
    private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), (Object)30000);

    /// <summary>
    /// Usage mode for sessionID: Empty, HasValue or Ignored. It decides how validation treats an
    /// empty value and whether Run sends the resolved value or null.
    /// </summary>
    private WebParamUsageType _usage_Input_sessionID = WebParamUsageType.Empty;
    private VariableOrValueDataType _sessionID = new VariableOrValueDataType(typeof(string));
    private WebParamUsageType _usage_Input_mappingId = WebParamUsageType.Empty;
    private VariableOrValueDataType _mappingId = new VariableOrValueDataType(typeof(string));
    /// <summary>
    /// Service address. The constructor only fills in a default while in design mode, so at run
    /// time it must come from the configured value or variable.
    /// </summary>
    private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
    private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
    /// <summary>
    /// The four certificate settings that follow are used only when useClientCertificate is true.
    /// Together they pick the store, its location, the search criterion and the search value.
    /// </summary>
    private System.Security.Cryptography.X509Certificates.StoreName _StoreName = System.Security.Cryptography.X509Certificates.StoreName.My;
    private System.Security.Cryptography.X509Certificates.StoreLocation _StoreLocation = System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser;
    private System.Security.Cryptography.X509Certificates.X509FindType _FindType = System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectName;
    private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(string));
    
    /// <summary>
    /// The default Url is assigned to DefaultValue rather than to a fixed value, and only inside
    /// the designer.
    /// </summary>
    public DeleteRuleActionMappingComponent()
            : base() {
      if (LogicBase.Core.Utilities.DesignMode.IsInDesignMode) {
        this.Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
      }
    }
   
    [VariableTypeAttribute(typeof(int), false, false)]
    [VariableOrValueNotEmptyRule()]
    [Category("Others")]
    public VariableOrValueDataType Timeout {
      get { return _Timeout; }
      set {
        _Timeout = value;
        this.IsValid(true);
      }
    }

    [Category("input params")]
    [DisplayName("sessionID")]
    [PropertyEditor(typeof(RadioButtonGroup))]
    public WebParamUsageType Usage_Input_sessionID {
      get { return _usage_Input_sessionID; }
      set {
        _usage_Input_sessionID = value;
        this.IsValid(true);
      }
    }
    /// <summary>
    /// Hidden in the designer when sessionID is set to Ignored, because Run then sends null
    /// regardless of this value.
    /// </summary>
    [HideIfValueIs("Usage_Input_sessionID",WebParamUsageType.Ignored)]
    [VariableTypeAttribute(typeof(string), false, false)]
    [Category("inputs")]
    public VariableOrValueDataType sessionID {
      get { return _sessionID; }
      set {
        _sessionID = value;
        this.IsValid(true);
      }
    }
    [PropertyEditor(typeof(RadioButtonGroup))]
    [DisplayName("mappingId")]
    [Category("input params")]
    public WebParamUsageType Usage_Input_mappingId {
      get { return _usage_Input_mappingId; }
      set {
        _usage_Input_mappingId = value;
        this.IsValid(true);
      }
    }
    /// <summary>
    /// Hidden when mappingId is set to Ignored, for the same reason as sessionID.
    /// </summary>
    [HideIfValueIs("Usage_Input_mappingId",WebParamUsageType.Ignored)]
    [VariableTypeAttribute(typeof(string), false, false)]
    [Category("inputs")]
    public VariableOrValueDataType mappingId {
      get { return _mappingId; }
      set {
        _mappingId = value;
        this.IsValid(true);
      }
    }
    /// <summary>
    /// Required by the not-empty rule attribute. Run casts the resolved value to string and assigns
    /// it to the proxy's Url.
    /// </summary>
    [Category("relative url")]
    [VariableOrValueNotEmptyRule()]
    [VariableTypeAttribute(typeof(string), false, false)]
    public VariableOrValueDataType Url {
      get { return _Url; }
      set {
        _Url = value;
        this.IsValid(true);
      }
    }
    /// <summary>
    /// Optional. Run resolves it only if it is filled in, and otherwise passes a null token to
    /// ProxyFactory.
    /// </summary>
    [VariableTypeAttribute(typeof(ProxySecurityToken))]
    [Category("Security")]
    public VariableOrValueDataType SecurityToken {
      get {
        return _securityToken;
      }
      set {
        _securityToken = value;
        this.IsValid(true);
      }
    }

    [PropertyIndex(0)]
    [Category("Client Certificate")]
    public bool UseClientCertificate {
      get {
        return useClientCertificate;
      }
      set {
        useClientCertificate = value;
        this.IsValid(true);
      }
    }
    /// <summary>
    /// The StoreName, StoreLocation and FindType setters do not call IsValid, because RunValidation
    /// does not check them.
    /// </summary>
    [HideIfValueIs("UseClientCertificate", false)]
    [Category("Client Certificate")]
    [PropertyIndex(1)]
    public System.Security.Cryptography.X509Certificates.StoreName StoreName {
      get { return _StoreName; }
      set { _StoreName = value; }
    }
    [PropertyIndex(2)]
    [HideIfValueIs("UseClientCertificate", false)]
    [Category("Client Certificate")]
    public System.Security.Cryptography.X509Certificates.StoreLocation StoreLocation {
      get { return _StoreLocation; }
      set { _StoreLocation = value; }
    }
    [PropertyIndex(3)]
    [Category("Client Certificate")]
    [HideIfValueIs("UseClientCertificate", false)]
    public System.Security.Cryptography.X509Certificates.X509FindType FindType {
      get { return _FindType; }
      set { _FindType = value; }
    }
    /// <summary>
    /// Value passed to X509Certificate2Collection.Find together with FindType, for example a
    /// subject name when FindType is FindBySubjectName.
    /// </summary>
    [Category("Client Certificate")]
    [PropertyIndex(4)]
    [VariableTypeAttribute(typeof(String))]
    [HideIfValueIs("UseClientCertificate", false)]
    public VariableOrValueDataType FindValue {
      get { return _FindValue; }
      set {
        _FindValue = value;
        this.IsValid(true);
      }
    }

    /// <summary>
    /// Builds the list of problems shown in the designer. A missing FindValue breaks the component
    /// only when certificates are enabled, while empty parameters are rated by their usage mode.
    /// </summary>
    protected override InvalidReason[] RunValidation() {
      InvalidReasonsList reasons = new InvalidReasonsList();
      if (useClientCertificate) {
        if (_FindValue == null || !_FindValue.IsFilledIn())
          reasons.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.BreakComponentInvalid, "FindValue"));
      }

      // For an unfilled parameter: HasValue raises an error-level reason, Empty adds a BreakNever
      // reason that only informs, and Ignored adds nothing.
      if (!_sessionID.IsFilledIn()) {
        if (_usage_Input_sessionID == WebParamUsageType.HasValue) {
          reasons.Add(new InvalidReason(this, "'sessionID' must be filled in", "sessionID"));
        } else if (_usage_Input_sessionID == WebParamUsageType.Empty) {
          reasons.Add(new InvalidReason(this, "'sessionID' is empty", BreakLevel.BreakNever, "sessionID"));
        }
      }
      if (!_mappingId.IsFilledIn()) {
        if (_usage_Input_mappingId == WebParamUsageType.HasValue) {
          reasons.Add(new InvalidReason(this, "'mappingId' must be filled in", "mappingId"));
        } else if (_usage_Input_mappingId == WebParamUsageType.Empty) {
          reasons.Add(new InvalidReason(this, "'mappingId' is empty", BreakLevel.BreakNever, "mappingId"));
        }
      }
      // Returns the collected reasons. None are added when every check passes.
      return reasons.GetInvalidReasons();
      }

    /// <summary>
    /// Keys written here must match the ones read in ReadFromStream. The certificate keys use the
    /// property names rather than the field names.
    /// </summary>
    public override void WriteToStream(ObjectWriteStream stream) {
      base.WriteToStream (stream);
      stream.AddValue("_Url", _Url);
      stream.AddValue("_Timeout", _Timeout);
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

    /// <summary>
    /// _Url and _Timeout are read unconditionally. Every other key is checked with ContainsValue
    /// first, so a stream without that key leaves the field at its initializer default, for example
    /// StoreName.My or useClientCertificate false.
    /// </summary>
    public override void ReadFromStream(ObjectReadStream stream) {
      base.ReadFromStream (stream);
      _Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
      _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
      if(stream.ContainsValue("_usage_Input_sessionID")) {
        _usage_Input_sessionID = (WebParamUsageType)stream.GetValue("_usage_Input_sessionID", typeof(WebParamUsageType));
      }
      if(stream.ContainsValue("_sessionID")) {
        _sessionID = (VariableOrValueDataType)stream.GetValue("_sessionID", typeof(VariableOrValueDataType));
      }
      if(stream.ContainsValue("_usage_Input_mappingId")) {
        _usage_Input_mappingId = (WebParamUsageType)stream.GetValue("_usage_Input_mappingId", typeof(WebParamUsageType));
      }
      if(stream.ContainsValue("_mappingId")) {
        _mappingId = (VariableOrValueDataType)stream.GetValue("_mappingId", typeof(VariableOrValueDataType));
      }
      if (stream.ContainsValue("StoreName")) {
        _StoreName = stream.GetValue<System.Security.Cryptography.X509Certificates.StoreName>(
            "StoreName");
      }
      if (stream.ContainsValue("StoreLocation")) {
        _StoreLocation = stream.GetValue<System.Security.Cryptography.X509Certificates.StoreLocation>(
            "StoreLocation");
      }
      if (stream.ContainsValue("FindType")) {
        _FindType = stream.GetValue<System.Security.Cryptography.X509Certificates.X509FindType>(
            "FindType");
      }
      if (stream.ContainsValue("FindValue")) {
        _FindValue = stream.GetValue<VariableOrValueDataType>("FindValue");
      }
      if (stream.ContainsValue("useClientCertificate")) {
       useClientCertificate = stream.GetBoolean("useClientCertificate");
      }
      if (stream.ContainsValue("_securityToken")) {
        _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
      }
     }

    /// <summary>
    /// Resolves all inputs against the process data, configures the proxy, and makes one web
    /// service call. There are no outputs to write back.
    /// </summary>
    public override void Run(IData data) {
      #region try/catch

      try {
        #region init/get/set variables
        // Stays null. It is the value sent for any parameter whose usage is Ignored.
        Object _ignore_value = null;

        // The value is resolved even when the parameter is Ignored, and is then replaced by null
        // in the else branch below.
        string sessionID_converted_from_Object = (string)sessionID.GetValue(data);
        // For Empty or HasValue the resolved value is sent as is, possibly null. With debug
        // enabled, the debug log records its type and value, or NULL.
        if(_usage_Input_sessionID != WebParamUsageType.Ignored) {
          if (IsDebugEnabled) {
            if(sessionID_converted_from_Object != null) {
              LogDebug(data, String.Format("Param {0} of type = {1} and value = {2}", "sessionID", typeof(String), sessionID_converted_from_Object));
            } else {
              LogDebug(data, String.Format("Param {0} of type = {1} and value is NULL", "sessionID", typeof(String)));
            }
          }
        } else {
          // Value types cannot take null. String is a reference type, so this check passes and the
          // parameter is set to null.
          if (typeof(String).IsValueType) {
            throw new Exception ("ValueType webparam cannot be ignored");
          }
          sessionID_converted_from_Object = (string)_ignore_value;
        }

        // Same handling as sessionID: the resolved value is sent unless the usage is Ignored, in
        // which case null is sent.
        string mappingId_converted_from_Object = (string)mappingId.GetValue(data);
        if(_usage_Input_mappingId != WebParamUsageType.Ignored) {
          if (IsDebugEnabled) {
            if(mappingId_converted_from_Object != null) {
              LogDebug(data, String.Format("Param {0} of type = {1} and value = {2}", "mappingId", typeof(String), mappingId_converted_from_Object));
            } else {
              LogDebug(data, String.Format("Param {0} of type = {1} and value is NULL", "mappingId", typeof(String)));
            }
          }
        } else {
          if (typeof(String).IsValueType) {
            throw new Exception ("ValueType webparam cannot be ignored");
          }
          mappingId_converted_from_Object = (string)_ignore_value;
        }


        string url = (string)Url.GetValue(data);
        if (IsDebugEnabled) {
          LogDebug(data, "Url = "+url);
        }

        // The cast requires the resolved value to be a boxed int. Another numeric type would throw
        // InvalidCastException here.
        int timeout = (int)Timeout.GetValue(data);
        if (IsDebugEnabled) {
          LogDebug(data, "Timeout = "+timeout.ToString());
        }

        ProxySecurityToken securityToken = null;
        // An unfilled token leaves securityToken null, and ProxyFactory receives null.
        if (_securityToken.IsFilledIn()) {
          securityToken = (ProxySecurityToken)_securityToken.GetValue(data);
        }
        #endregion

        #region main

        // The proxy comes from ProxyFactory with the optional token rather than through a
        // constructor. The URL and timeout are set afterwards, so they override whatever the
        // factory set.
        RulesDataService webService = (RulesDataService)ProxyFactory.GetProxy(typeof(RulesDataService), securityToken);
        webService.Url = url;
        webService.Timeout = timeout;
        // Certificate lookup happens after the proxy exists because the certificate is added to
        // the proxy's ClientCertificates collection.
        if (useClientCertificate) {
          System.Security.Cryptography.X509Certificates.X509Store store =
                           new System.Security.Cryptography.X509Certificates.X509Store(
                           StoreName,
                           StoreLocation);
          // Read-only access is enough, because the store is only searched.
          store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
          // The third argument, true, makes Find return only certificates that pass validation, so
          // an expired or untrusted match counts as not found.
          System.Security.Cryptography.X509Certificates.X509Certificate2Collection certColl =
                           store.Certificates.Find(
                           FindType,
                           FindValue.GetValue(data),
                           true);
          // No valid match stops the run with an exception, which the catch below logs and
          // rethrows.
          if (certColl.Count < 1) {
            throw new System.Exception("Client Certificate is not found!");
          }
          // If several certificates match, only the first one in the collection is attached.
          webService.ClientCertificates.Add(certColl[0]);
          }
      
        // The two strings resolved above are sent in this order; either may be null.
        webService.DeleteRuleActionMapping (sessionID_converted_from_Object, mappingId_converted_from_Object);

        if (IsDebugEnabled) {
          LogDebug(data, "done!");
        }
        #endregion

        #region handling results

        #endregion
      } catch (Exception ex) {
        // Only the message is logged. The rethrow below passes the original exception to the
        // caller.
        if (IsErrorEnabled) {
          LogError(data, "Exception at Run method with message :" + ex.Message);
        }
        // A bare throw keeps the original stack trace, so the failure still reaches the workflow
        // engine.
        throw;
      }
      #endregion
    }

  }
/// <summary>
/// Component that deletes every rule-action mapping. It shares the connection, timeout, security
/// token and certificate settings of the component above but has no input parameters, so it needs
/// no usage modes.
/// </summary>
[LogicBase.Core.PropertySheets.PropertyPageJoinAttribute("Directory Service", new string[] {
            "Session"})]
[LogicBase.Core.PropertySheets.PropertyPageOrderAttribute(new string[] {
            "Configuration",
            "Advanced",
            "Settings"})]
[LogicBase.Core.Utilities.DynamicType.VirtuosoComponentDescriptionAttribute()]
[LogicBase.Core.PropertySheets.PropertyPageJoinAttribute("Configuration", new string[] {
            "relative url",
            "headers",
            "inputs",
            "outputs"})]
[LogicBase.Core.PropertySheets.PropertyPageJoinAttribute("Advanced", new string[] {
            "Others"})]
[LogicBase.Core.PropertySheets.PropertyPageJoinAttribute("Security", new string[] {
            "Client Credentials",
            "Service Credentials",
            "Request",
            "Response",
            "Fault",
            "More Security"})]
[LogicBase.Core.PropertySheets.PropertyPageJoinAttribute("Params Usage", new string[] {
            "input params",
            "output params"})]
public class DeleteAllRuleActionMappingComponent : LogicBase.Core.AbstractSinglePathProcessComponent, LogicBase.Framework.IStorable {
    private bool useClientCertificate = false;
    
    // Same default as the other component, passed unchanged to the proxy's Timeout.
    private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _Timeout = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(int), ((object)(30000)));
    
    private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _Url = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
    
    private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _securityToken = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken));
    
    private System.Security.Cryptography.X509Certificates.StoreName _StoreName = System.Security.Cryptography.X509Certificates.StoreName.My;
    
    private System.Security.Cryptography.X509Certificates.StoreLocation _StoreLocation = System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser;
    
    private System.Security.Cryptography.X509Certificates.X509FindType _FindType = System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectName;
    
    private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _FindValue = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
    
    // The same design-time default URL is set here, and it is likewise applied only inside the
    // designer.
    public DeleteAllRuleActionMappingComponent() : 
            base() {
        if (LogicBase.Core.Utilities.DesignMode.IsInDesignMode) {
            this.Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
        }
    }
    
    [LogicBase.Core.VariableTypeAttribute(typeof(int), false, false)]
    [LogicBase.Core.Data.DataTypes.VariableOrValueNotEmptyRuleAttribute()]
    [System.ComponentModel.CategoryAttribute("Others")]
    public LogicBase.Core.Data.DataTypes.VariableOrValueDataType Timeout {
        get {
            return this._Timeout;
        }
        set {
            this._Timeout = value;
            this.IsValid(true);
        }
    }
    
    [LogicBase.Core.VariableTypeAttribute(typeof(string), false, false)]
    [LogicBase.Core.Data.DataTypes.VariableOrValueNotEmptyRuleAttribute()]
    [System.ComponentModel.CategoryAttribute("relative url")]
    public LogicBase.Core.Data.DataTypes.VariableOrValueDataType Url {
        get {
            return this._Url;
        }
        set {
            this._Url = value;
            this.IsValid(true);
        }
    }
    
    [LogicBase.Core.VariableTypeAttribute(typeof(LogicBase.Components.Default.Security.ProxySecurityToken))]
    [System.ComponentModel.CategoryAttribute("Security")]
    public LogicBase.Core.Data.DataTypes.VariableOrValueDataType SecurityToken {
        get {
            return this._securityToken;
        }
        set {
            this._securityToken = value;
            this.IsValid(true);
        }
    }
    
    // Turning this on makes FindValue required and shows the four certificate properties that
    // follow.
    [LogicBase.Core.PropertySheets.PropertyIndexAttribute(0)]
    [System.ComponentModel.CategoryAttribute("Client Certificate")]
    public bool UseClientCertificate {
        get {
            return this.useClientCertificate;
        }
        set {
            this.useClientCertificate = value;
            this.IsValid(true);
        }
    }
    
    [LogicBase.Core.Utilities.PropertySheets.HideIfValueIsAttribute("UseClientCertificate", false)]
    [System.ComponentModel.CategoryAttribute("Client Certificate")]
    [LogicBase.Core.PropertySheets.PropertyIndexAttribute(1)]
    public System.Security.Cryptography.X509Certificates.StoreName StoreName {
        get {
            return this._StoreName;
        }
        set {
            this._StoreName = value;
        }
    }
    
    [LogicBase.Core.Utilities.PropertySheets.HideIfValueIsAttribute("UseClientCertificate", false)]
    [System.ComponentModel.CategoryAttribute("Client Certificate")]
    [LogicBase.Core.PropertySheets.PropertyIndexAttribute(2)]
    public System.Security.Cryptography.X509Certificates.StoreLocation StoreLocation {
        get {
            return this._StoreLocation;
        }
        set {
            this._StoreLocation = value;
        }
    }
    
    [LogicBase.Core.Utilities.PropertySheets.HideIfValueIsAttribute("UseClientCertificate", false)]
    [System.ComponentModel.CategoryAttribute("Client Certificate")]
    [LogicBase.Core.PropertySheets.PropertyIndexAttribute(3)]
    public System.Security.Cryptography.X509Certificates.X509FindType FindType {
        get {
            return this._FindType;
        }
        set {
            this._FindType = value;
        }
    }
    
    [LogicBase.Core.VariableTypeAttribute(typeof(string))]
    [LogicBase.Core.Utilities.PropertySheets.HideIfValueIsAttribute("UseClientCertificate", false)]
    [System.ComponentModel.CategoryAttribute("Client Certificate")]
    [LogicBase.Core.PropertySheets.PropertyIndexAttribute(4)]
    public LogicBase.Core.Data.DataTypes.VariableOrValueDataType FindValue {
        get {
            return this._FindValue;
        }
        set {
            this._FindValue = value;
            this.IsValid(true);
        }
    }
    
    // Only the certificate setting is checked here. Url and Timeout rely on their not-empty rule
    // attributes.
    protected override LogicBase.Framework.InvalidReason[] RunValidation() {
        LogicBase.Framework.InvalidReasonsList reasons = new LogicBase.Framework.InvalidReasonsList();
        // A null FindValue and an unfilled FindValue are reported the same way, as a
        // component-breaking reason.
        if (this.useClientCertificate) {
            if (((this._FindValue == null) 
                        || (this._FindValue.IsFilledIn() != true))) {
                reasons.Add(new LogicBase.Framework.InvalidReason(this, "Client Certificate not set", LogicBase.Framework.BreakLevel.BreakComponentInvalid, "FindValue"));
            }
        }
        return reasons.GetInvalidReasons();
    }
    
    // Writes the same keys as the other component except the parameter keys, which this component
    // lacks.
    public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream) {
        base.WriteToStream(stream);
        stream.AddValue("_Url", this._Url);
        stream.AddValue("_Timeout", this._Timeout);
        stream.AddValue("StoreName", this._StoreName);
        stream.AddValue("StoreLocation", this._StoreLocation);
        stream.AddValue("FindType", this._FindType);
        stream.AddValue("FindValue", this._FindValue);
        stream.AddValue("useClientCertificate", this.useClientCertificate);
        stream.AddValue("_securityToken", this._securityToken);
    }
    
    // _Url and _Timeout must be present in the stream. The remaining keys are optional and fall
    // back to their defaults.
    public override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream) {
        base.ReadFromStream(stream);
        this._Url = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_Url", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
        this._Timeout = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_Timeout", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
        if (stream.ContainsValue("StoreName")) {
            this._StoreName = stream.GetValue<System.Security.Cryptography.X509Certificates.StoreName>("StoreName");
        }
        if (stream.ContainsValue("StoreLocation")) {
            this._StoreLocation = stream.GetValue<System.Security.Cryptography.X509Certificates.StoreLocation>("StoreLocation");
        }
        if (stream.ContainsValue("FindType")) {
            this._FindType = stream.GetValue<System.Security.Cryptography.X509Certificates.X509FindType>("FindType");
        }
        if (stream.ContainsValue("FindValue")) {
            this._FindValue = stream.GetValue<LogicBase.Core.Data.DataTypes.VariableOrValueDataType>("FindValue");
        }
        if (stream.ContainsValue("useClientCertificate")) {
            this.useClientCertificate = stream.GetBoolean("useClientCertificate");
        }
        if (stream.ContainsValue("_securityToken")) {
            this._securityToken = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)(stream.GetValue("_securityToken", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType))));
        }
    }
    
    // Same flow as the single-mapping Run, without the parameter resolution step.
    public override void Run(LogicBase.Core.Data.IData data) {
        #region try/catch
        try {
            #region init/get/set variables
            string url = ((string)(this.Url.GetValue(data)));
            if (this.IsDebugEnabled) {
                this.LogDebug(data, ("Url = " 
                                + url));
            }
            int timeout = ((int)(this.Timeout.GetValue(data)));
            if (this.IsDebugEnabled) {
                this.LogDebug(data, ("Timeout = " 
                                + timeout.ToString()));
            }
            // The token stays null unless SecurityToken is filled in.
            LogicBase.Components.Default.Security.ProxySecurityToken securityToken = null;
            if (this._securityToken.IsFilledIn()) {
                securityToken = ((LogicBase.Components.Default.Security.ProxySecurityToken)(this._securityToken.GetValue(data)));
            }
            #endregion
            #region main
            // The proxy is built the same way as in the other component, and Url and Timeout are
            // set after creation.
            RulesDataService webService = ((RulesDataService)(LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(RulesDataService), securityToken)));
            webService.Url = url;
            webService.Timeout = timeout;
            // Uses the StoreName, StoreLocation, FindType and FindValue properties, which return
            // the same fields that the other component reads directly.
            if (this.useClientCertificate) {
                System.Security.Cryptography.X509Certificates.X509Store store = new System.Security.Cryptography.X509Certificates.X509Store(this.StoreName, this.StoreLocation);
                store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
                // Only valid certificates are returned, because the last argument is true.
                System.Security.Cryptography.X509Certificates.X509Certificate2Collection certColl = store.Certificates.Find(this.FindType, this.FindValue.GetValue(data), true);
                if ((certColl.Count < 1)) {
                    throw new System.Exception("Client Certificate is not found!");
                }
                // The first matching certificate is attached to the proxy.
                webService.ClientCertificates.Add(certColl[0]);
            }
            // A call with no arguments. Nothing is returned or written back to the process data.
            webService.DeleteAllRuleActionMapping();
            if (this.IsDebugEnabled) {
                this.LogDebug(data, "done!");
            }
            #endregion
            #region handling results
            #endregion
        }
        catch (System.Exception ex) {
            // Logs the message only if error logging is enabled, then rethrows with the original
            // stack trace.
            if (this.IsErrorEnabled) {
                this.LogError(data, ("Exception at Run method with message :" + ex.Message));
            }
            throw;
        }
        #endregion
    }
}
}
