/*
 * Configures and runs one workflow step that calls ListEmailTemplatesForService on a
 * RulesDataService proxy and stores the returned EmailTemplate array in the process data under the
 * name held in Result. Designer-edited properties fill the private fields, and most setters call
 * IsValid(true) after changing a value. WriteToStream and ReadFromStream persist the same fields
 * under matching keys, and GetAddedData declares the output variable to the process. At run time
 * Run resolves each VariableOrValueDataType against the current IData, builds and configures the
 * proxy, optionally attaches a client certificate found in a certificate store, then calls the
 * service.
 */
namespace RulesDataServiceDynamicService
{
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
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Security.Cryptography.X509Certificates;

    [VirtuosoComponentDescription, PropertyPageOrder("Configuration", "Advanced", "Settings"), PropertyPageJoin("Advanced", "Others"), PropertyPageJoin("Configuration", "relative url", "headers", "inputs", "outputs"), PropertyPageJoin("Directory Service", "Session"), PropertyPageJoin("Params Usage", "input params", "output params"), PropertyPageJoin("Security", "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security")]
    public class ListEmailTemplatesForServiceComponent : AbstractSinglePathProcessComponent, ISinglePathDataAdded
    {
        /// <summary>
        /// When true, Run looks up a certificate using _StoreName, _StoreLocation, _FindType and
        /// _FindValue and adds it to the proxy, and RunValidation then requires _FindValue to be
        /// filled in.
        /// </summary>
        private bool useClientCertificate;
        private bool _canReturnNull;
        private VariableOrValueDataType _Timeout;
        /// <summary>
        /// Chooses how sessionId is passed: IgnoreAndDefault makes Run send null instead of the
        /// configured value, while RequiredNonEmpty and IgnoreAndEmpty only change what
        /// RunValidation reports when the value is empty.
        /// </summary>
        private WebParamUsageType _usage_Input_sessionId;
        private VariableOrValueDataType _sessionId;
        private WebParamUsageType _usage_Input_serviceId;
        private VariableOrValueDataType _serviceId;
        private VariableOrValueDataType _Url;
        private VariableOrValueDataType _securityToken;
        private StoreName _StoreName;
        private StoreLocation _StoreLocation;
        private X509FindType _FindType;
        private VariableOrValueDataType _FindValue;
        /// <summary>
        /// Name of the process-data variable that receives the reply; when it is null or empty,
        /// GetAddedData declares nothing.
        /// </summary>
        private string _Result;

        public ListEmailTemplatesForServiceComponent()
        {
            // The timeout starts as a fixed integer that Run copies to proxy.Timeout unless the
            // designer sets another value or variable.
            this._Timeout = new VariableOrValueDataType(typeof(int), (int) 0x7530);
            // Both inputs start as IgnoreAndEmpty, so an empty value yields only the
            // BreakLevel.Min reason in RunValidation.
            this._usage_Input_sessionId = WebParamUsageType.IgnoreAndEmpty;
            this._sessionId = new VariableOrValueDataType(typeof(string));
            this._usage_Input_serviceId = WebParamUsageType.IgnoreAndEmpty;
            this._serviceId = new VariableOrValueDataType(typeof(string));
            this._Url = new VariableOrValueDataType(typeof(string));
            // Starts unset; while IsFilledIn() is false, Run passes a null token to ProxyFactory.
            this._securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
            // Default certificate lookup is the current user's My store, matched by subject name;
            // these defaults matter only when useClientCertificate is true.
            this._StoreName = StoreName.My;
            this._StoreLocation = StoreLocation.CurrentUser;
            this._FindType = X509FindType.FindBySubjectName;
            this._FindValue = new VariableOrValueDataType(typeof(string));
            this._Result = "ListEmailTemplatesForServiceComponentResult";
            // The default URL is filled in only in design mode, so an instance created at run time
            // keeps whatever value is read from the stream or set.
            if (DesignMode.IsInDesignMode)
            {
                this.Url.DefaultValue = @"http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
            }
        }

        /// <summary>
        /// Returns either no definitions, when Result is null or empty, or one EmailTemplate
        /// definition named by Result, with the third argument true as in the VariableType
        /// attribute on Result and nullability taken from CanReturnNull.
        /// </summary>
        public DataDefinition[] GetAddedData()
        {
            List<DataDefinition> list = new List<DataDefinition>();
            if (string.IsNullOrEmpty(this.Result))
            {
                return list.ToArray();
            }
            list.Add(new DataDefinition(this.Result, typeof(EmailTemplate), true, this.CanReturnNull));
            return list.ToArray();
        }

