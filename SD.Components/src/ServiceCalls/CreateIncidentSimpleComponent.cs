/*
 * Calls a remote incident-management service's CreateIncidentSimple operation as one step of a
 * workflow and stores the string it returns in the process data, under a variable name the
 * designer chooses. Four string inputs (name, description, contact email, affected user email)
 * each pair a value with a usage setting, which decides whether the value is sent, whether the
 * designer shows it and how strongly validation complains when it is empty. Every property setter
 * calls IsValid(true), so the designer's validation results follow each edit. WriteToStream and
 * ReadFromStream save and restore the fields by key, GetAddedData declares the output variable to
 * later steps, and Run resolves the inputs against the live data, configures the proxy, calls it
 * and writes the reply back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LogicBase.Core;
using SD.Components.ServiceDeskIncidentManagement;
using LogicBase.Core.Utilities;
using LogicBase.Core.PropertySheets;
using System.Drawing.Design;
using LogicBase.Core.Data;
using LogicBase.Framework;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Data.Parser;
using LogicBase.Core.Part;
using LogicBase.Components.Default.Security;
using LogicBase.Core.Licensing.New.Attributes;
namespace SD.Components.ServiceCalls
{
    /// <summary>
    /// Through ISinglePathDataAdded, GetAddedData exposes the variable named by Result, so the
    /// value Run writes is known to later components before any run takes place.
    /// </summary>
    [Serializable()]
    [PropertyPageOrder("Configuration",  "Advanced","Settings")]
    [ServiceContext("ServiceDesk")]
    [ComponentCategory("ServiceDesk.ProcessConnectors")]
    [PropertyPageJoin("Configuration","relative url","headers","inputs","outputs")]
    [PropertyPageJoin("Directory Service","Session")]
    [AltirisPublisher ]
    [PropertyPageJoin("Advanced","Others")]
    [PropertyPageJoin("Security","Client Credentials","Service Credentials","Request","Response","Fault","More Security")]
    [PropertyPageJoin("Params Usage", "input params", "output params")]
    public class CreateIncidentSimpleComponent :
        AbstractSinglePathProcessComponent,
        ISinglePathDataAdded
    {
        #region VAR DECLARATION




        /// <summary>
        /// Holds an Int32 with a default of 10000; Run passes it unchanged to proxy.Timeout.
        /// </summary>
        private VariableOrValueDataType _Timeout = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType (typeof(Int32),10000);

        /// <summary>
        /// Starts as optional, so an empty IncidentName only raises an ignorable validation message
        /// and is still sent in Run.
        /// </summary>
        private WebParamUsageType _usage_Input_IncidentName = WebParamUsageType.UsageIsNotIgnoreAndOptional;
        /// <summary>
        /// Either a literal or a variable reference; Run resolves it against the process data with
        /// GetValue.
        /// </summary>
        private VariableOrValueDataType _IncidentName = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(String));

        private WebParamUsageType _usage_Input_IncidentDescription = WebParamUsageType.UsageIsNotIgnoreAndOptional;
        private VariableOrValueDataType _IncidentDescription = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(String));

        private WebParamUsageType _usage_Input_ContactEmail = WebParamUsageType.UsageIsNotIgnoreAndOptional;
        private VariableOrValueDataType _ContactEmail = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(String));

        private WebParamUsageType _usage_Input_AffectedUserEmail = WebParamUsageType.UsageIsNotIgnoreAndOptional;
        private VariableOrValueDataType _AffectedUserEmail = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(String));


        /// <summary>
        /// Has no default at run time; the designer default is set only in the constructor, and the
        /// not-empty rule on Url applies to it.
        /// </summary>
        private VariableOrValueDataType _Url = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(String));

        /// <summary>
        /// Optional; Run resolves it only when it is filled in, otherwise ProxyFactory receives a
        /// null token.
        /// </summary>
        private VariableOrValueDataType _securityToken = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(ProxySecurityToken));

        /// <summary>
        /// With the default false, a null reply from the service makes Run throw instead of storing
        /// null.
        /// </summary>
        private bool _canReturnNull = false;

        #endregion

        /// <summary>
        /// Sets only the designer default of Url, and only in design mode; at run time the endpoint
        /// comes from the value restored by ReadFromStream.
        /// </summary>
        public CreateIncidentSimpleComponent()
        {
            if (DesignMode.IsInDesignMode)
            {
                Url.DefaultValue = "http://203.0.113.10/SD.IncidentManagementProcess/IncidentManagement.asmx";
            }
        }

        #region IN DATA MEMBERS

         /// <summary>
         /// Both the not-empty rule and the Int32 variable type apply to this value; Run casts the
         /// resolved value straight to int.
         /// </summary>
         [LogicBase.Core.Data.DataTypes.VariableOrValueNotEmptyRuleAttribute()]
        [VariableType(typeof(Int32), false, false)]
        [Category("Others")]
        public VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            set {
                _Timeout = value;
                IsValid(true);
            }
        }
       
        /// <summary>
        /// A radio-button choice; choosing UsageIsIgnore hides IncidentName through HideIfValueIs
        /// and makes Run send null, and RunValidation picks its message severity from this value.
        /// </summary>
        [DisplayName("IncidentName")]
        [Category("input params")]
        [PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        public WebParamUsageType Usage_Input_IncidentName
        {
            get { return _usage_Input_IncidentName; }
            set { 
                _usage_Input_IncidentName = value;
                IsValid(true);
            }
        }
        /// <summary>
        /// Hidden in the designer while Usage_Input_IncidentName is UsageIsIgnore; the stored value
        /// is kept but not sent.
        /// </summary>
        [Category("inputs")]
        [VariableType(typeof(String), false, false)]
        [HideIfValueIs("Usage_Input_IncidentName", WebParamUsageType.UsageIsIgnore)]
        public VariableOrValueDataType IncidentName
        {
            get { return _IncidentName; }
            set
            {
                _IncidentName = value;
                IsValid(true);
            }
        }

        
        /// <summary>
        /// Works like Usage_Input_IncidentName, but for IncidentDescription.
        /// </summary>
        [DisplayName("IncidentDescription")]
        [Category("input params")]
        [PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        public WebParamUsageType Usage_Input_IncidentDescription
        {
            get { return _usage_Input_IncidentDescription; }
            set { 
                _usage_Input_IncidentDescription = value;
                IsValid(true);
            }
        }
        /// <summary>
        /// Hidden while its usage is UsageIsIgnore; Run then sends null.
        /// </summary>
        [Category("inputs")]
        [VariableType(typeof(String), false, false)]
        [HideIfValueIs("Usage_Input_IncidentDescription", WebParamUsageType.UsageIsIgnore)]
        public VariableOrValueDataType IncidentDescription
        {
            get { return _IncidentDescription; }
            set
            {
                _IncidentDescription = value;
                IsValid(true);
            }
        }

        
        /// <summary>
        /// Works like Usage_Input_IncidentName, but for ContactEmail.
        /// </summary>
        [Category("input params")]
        [DisplayName("ContactEmail")]
        [PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        public WebParamUsageType Usage_Input_ContactEmail
        {
            get { return _usage_Input_ContactEmail; }
            set { 
                _usage_Input_ContactEmail = value;
                IsValid(true);
            }
        }
        /// <summary>
        /// Hidden while its usage is UsageIsIgnore; Run then sends null.
        /// </summary>
        [Category("inputs")]
        [VariableType(typeof(String), false, false)]
        [HideIfValueIs("Usage_Input_ContactEmail", WebParamUsageType.UsageIsIgnore)]
        public VariableOrValueDataType ContactEmail
        {
            get { return _ContactEmail; }
            set
            {
                _ContactEmail = value;
                IsValid(true);
            }
        }

        
        /// <summary>
        /// Works like Usage_Input_IncidentName, but for AffectedUserEmail.
        /// </summary>
        [DisplayName("AffectedUserEmail")]
        [Category("input params")]
        [PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        public WebParamUsageType Usage_Input_AffectedUserEmail
        {
            get { return _usage_Input_AffectedUserEmail; }
            set { 
                _usage_Input_AffectedUserEmail = value;
                IsValid(true);
            }
        }
        /// <summary>
        /// Hidden while its usage is UsageIsIgnore; Run then sends null.
        /// </summary>
        [Category("inputs")]
        [VariableType(typeof(String), false, false)]
        [HideIfValueIs("Usage_Input_AffectedUserEmail", WebParamUsageType.UsageIsIgnore)]
        public VariableOrValueDataType AffectedUserEmail
        {
            get { return _AffectedUserEmail; }
            set
            {
                _AffectedUserEmail = value;
                IsValid(true);
            }
        }

       


        
        /// <summary>
        /// Resolved on every run, so the endpoint may come from a process variable rather than a
        /// fixed string.
        /// </summary>
        [VariableType(typeof(String), false, false)]
        [Category("relative url")]
        [VariableOrValueNotEmptyRuleAttribute()]
        public VariableOrValueDataType Url
        {
            get { return _Url; }
            set { 
                _Url = value;
                IsValid(true);
            }
        }




        /// <summary>
        /// Has no not-empty rule, so it may be left blank; Run checks IsFilledIn before it resolves
        /// the token.
        /// </summary>
        [Category("Security")]
        [VariableType(typeof(ProxySecurityToken))]
        public VariableOrValueDataType SecurityToken
        {
            get { return _securityToken; }
            set
            {
                _securityToken = value;
                IsValid(true);
            }
        }
        #endregion
        #region OUT

        /// <summary>
        /// Also passed to the DataDefinition built in GetAddedData, so the declared output variable
        /// is nullable exactly when this is true.
        /// </summary>
        [PropertyIndex(0)]
        [Category("outputs")]
        public bool CanReturnNull
        {
            get { return _canReturnNull; }
            set { 
                _canReturnNull = value;
                IsValid(true);
            }
        }

        

        /// <summary>
        /// The name of the process-data variable that receives the service reply; it is a plain
        /// string, not a variable-or-value.
        /// </summary>
        private string _Result = "CreateIncidentSimpleComponentResult";
        /// <summary>
        /// StringNotEmptyRule flags an empty name; GetAddedData also declares nothing when the name
        /// is null or empty.
        /// </summary>
        [Category("outputs")]
        [StringNotEmptyRule()]
        [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        [VariableType(typeof(string), false, true)]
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
        #endregion
        #region VALIDATION
        /// <summary>
        /// Checks only the four inputs, and only when one is not filled in:
        /// UsageIsNotIgnoreAndMandatory adds a reason with the default break level,
        /// UsageIsNotIgnoreAndOptional adds an IgnoreableMessage, and UsageIsIgnore adds nothing.
        /// Url, Timeout and Result are checked through their rule attributes instead.
        /// </summary>
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList ir = new InvalidReasonsList();

            // For example, an empty IncidentName with Mandatory usage yields "'IncidentName' must
            // be filled in", tied to the IncidentName property.
            if (!_IncidentName.IsFilledIn())
            {
                if (_usage_Input_IncidentName == WebParamUsageType.UsageIsNotIgnoreAndMandatory)
                {
                    ir.Add(new InvalidReason(this, "'IncidentName' must be filled in", new string[] { "IncidentName" }));
                }
                else if (_usage_Input_IncidentName == WebParamUsageType.UsageIsNotIgnoreAndOptional)
                {
                    ir.Add(new InvalidReason(this, "'IncidentName' is empty", BreakLevel.IgnoreableMessage, new string[] { "IncidentName" }));
                }
            }
            if (!_IncidentDescription.IsFilledIn())
            {
                if (_usage_Input_IncidentDescription == WebParamUsageType.UsageIsNotIgnoreAndMandatory)
                {
                    ir.Add(new InvalidReason(this, "'IncidentDescription' must be filled in", new string[] { "IncidentDescription" }));
                }
                else if (_usage_Input_IncidentDescription == WebParamUsageType.UsageIsNotIgnoreAndOptional)
                {
                    ir.Add(new InvalidReason(this, "'IncidentDescription' is empty", BreakLevel.IgnoreableMessage, new string[] { "IncidentDescription" }));
                }
            }
            if (!_ContactEmail.IsFilledIn())
            {
                if (_usage_Input_ContactEmail == WebParamUsageType.UsageIsNotIgnoreAndMandatory)
                {
                    ir.Add(new InvalidReason(this, "'ContactEmail' must be filled in", new string[] { "ContactEmail" }));
                }
                else if (_usage_Input_ContactEmail == WebParamUsageType.UsageIsNotIgnoreAndOptional)
                {
                    ir.Add(new InvalidReason(this, "'ContactEmail' is empty", BreakLevel.IgnoreableMessage, new string[] { "ContactEmail" }));
                }
            }
            if (!_AffectedUserEmail.IsFilledIn())
            {
                if (_usage_Input_AffectedUserEmail == WebParamUsageType.UsageIsNotIgnoreAndMandatory)
                {
                    ir.Add(new InvalidReason(this, "'AffectedUserEmail' must be filled in", new string[] { "AffectedUserEmail" }));
                }
                else if (_usage_Input_AffectedUserEmail == WebParamUsageType.UsageIsNotIgnoreAndOptional)
                {
                    ir.Add(new InvalidReason(this, "'AffectedUserEmail' is empty", BreakLevel.IgnoreableMessage, new string[] { "AffectedUserEmail" }));
                }
            }

           

             // Returns an empty set when all four inputs are filled in or every empty one is
             // ignored.
             return ir.GetInvalidReasons();
        }
        #endregion
        #region STREAM

        /// <summary>
        /// Writes the base state first, then each field under its own key; the keys must match
        /// those read in ReadFromStream.
        /// </summary>
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);
            stream.AddValue("_canReturnNull", _canReturnNull);
            stream.AddValue("_Result", _Result);
            stream.AddValue("_usage_Input_IncidentName", _usage_Input_IncidentName);
            stream.AddValue("_IncidentName", _IncidentName);
            stream.AddValue("_usage_Input_IncidentDescription", _usage_Input_IncidentDescription);
            stream.AddValue("_IncidentDescription", _IncidentDescription);
            stream.AddValue("_usage_Input_ContactEmail", _usage_Input_ContactEmail);
            stream.AddValue("_ContactEmail", _ContactEmail);
            stream.AddValue("_usage_Input_AffectedUserEmail", _usage_Input_AffectedUserEmail);
            stream.AddValue("_AffectedUserEmail", _AffectedUserEmail);
            stream.AddValue("_securityToken", _securityToken);
        }

        /// <summary>
        /// Reads the base state first, matching the order of WriteToStream. _Url, _Timeout and
        /// _Result are read without a check, but every other field is read only when its key is
        /// present, so a stream without that key keeps the field's initializer default.
        /// </summary>
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            _Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
            _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
            // When the key is missing, CanReturnNull stays false, so a null reply fails the run.
            if (stream.ContainsValue("_canReturnNull")) _canReturnNull = stream.GetBoolean("_canReturnNull");
            _Result = (String)stream.GetValue("_Result", typeof(String));
            if (stream.ContainsValue("_usage_Input_IncidentName")) _usage_Input_IncidentName = (WebParamUsageType)stream.GetValue("_usage_Input_IncidentName", typeof(WebParamUsageType));
            if (stream.ContainsValue("_IncidentName")) _IncidentName = (VariableOrValueDataType)stream.GetValue("_IncidentName", typeof(VariableOrValueDataType));
            if (stream.ContainsValue("_usage_Input_IncidentDescription")) _usage_Input_IncidentDescription = (WebParamUsageType)stream.GetValue("_usage_Input_IncidentDescription", typeof(WebParamUsageType));
            if (stream.ContainsValue("_IncidentDescription")) _IncidentDescription = (VariableOrValueDataType)stream.GetValue("_IncidentDescription", typeof(VariableOrValueDataType));
            if (stream.ContainsValue("_usage_Input_ContactEmail")) _usage_Input_ContactEmail = (WebParamUsageType)stream.GetValue("_usage_Input_ContactEmail", typeof(WebParamUsageType));
            if (stream.ContainsValue("_ContactEmail")) _ContactEmail = (VariableOrValueDataType)stream.GetValue("_ContactEmail", typeof(VariableOrValueDataType));
            if (stream.ContainsValue("_usage_Input_AffectedUserEmail")) _usage_Input_AffectedUserEmail = (WebParamUsageType)stream.GetValue("_usage_Input_AffectedUserEmail", typeof(WebParamUsageType));
            if (stream.ContainsValue("_AffectedUserEmail")) _AffectedUserEmail = (VariableOrValueDataType)stream.GetValue("_AffectedUserEmail", typeof(VariableOrValueDataType));
            if (stream.ContainsValue("_securityToken")) _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));

        }
        
        #endregion
        #region Interface Implementation

        /// <summary>
        /// Declares at most one String variable, named by Result, and marks it nullable according
        /// to CanReturnNull. A null or empty Result gives an empty array.
        /// </summary>
        public LogicBase.Core.Data.DataDefinition[] GetAddedData()
        {
            List<DataDefinition> list = new List<DataDefinition>();

            if (Result != null && Result != "") // This is now an OUT param
            {
                list.Add(new DataDefinition(Result, typeof(String), false, CanReturnNull));
            }

            return list.ToArray();
        }

        #endregion
        #region Run
        /// <summary>
        /// Resolves and logs the four inputs in order, then the URL, timeout and token, and only
        /// then builds the proxy and calls it; each resolution reads the IData passed in, so values
        /// can differ from run to run.
        /// </summary>
        public override void Run(IData data)
        {
            try
            {
                // A typed null that replaces any input whose usage is UsageIsIgnore.
                object nullParam = null;
                // The value is resolved before the usage is checked, so GetValue runs even for an
                // ignored input, and its result is then discarded.
                String Input_IncidentName = (String)IncidentName.GetValue(data);
                if (_usage_Input_IncidentName != WebParamUsageType.UsageIsIgnore)
                {
                    {
                        if (base.IsDebugEnabled)
                        {
                            if (Input_IncidentName != null)
                                LogDebug(data, String.Format("Param {0} of type = {1} and value = {2}", "IncidentName", typeof(String), Input_IncidentName));
                            else
                                LogDebug(data, String.Format("Param {0} of type = {1} and value is NULL", "IncidentName", typeof(String)));
                        }
                    }
                }
                else
                {
                    // String is a reference type, so this check is false and the throw is not
                    // reached for these inputs.
                    if (typeof(String).IsValueType)
                        throw new Exception("ValueType webparam cannot be ignored");

                    // Whatever the configured value, an ignored input is sent to the service as
                    // null.
                    Input_IncidentName = (String)nullParam;
                }
                String Input_IncidentDescription = (String)IncidentDescription.GetValue(data);
                if (_usage_Input_IncidentDescription != WebParamUsageType.UsageIsIgnore)
                {
                    {
                        if (base.IsDebugEnabled)
                        {
                            if (Input_IncidentDescription != null)
                                LogDebug(data, String.Format("Param {0} of type = {1} and value = {2}", "IncidentDescription", typeof(String), Input_IncidentDescription));
                            else
                                LogDebug(data, String.Format("Param {0} of type = {1} and value is NULL", "IncidentDescription", typeof(String)));
                        }
                    }
                }
                else
                {
                    if (typeof(String).IsValueType)
                        throw new Exception("ValueType webparam cannot be ignored");

                    Input_IncidentDescription = (String)nullParam;
                }
                String Input_ContactEmail = (String)ContactEmail.GetValue(data);
                if (_usage_Input_ContactEmail != WebParamUsageType.UsageIsIgnore)
                {
                    {
                        if (base.IsDebugEnabled)
                        {
                            if (Input_ContactEmail != null)
                                LogDebug(data, String.Format("Param {0} of type = {1} and value = {2}", "ContactEmail", typeof(String), Input_ContactEmail));
                            else
                                LogDebug(data, String.Format("Param {0} of type = {1} and value is NULL", "ContactEmail", typeof(String)));
                        }
                    }
                }
                else
                {
                    if (typeof(String).IsValueType)
                        throw new Exception("ValueType webparam cannot be ignored");

                    Input_ContactEmail = (String)nullParam;
                }
                String Input_AffectedUserEmail = (String)AffectedUserEmail.GetValue(data);
                if (_usage_Input_AffectedUserEmail != WebParamUsageType.UsageIsIgnore)
                {
                    {
                        if (base.IsDebugEnabled)
                        {
                            if (Input_AffectedUserEmail != null)
                                LogDebug(data, String.Format("Param {0} of type = {1} and value = {2}", "AffectedUserEmail", typeof(String), Input_AffectedUserEmail));
                            else
                                LogDebug(data, String.Format("Param {0} of type = {1} and value is NULL", "AffectedUserEmail", typeof(String)));
                        }
                    }
                }
                else
                {
                    if (typeof(String).IsValueType)
                        throw new Exception("ValueType webparam cannot be ignored");

                    Input_AffectedUserEmail = (String)nullParam;
                }
                

                

                

                
                // A null or unconverted value would pass straight to proxy.Url; this method does
                // not check it.
                String url = (String)Url.GetValue(data);
                if (IsDebugEnabled)
                    LogDebug(data, "Url = " + url);

                // The unboxing cast needs an Int32 from GetValue; the VariableType attribute on
                // Timeout limits the designer to that type.
                int timeout = (int)Timeout.GetValue(data);
                if (IsDebugEnabled)
                    LogDebug(data, "Timeout = " + timeout);
                // Stays null unless a token is configured, so the call without one relies on
                // whatever ProxyFactory does with a null token.
                ProxySecurityToken securityToken = null;
                if (this._securityToken.IsFilledIn())
                {
                    securityToken = (ProxySecurityToken)this._securityToken.GetValue(data);
                }
                // The proxy is obtained with the token first; Url and Timeout are set on it after
                // that and before the call, so each run's values apply.
                IncidentManagement proxy = (IncidentManagement)ProxyFactory.GetProxy(typeof(IncidentManagement), securityToken);

                proxy.Url = url;
                proxy.Timeout = timeout;
                
                
                
                // The arguments are positional and must stay in this order: name, description,
                // contact email, affected user email.
                String ret = (String)proxy.CreateIncidentSimple(Input_IncidentName, Input_IncidentDescription, Input_ContactEmail, Input_AffectedUserEmail);


                

                

                

                
                // With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
                if ((ret) != null || CanReturnNull)
                {
                    // Stores the reply under the variable name held in Result, replacing any
                    // earlier value there.
                    data[Result] = ret;
                }
                else if (!CanReturnNull)
                {
                    // With error logging on, this error is logged here and then again by the catch
                    // block below, which rethrows it.
                    Exception exc = new Exception("Null return is not allowed");
                    if (base.IsErrorEnabled)
                        LogError(data, exc);
                    throw exc;
                }

                

                

                if (IsDebugEnabled)
                    LogDebug(data, "done!");
            }
            catch (Exception exc)
            {

                // Logs only the exception message and then rethrows with a bare throw, so the
                // original exception and its stack trace reach the caller of Run.
                if (IsErrorEnabled)
                    LogError(data, "Exception at Run method with message :" + exc.Message);

                throw;
            }
        }
        #endregion
    }
    
}
