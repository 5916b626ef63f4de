/*
 * Wraps the service desk data service's SearchProblems operation as a single-path workflow
 * component that sends one search string. SearchText supplies the string and
 * Usage_Input_SearchText decides how it is used. RunValidation reports an unfilled SearchText
 * according to that usage. Run sends the resolved text, or null when the usage is Ignored,
 * together with the resolved Url, Timeout and optional security token. It then stores the
 * ProblemSearchResult array under the variable named by Result, which GetAddedData declares. The
 * seven settings are persisted by WriteToStream and ReadFromStream under their field names.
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
using AbstractSinglePathProcessComponent = LogicBase.Core.AbstractSinglePathProcessComponent;
using LogicBase.Core.Licensing.New.Attributes;
using SD.Components.DB;

namespace SD.Components.ServiceCalls
{
	[PropertyPageJoin("Directory Service", new string[] { "Session" })]
	[PropertyPageOrder( new string[]{ "Configuration", "Advanced", "Settings" })]
	[PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" })]

	[PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
	[PropertyPageJoin ("Advanced", new string[] { "Others" })]
	[PropertyPageJoin("Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" })]
	[Serializable]
	[BrarezaPublisher]
	[ComponentCategory("ServiceDesk.Data.Problems")]
	public class SearchProblemsComponent : AbstractSinglePathProcessComponent, ISinglePathDataAdded
	{
		// Starts as the literal value 10000. Run passes the resolved value unchanged to the
		// proxy's Timeout.
		private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(System.Int32), 10000);
		// Controls how SearchText is used. Default, Input and Ignored are the values that
		// RunValidation and Run test.
		private WebParamUsageType _usage_Input_SearchText = WebParamUsageType.Default;
		// Hidden in the property sheet while the usage is Ignored, per the HideIfValueIs attribute
		// on the SearchText property.
		private VariableOrValueDataType _SearchText = new VariableOrValueDataType(typeof(System.String));
		private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(System.String));
		// Optional. Run passes a token to ProxyFactory only when this is filled in, and otherwise
		// passes null.
		private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken));
		// When false, a null reply makes Run throw. It is also the null flag that GetAddedData
		// declares.
		private bool _canReturnNull = false;
		// Name of the workflow variable that Run fills and GetAddedData declares.
		private string _Result = "SearchProblemsComponentResult";
		
		// Only in design mode does this set a default on the Url setting, pointing at a service
		// address on the local host. ReadFromStream replaces _Url unconditionally, so this default
		// matters only for a newly created component.
		public SearchProblemsComponent()
		{
			if (DesignMode.IsInDesignMode)
			{				
				Url.DefaultValue = "http://localhost/SD.DataServices/ServiceDeskDataServices.asmx";
			}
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
		[DisplayName("SearchText")]
		public WebParamUsageType Usage_Input_SearchText
		{
			get
			{
				return _usage_Input_SearchText;
			}
			set
			{
				_usage_Input_SearchText = value;
				IsValid(true);
			}
		}

		[HideIfValueIs("Usage_Input_SearchText", WebParamUsageType.Ignored)]
		[Category("inputs")]
		[VariableType(typeof(System.String), false, false)]
		public VariableOrValueDataType SearchText
		{
			get
			{
				return _SearchText;
			}
			set
			{
				_SearchText = value;
				IsValid(true);
			}
		}

		[VariableOrValueNotEmptyRule]
		[VariableType(typeof(System.String), false, false)]
		[Category("relative url")]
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

		[VariableType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken))]
		[Category("Security")]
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

		[PropertyIndex(0)]
		[Category("outputs")]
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
		
		// The output type ProblemSearchResult appears both here and in GetAddedData, and matches
		// the array returned by SearchProblems.
		[Category("outputs")]
		[VariableType(typeof(ProblemSearchResult), true, true)]
		[Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[StringNotEmptyRule]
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
		

		// Only an unfilled SearchText is checked. Usage Input gives a plain reason, Default gives
		// one at BreakLevel.High, and Ignored gives none. For example, an empty SearchText with
		// usage Input yields the single reason "'SearchText' must be filled in".
		protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList reasons = new InvalidReasonsList();
			
			if (_SearchText.IsFilledIn() == false)
			{
				if (_usage_Input_SearchText == WebParamUsageType.Input)
					reasons.Add(new InvalidReason(this, "'SearchText' must be filled in","SearchText"));
				else if (_usage_Input_SearchText == WebParamUsageType.Default)
					reasons.Add(new InvalidReason(this, "'SearchText' is empty", BreakLevel.High,"SearchText"));
			}
			
			return reasons.GetInvalidReasons();
		}
		
		// Writes the base state first, then each setting under its field name. ReadFromStream must
		// use the same keys.
		public override void WriteToStream(ObjectWriteStream stream)
		{
			base.WriteToStream(stream);
			stream.AddValue("_Url", _Url);
			stream.AddValue("_Timeout", _Timeout);
			stream.AddValue("_canReturnNull", _canReturnNull);
			stream.AddValue("_Result", _Result);
			stream.AddValue("_usage_Input_SearchText", _usage_Input_SearchText);
			stream.AddValue("_SearchText", _SearchText);
			stream.AddValue("_securityToken", _securityToken);
		}

		public override void ReadFromStream(ObjectReadStream stream)
		{
			// _Url, _Timeout and _Result are read unconditionally, so those keys must be present.
			// The usage, SearchText and token are read only if present; otherwise they keep their
			// initial values, such as usage Default.
			base.ReadFromStream(stream);
			_Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
			_Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
			if (stream.ContainsValue("_canReturnNull")) _canReturnNull = stream.GetBoolean("_canReturnNull");
			_Result = (String)stream.GetValue("_Result", typeof(String));
			if (stream.ContainsValue("_usage_Input_SearchText"))
			{
				_usage_Input_SearchText = (WebParamUsageType)stream.GetValue("_usage_Input_SearchText", typeof(WebParamUsageType));
			}
			if (stream.ContainsValue("_SearchText"))
			{
				_SearchText = (VariableOrValueDataType)stream.GetValue("_SearchText", typeof(VariableOrValueDataType));
			}
			if (stream.ContainsValue("_securityToken")) _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
		}
		
	
		// Returns one definition named Result of type ProblemSearchResult when Result is
		// non-empty. A null or empty name gives an empty array.
		public DataDefinition[] GetAddedData()
		{
			List<DataDefinition> ddefs = new List<DataDefinition>();
			if (Result != null && Result != "")
			{
				ddefs.Add(new DataDefinition(Result, typeof(ProblemSearchResult), true, CanReturnNull));
			}
			return ddefs.ToArray();
		}
        
		public override void Run(IData data)
		{
            try
            {
                // Holds null. It is assigned to the parameter when the usage is Ignored.
                object ignoredValue = null;
                // SearchText is resolved before the usage is tested, so it is read even when the
                // value is then discarded.
                string wsParam_SearchText = (System.String)SearchText.GetValue(data);
                if (_usage_Input_SearchText == WebParamUsageType.Ignored)
                {
                    // Null cannot be passed as a value-type parameter, so this check throws for
                    // such types. String is a reference type, so the search text simply becomes
                    // null.
                    if (typeof(System.String).IsValueType)
                        throw new System.Exception("ValueType webparam cannot be ignored");
                    wsParam_SearchText = (System.String) ignoredValue;
                }
                else
                {
                    // The debug line names the parameter and its type, and says so explicitly when
                    // the resolved value is null.
                    if (IsDebugEnabled)
                    {
                        if (wsParam_SearchText != null)
                            LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "SearchText", typeof(System.String), wsParam_SearchText));
                        else
                            LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "SearchText", typeof(System.String)));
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
                // The search text goes in as resolved above, or as null when its usage is Ignored.
                ProblemSearchResult[] wsResults = ws.SearchProblems(wsParam_SearchText);
                // With CanReturnNull set, a null reply is stored as null in the result
                // variable.
                if (wsResults != null || CanReturnNull)
                {
                    data[Result] = wsResults;
                }
                else if (CanReturnNull == false)
                {
                    // When CanReturnNull is false and the reply is null, this exception is logged
                    // here and then again in the catch below.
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
                // A bare throw rethrows the original exception with its stack trace after logging,
                // so the workflow still sees the failure.
                throw;
            }
    	}
	}
}
