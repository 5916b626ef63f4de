/*
 * Marks the current level of a level-based SLA as satisfied and continues on the single Done path.
 * When no current level is found, the component only logs an error and still returns Done. Any
 * exception is logged to debug output and rethrown. Persistence adds nothing beyond the base's SLA
 * variable name.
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
    public class SatisfyCurrentSLA : BaseSLAComponent
    {
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
        }

        #region IMultiPathComponent Members

        public override string[] GetConnectionPaths()
        {
            // Done is the only path, so failures cannot be routed; they surface as exceptions
            // instead.
            return new string[] { DonePath };
        }

        public override string DoRun(SD.DataTypesCore.Data.Incident.SLA slaToEdit, IData data)
        {
            try
            {
                // This cast throws InvalidCastException when the SLA is not level-based; the catch
                // below logs the message and rethrows it.
                SLAData sla = AbstractSLADataWithSLALevels.GetCurrentSLA((AbstractSLADataWithSLALevels) slaToEdit);
                if (sla != null)
                {
                    sla.Satisfy(); 
                }        
                else
                {
                    this.log.LogError(this, "Could not find a 'Current' SLA, so SATISFY not set on any SLA.");
                }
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
