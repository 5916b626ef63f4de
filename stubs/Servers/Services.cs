// Registers every replacement SOAP service at the path its callers use (stands in for the outside web servers' addresses).
using Servers.Helpdesk;
using Servers.DataServices;
using Servers.Portal;
using Servers.Reports;
using Servers.Rules;
using Servers.ServiceDesk;
using Servers.Soap;

namespace Servers
{
    public static class Services
    {
        // Returns the host with every service registered, not yet started.
        public static SoapHost CreateHost(int port, string dataDir)
        {
            var host = new SoapHost(port);
            var portal = new PortalDirectory(dataDir);
            host.Register(RulesDataServiceServer.ServicePath, new RulesDataServiceServer(portal), RulesDataServiceServer.Namespace);
            host.Register(UsermanServer.ServicePath, new UsermanServer(portal), PortalDirectory.Namespace);
            host.Register(WorkflowTasksServer.ServicePath, new WorkflowTasksServer(portal, System.Console.Out), PortalDirectory.Namespace);
            host.Register(ArticlesServer.ServicePath, new ArticlesServer(portal), PortalDirectory.Namespace);
            host.Register(IncidentManagementServer.ServicePath, new IncidentManagementServer(), IncidentManagementServer.Namespace);
            host.Register(IncidentRulesetServer.ServicePath, new IncidentRulesetServer(), IncidentRulesetServer.Namespace);
            host.Register(ChangeManagementServer.ServicePath, new ChangeManagementServer(), ChangeManagementServer.Namespace);
            host.Register(ProblemManagementServer.ServicePath, new ProblemManagementServer(), ProblemManagementServer.Namespace);
            host.Register(KnowledgeBaseServer.ServicePath, new KnowledgeBaseServer(), KnowledgeBaseServer.Namespace);
            host.Register(ChatTaskServer.ServicePath, new ChatTaskServer(), ChatTaskServer.Namespace);
            host.Register(RoutingServer.ServicePath, new RoutingServer(dataDir), RoutingServer.Namespace);
            host.Register(MigratedIncidentsServer.ServicePath, new MigratedIncidentsServer(), MigratedIncidentsServer.Namespace);
            host.Register(InboundMailServer.ServicePath, new InboundMailServer(), InboundMailServer.Namespace);
            host.Register(CallbackServer.ServicePath, new CallbackServer(), CallbackServer.Namespace);
            System.Array.ForEach(ReportManagementServer.ServicePaths, path => host.Register(path, new ReportManagementServer(dataDir), ReportManagementServer.Namespace));
            host.Register(HelpdeskServer.ServicePath, new HelpdeskServer(dataDir), HelpdeskServer.Namespace);
            host.Register(ServiceDeskDataServicesServer.ServicePath, new ServiceDeskDataServicesServer(dataDir), ServiceDeskDataServicesServer.Namespace);
            return host;
        }

        // A data file from the data directory, or the reference copy shipped beside Servers.exe when that directory has none.
        public static string DataFile(string dataDir, string name)
        {
            string path = System.IO.Path.Combine(dataDir, name);
            return System.IO.File.Exists(path) ? path : System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }
    }
}
