/*
 * Triggers the OnTicketEdited ruleset for one incident session by calling the Incident Management
 * web service. The four settings (service URL, optional security token, timeout and incident
 * session id) are stored as variable-or-value fields, persisted by WriteToStream and
 * ReadFromStream, and resolved against the current data only when Run executes. Run builds a proxy
 * through ProxyFactory, points it at the resolved URL and timeout, then invokes the ruleset with
 * the session id; a failure is logged when error logging is on and rethrown to the caller.
 */
using System;
using System.ComponentModel;
using LogicBase.Components.Default.Security;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Security;
using LogicBase.Core.Utilities;
using LogicBase.Framework;
using Alvovio.ServiceDesk.Im.Core.IncidentManagementService;
using LogicBase.Core.PropertySheets;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    [ComponentCategory("Alvovio.ServiceDesk.Incident Management")]
    [ServiceContext("ServiceDesk")]
    [ComponentName("Invoke OnTicketEdited Ruleset On Incident")]
    [PropertyPageJoinAttribute("Configuration", "Connection", "Input", "Output")]
    public class InvokeOnTicketEditedRulesetComponent : AbstractSinglePathProcessComponent
    {
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
        /// <summary>
        /// Holds an int; Run casts the resolved value straight to int and assigns it to the proxy's
        /// Timeout, so a variable bound here must carry an int.
        /// </summary>
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000); // 10 seconds
        private VariableOrValueDataType _incidentSessionId = new VariableOrValueDataType(typeof(string));
        
        [Category("Connection")]
        [VariableType(typeof(string), false, false)]
        [VariableOrValueNotEmptyRule]
        public VariableOrValueDataType Url
        {
            get { return _Url; }
            set
            {
                _Url = value;
                IsValid(true);
            }
        }

        [Category("Connection")]
        [VariableType(typeof(ProxySecurityToken))]
        public VariableOrValueDataType SecurityToken
        {
            get { return _securityToken; }
            set
            {
                _securityToken = value;
                IsValid(true);
            }
        }

        [VariableType(typeof(int), false, false)]
        [Category("Connection")]
        [VariableOrValueNotEmptyRule]
        public VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            set { _Timeout = value; IsValid(true); }
        }

        [VariableType(typeof(string), false, false)]
        [Category("Input")]
        [VariableOrValueNotEmptyRule]
        public VariableOrValueDataType IncidentSessionId
        {
            get { return _incidentSessionId; }
            set { _incidentSessionId = value; IsValid(true); }
        }

        /// <summary>
        /// Returns an empty array and does not call the base implementation, so this override
        /// yields no invalid reasons of its own.
        /// </summary>
        protected override InvalidReason[] RunValidation()
        {

            return new InvalidReason[0];
        }

        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);

            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);
            // Persisted under the key IncidentSessionId while the other fields use
            // underscore-prefixed keys; ReadFromStream must use the same keys or stored components
            // lose their settings.
            stream.AddValue("IncidentSessionId", IncidentSessionId);
            stream.AddValue("_securityToken", _securityToken);

        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);

            _Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
            _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));            
            IncidentSessionId = (VariableOrValueDataType)stream.GetValue("IncidentSessionId", typeof(VariableOrValueDataType));
            // Only the security token is read conditionally, so a stream written without that key
            // keeps the empty default token and Run then creates the proxy with no security
            // provider.
            if (stream.ContainsValue("_securityToken")) _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
        }

        public override void Run(LogicBase.Core.Data.IData data)
        {
            try
            {
                string incidentSessionId = IncidentSessionId.GetString(data);

                var _urlValue = (string)Url.GetValue(data);

                var _timeout = (int)Timeout.GetValue(data);

                // Create dynamic proxy for the Incident Management Web Service
                ProxySecurityToken _securityTokenValue = null;
                // An unset token leaves the value null, and that null is what ProxyFactory
                // receives as the security provider.
                if (_securityToken.IsFilledIn())
                {
                    _securityTokenValue = (ProxySecurityToken)_securityToken.GetValue(data);

                }

                // URL and timeout are assigned after the proxy is created and before the call, so
                // each run uses the values resolved from its own data.
                var imService = (IncidentManagement)ProxyFactory.GetProxy(typeof(IncidentManagement), (IProxySecurityProvider)_securityTokenValue);
                imService.Url = _urlValue;
                imService.Timeout = _timeout;
                imService.InvokeOnTicketEditedRuleset(incidentSessionId);
            }
            catch (Exception ex)
            {
                //Check if error info is enabled
                if (IsErrorEnabled)
                {
                    //Log the exception if possible.
                    LogError(data, "Exception at Run method with message :" + ex.Message);
                }
                
                // Rethrowing after logging leaves error handling to the caller; no output variable
                // is set on failure.
                throw;
            }
        }

    }
}
