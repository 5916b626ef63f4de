/*
 * Makes a named SLA level the current one on an incident's SLA. The incident and the level name
 * each come from a variable or a fixed value, chosen by a separate usage setting. RunValidation
 * checks each input on its own, with a severity that depends on that input's setting. Run reads
 * both inputs, casts the incident's SLA to the type that holds SLA levels and calls
 * SetLevelAsCurrent with the name. It then returns Done, the only path it lists. Failures are
 * logged and rethrown, and no variables are added to the process data.
 */
using System;
using System.Data;
using LogicBase.Framework;
using LogicBase.Core;
using LogicBase.Core.Data;
using DataTypes = LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Messaging;
using SD.Components.DB;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities.PropertySheets;
using SD.DataTypesCore.Data.Incident;

namespace SD.Components.SLAComponents
{
    [ComponentCategory("ServiceDesk.Data.SLA")]
    [ServiceContext("ServiceDesk")]
    [PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
    [Serializable()]
    public class SetSLALevelAsCurrent : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {

        public const string DonePath = "Done";
        public const string NoResultPath = "NoResult";

        WebParamUsageType _usage_Input_incident = WebParamUsageType.Variable;
        [PropertyEditor(typeof(RadioButtonGroup))]
        [System.ComponentModel.Category("input params")]
        [System.ComponentModel.DisplayName("incident")]
        public WebParamUsageType Usage_Input_incident
        {
            get { return this._usage_Input_incident; }
            set { this._usage_Input_incident = value; IsValid(true); }
        }

        // Usage setting for the level name, independent of the incident's setting; both default to
        // Variable.
        WebParamUsageType _usage_Input_levelName = WebParamUsageType.Variable;
        [PropertyEditor(typeof(RadioButtonGroup))]
        [System.ComponentModel.Category("input params")]
        [System.ComponentModel.DisplayName("levelName")]
        public WebParamUsageType Usage_Input_levelName
        {
            get { return this._usage_Input_levelName; }
            set { this._usage_Input_levelName = value; IsValid(true); }
        }


        DataTypes.VariableOrValueDataType _incident = new DataTypes.VariableOrValueDataType(typeof(BaseServiceDeskIncident));
        [VariableType(typeof(BaseServiceDeskIncident))]
        [System.ComponentModel.Category("input")]
        [HideIfValueIs("Usage_Input_incident", WebParamUsageType.Empty)]
        public DataTypes.VariableOrValueDataType incident
        {
            get { return this._incident; }
            set { this._incident = value; IsValid(true); }
        }

        // Holds the level name passed to SetLevelAsCurrent; Run casts its value to string.
        DataTypes.VariableOrValueDataType _levelName = new DataTypes.VariableOrValueDataType(typeof(string));
        [VariableType(typeof(string))]
        [System.ComponentModel.Category("input")]
        [HideIfValueIs("Usage_Input_levelName", WebParamUsageType.Empty)]
        public DataTypes.VariableOrValueDataType levelName
        {
            get { return this._levelName; }
            set { this._levelName = value; IsValid(true); }
        }


        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList list = new InvalidReasonsList();

            // Each input is checked separately, so both may add a reason at once. For example,
            // with both inputs unfilled, usage Variable for one and Value for the other, the list
            // gets one BreakLevel.None reason and one BreakLevel.Default reason.
            if (!this.incident.IsFilledIn())
            {
                if (Usage_Input_incident == WebParamUsageType.Variable)
                {
                    list.Add(new InvalidReason(this, "incident is empty", BreakLevel.None, new string[] { "incident" }));
                }
                else if (Usage_Input_incident == WebParamUsageType.Value)
                {
                    list.Add(new InvalidReason(this, "incident must be filled in", BreakLevel.Default, new string[] { "incident" }));
                }
            }

            if (!this.levelName.IsFilledIn())
            {
                if (Usage_Input_levelName == WebParamUsageType.Variable)
                {
                    list.Add(new InvalidReason(this, "levelName is empty", BreakLevel.None, new string[] { "levelName" }));
                }
                else if (Usage_Input_levelName == WebParamUsageType.Value)
                {
                    list.Add(new InvalidReason(this, "levelName must be filled in", BreakLevel.Default, new string[] { "levelName" }));
                }
            }

            return list.GetInvalidReasons();
        }

        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_incident", _incident);
            stream.AddValue("_levelName", _levelName);

            stream.AddValue("_usage_Input_incident", _usage_Input_incident);
            stream.AddValue("_usage_Input_levelName", _usage_Input_levelName);
        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            _incident = (DataTypes.VariableOrValueDataType)stream.GetValue("_incident", typeof(DataTypes.VariableOrValueDataType));
            _levelName = (DataTypes.VariableOrValueDataType)stream.GetValue("_levelName", typeof(DataTypes.VariableOrValueDataType));

            // Each usage key is optional in the stream, and a missing one leaves that setting at
            // its Variable default; the two value keys above are read unconditionally.
            if (stream.ContainsValue("_usage_Input_incident")) _usage_Input_incident = (WebParamUsageType)stream.GetValue("_usage_Input_incident", typeof(WebParamUsageType));
            if (stream.ContainsValue("_usage_Input_levelName")) _usage_Input_levelName = (WebParamUsageType)stream.GetValue("_usage_Input_levelName", typeof(WebParamUsageType));
        }

        public override string[] GetConnectionPaths()
        {
            return new string[] { DonePath };
        }


        public override string Run(IData data)
        {
            try
            {
                // The locals _incident and _levelName hide the fields of the same name; they hold
                // the values resolved from this run's process data, not the configured inputs.
                BaseServiceDeskIncident _incident = (BaseServiceDeskIncident)this.incident.GetValue(data);

                // The next call needs the incident's SLA to be an AbstractSLADataWithSLALevels.
                // Another SLA type throws InvalidCastException, and a null incident throws
                // NullReferenceException; the catch logs both and rethrows them.
                string _levelName = (string)this.levelName.GetValue(data);

                ((AbstractSLADataWithSLALevels)(_incident.SLA)).SetLevelAsCurrent(_levelName, false);

                return DonePath;
            }
            catch (Exception e)
            {
                // The bare throw keeps the original exception and its stack trace after the
                // message is logged.
                LogDebug(data, e.Message);
                throw;
            }
        }

        public LogicBase.Core.Data.DataDefinition[] GetAddedData(string path)
        {
            return (new System.Collections.Generic.List<DataDefinition>()).ToArray();
        }
    }
}
