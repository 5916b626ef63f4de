/*
 * Calls the GetAssetDetailsfromCMDB web method with one asset ID and stores the single
 * GetAssetDetailsfromCMDBResult it returns in the workflow data under the name held in Result.
 * AssetID, Url, Timeout and an optional security token are configured as values or variables and
 * resolved against the IData at the start of Run. The proxy is then obtained from ProxyFactory
 * with that token and pointed at the resolved Url and Timeout before the call. RunValidation
 * requires AssetID. GetAddedData declares the output variable, and the two stream methods persist
 * every configured field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Threading;
using LogicBase.Components.Default.Security;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Security;
using LogicBase.Core.Utilities;
using LogicBase.Framework;
using SD.ServiceFunctions.Common;
using LogicBase.Core.PropertySheets;
using SD.Components;
using SD.Components.ServiceDeskDataServices;
using SD.DataTypesCore.Data.Common;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Core.Ensemble;

namespace SD.Components.ServiceCalls
{
    /// <summary>
    /// PropertyPageJoin groups the property categories into editor pages. For example, "inputs",
    /// where AssetID sits, is shown on the Configuration page.
    /// </summary>
    [Serializable,
ServiceContext("ServiceDesk"),
   
ComponentCategory("ServiceDesk.Data.DataServices"),
PropertyPageJoin("Advanced", new string[] { "Others" }),
PropertyPageJoin("Params Usage", new string[] { "input params", "output params" }),
PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" }),
PropertyPageJoin("Directory Service", new string[] { "Session" }),
PropertyPageJoin("Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" }),
PropertyPageOrder("Configuration", "Advanced", "Settings")]
    public class GetAssetDetailsFromCMDB : AbstractSinglePathProcessComponent, ISinglePathDataAdded
    {
        [Category("Others"), VariableType(typeof(int), false, false),VariableOrValueNotEmptyRuleAttribute]
        public VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            set { _Timeout = value; this.IsValid(true); }
        }

        // The default of 10000 applies until it is reconfigured. Run unboxes the resolved value as
        // Int32, so a null from a variable throws inside the try and is logged and rethrown.
        VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000);

        // The asset ID is passed as the only argument to the web method. RunValidation reports an
        // error when it is not filled in.
        VariableOrValueDataType _assetID = new VariableOrValueDataType(typeof(string));
        [VariableType(typeof(string), false, false), Category("inputs")]
        public VariableOrValueDataType AssetID
        {
            get { return _assetID; }
            set { _assetID = value; this.IsValid(true); }
        }

        [Category("relative url"), VariableType(typeof(string), false, false),VariableOrValueNotEmptyRuleAttribute]
        public VariableOrValueDataType Url
        {
            get { return _Url; }
            set { _Url = value; this.IsValid(true); }
        }

        VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));

        // Optional. When it is left unfilled, Run passes a null token to ProxyFactory.GetProxy.
        VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
        [Category("Security"), VariableType(typeof(ProxySecurityToken))]
        public VariableOrValueDataType SecurityToken
        {
            get { return _securityToken; }
            set { _securityToken = value; this.IsValid(true); }
        }

        bool _canReturnNull = false;
        [PropertyIndex(0), Category("outputs")]
        public bool CanReturnNull
        {
            get { return _canReturnNull; }
            set { _canReturnNull = value; this.IsValid(true); }
        }

        // Default name of the output variable. The StringNotEmptyRule attribute and the check in
        // GetAddedData both concern an empty name; for a null or empty name, GetAddedData declares
        // no variable.
        string _Result = "AssetDetailsFromCMDB";
        [Category("outputs"), VariableType(typeof(GetAssetDetailsfromCMDBResult),false, true),StringNotEmptyRule,  Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string Result
        {
            get { return _Result; }
            set { _Result = value; this.IsValid(true); }
        }

       

        #region Sub stock overwrites

        // The only check made here is that AssetID is filled in. Url and Timeout carry their own
        // rule attributes.
        protected override InvalidReason[] RunValidation()
        {
                InvalidReasonsList reasons = new InvalidReasonsList();
            
                if (!_assetID.IsFilledIn())
        {
            // The string array names AssetID as the property this reason applies to.
            reasons.Add(new InvalidReason(this, "'AssetID' must be filled in", new String[] { "AssetID" }));
        }
                    return reasons.GetInvalidReasons();
        }
        #endregion

        public override void WriteToStream(ObjectWriteStream stream)
        {
            // The keys must match those in ReadFromStream exactly, including "_assetID".
            base.WriteToStream(stream);
            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);
            stream.AddValue("_canReturnNull", _canReturnNull);
            stream.AddValue("_Result", _Result);
            stream.AddValue("_assetID", _assetID);
            stream.AddValue("_securityToken", _securityToken);
        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            // _Url, _Timeout and _Result are read unconditionally, unlike the fields that follow.
            _Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
            _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
            if (stream.ContainsValue("_canReturnNull")) _canReturnNull = stream.GetBoolean("_canReturnNull");
            _Result = (string)stream.GetValue("_Result", typeof(string));
            // _canReturnNull, _assetID and _securityToken are read only when their keys exist. A
            // stream written without them keeps the field defaults: false, an empty string
            // variable and an unfilled token.
            if (stream.ContainsValue("_assetID")) { _assetID = (VariableOrValueDataType)stream.GetValue("_assetID", typeof(VariableOrValueDataType)); }
            if (stream.ContainsValue("_securityToken")) _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
        }

        public DataDefinition[] GetAddedData()
        {
            List<DataDefinition> defs = new List<DataDefinition>();
            if (Result != null && Result != "")
            {
                // The third argument is false here because Run stores a single object, not an
                // array, under this name.
                defs.Add(new DataDefinition(Result, typeof(GetAssetDetailsfromCMDBResult), false, CanReturnNull));
            }
            return defs.ToArray();
        }

        public override void Run(IData data)
        {
            try
            {

                // The asset ID is resolved before the proxy is built, so a failing variable lookup
                // throws before any web call is made.
                string AssetIDParam = (String)AssetID.GetValue(data);
                string URL = (String)Url.GetValue(data);
                if (IsDebugEnabled) { LogDebug(data, "Url = " + URL); }

                int Timeout_ = (Int32)Timeout.GetValue(data);
                if (IsDebugEnabled) { LogDebug(data, "Timeout = " + Timeout_.ToString()); }


                ProxySecurityToken securityToken = null;
                    if (_securityToken.IsFilledIn())
                    {
                        securityToken = (ProxySecurityToken)_securityToken.GetValue(data);
                    }
                    
                // The token may be null here when none is configured.
                ServiceDeskDataServices.ServiceDeskDataServices dataServices = (ServiceDeskDataServices.ServiceDeskDataServices)ProxyFactory.GetProxy(typeof(ServiceDeskDataServices.ServiceDeskDataServices), securityToken);

                dataServices.Url = URL;

                // Timeout must be set before GetAssetDetailsfromCMDB is called, or the call will
                // not use the configured value.
                dataServices.Timeout = Timeout_;

            
                                  
                       
  
                GetAssetDetailsfromCMDBResult result =null;
                    result = dataServices.GetAssetDetailsfromCMDB(AssetIDParam);
  
                // A non-null result is always stored. A null result is stored only when
                // CanReturnNull is true. With CanReturnNull false, a null result reaches the else
                // branch and throws "Null return is not allowed".
                if (result != null || CanReturnNull)
                {
                    data[this.Result] = result;
                }
                else
                {
                    if (!CanReturnNull)
                    {
                        Exception e = new Exception("Null return is not allowed");
                        // When error logging is enabled, this exception is logged here and again
                        // in the catch below.
                        if (IsErrorEnabled) LogError(data, e);
                        throw e;
                    }
                }

                        
                if (IsDebugEnabled) { LogDebug(data, "done!"); }
            }
            catch (Exception e)
            {
                if (IsErrorEnabled) { LogError(data, "Exception at Run method with message :" + e.Message); }
                // The exception is rethrown unchanged after it is logged, so the workflow still
                // sees the step fail.
                throw;
            }
        }
    }
}
