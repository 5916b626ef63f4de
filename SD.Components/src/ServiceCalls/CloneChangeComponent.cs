/*
 * Clones a change request by calling a remote change-management web service, then writes the
 * returned tracking ID, and optionally the process ID, into the workflow data. Each input can be
 * set in the designer as a literal or as a variable reference. Run resolves them all against the
 * live data, builds a proxy with an optional security token and makes one CloneChangeAndReturnPID
 * call. RunValidation marks unfilled inputs in the designer, WriteToStream and ReadFromStream save
 * and load every setting under fixed keys, and GetAddedData declares the output variable names so
 * later steps can use them. GetAddedData and Run both read the same Result and _ProcessIDResult
 * fields, so the names it declares are the keys Run assigns.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.IO;

using SD.Components.ServiceDeskChangeManagement;

using LogicBase.Framework;
using LogicBase.Core;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Data.TypeEditors;
using Brareza.ServiceDesk.Data;
using LogicBase.Core.Ensemble.ReportingStorageGateway;
using LogicBase.Core.NameResolver.Data;
using System.Drawing.Design;
using System.ComponentModel;

namespace SD.Components.ServiceCalls
{
    #region Editor

    /// <summary>
    /// Designer metadata: PropertyPageJoin gathers Category names into pages. The 'inputs',
    /// 'outputs' and 'relative url' categories used below land on the Configuration page, and
    /// 'Others', where Timeout lives, lands on Advanced, so changing a property's Category moves it
    /// to another page. GetAddedData is the member that satisfies ISinglePathDataAdded.
    /// </summary>
    [Serializable]
    [PropertyPageJoin("Directory Service",
        new string[] { "Session" })]
    [PropertyPageJoin("Params Usage",
        new string[] { "input params", "output params" })]
    [BrarezaPublisher]
    [ComponentCategory("ServiceDesk.Processconnectors")]
    [PropertyPageOrder(
        new string[] { "Configuration", "Advanced", "Settings" })]
    [PropertyPageJoin("Configuration",
        new string[] { "relative url", "headers", "inputs", "outputs" })]
    [PropertyPageJoin("Advanced",
        new string[] { "Others" })]
    [PropertyPageJoin("Security",
        new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" })]
    public class CloneChangeComponent : AbstractSinglePathProcessComponent, ISinglePathDataAdded
    {

        //*********************** Parameters *******************************

        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(System.Int32), 10000);
        // Request timeout, 10000 by default, resolved per run and assigned unchanged to the
        // proxy's Timeout. The not-empty rule keeps it from being left blank, and RunValidation
        // does not check it separately.
        [Category("Others")]
        [VariableOrValueNotEmptyRule]
        [VariableType(typeof(System.Int32))]
        public VariableOrValueDataType Timeout
        {
            get
            {
                return _Timeout;
            }
            set
            {
                _Timeout = value;
                // The setter re-runs validation so the designer's invalid markers refresh as soon
                // as the value changes; most setters below follow the same pattern.
                IsValid(true);
            }
        }

        // Boolean flag, literal or variable, passed as the first argument of the clone call;
        // RunValidation requires it to be filled in.
        private VariableOrValueDataType _SkipStepScheduling = new VariableOrValueDataType(typeof(System.Boolean));
        [Category("inputs")]
        [VariableType(typeof(System.Boolean))]
        public VariableOrValueDataType SkipStepScheduling
        {
            get
            {
                return _SkipStepScheduling;
            }
            set
            {
                _SkipStepScheduling = value;
                IsValid(true);
            }
        }

        // Unlike the scheduling, planning and risk-assessment flags, this flag and
        // SkipStepCABApproval have no check in RunValidation. Run resolves both inline as the last
        // two arguments of the clone call.
        private VariableOrValueDataType _SkipStepCMApproval = new VariableOrValueDataType(typeof(System.Boolean));
        [Category("inputs")]
        [VariableType(typeof(System.Boolean))]
        public VariableOrValueDataType SkipStepCMApproval
        {
            get
            {
                return _SkipStepCMApproval;
            }
            set
            {
                _SkipStepCMApproval = value;
                IsValid(true);
            }
        }

        private VariableOrValueDataType _SkipStepCABApproval = new VariableOrValueDataType(typeof(System.Boolean));
        [Category("inputs")]
        [VariableType(typeof(System.Boolean))]
        public VariableOrValueDataType SkipStepCABApproval
        {
            get
            {
                return _SkipStepCABApproval;
            }
            set
            {
                _SkipStepCABApproval = value;
                IsValid(true);
            }
        }

        // Second argument of the clone call; RunValidation requires it to be filled in.
        private VariableOrValueDataType _SkipStepPlanning = new VariableOrValueDataType(typeof(System.Boolean));
        [Category("inputs")]
        [VariableType(typeof(System.Boolean))]
        public VariableOrValueDataType SkipStepPlanning
        {
            get
            {
                return _SkipStepPlanning;
            }
            set
            {
                _SkipStepPlanning = value;
                IsValid(true);
            }
        }

        // Third argument of the clone call; RunValidation requires it to be filled in.
        private VariableOrValueDataType _SkipStepRiskAssessment = new VariableOrValueDataType(typeof(System.Boolean));
        [Category("inputs")]
        [VariableType(typeof(System.Boolean))]
        public VariableOrValueDataType SkipStepRiskAssessment
        {
            get
            {
                return _SkipStepRiskAssessment;
            }
            set
            {
                _SkipStepRiskAssessment = value;
                IsValid(true);
            }
        }

        // The change request passed to the service; Run logs separately when it resolves to null
        // and still passes the null on.
        private VariableOrValueDataType _NewChangeRequest = new VariableOrValueDataType(typeof(ChangeRequest));
        [Category("inputs")]
        [VariableType(typeof(ChangeRequest))]
        public VariableOrValueDataType NewChangeRequest
        {
            get
            {
                return _NewChangeRequest;
            }
            set
            {
                _NewChangeRequest = value;
                IsValid(true);
            }
        }

        // Array builder of FileDataType elements; Run casts its resolved value to FileDataType[],
        // and a null result is logged and passed to the service as is.
        private ArrayBuilderDataType _AttachedFiles = new ArrayBuilderDataType(typeof(FileDataType));
        [Category("inputs")]
        [VariableType(typeof(FileDataType),true)]
        public ArrayBuilderDataType AttachedFiles
        {
            get
            {
                return _AttachedFiles;
            }
            set
            {
                _AttachedFiles = value;
                IsValid(true);
            }
        }

        // Boolean flag sent right after the attached files in the clone call.
        private VariableOrValueDataType _CopyAssetsFromOldRFC = new VariableOrValueDataType(typeof(System.Boolean));
        [Category("inputs")]
        [VariableType(typeof(System.Boolean))]
        public VariableOrValueDataType CopyAssetsFromOldRFC
        {
            get
            {
                return _CopyAssetsFromOldRFC;
            }
            set
            {
                _CopyAssetsFromOldRFC = value;
                IsValid(true);
            }
        }

        // Array builder of ReportProcessReference elements; Run casts its resolved value to
        // ReportProcessReference[] and passes it after the copy-assets flag.
        private ArrayBuilderDataType _AssetsToAddToThisRFC = new ArrayBuilderDataType(typeof(ReportProcessReference));
        [Category("inputs")]
        [VariableType(typeof(ReportProcessReference),true)]
        public ArrayBuilderDataType AssetsToAddToThisRFC
        {
            get
            {
                return _AssetsToAddToThisRFC;
            }
            set
            {
                _AssetsToAddToThisRFC = value;
                IsValid(true);
            }
        }

        // Service endpoint assigned to the proxy before each call; the constructor gives it a
        // default only in the designer.
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
        [Category("relative url")]
        [VariableOrValueNotEmptyRule]
        [VariableType(typeof(System.String))]
        public VariableOrValueDataType Url
        {
            get
            {
                return _Url;
            }
            set
            {
                _Url = value;
                IsValid(true);
            }

        }

        //******************** Security Settings ********************
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken));
        // Optional; when it is not filled in, Run asks ProxyFactory for a proxy with a null token.
        [Category("Security")]
        [VariableType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken))]
        public VariableOrValueDataType SecurityToken
        {
            get { return _securityToken; }
            set
            {
                _securityToken = value;
                IsValid(true);
            }
        }

        //*************************** Output Data ***********************
        private string _Result = "CloneChangeComponentResult";
        // Name of the workflow variable that receives the returned tracking ID. It is a plain
        // string naming a variable, not a VariableOrValue, so it cannot come from data;
        // StringNotEmptyRule keeps it from being blank.
        [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        [VariableType(typeof(System.String), false, true)]
        [StringNotEmptyRule]
        [Category("outputs")]
        public string Result
        {
            get
            {
                return _Result;
            }
            set
            {
                _Result = value;
                IsValid(true);
            }
        }

        // Plain bool with no variable binding. When true, Run also writes the process ID and
        // GetAddedData declares a second output. Its setter, unlike the others, does not re-run
        // validation.
        private bool _returnPID = false;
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

        // Variable name for the returned process ID, used only when ReturnProcessID is true; the
        // BoolConditionalHide attribute ties its visibility in the editor to that flag.
        private string _ProcessIDResult = "NewChangeProcessID";
        [Category("outputs")]
        [VariableType(typeof(System.String), false, true)]
        [BoolConditionalHide("ReturnProcessID", BoolConditionalHideType.VisibleIfTrue)]
        [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        public string ProcessIDResult
        {
            get
            {
                return _ProcessIDResult;
            }
            set
            {
                _ProcessIDResult = value;
                IsValid(true);
            }
        }

        public CloneChangeComponent()
        {
            // Only in design mode does Url get a default value, so a component newly placed in the
            // designer starts with an endpoint filled in; at run time Url comes from the saved
            // stream instead.
            if (LogicBase.Core.Utilities.DesignMode.IsInDesignMode)
            {
                Url.DefaultValue = "http://203.0.113.10/SD.ChangeManagement/ChangeManagement.asmx";
            }
        }

        //*********************** Validation and Run ************************

        protected override InvalidReason[] RunValidation()
        {
            // Collects one reason per unfilled input, each naming its property so the editor can
            // point at the right field. An empty list returned at the end means the component is
            // valid.
            InvalidReasonsList _invalidReasons = new InvalidReasonsList();

            if (!_SkipStepScheduling.IsFilledIn())
            {
                _invalidReasons.Add(new InvalidReason(this, "'SkipStepScheduling' must be filled in", new string[] { "SkipStepScheduling" }));
            }

            if (!_SkipStepPlanning.IsFilledIn())
            {
                _invalidReasons.Add(new InvalidReason(this, "'SkipStepPlanning' must be filled in", new string[] { "SkipStepPlanning" }));
            }

            if (!_SkipStepRiskAssessment.IsFilledIn())
            {
                _invalidReasons.Add(new InvalidReason(this, "'SkipStepRiskAssessment' must be filled in", new string[] { "SkipStepRiskAssessment" }));
            }

            if (!_NewChangeRequest.IsFilledIn())
            {
                _invalidReasons.Add(new InvalidReason(this, "'NewChangeRequest' must be filled in", new string[] { "NewChangeRequest" }));
            }

            if (!_AttachedFiles.IsFilledIn())
            {
                _invalidReasons.Add(new InvalidReason(this, "'AttachedFiles' must be filled in", new string[] { "AttachedFiles" }));
            }

            if (!_CopyAssetsFromOldRFC.IsFilledIn())
            {
                _invalidReasons.Add(new InvalidReason(this, "'CopyAssetsFromOldRFC' must be filled in", new string[] { "CopyAssetsFromOldRFC" }));
            }

            if (!_AssetsToAddToThisRFC.IsFilledIn())
            {
                _invalidReasons.Add(new InvalidReason(this, "'AssetsToAddToThisRFC' must be filled in", new string[] { "AssetsToAddToThisRFC" }));
            }

            // GetInvalidReasons turns the collected reasons into the array the base class expects.
            return _invalidReasons.GetInvalidReasons();
        }

        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream)
        {
            // The base class writes its own state first. Each key string here must match the one
            // used in ReadFromStream exactly, because the keys are the only link between saved and
            // loaded values.
            base.WriteToStream(stream);
            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);
            stream.AddValue("_Result", _Result);
            stream.AddValue("_SkipStepScheduling", _SkipStepScheduling);
            stream.AddValue("_SkipStepPlanning", _SkipStepPlanning);
            stream.AddValue("_SkipStepRiskAssessment", _SkipStepRiskAssessment);
            stream.AddValue("_SkipStepCABApproval", _SkipStepCABApproval);
            stream.AddValue("_SkipStepCMApproval", _SkipStepCMApproval);
            stream.AddValue("_NewChangeRequest", _NewChangeRequest);
            stream.AddValue("_AttachedFiles", _AttachedFiles);
            stream.AddValue("_CopyAssetsFromOldRFC", _CopyAssetsFromOldRFC);
            stream.AddValue("_AssetsToAddToThisRFC", _AssetsToAddToThisRFC);
            stream.AddValue("_returnPID", _returnPID);
            stream.AddValue("_ProcessIDResult", _ProcessIDResult);
            stream.AddValue("_securityToken", _securityToken);
        }

        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream)
        {
            // _Url, _Timeout and _Result are read without a presence check. Every later key is
            // guarded by ContainsValue, so a stream that lacks one of them leaves that field at
            // its initializer value, for example ReturnProcessID false and ProcessIDResult
            // "NewChangeProcessID".
            base.ReadFromStream(stream);
            _Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
            _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
            _Result = (string)stream.GetValue("_Result", typeof(string));
            if (stream.ContainsValue("_SkipStepScheduling"))
            {
                _SkipStepScheduling = (VariableOrValueDataType)stream.GetValue("_SkipStepScheduling", typeof(VariableOrValueDataType));
            }            
            if (stream.ContainsValue("_returnPID"))
            {
                // _returnPID is a plain bool, so it is read with GetBoolean rather than GetValue
                // and a cast.
                _returnPID = stream.GetBoolean("_returnPID");
            }
            if (stream.ContainsValue("_ProcessIDResult"))
            {
                _ProcessIDResult = (string)stream.GetValue("_ProcessIDResult", typeof(string));
            }
            if (stream.ContainsValue("_SkipStepPlanning"))
            {
                _SkipStepPlanning = (VariableOrValueDataType)stream.GetValue("_SkipStepPlanning", typeof(VariableOrValueDataType));
            }
            if (stream.ContainsValue("_SkipStepRiskAssessment"))
            {
                _SkipStepRiskAssessment = (VariableOrValueDataType)stream.GetValue("_SkipStepRiskAssessment", typeof(VariableOrValueDataType));
            }
            if (stream.ContainsValue("_SkipStepCABApproval"))
            {
                _SkipStepCABApproval = (VariableOrValueDataType)stream.GetValue("_SkipStepCABApproval", typeof(VariableOrValueDataType));
            }
            if (stream.ContainsValue("_SkipStepCMApproval"))
            {
                _SkipStepCMApproval = (VariableOrValueDataType)stream.GetValue("_SkipStepCMApproval", typeof(VariableOrValueDataType));
            }
            if (stream.ContainsValue("_NewChangeRequest"))
            {
                _NewChangeRequest = (VariableOrValueDataType)stream.GetValue("_NewChangeRequest", typeof(VariableOrValueDataType));
            }
            if (stream.ContainsValue("_AttachedFiles"))
            {
                _AttachedFiles = (ArrayBuilderDataType)stream.GetValue("_AttachedFiles", typeof(ArrayBuilderDataType));
            }
            if (stream.ContainsValue("_CopyAssetsFromOldRFC"))
            {
                _CopyAssetsFromOldRFC = (VariableOrValueDataType)stream.GetValue("_CopyAssetsFromOldRFC", typeof(VariableOrValueDataType));
            }
            if (stream.ContainsValue("_AssetsToAddToThisRFC"))
            {
                _AssetsToAddToThisRFC = (ArrayBuilderDataType)stream.GetValue("_AssetsToAddToThisRFC", typeof(ArrayBuilderDataType));
            }
            // When the key is absent, the token keeps its initial empty holder, and Run then
            // creates the proxy without a token.
            if (stream.ContainsValue("_securityToken")) _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
        }

        // Declares the variables this component adds to the workflow data, all typed as String.
        // Example: Result "CloneChangeComponentResult", ReturnProcessID true and ProcessIDResult
        // "NewChangeProcessID" give two definitions. With ReturnProcessID false only the first is
        // declared, and a null or empty Result drops that entry.
        public LogicBase.Core.Data.DataDefinition[] GetAddedData()
        {
            System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition> retVal = new System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition>();

            if (Result != null && Result != "")
            {
                retVal.Add(new LogicBase.Core.Data.DataDefinition(Result, typeof(System.String), false));
            }

            // The process ID output is declared only when both the flag is set and a name is
            // given, which matches the condition Run uses to write it.
            if (_returnPID && !string.IsNullOrEmpty(_ProcessIDResult))
            {
                retVal.Add(new LogicBase.Core.Data.DataDefinition(_ProcessIDResult, typeof(System.String), false));
            }

            return retVal.ToArray();
        }

        // Resolves every input against this run's data in a fixed order, logging each value when
        // debug logging is on. It then configures a proxy, makes one service call and stores the
        // results. Any failure is logged and rethrown, so the workflow engine sees the error.
        public override void Run(LogicBase.Core.Data.IData data)
        {
            try
            {
                bool pSkipStepScheduling;
                // The direct cast to bool unboxes the resolved object, so a flag that resolves to
                // null or to a non-boolean throws here and ends in the catch block below.
                pSkipStepScheduling = (System.Boolean)_SkipStepScheduling.GetValue(data);
                if (this.IsDebugEnabled) this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "SkipStepScheduling", typeof(System.Boolean), pSkipStepScheduling));

                bool pSkipStepPlanning;
                pSkipStepPlanning = (System.Boolean)_SkipStepPlanning.GetValue(data);
                if (this.IsDebugEnabled) this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "SkipStepPlanning", typeof(System.Boolean), pSkipStepPlanning));

                bool pSkipStepRiskAssessment;
                pSkipStepRiskAssessment = (System.Boolean)_SkipStepRiskAssessment.GetValue(data);
                if (this.IsDebugEnabled) this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "SkipStepRiskAssessment", typeof(System.Boolean), pSkipStepRiskAssessment));

                ChangeRequest pNewChangeRequest;
                // Unlike the flags, reference types are cast without unboxing, so a null value
                // passes through. That is why the debug log has a separate null branch.
                pNewChangeRequest = (ChangeRequest)NewChangeRequest.GetValue(data);
                if (this.IsDebugEnabled)
                {
                    if (pNewChangeRequest != null)
                        this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "NewChangeRequest", typeof(ChangeRequest), pNewChangeRequest));
                    else
                        this.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "NewChangeRequest", typeof(ChangeRequest)));
                }

                LogicBase.Core.Data.DataTypes.FileDataType[] pAttachedFiles;
                pAttachedFiles = (LogicBase.Core.Data.DataTypes.FileDataType[])AttachedFiles.GetValue(data);
                if (this.IsDebugEnabled)
                {
                    if (pAttachedFiles != null)
                        this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "AttachedFiles", typeof(LogicBase.Core.Data.DataTypes.FileDataType[]), pAttachedFiles));
                    else
                        this.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "AttachedFiles", typeof(LogicBase.Core.Data.DataTypes.FileDataType[])));
                }

                bool pCopyAssetsFromOldRFC;
                pCopyAssetsFromOldRFC = (System.Boolean)_CopyAssetsFromOldRFC.GetValue(data);
                if (this.IsDebugEnabled) this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "CopyAssetsFromOldRFC", typeof(System.Boolean), pCopyAssetsFromOldRFC));

                ReportProcessReference[] pAssetsToAddToThisRFC;
                pAssetsToAddToThisRFC = (ReportProcessReference[])AssetsToAddToThisRFC.GetValue(data);
                if (this.IsDebugEnabled)
                {
                    if (pAssetsToAddToThisRFC != null)
                        this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "AssetsToAddToThisRFC", typeof(ReportProcessReference[]), pAssetsToAddToThisRFC));
                    else
                        this.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "AssetsToAddToThisRFC", typeof(ReportProcessReference[])));
                }

                string pUrl;
                // Url and Timeout are resolved per run, so they can be bound to variables as well
                // as literals.
                pUrl = (System.String)Url.GetValue(data);
                if (this.IsDebugEnabled) this.LogDebug(data, "Url = " + pUrl);

                System.Int32 pTimeout;
                pTimeout = (System.Int32)Timeout.GetValue(data);
                if (this.IsDebugEnabled) this.LogDebug(data, "Timeout = " + pTimeout.ToString());

                // Setting Security Tokens
                LogicBase.Components.Default.Security.ProxySecurityToken _securityToken2 = null;
                // Only a filled-in token is resolved; otherwise _securityToken2 stays null.
                if (_securityToken.IsFilledIn())
                {
                       _securityToken2 = (LogicBase.Components.Default.Security.ProxySecurityToken)_securityToken.GetValue(data);
                }
                
                // ProxyFactory builds the ChangeManagement web service client, applying the token
                // when one is given.
                ChangeManagement proxy = (ChangeManagement)LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(ChangeManagement), _securityToken2);
                // Endpoint and timeout are set after the proxy is created and before the call, so
                // each run uses the values resolved for its own data.
                proxy.Url = pUrl;
                proxy.Timeout = pTimeout;

                // The argument order follows the service method: scheduling, planning and
                // risk-assessment flags, the request, the files, the copy-assets flag and the
                // assets. The CM and CAB approval flags come last and are unboxed inline, so a
                // null in either throws here.
                TrackingIDAndProcessID result = proxy.CloneChangeAndReturnPID(pSkipStepScheduling, pSkipStepPlanning, pSkipStepRiskAssessment, pNewChangeRequest, pAttachedFiles, pCopyAssetsFromOldRFC, pAssetsToAddToThisRFC, (bool)_SkipStepCMApproval.GetValue(data), (bool)_SkipStepCABApproval.GetValue(data));
                if (result != null)
                {
                    // The tracking ID goes into the variable named by Result, the same name
                    // GetAddedData declares.
                    data[Result] = result.WorkflowTrackingID;

                    // The process ID is written only when ReturnProcessID is set, which matches
                    // the second definition in GetAddedData.
                    if(_returnPID)
                        data[_ProcessIDResult] = result.ProcessID;
                }
                else
                {
                    // A null reply counts as failure. The exception is logged here and thrown, and
                    // the catch block below logs it again by message before rethrowing.
                    Exception exc = new Exception("Null return is not allowed");
                    if (this.IsErrorEnabled) this.LogError(data, exc);
                    throw exc;
                }
                if (this.IsDebugEnabled) this.LogDebug(data, "done!");
            }
            catch (Exception exc)
            {
                // Logs only the message, then lets the exception continue to the caller.
                if (this.IsErrorEnabled) this.LogError(data, "Exception at Run method with message :" + exc.Message);
                // A bare throw rethrows the same exception object with its original stack trace,
                // so the caller sees where the failure really happened.
                throw;
            }
        }
        #endregion

    }
    
}
