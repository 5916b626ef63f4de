/*
 * Saves a subtask template as a process step. When run, it takes the SubTaskTemplate from the
 * SubTaskTemplate input, using the current data, and passes it to the incident management data
 * service to create or update it. The setting is written after the base state and read back in the
 * same order under the "SubTaskTemplate" key.
 */
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.Configuration;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.Dx;
using LogicBase.Framework;
using Alvovio.ServiceDesk.Im.Core.DataTypes;
using System.ComponentModel;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    [ComponentName("Save Subtask Template")]
    public class SaveSubTaskTemplate : IncidentProcessComponent
    {
        /// <summary>
        /// The input is typed to SubTaskTemplate from the start, so it holds that type before any
        /// saved configuration is read.
        /// </summary>
        private VariableOrValueDataType _SubTaskTemplate = new VariableOrValueDataType(typeof(SubTaskTemplate));

        [VariableType(typeof(SubTaskTemplate))]
        [Category("Input")]
        public VariableOrValueDataType SubTaskTemplate
        {
            get
            {
                return _SubTaskTemplate;
            }
            set
            {
                _SubTaskTemplate = value;
            }
        }

        #region Run Methods

        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);

            // This key must stay equal to the one read in ReadFromStream, and the base call must
            // stay first in both methods.
            info.AddValue("SubTaskTemplate", this.SubTaskTemplate);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);

            this.SubTaskTemplate = info.GetValue<VariableOrValueDataType>("SubTaskTemplate");
        }

        public override void DoRun(IncidentManagementDataService imDataService, IData data)
        {
            // The template is taken from the data of this run, so each run saves whatever the
            // input resolves to then.
            SubTaskTemplate subTaskTemplate = this.SubTaskTemplate.GetValue<SubTaskTemplate>(data);

            imDataService.CreateOrUpdateSubTaskTemplate(subTaskTemplate);
        }

        #endregion
    }
}
