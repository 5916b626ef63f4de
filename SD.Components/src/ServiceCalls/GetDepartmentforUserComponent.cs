/*
 * Calls the GetDepartmentforUser operation of a ServiceDesk data service proxy with one user ID
 * and stores the single department returned in a process variable. UserID is paired with a usage
 * setting (mandatory, send or ignore) that drives both validation and what Run sends. With ignore,
 * a null ID goes to the service whatever UserID holds. Run resolves the ID, endpoint, timeout and
 * optional token from the process data, builds the proxy and writes the reply under the Result
 * name that GetAddedData declares. Serialization tolerates streams that lack the usage, ID,
 * null-flag or token keys.
 */
using System;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Utilities;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Framework;
using System.Collections.Generic;
using LogicBase.Core.PropertySheets;
using SD.Components.ServiceDeskDataServices;
using SD.DataTypesCore.Data.Common;
using LogicBase.Components.Default.Security;
using LogicBase.Core.Utilities.PropertySheets;
using System.ComponentModel;
using System.Drawing.Design;
using LogicBase.Core.Security;
using LogicBase.Core.Data.TypeEditors;

namespace SD.Components.ServiceCalls
{
	[Serializable]
	[ComponentNameAttribute("Get Department for User")]
	[ComponentCategoryAttribute("ServiceDesk.Processconnectors")]
	[AltirisPublisherAttribute]
	[PropertyPageJoinAttribute("Configuration", "relative url", "headers", "inputs", "outputs")]
	[PropertyPageJoinAttribute("Directory Service", "Session")]
	[PropertyPageJoinAttribute("Advanced", "Others")]
	[PropertyPageOrderAttribute("Configuration", "Advanced", "Settings")]
	[PropertyPageJoinAttribute("Security", "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security")]
	[PropertyPageJoinAttribute("Params Usage", "input params", "output params")]
	public class GetDepartmentforUserComponent: AbstractSinglePathProcessComponent, ISinglePathDataAdded
	{
		public GetDepartmentforUserComponent()
		{
			if(DesignMode.IsInDesignMode)
			{
				// Only the designer gets this default Url; components created at run time rely on
				// stored settings.
				this.Url.DefaultValue = "http://dataservices.example/SD.DataServices/ServiceDeskDataServices.asmx";
			}
		}


