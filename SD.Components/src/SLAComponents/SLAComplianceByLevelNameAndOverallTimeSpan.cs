/*
 * Three workflow components that work on an SLA object: two look up the compliance recorded for a
 * named level, and one sets the SLA's overall warn and late time spans along with its name and
 * external id. Each component keeps its inputs as VariableOrValueDataType values, which are
 * resolved against the run's IData only when the component runs. Setters re-run IsValid(true), so
 * RunValidation reports missing inputs as soon as the designer changes them. WriteToStream and
 * ReadFromStream save and restore that configuration by string key. GetConnectionPaths lists every
 * path name that Run or DoRun can return.
 */
#region Using and Aliasing Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Framework;

using SD.DataTypesCore.Data.Incident;

using ProductRunTimeAlias = SD.DataTypesCore.Data.Incident.SLA;
using Alvovio.Components.ServiceDesk.SLAComponents.CustomPropertySheets;

#endregion

namespace SD.Components.SLAComponents
{
    #region GetComplianceBySLAAndLevelName

    /// <summary>
    /// Resolves an SLA and a level name, asks the SLA for that level's compliance, and stores the
    /// result in a process variable named by ResultVariableName. It always leaves by DonePath,
    /// unless an exception is thrown.
    /// </summary>
    [Serializable]
    [ComponentCategory("ServiceDesk.Data.SLA.Advanced")]
    [PropertyPageJoin("Params Usage", "input params", "output params")]
    public class GetComplianceBySLAAndLevelName : AbstractMultiPathProcessComponent
    {
        #region Paths

        /// <summary>
        /// The path returned by Run after the result has been stored, and the only path listed by
        /// GetConnectionPaths.
        /// </summary>
        public const string DonePath = "Done";

        public const string NoResultPath = "NoResult";

        #endregion

        #region Config

        /// <summary>
        /// Chooses how the serviceLevelAgreement input is supplied. The default is VARIABLE.
        /// RunValidation uses this value to pick how severe a missing input is, and HideIfValueIs
        /// hides the input while it is CONSTANT.
        /// </summary>
        [Category("input params")]
        [PropertyEditor(typeof(RadioButtonGroup))]
        [DisplayName("serviceLevelAgreement")]
        public WebParamUsageType Usage_Input_serviceLevelAgreement
        {
            get { return _usage_Input_serviceLevelAgreement; }
            // Calling IsValid(true) after every change re-runs RunValidation, so the designer's
            // list of reasons stays current with the chosen usage.
            set { _usage_Input_serviceLevelAgreement = value; IsValid(true); }
        }
        private WebParamUsageType _usage_Input_serviceLevelAgreement = WebParamUsageType.VARIABLE;

        [Category("input params")]
        [PropertyEditor(typeof(RadioButtonGroup))]
        [DisplayName("levelName")]
        public WebParamUsageType Usage_Input_levelName
        {
            get { return _usage_Input_levelName; }
            set { _usage_Input_levelName = value; IsValid(true); }
        }
        private WebParamUsageType _usage_Input_levelName = WebParamUsageType.VARIABLE;
        #endregion

        #region Input

        /// <summary>
        /// The SLA to query, read with GetValue(data) at run time and cast to the SLA type. It is
        /// hidden in the designer when its usage is CONSTANT.
        /// </summary>
        [Category("input")]
        [VariableType(typeof(ProductRunTimeAlias))]
        [HideIfValueIs("Usage_Input_serviceLevelAgreement", WebParamUsageType.CONSTANT)]
        public VariableOrValueDataType serviceLevelAgreement
        {
            get { return _serviceLevelAgreement; }
            set { _serviceLevelAgreement = value; IsValid(true);}
        }
        private VariableOrValueDataType _serviceLevelAgreement = new VariableOrValueDataType(typeof(ProductRunTimeAlias));

