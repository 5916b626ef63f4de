/*
 * Sets the warning and late business time spans for a named level of an SLA, then continues on its
 * single "Done" path. DoRun receives the SLA to edit and the process data. It resolves the level
 * name, external ID and the two time spans, and passes them to SetTimeSpansForLevel on that SLA.
 * RunValidation adds Run-level reasons, each naming its property, when the level name or either
 * time span is not filled in; the external ID is not checked. WriteToStream and ReadFromStream
 * persist the inputs, storing the external ID under "_levelId" and reading it back only when the
 * stream holds it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.ComponentModel.Design;

using LB = LogicBase.Core;
using LI = LogicBase.Framework;

using SDC = SD.DataTypesCore;
using LDT = LogicBase.Core.Data.DataTypes;
using LBD = LogicBase.Core.Data.TypeEditors;

namespace SD.Components.SLAComponents

{
    [Serializable]
    [LB.PropertySheets.PropertyPageJoin("Params Usage", "input params", "output params")]
    [LB.ComponentCategoryAttribute("ServiceDesk.Data.SLA")]
    public class SetProcessSLATimeSpanByLevel : BaseSLAComponent, LB.IMultiPathDataAdded, LB.IMultiPathComponent {
        
        /// <summary>
        /// This constant is public, so other code can compare a returned path against it.
        /// GetConnectionPaths offers only this path.
        /// </summary>
        public const string DonePath = "Done";
        private LDT.VariableOrValueDataType _levelName = new LDT.VariableOrValueDataType(typeof(string));
        private LDT.VariableOrValueDataType _levelExtId = new LDT.VariableOrValueDataType(typeof(string));
        /// <summary>
        /// Both time spans are typed as BusinessTimeSpan. DoRun casts their resolved values, so a
        /// variable of another type throws InvalidCastException.
        /// </summary>
        private LDT.VariableOrValueDataType _warnTimeSpan = new LDT.VariableOrValueDataType(typeof(LDT.BusinessTimeSpan));
        private LDT.VariableOrValueDataType _lateTimeSpan = new LDT.VariableOrValueDataType(typeof(LDT.BusinessTimeSpan));

        [Category("input")]
        [LB.VariableType(typeof(string))]
        public  LDT.VariableOrValueDataType LevelName {
            get {
                return _levelName;
            }
            set {
                _levelName = value;
                IsValid(true);
            }
        }

        [Category("input")]
        [LB.VariableType(typeof(string))]
        public LDT.VariableOrValueDataType LevelExternalID
        {
            get
            {
                return _levelExtId;
            }
            set
            {
                _levelExtId = value;
                IsValid(true);
            }
        }

        [LB.VariableType(typeof(LDT.BusinessTimeSpan))]
        [Category("input")]
        public LDT.VariableOrValueDataType WarnTimeSpan {
            get {
                return _warnTimeSpan;
            }
            set {
                _warnTimeSpan = value;
                IsValid(true);
            }
        }

        [Category("input")]
        [LB.VariableType(typeof(LDT.BusinessTimeSpan))]
        public LDT.VariableOrValueDataType LateTimeSpan {
            get {
                return _lateTimeSpan;
            }
            set {
                _lateTimeSpan = value;
                IsValid(true);
            }
        }

        protected override LI.InvalidReason[] RunValidation()
        {
            var toReturn = new LI.InvalidReasonsList();
            // Base reasons come first, and the checks below are added to the same list.
            toReturn.AddRange(base.RunValidation());

            if (!LevelName .IsFilledIn())
                toReturn.Add(new LI.InvalidReason(this, "levelName must be filled in", LogicBase.Framework.BreakLevel.Run, "LevelName"));

            if (!WarnTimeSpan .IsFilledIn())
                toReturn.Add(new LI.InvalidReason(this, "warnTimeSpan must be filled in", LogicBase.Framework.BreakLevel.Run, "WarnTimeSpan"));

            if (!LateTimeSpan .IsFilledIn())
                toReturn.Add(new LI.InvalidReason(this, "lateTimeSpan must be filled in", LogicBase.Framework.BreakLevel.Run, "LateTimeSpan"));

            return toReturn.GetInvalidReasons();
        }

        public override void WriteToStream(LI.ObjectWriteStream stream) {
            base.WriteToStream(stream);
            stream.AddValue("_levelName", _levelName);
            // The external ID is written under "_levelId", not under its field name;
            // ReadFromStream uses the same key.
            stream.AddValue("_levelId", _levelExtId);
            stream.AddValue("_warnTimeSpan", _warnTimeSpan);
            stream.AddValue("_lateTimeSpan", _lateTimeSpan);
        }
 
        public override void ReadFromStream(LI.ObjectReadStream stream) {
            base.ReadFromStream(stream);
           _levelName = (LDT.VariableOrValueDataType)stream.GetValue("_levelName", typeof(LDT.VariableOrValueDataType));
            _warnTimeSpan = (LDT.VariableOrValueDataType)stream.GetValue("_warnTimeSpan", typeof(LDT.VariableOrValueDataType));
            _lateTimeSpan = (LDT.VariableOrValueDataType)stream.GetValue("_lateTimeSpan", typeof(LDT.VariableOrValueDataType));
            // A stream without this key leaves _levelExtId at its default string-typed value
            // instead of throwing.
            if (stream.ContainsValue("_levelId"))
            {
                _levelExtId = (LDT.VariableOrValueDataType)stream.GetValue("_levelId", typeof(LDT.VariableOrValueDataType));
            }
        }

        public override string[] GetConnectionPaths() {
            return new string[] {DonePath};
        }

        public LB.Data.DataDefinition[] GetAddedData(string path) {
            // The list is never filled, so no path adds variables.
            List<LB.Data.DataDefinition> variablesToAdd = new List<LB.Data.DataDefinition>();
            
            return variablesToAdd.ToArray();
        }

        public override string DoRun(SDC.Data.Incident.SLA slaToEdit, LB.Data.IData data) {
            try
            {
                string levelName = (string)_levelName.GetValue(data);
                string externalID = (string)_levelExtId.GetValue(data);
                
                LDT.BusinessTimeSpan warnTimeSpan = (LDT.BusinessTimeSpan)_warnTimeSpan.GetValue(data);
                LDT.BusinessTimeSpan lateTimeSpan = (LDT.BusinessTimeSpan)_lateTimeSpan.GetValue(data);

                // The external ID goes last even though it is resolved second; the order follows
                // SetTimeSpansForLevel's parameters.
                slaToEdit.SetTimeSpansForLevel(levelName, warnTimeSpan, lateTimeSpan, externalID);
                
                return DonePath;
            }
            catch (Exception ex)
            {
                // Only the message is logged, at debug level. The bare throw rethrows the same
                // exception with its stack trace, so callers still see the original failure.
                LogDebug(data, ex.Message);
                throw;
            }

        }

    }
}
