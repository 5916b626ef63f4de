/*
 * Synchronous SOAP client for the ServiceDesk data service, plus two result types and two
 * completed-event-args classes. Every proxy method takes the same path: it passes its own name and
 * its arguments, in declared order, to SoapHttpClientProtocol.Invoke. Invoke serializes them as a
 * request in namespace N, posts it to the client's Url and returns the deserialized response
 * parts. The first part is the return value and is cast to the declared type. A SOAP fault or
 * transport error from Invoke reaches the caller as an exception, and the inherited Url must point
 * at the service before the first call.
 */
using System;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using LogicBase.Core.Ensemble.ReportingStorageGateway;
using SD.Components.DB;
using SD.DataTypesCore.Data.Change;
using SD.DataTypesCore.Data.Common;
using OSType = SD.Components.NotificationServer7Reports.GetOperatingSystemsListResult;

namespace SD.Components.ServiceDeskDataServices
{
    /// <summary>Client of the ServiceDesk data service (/SD.DataServices/ServiceDeskDataServices.asmx), document/literal.</summary>
    [WebServiceBinding(Name = "ServiceDeskDataServicesSoap", Namespace = N)]
    [DesignerCategory("code")]
    public partial class ServiceDeskDataServices : SoapHttpClientProtocol
    {
        /// <summary>The service's SOAP namespace; the replacement in stubs/Servers uses it too.</summary>
        public const string N = "http://servicedesk.local/DataServices/";

        /// <summary>
        /// The action URI is N followed by the operation name, and the request and response
        /// elements are qualified with N. The string given to Invoke must equal the method's name,
        /// because Invoke finds this attribute's settings by that name. Methods without parameters
        /// pass an empty argument array.
        /// </summary>
        [SoapDocumentMethod(N + "GetAllBusinessServices", RequestNamespace = N, ResponseNamespace = N)]
        public BusinessServiceSearchResult[] GetAllBusinessServices()
        {
            return (BusinessServiceSearchResult[])Invoke("GetAllBusinessServices", new object[0])[0];
        }

        [SoapDocumentMethod(N + "GetAllCollections", RequestNamespace = N, ResponseNamespace = N)]
        public string[] GetAllCollections()
        {
            return (string[])Invoke("GetAllCollections", new object[0])[0];
        }

        [SoapDocumentMethod(N + "GetAllSystemTypes", RequestNamespace = N, ResponseNamespace = N)]
        public string[] GetAllSystemTypes()
        {
            return (string[])Invoke("GetAllSystemTypes", new object[0])[0];
        }

        /// <summary>
        /// OSType is the alias in the using block for the NotificationServer7Reports result type,
        /// so that type's serialization mapping shapes each array element.
        /// </summary>
        [SoapDocumentMethod(N + "GetAllOSTypes", RequestNamespace = N, ResponseNamespace = N)]
        public OSType[] GetAllOSTypes()
        {
            return (OSType[])Invoke("GetAllOSTypes", new object[0])[0];
        }

        [SoapDocumentMethod(N + "GetAllDepartments", RequestNamespace = N, ResponseNamespace = N)]
        public DepartmentSearchResult[] GetAllDepartments()
        {
            return (DepartmentSearchResult[])Invoke("GetAllDepartments", new object[0])[0];
        }

        [SoapDocumentMethod(N + "GetAllLocations", RequestNamespace = N, ResponseNamespace = N)]
        public BusinessLocationSearchResult[] GetAllLocations()
        {
            return (BusinessLocationSearchResult[])Invoke("GetAllLocations", new object[0])[0];
        }

        [SoapDocumentMethod(N + "GetAllSoftwareManufacturers", RequestNamespace = N, ResponseNamespace = N)]
        public string[] GetAllSoftwareManufacturers()
        {
            return (string[])Invoke("GetAllSoftwareManufacturers", new object[0])[0];
        }

        [SoapDocumentMethod(N + "GetCurrencyTypes", RequestNamespace = N, ResponseNamespace = N)]
        public Currency[] GetCurrencyTypes()
        {
            return (Currency[])Invoke("GetCurrencyTypes", new object[0])[0];
        }

