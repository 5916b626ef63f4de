/*
 * Removes a subtask assignment from an incident ticket and then removes the workflow task that
 * backs it. DoRun resolves the ticket and the assignment from the current data, asks the incident
 * data service to drop the assignment, and afterwards calls RemoveWorkflowTask with the
 * assignment's TaskId. Both inputs are persisted by WriteToStream and ReadFromStream under
 * matching keys.
 */
using System;
using System.ComponentModel;

using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Ensemble.WorkflowTasks;
using LogicBase.Framework;
using Alvovio.ServiceDesk.Im.Core.DataTypes;
using LogicBase.Core.PropertySheets;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    [ComponentName("Remove Subtask Assignment")]
    public class RemoveSubTaskAssignmentComponent : IncidentProcessComponent
    {
        private VariableOrValueDataType _incidentTicket = new VariableOrValueDataType(typeof(IncidentTicket));
        private VariableOrValueDataType _assignment = new VariableOrValueDataType(typeof(SubTaskAssignment));

        public RemoveSubTaskAssignmentComponent()
        {
        }

        [DisplayName("Incident Ticket to Modify")]
        [VariableType(typeof(IncidentTicket))]
        [Category("Input")]
        [PropertyIndex(0)]
        public VariableOrValueDataType IncidentTicket
        {
            get { return _incidentTicket; }
            set { _incidentTicket = value; }
        }

        [VariableType(typeof(SubTaskAssignment))]
        [PropertyIndex(1)]
        [DisplayName("Task Assignment to Remove")]
        [Category("Input")]
        public VariableOrValueDataType Assignment
        {
            get { return _assignment; }
            set { _assignment = value; }
        }

        #region Abstract Class Implementation

        public override void DoRun(IncidentManagementDataService imDataService, IData data)
        {
            var incidentTicket = IncidentTicket.GetValue<IncidentTicket>(data);
            var assignment = Assignment.GetValue<SubTaskAssignment>(data);

            // The data change comes first; if it throws, the workflow task is left in place
            // because RemoveWorkflowTask is never reached.
            imDataService.RemoveSubtaskAssignment(incidentTicket, assignment);

            RemoveWorkflowTask(assignment, data);
        }

        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);
            
            info.AddValue("IncidentTicket", IncidentTicket);
            info.AddValue("Assignment", Assignment);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);

            IncidentTicket = info.GetValue<VariableOrValueDataType>("IncidentTicket");
            Assignment = info.GetValue<VariableOrValueDataType>("Assignment");
        }

        #endregion

        /// <summary>
        /// Removes the task through the WorkflowTasks proxy using the current session id and the
        /// assignment's TaskId, passing an empty string as the third argument.
        /// </summary>
        private void RemoveWorkflowTask(SubTaskAssignment assignment, IData data)
        {

            // Any failure here, including creating the proxy, is swallowed, so DoRun completes
            // once the assignment has been removed even if the task remains.
            try
            {
                var ws = this.GetProxy<WorkflowTasks>(data);

                ws.RemoveTask(GetSessionID(data), assignment.TaskId, String.Empty);
                return;
            }
            catch (Exception)
            {
                // Squelch the exception here.
                // WARNING: squelched exception

            }

        }
    }
}
