/*
 * Runs service desk SLA components, either as whole workflows loaded from XML or as single steps
 * through Flow.Step, then checks the paths they return and the SLA state they leave. SLA XML is
 * built with dates relative to DateTime.Now, so most date checks use a 30-second window instead of
 * equality. Incident tests load an incident variable from XML and read it back after the steps.
 * The requirement tests start an in-process SOAP host serving a data service built over the data
 * folder under the test base directory. They point each step's Url at that host, which lives only
 * as long as those steps run.
 */
using System;
using System.Globalization;
using System.IO;
using Brareza.ServiceDesk.Data;
using LogicBase.Core.Data;
using SD.DataTypesCore.Data.Incident;
using Servers.DataServices;
using Servers.Soap;
using WorkflowHost;
using Xunit;

namespace Enterprise.Tests
{
    public class SlaTests
    {
        /// <summary>
        /// Component type names are built as C + name + Asm, giving the namespace, the type and ",
        /// SD.Components".
        /// </summary>
        const string Asm = ", SD.Components";
        const string C = "SD.Components.SLAComponents.";
        const string SlaType = "SD.DataTypesCore.Data.Incident.SLA" + Asm;

        // An SLA started `startedHoursAgo` with overall and per-level spans (hours); level "L1" is current.
        static string SlaXml(double startedHoursAgo, double warn, double late, double l1Warn, double l1Late, string extra = "")
        {
            // Wraps the SLA in a workflow variable named "sla" of the SLA type so the loader
            // deserializes it.
            return "<variable name=\"sla\" type=\"" + SlaType + "\">" + Sla(startedHoursAgo, warn, late, l1Warn, l1Late, extra) + "</variable>";
        }

        static string Sla(double startedHoursAgo, double warn, double late, double l1Warn, double l1Late, string extra = "")
        {
            // The "s" format drops fractions of a second and the time zone, which is one reason
            // date checks allow a window.
            string start = DateTime.Now.AddHours(-startedHoursAgo).ToString("s", CultureInfo.InvariantCulture);
            // TimeSpan concatenates in its default form, so 1.5 hours becomes "01:30:00". L1 is
            // current and starts with the SLA, while L2 has fixed 1h and 2h spans and no start
            // date.
            return "<SLA><WorkStartedDate>" + start + "</WorkStartedDate>"
                + "<WarnTimeSpan>" + TimeSpan.FromHours(warn) + "</WarnTimeSpan><LateTimeSpan>" + TimeSpan.FromHours(late) + "</LateTimeSpan>" + extra
                + "<Levels><Level><LevelName>L1</LevelName><Status>Current</Status><WorkStartedDate>" + start + "</WorkStartedDate>"
                + "<WarnTimeSpan>" + TimeSpan.FromHours(l1Warn) + "</WarnTimeSpan><LateTimeSpan>" + TimeSpan.FromHours(l1Late) + "</LateTimeSpan></Level>"
                + "<Level><LevelName>L2</LevelName><WarnTimeSpan>01:00:00</WarnTimeSpan><LateTimeSpan>02:00:00</LateTimeSpan></Level></Levels></SLA>";
        }

        static string Step(string component, string sets)
        {
            return "<step component=\"" + C + component + Asm + "\">" + sets + "</step>";
        }

        static void Near(DateTime expected, object actual)
        {
            // Accepts any date within 30 seconds either side of expected; the cast throws if the
            // value is not a DateTime.
            Assert.InRange((DateTime)actual, expected.AddSeconds(-30), expected.AddSeconds(30));
        }

