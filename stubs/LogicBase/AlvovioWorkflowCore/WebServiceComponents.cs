// Stand-in for the workflow platform's integration library (Alvovio.Workflow.Core): its web-service component bases and keys.
using System;
using System.ComponentModel;
using System.Web.Services.Protocols;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Framework;

namespace Alvovio.Workflow.Core
{
    /// <summary>Keys of the platform's web services, passed to GetWebService.</summary>
    public static class Constants
    {
        public const string ReportMgmtWS = "ReportMgmtWS";
        public const string ReportMgmtWS7 = "ReportMgmtWS7";
        public const string HelpdeskWS = "HelpdeskWS";
    }

    public enum Version
    {
        Any,
        SMP_7_1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class HideIfNSVersionNotRegisteredAttribute : Attribute
    {
        public HideIfNSVersionNotRegisteredAttribute(Version version)
        {
        }
    }

    /// <summary>A single-path component that calls a platform web service on the step's server.</summary>
    public abstract class AbstractBrarezaComponent : AbstractSinglePathProcessComponent
    {
        private VariableOrValueDataType notificationServerName = new VariableOrValueDataType(typeof(string), EngineSettings.Get("NotificationServerName"));
        private VariableOrValueDataType useHTTPS = new VariableOrValueDataType(typeof(bool), false);

        /// <summary>The server (host[:port]) that serves the platform's web services.</summary>
        [Category("Notification Server")]
        [VariableType(typeof(string))]
        public VariableOrValueDataType NotificationServerName
        {
            get { return notificationServerName; }
            set { notificationServerName = value; }
        }

        [Category("Notification Server")]
        [VariableType(typeof(bool))]
        public VariableOrValueDataType UseHTTPS
        {
            get { return useHTTPS; }
            set { useHTTPS = value; }
        }

        /// <summary>Creates the proxy for the key, addressed at http[s]://server/path-of-the-service.</summary>
        protected object GetWebService(string key, IData data)
        {
            SoapHttpClientProtocol proxy;
            string path;
            switch (key)
            {
                case Constants.ReportMgmtWS:
                    proxy = new ReportMgmtWS.ReportManagementService();
                    path = "/altiris/asdk.ns/ReportManagementService.asmx";
                    break;
                case Constants.ReportMgmtWS7:
                    proxy = new ReportMgmtWS7.ReportManagementService();
                    path = "/brareza/asdk.ns/ReportManagementService.asmx";
                    break;
                case Constants.HelpdeskWS:
                    proxy = new HelpdeskWS.WebService();
                    path = "/helpdesk/WebService.asmx";
                    break;
                default:
                    throw new ArgumentException("Unknown web service " + key);
            }
            proxy.Url = ((bool)useHTTPS.GetValue(data) ? "https://" : "http://") + notificationServerName.GetValue(data) + path;
            return proxy;
        }

        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_NotificationServerName", notificationServerName);
            stream.AddValue("_UseHTTPS", useHTTPS);
        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            if (stream.ContainsValue("_NotificationServerName"))
            {
                notificationServerName = stream.GetValue<VariableOrValueDataType>("_NotificationServerName");
            }
            if (stream.ContainsValue("_UseHTTPS"))
            {
                useHTTPS = stream.GetValue<VariableOrValueDataType>("_UseHTTPS");
            }
        }
    }

    public abstract class BaseAltirisSinglePathWSComponent : AbstractBrarezaComponent
    {
    }

    public abstract class BaseBrarezaSinglePathWSComponent : BaseAltirisSinglePathWSComponent
    {
    }
}

// Namespaces the components import from the platform library without using a type of them.
namespace Alvovio.Workflow.Core.DAL { internal static class NamespaceMarker { } }
namespace Alvovio.Workflow.Core.TypeEditors { internal static class NamespaceMarker { } }
namespace Alvovio.Workflow.Data.Facade { internal static class NamespaceMarker { } }
namespace Alvovio.Workflow.Data.QueryBuilder.Grammar.Constructs { internal static class NamespaceMarker { } }
namespace Alvovio.ServiceDesk.Components { internal static class NamespaceMarker { } }
namespace Alvovio.ServiceDesk.Components.Errors { internal static class NamespaceMarker { } }

namespace LogicBase.Core
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ComponentImageAttribute : Attribute
    {
        public ComponentImageAttribute(string image, Type resourceAnchor)
        {
        }

        public ComponentImageAttribute(Type resourceAnchor, string image)
        {
        }
    }

    public class AltirisPublisherAttribute : BrarezaPublisherAttribute
    {
    }

    public class AlvovioPublisherAttribute : BrarezaPublisherAttribute
    {
    }
}
