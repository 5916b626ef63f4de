// Stands in for the portal's task service (/ProcessManager/WorkflowTasks/WorkflowTasks.asmx): keeps the tasks it is sent with their responses and assignments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LogicBase.Core.Ensemble.WorkflowTasks;

namespace Servers.Portal
{
    // A task as the service holds it.
    public class HeldTask
    {
        public Task Task;
        public TaskResponse[] Responses;
        public TaskAssignment[] Assignments;
        public TaskAttributeValue[] Attributes;
        public bool Completed;
        public string CompletedBy;
        public string Comments;
    }

    public class WorkflowTasksServer
    {
        public const string ServicePath = "/ProcessManager/WorkflowTasks/WorkflowTasks.asmx";

        readonly PortalDirectory directory;
        readonly TextWriter log;
        readonly List<HeldTask> tasks = new List<HeldTask>();

        // log (may be null) receives every task as held after each change.
        public WorkflowTasksServer(PortalDirectory directory, TextWriter log)
        {
            this.directory = directory;
            this.log = log;
        }

        // The tasks held now (a copy of the list).
        public List<HeldTask> Tasks
        {
            get
            {
                lock (tasks)
                {
                    return new List<HeldTask>(tasks);
                }
            }
        }

        // Missing ids are given new ones; assignments the directory cannot resolve are left out (DoNotAdd).
        public string AddTask(string sessionId, Task task, TaskResponse[] responses, TaskAssignment[] assignments, TaskAttributeValue[] attributes, BadAssignmentOption badAssignmentOption)
        {
            directory.CheckSession(sessionId);
            if (task == null)
            {
                throw new ArgumentException("No task given.");
            }
            task.TaskID = string.IsNullOrEmpty(task.TaskID) ? Guid.NewGuid().ToString() : task.TaskID;
            var held = new HeldTask { Task = task, Responses = responses ?? new TaskResponse[0], Attributes = attributes ?? new TaskAttributeValue[0] };
            foreach (TaskResponse response in held.Responses)
            {
                response.TaskResponseID = string.IsNullOrEmpty(response.TaskResponseID) ? Guid.NewGuid().ToString() : response.TaskResponseID;
                response.TaskID = task.TaskID;
            }
            held.Assignments = (assignments ?? new TaskAssignment[0]).Where(a => Prepare(a, task.TaskID)).ToArray();
            lock (tasks)
            {
                if (tasks.Any(t => t.Task.TaskID == task.TaskID))
                {
                    throw new ArgumentException("A task with id " + task.TaskID + " exists.");
                }
                tasks.Add(held);
                Show("added", held);
            }
            return task.TaskID;
        }

        public string AddTaskAssigment(string sessionId, TaskAssignment assignment)
        {
            directory.CheckSession(sessionId);
            lock (tasks)
            {
                HeldTask held = Find(assignment.TaskID);
                if (!Prepare(assignment, assignment.TaskID))
                {
                    throw new ArgumentException("Unknown " + assignment.ReferenceType + " '" + (assignment.ReferenceID ?? assignment.ReferenceName) + "'.");
                }
                held.Assignments = held.Assignments.Concat(new[] { assignment }).ToArray();
                Show("assigned", held);
            }
            return assignment.TaskAssignmentID;
        }

        public void CompleteTaskByUser(string sessionId, string taskId, string comments, string user)
        {
            directory.CheckSession(sessionId);
            lock (tasks)
            {
                HeldTask held = Find(taskId);
                if (!held.Task.CanBeCompleted || held.Completed)
                {
                    throw new InvalidOperationException("Task " + taskId + (held.Completed ? " is already completed." : " cannot be completed."));
                }
                held.Completed = true;
                held.CompletedBy = user;
                held.Comments = comments;
                Show("completed", held);
            }
        }

        public void RemoveTask(string sessionId, string taskId, string comments)
        {
            directory.CheckSession(sessionId);
            lock (tasks)
            {
                HeldTask held = Find(taskId);
                tasks.Remove(held);
                Show("removed", held);
            }
        }

        bool Prepare(TaskAssignment assignment, string taskId)
        {
            lock (directory.Sync)
            {
                if (!directory.Resolve(assignment))
                {
                    return false;
                }
            }
            assignment.TaskAssignmentID = string.IsNullOrEmpty(assignment.TaskAssignmentID) ? Guid.NewGuid().ToString() : assignment.TaskAssignmentID;
            assignment.TaskID = taskId;
            return true;
        }

        HeldTask Find(string taskId)
        {
            HeldTask held = tasks.FirstOrDefault(t => t.Task.TaskID == taskId);
            if (held == null)
            {
                throw new ArgumentException("No task with id " + taskId + ".");
            }
            return held;
        }

        void Show(string what, HeldTask held)
        {
            if (log != null)
            {
                log.WriteLine("WorkflowTasks: task " + what + ":");
                new XmlSerializer(typeof(HeldTask)).Serialize(log, held);
                log.WriteLine();
            }
        }
    }
}
