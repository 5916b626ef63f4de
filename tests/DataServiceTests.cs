/*
 * Runs SD.Components workflow steps one at a time against a ServiceDeskDataServicesServer hosted
 * in a SoapHost, then checks the values the steps leave in a shared variable holder. xUnit builds
 * a new instance of the test class for each test and disposes it afterwards, so each test gets its
 * own host, service and variables. Step builds the step's settings as set elements: Url is the
 * host's base address plus the service path, Result names the variable that receives the output,
 * and the caller's own sets follow. Tests read the outputs back through Items or by casting
 * entries of data.
 */
using System;
using System.IO;
using System.Linq;
using Brareza.ServiceDesk.Data;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Ensemble.ReportingStorageGateway;
using LogicBase.Core.Messaging;
using SD.Components.DB;
using SD.Components.NotificationServer7Reports;
using SD.Components.ServiceDeskDataServices;
using SD.DataTypesCore.Data.Change;
using SD.DataTypesCore.Data.Common;
using Servers.DataServices;
using Servers.Soap;
using WorkflowHost;
using Xunit;

namespace Enterprise.Tests
{
    // Runs alone: the searches read the exchange directory setting that other classes set.
    [CollectionDefinition("DataService", DisableParallelization = true)]
    public class DataServiceCollection
    {
    }

    /// <summary>Jobs J28–J31 against the in-process ServiceDesk data service replacement.</summary>
    [Collection("DataService")]
    public class DataServiceTests : IDisposable
    {
        /// <summary>
        /// The host starts in the constructor and is disposed in Dispose, so no server outlives its
        /// test.
        /// </summary>
        private readonly SoapHost host = new SoapHost(0);
        /// <summary>
        /// The service is given the data folder under the test run's base directory; the names and
        /// counts the tests expect come from what it serves from there.
        /// </summary>
        private readonly ServiceDeskDataServicesServer service = new ServiceDeskDataServicesServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
        /// <summary>
        /// Holds the workflow variables: steps write their results here under the Result name, and
        /// tests put inputs here for sets that use a variable attribute.
        /// </summary>
        private readonly IData data = new DataHolder();

        public DataServiceTests()
        {
            // Registered under ServicePath, the same path that Step appends to BaseUrl, so every
            // step reaches this service.
            host.Register(ServiceDeskDataServicesServer.ServicePath, service, ServiceDeskDataServicesServer.Namespace);
            host.Start();
        }

        public void Dispose()
        {
            host.Dispose();
        }

        /// <summary>Runs a step of SD.Components (type name without "SD.Components.") against the service, output to the variable named result.</summary>
        private void Step(string component, string sets, string result = "r")
        {
            // Example: Step("X", "<set name='A'>b</set>") runs type "SD.Components.X,
            // SD.Components" with Url, then Result set to r, then A. Passing null for result
            // leaves out the Result set, for steps whose effect is checked on the service instead.
            Flow.Step(data, "SD.Components." + component + ", SD.Components", "<set name='Url'>" + host.BaseUrl + ServiceDeskDataServicesServer.ServicePath + "</set>"
                + (result == null ? "" : "<set name='Result'>" + result + "</set>") + sets);
        }

        private T[] Items<T>(string name)
        {
            // A plain cast: a null variable gives null, and a value of another type throws
            // InvalidCastException.
            return (T[])data[name];
        }

        [Fact]
        public void J28ReferenceLists()
        {
            Step("ServiceCalls.GetAllBusinessServicesComponent", "", "services");
            Step("ServiceCalls.GetAllCollectionsComponent", "", "collections");
            Step("ServiceCalls.GetAllSystemTypesComponent", "", "systems");
            Step("ServiceCalls.GetAllCategorizationInfoComponent", "", "categories");
            Step("ServiceCalls.GetAllOSTypesComponent", "", "os");
            Step("ServiceCalls.GetAllDepartmentsComponent", "", "departments");
            Step("ServiceCalls.GetAllLocationsComponent", "", "locations");
            Step("ServiceCalls.GetAllSoftwareManufacturersComponent", "", "makers");
            Step("ServiceCalls.GetCurrencyTypesComponent", "", "currencies");
            Step("ServiceCalls.GetEmailHeaderAndFooter", "", "mail");
            // Filtered by asset type and manufacturer down to one model; IgnoredUsageSendsNull
            // runs this step with no manufacturer and the asset type marked Skip, and gets three.
            Step("ServiceCalls.GetAllHardwareTypesComponent", "<set name='AssetType'>laptop</set><set name='Manufacturer'>DELL</set>", "hardware");
            Assert.Equal(new[] { "E-mail", "Network", "Printing" }, Items<BusinessServiceSearchResult>("services").Select(s => s.Name));
            Assert.Equal(new[] { "All Laptops", "Servers" }, Items<string>("collections"));
            Assert.Equal(new[] { "Desktop", "Laptop", "Server", "Printer" }, Items<string>("categories"));
            Assert.Equal("Debian GNU/Linux", Items<GetOperatingSystemsListResult>("os")[1].OSName);
            Assert.Equal("Finance", Items<DepartmentSearchResult>("departments")[1].Name);
            Assert.Equal("L-WH", Items<BusinessLocationSearchResult>("locations")[1].Id);
            Assert.Equal(3, Items<string>("makers").Length);
            Assert.Equal(new[] { "EUR", "USD" }, Items<Currency>("currencies").Select(c => c.Code));
            Assert.StartsWith("Kind regards", ((GetEmailTemplatePartsResult)data["mail"]).Footer);
            Assert.Equal("Precision 5680", Items<AllHardwareSearchResult>("hardware").Single().Model);
        }

