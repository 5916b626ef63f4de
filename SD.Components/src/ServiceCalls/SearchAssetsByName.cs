/*
 * Calls the ServiceDeskDataServices SearchAssetsByName operation with an asset name and stores the
 * returned array in the process variable named by Result. The designer sets the service Url, a
 * Timeout (default 10000), an optional ProxySecurityToken, and the asset name. These are saved and
 * restored by WriteToStream and ReadFromStream using matching keys. GetAddedData tells the host
 * which output variable the component creates, and Run resolves each setting against the current
 * data, sets up a proxy and makes the call. Errors are logged and then rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;

using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.PropertySheets;
using LogicBase.Components.Default.Security;
using LogicBase.Core.Utilities;
using LogicBase.Framework;

using Alvovio.ServiceDesk.Legacy.Core;
using SD.Components.ServiceDeskDataServices;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using LogicBase.Core.Licensing.New.Attributes;
using System.Web.UI;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Web.Services.Protocols;
using LogicBase.Core.Data.TypeEditors;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;


namespace SD.Components.ServiceCalls
{
    [Serializable]
    [ComponentCategory("ServiceDesk.Data.DataServices")]
    
    [PropertyPageOrder("Configuration", "Advanced", "Settings")]
    [ServiceContext("ServiceDesk")]
    [PropertyPageJoin("Directory Service", "Session")]
    [PropertyPageJoin("Configuration", "relative url", "headers", "inputs", "outputs")]
    [PropertyPageJoin("Advanced", "Others")]
    [PropertyPageJoin("Security", "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security")]
    [PropertyPageJoin("Params Usage", "input params", "output params")]
    public class SearchAssetsByName : AbstractSinglePathProcessComponent, IStorable, ISinglePathDataAdded    
    {
        /// <summary>
        /// Resolved to an int in Run and assigned to proxy.Timeout; the field starts at 10000.
        /// </summary>
        [Category("Others")]
        [VariableOrValueNotEmptyRule()]
        [VariableType(typeof(Int32), false, false)]
        public VariableOrValueDataType Timeout
        {
            get
            {
                return this._Timeout;
            }
            set
            {
                this._Timeout = value;
                this.IsValid(true);
            }
        }

        [Category("inputs")]
        [VariableType(typeof(string), false, false)]
        public VariableOrValueDataType AssetName
        {
            get
            {
                return this._assetName;
            }
            set
            {
                this._assetName = value;
                this.IsValid(true);
            }
        }

        [Category("relative url")]
        [VariableType(typeof(string), false, false)]
        [VariableOrValueNotEmptyRule()]
        public VariableOrValueDataType Url
        {
            get
            {
                return this._Url;
            }
            set
            {
                this._Url = value;
                this.IsValid(true);
            }
        }

        [Category("Security")]
        [VariableType(typeof(ProxySecurityToken))]
        public VariableOrValueDataType SecurityToken
        {
            get
            {
                return this._securityToken;
            }
            set
            {
                this._securityToken = value;
                this.IsValid(true);
            }
        }

        [StringNotEmptyRule()]
        [Category("outputs")]
        [VariableType(typeof(LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessReference), true, true)]
        [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        public string Result
        {
            get
            {
                return this._Result;
            }
            set
            {
                this._Result = value;
                this.IsValid(true);
            }
        }


        /// <summary>
        /// Only AssetName is checked here; the other properties rely on their rule attributes.
        /// </summary>
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList list = new InvalidReasonsList();

            if (!this._assetName.IsFilledIn())
            {
                list.Add(new InvalidReason(this, "'AssetName' must be filled in", new string[] { "AssetName" }));
            }
            
            return list.GetInvalidReasons();
        }
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_Url", this._Url);
            stream.AddValue("_Timeout", this._Timeout);
            stream.AddValue("_Result", this._Result);
            stream.AddValue("_assetName", this._assetName);                        
            // The keys must stay identical to those in ReadFromStream, or the saved values are
            // lost when the component loads.
            stream.AddValue("_securityToken", this._securityToken);
        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            this._Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
            this._Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
            this._Result = (string)stream.GetValue("_Result", typeof(string));
            // The guard lets a stream without this key load, and the field then keeps its
            // initializer value, an empty string variable. _Url, _Timeout and _Result have no
            // guard and must be present.
            if (stream.ContainsValue("_assetName"))
            {
                this._assetName = (VariableOrValueDataType)stream.GetValue("_assetName", typeof(VariableOrValueDataType));
            }                                   
            if (stream.ContainsValue("_securityToken"))
                this._securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
        }


        /// <summary>
        /// 10000 is the default timeout, passed unchanged to proxy.Timeout.
        /// </summary>
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(Int32), 10000);
        private VariableOrValueDataType _assetName = new VariableOrValueDataType(typeof(string));
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));    
        /// <summary>
        /// Default output variable name, used until the designer changes Result.
        /// </summary>
        private string _Result = "AssetsFound";        

        public DataDefinition[] GetAddedData()
        {
            List<DataDefinition> list = new List<DataDefinition>();
            // Both checks must pass: a null Result and an empty Result each give an empty array,
            // so no variable is declared.
            if (this._Result != null)
            {
                if (this._Result != "")
                {
                    // Declares the output with the same type as the VariableType attribute on
                    // Result, so designer and run time agree on what Run stores.
                    list.Add(new DataDefinition(this._Result, typeof(LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessReference), true, true));
                }
            }

            return list.ToArray();
        }


        public override void Run(IData data)
        {            
            try
            {
                // Unlike SearchForProblemsComponent, there is no usage mode here, so the resolved
                // value is always sent as it is, even when null.
                string assetName = (string)this._assetName.GetValue(data);

                //Determine Url to use
                string URL = (string)this._Url.GetValue(data);
                if (base.IsDebugEnabled)
                {
                    this.LogDebug(data, "Url = " + URL);
                }

                //Determine Timeout value
                int timeout = (int)this._Timeout.GetValue(data);
                if (base.IsDebugEnabled)
                {
                    this.LogDebug(data, "Timeout = " + timeout.ToString());
                }

                //Determine credentials to use
                ProxySecurityToken securityToken = null;
                // The token is resolved only when set; otherwise securityToken stays null for
                // GetProxy.
                if (this._securityToken.IsFilledIn())
                {
                    securityToken = (ProxySecurityToken)this._securityToken.GetValue(data);
                }

                // A proxy is fetched on every run and then given this run's Url and Timeout, so
                // settings from one run do not carry over to the next.
                ServiceDeskDataServices.ServiceDeskDataServices proxy = (ServiceDeskDataServices.ServiceDeskDataServices)ProxyFactory.GetProxy(typeof(ServiceDeskDataServices.ServiceDeskDataServices), securityToken);

                proxy.Url = URL;
                proxy.Timeout = timeout;

                //Get the output data
                
                LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessReference[] problemRelatedAssets = proxy.SearchAssetsByName(assetName);
                // A null reply leaves the output variable untouched rather than storing null, so
                // it keeps any earlier value or stays unset.
                if (problemRelatedAssets != null)
                {
                    data[this.Result] = problemRelatedAssets;
                }


                if (base.IsDebugEnabled)
                {
                    this.LogDebug(data, "done!");
                }
            }
            catch (Exception ex)
            {
                if (base.IsErrorEnabled)
                {
                    this.LogError(data, "Exception at Run method with message :" + ex.Message);
                }

                // A bare throw keeps the original stack trace after the message has been logged.
                throw;
            }            
        }
    }
}
