/*
 * Calls the GetAllHardwareTypes operation of a generated web service proxy with seven string
 * filters and stores the returned array of AllHardwareSearchResult in the workflow data under a
 * configurable variable name. Each filter pairs a usage setting with a variable-or-value. The
 * usage drives three things: the validation messages in RunValidation, whether the value property
 * is hidden in the property sheet through HideIfValueIs, and whether Run sends the resolved value
 * or null. WriteToStream and ReadFromStream persist all fields under fixed keys, and GetAddedData
 * declares the output variable. At run time Run resolves each input against the IData, builds the
 * proxy through ProxyFactory with an optional security token, sets Url and Timeout, makes the call
 * and rejects a null result unless CanReturnNull is set.
 */
using System;
using LogicBase.Core.Data.DataTypes;
using System.ComponentModel;
using LogicBase.Core.Utilities;
using LogicBase.Core;
using LogicBase.Framework;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Core.Data.TypeEditors;
using System.Drawing.Design;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Security;
using LogicBase.Components.Default.Security;
using System.Collections.Generic;
namespace SD.Components.ServiceCalls{
/// <summary>
/// The PropertyPageJoin attributes gather category names into named property-sheet pages. The
/// Category attributes on the properties below use several of these names, such as "input params",
/// "inputs", "outputs", "Others" and "relative url", so renaming a Category string means checking
/// these lists too.
/// </summary>
[Serializable]
[PropertyPageJoin("Params Usage",new string[]{"input params","output params"})]
[PropertyPageJoin("Advanced", new string[] { "Others" })]
[PropertyPageJoin("Directory Service", new string[] { "Session" })]
[PropertyPageJoin("Configuration", new string[] { "relative url","headers","inputs","outputs"})]
[PropertyPageJoin("Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" })]
[PropertyPageOrder(new string[] { "Configuration", "Advanced", "Settings" })]
[ComponentCategory("ServiceDesk.Data.DataServices")]
public class GetAllHardwareTypesComponent:AbstractSinglePathProcessComponent,LogicBase.Core.ISinglePathDataAdded{
// Resolved to an int in Run and passed unchanged to proxy.Timeout; the default is 10000.
private VariableOrValueDataType _Timeout=new VariableOrValueDataType(typeof(int),10000);
// Each of the seven inputs from here to _Status is a pair: a usage that defaults to Optional and a
// string-typed variable-or-value that starts unfilled. A new component therefore shows an "is
// empty" reason for every input until values are given or the usage is changed.
private WebParamUsageType _usage_Input_AssetType=WebParamUsageType.Optional;
private VariableOrValueDataType _AssetType=new VariableOrValueDataType(typeof(string));
private WebParamUsageType _usage_Input_Catalog=WebParamUsageType.Optional;
private VariableOrValueDataType _Catalog=new VariableOrValueDataType(typeof(string));
private WebParamUsageType _usage_Input_ItemName=WebParamUsageType.Optional;
private VariableOrValueDataType _ItemName=new VariableOrValueDataType(typeof(string));
private WebParamUsageType _usage_Input_Manufacturer=WebParamUsageType.Optional;
private VariableOrValueDataType _Manufacturer=new VariableOrValueDataType(typeof(string));
private WebParamUsageType _usage_Input_Model=WebParamUsageType.Optional;
private VariableOrValueDataType _Model=new VariableOrValueDataType(typeof(string));
private WebParamUsageType _usage_Input_PartNumber=WebParamUsageType.Optional;
private VariableOrValueDataType _PartNumber=new VariableOrValueDataType(typeof(string));
private WebParamUsageType _usage_Input_Status=WebParamUsageType.Optional;
private VariableOrValueDataType _Status=new VariableOrValueDataType(typeof(string));
// Has no default at run time; only the designer constructor fills one in.
private VariableOrValueDataType _Url=new VariableOrValueDataType(typeof(string));
// Optional. When it is not filled in, Run hands a null token to ProxyFactory.
private VariableOrValueDataType _securityToken=new VariableOrValueDataType(typeof(ProxySecurityToken));
// False means a null reply from the service makes Run throw instead of storing null.
private bool _canReturnNull=false;
// Default name of the variable that receives the service result; Run writes data[_Result], and
// GetAddedData declares the same name.
private string _Result="GetAllHardwareTypesComponentResult";
// The localhost default URL is applied only when the component is constructed inside the designer.
// A component loaded from a stream gets its URL from ReadFromStream, which replaces _Url
// unconditionally.
public GetAllHardwareTypesComponent()
{if(DesignMode.IsInDesignMode){
Url.DefaultValue="http://localhost/SD.DataServices/ServiceDeskDataServices.asmx";}
}
[Category("Others")]
[VariableOrValueNotEmptyRule]
[VariableType(typeof(int))]
public VariableOrValueDataType Timeout{
get{
return _Timeout;
}
set{
_Timeout=value;
IsValid(true);}
}
[Category("input params")]
[DisplayName("AssetType")]
[PropertyEditor(typeof(RadioButtonGroup))]
 public WebParamUsageType Usage_Input_AssetType{
get{
return _usage_Input_AssetType;
}
set{
_usage_Input_AssetType=value;
IsValid(true);
}
}
[Category("inputs")]
[VariableType(typeof(string))]
[HideIfValueIs("Usage_Input_AssetType", WebParamUsageType.Skip)]
public VariableOrValueDataType AssetType{
get{
return _AssetType;
}
set{
_AssetType=value;
IsValid(true);}
}
[Category("input params")]
[DisplayName("Catalog")]
[PropertyEditor(typeof(RadioButtonGroup))]
 public WebParamUsageType Usage_Input_Catalog{
get{
return _usage_Input_Catalog;
}
set{
_usage_Input_Catalog=value;
IsValid(true);
}
}
[Category("inputs")]
[VariableType(typeof(string))]
[HideIfValueIs("Usage_Input_Catalog", WebParamUsageType.Skip)]
public VariableOrValueDataType Catalog{
get{
return _Catalog;
}
set{
_Catalog=value;
IsValid(true);}
}
[Category("input params")]
[DisplayName("ItemName")]
[PropertyEditor(typeof(RadioButtonGroup))]
 public WebParamUsageType Usage_Input_ItemName{
get{
return _usage_Input_ItemName;
}
set{
_usage_Input_ItemName=value;
IsValid(true);
}
}
[Category("inputs")]
[VariableType(typeof(string))]
[HideIfValueIs("Usage_Input_ItemName", WebParamUsageType.Skip)]
public VariableOrValueDataType ItemName{
get{
return _ItemName;
}
set{
_ItemName=value;
IsValid(true);}
}
[Category("input params")]
[DisplayName("Manufacturer")]
[PropertyEditor(typeof(RadioButtonGroup))]
 public WebParamUsageType Usage_Input_Manufacturer{
get{
return _usage_Input_Manufacturer;
}
set{
_usage_Input_Manufacturer=value;
IsValid(true);
}
}
[Category("inputs")]
[VariableType(typeof(string))]
[HideIfValueIs("Usage_Input_Manufacturer", WebParamUsageType.Skip)]
public VariableOrValueDataType Manufacturer{
get{
return _Manufacturer;
}
set{
_Manufacturer=value;
IsValid(true);}
}
[Category("input params")]
[DisplayName("Model")]
[PropertyEditor(typeof(RadioButtonGroup))]
 public WebParamUsageType Usage_Input_Model{
get{
return _usage_Input_Model;
}
set{
_usage_Input_Model=value;
IsValid(true);
}
}
[Category("inputs")]
[VariableType(typeof(string))]
[HideIfValueIs("Usage_Input_Model", WebParamUsageType.Skip)]
public VariableOrValueDataType Model{
get{
return _Model;
}
set{
_Model=value;
IsValid(true);}
}
[Category("input params")]
[DisplayName("PartNumber")]
[PropertyEditor(typeof(RadioButtonGroup))]
 public WebParamUsageType Usage_Input_PartNumber{
get{
return _usage_Input_PartNumber;
}
set{
_usage_Input_PartNumber=value;
IsValid(true);
}
}
[Category("inputs")]
[VariableType(typeof(string))]
[HideIfValueIs("Usage_Input_PartNumber", WebParamUsageType.Skip)]
public VariableOrValueDataType PartNumber{
get{
return _PartNumber;
}
set{
_PartNumber=value;
IsValid(true);}
}
[Category("input params")]
[DisplayName("Status")]
[PropertyEditor(typeof(RadioButtonGroup))]
 public WebParamUsageType Usage_Input_Status{
get{
return _usage_Input_Status;
}
set{
_usage_Input_Status=value;
IsValid(true);
}
}
[Category("inputs")]
[VariableType(typeof(string))]
[HideIfValueIs("Usage_Input_Status", WebParamUsageType.Skip)]
public VariableOrValueDataType Status{
get{
return _Status;
}
set{
_Status=value;
IsValid(true);}
}
[Category("relative url")]
[VariableType(typeof(string))]
[VariableOrValueNotEmptyRule]
public VariableOrValueDataType Url{
get{
return _Url;
}
set{
_Url=value;
IsValid(true);}
}
[Category("Security")]
[VariableType(typeof(ProxySecurityToken))]
public VariableOrValueDataType SecurityToken{
get{
return _securityToken;
}
set{
_securityToken=value;
IsValid(true);}
}
[Category("outputs")]
[PropertyIndex(0)]
 public bool CanReturnNull{
get{
return _canReturnNull;
}
set{
_canReturnNull=value;
IsValid(true);}
}
[Category("outputs")]
[StringNotEmptyRule]
[Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
[VariableType(typeof(SD.DataTypesCore.Data.Common.AllHardwareSearchResult),true,true)]
public string Result
{
get{
return _Result;
}
set{
_Result=value;
IsValid(true);
}
}
// Checks only the seven service inputs; Url, Timeout and Result rely on their attribute rules. An
// input produces a reason only when its value is not filled in. Required gives a plain reason,
// Optional gives a reason at BreakLevel.NotApplicable, and Skip gives none. For example, an empty
// Catalog set to Required yields "'Catalog' must be filled in", and the same input set to Optional
// yields "'Catalog' is empty".
protected override InvalidReason[] RunValidation(){
InvalidReasonsList list = new InvalidReasonsList();
// The seven blocks below differ only in the field and the text. A new service parameter needs its
// own block here, a pair in both stream methods and a section in Run.
if (!_AssetType.IsFilledIn()) 
{ 
 if (_usage_Input_AssetType==WebParamUsageType.Required) 
 {
  list.Add(new InvalidReason(this, "'AssetType' must be filled in", "AssetType")); 
 }
 if (_usage_Input_AssetType == LogicBase.Framework.WebParamUsageType.Optional) 
 { 
  list.Add(new InvalidReason(this, "'AssetType' is empty", LogicBase.Framework.BreakLevel.NotApplicable,"AssetType")); 
 } 
} 
if (!_Catalog.IsFilledIn()) 
{ 
 if (_usage_Input_Catalog==WebParamUsageType.Required) 
 {
  list.Add(new InvalidReason(this, "'Catalog' must be filled in", "Catalog")); 
 }
 if (_usage_Input_Catalog == LogicBase.Framework.WebParamUsageType.Optional) 
 { 
  list.Add(new InvalidReason(this, "'Catalog' is empty", LogicBase.Framework.BreakLevel.NotApplicable,"Catalog")); 
 } 
} 
if (!_ItemName.IsFilledIn()) 
{ 
 if (_usage_Input_ItemName==WebParamUsageType.Required) 
 {
  list.Add(new InvalidReason(this, "'ItemName' must be filled in", "ItemName")); 
 }
 if (_usage_Input_ItemName == LogicBase.Framework.WebParamUsageType.Optional) 
 { 
  list.Add(new InvalidReason(this, "'ItemName' is empty", LogicBase.Framework.BreakLevel.NotApplicable,"ItemName")); 
 } 
} 
if (!_Manufacturer.IsFilledIn()) 
{ 
 if (_usage_Input_Manufacturer==WebParamUsageType.Required) 
 {
  list.Add(new InvalidReason(this, "'Manufacturer' must be filled in", "Manufacturer")); 
 }
 if (_usage_Input_Manufacturer == LogicBase.Framework.WebParamUsageType.Optional) 
 { 
  list.Add(new InvalidReason(this, "'Manufacturer' is empty", LogicBase.Framework.BreakLevel.NotApplicable,"Manufacturer")); 
 } 
} 
if (!_Model.IsFilledIn()) 
{ 
 if (_usage_Input_Model==WebParamUsageType.Required) 
 {
  list.Add(new InvalidReason(this, "'Model' must be filled in", "Model")); 
 }
 if (_usage_Input_Model == LogicBase.Framework.WebParamUsageType.Optional) 
 { 
  list.Add(new InvalidReason(this, "'Model' is empty", LogicBase.Framework.BreakLevel.NotApplicable,"Model")); 
 } 
} 
if (!_PartNumber.IsFilledIn()) 
{ 
 if (_usage_Input_PartNumber==WebParamUsageType.Required) 
 {
  list.Add(new InvalidReason(this, "'PartNumber' must be filled in", "PartNumber")); 
 }
 if (_usage_Input_PartNumber == LogicBase.Framework.WebParamUsageType.Optional) 
 { 
  list.Add(new InvalidReason(this, "'PartNumber' is empty", LogicBase.Framework.BreakLevel.NotApplicable,"PartNumber")); 
 } 
} 
if (!_Status.IsFilledIn()) 
{ 
 if (_usage_Input_Status==WebParamUsageType.Required) 
 {
  list.Add(new InvalidReason(this, "'Status' must be filled in", "Status")); 
 }
 if (_usage_Input_Status == LogicBase.Framework.WebParamUsageType.Optional) 
 { 
  list.Add(new InvalidReason(this, "'Status' is empty", LogicBase.Framework.BreakLevel.NotApplicable,"Status")); 
 } 
} 
// Returns no reasons when every input is filled in or set to Skip.
return list.GetInvalidReasons();
}
// Calls the base class first, then writes each field under a key equal to its field name. These
// key strings must match the ones ReadFromStream looks up, or saved values are lost on load.
public override void WriteToStream(ObjectWriteStream stream){
base.WriteToStream(stream);
stream.AddValue("_Url", _Url);stream.AddValue("_Timeout", _Timeout);stream.AddValue("_canReturnNull", _canReturnNull);stream.AddValue("_Result", _Result);
stream.AddValue("_usage_Input_AssetType", _usage_Input_AssetType);stream.AddValue("_AssetType", _AssetType);
stream.AddValue("_usage_Input_Catalog", _usage_Input_Catalog);stream.AddValue("_Catalog", _Catalog);
stream.AddValue("_usage_Input_ItemName", _usage_Input_ItemName);stream.AddValue("_ItemName", _ItemName);
stream.AddValue("_usage_Input_Manufacturer", _usage_Input_Manufacturer);stream.AddValue("_Manufacturer", _Manufacturer);
stream.AddValue("_usage_Input_Model", _usage_Input_Model);stream.AddValue("_Model", _Model);
stream.AddValue("_usage_Input_PartNumber", _usage_Input_PartNumber);stream.AddValue("_PartNumber", _PartNumber);
stream.AddValue("_usage_Input_Status", _usage_Input_Status);stream.AddValue("_Status", _Status);
stream.AddValue("_securityToken", _securityToken);
}
// _Url, _Timeout and _Result are read without a ContainsValue check, so a stream must hold those
// keys. The other fields are read only when their key is present and otherwise keep their
// initializer values: Optional usage, unfilled value, false, or an unfilled token.
public override void ReadFromStream(ObjectReadStream stream){
base.ReadFromStream(stream);
_Url=(LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Url",typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
_Timeout=(LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Timeout",typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
 // Read with GetBoolean rather than GetValue because the field is a plain bool.
 if(stream.ContainsValue("_canReturnNull"))_canReturnNull=stream.GetBoolean("_canReturnNull");
// Replaces the default "GetAllHardwareTypesComponentResult" with whatever name was saved.
_Result=(string)stream.GetValue("_Result",typeof(string));

// The usage is restored before its value, though each read is independent of the other.
if(stream.ContainsValue("_usage_Input_AssetType")){
_usage_Input_AssetType=(LogicBase.Framework.WebParamUsageType)stream.GetValue("_usage_Input_AssetType",typeof(LogicBase.Framework.WebParamUsageType));}
if(stream.ContainsValue("_AssetType"))
_AssetType=(LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_AssetType",typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
if(stream.ContainsValue("_usage_Input_Catalog")){
_usage_Input_Catalog=(LogicBase.Framework.WebParamUsageType)stream.GetValue("_usage_Input_Catalog",typeof(LogicBase.Framework.WebParamUsageType));}
if(stream.ContainsValue("_Catalog"))
_Catalog=(LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Catalog",typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
if(stream.ContainsValue("_usage_Input_ItemName")){
_usage_Input_ItemName=(LogicBase.Framework.WebParamUsageType)stream.GetValue("_usage_Input_ItemName",typeof(LogicBase.Framework.WebParamUsageType));}
if(stream.ContainsValue("_ItemName"))
_ItemName=(LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_ItemName",typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
if(stream.ContainsValue("_usage_Input_Manufacturer")){
_usage_Input_Manufacturer=(LogicBase.Framework.WebParamUsageType)stream.GetValue("_usage_Input_Manufacturer",typeof(LogicBase.Framework.WebParamUsageType));}
if(stream.ContainsValue("_Manufacturer"))
_Manufacturer=(LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Manufacturer",typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
if(stream.ContainsValue("_usage_Input_Model")){
_usage_Input_Model=(LogicBase.Framework.WebParamUsageType)stream.GetValue("_usage_Input_Model",typeof(LogicBase.Framework.WebParamUsageType));}
if(stream.ContainsValue("_Model"))
_Model=(LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Model",typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
if(stream.ContainsValue("_usage_Input_PartNumber")){
_usage_Input_PartNumber=(LogicBase.Framework.WebParamUsageType)stream.GetValue("_usage_Input_PartNumber",typeof(LogicBase.Framework.WebParamUsageType));}
if(stream.ContainsValue("_PartNumber"))
_PartNumber=(LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_PartNumber",typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
if(stream.ContainsValue("_usage_Input_Status")){
_usage_Input_Status=(LogicBase.Framework.WebParamUsageType)stream.GetValue("_usage_Input_Status",typeof(LogicBase.Framework.WebParamUsageType));}
if(stream.ContainsValue("_Status"))
_Status=(LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Status",typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
// An absent key leaves the token unfilled, so Run calls the service without credentials.
if(stream.ContainsValue("_securityToken"))
_securityToken=(LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_securityToken",typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
}
#region ISinglePathDataAdded Members
// Returns an empty array when Result is null or "", so nothing is declared. Otherwise it returns
// one definition typed as AllHardwareSearchResult whose last argument follows CanReturnNull.
public LogicBase.Core.Data.DataDefinition[] GetAddedData()
{
 List<LogicBase.Core.Data.DataDefinition> list = new List<LogicBase.Core.Data.DataDefinition>();
if(Result!=null&& Result!=""){
list.Add(new LogicBase.Core.Data.DataDefinition(Result,typeof(SD.DataTypesCore.Data.Common.AllHardwareSearchResult),true,CanReturnNull));
}
return list.ToArray();
}
#endregion
// Resolves all inputs in order, then creates and configures the proxy, calls it and stores or
// rejects the reply. Any exception, including the null-reply exception thrown inside, is logged by
// the catch at the end and rethrown.
public override void Run(LogicBase.Core.Data.IData data){
try
{
// The value is resolved before the usage check, so a Skip input still reads its variable from the
// data before it is discarded.
string AssetType_value=(string)AssetType.GetValue(data);
// For a usage other than Skip, the resolved value is sent as is, even when it is null or empty.
// With debug logging on, it is logged with a separate message for null.
if(_usage_Input_AssetType!=LogicBase.Framework.WebParamUsageType.Skip)
{
if (IsDebugEnabled) {
if (AssetType_value != null) { 
 LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "AssetType", typeof(string), AssetType_value)); 
} else { 
 LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "AssetType", typeof(string))); 
} 
} 
}
else 
{ 
 // For Skip, the parameter is replaced by null so the service receives no filter for it. The same
 // branch is repeated for each of the seven inputs below.
 if(typeof(string).IsValueType)throw new Exception("ValueType webparam cannot be ignored");
 AssetType_value = null;
}
string Catalog_value=(string)Catalog.GetValue(data);
if(_usage_Input_Catalog!=LogicBase.Framework.WebParamUsageType.Skip)
{
if (IsDebugEnabled) {
if (Catalog_value != null) { 
 LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "Catalog", typeof(string), Catalog_value)); 
} else { 
 LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "Catalog", typeof(string))); 
} 
} 
}
else 
{ 
 if(typeof(string).IsValueType)throw new Exception("ValueType webparam cannot be ignored");
 Catalog_value = null;
}
string ItemName_value=(string)ItemName.GetValue(data);
if(_usage_Input_ItemName!=LogicBase.Framework.WebParamUsageType.Skip)
{
if (IsDebugEnabled) {
if (ItemName_value != null) { 
 LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "ItemName", typeof(string), ItemName_value)); 
} else { 
 LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "ItemName", typeof(string))); 
} 
} 
}
else 
{ 
 if(typeof(string).IsValueType)throw new Exception("ValueType webparam cannot be ignored");
 ItemName_value = null;
}
string Manufacturer_value=(string)Manufacturer.GetValue(data);
if(_usage_Input_Manufacturer!=LogicBase.Framework.WebParamUsageType.Skip)
{
if (IsDebugEnabled) {
if (Manufacturer_value != null) { 
 LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "Manufacturer", typeof(string), Manufacturer_value)); 
} else { 
 LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "Manufacturer", typeof(string))); 
} 
} 
}
else 
{ 
 if(typeof(string).IsValueType)throw new Exception("ValueType webparam cannot be ignored");
 Manufacturer_value = null;
}
string Model_value=(string)Model.GetValue(data);
if(_usage_Input_Model!=LogicBase.Framework.WebParamUsageType.Skip)
{
if (IsDebugEnabled) {
if (Model_value != null) { 
 LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "Model", typeof(string), Model_value)); 
} else { 
 LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "Model", typeof(string))); 
} 
} 
}
else 
{ 
 if(typeof(string).IsValueType)throw new Exception("ValueType webparam cannot be ignored");
 Model_value = null;
}
string PartNumber_value=(string)PartNumber.GetValue(data);
if(_usage_Input_PartNumber!=LogicBase.Framework.WebParamUsageType.Skip)
{
if (IsDebugEnabled) {
if (PartNumber_value != null) { 
 LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "PartNumber", typeof(string), PartNumber_value)); 
} else { 
 LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "PartNumber", typeof(string))); 
} 
} 
}
else 
{ 
 if(typeof(string).IsValueType)throw new Exception("ValueType webparam cannot be ignored");
 PartNumber_value = null;
}
string Status_value=(string)Status.GetValue(data);
if(_usage_Input_Status!=LogicBase.Framework.WebParamUsageType.Skip)
{
if (IsDebugEnabled) {
if (Status_value != null) { 
 LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "Status", typeof(string), Status_value)); 
} else { 
 LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "Status", typeof(string))); 
} 
} 
}
else 
{ 
 if(typeof(string).IsValueType)throw new Exception("ValueType webparam cannot be ignored");
 Status_value = null;
}
// Logged only at debug level, followed by the timeout; neither is logged in the error path.
string Url_value=(string)Url.GetValue(data);
if (IsDebugEnabled) {
 LogDebug(data, "Url = " + Url_value);}
