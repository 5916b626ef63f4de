/*
 * Runs report and ticket-history components as whole workflows through Flow.Run against a
 * SoapHost. The host serves a report server at every path in ReportManagementServer.ServicePaths
 * plus a helpdesk server, both reading fixtures from the data folder beside the test binaries.
 * Step wraps a component type in step XML and adds a NotificationServerName set, which points at
 * this host unless another server is passed. Run joins steps into one workflow and returns that
 * workflow's data. Results are therefore read by the components' default variable names, for
 * example AllLocationsResult, and cast to the result arrays of the Ns6 (older) and Ns7 (newer)
 * namespaces.
 */
using System;
using System.Linq;
using LogicBase.Core.Data;
using Servers.Helpdesk;
using Servers.Reports;
using Servers.Soap;
using Xunit;
using Ns6 = SD.Components.NotificationServerReports;
using Ns7 = SD.Components.NotificationServer7Reports;

namespace Enterprise.Tests
{
    /// <summary>Report look-ups (J40 older, J41 newer service) and ticket history (J44) against the in-process report and helpdesk replacements.</summary>
    public class ReportTests : IDisposable
    {
        /// <summary>
        /// GUID strings used as ownerId and LocationId inputs. The rows asserted for them come from
        /// the fixture files.
        /// </summary>
        private const string Ann = "35e0d037-1a8b-4c60-88a7-61433b5fe0b4", Warehouse = "9316946b-488a-4461-b32e-c03101dc2095";
        /// <summary>
        /// Created with port 0. Step and the URL override read the actual Port and BaseUrl after
        /// Start.
        /// </summary>
        private readonly SoapHost host = new SoapHost(0);
        /// <summary>
        /// Fixture folder passed to every report server and to the helpdesk server.
        /// </summary>
        private readonly string dataDir = AppDomain.CurrentDomain.BaseDirectory + "data";

        public ReportTests()
        {
            // A separate ReportManagementServer instance is registered at each path, all over the
            // same fixtures. The override test relies on the second path.
            Array.ForEach(ReportManagementServer.ServicePaths, path => host.Register(path, new ReportManagementServer(dataDir), ReportManagementServer.Namespace));
            host.Register(HelpdeskServer.ServicePath, new HelpdeskServer(dataDir), HelpdeskServer.Namespace);
            host.Start();
        }

        public void Dispose()
        {
            host.Dispose();
        }

        private static string Set(string name, string value)
        {
            return "<set name=\"" + name + "\">" + value + "</set>";
        }

        /// <summary>
        /// The server name is "host:port" with no scheme. Passing server replaces it, and the URL
        /// override test uses this to aim at an unused port.
        /// </summary>
        private string Step(string type, string sets = "", string server = null)
        {
            return "<step component=\"" + type + ", SD.Components\">" + Set("NotificationServerName", server ?? "127.0.0.1:" + host.Port) + sets + "</step>";
        }

        /// <summary>
        /// Static and workflow-scoped: each call returns the data of its own workflow, so results
        /// never carry over between Run calls.
        /// </summary>
        private static IData Run(params string[] steps)
        {
            return Flow.Run("<workflow>" + string.Concat(steps) + "</workflow>").Data;
        }

