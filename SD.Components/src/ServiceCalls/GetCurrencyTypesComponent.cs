/*
 * Workflow step that calls the GetCurrencyTypes operation of the ServiceDeskDataServices web
 * service and stores the returned Currency array in the run's data. The array goes under the
 * variable named by Result. Run resolves the url, timeout and optional security token from the
 * data, gets a proxy from ProxyFactory, configures it and makes the call. GetAddedData declares
 * that same Result variable so later steps can see it. CanReturnNull is passed into that
 * declaration and also decides whether a null reply is accepted. Settings persist through
 * WriteToStream and ReadFromStream.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using LogicBase.Components.Default.Security;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Messaging;
using LogicBase.Core.Messaging.Implementations;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Security;
using LogicBase.Core.Utilities;
using LogicBase.Framework;
using SD.Components.ServiceDeskDataServices;
using SD.DataTypesCore.Data.Change;

namespace SD.Components.ServiceCalls {
    /// <summary>
    /// Implementation of component that connects to web service
    /// </summary>
    [Serializable]
    [PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" })]
    [PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
    [PropertyPageJoin("Directory Service", new string[] { "Session" })]
    [PropertyPageOrder(new string[] { "Configuration", "Advanced", "Settings" })]
    [AltirisPublisher]
    [PropertyPageJoin("Advanced", new string[] { "Others" })]
    [PropertyPageJoin("Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" })]
    [ComponentCategory("ServiceDesk.Data.DataServices")]
    public class GetCurrencyTypesComponent : AbstractSinglePathProcessComponent, ISinglePathDataAdded {

        #region Properties

        // Defaults to 10000 and is resolved on each run as an Int32; Run passes the value straight
        // to the proxy's Timeout.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(Int32), 10000);
        [VariableOrValueNotEmptyRule]
        [Category("Others")]
        [VariableType(typeof(Int32))]
        public VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            set { _Timeout = value; IsValid(true); }
        }

        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
        [VariableOrValueNotEmptyRule]
        [Category("relative url")]
        [VariableType(typeof(string))]
        public VariableOrValueDataType Url
        {
            get { return _Url; }
            set { _Url = value; IsValid(true); }
        }

        // Optional: Run resolves it only when it is filled in, and otherwise the proxy is
        // requested with a null security provider.
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
                [Category("Security")]
        [VariableType(typeof(ProxySecurityToken))]
        public VariableOrValueDataType SecurityToken
        {
            get { return _securityToken; }
            set { _securityToken = value; IsValid(true); }
        }

        // False by default, so a null reply from the service fails the run unless this is switched
        // on.
        private bool _canReturnNull = false;
        [Category("outputs")]
        [PropertyIndex(0)]
        public bool CanReturnNull
        {
            get { return _canReturnNull; }
            set
            {
                _canReturnNull = value;
                IsValid(true);
            }
        }

        // Name of the data variable that receives the Currency array; GetAddedData declares
        // nothing when this is null or empty.
        private string _Result = "GetCurrencyTypesComponentResult";
        [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        [VariableType(typeof(Currency), true, true)]
        [Category("outputs")]
        [StringNotEmptyRule]
        public string Result
        {
            get { return _Result; }
            set { _Result = value; IsValid(true); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public GetCurrencyTypesComponent()
        {
            // The default Url is assigned only when running in the designer; outside design mode
            // the constructor leaves Url without a default.
            if (DesignMode.IsInDesignMode)
            {
                Url.DefaultValue = "http://localhost/SD.DataServices/ServiceDeskDataServices.asmx";
            }
        }

        #endregion

        #region Overriden methods

        /// <summary>
        /// Basic validation
        /// </summary>
        /// <returns></returns>
        protected override InvalidReason[] RunValidation()
        {
            // Returns the reasons of a fresh, empty list and does not call base.RunValidation, so
            // this override contributes no reasons of its own.
            InvalidReasonsList rList = new InvalidReasonsList();
            return rList.GetInvalidReasons();
        }

        /// <summary>
        /// Write to stream
        /// </summary>
        /// <param name="stream"></param>
        public override void WriteToStream(ObjectWriteStream stream)
        {
            // Keys written here must match the keys ReadFromStream reads back.
            base.WriteToStream(stream);
            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);         
            stream.AddValue("_canReturnNull", _canReturnNull);
            stream.AddValue("_Result", _Result);
            stream.AddValue("_securityToken", _securityToken);
        }

        /// <summary>
        /// read from stream
        /// </summary>
        /// <param name="stream"></param>
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            this._Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
            this._Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
            // _canReturnNull and _securityToken are read only when present, so a stream saved
            // without them leaves those fields at their initial values.
            if (stream.ContainsValue("_canReturnNull")) _canReturnNull = stream.GetBoolean("_canReturnNull");
            this._Result = (string)stream.GetValue("_Result", typeof(string));
            if(stream.ContainsValue("_securityToken")) this._securityToken= (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));                        
        }

        /// <summary>
        /// returns added data
        /// </summary>
        /// <returns></returns>
        public DataDefinition[] GetAddedData()
        {
            List<DataDefinition> list = new List<DataDefinition>();
            // A null or empty Result name declares no variable, so nothing is advertised to later
            // steps.
            if (Result != null && Result != string.Empty)
            {
                list.Add(new DataDefinition(Result,
                    typeof(Currency),
                    true,
                    this.CanReturnNull));
            }
            return list.ToArray();
        }

        /// <summary>
        /// calls webservice
        /// </summary>
        /// <param name="data"></param>
        public override void Run(IData data)
        {
            
            try
            {
                string url = (string)Url.GetValue(data);

                if (base.IsDebugEnabled)
                {
                    base.LogDebug(data, "Url = " + url);
                }
                // The unboxing cast to int throws if the resolved Timeout value is not an Int32.
                int timeout = (int)Timeout.GetValue(data);
                if (base.IsDebugEnabled)
                {
                    base.LogDebug(data, "Timeout = " + timeout.ToString());
                }

                ProxySecurityToken securityToken = null;
                if (_securityToken.IsFilledIn())
                {
                    securityToken = (ProxySecurityToken)_securityToken.GetValue(data);
                }

                // securityToken goes through an as-cast, so a null token, or one that is not an
                // IProxySecurityProvider, reaches ProxyFactory as null.
                ServiceDeskDataServices.ServiceDeskDataServices proxy = (ServiceDeskDataServices.ServiceDeskDataServices)ProxyFactory.GetProxy(typeof(ServiceDeskDataServices.ServiceDeskDataServices), securityToken as IProxySecurityProvider);

                // Url and Timeout are set on the proxy before the call, so the request uses the
                // values resolved for this run.
                proxy.Url = url;            
                proxy.Timeout = timeout;            
       
                Currency[] proxyOutput = proxy.GetCurrencyTypes();

                // With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
                if (proxyOutput != null || CanReturnNull)
                {
                    data[this.Result] = proxyOutput;
                }
                else if(!CanReturnNull) {
                    // This exception is logged here, and because the outer catch also logs and
                    // rethrows, it shows up in the error log twice.
                    Exception e = new Exception("Null return is not allowed");
                    if (base.IsErrorEnabled) base.LogError(data, e);
                    throw e;
                }
            

                if (base.IsDebugEnabled)
                {
                    base.LogDebug(data, "done!");
                }
            }
            catch (Exception exception)
            {
                if (base.IsErrorEnabled)
                {
                    base.LogError(data, "Exception at Run method with message :" + exception.Message);
                }
                // throw; keeps the original stack trace, so the caller receives the same exception
                // that was raised inside the try block.
                throw;
            }
        }

        #endregion
    }
}
