/*
 * Calls GetAllOSTypes on a ServiceDeskDataServices web service proxy and stores the returned array
 * of GetOperatingSystemsListResult items in the process variable named by Result. Run resolves Url
 * and Timeout from the process data and uses a security token only when one is configured. It gets
 * the proxy from ProxyFactory with that token and sets the proxy's address and timeout before the
 * call. GetAddedData declares the output variable under the same name Run writes to, and the
 * stream methods persist the settings under matching keys. CanReturnNull decides whether a null
 * reply is stored or raised as an exception.
 */
using System;
using System.Web.Services;
using System.ComponentModel;
using System.Security.Permissions;
using System.Xml.Serialization;
using LogicBase.Core;
using LogicBase.Core.Security;
using LogicBase.Framework;
using LogicBase.Core.References;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Components.Default.Security.Configuration;
using LogicBase.Components.Default.Log4;
using LogicBase.Components.Default.Log4.PropertySheets;
using LogicBase.Components.Default.Security;
using LogicBase.Components.Default.Security.PropertySheets;
using LogicBase.Components.Default.WebServices.PropertySheets;

namespace SD.Components.ServiceCalls
{
  /// <summary>
  /// component that invoke service 
  /// </summary>
  [Serializable]
  [ComponentCategory("ServiceDeskDataServices")]
  [PropertyPageJoin("Configuration", "relative url", "headers", "inputs", "outputs")]
  [PropertyPageJoin("Advanced","Others")]
  [PropertyPageJoin("Security","Client Credentials","Service Credentials", "Request", "Response", "Fault","More Security")]
  [PropertyPageJoin("Params Usage","input params","output params")]
  [PropertyPageJoin("Directory Service", "Session")]
  [PropertyPageOrder("Configuration", "Advanced","Settings")]
  [AltirisPublisher]
  public class GetAllOSTypesComponent :  AbstractSinglePathProcessComponent, ISinglePathDataAdded
  {
    /// <summary>
    /// Literal-or-variable holder for the call timeout, typed as int with a literal default of
    /// 10000; Run unboxes the resolved value into the proxy's Timeout.
    /// </summary>
    private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000);
    private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
    private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
    private bool _canReturnNull = false;
    /// <summary>
    /// Name of the output variable. GetAddedData declares it and Run assigns data[Result], so both
    /// use whatever name is set here.
    /// </summary>
    private string _Result = "GetAllOSTypesComponentResult";

    #region Default Constructor

    public GetAllOSTypesComponent()
    {
      // The default address is filled in only when DesignMode.IsInDesignMode is true, so the
      // designer shows a local service address for Url. Outside design mode the Url holder is left
      // as the field initializer built it.
      if (DesignMode.IsInDesignMode)
      {
        Url.DefaultValue = "http://localhost/" + "SD.DataServices" + "/" + "ServiceDeskDataServices" + ".asmx";
      }
    }
    #endregion

    #region properties

    [VariableOrValueNotEmptyRule]
    [VariableType(typeof(int), false, false)]
    [Category("Others")]
    public VariableOrValueDataType Timeout
    {
      get { return _Timeout; }
      set { _Timeout = value; IsValid(true); }
    }

    [Category("relative url")]
    [VariableOrValueNotEmptyRule]
    [VariableType(typeof(string), false, false)]
    public VariableOrValueDataType Url
    {
      get { return _Url; }
      set { _Url = value; IsValid(true); }
    }

    [VariableType(typeof(ProxySecurityToken))]
    [Category("Security")]
    public VariableOrValueDataType SecurityToken
    {
      get { return _securityToken; }
      set { _securityToken = value; IsValid(true); }
    }

