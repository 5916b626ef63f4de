/*
 * Wraps the service desk data service's GetAssetsForOwner operation as a single-path workflow
 * component that sends one string parameter. The parameter's value comes from the UserName
 * setting, and the way it is used comes from Usage_Input_UserName. RunValidation checks these two
 * settings together. Run sends the resolved value, or null when the usage is Ignored. Run also
 * resolves Url, Timeout and an optional security token, calls the service through a proxy from
 * ProxyFactory, and stores the ReportProcessReference array under the variable named by Result,
 * which GetAddedData declares. WriteToStream and ReadFromStream persist all seven settings by
 * field-name keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Framework;
using LogicBase.Core.Ensemble;
using System.Drawing.Design;
using LogicBase.Core.Ensemble.ReportingStorageGateway;
using AbstractSinglePathProcessComponent = LogicBase.Core.AbstractSinglePathProcessComponent;
using LogicBase.Core.Licensing.New.Attributes;

namespace SD.Components.ServiceCalls
{
	[ServiceContextAttribute ("ServiceDesk")]
	[PropertyPageJoin("Directory Service", new string[] { "Session" })]
	[PropertyPageOrder( new string[]{ "Configuration", "Advanced", "Settings" })]
	[PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" })]
	[PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
	[PropertyPageJoin ("Advanced", new string[] { "Others" })]
	[PropertyPageJoin("Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" })]
	[Serializable]
	[ComponentCategory("ServiceDesk.Data.DataServices")]
	public class GetAssetsForOwnerComponent : AbstractSinglePathProcessComponent, IStorable, ISinglePathDataAdded
	{
		// Starts as the literal value 10000. Run passes the resolved value unchanged to the
		// proxy's Timeout.
		private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(System.Int32), 10000);
		// Controls how the UserName parameter is used. The code tests the values Default, Input
		// and Ignored. The property sheet shows this setting under the label LocationID.
		private WebParamUsageType _usage_Input_UserName = WebParamUsageType.Default;
		// Hidden in the property sheet while the usage is Ignored, per the HideIfValueIs attribute
		// on the UserName property.
		private VariableOrValueDataType _UserName = new VariableOrValueDataType(typeof(System.String));
		private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(System.String));
		// Optional. Run passes a token to ProxyFactory only when this is filled in, and otherwise
		// passes null.
		private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken));
		// When false, a null reply makes Run throw. GetAddedData also passes this flag as the
		// variable's null flag.
		private bool _canReturnNull = false;
		// Name of the workflow variable that Run fills and GetAddedData declares.
		private string _Result = "GetAssetsForOwnerComponentResult";
		
		public GetAssetsForOwnerComponent()
		{
		}
		
		[Category("Others")]
		[VariableType(typeof(System.Int32), false, false)]
		[VariableOrValueNotEmptyRule]
		public VariableOrValueDataType Timeout
		{
			get
			{
				return _Timeout;
			}
			// Like every setter in this class, it stores the value and then calls IsValid(true)
			// with the new value already in place.
			set
			{
				_Timeout = value;
				IsValid(true);
			}
		}
		
		[Category("input params")]
		[PropertyEditor(typeof(RadioButtonGroup))]
		[DisplayName("LocationID")]
		public WebParamUsageType Usage_Input_UserName
		{
			get
			{
				return _usage_Input_UserName;
			}
			set
			{
				_usage_Input_UserName = value;
				IsValid(true);
			}
		}

		[HideIfValueIs("Usage_Input_UserName", WebParamUsageType.Ignored)]
		[Category("inputs")]
		[VariableType(typeof(System.String), false, false)]
		public VariableOrValueDataType UserName
		{
			get
			{
				return _UserName;
			}
			set
			{
				_UserName = value;
				IsValid(true);
			}
		}

		[Category("relative url")]
		[VariableOrValueNotEmptyRule]
		[VariableType(typeof(System.String), false, false)]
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

		[Category("Security")]
		[VariableType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken))]
		public VariableOrValueDataType SecurityToken
		{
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
		
		// The output is declared with type ReportProcessReference both here and in GetAddedData,
		// matching the array that GetAssetsForOwner returns.
		[VariableType(typeof(ReportProcessReference), true, true)]
		[Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[StringNotEmptyRule]
		[Category("outputs")]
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
		
	
		// Only an unfilled UserName is checked, and the usage decides the severity. Input gives a
		// plain reason, Default gives one at BreakLevel.High, and Ignored gives none. For example,
		// an empty UserName with usage Default yields the single reason "'UserName' is empty";
		// with usage Ignored the array is empty.
		protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList reasons = new InvalidReasonsList();
			
			if (_UserName.IsFilledIn() == false)
			{
				if (_usage_Input_UserName == WebParamUsageType.Input)
					reasons.Add(new InvalidReason(this, "'UserName' must be filled in","UserName"));
				else if (_usage_Input_UserName == WebParamUsageType.Default)
					reasons.Add(new InvalidReason(this, "'UserName' is empty", BreakLevel.High,"UserName"));
			}
			
			return reasons.GetInvalidReasons();
		}
		
		// Writes the base state first, then each setting under its field name. ReadFromStream
		// reads back the same keys.
		public override void WriteToStream(ObjectWriteStream stream)
		{
			base.WriteToStream(stream);
			stream.AddValue("_Url", _Url);
			stream.AddValue("_Timeout", _Timeout);
			stream.AddValue("_canReturnNull", _canReturnNull);
			stream.AddValue("_Result", _Result);
			stream.AddValue("_usage_Input_UserName", _usage_Input_UserName);
			stream.AddValue("_UserName", _UserName);
			stream.AddValue("_securityToken", _securityToken);
		}

		public override void ReadFromStream(ObjectReadStream stream)
		{
			// _Url, _Timeout and _Result are read unconditionally, so those keys must be present.
			// The usage, UserName and token are read only when their keys exist; otherwise the
			// fields keep their initial values, such as usage Default.
			base.ReadFromStream(stream);
			_Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
			_Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
			if (stream.ContainsValue("_canReturnNull")) _canReturnNull = stream.GetBoolean("_canReturnNull");
			_Result = (String)stream.GetValue("_Result", typeof(String));
			if (stream.ContainsValue("_usage_Input_UserName"))
			{
				_usage_Input_UserName = (WebParamUsageType)stream.GetValue("_usage_Input_UserName", typeof(WebParamUsageType));
			}
			if (stream.ContainsValue("_UserName"))
			{
				_UserName = (VariableOrValueDataType)stream.GetValue("_UserName", typeof(VariableOrValueDataType));
			}
			if (stream.ContainsValue("_securityToken")) _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
		}
		
	
		// Returns one definition named Result of type ReportProcessReference when Result is
		// non-empty, and an empty array otherwise.
		public DataDefinition[] GetAddedData()
		{
			List<DataDefinition> ddefs = new List<DataDefinition>();
			if (Result != null && Result != "")
			{
				ddefs.Add(new DataDefinition(Result, typeof(ReportProcessReference), true, CanReturnNull));
			}
			return ddefs.ToArray();
		}
        
		public override void Run(IData data)
		{
            try
            {
                // Holds null. It is assigned to the parameter when the usage is Ignored.
                object ignoredValue = null;
                // UserName is resolved before the usage is checked, so it is read even when its
                // value is then replaced.
                string wsParam_UserName = (System.String)UserName.GetValue(data);
                if (_usage_Input_UserName == WebParamUsageType.Ignored)
                {
                    // Null cannot be passed as a value-type parameter, so this check throws for
                    // such types. String is a reference type, so here the parameter simply becomes
                    // null.
                    if (typeof(System.String).IsValueType)
                        throw new System.Exception("ValueType webparam cannot be ignored");
                    wsParam_UserName = (System.String) ignoredValue;
                }
                else
                {
                    // The two log formats separate a null value from a set one, so the debug line
                    // always names the parameter and its type.
                    if (IsDebugEnabled)
                    {
                        if (wsParam_UserName != null)
                            LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "UserName", typeof(System.String), wsParam_UserName));
                        else
                            LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "UserName", typeof(System.String)));
                    }
                }
                
                string wsUrl = (System.String)Url.GetValue(data);
                if (IsDebugEnabled)
                {
                    LogDebug(data, "Url = " + wsUrl);
                }
                
                // The cast assumes the resolved value is an Int32, as the VariableType attribute
                // on Timeout requires.
                int timeout = (System.Int32)Timeout.GetValue(data);
                if (IsDebugEnabled)
                {
                    LogDebug(data, "Timeout = " + timeout);
                }

                LogicBase.Components.Default.Security.ProxySecurityToken sc = null;
                if (_securityToken.IsFilledIn())
                {
                    sc = (LogicBase.Components.Default.Security.ProxySecurityToken)_securityToken.GetValue(data);
                }
                // A new proxy is obtained on each run, with the token or null. Url and Timeout are
                // set on it before the call.
                SD.Components.ServiceDeskDataServices.ServiceDeskDataServices ws = (SD.Components.ServiceDeskDataServices.ServiceDeskDataServices)LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(SD.Components.ServiceDeskDataServices.ServiceDeskDataServices), sc);
                ws.Url = wsUrl;
                ws.Timeout = timeout;
                // The parameter goes in as resolved above, or as null when its usage is Ignored.
                ReportProcessReference[] wsResults = ws.GetAssetsForOwner(wsParam_UserName);
                // With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
                if (wsResults != null || CanReturnNull)
                {
                    data[Result] = wsResults;
                }
                else if (CanReturnNull == false)
                {
                    // When error logging is on, this exception is logged here and again in the
                    // catch below.
                    Exception ex = new Exception("Null return is not allowed");
                    if (IsErrorEnabled)
                        LogError(data, ex);
                    throw ex;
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
                    LogError(data, "Exception at Run method with message :" + ex.Message);
                }
                // A bare throw keeps the original exception and stack trace, so the failure still
                // reaches the workflow.
                throw;
            }
    	}
	}
}
