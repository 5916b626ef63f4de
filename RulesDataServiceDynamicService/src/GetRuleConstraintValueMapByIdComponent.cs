/*
 * Fetches one RuleConstraintValueMap by id from the RulesDataService web service and stores it in
 * process data as a single-path process component. Design-time properties hold variable-or-value
 * settings: url, timeout, id, security token and a client-certificate search. Most setters call
 * IsValid(true) so RunValidation re-checks the configuration after each edit. WriteToStream and
 * ReadFromStream persist the fields under string keys, and GetAddedData declares the output
 * variable that Run later fills. At run time Run resolves each setting against the data, builds a
 * proxy, optionally attaches a certificate, calls the service and writes the result under the
 * Result name.
 */
using System;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities;
using LogicBase.Framework;
using System.Drawing.Design;
using LogicBase.Components.Default.Security;
using System.Security.Cryptography.X509Certificates;
using LogicBase.Core.Utilities.PropertySheets;
namespace RulesDataServiceDynamicService
{
			/// <summary>
			/// The PropertyPageJoin attributes gather the Category names used on the properties
			/// below into named pages. For example, "inputs", "outputs" and "relative url" appear
			/// under Configuration, and "Others", which holds Timeout, appears under Advanced.
			/// </summary>
			[LogicBase.Core.Utilities.DynamicType.VirtuosoComponentDescription]
			[LogicBase.Core.PropertySheets.PropertyPageOrder(new string[] { "Configuration" , "Advanced" , "Settings" })]
			[LogicBase.Core.PropertySheets.PropertyPageJoin("Directory Service", new string[] { "Session" })]
			[LogicBase.Core.PropertySheets.PropertyPageJoin("Security", new string[] { "Client Credentials" , "Service Credentials" , "Request" , "Response" , "Fault" , "More Security" })]
			[LogicBase.Core.PropertySheets.PropertyPageJoin("Params Usage", new string[] { "input params" , "output params" })]
			[LogicBase.Core.PropertySheets.PropertyPageJoin("Configuration", new string[] { "relative url" , "headers" , "inputs" , "outputs" })]
			[LogicBase.Core.PropertySheets.PropertyPageJoin("Advanced", new string[] { "Others" })]
			public  class GetRuleConstraintValueMapByIdComponent : LogicBase.Core.AbstractSinglePathProcessComponent , LogicBase.Framework.IStorable, LogicBase.Core.ISinglePathDataAdded, LogicBase.Core.ISinglePathComponent, LogicBase.Core.IOrchestrationComponent, LogicBase.Framework.IValidWithNofication, LogicBase.Framework.IValid
			{

