/*
 * Creates a subtask assignment on an incident ticket together with a matching workflow task. DoRun
 * stamps the assignment with a new sequential GUID as its TaskId and stores it through the
 * incident data service. It then builds a Task and adds it, plus a TaskAssignment for the
 * assignee, through the WorkflowTasks proxy. That one TaskId links the stored assignment and the
 * workflow task, and the completion component later closes the task by it. Task numbers come from
 * a static per-process-id counter shared by every instance in the app domain.
 */
using System;
using System.Collections.Generic;
using LogicBase.Core;
using Alvovio.ServiceDesk.Im.Core.DataTypes;
using LogicBase.Core.Data;
using LogicBase.Components.Ensemble.WorkFlowTasks;
using LogicBase.Core.Ensemble.WorkflowTasks;
using LogicBase.Framework;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.PropertySheets;
using System.ComponentModel;
using LogicBase.Framework.Utilities;


namespace Alvovio.ServiceDesk.Im.Core.Components
{
    [ComponentName("Create Subtask Assignment")]
    [PropertyPageJoin("Configuration", "Storage", "Input", "Output")]
    [ComponentCategory("Alvovio.ServiceDesk.Incident Management")]
    public class CreateSubTaskAssignmentComponent : IncidentProcessComponent
    {
        private VariableOrValueDataType _incidentTicket = new VariableOrValueDataType(typeof(IncidentTicket));
        private VariableOrValueDataType _assignment = new VariableOrValueDataType(typeof(SubTaskAssignment));
        /// <summary>
        /// Middle segment of the workflow task number, defaulting to 1.
        /// </summary>
        private int _taskSequencePrefix = 1;
        /// <summary>
        /// Per-process-id subtask counter, static and therefore shared by all instances and threads
        /// in the app domain. It is held only in memory, so numbering starts again at 1 after a
        /// restart.
        /// </summary>
        private static readonly Dictionary<string, int> _subtaskIndex = new Dictionary<string, int>();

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

        [Category("Input")]
        [PropertyIndex(0)]
        public int TaskSequencePrefix
        {
            get { return _taskSequencePrefix; }
            set { _taskSequencePrefix = value; }
        }

        public override void DoRun(IncidentManagementDataService imDataService, IData data)
        {
            IncidentTicket incidentTicket = IncidentTicket.GetValue<IncidentTicket>(data);
            SubTaskAssignment assignment = Assignment.GetValue<SubTaskAssignment>(data);
            // The TaskId is set before the assignment is stored, so the stored record and the
            // workflow task created afterwards carry the same id.
            assignment.TaskId = GuidUtil.SequentialGuid().ToString();
            imDataService.CreateSubtaskAssignment(incidentTicket, assignment);
            // The workflow task is created only after the store call returns; if storing throws,
            // no task is added.
            CreateWorkflowTask(assignment, incidentTicket, TaskSequencePrefix, data);
        }




        #region Persistable Members

        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("IncidentTicket", IncidentTicket);
            info.AddValue("Assignment", Assignment);
            info.AddValue("TaskSequencePrefix", TaskSequencePrefix);
        }

        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream info)
        {
            base.ReadFromStream(info);
            IncidentTicket = info.GetValue<VariableOrValueDataType>("IncidentTicket");
            Assignment = info.GetValue<VariableOrValueDataType>("Assignment");
            // Read with GetInt32 to match the int that WriteToStream writes under the same key.
            TaskSequencePrefix = info.GetInt32("TaskSequencePrefix");
        }
        #endregion

        /// <summary>
        /// Builds the workflow task from the assignment and ticket, adds it through the
        /// WorkflowTasks proxy, then adds a task assignment tying it to the assignee.
        /// </summary>
        void CreateWorkflowTask(SubTaskAssignment assignment, IncidentTicket incidentTicket, int taskSequencePrefix, IData data)
        {
            Task task = new Task();
            task.AssignedDate = DateTime.Now;
            task.TaskID = assignment.TaskId;
            task.Name = assignment.TaskTitle;
            task.Description = assignment.TaskDescription;
            task.Priority = assignment.Priority;
            task.DueDate = DateTime.Now;
            task.UrlOfProcess = "/SD.IncidentManagementSimple";
            task.UrlOfResponseService = "/SD.IncidentManagementSimple/composer_stub_svc.asmx";
            // TrackingID and SessionID both take the ticket's SessionId, which also appears as
            // ReportID in the response URL passed to AddTask below.
            task.TrackingID = incidentTicket.SessionId;
            task.Originator = "SD.IncidentManagementSimple";
            task.TaskTypeId = "Form";
            task.RespondDisplayFormat = "Default";
            task.FormHeight = 650;
            task.FormWidth = 850;
            task.CreatedBy = "SD.IncidentManagementSimple";
            task.SessionID = incidentTicket.SessionId;
            task.WFTaskNumberPrefix = incidentTicket.ProcessId;
            // The task number is prefix.sequence.counter. For example, process id "P7",
            // TaskSequencePrefix 1 and the third call for P7 give "P7.1.3". The counter is keyed
            // only by process id, so components with different prefixes on one process share it,
            // giving for example P7.1.1 and then P7.2.2.
            task.WFTaskNumber = string.Format("{0}.{1}.{2}", task.WFTaskNumberPrefix, taskSequencePrefix, GetNextSubtaskNumber(incidentTicket.ProcessId));
            task.CanBeCompleted = true;

            // The task is added before the assignment below, which refers to it through
            // task.TaskID.
            GetProxy<LogicBase.Core.Ensemble.WorkflowTasks.WorkflowTasks>(data)
                .AddTask(
                    GetSessionID(data),
                    task,
                    string.Format("/SD.IncidentManagementSimple.Subtask?ReportID={0}&TaskId={1}", incidentTicket.SessionId, assignment.TaskId),
                    "Complete Task",
                    null,
                    null,
                    null,
                    null,
                    null
                );

            LogicBase.Core.Ensemble.WorkflowTasks.TaskAssignment taskAssignment = new LogicBase.Core.Ensemble.WorkflowTasks.TaskAssignment();
            // Assignee name and type are copied from the subtask assignment. The TaskAssignment
            // gets its own fresh sequential GUID, separate from the TaskId.
            taskAssignment.ReferenceName = assignment.Assignee;
            taskAssignment.ReferenceType = assignment.AssigneeType;
            taskAssignment.TaskID = task.TaskID;
            taskAssignment.TaskAssignmentID = GuidUtil.SequentialGuid().ToString();
            taskAssignment.AssignedDate = DateTime.Now;

            GetProxy<LogicBase.Core.Ensemble.WorkflowTasks.WorkflowTasks>(data)
                .AddTaskAssigment(GetSessionID(data), taskAssignment);
        }

        /// <summary>
        /// Returns the current count for the process id and increments it under a lock, so
        /// concurrent runs never get the same number. For a new id it adds 1, returns 1 and leaves
        /// 2 stored; the next call returns 2. Entries are never removed, so the dictionary gains
        /// one per distinct process id, and a null id throws ArgumentNullException from the
        /// dictionary.
        /// </summary>
        static int GetNextSubtaskNumber(string processId)
        {
            int retVal;
            lock (_subtaskIndex)
            {
                if (!_subtaskIndex.ContainsKey(processId)) _subtaskIndex.Add(processId, 1);
                retVal = _subtaskIndex[processId];
                _subtaskIndex[processId]++;
            }
            return retVal;
        }
    }
}
