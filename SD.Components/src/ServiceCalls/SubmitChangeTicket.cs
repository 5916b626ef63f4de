/*
 * Calls the change management web service to submit a change request with optional attached files,
 * and stores the returned tracking ID, and optionally the process ID, in process variables. Each
 * input is a variable-or-value paired with a usage setting. RunValidation checks that setting for
 * Required and Optional, and Run honours Ignored by passing null instead of the input. Run
 * resolves the URL, timeout and optional security token from the process data, builds a
 * ChangeManagement proxy through ProxyFactory and calls SubmitChangeTicketAndReturnPID once.
 * GetAddedData declares the same outputs that Run writes, and the stream methods persist every
 * setting, reading most keys only when present.
 */
using System;
using System.Collections.Generic;
using LogicBase.Core;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Components.Default.Security;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using System.ComponentModel;
using LogicBase.Core.Utilities;
using LogicBase.Core.Security;
using LogicBase.Framework;
using LogicBase.Components.Default;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Core.PropertySheets;
using SD.Components.ServiceDeskChangeManagement;

namespace SD.Components.ServiceCalls
{
    [ComponentCategory("ServiceDesk.Processconnectors")]
    [ServiceContext("ServiceDesk"), PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" })]
    [PropertyPageJoin("Advanced", new string[] { "Others" })]
    [PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
    [PropertyPageJoin("Directory Service", new string[] { "Session" })]
    [PropertyPageOrder(new string[] { "Configuration", "Advanced", "Settings" })]
    [PropertyPageJoin("Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" })]
    [Serializable()]
    public class SubmitChangeTicket : AbstractSinglePathProcessComponent, ISinglePathDataAdded
    {
        #region Constructors
        // Parameterless constructor; every setting comes from the field initializers or from
        // ReadFromStream.
        public SubmitChangeTicket()
        {
        }
        #endregion

        #region Properties

        // Defaults to 10000, documented as milliseconds. Run unboxes the resolved value with an
        // int cast, so the variable or value must produce an int, and assigns it to the proxy's
        // Timeout.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000);

        /// <summary>
        /// gets or sets the maximum time in milliseconds to wait before the connection times out.
        /// </summary>
        /// <value>The timeout in milliseconds.</value>
        [VariableOrValueNotEmptyRule(), Category("Others")]
        [VariableType(typeof(int), false, false)]

        public VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            set
            {
                _Timeout = value;
                IsValid(true);
            }
        }
        #region parameters "NewChangeRequest"
        // The usage setting starts at Optional. When it is Ignored, the input is hidden in the
        // designer, gets no reason from RunValidation and is replaced with null in Run.
        private WebParamUsageType _usage_Input_NewChangeRequest = WebParamUsageType.Optional;
        private VariableOrValueDataType _NewChangeRequest = new VariableOrValueDataType(typeof(Brareza.ServiceDesk.Data.ChangeRequest));


        [PropertyEditor(typeof(RadioButtonGroup))]
        [DisplayName("NewChangeRequest"), Category("input params")]
        public WebParamUsageType Usage_Input_NewChangeRequest
        {
            get
            {
                return this._usage_Input_NewChangeRequest;
            }
            set
            {
                this._usage_Input_NewChangeRequest = value;
                this.IsValid(true);
            }
        }
        // Run still resolves this value when usage is Ignored, then discards it in favour of null.
        [HideIfValueIs("Usage_Input_NewChangeRequest", WebParamUsageType.Ignored)]
        [Category("inputs")]
        /// <summary>
        ///   Gets or sets the "_NewChangeRequest" variable or value
        /// </summary>
        [VariableType(typeof(Brareza.ServiceDesk.Data.ChangeRequest), false, false)]

        public VariableOrValueDataType NewChangeRequest
        {
            get
            {
                return this._NewChangeRequest;
            }
            set
            {
                this._NewChangeRequest = value;
                this.IsValid(true);
            }
        }
        #endregion

        #region parameters "AttachedFiles"
        // Collects FileDataType items into the array passed to the service as attachments; its
        // usage setting works the same way as the change request's.
        private WebParamUsageType _usage_Input_AttachedFiles = WebParamUsageType.Optional;
        private ArrayBuilderDataType _AttachedFiles = new ArrayBuilderDataType(typeof(FileDataType));

        [Category("input params"), DisplayName("AttachedFiles")]
        [PropertyEditor(typeof(RadioButtonGroup))]
        public WebParamUsageType Usage_Input_AttachedFiles
        {
            get
            {
                return this._usage_Input_AttachedFiles;
            }
            set
            {
                this._usage_Input_AttachedFiles = value;
                this.IsValid(true);
            }
        }
        [HideIfValueIs("Usage_Input_AttachedFiles", WebParamUsageType.Ignored)]
        [Category("inputs")]
        /// <summary>
        ///   Gets or sets the "_AttachedFiles" variable or value
        /// </summary>
        [VariableType(typeof(FileDataType), true, false)]

        public ArrayBuilderDataType AttachedFiles
        {
            get
            {
                return this._AttachedFiles;
            }
            set
            {
                this._AttachedFiles = value;
                this.IsValid(true);
            }
        }
        #endregion

        // Has no default value; Run casts the resolved value to string and assigns it directly to
        // the proxy's Url.
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));

        /// <summary>
        /// relative url of web service
        /// </summary>
        [VariableOrValueNotEmptyRule(), Category("relative url")]
        [VariableType(typeof(string), false, false)]
        public VariableOrValueDataType Url
        {
            get { return _Url; }
            set { _Url = value; IsValid(true); }
        }

        // Optional: when it is not filled in, Run passes a null token to ProxyFactory.GetProxy.
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));

        /// <summary>
        /// specifies the security object with the credentials to use
        /// </summary>
        /// <value>The security token.</value>
        [VariableType(typeof(ProxySecurityToken)), Category("Security")]
        public VariableOrValueDataType SecurityToken
        {
            get { return _securityToken; }
            set { _securityToken = value; IsValid(true); }
        }
        
        // Name of the variable that receives the workflow tracking ID; Run writes it only when the
        // service returns a non-null result.
        private string _Result = "SubmitChangeTicketResult";
        /// <summary>
        /// variable identifier for return value
        /// </summary>
        [VariableType(typeof(string), false, true)]
        [LogicBase.Framework.StringNotEmptyRule]
        [Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Category("outputs")]
        public string Result
        {
            get { return _Result; }
            
            set { _Result = value; IsValid(true); }
        }

        // When _returnPID is true, Run also writes the returned ProcessID under _ProcessIDResult
        // and GetAddedData declares that variable. When it is false, the name is kept but not
        // used.
        private bool _returnPID = false;
        private string _ProcessIDResult = "NewChangeProcessID";

        /// <summary>
        /// specify whether to return the process ID.
        /// </summary>
        /// <value>if true return process ID, if false return only tracking ID</value>
        [Category("outputs")]
        public bool ReturnProcessID
        {
            get
            {
                return _returnPID;
            }
            set
            {
                _returnPID = value;
            }
        }
        /// <summary>
        /// variable identifier for process id
        /// </summary>
        [VariableType(typeof(string), false, true)]
        [BoolConditionalHide("ReturnProcessID", BoolConditionalHideType.Show)]
        [Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Category("outputs")]
        public string ProcessIDResult
        {
            get { return _ProcessIDResult; }

            set { _ProcessIDResult = value; IsValid(true); }
        }

        #endregion

        #region IValid Members

        // Builds one reason for each input that is not filled in: Required yields a reason with
        // the default break level, Optional one with BreakLevel.None, and Ignored none. Example:
        // an empty AttachedFiles left at Optional adds only the "is empty" reason.
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList reasons = new InvalidReasonsList();
            
            #region parameters "NewChangeRequest"
            // Without braces, the else if binds to the inner if, so both usage checks run only
            // when the value is not filled in.
            if (!_NewChangeRequest.IsFilledIn())
                if (this._usage_Input_NewChangeRequest == WebParamUsageType.Required)
                    reasons.Add(new InvalidReason(this, "'NewChangeRequest' must be filled in", new string[] { "NewChangeRequest" }));
                else if (this._usage_Input_NewChangeRequest == WebParamUsageType.Optional)
                    reasons.Add(new InvalidReason(this, "'NewChangeRequest' is empty", BreakLevel.None, new string[] { "NewChangeRequest" }));
            #endregion

            #region parameters "AttachedFiles"
            if (!_AttachedFiles.IsFilledIn())
                if (this._usage_Input_AttachedFiles == WebParamUsageType.Required)
                    reasons.Add(new InvalidReason(this, "'AttachedFiles' must be filled in", new string[] { "AttachedFiles" }));
                else if (this._usage_Input_AttachedFiles == WebParamUsageType.Optional)
                    reasons.Add(new InvalidReason(this, "'AttachedFiles' is empty", BreakLevel.None, new string[] { "AttachedFiles" }));
            #endregion
            return reasons.GetInvalidReasons();
        }

        #endregion

        #region Stream

        /// <summary>
        /// Writes the data of this object to a stream
        /// </summary>
        /// <param name="stream"><see cref="ObjectWriteStream"/> to write the data to</param>
        public override void WriteToStream(ObjectWriteStream stream)
        {
            // Every key written here is read back by ReadFromStream under the same name, so
            // renaming one means changing both.
            base.WriteToStream(stream);

            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);
            stream.AddValue("_Result", _Result);

            #region parameters "NewChangeRequest"
            stream.AddValue("_usage_Input_NewChangeRequest", _usage_Input_NewChangeRequest);
            stream.AddValue("_NewChangeRequest", _NewChangeRequest);
            #endregion

            #region parameters "AttachedFiles"
            stream.AddValue("_usage_Input_AttachedFiles", _usage_Input_AttachedFiles);
            stream.AddValue("_AttachedFiles", _AttachedFiles);
            #endregion            
            
            #region parameters "ReturnPID"
            stream.AddValue("_returnPID", _returnPID);
            #endregion

            #region parameters "ProcessIDResult"
            stream.AddValue("_ProcessIDResult", _ProcessIDResult);
            #endregion

            stream.AddValue("_securityToken", _securityToken);
        }
        /// <summary>
        /// Reads the data from this stream
        /// </summary>
        /// <param name="stream"><see cref="ObjectReadStream"/> to read the data from</param>
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);

            // These three keys are read unconditionally, so the stream must contain them. The
            // remaining keys are checked with ContainsValue and, when absent, leave the field's
            // initial value, for example _returnPID false and both usage settings Optional.
            _Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
            _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
            _Result = (string)stream.GetValue("_Result", typeof(string));

            #region parameters "ReturnPID"
            if (stream.ContainsValue("_returnPID"))
            {
                _returnPID = stream.GetBoolean("_returnPID");
            }
            #endregion

            #region parameters "ProcessIDResult"
            if (stream.ContainsValue("_ProcessIDResult"))
            {
                _ProcessIDResult = (string)stream.GetValue("_ProcessIDResult", typeof(string));
            }
            #endregion

            #region parameters "NewChangeRequest"
            if (stream.ContainsValue("_usage_Input_NewChangeRequest"))
            {
                this._usage_Input_NewChangeRequest = (WebParamUsageType)stream.GetValue("_usage_Input_NewChangeRequest", typeof(WebParamUsageType));
            }
            if (stream.ContainsValue("_NewChangeRequest"))
            {
                this._NewChangeRequest = (VariableOrValueDataType)stream.GetValue("_NewChangeRequest", typeof(VariableOrValueDataType));
            }
            #endregion

            #region parameters "AttachedFiles"
            if (stream.ContainsValue("_usage_Input_AttachedFiles"))
            {
                this._usage_Input_AttachedFiles = (WebParamUsageType)stream.GetValue("_usage_Input_AttachedFiles", typeof(WebParamUsageType));
            }
            if (stream.ContainsValue("_AttachedFiles"))
            {
                this._AttachedFiles = (ArrayBuilderDataType)stream.GetValue("_AttachedFiles", typeof(ArrayBuilderDataType));
            }
            #endregion
            // Read with an as cast, so a stored value that is not a VariableOrValueDataType leaves
            // the token null instead of throwing.
            if (stream.ContainsValue("_securityToken"))
                _securityToken = stream.GetValue("_securityToken", typeof(VariableOrValueDataType)) as VariableOrValueDataType;
        }

        #endregion

        #region ISinglePathDataAdded Members

        /// <summary>
        /// Returns a list of 'expandable' outputs
        /// </summary>
        /// <returns></returns>
        public DataDefinition[] GetAddedData()
        {
            // Declares outputs only under the names Run writes: the tracking ID variable when
            // Result is non-empty, and the process ID variable only when ReturnProcessID is on and
            // a name is given.
            List<DataDefinition> defs = new List<DataDefinition>();

            if (Result != null && Result != "")
            {
                defs.Add(new DataDefinition(this.Result, typeof(string), false));
            }
            if (_returnPID && !string.IsNullOrEmpty(_ProcessIDResult))
            {
                defs.Add(new DataDefinition(this._ProcessIDResult, typeof(string), false));
            }

            return defs.ToArray();
        }

        #endregion

        public override void Run(IData data)
        {
            try
            {
                // A null object reference, cast below to produce a typed null for ignored inputs.
                object @null = null;
                #region parameters "NewChangeRequest"
                Brareza.ServiceDesk.Data.ChangeRequest NewChangeRequestValue = (Brareza.ServiceDesk.Data.ChangeRequest)NewChangeRequest.GetValue(data);
                if (WebParamUsageType.Ignored != _usage_Input_NewChangeRequest)
                {
                    if (IsDebugEnabled)
                    {
                        if (NewChangeRequestValue != null)
                            LogDebug(data, String.Format("Param {0} of type = {1} and value = {2}", "NewChangeRequest", typeof(Brareza.ServiceDesk.Data.ChangeRequest), NewChangeRequestValue));
                        else
                            LogDebug(data, String.Format("Param {0} of type = {1} and value is NULL", "NewChangeRequest", typeof(Brareza.ServiceDesk.Data.ChangeRequest)));
                    }
                }
                else
                {
                    // Casting a null object to a value type would throw, so this explicit check
                    // rejects ignoring the parameter if ChangeRequest were a value type.
                    if (typeof(Brareza.ServiceDesk.Data.ChangeRequest).IsValueType)
                        throw new Exception("ValueType webparam cannot be ignored");
                    NewChangeRequestValue = (Brareza.ServiceDesk.Data.ChangeRequest)@null;
                }
                #endregion

                #region parameters "AttachedFiles"
                // The builder's resolved value is cast to FileDataType[], so it must produce
                // exactly that array type.
                LogicBase.Core.Data.DataTypes.FileDataType[] AttachedFilesValue = (LogicBase.Core.Data.DataTypes.FileDataType[])AttachedFiles.GetValue(data);
                if (WebParamUsageType.Ignored != _usage_Input_AttachedFiles)
                {
                    if (IsDebugEnabled)
                    {
                        // Debug output formats the value with ToString, which for an array prints
                        // the array's type name, not the files.
                        if (AttachedFilesValue != null)
                            LogDebug(data, String.Format("Param {0} of type = {1} and value = {2}", "AttachedFiles", typeof(LogicBase.Core.Data.DataTypes.FileDataType[]), AttachedFilesValue));
                        else
                            LogDebug(data, String.Format("Param {0} of type = {1} and value is NULL", "AttachedFiles", typeof(LogicBase.Core.Data.DataTypes.FileDataType[])));
                    }
                }
                else
                {
                    // An array type is never a value type, so this check never throws and the
                    // attachments become null.
                    if (typeof(LogicBase.Core.Data.DataTypes.FileDataType[]).IsValueType)
                        throw new Exception("ValueType webparam cannot be ignored");
                    AttachedFilesValue = (LogicBase.Core.Data.DataTypes.FileDataType[])@null;
                }
                #endregion
                
                string url = (string)Url.GetValue(data);

                if (base.IsDebugEnabled)
                {
                    base.LogDebug(data, "Url = " + url);
                }

                // Unboxing cast: the resolved Timeout must be a boxed int, or an
                // InvalidCastException reaches the catch below.
                int timeout = (int)Timeout.GetValue(data);

                if (base.IsDebugEnabled)
                {
                    base.LogDebug(data, "Timeout = " + timeout.ToString());
                }

                ProxySecurityToken proxyToken = null;


                // Skipped when no token is configured, which leaves proxyToken null for GetProxy.
                if (_securityToken.IsFilledIn())
                {
                    proxyToken = (ProxySecurityToken)_securityToken.GetValue(data);
                }

                // The proxy is created on each Run, and its Url and Timeout are set from this
                // run's resolved values before the single service call.
                ChangeManagement service = (ChangeManagement)ProxyFactory.GetProxy(typeof(ChangeManagement), proxyToken);

                service.Url = url;
                service.Timeout = timeout;
                  
                // Either argument may be null here, when its input is Ignored or resolves to
                // nothing.
                SD.Components.ServiceDeskChangeManagement.TrackingIDAndProcessID returnValue = service.SubmitChangeTicketAndReturnPID((Brareza.ServiceDesk.Data.ChangeRequest)NewChangeRequestValue, (FileDataType[])AttachedFilesValue);

                // A null return writes neither output, so variables declared by GetAddedData can
                // stay unset after a Run that did not throw.
                if (returnValue != null)
                {
                    data[Result] = returnValue.WorkflowTrackingID;
                }

                // Example: with ReturnProcessID true and a non-null result, both
                // WorkflowTrackingID and ProcessID are written; with it false, only the tracking
                // ID is written.
                if (_returnPID && returnValue != null)
                {
                    data[this._ProcessIDResult] = returnValue.ProcessID;
                }

                if (base.IsDebugEnabled)
                {

                    base.LogDebug(data, "done!");
                }
            }
            catch(Exception error)
            {
                // Logs only the exception message, and only when error logging is enabled; throw;
                // then rethrows the same exception with its original stack trace.
                if (IsErrorEnabled)
                {
                    LogError(data, "Exception at Run method with message :" + error.Message);
                }

                throw;
            }
        }
    }
}
