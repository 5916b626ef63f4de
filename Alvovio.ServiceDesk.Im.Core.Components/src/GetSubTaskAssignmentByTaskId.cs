/*
 * Looks up a subtask assignment by task id and publishes it as a workflow variable. DoRun resolves
 * the TaskId input against the current data as a string, passes it to the incident data service
 * and stores whatever comes back under the variable name held in SubtaskAssignmentVariable.
 * GetAddedData declares that same variable name with type SubTaskAssignment, and WriteToStream and
 * ReadFromStream persist both settings under matching keys.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Framework;
using Alvovio.ServiceDesk.Im.Core.DataTypes;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    [ComponentName("Get Subtask Assignment By Task Id")]
    public class GetSubTaskAssignmentByTaskId : IncidentProcessComponent
    {
        private VariableOrValueDataType _taskId = new VariableOrValueDataType(typeof(string));
        /// <summary>
        /// Default name of the output variable; if it is renamed, DoRun and GetAddedData both
        /// follow it because each reads the property at call time.
        /// </summary>
        private string _subtaskAssignmentVariable = "SubtaskAssignmentObject";

        public GetSubTaskAssignmentByTaskId()
        {
        }

        [Category("Input")]
        [VariableType(typeof(string))]
        [DisplayName("Task Id")]
        public VariableOrValueDataType TaskId
        {
            get { return _taskId; }
            set { _taskId = value; }
        }

        [Category("Output")]
        [VariableType(typeof(SubTaskAssignment), false, true)]
        public string SubtaskAssignmentVariable
        {
            get { return _subtaskAssignmentVariable; }
            set { _subtaskAssignmentVariable = value; }
        }

        #region Abstract Class Implementation

        public override void DoRun(IncidentManagementDataService imDataService, IData data)
        {
            string taskId = TaskId.GetString(data);
            data[SubtaskAssignmentVariable] = imDataService.GetSubtaskAssignmentByTaskId(taskId);
        }

        public override DataDefinition[] GetAddedData()
        {
            // Keeps the base class definitions and appends the output variable, so later
            // components can bind to it with its SubTaskAssignment type.
            return (new List<DataDefinition>(base.GetAddedData()) { 
                    new DataDefinition(SubtaskAssignmentVariable, typeof (SubTaskAssignment))
                }).ToArray();
        }

        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("TaskId", TaskId);
            info.AddValue("SubtaskAssignmentVariable", SubtaskAssignmentVariable);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);
            TaskId = info.GetValue<VariableOrValueDataType>("TaskId");
            SubtaskAssignmentVariable = info.GetString("SubtaskAssignmentVariable");
        }

        #endregion
    }
}
