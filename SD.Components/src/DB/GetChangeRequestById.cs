/*
 * Loads a ChangeRequest by its identifier through ChangeRequestDBComponents and stores it in a
 * named workflow variable. Run resolves exchangeQueueName and changeRequestId from the data
 * package and writes the lookup result to ResultVariableName. It returns "Done", or "NoResult"
 * when nothing came back and MethodCanReturnNull is set; with that flag off, a null result becomes
 * an exception. GetConnectionPaths and GetAddedData follow the same flag and path names, so the
 * designer's branches and declared variables match what Run can produce. Each Usage_Input_ setting
 * controls both how RunValidation treats an empty input and whether that input is shown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Brareza.ServiceDesk.Data;
using Alvovio.Workflow.Core;
using LogicBase.Framework;
using LogicBase.Core.Data;
using LogicBase.Core.PropertySheets;
using System.ComponentModel;
using LogicBase.Core;
using LogicBase.Core.Data.Editors;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Data.DataTypes;
using System.Drawing.Design;
using LogicBase.Framework.Validation.WithNotification;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Utilities.PropertySheets;

namespace SD.Components.DB
{
    /// <summary>
    /// This component can be used to capture the value of a specified ChangeRequest.
    /// Usage:{0}Parameters: {1}exchangeQueueName {2}changeRequestId {1}Return Values: {1}Value of: the ChangeRequest specified by the value of changeRequestId.
    /// </summary>
    [Serializable()]
    [ComponentCategory("ServiceDesk.Data.Changes")]
    [ServiceContext("ServiceDesk")]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Params Usage", new string[]{"input params", "output params"})]
    public class GetChangeRequestById : AbstractMultiPathProcessComponent, IMultiPathDataAdded, IStorable
    {
        #region Public Constants

        // These strings are both what Run returns and the path names GetConnectionPaths offers, so
        // they must stay the same in both places.
        public const string DonePath = "Done";
        public const string NoResultPath = "NoResult";
        #endregion

        #region Private Members

        // Decides whether an empty lookup is a branch or an error: when true, it adds the NoResult
        // path and stops Run from throwing on a null result.
        private bool _canReturnNull = false;
        // Both usages start as Variable, so an empty input yields only a Minor reason until the
        // user switches that input to Required.
        private WebParamUsageType _usage_Input_exchangeQueueName = WebParamUsageType.Variable;
        private WebParamUsageType _usage_Input_changeRequestId = WebParamUsageType.Variable;
        private VariableOrValueDataType _exchangeQueueName = new VariableOrValueDataType(typeof(string));
        private VariableOrValueDataType _changeRequestId = new VariableOrValueDataType(typeof(string));
        // A default name is supplied so that ResultVariableName starts non-empty and already
        // satisfies its StringNotEmptyRule.
        private string _resultName = "GetChangeRequestById_Result";
        #endregion Private Members

        #region Properties
        [Category("output")]
        public bool MethodCanReturnNull
        {
            get { return _canReturnNull; }
            set { _canReturnNull = value; }
        }

        #region web  params

        [Category("input params")]
        [LogicBase.Core.PropertySheets.PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        [DisplayName("exchangeQueueName")]
        public WebParamUsageType Usage_Input_exchangeQueueName
        {
            get
            {
                return _usage_Input_exchangeQueueName;
            }
            set
            {
                this._usage_Input_exchangeQueueName = value;
                this.IsValid(true);
            }
        }

        [Category("input params")]
        [LogicBase.Core.PropertySheets.PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        [DisplayName("changeRequestId")]
        public WebParamUsageType Usage_Input_changeRequestId
        {
            get
            {
                return _usage_Input_changeRequestId;
            }
            set
            {
                this._usage_Input_changeRequestId = value;
                this.IsValid(true);
            }
        }
        #endregion

        #region input params

        // The input is hidden in the property sheet when its usage is Exclude; RunValidation also
        // raises nothing for it in that case.
        [HideIfValueIs("Usage_Input_exchangeQueueName", WebParamUsageType.Exclude)]
        [VariableType(typeof(string))]
        [Category("input")]
        public VariableOrValueDataType exchangeQueueName
        {
            get { return _exchangeQueueName; }
            set
            {
                _exchangeQueueName = value;
                this.IsValid(true);
            }
        }

        [Category("input")]
        [HideIfValueIs("Usage_Input_changeRequestId", WebParamUsageType.Exclude)]
        [VariableType(typeof(string))]
        public VariableOrValueDataType changeRequestId
        {
            get { return _changeRequestId; }
            set
            {
                _changeRequestId = value;
                this.IsValid(true);
            }
        }

        #endregion input params

        #region outputs

        [Category("output")]
        [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        [VariableType(typeof(Brareza.ServiceDesk.Data.ChangeRequest), false, true)]
        [StringNotEmptyRule("'ResultVariableName' must be supplied")]
        public string ResultVariableName
        {
            get
            {
                return _resultName;
            }
            set
            {
                _resultName = value;
                this.IsValid(true);
            }
        }

        #endregion
        #endregion Properties

        #region Inherited Methods

        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList reasons = new InvalidReasonsList();
            // For each input that is not filled in, Variable usage adds a Minor reason and
            // Required adds a Stop reason; Exclude adds nothing. For example, an empty
            // changeRequestId with usage Required gives one Stop reason tied to "changeRequestId".
            if (!exchangeQueueName.IsFilledIn())
            {
                if (Usage_Input_exchangeQueueName == WebParamUsageType.Variable)
                {
                    reasons.Add(new InvalidReason(this, "exchangeQueueName is empty", BreakLevel.Minor, "exchangeQueueName"));
                }
                else if (Usage_Input_exchangeQueueName == WebParamUsageType.Required)
                {
                    reasons.Add(new InvalidReason(this, "exchangeQueueName must be filled in", BreakLevel.Stop, "exchangeQueueName"));
                }
            }
            if (!changeRequestId.IsFilledIn())
            {
                if (Usage_Input_changeRequestId == WebParamUsageType.Variable)
                {
                    reasons.Add(new InvalidReason(this, "changeRequestId is empty", BreakLevel.Minor, "changeRequestId"));
                }
                else if (Usage_Input_changeRequestId == WebParamUsageType.Required)
                {
                    reasons.Add(new InvalidReason(this, "changeRequestId must be filled in", BreakLevel.Stop, "changeRequestId"));
                }
            }
            return reasons.GetInvalidReasons();
        }

        public override void WriteToStream(ObjectWriteStream stream)
        {
            // Each value goes under a fixed key that ReadFromStream reads back by the same string,
            // so both methods must change together.
            base.WriteToStream(stream);
            stream.AddValue("_canReturnNull", _canReturnNull);
            stream.AddValue("_exchangeQueueName", _exchangeQueueName);
            stream.AddValue("_changeRequestId", _changeRequestId);
            stream.AddValue("_resultName", _resultName);

            stream.AddValue("_usage_Input_exchangeQueueName", _usage_Input_exchangeQueueName);
            stream.AddValue("_usage_Input_changeRequestId", _usage_Input_changeRequestId);
        }
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            // The first four keys are read without a presence check, while the two usage keys
            // below are read only if present.
            _canReturnNull = stream.GetBoolean("_canReturnNull");
            _exchangeQueueName = (VariableOrValueDataType)stream.GetValue("_exchangeQueueName", typeof(VariableOrValueDataType));
            _changeRequestId = (VariableOrValueDataType)stream.GetValue("_changeRequestId", typeof(VariableOrValueDataType));
            _resultName = stream.GetString("_resultName");
            // When a stream has no usage key, the field keeps its initializer value of Variable
            // instead of failing to load.
            if(stream.ContainsValue("_usage_Input_exchangeQueueName")) 
                _usage_Input_exchangeQueueName = (WebParamUsageType)stream.GetValue("_usage_Input_exchangeQueueName", typeof(WebParamUsageType));
            if (stream.ContainsValue("_usage_Input_changeRequestId")) 
                _usage_Input_changeRequestId = (WebParamUsageType)stream.GetValue("_usage_Input_changeRequestId", typeof(WebParamUsageType));
        }

        #endregion Inherited Methods

        #region IMultiPathComponent Members

        public override string[] GetConnectionPaths()
        {
            // With MethodCanReturnNull off, only Done is offered, which matches Run never
            // returning NoResult in that case.
            if (MethodCanReturnNull)
            {
                return new string[] { DonePath, NoResultPath };
            }
            else
            {
                return new string[] { DonePath };
            }
        }

        #endregion

        #region IProcessComponent Members

        public override string Run(IData data)
        {
            try
            {
                // These locals hide the fields of the same name inside Run; the fields themselves
                // are neither read nor changed here.
                string _exchangeQueueName = (string)exchangeQueueName.GetValue(data);
                string _changeRequestId = (string)changeRequestId.GetValue(data);

                string VariableName = ResultVariableName;

                // The lookup result is stored before it is tested, so a null result is also
                // written under the variable name before a path is chosen.
                data[VariableName] = ChangeRequestDBComponents.GetChangeRequestById(_exchangeQueueName, _changeRequestId);

                // The null test reads the value back from the data package. A null result with the
                // flag on returns NoResult, with the flag off it throws below, and any non-null
                // result returns Done whatever the flag.
                if (data[VariableName] == null && MethodCanReturnNull)
                {
                    return NoResultPath;
                }
                else if (data[VariableName] == null && !MethodCanReturnNull)
                {
                    // The exception is logged as an error only when error logging is enabled, then
                    // it passes through the catch below, which logs its message again at debug
                    // level.
                    Exception ex = new Exception("Null return is not allowed");
                    if (this.IsErrorEnabled)
                        base.LogError(data, ex);

                    throw ex;
                }
                return DonePath;
            }
            catch (Exception ex)
            {
                // Every failure from resolving inputs, the lookup or the null check is logged by
                // message and rethrown with a bare throw, which keeps the original stack trace.
                base.LogDebug(data, ex.Message);
                throw;
            }
        }

        #endregion

        #region IDataAdder Members

        public DataDefinition[] GetAddedData(string path)
        {
            List<DataDefinition> returnList = new List<DataDefinition>();
            // Only the Done path declares the output variable; NoResult declares nothing, even
            // though Run has stored null under that name.
            if (ResultVariableName != null && ResultVariableName != "" && path == DonePath)
                returnList.Add(new DataDefinition(ResultVariableName, typeof(ChangeRequest)));

            return returnList.ToArray();
        }

        #endregion
    }

}
