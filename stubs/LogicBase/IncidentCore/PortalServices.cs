// Stand-in for the workflow engine's SDK: the clients of the portal's profile and reporting-storage services (only named by type; no operation is called).
using System.Web.Services;
using System.Web.Services.Protocols;

namespace LogicBase.Core.Ensemble.Profile
{
    [WebServiceBinding(Name = "ProfileServiceSoap", Namespace = LogicBase.Core.Ensemble.WorkflowTasks.WorkflowTasks.Ns)]
    public class ProfileService : SoapHttpClientProtocol
    {
    }
}

namespace LogicBase.Core.Ensemble.ReportingStorageGateway
{
    [WebServiceBinding(Name = "ReportingStorageGatewayServiceSoap", Namespace = LogicBase.Core.Ensemble.WorkflowTasks.WorkflowTasks.Ns)]
    public class ReportingStorageGatewayService : SoapHttpClientProtocol
    {
    }
}