        /// <summary>
        /// Returns one object, not an array; GetEmailTemplatePartsResult below shows how its two
        /// values are read.
        /// </summary>
        [SoapDocumentMethod(N + "GetEmailTemplateParts", RequestNamespace = N, ResponseNamespace = N)]
        public GetEmailTemplatePartsResult GetEmailTemplateParts()
        {
            return (GetEmailTemplatePartsResult)Invoke("GetEmailTemplateParts", new object[0])[0];
        }

        [SoapDocumentMethod(N + "GetAllHardwareTypes", RequestNamespace = N, ResponseNamespace = N)]
        public AllHardwareSearchResult[] GetAllHardwareTypes(string assetType, string catalog, string itemName, string manufacturer, string model, string partNumber, string status)
        {
            // Invoke pairs array entries with the method's parameters by position, so the seven
            // filter strings must stay in the same order as the signature.
            return (AllHardwareSearchResult[])Invoke("GetAllHardwareTypes", new object[] { assetType, catalog, itemName, manufacturer, model, partNumber, status })[0];
        }

        [SoapDocumentMethod(N + "GetUsersDetails", RequestNamespace = N, ResponseNamespace = N)]
        public UserDetailsResult GetUsersDetails(string email)
        {
            return (UserDetailsResult)Invoke("GetUsersDetails", new object[] { email })[0];
        }

        [SoapDocumentMethod(N + "SearchForUser", RequestNamespace = N, ResponseNamespace = N)]
        public UserSearchResult[] SearchForUser(string searchText)
        {
            return (UserSearchResult[])Invoke("SearchForUser", new object[] { searchText })[0];
        }

        [SoapDocumentMethod(N + "GetDepartmentforUser", RequestNamespace = N, ResponseNamespace = N)]
        public DepartmentSearchResult GetDepartmentforUser(string userId)
        {
            return (DepartmentSearchResult)Invoke("GetDepartmentforUser", new object[] { userId })[0];
        }

        [SoapDocumentMethod(N + "GetLocationforUser", RequestNamespace = N, ResponseNamespace = N)]
        public BusinessLocationSearchResult GetLocationforUser(string userId, string userEmail)
        {
            // Sends both the user ID and the e-mail address as separate request elements, in that
            // order.
            return (BusinessLocationSearchResult)Invoke("GetLocationforUser", new object[] { userId, userEmail })[0];
        }

        [SoapDocumentMethod(N + "GetAssetDetailsfromCMDB", RequestNamespace = N, ResponseNamespace = N)]
        public GetAssetDetailsfromCMDBResult GetAssetDetailsfromCMDB(string assetId)
        {
            return (GetAssetDetailsfromCMDBResult)Invoke("GetAssetDetailsfromCMDB", new object[] { assetId })[0];
        }

        [SoapDocumentMethod(N + "GetAssetsForOwner", RequestNamespace = N, ResponseNamespace = N)]
        public ReportProcessReference[] GetAssetsForOwner(string userName)
        {
            return (ReportProcessReference[])Invoke("GetAssetsForOwner", new object[] { userName })[0];
        }

        [SoapDocumentMethod(N + "GetAssetsinCollection", RequestNamespace = N, ResponseNamespace = N)]
        public ReportProcessReference[] GetAssetsinCollection(string collectionName)
        {
            return (ReportProcessReference[])Invoke("GetAssetsinCollection", new object[] { collectionName })[0];
        }

        [SoapDocumentMethod(N + "GetAllAssetsforLocation", RequestNamespace = N, ResponseNamespace = N)]
        public ReportProcessReference[] GetAllAssetsforLocation(string locationId)
        {
            return (ReportProcessReference[])Invoke("GetAllAssetsforLocation", new object[] { locationId })[0];
        }

        [SoapDocumentMethod(N + "SearchAssetsByName", RequestNamespace = N, ResponseNamespace = N)]
        public ReportProcessReference[] SearchAssetsByName(string assetName)
        {
            return (ReportProcessReference[])Invoke("SearchAssetsByName", new object[] { assetName })[0];
        }

        [SoapDocumentMethod(N + "TriggerInventoryForReferences", RequestNamespace = N, ResponseNamespace = N)]
        public void TriggerInventoryForReferences(string trackingId)
        {
            // There is no return value and Invoke's result array is dropped, so the caller learns
            // of a failure only through an exception.
            Invoke("TriggerInventoryForReferences", new object[] { trackingId });
        }

