/*
 * Wraps one call to the ListEmailTemplatesForServiceAndDataEventType operation of a rules data
 * service as a configurable workflow process component. Designer-set properties hold either
 * literal values or variable references for the service URL, the timeout, the two call inputs, an
 * optional security token and optional client-certificate lookup settings, and most setters re-run
 * validation. WriteToStream and ReadFromStream persist that configuration under fixed keys.
 * GetAddedData declares the output variable to the flow. Run resolves each setting against the
 * current data, builds the proxy, makes the call and stores the returned EmailTemplate array under
 * the Result name, logging and rethrowing any failure.
 */
namespace RulesDataServiceDynamicService
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Security.Cryptography.X509Certificates;
    using LogicBase.Core;
    using LogicBase.Core.Data;
    using LogicBase.Core.Data.DataTypes;
    using LogicBase.Core.PropertySheets;
    using LogicBase.Core.Security;
    using LogicBase.Core.Utilities;
    using LogicBase.Core.Utilities.DynamicType;
    using LogicBase.Core.Utilities.PropertySheets;
    using LogicBase.Framework;
    using LogicBase.Components.Default.Security;

    /// <summary>
    /// Implements the RulesDataService.ListEmailTemplatesForServiceAndDataEventType web service method
    /// </summary>
    [PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
    [PropertyPageJoin("Directory Service", new string[] { "Session" })]
    [PropertyPageOrder(new string[] { "Configuration", "Advanced", "Settings" })]
    [VirtuosoComponentDescription()]
    [PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" })]
    [PropertyPageJoin("Advanced", new string[] { "Others" })]
    [PropertyPageJoin("Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" })]
    public class ListEmailTemplatesForServiceAndDataEventTypeComponent : AbstractSinglePathProcessComponent, ISinglePathDataAdded
    {
        // Only in design mode does Url get a default local service address; at runtime its value
        // comes from the configuration loaded by ReadFromStream or from the property setter.
        public ListEmailTemplatesForServiceAndDataEventTypeComponent()
            : base()
        {
            if (LogicBase.Core.Utilities.DesignMode.IsInDesignMode)
            {
                Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
            }
        }

        // Backing field for UseClientCertificate; when true, RunValidation demands a FindValue and
        // Run attaches a certificate from the configured store to the proxy.
        private bool useClientCertificate = false;
        // Backing field for CanReturnNull; it decides whether Run accepts a null service reply,
        // and it is also the nullability flag that GetAddedData passes for the output variable.
        private bool _canReturnNull = false;

        /// <summary>
        /// Gets or sets the value for Timeout
        /// </summary>
        [Category("Others")]
        [VariableOrValueNotEmptyRule()]
        [VariableType(typeof(int))]
        public VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            // Setters of this kind call IsValid(true) so the designer's validation state follows
            // the new value; the StoreName, StoreLocation and FindType setters below do not make
            // this call.
            set { _Timeout = value; IsValid(true); }
        }

        // The default of 30000 applies until configured; Run casts the resolved value to int and
        // assigns it to the proxy's Timeout.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 30000);

        /// <summary>
        /// Gets or sets the value for Usage_Input_serviceId
        /// </summary>
        [DisplayName("serviceId")]
        [Category("input params")]
        [PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        public WebParamUsageType Usage_Input_serviceId
        {
            get { return _usage_Input_serviceId; }
            set { _usage_Input_serviceId = value; IsValid(true); }
        }

        // Usage mode for serviceId: Required makes an empty value a validation error, Optional
        // only a NoBreak notice, and Ignore hides the input and makes Run send null.
        private WebParamUsageType _usage_Input_serviceId = WebParamUsageType.Optional;

        /// <summary>
        /// Gets or sets the value for serviceId
        /// </summary>
        [Category("inputs")]
        [HideIfValueIs("Usage_Input_serviceId", LogicBase.Framework.WebParamUsageType.Ignore)]
        [VariableType(typeof(string))]
        public VariableOrValueDataType serviceId
        {
            get { return _serviceId; }
            set { _serviceId = value; IsValid(true); }
        }

        private VariableOrValueDataType _serviceId = new VariableOrValueDataType(typeof(string));

        /// <summary>
        /// Gets or sets the value for Usage_Input_dataEventType
        /// </summary>
        [DisplayName("dataEventType")]
        [Category("input params")]
        [PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        public WebParamUsageType Usage_Input_dataEventType
        {
            get { return _usage_Input_dataEventType; }
            set { _usage_Input_dataEventType = value; IsValid(true); }
        }

        // Same scheme for dataEventType, except that Ignore makes Run throw, because int is a
        // value type and cannot be sent as null.
        private WebParamUsageType _usage_Input_dataEventType = WebParamUsageType.Optional;

        /// <summary>
        /// Gets or sets the value for dataEventType
        /// </summary>
        [Category("inputs")]
        [HideIfValueIs("Usage_Input_dataEventType", LogicBase.Framework.WebParamUsageType.Ignore)]
        [VariableType(typeof(int))]
        public VariableOrValueDataType dataEventType
        {
            get { return _dataEventType; }
            set { _dataEventType = value; IsValid(true); }
        }

        // Run unboxes the resolved value with an (int) cast, so the variable or literal must yield
        // an int at runtime.
        private VariableOrValueDataType _dataEventType = new VariableOrValueDataType(typeof(int));

        /// <summary>
        /// Gets or sets the value for Url
        /// </summary>
        [VariableOrValueNotEmptyRule()]
        [Category("relative url")]
        [VariableType(typeof(string))]
        public VariableOrValueDataType Url
        {
            get { return _Url; }
            set { _Url = value; IsValid(true); }
        }

        // No default is set here; VariableOrValueNotEmptyRule on the property flags it when left
        // unset, and Run assigns the resolved string to the proxy Url.
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));

        /// <summary>
        /// Gets or sets the security token.
        /// </summary>
        /// <value>The security token.</value>
        [Category("Security")]
        [VariableType(typeof(ProxySecurityToken))]
        public VariableOrValueDataType SecurityToken
        {
            get { return _securityToken; }
            set { _securityToken = value; IsValid(true); }
        }

        // Optional; Run resolves it only when it is filled in, otherwise the proxy is requested
        // with a null token.
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));

        /// <summary>
        /// Gets or sets whether a client certificate is used.
        /// </summary>
        /// <value>True if a client certificate is used.</value>
        [PropertyIndex(0)]
        [Category("Client Certificate")]
        public bool UseClientCertificate
        {
            get { return useClientCertificate; }
            set { useClientCertificate = value; IsValid(true); }
        }

        /// <summary>
        /// Gets or sets the store name.
        /// </summary>
        /// <value>The store name.</value>
        [HideIfValueIs("UseClientCertificate", false)]
        [PropertyIndex(1)]
        [Category("Client Certificate")]
        public StoreName StoreName
        {
            get { return _StoreName; }
            set { _StoreName = value; }
        }

        // StoreName, StoreLocation and FindType together choose the X509Store and the search
        // method Run uses; they are plain enums rather than variables, so they are fixed at design
        // time.
        private StoreName _StoreName = StoreName.My;

        /// <summary>
        /// Gets or sets the store location.
        /// </summary>
        /// <value>The store location.</value>
        [HideIfValueIs("UseClientCertificate", false)]
        [PropertyIndex(2)]
        [Category("Client Certificate")]
        public StoreLocation StoreLocation
        {
            get { return _StoreLocation; }
            set { _StoreLocation = value; }
        }

        private StoreLocation _StoreLocation = StoreLocation.CurrentUser;

        /// <summary>
        /// Gets or sets the type of the find.
        /// </summary>
        /// <value>The type of the find.</value>
        [HideIfValueIs("UseClientCertificate", false)]
        [PropertyIndex(3)]
        [Category("Client Certificate")]
        public X509FindType FindType
        {
            get { return _FindType; }
            set { _FindType = value; }
        }

        private X509FindType _FindType = X509FindType.FindBySubjectName;

        /// <summary>
        /// Gets or sets the find value.
        /// </summary>
        /// <value>The find value.</value>
        [HideIfValueIs("UseClientCertificate", false)]
        [PropertyIndex(4)]
        [VariableType(typeof(string))]
        [Category("Client Certificate")]
        public VariableOrValueDataType FindValue
        {
            get { return _FindValue; }
            set { _FindValue = value; IsValid(true); }
        }

        // Resolved against the run data and passed as the search value to
        // X509Certificate2Collection.Find, together with the FindType above.
        private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(string));

        /// <summary>
        /// If null is allowed as result
        /// </summary>
        /// <value></value>
        [PropertyIndex(0)]
        [Category("outputs")]
        public bool CanReturnNull
        {
            get { return _canReturnNull; }
            set { _canReturnNull = value; IsValid(true); }
        }

        /// <summary>
        /// Result name
        /// </summary>
        /// <value></value>
        [VariableType(typeof(EmailTemplate), true, true)]
        [Category("outputs")]
        [StringNotEmptyRule()]
        [System.ComponentModel.Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string Result
        {
            get { return _Result; }
            set { _Result = value; IsValid(true); }
        }

        // Default name of the data variable that receives the result array; StringNotEmptyRule on
        // the property rejects clearing it.
        private string _Result = "ListEmailTemplatesForServiceAndDataEventTypeComponentResult";

        
            // Validation check
        protected override InvalidReason[] RunValidation()
        {
            // Reasons are gathered across all checks, so every problem is reported together
            // instead of stopping at the first one.
            InvalidReasonsList invalidReasons = new InvalidReasonsList();
            if (useClientCertificate)
            {
                // A missing FindValue counts only when certificates are enabled, and it is raised
                // at BreakFlow level.
                if (_FindValue == null || (!_FindValue.IsFilledIn()))
                {
                    invalidReasons.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.BreakFlow, new string[] { "FindValue" }));
                }
            }
            // For an unfilled serviceId, Required adds an error, Optional adds a NoBreak notice,
            // and Ignore adds nothing.
            if (false == _serviceId.IsFilledIn())
            {
                if (_usage_Input_serviceId == WebParamUsageType.Required)
                {
                    invalidReasons.Add(new InvalidReason(this, "'serviceId' must be filled in", new string[] { "serviceId" }));
                }
                else if (_usage_Input_serviceId == WebParamUsageType.Optional)
                {
                    invalidReasons.Add(new InvalidReason(this, "'serviceId' is empty", BreakLevel.NoBreak, new string[] { "serviceId" }));
                }
            }
            // Same three-way check as for serviceId, applied to dataEventType and its usage mode.
            if (false == _dataEventType.IsFilledIn())
            {
                if (_usage_Input_dataEventType == WebParamUsageType.Required)
                {
                    invalidReasons.Add(new InvalidReason(this, "'dataEventType' must be filled in", new string[] { "dataEventType" }));
                }
                else if (_usage_Input_dataEventType == WebParamUsageType.Optional)
                {
                    invalidReasons.Add(new InvalidReason(this, "'dataEventType' is empty", BreakLevel.NoBreak, new string[] { "dataEventType" }));
                }
            }
            return invalidReasons.GetInvalidReasons();
        }

        /// <summary>
        /// Writes the information for this component to a IObjectWriteStream object
        /// </summary>
        /// <param name="stream">IObjectWriteStream object to write to</param>
        public override void WriteToStream(ObjectWriteStream stream)
        {
            // Base state is written first, then each field under a fixed key; ReadFromStream looks
            // up these same keys, so renaming one here without changing it there loses that value
            // on load.
            base.WriteToStream(stream);
            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);
            stream.AddValue("_canReturnNull", _canReturnNull);
           
            stream.AddValue("_Result", _Result);
            stream.AddValue("_usage_Input_serviceId", _usage_Input_serviceId);
            stream.AddValue("_serviceId", _serviceId);
            stream.AddValue("_usage_Input_dataEventType", _usage_Input_dataEventType);
            stream.AddValue("_dataEventType", _dataEventType);
            // The certificate keys and useClientCertificate have no underscore prefix, unlike the
            // keys above; ReadFromStream reads them by these exact names.
            stream.AddValue("StoreName", _StoreName);
            stream.AddValue("StoreLocation", _StoreLocation);
            stream.AddValue("FindType", _FindType);
            stream.AddValue("FindValue", _FindValue);
            stream.AddValue("useClientCertificate", useClientCertificate);
            stream.AddValue("_securityToken", _securityToken);
        }

        /// <summary>
        /// Reads the information for this component from a IObjectReadStream object
        /// </summary>
        /// <param name="stream">IObjectReadStream object to read from</param>
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            // _Url, _Timeout and _Result are read unconditionally, unlike the fields below, which
            // are read only when their key is present.
            _Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
            _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
            // Each guarded read leaves the field at its initializer default when the key is
            // absent; for example, a stream without useClientCertificate keeps certificates off,
            // and one without StoreName keeps StoreName.My.
            if (stream.ContainsValue("_canReturnNull"))
            {
                _canReturnNull = stream.GetBoolean("_canReturnNull");
            }
            _Result = (string)stream.GetValue("_Result", typeof(string));
            if (stream.ContainsValue("_usage_Input_serviceId"))
            {
                _usage_Input_serviceId = (WebParamUsageType)stream.GetValue("_usage_Input_serviceId", typeof(WebParamUsageType));
            }
            if (stream.ContainsValue("_serviceId"))
            {
                _serviceId = (VariableOrValueDataType)stream.GetValue("_serviceId", typeof(VariableOrValueDataType));
            }
            if (stream.ContainsValue("_usage_Input_dataEventType"))
            {
                _usage_Input_dataEventType = (WebParamUsageType)stream.GetValue("_usage_Input_dataEventType", typeof(WebParamUsageType));
            }
            if (stream.ContainsValue("_dataEventType"))
            {
                _dataEventType = (VariableOrValueDataType)stream.GetValue("_dataEventType", typeof(VariableOrValueDataType));
            }
            if (stream.ContainsValue("StoreName"))
            {
                _StoreName = stream.GetValue<StoreName>("StoreName");
            }
            if (stream.ContainsValue("StoreLocation"))
            {
                _StoreLocation = stream.GetValue<StoreLocation>("StoreLocation");
            }
            if (stream.ContainsValue("FindType"))
            {
                _FindType = stream.GetValue<X509FindType>("FindType");
            }
            if (stream.ContainsValue("FindValue"))
            {
                _FindValue = stream.GetValue<VariableOrValueDataType>("FindValue");
            }
            if (stream.ContainsValue("useClientCertificate"))
            {
                useClientCertificate = stream.GetBoolean("useClientCertificate");
            }
            if (stream.ContainsValue("_securityToken"))
            {
                _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
            }
        }

        #region ISinglePathDataAdded Members

        public DataDefinition[] GetAddedData()
        {
            List<DataDefinition> addedData = new List<DataDefinition>();
            // With a null or empty Result no variable is declared and an empty array is returned;
            // otherwise a single EmailTemplate definition is returned, its nullability following
            // CanReturnNull.
            if (Result != null && Result != "")
            {
                addedData.Add(new DataDefinition(Result, typeof(EmailTemplate), true, CanReturnNull));
            }
            return addedData.ToArray();
        }

        #endregion
        #region implementation for LogicBase.Core.AbstractSinglePathProcessComponent
        /// <summary>
        /// Runs the connection
        /// </summary>
        /// <param name="data">The Data object to input and output data from</param>
        public override void Run(LogicBase.Core.Data.IData data)
        {
            // Every exception inside this block, including the ones thrown deliberately below,
            // passes through the catch at the end, which logs it and rethrows.
            try
            {
                object obj = null;
                // This local hides the _serviceId field for the rest of Run; the value is resolved
                // before the usage check, so even an ignored input is read from data first.
                string _serviceId = (string)serviceId.GetValue(data);
                if (_usage_Input_serviceId != WebParamUsageType.Ignore)
                {
                    if (IsDebugEnabled)
                    {
                        if (_serviceId != null)
                        {
                            LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "serviceId", typeof(string), _serviceId));
                        }
                        else
                        {
                            LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "serviceId", typeof(string)));
                        }
                    }
                }
                else
                {
                    // string is a reference type, so this branch does not throw, and the ignored
                    // serviceId is replaced by null taken from obj.
                    if (typeof(string).IsValueType)
                    {
                        throw new Exception("ValueType webparam cannot be ignored");
                    }
                    _serviceId = (string)obj;
                }
                // The (int) unbox needs the resolved value to be a boxed int; in the ignored
                // branch int is always a value type, so that path always throws before obj is
                // cast.
                int _dataEventType = (int)dataEventType.GetValue(data);
                if (_usage_Input_dataEventType != WebParamUsageType.Ignore)
                {
                    if (IsDebugEnabled)
                    {
                        LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "dataEventType", typeof(int), _dataEventType));
                    }
                }
                else
                {
                    if (typeof(int).IsValueType)
                    {
                        throw new Exception("ValueType webparam cannot be ignored");
                    }
                    _dataEventType = (int)obj;
                }

                // Url and Timeout are resolved against the data on every run, so variable-bound
                // values can differ from one run to the next.
                string _Url = (string)Url.GetValue(data);
                if (IsDebugEnabled)
                {
                    LogDebug(data, "Url = " + _Url);
                }

                int _Timeout = (int)Timeout.GetValue(data);
                if (IsDebugEnabled)
                {
                    LogDebug(data, "Timeout = " + _Timeout);
                }


                // The field is reached through this because the local declared here hides it; the
                // token stays null unless the property is filled in.
                ProxySecurityToken _securityToken = null;
                if (this._securityToken.IsFilledIn())
                {
                    _securityToken = (ProxySecurityToken)this._securityToken.GetValue(data);
                }
                // ProxyFactory builds the service proxy with the token, and the result is cast to
                // RulesDataService before Url and Timeout are set on it.
                RulesDataService _RulesDataService = (RulesDataService)LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(RulesDataService), _securityToken);

                _RulesDataService.Url = _Url;
                _RulesDataService.Timeout = _Timeout;
                if (useClientCertificate)
                {
                    // The store opens read-only, and Find with validOnly set to true returns only
                    // certificates that pass validation; the first match is attached, and no match
                    // aborts the run with an exception.
                    X509Store store = new X509Store(StoreName, StoreLocation);
                    store.Open(OpenFlags.ReadOnly);
                    X509Certificate2Collection certificates = store.Certificates.Find(FindType, FindValue.GetValue(data), true);
                    if (certificates.Count < 1)
                    {
                        throw new Exception("Client Certificate is not found!");
                    }
                    _RulesDataService.ClientCertificates.Add(certificates[0]);
                }

                // The arguments are the locals resolved above, so an ignored serviceId arrives
                // here as null.
                EmailTemplate[] result = _RulesDataService.ListEmailTemplatesForServiceAndDataEventType(_serviceId, _dataEventType  );
                // With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
                if (result != null || this.CanReturnNull)
                {
                    data[this.Result] = result;
                }
                else
                {
                    // Reached only for a null reply while CanReturnNull is false; the error is
                    // logged here and then rethrown, so the catch below logs its message as well.
                    if (!this.CanReturnNull)
                    {
                        Exception ex = new Exception("Null return is not allowed");
                        if (IsErrorEnabled)
                        {
                            LogError(data, ex);
                        }
                        throw ex;
                    }
                }

                if (IsDebugEnabled)
                {
                    LogDebug(data, "done!");
                }
            }
            catch (Exception exp)
            {
                // throw without an operand rethrows the same exception with its stack trace
                // intact, so the caller sees the original failure after it has been logged.
                if (IsErrorEnabled)
                {
                    LogError(data, "Exception at Run method with message :" + exp.Message);
                }
                throw;
            }
        }
        #endregion
    }
}
