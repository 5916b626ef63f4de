/*
 * Makes one call to a web method that creates an incident from a process ID and two contacts, and
 * stores the method's string reply in a named process variable. Properties set in the designer
 * hold each input as a variable-or-value plus a usage mode, and every setter rechecks validity.
 * RunValidation reports empty inputs according to their usage mode, and GetAddedData declares the
 * output variable to the process. WriteToStream and ReadFromStream persist the configuration under
 * matching keys. At run time Run resolves each value from the process data, builds a proxy with
 * the optional security token, URL and timeout, calls the method, and then either writes the reply
 * or throws.
 */
using System;
using System.Collections.Generic;

using LogicBase.Framework;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.ComponentPackaging;
using LogicBase.Core.Utilities.Logging;
using SD.Components.ServiceDeskIncidentManagement;
using LogicBase.Core.Security;
using LogicBase.Components.Default.Security;
using LogicBase.Core.Ensemble.ReportingStorageGateway;
using LogicBase.Core.Data.DataTypes;
using STPDK = LogicBase.Core.Utilities.PropertySheets;
using System.ComponentModel;
using LogicBase.Core.Utilities;
using System.Drawing.Design;
using LogicBase.Core.Data.TypeEditors;

namespace SD.Components.ServiceCalls
{
/// <summary>
/// Logic component to run 'CreateIncidentFromID' method on the IncidentManagement web service
/// </summary>
[Serializable]
[ServiceContext("ServiceDesk")]
[PropertyPageJoin("Advanced", new string[] { "Others" })]
[PropertyPageOrder(new string[] { "Configuration", "Advanced", "Settings" })]
[PropertyPageJoin("Directory Service", new string[] { "Session" })]
[PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" })]
[PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
[PropertyPageJoin("Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" })]
[AltirisPublisher]
[ComponentCategory("ServiceDesk.ProcessConnectors")]
public class CreateIncidentFromIDComponent : AbstractSinglePathProcessComponent, ISinglePathDataAdded
{
#region Fields
// Resolved from the process data on every run and assigned unchanged to the proxy's Timeout before
// the call; it starts at 10000.
private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000);
// Every usage mode starts as Delegate, so an empty input produces only a low-level validation
// reason rather than a blocking one.
private WebParamUsageType _usage_Input_ProcessID = WebParamUsageType.Delegate;
private VariableOrValueDataType _ProcessID = new VariableOrValueDataType(typeof(string));
private WebParamUsageType _usage_Input_SubmittingContact = WebParamUsageType.Delegate;
private VariableOrValueDataType _SubmittingContact = new VariableOrValueDataType(typeof(ReportProcessContact));
private WebParamUsageType _usage_Input_AffectedUser = WebParamUsageType.Delegate;
private VariableOrValueDataType _AffectedUser = new VariableOrValueDataType(typeof(ReportProcessContact));
private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
// While this is false, a null reply from the service makes Run throw instead of storing null.
private bool _canReturnNull = false;
// Name of the process variable that receives the reply; GetAddedData declares it and Run writes to
// it, so both follow any rename.
private string _Result = "CreateIncidentFromIDComponentResult";
#endregion
#region Constructors
public CreateIncidentFromIDComponent()
{
// ReadFromStream always replaces _Url, so this default only affects a newly placed component in
// the designer.
if (DesignMode.IsInDesignMode)
{ Url.DefaultValue = "http://10.113.0.111/SD.IncidentManagementProcess/IncidentManagement.asmx"; };
}
#endregion
#region Public Attributes
[Category("Others")]
[VariableType(typeof(Int32), false, false)]
[VariableOrValueNotEmptyRule]
public VariableOrValueDataType Timeout
{
get { return _Timeout; }
// Like every setter here, it calls IsValid(true) so validation reruns as soon as the property
// changes.
set { _Timeout = value; IsValid(true);}
}
/// <summary>
/// Gets or sets the option for ProcessID parameter usage for the web method
/// </summary>
[Category("input params")]
[DisplayName("ProcessID")]
[LogicBase.Core.PropertySheets.PropertyEditor(typeof(STPDK.RadioButtonGroup))]
public WebParamUsageType Usage_Input_ProcessID
{
get { return _usage_Input_ProcessID; }
set { _usage_Input_ProcessID = value; IsValid(true); }
}
// Hidden in the property sheet when its usage is Ignore, which matches Run replacing an ignored
// input with null.
[LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("Usage_Input_ProcessID", WebParamUsageType.Ignore)]
[Category("inputs")]
[VariableType(typeof(string), false, false)]
public VariableOrValueDataType ProcessID {get{return _ProcessID;} set{_ProcessID=value; IsValid(true);}}
/// <summary>
/// Gets or sets the option for SubmittingContact parameter usage for the web method
/// </summary>
[Category("input params")]
[DisplayName("SubmittingContact")]
[LogicBase.Core.PropertySheets.PropertyEditor(typeof(STPDK.RadioButtonGroup))]
public WebParamUsageType Usage_Input_SubmittingContact
{
get { return _usage_Input_SubmittingContact; }
set { _usage_Input_SubmittingContact = value; IsValid(true); }
}
[LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("Usage_Input_SubmittingContact", WebParamUsageType.Ignore)]
[Category("inputs")]
[VariableType(typeof(ReportProcessContact), false, false)]
public VariableOrValueDataType SubmittingContact
{
get { return _SubmittingContact; }
set { _SubmittingContact = value; IsValid(true); }
}
/// <summary>
/// Gets or sets the option for AffectedUser parameter usage for the web method
/// </summary>
[Category("input params")]
[DisplayName("AffectedUser")]
[LogicBase.Core.PropertySheets.PropertyEditor(typeof(STPDK.RadioButtonGroup))]
public WebParamUsageType Usage_Input_AffectedUser
{
get { return _usage_Input_AffectedUser; }
set { _usage_Input_AffectedUser = value; IsValid(true); }
}
[LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("Usage_Input_AffectedUser", WebParamUsageType.Ignore)]
[Category("inputs")]
[VariableType(typeof(ReportProcessContact), false, false)]
public VariableOrValueDataType AffectedUser {get{return _AffectedUser;} set{_AffectedUser=value; IsValid(true);}}
[Category("relative url")]
[VariableType(typeof(string), false, false)]
[VariableOrValueNotEmptyRule]
public VariableOrValueDataType Url {get{return _Url;} set{_Url=value; IsValid(true);}}
[Category("Security")]
[VariableType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken))]
public VariableOrValueDataType SecurityToken { get { return _securityToken; } set { _securityToken = value; IsValid(true); } }
[Category("outputs")]
[PropertyIndex(0)]
public bool CanReturnNull { get { return _canReturnNull; } set { _canReturnNull = value; IsValid(true); } }
[Category("outputs")]
[StringNotEmptyRule]
[Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
[VariableType(typeof(string), false, true)]
public string Result { get { return _Result; } set { _Result = value; IsValid(true); } }
#endregion
#region AbstractSinglePathProcessComponent implementation
// Each input follows the same rule: its usage mode matters only when the input is not filled in.
// Mandatory adds a reason at the default break level, Delegate adds one at BreakLevel.Low, and
// Ignore adds nothing. For example, an empty ProcessID with Delegate usage yields "'ProcessID' is
// empty" at Low, while a filled-in ProcessID yields no reason under any mode.
protected override LogicBase.Framework.InvalidReason[] RunValidation()
{
LogicBase.Framework.InvalidReasonsList reasons = new LogicBase.Framework.InvalidReasonsList();
if(!_ProcessID.IsFilledIn())
{
if(_usage_Input_ProcessID==WebParamUsageType.Mandatory)
reasons.Add(new LogicBase.Framework.InvalidReason(this,"'ProcessID' must be filled in",new string[] {"ProcessID"}));
else if(_usage_Input_ProcessID==WebParamUsageType.Delegate)
{reasons.Add(new LogicBase.Framework.InvalidReason(this,"'ProcessID' is empty",BreakLevel.Low,new string[] {"ProcessID"}));}
}
if(!_SubmittingContact.IsFilledIn())
{
if(_usage_Input_SubmittingContact==WebParamUsageType.Mandatory)
reasons.Add(new LogicBase.Framework.InvalidReason(this,"'SubmittingContact' must be filled in",new string[] {"SubmittingContact"}));
else if(_usage_Input_SubmittingContact==WebParamUsageType.Delegate)
{reasons.Add(new LogicBase.Framework.InvalidReason(this,"'SubmittingContact' is empty",BreakLevel.Low,new string[] {"SubmittingContact"}));}
}
if(!_AffectedUser.IsFilledIn())
{
if(_usage_Input_AffectedUser==WebParamUsageType.Mandatory)
reasons.Add(new LogicBase.Framework.InvalidReason(this,"'AffectedUser' must be filled in",new string[] {"AffectedUser"}));
else if(_usage_Input_AffectedUser==WebParamUsageType.Delegate)
{reasons.Add(new LogicBase.Framework.InvalidReason(this,"'AffectedUser' is empty",BreakLevel.Low,new string[] {"AffectedUser"}));}
}
return reasons.GetInvalidReasons();
}
// The keys must match those in ReadFromStream exactly. The usage enums are boxed to object so they
// are stored as values of their enum type.
public override void WriteToStream(ObjectWriteStream stream)
{
base.WriteToStream(stream);
stream.AddValue("_Url", _Url);
stream.AddValue("_Timeout", _Timeout);
stream.AddValue("_canReturnNull", _canReturnNull);
stream.AddValue("_Result", _Result);
stream.AddValue("_usage_Input_ProcessID", (object)_usage_Input_ProcessID);
stream.AddValue("_ProcessID", _ProcessID);
stream.AddValue("_usage_Input_SubmittingContact", (object)_usage_Input_SubmittingContact);
stream.AddValue("_SubmittingContact", _SubmittingContact);
stream.AddValue("_usage_Input_AffectedUser", (object)_usage_Input_AffectedUser);
stream.AddValue("_AffectedUser", _AffectedUser);
stream.AddValue("_securityToken", _securityToken);
}
// _Url, _Timeout and _Result are read unconditionally. The other keys are read only when present,
// so a stream without them leaves the field-initialiser defaults (Delegate usage, fresh values,
// false for CanReturnNull) in place.
public override void ReadFromStream(ObjectReadStream stream)
{
base.ReadFromStream(stream);
_Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
_Timeout=(VariableOrValueDataType)stream.GetValue("_Timeout",typeof(VariableOrValueDataType));
if(stream.ContainsValue("_canReturnNull")) _canReturnNull = stream.GetBoolean("_canReturnNull");
_Result = (String)stream.GetValue("_Result", typeof(String));
if (stream.ContainsValue("_usage_Input_ProcessID"))
{_usage_Input_ProcessID = (WebParamUsageType)stream.GetValue("_usage_Input_ProcessID", typeof(WebParamUsageType));}
if (stream.ContainsValue("_ProcessID"))
{_ProcessID = (VariableOrValueDataType)stream.GetValue("_ProcessID", typeof(VariableOrValueDataType));}
if (stream.ContainsValue("_usage_Input_SubmittingContact"))
{_usage_Input_SubmittingContact = (WebParamUsageType)stream.GetValue("_usage_Input_SubmittingContact", typeof(WebParamUsageType));}
if (stream.ContainsValue("_SubmittingContact"))
{_SubmittingContact = (VariableOrValueDataType)stream.GetValue("_SubmittingContact", typeof(VariableOrValueDataType));}
if (stream.ContainsValue("_usage_Input_AffectedUser"))
{_usage_Input_AffectedUser = (WebParamUsageType)stream.GetValue("_usage_Input_AffectedUser", typeof(WebParamUsageType));}
if (stream.ContainsValue("_AffectedUser"))
{_AffectedUser = (VariableOrValueDataType)stream.GetValue("_AffectedUser", typeof(VariableOrValueDataType));}
if (stream.ContainsValue("_securityToken"))
_securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
}
// Declares at most one variable: the Result name, typed String and nullable when CanReturnNull is
// true. A null or empty name returns an empty array, so nothing is declared.
public LogicBase.Core.Data.DataDefinition[] GetAddedData()
{
List<LogicBase.Core.Data.DataDefinition> addedData = new List<LogicBase.Core.Data.DataDefinition>();
if((this.Result!=null)&&(this.Result!=""))
{addedData.Add(new LogicBase.Core.Data.DataDefinition(this.Result, typeof(String), false, this.CanReturnNull));}
return addedData.ToArray();
}
public override void Run(IData data)
{
try
{
//Evaluate Parameters
#region web method parameter evaluation
object ignore_value = null;
// Each input is read from the process data even when its usage is Ignore; in that case the value
// read is discarded and replaced with null. Debug logging shows either the value or a NULL note,
// and only for inputs that are not ignored.
String value_ProcessID=(String)ProcessID.GetValue(data);
// The Ignore branch throws only when the parameter type is a value type, because null cannot stand
// in for one. For string this check is always false.
if(_usage_Input_ProcessID!=WebParamUsageType.Ignore)
{
if (IsDebugEnabled)
{
if (value_ProcessID!=null) {LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "ProcessID", typeof(string),value_ProcessID));}
else { LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "ProcessID", typeof(string))); }
}
}
else {if(typeof(string).IsValueType) throw new Exception("ValueType webparam cannot be ignored");value_ProcessID=(String)ignore_value;}
// Same pattern as ProcessID: the value is resolved, logged when debugging, and nulled when the
// usage is Ignore.
ReportProcessContact value_SubmittingContact=(ReportProcessContact)SubmittingContact.GetValue(data);
if(_usage_Input_SubmittingContact!=WebParamUsageType.Ignore)
{
if (IsDebugEnabled)
{
if (value_SubmittingContact!=null) {LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "SubmittingContact", typeof(ReportProcessContact),value_SubmittingContact));}
else { LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "SubmittingContact", typeof(ReportProcessContact))); }
}
}
else {if(typeof(ReportProcessContact).IsValueType) throw new Exception("ValueType webparam cannot be ignored");value_SubmittingContact=(ReportProcessContact)ignore_value;}
// Same pattern again; the resolved contact is passed to the web method as its third argument.
ReportProcessContact value_AffectedUser=(ReportProcessContact)AffectedUser.GetValue(data);
if(_usage_Input_AffectedUser!=WebParamUsageType.Ignore)
{
if (IsDebugEnabled)
{
if (value_AffectedUser!=null) {LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "AffectedUser", typeof(ReportProcessContact),value_AffectedUser));}
else { LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "AffectedUser", typeof(ReportProcessContact))); }
}
}
else {if(typeof(ReportProcessContact).IsValueType) throw new Exception("ValueType webparam cannot be ignored");value_AffectedUser=(ReportProcessContact)ignore_value;}
#endregion
#region Service Variables
// URL and timeout are resolved per run, so process variables can change the endpoint or timeout on
// each execution. The int cast relies on Timeout's VariableType(Int32) constraint.
string urlRunTime=(string)Url.GetValue(data);
if(IsDebugEnabled) {LogDebug(data, "Url = " + urlRunTime);}
int timeOutRunTime =(int)Timeout.GetValue(data);
if (IsDebugEnabled)
{LogDebug(data, "Timeout = " + timeOutRunTime.ToString());}
// Stays null when the token property is not filled in, and that null is what the proxy factory
// receives.
ProxySecurityToken securityTokenRunTime=null;
if (_securityToken.IsFilledIn())
securityTokenRunTime = (ProxySecurityToken)_securityToken.GetValue(data);
#endregion
#region Method Invocation
// A new proxy is built on every run, and its URL and timeout are set before the call so that the
// call uses them.
IncidentManagement svcIncidentManagement = (IncidentManagement)LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(IncidentManagement), securityTokenRunTime);
svcIncidentManagement.Url = urlRunTime; svcIncidentManagement.Timeout = timeOutRunTime;
string resultFromWebService = svcIncidentManagement.CreateIncidentFromID(value_ProcessID, value_SubmittingContact, value_AffectedUser);
// With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
if (resultFromWebService != null || this.CanReturnNull)
{
// Example: a null reply with CanReturnNull true stores null under the Result name. A null reply
// with CanReturnNull false reaches the throw below, and the variable is not written.
data[this.Result] = resultFromWebService;
}
else if (!this.CanReturnNull)
{
// This error is logged here and logged again by the outer catch before it reaches the caller.
Exception ex = new Exception("Null return is not allowed");
if (IsErrorEnabled) {LogError(data, ex);}
throw ex;
}
#endregion
if (IsDebugEnabled)
{LogDebug(data, "done!");}
}
catch( Exception exc)
{
// Only the message is logged. The bare throw rethrows the same exception with its stack trace
// intact, so the process engine sees the original failure, including any exception raised by the
// proxy or the web method.
if (IsErrorEnabled) {LogError(data, "Exception at Run method with message :" + exc.Message);}
throw;
}
}
#endregion AbstractSinglePathProcessComponent implementation
}
}
