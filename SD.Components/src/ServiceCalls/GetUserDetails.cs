/*
 * Two workflow steps that call the service desk data-services proxy: one fetches a user's details
 * by email address, the other searches users by text. Designers set the input, relative URL,
 * timeout, optional security token and output name through property sheets, and every setter then
 * calls IsValid(true). RunValidation reports an empty input according to its usage setting,
 * GetAddedData declares the output variable to later steps, and the stream methods persist the
 * settings. Run resolves the settings against the run's IData, configures a proxy from
 * ProxyFactory, makes the call and stores the reply under the Result name.
 */
using System;
using System.Data;
using System.IO;
using System.ComponentModel;
using LogicBase.Core;
using LogicBase.Framework;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.PropertySheets;
using LogicBase.Components.Default.ParamUsage;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Exceptions;
using LogicBase.Core.Licensing.New;
using LogicBase.Core.Licensing;
using LogicBase.Components.Default;
using LogicBase.Core.Utilities;
using LogicBase.Core.Messaging;

namespace SD.Components.ServiceCalls
{
	/// <summary>
	/// The attributes file the component under a data-services category and join property
	/// categories into named pages. The Category names on the properties below are the ones listed
	/// in these joins.
	/// </summary>
	[Serializable, ComponentCategory("ServiceDesk.Data.DataServices"),
    LogicBase.Core.PropertySheets.PropertyPageJoin( "Configuration", new string[] { "relative url", "headers", "inputs", "outputs"}),
		LogicBase.Core.PropertySheets.PropertyPageJoin( "Advanced", new string[] { "Others"}),
		LogicBase.Core.PropertySheets.PropertyPageJoin( "Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security"}),
		LogicBase.Core.PropertySheets.PropertyPageJoin( "Params Usage", new string[] { "input params", "output params"}),
        	LogicBase.Core.PropertySheets.PropertyPageJoin( "Directory Service", new string[] { "Session"}),
		LogicBase.Core.PropertySheets.PropertyPageOrder( new string[]{"Configuration", "Advanced", "Settings"}), ServiceContext("ServiceDesk")]
	public class GetUserDetailsComponent : LogicBase.Core.AbstractSinglePathProcessComponent, LogicBase.Core.ISinglePathDataAdded
	{
		// The timeout source defaults to a fixed int of 10000 until a designer changes it. Run
		// reads it and assigns it to the proxy's Timeout.
		private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _Timeout = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(int), 10000);

		// Chooses how EmailAddress is treated. With Method, an empty input is a validation error;
		// with Optional, it is only an informational note; with Ignore, Run sends null instead of
		// the resolved value.
		[DisplayName("EmailAddress"), LogicBase.Core.PropertySheets.PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup)), Category("input params")]
		public LogicBase.Framework.WebParamUsageType Usage_Input_EmailAddress
		{
			get{ return _usage_Input_EmailAddress; }
			set { _usage_Input_EmailAddress = value; IsValid(true); }
		}
		private LogicBase.Framework.WebParamUsageType _usage_Input_EmailAddress = LogicBase.Framework.WebParamUsageType.Optional;

		// HideIfValueIs ties this input's visibility to Usage_Input_EmailAddress being Ignore, the
		// same case in which Run discards its value.
		[LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("Usage_Input_EmailAddress", LogicBase.Framework.WebParamUsageType.Ignore), Category("inputs"), LogicBase.Core.VariableType(typeof(string), false, false)]
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType EmailAddress
		{
			get { return this.emailAddress; }
			set { this.emailAddress = value;IsValid(true); }
		}
		// Initialised to an empty string source so RunValidation and Run can call IsFilledIn and
		// GetValue on it even when a stream supplied nothing for it.
		LogicBase.Core.Data.DataTypes.VariableOrValueDataType emailAddress = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));

		[VariableOrValueNotEmptyRule, Category("Others"), VariableType(typeof(int), false, false)]
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType Timeout
		{
			get{ return _Timeout; }
			set 
			{ 
				_Timeout = value; 
				IsValid(true);
			}
		}

		// Required by VariableOrValueNotEmptyRule. Run assigns the resolved string to proxy.Url as
		// is, without joining it onto any base address.
		[VariableOrValueNotEmptyRule, Category("relative url"), VariableType(typeof(string), false, false)]
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType Url
		{
			get{ return _Url; }
			set 
			{ 
				_Url = value; 
				IsValid(true);
			}
		}
		private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _Url = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));

		// Optional. Run passes a token to ProxyFactory only when this source is filled in;
		// otherwise it passes null.
		[Category("Security"), LogicBase.Core.VariableType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken))]
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType SecurityToken
		{
			get{ return _securityToken; }
			set { _securityToken = value;IsValid(true); }
		}
		private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _securityToken = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken));

		// Controls how a null reply is handled: when true, Run stores null under Result; when
		// false, it throws. GetAddedData passes the same flag into the output's DataDefinition.
		[Category("outputs"), LogicBase.Core.PropertySheets.PropertyIndex(0)]
		public bool CanReturnNull
		{ 
			get{ return _canReturnNull; }
			set{ _canReturnNull = value; IsValid(true); } 
		}
		private bool _canReturnNull = false;

		// Name of the IData entry Run writes the reply into. StringNotEmptyRule flags an empty
		// name, and GetAddedData declares nothing while the name is empty.
		[Category("outputs"), VariableType(typeof(SD.DataTypesCore.Data.Common.UserDetailsResult), false, true), StringNotEmptyRule, Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string Result
		{ 
			get{ return _Result; }
			set{ _Result = value; IsValid(true);} 
		}
		string _Result = "GetUserDetailsComponentResult";

		/// <summary>
		/// Performs the validation of the component
		/// </summary>
		protected override LogicBase.Framework.InvalidReason[] RunValidation()
		{
			// Only the email input is checked in this method; the rule attributes on the other
			// properties are not evaluated here.
			LogicBase.Framework.InvalidReasonsList invalidReasonsList = new LogicBase.Framework.InvalidReasonsList();
				if(!emailAddress.IsFilledIn())
				{
					// Ignore usage adds no reason, since Run never uses the value then. Method
					// yields a reason at the default break level, and Optional yields one at
					// BreakLevel.Info.
					if(_usage_Input_EmailAddress == WebParamUsageType.Method)
						invalidReasonsList.Add(new LogicBase.Framework.InvalidReason(this, "'EmailAddress' must be filled in", new string[]{"EmailAddress"}));
					else if(_usage_Input_EmailAddress == WebParamUsageType.Optional)
						invalidReasonsList.Add(new LogicBase.Framework.InvalidReason(this, "'EmailAddress' is empty", LogicBase.Framework.BreakLevel.Info, new string[]{"EmailAddress"}));
				}
			return invalidReasonsList.GetInvalidReasons();
		}

		/// <summary>
		/// Stream out the properties
		/// </summary>
		public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream)
		{
			// The keys written here are the ones ReadFromStream looks up, so renaming one side
			// without the other loses that setting on load.
			base.WriteToStream(stream);
			stream.AddValue("_Url",(object)_Url);
			stream.AddValue("_Timeout",(object)_Timeout);
			stream.AddValue("_canReturnNull", _canReturnNull);
			stream.AddValue("_Result", _Result);
			stream.AddValue("_usage_Input_EmailAddress", _usage_Input_EmailAddress);
			stream.AddValue("emailAddress", emailAddress);
			stream.AddValue("_securityToken", _securityToken);
		}

		public override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream)
		{
			base.ReadFromStream(stream);
			_Url = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Url", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
			_Timeout = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Timeout", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
			// Guarded keys may be absent from a stream, and then the field keeps its initializer
			// value, such as Optional usage or a false CanReturnNull. _Url, _Timeout and _Result
			// are read without a guard.
			if(stream.ContainsValue("_canReturnNull"))
				_canReturnNull = stream.GetBoolean("_canReturnNull");
			_Result = (string)stream.GetValue("_Result", typeof(string));
			if(stream.ContainsValue("_usage_Input_EmailAddress"))
			{_usage_Input_EmailAddress = (LogicBase.Framework.WebParamUsageType)stream.GetValue("_usage_Input_EmailAddress", typeof(LogicBase.Framework.WebParamUsageType));
			}
			if(stream.ContainsValue("emailAddress"))
			{emailAddress = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("emailAddress", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
			}
			if(stream.ContainsValue("_securityToken"))
				_securityToken = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_securityToken", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
		}

        // Announces one output entry, named by Result and typed UserDetailsResult, so later steps
        // can refer to it. A null or empty name yields an empty array.
        public DataDefinition[] GetAddedData()
		{
			System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition> addedData = new System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition>();
			if(Result != null && Result != "")
            {
                addedData.Add(new LogicBase.Core.Data.DataDefinition(Result, typeof(SD.DataTypesCore.Data.Common.UserDetailsResult), false, this.CanReturnNull));
            }
			return addedData.ToArray();
		}

		// The steps run in this order: input, URL, timeout, token, proxy, call, store. Every
		// exception, including the null-reply one, is logged in the catch and rethrown.
		public override void Run(LogicBase.Core.Data.IData data)
		{
			try
			{
				object methodParam;
				string strEmailAddress;
				
				methodParam = null;
				// Resolved before the usage check, so a source that fails to resolve throws even
				// when the usage is Ignore.
				strEmailAddress = (string)EmailAddress.GetValue(data);
				
				// Debug logging distinguishes a null value from a present one; an empty string
				// still takes the first branch and prints as an empty value.
				if(_usage_Input_EmailAddress != WebParamUsageType.Ignore)
				{
					if(IsDebugEnabled)
					{
						if(strEmailAddress != null)
							LogDebug( data, string.Format( "Param {0} of type = {1} and value = {2}", "EmailAddress", typeof(string), strEmailAddress));
						else
							LogDebug( data, string.Format( "Param {0} of type = {1} and value is NULL", "EmailAddress", typeof(string)));
					}
				}
				else
				{					
					// string is a reference type, so this check never throws and the email goes to
					// the service as null.
					if(typeof(string).IsValueType) throw new Exception("ValueType webparam cannot be ignored");
					strEmailAddress = (string)methodParam;
				}
				
				string strUrl = (string)this.Url.GetValue(data);
				if(IsDebugEnabled)
				{
					LogDebug( data, "Url = " + strUrl );
				}
				// The cast unboxes the resolved value, so a Timeout source holding anything but an
				// int throws InvalidCastException.
				int timeout = (int)this.Timeout.GetValue(data);
				if( IsDebugEnabled)
				{
					LogDebug( data, "Timeout = " + timeout.ToString());
				}
				LogicBase.Components.Default.Security.ProxySecurityToken secToken = null;
				// An unfilled token source leaves secToken null, and that null is what
				// ProxyFactory receives.
				if( _securityToken.IsFilledIn())
				{
					secToken = (LogicBase.Components.Default.Security.ProxySecurityToken)_securityToken.GetValue(data);
				}

				// A proxy is obtained on every Run, and its Url and Timeout are set from this
				// run's values before the call.
				SD.Components.ServiceDeskDataServices.ServiceDeskDataServices proxy =  (SD.Components.ServiceDeskDataServices.ServiceDeskDataServices)ProxyFactory.GetProxy(typeof(SD.Components.ServiceDeskDataServices.ServiceDeskDataServices), secToken);
				
				proxy.Url = strUrl;
				proxy.Timeout = timeout;				
				SD.DataTypesCore.Data.Common.UserDetailsResult results = proxy.GetUsersDetails(strEmailAddress);
				// With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
				if(results != null || CanReturnNull)
				{
					data[Result] = results;
				}
				else if(!CanReturnNull)
				{
					// Reached only for a null reply with CanReturnNull false. The exception is
					// logged here and again by the catch below, then propagates to the caller.
					Exception x = new Exception("Null return is not allowed");
					if(IsErrorEnabled) LogError( data, x);
					throw x;
				}

				
				if(IsDebugEnabled)
				{
					LogDebug(data, "done!");
				}
			}
			catch( Exception exc )
			{
				if(IsErrorEnabled)
				{
					LogError( data, "Exception at Run method with message :" + exc.Message );
				}
				// A bare throw keeps the original stack trace, so callers see the proxy's or
				// cast's exception rather than a wrapped one.
				throw;
			}
		}

	}

	/// <summary>
	/// Same shape as GetUserDetailsComponent, but the input is SearchText, the proxy call is
	/// SearchForUser and the reply is an array of UserSearchResult.
	/// </summary>
	[Serializable, ComponentCategory("ServiceDesk.Data.DataServices"),
        LogicBase.Core.PropertySheets.PropertyPageJoin( "Configuration", new string[] { "relative url", "headers", "inputs", "outputs"}),
        LogicBase.Core.PropertySheets.PropertyPageJoin( "Advanced", new string[] { "Others"}),
        LogicBase.Core.PropertySheets.PropertyPageJoin( "Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security"}),
        LogicBase.Core.PropertySheets.PropertyPageJoin( "Params Usage", new string[] { "input params", "output params"}),
        LogicBase.Core.PropertySheets.PropertyPageJoin( "Directory Service", new string[] { "Session"}),
		LogicBase.Core.PropertySheets.PropertyPageOrder( new string[]{"Configuration", "Advanced", "Settings"}), ServiceContext("ServiceDesk")]
	public class SearchForUserComponent : LogicBase.Core.AbstractSinglePathProcessComponent, LogicBase.Core.ISinglePathDataAdded
	{
		private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _Timeout = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(int), 10000);

		[DisplayName("SearchText"), LogicBase.Core.PropertySheets.PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup)), Category("input params")]
		public LogicBase.Framework.WebParamUsageType Usage_Input_SearchText
		{
			get{ return _usage_Input_SearchText; }
			set { _usage_Input_SearchText = value; IsValid(true); }
		}
		private LogicBase.Framework.WebParamUsageType _usage_Input_SearchText = LogicBase.Framework.WebParamUsageType.Optional;

		// Hidden in the sheet and ignored by Run when Usage_Input_SearchText is Ignore;
		// RunValidation checks it according to that usage.
		[LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("Usage_Input_SearchText", LogicBase.Framework.WebParamUsageType.Ignore), Category("inputs"), LogicBase.Core.VariableType(typeof(string), false, false)]
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType SearchText
		{
			get { return this._SearchText; }
			set { this._SearchText = value;IsValid(true); }
		}
		LogicBase.Core.Data.DataTypes.VariableOrValueDataType _SearchText = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));

		[VariableOrValueNotEmptyRule, Category("Others"), VariableType(typeof(int), false, false)]
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType Timeout
		{
			get{ return _Timeout; }
			set 
			{ 
				_Timeout = value; 
				IsValid(true);
			}
		}

		[VariableOrValueNotEmptyRule, Category("relative url"), VariableType(typeof(string), false, false)]
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType Url
		{
			get{ return _Url; }
			set 
			{ 
				_Url = value; 
				IsValid(true);
			}
		}
		private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _Url = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));

		[Category("Security"), LogicBase.Core.VariableType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken))]
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType SecurityToken
		{
			get{ return _securityToken; }
			set { _securityToken = value;IsValid(true); }
		}
		private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _securityToken = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken));

		[Category("outputs"), LogicBase.Core.PropertySheets.PropertyIndex(0)]
		public bool CanReturnNull
		{ 
			get{ return _canReturnNull; }
			set{ _canReturnNull = value; IsValid(true); } 
		}
		private bool _canReturnNull = false;

		// The second VariableType argument is true here, unlike GetUserDetailsComponent's Result,
		// and goes with the array that Run stores under this name.
		[Category("outputs"), VariableType(typeof(SD.DataTypesCore.Data.Common.UserSearchResult), true, true), StringNotEmptyRule, Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string Result
		{ 
			get{ return _Result; }
			set{ _Result = value; IsValid(true);} 
		}
		string _Result = "SearchForUserComponentResult";

		/// <summary>
		/// Performs the validation of the component
		/// </summary>
		protected override LogicBase.Framework.InvalidReason[] RunValidation()
		{
			// Same rules as the email check: Method gives a reason at the default level, Optional
			// gives one at BreakLevel.Info, and Ignore gives nothing.
			LogicBase.Framework.InvalidReasonsList invalidReasonsList = new LogicBase.Framework.InvalidReasonsList();
				if(!this._SearchText.IsFilledIn())
				{
					if(_usage_Input_SearchText == WebParamUsageType.Method)
						invalidReasonsList.Add(new LogicBase.Framework.InvalidReason(this, "'SearchText' must be filled in", new string[]{"SearchText"}));
					else if(_usage_Input_SearchText == WebParamUsageType.Optional)
						invalidReasonsList.Add(new LogicBase.Framework.InvalidReason(this, "'SearchText' is empty", LogicBase.Framework.BreakLevel.Info, new string[]{"SearchText"}));
				}
			return invalidReasonsList.GetInvalidReasons();
		}

		/// <summary>
		/// Stream out the properties
		/// </summary>
		public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream)
		{
			base.WriteToStream(stream);
			// Same keys and order as GetUserDetailsComponent, except that the input is stored
			// under _SearchText and _usage_Input_SearchText.
			stream.AddValue("_Url",(object)_Url);
			stream.AddValue("_Timeout",(object)_Timeout);
			stream.AddValue("_canReturnNull", _canReturnNull);
			stream.AddValue("_Result", _Result);
			stream.AddValue("_usage_Input_SearchText", _usage_Input_SearchText);
			stream.AddValue("_SearchText", this._SearchText);
			stream.AddValue("_securityToken", _securityToken);
		}

		public override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream)
		{
			base.ReadFromStream(stream);
			_Url = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Url", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
			_Timeout = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Timeout", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
			if(stream.ContainsValue("_canReturnNull"))
				_canReturnNull = stream.GetBoolean("_canReturnNull");
			_Result = (string)stream.GetValue("_Result", typeof(string));
			if(stream.ContainsValue("_usage_Input_SearchText"))
			{_usage_Input_SearchText = (LogicBase.Framework.WebParamUsageType)stream.GetValue("_usage_Input_SearchText", typeof(LogicBase.Framework.WebParamUsageType));
			}
			// When _SearchText is missing from the stream, the empty string source from the field
			// initializer is kept.
			if(stream.ContainsValue("_SearchText"))
			{_SearchText = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_SearchText", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
			}
			if(stream.ContainsValue("_securityToken"))
				_securityToken = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_securityToken", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
		}

		public DataDefinition[] GetAddedData()
		{
			System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition> addedData = new System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition>();
			if(Result != null && Result != "")
            {
                // Passes true where GetUserDetailsComponent passes false, matching the
                // VariableType on Result for the array output.
                addedData.Add(new LogicBase.Core.Data.DataDefinition(Result, typeof(SD.DataTypesCore.Data.Common.UserSearchResult), true, this.CanReturnNull));
            }
			return addedData.ToArray();
		}

		public override void Run(LogicBase.Core.Data.IData data)
		{
			try
			{
				object methodParam;
				string strSearchText;
				
				methodParam = null;
				// As in GetUserDetailsComponent, the text is resolved first and replaced by null
				// when usage is Ignore, because string is never a value type.
				strSearchText = (string)this.SearchText.GetValue(data);
				
				if(_usage_Input_SearchText != WebParamUsageType.Ignore)
				{
					if(IsDebugEnabled)
					{
						if(strSearchText != null)
							LogDebug( data, string.Format( "Param {0} of type = {1} and value = {2}", "SearchText", typeof(string), strSearchText));
						else
							LogDebug( data, string.Format( "Param {0} of type = {1} and value is NULL", "SearchText", typeof(string)));
					}
				}
				else
				{					
					if(typeof(string).IsValueType) throw new Exception("ValueType webparam cannot be ignored");
					strSearchText = (string)methodParam;
				}
				
				string strUrl = (string)this.Url.GetValue(data);
				if(IsDebugEnabled)
				{
					LogDebug( data, "Url = " + strUrl );
				}
				int timeout = (int)this.Timeout.GetValue(data);
				if( IsDebugEnabled)
				{
					LogDebug( data, "Timeout = " + timeout.ToString());
				}
				LogicBase.Components.Default.Security.ProxySecurityToken secToken = null;
				if( _securityToken.IsFilledIn())
				{
					secToken = (LogicBase.Components.Default.Security.ProxySecurityToken)_securityToken.GetValue(data);
				}

				// Token and factory handling match GetUserDetailsComponent; the cast expects the
				// factory to return a ServiceDeskDataServices instance for the requested type.
				SD.Components.ServiceDeskDataServices.ServiceDeskDataServices proxy =  (SD.Components.ServiceDeskDataServices.ServiceDeskDataServices)ProxyFactory.GetProxy(typeof(SD.Components.ServiceDeskDataServices.ServiceDeskDataServices), secToken);
				
				proxy.Url = strUrl;
				proxy.Timeout = timeout;				
                // The whole array is stored under Result. An empty array counts as a non-null
                // reply and is stored; only null reaches the CanReturnNull check.
                SD.DataTypesCore.Data.Common.UserSearchResult[] results = proxy.SearchForUser(strSearchText);
				// With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
				if(results != null || CanReturnNull)
				{
                    data[Result] = results;
				}
				else if(!CanReturnNull)
				{
					// Thrown only when the array is null and CanReturnNull is false; the catch
					// logs it a second time before rethrowing.
					Exception x = new Exception("Null return is not allowed");
					if(IsErrorEnabled) LogError( data, x);
					throw x;
				}

				if(IsDebugEnabled)
				{
					LogDebug(data, "done!");
				}
			}
			catch( Exception exc )
			{
				if(IsErrorEnabled)
				{
					LogError( data, "Exception at Run method with message :" + exc.Message );
				}
				throw;
			}
		}

	}
}
