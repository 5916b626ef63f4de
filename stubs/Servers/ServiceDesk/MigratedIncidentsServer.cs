// Stands in for the ServiceDesk migrated-incidents monitor (/SD.MonitorMigratedIncidents/MyService.asmx): keeps migrated incidents as desk incidents.
using System;
using System.Linq;
using Brareza.ServiceDesk.Data;
using LogicBase.Core.Messaging;
using LogicBase.Core.Messaging.Implementations;
using SD.Components.ServiceDeskMonitorMigratedIncidents;

namespace Servers.ServiceDesk
{
    public class MigratedIncidentsServer
    {
        public const string ServicePath = "/SD.MonitorMigratedIncidents/MyService.asmx";
        public static readonly string Namespace = ServiceDeskStore.Namespace(typeof(MyService));

        /// <summary>
        /// Creates the desk incident of a migrated incident the first time, afterwards brings its close code up to date: the
        /// incident is closed with the legacy status when that status is one of the comma-separated close codes. Returns the tracking id.
        /// </summary>
        public string Execute(MigratedServiceDeskIncident incident, string NSAddress, bool NSUseHTTPS, string NSUserName, string NSPassword, string NSDomain, string CloseCodes)
        {
            if (incident == null || string.IsNullOrEmpty(incident.LegacyIncidentID))
            {
                throw new ArgumentException("A migrated incident needs its legacy incident id.");
            }
            string source = "Migrated " + incident.LegacyIncidentID;
            bool closed = (CloseCodes ?? "").Split(',').Any(c => c.Trim().Length > 0 && string.Equals(c.Trim(), incident.Status, StringComparison.OrdinalIgnoreCase));
            Array found = ServiceDeskStore.Exchange.GetObjectsWhere(typeof(ServiceDeskIncident), new FieldWhereCondition("source", MessageQueryAttributeQueryType.Equals, source));
            if (found.Length > 0)
            {
                var known = (ServiceDeskIncident)found.GetValue(0);
                known.CloseCode = closed ? incident.Status : "";
                ServiceDeskStore.Exchange.Put(new Message(known));
                return known.TrackingId;
            }
            var created = new ServiceDeskIncident { Name = incident.Title, Description = incident.Description, Priority = incident.Priority, Source = source, CloseCode = closed ? incident.Status : "" };
            if (incident.DateCreated != default(DateTime))
            {
                created.CreateDate = incident.DateCreated;
            }
            return IncidentManagementServer.Create(created, incident.ContactEmail, source, "Migrated from " + NSAddress).TrackingId;
        }
    }
}
