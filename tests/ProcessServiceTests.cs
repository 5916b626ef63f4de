/*
 * Drives ServiceDesk process components one step at a time through Flow.Step against a SOAP host
 * built by Services.CreateHost, with every step in a test reading and writing one shared IData
 * holder. The constructor sets the ServiceDeskExchange engine setting to a per-instance name,
 * registers a callback recorder on the host and starts it. Dispose stops the host. Run and
 * Callback wrap each component call, Set builds the XML set elements, and Stored reads a ticket
 * back by tracking ID from the same exchange to check what the service kept. A Result name set in
 * one step is the key that later steps and assertions read.
 */
using System;
using System.IO;
using System.Linq;
using Brareza.ServiceDesk.Data;
using LogicBase.Core;
using LogicBase.Core.Data;
using SD.DataTypesCore.Data.Common;
using Servers;
using Servers.ServiceDesk;
using Servers.Soap;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>ServiceDesk process services (jobs J32–J37) against the in-process replacements; tickets go to a fresh exchange.</summary>
    public class ProcessServiceTests : IDisposable
    {
        /// <summary>
        /// Contact XML used as submitting contact, affected user and primary contact. It is spliced
        /// into set elements unescaped, so it must stay well-formed XML.
        /// </summary>
        private const string Ann = "<ReportProcessContact><Name>Ann</Name><Email>ann@example.org</Email></ReportProcessContact>";
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets its own exchange
        /// name. The expected tracking IDs in the tests start at 000001 under that name.
        /// </summary>
        private readonly string exchange = "ProcessServiceTests-" + Guid.NewGuid().ToString("N");
        private readonly SoapHost host;
        /// <summary>
        /// Records each call the host receives at the test callback path. J37 and the failure test
        /// read Calls from it.
        /// </summary>
        private readonly CallbackServer callback = new CallbackServer();
        /// <summary>
        /// One holder for the whole test. Values written under Result, ProcessIDResult or a default
        /// result name stay here and are read by later steps, such as the ProcessID binding, and by
        /// Stored.
        /// </summary>
        private readonly IData data = new DataHolder();

        public ProcessServiceTests()
        {
            // Set in the constructor, before the host exists and before any step runs, so every
            // component and lookup in the test sees the per-test exchange name.
            EngineSettings.Set("ServiceDeskExchange", exchange);
            host = Services.CreateHost(0, Path.GetTempPath());
            // Fixed path under the same host, so J37 can build the callback URL as BaseUrl plus
            // this path.
            host.Register("/Test/Callback.asmx", callback, CallbackServer.Namespace);
            host.Start();
        }

        public void Dispose()
        {
            host.Dispose();
        }

        /// <summary>
        /// Builds the assembly-qualified type "SD.Components.ServiceCalls.&lt;component&gt;,
        /// SD.Components" and puts the Url set, host base URL plus service path, ahead of the
        /// caller's sets. It returns the step's outcome string.
        /// </summary>
        private string Run(string component, string path, string sets)
        {
            return Flow.Step(data, "SD.Components.ServiceCalls." + component + ", SD.Components", Set("Url", host.BaseUrl + path) + sets);
        }

        /// <summary>
        /// Concatenates without escaping. Values must be plain text or well-formed XML, and that
        /// XML becomes the set's content.
        /// </summary>
        private static string Set(string name, string value)
        {
            return "<set name=\"" + name + "\">" + value + "</set>";
        }

        /// <summary>
        /// Every incident gets the same Description. An empty grouping yields an empty Grouping
        /// element.
        /// </summary>
        private static string Incident(string name, string grouping)
        {
            return "<ServiceDeskIncident><Name>" + name + "</Name><Description>as reported</Description><Grouping>" + grouping + "</Grouping></ServiceDeskIncident>";
        }

        /// <summary>
        /// Asserts the lookup outcome is "Found" before casting the "stored" variable, so an
        /// unknown ID fails the test here rather than returning null. The string cast also requires
        /// that the tracking ID variable holds a string.
        /// </summary>
        private ServiceDeskIncident Stored(object trackingId)
        {
            Assert.Equal("Found", Flow.Step(data, "SD.Components.DB.GetIncidentByTrackingID, SD.Components",
                Set("TrackingID", (string)trackingId) + Set("ExchangeConnectionString", exchange) + Set("ResultVariable", "stored")));
            return (ServiceDeskIncident)data["stored"];
        }

        [Fact]
        public void J32_IncidentsAreCreatedAndStored()
        {
            // J32 covers four ways of creating an incident. Each writes its tracking ID to its own
            // Result variable.
            Run("CreateIncidentSimpleComponent", IncidentManagementServer.ServicePath, Set("IncidentName", "Mail down") + Set("IncidentDescription", "since 9:00")
                + Set("ContactEmail", "bob@example.org") + Set("Result", "simple"));
            Assert.Equal("bob@example.org", Stored(data["simple"]).SubmitterEmail);
            Run("SubmitIncidentComponent", IncidentManagementServer.ServicePath, Set("Incident", Incident("Printer jam", "Hardware")) + Set("SubmittingContact", Ann)
                + Set("AffectedUser", Ann) + Set("ReturnProcessID", "true") + Set("Result", "submitted"));
            Assert.Equal("Printer jam", Stored(data["submitted"]).Name);
            Run("SubmitIncidentAdvancedComponent", IncidentManagementServer.ServicePath, Set("Incident", Incident("Disk full", "")) + Set("PrimaryContact", Ann)
                + Set("MinutesWorked", "15") + Set("Comments", "<item>cleaned temp</item>") + Set("Result", "advanced"));
            // The advanced submission's comment item is expected to end up at the end of the
            // stored description.
            Assert.EndsWith("cleaned temp", Stored(data["advanced"]).Description);
            // ProcessID is bound to the variable NewIncidentProcessID instead of a literal. Only
            // the earlier SubmitIncidentComponent step asked for ReturnProcessID, so this step
            // relies on that step running first, and the ticket it creates carries that incident's
            // name.
            Run("CreateIncidentFromIDComponent", IncidentManagementServer.ServicePath, "<set name=\"ProcessID\" variable=\"NewIncidentProcessID\"/>"
                + Set("SubmittingContact", Ann) + Set("AffectedUser", Ann) + Set("Result", "fromId"));
            // Tracking IDs follow call order within the test's exchange: simple 1, submitted 2,
            // advanced 3, from-ID 4.
            Assert.Equal(new object[] { "IM-000001", "IM-000002", "IM-000003", "IM-000004" }, new[] { data["simple"], data["submitted"], data["advanced"], data["fromId"] });
            Assert.Equal("Printer jam", Stored(data["fromId"]).Name);
        }

        [Fact]
        public void ProcessIdIsWrittenOnlyWhenAskedAndStartFromAdvancedReachesTheService()
        {
            // Names a ProcessIDResult variable but leaves out ReturnProcessID.
            string sets = Set("Incident", Incident("VPN", "")) + Set("SubmittingContact", Ann) + Set("AffectedUser", Ann) + Set("ProcessIDResult", "pid");
            Run("SubmitIncidentComponent", IncidentManagementServer.ServicePath, sets);
            // Without ReturnProcessID the named variable is never written, even though
            // ProcessIDResult was given.
            Assert.False(data.ContainsKey("pid"));
            Run("SubmitIncidentComponent", IncidentManagementServer.ServicePath, sets + Set("ReturnProcessID", "true") + Set("StartFromAdvanced", "true"));
            // With both flags on, the process ID lands in pid. The stored stage "Advanced" shows
            // the StartFromAdvanced flag reached the service.
            Assert.Equal("Advanced", ServiceDeskStore.Find((string)data["pid"]).Stage);
        }

        [Fact]
        public void J33_ChangeIsSubmittedAndCloneSkipsSteps()
        {
            // With no ReturnProcessID, only the tracking ID is written to change.
            Run("SubmitChangeTicket", ChangeManagementServer.ServicePath, Set("NewChangeRequest", "<ChangeRequest><Title>Mail upgrade</Title></ChangeRequest>") + Set("Result", "change"));
            Assert.Equal("CM-000001", data["change"]);
            Run("CloneChangeComponent", ChangeManagementServer.ServicePath, Set("NewChangeRequest", "<ChangeRequest><TrackingId>CM-000001</TrackingId><Title>Mail upgrade 2</Title></ChangeRequest>")
                + Set("SkipStepCMApproval", "true") + Set("SkipStepPlanning", "true") + Set("SkipStepRiskAssessment", "false")
                + Set("SkipStepScheduling", "false") + Set("CopyAssetsFromOldRFC", "true") + Set("AssetsToAddToThisRFC", "<item><ReportProcessReference><ReferenceID>A-7</ReferenceID></ReportProcessReference></item>")
                + Set("ReturnProcessID", "true") + Set("Result", "clone"));
            Assert.Equal("CM-000002", data["clone"]);
            // No ProcessIDResult was given, so the clone's process ID is read from the default
            // variable NewChangeProcessID.
            ProcessInfo clone = ServiceDeskStore.Find((string)data["NewChangeProcessID"]);
            // CM approval and planning are skipped but risk assessment is not, so the clone is
            // expected to wait at Risk Assessment.
            Assert.Equal("Risk Assessment", clone.Stage);
            // The source request carried no references, so with copying on, the A-7 asset added
            // here is the only reference expected.
            Assert.Equal("A-7", clone.References.Single().ReferenceID);
        }

        [Fact]
        public void J34_ProblemKnowledgeBaseRequestAndChatTask()
        {
            // No Result or ProcessIDResult is set, so outputs go to the default names
            // SubmitNewProblemComponentResult and NewProblemProcessID.
            Run("SubmitProblemManagementRequest", ProblemManagementServer.ServicePath, Set("Problem", "<ProblemTicket><Title>Printers jam weekly</Title></ProblemTicket>")
                + Set("ProcessContacts", "<item>" + Ann + "</item>") + Set("ReturnProcessID", "true"));
            Assert.Equal("PM-000001", data["SubmitNewProblemComponentResult"]);
            // The stage text is expected to be built from the single process contact's email.
            Assert.Equal("Investigation by ann@example.org", ServiceDeskStore.Find((string)data["NewProblemProcessID"]).Stage);
            Run("SubmitNewKnowledgeBaseRequest", KnowledgeBaseServer.ServicePath, Set("Title", "Clearing a jam") + Set("BodyText", "Open tray 2")
                + Set("Submitter", "ann@example.org") + Set("ReturnProcessID", "true") + Set("ProcessIDResult", "kbPid") + Set("Result", "kb"));
            // Looking up the tracking ID written to kb must give a process whose ProcessId equals
            // the value written to kbPid.
            Assert.Equal(ServiceDeskStore.Find((string)data["kb"]).ProcessId, data["kbPid"]);
            Run("CreateChatTaskComponent", ChatTaskServer.ServicePath, Set("ChatRoom", "jam") + Set("ChatURL", "http://127.0.0.1/chat/jam")
                + Set("InvitedParticipant", "bob@example.org") + Set("Requester", "ann@example.org") + Set("Result", "chat"));
            Assert.Equal("Waiting for bob@example.org", ServiceDeskStore.Find((string)data["chat"]).Stage);
        }

        [Fact]
        public void J35_RoutingAssignsAndEscalatesByRules()
        {
            // The routing service is expected to map the Hardware grouping to exactly one target,
            // checked by name.
            Run("DetermineAssignmentComponent", RoutingServer.ServicePath, Set("Incident", Incident("Screen flickers", "Hardware")) + Set("Result", "assign"));
            Assert.Equal("Hardware Support", ((AssignmentTarget[])data["assign"]).Single().TargetName);
            Run("DetermineEscalationComponent", RoutingServer.ServicePath, Set("Incident", Incident("Printer on fire", "Hardware")) + Set("Result", "escalate"));
            // Escalation for the same grouping is checked by target ID instead of name.
            Assert.Equal("U-0042", ((AssignmentTarget[])data["escalate"]).Single().TargetID);
        }

        [Fact]
        public void J36_MigratedIncidentIsKeptUpToDateAndMailBecomesIncident()
        {
            // Close codes are given as one comma-separated string.
            string sets = Set("NSAddress", "127.0.0.1") + Set("CloseCodes", "Resolved, Closed");
            // The {0} slot takes the legacy status. Both runs use the same legacy incident ID.
            string ticket = "<MigratedServiceDeskIncident><LegacyIncidentID>HD-77</LegacyIncidentID><Title>Old VPN issue</Title><Status>{0}</Status></MigratedServiceDeskIncident>";
            Run("ExecuteComponent", MigratedIncidentsServer.ServicePath, sets + Set("MigratedTicket", string.Format(ticket, "Open")));
            // "Open" is not among the close codes, so the stored close code is expected to be
            // empty.
            Assert.Equal("", Stored(data["ExecuteComponentResult"]).CloseCode);
            // The second run names its Result "again" so the default ExecuteComponentResult from
            // the first run stays untouched for comparison.
            Run("ExecuteComponent", MigratedIncidentsServer.ServicePath, sets + Set("MigratedTicket", string.Format(ticket, "Resolved")) + Set("Result", "again"));
            // Same legacy ID, same tracking ID: the second run updates the existing ticket instead
            // of creating a new one.
            Assert.Equal(data["ExecuteComponentResult"], data["again"]);
            // "Resolved" is a listed close code, so it becomes the stored close code.
            Assert.Equal("Resolved", Stored(data["again"]).CloseCode);
            Run("ProcessInboundEmailComponent", InboundMailServer.ServicePath, Set("EmailMessage", "<EmailDataType><From>bob@example.org</From><Subject>Laptop broken</Subject><Body>Screen cracked</Body></EmailDataType>"));
            // With no Result given, the tracking ID is read from
            // ProcessInboundEmailComponentResult.
            ServiceDeskIncident mailed = Stored(data["ProcessInboundEmailComponentResult"]);
            // The subject becomes the incident name, the sender becomes the submitter, and the
            // source is expected to be "Email".
            Assert.Equal(new[] { "Laptop broken", "bob@example.org", "Email" }, new[] { mailed.Name, mailed.SubmitterEmail, mailed.Source });
        }

        /// <summary>
        /// Calls the API callback component, whose target goes in UrlOfCallbackService rather than
        /// the Url set that Run adds.
        /// </summary>
        private string Callback(string url, string sets)
        {
            return Flow.Step(data, "SD.Components.ServiceCalls.API.IncidentClosedCallbackComponent, SD.Components", Set("UrlOfCallbackService", url) + sets);
        }

        [Fact]
        public void J37_CallbackIsMadeWithTheNamesGiven()
        {
            // With OverrideMethodName on, the recorder must see TicketClosed as the method called.
            Assert.Equal("Success", Callback(host.BaseUrl + "/Test/Callback.asmx", Set("OverrideMethodName", "true") + Set("MethodNameToCallback", "TicketClosed")
                + Set("IncidentIDParameterValue", "IM-000009") + Set("CloseCodeParameterValue", "Resolved") + Set("ExternalRefIdParameterValue", "EXT-1")));
            var call = callback.Calls.Single();
            Assert.Equal("TicketClosed", call.Key);
            // Parameters are expected under the names incid, close and refid, in that order.
            Assert.Equal(new[] { "incid=IM-000009", "close=Resolved", "refid=EXT-1" }, call.Value.Select(p => p.Key + "=" + p.Value).ToArray());
        }

        [Fact]
        public void CallbackFailuresTakeTheErrorPath()
        {
            // The path is not registered on the host. The step returns "Error" and leaves a
            // message containing the HTTP status 404 in CallbackErrorMessage.
            Assert.Equal("Error", Callback(host.BaseUrl + "/Test/Nowhere.asmx", Set("IncidentIDParameterValue", "IM-1") + Set("CloseCodeParameterValue", "x") + Set("ExternalRefIdParameterValue", "y")));
            Assert.Contains("404", (string)data["CallbackErrorMessage"]);
            // Close code and external reference are missing, so the step errors. The recorder
            // stays empty after both calls, so neither call reached it.
            Assert.Equal("Error", Callback(host.BaseUrl + "/Test/Callback.asmx", Set("IncidentIDParameterValue", "IM-1")));
            Assert.Empty(callback.Calls);
        }
    }
}