        /// <summary>
        /// The name of the level whose compliance is wanted. Run reads it as a string and passes it
        /// straight to GetComplianceForLevel.
        /// </summary>
        [Category("input")]
        [VariableType(typeof(string))]
        [HideIfValueIs("Usage_Input_levelName", WebParamUsageType.CONSTANT)]
        public VariableOrValueDataType levelName
        {
            get { return _levelName; }
            set { _levelName = value; IsValid(true); }
        }
        private VariableOrValueDataType _levelName = new VariableOrValueDataType(typeof(string));

        #endregion

        #region Output

        /// <summary>
        /// The name of the variable that Run writes the compliance value into. StringNotEmptyRule
        /// requires it to be set, and GetAddedData declares it for the Done path so that later
        /// steps can see its type.
        /// </summary>
        [Category("output")]
        [VariableType(typeof(SD.DataTypesCore.Data.Incident.SLACompliance), false, true)]
        [StringNotEmptyRule("'ResultVariableName' must be supplied")]
        [Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(UITypeEditor))]
        public string ResultVariableName
        {
            get { return _resultName; }
            set { _resultName = value; IsValid(true); }
        }
        private string _resultName = "GetComplianceComponent_Result";

        #endregion

        #region IValid

        /// <summary>
        /// For each input that is not filled in, VARIABLE usage gives a CanRunNotOptional reason
        /// and SINGLE usage gives a CantRun reason. Any other usage value adds nothing. For
        /// example, a missing levelName under SINGLE usage blocks the run, while the same gap under
        /// VARIABLE still lets it run.
        /// </summary>
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList _result = new InvalidReasonsList();

