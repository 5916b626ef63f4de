/*
 * Shares the run, validation and persistence logic for components that edit an SLA held in a
 * process variable. The SLA property stores the name of that variable, not the SLA object. Run
 * looks the object up in the process data and hands it to the subclass's DoRun. It then stores the
 * object back under the same name and returns whatever path DoRun chose. Validation fails when no
 * variable name is set, and the name is saved under the key _slaName.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Xml.Serialization;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Framework;
using LogicBase.Core.PropertySheets;
using SD.DataTypesCore.Data.Incident;

namespace SD.Components.SLAComponents
{
    [LogicBase.Core.Licensing.New.Attributes.ServiceContext("ServiceDesk")]
    public abstract class BaseSLAComponent : AbstractMultiPathProcessComponent
    {
        /// <summary>
        /// Path name that subclasses return from DoRun on success and list in GetConnectionPaths.
        /// </summary>
        public const string DonePath = "Done";

        /// <summary>
        /// Each concrete component implements this to change the SLA in place and return the name
        /// of the outgoing path.
        /// </summary>
        public abstract string DoRun(SD.DataTypesCore.Data.Incident.SLA slaToEdit, IData data);  
        private string _sla;
        [Category("input")]
        [Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(UITypeEditor))]
        [VariableType(typeof(SD.DataTypesCore.Data.Incident.SLA), false, false)]
        public string SLA
        {
            get
            {
                return _sla;
            }
            set
            {
                _sla = value;
            }
        }
           


        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_slaName", _sla);   
        }

        #region IMultiPathComponent Members

        /// <summary>
        /// Because the SLA is written back after DoRun, later components read the edited object; an
        /// exception from DoRun skips the write-back and propagates, since nothing here catches it.
        /// </summary>
        public override string Run(IData data)
        {
            //Just get the sla. RunValidaiton has already ensured that the variable is valid.
            SD.DataTypesCore.Data.Incident.SLA sla = (SD.DataTypesCore.Data.Incident.SLA)data[SLA];
            //Run the edit.
            string result = DoRun(sla, data);
            //Set the sla back.
            data[SLA] = sla;
            return result;
        }

        #endregion

        protected override InvalidReason[] RunValidation()
        {
            List<InvalidReason> invalidReasons = new List<InvalidReason>();
            invalidReasons.AddRange(base.RunValidation());
            // An empty string counts the same as null, and the reason names the SLA property so
            // the error can point at it.
            if (string.IsNullOrEmpty(_sla))
            {
                invalidReasons.Add(new InvalidReason(this, "You must specify an SLA to operate on", BreakLevel.BreakSingle, "SLA"));
            }
            
            return invalidReasons.ToArray();
        }


        #region Serialization

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            // Checked first, so a stream without the key leaves _sla unchanged, which is null for
            // a new instance.
            if (stream.ContainsValue("_slaName"))
                _sla = stream.GetString("_slaName");
        }

        #endregion
    }
}
