/*
 * Calls a service-desk web service's SearchChanges operation with one search string and stores the
 * returned search results in the variable named by Result. The designer edits the URL, timeout,
 * security token, search text and its usage mode, while RunValidation checks only the search text
 * against that usage mode. Run resolves these values from process data, configures a proxy
 * obtained from ProxyFactory, and either stores the reply or fails when a null reply is not
 * allowed. GetAddedData declares the same variable for later steps, and WriteToStream and
 * ReadFromStream persist each setting under fixed keys.
 */
using System;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Security;
using LogicBase.Core.Services.Web;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Framework;
using LogicBase.Components.Default.Security;
using LogicBase.Core.Licensing.New.Attributes;
using System.ComponentModel;
using System.Drawing.Design;

namespace SD.Components.DB
{
	[Serializable]
	[ComponentCategory( "ServiceDesk.Data.Changes" )]
	[BrarezaPublisher()]
	[ServiceContext( "ServiceDesk" )]
	[PropertyPageJoin("Configuration", "relative url", "headers", "inputs", "outputs")]
	[PropertyPageJoin("Advanced",  "Others")]
	[PropertyPageJoin("Params Usage", "input params", "output params")]
	[PropertyPageJoin("Directory Service", "Session" )]
	[PropertyPageJoin( "Security", "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" )]
	[PropertyPageOrder( "Configuration", "Advanced", "Settings" )]

	public class SearchChangesComponent : AbstractSinglePathProcessComponent, ISinglePathDataAdded
	{
		#region Attributes
		/// <summary>
		/// Resolved to an int at run time and assigned unchanged to the proxy's Timeout.
		/// </summary>
		private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000);

