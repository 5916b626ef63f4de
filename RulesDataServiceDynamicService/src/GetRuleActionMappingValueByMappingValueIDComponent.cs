/*
 * Calls the GetRuleActionMappingValueByMappingValueID operation on a RulesDataService proxy as a
 * workflow step, and stores the reply in the process data under the variable name held in Result.
 * Designer properties hold the service URL, the timeout, two string inputs each with a usage mode,
 * an optional security token and optional client-certificate lookup settings, and most setters
 * rerun validation. RunValidation turns empty inputs into reasons according to their usage mode.
 * WriteToStream and ReadFromStream persist the settings under matching keys, and GetAddedData
 * announces the output variable to later steps. Run resolves every value against the current data,
 * configures the proxy, makes the call, and then either writes the reply or rejects a null reply.
 */
namespace RulesDataServiceDynamicService
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Security.Cryptography.X509Certificates;
    using LogicBase.Components.Default.Security;
    using LogicBase.Core;
    using LogicBase.Core.Data;
    using LogicBase.Core.Data.DataTypes;
    using LogicBase.Core.Data.TypeEditors;
    using LogicBase.Core.Utilities;
    using LogicBase.Core.Utilities.PropertySheets;
    using LogicBase.Core.Utilities.DynamicType;
    using LogicBase.Core.PropertySheets;
    using LogicBase.Framework;
    using LogicBase.Core.Security;

    /// <summary>
    /// The PropertyPageJoin attributes merge the Category names used on the properties below into
    /// combined designer pages, so editing a Category string moves that property to a different
    /// page.
    /// </summary>
    [VirtuosoComponentDescription]
    [PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
    [PropertyPageJoin("Directory Service", new string[] { "Session" })]
    [PropertyPageOrder("Configuration", "Advanced", "Settings")]
    [PropertyPageJoin("Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" })]
    [PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" })]
    [PropertyPageJoin("Advanced", new string[] { "Others" })]
    public class GetRuleActionMappingValueByMappingValueIDComponent : AbstractSinglePathProcessComponent, IStorable, ISinglePathDataAdded, ISinglePathComponent, IOrchestrationComponent, IValidWithNofication, IValid
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public GetRuleActionMappingValueByMappingValueIDComponent()
        {
            // The default URL is only filled in while the component is being designed; at runtime
            // Url keeps whatever was configured or persisted.
            if (DesignMode.IsInDesignMode)
            {
                this.Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
            }

        }

        #region Private_Fields

        // Run hands this value to proxy.Timeout after casting it to int, so the default of 30000
        // reaches the proxy unchanged.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 30000);

        // Selected is the default usage: an empty sessionID then gives only a Level0 reason, while
        // Mandatory gives a stronger reason and Ignore sends null in Run.
        private WebParamUsageType _usage_Input_sessionID = WebParamUsageType.Selected;
        private VariableOrValueDataType _sessionID = new VariableOrValueDataType(typeof(string));
        private WebParamUsageType _usage_Input_mappingValueId = WebParamUsageType.Selected;
        private VariableOrValueDataType _mappingValueId = new VariableOrValueDataType(typeof(string));

        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));

        // Optional; Run resolves it only when it is filled in, and otherwise gives ProxyFactory a
        // null token.
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));

        // These four lookup settings are read only when useClientCertificate is true, both in
        // RunValidation and in Run.
        private StoreName _StoreName = StoreName.My;
        private StoreLocation _StoreLocation = StoreLocation.CurrentUser;
        private X509FindType _FindType = X509FindType.FindBySubjectName;
        private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(string));
        private bool useClientCertificate;

        // False by default, so a null reply from the service makes Run throw unless this is
        // switched on.
        private bool _canReturnNull;
        // Holds the name of the data variable that receives the reply, not the reply itself;
        // GetAddedData and Run both key on it.
        private string _Result = "GetRuleActionMappingValueByMappingValueIDComponentResult";

        #endregion


        [VariableOrValueNotEmptyRule]
        [VariableType(typeof(int))]
        [System.ComponentModel.Category("Others")]
        public VariableOrValueDataType Timeout
        {
            get { return (_Timeout); }
            set
            {
                _Timeout = value;
                // Rerunning validation after the assignment keeps the designer's invalid reasons
                // in step with the new value.
                IsValid(true);
            }
        }

        [System.ComponentModel.Category("input params")]
        [PropertyEditor(typeof(RadioButtonGroup))]
        [DisplayName("sessionID")]
        public WebParamUsageType Usage_Input_sessionID
        {
            get { return (_usage_Input_sessionID); }
            set
            {
                _usage_Input_sessionID = value;
                IsValid(true);
            }
        }
        // HideIfValueIs hides this input when its usage is Ignore, which matches Run replacing the
        // value with null in that case.
        [System.ComponentModel.Category("inputs")]
        [HideIfValueIs("Usage_Input_sessionID", WebParamUsageType.Ignore)]
        [VariableType(typeof(string))]
        public VariableOrValueDataType sessionID
        {
            get { return (_sessionID); }
            set
            {
                _sessionID = value;
                IsValid(true);
            }
        }
        [System.ComponentModel.Category("input params")]
        [PropertyEditor(typeof(RadioButtonGroup))]
        [DisplayName("mappingValueId")]
        public WebParamUsageType Usage_Input_mappingValueId
        {
            get { return (_usage_Input_mappingValueId); }
            set
            {
                _usage_Input_mappingValueId = value;
                IsValid(true);
            }
        }
        [System.ComponentModel.Category("inputs")]
        [HideIfValueIs("Usage_Input_mappingValueId", WebParamUsageType.Ignore)]
        [VariableType(typeof(string))]
        public VariableOrValueDataType mappingValueId
        {
            get { return (_mappingValueId); }
            set
            {
                _mappingValueId = value;
                IsValid(true);
            }
        }

        // The not-empty rule makes a missing Url a validation problem, because Run assigns this
        // value straight to proxy.Url.
        [VariableType(typeof(string))]
        [VariableOrValueNotEmptyRule]
        [System.ComponentModel.Category("relative url")]
        public VariableOrValueDataType Url
        {
            get { return (_Url); }
            set
            {
                _Url = value;
                IsValid(true);
            }
        }

        /// <summary>
        /// The ProxySecurityToken to be processed before executing web service proxy call
        /// </summary>
        [System.ComponentModel.Category("Security")]
        [VariableType(typeof(ProxySecurityToken))]
        public VariableOrValueDataType SecurityToken
        {
            get { return (_securityToken); }
            set { _securityToken = (value); IsValid(true); }
        }

        // Switching this on reveals the four certificate properties below, and it makes
        // RunValidation require FindValue.
        [System.ComponentModel.Category("Client Certificate")]
        [PropertyIndex(0)]
        public bool UseClientCertificate
        {
            get { return (useClientCertificate); }
            set
            {
                useClientCertificate = value;
                IsValid(true);
            }
        }

        [System.ComponentModel.Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
        [PropertyIndex(1)]
        public StoreName StoreName
        {
            get { return (_StoreName); }
            set
            {
                // No revalidation here: RunValidation looks only at FindValue among the
                // certificate settings, so a new store name cannot change the reasons.
                _StoreName = value;
            }
        }

        [System.ComponentModel.Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
        [PropertyIndex(2)]
        public StoreLocation StoreLocation
        {
            get { return (_StoreLocation); }
            set
            {
                _StoreLocation = value;
            }
        }

        [System.ComponentModel.Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
        [PropertyIndex(3)]
        public X509FindType FindType
        {
            get { return (_FindType); }
            set
            {
                _FindType = value;
            }
        }

        [System.ComponentModel.Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
        [VariableType(typeof(string))]
        [PropertyIndex(4)]
        public VariableOrValueDataType FindValue
        {
            get { return (_FindValue); }
            set
            {
                _FindValue = value;
                IsValid(true);
            }
        }

        // Also passed as the nullability flag of the DataDefinition built in GetAddedData, so
        // later steps learn whether Result may hold null.
        [PropertyIndex(0)]
        [System.ComponentModel.Category("outputs")]
        public bool CanReturnNull
        {
            get { return (_canReturnNull); }
            set
            {
                _canReturnNull = value;
                IsValid(true);
            }
        }

        // Chosen with a variable editor restricted to RuleActionMappingValues; StringNotEmptyRule
        // flags an empty name, and with no name GetAddedData declares nothing.
        [System.ComponentModel.Category("outputs")]
        [System.ComponentModel.Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [VariableType(typeof(RuleActionMappingValues), false, true)]
        [StringNotEmptyRule]
        public string Result
        {
            get { return (_Result); }
            set
            {
                _Result = value;
                IsValid(true);
            }
        }

        // Collects reasons only for the certificate lookup and the two inputs; the rule attributes
        // on the properties cover Url, Timeout and Result.
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList invalidReasons = new InvalidReasonsList();


            if (useClientCertificate)
            {
                // The null check comes first because ReadFromStream can replace _FindValue with
                // whatever the stream holds under FindValue.
                if (_FindValue == null || !_FindValue.IsFilledIn())
                {
                    invalidReasons.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.Level1, "FindValue"));
                }
            }

            // For example, an empty sessionID set to Mandatory adds "must be filled in" with no
            // explicit break level, Selected adds the Level0 "is empty" reason, and Ignore adds
            // nothing.
            if (!_sessionID.IsFilledIn())
            {
                if (_usage_Input_sessionID == WebParamUsageType.Mandatory)
                {
                    invalidReasons.Add(new InvalidReason(this, "'sessionID' must be filled in", "sessionID"));
                }
                else if (_usage_Input_sessionID == WebParamUsageType.Selected)
                {
                    invalidReasons.Add(new InvalidReason(this, "'sessionID' is empty", BreakLevel.Level0, "sessionID"));
                }
            }
            // Same three-way rule as sessionID, applied to mappingValueId and its own usage
            // setting.
            if (!_mappingValueId.IsFilledIn())
            {
                if (_usage_Input_mappingValueId == WebParamUsageType.Mandatory)
                {
                    invalidReasons.Add(new InvalidReason(this, "'mappingValueId' must be filled in", "mappingValueId"));
                }
                else if (_usage_Input_mappingValueId == WebParamUsageType.Selected)
                {
                    invalidReasons.Add(new InvalidReason(this, "'mappingValueId' is empty", BreakLevel.Level0, "mappingValueId"));
                }
            }
            return invalidReasons.GetInvalidReasons();
        }


        // The keys written here must match the ones ReadFromStream looks up, or a setting falls
        // back to its field default after loading.
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);
            stream.AddValue("_canReturnNull", (bool)_canReturnNull);
            stream.AddValue("_Result", (string)_Result);
            stream.AddValue("_usage_Input_sessionID", _usage_Input_sessionID);
            stream.AddValue("_sessionID", _sessionID);
            stream.AddValue("_usage_Input_mappingValueId", _usage_Input_mappingValueId);
            stream.AddValue("_mappingValueId", _mappingValueId);
            stream.AddValue("StoreName", this._StoreName);
            stream.AddValue("StoreLocation", this._StoreLocation);
            stream.AddValue("FindType", this._FindType);
            // Written through the property, which returns the same _FindValue field that the other
            // keys would name directly.
            stream.AddValue("FindValue", this.FindValue);
            stream.AddValue("useClientCertificate", this.useClientCertificate);
            stream.AddValue("_securityToken", this._securityToken);
        }

        // _Url, _Timeout and _Result are read unconditionally; every other key is guarded by
        // ContainsValue, so a stream lacking it leaves that field at its initializer default.
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            this._Url = ((VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType)));
            this._Timeout = ((VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType)));
            // When the key is absent, _canReturnNull stays false, so null replies are rejected.
            if (stream.ContainsValue("_canReturnNull"))
            {
                this._canReturnNull = (bool)stream.GetBoolean("_canReturnNull");
            }
            this._Result = ((string)stream.GetValue("_Result", typeof(string)));
            if (stream.ContainsValue("_usage_Input_sessionID"))
            {
                this._usage_Input_sessionID = ((WebParamUsageType)stream.GetValue("_usage_Input_sessionID", typeof(WebParamUsageType)));
            }
            if (stream.ContainsValue("_sessionID"))
            {
                this._sessionID = ((VariableOrValueDataType)stream.GetValue("_sessionID", typeof(VariableOrValueDataType)));
            }
            if (stream.ContainsValue("_usage_Input_mappingValueId"))
            {
                this._usage_Input_mappingValueId = ((WebParamUsageType)stream.GetValue("_usage_Input_mappingValueId", typeof(WebParamUsageType)));
            }
            if (stream.ContainsValue("_mappingValueId"))
            {
                this._mappingValueId = ((VariableOrValueDataType)stream.GetValue("_mappingValueId", typeof(VariableOrValueDataType)));
            }

            if (stream.ContainsValue("StoreName"))
            {
                this._StoreName = (stream.GetValue<StoreName>("StoreName"));
            }
            if (stream.ContainsValue("StoreLocation"))
            {
                this._StoreLocation = (stream.GetValue<StoreLocation>("StoreLocation"));
            }
            if (stream.ContainsValue("FindType"))
            {
                this._FindType = (stream.GetValue<X509FindType>("FindType"));
            }
            if (stream.ContainsValue("FindValue"))
            {
                this._FindValue = (stream.GetValue<VariableOrValueDataType>("FindValue"));
            }
            if (stream.ContainsValue("useClientCertificate"))
            {
                this.useClientCertificate = (bool)stream.GetBoolean("useClientCertificate");
            }
            if (stream.ContainsValue("_securityToken"))
            {
                this._securityToken = ((VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType)));
            }
        }

        #region ISinglePathDataAdded Members

        // Returns an empty array when Result is null or empty; otherwise it returns one definition
        // named by Result and typed RuleActionMappingValues.
        public DataDefinition[] GetAddedData()
        {
            List<DataDefinition> dataDefs = new List<DataDefinition>();
            if (Result != null && Result != "")
            {
                dataDefs.Add(new DataDefinition(Result, typeof(RuleActionMappingValues), false, this.CanReturnNull));
            }
            return dataDefs.ToArray();
        }

        #endregion

        // Inputs, URL, timeout and token are all resolved from data before the call, so a
        // resolution failure surfaces before any request is sent.
        public override void Run(LogicBase.Core.Data.IData data)
        {
            try
            {
                // Starts as null, and the Ignore branches copy it into the input, so an ignored
                // parameter is sent to the service as null.
                object getRuleActionMappingValueByMappingValueIDResult = null;
                //built-in input parameter
                string _inputsessionID = (string)sessionID.GetValue(data);
                // The value is already resolved above even when the usage is Ignore; it is only
                // discarded in the else branch.
                if (_usage_Input_sessionID != WebParamUsageType.Ignore)
                {
                    if (IsDebugEnabled)
                    {
                        if (_inputsessionID != null)
                        {
                            LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "sessionID", typeof(string), _inputsessionID));
                        }
                        else
                        {
                            LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "sessionID", typeof(string)));
                        }
                    }
                }
                else
                {
                    // string is a reference type, so this guard never throws here and the ignored
                    // parameter simply becomes null.
                    if (typeof(string).IsValueType) { throw new Exception("ValueType webparam cannot be ignored"); }
                    _inputsessionID = ((string)(getRuleActionMappingValueByMappingValueIDResult));
                }
                //built-in input parameter
                string _inputmappingValueId = (string)mappingValueId.GetValue(data);
                if (_usage_Input_mappingValueId != WebParamUsageType.Ignore)
                {
                    if (IsDebugEnabled)
                    {
                        if (_inputmappingValueId != null)
                        {
                            LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "mappingValueId", typeof(string), _inputmappingValueId));
                        }
                        else
                        {
                            LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "mappingValueId", typeof(string)));
                        }
                    }
                }
                else
                {
                    if (typeof(string).IsValueType) { throw new Exception("ValueType webparam cannot be ignored"); }
                    _inputmappingValueId = ((string)(getRuleActionMappingValueByMappingValueIDResult));
                }

                string _Url_Value = (string)Url.GetValue(data);
                if (IsDebugEnabled) { LogDebug(data, "Url = " + _Url_Value); }
                // The cast assumes Timeout resolves to a boxed int, which its VariableType(int)
                // attribute asks the designer to ensure.
                int _Timeout_Value = (int)Timeout.GetValue(data);
                if (IsDebugEnabled) { LogDebug(data, "Timeout = " + _Timeout_Value.ToString()); }

                ProxySecurityToken proxySecurityToken = null;
                // Resolving the token only when filled in avoids reading an unset variable; the
                // factory then receives null.
                if (_securityToken.IsFilledIn())
                {
                    proxySecurityToken = (ProxySecurityToken)_securityToken.GetValue(data);
                }
                //create proxy object
                RulesDataService proxy = (RulesDataService)ProxyFactory.GetProxy(typeof(RulesDataService), proxySecurityToken);
                proxy.Url = _Url_Value;
                proxy.Timeout = _Timeout_Value;
                X509Store x509store;
                X509Certificate2Collection x509certCollection;
                // Find is called with validOnly true, so only certificates that pass validation
                // match; if none match the run fails, and otherwise the first match is attached.
                if (this.useClientCertificate)
                {
                    x509store = new X509Store(this.StoreName, this.StoreLocation);
                    x509store.Open(OpenFlags.ReadOnly);
                    x509certCollection = x509store.Certificates.Find(this.FindType, this.FindValue.GetValue(data), true);
                    if (x509certCollection.Count < 1)
                    {
                        throw new Exception("Client Certificate is not found!");
                    }
                    proxy.ClientCertificates.Add(x509certCollection[0]);
                }
                // The two inputs are passed in the order the service operation declares them:
                // session first, then mapping value id.
                getRuleActionMappingValueByMappingValueIDResult = proxy.GetRuleActionMappingValueByMappingValueID(_inputsessionID, _inputmappingValueId);
                // With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
                if (getRuleActionMappingValueByMappingValueIDResult != null || CanReturnNull)
                {
                    // The reply is written under the variable name held in Result, which is the
                    // name GetAddedData announced to later steps.
                    data[Result] = getRuleActionMappingValueByMappingValueIDResult;
                }
                else if (!CanReturnNull)
                {
                    // Logged before being thrown so that the error level records the rejection as
                    // well as the message logged by the catch block.
                    Exception nullReturnException = new Exception("Null return is not allowed");
                    if (IsErrorEnabled) { LogError(data, nullReturnException); }
                    throw (nullReturnException);
                }
                if (IsDebugEnabled) { LogDebug(data, "done!"); }


            }
            catch (Exception ex)
            {
                // Logs only the message and then rethrows with throw; so the caller still sees the
                // original exception and stack trace.
                if (IsErrorEnabled) { LogError(data, "Exception at Run method with message :" + ex.Message); }
                throw;
            }
        }

    }
}