        [Fact]
        public void J40_OlderServiceReports()
        {
            const string ns = "SD.Components.NotificationServerReports.";
            // Seven steps run in one workflow. Each writes its own default result variable, so
            // none overwrites another.
            IData data = Run(Step(ns + "AllLocations"), Step(ns + "AssetsbyOwner", Set("ownerId", Ann)), Step(ns + "FindResourceByName", Set("AssetName", "laptop")),
                Step(ns + "AssetsByLocation", Set("LocationId", Warehouse)), Step(ns + "GetAllCurrency"), Step(ns + "GetAllSoftwareTypes"), Step(ns + "GetOperatingSystemsList"));
            var locations = (Ns6.AllLocationsResult[])data["AllLocationsResult"];
            Assert.Equal(new[] { "Head Office", "Warehouse", "Branch Office" }, locations.Select(l => l.Name));
            // Rows keep fixture order, so index 1 is the Warehouse row, with its resource GUID and
            // numeric id 2.
            Assert.Equal(new Guid(Warehouse), locations[1].Field_ResourceGuid);
            Assert.Equal(2L, locations[1].Field_id);
            Assert.Equal(new[] { "LAPTOP-ANN", "PRINTER-WH" }, ((Ns6.AssetsbyOwnerResult[])data["AssetsbyOwnerResult"]).Select(a => a.Name));
            var found = (Ns6.FindResourceByNameResult[])data["FindResourceByNameResult"];
            // The name search "laptop" is expected to match the upper-case asset names.
            Assert.Equal(new[] { "LAPTOP-ANN", "LAPTOP-BOB" }, found.Select(a => a.Name));
            Assert.Equal(new DateTime(2023, 3, 14, 9, 30, 0), found[0].LastBarcodeScan);
            Assert.Equal("SN-1001", found[0].SerialNumber);
            var atWarehouse = (Ns6.AssetsByLocationResult[])data["AssetsByLocationResult"];
            // Rows for the Warehouse location GUID, each carrying the location name as text.
            Assert.Equal(new[] { "PRINTER-WH", "SERVER-01" }, atWarehouse.Select(a => a.AssetName));
            Assert.Equal("Warehouse", atWarehouse[0].Location);
            Assert.Equal(new[] { "US Dollar", "Euro", "Pound Sterling" }, ((Ns6.GetAllCurrencyResult[])data["GetAllCurrencyResult"]).Select(c => c.Name));
            Assert.Equal(new Guid("bf4ab03c-a6f6-46cb-8ae4-e3714c24e965"), ((Ns6.GetAllSoftwareTypesResult[])data["GetAllSoftwareTypesResult"])[0].Field_guid);
            Assert.Equal("FreeBSD 14.0", ((Ns6.GetOperatingSystemsListResult[])data["GetOperatingSystemsListResult"]).Select(o => o.OSName + " " + o.OSVersion).Last());
        }

        [Fact]
        public void J41_NewerServiceReports()
        {
            const string ns = "SD.Components.NotificationServer7Reports.";
            // SearchString "eu" narrows currencies to one row, and MaxResults 2 limits software
            // types to two. The upper-case login input is expected to find the user, so matching
            // ignores case.
            IData data = Run(Step(ns + "AssetsbyOwner", Set("ownerId", Ann)), Step(ns + "FindResourceByName", Set("AssetName", "server")),
                Step(ns + "AssetsByLocation", Set("LocationId", Warehouse)), Step(ns + "GetAllLocationsComponent"), Step(ns + "GetAllDepartmentsComponent"),
                Step(ns + "GetAllBusinessServices"), Step(ns + "GetAllCurrency", Set("SearchString", "eu")), Step(ns + "GetAllSoftwareTypes", Set("MaxResults", "2")),
                Step(ns + "GetOperatingSystemsList"), Step(ns + "GetAllSoftwareManufacturers"), Step(ns + "GetAllHardwareTypes"),
                Step(ns + "FindUserByNameOrEmail", Set("LoginNameOrEmail", "BOB@example.org")));
            Assert.NotNull(System.Net.WebRequest.DefaultWebProxy);
            Assert.Equal(new Guid("38d97909-0d1c-4d63-923c-d90b1461942c"), ((Ns7.AssetsbyOwnerResult[])data["AssetsbyOwnerResult"])[1].ResourceTypeGuid);
            Assert.Equal("Retired", ((Ns7.FindResourceByNameResult[])data["FindResourceByNameResult"]).Single().Status);
            Assert.Equal(2, ((Ns7.AssetsByLocationResult[])data["AssetsByLocationResult"]).Length);
            var sites = (Ns7.GetAllLocationsResult[])data["GetAllLocationsResult"];
            Assert.Equal("Main building", sites[0].Description);
            // The newer locations report returns Id as strings.
            Assert.Equal(new[] { "1", "2", "3" }, sites.Select(l => l.Id));
            Assert.Equal("finance@example.org", ((Ns7.GetAllDepartmentsResult[])data["GetAllDepartmentsResult"])[1].Email);
            Assert.Equal(new Guid("0ed4dfe2-90ac-4906-94ca-c3b682ba8432"), ((Ns7.GetAllBusinessServicesResult[])data["GetAllBusinessServicesResult"])[1].ServiceGuid);
            Assert.Equal("Euro", ((Ns7.GetAllCurrencyResult[])data["GetAllCurrencyResult"]).Single().Name);
            Assert.Equal(new[] { "Application", "Operating System" }, ((Ns7.GetAllSoftwareTypesResult[])data["GetAllSoftwareTypesResult"]).Select(t => t.Name));
            Assert.Equal("Linux", ((Ns7.GetOperatingSystemsListResult[])data["GetOperatingSystemsListResult"])[0].OSName);
            Assert.Equal(3, ((Ns7.GetAllSoftwareManufacturersResult[])data["GetAllSoftwareManufacturersResult"]).Length);
            var laptop = ((Ns7.GetAllHardwareTypesResult[])data["GetAllHardwareTypesResult"])[1];
            Assert.Equal(102, laptop.ResourceTypeId);
            Assert.Equal(new DateTime(2023, 2, 20, 9, 45, 0), laptop.ModifiedDate);
            var bob = ((Ns7.FindUserByNameOrEmailResult[])data["FindUserByNameOrEmailResult"]).Single();
            Assert.Equal("Bob Builder", bob.DisplayName);
            Assert.Equal(new Guid("325a277f-7551-4c40-808d-6cf515f4d9cb"), bob.Guid);
        }

