/*
 * Closes a service desk incident taken from the process data. The incident input is either a
 * variable or a fixed value, chosen by its usage setting. RunValidation reports an unfilled input
 * with a severity that depends on that choice. Run reads the incident, hands it to
 * BaseServiceDeskIncident.CloseIncident and returns Done, the only path it lists. A failure is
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
    [ComponentCategory("ServiceDesk.Data.Incidents")]
    [ServiceContext("ServiceDesk")]
    [PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
    [Serializable()]
    public class CloseIncident : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {

        public const string DonePath = "Done";
        public const string NoResultPath = "NoResult";

        // Defaults to Variable, and that default also stays in effect when a stream saved without
        // the usage key is read.
        WebParamUsageType _usage_Input_incident = WebParamUsageType.Variable;
        [PropertyEditor(typeof(RadioButtonGroup))]
        [System.ComponentModel.Category("input params")]
        [System.ComponentModel.DisplayName("incident")]
        public WebParamUsageType Usage_Input_incident
        {
            get { return this._usage_Input_incident; }
            set { this._usage_Input_incident = value; IsValid(true); }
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



        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList list = new InvalidReasonsList();

            // An unfilled incident gives a BreakLevel.None reason when usage is Variable and a
            // BreakLevel.Default reason when usage is Value. Any other usage, such as Empty, adds
            // no reason.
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

            return list.GetInvalidReasons();
        }

        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_incident", _incident);

            stream.AddValue("_usage_Input_incident", _usage_Input_incident);
        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            _incident = (DataTypes.VariableOrValueDataType)stream.GetValue("_incident", typeof(DataTypes.VariableOrValueDataType));

            // The usage key is read only if it is present, so a stream without it leaves the
            // Variable default in place.
            if (stream.ContainsValue("_usage_Input_incident")) _usage_Input_incident = (WebParamUsageType)stream.GetValue("_usage_Input_incident", typeof(WebParamUsageType));
        }

        public override string[] GetConnectionPaths()
        {
            return new string[] { DonePath };
        }


        public override string Run(IData data)
        {
            try
            {
                // The cast requires the incident value to be a BaseServiceDeskIncident or a
                // subclass of it; any other type throws here and goes through the catch below.
                BaseServiceDeskIncident _incident = (BaseServiceDeskIncident)this.incident.GetValue(data);

                BaseServiceDeskIncident.CloseIncident(_incident);

                return DonePath;
            }
            catch (Exception e)
            {
                // Only the message is logged, and the bare throw rethrows the original exception
                // with its stack trace, so the caller still sees the failure.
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
