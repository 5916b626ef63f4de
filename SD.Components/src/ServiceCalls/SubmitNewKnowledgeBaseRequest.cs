/*
 * Defines a workflow component that submits a knowledge base request through a `KnowledgeBase`
 * service proxy and stores what the service returns in workflow variables. Six string inputs each
 * pair a value holder with a usage setting. That setting drives three things: which warnings or
 * errors `RunValidation` reports, whether the editor shows the input, and whether `Run` sends the
 * resolved value or null. `WriteToStream` and `ReadFromStream` save and restore the same set of
 * keys. `GetAddedData` declares the output variables that `Run` later fills. At run time every
 * value is resolved from the `IData` passed in, the proxy is built and given its URL and timeout,
 * `Execute` is called, and a process ID lookup is optionally polled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using LogicBase.Framework;
using LogicBase.Core;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Utilities;
using LogicBase.Components.Default.Security;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using SD.Components.ServiceDeskKBServices;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Core.Security;
using LogicBase.Core.PropertySheets;

using LogicBase.Core.Licensing.New.Attributes;

namespace SD.Components.ServiceCalls
{
    /// <summary>
    /// The attributes group the property categories used on the members below into named pages and
    /// set the order of those pages. Implementing `ISinglePathDataAdded` lets the designer learn
    /// the output variables through `GetAddedData`.
    /// </summary>
    [PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" })]
    [PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
    [PropertyPageJoin("Directory Service", new string[] { "Session" })]
    [PropertyPageOrder(new string[] { "Configuration", "Advanced", "Settings" })]
    [ServiceContext("ServiceDesk")]
    [ComponentCategory("ServiceDesk.ProcessConnectors")]
    [PropertyPageJoin("Advanced", new string[] { "Others" })]
    [PropertyPageJoin("Security", new string[] {"Client Credentials",
                                                "Service Credentials",
                                                "Request",
                                                "Response",
                                                "Fault",
                                                "More Security"})]
    [Serializable]
    public class SubmitNewKnowledgeBaseRequest : AbstractSinglePathProcessComponent, IStorable, ISinglePathDataAdded
    {
        // The timeout is typed `int` with a default of 10000; `Run` casts the resolved value to
        // `int` and assigns it to the proxy's `Timeout`.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000);
        // Each input has a usage field and a value field. The default of `Optional` means an empty
        // value only produces a `BreakLevel.Normal` reason in `RunValidation`, not a hard error.
        private LogicBase.Framework.WebParamUsageType _usage_Input_Title = WebParamUsageType.Optional;
        private VariableOrValueDataType _Title = new VariableOrValueDataType(typeof(string));
        // Unlike the other inputs, this one has no usage field. It is never checked in
        // `RunValidation` and is always passed as the last argument to `Execute`, and it is
        // serialized under the key `"_fromTaskID"`.
        private VariableOrValueDataType fromTaskID = new VariableOrValueDataType(typeof(string));
        private LogicBase.Framework.WebParamUsageType _usage_Input_Source = WebParamUsageType.Optional;
        private VariableOrValueDataType _Source = new VariableOrValueDataType(typeof(string));
        private LogicBase.Framework.WebParamUsageType _usage_Input_ReferenceType = WebParamUsageType.Optional;
        private VariableOrValueDataType _ReferenceType = new VariableOrValueDataType(typeof(string));
        private LogicBase.Framework.WebParamUsageType _usage_Input_Submitter = WebParamUsageType.Optional;
        private VariableOrValueDataType _Submitter = new VariableOrValueDataType(typeof(string));
        private LogicBase.Framework.WebParamUsageType _usage_Input_BodyText = WebParamUsageType.Optional;
        private VariableOrValueDataType _BodyText = new VariableOrValueDataType(typeof(string));
        private LogicBase.Framework.WebParamUsageType _usage_Input_ReferenceID = WebParamUsageType.Optional;
        private VariableOrValueDataType _ReferenceID = new VariableOrValueDataType(typeof(string));
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
        // This is only read in `Run` when it is filled in; otherwise a null token is handed to
        // `ProxyFactory.GetProxy`.
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
        // Holds the name of the variable that receives `Execute`'s return value, not the value
        // itself.
        private string _Result = "SubmittDocumentIncidentsandResolutionsResult";
        // When false, `Run` skips the process ID lookup and `GetAddedData` does not declare
        // `ProcessIDResult`.
        private bool _returnPID = false;
        private string _ProcessIDResult = "NewIncidentProcessID";

        public SubmitNewKnowledgeBaseRequest() : base()
        {

        }
        // Because of `VariableOrValueNotEmptyRule`, the timeout must be supplied either as a
        // literal or as a variable.
        [Category("Others")]
        [VariableType(typeof(int), false)]
        [LogicBase.Core.Data.DataTypes.VariableOrValueNotEmptyRule()]
        public VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            set { _Timeout = value; IsValid(true); }
        }
        // The usage choice is edited as a radio group. Choosing `Ignore` hides the matching value
        // property through its `HideIfValueIs` attribute, and in `Run` it sends null for that
        // parameter.
        [PropertyEditor(typeof(RadioButtonGroup))]
        [Category("input params")]
        [DisplayName("Title")]
        public WebParamUsageType Usage_Input_Title
        {
            get { return _usage_Input_Title; }
            set { _usage_Input_Title = value; IsValid(true); }
        }

        [Category("inputs")]
        [HideIfValueIs("Usage_Input_Title", WebParamUsageType.Ignore)]
        [VariableType(typeof(string), false)]
        public VariableOrValueDataType Title
        {
            get { return _Title; }
            set { _Title = value; IsValid(true); }
        }

        // With no usage property and no `HideIfValueIs`, this input is always visible and always
        // sent as resolved, even when empty.
        [Category("inputs")]
        [VariableType(typeof(string), false)]

        public VariableOrValueDataType FromTaskID
        {
            get { return fromTaskID; }
            set { fromTaskID = value; IsValid(true); }
        }
        [PropertyEditor(typeof(RadioButtonGroup))]
        [Category("input params")]
        [DisplayName("Source")]
        public WebParamUsageType Usage_Input_Source
        {
            get { return _usage_Input_Source; }
            set { _usage_Input_Source = value; IsValid(true); }
        }

        [VariableType(typeof(string), false)]
        [HideIfValueIs("Usage_Input_Source", WebParamUsageType.Ignore)]
        [Category("inputs")]
        public VariableOrValueDataType Source
        {
            get { return _Source; }
            set { _Source = value; IsValid(true); }
        }
        [PropertyEditor(typeof(RadioButtonGroup))]
        [DisplayName("ReferenceType")]
        [Category("input params")]
        public WebParamUsageType Usage_Input_ReferenceType
        {
            get { return _usage_Input_ReferenceType; }
            set { _usage_Input_ReferenceType = value; IsValid(true); }
        }

        [HideIfValueIs("Usage_Input_ReferenceType", WebParamUsageType.Ignore)]
        [VariableType(typeof(string), false)]
        [Category("inputs")]
        public VariableOrValueDataType ReferenceType
        {
            get { return _ReferenceType; }
            set { _ReferenceType = value; IsValid(true); }
        }
        [PropertyEditor(typeof(RadioButtonGroup))]
        [Category("input params")]
        [DisplayName("Submitter")]
        public WebParamUsageType Usage_Input_Submitter
        {
            get { return _usage_Input_Submitter; }
            set { _usage_Input_Submitter = value; IsValid(true); }
        }

        [HideIfValueIs("Usage_Input_Submitter", WebParamUsageType.Ignore)]
        [VariableType(typeof(string), false)]
        [Category("inputs")]
        public VariableOrValueDataType Submitter
        {
            get { return _Submitter; }
            set { _Submitter = value; IsValid(true); }
        }
        [PropertyEditor(typeof(RadioButtonGroup))]
        [Category("input params")]
        [DisplayName("BodyText")]
        public WebParamUsageType Usage_Input_BodyText
        {
            get { return _usage_Input_BodyText; }
            set { _usage_Input_BodyText = value; IsValid(true); }
        }

        [HideIfValueIs("Usage_Input_BodyText", WebParamUsageType.Ignore)]
        [VariableType(typeof(string), false)]
        [Category("inputs")]
        public VariableOrValueDataType BodyText
        {
            get { return _BodyText; }
            set { _BodyText = value; IsValid(true); }
        }
        [PropertyEditor(typeof(RadioButtonGroup))]
        [Category("input params")]
        [DisplayName("ReferenceID")]
        public WebParamUsageType Usage_Input_ReferenceID
        {
            get { return _usage_Input_ReferenceID; }
            set { _usage_Input_ReferenceID = value; IsValid(true); }
        }

        [HideIfValueIs("Usage_Input_ReferenceID", WebParamUsageType.Ignore)]
        [VariableType(typeof(string), false)]
        [Category("inputs")]
        public VariableOrValueDataType ReferenceID
        {
            get { return _ReferenceID; }
            set { _ReferenceID = value; IsValid(true); }
        }

        // The service URL is resolved from the data on every run and assigned to the proxy before
        // the call, so each run can point at a different endpoint.
        [Category("relative url")]
        [VariableType(typeof(string), false)]
        [LogicBase.Core.Data.DataTypes.VariableOrValueNotEmptyRule()]
        public VariableOrValueDataType Url
        {
            get { return _Url; }
            set { _Url = value; IsValid(true); }
        }

        [Category("Security")]
        [VariableType(typeof(ProxySecurityToken))]
        public VariableOrValueDataType SecurityToken
        {
            get { return _securityToken; }
            set { _securityToken = value; IsValid(true); }
        }

        // This property is a variable name picked with the variable editor. `StringNotEmptyRule`
        // requires it to be set, and `GetAddedData` declares a string variable under this name.
        [Category("outputs")]
        [Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [VariableType(typeof(string), false, true)]
        [LogicBase.Framework.StringNotEmptyRule()]
        public string Result
        {
            get { return _Result; }
            set { _Result = value; IsValid(true); }
        }
        // Toggling this flag shows or hides `ProcessIDResult` through `BoolConditionalHide`. It
        // also controls both the lookup in `Run` and the declaration in `GetAddedData`.
        [Category("outputs")]
        public bool ReturnProcessID
        {
            get { return _returnPID; }
            set { _returnPID = value; }
        }
        // This output name is only used when `ReturnProcessID` is true; the default name applies
        // if it is left untouched.
        [BoolConditionalHide("ReturnProcessID", BoolConditionalHideType.IfFalse)]
        [Category("outputs")]
        [Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [VariableType(typeof(string), false, true)]
        public string ProcessIDResult
        {
            get { return _ProcessIDResult; }
            set { _ProcessIDResult = value; IsValid(true); }
        }

        // Only the six usage-controlled inputs are checked here; `Url`, `Timeout` and `Result`
        // rely on their attribute rules. A reason is added only when a value is not filled in:
        // `Required` adds a reason with no break level, `Optional` adds one with
        // `BreakLevel.Normal`, and `Ignore` adds nothing. For example, an empty `Title` set to
        // `Required` yields "'Title' must be filled in", while the same empty value set to
        // `Ignore` yields no reason.
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList invalidReasons = new InvalidReasonsList();
            if (!_Title.IsFilledIn())
            {
                if (_usage_Input_Title == WebParamUsageType.Required)
                    invalidReasons.Add(new InvalidReason(this, "'Title' must be filled in", "Title"));
                else if (_usage_Input_Title == WebParamUsageType.Optional)
                    invalidReasons.Add(new InvalidReason(this, "'Title' is empty", BreakLevel.Normal, "Title"));
            }
            if (!_Source.IsFilledIn())
            {
                if (_usage_Input_Source == WebParamUsageType.Required)
                    invalidReasons.Add(new InvalidReason(this, "'Source' must be filled in", "Source"));
                else if (_usage_Input_Source == WebParamUsageType.Optional)
                    invalidReasons.Add(new InvalidReason(this, "'Source' is empty", BreakLevel.Normal, "Source"));
            }
            if (!_ReferenceType.IsFilledIn())
            {
                if (_usage_Input_ReferenceType == WebParamUsageType.Required)
                    invalidReasons.Add(new InvalidReason(this, "'ReferenceType' must be filled in", "ReferenceType"));
                else if (_usage_Input_ReferenceType == WebParamUsageType.Optional)
                    invalidReasons.Add(new InvalidReason(this, "'ReferenceType' is empty", BreakLevel.Normal, "ReferenceType"));
            }
            if (!_Submitter.IsFilledIn())
            {
                if (_usage_Input_Submitter == WebParamUsageType.Required)
                    invalidReasons.Add(new InvalidReason(this, "'Submitter' must be filled in", "Submitter"));
                else if (_usage_Input_Submitter == WebParamUsageType.Optional)
                    invalidReasons.Add(new InvalidReason(this, "'Submitter' is empty", BreakLevel.Normal, "Submitter"));
            }
            if (!_BodyText.IsFilledIn())
            {
                if (_usage_Input_BodyText == WebParamUsageType.Required)
                    invalidReasons.Add(new InvalidReason(this, "'BodyText' must be filled in", "BodyText"));
                else if (_usage_Input_BodyText == WebParamUsageType.Optional)
                    invalidReasons.Add(new InvalidReason(this, "'BodyText' is empty", BreakLevel.Normal, "BodyText"));
            }
            if (!_ReferenceID.IsFilledIn())
            {
                if (_usage_Input_ReferenceID == WebParamUsageType.Required)
                    invalidReasons.Add(new InvalidReason(this, "'ReferenceID' must be filled in", "ReferenceID"));
                else if (_usage_Input_ReferenceID == WebParamUsageType.Optional)
                    invalidReasons.Add(new InvalidReason(this, "'ReferenceID' is empty", BreakLevel.Normal, "ReferenceID"));
            }
            return invalidReasons.GetInvalidReasons();
        }
        // The base state is written first. Every key here must match the key `ReadFromStream`
        // looks up, or the value reverts to its initializer default on load.
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);
            stream.AddValue("_returnPID", _returnPID);
            stream.AddValue("_ProcessIDResult", _ProcessIDResult);
            stream.AddValue("_Result", _Result);
            stream.AddValue("_usage_Input_Title", _usage_Input_Title);
            stream.AddValue("_Title", _Title);
            stream.AddValue("_usage_Input_Source", _usage_Input_Source);
            stream.AddValue("_Source", _Source);
            stream.AddValue("_usage_Input_ReferenceType", _usage_Input_ReferenceType);
            stream.AddValue("_ReferenceType", _ReferenceType);
            stream.AddValue("_usage_Input_Submitter", _usage_Input_Submitter);
            stream.AddValue("_Submitter", _Submitter);
            stream.AddValue("_usage_Input_BodyText", _usage_Input_BodyText);
            stream.AddValue("_BodyText", _BodyText);
            stream.AddValue("_usage_Input_ReferenceID", _usage_Input_ReferenceID);
            stream.AddValue("_ReferenceID", _ReferenceID);
            // The key keeps a leading underscore even though the field has none; `ReadFromStream`
            // reads the same `"_fromTaskID"` key.
            stream.AddValue("_fromTaskID", fromTaskID);
            stream.AddValue("_securityToken", _securityToken);
        }
        // The base state is read first, mirroring the write order, before this component's own
        // keys are restored.
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            // Url, Timeout and Result are read without a `ContainsValue` check, so the stream is
            // expected to contain these three keys.
            _Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
            _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
            _Result = (string)stream.GetValue("_Result", typeof(string));

            // Every remaining key is guarded. A stream that lacks one leaves the field at its
            // initializer default, for example the usage setting stays `Optional` and `_returnPID`
            // stays false.
            if (stream.ContainsValue("_returnPID"))
            {
                _returnPID = stream.GetBoolean("_returnPID");
            }
            if (stream.ContainsValue("_ProcessIDResult"))
            {
                _ProcessIDResult = (string)stream.GetValue("_ProcessIDResult", typeof(string));
            }
            if (stream.ContainsValue("_usage_Input_Title"))
            {
                _usage_Input_Title = (WebParamUsageType)stream.GetValue("_usage_Input_Title", typeof(WebParamUsageType));
            }
            if (stream.ContainsValue("_Title"))
            {
                _Title = (VariableOrValueDataType)stream.GetValue("_Title", typeof(VariableOrValueDataType));
            }
            if (stream.ContainsValue("_usage_Input_Source"))
            {
                _usage_Input_Source = (WebParamUsageType)stream.GetValue("_usage_Input_Source", typeof(WebParamUsageType));
            }
            if (stream.ContainsValue("_Source"))
            {
                _Source = (VariableOrValueDataType)stream.GetValue("_Source", typeof(VariableOrValueDataType));
            }
            if (stream.ContainsValue("_usage_Input_ReferenceType"))
            {
                _usage_Input_ReferenceType = (WebParamUsageType)stream.GetValue("_usage_Input_ReferenceType", typeof(WebParamUsageType));
            }
            if (stream.ContainsValue("_ReferenceType"))
            {
                _ReferenceType = (VariableOrValueDataType)stream.GetValue("_ReferenceType", typeof(VariableOrValueDataType));
            }
            if (stream.ContainsValue("_usage_Input_Submitter"))
            {
                _usage_Input_Submitter = (WebParamUsageType)stream.GetValue("_usage_Input_Submitter", typeof(WebParamUsageType));
            }
            if (stream.ContainsValue("_Submitter"))
            {
                _Submitter = (VariableOrValueDataType)stream.GetValue("_Submitter", typeof(VariableOrValueDataType));
            }
            if (stream.ContainsValue("_usage_Input_BodyText"))
            {
                _usage_Input_BodyText = (WebParamUsageType)stream.GetValue("_usage_Input_BodyText", typeof(WebParamUsageType));
            }
            if (stream.ContainsValue("_BodyText"))
            {
                _BodyText = (VariableOrValueDataType)stream.GetValue("_BodyText", typeof(VariableOrValueDataType));
            }
            if (stream.ContainsValue("_usage_Input_ReferenceID"))
            {
                _usage_Input_ReferenceID = (WebParamUsageType)stream.GetValue("_usage_Input_ReferenceID", typeof(WebParamUsageType));
            }
            if (stream.ContainsValue("_ReferenceID"))
            {
                _ReferenceID = (VariableOrValueDataType)stream.GetValue("_ReferenceID", typeof(VariableOrValueDataType));
            }
            if (stream.ContainsValue("_fromTaskID"))
            {
                fromTaskID = stream.GetValue<VariableOrValueDataType>("_fromTaskID");
            }
            if (stream.ContainsValue("_securityToken"))
                _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
        }
        // Tells the designer which variables this component adds. Only names that are actually set
        // are returned, each as a non-array string.
        public DataDefinition[] GetAddedData()
        {
            List<DataDefinition> result = new List<DataDefinition>();
            // An empty or null result name declares nothing, so `Run` would write to a variable
            // the designer does not know about.
            if (Result != null && Result != "")
            {
                result.Add(new DataDefinition(Result, typeof(string), false));
            }
            // For example, with `ReturnProcessID` false, or true with an empty name, only the
            // `Result` variable is declared and the array has one element.
            if (_returnPID && !string.IsNullOrEmpty(_ProcessIDResult))
            {
                result.Add(new DataDefinition(_ProcessIDResult, typeof(string), false));
            }
            return result.ToArray();
        }

        // Resolves every input from `data`, calls the service once, writes the outputs back into
        // `data`, and rethrows any exception after logging it.
        public override void Run(IData data)
        {
            try
            {
                object nullValue = null;
                string strTitle = (string)Title.GetValue(data);
                // This local shadows the field of the same name, so the field is reached through
                // `this`. The value is sent as resolved, with no usage check or debug logging.
                string fromTaskID = (string)this.fromTaskID.GetValue(data);
                // An ignored parameter is replaced with null, so the service receives null for it.
                // Any other parameter is kept as resolved and only logged when debug logging is
                // on. The same pattern repeats for the next five inputs.
                if (_usage_Input_Title == WebParamUsageType.Ignore)
                {
                    if (typeof(string).IsValueType) throw new Exception("ValueType webparam cannot be ignored");
                    strTitle = (string)nullValue;
                }
                else
                    if (IsDebugEnabled)
                    {
                        if (strTitle == null) LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "Title", typeof(string)));
                        else LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "Title", typeof(string), strTitle));
                    }

                string strSource = (string)Source.GetValue(data);
                if (_usage_Input_Source == WebParamUsageType.Ignore)
                {
                    if (typeof(string).IsValueType) throw new Exception("ValueType webparam cannot be ignored");
                    strSource = (string)nullValue;
                }
                else
                    if (IsDebugEnabled)
                    {
                        if (strSource == null) LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "Source", typeof(string)));
                        else LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "Source", typeof(string), strSource));
                    }

                string strReferenceType = (string)ReferenceType.GetValue(data);
                if (_usage_Input_ReferenceType == WebParamUsageType.Ignore)
                {
                    if (typeof(string).IsValueType) throw new Exception("ValueType webparam cannot be ignored");
                    strReferenceType = (string)nullValue;
                }
                else
                    if (IsDebugEnabled)
                    {
                        if (strReferenceType == null) LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "ReferenceType", typeof(string)));
                        else LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "ReferenceType", typeof(string), strReferenceType));
                    }

                string strSubmitter = (string)Submitter.GetValue(data);
                if (_usage_Input_Submitter == WebParamUsageType.Ignore)
                {
                    if (typeof(string).IsValueType) throw new Exception("ValueType webparam cannot be ignored");
                    strSubmitter = (string)nullValue;
                }
                else
                    if (IsDebugEnabled)
                    {
                        if (strSubmitter == null) LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "Submitter", typeof(string)));
                        else LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "Submitter", typeof(string), strSubmitter));
                    }

                string strBodyText = (string)BodyText.GetValue(data);
                if (_usage_Input_BodyText == WebParamUsageType.Ignore)
                {
                    if (typeof(string).IsValueType) throw new Exception("ValueType webparam cannot be ignored");
                    strBodyText = (string)nullValue;
                }
                else
                    if (IsDebugEnabled)
                    {
                        if (strBodyText == null) LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "BodyText", typeof(string)));
                        else LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "BodyText", typeof(string), strBodyText));
                    }

                string strReferenceID = (string)ReferenceID.GetValue(data);
                if (_usage_Input_ReferenceID == WebParamUsageType.Ignore)
                {
                    if (typeof(string).IsValueType) throw new Exception("ValueType webparam cannot be ignored");
                    strReferenceID = (string)nullValue;
                }
                else
                    if (IsDebugEnabled)
                    {
                        if (strReferenceID == null) LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "ReferenceID", typeof(string)));
                        else LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "ReferenceID", typeof(string), strReferenceID));
                    }

                // Url and Timeout have no usage option; they are always resolved and only logged.
                string strUrl = (string)Url.GetValue(data);
                if (IsDebugEnabled)
                {
                    LogDebug(data, "Url = " + strUrl);
                }
                // The unboxing cast needs the resolved value to be a boxed `int`; any other type
                // throws `InvalidCastException` and ends up in the catch below.
                int intTimeout = (int)Timeout.GetValue(data);
                if (IsDebugEnabled)
                {
                    LogDebug(data, "Timeout = " + intTimeout);
                }
                // The token stays null unless one was configured, and a null token is passed to
                // the proxy factory as is.
                ProxySecurityToken securityToken = null;
                if (_securityToken.IsFilledIn())
                {
                    securityToken = (ProxySecurityToken)_securityToken.GetValue(data);
                }
                // The proxy's URL and timeout must be set after it is obtained and before
                // `Execute`, because the call uses whatever values the proxy holds at that moment.
                KnowledgeBase service = (KnowledgeBase)ProxyFactory.GetProxy(typeof(KnowledgeBase), securityToken);
                service.Url = strUrl;
                service.Timeout = intTimeout;
                // The arguments are positional strings, so their order must match `Execute`'s
                // signature: title, source, reference type, submitter, body text, reference ID,
                // and then the task ID.
                string result = service.Execute(strTitle, strSource, strReferenceType, strSubmitter, strBodyText, strReferenceID, fromTaskID);
                // A null return leaves any earlier value of the result variable in place instead
                // of overwriting it.
                if (result != null)
                {
                    data[Result] = result;
                }

                if (_returnPID)
                {
                    // The process ID is looked up using the returned value and re-queried at most
                    // twice, with a 300 ms sleep before each retry. For example, if the first
                    // lookup returns empty and the second returns "42", the wait is about 300 ms
                    // and the third lookup is skipped. If all three lookups come back empty, about
                    // 600 ms is spent.
                    string processID = service.get_Global_ReportProcessID(result);
                    for (int i = 0; i < 2; i++)
                    {
                        if (string.IsNullOrEmpty(processID))
                        {
                            System.Threading.Thread.Sleep(300);
                            processID = service.get_Global_ReportProcessID(result);
                        }
                    }
                    // The output is written even when all lookups came back empty, so the variable
                    // can end up null or empty.
                    data[ProcessIDResult] = processID;
                }

                if (IsDebugEnabled)
                {
                    LogDebug(data, "done!");
                }
            }
            catch (Exception exception)
            {
                // The message is logged only when error logging is on. The bare `throw` rethrows
                // the original exception with its stack trace, so the caller still sees the
                // failure.
                if (IsErrorEnabled)
                {
                    LogError(data, "Exception at Run method with message :" + exception.Message);
                }
                throw;
            }
        }
    }
}
