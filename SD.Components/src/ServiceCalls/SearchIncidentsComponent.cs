/*
 * Calls the SearchIncidents operation of a ServiceDesk data web service from inside a workflow and
 * stores the returned IncidentSearchResult array in the process data under a configurable name.
 * Each property setter stores its value and then calls IsValid(true). RunValidation checks
 * SearchFor according to its usage mode. WriteToStream and ReadFromStream persist the settings
 * under matching keys, and GetAddedData declares the output variable. Run resolves each input
 * against the current data, builds a proxy with an optional security token, sets its Url and
 * Timeout, makes the call, and then either stores the reply or throws.
 */
using System;
using System.Collections.Generic;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Core.Security;
using LogicBase.Core.Licensing.New.Attributes;
using SD.Components.DB;
using LogicBase.Framework;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Components.Default.Security;

namespace SD.Components.ServiceCalls
{
    /// <summary>
    /// The PropertyPageJoin attributes group the Category names used on the properties into editor
    /// pages. For example, "relative url", "inputs" and "outputs" appear on the Configuration page,
    /// and "Others" (Timeout) appears on Advanced.
    /// </summary>
    [LogicBase.Core.AltirisPublisher()]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" })]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Advanced", new string[] { "Others" })]
    [ServiceContext("ServiceDesk")]
    [ComponentCategory(@"ServiceDesk.Data.Incidents")]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Directory Service", new string[] { "Session" })]
    [LogicBase.Core.PropertySheets.PropertyPageOrder("Configuration", "Advanced", "Settings")]
    [Serializable]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" })]
    public class SearchIncidentsComponent : AbstractSinglePathProcessComponent, ISinglePathDataAdded
    {
        #region Fields

        // Defaults to the int value 10000, which Run copies into the proxy's Timeout before the
        // call.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType (typeof(int), 10000);
        // Starts as VariableOrNull, so an empty SearchFor only produces a ThisObject-level reason
        // from RunValidation rather than the plain error that VariableOnly gives.
        private LogicBase.Framework.WebParamUsageType _usage_Input_SearchFor = LogicBase.Framework.WebParamUsageType.VariableOrNull;
        private VariableOrValueDataType _SearchFor = new VariableOrValueDataType (typeof(string));
        private VariableOrValueDataType _Url = new VariableOrValueDataType (typeof(string));
        // Optional: Run reads the token only when this is filled in and otherwise passes null to
        // ProxyFactory.
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType (typeof(ProxySecurityToken));
        // When false, a null reply from the service makes Run throw instead of storing null.
        private bool _canReturnNull = false;
        // Data key under which Run stores the reply; GetAddedData declares a variable with this
        // name.
        private string _Result = "SearchIncidentsComponentResult";

        #endregion Fields

        #region Constructors

        public SearchIncidentsComponent()
            : base()
        {
            // The localhost service address is only set as the default when the component is
            // created in design mode.
            if ( DesignMode.IsInDesignMode )
            {
                this.Url.DefaultValue = "http://localhost/SD.DataServices/ServiceDeskDataServices.asmx";
            }
        }

        #endregion Constructors

        #region Properties

        [VariableType(typeof(int), false, false)]
        [LogicBase.Core.Data.DataTypes.VariableOrValueNotEmptyRule()]
        [System.ComponentModel.Category("Others")]
        public VariableOrValueDataType Timeout{
            get{ 
                    return this._Timeout;
            }
            set{

                this._Timeout = value;
                // Each setter reruns validation through IsValid(true), so the reasons from
                // RunValidation follow every property change.
                this.IsValid(true);
            }
        }

        // Chooses how SearchFor is treated: VariableOnly makes an empty value an error,
        // VariableOrNull gives a ThisObject-level reason, and IgnoreNull hides the input and sends
        // null.
        [System.ComponentModel.Category("input params")]
        [System.ComponentModel.DisplayName("SearchFor")]
        [LogicBase.Core.PropertySheets.PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        public LogicBase.Framework.WebParamUsageType Usage_Input_SearchFor
        {
            get { return _usage_Input_SearchFor; }
            set { _usage_Input_SearchFor = value; this.IsValid(true); }
        }

        // Hidden in the editor while Usage_Input_SearchFor is IgnoreNull, matching Run, which then
        // discards this value.
        [LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("Usage_Input_SearchFor", LogicBase.Framework.WebParamUsageType.IgnoreNull)]
        [VariableType(typeof(string), false, false)]
        [System.ComponentModel.Category("inputs")]
        public VariableOrValueDataType SearchFor{
            get{ 
                    return this._SearchFor;
            }
            set{

                this._SearchFor = value;
                this.IsValid(true);
            }
        }

        [LogicBase.Core.Data.DataTypes.VariableOrValueNotEmptyRule()]
        [VariableType(typeof(string), false, false)]
        [System.ComponentModel.Category("relative url")]
        public VariableOrValueDataType Url{
            get{ 
                    return this._Url;
            }
            set{

                this._Url = value;
                this.IsValid(true);
            }
        }

        [VariableType(typeof(ProxySecurityToken))]
        [System.ComponentModel.Category("Security")]
        public VariableOrValueDataType SecurityToken
        {
            get{ 
                    return this._securityToken;
            }
            set{

                this._securityToken = value;
                this.IsValid(true);
            }
        }

        [System.ComponentModel.Category("outputs")]
        [LogicBase.Core.PropertySheets.PropertyIndex(0)]
        public bool CanReturnNull{
            get{ 
                    return this._canReturnNull;
            }
            set{

                this._canReturnNull = value;
                this.IsValid(true);
            }
        }

        // StringNotEmptyRule requires a name here; an empty name also makes GetAddedData declare
        // nothing.
        [System.ComponentModel.Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [LogicBase.Framework.StringNotEmptyRule()]
        [System.ComponentModel.Category("outputs")]
        [VariableType(typeof(IncidentSearchResult), true, true)]
        public string Result{
            get{ 
                    return this._Result;
            }
            set{

                this._Result = value;
                this.IsValid(true);
            }
        }

        #endregion Properties

        #region Methods

        #region Setup

        // Only SearchFor is checked here. For example, an empty SearchFor with VariableOnly gives
        // one reason, while the same input with IgnoreNull gives an empty array.
        protected override LogicBase.Framework.InvalidReason[] RunValidation()
        {
            LogicBase.Framework.InvalidReasonsList invalidReasons = new LogicBase.Framework.InvalidReasonsList();
            
            // Nothing is reported when SearchFor is filled in, whatever its usage mode.
            if ( !this._SearchFor.IsFilledIn() )
            {
                if (this._usage_Input_SearchFor == LogicBase.Framework.WebParamUsageType.VariableOnly)
                    invalidReasons.Add(new LogicBase.Framework.InvalidReason(this, "'SearchFor' must be filled in", "SearchFor"));
                else if (this._usage_Input_SearchFor == LogicBase.Framework.WebParamUsageType.VariableOrNull)
                    invalidReasons.Add(new LogicBase.Framework.InvalidReason(this, "'SearchFor' is empty", LogicBase.Framework.BreakLevel.ThisObject, "SearchFor"));
            }

            return invalidReasons.GetInvalidReasons();
        }

        #endregion Setup
        #region Stream

        // The keys written here are the ones ReadFromStream looks up, so renaming a key on one
        // side breaks loading.
        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream)
        {
            base.WriteToStream(stream);

            stream.AddValue("_Url", this._Url);
            stream.AddValue("_Timeout", this._Timeout);
            stream.AddValue("_canReturnNull", this._canReturnNull);
            stream.AddValue("_Result", this._Result);
            stream.AddValue("_usage_Input_SearchFor", _usage_Input_SearchFor);
            stream.AddValue("_SearchFor", _SearchFor);
            stream.AddValue("_securityToken", this._securityToken);
        }

        // _Url, _Timeout and _Result are read unconditionally. The other four values are read only
        // when their key is present; if a key is absent, that field keeps its initializer value.
        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream)
        {
            base.ReadFromStream(stream);

            this._Url = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Url", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
            this._Timeout = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Timeout", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
            if (stream.ContainsValue("_canReturnNull")) this._canReturnNull = stream.GetBoolean("_canReturnNull");
            this._Result = (string)stream.GetValue("_Result", typeof(string));
            if (stream.ContainsValue("_usage_Input_SearchFor")) { _usage_Input_SearchFor = (LogicBase.Framework.WebParamUsageType)stream.GetValue("_usage_Input_SearchFor", typeof(LogicBase.Framework.WebParamUsageType)); }
            if (stream.ContainsValue("_SearchFor")) { _SearchFor = (VariableOrValueDataType)stream.GetValue("_SearchFor", typeof(VariableOrValueDataType)); }
            if (stream.ContainsValue("_securityToken")) this._securityToken = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_securityToken", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
        }

        #endregion Stream
        #region ISinglePathDataAdded Members

        // Returns an empty array when Result is null or empty. Otherwise it returns one definition
        // named by Result, whose nullability follows CanReturnNull.
        public LogicBase.Core.Data.DataDefinition[] GetAddedData()
        {
            List<LogicBase.Core.Data.DataDefinition> result = new List<DataDefinition>();
            
            if ( this.Result != null && this.Result != "" )
            {
                result.Add(new LogicBase.Core.Data.DataDefinition(Result, typeof(IncidentSearchResult), true, CanReturnNull));
            }
            
            return result.ToArray();
        } 

        #endregion

        // Inputs are resolved in the order SearchFor, Url, Timeout, then the token. Any exception,
        // including the null-reply one, is logged in the catch block and rethrown.
        public override void Run(IData data)
        {
            try
            {
                object tmpObject;
                string useSearchFor;
                string useurl;
                int useTimeout;
                ProxySecurityToken useSecurityToken = null;
                ServiceDeskDataServices.ServiceDeskDataServices service;
                IncidentSearchResult[] webServiceResult = null;

                tmpObject = null;
                // SearchFor is evaluated against the data before the usage mode is checked, so
                // this happens even in IgnoreNull mode.
                useSearchFor = (string)this.SearchFor.GetValue(data);
                if (this._usage_Input_SearchFor == LogicBase.Framework.WebParamUsageType.IgnoreNull)
                {
                    // string is not a value type, so the throw is never taken and useSearchFor is
                    // set to null from tmpObject; the service then receives null.
                    if (typeof(string).IsValueType) throw new Exception("ValueType webparam cannot be ignored");
                    else useSearchFor = (string)tmpObject;
                }
                else if (base.IsDebugEnabled)
                {
                    if (useSearchFor != null)
                        base.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "SearchFor", typeof(string), useSearchFor));
                    else
                        base.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "SearchFor", typeof(string)));
                }
                useurl = (string)this.Url.GetValue(data);
                if (base.IsDebugEnabled) { base.LogDebug(data, "Url = " + useurl); }
                useTimeout = (int)this.Timeout.GetValue(data);
                if (base.IsDebugEnabled) { base.LogDebug(data, "Timeout = " + useTimeout.ToString()); }
                // When no token is configured, useSecurityToken stays null for the proxy request.
                if (this._securityToken.IsFilledIn())
                {
                    useSecurityToken = (ProxySecurityToken)_securityToken.GetValue(data);
                }
                // The proxy comes from ProxyFactory for the given token, and Url and Timeout must
                // be set on it before SearchIncidents is called so the call uses the configured
                // endpoint and timeout.
                service = (ServiceDeskDataServices.ServiceDeskDataServices)ProxyFactory.GetProxy(typeof(ServiceDeskDataServices.ServiceDeskDataServices), useSecurityToken);
                service.Url = useurl;
                service.Timeout = useTimeout;
                webServiceResult = service.SearchIncidents(useSearchFor);
                // With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
                if (webServiceResult != null || this.CanReturnNull)
                {
                    data[this.Result] = webServiceResult;
                }
                else if (!this.CanReturnNull)
                {
                    // This error is logged here and, when error logging is enabled, logged again
                    // by the catch block below before it is rethrown.
                    Exception ex = new Exception("Null return is not allowed");
                    if (base.IsErrorEnabled) base.LogError(data, ex);
                    throw ex;
                }
                if (base.IsDebugEnabled) { base.LogDebug(data, "done!"); }
            }
            catch (Exception ex)
            {
                if (base.IsErrorEnabled)
                {
                    base.LogError(data, "Exception at Run method with message :" + ex.Message);
                }
                // A bare throw rethrows the original exception object with its stack trace, so
                // callers see the service or validation failure itself.
                throw;
            }
        }

        #endregion
    }
}
