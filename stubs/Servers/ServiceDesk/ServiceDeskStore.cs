// Stands in for the ServiceDesk process services' own storage: tickets in the ServiceDesk exchange store and the processes started.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Services;
using LogicBase.Core;
using LogicBase.Core.Ensemble.ReportingStorageGateway;
using LogicBase.Core.Messaging;
using LogicBase.Core.Messaging.Implementations;

namespace Servers.ServiceDesk
{
    /// <summary>A process a service started: its ids, what it is about and the step it stands at.</summary>
    public class ProcessInfo
    {
        public string ProcessId;
        public string TrackingId;
        public string Title;
        public string Description;
        public string Stage;
        public ReportProcessReference[] References;
    }

    /// <summary>
    /// Tickets (incidents, changes, problems) are kept in the exchange named by the setting ServiceDeskExchange (default
    /// "ServiceDesk") under ExchangeDataDirectory, where the DB jobs and the data service read them.
    /// </summary>
    public static class ServiceDeskStore
    {
        private static readonly List<ProcessInfo> processes = new List<ProcessInfo>();

        public static RelationalMapperExchange Exchange
        {
            get { return (RelationalMapperExchange)MessageExchangeFactory.GetExchange(EngineSettings.Get("ServiceDeskExchange") ?? "ServiceDesk"); }
        }

        /// <summary>The SOAP namespace a proxy class is bound to.</summary>
        public static string Namespace(Type proxy)
        {
            return ((WebServiceBindingAttribute)Attribute.GetCustomAttribute(proxy, typeof(WebServiceBindingAttribute))).Namespace;
        }

        /// <summary>Gives a ticket the next tracking id "PREFIX-000001" of its type and a new process id, stores it as a new ticket.</summary>
        public static ProcessInfo Store(object ticket, string prefix, string stage)
        {
            Type type = ticket.GetType();
            int last = 0;
            lock (processes)
            {
                foreach (Message stored in Exchange.Get(type, int.MaxValue))
                {
                    string id = Text(stored.PayLoad, "TrackingId");
                    int n;
                    if (id.StartsWith(prefix + "-") && int.TryParse(id.Substring(prefix.Length + 1), out n))
                    {
                        last = Math.Max(last, n);
                    }
                }
                type.GetProperty("TrackingId").SetValue(ticket, prefix + "-" + (last + 1).ToString("D6"), null);
                type.GetProperty("ProcessId").SetValue(ticket, Guid.NewGuid().ToString(), null);
                if (ticket is AbstractRelationalMappingObject)
                {
                    ((AbstractRelationalMappingObject)ticket).PrimaryKeyID = null;
                }
                Exchange.Put(new Message(ticket));
            }
            return Register(Text(ticket, "ProcessId"), Text(ticket, "TrackingId"), Text(ticket, "Title") + Text(ticket, "Name"), Text(ticket, "Description"), stage);
        }

        public static ProcessInfo Register(string processId, string trackingId, string title, string description, string stage)
        {
            var process = new ProcessInfo { ProcessId = processId, TrackingId = trackingId, Title = title, Description = description, Stage = stage };
            lock (processes)
            {
                processes.Add(process);
            }
            return process;
        }

        /// <summary>A process started here, or a ticket of one of the given types in the store, by process or tracking id; null if none.</summary>
        public static ProcessInfo Find(string id, params Type[] ticketTypes)
        {
            lock (processes)
            {
                ProcessInfo known = processes.LastOrDefault(p => p.ProcessId == id || p.TrackingId == id);
                if (known != null || id == null)
                {
                    return known;
                }
                foreach (Type type in ticketTypes)
                {
                    foreach (Message stored in Exchange.Get(type, int.MaxValue))
                    {
                        object t = stored.PayLoad;
                        if (Text(t, "ProcessId") == id || Text(t, "TrackingId") == id)
                        {
                            return new ProcessInfo { ProcessId = Text(t, "ProcessId"), TrackingId = Text(t, "TrackingId"), Title = Text(t, "Title") + Text(t, "Name"), Description = Text(t, "Description") };
                        }
                    }
                }
            }
            return null;
        }

        private static string Text(object item, string property)
        {
            PropertyInfo p = item.GetType().GetProperty(property);
            return p == null ? "" : Convert.ToString(p.GetValue(item, null)) ?? "";
        }
    }
}
