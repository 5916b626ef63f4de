// Stand-in for the workflow engine's SDK: the base components that call the portal's services (base address and log-in from the engine's settings).
using System;
using System.Net;
using System.Web.Services.Protocols;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Ensemble.UserMan;
using LogicBase.Core.Ensemble.WorkflowTasks;
using LogicBase.Framework;

namespace LogicBase.Components.Ensemble
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SetupEnsembleAttribute : Attribute
    {
    }

    public static class EnsembleHelper
    {
        /// <summary>The portal's base address: setting EnsembleBaseUrl (e.g. http://127.0.0.1:8090/ProcessManager).</summary>
        public static string GetEnsembleBaseURL()
        {
            return (EngineSettings.Get("EnsembleBaseUrl") ?? "").TrimEnd('/');
        }

        public static Userman GetUserManProxy(IData data)
        {
            Userman proxy = new Userman();
            proxy.Url = GetEnsembleBaseURL() + "/Userman/Userman.asmx";
            return proxy;
        }
    }

    /// <summary>A step calling a portal service; it signs in as the settings EnsembleUser/EnsemblePassword.</summary>
    public abstract class AbstractSinglePathEnsembleComponent : AbstractSinglePathProcessComponent, ISinglePathDataAdded
    {
        private VariableOrValueDataType _timeout = new VariableOrValueDataType(typeof(int), 100000);
        private VariableOrValueDataType _proxyServer = new VariableOrValueDataType(typeof(string));
        private VariableOrValueDataType _proxyPort = new VariableOrValueDataType(typeof(int), 8080);
        private VariableOrValueDataType _authUserName = new VariableOrValueDataType(typeof(string));
        private VariableOrValueDataType _authPassword = new VariableOrValueDataType(typeof(string));
        private bool _useProxy;
        protected bool _UseBasicAuthentication;

        public VariableOrValueDataType Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        public bool UseProxy
        {
            get { return _useProxy; }
            set { _useProxy = value; }
        }

        public VariableOrValueDataType ProxyServer
        {
            get { return _proxyServer; }
            set { _proxyServer = value; }
        }

        public VariableOrValueDataType ProxyPort
        {
            get { return _proxyPort; }
            set { _proxyPort = value; }
        }

        public bool UseBasicAuthentication
        {
            get { return _UseBasicAuthentication; }
            set { _UseBasicAuthentication = value; }
        }

        public VariableOrValueDataType Auth_UserName
        {
            get { return _authUserName; }
            set { _authUserName = value; }
        }

        public VariableOrValueDataType Auth_Password
        {
            get { return _authPassword; }
            set { _authPassword = value; }
        }

        /// <summary>The service's path under the portal's base address.</summary>
        protected abstract string DefaultRelativeWebServiceUrl { get; }

        protected string GetEnsembleBaseURL(IData data)
        {
            return EnsembleHelper.GetEnsembleBaseURL();
        }

        protected string GetWebServiceUrl(IData data)
        {
            return GetEnsembleBaseURL(data) + DefaultRelativeWebServiceUrl;
        }

        protected virtual string LoginUser(IData data, string email, string password)
        {
            return ConfigureProxy(EnsembleHelper.GetUserManProxy(data), data).LoginUser(email, password);
        }

        protected string GetSessionID(IData data)
        {
            return LoginUser(data, EngineSettings.Get("EnsembleUser"), EngineSettings.Get("EnsemblePassword"));
        }

        /// <summary>Applies the step's timeout and HTTP proxy settings to a service client.</summary>
        protected T ConfigureProxy<T>(T proxy, IData data) where T : SoapHttpClientProtocol
        {
            if (_timeout.IsFilledIn())
            {
                proxy.Timeout = Convert.ToInt32(_timeout.GetValue(data));
            }
            if (_useProxy)
            {
                proxy.Proxy = new WebProxy((string)_proxyServer.GetValue(data), Convert.ToInt32(_proxyPort.GetValue(data)));
                if (_UseBasicAuthentication)
                {
                    proxy.Proxy.Credentials = new NetworkCredential((string)_authUserName.GetValue(data), (string)_authPassword.GetValue(data));
                }
            }
            return proxy;
        }

        public virtual DataDefinition[] GetAddedData()
        {
            return new DataDefinition[0];
        }

        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("Timeout", _timeout);
            stream.AddValue("UseProxy", _useProxy);
            stream.AddValue("ProxyServer", _proxyServer);
            stream.AddValue("ProxyPort", _proxyPort);
            stream.AddValue("UseBasicAuthentication", _UseBasicAuthentication);
            stream.AddValue("Auth_UserName", _authUserName);
            stream.AddValue("Auth_Password", _authPassword);
        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            _timeout = stream.GetValue("Timeout", _timeout);
            _useProxy = stream.GetValue("UseProxy", _useProxy);
            _proxyServer = stream.GetValue("ProxyServer", _proxyServer);
            _proxyPort = stream.GetValue("ProxyPort", _proxyPort);
            _UseBasicAuthentication = stream.GetValue("UseBasicAuthentication", _UseBasicAuthentication);
            _authUserName = stream.GetValue("Auth_UserName", _authUserName);
            _authPassword = stream.GetValue("Auth_Password", _authPassword);
        }
    }

    public abstract class AbstractSinglePathUsermanComponent : AbstractSinglePathEnsembleComponent
    {
        protected override string DefaultRelativeWebServiceUrl
        {
            get { return "/Userman/Userman.asmx"; }
        }

        protected Userman GetProxy(IData data)
        {
            Userman proxy = new Userman();
            proxy.Url = GetWebServiceUrl(data);
            return ConfigureProxy(proxy, data);
        }
    }

    public abstract class AbstractSinglePathWorkflowTasksComponent : AbstractSinglePathEnsembleComponent
    {
        protected override string DefaultRelativeWebServiceUrl
        {
            get { return "/WorkflowTasks/WorkflowTasks.asmx"; }
        }

        protected WorkflowTasks GetProxy(IData data)
        {
            WorkflowTasks proxy = new WorkflowTasks();
            proxy.Url = GetWebServiceUrl(data);
            return ConfigureProxy(proxy, data);
        }
    }
}
