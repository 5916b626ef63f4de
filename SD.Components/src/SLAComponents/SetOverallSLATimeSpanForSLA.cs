/*
 * Sets the overall warn and late time spans of an SLA from two business time span inputs, each
 * resolved from a literal or a process variable in DoRun. Each input has a usage setting that
 * drives validation and display. An empty input is reported at Continue level when its usage is
 * IsOutput, and at BreakSingle when it is MustSupply. The input is hidden in the property sheet
 * when its usage is NotSupplied. All inputs and usage settings are saved and restored, and DoRun
 * returns Done or rethrows after logging.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Framework;
using SD.DataTypesCore.Data.Incident;

namespace SD.Components.SLAComponents
{
    [Serializable]
    [PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
    [ComponentCategory("ServiceDesk.Data.SLA")]
    public class SetOverallSLATimeSpanForSLA : BaseSLAComponent, IMultiPathDataAdded
    {
        public const string DonePath = "Done";
        public const string NoResultPath = "NoResult";

        #region Constructor

        public SetOverallSLATimeSpanForSLA()
        {
        }

        #endregion

        #region Input Properties

        // Defaults to IsOutput, like the other two usage settings, and is persisted with them.
        private WebParamUsageType _usage_Input_serviceLevelAgreement = WebParamUsageType.IsOutput;
        [PropertyEditor(typeof(RadioButtonGroup))]
        [DisplayName("serviceLevelAgreement")]
        [Category("input params")]
        public WebParamUsageType Usage_Input_serviceLevelAgreement
        {
            get { return _usage_Input_serviceLevelAgreement; }
            set
            {
                _usage_Input_serviceLevelAgreement = value;
                IsValid(true);
            }
        }

        // Defaults to IsOutput, so an empty warnTimeSpan on a new component yields only the
        // Continue-level "is empty" reason.
        private WebParamUsageType _usage_Input_warnTimeSpan = WebParamUsageType.IsOutput;
        [PropertyEditor(typeof(RadioButtonGroup))]
        [DisplayName("warnTimeSpan")]
        [Category("input params")]
        public WebParamUsageType Usage_Input_warnTimeSpan
        {
            get { return _usage_Input_warnTimeSpan; }
            set
            {
                // The usage setting decides which reason, if any, RunValidation reports for an
                // empty warnTimeSpan, so validation runs again after a change.
                _usage_Input_warnTimeSpan = value;
                IsValid(true);
            }
        }

        private VariableOrValueDataType _warnTimeSpan = new VariableOrValueDataType(typeof(BusinessTimeSpan));
        // Hidden in the property sheet when its usage is NotSupplied; RunValidation then adds no
        // reason when it is empty.
        [HideIfValueIs("Usage_Input_warnTimeSpan", WebParamUsageType.NotSupplied)]
        [VariableType(typeof(BusinessTimeSpan))]
        [Category("input")]
        public VariableOrValueDataType warnTimeSpan
        {
            set
            {
                _warnTimeSpan = value;
                IsValid(true);
            }
            get { return _warnTimeSpan; }
        }

        private WebParamUsageType _usage_Input_lateTimeSpan = WebParamUsageType.IsOutput;
        [PropertyEditor(typeof(RadioButtonGroup))]
        [DisplayName("lateTimeSpan")]
        [Category("input params")]
        public WebParamUsageType Usage_Input_lateTimeSpan
        {
            get { return _usage_Input_lateTimeSpan; }
            set
            {
                // Validation runs again because the usage decides how an empty lateTimeSpan is
                // reported.
                _usage_Input_lateTimeSpan = value;
                IsValid(true);
            }
        }
        private VariableOrValueDataType _lateTimeSpan = new VariableOrValueDataType(typeof(BusinessTimeSpan));
        [HideIfValueIs("Usage_Input_lateTimeSpan", WebParamUsageType.NotSupplied)]
        [VariableType(typeof(BusinessTimeSpan))]
        [Category("input")]
        public VariableOrValueDataType lateTimeSpan
        {
            set
            {
                _lateTimeSpan = value;
                IsValid(true);
            }
            get { return _lateTimeSpan; }
        }

    #endregion

        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList invalidReasons = new InvalidReasonsList();
            invalidReasons.AddRange(base.RunValidation());
            // Example: an empty warnTimeSpan adds "must be filled in" at BreakSingle under
            // MustSupply, "is empty" at Continue under IsOutput, and nothing under any other
            // usage.
            if (!warnTimeSpan.IsFilledIn())
            {
                if (Usage_Input_warnTimeSpan == WebParamUsageType.IsOutput)
                {
                    invalidReasons.Add(new InvalidReason(this, "warnTimeSpan is empty", BreakLevel.Continue, "warnTimeSpan"));
                }
                else if (Usage_Input_warnTimeSpan == WebParamUsageType.MustSupply)
                {
                    invalidReasons.Add(new InvalidReason(this, "warnTimeSpan must be filled in", BreakLevel.BreakSingle, "warnTimeSpan"));
                }
            }
            // Applies the same three cases to lateTimeSpan, using its own usage setting.
            if (!lateTimeSpan.IsFilledIn())
            {
                if (Usage_Input_lateTimeSpan == WebParamUsageType.IsOutput)
                {
                    invalidReasons.Add(new InvalidReason(this, "lateTimeSpan is empty", BreakLevel.Continue, "lateTimeSpan"));
                }
                else if (Usage_Input_lateTimeSpan == WebParamUsageType.MustSupply)
                {
                    invalidReasons.Add(new InvalidReason(this, "lateTimeSpan must be filled in", BreakLevel.BreakSingle, "lateTimeSpan"));
                }
            }
            // The returned array holds the base class's reasons first, then those added here.
            return invalidReasons.GetInvalidReasons();
        }

        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);

            // The time span keys are written before the usage keys; ReadFromStream reads the spans
            // unconditionally and the usage keys only when present.
            stream.AddValue("_warnTimeSpan", _warnTimeSpan);

            stream.AddValue("_lateTimeSpan", _lateTimeSpan);

            stream.AddValue("_usage_Input_serviceLevelAgreement", _usage_Input_serviceLevelAgreement);
            stream.AddValue("_usage_Input_warnTimeSpan", _usage_Input_warnTimeSpan);
            stream.AddValue("_usage_Input_lateTimeSpan", _usage_Input_lateTimeSpan);
        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);

            _warnTimeSpan = (VariableOrValueDataType)stream.GetValue("_warnTimeSpan", typeof(VariableOrValueDataType));

            _lateTimeSpan = (VariableOrValueDataType)stream.GetValue("_lateTimeSpan", typeof(VariableOrValueDataType));

            // When a usage key is absent, its field keeps the IsOutput default.
            if (stream.ContainsValue("_usage_Input_serviceLevelAgreement")) _usage_Input_serviceLevelAgreement = (WebParamUsageType)stream.GetValue("_usage_Input_serviceLevelAgreement", typeof(WebParamUsageType));
            if (stream.ContainsValue("_usage_Input_warnTimeSpan")) _usage_Input_warnTimeSpan = (WebParamUsageType)stream.GetValue("_usage_Input_warnTimeSpan", typeof(WebParamUsageType));
            if (stream.ContainsValue("_usage_Input_lateTimeSpan")) _usage_Input_lateTimeSpan = (WebParamUsageType)stream.GetValue("_usage_Input_lateTimeSpan", typeof(WebParamUsageType));
        }

        #region IMultiPathComponent


        // Only Done is offered; failures in DoRun are rethrown rather than routed to a path.
        public override string[] GetConnectionPaths()
        {
            return new string[] {DonePath};
        }
        #endregion 

        #region IMultiPathDataAdded

        // Returns an empty array for every path name, including Done.
        public DataDefinition[] GetAddedData(string path)
        {
            List<DataDefinition> data = new List<DataDefinition>();
            return data.ToArray();
        }
        #endregion

        public override string DoRun(SD.DataTypesCore.Data.Incident.SLA slaToEdit, IData data)
        {
            try
            {
                // Both spans are resolved whatever their usage settings say, since usage only
                // affects validation and display. A resolved value of another type makes the cast
                // throw, and the catch logs it and rethrows.
                BusinessTimeSpan warnSpan = (BusinessTimeSpan)warnTimeSpan.GetValue(data);
                BusinessTimeSpan lateSpan = (BusinessTimeSpan) lateTimeSpan.GetValue(data);

                // Both spans are passed in a single call, warn first and late second, so they are
                // set together.
                slaToEdit.SetOverallTimeSpans(warnSpan, lateSpan);

                return DonePath;
            }
            catch (Exception ex)
            {
                LogDebug(data, ex.Message);
                throw;
            }
        }

       
    }
}
