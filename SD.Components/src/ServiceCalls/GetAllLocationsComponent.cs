/*
 * Wraps one call to the service desk data service's GetAllLocations operation as a single-path
 * workflow component. Url and Timeout, plus an optional security token, are held as
 * variable-or-value settings. Run resolves each setting against the workflow data, builds a
 * service proxy through ProxyFactory, makes the call and stores the returned array under the
 * variable named by Result. GetAddedData declares that same variable, with CanReturnNull as its
 * null flag. WriteToStream and ReadFromStream persist the five settings under keys that match
 * their field names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities;
using LogicBase.Framework;
using LogicBase.Core.Ensemble;
using System.Drawing.Design;
using AbstractSinglePathProcessComponent = LogicBase.Core.AbstractSinglePathProcessComponent;
using LogicBase.Core.Licensing.New.Attributes;

namespace SD.Components.ServiceCalls
{
	/// <summary>
	/// The PropertyPageJoin attributes gather the Category names used on the properties below into
	/// named pages: "relative url" and "outputs" go on Configuration, and "Others" goes on
	/// Advanced.
	/// </summary>
	[PropertyPageJoin("Directory Service", new string[] { "Session" })]
	[PropertyPageOrder( new string[]{ "Configuration", "Advanced", "Settings" })]
	[PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" })]
	[PropertyPageJoin ("Advanced", new string[] { "Others" })]
	[PropertyPageJoin("Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" })]
	[Serializable]
	[ComponentCategory("ServiceDesk.Data.DataServices")]
	[PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
	public class GetAllLocationsComponent : AbstractSinglePathProcessComponent, ISinglePathDataAdded
	{
		// Starts as the literal value 10000. Run passes the resolved value unchanged to the
		// proxy's Timeout.
		private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(System.Int32), 10000);
		private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(System.String));
		// Optional. Run resolves it and hands it to ProxyFactory only when it is filled in;
		// otherwise the factory gets null.
		private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken));
		// When false, a null reply from the service makes Run throw instead of storing null.
		// GetAddedData also passes this flag as the variable's nullability.
		private bool _canReturnNull = false;
		// Name of the workflow variable that receives the result array. Run writes data[Result],
		// and GetAddedData declares a variable under this same name.
		private string _Result = "GetAllLocationsComponentResult";
		
		public GetAllLocationsComponent()
		{
		}

		[Category("Others")]
		[VariableOrValueNotEmptyRule]
		[VariableType(typeof(System.Int32), false, false)]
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

		// StringNotEmptyRule applies to the variable name. Separately, GetAddedData declares
		// nothing when the name is null or empty.
		[Category("outputs")]
		[VariableType(typeof(SD.DataTypesCore.Data.Common.BusinessLocationSearchResult), true, true)]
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
		
	
		// Adds no reasons of its own, so the array returned here is empty. Url and Timeout carry
		// attribute rules instead.
		protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList reasons = new InvalidReasonsList();
			
			return reasons.GetInvalidReasons();
		}
		
		// Writes the base state first and then each setting under a key equal to its field name.
		// ReadFromStream looks up the same keys, so renaming a key here needs the matching change
		// there.
		public override void WriteToStream(ObjectWriteStream stream)
		{
			base.WriteToStream(stream);
			stream.AddValue("_Url", _Url);
			stream.AddValue("_Timeout", _Timeout);
			stream.AddValue("_canReturnNull", _canReturnNull);
			stream.AddValue("_Result", _Result);
			stream.AddValue("_securityToken", _securityToken);
		}
		
		public override void ReadFromStream(ObjectReadStream stream)
		{
			// _Url, _Timeout and _Result are read without a ContainsValue check, so the stream
			// must hold those keys. _canReturnNull and _securityToken are read only when present;
			// otherwise they keep their initial values.
			base.ReadFromStream(stream);
			_Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
			_Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
			if (stream.ContainsValue("_canReturnNull")) _canReturnNull = stream.GetBoolean("_canReturnNull");
			_Result = (String)stream.GetValue("_Result", typeof(String));
			if (stream.ContainsValue("_securityToken")) _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
		}
		
	
		// Declares one output: a variable named Result of type BusinessLocationSearchResult, with
		// CanReturnNull as its null flag. With the default name "GetAllLocationsComponentResult"
		// the array has one entry; with a null or empty name it is empty.
		public DataDefinition[] GetAddedData()
		{
			List<DataDefinition> ddefs = new List<DataDefinition>();
			if (Result != null && Result != "")
			{
				ddefs.Add(new DataDefinition(Result, typeof(SD.DataTypesCore.Data.Common.BusinessLocationSearchResult), true, CanReturnNull));
			}
			return ddefs.ToArray();
		}
        
		public override void Run(IData data)
		{
            try
            {
                // Each setting is resolved against this run's data, so a setting bound to a
                // variable yields that variable's current value.
                string wsUrl = (System.String)Url.GetValue(data);
                if (IsDebugEnabled)
                {
                    LogDebug(data, "Url = " + wsUrl);
                }
                
                // The cast assumes the resolved value is an Int32, which the VariableType
                // attribute on Timeout asks for.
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
                // A new proxy is obtained on each run. Url and Timeout are set on it before
                // GetAllLocations is called.
                SD.Components.ServiceDeskDataServices.ServiceDeskDataServices ws = (SD.Components.ServiceDeskDataServices.ServiceDeskDataServices)LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(SD.Components.ServiceDeskDataServices.ServiceDeskDataServices), sc);
                ws.Url = wsUrl;
                ws.Timeout = timeout;
                SD.DataTypesCore.Data.Common.BusinessLocationSearchResult[] wsResults = ws.GetAllLocations();
                // With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
                if (wsResults != null || CanReturnNull)
                {
                    data[Result] = wsResults;
                }
                else if (CanReturnNull == false)
                {
                    // When error logging is on, this exception is logged here and then logged
                    // again by the catch below.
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
                // A bare throw rethrows the original exception with its stack trace, so the
                // workflow still sees the failure after it has been logged.
                throw;
            }
    	}
	}
}
