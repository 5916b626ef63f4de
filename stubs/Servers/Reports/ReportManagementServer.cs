// Stands in for the report management service (both server versions' ReportManagementService.asmx): runs the reports the components call over data/resources.xml.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace Servers.Reports
{
    public class ReportManagementServer
    {
        public static readonly string[] ServicePaths = { "/altiris/asdk.ns/ReportManagementService.asmx", "/brareza/asdk.ns/ReportManagementService.asmx" };
        public const string Namespace = "http://alvovio.example/workflow/reports/";

        const string UserColumns = "Guid:guid,Name,Domain,PersonalTitle,GivenName,Initials,Surname,DisplayName,OfficeLocation,OfficeTelephone,Email,JobTitle,"
            + "Department,Company,HomeTelephone,Mobile,Pager,Facsimile,StreetAddress,POBox,City,State,Zip,Country";
        readonly string file;

        public ReportManagementServer(string dataDirectory)
        {
            file = Services.DataFile(dataDirectory, "resources.xml");
        }

        public XmlNode RunReport(string reportGuid)
        {
            return RunReportWithParameters(reportGuid, null);
        }

        // parameters: "Name=value,Name=value"; names match without spaces and case.
        public XmlNode RunReportWithParameters(string reportGuid, string parameters)
        {
            var args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in (parameters ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                args[pair.Substring(0, eq < 0 ? pair.Length : eq).Replace(" ", "")] = eq < 0 ? "" : pair.Substring(eq + 1);
            }
            Func<string, string> arg = name => args.ContainsKey(name) ? args[name] : "";
            XElement root = XDocument.Load(file).Root;
            Func<string, IEnumerable<XElement>> all = name => root.Elements(name);
            DataTable table;
            switch (reportGuid.ToLowerInvariant())
            {
                case "cbd56d75-6a49-451e-8b8d-7da73de5f9b7":
                    table = Table(all("location"), "_ResourceGuid:guid,Name,Description,_id:long,Id=id,Address,City,State,Country,Zip");
                    break;
                case "aeb8baec-cea9-4838-85fb-1572542f69a9":
                    table = Table(all("asset").Where(a => Same(a, "Owner", arg("ownerId"))), "Name,Description,Guid=ResourceGuid:guid,ResourceTypeGuid:guid");
                    break;
                case "f5616a33-5026-44dd-a5d6-8808926933b8":
                    table = Table(all("asset").Where(a => ((string)a.Attribute("Name")).IndexOf(arg("AssetName"), StringComparison.OrdinalIgnoreCase) >= 0),
                        "_ResourceGuid:guid,_ResourceTypeGuid:guid,_AssetStatusGuid:guid,Asset Type,Status,Manufacturer,Model,Serial Number,System Number,Barcode,"
                        + "Last Barcode Scan:date,Asset Tag,Name");
                    break;
                case "8e05b836-d1e6-4c6e-83c1-1c3fc8067fe0":
                    XElement location = all("location").FirstOrDefault(l => Same(l, "ResourceGuid", arg("LocationId")));
                    table = Table(location == null ? new XElement[0] : all("asset").Where(a => Same(a, "Location", arg("LocationId")))
                        .Select(a => new XElement(a.Name, a.Attributes(), new XAttribute("LocationName", (string)location.Attribute("Name")))),
                        "Asset Name=Name,_ResourceGuid:guid,Asset Type,Asset Tag,Location=LocationName,Serial Number,System Number");
                    break;
                case "6391aa43-8567-4c59-9224-ef1f30f05d87":
                    int max = int.Parse(arg("MaxResults") == "" ? "0" : arg("MaxResults"), CultureInfo.InvariantCulture);
                    IEnumerable<XElement> found = all("resource").Where(r => Same(r, "ResourceType", arg("ResourceType"))
                        && (arg("DataClassFilter") == "" || Same(r, "DataClass", arg("DataClassFilter"))) && ((string)r.Attribute("Name")).IndexOf(arg("SearchString"), StringComparison.OrdinalIgnoreCase) >= 0);
                    table = Table(max > 0 ? found.Take(max) : found, "_guid:guid,Name");
                    break;
                case "bc740fd1-690c-4ede-8f59-493577d8c752":
                    table = Table(all("operatingSystem"), "OS Name,OS Version");
                    break;
                case "0532be5c-35d6-4fce-93cb-db94b9365dd7":
                    table = Table(all("manufacturer"), "Company Name");
                    break;
                case "88d8a3e7-82cd-4bc6-8004-fbd5aa975b81":
                    table = Table(all("businessService"), "Name,Description,ServiceGuid:guid");
                    break;
                case "5467c454-e66e-484d-a1a9-893be49715b3":
                    table = Table(all("department"), "_ResourceGuid:guid,Name,Description,Id,Telephone,Fax,Email");
                    break;
                case "6d394fab-7912-4325-ba30-bd616b39dd7f":
                    table = Table(all("hardwareType"), "ResourceTypeId:int,Guid:guid,ClassGuid:guid,Name,Description,CreatedDate:date,ModifiedDate:date");
                    break;
                case "53c0a058-ffee-49fc-aec5-a6a4fbccf96c":
                    string login = arg("LoginNameOrEmail");
                    table = Table(all("user").Where(u => Same(u, "Name", login) || Same(u, "Email", login)
                        || string.Equals((string)u.Attribute("Domain") + "\\" + (string)u.Attribute("Name"), login, StringComparison.OrdinalIgnoreCase)), UserColumns);
                    break;
                default:
                    throw new ArgumentException("Unknown report " + reportGuid);
            }
            var dataSet = new DataSet("NewDataSet") { Locale = CultureInfo.InvariantCulture };
            dataSet.Tables.Add(table);
            var writer = new StringWriter();
            dataSet.WriteXml(writer, XmlWriteMode.WriteSchema);
            var document = new XmlDocument();
            document.LoadXml(writer.ToString());
            return document.DocumentElement;
        }

        static bool Same(XElement element, string attribute, string value)
        {
            return string.Equals((string)element.Attribute(attribute), value, StringComparison.OrdinalIgnoreCase);
        }

        // columns: "Column Name[=attribute][:guid|date|int|long]"; the attribute defaults to the name without spaces and '_'.
        static DataTable Table(IEnumerable<XElement> rows, string columns)
        {
            var types = new Dictionary<string, Type> { { "guid", typeof(Guid) }, { "date", typeof(DateTime) }, { "int", typeof(int) }, { "long", typeof(long) } };
            var table = new DataTable("Table") { Locale = CultureInfo.InvariantCulture };
            var attributes = new List<string>();
            foreach (string spec in columns.Split(','))
            {
                string[] typed = spec.Split(':'), named = typed[0].Split('=');
                attributes.Add(named.Length > 1 ? named[1] : Regex.Replace(named[0], "[^A-Za-z0-9]", ""));
                DataColumn column = table.Columns.Add(named[0], typed.Length > 1 ? types[typed[1]] : typeof(string));
                if (column.DataType == typeof(DateTime))
                {
                    column.DateTimeMode = DataSetDateTime.Unspecified;
                }
            }
            foreach (XElement element in rows)
            {
                DataRow row = table.NewRow();
                for (int i = 0; i < attributes.Count; i++)
                {
                    string text = (string)element.Attribute(attributes[i]);
                    Type type = table.Columns[i].DataType;
                    if (!string.IsNullOrEmpty(text))
                    {
                        row[i] = type == typeof(Guid) ? new Guid(text) : type == typeof(DateTime) ? XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.Unspecified)
                            : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                    }
                }
                table.Rows.Add(row);
            }
            return table;
        }
    }
}
