/*
 * Fetches email template parts, the header and footer, from a ServiceDesk data service proxy
 * through a call that takes no inputs, and stores the reply in a process variable. The configured
 * endpoint, timeout and optional security token are resolved against the process data on each run
 * and applied to a proxy obtained from ProxyFactory. GetAddedData declares a variable named by
 * Result with type GetEmailTemplatePartsResult, and Run writes the same name. WriteToStream and
 * ReadFromStream keep the settings under matching keys, and the token and null flag are read only
 * when present.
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
using LogicBase.Core.Data.TypeEditors;
using System.ComponentModel;
using System.Drawing.Design;
using LogicBase.Core.Security;
using LogicBase.Core.Licensing.New.Attributes;

namespace SD.Components.ServiceCalls
{
	/// <summary>
	/// It carries a ServiceContext attribute but no ComponentName attribute.
	/// </summary>
	[Serializable]
	[ComponentCategoryAttribute("ServiceDesk.Data.DataServices")]
	[PropertyPageJoinAttribute("Configuration", "relative url", "headers", "inputs", "outputs")]
	[PropertyPageJoinAttribute("Directory Service", "Session")]
	[PropertyPageJoinAttribute("Advanced", "Others")]
	[PropertyPageOrderAttribute("Configuration", "Advanced", "Settings")]
	[PropertyPageJoinAttribute("Security", "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security")]
	[PropertyPageJoinAttribute("Params Usage", "input params", "output params")]
	[ServiceContextAttribute("ServiceDesk")]
	public class GetEmailHeaderAndFooter: AbstractSinglePathProcessComponent, ISinglePathDataAdded, IStorable
	{
		/// <summary>
		/// Unlike the department components, the constructor sets no default Url, so one must be
		/// configured or read from a stream.
		/// </summary>
		public GetEmailHeaderAndFooter()
		{
		}


		#region property Timeout
		/// <summary>
		/// Timeout defaults to 10000 and is passed unchanged to proxy.Timeout in Run.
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
		/// Optional. An unfilled token becomes a null argument to ProxyFactory.GetProxy.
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
		/// Default output variable name. Renaming it changes what GetAddedData declares and where
		/// Run stores the reply.
		/// </summary>
		string _Result = "HeaderAndFooter";
		[VariableType(typeof(GetEmailTemplatePartsResult),false,true)]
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
		/// No component-specific checks are made, so the list stays empty.
		/// </summary>
		protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList list = new InvalidReasonsList();
			
			return list.GetInvalidReasons();
		}

		/// <summary>
		/// Writes the same five keys that ReadFromStream expects.
		/// </summary>
		public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream)
		{
			base.WriteToStream(stream);
			stream.AddValue("_Url", _Url);
			stream.AddValue("_Timeout", _Timeout);
			stream.AddValue("_canReturnNull", _canReturnNull);
			stream.AddValue("_Result", _Result);
			stream.AddValue("_securityToken", _securityToken);
		}

		public override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream)
		{
			base.ReadFromStream(stream);
			
			_Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
			_Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
			// A missing key leaves _canReturnNull at false. Url, Timeout and Result are read
			// unconditionally.
			if (stream.ContainsValue("_canReturnNull")) _canReturnNull = stream.GetBoolean("_canReturnNull");
			_Result = (string)stream.GetValue("_Result", typeof(string));

			if (stream.ContainsValue("_securityToken")) _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
		}

		#region ISinglePathDataAdded Members

		public DataDefinition[] GetAddedData()
		{
			List<DataDefinition> addeddata = new List<DataDefinition>();
	
			if(Result != null && !Result.Equals(""))
			{
				// Declares a single GetEmailTemplatePartsResult, marked by false. A null or empty
				// Result declares nothing and returns an empty array.
				addeddata.Add(new DataDefinition(this.Result, typeof(GetEmailTemplatePartsResult), false, this.CanReturnNull));
			}
			
			return addeddata.ToArray();
		}

		#endregion

		public override void Run(IData data)
		{		
			try
			{
				// Url must resolve to a string and Timeout to an int. Other types throw
				// InvalidCastException, which the catch logs and rethrows.
				string sUrl = (string) Url.GetValue(data);
				if (this.IsDebugEnabled)
				{
					this.LogDebug(data, "Url = " + sUrl);
				}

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


			
                // The proxy is obtained with the resolved token, possibly null, then pointed at
                // this run's Url with this run's Timeout.
                ServiceDeskDataServices.ServiceDeskDataServices proxy = (ServiceDeskDataServices.ServiceDeskDataServices)ProxyFactory.GetProxy(typeof(ServiceDeskDataServices.ServiceDeskDataServices), _securityTokenTmp); 
                proxy.Url = sUrl;
                proxy.Timeout = iTimeout;
				
				
				// GetEmailTemplateParts takes no arguments, so no input parameters or usage
				// settings exist for this component.
				GetEmailTemplatePartsResult oResult = proxy.GetEmailTemplateParts();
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
				// Rethrows with the original stack trace once the message has been logged.
				throw;
			}
		}
	}
}
