/*
 * Runs the exchange components through Flow.Step against a relational-mapper exchange named per
 * test, checking their outcome strings and the values they leave in the data holder. Test rows are
 * put straight into the exchange as messages. The tests then read results back either from the
 * data holder or by listing the stored objects of a type through Store. The exchange directory is
 * a static setting made once per class, while the exchange name and the data holder are new for
 * each test. Other steps are driven by a directory file named in a setting, or by the shared
 * configuration queue.
 */
using System;
using System.IO;
using System.Linq;
using Brareza.ServiceDesk.Data;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Messaging;
using LogicBase.Core.Messaging.Implementations;
using SD.Components.DB;
using SD.Components.ExchangeComponents.PMSync;
using SD.DataTypesCore.Data.ADSync;
using SD.DataTypesCore.Data.Incident;
using SD.DataTypesCore.Data.Remediation;
using SD.DataTypesCore.Data.RoutingRules;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>Jobs J16–J23: the exchange components on exchanges in a temporary directory.</summary>
    public class ExchangeComponentTests
    {
        /// <summary>
        /// One temporary directory is shared by every test in this class, and a separate exchange
        /// name keeps each test's data apart.
        /// </summary>
        private static readonly string Directory = Path.Combine(Path.GetTempPath(), "exchangetests-" + Guid.NewGuid().ToString("N"));
        private readonly string exchange = "x-" + Guid.NewGuid().ToString("N");
        private readonly IData data = new DataHolder();

        /// <summary>
        /// Runs before the first instance exists, so every exchange opened by these tests lives
        /// under the class's directory.
        /// </summary>
        static ExchangeComponentTests()
        {
            EngineSettings.Set("ExchangeDataDirectory", Directory);
        }

        /// <summary>A blacklist row; no component writes the table.</summary>
        [RelationalTable("ServiceDeskBlackList", "ServiceDeskBlackList_id")]
        private class BlackListedDomain : AbstractRelationalMappingObject
        {
            [RelationalColumn("Domain")]
            public string Domain { get; set; }
        }

        /// <summary>
        /// Looks the exchange up by name on each access. The cast gives access to GetAllObjects,
        /// which the tests use to inspect stored rows directly.
        /// </summary>
        private RelationalMapperExchange Store
        {
            get { return (RelationalMapperExchange)MessageExchangeFactory.GetExchange(exchange); }
        }

        /// <summary>Runs an exchange component (type name under SD.Components.ExchangeComponents); "{x}" is the test's exchange.</summary>
        private string Step(string component, string sets)
        {
            // A name starting with "Alvovio." is taken as a full type name. Any other name is
            // placed under SD.Components.ExchangeComponents, and both are loaded from the
            // SD.Components assembly.
            string type = component.StartsWith("Alvovio.") ? component : "SD.Components.ExchangeComponents." + component;
            return Flow.Step(data, type + ", SD.Components", sets.Replace("{x}", exchange));
        }

        private void Put(params object[] items)
        {
            foreach (object item in items)
            {
                // Each object is wrapped in its own Message, so every item becomes a separate
                // stored row.
                Store.Put(new Message(item));
            }
        }

        private static ProblemTicket Problem(string id, string title, string created, bool resolved, string change = null)
        {
            // The process id is "P" followed by the tracking id, so PM-1 gets "PPM-1". The
            // description is the title followed by " details".
            return new ProblemTicket { TrackingId = id, ProcessId = "P" + id, Title = title, Description = title + " details", CreateDate = DateTime.Parse(created),
                Resolved = resolved, ChangeTicketTrackingId = change };
        }

        private static string[] Ids(object results)
        {
            // Accepts arrays of either ProblemTicket or ProblemSearchResult. Any other element
            // type fails the cast to ProblemSearchResult.
            return ((Array)results).Cast<object>().Select(r => r is ProblemTicket ? ((ProblemTicket)r).TrackingId : ((ProblemSearchResult)r).TrackingId).ToArray();
        }

        [Fact]
        public void J16Problems()
        {
            Put(Problem("PM-1", "Printer jams", "2024-03-01 09:00", false, "CM-7"), Problem("PM-2", "Mail is slow", "2024-03-05 12:00", true),
                Problem("PM-3", "Printer offline", "2024-04-01 08:00", false));
            string range = "<set name='exchangeQueueName'>{x}</set><set name='ResultVariableName'>r</set><set name='firstDate'>2024-03-01T09:00:00</set>";
            // The bounds are exactly PM-1's and PM-2's creation times, and both are expected, so
            // for problems both ends of the range count.
            Assert.Equal("Done", Step("GetProblemsCreatedByDate", range + "<set name='lastDate'>2024-03-05T12:00:00</set>"));
            Assert.Equal(new[] { "PM-1", "PM-2" }, Ids(data["r"]));
            // The window is moved into May, where no problem exists. With MethodCanReturnNull, the
            // outcome is "NoResult" rather than an exception.
            Assert.Equal("NoResult", Step("GetProblemsCreatedByDate", range.Replace("03-01", "05-01") + "<set name='lastDate'>2024-05-02T00:00:00</set><set name='MethodCanReturnNull'>true</set>"));
            string search = "<set name='ExchangeQueueName'>{x}</set><set name='ProblemListVariableName'>r</set>";
            // Plain "Printer" with no wildcards matches PM-1 and PM-3. Neither is resolved.
            Assert.Equal("Problems Found", Step("SearchProblemsByNameAndDescription", search + "<set name='NameSearchText'>Printer</set>"));
            Assert.Equal(new[] { "PM-1", "PM-3" }, Ids(data["r"]));
            // PM-2 matches the description text but is resolved, so it is left out unless
            // IncludeSatisfied is set.
            Assert.Equal("Problems Not Found", Step("SearchProblemsByNameAndDescription", search + "<set name='DescriptionSearchText'>Mail</set>"));
            Assert.Equal("Problems Found", Step("SearchProblemsByNameAndDescription", search + "<set name='DescriptionSearchText'>Mail</set><set name='IncludeSatisfied'>true</set>"));
            Assert.Equal(new[] { "PM-2" }, Ids(data["r"]));
            string x = "<set name='ExchangeConnectionString'>{x}</set>";
            // PM-1 is the only problem linked to CM-7. A change with no linked problem gives "Data
            // Not Found".
            Assert.Equal("Data Found", Step("FindProblemsRelatedToChange", x + "<set name='ChangeProcessTrackingID'>CM-7</set><set name='ResultName'>r</set>"));
            Assert.Equal(new[] { "PM-1" }, Ids(data["r"]));
            Assert.Equal("Data Not Found", Step("FindProblemsRelatedToChange", x + "<set name='ChangeProcessTrackingID'>CM-8</set><set name='ResultName'>r</set>"));
            Assert.Equal("Found", Step("GetProblemByTrackingID", x + "<set name='ProblemProcessTrackingID'>PM-2</set><set name='ResultObjectVariable'>p</set>"));
            Assert.True(((ProblemTicket)data["p"]).Resolved);
            Assert.Equal("Not Found", Step("GetProblemByTrackingID", x + "<set name='ProblemProcessTrackingID'>PM-9</set><set name='ResultObjectVariable'>p</set>"));
            string advanced = x + "<set name='SearchByProcessID'>false</set><set name='SearchByName'>true</set><set name='NameQueryType'>Contains</set><set name='ResultVariable'>r</set>";
            // A Contains search for "i" also hits "Mail is slow", but SearchOpenProblems drops the
            // resolved PM-2.
            Assert.Equal("Found", Step("SearchProblemAdvanced", advanced + "<set name='ProblemNameValue'>i</set><set name='SearchOpenProblems'>true</set>"));
            Assert.Equal(new[] { "PM-1", "PM-3" }, Ids(data["r"]));
            Assert.Equal("Not Found", Step("SearchProblemAdvanced", advanced + "<set name='ProblemNameValue'>Mail</set><set name='SearchOpenProblems'>true</set>"));
        }

        [Fact]
        public void SearchWithoutTextKeepsResolvedOut()
        {
            Put(Problem("PM-1", "Printer jams", "2024-03-01", false), Problem("PM-2", "Mail is slow", "2024-03-05", true));
            string search = "<set name='ExchangeQueueName'>{x}</set><set name='ProblemListVariableName'>r</set>";
            // With no search text, the test expects only the unresolved PM-1.
            Step("SearchProblemsByNameAndDescription", search);
            Assert.Equal(new[] { "PM-1" }, Ids(data["r"]));
            // IncludeSatisfied admits PM-2 as well, and ResultCountLimit 1 cuts the result to one
            // row.
            Step("SearchProblemsByNameAndDescription", search + "<set name='IncludeSatisfied'>true</set><set name='ResultCountLimit'>1</set>");
            Assert.Single((ProblemSearchResult[])data["r"]);
        }

        [Fact]
        public void J17LinkRecords()
        {
            Put(new ServiceDeskIncident { TrackingId = "IM-1" }, Problem("PM-1", "Printer jams", "2024-03-01", false, "CM-7"));
            string x = "<set name='ExchangeConnectionString'>{x}</set>";
            // The link is written onto the incident's ProblemTicketTrackingId, so the check reads
            // the incident back, not the problem.
            Step("AddIncidentIDtoProblem", x + "<set name='ProblemTrackingID'>PM-1</set><set name='IncidentTrackingID'>IM-1</set>");
            // Exactly one incident and one problem are stored, so element 0 is the row under test.
            Assert.Equal("PM-1", ((ServiceDeskIncident)Store.GetAllObjects(typeof(ServiceDeskIncident)).GetValue(0)).ProblemTicketTrackingId);
            Step("AddProblemTaskIDToProblem", x + "<set name='ProblemTrackingID'>PM-1</set><set name='ProblemTaskID'>T-1</set>");
            Assert.Equal("T-1", ((ProblemTicket)Store.GetAllObjects(typeof(ProblemTicket)).GetValue(0)).TaskId);
            // The problem is located through its change link CM-7, and its TaskId is overwritten
            // with T-2.
            Step("AddChangeIDtoProblem", x + "<set name='ChangeTrackingID'>CM-7</set><set name='ProblemTaskID'>T-2</set>");
            Assert.Equal("T-2", ((ProblemTicket)Store.GetAllObjects(typeof(ProblemTicket)).GetValue(0)).TaskId);
        }

        [Fact]
        public void J18IncidentTemplates()
        {
            IncidentTemplate printer = new IncidentTemplate { TemplateName = "Printer", IncidentName = "Printer broken", Priority = "High" };
            Put(printer, new IncidentTemplate { TemplateName = "Mail", IncidentName = "Mail down" });
            string search = "<set name='ExchangeConnectionString'>{x}</set><set name='ResultVariable'>t</set><set name='NameValue'>Printer</set>";
            Assert.Equal("Found", Step("SearchIncidentTemplates", search));
            Assert.Equal("Printer broken", ((IncidentTemplate[])data["t"]).Single().IncidentName);
            // Put is expected to assign PrimaryKeyID to the template object, which then serves as
            // the delete key.
            string delete = "<set name='ExchangeConnectionString'>{x}</set><set name='TemplateToDelete'>" + printer.PrimaryKeyID + "</set>";
            Assert.Equal("Found", Step("DeleteIncidentTemplate", delete));
            Assert.Equal("Not Found", Step("DeleteIncidentTemplate", delete));
            Assert.Equal("Not Found", Step("SearchIncidentTemplates", search));
            // The Mail template is untouched, so exactly one template remains.
            Assert.Single(Store.GetAllObjects(typeof(IncidentTemplate)));
        }

        [Fact]
        public void J19SubTaskTemplates()
        {
            string x = "<set name='ExchangeConnectionString'>{x}</set>";
            // On an empty exchange, the read reports "Not Found".
            Assert.Equal("Not Found", Step("GetSubTaskTemplates", x + "<set name='ResultVariable'>t</set>"));
            // The variable "tpl" has not been set yet, so saving reports "Failure" instead of
            // storing anything.
            Assert.Equal("Failure", Step("SaveSubTaskTemplates", x + "<set name='SubTaskTemplateToStore' variable='tpl'/>"));
            data["tpl"] = new SubTaskTemplate { Name = "Replace toner", Assignee = "Desk" };
            Assert.Equal("Success", Step("SaveSubTaskTemplates", x + "<set name='SubTaskTemplateToStore' variable='tpl'/>"));
            Assert.Equal("Found", Step("GetSubTaskTemplates", x + "<set name='ResultVariable'>t</set>"));
            Assert.Equal("Replace toner", ((SubTaskTemplate[])data["t"]).Single().Name);
        }

        [Fact]
        public void J20RoutingCategoriesBlacklist()
        {
            // Routing rules, category mappings and a blacklist row are stored together, and each
            // read below sees only its own table.
            Put(new RoutingRulesORM { CategoryName = "Hardware", QueueName = "Desk" }, new RoutingRulesORM { CategoryName = "Mail", QueueName = "Messaging" },
                new CategoryMappingORM { CategoryName = "hw", ServiceDeskCategory = "Hardware" }, new BlackListedDomain { Domain = "spam.example" });
            string x = "<set name='ExchangeConnectionString'>{x}</set>";
            Assert.Equal("Found", Step("GetRoutingRules", x + "<set name='RoutingRulesListVariableName'>r</set>"));
            // Queue names are expected in insertion order.
            Assert.Equal(new[] { "Desk", "Messaging" }, ((GetRoutingRulesResult[])data["r"]).Select(r => r.QueueName).ToArray());
            // The delete clears every routing rule. A second delete then finds nothing, and a read
            // after that reports "Not Found".
            Assert.Equal("Found", Step("DeleteRoutingRules", x));
            Assert.Equal("Not Found", Step("DeleteRoutingRules", x));
            Assert.Equal("Not Found", Step("GetRoutingRules", x));
            Assert.Equal("Found", Step("GetServiceDeskCategoryMappings", x + "<set name='CategoryMappingListVariableName'>m</set>"));
            Assert.Equal("Hardware", ((CategoryMappingResult[])data["m"]).Single().ServiceDeskCategory);
            Assert.Equal("Found", Step("DeleteCategoryMappings", x));
            Assert.Equal("Not Found", Step("GetServiceDeskCategoryMappings", x));
            Assert.Equal("Found", Step("GetBlackListedDomains", x + "<set name='BlackListedDomainsListVariableName'>b</set>"));
            Assert.Equal("spam.example", ((BlackListSearchResult[])data["b"]).Single().Domain);
        }

        [Fact]
        public void J21RemediationRequests()
        {
            RemediationRequest request = new RemediationRequest { ExternalReferenceId = "EXT-1", IncidentTrackingId = "IM-1", Description = "Reinstall agent" };
            // EXT-2 is a second request that the delete below must leave in place.
            Put(request, new RemediationRequest { ExternalReferenceId = "EXT-2" });
            string get = "<set name='StorageQueueName'>{x}</set><set name='ExternalReferenceId'>EXT-1</set>";
            // The result goes to the variable "RemediationRequest", because no result variable is
            // passed.
            Step("Alvovio.Workflow.Integrations.CCS.Remediation.Core.Components.GetRemediationRequestByExternalReferenceIdComponent", get);
            Assert.Equal("IM-1", ((RemediationRequest)data["RemediationRequest"]).IncidentTrackingId);
            string delete = "<set name='StorageQueueName'>{x}</set><set name='RemediationRequestId'>" + request.PrimaryKeyID + "</set>";
            Step("Remediation.DeleteRemediationRequestComponent", delete);
            // A second delete of the same key is run without an assertion, so it is only required
            // not to throw.
            Step("Remediation.DeleteRemediationRequestComponent", delete);
            // A lookup of the deleted request is expected to throw exactly Exception.
            Assert.Throws<Exception>(() => Step("Alvovio.Workflow.Integrations.CCS.Remediation.Core.Components.GetRemediationRequestByExternalReferenceIdComponent", get));
            // Only EXT-2 remains.
            Assert.Single(Store.GetAllObjects(typeof(RemediationRequest)));
        }

        [Fact]
        public void J22SyncQueue()
        {
            string x = "<set name='Exchange'>{x}</set>";
            data["user"] = new LogicBase.Core.Ensemble.UserMan.UserInfo { UserID = "u1", PrimaryEmail = "ann@example.org" };
            // Each step below queues one sync message of its own type. Two are RemoveUser
            // messages, for u2 and then u3.
            Step("PMSync.AddUserSyncMessage", x + "<set name='UserToAdd' variable='user'/><set name='GroupsForUser'><item>Desk</item><item>Admins</item></set>");
            Step("PMSync.UpdateUserSyncMessage", x + "<set name='UserToUpdate' variable='user'/>");
            Step("PMSync.AddGroupSyncMessage", x + "<set name='GroupToAdd'><Group><GroupID>g1</GroupID><GroupName>Desk</GroupName></Group></set>");
            Step("PMSync.RemoveUserSyncMessage", x + "<set name='UserIDToRemove'>u2</set>");
            Step("PMSync.RemoveUserSyncMessage", x + "<set name='UserIDToRemove'>u3</set>");
            Step("PMSync.RemoveGroupSyncMessage", x + "<set name='GroupIDToRemove'>g2</set>");
            Step("PMSync.ModifyGroupMembershipsSyncMessage", x + "<set name='GroupIDToModify'>g1</set><set name='UserIDsInGroup'><item>u1</item></set>");
            // The count is filtered by DataType, so only the two RemoveUser messages are counted
            // among all the queued types. It is stored as a long.
            string count = x + "<set name='Result'>n</set><set name='DataType'>SD.DataTypesCore.Data.ADSync.RemoveUser, SD.Components</set>";
            Step("PMSync.GetSyncMessasgeCount", count);
            Assert.Equal(2L, data["n"]);
            string get = x + "<set name='Result'>m</set><set name='DataType'>SD.DataTypesCore.Data.ADSync.RemoveUser, SD.Components</set>";
            // Without PopMessages, the read leaves the messages queued, which the unchanged count
            // below confirms.
            Step("PMSync.GetSyncMessasges", get);
            Assert.Equal(new[] { "u2", "u3" }, ((RemoveUser[])data["m"]).Select(m => m.UserID).ToArray());
            Step("PMSync.GetSyncMessasgeCount", count);
            Assert.Equal(2L, data["n"]);
            // PopMessages with MaxCount 1 takes the oldest message, u2, off the queue, leaving a
            // count of 1.
            Step("PMSync.GetSyncMessasges", get + "<set name='PopMessages'>true</set><set name='MaxCount'>1</set>");
            Assert.Equal(new[] { "u2" }, ((RemoveUser[])data["m"]).Select(m => m.UserID).ToArray());
            Step("PMSync.GetSyncMessasgeCount", count);
            Assert.Equal(1L, data["n"]);
            Step("PMSync.GetSyncMessasges", get.Replace("RemoveUser", "AddUser"));
            // The groups passed as items to AddUserSyncMessage come back in the same order on the
            // AddUser message.
            Assert.Equal(new[] { "Desk", "Admins" }, ((AddUser[])data["m"]).Single().UserData.Groups);
            // Registers the exchange as an SQL exchange with the given connection string. The
            // entry is then read from the "LBQ_Local_Defaults" configuration in the config queue.
            Step("PMSync.CreateADSyncMessageExchange", "<set name='AdToPMSyncExchangeName'>{x}</set><set name='DbConnectionString'>Data Source=127.0.0.1</set>");
            ExchangeConfiguration config = (ExchangeConfiguration)MessageExchangeFactory.GetExchange(Alvovio.SymQ.SymQConstants.Q_CONFIG).Get("LBQ_Local_Defaults").PayLoad;
            Assert.Equal("Data Source=127.0.0.1", config.SqlExchanges.Single(c => c.Name == exchange).ConnectionString);
            // Only required to complete without throwing on this exchange.
            Step("FixMappedAdGroupsComponent", "<set name='ExchangeConnectionString'>{x}</set>");
        }

        [Fact]
        public void J23DirectoryGroups()
        {
            string file = Path.Combine(Path.GetTempPath(), "directory-" + Guid.NewGuid().ToString("N") + ".xml");
            // Two groups are listed under example.local. empty.local has no groups, and
            // other.local is absent from the file.
            File.WriteAllText(file, "<directory><domain name='example.local'><group name='Desk' distinguishedName='CN=Desk,OU=Groups,DC=example,DC=local'/>"
                + "<group name='Admins' distinguishedName='CN=Admins,CN=Builtin,DC=example,DC=local'/></domain><domain name='empty.local'/></directory>");
            EngineSettings.Set("DirectoryDataFile", file);
            string step = "PMSync.GetGroupsWithUSNChanged";
            Assert.Equal("Found", Step(step, "<set name='Domain'>example.local</set><set name='OutputVariableName'>g</set>"));
            Assert.Equal(new[] { "Desk", "Admins" }, ((GroupWithUSNChanged[])data["g"]).Select(g => g.Group).ToArray());
            // The file gives no USN value, and the test expects -1 for the first group.
            Assert.Equal(-1L, ((GroupWithUSNChanged[])data["g"])[0].USNChanged);
            // A known domain with no groups reports "Not Found".
            Assert.Equal("Not Found", Step(step, "<set name='Domain'>empty.local</set>"));
            // A domain missing from the file reports "Error", and the message goes to the variable
            // "ErrorMessage".
            Assert.Equal("Error", Step(step, "<set name='Domain'>other.local</set>"));
            Assert.Contains("could not be contacted", (string)data["ErrorMessage"]);
        }
    }
}
