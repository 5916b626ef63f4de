/*
 * Calls the loginUser operation of a rules data web service as one step in a process, and stores
 * the returned string in process data. The properties set the service URL, the timeout, an
 * optional security token, an optional client certificate lookup, and how each of the two inputs
 * is used. Most setters call base.IsValid(true), so validity is checked again after a change.
 * RunValidation reports missing inputs according to each usage mode, and WriteToStream and
 * ReadFromStream persist the settings under matching keys. GetAddedData declares the output
 * variable named by Result, and Run resolves every value against live data, builds the proxy,
 * attaches a certificate if one is needed, calls the service and writes the reply.
 */
namespace RulesDataServiceDynamicService
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Security.Cryptography.X509Certificates;
    using LogicBase.Core.Data.DataTypes;
    using LogicBase.Core.Data.TypeEditors;
    using LogicBase.Components.Default.Security;
    using LogicBase.Core;
    using LogicBase.Core.PropertySheets;
    using LogicBase.Core.Utilities;
    using LogicBase.Core.Utilities.DynamicType;
    using LogicBase.Core.Utilities.PropertySheets;
    using LogicBase.Framework;

    /// <summary>
    /// Dynamic component to handle call to loginUser.
    /// </summary>
    [VirtuosoComponentDescription]
    [PropertyPageJoin("Advanced", "Others")]
    [PropertyPageJoin("Directory Service", "Session")]
    [PropertyPageJoin("Params Usage", "input params", "output params")]
    [PropertyPageJoin("Security", "Client Credentials", "Service Credentials",
        "Request", "Response", "Fault",
        "More Security")]
    [PropertyPageJoin("Configuration", "relative url", "headers", "inputs", "outputs")]
    [PropertyPageOrder("Configuration", "Advanced", "Settings")]
    public class LoginUserComponent : AbstractSinglePathProcessComponent, IStorable, ISinglePathDataAdded, ISinglePathComponent
    {
        /// <summary>
        /// Off by default. When true, RunValidation requires FindValue, and Run looks up a
        /// certificate and attaches it to the proxy.
        /// </summary>
        private bool useClientCertificate = false;
        /// <summary>
        /// The default of 30000 is resolved in Run, cast to int and assigned to the proxy's Timeout
        /// unchanged.
        /// </summary>
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 30000);
        /// <summary>
        /// WebParamWithNull is the default, so an empty userEmail only produces a NoBreak warning
        /// and does not block the run.
        /// </summary>
        private WebParamUsageType _usage_Input_userEmail = WebParamUsageType.WebParamWithNull;
        private VariableOrValueDataType _userEmail = new VariableOrValueDataType(typeof(string));
        private WebParamUsageType _usage_Input_password = WebParamUsageType.WebParamWithNull;
        private VariableOrValueDataType _password = new VariableOrValueDataType(typeof(string));
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
        /// <summary>
        /// Optional. Run reads it only when it is filled in; otherwise it passes null to
        /// ProxyFactory.GetProxy.
        /// </summary>
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
        /// <summary>
        /// These three defaults make the lookup search the current user's personal store, matching
        /// on subject name.
        /// </summary>
        private StoreName _StoreName = System.Security.Cryptography.X509Certificates.StoreName.My;
        private StoreLocation _StoreLocation = System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser;
        private X509FindType _FindType = System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectName;
        private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(string));
        /// <summary>
        /// False by default, so a null reply from the service fails the run rather than being
        /// stored.
        /// </summary>
        private bool _canReturnNull;
        /// <summary>
        /// The name of the process variable that Run writes the reply into and that GetAddedData
        /// declares.
        /// </summary>
        private string _Result = "LoginUserComponentResult";


        /// <summary>
        /// Constructor, sets the default url in design mode.
        /// </summary>
        public LoginUserComponent()
            : base()
        {
            // The default URL is assigned only in the designer. At run time Url holds whatever was
            // configured or read back from the stream.
            if (DesignMode.IsInDesignMode)
            {
                this.Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
            }
        }

        #region Properties


        /// <summary>
        /// Timeout for collecting web service response.
        /// </summary>
        [VariableOrValueNotEmptyRule]
        [Category("Others")]
        [VariableType(typeof(int), false, false)]
        public VariableOrValueDataType Timeout
        {
            get
            {
                return _Timeout;
            }
            set
            {
                _Timeout = value;
                // Each setter that ends this way asks the base class to evaluate validity again,
                // so RunValidation results stay current after the edit.
                base.IsValid(true);
            }
        }


        /// <summary>
        /// The user email address.
        /// </summary>
        [DisplayName("userEmail")]
        [Category("input params")]
        [PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        public WebParamUsageType Usage_Input_userEmail
        {
            get
            {
                return this._usage_Input_userEmail;
            }
            set
            {
                // Setting IgnoreWebParam hides the userEmail property through HideIfValueIs, skips
                // its validation, and makes Run send null in its place.
                this._usage_Input_userEmail = value;
                base.IsValid(true);
            }
        }


        /// <summary>
        /// The user email address.
        /// </summary>
        [HideIfValueIs("Usage_Input_userEmail", WebParamUsageType.IgnoreWebParam)]
        [VariableType(typeof(string), false, false)]
        [Category("inputs")]
        public VariableOrValueDataType userEmail
        {
            get
            {
                return this._userEmail;
            }
            set
            {
                this._userEmail = value;
                base.IsValid(true);
            }
        }


        /// <summary>
        /// The user password.
        /// </summary>
        [Category("input params")]
        [DisplayName("password")]
        [PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        public WebParamUsageType Usage_Input_password
        {
            get
            {
                return this._usage_Input_password;
            }
            set
            {
                // Uses the same three modes as Usage_Input_userEmail: WebParamWithInput makes an
                // empty password an error, WebParamWithNull makes it a warning, and IgnoreWebParam
                // sends null.
                this._usage_Input_password = value;
                base.IsValid(true);
            }
        }


        /// <summary>
        /// The user password.
        /// </summary>
        [HideIfValueIs("Usage_Input_password", WebParamUsageType.IgnoreWebParam)]
        [VariableType(typeof(string), false, false)]
        [Category("inputs")]
        public VariableOrValueDataType password
        {
            get
            {
                return this._password;
            }
            set
            {
                this._password = value;
                base.IsValid(true);
            }
        }


        /// <summary>
        /// A VariableOrValueDataType instance storing the url of the web service.
        /// </summary>
        [VariableType(typeof(string), false, false)]
        [Category("relative url")]
        [VariableOrValueNotEmptyRule]
        public VariableOrValueDataType Url
        {
            get
            {
                return _Url;
            }
            set
            {
                _Url = value;
                base.IsValid(true);
            }
        }


        /// <summary>
        /// Resolved from process data in Run and handed to ProxyFactory.GetProxy when the proxy is
        /// created.
        /// </summary>
        [VariableType(typeof(ProxySecurityToken))]
        [Category("Security")]
        public VariableOrValueDataType SecurityToken
        {
            get
            {
                return _securityToken;
            }
            set
            {
                _securityToken = value;
                base.IsValid(true);
            }
        }


        /// <summary>
        /// Useclientcertificate.
        /// </summary>
        [PropertyIndex(0)]
        [Category("Client Certificate")]
        public bool UseClientCertificate
        {
            get
            {
                return this.useClientCertificate;
            }
            set
            {
                // The four certificate properties below are hidden in the editor while this is
                // false.
                this.useClientCertificate = value;
                base.IsValid(true);
            }
        }


        /// <summary>
        /// StoreName.
        /// </summary>
        [PropertyIndex(1)]
        [HideIfValueIs("UseClientCertificate", false)]
        [Category("Client Certificate")]
        public StoreName StoreName
        {
            get
            {
                return _StoreName;
            }
            set
            {
                // This setter does not call IsValid, and RunValidation never reads the store name;
                // the same holds for StoreLocation and FindType.
                _StoreName = value;
            }
        }


        /// <summary>
        /// Store location on computer with certificate.
        /// </summary>
        [PropertyIndex(2)]
        [Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
        public StoreLocation StoreLocation
        {
            get
            {
                return _StoreLocation;
            }
            set
            {
                _StoreLocation = value;
            }
        }


        /// <summary>
        /// Type of value stored in FindValue.
        /// </summary>
        [HideIfValueIs("UseClientCertificate", false)]
        [PropertyIndex(3)]
        [Category("Client Certificate")]
        public X509FindType FindType
        {
            get
            {
                return _FindType;
            }
            set
            {
                _FindType = value;
            }
        }

        /// <summary>
        /// Value to use when finding certificate to use by client.
        /// </summary>
        [PropertyIndex(4)]
        [HideIfValueIs("UseClientCertificate", false)]
        [VariableType(typeof(string))]
        [Category("Client Certificate")]
        public VariableOrValueDataType FindValue
        {
            get
            {
                // Resolved in Run and passed as the search value to
                // X509Certificate2Collection.Find, interpreted according to FindType.
                return _FindValue;
            }
            set
            {
                _FindValue = value;
                base.IsValid(true);
            }
        }


        /// <summary>
        /// Controls two things: whether Run stores a null reply instead of throwing, and the last
        /// argument of the DataDefinition that GetAddedData declares.
        /// </summary>
        [Category("outputs")]
        [PropertyIndex(0)]
        public bool CanReturnNull
        {
            get
            {
                return this._canReturnNull;
            }
            set
            {
                this._canReturnNull = value;
                base.IsValid(true);
            }
        }


        /// <summary>
        /// Must be a non-empty name; GetAddedData declares nothing if it is null or empty.
        /// </summary>
        [StringNotEmptyRule]
        [Category("outputs")]
        [Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [VariableType(typeof(string), false, true)]
        public string Result
        {
            get { return _Result; }
            set
            {
                _Result = value;
                base.IsValid(true);
            }
        }


        #endregion

        /// <summary>
        /// Validates state of the component based on current settings for various properties.
        /// </summary>
        /// <returns>An array of reasons why the component is not valid to run, or empty if component is ok.</returns>
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList list = new InvalidReasonsList();
            // The certificate check applies only when the option is enabled. A null or unfilled
            // FindValue adds a reason with BreakRunDueToMissingInput.
            if (this.useClientCertificate)
            {
                if (this._FindValue == null || !this._FindValue.IsFilledIn())
                {
                    list.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.BreakRunDueToMissingInput, new string[] { "FindValue" }));
                }
            }
            // The outcome depends on the usage mode. WithInput adds a reason through the overload
            // without a BreakLevel; WithNull adds a NoBreak warning; IgnoreWebParam adds nothing.
            // For example, usage WithNull with an empty userEmail yields one NoBreak reason that
            // names "userEmail".
            if (!this._userEmail.IsFilledIn())
            {
                if (this._usage_Input_userEmail == WebParamUsageType.WebParamWithInput)
                {
                    list.Add(new InvalidReason(this, "'userEmail' must be filled in", new string[] { "userEmail" }));
                }
                else if (this._usage_Input_userEmail == WebParamUsageType.WebParamWithNull)
                {
                    list.Add(new InvalidReason(this, "'userEmail' is empty", BreakLevel.NoBreak, new string[] { "userEmail" }));
                } // else ignore
            }
            // Uses the same three-way rule as userEmail, applied to the password field and its own
            // usage mode.
            if (!this._password.IsFilledIn())
            {
                if (this._usage_Input_password == WebParamUsageType.WebParamWithInput)
                {
                    list.Add(new InvalidReason(this, "'password' must be filled in", new string[] { "password" }));
                }
                else if (this._usage_Input_password == WebParamUsageType.WebParamWithNull)
                {
                    list.Add(new InvalidReason(this, "'password' is empty", BreakLevel.NoBreak, new string[] { "password" }));
                } // else ignore
            }
            return list.GetInvalidReasons();
        }

        public override void WriteToStream(ObjectWriteStream stream)
        {
            // Base state is written first. Every key here must match a key in ReadFromStream, and
            // renaming one stops saved values from loading back into that field.
            base.WriteToStream(stream);
            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);
            stream.AddValue("_canReturnNull", _canReturnNull);
            stream.AddValue("_Result", _Result);
            stream.AddValue("_usage_Input_userEmail", _usage_Input_userEmail);
            stream.AddValue("_userEmail", _userEmail);
            stream.AddValue("_usage_Input_password", _usage_Input_password);
            stream.AddValue("_password", _password);
            stream.AddValue("StoreName", _StoreName);
            stream.AddValue("StoreLocation", _StoreLocation);
            stream.AddValue("FindType", _FindType);
            stream.AddValue("FindValue", _FindValue);
            stream.AddValue("useClientCertificate", useClientCertificate);
            stream.AddValue("_securityToken", _securityToken);
        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            // _Url, _Timeout and _Result are read without a ContainsValue check, unlike all the
            // keys that follow.
            _Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
            _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
            // A key that is absent from the stream leaves the field at its initializer value, for
            // example false here or WebParamWithNull for the usage modes.
            if (stream.ContainsValue("_canReturnNull"))
            {
                _canReturnNull = stream.GetBoolean("_canReturnNull");
            }
            _Result = (string)stream.GetValue("_Result", typeof(string));
            if (stream.ContainsValue("_usage_Input_userEmail"))
            {
                _usage_Input_userEmail = (WebParamUsageType)stream.GetValue("_usage_Input_userEmail", typeof(WebParamUsageType));
            }
            if (stream.ContainsValue("_userEmail"))
            {
                _userEmail = (VariableOrValueDataType)stream.GetValue("_userEmail", typeof(VariableOrValueDataType));
            }
            if (stream.ContainsValue("_usage_Input_password"))
            {
                _usage_Input_password = (WebParamUsageType)stream.GetValue("_usage_Input_password", typeof(WebParamUsageType));
            }
            if (stream.ContainsValue("_password"))
            {
                _password = (VariableOrValueDataType)stream.GetValue("_password", typeof(VariableOrValueDataType));
            }
            if (stream.ContainsValue("StoreName"))
            {
                // The certificate settings use the generic GetValue<T> form, while the other
                // fields cast the result of GetValue(key, type).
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
                this.useClientCertificate = stream.GetBoolean("useClientCertificate");
            }
            if (stream.ContainsValue("_securityToken"))
            {
                // If this key is absent, the token keeps its empty initial value, so Run passes
                // null to ProxyFactory.
                _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
            }
        }


        #region ISinglePathDataAdded Members

        public LogicBase.Core.Data.DataDefinition[] GetAddedData()
        {
            List<LogicBase.Core.Data.DataDefinition> list = new List<LogicBase.Core.Data.DataDefinition>();

            // With the default Result, this returns one string definition named
            // "LoginUserComponentResult". A null or empty Result returns an empty array.
            if (Result != null && Result != "")
            {
                list.Add(new LogicBase.Core.Data.DataDefinition(Result, typeof(string), false, CanReturnNull));
            }

            return list.ToArray();
        }

        #endregion

        /// <summary>
        /// Called when object is running as part of a process.
        /// </summary>
        /// <param name="data">Live data that represents snapshot according current state within process.</param>
        public override void Run(LogicBase.Core.Data.IData data)
        {
            try
            {
                // Stays null. It is the value sent to the service for a parameter whose usage is
                // IgnoreWebParam.
                object ignoreValue = null;
                // The value is resolved from data even when the parameter is ignored, and is then
                // replaced by null in the else branch.
                string userEmail = (string)this.userEmail.GetValue(data);
                if (this._usage_Input_userEmail != WebParamUsageType.IgnoreWebParam)
                {
                    if (base.IsDebugEnabled)
                    {
                        if (userEmail == null)
                        {
                            // Logs whether the value is null, so a null and an empty string can be
                            // told apart in the debug output.
                            base.LogDebug(data, String.Format("Param {0} of type = {1} and value is NULL", "userEmail", typeof(string)));
                        }
                        else
                        {
                            base.LogDebug(data, String.Format("Param {0} of type = {1} and value = {2}", "userEmail", typeof(string), userEmail));
                        }
                    }
                }
                else
                {
                    if (typeof(string).IsValueType)
                    {
                        throw new Exception("ValueType webparam cannot be ignored");
                    }
                    // An ignored reference-type parameter is sent to the service as null.
                    userEmail = (string)ignoreValue;
                }
                // Resolves the password from data the same way userEmail was resolved, replacing
                // it with null when its usage is ignored.
                string password = (string)this.password.GetValue(data);
                if (this._usage_Input_password != WebParamUsageType.IgnoreWebParam)
                {
                    if (base.IsDebugEnabled)
                    {
                        if (password == null)
                        {
                            base.LogDebug(data, String.Format("Param {0} of type = {1} and value is NULL", "password", typeof(string)));
                        }
                        else
                        {
                            // The actual password is never written to the log; only its null or
                            // non-null state can be seen.
                            base.LogDebug(data, String.Format("Param {0} of type = {1} and value = {2}", "password", typeof(string), "******"));
                        }
                    }
                }
                else
                {
                    if (typeof(string).IsValueType)
                    {
                        throw new Exception("ValueType webparam cannot be ignored");
                    }
                    password = (string)ignoreValue;
                }

                // URL and timeout are resolved from data on every run, so either can be bound to a
                // process variable rather than a fixed value.
                string url = (string)Url.GetValue(data);
                if (base.IsDebugEnabled)
                {
                    base.LogDebug(data, "Url = " + url);
                }

                // The cast relies on Timeout being restricted to int by its VariableType
                // attribute.
                int timeout = (int)Timeout.GetValue(data);
                if (base.IsDebugEnabled)
                {
                    base.LogDebug(data, "Timeout = " + timeout.ToString());
                }


                ProxySecurityToken securityToken = null;

                // An unfilled token leaves securityToken null, and that null is what reaches the
                // proxy factory.
                if (this._securityToken.IsFilledIn())
                {
                    securityToken = (ProxySecurityToken)this._securityToken.GetValue(data);
                }

                // creates and configures a proxy for the WebService
                RulesDataService serviceProxy = (RulesDataService)ProxyFactory.GetProxy(typeof(RulesDataService), securityToken);
                // URL and timeout are set on the proxy before any certificate is added and before
                // the service call.
                serviceProxy.Url = url;
                serviceProxy.Timeout = timeout;

                X509Store store;
                X509Certificate2Collection certificates;
                // Only when enabled: the store is opened read-only, Find is called with validOnly
                // true, and zero matches throws before the service is called. When several
                // certificates match, only the first is attached.
                if (this.useClientCertificate)
                {
                    store = new X509Store(StoreName, StoreLocation);
                    store.Open(OpenFlags.ReadOnly);
                    //Add certificate.
                    certificates = store.Certificates.Find(FindType, FindValue.GetValue(data), true);

                    if (certificates.Count < 1)
                    {
                        throw new Exception("Client Certificate is not found!");
                    }
                    serviceProxy.ClientCertificates.Add(certificates[0]);
                }

                // userEmail and password are each either the resolved value or null, depending on
                // their usage mode.
                string result = serviceProxy.LoginUser(userEmail, password);
                // With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
                if (result != null || CanReturnNull)
                {
                    data[Result] = result;
                }
                else
                {
                    if (!CanReturnNull)
                    {
                        // The error is logged here if error logging is enabled, then thrown; the
                        // outer catch logs it a second time with its message.
                        Exception ex = new Exception("Null return is not allowed");
                        if (base.IsErrorEnabled)
                        {
                            base.LogError(data, ex);
                        }
                        throw ex;
                    }
                }

                // Logged only when the service call succeeded and the result was stored.
                if (base.IsDebugEnabled)
                {
                    base.LogDebug(data, "done!");
                }
            }
            catch (Exception e)
            {
                // Every failure, including a missing certificate or a disallowed null, is logged
                // with its message and rethrown with throw, which keeps the original stack trace.
                if (base.IsErrorEnabled)
                {
                    base.LogError(data, "Exception at Run method with message :" + e.Message);
                }
                throw;
            }
        }
    }
}
