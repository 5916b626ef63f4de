/*
 * Sets a warn and a late business time span on one named level of an SLA, then leaves by Done. The
 * SLA arrives as the DoRun argument, and this class holds no SLA input field of its own. It keeps
 * only the level name and the two spans as inputs, plus a usage setting for each of four
 * parameters. Validation adds checks for its three inputs to the base reasons, and persistence
 * stores those inputs with all four usage settings. GetAddedData declares nothing because the SLA
 * object is changed instead of a data variable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Services;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Framework;
using SD.DataTypesCore.Data.Incident;
using LogicBase.Core.PropertySheets;

namespace SD.Components.SLAComponents
{
	[Serializable]
	[PropertyPageJoin("Params Usage", "input params", "output params")]
	[ComponentCategory("ServiceDesk.Data.SLA.Advanced")]
	public class SetTimeSpanForSLAByLevel : BaseSLAComponent, IMultiPathDataAdded
	{
		/// <summary>
		/// Done is the only path offered and returned.
		/// </summary>
		public const string DonePath = "Done";
		public const string NoResultPath = "NoResult";
		
		/// <summary>
		/// Only the usage setting for serviceLevelAgreement is declared here. No matching input
		/// field appears in this class, but the setting is still written and read with the others.
		/// </summary>
		[DisplayName("serviceLevelAgreement")]
		[Category("input params")]
		[PropertyEditor(typeof(RadioButtonGroup))]
		public WebParamUsageType Usage_Input_serviceLevelAgreement { get { return _usage_Input_serviceLevelAgreement; } set { _usage_Input_serviceLevelAgreement = value; IsValid(true); } }
		[DisplayName("levelName")]
		[Category("input params")]
		[PropertyEditor(typeof(RadioButtonGroup))]
		public WebParamUsageType Usage_Input_levelName { get { return _usage_Input_levelName; } set { _usage_Input_levelName = value; IsValid(true); } }
		[DisplayName("warnTimeSpan")]
		[Category("input params")]
		[PropertyEditor(typeof(RadioButtonGroup))]
		public WebParamUsageType Usage_Input_warnTimeSpan { get { return _usage_Input_warnTimeSpan; } set { _usage_Input_warnTimeSpan = value; IsValid(true); } }
		[DisplayName("lateTimeSpan")]
		[Category("input params")]
		[PropertyEditor(typeof(RadioButtonGroup))]
		public WebParamUsageType Usage_Input_lateTimeSpan { get { return _usage_Input_lateTimeSpan; } set { _usage_Input_lateTimeSpan = value; IsValid(true); } }

		/// <summary>
		/// All four usage settings default to FromVariable, which ReadFromStream keeps when a key
		/// is missing.
		/// </summary>
		private WebParamUsageType _usage_Input_serviceLevelAgreement = WebParamUsageType.FromVariable;
		private WebParamUsageType _usage_Input_levelName = WebParamUsageType.FromVariable;
		private WebParamUsageType _usage_Input_warnTimeSpan = WebParamUsageType.FromVariable;
		private WebParamUsageType _usage_Input_lateTimeSpan = WebParamUsageType.FromVariable;

		/// <summary>
		/// These are the level name and two BusinessTimeSpan holders. Their constructor types match
		/// the casts in DoRun.
		/// </summary>
		private VariableOrValueDataType _levelName = new VariableOrValueDataType(typeof(string));
		private VariableOrValueDataType _warnTimeSpan = new VariableOrValueDataType(typeof(BusinessTimeSpan));
		private VariableOrValueDataType _lateTimeSpan = new VariableOrValueDataType(typeof(BusinessTimeSpan));

		[Category("input")]
		[VariableType(typeof(string))]
		[HideIfValueIs("Usage_Input_levelName", WebParamUsageType.NotUsed)]
		public VariableOrValueDataType levelName { get { return _levelName; } set { _levelName = value; IsValid(true); } }

		[Category("input")]
		[VariableType(typeof(BusinessTimeSpan))]
		[HideIfValueIs("Usage_Input_warnTimeSpan", WebParamUsageType.NotUsed)]
		public VariableOrValueDataType warnTimeSpan { get { return _warnTimeSpan; } set { _warnTimeSpan = value; IsValid(true); } }

		[Category("input")]
		[VariableType(typeof(BusinessTimeSpan))]
		[HideIfValueIs("Usage_Input_lateTimeSpan", WebParamUsageType.NotUsed)]
		public VariableOrValueDataType lateTimeSpan { get { return _lateTimeSpan; } set { _lateTimeSpan = value; IsValid(true); } }

		#region Validation

		/// <summary>
		/// Base reasons come first, then the same empty-input rule for levelName, warnTimeSpan and
		/// lateTimeSpan. FromVariable gives BreakAtInputStorage, HardCoded gives BreakAtStart, and
		/// any other usage adds nothing. For example, an empty HardCoded warnTimeSpan beside a
		/// filled lateTimeSpan adds only "warnTimeSpan must be filled in".
		/// </summary>
		protected override InvalidReason[] RunValidation()
		{
            InvalidReasonsList validationReasons = new InvalidReasonsList();
			validationReasons.AddRange(base.RunValidation());

			if (!_levelName.IsFilledIn())
			{
				if (Usage_Input_levelName == WebParamUsageType.FromVariable)
					validationReasons.Add(new InvalidReason(this, "levelName is empty", BreakLevel.BreakAtInputStorage, "levelName"));
				else if (Usage_Input_levelName == WebParamUsageType.HardCoded)
					validationReasons.Add(new InvalidReason(this, "levelName must be filled in", BreakLevel.BreakAtStart, "levelName"));
			}
			if (!_warnTimeSpan.IsFilledIn())
			{
				if (Usage_Input_warnTimeSpan == WebParamUsageType.FromVariable)
					validationReasons.Add(new InvalidReason(this, "warnTimeSpan is empty", BreakLevel.BreakAtInputStorage, "warnTimeSpan"));
				else if (Usage_Input_warnTimeSpan == WebParamUsageType.HardCoded)
					validationReasons.Add(new InvalidReason(this, "warnTimeSpan must be filled in", BreakLevel.BreakAtStart, "warnTimeSpan"));
			}
			if (!_lateTimeSpan.IsFilledIn())
			{
				if (Usage_Input_lateTimeSpan == WebParamUsageType.FromVariable)
					validationReasons.Add(new InvalidReason(this, "lateTimeSpan is empty", BreakLevel.BreakAtInputStorage, "lateTimeSpan"));
				else if (Usage_Input_lateTimeSpan == WebParamUsageType.HardCoded)
					validationReasons.Add(new InvalidReason(this, "lateTimeSpan must be filled in", BreakLevel.BreakAtStart, "lateTimeSpan"));
			}

			return validationReasons.GetInvalidReasons();
		}
		#endregion

		#region IStorable Members
		/// <summary>
		/// No result name is stored because the component writes no output variable. The seven keys
		/// written here must match the names ReadFromStream asks for.
		/// </summary>
		public override void WriteToStream(ObjectWriteStream stream)
		{
			base.WriteToStream(stream);
			stream.AddValue("_levelName", _levelName);
			stream.AddValue("_warnTimeSpan", _warnTimeSpan);
			stream.AddValue("_lateTimeSpan", _lateTimeSpan);
			stream.AddValue("_usage_Input_serviceLevelAgreement", _usage_Input_serviceLevelAgreement);
			stream.AddValue("_usage_Input_levelName", _usage_Input_levelName);
			stream.AddValue("_usage_Input_warnTimeSpan", _usage_Input_warnTimeSpan);
			stream.AddValue("_usage_Input_lateTimeSpan", _usage_Input_lateTimeSpan);
		}

		public override void ReadFromStream(ObjectReadStream stream)
		{
			base.ReadFromStream(stream);
			_levelName = (VariableOrValueDataType)stream.GetValue("_levelName", typeof(VariableOrValueDataType));
			_warnTimeSpan = (VariableOrValueDataType)stream.GetValue("_warnTimeSpan", typeof(VariableOrValueDataType));
			_lateTimeSpan = (VariableOrValueDataType)stream.GetValue("_lateTimeSpan", typeof(VariableOrValueDataType));
			// Each usage key is optional: when it is absent, that field keeps FromVariable.
			if (stream.ContainsValue("_usage_Input_serviceLevelAgreement"))
				_usage_Input_serviceLevelAgreement = (WebParamUsageType)stream.GetValue("_usage_Input_serviceLevelAgreement", typeof(WebParamUsageType));
			if (stream.ContainsValue("_usage_Input_levelName"))
				_usage_Input_levelName = (WebParamUsageType)stream.GetValue("_usage_Input_levelName", typeof(WebParamUsageType));
			if (stream.ContainsValue("_usage_Input_warnTimeSpan"))
				_usage_Input_warnTimeSpan = (WebParamUsageType)stream.GetValue("_usage_Input_warnTimeSpan", typeof(WebParamUsageType));
			if (stream.ContainsValue("_usage_Input_lateTimeSpan"))
				_usage_Input_lateTimeSpan = (WebParamUsageType)stream.GetValue("_usage_Input_lateTimeSpan", typeof(WebParamUsageType));
		}

		#endregion

        public override string[] GetConnectionPaths()
        {
            return new[] { DonePath };
        }

        /// <summary>
        /// Returns an empty array for every path, since DoRun changes the SLA it receives rather
        /// than adding a variable to the data.
        /// </summary>
        public DataDefinition[] GetAddedData(string path)
        {
            var result = new List<DataDefinition>();
            return result.ToArray();
        }

        /// <summary>
        /// All three inputs are resolved and cast before the SLA is touched, so a failed cast stops
        /// the run before SetTimeSpansForLevel is called.
        /// </summary>
        public override string DoRun(SLA slaToEdit, IData data)
        {
            try
            {
                string levelNameStr = (string)levelName.GetValue(data);
                // timeSpan1 holds the warn span and timeSpan2 the late span, and
                // SetTimeSpansForLevel takes them in that order after the level name.
                BusinessTimeSpan timeSpan1 = (BusinessTimeSpan)warnTimeSpan.GetValue(data);
                BusinessTimeSpan timeSpan2 = (BusinessTimeSpan)lateTimeSpan.GetValue(data);

                slaToEdit.SetTimeSpansForLevel(levelNameStr, timeSpan1, timeSpan2);

                return DonePath;
            }
            catch (Exception ex)
            {
                // The message is logged, then the original exception is rethrown with its stack
                // trace, so no path is returned.
                LogDebug(data, ex.Message);
                throw;
            }
        }
	}
}