        /// <summary>
        /// Reads values under the keys WriteToStream uses. _Url, _Timeout and _Result are read
        /// unconditionally; every other key is checked with ContainsValue first, so a stream
        /// lacking it keeps the constructor default, for example StoreName.My or IgnoreAndEmpty.
        /// </summary>
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            this._Url = (VariableOrValueDataType) stream.GetValue("_Url", typeof(VariableOrValueDataType));
            this._Timeout = (VariableOrValueDataType) stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
            if (stream.ContainsValue("_canReturnNull"))
            {
                this._canReturnNull = stream.GetBoolean("_canReturnNull");
            }
            this._Result = (string) stream.GetValue("_Result", typeof(string));
            if (stream.ContainsValue("_usage_Input_sessionId"))
            {
                this._usage_Input_sessionId = (WebParamUsageType) stream.GetValue("_usage_Input_sessionId", typeof(WebParamUsageType));
            }
            if (stream.ContainsValue("_sessionId"))
            {
                this._sessionId = (VariableOrValueDataType) stream.GetValue("_sessionId", typeof(VariableOrValueDataType));
            }
            if (stream.ContainsValue("_usage_Input_serviceId"))
            {
                this._usage_Input_serviceId = (WebParamUsageType) stream.GetValue("_usage_Input_serviceId", typeof(WebParamUsageType));
            }
            if (stream.ContainsValue("_serviceId"))
            {
                this._serviceId = (VariableOrValueDataType) stream.GetValue("_serviceId", typeof(VariableOrValueDataType));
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
                this._securityToken = (VariableOrValueDataType) stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
            }
        }

