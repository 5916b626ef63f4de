/*
 * Satisfies the SLA as a whole by casting it to the abstract SLA data type and calling Satisfy,
 * then continues on the Done path. Any failure, a failed cast included, is logged to debug output
 * and rethrown, so no path is returned.
 */
using System;
using System.Xml.Serialization;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Framework;
using LogicBase.Core.PropertySheets;
using SD.DataTypesCore.Data.Incident;

namespace SD.Components.SLAComponents
{
    [Serializable]
    [PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
    [ComponentCategory("ServiceDesk.Data.SLA")]
    public class SatisfyOverallSLA : BaseSLAComponent
    {
        public const string DonePath = "Done";

        #region IMultiPathComponent Members

        public override string[] GetConnectionPaths()
        {
            return new string[] { DonePath };
        }

        public override string DoRun(SD.DataTypesCore.Data.Incident.SLA slaToEdit, IData data)
        {
            try
            {
                ((AbstractSLAData)slaToEdit).Satisfy();
                return DonePath;
            }
            catch (Exception ex)
            {
                // Logs only the message text before rethrowing with the original stack.
                LogDebug(data, ex.Message);
                throw;
            }
        }
        #endregion
              
    }
}
