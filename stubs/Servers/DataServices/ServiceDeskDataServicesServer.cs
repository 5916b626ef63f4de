// Stands in for the ServiceDesk data service (/SD.DataServices/ServiceDeskDataServices.asmx): reference data from data/servicedesk.xml, ticket searches over the exchange store.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LogicBase.Core;
using LogicBase.Core.Ensemble.ReportingStorageGateway;
using Mono.Data.Sqlite;
using SD.Components.DB;
using SD.Components.NotificationServer7Reports;
using SD.Components.ServiceDeskDataServices;
using SD.DataTypesCore.Data.Change;
using SD.DataTypesCore.Data.Common;

namespace Servers.DataServices
{
    [XmlRoot("ServiceDeskData")]
    public class ServiceDeskData
    {
        [XmlArrayItem("Service")] public BusinessServiceSearchResult[] BusinessServices;
        public Collection[] Collections;
        [XmlArrayItem("Type")] public string[] SystemTypes;
        [XmlArrayItem("OS")] public GetOperatingSystemsListResult[] OSTypes;
        [XmlArrayItem("Department")] public DepartmentSearchResult[] Departments;
        [XmlArrayItem("Location")] public BusinessLocationSearchResult[] Locations;
        [XmlArrayItem("Manufacturer")] public string[] SoftwareManufacturers;
        public Currency[] Currencies;
        public GetEmailTemplatePartsResult EmailTemplateParts;
        [XmlArrayItem("Hardware")] public AllHardwareSearchResult[] HardwareTypes;
        public User[] Users;
        [XmlArrayItem("Asset")] public GetAssetDetailsfromCMDBResult[] Assets;
    }

