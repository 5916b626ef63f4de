/*
 * Marks a subtask assignment on an incident ticket as complete and closes its workflow task. DoRun
 * resolves the ticket, the assignment and an optional completer name, records the completion
 * through the incident data service, and then closes the task through the WorkflowTasks web
 * service proxy from the base class. The task is found by the assignment's TaskId.
 * CreateSubTaskAssignmentComponent uses that same TaskId as the workflow task's id when it creates
 * the subtask.
 */
using System.Text;
using LogicBase.Core;
using Alvovio.ServiceDesk.Im.Core.DataTypes;
using LogicBase.Core.Ensemble.Common;
using LogicBase.Core.Data;
using LogicBase.Components.Ensemble.WorkFlowTasks;
using LogicBase.Core.Ensemble.WorkflowTasks;
using LogicBase.Framework;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.PropertySheets;
using System.ComponentModel;


namespace Alvovio.ServiceDesk.Im.Core.Components
{
    [ComponentName("Complete Incident Management Subtask")]
    public class CompleteSubTaskAssignmentComponent : IncidentProcessComponent
    {
        private VariableOrValueDataType _incidentTicket = new VariableOrValueDataType(typeof (IncidentTicket));
        private VariableOrValueDataType _assignment = new VariableOrValueDataType(typeof (SubTaskAssignment));
        private VariableOrValueDataType _completedBy = new VariableOrValueDataType(typeof(string));

        [DisplayName("Incident Ticket to Modify")]
        [Category("Input")]
        [VariableType(typeof(IncidentTicket))]
        [PropertyIndex(0)]
        public VariableOrValueDataType IncidentTicket
        {
            get { return this._incidentTicket; }
            set { this._incidentTicket = value; }
        }

        [DisplayName("Task Assignment to Complete")]
        [Category("Input")]
        [VariableType(typeof(SubTaskAssignment))]
        [PropertyIndex(1)]
        public VariableOrValueDataType Assignment
        {
            get { return this._assignment; }
            set { this._assignment = value; }
        }

        [DisplayName("Completed By")]
        [Category("Input")]
        [VariableType(typeof(string))]
        [PropertyIndex(2)]
        public VariableOrValueDataType CompletedBy
        {
            get { return this._completedBy; }
            set { this._completedBy = value; }
        }

        public override void DoRun(IncidentManagementDataService imDataService, IData data)
        {
            IncidentTicket incidentTicket = IncidentTicket.GetValue<IncidentTicket>(data);
            SubTaskAssignment assignment = Assignment.GetValue<SubTaskAssignment>(data);
            string completedBy = null;
            // The completer name is read only when the input is filled in. If it is unset, or it
            // resolves to null or an empty string, the assignment's assignee is used instead. For
            // example, a blank input on an assignment assigned to a user records that user as
            // completer.
            if (CompletedBy.IsFilledIn())
            {
                completedBy = CompletedBy.GetString(data);
            }
            if (string.IsNullOrEmpty(completedBy))
            {
                completedBy = assignment.Assignee;
            }
            // The completion is recorded in the data store before the workflow task is closed. If
            // the store call throws, the exception leaves DoRun and the workflow task stays open.
            imDataService.CompleteSubtaskAssignment(incidentTicket, assignment, completedBy);
            CloseWorkflowTask(assignment, completedBy, data);
        }




        #region Persistable Members

        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("IncidentTicket", IncidentTicket);
            info.AddValue("Assignment", Assignment);
            info.AddValue("CompletedBy", CompletedBy);
        }

        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream info)
        {
            base.ReadFromStream(info);
            IncidentTicket = info.GetValue<VariableOrValueDataType>("IncidentTicket");
            Assignment = info.GetValue<VariableOrValueDataType>("Assignment");
            // CompletedBy is read only when its key is present, so a stream without that key still
            // loads and keeps the field's initial string-typed input.
            if (info.ContainsValue("CompletedBy"))
            {
                CompletedBy = info.GetValue<VariableOrValueDataType>("CompletedBy");
            }
        }

        #endregion

        /// <summary>
        /// Completes the workflow task identified by the assignment's TaskId through the
        /// WorkflowTasks proxy, passing the current session id, the assignment's LastComments and
        /// the resolved completer name.
        /// </summary>
        void CloseWorkflowTask(SubTaskAssignment assignment, string completedBy, IData data)
        {
            GetProxy<LogicBase.Core.Ensemble.WorkflowTasks.WorkflowTasks>(data)
                .CompleteTaskByUser(GetSessionID(data),
                    assignment.TaskId,
                    assignment.LastComments,
                    completedBy
                );
        }
    }
}
