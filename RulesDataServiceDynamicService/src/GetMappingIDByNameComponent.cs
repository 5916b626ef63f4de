/*
 * Wraps a single call to a remote rules data service as a single-path process step: given a name,
 * it asks the service for a mapping ID and stores the returned string in the run data under the
 * variable named by Result. The properties hold the service URL, timeout, optional security token
 * and optional client-certificate lookup, and they are persisted through WriteToStream and
 * ReadFromStream. RunValidation checks that configuration, GetAddedData declares the output
 * variable to later steps, and Run resolves every setting against the current data, builds the
 * proxy, calls it and writes or rejects the reply.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Security.Cryptography.X509Certificates;
using LogicBase.Components.Default.Security;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Security;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.DynamicType;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Framework;

namespace RulesDataServiceDynamicService
{
    /// <summary>
    /// The Category strings on the properties below are the names these joins gather into property
    /// pages, so renaming a category moves its property to a different page or out of all of them.
    /// </summary>
    [PropertyPageOrder(new string[] { "Configuration", "Advanced", "Settings" })]
    [PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" })]
    [PropertyPageJoin("Directory Service", new string[] { "Session" })]
    [VirtuosoComponentDescription]
    [PropertyPageJoin("Advanced", new string[] { "Others" })]
    [PropertyPageJoin("Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" })]
    [PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
    public class GetMappingIDByNameComponent : AbstractSinglePathProcessComponent, ISinglePathDataAdded
    {
        #region Properties

        // Turns the certificate lookup on in Run and the FindValue check on in RunValidation; it
        // also controls whether the certificate properties are shown.
        private bool useClientCertificate = false;
        // When false, a null reply from the service fails the run, and GetAddedData declares the
        // output as non-nullable.
        private bool _canReturnNull = false;

        // Default of 30000 is resolved as an Int32 in Run and assigned unchanged to the proxy's
        // Timeout.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(Int32), 30000);
        // Starts at UseValue, so an empty name blocks both saving and running until it is filled
        // in or the usage is changed.
        private WebParamUsageType _usage_Input_name = WebParamUsageType.UseValue;
        private VariableOrValueDataType _name = new VariableOrValueDataType(typeof(System.String));
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(System.String));
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
        private StoreName _StoreName = StoreName.My;
        private StoreLocation _StoreLocation = StoreLocation.CurrentUser;
        private X509FindType _FindType = X509FindType.FindBySubjectName;
        private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(System.String));
        // Name of the data variable Run writes the reply to; GetAddedData uses the same string, so
        // both stay in step.
        private string _Result = "GetMappingIDByNameComponentResult";

        [VariableOrValueNotEmptyRule]
        [Category("Others")]
        [VariableType(typeof(Int32))]
        public VariableOrValueDataType Timeout
        {
            get
            {
                return this._Timeout;
            }
            set
            {
                this._Timeout = value;
                // Each setter that calls IsValid(true) re-runs validation, so the designer's error
                // list follows the edit at once.
                this.IsValid(true);
            }
        }
        [DisplayName("name")]
        [Category("input params")]
        [PropertyEditor(typeof(RadioButtonGroup))]
        public WebParamUsageType Usage_Input_name
        {
            get
            {
                return this._usage_Input_name;
            }
            set
            {
                this._usage_Input_name = value;
                this.IsValid(true);
            }
        }
        // Hidden when the parameter is ignored, because Run then sends null and never uses this
        // value.
        [HideIfValueIs("Usage_Input_name", WebParamUsageType.Ignore)]
        [Category("inputs")]
        [VariableType(typeof(String))]
        public VariableOrValueDataType name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
                this.IsValid(true);
            }
        }
        [Category("relative url")]
        [VariableType(typeof(String))]
        [VariableOrValueNotEmptyRule]
        public VariableOrValueDataType Url
        {
            get
            {
                return this._Url;
            }
            set
            {
                this._Url = value;
                this.IsValid(true);
            }
        }

        [Category("Security")]
        [VariableType(typeof(ProxySecurityToken))]
        public VariableOrValueDataType SecurityToken
        {
            get
            {
                return this._securityToken;
            }
            set
            {
                this._securityToken = value;
                this.IsValid(true);
            }
        }


        #region Client certificate
        [Category("Client Certificate")]
        [PropertyIndex(0)]
        public bool UseClientCertificate
        {
            get
            {
                return this.useClientCertificate;
            }

            set
            {
                this.useClientCertificate = value;
                this.IsValid(true);
            }
        }

        // The store, location, find type and find value are only used when UseClientCertificate is
        // true, so they are hidden otherwise.
        [HideIfValueIs("UseClientCertificate", false)]
        [Category("Client Certificate")]
        [PropertyIndex(1)]
        public StoreName StoreName
        {
            get
            {
                return this._StoreName;
            }

            set
            {
                this._StoreName = value;
            }
        }

        [PropertyIndex(2)]
        [Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
        public StoreLocation StoreLocation
        {
            get
            {
                return this._StoreLocation;
            }

            set
            {
                this._StoreLocation = value;
            }
        }

        [HideIfValueIs("UseClientCertificate", false)]
        [Category("Client Certificate")]
        [PropertyIndex(3)]
        public X509FindType FindType
        {
            get
            {
                return this._FindType;
            }

            set
            {
                this._FindType = value;
            }
        }

        [HideIfValueIs("UseClientCertificate", false)]
        [VariableType(typeof(string))]
        [Category("Client Certificate")]
        [PropertyIndex(4)]
        public VariableOrValueDataType FindValue
        {
            get
            {
                return this._FindValue;
            }

            set
            {
                this._FindValue = value;
                this.IsValid(true);
            }
        }
        #endregion Client Certificate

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
                this.IsValid(true);
            }
        }
        [StringNotEmptyRule]
        [Category("outputs")]
        [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        [VariableType(typeof(string), false, true)]
        public string Result
        {
            get
            {
                return this._Result;
            }
            set
            {
                this._Result = value;
                this.IsValid(true);
            }
        }
        #endregion Properties

        #region CTOR
        public GetMappingIDByNameComponent()
        {
            if (DesignMode.IsInDesignMode)
            {
                // Only the design-time default is set here; at run time Url comes from whatever
                // was configured or read from the stream.
                this.Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
            }
        }
        #endregion

        #region Validation
        // Builds a list of reasons, so several problems can be reported together; an empty array
        // means the configuration is valid.
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList reasons = new InvalidReasonsList();
            if (this.useClientCertificate)
            {
                // A null FindValue is checked before IsFilledIn is called, and the check only
                // applies when certificates are in use; BreakLevel.NoRun blocks running but still
                // lets the step be saved.
                if (this._FindValue == null || !this._FindValue.IsFilledIn())
                {
                    reasons.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.NoRun, new string[] { "FindValue" }));
                }
            }
            // The level depends on usage: with Normal an empty name adds a reason with the default
            // break level, with UseValue it blocks saving and running, and with Ignore no reason
            // is added at all.
            if ((!this._name.IsFilledIn()))
            {
                if (this._usage_Input_name == WebParamUsageType.Normal)
                {
                    reasons.Add(new InvalidReason(this, "'name' must be filled in", new string[] { "name" }));
                }
                else if (this._usage_Input_name == WebParamUsageType.UseValue)
                {
                    reasons.Add(new InvalidReason(this, "'name' is empty", BreakLevel.SavingAndNoRun, new string[] { "name" }));
                }
            }
            return reasons.GetInvalidReasons();
        }
        #endregion Validation

        #region Stream
        // The keys written here must match the ones ReadFromStream looks up; the certificate
        // values and the usage flag are stored under names without the leading underscore.
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_Url", this._Url);
            stream.AddValue("_Timeout", this._Timeout);
            stream.AddValue("_canReturnNull", this._canReturnNull);
            stream.AddValue("_Result", this._Result);
            stream.AddValue("_usage_Input_name", this._usage_Input_name);
            stream.AddValue("_name", this._name);
            stream.AddValue("StoreName", _StoreName);
            stream.AddValue("StoreLocation", _StoreLocation);
            stream.AddValue("FindType", _FindType);
            stream.AddValue("FindValue", (VariableOrValueDataType)_FindValue);
            stream.AddValue("useClientCertificate", useClientCertificate);
            stream.AddValue("_securityToken", _securityToken);
        }
        // _Url, _Timeout and _Result are read unconditionally, while every other key is guarded by
        // ContainsValue, so a stream that lacks one keeps the field's initializer value (for
        // example UseValue usage, My store, CurrentUser location).
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            this._Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
            this._Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
            if (stream.ContainsValue("_canReturnNull"))
            {
                this._canReturnNull = stream.GetBoolean("_canReturnNull");
            }
            this._Result = (string)stream.GetValue("_Result", typeof(string));
            if (stream.ContainsValue("_usage_Input_name"))
            {
                this._usage_Input_name = (WebParamUsageType)stream.GetValue("_usage_Input_name", typeof(WebParamUsageType));
            }
            if (stream.ContainsValue("_name"))
            {
                this._name = (VariableOrValueDataType)stream.GetValue("_name", typeof(VariableOrValueDataType));
            }
            if (stream.ContainsValue("StoreName"))
            {
                this._StoreName = stream.GetValue<StoreName>("StoreName");
            }
            if (stream.ContainsValue("StoreLocation"))
            {
                this._StoreLocation = stream.GetValue<StoreLocation>("StoreLocation");
            }
            if (stream.ContainsValue("FindType"))
            {
                this._FindType = stream.GetValue<X509FindType>("FindType");
            }
            if (stream.ContainsValue("FindValue"))
            {
                this._FindValue = stream.GetValue<VariableOrValueDataType>("FindValue");
            }
            if (stream.ContainsValue("useClientCertificate"))
            {
                this.useClientCertificate = stream.GetBoolean("useClientCertificate");
            }
            if (stream.ContainsValue("_securityToken"))
            {
                this._securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
            }
        }
        #endregion Stream

        #region PublicInterface
        // Returns one definition when Result is non-empty and none otherwise; with the default
        // Result this declares a string variable named GetMappingIDByNameComponentResult, nullable
        // only if CanReturnNull is set.
        public DataDefinition[] GetAddedData()
        {
            List<DataDefinition> ret = new List<DataDefinition>();
            if (this.Result != null && this.Result != "")
                ret.Add(new DataDefinition(this.Result, typeof(string), false, this.CanReturnNull));
            return ret.ToArray();
        }
        #endregion PublicInterface

        public override void Run(IData data)
        {
            try
            {
                //-----	Getting variables 
                object name_default_value = null;
                // The value is resolved before usage is checked, so with Ignore it is still read
                // from the data and then replaced by null further down.
                string name_actual_value = (string)this.name.GetValue(data);
                if (this._usage_Input_name != WebParamUsageType.Ignore)
                {
                    if (this.IsDebugEnabled)
                    {
                        if (name_actual_value != null)
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "name", typeof(string), name_actual_value));
                        else
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "name", typeof(string)));
                    }
                }
                else // this._usage_Input_name == WebParamUsageType.Ignore
                {
                    if (typeof(string).IsValueType)
                        throw new Exception("ValueType webparam cannot be ignored");
                    // name_default_value is never assigned, so an ignored name is sent to the
                    // service as null.
                    name_actual_value = (string)name_default_value;
                }
                string url = (string)this.Url.GetValue(data);
                if (this.IsDebugEnabled)
                    LogDebug(data, "Url = " + url);
                // The cast requires the resolved value to be a boxed Int32; a variable of another
                // type throws here and is logged by the catch below.
                Int32 timeout = (Int32)this.Timeout.GetValue(data);
                if (this.IsDebugEnabled)
                    LogDebug(data, "Timeout = " + timeout.ToString());

                ProxySecurityToken securityToken = null;
                // With no token configured, null is passed to ProxyFactory.GetProxy as the
                // security provider.
                if (this._securityToken.IsFilledIn())
                    securityToken = (ProxySecurityToken)this._securityToken.GetValue(data);
                // Url and Timeout are assigned after the proxy is created, so each run uses the
                // values resolved from its own data.
                RulesDataService webservice = (RulesDataService)ProxyFactory.GetProxy(typeof(RulesDataService), (IProxySecurityProvider)securityToken);
                webservice.Url = url;
                webservice.Timeout = timeout;



                if (this.useClientCertificate)
                {
                    X509Store store = new X509Store(StoreName, StoreLocation);
                    store.Open(OpenFlags.ReadOnly);

                    // Find is called with validOnly set to true, so certificates that fail
                    // validation are excluded; when several match, only the first one is attached
                    // to the request.
                    X509Certificate2Collection certificates = store.Certificates.Find(this.FindType, (object)this.FindValue.GetValue(data), true);
                    if (certificates.Count < 1)
                        throw new Exception("Client Certificate is not found!");
                    webservice.ClientCertificates.Add((X509Certificate)certificates[0]);
                }

                // The call only happens after URL, timeout and any certificate are set; a failure
                // here goes straight to the catch block.
                string methodOutput = webservice.GetMappingIDByName(name_actual_value);
                // With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
                if (methodOutput != null || this.CanReturnNull)
                    data[Result] = methodOutput;
                else if (!this.CanReturnNull)
                {
                    // The failure is logged here with the exception object and then again by the
                    // catch block with its message, so one null reply produces two error entries.
                    Exception ex = new Exception("Null return is not allowed");
                    if (this.IsErrorEnabled)
                        this.LogError(data, ex);
                    throw ex;
                }

                if (this.IsDebugEnabled)
                    this.LogDebug(data, "done!");
            }
            catch (Exception exc)
            {
                if (this.IsErrorEnabled)
                    this.LogError(data, "Exception at Run method with message :" + exc.Message);
                // A bare throw rethrows the original exception with its stack trace, so the caller
                // still sees the failure after it has been logged.
                throw;
            }
        }

    }
}
