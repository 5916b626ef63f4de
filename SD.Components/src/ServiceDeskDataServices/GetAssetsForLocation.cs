/*
 * Fetches the asset references for one location from a ServiceDeskDataServices web proxy and
 * stores them in a process variable. Run resolves the location id, URL, timeout and an optional
 * security token from the process data. It builds the proxy through ProxyFactory, sets the proxy's
 * Url and Timeout, calls GetAllAssetsforLocation, and writes any non-null array under the name
 * held in Result. GetAddedData declares that variable so later steps can bind to it, and
 * RunValidation requires LocationID. ReadFromStream accepts streams that lack the location id or
 * token keys and keeps the defaults for them.
 */
using System;
using System.Collections.Generic;
using LogicBase.Core;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using System.Drawing.Design;
using LogicBase.Core.Data;
using LogicBase.Components.Ensemble;
using System.ComponentModel;
using LogicBase.Framework;
using System.Xml.Serialization;
using SD.Components.DB;
using LogicBase.Core.Utilities;
using LogicBase.Components.Default.Security;
using SD.Components;
using LogicBase.Core.Ensemble.ReportingStorageGateway;
using ReferenceData = LogicBase.Core.Ensemble.ReportingStorageGateway;
using LogicBase.Core.Messaging;
using LogicBase.Core.Messaging.Exceptions;
using System.Data;
using LogicBase.Core.Messaging.Implementations;
using LogicBase.Core.Security;

namespace SD.Components.ServiceDeskDataServices
{
    [Serializable]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Directory Service", "Session")]
    [LogicBase.Core.PropertySheets.PropertyPageOrder("Configuration", "Advanced", "Settings")]
    [LogicBase.Core.Licensing.New.Attributes.ServiceContext(LogicBase.Core.Licensing.New.Attributes.ServicesDefinition.ServiceDesk)]    
    [ComponentCategory("ServiceDesk.Data.DataServices")]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Configuration", "relative url", "headers", "inputs", "outputs")]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Security", "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security")]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Advanced", "Others")]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Params Usage", "input params", "output params")]
    public class GetAssetsForLocation : AbstractSinglePathProcessComponent, IStorable, ISinglePathDataAdded
    {
        /// <summary>
        /// The timeout defaults to 10000. Run casts it to int before assigning it to the proxy.
        /// </summary>
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int),10000);
        private VariableOrValueDataType _locationId = new VariableOrValueDataType(typeof(string));
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
		/// <summary>
		/// This is the default name of the output variable that Run writes and GetAddedData
		/// declares.
		/// </summary>
		private string _Result = "AssetDetailsFromCMDB";

        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        /// <value>The timeout.</value>
        [VariableOrValueNotEmptyRule]
        [VariableType(typeof(int))]
        [Category("Others")]
        public VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            set 
            {
                 _Timeout = value;
                 this.IsValid(true);
            }
        }

        /// <summary>
        /// Gets or sets the location id.
        /// </summary>
        /// <value>The location id.</value>
        [VariableType(typeof(string))]
        [Category("inputs")]
        public VariableOrValueDataType LocationID
        {
            get { return _locationId; }
            set
            {
                _locationId = value;
                this.IsValid(true);
            }
        }

        /// <summary>
        /// Only LocationID is checked here. Timeout, Url and Result rely on their attribute rules
        /// instead.
        /// </summary>
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList reasons = new InvalidReasonsList();
            if (!_locationId.IsFilledIn())
            {
                reasons.Add(new InvalidReason(this, "'LocationID' must be filled in", new string[] { "LocationID" }));
            }
            return reasons.GetInvalidReasons();
        }

        /// <summary>
        /// Gets or sets the Url.
        /// </summary>
        /// <value>The Url.</value>
        [VariableOrValueNotEmptyRule]
        [VariableType(typeof(string))]
        [Category("relative url")]
        public VariableOrValueDataType Url
        {
            get { return _Url; }
            set 
            {
                 _Url = value;
                 this.IsValid(true);
            }
        }

        [VariableType(typeof(ProxySecurityToken))]
        [Category("Security")]
        public VariableOrValueDataType SecurityToken
        {
            get
            {
                return _securityToken;
            }
            set
            {
                _securityToken = value;
                this.IsValid(true);
            }
        }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>The result.</value>
        [StringNotEmptyRule]
        [VariableType(typeof(ReportProcessReference), true, true)]
        [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        [Category("outputs")]
        public string Result
        {
            get { return _Result; }
            set
            {
                _Result = value;
                this.IsValid(true);
            }
        }

        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);
            stream.AddValue("_Result", _Result);
            stream.AddValue("_locationId", _locationId);
            stream.AddValue("_securityToken", _securityToken);
        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            _Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
            _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
            _Result = (string)stream.GetValue("_Result", typeof(string));
            // The guarded keys may be absent from a stream. In that case the field keeps its
            // initial empty value. The Url, Timeout and Result keys are read unconditionally.
            if (stream.ContainsValue("_locationId"))
            {
                _locationId = (VariableOrValueDataType)stream.GetValue("_locationId", typeof(VariableOrValueDataType));
            }
            if (stream.ContainsValue("_securityToken"))
                _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));

        }

        /// <summary>
        /// The definition uses the same type and flags as the VariableType attribute on Result. An
        /// empty name declares nothing.
        /// </summary>
        public DataDefinition[] GetAddedData()
        {
            List<DataDefinition> definitions = new List<DataDefinition>();
            if (!string.IsNullOrEmpty(Result))
            {
                definitions.Add(new DataDefinition(Result, typeof(ReportProcessReference), true, true));
            }
            return definitions.ToArray();
        }

        public override void Run(IData data)
        {
            try
            {
                string locationID = (string)LocationID.GetValue(data);
                string url = (string)Url.GetValue(data);
                if (IsDebugEnabled)
                {
                    LogDebug(data, "Url = " + url);
                }
                // The resolved value must be an int, or this cast throws and the catch below logs
                // the error and rethrows it.
                int timeout = (int)Timeout.GetValue(data);
                if (IsDebugEnabled)
                {
                    LogDebug(data, "Timeout = " + timeout.ToString());
                }
                // This stays null when no token is configured, and null is passed to ProxyFactory
                // as is.
                ProxySecurityToken securityProvider = null;
                if (_securityToken.IsFilledIn())
                {
                    securityProvider = (ProxySecurityToken)_securityToken.GetValue(data);
                }
                ServiceDeskDataServices service =
                    (ServiceDeskDataServices)ProxyFactory.GetProxy(typeof(ServiceDeskDataServices),
                    securityProvider);

                // Url and Timeout are set on the proxy before the call, so the call uses the
                // configured endpoint and limit.
                service.Url = url;
                service.Timeout = timeout;

                ReportProcessReference[] outputParam = service.GetAllAssetsforLocation(locationID);


                // A null result leaves the output variable unwritten, so any earlier value under
                // that name remains.
                if (outputParam != null)
                {

                    data[Result] = outputParam;
                }

                if (IsDebugEnabled)
                {
                    LogDebug(data, "done!");
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. The bare throw rethrows the same exception object to
                // the caller.
                if (IsErrorEnabled)
                {
                    LogError(data, "Exception at Run method with message :" + ex.Message);
                }
                throw;
            }

            return;
        }
    }
}
