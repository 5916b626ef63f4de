// Stand-in for the workflow platform's integration library (Alvovio.Workflow.Core): its generated SOAP proxies of the report and helpdesk services.
using System.Data;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;

namespace Alvovio.Workflow.Core.ReportMgmtWS
{
    [WebServiceBinding(Name = "ReportManagementServiceSoap", Namespace = Ns)]
    public class ReportManagementService : SoapHttpClientProtocol
    {
        internal const string Ns = "http://alvovio.example/workflow/reports/";

        /// <summary>Runs a report; the answer is the report's rows as a DataSet document with its schema.</summary>
        [SoapDocumentMethod(Ns + "RunReport", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode RunReport(string reportGuid)
        {
            return (XmlNode)Invoke("RunReport", new object[] { reportGuid })[0];
        }

        /// <summary>As RunReport, with parameters written "Name=value,Name=value".</summary>
        [SoapDocumentMethod(Ns + "RunReportWithParameters", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode RunReportWithParameters(string reportGuid, string parameters)
        {
            return (XmlNode)Invoke("RunReportWithParameters", new object[] { reportGuid, parameters })[0];
        }
    }
}

namespace Alvovio.Workflow.Core.ReportMgmtWS7
{
    /// <summary>The newer server's proxy: the same operations and messages.</summary>
    [WebServiceBinding(Name = "ReportManagementServiceSoap", Namespace = Ns)]
    public class ReportManagementService : ReportMgmtWS.ReportManagementService
    {
    }
}

namespace Alvovio.Workflow.Core.HelpdeskWS
{
    [WebServiceBinding(Name = "WebServiceSoap", Namespace = Ns)]
    public class WebService : SoapHttpClientProtocol
    {
        internal const string Ns = "http://alvovio.example/workflow/helpdesk/";

        /// <summary>Runs a query on the helpdesk database; at most maxRows rows come back.</summary>
        [SoapDocumentMethod(Ns + "ExecuteQuery", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataSet ExecuteQuery(string sql, int maxRows)
        {
            return (DataSet)Invoke("ExecuteQuery", new object[] { sql, maxRows })[0];
        }
    }
}
