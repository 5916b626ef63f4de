/*
 * Runs each database component through Flow.Step against a relational-mapper exchange that is
 * private to the test, and checks both the outcome string and the value left in the shared data
 * holder. Incidents go in through the InsertOrUpdateIncident component, while change requests are
 * put straight into the exchange by PutChanges. Each component reads its inputs from an XML "set"
 * string in which "{x}" is replaced by the exchange name. Outcome names differ between components
 * ("Found", "Data Found", "Done", "Changes Found"), so each assertion uses the literal that
 * component is expected to return. Some components take ExchangeConnectionString and others take
 * exchangeQueueName.
 */
using System;
using System.IO;
using Brareza.ServiceDesk.Data;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Messaging;
using SD.Components.DB;
using SD.DataTypesCore.Data.Change;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>Jobs J11–J15: the DB components on a relational-mapper exchange in a temporary directory.</summary>
    public class DbTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own exchange name and
        /// never sees rows written by another test.
        /// </summary>
        private readonly string exchange = "db-" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Carries component inputs and outputs between steps; a component's result variable is
        /// read back from here by name.
        /// </summary>
        private readonly IData data = new DataHolder();

        /// <summary>
        /// A static constructor runs once, before the first instance is built, so the exchange
        /// directory setting is in place before any exchange is opened.
        /// </summary>
        static DbTests()
        {
            EngineSettings.Set("ExchangeDataDirectory", Path.Combine(Path.GetTempPath(), "dbtests-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>Runs a DB component; "{x}" in the sets is the test's exchange name.</summary>
        private string Step(string component, string sets)
        {
            // Component type names are resolved as "SD.Components.DB.<component>, SD.Components".
            // The returned string is the outcome that the assertions compare.
            return Flow.Step(data, "SD.Components.DB." + component + ", SD.Components", sets.Replace("{x}", exchange));
        }

        private void Insert(params ServiceDeskIncident[] incidents)
        {
            // The array stays in data["new"] after the step, and a later test reads PrimaryKeyID
            // from it, which only works if the component fills the key in on these same instances.
            data["new"] = incidents;
            Step("InsertOrUpdateIncident", "<set name='ExchangeConnectionString'>{x}</set><set name='ItemsToInsert' variable='new'/>");
        }

        private static ServiceDeskIncident Incident(string id, string name, string created)
        {
            // DateTime.Parse reads the ISO-style strings passed in, with or without a time of day,
            // such as "2024-03-01 09:00:00".
            return new ServiceDeskIncident { TrackingId = id, Name = name, CreateDate = DateTime.Parse(created) };
        }

        private void PutChanges()
        {
            // Bypasses the DB components and writes change data directly to the exchange, so the
            // change tests have fixed rows to query.
            IMessageExchange store = MessageExchangeFactory.GetExchange(exchange);
            // CM-7 is open, is marked as a template and has only a scheduled date.
            store.Put(new Message(new ChangeRequest { ChangeRequestId = "101", TicketId = "T-101", TrackingId = "CM-7", ProcessId = "P-7", Title = "Replace printer",
                Description = "new model", IsAvailableAsTemplate = true, ScheduledDate = new DateTime(2024, 4, 2, 10, 0, 0) }));
            // CM-8 is done and has an implementation end date, so it is expected to match
            // completed-date searches and to be left out of open-change searches.
            store.Put(new Message(new ChangeRequest { ChangeRequestId = "102", TicketId = "T-102", TrackingId = "CM-8", ProcessId = "P-8", Title = "Upgrade mail",
                Description = "faster server", ChangeDone = true, ScheduledDate = new DateTime(2024, 4, 10), ImplementationEndDate = new DateTime(2024, 4, 11, 18, 0, 0) }));
            store.Put(new Message(new RecurringChangeRequest { Name = "Monthly patching", ChangeTrackingId = "CM-8", Recurrence = "Monthly" }));
        }

        [Fact]
        public void J11IncidentReads()
        {
            // IM-1 and IM-3 share the grouping "Hardware", and IM-1 and IM-2 share a submitter,
            // which gives the distinct and per-submitter reads below something to tell apart.
            Insert(new ServiceDeskIncident { TrackingId = "IM-1", Grouping = "Hardware", SubmitterEmail = "ann@example.org" },
                new ServiceDeskIncident { TrackingId = "IM-2", Name = "Mail is slow", Grouping = "Software", SubmitterEmail = "ann@example.org", CloseCode = "Fixed" },
                new ServiceDeskIncident { TrackingId = "IM-3", Grouping = "Hardware", SubmitterEmail = "bob@example.org" });
            // On "Found", the incident is stored in the variable named by ResultVariable.
            Assert.Equal("Found", Step("GetIncidentByTrackingID", "<set name='ExchangeConnectionString'>{x}</set><set name='TrackingID'>IM-2</set><set name='ResultVariable'>found</set>"));
            Assert.Equal("Mail is slow", ((ServiceDeskIncident)data["found"]).Name);
            // An unknown tracking id gives "Not Found" rather than an exception.
            Assert.Equal("Not Found", Step("GetIncidentByTrackingID", "<set name='ExchangeConnectionString'>{x}</set><set name='TrackingID'>IM-9</set><set name='ResultVariable'>found</set>"));
            // IM-2 has a close code, so the outcome is "true" and the code is copied into the
            // variable named by ClosedCodeVariableName.
            Assert.Equal("true", Step("IsIncidentClosed", "<set name='ExchangeConnectionString'>{x}</set><set name='IncidentTrackingID'>IM-2</set><set name='ClosedCodeVariableName'>code</set>"));
            Assert.Equal("Fixed", data["code"]);
            // ClosedCodeVariableName is left out here, and IM-1 has no close code, so only the
            // outcome is checked.
            Assert.Equal("false", Step("IsIncidentClosed", "<set name='ExchangeConnectionString'>{x}</set><set name='IncidentTrackingID'>IM-1</set>"));
            string last = "<set name='ExchangeConnectionString'>{x}</set><set name='SubmitterToFind'>ann@example.org</set><set name='ResultVariable'>last</set>";
            // Without a count, both of this submitter's incidents come back as tracking ids. IM-3
            // belongs to another submitter and is left out.
            Assert.Equal("Found", Step("GetLastXIncidentsBySubmitter", last));
            Assert.Equal(new[] { "IM-1", "IM-2" }, (string[])data["last"]);
            // With NumberOfIncidentsToFind set to 1, the test expects only IM-2, the
            // later-inserted of the two.
            Step("GetLastXIncidentsBySubmitter", last + "<set name='NumberOfIncidentsToFind'>1</set>");
            Assert.Equal(new[] { "IM-2" }, (string[])data["last"]);
            // Three incidents carry two distinct groupings, so the expected result has two entries
            // and no duplicate "Hardware".
            Assert.Equal("Found", Step("GetAllIncidentGroupings", "<set name='ExchangeConnectionString'>{x}</set><set name='ResultObjectVariable'>groups</set>"));
            Assert.Equal(new[] { "Hardware", "Software" }, (string[])data["groups"]);
        }

        [Fact]
        public void J12IncidentSearches()
        {
            // IM-2 carries change, problem and close data plus process id SD-10. IM-1 carries only
            // SD-1, a prefix of SD-10, which tests exact process-id matching below.
            ServiceDeskIncident linked = Incident("IM-2", "Printer offline", "2024-03-05");
            linked.ChangeTicketTrackingId = "CM-7";
            linked.ProblemTicketTrackingId = "PM-3";
            linked.CloseCode = "Fixed";
            linked.ProcessId = "SD-10";
            ServiceDeskIncident first = Incident("IM-1", "Printer jams", "2024-03-01");
            first.ProcessId = "SD-1";
            Insert(first, linked);
            // Finds incidents by their change link and returns IncidentSearchResult rows under
            // ResultName.
            Assert.Equal("Data Found", Step("FindIncidentsRelatedToChange", "<set name='ExchangeConnectionString'>{x}</set><set name='ChangeProcessTrackingID'>CM-7</set><set name='ResultName'>r</set>"));
            Assert.Equal("IM-2", ((IncidentSearchResult[])data["r"])[0].TrackingId);
            // No ResultName is given, so on success the rows are read from the variable
            // "IncidentsFound".
            Assert.Equal("Not Found", Step("FindIncidentsByProblem", "<set name='ExchangeConnectionString'>{x}</set><set name='ProblemTicketTrackingId'>PM-4</set>"));
            Assert.Equal("Found", Step("FindIncidentsByProblem", "<set name='ExchangeConnectionString'>{x}</set><set name='ProblemTicketTrackingId'>PM-3</set>"));
            Assert.Single((IncidentSearchResult[])data["IncidentsFound"]);
            // The lower-case "%printer%" pattern is expected to match "Printer". IM-2's name
            // matches as well, yet the test expects IM-1 alone.
            Assert.Equal("Data Found", Step("SearchIncidentsByNameAndDescription", "<set name='ExchangeConnectionString'>{x}</set><set name='NameSearchText'>%printer%</set>"
                + "<set name='DescriptionSearchText'>%printer%</set><set name='ResultName'>r</set>"));
            Assert.Equal("IM-1", ((IncidentSearchResult[])data["r"])[0].TrackingId);
            Assert.Single((IncidentSearchResult[])data["r"]);
            // This component takes exchangeQueueName instead of ExchangeConnectionString and
            // reports "Done". Both incidents fall inside the window.
            Assert.Equal("Done", Step("GetIncidentsCreatedByDate", "<set name='exchangeQueueName'>{x}</set><set name='firstDate'>2024-03-01T00:00:00</set>"
                + "<set name='lastDate'>2024-03-06T00:00:00</set><set name='ResultVariableName'>r</set>"));
            Assert.Equal(2, ((IncidentSearchResult[])data["r"]).Length);
            string search = "<set name='ExchangeConnectionString'>{x}</set><set name='SearchByProcessID'>false</set><set name='SearchByName'>true</set>"
                + "<set name='NameQueryType'>StartsWith</set><set name='IncidentNameValue'>Printer</set><set name='ResultVariable'>r</set>";
            // A name search of the StartsWith kind for "Printer", with process-id search switched
            // off, matches both incidents.
            Assert.Equal("Found", Step("SearchIncident", search));
            Assert.Equal(2, ((ServiceDeskIncident[])data["r"]).Length);
            // Adding SearchOpenIncidents is expected to put the incident without a close code,
            // IM-1, first.
            Assert.Equal("Found", Step("SearchIncident", search + "<set name='SearchOpenIncidents'>true</set>"));
            Assert.Equal("IM-1", ((ServiceDeskIncident[])data["r"])[0].TrackingId);
            // With only ProcessIDValue given, exactly IM-1 is expected, so "SD-10" must not match
            // "SD-1" as a prefix.
            Assert.Equal("Found", Step("SearchIncident", "<set name='ExchangeConnectionString'>{x}</set><set name='ProcessIDValue'>SD-1</set><set name='ResultVariable'>r</set>"));
            Assert.Equal("IM-1", Assert.Single((ServiceDeskIncident[])data["r"]).TrackingId);
        }

        [Fact]
        public void J13IncidentWrites()
        {
            Insert(Incident("IM-1", "Printer jams", "2024-03-01"));
            string id = "<set name='ExchangeConnectionString'>{x}</set><set name='IncidentTrackingID'>IM-1</set>";
            // The three link steps each write one field onto the same incident, and one read
            // afterwards checks all three.
            Step("AddIncidentTaskIDToIncident", id + "<set name='IncidentTaskID'>T-9</set>");
            Step("AddChangeIDtoIncident", id + "<set name='ChangeTrackingID'>CM-7</set>");
            Step("AddProblemIDToIncident", id + "<set name='ProblemTrackingID'>PM-3</set>");
            string get = "<set name='ExchangeConnectionString'>{x}</set><set name='TrackingID'>IM-1</set><set name='ResultVariable'>found</set>";
            Step("GetIncidentByTrackingID", get);
            ServiceDeskIncident found = (ServiceDeskIncident)data["found"];
            Assert.Equal(new[] { "T-9", "CM-7", "PM-3" }, new[] { found.TaskId, found.ChangeTicketTrackingId, found.ProblemTicketTrackingId });
            found.Name = "Printer jams again";
            // Re-inserting the fetched incident is expected to update it in place. The remove
            // checks below see exactly one row for IM-1.
            Insert(found);
            Step("GetIncidentByTrackingID", get);
            Assert.Equal("Printer jams again", ((ServiceDeskIncident)data["found"]).Name);
            string remove = "<set name='ExchangeConnectionString'>{x}</set><set name='ObjectToRemove' variable='found'/>";
            // The first removal reports "Found" and a second removal of the same object reports
            // "Not Found".
            Assert.Equal("Found", Step("RemoveIncident", remove));
            Assert.Equal("Not Found", Step("RemoveIncident", remove));
            Insert(Incident("IM-2", "Mail", "2024-03-02"));
            string byId = "<set name='ExchangeConnectionString'>{x}</set><set name='ObjectId' variable='key'/>";
            // Insert replaced data["new"] with the IM-2 array, so element 0 is IM-2 and its key is
            // the one assigned during that insert.
            data["key"] = ((ServiceDeskIncident[])data["new"])[0].PrimaryKeyID;
            Assert.Equal("Found", Step("RemoveIncidentByID", byId));
            Assert.Equal("Not Found", Step("RemoveIncidentByID", byId));
            // Swapping the tracking id in the query confirms that removal by key also made IM-2
            // unreadable by tracking id.
            Assert.Equal("Not Found", Step("GetIncidentByTrackingID", get.Replace("IM-1", "IM-2")));
        }

        [Fact]
        public void J14ChangeReads()
        {
            PutChanges();
            string x = "<set name='ExchangeConnectionString'>{x}</set>";
            Assert.Equal("Found", Step("GetChangeByTrackingID", x + "<set name='TrackingID'>CM-8</set><set name='ResultVariable'>c</set>"));
            Assert.Equal("Upgrade mail", ((ChangeRequest)data["c"]).Title);
            // Looks a change up by ProcessId rather than by tracking id. P-7 belongs to CM-7.
            Assert.Equal("Found", Step("GetChangeByProcessID", x + "<set name='ProcessID'>P-7</set><set name='ResultVariable'>c</set>"));
            Assert.Equal("CM-7", ((ChangeRequest)data["c"]).TrackingId);
            // Only CM-7 has IsAvailableAsTemplate set.
            Assert.Equal("Found", Step("GetAllChangesAvailableAsTemplate", x + "<set name='ResultVariable'>c</set>"));
            Assert.Equal("CM-7", ((ChangeRequest[])data["c"])[0].TrackingId);
            Assert.Equal("Found", Step("GetAllRecurringChanges", x + "<set name='ResultVariable'>c</set>"));
            Assert.Equal("Monthly", ((RecurringChangeRequest[])data["c"])[0].Recurrence);
            string q = "<set name='exchangeQueueName'>{x}</set><set name='ResultVariableName'>c</set>";
            // These components return ChangeRequestSearchResult objects rather than ChangeRequest.
            // Here the lookup is by ChangeRequestId "102".
            Assert.Equal("Done", Step("GetChangeRequestById", q + "<set name='changeRequestId'>102</set>"));
            Assert.Equal("CM-8", ((ChangeRequestSearchResult)data["c"]).TrackingId);
            Assert.Equal("Done", Step("GetChangeRequestByTicketId", q + "<set name='ticketId'>T-101</set>"));
            Assert.Equal("CM-7", ((ChangeRequestSearchResult)data["c"]).TrackingId);
            // With MethodCanReturnNull set, a ticket id that matches nothing yields "NoResult"
            // instead of an exception.
            Assert.Equal("NoResult", Step("GetChangeRequestByTicketId", q + "<set name='ticketId'>T-999</set><set name='MethodCanReturnNull'>true</set>"));
            // CM-8 has ChangeDone set, so CM-7 is expected first among the incomplete changes.
            Assert.Equal("Done", Step("GetAllChangesNotComplete", q));
            Assert.Equal("CM-7", ((ChangeRequestSearchResult[])data["c"])[0].TrackingId);
            // Only CM-8 has an implementation end date, and it lies inside the April window.
            Assert.Equal("Done", Step("GetChangesByDateCompleted", q + "<set name='firstDate'>2024-04-01T00:00:00</set><set name='lastDate'>2024-04-30T00:00:00</set>"));
            Assert.Equal("CM-8", ((ChangeRequestSearchResult[])data["c"])[0].TrackingId);
            // CM-7's scheduled date lies inside the window, and CM-8's lies after lastDate.
            Assert.Equal("Done", Step("GetChangesByDateScheduled", q + "<set name='firstDate'>2024-04-01T00:00:00</set><set name='lastDate'>2024-04-05T00:00:00</set>"));
            Assert.Equal("CM-7", ((ChangeRequestSearchResult[])data["c"])[0].TrackingId);
            // Both patterns hit CM-7, one on its title and one on its description. The test
            // expects exactly that single row and the outcome "Changes Found".
            Assert.Equal("Changes Found", Step("SearchChangesByNameAndDescription", "<set name='ExchangeQueueName'>{x}</set><set name='NameSearchText'>%printer%</set>"
                + "<set name='DescriptionSearchText'>%model%</set><set name='ChangeListVariableName'>c</set>"));
            Assert.Equal("CM-7", ((ChangeRequestSearchResult[])data["c"])[0].TrackingId);
            Assert.Single((ChangeRequestSearchResult[])data["c"]);
            // The lower-case "p-8" is expected to match ProcessId "P-8", so process-id matching
            // here ignores case.
            Assert.Equal("Found", Step("SearchChangesAdvanced", x + "<set name='ProcessIDValue'>p-8</set><set name='ResultVariable'>c</set>"));
            Assert.Equal("CM-8", ((ChangeRequest[])data["c"])[0].TrackingId);
            // CM-8 is done, so adding the open-changes filter leaves nothing.
            Assert.Equal("Not Found", Step("SearchChangesAdvanced", x + "<set name='ProcessIDValue'>p-8</set><set name='SearchOpenChanges'>true</set><set name='ResultVariable'>c</set>"));
        }

        [Fact]
        public void J15ChangeWrites()
        {
            PutChanges();
            // Records TASK-1 on CM-7, located by its tracking id passed as
            // changeRequestWorkflowId.
            Assert.Equal("Done", Step("AddChangeTaskIdToChangeComponent", "<set name='exchangeQueueName'>{x}</set><set name='changeTaskId'>TASK-1</set>"
                + "<set name='changeRequestWorkflowId'>CM-7</set>"));
            // The release task id is expected to land in the same TaskIdOfImplementationAction
            // field that the change-task step writes.
            Step("AddReleaseTaskIDToChangeTicket", "<set name='ExchangeConnectionString'>{x}</set><set name='ChangeProcessTrackingID'>CM-8</set><set name='ReleaseTaskID'>REL-2</set>");
            Step("GetChangeByTrackingID", "<set name='ExchangeConnectionString'>{x}</set><set name='TrackingID'>CM-7</set><set name='ResultVariable'>c</set>");
            Assert.Equal("TASK-1", ((ChangeRequest)data["c"]).TaskIdOfImplementationAction);
            Step("GetChangeByTrackingID", "<set name='ExchangeConnectionString'>{x}</set><set name='TrackingID'>CM-8</set><set name='ResultVariable'>c</set>");
            Assert.Equal("REL-2", ((ChangeRequest)data["c"]).TaskIdOfImplementationAction);
        }

        [Fact]
        public void DateRangeBoundsAndNullResults()
        {
            // The two creation times are used exactly as the bounds of the window below, which
            // tests how each end is treated.
            Insert(Incident("IM-1", "first", "2024-03-01 09:00:00"), Incident("IM-2", "last", "2024-03-05 12:00:00"));
            string range = "<set name='exchangeQueueName'>{x}</set><set name='firstDate'>2024-03-01T09:00:00</set><set name='ResultVariableName'>r</set>";
            // firstDate equals IM-1's creation time and lastDate equals IM-2's. The test expects
            // IM-1 alone, so the start is included and the end is not.
            Step("GetIncidentsCreatedByDate", range + "<set name='lastDate'>2024-03-05T12:00:00</set>");
            Assert.Equal("IM-1", ((IncidentSearchResult[])data["r"])[0].TrackingId);
            Assert.Single((IncidentSearchResult[])data["r"]);
            // Replacing "03-01" moves firstDate into April, where no incident exists. With
            // MethodCanReturnNull, the outcome is "NoResult".
            Assert.Equal("NoResult", Step("GetIncidentsCreatedByDate", range.Replace("03-01", "04-01") + "<set name='lastDate'>2024-04-05T00:00:00</set><set name='MethodCanReturnNull'>true</set>"));
            // The same empty window without MethodCanReturnNull is expected to throw.
            // Assert.Throws<Exception> requires exactly Exception, not a derived type.
            Assert.Throws<Exception>(() => Step("GetIncidentsCreatedByDate", range.Replace("03-01", "04-01") + "<set name='lastDate'>2024-04-05T00:00:00</set>"));
            PutChanges();
            string changes = "<set name='exchangeQueueName'>{x}</set><set name='ResultVariableName'>c</set><set name='firstDate'>2024-04-02T10:00:00</set>";
            // firstDate is exactly CM-7's scheduled time and lastDate is exactly CM-8's scheduled
            // midnight. Both are expected, so for scheduled dates both ends count.
            Step("GetChangesByDateScheduled", changes + "<set name='lastDate'>2024-04-10T00:00:00</set>");
            Assert.Equal(2, ((ChangeRequestSearchResult[])data["c"]).Length);
        }

        [Fact]
        public void WhereSetsAndRowLimits()
        {
            ServiceDeskIncident linked = Incident("IM-3", "Printer toner", "2024-03-03");
            linked.ProblemTicketTrackingId = "PM-3";
            ServiceDeskIncident described = Incident("IM-2", "Paper", "2024-03-02");
            described.Description = "printer tray";
            // IM-2 matches only by description and IM-3 only by name. IM-4 matches neither.
            Insert(Incident("IM-1", "Printer jams", "2024-03-01"), described, linked, Incident("IM-4", "Mail", "2024-03-04"));
            string search = "<set name='ExchangeConnectionString'>{x}</set><set name='NameSearchText'>%printer%</set><set name='DescriptionSearchText'>%printer%</set>"
                + "<set name='ResultName'>r</set>";
            Step("SearchIncidentsByNameAndDescription", search);
            // IM-1 matches by name and IM-2 by description, so the two patterns are combined with
            // OR. IM-3, which carries a problem link, is expected to be left out.
            Assert.Equal(new[] { "IM-1", "IM-2" }, Array.ConvertAll((IncidentSearchResult[])data["r"], i => i.TrackingId));
            // ResultCountLimit caps the number of returned rows.
            Step("SearchIncidentsByNameAndDescription", search + "<set name='ResultCountLimit'>1</set>");
            Assert.Single((IncidentSearchResult[])data["r"]);
            PutChanges();
            // CM-7 matches the name pattern and CM-8 the description pattern "%server%", so both
            // are expected.
            Step("SearchChangesByNameAndDescription", "<set name='ExchangeQueueName'>{x}</set><set name='NameSearchText'>%printer%</set>"
                + "<set name='DescriptionSearchText'>%server%</set><set name='ChangeListVariableName'>c</set>");
            Assert.Equal(2, ((ChangeRequestSearchResult[])data["c"]).Length);
            // "%e%" matches both change titles, and the limit of 1 trims the result to one row.
            Step("SearchChangesByNameAndDescription", "<set name='ExchangeQueueName'>{x}</set><set name='NameSearchText'>%e%</set>"
                + "<set name='ResultCountLimit'>1</set><set name='ChangeListVariableName'>c</set>");
            Assert.Single((ChangeRequestSearchResult[])data["c"]);
            string advanced = "<set name='ExchangeConnectionString'>{x}</set><set name='ProcessIDValue'>P-8</set><set name='SearchOpenChanges'>true</set><set name='ResultVariable'>c</set>";
            // By default the process id P-8 (CM-8, which is done) and the open-changes filter must
            // both hold, so nothing matches.
            Assert.Equal("Not Found", Step("SearchChangesAdvanced", advanced));
            // With QueryType OR, either condition suffices: CM-8 matches by process id and CM-7 by
            // being open, which gives two rows.
            Assert.Equal("Found", Step("SearchChangesAdvanced", advanced + "<set name='QueryType'>OR</set>"));
            Assert.Equal(2, ((ChangeRequest[])data["c"]).Length);
        }
    }
}
