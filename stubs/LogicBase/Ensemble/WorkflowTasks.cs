// Stand-in for the workflow engine's SDK: the client of the portal's task service (WorkflowTasks.asmx) and its data types.
using System;
using System.Collections.Generic;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace LogicBase.Core.Ensemble.WorkflowTasks
{
    [WebServiceBinding(Name = "WorkflowTasksSoap", Namespace = Ns)]
    public class WorkflowTasks : SoapHttpClientProtocol
    {
        public const string Ns = "http://garrenia.com/ensemble";

        /// <summary>Adds a task with its responses and assignments; returns the task's id.</summary>
        [SoapDocumentMethod(Ns + "/AddTask", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string AddTask(string sessionId, Task task, TaskResponse[] responses, TaskAssignment[] assignments, TaskAttributeValue[] attributes, BadAssignmentOption badAssignmentOption)
        {
            return (string)Invoke("AddTask", new object[] { sessionId, task, responses, assignments, attributes, badAssignmentOption })[0];
        }

        /// <summary>Adds a task with one response link, assigned by name to users (e-mail), groups, permissions and org units (path).</summary>
        public string AddTask(string sessionId, Task task, string responseUrl, string responseTitle, string[] userEmails, string[] groupNames, string[] permissionNames, string[] organizationUnitPaths, TaskAttributeValue[] attributes)
        {
            var responses = new List<TaskResponse>();
            if (responseUrl != null)
            {
                responses.Add(new TaskResponse { URL = responseUrl, Title = responseTitle, TaskID = task.TaskID });
            }
            var assignments = new List<TaskAssignment>();
            AddAssignments(assignments, task, userEmails, PermissionType.User);
            AddAssignments(assignments, task, groupNames, PermissionType.Group);
            AddAssignments(assignments, task, permissionNames, PermissionType.Permission);
            AddAssignments(assignments, task, organizationUnitPaths, PermissionType.OrganizationalUnit);
            return AddTask(sessionId, task, responses.ToArray(), assignments.ToArray(), attributes ?? new TaskAttributeValue[0], BadAssignmentOption.DoNotAdd);
        }

        static void AddAssignments(List<TaskAssignment> assignments, Task task, string[] names, PermissionType type)
        {
            foreach (string name in names ?? new string[0])
            {
                assignments.Add(new TaskAssignment { TaskID = task.TaskID, ReferenceName = name, ReferenceType = type, AssignedDate = DateTime.Now });
            }
        }

        /// <summary>Adds one assignment to an existing task (spelled as the callers spell it); returns its id.</summary>
        [SoapDocumentMethod(Ns + "/AddTaskAssigment", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string AddTaskAssigment(string sessionId, TaskAssignment assignment)
        {
            return (string)Invoke("AddTaskAssigment", new object[] { sessionId, assignment })[0];
        }

        [SoapDocumentMethod(Ns + "/CompleteTaskByUser", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public void CompleteTaskByUser(string sessionId, string taskId, string comments, string user)
        {
            Invoke("CompleteTaskByUser", new object[] { sessionId, taskId, comments, user });
        }

        [SoapDocumentMethod(Ns + "/RemoveTask", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public void RemoveTask(string sessionId, string taskId, string comments)
        {
            Invoke("RemoveTask", new object[] { sessionId, taskId, comments });
        }
    }

    public class Task
    {
        public string TaskID;
        public string Name;
        public string Description;
        public TaskPriority Priority;
        public DateTime AssignedDate;
        public DateTime? DueDate;
        public DateTime? LateDate;
        public string UrlOfProcess;
        public string UrlOfResponseService;
        public string TrackingID;
        public string SessionID;
        public string Originator;
        public string CreatedBy;
        public string TaskTypeId;
        public string RespondDisplayFormat;
        public int FormHeight;
        public int FormWidth;
        public string WFTaskNumberPrefix;
        public string WFTaskNumber;
        public bool CanBeCompleted;
        public bool DoNotShowInTaskList;
    }

    public class TaskAssignment
    {
        public string TaskAssignmentID;
        public string TaskID;
        public string ReferenceID;
        public string ReferenceName;
        public PermissionType ReferenceType;
        public DateTime? AssignedDate;
        public DateTime? AssignFromDate;
        public DateTime? AssignToDate;
    }

    public class TaskResponse
    {
        public string TaskResponseID;
        public string TaskID;
        public string URL;
        public string Title;
    }

    public class TaskAttributeValue
    {
    }

    public enum TaskPriority
    {
        VeryLow,
        Low,
        Medium,
        High,
        VeryHigh,
        Emergency,
    }

    /// <summary>What AddTask does with an assignment the portal cannot resolve.</summary>
    public enum BadAssignmentOption
    {
        DoNotAdd,
    }

    /// <summary>What a task assignment refers to.</summary>
    public enum PermissionType
    {
        User,
        Group,
        Permission,
        OrganizationalUnit,
    }

    public enum RespondDisplayFormat
    {
        Normal,
    }
}
