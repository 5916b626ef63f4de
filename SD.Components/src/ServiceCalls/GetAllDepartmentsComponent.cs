/*
 * Wraps a single call to the GetAllDepartments operation of a ServiceDesk data service proxy as a
 * workflow component with one outgoing path. At design time the endpoint, timeout, optional
 * security token and output variable name are configured. Run resolves each of them against the
 * process data, calls the service and stores the department array. GetAddedData announces the
 * variable that Run later fills, so both key on the same Result name. WriteToStream and
 * ReadFromStream persist the configured fields under matching string keys.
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

namespace SD.Components.ServiceCalls
{
	[Serializable]
	[ComponentNameAttribute("Get All Departments")]
	[ComponentCategoryAttribute("ServiceDesk.Processconnectors")]
	[AltirisPublisherAttribute]
	[PropertyPageJoinAttribute("Configuration", "relative url", "headers", "inputs", "outputs")]
	[PropertyPageJoinAttribute("Directory Service", "Session")]
	[PropertyPageJoinAttribute("Advanced", "Others")]
	[PropertyPageOrderAttribute("Configuration", "Advanced", "Settings")]
	[PropertyPageJoinAttribute("Security", "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security")]
	[PropertyPageJoinAttribute("Params Usage", "input params", "output params")]
	public class GetAllDepartmentsComponent: AbstractSinglePathProcessComponent, ISinglePathDataAdded
	{
		public GetAllDepartmentsComponent()
		{
			// Url gets a default value only inside the designer. At run time it keeps whatever
			// ReadFromStream or a setter supplied.
			if(DesignMode.IsInDesignMode)
			{
				this.Url.DefaultValue = "http://dataservices.example/SD.DataServices/ServiceDeskDataServices.asmx";
			}
		}


		#region property Timeout
		/// <summary>
		/// Default of 10000 is resolved on each run and passed unchanged to proxy.Timeout.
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
		/// Optional. When it is not filled in, Run hands ProxyFactory a null token.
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
		/// Default name of the process variable that receives the department array. GetAddedData
		/// and Run both use whatever value this holds.
		/// </summary>
		string _Result = "GetAllDepartmentsComponentResult";
		[VariableType(typeof(DepartmentSearchResult),true,true)]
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
		/// No component-specific rules are added, so this returns the reasons of an empty list.
		/// </summary>
		protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList list = new InvalidReasonsList();
			
			return list.GetInvalidReasons();
		}

		public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream)
		{
			base.WriteToStream(stream);
			// These keys must match the ones ReadFromStream reads back.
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
			// The ContainsValue guard lets a stream without this key leave the field at false.
			// _Url, _Timeout and _Result are read without such a check.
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
				// The true argument agrees with the VariableType attribute on Result, matching the
				// array that Run stores. A null or empty Result adds nothing, and an empty array
				// is returned.
				addeddata.Add(new DataDefinition(this.Result, typeof(DepartmentSearchResult), true, this.CanReturnNull));
			}
			
			return addeddata.ToArray();
		}

		#endregion
		public override void Run(IData data)
		{		
			try
			{
				// The casts expect a string here and an int for Timeout. Any other resolved type
				// throws InvalidCastException, which the catch block logs and rethrows.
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


			
                // The proxy is built with the token, which may be null, and then receives this
                // run's Url and Timeout before the call.
                ServiceDeskDataServices.ServiceDeskDataServices proxy = (ServiceDeskDataServices.ServiceDeskDataServices)ProxyFactory.GetProxy(typeof(ServiceDeskDataServices.ServiceDeskDataServices), _securityTokenTmp); 
                proxy.Url = sUrl;
                proxy.Timeout = iTimeout;
				
				
				DepartmentSearchResult[] oResult = proxy.GetAllDepartments();
				// Example: a non-null array is always stored. A null reply with CanReturnNull true
				// sets data[Result] to null. A null reply with CanReturnNull false reaches the
				// else branch and throws.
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
				// A bare throw rethrows the original exception, keeping its stack trace, after its
				// message has been logged.
				throw;
			}
		}
	}
}
