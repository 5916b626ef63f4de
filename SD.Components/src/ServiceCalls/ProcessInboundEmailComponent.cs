/*
 * Calls a Service Desk inbound-mail web service from a workflow step, handing it one email and
 * storing the string it returns in a workflow variable. Designer properties hold the email input
 * and its usage mode, the URL, the timeout, an optional security token and the output settings,
 * and every setter calls IsValid(true) after storing the new value. RunValidation and GetAddedData
 * tell the designer what is missing and which variable the step adds. WriteToStream and
 * ReadFromStream persist the same fields under matching string keys. At run time Run resolves each
 * input against the IData, gets a proxy from ProxyFactory, calls ProcessInboundEmail and writes
 * the reply to the variable named by Result, logging and rethrowing any failure.
 */
using System;
using System.Collections.Generic;
using LogicBase.Core.Data;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.DynamicType;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using System.ComponentModel;
using LogicBase.Core.PropertySheets;
using LogicBase.Core;
using LogicBase.Framework;
using LogicBase.Core.Utilities.PropertySheets;
using System.Drawing.Design;
using LogicBase.Core.Ensemble.ReportingStorageGateway;
using LogicBase.Components.Default.Security;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Components.Default;
using Brareza.ServiceDesk.Data;
using LogicBase.Components.Email;

namespace SD.Components.ServiceCalls
{   
    [Serializable]
    [PropertyPageJoin("Directory Service", new string[]
        {
            "Session"
        })]
    [PropertyPageJoin("Advanced", new string[]
        {
            "Others"
        })]
    [PropertyPageJoin("Security", new string[]
        {
            "Client Credentials",
            "Service Credentials",
            "Request",
            "Response",
            "Fault",
            "More Security"
        })]
    [PropertyPageJoin("Params Usage", new string[]
        {
            "input params",
            "output params"
        })]
    [PropertyPageJoin("Configuration", new string[]
        {
            "relative url",
            "headers",
            "inputs",
            "outputs"
        })]
    [PropertyPageOrder(new string[]
        {
            "Configuration",
            "Advanced",
			"Settings"
        })]
    [ComponentCategory("InboundMailManagement")]
    [AltirisPublisher()]
		[VirtuosoComponentDescription()]
	[ServiceContext("ServiceDesk")]
    public class ProcessInboundEmailComponent :
        AbstractSinglePathProcessComponent,
        IStorable,
        ISinglePathDataAdded
    {
        #region properties
        // Resolved in Run and cast straight to int, so a variable bound here must hold an int; the
        // default of 10000 is passed unchanged to the proxy's Timeout.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000);

        [VariableOrValueNotEmptyRule()]
        [VariableType(typeof(int), false, false)]
        [Category("Others")]
        public VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            set
            {
                _Timeout = value;
                IsValid(true);
            }
        }

        // Decides how an unfilled EmailMessage is treated: UseVariable makes it a blocking
        // validation reason, AcceptEmpty only a BreakLevel.None reason, and Ignored adds no reason
        // and makes Run send null to the service.
        private WebParamUsageType _usage_Input_EmailMessage = WebParamUsageType.AcceptEmpty;

        [PropertyEditor(typeof(RadioButtonGroup))]
        [DisplayName("EmailMessage")]
        [Category("input params")]
        public WebParamUsageType Usage_Input_EmailMessage
        {
            get { return _usage_Input_EmailMessage; }
            set
            {
                _usage_Input_EmailMessage = value;
                IsValid(true);
            }
        }

        // Resolved in Run to an EmailDataType; it is evaluated even when the usage mode is
        // Ignored, and that value is then discarded.
        private VariableOrValueDataType _EmailMessage = new VariableOrValueDataType(typeof(EmailDataType));

        [VariableType(typeof(EmailDataType), false, false)]
        [HideIfValueIs("Usage_Input_EmailMessage", WebParamUsageType.Ignored)]
        [Category("inputs")]
        public VariableOrValueDataType EmailMessage
        {
            get { return _EmailMessage; }
            set
            {
                _EmailMessage = value;
                IsValid(true);
            }
        }