        [Fact]
        public void J24_EditsSlaSpansLevelsAndSatisfaction()
        {
            // The steps act on one SLA in order. The overall spans are set twice and the later 8h
            // late span wins. Respond and Resolve are added as levels, and Respond is made current
            // before its warn date is read.
            string flow = "<workflow><variable name=\"sla\" type=\"" + SlaType + "\"><SLA/></variable>"
                + Step("SetProcessSLAOverallSLATimeSpan", "<set name=\"SLA\">sla</set><set name=\"warnTimeSpan\">01:00:00</set><set name=\"lateTimeSpan\">04:00:00</set><set name=\"SLAName\">Gold</set><set name=\"SLAExternalId\">G1</set>")
                + Step("SetOverallSLATimeSpanForSLA", "<set name=\"SLA\">sla</set><set name=\"warnTimeSpan\">02:00:00</set><set name=\"lateTimeSpan\">08:00:00</set>")
                + Step("SetProcessSLATimeSpanByLevel", "<set name=\"SLA\">sla</set><set name=\"LevelName\">Respond</set><set name=\"LevelExternalID\">R1</set><set name=\"WarnTimeSpan\">00:30:00</set><set name=\"LateTimeSpan\">01:00:00</set>")
                + Step("SetTimeSpanForSLAByLevel", "<set name=\"SLA\">sla</set><set name=\"levelName\">Resolve</set><set name=\"warnTimeSpan\">02:00:00</set><set name=\"lateTimeSpan\">06:00:00</set>")
                + Step("SetCurrentSLAToLevel", "<set name=\"SLA\">sla</set><set name=\"NewSLAName\">Respond</set>")
                + Step("GetWarnDateComponentForSLAByLevel", "<set name=\"SLA\">sla</set><set name=\"levelName\">Respond</set><set name=\"ResultVariableName\">respondWarn</set>")
                + Step("SatisfySLALevel", "<set name=\"SLA\">sla</set><set name=\"LevelName\">Respond</set>")
                + Step("SetCurrentSLAToLevel", "<set name=\"SLA\">sla</set><set name=\"NewSLAName\">Resolve</set>")
                + Step("SatisfyCurrentSLA", "<set name=\"SLA\">sla</set>")
                + Step("SatisfyOverallSLA", "<set name=\"SLA\">sla</set>")
                + "</workflow>";
            Workflow w = WorkflowLoader.LoadXml(flow);
            // Every step in the workflow must take its "Done" path.
            Assert.All(w.Run(null), p => Assert.Equal("Done", p));
            SLA sla = (SLA)w.Data["sla"];
            Assert.Equal("Gold", sla.SlaName);
            Assert.Equal("G1", sla.SlaExternalId);
            // The second overall late span of 8h is the one that counts.
            Assert.Equal(sla.WorkStartedDate.AddHours(8), sla.GetLateDate());
            // Respond became current during the run with a 30-minute warn span, so its warn date
            // is about 30 minutes from now.
            Near(DateTime.Now.AddMinutes(30), w.Data["respondWarn"]);
            Assert.Equal("R1", sla.GetLevel("Respond").ExternalId);
            Assert.Equal(SLALevelStatus.Met, sla.GetLevel("Respond").Status);
            // Resolve is met by SatisfyCurrentSLA because it was made current just before.
            Assert.Equal(SLALevelStatus.Met, sla.GetLevel("Resolve").Status);
            Assert.Equal(SLACompliance.SatisfiedOnTime, sla.Compliance);
        }

        [Fact]
        public void J25_ReadsDatesAndCompliancePaths()
        {
            string sets = "<set name=\"serviceLevelAgreement\" variable=\"sla\"/>";
            string level = sets + "<set name=\"levelName\">L1</set>";
            // Started 2h ago, the overall warn date (1h) has passed and the late date (3h) is 1h
            // away, so the overall state is AtWarning. L1 warns at 3h and is late at 4h, so it is
            // OnTime with a late date 2h away.
            string flow = "<workflow>" + SlaXml(2, 1, 3, 3, 4)
                + Step("GetLateDateForSLAByLevel", level + "<set name=\"ResultVariableName\">l1Late</set>")
                + Step("GetLateDateForSLA", sets + "<set name=\"ResultVariableName\">late</set>")
                + Step("GetWarnDateForSLA", sets + "<set name=\"ResultVariableName\">warn</set>")
                + Step("GetComplianceForSLA", sets + "<set name=\"ResultVariableName\">compliance</set>")
                + Step("GetComplianceRuleBySLA", sets)
                + Step("GetComplianceBySLAAndLevelName", level + "<set name=\"ResultVariableName\">l1Compliance</set>")
                + Step("GetComplianceRuleBySLAAndLevelName", level)
                + "</workflow>";
            Workflow w = WorkflowLoader.LoadXml(flow);
            var paths = w.Run(null);
            // Index 4 is the GetComplianceRuleBySLA step and index 6 the level rule step, counting
            // the steps from zero.
            Assert.Equal("AtWarning", paths[4]);
            Assert.Equal("OnTime", paths[6]);
            Near(DateTime.Now.AddHours(2), w.Data["l1Late"]);
            Near(DateTime.Now.AddHours(1), w.Data["late"]);
            Near(DateTime.Now.AddHours(-1), w.Data["warn"]);
            Assert.Equal(SLACompliance.AtWarning, w.Data["compliance"]);
            Assert.Equal(SLACompliance.OnTime, w.Data["l1Compliance"]);
        }

