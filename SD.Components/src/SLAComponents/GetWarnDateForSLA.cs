/*
 * Resolves an SLA from the workflow's data, reads its warn date and stores it under a configurable
 * output variable before leaving by Done. There is no level input, and all the work happens in Run
 * on an AbstractMultiPathProcessComponent. The usage setting drives validation. WriteToStream and
 * ReadFromStream keep the SLA input, result name and usage under matching keys, and GetAddedData
 * declares the result as a DateTime on Done.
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
    public class GetWarnDateForSLA : AbstractMultiPathProcessComponent, IStorable, IMultiPathDataAdded
    {
        /// <summary>
        /// Done is the single path listed by GetConnectionPaths and returned by Run.
        /// </summary>
        public const string DonePath = "Done";
        public const string NoResultPath = "NoResult";
		
		[DisplayName("serviceLevelAgreement")]
		[Category("input params")]
		[PropertyEditor(typeof(RadioButtonGroup))]
		public WebParamUsageType Usage_Input_serviceLevelAgreement { get { return _usage_Input_serviceLevelAgreement; } set { _usage_Input_serviceLevelAgreement = value; IsValid(true); } }

		/// <summary>
		/// The setting starts as FromVariable and stays so when a stream lacks its key.
		/// </summary>
		private WebParamUsageType _usage_Input_serviceLevelAgreement = WebParamUsageType.FromVariable;

		private VariableOrValueDataType _serviceLevelAgreement = new VariableOrValueDataType(typeof(SLA));

		[Category("input")]
		[VariableType(typeof(SLA))]
		[HideIfValueIs("Usage_Input_serviceLevelAgreement", WebParamUsageType.NotUsed)]
		public VariableOrValueDataType serviceLevelAgreement { get { return _serviceLevelAgreement; } set { _serviceLevelAgreement = value; IsValid(true); } }
        
		/// <summary>
		/// This is the output variable name used both by Run when storing the date and by
		/// GetAddedData when declaring it.
		/// </summary>
		private string _resultName = "GetWarnDateComponent_Result";
		[Category("output")]
		[VariableType(typeof(DateTime), false, true)]
		[Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
		[StringNotEmptyRule("'ResultVariableName' must be supplied")]
		public string ResultVariableName { get { return _resultName; } set { _resultName = value; IsValid(true); } }

		#region Validation

		/// <summary>
		/// No base reasons are gathered here. Only an empty SLA input is reported:
		/// BreakAtInputStorage for FromVariable, BreakAtStart for HardCoded, nothing for other
		/// usages.
		/// </summary>
		protected override InvalidReason[] RunValidation()
		{
            InvalidReasonsList validationReasons = new InvalidReasonsList();

			if (!_serviceLevelAgreement.IsFilledIn())
			{
				if (Usage_Input_serviceLevelAgreement == WebParamUsageType.FromVariable)
					validationReasons.Add(new InvalidReason(this, "serviceLevelAgreement is empty", BreakLevel.BreakAtInputStorage, "serviceLevelAgreement"));
				else if (Usage_Input_serviceLevelAgreement == WebParamUsageType.HardCoded)
					validationReasons.Add(new InvalidReason(this, "serviceLevelAgreement must be filled in", BreakLevel.BreakAtStart, "serviceLevelAgreement"));
			}
			return validationReasons.GetInvalidReasons();
		}
		#endregion

		#region IStorable Members
		/// <summary>
		/// Base state goes first, then three keys that ReadFromStream looks up by the same names.
		/// </summary>
		public override void WriteToStream(ObjectWriteStream stream)
		{
			base.WriteToStream(stream);
			stream.AddValue("_serviceLevelAgreement", _serviceLevelAgreement);
			stream.AddValue("_resultName", _resultName);
			stream.AddValue("_usage_Input_serviceLevelAgreement", _usage_Input_serviceLevelAgreement);
		}

		public override void ReadFromStream(ObjectReadStream stream)
		{
			base.ReadFromStream(stream);
			_serviceLevelAgreement = (VariableOrValueDataType)stream.GetValue("_serviceLevelAgreement", typeof(VariableOrValueDataType));
			_resultName = stream.GetString("_resultName");
			// If the usage key is missing, the FromVariable default remains.
			if (stream.ContainsValue("_usage_Input_serviceLevelAgreement"))
				_usage_Input_serviceLevelAgreement = (WebParamUsageType)stream.GetValue("_usage_Input_serviceLevelAgreement", typeof(WebParamUsageType));
		}

		#endregion

        public override string[] GetConnectionPaths()
        {
            return new[] { DonePath };
        }

        /// <summary>
        /// The SLA is resolved here whatever the usage setting is. A value that is not an SLA fails
        /// the cast, and any exception is logged by message and rethrown.
        /// </summary>
        public override string Run(IData data)
        {
            try
            {
                var slaToEdit = (SLA)serviceLevelAgreement.GetValue(data);
                string resultvarName = ResultVariableName;

                // Any value already held under ResultVariableName is replaced by the SLA's warn
                // date. GetAddedData must declare this same name as DateTime.
                data[resultvarName] = 
                    slaToEdit.GetWarnDate();
                
                return DonePath;
            }
            catch (Exception ex)
            {
                LogDebug(data, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Yields one DateTime definition only for Done with a non-empty name. For example, an
        /// empty ResultVariableName or a path other than "Done" gives an empty array.
        /// </summary>
        public DataDefinition[] GetAddedData(string path)
        {
            var result = new List<DataDefinition>();
            if (ResultVariableName != null && ResultVariableName != "" && path == DonePath)
                result.Add(new DataDefinition(ResultVariableName, typeof(DateTime), false));
            return result.ToArray();
        }
    }
}
