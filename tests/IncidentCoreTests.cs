/*
 * Runs each incident-management component as a single-step workflow through Flow.Step, sharing one
 * data holder so that values a step writes back can feed the next step. The constructor starts an
 * in-process SOAP host with user, task, ruleset, callback and helpdesk replacements and points the
 * engine settings at it. It also sets a fresh exchange data directory and seeds an unsaved ticket.
 * Every Im call passes the same per-instance exchange name, so storage never crosses tests.
 * Assertions read both the data holder and what the replacement servers recorded, such as held
 * tasks, callback calls and ruleset runs.
 */
using System;
using System.IO;
using System.Linq;
using Alvovio.ServiceDesk.Im.Core.Components;
using Alvovio.ServiceDesk.Im.Core.DataTypes;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Ensemble.WorkflowTasks;
using LogicBase.Core.Messaging;
using Servers.Helpdesk;
using Servers.Portal;
using Servers.ServiceDesk;
using Servers.Soap;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>Part 002 jobs J45–J51 and its ticket history (J44 twin) on a fresh exchange, against the in-process portal, ruleset, callback and helpdesk replacements.</summary>
    public class IncidentCoreTests : IDisposable
    {
        /// <summary>
        /// Built per test instance; its port is read back through BaseUrl and Port only after
        /// Start, so nothing here depends on a fixed port.
        /// </summary>
        private readonly SoapHost host = new SoapHost(0);
        private readonly WorkflowTasksServer tasks;
        private readonly IncidentRulesetServer rulesets = new IncidentRulesetServer();
        private readonly CallbackServer callback = new CallbackServer();
        /// <summary>
        /// The GUID in "N" format gives a name with no hyphens; every component call carries it as
        /// ExchangeName, so stored tickets, templates and queues belong to this test alone.
        /// </summary>
        private readonly string exchange = "im-" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Flow.Step copies every entry in before a step and every entry back out after it, so
        /// objects a component fills in, such as a subtask's task id, are visible to later calls.
        /// </summary>
        private readonly IData data = new DataHolder();

        public IncidentCoreTests()
        {
            // The portal and helpdesk replacements both read from this directory beside the test
            // assembly.
            string dataDir = AppDomain.CurrentDomain.BaseDirectory + "data";
            var portal = new PortalDirectory(dataDir);
            // Kept in a field because the tests inspect the tasks this server holds after
            // components call it.
            tasks = new WorkflowTasksServer(portal, null);
            host.Register(UsermanServer.ServicePath, new UsermanServer(portal), PortalDirectory.Namespace);
            host.Register(WorkflowTasksServer.ServicePath, tasks, PortalDirectory.Namespace);
            host.Register(IncidentRulesetServer.ServicePath, rulesets, IncidentRulesetServer.Namespace);
            host.Register(CallbackServer.ServicePath, callback, CallbackServer.Namespace);
            host.Register(HelpdeskServer.ServicePath, new HelpdeskServer(dataDir), HelpdeskServer.Namespace);
            // Registration must come before Start, and BaseUrl is only used after it.
            host.Start();
            // A new temp directory per instance, so the exchange data starts empty for each test.
            EngineSettings.Set("ExchangeDataDirectory", Path.Combine(Path.GetTempPath(), "imcore-" + Guid.NewGuid().ToString("N")));
            EngineSettings.Set("EnsembleBaseUrl", host.BaseUrl + "/ProcessManager");
            // Login the task-creating components use against the WorkflowTasks replacement; a test
            // that sets a different password shows what happens when that login fails.
            EngineSettings.Set("EnsembleUser", "ann@example.org");
            EngineSettings.Set("EnsemblePassword", "ann-secret");
            // Only seeded into the data holder, not saved; components that need a saved ticket
            // fail until SaveTicket runs.
            data["ticket"] = new IncidentTicket { TrackingId = "IM-1", ProcessId = "P1", Name = "Printer jams", Grouping = "Hardware" };
        }

        public void Dispose()
        {
            host.Dispose();
        }

        /// <summary>
        /// The value is inserted without escaping, so callers can pass an XML fragment as a literal
        /// object, as the inline template and queue sets do.
        /// </summary>
        private static string Set(string name, string value)
        {
            return "<set name=\"" + name + "\">" + value + "</set>";
        }

        /// <summary>
        /// Binding to a data variable hands the component the object itself, so changes it makes
        /// show up on that same object.
        /// </summary>
        private static string Bind(string name, string variable)
        {
            return "<set name=\"" + name + "\" variable=\"" + variable + "\"/>";
        }

        /// <summary>Runs a 002 component on the test's exchange.</summary>
        private void Im(string component, string sets = "")
        {
            // Prefixing ExchangeName to every call keeps all steps on this test's exchange; the
            // path returned by the step is not needed here and is dropped.
            Flow.Step(data, "Alvovio.ServiceDesk.Im.Core.Components." + component + ", Alvovio.ServiceDesk.Im.Core.Components", Set("ExchangeName", exchange) + sets);
        }

        private void SaveTicket()
        {
            Im("SaveIncidentTicketComponent", Bind("IncidentTicket", "ticket"));
        }

        private SubTaskAssignment CreateSubtask(string title)
        {
            // Each call replaces the "subtask" variable with a new assignment.
            data["subtask"] = new SubTaskAssignment { TaskTitle = title, Assignee = "bob@example.org", AssigneeType = PermissionType.User, Priority = TaskPriority.High };
            // The prefix ends up in the task number after the ticket's process id: ProcessId "P1"
            // with prefix "2" gives a number starting "P1.2.".
            Im("CreateSubTaskAssignmentComponent", Bind("IncidentTicket", "ticket") + Bind("Assignment", "subtask") + Set("TaskSequencePrefix", "2"));
            // Read back from the data holder after the step, so the result carries the task id the
            // component assigned.
            return (SubTaskAssignment)data["subtask"];
        }

        private HeldTask Task(string id)
        {
            // SingleOrDefault yields null once a task has been removed, which the removal tests
            // assert on.
            return tasks.Tasks.SingleOrDefault(t => t.Task.TaskID == id);
        }

        private string[] Names(string variable)
        {
            // Turns any array into strings with ToString, so these assertions depend on each
            // type's ToString format.
            return ((Array)data[variable]).Cast<object>().Select(o => o.ToString()).ToArray();
        }

        [Fact]
        public void J45_TicketsTemplatesSearchAndGroupings()
        {
            SaveTicket();
            data["other"] = new IncidentTicket { TrackingId = "IM-2", Name = "Mail is slow", Grouping = "Email" };
            // Saving IM-2 twice under the same tracking id replaces the entry; the empty search
            // below lists it once, with the later name.
            Im("SaveIncidentTicketComponent", Bind("IncidentTicket", "other"));
            data["other"] = new IncidentTicket { TrackingId = "IM-2", Name = "Mail is down", Grouping = "Email" };
            Im("SaveIncidentTicketComponent", Bind("IncidentTicket", "other"));
            data["template"] = new IncidentTemplate { TemplateName = "Urgent", IncidentDescription = "Escalated to second line", Priority = "High" };
            // The template is applied without being saved; its priority and description are copied
            // onto the ticket.
            Im("ApplyTemplateToIncidentTicketComponent", Bind("IncidentTicket", "ticket") + Bind("Template", "template"));
            // Upper-case search text still finds the lower-case description, so matching ignores
            // case.
            Im("SearchIncident", Set("SearchText", "ESCALATED"));
            IncidentTicket found = ((IncidentTicket[])data["IncidentSearchResult"]).Single();
            Assert.Equal("IM-1 Printer jams High Escalated to second line", found + " " + found.Priority + " " + found.Description);
            Im("SearchIncident", Set("SearchText", ""));
            Assert.Equal(new[] { "IM-1 Printer jams", "IM-2 Mail is down" }, Names("IncidentSearchResult"));
            Im("GetAllIncidentGroupings", Set("ResultObjectVariable", "groupings"));
            // The groupings were saved as Hardware, then Email, but come back as Email, Hardware.
            Assert.Equal(new[] { "Email", "Hardware" }, (string[])data["groupings"]);
            // The component declares its output under whatever name ResultObjectVariable holds.
            Assert.Equal("groupings", new GetAllIncidentGroupings { ResultObjectVariable = "groupings" }.GetAddedData().Single().Name);
        }

        [Fact]
        public void NoGroupingsAreStoredAsNull()
        {
            // A stale value is planted first, to show the component overwrites the variable even
            // when there is nothing to return.
            data["groupings"] = new[] { "stale" };
            // The exchange is fresh, so no tickets and hence no groupings exist; the result is
            // null rather than an empty array.
            Im("GetAllIncidentGroupings", Set("ResultObjectVariable", "groupings"));
            Assert.Null(data["groupings"]);
        }

        [Fact]
        public void J46_IncidentAndSubtaskTemplates()
        {
            data["template"] = new IncidentTemplate { TemplateName = "Urgent", Priority = "High" };
            Im("SaveIncidentTemplate", Bind("Template", "template"));
            // A second save with the same template name replaces the first, which is why the list
            // holds a single template with priority Low.
            Im("SaveIncidentTemplate", "<set name=\"Template\"><IncidentTemplate><TemplateName>Urgent</TemplateName><Priority>Low</Priority></IncidentTemplate></set>");
            Im("ListIncidentTemplateComponent");
            Assert.Equal("Low", ((IncidentTemplate[])data["TemplateList"]).Single().Priority);
            // The key is read from the first bound object, which the save step filled in; deleting
            // by it removes the entry the later save replaced.
            Im("DeleteIncidentTemplateComponent", Set("TemplateId", ((IncidentTemplate)data["template"]).PrimaryKeyID));
            Im("ListIncidentTemplateComponent");
            Assert.Empty((IncidentTemplate[])data["TemplateList"]);

            data["sub"] = new SubTaskTemplate { Name = "Replace toner", Assignee = "Support", AssigneeType = PermissionType.Group };
            Im("SaveSubTaskTemplate", Bind("SubTaskTemplate", "sub"));
            Im("SaveSubTaskTemplate", "<set name=\"SubTaskTemplate\"><SubTaskTemplate><Name>Call user</Name></SubTaskTemplate></set>");
            Im("GetAllSubTaskTemplate");
            // Templates with different names are both kept, in save order; an empty assignee
            // prints as "()".
            Assert.Equal(new[] { "Replace toner (Support)", "Call user ()" }, Names("AllSubTaskTemplates"));
            Im("DeleteSubTaskTemplate", Set("TemplateId", ((SubTaskTemplate)data["sub"]).Id));
            Im("GetAllSubTaskTemplate");
            Assert.Equal(new[] { "Call user ()" }, Names("AllSubTaskTemplates"));
        }

        [Fact]
        public void J47_SubtaskIsCreatedFoundCompletedAndRemoved()
        {
            SaveTicket();
            SubTaskAssignment subtask = CreateSubtask("Replace toner");
            HeldTask task = Task(subtask.TaskId);
            // The task name comes from the subtask title, its session id from the ticket's
            // tracking id, and its number from process id and prefix.
            Assert.Equal("Replace toner IM-1 P1.2.", task.Task.Name + " " + task.Task.SessionID + " " + task.Task.WFTaskNumber.Substring(0, 5));
            // The assignee's email is resolved to the portal user id before assignment.
            Assert.Equal("u-bob", task.Assignments.Single().ReferenceID);
            Im("GetSubTaskAssignmentByTaskId", Set("TaskId", subtask.TaskId));
            Assert.Equal("IM-1", ((SubTaskAssignment)data["SubtaskAssignmentObject"]).IncidentTrackingId);

            subtask.LastComments = "Done";
            // The completer and LastComments are passed through to the held task.
            Im("CompleteSubTaskAssignmentComponent", Bind("IncidentTicket", "ticket") + Bind("Assignment", "subtask") + Set("CompletedBy", "cat@example.org"));
            Assert.Equal("cat@example.org Done", task.CompletedBy + " " + task.Comments);
            Im("GetSubTaskAssignmentByTaskId", Set("TaskId", subtask.TaskId));
            Assert.Equal("Replace toner (bob@example.org, completed by cat@example.org)", data["SubtaskAssignmentObject"].ToString());

            subtask = CreateSubtask("Call user");
            // Removal deletes the task from the task server as well as the stored assignment, so
            // both lookups below come back empty.
            Im("RemoveSubTaskAssignmentComponent", Bind("IncidentTicket", "ticket") + Bind("Assignment", "subtask"));
            Assert.Null(Task(subtask.TaskId));
            Im("GetSubTaskAssignmentByTaskId", Set("TaskId", subtask.TaskId));
            Assert.Null(data["SubtaskAssignmentObject"]);
        }

        [Fact]
        public void CompletedByFallsBackToTheAssignee()
        {
            SaveTicket();
            SubTaskAssignment subtask = CreateSubtask("Replace toner");
            // With an empty CompletedBy, the assignee is recorded both on the held task and on the
            // bound assignment object.
            Im("CompleteSubTaskAssignmentComponent", Bind("IncidentTicket", "ticket") + Bind("Assignment", "subtask") + Set("CompletedBy", ""));
            Assert.Equal("bob@example.org", Task(subtask.TaskId).CompletedBy);
            Assert.Equal("bob@example.org", subtask.CompletedBy);
        }

        [Fact]
        public void SubtasksBelongToTheirSavedTicket()
        {
            // The seeded ticket is not saved yet, so creating a subtask for it throws.
            Assert.Throws<ArgumentException>(() => CreateSubtask("Replace toner"));
            SaveTicket();
            CreateSubtask("Replace toner");
            // A ticket that was never saved is swapped in while "subtask" still holds the created
            // assignment, so removal must reject the pairing.
            data["ticket"] = new IncidentTicket { TrackingId = "IM-9" };
            Assert.Throws<ArgumentException>(() => Im("RemoveSubTaskAssignmentComponent", Bind("IncidentTicket", "ticket") + Bind("Assignment", "subtask")));
        }

        [Fact]
        public void FailedTaskRemovalStillRemovesTheSubtask()
        {
            SaveTicket();
            SubTaskAssignment subtask = CreateSubtask("Replace toner");
            // A wrong password makes the task service login fail during removal.
            EngineSettings.Set("EnsemblePassword", "wrong");
            Im("RemoveSubTaskAssignmentComponent", Bind("IncidentTicket", "ticket") + Bind("Assignment", "subtask"));
            // The held task survives the failed call, yet the step does not throw and the stored
            // assignment is still deleted.
            Assert.NotNull(Task(subtask.TaskId));
            Im("GetSubTaskAssignmentByTaskId", Set("TaskId", subtask.TaskId));
            Assert.Null(data["SubtaskAssignmentObject"]);
        }

        [Fact]
        public void J48_ServiceQueues()
        {
            data["queue"] = new ServiceQueue { Name = "Hardware" };
            Im("AddServiceQueue", Bind("ServiceQueue", "queue"));
            Im("AddServiceQueue", "<set name=\"ServiceQueue\"><ServiceQueue><Name>Email</Name></ServiceQueue></set>");
            // Run with no settings, this step adds no queue, since the list below still holds only
            // two.
            Im("CreateServiceQueueAssignment");
            Im("GetAllServiceQueues");
            // Queues are listed in the order they were added.
            Assert.Equal(new[] { "Hardware", "Email" }, Names("AllServiceQueues"));
            // The Id comes from the bound queue object, which AddServiceQueue filled in.
            Im("DeleteServiceQueue", Set("QueueId", ((ServiceQueue)data["queue"]).Id));
            Im("GetAllServiceQueues");
            Assert.Equal(new[] { "Email" }, Names("AllServiceQueues"));
        }

        [Fact]
        public void J49_SurveyRemediationAndMigratedIncident()
        {
            Im("SaveCustomerSurveyTicketComponent", "<set name=\"SurveyTicket\"><CustomerSurvey><IncidentTrackingId>IM-1</IncidentTrackingId><Rating>4</Rating></CustomerSurvey></set>");
            data["request"] = new RemediationRequest { ExternalReferenceId = "R-9", IncidentTrackingId = "IM-1", Description = "Reimage" };
            Im("SaveRemediationRequestComponent", Bind("RemediationRequest", "request"));
            // A second save with the same external reference id replaces the first, so the lookup
            // below finds the later description.
            Im("SaveRemediationRequestComponent", "<set name=\"RemediationRequest\"><RemediationRequest><ExternalReferenceId>R-9</ExternalReferenceId><Description>Reinstall</Description></RemediationRequest></set>");
            // A component from another assembly finds the request when given the same exchange
            // name as StorageQueueName, so both read the same store.
            Flow.Step(data, "Alvovio.Workflow.Integrations.CCS.Remediation.Core.Components.GetRemediationRequestByExternalReferenceIdComponent, SD.Components",
                Set("StorageQueueName", exchange) + Set("ExternalReferenceId", "R-9") + Set("RemediationRequestVariableName", "found"));
            Assert.Equal("Reinstall", ((SD.DataTypesCore.Data.Remediation.RemediationRequest)data["found"]).Description);
            data["legacy"] = new Hd6MigratedIncident { LegacyIncidentID = "1001", Title = "Printer", Status = "Open" };
            Im("SaveHd6MigratedIncidentComponent", Bind("MigratedIncident", "legacy"));
            ((Hd6MigratedIncident)data["legacy"]).Status = "Closed";
            // Saving the same migrated incident again after changing its status updates the one
            // entry instead of adding a second.
            Im("SaveHd6MigratedIncidentComponent", Bind("MigratedIncident", "legacy"));
            // The exchange is read directly to confirm exactly one stored entry per type.
            IMessageExchange store = MessageExchangeFactory.GetExchange(exchange);
            Assert.Equal("1001 Printer (Closed)", store.Get(typeof(Hd6MigratedIncident), 0).Single().PayLoad.ToString());
            Assert.Equal("IM-1: 4 from ", store.Get(typeof(CustomerSurvey), 0).Single().PayLoad.ToString());
        }

        [Fact]
        public void J50_CallbackIsMadeOrItsErrorIsWritten()
        {
            string values = Set("IncidentIDParameterValue", "IM-1") + Set("CloseCodeParameterValue", "Fixed") + Set("ExternalRefIdParameterValue", "R-9");
            Im("RemediationCompletedCallbackComponent", Set("UrlOfCallbackService", host.BaseUrl + CallbackServer.ServicePath) + values);
            var call = callback.Calls.Single();
            // The callback replacement records the operation name and each parameter the three
            // values were mapped to.
            Assert.Equal("IncidentClosed incid=IM-1 close=Fixed refid=R-9", call.Key + " " + string.Join(" ", call.Value.Select(p => p.Key + "=" + p.Value)));
            // A successful call leaves the error variable null.
            Assert.Null(data["CallbackErrorMessage"]);
            Im("RemediationCompletedCallbackComponent", Set("UrlOfCallbackService", host.BaseUrl + "/Nowhere.asmx") + values);
            // An unregistered path makes the call fail; the HTTP 404 text is written to the error
            // variable instead of being thrown.
            Assert.Contains("404", (string)data["CallbackErrorMessage"]);
        }

        [Fact]
        public void J51_RulesetIsInvokedForTheSession()
        {
            Flow.Step(data, "Alvovio.ServiceDesk.Im.Core.Components.InvokeOnTicketEditedRulesetComponent, Alvovio.ServiceDesk.Im.Core.Components",
                Set("Url", host.BaseUrl + IncidentRulesetServer.ServicePath) + Set("IncidentSessionId", "IM-1"));
            // The ruleset replacement records each session id it was invoked for; exactly one run
            // is expected here.
            Assert.Equal(new[] { "IM-1" }, rulesets.OnTicketEditedRuns);
        }

        [Fact]
        public void J44_Hd6TicketHistory()
        {
            const string type = "Alvovio.ServiceDesk.Im.Core.Components.GetTicketHistoryFromHd6Component, Alvovio.ServiceDesk.Im.Core.Components";
            // The server is given as host and port only, without a scheme or path.
            string server = Set("NotificationServerName", "127.0.0.1:" + host.Port);
            Flow.Step(data, type, server + Set("TicketID", "1002") + Set("Delimiter", "|"));
            // History entries are joined with the delimiter, and each one, including the last, is
            // followed by it.
            Assert.Equal("Password reset sent.|Cannot log in to the payroll service.|", data["ticket_by_id"]);
            // A ticket id with extra text after the number matches no history, and the variable is
            // set to the empty string.
            Flow.Step(data, type, server + Set("TicketID", "1002 or 1=1"));
            Assert.Equal("", data["ticket_by_id"]);
        }
    }
}