		#region property Timeout
		/// <summary>
		/// Timeout defaults to 10000 and is resolved per run before being assigned to
		/// proxy.Timeout.
		/// </summary>
		private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), (int)10000);
		[VariableOrValueNotEmptyRuleAttribute]
		[CategoryAttribute("Others")]
		[VariableTypeAttribute(typeof(Int32),false,false)]
		public VariableOrValueDataType Timeout 
		{
			get
			{
				return _Timeout;
			}
			set
			{
				_Timeout = value;
				IsValid();
			}
		}
		#endregion

		#region property Usage_Input_UserID
		/// <summary>
		/// Starts as send, so by default the ID is passed to the service and an empty value only
		/// yields a BreakLevel.None reason.
		/// </summary>
		private WebParamUsageType _usage_Input_UserID = WebParamUsageType.send;
		[PropertyEditorAttribute(typeof(RadioButtonGroup))]
		[DisplayName("UserID")]
		[CategoryAttribute("input params")]
		public WebParamUsageType Usage_Input_UserID
		{
			get
			{
				return _usage_Input_UserID;
			}
			set
			{
				_usage_Input_UserID = value;
				IsValid();
			}
		}
		#endregion

		#region property UserID
		/// <summary>
		/// Hidden in the property sheet when the usage is ignore, but Run still resolves it in that
		/// case.
		/// </summary>
		private VariableOrValueDataType _UserID = new VariableOrValueDataType(typeof(String));
		[VariableTypeAttribute(typeof(String),false,false)]
		[HideIfValueIsAttribute("Usage_Input_UserID", WebParamUsageType.ignore)]
		[CategoryAttribute("inputs")]
		public VariableOrValueDataType UserID 
		{
			get
			{
				return _UserID;
			}
			set
			{
				_UserID = value;
				IsValid();
			}
		}
		#endregion

		#region property Url
		private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
		[VariableOrValueNotEmptyRuleAttribute]
		[CategoryAttribute("relative url")]
		[VariableTypeAttribute(typeof(String),false,false)]
		public VariableOrValueDataType Url 
		{
			get
			{
				return _Url;
			}
			set
			{
				_Url = value;
				IsValid();
			}
		}
		#endregion

		#region property SecurityToken
		/// <summary>
		/// Optional token. When it is left empty, ProxyFactory receives null.
		/// </summary>
		private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
		[VariableTypeAttribute(typeof(ProxySecurityToken))]
		[CategoryAttribute("Security")]
		public VariableOrValueDataType SecurityToken 
		{
			get
			{
				return _securityToken;
			}
			set
			{
				_securityToken = value;
				IsValid();
			}
		}
		#endregion

		
		#region property CanReturnNull
		private bool _canReturnNull = false;
		[PropertyIndexAttribute(0)]
		[CategoryAttribute("outputs")]
		public bool CanReturnNull
		{
			get
			{
				return _canReturnNull;
			}
			set
			{
				_canReturnNull = value;
				IsValid();
			}
		}
		#endregion

		#region property Result
		/// <summary>
		/// Output variable name shared by GetAddedData and Run.
		/// </summary>
		string _Result = "GetDepartmentforUserComponentResult";
		[VariableType(typeof(DepartmentSearchResult),false,true)]
		[StringNotEmptyRule]
		[Editor(typeof(VariableTypeEditor),typeof(UITypeEditor))]
		[CategoryAttribute("outputs")]
		public string Result 
		{
			get
			{
				return _Result;
			}
			set
			{
				_Result = value;
				IsValid();
			}
		}
		#endregion
		
		/// <summary>
		/// Adds reasons only when UserID is not filled in. Mandatory gives "'UserID' must be filled
		/// in". Send gives "'UserID' is empty" at BreakLevel.None. Ignore adds nothing. Example:
		/// usage send with an empty UserID returns one reason. Filling UserID in returns none for
		/// any usage.
		/// </summary>
		protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList list = new InvalidReasonsList();
			if (!_UserID.IsFilledIn())
			{
				if (_usage_Input_UserID == WebParamUsageType.mandatory)
				{
					list.Add(new InvalidReason(this, "'UserID' must be filled in", "UserID" ));
				}
				else if (_usage_Input_UserID == WebParamUsageType.send)
				{
					list.Add(new InvalidReason(this, "'UserID' is empty", BreakLevel.None, "UserID" ));
				}
			}
		
			return list.GetInvalidReasons();
		}

		public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream)
		{
			base.WriteToStream(stream);
			stream.AddValue("_Url", _Url);
			stream.AddValue("_Timeout", _Timeout);
			stream.AddValue("_canReturnNull", _canReturnNull);
			stream.AddValue("_Result", _Result);
			// The usage is stored before _UserID, and ReadFromStream reads the keys back by the
			// same names.
			stream.AddValue("_usage_Input_UserID", _usage_Input_UserID);
			stream.AddValue("_UserID", _UserID);
			stream.AddValue("_securityToken", _securityToken);
		}

		public override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream)
		{
			base.ReadFromStream(stream);
			
			_Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
			_Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
			if (stream.ContainsValue("_canReturnNull")) _canReturnNull = stream.GetBoolean("_canReturnNull");
			_Result = (string)stream.GetValue("_Result", typeof(string));
			
			// The usage, UserID and token are read only when present, so older streams keep the
			// field initializers (send, an empty string value, an empty token).
			if (stream.ContainsValue("_usage_Input_UserID"))
			{
				_usage_Input_UserID = (WebParamUsageType)stream.GetValue("_usage_Input_UserID", typeof(WebParamUsageType));
			}
			
			if (stream.ContainsValue("_UserID"))
			{
				_UserID = (VariableOrValueDataType)stream.GetValue("_UserID", typeof(VariableOrValueDataType));
			}

			if (stream.ContainsValue("_securityToken")) _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
		}
		#region ISinglePathDataAdded Members

		public DataDefinition[] GetAddedData()
		{
			List<DataDefinition> addeddata = new List<DataDefinition>();
	
			if(Result != null && !Result.Equals(""))
			{
				// The false argument matches the single DepartmentSearchResult that Run stores,
				// not an array. An empty or null Result declares nothing.
				addeddata.Add(new DataDefinition(this.Result, typeof(DepartmentSearchResult), false, this.CanReturnNull));
			}
			
			return addeddata.ToArray();
		}

		#endregion
		public override void Run(IData data)
		{
			try
			{
				object oUserID = null;
				// UserID is resolved before the usage is checked, so its cast to string happens
				// for every usage setting.
				string sUserID = (string) UserID.GetValue(data);
				// For send and mandatory, the resolved value is sent as is, including null, and
				// debug logging reports it as either a value or NULL.
				if (_usage_Input_UserID != WebParamUsageType.ignore)
				{
					if (this.IsDebugEnabled)
					{
						if (sUserID != null)
						{
							this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "UserID", typeof(string), sUserID));
						}
						else
						{
							this.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "UserID", typeof(string)));
						}
					}
				}
				else
				{
					// string is not a value type, so this check does not throw. sUserID is then
					// replaced by oUserID, which is null. Example: usage ignore with UserID "abc"
					// still calls GetDepartmentforUser(null).
					if(typeof(string).IsValueType) throw new Exception("ValueType webparam cannot be ignored");
					sUserID = (string)oUserID;
				}
				
				string sUrl = (string) Url.GetValue(data);
				if (this.IsDebugEnabled)
				{
					this.LogDebug(data, "Url = " + sUrl);
				}

				// The int cast throws InvalidCastException for a non-int value, and the catch logs
				// and rethrows it.
				int iTimeout = (int) Timeout.GetValue(data);
				if (this.IsDebugEnabled)
				{
					this.LogDebug(data, "Timeout = " + iTimeout.ToString());
				}
				
				ProxySecurityToken _securityTokenTmp = null;
				if (_securityToken.IsFilledIn())
				{
					_securityTokenTmp =  (ProxySecurityToken) _securityToken.GetValue(data);
				}


			
                // The proxy is built with the token, which may be null, and then configured with
                // this run's endpoint and timeout.
                ServiceDeskDataServices.ServiceDeskDataServices proxy = (ServiceDeskDataServices.ServiceDeskDataServices)ProxyFactory.GetProxy(typeof(ServiceDeskDataServices.ServiceDeskDataServices), _securityTokenTmp); 
                proxy.Url = sUrl;
                proxy.Timeout = iTimeout;
				
				
				DepartmentSearchResult oResult = proxy.GetDepartmentforUser(sUserID );
				// With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
				if (oResult != null || CanReturnNull)
				{
					data[Result] = oResult;
				}
				else if (!CanReturnNull)
				{
					Exception ex = new Exception("Null return is not allowed");
					if (IsErrorEnabled) LogError(data, ex);
					throw ex;
				}

				if (this.IsDebugEnabled)
				{
					this.LogDebug(data, "done!");
				}
			}
			catch (Exception ex)
            {
				if (IsErrorEnabled)
				{
					this.LogError(data, "Exception at Run method with message :" + ex.Message);
				}
				// Rethrows the original exception unchanged after logging its message.
				throw;
			}
		}
	}
}