        // Resolved to a string in Run and assigned as-is to the proxy's Url.
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));

        [VariableOrValueNotEmptyRule()]
        [VariableType(typeof(string), false, false)]
        [Category("relative url")]
        public VariableOrValueDataType Url
        {
            get { return _Url; }
            set
            {
                _Url = value;
                IsValid(true);
            }
        }

        // Optional: when it is not filled in, Run passes a null token to ProxyFactory.GetProxy.
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));

        [VariableType(typeof(ProxySecurityToken))]
        [Category("Security")]
        public VariableOrValueDataType SecurityToken
        {
            get { return _securityToken; }
            set
            {
                _securityToken = value;
                IsValid(true);
            }
        }

        // When false, a null service result makes Run throw; when true, a null result is stored
        // in Result.
        private bool _canReturnNull = false;

        [Category("outputs")]
        [PropertyIndex(0)]
        public bool CanReturnNull
        {
            get { return _canReturnNull; }
            set
            {
                _canReturnNull = value;
                IsValid(true);
            }
        }

        // Name of the workflow variable that receives the service's string reply.
        private string _Result = "ProcessInboundEmailComponentResult";

        [VariableType(typeof(string), false, true)]
        [StringNotEmptyRule]
        [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        [Category("outputs")]
        public string Result
        {
            get { return _Result; }
            set
            {
                _Result = value;
                IsValid(true);
            }
        }
        #endregion properties

        #region overridden IValid interface
        // Only EmailMessage is checked here, and the severity of the reason depends on the usage
        // mode. With Ignored no reason is added, so an empty email input passes validation.
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList list = new InvalidReasonsList();

            if (!_EmailMessage.IsFilledIn())
            {
                if (_usage_Input_EmailMessage == WebParamUsageType.UseVariable)
                    list.Add(new InvalidReason(this, "'EmailMessage' must be filled in", new string[] { "EmailMessage" }));
                else
                    if (_usage_Input_EmailMessage == WebParamUsageType.AcceptEmpty)
                        list.Add(new InvalidReason(this, "'EmailMessage' is empty", BreakLevel.None, new string[] { "EmailMessage" }));
            }
            return list.GetInvalidReasons();
        }
        #endregion component property validation

        #region overridden private IStorable members
        // Each key string must match the one used in ReadFromStream, or that field is not restored
        // when the component is loaded.
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);
            stream.AddValue("_canReturnNull", _canReturnNull);
            stream.AddValue("_Result", _Result);
            stream.AddValue("_usage_Input_EmailMessage", _usage_Input_EmailMessage);
            stream.AddValue("_EmailMessage", _EmailMessage);
            stream.AddValue("_securityToken", _securityToken);
        }

        // _Url, _Timeout and _Result are read unconditionally, so their keys are expected in every
        // stream. The other fields are read only when ContainsValue finds their key and otherwise
        // keep their initializer values, e.g. _canReturnNull stays false and the email usage stays
        // AcceptEmpty.
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            _Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
            _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
            if (stream.ContainsValue("_canReturnNull")) _canReturnNull = stream.GetBoolean("_canReturnNull");
            _Result = (string)stream.GetValue("_Result", typeof(string));
            if (stream.ContainsValue("_usage_Input_EmailMessage"))
            {
                _usage_Input_EmailMessage = (WebParamUsageType)stream.GetValue("_usage_Input_EmailMessage", typeof(WebParamUsageType));
            }
            if (stream.ContainsValue("_EmailMessage"))
            {
                _EmailMessage = (VariableOrValueDataType)stream.GetValue("_EmailMessage", typeof(VariableOrValueDataType));
            }
            if (stream.ContainsValue("_securityToken")) _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
        }
        #endregion overridden private IStorable members

        #region IComponent Members
        // The output is declared with CanReturnNull so the designer knows whether the variable may
        // hold null.
        public DataDefinition[] GetAddedData()
        {
            List<DataDefinition> daList = new List<DataDefinition>();
            // With a null or empty Result no variable is declared and an empty array is returned.
            if (Result != null && Result != "")
            {
                daList.Add(new DataDefinition(Result, typeof(string), false, CanReturnNull));
            }
            return daList.ToArray();
        }

        public override void Run(IData data)
        {
            try
            {
                // Typed null used to blank out an Ignored input; casting null cannot produce a
                // value type, hence the IsValueType guard below.
                object pseudo = null;
                EmailDataType emailMessage
                    = (EmailDataType)EmailMessage.GetValue(data);
                if (_usage_Input_EmailMessage == WebParamUsageType.Ignored)
                {
                    if (typeof(EmailDataType).IsValueType)
                        throw new Exception("ValueType webparam cannot be ignored");
                    emailMessage = (EmailDataType)pseudo;
                }
                else
                {
                    if (IsDebugEnabled)
                    {
                        // string.Format renders the email through its ToString, so the logged text
                        // is whatever EmailDataType produces.
                        if (emailMessage != null)
                            LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}",
                                "EmailMessage",
                                typeof(EmailDataType),
                                emailMessage));
                        else
                            LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL",
                                "EmailMessage",
                                typeof(EmailDataType)));
                    }
                }

                string url = (string)Url.GetValue(data);
                if (IsDebugEnabled)
                {
                    LogDebug(data, "Url = " + url);
                }

                // Unboxing cast: a resolved value that is not a boxed int throws
                // InvalidCastException, which the catch below logs and rethrows.
                int timeout = (int)Timeout.GetValue(data);
                if (IsDebugEnabled)
                {
                    LogDebug(data, "Timeout = " + timeout.ToString());
                }

                ProxySecurityToken st = null;
                // The token is resolved only when configured; otherwise st stays null for
                // GetProxy.
                if (_securityToken.IsFilledIn())
                {
                    st = (ProxySecurityToken)_securityToken.GetValue(data);
                }

                ServiceDeskEmailProcessing.InboundMailManagement service
                    = (ServiceDeskEmailProcessing.InboundMailManagement)
                        LogicBase.Core.Utilities.ProxyFactory.GetProxy(
                            typeof(ServiceDeskEmailProcessing.InboundMailManagement), st);

                // The proxy is set up for each run from the resolved values before
                // ProcessInboundEmail is invoked.
                service.Url = url;
                service.Timeout = timeout;
                string result =
                service.ProcessInboundEmail(emailMessage);

                // With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
                if (result != null || CanReturnNull)
                {
                    data[Result] = result;
                }
                else
                {
                    // Reached only when result is null and CanReturnNull is false. With error
                    // logging enabled, the exception is logged here and again by the catch block
                    // before it is rethrown, so one failure gives two error entries.
                    if (!CanReturnNull)
                    {
                        Exception ex = new Exception("Null return is not allowed");
                        if (IsErrorEnabled)
                            LogError(data, ex);
                        throw ex;
                    }
                }
                if (IsDebugEnabled)
                {
                    LogDebug(data, "done!");
                }
            }
            catch (Exception ex)
            {
                // Logs only the message text; the bare throw rethrows the original exception with
                // its stack trace, so callers see the service or cast error itself.
                if (IsErrorEnabled)
                {
                    LogError(data, "Exception at Run method with message :" + ex.Message);
                }
                throw;
            }
        }

        #endregion
    }
}
