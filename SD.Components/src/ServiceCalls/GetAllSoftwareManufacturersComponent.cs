/*
 * Calls the GetAllSoftwareManufacturers web method on a ServiceDeskDataServices proxy as one
 * workflow step, and stores the returned string array in the workflow data under the name held in
 * Result. Url, Timeout and an optional security token are each configured as a fixed value or a
 * variable, and Run resolves them against the IData at run time. GetAddedData declares the output
 * variable to the workflow. WriteToStream and ReadFromStream persist the configured fields under
 * matching string keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LogicBase.Core;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Framework;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Data;
using LogicBase.Core.Utilities;
using LogicBase.Core.Security;
using LogicBase.Components.Default.Security;
using System.ComponentModel.Design;
using SD.DataTypesCore.Data.Common;
using LogicBase.Core.Ensemble;
using LogicBase.Core.Utilities.PropertySheets;
using SD.Components.ServiceDeskDataServices;

namespace SD.Components.ServiceCalls
{
    /// <summary>
    /// The PropertyPageJoin attributes gather the Category names used on the properties below into
    /// editor pages: "Others" goes under Advanced, while "relative url" and "outputs" go under
    /// Configuration.
    /// </summary>
    [Serializable, AltirisPublisher]
    [ComponentCategory("ServiceDesk.Data.DataServices")]
    [PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" })]
    [PropertyPageJoin("Directory Service", new string[] { "Session" })]
    [PropertyPageOrder("Configuration", "Advanced", "Settings")]
    [PropertyPageJoin("Advanced", new string[] { "Others" })]
    [PropertyPageJoin("Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" })]
    [PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
    
    public class GetAllSoftwareManufacturersComponent : AbstractSinglePathProcessComponent, ISinglePathDataAdded
    {
        [Category("Others"), VariableType(typeof(int), false, false), VariableOrValueNotEmptyRuleAttribute]
        public VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            set { _Timeout = value; this.IsValid(true); }
        }

        // Starts at 10000 until a designer sets another value or variable. Run casts the resolved
        // value straight to Int32, so a variable that resolves to null throws when it is unboxed;
        // the catch in Run logs that and rethrows it.
        VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000);
        [Category("relative url"), VariableType(typeof(string), false, false), VariableOrValueNotEmptyRuleAttribute]
        public VariableOrValueDataType Url
        {
            get { return _Url; }
            set { _Url = value; this.IsValid(true); }
        }

        VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));

        // Not filled in by default. In that case Run passes a null token to ProxyFactory.GetProxy.
        VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
        [Category("Security"), VariableType(typeof(ProxySecurityToken))]
        public VariableOrValueDataType SecurityToken
        {
            get { return _securityToken; }
            set { _securityToken = value; this.IsValid(true); }
        }

        bool _canReturnNull = false;
        /// <summary>
        /// Indicates whether it is allowed for the web method to return a null object
        /// </summary>
        [Category("outputs")]
        [PropertyIndex(0)]
        public bool CanReturnNull
        {
            get { return _canReturnNull; }
            set { _canReturnNull = value; this.IsValid(true); }
        }

        // Name of the workflow variable that Run writes the result into. GetAddedData declares
        // nothing when this is null or empty.
        string _Result = "GetAllSoftwareManufacturersComponentResult";
        /// <summary>
        /// The result from this component operation SERVICEDESK::GetAllSoftwareManufacturers
        /// </summary>
        [Category("outputs"), VariableType(typeof(string), true, true), StringNotEmptyRule, Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string Result
        {
            get { return _Result; }
            set { _Result = value; this.IsValid(true); }
        }     
      
        // Adds no reasons of its own, so the list it returns is always empty.
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList reasonsList = new InvalidReasonsList();
            return reasonsList.GetInvalidReasons();
        }

        public override void WriteToStream(ObjectWriteStream stream)
        {
            // The keys written here must match those read in ReadFromStream, or saved settings
            // will not load back into the right fields.
            base.WriteToStream(stream);
            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);
            stream.AddValue("_canReturnNull", _canReturnNull);
            stream.AddValue("_Result", _Result);
            stream.AddValue("_securityToken", _securityToken);
        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            // _Url, _Timeout and _Result are read without a ContainsValue check, so every saved
            // stream is expected to hold these keys.
            _Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
            _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
            // Read only when the key is present. A stream without it leaves the field at its
            // default of false.
            if (stream.ContainsValue("_canReturnNull")) _canReturnNull = stream.GetBoolean("_canReturnNull");
            _Result = (string)stream.GetValue("_Result", typeof(string));
            if (stream.ContainsValue("_securityToken")) _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
        }

        public DataDefinition[] GetAddedData()
        {
            List<DataDefinition> defs = new List<DataDefinition>();
            if (Result != null && Result != "")
            {
                // The third argument is true here, and Run stores a string array under this name.
                // CanReturnNull is passed on so the declared variable can hold null when nulls are
                // allowed.
                defs.Add(new DataDefinition(Result, typeof(string), true, CanReturnNull));
            }
            return defs.ToArray();
        }

        public override void Run(IData data)
        {
                
            try
            {
                object inputValue=null;
    
              
                // Url is resolved against the current data on each run, so a variable-bound Url
                // can differ from one run to the next.
                string URL = (String)Url.GetValue(data);
                if (IsDebugEnabled) { LogDebug(data, "Url = " + URL); }
              
                int Timeout_ = (Int32)Timeout.GetValue(data);
                if (IsDebugEnabled) { LogDebug(data, "Timeout = " + Timeout_.ToString()); }
                ProxySecurityToken securityToken = null;
                    // The token is resolved only when it is configured; otherwise it stays null
                    // for GetProxy.
                    if (_securityToken.IsFilledIn())
                    {
                        securityToken = (ProxySecurityToken)_securityToken.GetValue(data);
                    }
                    
                ServiceDeskDataServices.ServiceDeskDataServices dataServices = (ServiceDeskDataServices.ServiceDeskDataServices)ProxyFactory.GetProxy(typeof(ServiceDeskDataServices.ServiceDeskDataServices), securityToken);

                // Url and Timeout are assigned after the proxy is created and before the web
                // method is called, so the call uses the resolved values.
                dataServices.Url = URL;

                dataServices.Timeout = Timeout_;

            
                                  
                       

                string[] result = dataServices.GetAllSoftwareManufacturers();
  
                // Worked cases: a non-null array is stored. A null result with CanReturnNull true
                // stores null under Result. A null result with CanReturnNull false goes to the
                // else branch and throws.
                if (result != null || CanReturnNull)
                {
                    data[this.Result] = result;
                }
                else
                {
                    if (!CanReturnNull)
                    {
                        Exception e = new Exception("Null return is not allowed");
                        // With error logging on, this exception is logged here and logged again by
                        // the catch below.
                        if (IsErrorEnabled) LogError(data, e);
                        throw e;
                    }
                }

                        
                if (IsDebugEnabled) { LogDebug(data, "done!"); }
            }
            catch (Exception e)
            {
                if (IsErrorEnabled) { LogError(data, "Exception at Run method with message :" + e.Message); }
                // A bare throw rethrows the same exception with its stack trace, so the caller
                // still sees the failure after it is logged.
                throw;
            }
        }
    }
}