        [Fact]
        public void J29Users()
        {
            // Put in place before the step, which reads it through variable='email' rather than as
            // literal text; GetLocationForUser reuses it further down.
            data["email"] = "BOB@example.org";
            Step("ServiceCalls.GetUserDetailsComponent", "<set name='EmailAddress' variable='email'/>", "bob");
            Assert.Equal("Finance", ((UserDetailsResult)data["bob"]).Department);
            Step("ServiceCalls.SearchForUserComponent", "<set name='SearchText'>ann</set>", "hits");
            Assert.Equal("U-ANN", Items<UserSearchResult>("hits").Single().UserId);
            // A search with no match has to give an empty array, not null, for Assert.Empty to
            // pass.
            Step("ServiceCalls.SearchForUserComponent", "<set name='SearchText'>nobody</set>", "none");
            Assert.Empty(Items<UserSearchResult>("none"));
            Step("ServiceCalls.GetDepartmentforUserComponent", "<set name='UserID'>U-ANN</set>", "department");
            Assert.Equal("D-IT", ((DepartmentSearchResult)data["department"]).Id);
            Step("ServiceCalls.GetLocationForUser", "<set name='UserEmail' variable='email'/>", "location");
            Assert.Equal("Warehouse", ((BusinessLocationSearchResult)data["location"]).Name);
        }

        [Fact]
        public void J30Assets()
        {
            Step("ServiceCalls.GetAssetDetailsFromCMDB", "<set name='AssetID'>A-101</set>", "asset");
            Assert.Equal("7HQ2L3", ((GetAssetDetailsfromCMDBResult)data["asset"]).SerialNumber);
            Step("ServiceCalls.GetAssetsForOwnerComponent", "<set name='UserName'>Ann Admin</set>", "owned");
            Assert.Equal(new[] { "A-100", "A-200" }, Items<ReportProcessReference>("owned").Select(a => a.ReferenceID));
            // This is lower-case "servers", while J28 lists the collection as "Servers", so the
            // test also requires the collection name to match regardless of case.
            Step("ServiceCalls.GetAssetsinCollectionComponent", "<set name='CollectionName'>servers</set>", "collection");
            Assert.Equal("SRV-MAIL-01", Items<ReportProcessReference>("collection").Single().Name);
            Step("ServiceCalls.SearchAssetsByName", "<set name='AssetName'>lt-</set>", "named");
            Assert.Equal(2, Items<ReportProcessReference>("named").Length);
            // LocationID is given the location's name, Warehouse, which GetLocationForUser returns
            // in J29.
            Step("ServiceDeskDataServices.GetAssetsForLocation", "<set name='LocationID'>Warehouse</set>", "here");
            Assert.Equal("A-101", Items<ReportProcessReference>("here").Single().ReferenceID);
            // No Result is set; the trigger is checked through the tracking IDs that the service
            // recorded.
            Step("ServiceCalls.TriggerInventoryForMyProcessReferences", "<set name='MyProcessTrackingID'>IM-7</set>", null);
            Assert.Equal(new[] { "IM-7" }, service.InventoryRequests);
        }