// The cast to int relies on Timeout being declared with typeof(int) at construction and by its
// VariableType attribute.
int Timeout_value=(int)Timeout.GetValue(data);
if (IsDebugEnabled) {
 LogDebug(data, "Timeout = " + Timeout_value.ToString());}
// Stays null unless a token was configured; ProxyFactory receives that null as is.
ProxySecurityToken proxySecurityToken_value=null;
if(_securityToken.IsFilledIn()){
proxySecurityToken_value=(ProxySecurityToken)(_securityToken.GetValue(data));
}
// A new proxy is obtained on every Run. Url and Timeout are set on it after creation, so the
// configured values override whatever the proxy held before.
SD.Components.ServiceDeskDataServices.ServiceDeskDataServices proxy=(SD.Components.ServiceDeskDataServices.ServiceDeskDataServices)LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(SD.Components.ServiceDeskDataServices.ServiceDeskDataServices),proxySecurityToken_value); proxy.Url=Url_value;
proxy.Timeout=Timeout_value;
// The arguments are positional: AssetType, Catalog, ItemName, Manufacturer, Model, PartNumber,
// Status. This order must stay in step with the proxy method's parameters, because all seven are
// strings and a swap would still compile.
SD.DataTypesCore.Data.Common.AllHardwareSearchResult[] __retObj=proxy.GetAllHardwareTypes(AssetType_value,Catalog_value,ItemName_value,Manufacturer_value,Model_value,PartNumber_value,Status_value);
// An empty array is not null and is always stored. A null reply is stored only when CanReturnNull
// is true. When it is false, the reply is logged and the "Null return is not allowed" exception is
// thrown, which the catch below logs a second time.
if(__retObj!=null||CanReturnNull){
// Writes under the name held in Result, the same name GetAddedData declared for later components.
data[Result]=__retObj;
} else {
System.Exception exception=new Exception("Null return is not allowed");
if (IsErrorEnabled) LogError(data, exception);
throw exception;
 }
if (IsDebugEnabled) {
LogDebug(data,"done!");}
}
catch(System.Exception e)
{
// Logs only the exception message. The bare throw then rethrows the original exception with its
// stack trace, so the caller sees the real failure rather than a wrapper.
if (IsErrorEnabled) {
LogError(data,"Exception at Run method with message :"+e.Message);}
throw;
}
}
}
}