        [Fact]
        public void J26_MovesTheIncidentsLevelAndClosesIt()
        {
            string incident = "<set name=\"incident\" variable=\"incident\"/>";
            // The incident's SLA started 1h ago with 2h warn and 4h late spans overall and for L1.
            Workflow w = Flow.Run("<workflow><variable name=\"incident\" type=\"Brareza.ServiceDesk.Data.ServiceDeskIncident" + Asm + "\">"
                + "<ServiceDeskIncident><TrackingId>IM-1</TrackingId>" + Sla(1, 2, 4, 2, 4) + "</ServiceDeskIncident></variable>"
                + Step("SetSLALevelAsCurrent", incident + "<set name=\"levelName\">L2</set>")
                + Step("CloseIncident", incident) + "</workflow>");
            var closed = (Brareza.ServiceDesk.Data.ServiceDeskIncident)w.Data["incident"];
            Assert.Equal("Closed", closed.CloseCode);
            // Making L2 current this way leaves L1 pending, while closing meets L2 and satisfies
            // the overall SLA on time.
            Assert.Equal(SLALevelStatus.Pending, closed.SLA.GetLevel("L1").Status);
            Assert.Equal(SLALevelStatus.Met, closed.SLA.GetLevel("L2").Status);
            Assert.Equal(SLACompliance.SatisfiedOnTime, closed.SLA.Compliance);
        }