        /// <summary>
        /// Resolves inputs in a fixed order (sessionId, serviceId, Url, Timeout, token), configures
        /// the proxy, optionally attaches a certificate, calls the service and stores the reply.
        /// Any exception, including those thrown inside this method, has its message logged when
        /// error logging is on and is then rethrown with a bare throw, so the caller sees the
        /// original exception and stack.
        /// </summary>
        public override void Run(IData data)
        {
            ProxySecurityToken securityToken;
            X509Store store;
            X509Certificate2Collection findCertificates;
            try
            {
                // Stays null; it is the value sent for a parameter whose usage is
                // IgnoreAndDefault.
                object defaultValue = null;
                string sessionIdValue = (string) this.sessionId.GetValue(data);
                // For any usage other than IgnoreAndDefault the resolved value is sent and only
                // logged; the sessionId value is written to the debug log as *** while serviceId
                // below is logged as-is.
                if (this._usage_Input_sessionId != WebParamUsageType.IgnoreAndDefault)
                {
                    if (base.IsDebugEnabled)
                    {
                        if (sessionIdValue != null)
                        {
                            base.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "sessionId", typeof(string), "***"));
                        }
                        else
                        {
                            base.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "sessionId", typeof(string)));
                        }
                    }
                }
                else
                {
                    if (typeof(string).IsValueType)
                    {
                        throw new Exception("ValueType webparam cannot be ignored");
                    }
                    // With IgnoreAndDefault the value already resolved above is replaced by null
                    // before the call.
                    sessionIdValue = (string) defaultValue;
                }
                string serviceIdValue = (string) this.serviceId.GetValue(data);
                if (this._usage_Input_serviceId != WebParamUsageType.IgnoreAndDefault)
                {
                    if (base.IsDebugEnabled)
                    {
                        if (serviceIdValue != null)
                        {
                            base.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "serviceId", typeof(string), serviceIdValue));
                        }
                        else
                        {
                            base.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "serviceId", typeof(string)));
                        }
                    }
                }
                else
                {
                    if (typeof(string).IsValueType)
                    {
                        throw new Exception("ValueType webparam cannot be ignored");
                    }
                    serviceIdValue = (string) defaultValue;
                }
                // Url and Timeout are resolved on every run, so either can come from a process
                // variable; the casts require the resolved values to be a string and an int.
                string url = (string) this.Url.GetValue(data);
                if (base.IsDebugEnabled)
                {
                    base.LogDebug(data, "Url = " + url);
                }
                int timeout = (int) this.Timeout.GetValue(data);
                if (base.IsDebugEnabled)
                {
                    base.LogDebug(data, "Timeout = " + timeout);
                }
                // Without a configured token, ProxyFactory receives null.
                if (this._securityToken.IsFilledIn())
                {
                    securityToken = (ProxySecurityToken) this._securityToken.GetValue(data);
                }
                else
                {
                    securityToken = null;
                }
                RulesDataService proxy = (RulesDataService) ProxyFactory.GetProxy(typeof(RulesDataService), securityToken);
                // Url and Timeout are assigned after the proxy is obtained, so these resolved
                // values are what the call uses.
                proxy.Url = url;
                proxy.Timeout = timeout;
                if (this.useClientCertificate)
                {
                    // The store is opened read-only; Find with validOnly set to true returns only
                    // certificates that pass validation, and the first match is attached. With no
                    // match the run fails before the service is called.
                    store = new X509Store(this.StoreName, this.StoreLocation);
                    store.Open(OpenFlags.ReadOnly);
                    findCertificates = store.Certificates.Find(this.FindType, this.FindValue.GetValue(data), true);
                    if (findCertificates.Count < 1)
                    {
                        throw new Exception("Client Certificate is not found!");
                    }
                    proxy.ClientCertificates.Add(findCertificates[0]);
                }
                // sessionIdValue and serviceIdValue are null here when their usage is
                // IgnoreAndDefault.
                EmailTemplate[] templates = proxy.ListEmailTemplatesForService(sessionIdValue, serviceIdValue);
                // With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
                if (templates != null || this.CanReturnNull)
                {
                    data[this.Result] = templates;
                }
                else if (!this.CanReturnNull)
                {
                    // This error is logged here, then caught by the outer catch, which logs its
                    // message again before rethrowing.
                    Exception ex = new Exception("Null return is not allowed");
                    if (base.IsErrorEnabled)
                    {
                        base.LogError(data, ex);
                    }
                    throw ex;
                }
                if (base.IsDebugEnabled)
                {
                    base.LogDebug(data, "done!");
                }
            }
            catch (Exception exception)
            {
                if (base.IsErrorEnabled)
                {
                    base.LogError(data, "Exception at Run method with message :" + exception.Message);
                }
                throw;
            }
        }

        /// <summary>
        /// Writes every persisted field after the base state; the keys must stay in step with
        /// ReadFromStream, and the certificate entries use keys without the leading underscore.
        /// </summary>
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_Url", this._Url);
            stream.AddValue("_Timeout", this._Timeout);
            stream.AddValue("_canReturnNull", this._canReturnNull);
            stream.AddValue("_Result", this._Result);
            stream.AddValue("_usage_Input_sessionId", this._usage_Input_sessionId);
            stream.AddValue("_sessionId", this._sessionId);
            stream.AddValue("_usage_Input_serviceId", this._usage_Input_serviceId);
            stream.AddValue("_serviceId", this._serviceId);
            stream.AddValue("StoreName", this._StoreName);
            stream.AddValue("StoreLocation", this._StoreLocation);
            stream.AddValue("FindType", this._FindType);
            stream.AddValue("FindValue", this._FindValue);
            stream.AddValue("useClientCertificate", this.useClientCertificate);
            stream.AddValue("_securityToken", this._securityToken);
        }

        /// <summary>
        /// Resolved to an int in Run and assigned to proxy.Timeout; the setter re-runs validation.
        /// </summary>
        [Category("Others"), VariableType(typeof(int), false, false), VariableOrValueNotEmptyRule]
        public VariableOrValueDataType Timeout
        {
            get
            {
                return this._Timeout;
            }
            set
            {
                this._Timeout = value;
                base.IsValid(true);
            }
        }

        /// <summary>
        /// Radio-button choice of how sessionId is used; with IgnoreAndDefault the sessionId input
        /// is hidden and Run sends null.
        /// </summary>
        [DisplayName("sessionId"), PropertyEditor(typeof(RadioButtonGroup)), Category("input params")]
        public WebParamUsageType Usage_Input_sessionId
        {
            get
            {
                return this._usage_Input_sessionId;
            }
            set
            {
                this._usage_Input_sessionId = value;
                base.IsValid(true);
            }
        }

        /// <summary>
        /// Hidden when its usage is IgnoreAndDefault; RunValidation checks whether it is filled in
        /// according to that usage.
        /// </summary>
        [Category("inputs"), VariableType(typeof(string), false, false), HideIfValueIs("Usage_Input_sessionId", WebParamUsageType.IgnoreAndDefault)]
        public VariableOrValueDataType sessionId
        {
            get
            {
                return this._sessionId;
            }
            set
            {
                this._sessionId = value;
                base.IsValid(true);
            }
        }

        /// <summary>
        /// Same rules as Usage_Input_sessionId, applied to serviceId.
        /// </summary>
        [DisplayName("serviceId"), PropertyEditor(typeof(RadioButtonGroup)), Category("input params")]
        public WebParamUsageType Usage_Input_serviceId
        {
            get
            {
                return this._usage_Input_serviceId;
            }
            set
            {
                this._usage_Input_serviceId = value;
                base.IsValid(true);
            }
        }

        /// <summary>
        /// Hidden when its usage is IgnoreAndDefault; resolved in Run as a string and logged
        /// unmasked in debug output.
        /// </summary>
        [Category("inputs"), VariableType(typeof(string), false, false), HideIfValueIs("Usage_Input_serviceId", WebParamUsageType.IgnoreAndDefault)]
        public VariableOrValueDataType serviceId
        {
            get
            {
                return this._serviceId;
            }
            set
            {
                this._serviceId = value;
                base.IsValid(true);
            }
        }


        /// <summary>
        /// Resolved on each run to the endpoint address assigned to proxy.Url.
        /// </summary>
        [Category("relative url"), VariableType(typeof(string), false, false), VariableOrValueNotEmptyRule]
        public VariableOrValueDataType Url
        {
            get
            {
                return this._Url;
            }
            set
            {
                this._Url = value;
                base.IsValid(true);
            }
        }


        /// <summary>
        /// Optional; when filled in, the resolved ProxySecurityToken is handed to
        /// ProxyFactory.GetProxy.
        /// </summary>
        [VariableType(typeof(ProxySecurityToken)), Category("Security")]
        public VariableOrValueDataType SecurityToken
        {
            get
            {
                return this._securityToken;
            }
            set
            {
                this._securityToken = value;
                base.IsValid(true);
            }
        }

        /// <summary>
        /// Shown first in the Client Certificate category; the other certificate properties are
        /// hidden while this is false.
        /// </summary>
        [Category("Client Certificate"), PropertyIndex(0)]
        public bool UseClientCertificate
        {
            get
            {
                return this.useClientCertificate;
            }
            set
            {
                this.useClientCertificate = value;
                base.IsValid(true);
            }
        }

        /// <summary>
        /// This setter and the next two do not call IsValid; RunValidation does not read these
        /// fields either.
        /// </summary>
        [Category("Client Certificate"), PropertyIndex(1), HideIfValueIs("UseClientCertificate", false)]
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

        [PropertyIndex(2), HideIfValueIs("UseClientCertificate", false), Category("Client Certificate")]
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

        [PropertyIndex(3), HideIfValueIs("UseClientCertificate", false), Category("Client Certificate")]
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
        /// <summary>
        /// Resolved and passed to X509Certificate2Collection.Find together with FindType;
        /// RunValidation flags it at BreakLevel.Max when certificates are enabled but it is not
        /// filled in.
        /// </summary>
        [PropertyIndex(4), HideIfValueIs("UseClientCertificate", false), VariableType(typeof(string)), Category("Client Certificate")]
        public VariableOrValueDataType FindValue
        {
            get
            {
                return this._FindValue;
            }
            set
            {
                this._FindValue = value;
                base.IsValid(true);
            }
        }


        /// <summary>
        /// Controls both the nullability declared by GetAddedData and whether Run accepts a null
        /// reply from the service.
        /// </summary>
        [Category("outputs"), PropertyIndex(0)]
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
        /// Name of the output variable; GetAddedData declares it and Run writes the reply to
        /// data[Result].
        /// </summary>
        [StringNotEmptyRule, VariableType(typeof(EmailTemplate), true, true), Category("outputs"), Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        public string Result
        {
            get
            {
                return this._Result;
            }
            set
            {
                this._Result = value;
                base.IsValid(true);
            }
        }


        /// <summary>
        /// Collects reasons from the current fields: a missing certificate search value when
        /// certificates are enabled, and, for each web parameter left empty, a normal reason under
        /// RequiredNonEmpty, a BreakLevel.Min reason under IgnoreAndEmpty, and no reason under any
        /// other usage, including IgnoreAndDefault.
        /// </summary>
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList reasons = new InvalidReasonsList();
            // The null check comes first so IsFilledIn is called only on an existing value.
            if (this.useClientCertificate && ((this._FindValue == null) || !this._FindValue.IsFilledIn()))
            {
                reasons.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.Max, new string[] { "FindValue" }));
            }
            if (!this._sessionId.IsFilledIn())
            {
                if (this._usage_Input_sessionId == WebParamUsageType.RequiredNonEmpty)
                {
                    reasons.Add(new InvalidReason(this, "'sessionId' must be filled in", new string[] { "sessionId" }));
                }
                else if (this._usage_Input_sessionId == WebParamUsageType.IgnoreAndEmpty)
                {
                    reasons.Add(new InvalidReason(this, "'sessionId' is empty", BreakLevel.Min, new string[] { "sessionId" }));
                }
            }
            if (!this._serviceId.IsFilledIn())
            {
                if (this._usage_Input_serviceId == WebParamUsageType.RequiredNonEmpty)
                {
                    reasons.Add(new InvalidReason(this, "'serviceId' must be filled in", new string[] { "serviceId" }));
                }
                else if (this._usage_Input_serviceId == WebParamUsageType.IgnoreAndEmpty)
                {
                    reasons.Add(new InvalidReason(this, "'serviceId' is empty", BreakLevel.Min, new string[] { "serviceId" }));
                }
            }
            return reasons.GetInvalidReasons();
        }
    }
}