            if (!serviceLevelAgreement.IsFilledIn())
            {
                if (Usage_Input_serviceLevelAgreement == WebParamUsageType.VARIABLE)
                    _result.Add(new InvalidReason(this, "serviceLevelAgreement is empty", BreakLevel.CanRunNotOptional, "serviceLevelAgreement"));
                else if (Usage_Input_serviceLevelAgreement == WebParamUsageType.SINGLE)
                    _result.Add(new InvalidReason(this, "serviceLevelAgreement must be filled in", BreakLevel.CantRun, "serviceLevelAgreement"));
            }
            if (!levelName.IsFilledIn())
            {
                if (Usage_Input_levelName == WebParamUsageType.VARIABLE)
                    _result.Add(new InvalidReason(this, "levelName is empty", BreakLevel.CanRunNotOptional, "levelName"));
                else if (Usage_Input_levelName == WebParamUsageType.SINGLE)
                    _result.Add(new InvalidReason(this, "levelName must be filled in", BreakLevel.CantRun, "levelName"));
            }
            return _result.GetInvalidReasons();
        }

        #endregion

        #region Stream

        /// <summary>
        /// Each key written here must match the key that ReadFromStream reads back. Renaming a key
        /// would leave previously saved components unable to restore that field.
        /// </summary>
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_serviceLevelAgreement", _serviceLevelAgreement);
            stream.AddValue("_levelName", _levelName);
            stream.AddValue("_resultName", _resultName);
            stream.AddValue("_usage_Input_serviceLevelAgreement", _usage_Input_serviceLevelAgreement);
            stream.AddValue("_usage_Input_levelName", _usage_Input_levelName);
        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            _serviceLevelAgreement = (VariableOrValueDataType)stream.GetValue("_serviceLevelAgreement", typeof(VariableOrValueDataType));
            _levelName = (VariableOrValueDataType)stream.GetValue("_levelName", typeof(VariableOrValueDataType));
            _resultName = (string)stream.GetString("_resultName");
            // The two usage keys are read only if the stream contains them. When a key is absent,
            // the field keeps its VARIABLE default. The SLA, level name and result name are read
            // unconditionally.
            if (stream.ContainsValue("_usage_Input_serviceLevelAgreement"))
                _usage_Input_serviceLevelAgreement = (WebParamUsageType)stream.GetValue("_usage_Input_serviceLevelAgreement", typeof(WebParamUsageType));
            if (stream.ContainsValue("_usage_Input_levelName"))
                _usage_Input_levelName = (WebParamUsageType)stream.GetValue("_usage_Input_levelName", typeof(WebParamUsageType));
        }

        #endregion

        #region IMultiPathComponent

        public override string[] GetConnectionPaths()
        {
            return new string[] { DonePath };
        }

        #endregion

        #region Run

        /// <summary>
        /// Resolves both inputs from data, gets the compliance for the level, writes it under
        /// ResultVariableName, and returns DonePath. Any exception is logged with LogDebug and then
        /// rethrown with a bare throw, which keeps the original stack trace and lets the caller
        /// still see the failure.
        /// </summary>
        public override string Run(IData data)
        {
            try
            {
                ProductRunTimeAlias _sla = (ProductRunTimeAlias)serviceLevelAgreement.GetValue(data);
                string _levelName = (string)levelName.GetValue(data);
                SLACompliance _comp = _sla.GetComplianceForLevel(_levelName);
                string _target = ResultVariableName;

                // The variable is written under whatever name is currently set. GetAddedData
                // declares the same name, so the two must stay in step.
                data[_target] = _comp;

                return DonePath;
            }
            catch (Exception e)
            {
                LogDebug(data, e.Message);
                throw;
            }
        }

        #endregion

        #region IMultiPathDataAdded

        /// <summary>
        /// Declares one SLACompliance variable, and only for DonePath when ResultVariableName is
        /// neither null nor empty. Every other path, or an empty name, gives an empty array.
        /// </summary>
        public LogicBase.Core.Data.DataDefinition[] GetAddedData(string path)
        {
            List<LogicBase.Core.Data.DataDefinition> _result = new List<LogicBase.Core.Data.DataDefinition>();

            if (ResultVariableName != null && ResultVariableName != "" && path == DonePath)
                _result.Add(new LogicBase.Core.Data.DataDefinition(ResultVariableName, typeof(SD.DataTypesCore.Data.Incident.SLACompliance), false));

            return _result.ToArray();
        }

        #endregion
    }
        
    #endregion

    #region GetComplianceRuleBySLAAndLevelName

    /// <summary>
    /// Takes the same two inputs as GetComplianceBySLAAndLevelName but stores nothing. Instead it
    /// leaves by the path whose name matches the compliance value returned for the level.
    /// </summary>
    [Serializable]
    [ComponentCategory("ServiceDesk.Data.SLA.Advanced")]
    [PropertyPageJoin("Params Usage", "input params", "output params")]
    public class GetComplianceRuleBySLAAndLevelName : AbstractMultiPathProcessComponent
    {
        #region Config

        /// <summary>
        /// Usage selector for the SLA input. It works the same way as in
        /// GetComplianceBySLAAndLevelName: VARIABLE by default, hidden when CONSTANT, and setting
        /// it re-runs validation.
        /// </summary>
        [Category("input params")]
        [PropertyEditor(typeof(RadioButtonGroup))]
        [DisplayName("serviceLevelAgreement")]
        public WebParamUsageType Usage_Input_serviceLevelAgreement
        {
            get { return _usage_Input_serviceLevelAgreement; }
            set { _usage_Input_serviceLevelAgreement = value; IsValid(true); }
        }
        private WebParamUsageType _usage_Input_serviceLevelAgreement = WebParamUsageType.VARIABLE;

        [Category("input params")]
        [PropertyEditor(typeof(RadioButtonGroup))]
        [DisplayName("levelName")]
        public WebParamUsageType Usage_Input_levelName
        {
            get { return _usage_Input_levelName; }
            set { _usage_Input_levelName = value; IsValid(true); }
        }
        private WebParamUsageType _usage_Input_levelName = WebParamUsageType.VARIABLE;
        #endregion

        #region Input

        [Category("input")]
        [VariableType(typeof(ProductRunTimeAlias))]
        [HideIfValueIs("Usage_Input_serviceLevelAgreement", WebParamUsageType.CONSTANT)]
        public VariableOrValueDataType serviceLevelAgreement
        {
            get { return _serviceLevelAgreement; }
            set { _serviceLevelAgreement = value; IsValid(true);}
        }
        private VariableOrValueDataType _serviceLevelAgreement = new VariableOrValueDataType(typeof(ProductRunTimeAlias));

        [Category("input")]
        [VariableType(typeof(string))]
        [HideIfValueIs("Usage_Input_levelName", WebParamUsageType.CONSTANT)]
        public VariableOrValueDataType levelName
        {
            get { return _levelName; }
            set { _levelName = value; IsValid(true); }
        }
        private VariableOrValueDataType _levelName = new VariableOrValueDataType(typeof(string));

        #endregion

        #region IValid

        /// <summary>
        /// Uses the same severity rules as the first component: a missing input is
        /// CanRunNotOptional under VARIABLE usage and CantRun under SINGLE usage. No output name is
        /// checked, because this component writes no variable.
        /// </summary>
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList _result = new InvalidReasonsList();

            if (!serviceLevelAgreement.IsFilledIn())
            {
                if (Usage_Input_serviceLevelAgreement == WebParamUsageType.VARIABLE)
                    _result.Add(new InvalidReason(this, "serviceLevelAgreement is empty", BreakLevel.CanRunNotOptional, "serviceLevelAgreement"));
                else if (Usage_Input_serviceLevelAgreement == WebParamUsageType.SINGLE)
                    _result.Add(new InvalidReason(this, "serviceLevelAgreement must be filled in", BreakLevel.CantRun, "serviceLevelAgreement"));
            }
            if (!levelName.IsFilledIn())
            {
                if (Usage_Input_levelName == WebParamUsageType.VARIABLE)
                    _result.Add(new InvalidReason(this, "levelName is empty", BreakLevel.CanRunNotOptional, "levelName"));
                else if (Usage_Input_levelName == WebParamUsageType.SINGLE)
                    _result.Add(new InvalidReason(this, "levelName must be filled in", BreakLevel.CantRun, "levelName"));
            }
            return _result.GetInvalidReasons();
        }

        #endregion

        #region Stream

        /// <summary>
        /// Writes the same keys as the first component except _resultName, since this component has
        /// no result variable.
        /// </summary>
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_serviceLevelAgreement", _serviceLevelAgreement);
            stream.AddValue("_levelName", _levelName);
            stream.AddValue("_usage_Input_serviceLevelAgreement", _usage_Input_serviceLevelAgreement);
            stream.AddValue("_usage_Input_levelName", _usage_Input_levelName);
        }

        /// <summary>
        /// The usage keys are optional in the stream here too. When one is absent, the field keeps
        /// its VARIABLE default.
        /// </summary>
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            _serviceLevelAgreement = (VariableOrValueDataType)stream.GetValue("_serviceLevelAgreement", typeof(VariableOrValueDataType));
            _levelName = (VariableOrValueDataType)stream.GetValue("_levelName", typeof(VariableOrValueDataType));
            if (stream.ContainsValue("_usage_Input_serviceLevelAgreement"))
                _usage_Input_serviceLevelAgreement = (WebParamUsageType)stream.GetValue("_usage_Input_serviceLevelAgreement", typeof(WebParamUsageType));
            if (stream.ContainsValue("_usage_Input_levelName"))
                _usage_Input_levelName = (WebParamUsageType)stream.GetValue("_usage_Input_levelName", typeof(WebParamUsageType));
        }

        #endregion

        #region IMultiPathComponent

        /// <summary>
        /// Builds one path for each member name of the SLACompliance enum. This means every named
        /// compliance value that Run can return has a matching connection point. Adding a member to
        /// the enum adds a path.
        /// </summary>
        public override string[] GetConnectionPaths()
        {
            return Enum.GetNames(typeof(SD.DataTypesCore.Data.Incident.SLACompliance));
        }

        #endregion

        #region Run

        /// <summary>
        /// Returns a path name taken from the compliance value rather than a fixed constant.
        /// Exceptions are logged and rethrown, just as in the first component's Run.
        /// </summary>
        public override string Run(IData data)
        {
            try
            {
                ProductRunTimeAlias _sla = (ProductRunTimeAlias)serviceLevelAgreement.GetValue(data);
                string _levelName = (string)levelName.GetValue(data);
                // Enum.GetName turns the compliance value into its member name, which is one of
                // the names listed by GetConnectionPaths. For a value that has no named member,
                // Enum.GetName returns null.
                string _targetPath = Enum.GetName(typeof(SD.DataTypesCore.Data.Incident.SLACompliance),_sla.GetComplianceForLevel(_levelName));
                return _targetPath;
            }
            catch (Exception e)
            {
                LogDebug(data, e.Message);
                throw;
            }
        }

        #endregion

        #region IMultiPathDataAdded

        /// <summary>
        /// Returns an empty array for every path, because routing by compliance adds no variables.
        /// </summary>
        public LogicBase.Core.Data.DataDefinition[] GetAddedData(string path)
        {
            List<LogicBase.Core.Data.DataDefinition> _result = new List<LogicBase.Core.Data.DataDefinition>();

            return _result.ToArray();
        }

        #endregion

    }

    #endregion
   

    #region SetProcessSLAOverallSLATimeSpan

    /// <summary>
    /// Edits an SLA handed to DoRun: it sets the overall warn and late business time spans, then
    /// the SLA's name and external id, and returns DonePath.
    /// </summary>
    [Serializable]
    [ComponentName("Set Overall Process SLA")]
    [ComponentCategory("ServiceDesk.Data.SLA")]
    [PropertyPageJoin("Params Usage", "input params", "output params")]
    public class SetProcessSLAOverallSLATimeSpan : BaseSLAComponent
    {
        #region Input

        /// <summary>
        /// The warn time span, resolved to a BusinessTimeSpan at run time. There is no usage
        /// selector here, so validation always treats an empty value as CantRun.
        /// </summary>
        [Category("input")]
        [VariableType(typeof(LogicBase.Core.Data.DataTypes.BusinessTimeSpan))]
        public VariableOrValueDataType warnTimeSpan
        {
            get { return _warnTimeSpan; }
            set { _warnTimeSpan = value; IsValid(true); }
        }
        private VariableOrValueDataType _warnTimeSpan = new VariableOrValueDataType(typeof(LogicBase.Core.Data.DataTypes.BusinessTimeSpan));

        /// <summary>
        /// The late time span. DoRun passes it to SetOverallTimeSpans as the second argument, after
        /// the warn span.
        /// </summary>
        [Category("input")]
        [VariableType(typeof(LogicBase.Core.Data.DataTypes.BusinessTimeSpan))]
        public VariableOrValueDataType lateTimeSpan
        {
            get { return _lateTimeSpan; }
            set { _lateTimeSpan = value; IsValid(true); }
        }
        private VariableOrValueDataType _lateTimeSpan = new VariableOrValueDataType(typeof(LogicBase.Core.Data.DataTypes.BusinessTimeSpan));

        /// <summary>
        /// The SLA name. It is required by RunValidation, although its setter does not re-run
        /// validation.
        /// </summary>
        [Category("input")]
        [VariableType(typeof(string))]
        public VariableOrValueDataType SLAName
        {
            get { return _slaName; }
            set { _slaName = value; }
        }

        private VariableOrValueDataType _slaName = new VariableOrValueDataType(typeof(string));

        /// <summary>
        /// The external id. It is copied onto the SLA in DoRun, but RunValidation does not check
        /// whether it is filled in.
        /// </summary>
        [Category("input")]
        [VariableType(typeof(string))]
        public VariableOrValueDataType SLAExternalId
        {
            get { return _slaExternalId; }
            set { _slaExternalId = value; }
        }

        private VariableOrValueDataType _slaExternalId = new VariableOrValueDataType(typeof(string));

        #endregion

        #region IValid

        /// <summary>
        /// Starts with the reasons from base.RunValidation and then adds a CantRun reason for each
        /// of the warn span, late span and name that is empty. The name reason is created without a
        /// property name, unlike the other two.
        /// </summary>
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList _result = new InvalidReasonsList();
            _result.AddRange(base.RunValidation());

            if (!warnTimeSpan.IsFilledIn())
            {
                _result.Add(new InvalidReason(this, "warnTimeSpan must be filled in", BreakLevel.CantRun, "warnTimeSpan"));
            }
            if (!lateTimeSpan.IsFilledIn())
            {
                _result.Add(new InvalidReason(this, "lateTimeSpan must be filled in", BreakLevel.CantRun, "lateTimeSpan"));
            }
            if (!SLAName.IsFilledIn())
            {
                _result.Add(new InvalidReason(this, "You must provide a name for this SLA", BreakLevel.CantRun));
            }
            return _result.GetInvalidReasons();
        }

        #endregion

        #region Methods

        /// <summary>
        /// The keys "slaName" and "_slaExtID" differ from the field names. ReadFromStream must use
        /// the same strings, or saved values will not be found.
        /// </summary>
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_warnTimeSpan", _warnTimeSpan);
            stream.AddValue("_lateTimeSpan", _lateTimeSpan);
            stream.AddValue("slaName", _slaName);
            stream.AddValue("_slaExtID", _slaExternalId);
        }

        /// <summary>
        /// All four keys are read without a ContainsValue check, so a stream must contain each of
        /// them.
        /// </summary>
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            _warnTimeSpan = (VariableOrValueDataType)stream.GetValue("_warnTimeSpan", typeof(VariableOrValueDataType));
            _lateTimeSpan = (VariableOrValueDataType)stream.GetValue("_lateTimeSpan", typeof(VariableOrValueDataType));
            _slaName = (VariableOrValueDataType)stream.GetValue("slaName", typeof(VariableOrValueDataType));
            _slaExternalId = (VariableOrValueDataType)stream.GetValue("_slaExtID", typeof(VariableOrValueDataType));
        }

        #endregion

        #region IMultiPathComponent

        public override string[] GetConnectionPaths()
        {
            return new string[] { DonePath };
        }

        #endregion

        #region IMultiPathDataAdded

        public LogicBase.Core.Data.DataDefinition[] GetAddedData(string path)
        {
            List<LogicBase.Core.Data.DataDefinition> _result = new List<LogicBase.Core.Data.DataDefinition>();
            return _result.ToArray();
        }

        #endregion

        #region Run

        /// <summary>
        /// Resolves and casts the two time spans, applies them together through
        /// SetOverallTimeSpans, then copies the resolved name and external id onto slaToEdit. Any
        /// exception is logged with LogDebug and rethrown unchanged.
        /// </summary>
        public override string DoRun(ProductRunTimeAlias slaToEdit, IData data)
        {
            try
            {
                LogicBase.Core.Data.DataTypes.BusinessTimeSpan _warn = (LogicBase.Core.Data.DataTypes.BusinessTimeSpan)warnTimeSpan.GetValue(data);
                LogicBase.Core.Data.DataTypes.BusinessTimeSpan _late = (LogicBase.Core.Data.DataTypes.BusinessTimeSpan)lateTimeSpan.GetValue(data);

                // The time spans are set before the name and external id. If SetOverallTimeSpans
                // throws, the name and external id on slaToEdit are left as they were.
                slaToEdit.SetOverallTimeSpans(_warn, _late);
                slaToEdit.SlaName = (string)_slaName.GetValue(data);
                slaToEdit.SlaExternalId = (string)_slaExternalId.GetValue(data);
                return DonePath;
            }
            catch (Exception e)
            {
                LogDebug(data, e.Message);
                throw;
            }
        }

        #endregion
    }
    #endregion       
}