        // Runs the SLA requirement steps on the incident variable against an in-process data service replacement.
        static void RunWithDataService(IData data, params string[] components)
        {
            // Port 0 is passed, and steps use host.BaseUrl for the address.
            using (var host = new SoapHost(0))
            {
                host.Register(ServiceDeskDataServicesServer.ServicePath, new ServiceDeskDataServicesServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data")), ServiceDeskDataServicesServer.Namespace);
                host.Start();
                foreach (string component in components)
                {
                    // Get steps store their result in "requirements"; the others write back into
                    // "incident".
                    Flow.Step(data, "SD.Components.DB." + component + Asm, "<set name=\"Url\">" + host.BaseUrl + ServiceDeskDataServicesServer.ServicePath
                        + "</set><set name=\"Incident\" variable=\"incident\"/><set name=\"Result\">" + (component.StartsWith("Get") ? "requirements" : "incident") + "</set>");
                }
            }
        }

        static IData Incident(string priority)
        {
            // The priority text is what the requirement steps look up; "1" leads to the "Critical"
            // requirements in these tests.
            return WorkflowLoader.LoadXml("<workflow><variable name=\"incident\" type=\"Brareza.ServiceDesk.Data.ServiceDeskIncident" + Asm + "\">"
                + "<ServiceDeskIncident><TrackingId>IM-7</TrackingId><Priority>" + priority + "</Priority></ServiceDeskIncident></variable></workflow>").Data;
        }

        [Fact]
        public void J27_SetsUpTheIncidentsSlaFromTheDataService()
        {
            IData data = Incident("1");
            // Requirements are read, then set up, then checked for change, all on the same
            // incident.
            RunWithDataService(data, "GetSLARequirementsComponent", "SetupSLARequirementsComponent", "CheckAndChangeSLARequirementsComponent");
            Assert.Equal("Critical", ((SLARequirements)data["requirements"]).Name);
            SLA sla = ((ServiceDeskIncident)data["incident"]).SLA;
            Assert.Equal("SLA-CRIT", sla.SlaExternalId);
            Assert.Equal("Respond", AbstractSLADataWithSLALevels.GetCurrentSLA(sla).LevelName);
            // Respond is current with a late date 15 minutes from now, while the overall late date
            // is 4h after the start.
            Near(DateTime.Now.AddMinutes(15), sla.GetLateDateForLevel("Respond"));
            Assert.Equal(sla.WorkStartedDate.AddHours(4), sla.GetLateDate());
            // Checking again with an unchanged priority reports no change.
            Assert.Equal(false, data["SLAWasChanged"]);

            // An incident without an SLA gets a new one from either step.
            foreach (string component in new[] { "SetupSLARequirementsComponent", "CheckAndChangeSLARequirementsComponent" })
            {
                ((ServiceDeskIncident)data["incident"]).SLA = null;
                RunWithDataService(data, component);
                Assert.Equal("SLA-CRIT", ((ServiceDeskIncident)data["incident"]).SLA.SlaExternalId);
            }
        }

        [Fact]
        public void ChangedRequirementsReplaceSpansButKeepSatisfiedLevels()
        {
            IData data = Incident("1");
            RunWithDataService(data, "CheckAndChangeSLARequirementsComponent");
            var incident = (ServiceDeskIncident)data["incident"];
            Assert.Equal(false, data["SLAWasChanged"]);
            // Passing true when moving to Resolve marks Respond as met before the requirements
            // change.
            incident.SLA.SetLevelAsCurrent("Resolve", true);
            // Priority "2" leads to the "High" requirements, so the check reports a change.
            incident.Priority = "2";
            RunWithDataService(data, "CheckAndChangeSLARequirementsComponent");
            Assert.Equal(true, data["SLAWasChanged"]);
            Assert.Equal("High", incident.SLA.SlaName);
            Assert.Equal(SLALevelStatus.Met, incident.SLA.GetLevel("Respond").Status);
            // Respond keeps its met status and a 15-minute late span after the change.
            Assert.Equal(TimeSpan.FromMinutes(15), incident.SLA.GetLevel("Respond").LateTimeSpan.TimeSpan);
            Assert.Equal("Resolve", AbstractSLADataWithSLALevels.GetCurrentSLA(incident.SLA).LevelName);
            // Resolve is current and late 8h from now.
            Near(DateTime.Now.AddHours(8), incident.SLA.GetLateDateForLevel("Resolve"));
        }

        [Theory]
        [InlineData(1, "", "OnTime")]
        [InlineData(3, "", "AtWarning")]
        [InlineData(5, "", "Late")]
        [InlineData(5, "<Satisfied>true</Satisfied><SatisfiedDate>{0}</SatisfiedDate>", "SatisfiedOnTime")]
        [InlineData(6, "<Satisfied>true</Satisfied><SatisfiedDate>{1}</SatisfiedDate>", "SatisfiedLate")]
        public void CompliancePathFollowsWarnAndLateDates(double startedHoursAgo, string satisfied, string path)
        {
            // warn after 2h, late after 4h; satisfied 1h after the start ({0}) or 5h after it ({1})
            DateTime start = DateTime.Now.AddHours(-startedHoursAgo);
            // {0} is start plus 1h and {1} is start plus 5h; the empty rows have no placeholders
            // and pass through unchanged. Against warn at 2h and late at 4h, 1h ago is OnTime, 3h
            // AtWarning and 5h Late. Satisfied at 1h is SatisfiedOnTime even though it is now past
            // the late date, and satisfied at 5h is SatisfiedLate.
            string extra = string.Format(satisfied, start.AddHours(1).ToString("s"), start.AddHours(5).ToString("s"));
            IData data = WorkflowLoader.LoadXml("<workflow>" + SlaXml(startedHoursAgo, 2, 4, 2, 4, extra) + "</workflow>").Data;
            Assert.Equal(path, Flow.Step(data, C + "GetComplianceRuleBySLA" + Asm, "<set name=\"serviceLevelAgreement\" variable=\"sla\"/>"));
        }

        [Fact]
        public void LevelDatesCountFromWhenTheLevelBecameCurrent()
        {
            // L1 started 10h ago with 3h warn and 4h late spans, so both of its dates have passed
            // and it is Late.
            IData data = WorkflowLoader.LoadXml("<workflow>" + SlaXml(10, 1, 20, 3, 4) + "</workflow>").Data;
            SLA sla = (SLA)data["sla"];
            Assert.Equal(sla.WorkStartedDate.AddHours(3), sla.GetWarnDateForLevel("L1"));
            Assert.Equal(sla.WorkStartedDate.AddHours(4), sla.GetLateDateForLevel("L1"));
            Assert.Equal(SLACompliance.Late, sla.GetComplianceForLevel("L1"));
            // Once L2 becomes current its 1h and 2h spans count from now, not from the SLA start.
            Flow.Step(data, C + "SetCurrentSLAToLevel" + Asm, "<set name=\"SLA\">sla</set><set name=\"NewSLAName\">L2</set>");
            Near(DateTime.Now.AddHours(1), sla.GetWarnDateForLevel("L2"));
            Near(DateTime.Now.AddHours(2), sla.GetLateDateForLevel("L2"));
        }

        [Theory]
        [InlineData("false", SLALevelStatus.Pending, false)]
        [InlineData("true", SLALevelStatus.Met, true)]
        public void MovingTheCurrentLevelSatisfiesThePreviousOnlyWhenAsked(string satisfy, SLALevelStatus previous, bool satisfied)
        {
            IData data = WorkflowLoader.LoadXml("<workflow>" + SlaXml(1, 2, 4, 2, 4) + "</workflow>").Data;
            // SatisfyPreviousLevel decides whether L1 is marked met or left pending as the current
            // level moves to L2.
            Assert.Equal("Done", Flow.Step(data, C + "SetCurrentSLAToLevel" + Asm, "<set name=\"SLA\">sla</set><set name=\"NewSLAName\">L2</set><set name=\"SatisfyPreviousLevel\">" + satisfy + "</set>"));
            SLA sla = (SLA)data["sla"];
            Assert.Equal("L2", AbstractSLADataWithSLALevels.GetCurrentSLA(sla).LevelName);
            Assert.Equal(previous, sla.GetLevel("L1").Status);
            Assert.Equal(satisfied, sla.GetLevel("L1").Satisfied);
        }

        [Fact]
        public void UnknownLevelTakesErrorPathOnlyWhenExceptionsAreOff()
        {
            IData data = WorkflowLoader.LoadXml("<workflow>" + SlaXml(1, 2, 4, 2, 4) + "</workflow>").Data;
            string sets = "<set name=\"SLA\">sla</set><set name=\"NewSLAName\">L9</set>";
            // With ThrowExceptionWhenLevelIsBad false an unknown level takes the "Error" path;
            // without that set, the same call throws ArgumentException.
            Assert.Equal("Error", Flow.Step(data, C + "SetCurrentSLAToLevel" + Asm, sets + "<set name=\"ThrowExceptionWhenLevelIsBad\">false</set>"));
            Assert.Throws<ArgumentException>(() => Flow.Step(data, C + "SetCurrentSLAToLevel" + Asm, sets));
        }

        [Fact]
        public void WarnDateByLevelReadsItsOwnSlaInput()
        {
            IData data = WorkflowLoader.LoadXml("<workflow>" + SlaXml(1, 2, 4, 3, 4) + "</workflow>").Data;
            // This step reads its SLA from the serviceLevelAgreement input, not from an SLA set.
            // L1 started 1h ago with a 3h warn span, so its warn date is about 2h from now.
            Flow.Step(data, C + "GetWarnDateComponentForSLAByLevel" + Asm, "<set name=\"serviceLevelAgreement\" variable=\"sla\"/><set name=\"levelName\">L1</set><set name=\"ResultVariableName\">w</set>");
            Near(DateTime.Now.AddHours(2), data["w"]);
        }
    }
}
