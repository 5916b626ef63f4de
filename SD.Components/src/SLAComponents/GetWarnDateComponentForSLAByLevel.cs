/*
 * Reads an SLA and a level name from the workflow's data, asks the SLA for that level's warn date,
 * stores the DateTime under a configurable output variable and leaves by the Done path. The
 * Usage_Input properties choose how each input is supplied and decide which validation reasons
 * appear. WriteToStream and ReadFromStream persist the inputs, the result name and the usage
 * settings under matching keys. GetAddedData tells the designer that the result variable exists
 * after Done.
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
using LogicBase.Framework;
using LogicBase.Core.Utilities.PropertySheets;
using SD.DataTypesCore.Data.Incident;
using LogicBase.Core.PropertySheets;

namespace SD.Components.SLAComponents
{
	[Serializable]
    [PropertyPageJoin("Params Usage", "input params", "output params")]
	[ComponentCategory("ServiceDesk.Data.SLA.Advanced")]
    public class GetWarnDateComponentForSLAByLevel : BaseSLAComponent, IMultiPathDataAdded
	{
		/// <summary>
		/// Done is the only path GetConnectionPaths offers and the only one DoRun returns.
		/// </summary>
		public const string DonePath = "Done";
		public const string NoResultPath = "NoResult";
		
		/// <summary>
		/// Choosing NotUsed hides the serviceLevelAgreement input in the editor through
		/// HideIfValueIs. RunValidation reports an empty value only when the usage is FromVariable
		/// or HardCoded.
		/// </summary>
		[DisplayName("serviceLevelAgreement")]
		[Category("input params")]
		[PropertyEditor(typeof(RadioButtonGroup))]
		public WebParamUsageType Usage_Input_serviceLevelAgreement { get { return _usage_Input_serviceLevelAgreement; } set { _usage_Input_serviceLevelAgreement = value; IsValid(true); } }
		[DisplayName("levelName")]
		[Category("input params")]
		[PropertyEditor(typeof(RadioButtonGroup))]
		public WebParamUsageType Usage_Input_levelName { get { return _usage_Input_levelName; } set { _usage_Input_levelName = value; IsValid(true); } }

		/// <summary>
		/// Both usage settings start as FromVariable, and ReadFromStream keeps that value when the
		/// stream has no key for them.
		/// </summary>
		private WebParamUsageType _usage_Input_serviceLevelAgreement = WebParamUsageType.FromVariable;
		private WebParamUsageType _usage_Input_levelName = WebParamUsageType.FromVariable;

		/// <summary>
		/// Each holder resolves either to a variable from the data or to a fixed value. The SLA and
		/// string types given here match the casts in Run and DoRun.
		/// </summary>
		private VariableOrValueDataType _serviceLevelAgreement = new VariableOrValueDataType(typeof(SLA));
		private VariableOrValueDataType _levelName = new VariableOrValueDataType(typeof(string));

		[Category("input")]
		[VariableType(typeof(SLA))]
		[HideIfValueIs("Usage_Input_serviceLevelAgreement", WebParamUsageType.NotUsed)]
		public VariableOrValueDataType serviceLevelAgreement { get { return _serviceLevelAgreement; } set { _serviceLevelAgreement = value; IsValid(true); } }

		[Category("input")]
		[VariableType(typeof(string))]
		[HideIfValueIs("Usage_Input_levelName", WebParamUsageType.NotUsed)]
		public VariableOrValueDataType levelName { get { return _levelName; } set { _levelName = value; IsValid(true); } }
        
		/// <summary>
		/// This is the variable DoRun writes the warn date to, and GetAddedData declares the same
		/// name, so both read this one field.
		/// </summary>
		private string _resultName = "GetWarnDateComponent1_Result";
		[Category("output")]
		[VariableType(typeof(DateTime), false, true)]
		[Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
		[StringNotEmptyRule("'ResultVariableName' must be supplied")]
		public string ResultVariableName { get { return _resultName; } set { _resultName = value; IsValid(true); } }

		#region Validation

		/// <summary>
		/// Base class reasons are collected first, then one reason for each empty input.
		/// FromVariable yields BreakAtInputStorage, HardCoded yields BreakAtStart, and any other
		/// usage adds nothing. For example, a HardCoded levelName left blank adds "levelName must
		/// be filled in".
		/// </summary>
		protected override InvalidReason[] RunValidation()
		{
            InvalidReasonsList validationReasons = new InvalidReasonsList();
			validationReasons.AddRange(base.RunValidation());

			if (!_serviceLevelAgreement.IsFilledIn())
			{
				if (Usage_Input_serviceLevelAgreement == WebParamUsageType.FromVariable)
					validationReasons.Add(new InvalidReason(this, "serviceLevelAgreement is empty", BreakLevel.BreakAtInputStorage, "serviceLevelAgreement"));
				else if (Usage_Input_serviceLevelAgreement == WebParamUsageType.HardCoded)
					validationReasons.Add(new InvalidReason(this, "serviceLevelAgreement must be filled in", BreakLevel.BreakAtStart, "serviceLevelAgreement"));
			}
			if (!_levelName.IsFilledIn())
			{
				if (Usage_Input_levelName == WebParamUsageType.FromVariable)
					validationReasons.Add(new InvalidReason(this, "levelName is empty", BreakLevel.BreakAtInputStorage, "levelName"));
				else if (Usage_Input_levelName == WebParamUsageType.HardCoded)
					validationReasons.Add(new InvalidReason(this, "levelName must be filled in", BreakLevel.BreakAtStart, "levelName"));
			}
			return validationReasons.GetInvalidReasons();
		}
		#endregion

		#region IStorable Members
		/// <summary>
		/// Base state is written first, then five keys. ReadFromStream reads the same keys by name,
		/// so a key renamed here must be renamed there too.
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
			_resultName = stream.GetString("_resultName");
			// Usage keys are optional on read: when one is absent, its field keeps the
			// FromVariable initializer.
			if (stream.ContainsValue("_usage_Input_serviceLevelAgreement"))
				_usage_Input_serviceLevelAgreement = (WebParamUsageType)stream.GetValue("_usage_Input_serviceLevelAgreement", typeof(WebParamUsageType));
			if (stream.ContainsValue("_usage_Input_levelName"))
				_usage_Input_levelName = (WebParamUsageType)stream.GetValue("_usage_Input_levelName", typeof(WebParamUsageType));
		}

		#endregion

        public override string[] GetConnectionPaths()
        {
            return new[] { DonePath };
        }

        /// <summary>
        /// A DateTime definition is returned only for the Done path and a non-empty name. With the
        /// default name, GetAddedData("Done") yields one entry and GetAddedData("NoResult") yields
        /// none.
        /// </summary>
        public DataDefinition[] GetAddedData(string path)
        {
            var result = new List<DataDefinition>();
            if (ResultVariableName != null && ResultVariableName != "" && path == DonePath)
                result.Add(new DataDefinition(ResultVariableName, typeof(DateTime), false));
            return result.ToArray();
        }

        /// <summary>
        /// When the SLA input is filled in, it is resolved from the data and handed straight to
        /// DoRun; otherwise the call goes to the base class Run.
        /// </summary>
        public override string Run(IData data)
        {
            return _serviceLevelAgreement.IsFilledIn() ? DoRun((SLA)_serviceLevelAgreement.GetValue(data), data) : base.Run(data);
        }

        public override string DoRun(SLA slaToEdit, IData data)
        {
            try
            {
                // The resolved string picks which level's warn date the SLA returns.
                string levelNameStr = (string)levelName.GetValue(data);
                string resultvarName = ResultVariableName;

                data[resultvarName] = 
                    slaToEdit.GetWarnDateForLevel(levelNameStr);

                return DonePath;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. The bare throw rethrows the original
                // exception with its stack trace, so no path is returned.
                LogDebug(data, ex.Message);
                throw;
            }
        }
    }
}