        [Fact]
        public void J31Searches()
        {
            // A fresh temporary exchange directory and a uniquely named exchange keep messages
            // from other runs out of these searches.
            EngineSettings.Set("ExchangeDataDirectory", Path.Combine(Path.GetTempPath(), "dataservice-" + Guid.NewGuid().ToString("N")));
            IMessageExchange store = MessageExchangeFactory.GetExchange("ds-" + Guid.NewGuid().ToString("N"));
            store.Put(new Message(new ServiceDeskIncident { TrackingId = "IM-1", Name = "Printer jams", Description = "floor 2" }));
            store.Put(new Message(new ServiceDeskIncident { TrackingId = "IM-2", Name = "VPN down" }));
            store.Put(new Message(new ProblemTicket { TrackingId = "PM-1", Title = "Jams", Description = "All PRINTERS jam" }));
            store.Put(new Message(new ChangeRequest { TrackingId = "CM-1", Title = "New printer" }));
            // Upper-case PRINTER finds IM-1, whose name is "Printer jams" and whose description is
            // "floor 2", and does not find IM-2, so the incident search has to match regardless of
            // case.
            Step("ServiceCalls.SearchIncidentsComponent", "<set name='SearchFor'>PRINTER</set>", "incidents");
            Assert.Equal("IM-1", Items<IncidentSearchResult>("incidents").Single().TrackingId);
            // PM-1's title is "Jams", so "printer" can only match its description "All PRINTERS
            // jam", as a substring and regardless of case.
            Step("ServiceCalls.SearchProblemsComponent", "<set name='SearchText'>printer</set>", "problems");
            Assert.Equal("PM-1", Items<ProblemSearchResult>("problems").Single().TrackingId);
            // "vpn" appears only in incident IM-2, so a problem search that also covered incidents
            // would not come back empty.
            Step("ServiceCalls.SearchForProblemsComponent", "<set name='SearchText'>vpn</set>", "noProblems");
            Assert.Empty(Items<ProblemSearchResult>("noProblems"));
            Step("DB.SearchChangesComponent", "<set name='SearchFor'>printer</set>", "changes");
            Assert.Equal("CM-1", Items<ChangeRequestSearchResult>("changes").Single().TrackingId);
            Step("ServiceCalls.SearchLocationsComponent", "<set name='TextToFind'>dock road</set>", "locations");
            Assert.Equal("L-WH", Items<BusinessLocationSearchResult>("locations").Single().Id);
        }

        [Fact]
        public void NullResultIsRefusedUnlessCanReturnNull()
        {
            string unknown = "<set name='EmailAddress'>carol@example.org</set>";
            Assert.Equal("Null return is not allowed", Assert.ThrowsAny<Exception>(() => Step("ServiceCalls.GetUserDetailsComponent", unknown)).Message);
            // Set beforehand so that the next assertion shows the step overwrote r with null
            // rather than leaving it untouched.
            data["r"] = "earlier";
            Step("ServiceCalls.GetUserDetailsComponent", unknown + "<set name='CanReturnNull'>true</set>");
            Assert.Null(data["r"]);
        }

        [Fact]
        public void IgnoredUsageSendsNull()
        {
            // With the search text marked Ignore, the search is not narrowed: it returns 2 users
            // instead of the single match for "ann" in J29.
            Step("ServiceCalls.SearchForUserComponent", "<set name='SearchText'>ann</set><set name='Usage_Input_SearchText'>Ignore</set>");
            Assert.Equal(2, Items<UserSearchResult>("r").Length);
            Step("ServiceCalls.GetAllHardwareTypesComponent", "<set name='AssetType'>printer</set><set name='Usage_Input_AssetType'>Skip</set>");
            Assert.Equal(3, Items<AllHardwareSearchResult>("r").Length);
        }

        [Fact]
        public void LocationForUserNeedsIdOrEmail()
        {
            // These workflows are loaded but never run, so only GetInvalidReasons matters: with
            // nothing set it reports at least one reason, and with UserID alone it reports none.
            string step = "<workflow><step component='SD.Components.ServiceCalls.GetLocationForUser, SD.Components'><set name='Url'>u</set>{0}</step></workflow>";
            Assert.NotEmpty(((AbstractProcessComponent)WorkflowLoader.LoadXml(string.Format(step, "")).Steps[0]).GetInvalidReasons());
            Assert.Empty(((AbstractProcessComponent)WorkflowLoader.LoadXml(string.Format(step, "<set name='UserID'>U-BOB</set>")).Steps[0]).GetInvalidReasons());
            Step("ServiceCalls.GetLocationForUser", "<set name='UserID'>U-BOB</set>");
            Assert.Equal("L-WH", ((BusinessLocationSearchResult)data["r"]).Id);
        }
    }
}
