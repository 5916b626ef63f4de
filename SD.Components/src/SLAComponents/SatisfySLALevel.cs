/*
 * Satisfies one named level of an SLA. The level name is given as a literal or a process variable
 * and resolved at run time. A not-empty rule makes the name required. The name is saved under the
 * key _newSLAName. The component always leaves on the Done path, and any failure is rethrown after
 * it is logged.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Framework;
using LogicBase.Core.PropertySheets;
using SD.DataTypesCore.Data.Incident;

namespace SD.Components.SLAComponents
{
    [Serializable]
    [PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
    [ComponentCategory("ServiceDesk.Data.SLA")]
    public class SatisfySLALevel : BaseSLAComponent
    {
        public const string DonePath = "Done";

        // Starts as an empty string-typed input, so a new component has a value to validate and
        // show in the editor.
        private VariableOrValueDataType levelName = new VariableOrValueDataType(typeof(string));


        [Category("input")]
        [VariableOrValueNotEmptyRule()]
        [VariableType(typeof(string))]
        public VariableOrValueDataType LevelName
        {
            set
            {
                levelName = value;
                // Calls IsValid(true) after each change so validation runs against the new name.
                IsValid(true);
            }
            get
            {
                return levelName;
            }
        }

        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            // Uses the same key, _newSLAName, that SetCurrentSLAToLevel uses for its level name.
            stream.AddValue("_newSLAName", levelName);
        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            // Read without a ContainsValue check, unlike the optional keys in the base class.
            levelName = stream.GetValue<VariableOrValueDataType>("_newSLAName");         
        }

        #region IMultiPathComponent Members

        public override string[] GetConnectionPaths()
        {
            return new string[] { DonePath };
        }

        public override string DoRun(SD.DataTypesCore.Data.Incident.SLA slaToEdit, IData data)
        {
            try
            {
                // Resolves a variable reference against the process data, or returns the literal,
                // typed as string.
                string newSLAName = this.levelName.GetValue<string>(data);

                slaToEdit.SatisfyLevel(newSLAName);

                return DonePath;
            }
            catch (Exception ex)
            {
                LogDebug(data, ex.Message);
                throw;
            }
        }

        #endregion
    }
}
