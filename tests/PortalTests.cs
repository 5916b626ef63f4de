/*
 * Runs process-manager components against in-process replacements of the portal's user, task and
 * article services on one SOAP host. Each test instance builds a portal directory on a new temp
 * path and sets the engine's base URL and login before any step runs. AddTask runs the add-task
 * step, then looks up the task it created on the WorkflowTasks replacement by the id the step
 * writes to ProcessActionTaskID. The tests cover merge-field text, assignment resolution, due
 * dates, login failure, a role rule and a text formatter.
 */
using System;
using System.IO;
using System.Linq;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Ensemble.ArticlesMan;
using LogicBase.Core.Ensemble.UserMan;
using LogicBase.Core.Ensemble.WorkflowTasks;
using SD.DataTypesCore.Data.Common;
using Servers.Portal;
using Servers.Soap;
using WorkflowHost;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>Portal jobs J38, J39, J42, J43 against the in-process Userman, WorkflowTasks and Articles replacements.</summary>
    [Collection("Portal")]
    public class PortalTests : IDisposable
    {
        private const string AddTaskStep = "SD.WorkflowExtensions.ProcessManager.AddProcessActionTaskByTrackingID, SD.Components";
        private const string RuleStep = "SD.Components.DoesChangeParticipantHaveRoleRule, SD.Components";
        private readonly SoapHost host = new SoapHost(0);
        private readonly WorkflowTasksServer tasks;
        private readonly string baseUrl;
        private readonly IData data = new DataHolder();

        public PortalTests()
        {
            // A new temp path per instance, so tasks and changes from one test are not seen by
            // another.
            var portal = new PortalDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            tasks = new WorkflowTasksServer(portal, null);
            host.Register(UsermanServer.ServicePath, new UsermanServer(portal), PortalDirectory.Namespace);
            host.Register(WorkflowTasksServer.ServicePath, tasks, PortalDirectory.Namespace);
            host.Register(ArticlesServer.ServicePath, new ArticlesServer(portal), PortalDirectory.Namespace);
            host.Start();
            // Service paths are appended to this base, as in "/Userman/Userman.asmx".
            baseUrl = host.BaseUrl + "/ProcessManager";
            // The add-task step logs in with these settings; one test overrides the password to
            // force a failure.
            EngineSettings.Set("EnsembleBaseUrl", baseUrl);
            EngineSettings.Set("EnsembleUser", "ann@example.org");
            EngineSettings.Set("EnsemblePassword", "ann-secret");
        }

        public void Dispose()
        {
            host.Dispose();
        }

        private static string Set(string name, string value)
        {
            return "<set name=\"" + name + "\">" + value + "</set>";
        }

        private static string Assign(string property, string assignments)
        {
            // Wraps assignment elements in an AssignmentStructure so the property is set from that
            // XML.
            return Set(property, "<AssignmentStructure>" + assignments + "</AssignmentStructure>");
        }

        /// <summary>Runs the process action task step; returns the task as the WorkflowTasks replacement holds it.</summary>
        private HeldTask AddTask(string sets)
        {
            Flow.Step(data, AddTaskStep, sets);
            // Single throws unless the step created exactly one task with the id it reported.
            return tasks.Tasks.Single(t => t.Task.TaskID == (string)data["ProcessActionTaskID"]);
        }

        [Fact]
        public void J38_TaskWithAssignmentsAndDatesIsAdded()
        {
            // The "&" checks escaping: the ASCII name keeps it raw, while the HTML description
            // turns it into "&amp;".
            data["tracking"] = "INC-4&2";
            // The description's Text attribute holds escaped markup, so it reads as
            // "<b>[tracking]</b>" once the attribute is parsed.
            HeldTask held = AddTask(Set("TaskName", "<AsciiMergeDataType Text=\"Review [tracking]\"/>") + Set("TaskDescription", "<HTMLMergeDataType Text=\"&lt;b&gt;[tracking]&lt;/b&gt;\"/>") + "<set name=\"WorkflowTrackingId\" variable=\"tracking\"/>"
                + Set("TaskPriority", "High") + Set("SetLateDateAndDueDate", "true") + Set("DueDate", "2030-05-01T12:00:00") + Set("LateDate", "2030-05-03T12:00:00")
                + Set("ResponseURL", "http://127.0.0.1/respond") + Set("RespondLinkName", "Respond")
                + Assign("PersonAssignments", "<Assignment Name=\"bob@example.org\"><StartDate Value=\"2030-05-01T08:00:00\"/></Assignment>")
                + Assign("GroupAssignments", "<Assignment Name=\"Support\"/>") + Assign("PermissionAssignments", "<Assignment Name=\"Incident.Edit\"/>")
                + Assign("OrgUnitAssignments", "<Assignment Name=\"Company/IT\"/><Assignment Name=\"Company/Nowhere\"/>"));
            Assert.Equal("Review INC-4&2", held.Task.Name);
            Assert.Equal("<b>INC-4&amp;2</b>", held.Task.Description);
            Assert.Equal("INC-4&2", held.Task.SessionID);
            Assert.Equal(TaskPriority.High, held.Task.Priority);
            // The dates are applied only because SetLateDateAndDueDate is true.
            Assert.Equal(new DateTime(2030, 5, 1, 12, 0, 0), held.Task.DueDate);
            Assert.Equal(new DateTime(2030, 5, 3, 12, 0, 0), held.Task.LateDate);
            Assert.Equal("http://127.0.0.1/respond Respond", held.Responses.Single().URL + " " + held.Responses.Single().Title);
            // Each name is resolved to a portal id by type; the org unit that does not exist is
            // dropped, so four assignments remain.
            Assert.Equal(new[] { "User u-bob", "Group g-support", "Permission p-incident-edit", "OrganizationalUnit ou-it" }, held.Assignments.Select(a => a.ReferenceType + " " + a.ReferenceID));
            // The person assignment's StartDate becomes its AssignFromDate.
            Assert.Equal(new DateTime(2030, 5, 1, 8, 0, 0), held.Assignments[0].AssignFromDate);
            Assert.All(held.Assignments, a => Assert.False(string.IsNullOrEmpty(a.TaskAssignmentID)));
        }

        [Fact]
        public void RelationshipsExpandToEachUserOnceAndDatesNeedTheirSwitch()
        {
            data["people"] = new[] { "bob@example.org" };
            // Left unset, the name and description take the defaults their getters make.
            HeldTask held = AddTask(Set("DueDate", "2030-05-01T12:00:00")
                + Assign("PersonAssignments", "<Assignment Variable=\"people\" Relationship=\"Manager\"/>")
                + Assign("GroupAssignments", "<Assignment Name=\"Support\" Relationship=\"Manager\"/>")
                + Assign("PermissionAssignments", "<Assignment Name=\"Incident.Edit\" Relationship=\"Member\"/>")
                + Assign("OrgUnitAssignments", "<Assignment Name=\"Company/IT\" Relationship=\"Member\"/>"));
            // Each Relationship assignment expands to the related users; the four sources yield
            // four distinct user ids, each listed once.
            Assert.Equal(new[] { "u-ann", "u-bob", "u-cat", "u-dan" }, held.Assignments.Select(a => a.ReferenceID));
            Assert.All(held.Assignments, a => Assert.Equal(PermissionType.User, a.ReferenceType));
            // A DueDate is given but the date switch is left unset, so no due date is stored.
            Assert.Null(held.Task.DueDate);
            // The default name begins with a space, and the default description is empty.
            Assert.Equal(new[] { " New Process Action Task", "" }, new[] { held.Task.Name, held.Task.Description });
        }

        [Fact]
        public void SessionIsRefusedForWrongPassword()
        {
            EngineSettings.Set("EnsemblePassword", "wrong");
            // The refused login surfaces as an exception carrying the service's "Login failed"
            // message.
            Exception refused = Assert.ThrowsAny<Exception>(() => AddTask(Set("TaskName", "<AsciiMergeDataType Text=\"x\"/>")));
            Assert.Contains("Login failed", refused.Message);
            // No task reaches the server once login fails.
            Assert.Empty(tasks.Tasks);
        }

        [Fact]
        public void J39_PermissionsAreAddedToGroupAndBlogCategoriesListed()
        {
            // Three steps share one workflow's data: the login step stores its session under
            // "session", and the last step binds sessionID to that variable.
            Workflow flow = Flow.Run("<workflow><step component=\"RulesDataServiceDynamicService.LoginUserComponent, RulesDataServiceDynamicService\">"
                + Set("Url", baseUrl + "/Userman/Userman.asmx") + Set("userEmail", "ann@example.org") + Set("password", "ann-secret") + Set("Result", "session")
                + "</step><step component=\"SD.Components.ServiceCalls.AddPermissionsToGroupComponent, SD.Components\">"
                + Set("TargetGroupName", "Change Board") + Set("PermissionsToAdd", "<item>Change.Approve</item>")
                + "</step><step component=\"SD.Components.ServiceCalls.GetAllBlogCategoriesComponent, SD.Components\">"
                + Set("Url", baseUrl + "/Articles/Articles.asmx") + "<set name=\"sessionID\" variable=\"session\"/>" + Set("Result", "categories") + "</step></workflow>");
            Assert.Equal(new[] { "Service Desk News", "How-To Guides", "Planned Outages" }, ((BlogCategory[])flow.Data["categories"]).Select(c => c.Name));
            // A direct Userman client checks the permission change, separately from the
            // components.
            Userman userman = new Userman { Url = baseUrl + "/Userman/Userman.asmx" };
            UserPermission[] holders = userman.GetUserPermissionByPermissionIDAndRelationshipTypeID((string)flow.Data["session"], "p-change-approve", "rt-member");
            // Only one user holds the permission through the member relationship.
            Assert.Equal(new[] { "u-dan" }, holders.Select(h => h.UserID));
        }

        [Fact]
        public void J42_RuleIsTrueOnlyWhenParticipantHoldsTheRole()
        {
            data["with"] = new ChangeParticipant { Roles = { new ParticipantRole { Name = "Implementer" }, new ParticipantRole { Name = "approver" } } };
            data["without"] = new ChangeParticipant { Roles = { new ParticipantRole { Name = "Implementer" } } };
            string role = Set("Role", "<ParticipantRole><Name>Approver</Name></ParticipantRole>");
            // The rule's outcome is the path name the step returns; "approver" matches "Approver",
            // so role names are compared without regard to case.
            Assert.Equal("True", Flow.Step(data, RuleStep, "<set name=\"Participant\" variable=\"with\"/>" + role));
            Assert.Equal("False", Flow.Step(data, RuleStep, "<set name=\"Participant\" variable=\"without\"/>" + role));
        }

        [Fact]
        public void J43_TextReplacerFormatsVariableAndGivesEmptyForEmptyVariable()
        {
            data["title"] = "disk-full-on-srv1";
            data["empty"] = "";
            data["count"] = 42;
            // Every field uses this formatter with "-" as the text to find; only the first field
            // also sets a replacement.
            const string Replacer = "Type=\"SD.Components.MergeFieldFormatters.TextReplacerFormatter, SD.Components\"><Value Name=\"_findText\">-</Value>";
            HeldTask held = AddTask(Set("TaskName", "<AsciiMergeDataType Text=\"Fix [t] ([e]) [n]\">"
                + "<Field Name=\"t\" " + Replacer + "<Value Name=\"_replaceWith\">_</Value><Value Name=\"variableName\">title</Value></Field>"
                + "<Field Name=\"e\" " + Replacer + "<Value Name=\"variableName\">empty</Value></Field>"
                + "<Field Name=\"n\" " + Replacer + "<Value Name=\"variableName\">count</Value></Field></AsciiMergeDataType>"));
            // Dashes in the title become underscores, the empty variable gives empty text, and the
            // integer prints as "42".
            Assert.Equal("Fix disk_full_on_srv1 () 42", held.Task.Name);
        }
    }
}