    [PropertyIndex(0)]
    [Category("outputs")]
    public bool CanReturnNull
    {
      get { return _canReturnNull; }
      set { _canReturnNull = value; IsValid(true); }
    }
    [Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [StringNotEmptyRule]
    [VariableType(typeof(SD.Components.NotificationServer7Reports.GetOperatingSystemsListResult), true, true)]
    [Category("outputs")]
    public string Result
    {
      get { return _Result; }
      set { _Result = value; IsValid(true); }
    }

    #endregion

    #region validation

    protected override InvalidReason[] RunValidation()
    {
      InvalidReasonsList reasons = new InvalidReasonsList();

      return reasons.GetInvalidReasons();
    }

    #endregion
    #region serialization methods
    public override void WriteToStream(ObjectWriteStream stream)
    {
      base.WriteToStream(stream);
      // Each key written here is looked up by the same string in ReadFromStream; a key changed in
      // only one method drops that setting on load.
      stream.AddValue("_Url", _Url);   
			stream.AddValue("_Timeout", _Timeout);
			stream.AddValue("_canReturnNull", _canReturnNull);
      stream.AddValue("_Result", _Result);
      stream.AddValue("_securityToken", _securityToken);
    }



    public override void ReadFromStream(ObjectReadStream stream)
    {
      base.ReadFromStream(stream);
      _Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
			_Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
			// The canReturnNull and securityToken keys are optional in the stream. When either is
			// absent, the field keeps its initializer value (false, or the unset token holder).
			// The other three keys are read unconditionally.
			if (stream.ContainsValue("_canReturnNull"))
				_canReturnNull = stream.GetBoolean("_canReturnNull");
      _Result = (string)stream.GetValue("_Result", typeof(string));
      if (stream.ContainsValue("_securityToken"))
        _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));

    }
    #endregion
    #region ISinglePathDataAdded Members

    public DataDefinition[] GetAddedData()
    {
      System.Collections.Generic.List<DataDefinition> AddedData = new System.Collections.Generic.List<DataDefinition>();
      // No definition is produced for a null or empty Result, giving an empty array. Otherwise the
      // single definition carries the name, the GetOperatingSystemsListResult type, a true flag
      // and CanReturnNull.
      if (Result != null && Result != "")
      {
        DataDefinition AddedItem = new DataDefinition(Result, typeof(SD.Components.NotificationServer7Reports.GetOperatingSystemsListResult), true, CanReturnNull);
        AddedData.Add(AddedItem);
      }
      return AddedData.ToArray();
    }

    #endregion

    public override void Run(IData data)
    {
      try
      {
        object returnObject = null;
        //get the url
        string url = (string)this.Url.GetValue(data);
        if (IsDebugEnabled) LogDebug(data, "Url = " + url);
        //get the timeout
        int _to = (int)this.Timeout.GetValue(data);
        if (IsDebugEnabled) LogDebug(data, "Timeout = " + _to.ToString());
        // When SecurityToken is not filled in, null is passed to ProxyFactory.GetProxy as the
        // token.
        ProxySecurityToken _token = null;
        if (_securityToken.IsFilledIn())
        {
          _token = (ProxySecurityToken)_securityToken.GetValue(data);
        }
        global::SD.Components.ServiceDeskDataServices.ServiceDeskDataServices gd = (global::SD.Components.ServiceDeskDataServices.ServiceDeskDataServices)ProxyFactory.GetProxy(typeof(global::SD.Components.ServiceDeskDataServices.ServiceDeskDataServices), _token);
        // Url and Timeout must be on the proxy before GetAllOSTypes runs, because the call is made
        // with whatever address and limit the proxy holds at that moment.
        gd.Url = url;
        gd.Timeout = _to;

        SD.Components.NotificationServer7Reports.GetOperatingSystemsListResult[] State;

        State = gd.GetAllOSTypes();
        // With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
        // An empty array is not null, so it is stored.
        if (State != null || CanReturnNull)
        {
          data[Result] = State as object;
        }
        else if (!CanReturnNull)
        {
          // Because this throw is inside the try, the exception is logged here and then logged
          // again by the catch block.
          Exception de = new Exception("Null return is not allowed");
          if (IsErrorEnabled) LogError(data, de);
          throw de;

        }
        if (IsDebugEnabled) LogDebug(data, "done!");
      }
      catch (Exception e)
      {
        if (IsErrorEnabled) LogError(data, "Exception at Run method with message :" + e.Message);
        // Rethrowing with a bare throw keeps the original stack trace, so callers see the failure
        // after it is logged.
        throw;
      }
    }


  }
}