		/// <summary>
		/// When false, a null service reply makes Run throw instead of storing null.
		/// </summary>
		private bool _canReturnNull = false;
		/// <summary>
		/// Has a default name, so GetAddedData declares an output even before the designer changes
		/// it.
		/// </summary>
		private string _Result = "SearchChangesComponentResult";
		/// <summary>
		/// Controls how SearchFor is used: MANDATORY and OPTIONAL pass it to the service, while
		/// IGNORE makes Run send null. Validation also depends on this setting.
		/// </summary>
		private WebParamUsageType _usage_Input_SearchFor = WebParamUsageType.OPTIONAL;
		private VariableOrValueDataType _SearchFor = new VariableOrValueDataType(typeof(string));
		private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
		/// <summary>
		/// Optional; when left empty, Run passes a null token to ProxyFactory.
		/// </summary>
		private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));



		#endregion
		
		#region Constructors
		/// <summary>
		/// The default URL is set only in design mode, so at run time Url holds whatever was
		/// configured or deserialized.
		/// </summary>
		public SearchChangesComponent()
		{
			if ( DesignMode.IsInDesignMode)
			{
				this.Url.DefaultValue = "http://203.0.113.10/SD.DataServices/ServiceDeskDataServices.asmx";
			}

		}
		#endregion

		#region Properties

		

		#region Others

		[VariableOrValueNotEmptyRule]
		[VariableType(typeof(int), false, false)]
		[Category("Others")]
		public VariableOrValueDataType Timeout
		{
			get { return _Timeout; }
			set { _Timeout = value; IsValid(true); }
		}

		#endregion


		#region input params

		[Category("input params")]
		[PropertyEditor(typeof(RadioButtonGroup))]
		[DisplayName("SearchFor")]
		public WebParamUsageType Usage_Input_SearchFor
		{
			get { return _usage_Input_SearchFor; }
			set { _usage_Input_SearchFor = value; IsValid(true); }
		}

		#endregion

		#region inputs

		/// <summary>
		/// Hidden when usage is IGNORE, because Run then sends null whatever this value is.
		/// </summary>
		[Category("inputs")]
		[VariableType(typeof(string), false, false)]
		[HideIfValueIs("Usage_Input_SearchFor", WebParamUsageType.IGNORE)]
		public VariableOrValueDataType SearchFor
		{
			get { return _SearchFor; }
			set { _SearchFor = value; IsValid(true); }
		}

		#endregion

		#region relative url

		[Category("relative url")]
		[VariableOrValueNotEmptyRule]
		[VariableType(typeof(string), false, false)]
		public VariableOrValueDataType Url
		{
			get { return _Url; }
			set { _Url = value; IsValid(true); }
		}

		#endregion
		#region Security

		[VariableType(typeof(ProxySecurityToken))]
		[Category("Security")]
		public VariableOrValueDataType SecurityToken
		{
			get { return _securityToken; }
			set { _securityToken = value; IsValid(true); }
		}

		#endregion
		#region outputs

		[Category("outputs")]
		[PropertyIndex(0)]
		public bool CanReturnNull
		{
			get { return _canReturnNull; }
			set { _canReturnNull = value; IsValid(true); }
		}

		[Category("outputs")]
		[StringNotEmptyRule]
		[Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
		[VariableType(typeof(ChangeRequestSearchResult), true, true)]
		public string Result
		{
			get { return _Result; }
			set { _Result = value; IsValid(true); }
		}
		#endregion
		#endregion

		#region Implementation of ISinglePathDataAdded

		/// <summary>
		/// Declares Result as an array of search results whose nullability follows CanReturnNull; a
		/// null or empty name declares nothing.
		/// </summary>
		public DataDefinition[] GetAddedData()
		{
			System.Collections.Generic.List<DataDefinition> retVal = new System.Collections.Generic.List<DataDefinition>();

			if (Result != null && Result != string.Empty)
			{
				retVal.Add(new DataDefinition(Result, typeof(ChangeRequestSearchResult), true, CanReturnNull));
			}
			return retVal.ToArray();
		}

		#endregion

		#region Validation

		/// <summary>
		/// Only SearchFor is checked here, and only when it is empty: MANDATORY yields an error,
		/// OPTIONAL a reason at BreakLevel.Warning, and IGNORE nothing. Example: an empty SearchFor
		/// with OPTIONAL usage gives exactly one warning-level reason.
		/// </summary>
		protected override InvalidReason[] RunValidation()
		{

			InvalidReasonsList retVal = new InvalidReasonsList();
			


			if (!_SearchFor.IsFilledIn())
			{

				if (_usage_Input_SearchFor == WebParamUsageType.MANDATORY)
				{
					retVal.Add(new InvalidReason(this, "'SearchFor' must be filled in", new string[] { "SearchFor" }));
				}

				else if (_usage_Input_SearchFor == WebParamUsageType.OPTIONAL)
				{
					retVal.Add(new InvalidReason(this, "'SearchFor' is empty", BreakLevel.Warning, new string[] { "SearchFor" }));
				}
			}

				return retVal.GetInvalidReasons();
		}


		#endregion

		#region Serialization

		public override void WriteToStream(ObjectWriteStream stream)
		{
			base.WriteToStream(stream);
			stream.AddValue("_Url", _Url);
			stream.AddValue("_Timeout", _Timeout);
			stream.AddValue("_canReturnNull", _canReturnNull);
			stream.AddValue("_Result", _Result);

			stream.AddValue("_usage_Input_SearchFor", _usage_Input_SearchFor);
			stream.AddValue("_SearchFor", _SearchFor);
			stream.AddValue("_securityToken", _securityToken);
		}

		/// <summary>
		/// _Url, _Timeout and _Result are read unconditionally. The guarded keys may be absent,
		/// which leaves defaults such as OPTIONAL usage, an empty search value and CanReturnNull
		/// false. Keys must match those in WriteToStream.
		/// </summary>
		public override void ReadFromStream(ObjectReadStream stream)
		{
			base.ReadFromStream(stream);
			_Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
			_Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
			if (stream.ContainsValue("_canReturnNull")) _canReturnNull = stream.GetBoolean("_canReturnNull");
			_Result = (string)stream.GetValue("_Result", typeof(string));

			if ( stream.ContainsValue( "_usage_Input_SearchFor" ) )
			{
				_usage_Input_SearchFor = (WebParamUsageType)stream.GetValue( "_usage_Input_SearchFor", typeof( WebParamUsageType ) );
			}
			if (stream.ContainsValue("_SearchFor"))
			{
				_SearchFor = (VariableOrValueDataType)stream.GetValue("_SearchFor", typeof(VariableOrValueDataType));
			}

			if ( stream.ContainsValue( "_securityToken" ) )
				_securityToken = (VariableOrValueDataType)stream.GetValue( "_securityToken", typeof( VariableOrValueDataType ) );
		}

		#endregion
		

		#region Run
		public override void Run(IData data)
		{
			try
			{
                // Resolved before the usage check; with IGNORE the resolved value is discarded
                // below.
                string webParamSearchFor = (string)SearchFor.GetValue(data);

                if (Usage_Input_SearchFor != WebParamUsageType.IGNORE)
				{
					if (IsDebugEnabled)
					{
                        if (webParamSearchFor != null)
                            LogDebug(data, String.Format("Param {0} of type = {1} and value = {2}", "SearchFor", typeof(string), webParamSearchFor));
						else
                            LogDebug(data, String.Format("Param {0} of type = {1} and value is NULL", "SearchFor", typeof(string)));
					}
				}
				else
				{
                    if (typeof(string).IsValueType)
						throw new Exception("ValueType webparam cannot be ignored");

                    webParamSearchFor = null;
				}
				string webParamUrl = (string)Url.GetValue(data);
				if (IsDebugEnabled)
				{
					LogDebug(data, "Url = " + webParamUrl);
				}
				int webParamTimeout = (int)Timeout.GetValue(data);
				if (IsDebugEnabled)
				{
					LogDebug(data, "Timeout = " + webParamTimeout.ToString());
				}

                // Stays null when no token is configured, and the proxy is then created with that
                // null token.
                ProxySecurityToken securityToken = null;
				if (_securityToken.IsFilledIn())
				{
                    securityToken = (ProxySecurityToken)_securityToken.GetValue(data);
				}
                SD.Components.ServiceDeskDataServices.ServiceDeskDataServices dataService = (SD.Components.ServiceDeskDataServices.ServiceDeskDataServices)ProxyFactory.GetProxy(
                        typeof(SD.Components.ServiceDeskDataServices.ServiceDeskDataServices), securityToken);
				// URL and timeout are applied to the proxy before the call, so this run uses the
				// values just resolved.
				dataService.Url = webParamUrl;
				dataService.Timeout = webParamTimeout;

                ChangeRequestSearchResult[] returnValue = dataService.SearchChanges(webParamSearchFor);

				// With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
				if (returnValue != null || CanReturnNull)
				{
					data[Result] = returnValue;
				}
				else if (!CanReturnNull)
				{
					Exception exception = new Exception("Null return is not allowed");
					if (IsErrorEnabled)
						LogError(data, exception);
					throw exception;
				}
				if (IsDebugEnabled)
				{
					LogDebug(data, "done!");
				}

			}
			catch (Exception exception)
			{
				// Every failure is logged here and rethrown with a bare throw, which keeps the
				// original stack trace. This includes the null-return exception, which was already
				// logged above.
				if (IsErrorEnabled)
				{
					LogError(data, "Exception at Run method with message :" + exception.Message);
				}
				throw;
			}
		}
		#endregion
	}
}
