/*
 * A workflow step that calls DeleteEmailTemplate on a RulesDataService proxy, passing a session id
 * and an email template id. Each input is a VariableOrValueDataType, resolved against the run's
 * data when the step executes, and each has a WebParamUsageType that decides whether its value is
 * sent or replaced by null. The same private fields serve the property sheet, RunValidation,
 * stream persistence and Run. Most setters call IsValid(true), so validation is re-run after each
 * edit. Run resolves the inputs, builds the proxy with an optional security token and client
 * certificate, makes the call, and logs and rethrows any failure.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using LogicBase.Core;

using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.DynamicType.SerializedProperties;
using LogicBase.Framework;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Utilities.DynamicType;
using LogicBase.Core.Data;
using LogicBase.Components.Default.Security;

namespace RulesDataServiceDynamicService
{
    /// <summary>
    /// These attributes refer to the Category strings on the properties below ('relative url',
    /// 'inputs', 'input params', 'Security', 'Others'), so renaming a Category means changing the
    /// matching string here as well.
    /// </summary>
    [PropertyPageJoin("Configuration", new[] {"relative url", "headers", "inputs", "outputs"})]
    [PropertyPageJoin("Params Usage", new[] {"input params", "output params"})]
    [PropertyPageJoin("Directory Service", new[] {"Session"})]
    [PropertyPageJoin("Security", new[] {"Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security"})]
    [PropertyPageJoin("Advanced", new[] {"Others"})]
    [PropertyPageOrder(new[] {"Configuration", "Advanced", "Settings"})]
    [VirtuosoComponentDescription]
    public class DeleteEmailTemplateComponent : AbstractSinglePathProcessComponent, IStorable
    {
        public DeleteEmailTemplateComponent()
        {
            // The default endpoint is only applied when the component is created in the designer;
            // at run time Url keeps whatever was configured or read back by ReadFromStream.
            if (DesignMode.IsInDesignMode)
            {
                Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
            }
        }

        #region Private attributes

        // Controls three places: the certificate block in Run, the FindValue check in
        // RunValidation, and the HideIfValueIs attributes that hide the store settings while it is
        // false.
        private bool useClientCertificate;
        
        // Defaults to the literal 30000, which Run casts to int and assigns to the proxy's
        // Timeout; the Int32 type must match that cast.
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _Timeout = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof (Int32), 30000);
        //usage attribute
        private LogicBase.Framework.WebParamUsageType _usage_Input_sessionId = LogicBase.Framework.WebParamUsageType.AssignNullIfEmpty;
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _sessionId = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof (String));
        //usage attribute
        private LogicBase.Framework.WebParamUsageType _usage_Input_emailTemplateId = LogicBase.Framework.WebParamUsageType.AssignNullIfEmpty;
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _emailTemplateId = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof (String));
        // Has no default outside design mode; VariableOrValueNotEmptyRule on the Url property
        // covers the empty case.
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _Url = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof (String));
        // Optional; Run resolves it only when it is filled in, otherwise the proxy is requested
        // with a null token.
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _securityToken = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof (ProxySecurityToken));
        // The lookup defaults to the current user's personal store, matching by subject name;
        // these three settings are read by Run only when useClientCertificate is true.
        private System.Security.Cryptography.X509Certificates.StoreName _StoreName = StoreName.My;
        private System.Security.Cryptography.X509Certificates.StoreLocation _StoreLocation = StoreLocation.CurrentUser;
        private System.Security.Cryptography.X509Certificates.X509FindType _FindType = X509FindType.FindBySubjectName;
        // Holds the value matched against FindType, such as a subject name under the default
        // FindBySubjectName.
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _FindValue = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof (String));

        #endregion

        #region Properties

        [Category("Others")]
        [VariableOrValueNotEmptyRule]
        [VariableType(typeof (Int32))]
        public VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            set
            {
                _Timeout = value;
                IsValid(true);
            }
        }

        // The chosen usage decides whether sessionId is shown, how RunValidation treats an empty
        // value, and whether Run sends the value or null.
        [Category("input params"),DisplayName("sessionId"), PropertyEditor(typeof (RadioButtonGroup))]
        public WebParamUsageType Usage_Input_sessionId
        {
            get { return _usage_Input_sessionId; }
            set
            {
                _usage_Input_sessionId = value;
                IsValid(true);
            }
        }

        // Hidden when its usage is NeverSend, because Run then replaces the resolved value with
        // null.
        [Category("inputs")]
        [VariableType(typeof (String))]
        [HideIfValueIs("Usage_Input_sessionId", WebParamUsageType.NeverSend)]
        public VariableOrValueDataType sessionId
        {
            get { return _sessionId; }
            set
            {
                _sessionId = value;
                IsValid(true);
            }
        }


        [Category("input params"),DisplayName("emailTemplateId"), PropertyEditor(typeof (RadioButtonGroup))]
        public WebParamUsageType Usage_Input_emailTemplateId
        {
            get { return _usage_Input_emailTemplateId; }
            set
            {
                _usage_Input_emailTemplateId = value;
                IsValid(true);
            }
        }

        [Category("inputs")]
        [VariableType(typeof (String))]
        [HideIfValueIs("Usage_Input_emailTemplateId", WebParamUsageType.NeverSend)]
        public VariableOrValueDataType emailTemplateId
        {
            get { return _emailTemplateId; }
            set
            {
                _emailTemplateId = value;
                IsValid(true);
            }
        }

        // The endpoint address resolved at run time and assigned to the proxy's Url before the
        // call.
        [Category("relative url")]
        [VariableOrValueNotEmptyRule]
        [VariableType(typeof (String))]
        public VariableOrValueDataType Url
        {
            get { return _Url; }
            set
            {
                _Url = value;
                IsValid(true);
            }
        }

        [Category("Security")]
        [VariableType(typeof (ProxySecurityToken))]
        public VariableOrValueDataType SecurityToken
        {
            get { return _securityToken; }
            set
            {
                _securityToken = value;
                IsValid(true);
            }
        }

        // PropertyIndex orders the certificate settings, with this switch first so the fields that
        // depend on it follow.
        [Category("Client Certificate")]
        [PropertyIndex(0)]
        public bool UseClientCertificate
        {
            get { return useClientCertificate; }
            set
            {
                useClientCertificate = value;
                IsValid(true);
            }
        }

        // Unlike most setters these skip IsValid(true), since RunValidation reads neither the
        // store name, the location nor the find type.
        [Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
        [PropertyIndex(1)]
        public StoreName StoreName
        {
            get { return _StoreName; }
            set { _StoreName = value; }
        }

        [Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
        [PropertyIndex(2)]
        public StoreLocation StoreLocation
        {
            get { return _StoreLocation; }
            set { _StoreLocation = value; }
        }

        [Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
        [PropertyIndex(3)]
        public X509FindType FindType
        {
            get { return _FindType; }
            set { _FindType = value; }
        }

        [Category("Client Certificate")]
        [HideIfValueIs("UseClientCertificate", false)]
        [VariableType(typeof (String))]
        [PropertyIndex(4)]
        public VariableOrValueDataType FindValue
        {
            get { return _FindValue; }
            set
            {
                _FindValue = value;
                IsValid(true);
            }
        }

        #endregion

        // Collects reasons in a list and returns them all at once; an empty result means no
        // problems were found.
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList invalidReasons = new InvalidReasonsList();
            
            if (useClientCertificate)
            {
                // The setter accepts null, so null is checked before IsFilledIn to avoid a null
                // dereference during validation.
                if (_FindValue == null || !_FindValue.IsFilledIn())
                {
                    invalidReasons.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.ComponentSet, new[]{"FindValue"}));
                }
            }
            
            // Three cases for an empty sessionId: AlwaysSend adds a reason at the default break
            // level, AssignNullIfEmpty adds one at BreakLevel.Valid, and NeverSend adds nothing
            // because the value is never sent.
            if (!_sessionId.IsFilledIn())
            {
                if (_usage_Input_sessionId == WebParamUsageType.AlwaysSend)
                {
                    invalidReasons.Add(new InvalidReason(this, "'sessionId' must be filled in", new[] {"sessionId"}));
                }
                else if(_usage_Input_sessionId == WebParamUsageType.AssignNullIfEmpty)
                {
                    invalidReasons.Add(new InvalidReason(this, "'sessionId' is empty", BreakLevel.Valid, new[] {"sessionId"}));
                }
            }
            // Applies the same three-way rule as sessionId to emailTemplateId.
            if (!_emailTemplateId.IsFilledIn())
            {
                if (_usage_Input_emailTemplateId == WebParamUsageType.AlwaysSend)
                {
                    invalidReasons.Add(new InvalidReason(this, "'emailTemplateId' must be filled in", new[] {"emailTemplateId"}));
                }
                else if(_usage_Input_emailTemplateId == WebParamUsageType.AssignNullIfEmpty)
                {
                    invalidReasons.Add(new InvalidReason(this, "'emailTemplateId' is empty", BreakLevel.Valid, new[] {"emailTemplateId"}));
                }
            }

            return invalidReasons.GetInvalidReasons();
        }

        // The base state is written first, then each field under a string key; ReadFromStream
        // looks the fields up by these exact keys, so a renamed key stops its field from being
        // restored.
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);

            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);
            stream.AddValue("_usage_Input_sessionId", _usage_Input_sessionId);
            stream.AddValue("_sessionId", _sessionId);
            stream.AddValue("_usage_Input_emailTemplateId", _usage_Input_emailTemplateId);
            stream.AddValue("_emailTemplateId", _emailTemplateId);
            stream.AddValue("StoreName", _StoreName);
            stream.AddValue("StoreLocation", _StoreLocation);
            stream.AddValue("FindType", _FindType);
            stream.AddValue("FindValue", _FindValue);
            stream.AddValue("useClientCertificate", useClientCertificate);
            stream.AddValue("_securityToken", _securityToken);
        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            // The base state is read first, in the same order WriteToStream wrote it.
            base.ReadFromStream(stream);

            // _Url and _Timeout are read without a ContainsValue check, so a stream must contain
            // both keys.
            _Url = (VariableOrValueDataType) stream.GetValue("_Url", typeof (VariableOrValueDataType));
            _Timeout = (VariableOrValueDataType) stream.GetValue("_Timeout", typeof (VariableOrValueDataType));
            // Every other key is optional, and a missing key keeps the field initializer's value;
            // for example, a stream without "useClientCertificate" leaves it false and the
            // certificate lookup is skipped.
            if (stream.ContainsValue("_usage_Input_sessionId"))
            {
                _usage_Input_sessionId = (WebParamUsageType) stream.GetValue("_usage_Input_sessionId", typeof (WebParamUsageType));
            }
            if (stream.ContainsValue("_sessionId"))
            {
                _sessionId = (VariableOrValueDataType) stream.GetValue("_sessionId", typeof (VariableOrValueDataType));
            }
            if (stream.ContainsValue("_usage_Input_emailTemplateId"))
            {
                _usage_Input_emailTemplateId = (WebParamUsageType) stream.GetValue("_usage_Input_emailTemplateId", typeof (WebParamUsageType));
            }
            if (stream.ContainsValue("_emailTemplateId"))
            {
                _emailTemplateId = (VariableOrValueDataType) stream.GetValue("_emailTemplateId", typeof (VariableOrValueDataType));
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
                _securityToken = (VariableOrValueDataType) stream.GetValue("_securityToken", typeof (VariableOrValueDataType));
            }
        }

        // Resolves every value against the supplied data, then makes exactly one proxy call; any
        // exception is logged and rethrown.
        public override void Run(LogicBase.Core.Data.IData data)
        {
            try
            {
                // The value is resolved even when usage is NeverSend and is then overwritten with
                // null in the else branch.
                String valueOf_sessionId = (String) sessionId.GetValue(data);
                if (_usage_Input_sessionId != WebParamUsageType.NeverSend)
                {
                    if (IsDebugEnabled)
                    {
                        if (valueOf_sessionId != null)
                        {
                            LogDebug(data, String.Format("Param {0} of type = {1} and value = {2}", "sessionId", typeof (String), valueOf_sessionId));
                        }
                        else
                        {
                            LogDebug(data, String.Format("Param {0} of type = {1} and value is NULL", "sessionId", typeof (String)));
                        }
                    }
                }
                else
                {
                    // String is a reference type, so IsValueType is false and execution always
                    // continues to the assignment of null below.
                    if (typeof (String).IsValueType)
                    {
                        throw new Exception("ValueType webparam cannot be ignored");
                    }
                    valueOf_sessionId = (String) null;
                }
                // Handled the same way as sessionId: debug logging of the value when it is sent,
                // null when usage is NeverSend.
                String valueOf_emailTemplateId = (String) emailTemplateId.GetValue(data);
                if (_usage_Input_emailTemplateId != WebParamUsageType.NeverSend)
                {
                    if (IsDebugEnabled)
                    {
                        if (valueOf_emailTemplateId != null)
                        {
                            LogDebug(data, String.Format("Param {0} of type = {1} and value = {2}", "emailTemplateId", typeof (String), valueOf_emailTemplateId));
                        }
                        else
                        {
                            LogDebug(data, String.Format("Param {0} of type = {1} and value is NULL", "emailTemplateId", typeof (String)));
                        }
                    }
                }
                else
                {
                    if (typeof (String).IsValueType)
                    {
                        throw new Exception("ValueType webparam cannot be ignored");
                    }
                    valueOf_emailTemplateId = (String) null;
                }
                string url = (String) Url.GetValue(data);
                if (IsDebugEnabled)
                {
                    LogDebug(data, "Url = " + url);
                }
                // A direct unboxing cast, so the resolved value must be an Int32, as the
                // VariableType attribute on Timeout requires.
                int timeout = (int) Timeout.GetValue(data);
                if(IsDebugEnabled)
                {
                    LogDebug(data, "Timeout = " + timeout);
                }
                // Stays null unless a token is configured; the token, if any, is passed to
                // ProxyFactory.GetProxy.
                ProxySecurityToken securityToken = null;
                if (_securityToken.IsFilledIn())
                {
                    securityToken = (ProxySecurityToken)_securityToken.GetValue(data);
                }

                RulesDataService port = (RulesDataService) ProxyFactory.GetProxy(typeof (RulesDataService), securityToken);
                port.Url = url;
                port.Timeout = timeout;
                if (useClientCertificate)
                {
                    // The store is opened read-only because it is only searched.
                    X509Store store = new X509Store(StoreName, StoreLocation);
                    store.Open(OpenFlags.ReadOnly);
                    // validOnly is true, so only certificates that pass validation are returned;
                    // an expired certificate that matches the find value is left out, and the
                    // check below then throws.
                    X509Certificate2Collection collection = store.Certificates.Find(FindType, FindValue.GetValue(data), true);
	                if (collection.Count < 1)
	                {
                        throw new Exception("Client Certificate is not found!");
	                }
	                // When several certificates match, only the first one in the collection is
	                // attached.
	                port.ClientCertificates.Add(collection[0]);
                }
                // Values left as null by NeverSend are passed as null to the service.
                port.DeleteEmailTemplate(valueOf_sessionId, valueOf_emailTemplateId);
                if (IsDebugEnabled)
                {
                    LogDebug(data, "done!");
                }
            }
            catch (Exception exception)
            {
                // The error is only logged when error logging is enabled.
                if (IsErrorEnabled)
                {
                    LogError(data, "Exception at Run method with message :" + exception.Message);
                }
                // A bare throw rethrows the exception with its original stack trace, so the
                // failure still reaches the caller of Run.
                throw;
            }
        }
    }
}
