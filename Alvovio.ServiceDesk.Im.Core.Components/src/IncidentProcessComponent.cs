/*
 * Abstract base for the incident management workflow components. Each instance owns one
 * IncidentManagementDataService; Run copies ExchangeName onto it and passes it to the subclass's
 * DoRun. GetProxy builds or reuses one SOAP client per instance and takes its relative path from a
 * type-to-path table filled in the constructor. It then applies the inherited timeout, HTTP proxy
 * and basic authentication settings to that client. LoginUser and subclasses such as the subtask
 * components reach the web services through GetProxy.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LogicBase.Components.Default;
using LogicBase.Framework;
using System.ComponentModel;
using LogicBase.Core;
using LogicBase.Core.Data;
using System.Web.Services.Protocols;
using LogicBase.Core.PropertySheets;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    [LogicBase.Framework.PropertyEditing.PropertyPageJoin("Configuration", "Storage", "Input", "Output")]
    [ComponentCategory("Alvovio.ServiceDesk.Incident Management")]
    public abstract class IncidentProcessComponent : LogicBase.Components.Ensemble.AbstractSinglePathEnsembleComponent
    {
        /// <summary>
        /// Maps each usable SOAP client type to its relative .asmx path. Only the four types added
        /// in the constructor work with GetProxy; any other type throws KeyNotFoundException there.
        /// </summary>
        private readonly Dictionary<Type, string> _serviceUrlIndex = new Dictionary<Type, string>();
        /// <summary>
        /// The relative URL that DefaultRelativeWebServiceUrl returns. GetProxy overwrites it with
        /// the requested type's path on each call.
        /// </summary>
        string _variableWebServiceUrl = "/Userman/Userman.asmx";
        private string _exchangeName = "local.orm";
        /// <summary>
        /// The single cached client for this instance. Requesting another type replaces it: Userman
        /// followed by WorkflowTasks creates two clients in turn, while two WorkflowTasks requests
        /// in a row reuse one.
        /// </summary>
        private SoapHttpClientProtocol _proxy;
        private readonly IncidentManagementDataService _imDataService = new IncidentManagementDataService();

        protected IncidentProcessComponent()
        {
            _serviceUrlIndex.Add(typeof(LogicBase.Core.Ensemble.UserMan.Userman),
                                 "/Userman/Userman.asmx");
            _serviceUrlIndex.Add(typeof(LogicBase.Core.Ensemble.WorkflowTasks.WorkflowTasks),
                                 "/WorkflowTasks/WorkflowTasks.asmx");
            _serviceUrlIndex.Add(typeof (LogicBase.Core.Ensemble.Profile.ProfileService),
                                 "/Profile/ProfileService.asmx");

            _serviceUrlIndex.Add(typeof (LogicBase.Core.Ensemble.ReportingStorageGateway.ReportingStorageGatewayService),
                                 "/Reports/ReportingStorageGatewayService.asmx");
        }

        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("ExchangeName", ExchangeName);
        }

        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream info)
        {
            base.ReadFromStream(info);
            ExchangeName=info.GetString( "ExchangeName");
        }

        [Category("Storage")]
        public string ExchangeName
        {
            get
            {
                return _exchangeName;
            }
            set
            {
                _exchangeName = value;
            }
        }

        public override void Run(IData data)
        {
            // ExchangeName is copied on every run, so a changed setting applies from the next run
            // onward.
            _imDataService.ExchangeName = ExchangeName;
            DoRun(_imDataService, data);
        }

        public abstract void DoRun(IncidentManagementDataService imDataService, IData data);

        #region Login User

        protected override string LoginUser(IData data, string email, string password)
        {
            // Uses GetProxy, so logging in replaces any cached client of another type with a
            // Userman client.
            return GetProxy<LogicBase.Core.Ensemble.UserMan.Userman>(data).LoginUser(email, password);
        }

        protected override string  DefaultRelativeWebServiceUrl
{
 get
 {
     return _variableWebServiceUrl;
 }
}

        private void SetWebServiceRelativeUrl(string url)
        {
            _variableWebServiceUrl = url;
        }
        #endregion

        protected T GetProxy<T>(IData data) where T : SoapHttpClientProtocol
        {
            try
            {
                if (_proxy == null || _proxy.GetType() != typeof(T))
                {
                    _proxy = (T)Activator.CreateInstance(typeof(T));
                }
                // The type's path is stored as the relative URL immediately before
                // GetWebServiceUrl(data) is read, so DefaultRelativeWebServiceUrl reports that
                // path during the call.
                SetWebServiceRelativeUrl(_serviceUrlIndex[typeof(T)]);
                _proxy.Url = GetWebServiceUrl(data);
                // Timeout.GetValue returns an object, and the cast needs a boxed int; any other
                // value throws InvalidCastException, which the catch below handles.
                _proxy.Timeout = (int)Timeout.GetValue(data);
                if (UseProxy)
                {

                    _proxy.Proxy = new System.Net.WebProxy(
                        (string)ProxyServer.GetValue(data),
                        (int)ProxyPort.GetValue(data));

                    if (UseBasicAuthentication)
                    {
                        // Credentials are attached to the HTTP proxy only, and only when both
                        // UseProxy and UseBasicAuthentication are set.
                        _proxy.Proxy.Credentials = new System.Net.NetworkCredential(
                            (string)Auth_UserName.GetValue(data),
                            (string)Auth_Password.GetValue(data)
                            );
                    }

                    if (IsDebugEnabled)
                    {
                        LogDebug(data, "using HTTP Proxy");

                        if (_UseBasicAuthentication)
                            LogDebug(data, "using HTTP Proxy Basic Authentication");
                    }
                }

                return (T)_proxy;
            }
            catch (Exception e)
            {
                // On any failure the cached client is dropped so the next call builds a fresh one,
                // and the exception is then passed on to the caller.
                _proxy = null;
                throw e;
            }
        }
    }
}