        [SoapDocumentMethod(N + "SearchIncidents", RequestNamespace = N, ResponseNamespace = N)]
        public IncidentSearchResult[] SearchIncidents(string searchText)
        {
            return (IncidentSearchResult[])Invoke("SearchIncidents", new object[] { searchText })[0];
        }

        [SoapDocumentMethod(N + "SearchProblems", RequestNamespace = N, ResponseNamespace = N)]
        public ProblemSearchResult[] SearchProblems(string searchText)
        {
            return (ProblemSearchResult[])Invoke("SearchProblems", new object[] { searchText })[0];
        }

        [SoapDocumentMethod(N + "SearchChanges", RequestNamespace = N, ResponseNamespace = N)]
        public ChangeRequestSearchResult[] SearchChanges(string searchText)
        {
            return (ChangeRequestSearchResult[])Invoke("SearchChanges", new object[] { searchText })[0];
        }

        [SoapDocumentMethod(N + "SearchLocations", RequestNamespace = N, ResponseNamespace = N)]
        public BusinessLocationSearchResult[] SearchLocations(string searchText)
        {
            return (BusinessLocationSearchResult[])Invoke("SearchLocations", new object[] { searchText })[0];
        }

        /// <summary>
        /// The incident type comes from the Brareza.ServiceDesk.Data namespace and the result type
        /// from SD.DataTypesCore; XmlSerializer handles both, so both must stay XML-serializable.
        /// </summary>
        [SoapDocumentMethod(N + "SetupSLARequirements", RequestNamespace = N, ResponseNamespace = N)]
        public SD.DataTypesCore.Data.Incident.SLARequirements SetupSLARequirements(Brareza.ServiceDesk.Data.ServiceDeskIncident incident)
        {
            return (SD.DataTypesCore.Data.Incident.SLARequirements)Invoke("SetupSLARequirements", new object[] { incident })[0];
        }
    }

    /// <summary>The e-mail header and footer that notification mails are wrapped in.</summary>
    [Serializable]
    public class GetEmailTemplatePartsResult
    {
        /// <summary>
        /// Header and Footer carry no XmlAttribute marker, so XmlSerializer reads them as child
        /// elements named Header and Footer.
        /// </summary>
        public string Header { get; set; }
        public string Footer { get; set; }

        /// <summary>
        /// String concatenation turns a null part into empty text: a header of "A" with a null
        /// footer prints "header: A | footer: ".
        /// </summary>
        public override string ToString()
        {
            return "header: " + Header + " | footer: " + Footer;
        }
    }

    /// <summary>An asset's record in the configuration management database.</summary>
    [Serializable]
    public class GetAssetDetailsfromCMDBResult
    {
        /// <summary>
        /// Unlike GetEmailTemplatePartsResult, every property here is marked XmlAttribute, so each
        /// value is read from an attribute of the result element, and a child element with the same
        /// name is not read.
        /// </summary>
        [XmlAttribute] public string AssetId { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string AssetType { get; set; }
        [XmlAttribute] public string Manufacturer { get; set; }
        [XmlAttribute] public string Model { get; set; }
        [XmlAttribute] public string SerialNumber { get; set; }
        [XmlAttribute] public string Status { get; set; }
        [XmlAttribute] public string Owner { get; set; }
        [XmlAttribute] public string Location { get; set; }

        public override string ToString()
        {
            // A null part becomes empty text, so a record with only Name and AssetId set still
            // prints, leaving blank gaps between the commas.
            return Name + " (" + AssetId + "): " + AssetType + ", " + Manufacturer + " " + Model + ", serial " + SerialNumber + ", " + Status + ", owner " + Owner + ", location " + Location;
        }
    }

    /// <summary>
    /// Completion arguments whose result is a ReportProcessReference array; the internal
    /// constructor only forwards its four arguments to the generic base.
    /// </summary>
    public class GetAllAssetsforLocationCompletedEventArgs : ProxyCompletedEventArgs<ReportProcessReference[]>
    {
        internal GetAllAssetsforLocationCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState)
        {
        }
    }

    /// <summary>
    /// Same pattern as above, with a BusinessServiceSearchResult array as the result type.
    /// </summary>
    public class GetAllBusinessServicesCompletedEventArgs : ProxyCompletedEventArgs<BusinessServiceSearchResult[]>
    {
        internal GetAllBusinessServicesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState)
        {
        }
    }
}
