/*
 * Makes a named level the current level of a level-based SLA, and can satisfy the level that was
 * current before. Both inputs are resolved at run time from literals or process variables. The
 * ThrowExceptionWhenLevelIsBad flag links the outgoing paths to the error handling. When the flag
 * is true, failures are rethrown and only Done is offered. When it is false, DoRun returns Error
 * on failure, and GetConnectionPaths adds that path so it can be wired.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Framework;
using LogicBase.Core.PropertySheets;
using SD.DataTypesCore.Data.Incident;

namespace SD.Components.SLAComponents
{
    [Serializable]
    [PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
    [ComponentCategory("ServiceDesk.Data.SLA")]
    public class SetCurrentSLAToLevel : BaseSLAComponent
    {
        public const string DonePath = "Done";
        public const string ErrorPath = "Error";

        // Name of the level to make current; a not-empty rule on the property makes it required.
        private VariableOrValueDataType newSLAName = new VariableOrValueDataType(typeof(string));
        
        // A bool-typed input, resolved in DoRun and passed as the second argument of
        // SetLevelAsCurrent.
        private VariableOrValueDataType satisfyPreviousLevel = new VariableOrValueDataType(typeof(bool), false);

        // True by default, so a new component rethrows failures and shows only the Done path.
        private bool throwExceptionOnBadLevel = true;  

        [Category("input")]
        [VariableType(typeof(string))]
        [VariableOrValueNotEmptyRule()]
        public VariableOrValueDataType NewSLAName
        {
            set
            {
                newSLAName = value;
                // Calls IsValid(true) after each change so the not-empty rule is checked against
                // the new value.
                IsValid(true);
            }
            get
            {
                return newSLAName;
            }
        }

        [VariableOrValueNotEmptyRule()]       
        [VariableType(typeof(bool))]     
        [Category("input")]
        public VariableOrValueDataType SatisfyPreviousLevel
        {
            set
            {
                satisfyPreviousLevel = value;
            }
            get
            {
                return satisfyPreviousLevel;
            }
        }
        // Changing this flag changes the list GetConnectionPaths returns as well as the error
        // handling in DoRun.
        public bool ThrowExceptionWhenLevelIsBad
        {
            set
            {
                throwExceptionOnBadLevel = value;
            }
            get
            {
                return throwExceptionOnBadLevel;
            }
        }
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            // The level name is written first; ReadFromStream treats the two keys after it as
            // optional.
            stream.AddValue("_newSLAName", newSLAName);
            stream.AddValue("_throwException", throwExceptionOnBadLevel);
            stream.AddValue("_satisfyPreviousLevel", satisfyPreviousLevel);           
        }
        
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            // Read unconditionally, unlike the two keys below.
            newSLAName = stream.GetValue<VariableOrValueDataType>("_newSLAName");

            // A stream without these keys leaves throwExceptionOnBadLevel at true and
            // satisfyPreviousLevel at its initial bool input.
            if (stream.ContainsValue("_throwException"))
            {
                throwExceptionOnBadLevel = stream.GetBoolean("_throwException");
            }
            if (stream.ContainsValue("_satisfyPreviousLevel"))
            {
                satisfyPreviousLevel = stream.GetValue<VariableOrValueDataType>("_satisfyPreviousLevel");
            }
        }

        #region IMultiPathComponent Members

        public override string[] GetConnectionPaths()
        {
            List<string> paths = new List<string>();
            paths.Add(DonePath);
            // Only shown when exceptions are off; DoRun then returns ErrorPath instead of
            // rethrowing.
            if (!throwExceptionOnBadLevel)
            {
                paths.Add(ErrorPath);
            }
            return paths.ToArray();
        }

       
        public override string DoRun(SD.DataTypesCore.Data.Incident.SLA slaToEdit,IData data)
        {
            try
            {
                string newSLAName = this.newSLAName.GetValue<string>(data);
                // Unboxing throws if the resolved value is null or not a bool; the catch below
                // handles that like any other failure.
                bool satisfy = (bool)this.satisfyPreviousLevel.GetValue(data);

                ((AbstractSLADataWithSLALevels)slaToEdit).SetLevelAsCurrent(newSLAName,satisfy);
             
                return DonePath;
            }
            catch (Exception ex)
            {
                LogDebug(data, ex.Message);
                // This covers any exception, not only a bad level name. For example, an SLA that
                // fails the level-based cast also returns Error when the flag is false.
                if (!throwExceptionOnBadLevel)
                    return ErrorPath;
                throw;
            }
        }

       
        #endregion
    }
}