        [Fact]
        public void J44_TicketHistory()
        {
            const string type = "Alvovio.Workflow.Components.ServiceDesk.GetTicketHistoryByIdComponent";
            // The first lookup sets Delimiter "|" and no Result, so it writes to ticket_by_id. The
            // second uses the default delimiter. The third passes an ID that is not a plain
            // number.
            IData data = Run(Step(type, Set("TicketID", "1001") + Set("Delimiter", "|")), Step(type, Set("TicketID", "1002") + Set("Result", "plain")),
                Step(type, Set("TicketID", "1002; drop table workitem") + Set("Result", "bad")));
            // Entries come newest first, and the delimiter follows every entry, the last one
            // included.
            Assert.Equal("Confirmed fixed with the shipping team; closing.|Replaced the label roll.|Printer in the warehouse prints blank labels.|", data["ticket_by_id"]);
            // With no Delimiter set, Environment.NewLine separates and ends the entries.
            Assert.Equal("Password reset sent." + Environment.NewLine + "Cannot log in to the payroll service." + Environment.NewLine, data["plain"]);
            // A non-numeric ticket ID yields an empty string, not an exception.
            Assert.Equal("", data["bad"]);
        }

        [Fact]
        public void BadValuesAreLoggedLenientlyAndThrowStrictly()
        {
            // The printer has no status and no scan date: those cells arrive as DBNull and cannot fill Guid/DateTime properties.
            string find = "SD.Components.NotificationServerReports.FindResourceByName", printer = Set("AssetName", "PRINTER");
            // By default a DBNull cell that cannot fill a property is logged and skipped. The row
            // still arrives, and the property keeps its default Guid.Empty.
            var lenient = ((Ns6.FindResourceByNameResult[])Run(Step(find, printer))["FindResourceByNameResult"]).Single();
            Assert.Equal("PRINTER-WH", lenient.Name);
            Assert.Equal(Guid.Empty, lenient.Field_AssetStatusGuid);
            // ThrowExceptionOnBadValues turns the same conversion into an ArgumentException for
            // both the older and the newer component.
            Assert.ThrowsAny<ArgumentException>(() => Run(Step(find, printer + Set("ThrowExceptionOnBadValues", "true"))));
            Assert.ThrowsAny<ArgumentException>(() => Run(Step("SD.Components.NotificationServer7Reports.FindResourceByName", printer + Set("ThrowExceptionOnBadValues", "true"))));
        }

        [Fact]
        public void OverriddenUrlReplacesTheServerNameAddress()
        {
            string step = "SD.Components.NotificationServerReports.GetOperatingSystemsList", nowhere = "127.0.0.1:1";
            // Port 1 on the loopback address has no listener, so a call built from the server name
            // fails with a WebException.
            Assert.Throws<System.Net.WebException>(() => Run(Step(step, "", nowhere)));
            string url = host.BaseUrl + ReportManagementServer.ServicePaths[1];
            // The server name still points at the dead port. With OverrideDefaultUrl on,
            // ReportWebserviceUrl is used instead and the call succeeds.
            IData data = Run(Step(step, Set("OverrideDefaultUrl", "true") + Set("ReportWebserviceUrl", url), nowhere));
            Assert.Equal(3, ((Ns6.GetOperatingSystemsListResult[])data["GetOperatingSystemsListResult"]).Length);
        }

        [Fact]
        public void UnknownOwnerGivesNoRows()
        {
            // A random GUID matches no owner, and the result is an empty array rather than null.
            IData data = Run(Step("SD.Components.NotificationServer7Reports.AssetsbyOwner", Set("ownerId", Guid.NewGuid().ToString())));
            Assert.Empty((Ns7.AssetsbyOwnerResult[])data["AssetsbyOwnerResult"]);
        }
    }
}
