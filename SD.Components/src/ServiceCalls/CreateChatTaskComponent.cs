/*
 * Process component that sends four string inputs (chat room, chat URL, invited participant and
 * requester) to the CreateChatTask web method of the ChatTask SOAP client. It stores the returned
 * string in the process data under the variable named by Result. Each input pairs a
 * VariableOrValueDataType value with a WebParamUsageType, which decides how the input is validated
 * and whether it is sent or replaced by null. RunValidation checks inputs by usage, GetAddedData
 * declares the output variable, and the stream methods persist every setting. Run resolves
 * everything against the IData it receives, calls the service once, and logs and rethrows any
 * failure.
 */
namespace SD.Components.ServiceCalls
{
    using System;
    using System.Drawing.Design;
    using System.ComponentModel;
    using LogicBase.Core; // AbstractSinglePathProcessComponent ISinglePathDataAdded
    using LogicBase.Core.Data; //IData, DataDefinition
    using LogicBase.Core.Data.DataTypes; //VariableOrValueDataType
    using LogicBase.Framework; //ObjectWriteStream, ObjectReadStream, VariableMissingException, MultipleProblemsException
    using LogicBase.Core.PropertySheets;
    using LogicBase.Components.Default.Security;
    using LogicBase.Core.Security;

    [Serializable]
    [AltirisPublisher]
    [ComponentCategory("ServiceDesk.Processconnectors")]
    [PropertyPageOrder("Configuration", "Advanced", "Settings")]
    [PropertyPageJoin("Configuration", "relative url", "headers", "inputs", "outputs")]
    [PropertyPageJoin("Advanced", "Others")]
    [PropertyPageJoin("Directory Service", "Session")]
    [PropertyPageJoin("Security", "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security")]
    [PropertyPageJoin("Params Usage", "input params", "output params")]
    public class CreateChatTaskComponent : AbstractSinglePathProcessComponent, ISinglePathDataAdded
    {
        #region Fields

	    /// <summary>
	    /// Endpoint of the SOAP call. Run resolves it and assigns it to the proxy's Url before
	    /// invoking.
	    /// </summary>
	    VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
	    /// <summary>
	    /// Defaults to 10000 and is handed to the proxy's Timeout, which SoapHttpClientProtocol
	    /// reads as milliseconds, so the call waits ten seconds unless this is configured
	    /// otherwise.
	    /// </summary>
	    VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000);
	    /// <summary>
	    /// Each input starts with Variable usage. RunValidation and Run read each usage field
	    /// together with its value field, and both are persisted.
	    /// </summary>
	    WebParamUsageType _usage_Input_ChatRoom = WebParamUsageType.Variable;
	    VariableOrValueDataType _ChatRoom = new VariableOrValueDataType(typeof(string));
	    WebParamUsageType _usage_Input_ChatURL = WebParamUsageType.Variable;
	    VariableOrValueDataType _ChatURL = new VariableOrValueDataType(typeof(string));
	    WebParamUsageType _usage_Input_InvitedParticipant = WebParamUsageType.Variable;
	    VariableOrValueDataType _InvitedParticipant = new VariableOrValueDataType(typeof(string));
	    WebParamUsageType _usage_Input_Requester = WebParamUsageType.Variable;
	    VariableOrValueDataType _Requester = new VariableOrValueDataType(typeof(string));
	    /// <summary>
	    /// Optional. Run resolves it only when it is filled in; otherwise null is passed to the
	    /// proxy factory.
	    /// </summary>
	    VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
	    /// <summary>
	    /// When false, a null reply from the service makes Run throw. GetAddedData also passes this
	    /// flag as the last argument of the output definition.
	    /// </summary>
	    bool _canReturnNull = false;
	    /// <summary>
	    /// Name of the process variable that receives the reply, not the reply itself. Unless it is
	    /// changed, GetAddedData declares this name and Run writes to it.
	    /// </summary>
	    string _Result = @"CreateChatTaskComponentResult";
	    #endregion

	    /// <summary>
	    /// A default endpoint is placed on Url only inside the designer. At run time the URL comes
	    /// from the _Url value that ReadFromStream restores.
	    /// </summary>
	    public CreateChatTaskComponent()
	    {
		    if (LogicBase.Core.Utilities.DesignMode.IsInDesignMode)
		    {
			    Url.DefaultValue = @"http://203.0.113.10/SD.CreateChatTask/ChatTask.asmx";
		    }
	    }