    public class Collection
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Assets;
    }

    public class User
    {
        [XmlAttribute] public string Id, Name, Email, Phone, Department, Location;
    }

    public class ServiceDeskDataServicesServer
    {
        public const string ServicePath = "/SD.DataServices/ServiceDeskDataServices.asmx";
        public const string Namespace = ServiceDeskDataServices.N;

        readonly ServiceDeskData data;
        readonly string slaFile;
        public readonly List<string> InventoryRequests = new List<string>();

        public ServiceDeskDataServicesServer(string dataDirectory)
        {
            slaFile = Services.DataFile(dataDirectory, "sla-definitions.xml");
            using (var file = File.OpenRead(Services.DataFile(dataDirectory, "servicedesk.xml")))
            {
                data = (ServiceDeskData)new XmlSerializer(typeof(ServiceDeskData)).Deserialize(file);
            }
        }

        static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        // True when no text is given or the field holds it, case-insensitively.
        static bool Has(string field, string text)
        {
            return string.IsNullOrEmpty(text) || (field ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        User FindUser(string key)
        {
            return data.Users.FirstOrDefault(u => Same(u.Id, key) || Same(u.Email, key) || Same(u.Name, key));
        }

        ReportProcessReference[] Assets(Func<GetAssetDetailsfromCMDBResult, bool> match)
        {
            return data.Assets.Where(match).Select(a => new ReportProcessReference { ReferenceID = a.AssetId, Name = a.Name, ReferenceType = a.AssetType }).ToArray();
        }

        public BusinessServiceSearchResult[] GetAllBusinessServices()
        {
            return data.BusinessServices;
        }

        public string[] GetAllCollections()
        {
            return data.Collections.Select(c => c.Name).ToArray();
        }

        public string[] GetAllSystemTypes()
        {
            return data.SystemTypes;
        }

        public GetOperatingSystemsListResult[] GetAllOSTypes()
        {
            return data.OSTypes;
        }

        public DepartmentSearchResult[] GetAllDepartments()
        {
            return data.Departments;
        }

        public BusinessLocationSearchResult[] GetAllLocations()
        {
            return data.Locations;
        }

        public string[] GetAllSoftwareManufacturers()
        {
            return data.SoftwareManufacturers;
        }

        public Currency[] GetCurrencyTypes()
        {
            return data.Currencies;
        }

        public GetEmailTemplatePartsResult GetEmailTemplateParts()
        {
            return data.EmailTemplateParts;
        }

        public AllHardwareSearchResult[] GetAllHardwareTypes(string assetType, string catalog, string itemName, string manufacturer, string model, string partNumber, string status)
        {
            return data.HardwareTypes.Where(h => Has(h.AssetType, assetType) && Has(h.Catalog, catalog) && Has(h.ItemName, itemName)
                && Has(h.Manufacturer, manufacturer) && Has(h.Model, model) && Has(h.PartNumber, partNumber) && Has(h.Status, status)).ToArray();
        }

        public UserDetailsResult GetUsersDetails(string email)
        {
            User u = data.Users.FirstOrDefault(x => Same(x.Email, email));
            return u == null ? null : new UserDetailsResult
            {
                UserId = u.Id, Name = u.Name, Email = u.Email, Phone = u.Phone,
                Department = data.Departments.Where(d => d.Id == u.Department).Select(d => d.Name).FirstOrDefault(),
                Location = data.Locations.Where(l => l.Id == u.Location).Select(l => l.Name).FirstOrDefault()
            };
        }

        public UserSearchResult[] SearchForUser(string searchText)
        {
            return data.Users.Where(u => Has(u.Name, searchText) || Has(u.Email, searchText) || Has(u.Id, searchText))
                .Select(u => new UserSearchResult { UserId = u.Id, Name = u.Name, Email = u.Email }).ToArray();
        }

        public DepartmentSearchResult GetDepartmentforUser(string userId)
        {
            User u = FindUser(userId);
            return u == null ? null : data.Departments.FirstOrDefault(d => d.Id == u.Department);
        }

        // Either identifier may be null; a user must match every one given.
        public BusinessLocationSearchResult GetLocationforUser(string userId, string userEmail)
        {
            User u = userId == null && userEmail == null ? null
                : data.Users.FirstOrDefault(x => (userId == null || Same(x.Id, userId)) && (userEmail == null || Same(x.Email, userEmail)));
            return u == null ? null : data.Locations.FirstOrDefault(l => l.Id == u.Location);
        }

        public GetAssetDetailsfromCMDBResult GetAssetDetailsfromCMDB(string assetId)
        {
            return data.Assets.FirstOrDefault(a => Same(a.AssetId, assetId));
        }

        // The owner is given by user id, e-mail or name.
        public ReportProcessReference[] GetAssetsForOwner(string userName)
        {
            User u = FindUser(userName);
            return Assets(a => u != null && a.Owner == u.Id);
        }

        public ReportProcessReference[] GetAssetsinCollection(string collectionName)
        {
            Collection c = data.Collections.FirstOrDefault(x => Same(x.Name, collectionName));
            return Assets(a => c != null && c.Assets.Split(' ').Contains(a.AssetId));
        }

        // The location is given by id or name.
        public ReportProcessReference[] GetAllAssetsforLocation(string locationId)
        {
            var l = data.Locations.FirstOrDefault(x => Same(x.Id, locationId) || Same(x.Name, locationId));
            return Assets(a => l != null && a.Location == l.Id);
        }

        public ReportProcessReference[] SearchAssetsByName(string assetName)
        {
            return Assets(a => Has(a.Name, assetName));
        }

        public void TriggerInventoryForReferences(string trackingId)
        {
            lock (InventoryRequests)
            {
                InventoryRequests.Add(trackingId);
            }
            Console.WriteLine("inventory requested for the references of " + trackingId);
        }

        public BusinessLocationSearchResult[] SearchLocations(string searchText)
        {
            return data.Locations.Where(l => Has(l.Name, searchText) || Has(l.Address, searchText) || Has(l.Id, searchText)).ToArray();
        }

        public IncidentSearchResult[] SearchIncidents(string searchText)
        {
            return Search("ServiceDeskIncidentManagement", IncidentSearchResult.Fields, searchText, r => new IncidentSearchResult(r),
                "tracking_id", "incident_name", "incident_description");
        }

        public ProblemSearchResult[] SearchProblems(string searchText)
        {
            return Search("ServiceDeskProblemManagement", ProblemSearchResult.Fields, searchText, r => new ProblemSearchResult(r),
                "tracking_id", "title", "description");
        }

        public SD.DataTypesCore.Data.Incident.SLARequirements SetupSLARequirements(Brareza.ServiceDesk.Data.ServiceDeskIncident incident)
        {
            return SlaDefinitions.Choose(slaFile, incident);
        }

        public ChangeRequestSearchResult[] SearchChanges(string searchText)
        {
            return Search("ServiceDeskChangeManagement", ChangeRequestSearchResult.Fields, searchText, r => new ChangeRequestSearchResult(r),
                "tracking_id", "change_title", "change_description");
        }

        // Rows of a ServiceDesk table, in every exchange store under ExchangeDataDirectory, whose searched columns hold the text.
        static T[] Search<T>(string table, string[] fields, string text, Func<DataRow, T> make, params string[] searched)
        {
            string directory = EngineSettings.Get("ExchangeDataDirectory");
            directory = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "exchange-data" : directory);
            var found = new List<T>();
            foreach (string file in Directory.Exists(directory) ? Directory.GetFiles(directory, "*.sqlite") : new string[0])
            {
                using (var connection = new SqliteConnection("Data Source=" + file + ";Version=3"))
                using (SqliteCommand command = connection.CreateCommand())
                {
                    connection.Open();
                    command.CommandText = "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = @table";
                    command.Parameters.AddWithValue("@table", table);
                    if (Convert.ToInt64(command.ExecuteScalar()) == 0)
                    {
                        continue;
                    }
                    command.CommandText = "SELECT " + string.Join(", ", fields) + " FROM " + table + " WHERE "
                        + string.Join(" OR ", searched.Select(c => "instr(lower(ifnull(" + c + ", '')), lower(@text)) > 0"));
                    command.Parameters.AddWithValue("@text", text ?? "");
                    var rows = new DataTable();
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        rows.Load(reader);
                    }
                    found.AddRange(rows.Rows.Cast<DataRow>().Select(make));
                }
            }
            return found.ToArray();
        }
    }
}