				    // Run reads this flag to decide whether to open a certificate store.
				    // RunValidation reads it to decide whether FindValue must be filled in.
				    private  bool useClientCertificate;
				    // The 30000 default is cast to int in Run and assigned to the proxy's Timeout.
				    private  VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(System.Int32), 30000);
				    private  bool _canReturnNull = false;
				    // Holds the name of the process variable, not the data itself. Both
				    // GetAddedData and Run use this string as the key for the returned map.
				    private  string _Result = "GetRuleConstraintValueMapByIdComponentResult";
				    // With the ServiceDefinition default, an empty id is only reported as a
				    // possible break. Under Mandatory it becomes a hard validation reason.
				    private  WebParamUsageType _usage_Input_ruleConstraintValueMapId = WebParamUsageType.ServiceDefinition;
				    // This is resolved against the process data on each Run, so it can be either a
				    // fixed string or a variable reference.
				    private  VariableOrValueDataType _ruleConstraintValueMapId = new VariableOrValueDataType(typeof(System.String));
					private  VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(System.String));
					private  VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
					// The certificate search defaults to the current user's personal store,
					// matched by subject name. FindValue must supply the text to match.
					private  StoreName _StoreName = StoreName.My;
					private  StoreLocation _StoreLocation = StoreLocation.CurrentUser;
					private  X509FindType _FindType = X509FindType.FindBySubjectName;
					private  VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(System.String));

				    // Url gets a default service address only in design mode, so a new component
				    // shows an editable starting value. At run time Url keeps whatever was
				    // configured or deserialized.
				    public  GetRuleConstraintValueMapByIdComponent()
				    {
				        if (LogicBase.Core.Utilities.DesignMode.IsInDesignMode)
				        {
				            Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
				        }
				    }

				    [LogicBase.Core.Data.DataTypes.VariableOrValueNotEmptyRule]
				    [LogicBase.Core.VariableType(typeof(System.Int32), false, false)]
				    [System.ComponentModel.Category("Others")]
				    public  LogicBase.Core.Data.DataTypes.VariableOrValueDataType Timeout
				    {
				        get { return _Timeout; }
				        set
				        {
				            _Timeout = value;
				            // Re-running validation here keeps the designer's list of invalid
				            // reasons in step with the new value.
				            IsValid(true);
				        }
				    }

				    
				    [System.ComponentModel.DisplayName("ruleConstraintValueMapId")]
				    [LogicBase.Core.PropertySheets.PropertyEditor(typeof(RadioButtonGroup))]
				    [System.ComponentModel.Category("input params")]
				    public  WebParamUsageType Usage_Input_ruleConstraintValueMapId
				    {
				        get { return _usage_Input_ruleConstraintValueMapId; }
				        set
				        {
				            _usage_Input_ruleConstraintValueMapId = value;
				           // A change of usage can change the validation outcome for an empty id,
				           // so validation is re-run.
				           this. IsValid(true);
				        }
				    }
				    

				    [System.ComponentModel.Category("inputs")]
				    [LogicBase.Core.VariableType(typeof(System.String), false, false)]
				    [LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("Usage_Input_ruleConstraintValueMapId", WebParamUsageType.DontUse)]
				    public  LogicBase.Core.Data.DataTypes.VariableOrValueDataType ruleConstraintValueMapId
				    {
				        get { return _ruleConstraintValueMapId; }
				        set
				        {
				            _ruleConstraintValueMapId = value;
				           this. IsValid(true);
				        }
				    }

				    [LogicBase.Core.VariableType(typeof(System.String), false, false)]
				    [LogicBase.Core.Data.DataTypes.VariableOrValueNotEmptyRule]
				    [System.ComponentModel.Category("relative url")]
				    public  LogicBase.Core.Data.DataTypes.VariableOrValueDataType Url
				    {
				        get { return _Url; }
				        set
				        {
				            _Url = value;
				            IsValid(true);
				        }
				    }
					
					/// <summary>
				    /// Set Security Token That will be used To ack as
				    /// </summary>
				    [LogicBase.Core.VariableType(typeof(ProxySecurityToken))]
				    [System.ComponentModel.Category("Security")]
				    public  LogicBase.Core.Data.DataTypes.VariableOrValueDataType SecurityToken
				    {
				        get { return _securityToken; }
				        // The token is optional. Run only resolves it when IsFilledIn is true and
				        // otherwise passes null to the proxy factory.
				        set { _securityToken = value; IsValid(true); }
				    }
					
					/// <summary>
				    /// Use certificate as Client-Certificate (it will be stored into ClientCertificates collection of Proxy)
				    /// </summary>
				    [LogicBase.Core.PropertySheets.PropertyIndex(0)]
				    [System.ComponentModel.Category("Client Certificate")]
				    public  bool UseClientCertificate
				    {
				        get { return useClientCertificate; }
				        set
				        {
				            useClientCertificate = value;
				            IsValid(true);
				        }
				    }

				    // This setter, like those of StoreLocation and FindType, stores the value
				    // without re-running validation, because RunValidation does not read these
				    // three fields.
				    [System.ComponentModel.Category("Client Certificate")]
				    [LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("UseClientCertificate", false)]
				    [LogicBase.Core.PropertySheets.PropertyIndex(1)]
				    public  StoreName StoreName
				    {
				        get { return _StoreName; }
				        set { _StoreName = value; }
				    }
				    
				    [LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("UseClientCertificate", false)]
				    [LogicBase.Core.PropertySheets.PropertyIndex(2)]
				    [System.ComponentModel.Category("Client Certificate")]
				    public  StoreLocation StoreLocation
				    {
				        get { return _StoreLocation; }
				        set { _StoreLocation = value; }
				    }

				    /// <summary>
				    /// Kind of search  
				    /// FindBySubjectName 
				    /// </summary>
				    [LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("UseClientCertificate", false)]
				    [LogicBase.Core.PropertySheets.PropertyIndex(3)]
				    [System.ComponentModel.Category("Client Certificate")]
				    public  X509FindType FindType
				    {
				        get { return _FindType; }
				        set { _FindType = value; }
				    }

				    // The resolved value is passed as the search criterion to
				    // X509Certificate2Collection.Find together with FindType. An empty value is
				    // reported by RunValidation whenever UseClientCertificate is on.
				    [LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("UseClientCertificate", false)]
				    [LogicBase.Core.VariableType(typeof(System.String))]
				    [LogicBase.Core.PropertySheets.PropertyIndex(4)]
				    [System.ComponentModel.Category("Client Certificate")]
				    public  LogicBase.Core.Data.DataTypes.VariableOrValueDataType FindValue
				    {
				        get { return _FindValue; }
				        set
				        {
				            _FindValue = value;
				            IsValid(true);
				        }
				    }

				    /// <summary>
				    /// Should the component be able to return a null value when the service returns none.
				    /// </summary>
				    [LogicBase.Core.PropertySheets.PropertyIndex(0)]
				    [System.ComponentModel.Category("outputs")]
				    public  bool CanReturnNull
				    {
				        // GetAddedData uses this flag as the nullability of the declared output.
				        // Run uses it to decide whether a null service reply is stored or fails
				        // the run.
				        get { return _canReturnNull; }
				        set
				        {
				            _canReturnNull = value;
				            IsValid(true);
				        }
				    }
				    
				    
				    // The VariableTypeEditor lets the designer pick or name a variable of type
				    // RuleConstraintValueMap. StringNotEmptyRule flags an empty name during
				    // validation.
				    [System.ComponentModel.Category("outputs")]
				    [LogicBase.Core.VariableType(typeof(RuleConstraintValueMap), false, true)]
				    [System.ComponentModel.Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(UITypeEditor))]
				    [LogicBase.Framework.StringNotEmptyRule()]
				    public  string Result
				    {
				        get { return _Result; }
				        set
				        {
				            _Result = value;
				            IsValid(true);
				        }
				    }


				    // Collects invalid reasons from the certificate and id checks and returns them
				    // as an array. When nothing is wrong, the array comes from an empty list.
				    protected override InvalidReason[] RunValidation()
				    {
				        var list = new LogicBase.Framework.InvalidReasonsList();

				        // A certificate search with no value would find nothing at run time. This
				        // is therefore marked against the FindValue property so the designer can
				        // highlight it.
				        if (useClientCertificate) 
				        {
				            if (_FindValue == null || !_FindValue.IsFilledIn())
				                list.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.Marked, new string[] { "FindValue" }));
				        }

				        // Example: with an empty id, Mandatory adds a reason at the default break
				        // level and ServiceDefinition adds a BreakLevel.Possible reason. Any other
				        // usage, such as DontUse, adds nothing.
				        if (!ruleConstraintValueMapId.IsFilledIn())
				        {
				           if (_usage_Input_ruleConstraintValueMapId == WebParamUsageType.Mandatory)
				                list.Add(new InvalidReason(this, "'ruleConstraintValueMapId' must be filled in", new string[] { "ruleConstraintValueMapId" }));
				           else if  (_usage_Input_ruleConstraintValueMapId == WebParamUsageType.ServiceDefinition)
				                list.Add(new InvalidReason(this, "'ruleConstraintValueMapId' is empty", BreakLevel.Possible, new string[] { "ruleConstraintValueMapId" }));
				        }


				        return list.GetInvalidReasons();
				    }

				    public  override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream)
				    {
				        // The base class writes its own state first. ReadFromStream follows the
				        // same order so both sides stay aligned.
				        base.WriteToStream(stream);
						stream.AddValue("_Url", _Url);
						stream.AddValue("_Timeout", _Timeout);
						stream.AddValue("_canReturnNull", _canReturnNull);
						stream.AddValue("_Result", _Result);
						stream.AddValue("_usage_Input_ruleConstraintValueMapId", _usage_Input_ruleConstraintValueMapId);
						stream.AddValue("_ruleConstraintValueMapId", _ruleConstraintValueMapId);
						// The certificate settings are stored under keys without the underscore
						// prefix. ReadFromStream must look them up under these exact names.
						stream.AddValue("StoreName", _StoreName);
						stream.AddValue("StoreLocation", _StoreLocation);
						stream.AddValue("FindType", _FindType);
						stream.AddValue("FindValue", _FindValue);
						stream.AddValue("useClientCertificate", useClientCertificate);
						stream.AddValue("_securityToken", _securityToken);

				    }

				    public  override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream)
				    {
				        base.ReadFromStream(stream);
				        // _Url, _Timeout and _Result are read without a ContainsValue check. Every
				        // other field below is guarded by one.
				        _Url = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Url", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType)));
						_Timeout = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Timeout", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType)));
						// When a guarded key is absent, the field keeps its initializer default.
						// For example, the usage stays ServiceDefinition, the store stays
						// My/CurrentUser and the flags stay false.
						if (stream.ContainsValue("_canReturnNull"))
						{
							_canReturnNull = stream.GetBoolean("_canReturnNull");
						}
						_Result = ((System.String)stream.GetValue("_Result", typeof(System.String)));
						if (stream.ContainsValue("_usage_Input_ruleConstraintValueMapId"))
						{
							_usage_Input_ruleConstraintValueMapId = ((LogicBase.Framework.WebParamUsageType)stream.GetValue("_usage_Input_ruleConstraintValueMapId", typeof(LogicBase.Framework.WebParamUsageType)));
						}
						if (stream.ContainsValue("_ruleConstraintValueMapId"))
						{
							_ruleConstraintValueMapId = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_ruleConstraintValueMapId", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType)));
						}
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
							_FindValue = stream.GetValue<LogicBase.Core.Data.DataTypes.VariableOrValueDataType>("FindValue");
						}
						if(stream.ContainsValue("useClientCertificate"))
						{
							useClientCertificate = stream.GetBoolean("useClientCertificate");
						}
						if(stream.ContainsValue("_securityToken"))
						{
							_securityToken = ((LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_securityToken", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType)));
						}
				    }

				    #region ISinglePathDataAdded Members
				    // Declares at most one output. When Result is null or empty, an empty array is
				    // returned and no variable is added to the process data.
				    public  LogicBase.Core.Data.DataDefinition[] GetAddedData()
				    {
				        var list = new System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition>();

				        if (Result != null && Result != "")
				        {
				            // The declared type matches what Run stores, and the nullable flag
				            // follows CanReturnNull. Downstream components therefore see whether
				            // the variable may be null.
				            list.Add(new LogicBase.Core.Data.DataDefinition(Result, typeof(RuleConstraintValueMap), false, CanReturnNull));
				        }

				        return list.ToArray();
				    }
				    #endregion

				    // Resolves inputs, prepares the proxy, calls GetRuleConstraintValueMapById and
				    // writes the reply into data[Result]. Any exception is logged and rethrown to
				    // the caller.
				    public  override void Run(LogicBase.Core.Data.IData data)
				    {
				        try
				        {
				            var p_ruleConstraintValueMapId_obj = (object)null;
				            // The id is resolved from the data before the usage is checked. It is
				            // therefore evaluated even when the usage is DontUse.
				            string p_ruleConstraintValueMapId = (string)ruleConstraintValueMapId.GetValue(data);
				            WebParamUsageType webParamUsageType_ruleConstraintValueMapId = 
				            _usage_Input_ruleConstraintValueMapId;
				            
				            // For any usage other than DontUse, the resolved id is kept and only
				            // logged. Null is logged with its own message.
				            if (webParamUsageType_ruleConstraintValueMapId != WebParamUsageType.DontUse)
				            {
				                if (IsDebugEnabled)
				                {
				                    if (p_ruleConstraintValueMapId != null)
				                        LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "ruleConstraintValueMapId", typeof(string), p_ruleConstraintValueMapId));
				                    else
				                        LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "ruleConstraintValueMapId", typeof(string)));
				                }
				            }
				            else
				            {
				                if (typeof(string).IsValueType) throw new System.Exception("ValueType webparam cannot be ignored");

				                // Under DontUse the id sent to the service is always null,
				                // whatever value the property resolved to.
				                p_ruleConstraintValueMapId = (string)p_ruleConstraintValueMapId_obj;
				            }

							
							string proxy_Url = (string)Url.GetValue(data);
							if(IsDebugEnabled)
							{
								LogDebug(data,"Url = " + proxy_Url);
							}
							
							// The cast assumes Timeout resolves to an Int32, as its VariableType
							// attribute declares.
							int proxy_Timeout = (int)Timeout.GetValue(data);
							if(IsDebugEnabled)
							{
								LogDebug(data,"Timeout = " + proxy_Timeout.ToString());
							}
							
							ProxySecurityToken proxy_securityToken = null;
							// An unfilled token leaves proxy_securityToken null for the factory
							// call below.
							if (_securityToken.IsFilledIn())
							{
								proxy_securityToken = (ProxySecurityToken)_securityToken.GetValue(data);
							}
							
							// The factory builds the proxy with the optional token. Url and
							// Timeout are then overwritten on it with the values resolved for this
							// run.
							RulesDataService proxy = (RulesDataService)LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(RulesDataService), proxy_securityToken);
							proxy.Url = proxy_Url;
							proxy.Timeout = proxy_Timeout;
							
							X509Store store;

			                X509Certificate2Collection col;

			                if (useClientCertificate)
			                {
			                    store = new X509Store(StoreName, StoreLocation);
			                    // The store is opened read-only because it is only searched for a
			                    // certificate here.
			                    store.Open(OpenFlags.ReadOnly);
			                    // The final argument true makes Find return only certificates that
			                    // pass validation. A matching but invalid certificate therefore
			                    // counts as not found.
			                    col = store.Certificates.Find(FindType, FindValue.GetValue(data), true);
			                    if (col.Count < 1)
			                        throw new System.Exception("Client Certificate is not found!");

			                    // When several certificates match, only the first in the
			                    // collection is attached to the proxy.
			                    proxy.ClientCertificates.Add(col[0]);
			                }
	
				            // When the id usage is DontUse, the id passed here is null.
				            RuleConstraintValueMap result = proxy.GetRuleConstraintValueMapById(p_ruleConstraintValueMapId);

				            // The result, or null when CanReturnNull is set, is written into process data
				            // under the variable name held in Result, the same name GetAddedData declares.
				            if (result != null || CanReturnNull)
				            {
									data[Result] = result;
								
				            }
				            else
				            {
				                // Without CanReturnNull, a null service reply fails the run.
				                if (!CanReturnNull)
				                {
				                    // This exception is logged here and logged again by the catch
				                    // block below before it propagates.
				                    var exception = new System.Exception("Null return is not allowed");
				                    if (IsErrorEnabled)
				                        LogError(data, exception);
				                    throw exception;
				                }
				            }

				            // This point is reached only after the result was stored or a null was
				            // accepted.
				            if (IsDebugEnabled)
				                LogDebug(data, "done!");
				        }
				        catch (System.Exception ex)
				        {
				            // Only the exception message is logged. The bare throw rethrows the
				            // same exception object to the caller.
				            if (IsErrorEnabled)
				                LogError(data, "Exception at Run method with message :" + ex.Message);
				            throw;
				        }
				    }
				

			}
}