	    /// <summary>
	    /// Every setter in this class first stores the new value and then calls IsValid(true) on
	    /// the component. New properties should keep that order.
	    /// </summary>
	    [VariableType(typeof(string), false, false)]
        [VariableOrValueNotEmptyRule]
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
	    [VariableType(typeof(int), false, false)]
        [VariableOrValueNotEmptyRule]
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
	    /// <summary>
	    /// Usage selector for ChatRoom, shown as a radio-button group. Its value drives the
	    /// severity used by RunValidation and the Ignored branch in Run.
	    /// </summary>
	    [PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        [Category("input params")]
	    [DisplayName("ChatRoom")]
        public WebParamUsageType Usage_Input_ChatRoom
    	{
		    get { return _usage_Input_ChatRoom; }
		    set
		    {
			    _usage_Input_ChatRoom = value;
                IsValid(true);
		    }
	    }
	    /// <summary>
	    /// HideIfValueIs ties this value field to Usage_Input_ChatRoom being Ignored. The same
	    /// pairing is used for ChatURL, InvitedParticipant and Requester.
	    /// </summary>
	    [VariableType(typeof(string), false, false)]
        [LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("Usage_Input_ChatRoom", WebParamUsageType.Ignored)]
        [Category("inputs")]
        public VariableOrValueDataType ChatRoom
    	{
		    get { return _ChatRoom; }
		    set
		    {
			    _ChatRoom = value;
                IsValid(true);
		    }
	    }
	    [PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        [Category("input params")]
	    [DisplayName("ChatURL")]
        public WebParamUsageType Usage_Input_ChatURL
    	{
		    get { return _usage_Input_ChatURL; }
		    set
		    {
			    _usage_Input_ChatURL = value;
                IsValid(true);
		    }
	    }
	    [VariableType(typeof(string), false, false)]
        [LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("Usage_Input_ChatURL", WebParamUsageType.Ignored)]
        [Category("inputs")]
        public VariableOrValueDataType ChatURL
    	{
		    get { return _ChatURL; }
		    set
		    {
			    _ChatURL = value;
                IsValid(true);
		    }
	    }
	    [PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        [Category("input params")]
	    [DisplayName("InvitedParticipant")]
        public WebParamUsageType Usage_Input_InvitedParticipant
    	{
		    get { return _usage_Input_InvitedParticipant; }
		    set
		    {
			    _usage_Input_InvitedParticipant = value;
                IsValid(true);
		    }
	    }
	    [VariableType(typeof(string), false, false)]
        [LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("Usage_Input_InvitedParticipant", WebParamUsageType.Ignored)]
        [Category("inputs")]
        public VariableOrValueDataType InvitedParticipant
    	{
		    get { return _InvitedParticipant; }
		    set
		    {
			    _InvitedParticipant = value;
                IsValid(true);
		    }
	    }
	    [PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        [Category("input params")]
	    [DisplayName("Requester")]
        public WebParamUsageType Usage_Input_Requester
    	{
		    get { return _usage_Input_Requester; }
		    set
		    {
			    _usage_Input_Requester = value;
                IsValid(true);
		    }
	    }
	    [VariableType(typeof(string), false, false)]
        [LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("Usage_Input_Requester", WebParamUsageType.Ignored)]
        [Category("inputs")]
        public VariableOrValueDataType Requester
    	{
		    get { return _Requester; }
		    set
		    {
			    _Requester = value;
                IsValid(true);
		    }
	    }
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
	    [PropertyIndex(0)]
        [Category("outputs")]
        public bool CanReturnNull
    	{
		    get { return _canReturnNull; }
		    set
		    {
			    _canReturnNull = value;
                IsValid(true);
		    }
	    }
	    /// <summary>
	    /// Edited with the variable type editor and marked with StringNotEmptyRule. GetAddedData
	    /// declares nothing when this name is null or empty.
	    /// </summary>
	    [StringNotEmptyRule]
        [Category("outputs")]
        [Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(UITypeEditor))]
        [VariableType(typeof(string), false, true)]
        public string Result
    	{
		    get { return _Result; }
		    set
		    {
			    _Result = value;
                IsValid(true);
		    }
	    }
	    /// <summary>
	    /// Builds one InvalidReason for each unfilled input, with the kind of reason chosen by that
	    /// input's usage. Hardcoded gives a "must be filled in" reason with no explicit break
	    /// level, Variable gives an "is empty" reason at BreakLevel.CannotContinue, and Ignored
	    /// adds nothing. For example, an empty ChatRoom with Hardcoded usage plus an empty
	    /// Requester with Ignored usage yields exactly one reason. Url, Timeout and the security
	    /// token are not checked here.
	    /// </summary>
	    protected override LogicBase.Framework.InvalidReason[] RunValidation()
	    {
		    InvalidReasonsList _ret = new InvalidReasonsList();
		    // IsFilledIn is tested first, so a filled-in input produces no reason whatever its
		    // usage is.
		    if (!(_ChatRoom.IsFilledIn()))
		    {
			    if (_usage_Input_ChatRoom == WebParamUsageType.Hardcoded)
			    {
				    _ret.Add(new InvalidReason(this, @"'ChatRoom' must be filled in", new string[] {  "ChatRoom" }));
			    }
			    else
			    {
				    if (_usage_Input_ChatRoom == WebParamUsageType.Variable)
				    {
					    _ret.Add(new InvalidReason(this, @"'ChatRoom' is empty", BreakLevel.CannotContinue, new string[] { "ChatRoom" }));
				    }
			    }
		    }
		    if (!(_ChatURL.IsFilledIn()))
		    {
			    if (_usage_Input_ChatURL == WebParamUsageType.Hardcoded)
			    {
				    _ret.Add(new InvalidReason(this, @"'ChatURL' must be filled in", new string[] {  "ChatURL" }));
			    }
			    else
			    {
				    if (_usage_Input_ChatURL == WebParamUsageType.Variable)
				    {
					    _ret.Add(new InvalidReason(this, @"'ChatURL' is empty", BreakLevel.CannotContinue, new string[] { "ChatURL" }));
				    }
			    }
		    }
		    if (!(_InvitedParticipant.IsFilledIn()))
		    {
			    if (_usage_Input_InvitedParticipant == WebParamUsageType.Hardcoded)
			    {
				    _ret.Add(new InvalidReason(this, @"'InvitedParticipant' must be filled in", new string[] {  "InvitedParticipant" }));
			    }
			    else
			    {
				    if (_usage_Input_InvitedParticipant == WebParamUsageType.Variable)
				    {
					    _ret.Add(new InvalidReason(this, @"'InvitedParticipant' is empty", BreakLevel.CannotContinue, new string[] { "InvitedParticipant" }));
				    }
			    }
		    }
		    if (!(_Requester.IsFilledIn()))
		    {
			    if (_usage_Input_Requester == WebParamUsageType.Hardcoded)
			    {
				    _ret.Add(new InvalidReason(this, @"'Requester' must be filled in", new string[] {  "Requester" }));
			    }
			    else
			    {
				    if (_usage_Input_Requester == WebParamUsageType.Variable)
				    {
					    _ret.Add(new InvalidReason(this, @"'Requester' is empty", BreakLevel.CannotContinue, new string[] { "Requester" }));
				    }
			    }
		    }
		    return _ret.GetInvalidReasons();
	    }

        /// <summary>
        /// Declares the variable that Run writes: one string definition named by Result, with
        /// CanReturnNull as its last argument, or an empty array when Result is null or empty. With
        /// the default name and CanReturnNull false, this yields a single definition named
        /// CreateChatTaskComponentResult with false as its last argument.
        /// </summary>
        public LogicBase.Core.Data.DataDefinition[] GetAddedData()
        {
            System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition> _definitions =
                new System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition>();
            if (Result != null && Result != string.Empty)
            {
                _definitions.Add(new LogicBase.Core.Data.DataDefinition(Result, typeof(string),
                                                                        false, this.CanReturnNull));
            }
            return _definitions.ToArray();
        }
        /// <summary>
        /// Writes every field under a key equal to its field name. ReadFromStream must use the same
        /// keys, so a new field needs an entry in both methods.
        /// </summary>
        public override void WriteToStream(ObjectWriteStream stream)
	    {
		    base.WriteToStream(stream);
		    stream.AddValue("_Url", _Url);
		    stream.AddValue("_Timeout", _Timeout);
		    stream.AddValue("_canReturnNull", _canReturnNull);
		    stream.AddValue("_Result", _Result);
		    stream.AddValue("_usage_Input_ChatRoom", _usage_Input_ChatRoom);
		    stream.AddValue("_ChatRoom", _ChatRoom);
		    stream.AddValue("_usage_Input_ChatURL", _usage_Input_ChatURL);
		    stream.AddValue("_ChatURL", _ChatURL);
		    stream.AddValue("_usage_Input_InvitedParticipant", _usage_Input_InvitedParticipant);
		    stream.AddValue("_InvitedParticipant", _InvitedParticipant);
		    stream.AddValue("_usage_Input_Requester", _usage_Input_Requester);
		    stream.AddValue("_Requester", _Requester);
		    stream.AddValue("_securityToken", _securityToken);
	    }

	    /// <summary>
	    /// _Url, _Timeout and _Result are read without a presence check. _canReturnNull, the usage
	    /// selectors, the four inputs and the security token are read only when their key exists,
	    /// so a stream without those keys leaves the field initializers in place: Variable usage,
	    /// empty slots and false.
	    /// </summary>
	    public override void ReadFromStream(ObjectReadStream stream)
	    {
		    base.ReadFromStream(stream);
		    _Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
		    _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
		    if (stream.ContainsValue("_canReturnNull")) _canReturnNull = stream.GetBoolean("_canReturnNull");
		    _Result = (string)stream.GetValue("_Result", typeof(string));
		    if (stream.ContainsValue("_usage_Input_ChatRoom"))
		    {
			    _usage_Input_ChatRoom = (WebParamUsageType)stream.GetValue("_usage_Input_ChatRoom", typeof(WebParamUsageType));
		    }
		    if (stream.ContainsValue("_ChatRoom"))
		    {
			    _ChatRoom = (VariableOrValueDataType)stream.GetValue("_ChatRoom", typeof(VariableOrValueDataType));
		    }
		    if (stream.ContainsValue("_usage_Input_ChatURL"))
		    {
			    _usage_Input_ChatURL = (WebParamUsageType)stream.GetValue("_usage_Input_ChatURL", typeof(WebParamUsageType));
		    }
		    if (stream.ContainsValue("_ChatURL"))
		    {
			    _ChatURL = (VariableOrValueDataType)stream.GetValue("_ChatURL", typeof(VariableOrValueDataType));
		    }
		    if (stream.ContainsValue("_usage_Input_InvitedParticipant"))
		    {
			    _usage_Input_InvitedParticipant = (WebParamUsageType)stream.GetValue("_usage_Input_InvitedParticipant", typeof(WebParamUsageType));
		    }
		    if (stream.ContainsValue("_InvitedParticipant"))
		    {
			    _InvitedParticipant = (VariableOrValueDataType)stream.GetValue("_InvitedParticipant", typeof(VariableOrValueDataType));
		    }
		    if (stream.ContainsValue("_usage_Input_Requester"))
		    {
			    _usage_Input_Requester = (WebParamUsageType)stream.GetValue("_usage_Input_Requester", typeof(WebParamUsageType));
		    }
		    if (stream.ContainsValue("_Requester"))
		    {
			    _Requester = (VariableOrValueDataType)stream.GetValue("_Requester", typeof(VariableOrValueDataType));
		    }
		    if (stream.ContainsValue("_securityToken")) _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
	    }

	    /// <summary>
	    /// Resolves the four inputs in a fixed order and applies each one's usage, then resolves
	    /// Url, Timeout and the optional token. It calls the service once and writes the reply to
	    /// data[Result]. Every exception, including the null-reply one raised inside, passes
	    /// through the catch below.
	    /// </summary>
	    public override void Run(IData data)
	    {
		    try
		    {
		        object _null = null;
			    // The value is resolved before its usage is checked, so an Ignored input is still
			    // read from data and then replaced.
			    string _local_ChatRoom = (string)_ChatRoom.GetValue(data);
			    if (_usage_Input_ChatRoom != WebParamUsageType.Ignored)
			    {
				    // Only non-Ignored inputs are logged, and a null value is logged as NULL
				    // instead of being formatted.
				    if (IsDebugEnabled)
				    {
					    if (_local_ChatRoom != null)
					    {
						    LogDebug(data, string.Format(@"Param {0} of type = {1} and value = {2}", "ChatRoom", typeof(string), _local_ChatRoom));
					    }
					    else
					    {
						    LogDebug(data, string.Format(@"Param {0} of type = {1} and value is NULL", "ChatRoom", typeof(string)));
					    }
				    }
			    }
			    else
			    {
				    // string is a reference type, so this check does not throw and an Ignored
				    // parameter is sent to the service as null. The same block repeats for the
				    // other three inputs.
				    if ((typeof(string).IsValueType)) throw new Exception("ValueType webparam cannot be ignored");
				    _local_ChatRoom = (string)_null;
			    }
			    string _local_ChatURL = (string)_ChatURL.GetValue(data);
			    if (_usage_Input_ChatURL != WebParamUsageType.Ignored)
			    {
				    if (IsDebugEnabled)
				    {
					    if (_local_ChatURL != null)
					    {
						    LogDebug(data, string.Format(@"Param {0} of type = {1} and value = {2}", "ChatURL", typeof(string), _local_ChatURL));
					    }
					    else
					    {
						    LogDebug(data, string.Format(@"Param {0} of type = {1} and value is NULL", "ChatURL", typeof(string)));
					    }
				    }
			    }
			    else
			    {
				    if ((typeof(string).IsValueType)) throw new Exception("ValueType webparam cannot be ignored");
				    _local_ChatURL = (string)_null;
			    }
			    string _local_InvitedParticipant = (string)_InvitedParticipant.GetValue(data);
			    if (_usage_Input_InvitedParticipant != WebParamUsageType.Ignored)
			    {
				    if (IsDebugEnabled)
				    {
					    if (_local_InvitedParticipant != null)
					    {
						    LogDebug(data, string.Format(@"Param {0} of type = {1} and value = {2}", "InvitedParticipant", typeof(string), _local_InvitedParticipant));
					    }
					    else
					    {
						    LogDebug(data, string.Format(@"Param {0} of type = {1} and value is NULL", "InvitedParticipant", typeof(string)));
					    }
				    }
			    }
			    else
			    {
				    if ((typeof(string).IsValueType)) throw new Exception("ValueType webparam cannot be ignored");
				    _local_InvitedParticipant = (string)_null;
			    }
			    string _local_Requester = (string)_Requester.GetValue(data);
			    if (_usage_Input_Requester != WebParamUsageType.Ignored)
			    {
				    if (IsDebugEnabled)
				    {
					    if (_local_Requester != null)
					    {
						    LogDebug(data, string.Format(@"Param {0} of type = {1} and value = {2}", "Requester", typeof(string), _local_Requester));
					    }
					    else
					    {
						    LogDebug(data, string.Format(@"Param {0} of type = {1} and value is NULL", "Requester", typeof(string)));
					    }
				    }
			    }
			    else
			    {
				    if ((typeof(string).IsValueType)) throw new Exception("ValueType webparam cannot be ignored");
				    _local_Requester = (string)_null;
			    }
			    // Url and Timeout have no usage selector, so they are resolved and set on the
			    // proxy for every call.
			    string _local_Url = (string)_Url.GetValue(data);
			    if (IsDebugEnabled)
			    {
				    LogDebug(data, @"Url = " + _local_Url);
			    }
			    // This is a direct unboxing cast, so the Timeout slot must yield a boxed int;
			    // anything else throws InvalidCastException.
			    int _local_Timeout = (int)_Timeout.GetValue(data);
			    if (IsDebugEnabled)
			    {
				    LogDebug(data, @"Timeout = " + _local_Timeout);
			    }
			    // Without a filled-in token the proxy is requested with null. A filled-in token is
			    // cast to ProxySecurityToken.
			    ProxySecurityToken _local_securityToken = null;
			    if (_securityToken.IsFilledIn())
			    {
				    _local_securityToken = (ProxySecurityToken)_securityToken.GetValue(data);
			    }
			    // ProxyFactory.GetProxy supplies the client and the result is cast to ChatTask.
			    // Url and Timeout are set on it before CreateChatTask because the SOAP invocation
			    // uses both.
			    SD.Components.ServiceDeskCreateChatTask.ChatTask _proxy = (SD.Components.ServiceDeskCreateChatTask.ChatTask)LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(SD.Components.ServiceDeskCreateChatTask.ChatTask), _local_securityToken);
			    _proxy.Url = _local_Url;
			    _proxy.Timeout = _local_Timeout;
			    // Synchronous SOAP call that sends the four values in the order ChatRoom, ChatURL,
			    // InvitedParticipant, Requester and returns the first result element as a string.
			    var _return = _proxy.CreateChatTask(_local_ChatRoom, _local_ChatURL, _local_InvitedParticipant, _local_Requester);
			    // Example: a null reply with CanReturnNull false skips the assignment, so
			    // data[Result] keeps whatever it already held and the else branch throws.
			    if (_return != null || CanReturnNull)
			    {
				    // With CanReturnNull set, a null return is written as null too.
				    data[Result] = _return;
			    }
			    else
			    {
				    // Reached only for a null reply with CanReturnNull false. The exception is
				    // logged here, and its message is logged again by the catch below before it is
				    // rethrown.
				    if (!CanReturnNull)
				    {
					    Exception ex = new Exception(@"Null return is not allowed");
					    if (IsErrorEnabled) LogError(data, ex);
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
			    // Only ex.Message is logged. The bare throw rethrows the same exception with its
			    // original stack trace, so callers see the proxy, cast or null-reply failure
			    // unchanged.
			    if (IsErrorEnabled)
			    {
				    LogError(data, "Exception at Run method with message :" + ex.Message);
			    }
			    throw;
		    }
	    }
    }
}
