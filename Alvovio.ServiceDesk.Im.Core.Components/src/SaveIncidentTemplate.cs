/*
 * Saves an incident template as a process step. When run, it takes the IncidentTemplate from the
 * Template input, using the current data, and hands it to the incident management data service to
 * create or update it. The Template setting is written and read back under the "Template" key,
 * after the base component's own state.
 */
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.Configuration;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.Dx;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Framework;
using Alvovio.ServiceDesk.Im.Core.DataTypes;
using System.ComponentModel;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    /// <summary>
    /// SaveIncidentTemplate
    /// </summary>
    [ComponentName("Save Incident Template")]
    public class SaveIncidentTemplate : IncidentProcessComponent
    {
        /// <summary>
        /// The input is typed to IncidentTemplate from the start, so it carries that type before a
        /// saved setting replaces it.
        /// </summary>
        private VariableOrValueDataType _template = new VariableOrValueDataType(typeof(IncidentTemplate));

        [Category("Input")]
        [VariableType(typeof(IncidentTemplate))]
        public VariableOrValueDataType Template
        {
            get
            {
                return _template;
            }
            set
            {
                _template = value;
            }
        }

        #region Run Methods

        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);

            // This key must match the one read in ReadFromStream, and the base call must stay
            // first in both methods, or the setting is lost on reload.
            info.AddValue("Template", this.Template);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);

            this.Template = info.GetValue<VariableOrValueDataType>("Template");
        }

        public override void DoRun(IncidentManagementDataService imDataService, IData data)
        {
            // The template is resolved against the data of this run, so the same component can
            // save a different template on each run.
            IncidentTemplate template = this.Template.GetValue<IncidentTemplate>(data);
            imDataService.CreateOrUpdateIncidentTemplate(template);
        }

        #endregion
    }
}
