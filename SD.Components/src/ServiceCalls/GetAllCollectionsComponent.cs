/*
 * Asks the ServiceDesk data web service for all collections and stores the reply in a process
 * variable declared as a string. Run resolves the URL, timeout and an optional security token
 * against the process data, sets up a ProxyFactory proxy with them, calls GetAllCollections and
 * assigns the reply to the variable named by Result. GetAddedData declares that variable as string
 * and passes CanReturnNull through, tying the declared nullability to the same flag Run checks on
 * a null reply. The two stream methods persist the five settings, and their key strings must stay
 * in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.Rules;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Security;

using LogicBase.Framework;
using LogicBase.Core.Utilities;
using LogicBase.Components.Default.Security;

using LogicBase.Core.Data.SpecialProperties;
using SD.Components.ServiceDeskDataServices;

namespace SD.Components.ServiceCalls
{
    /// <summary>
    /// wywołuje web servicesa o podanym adresie url
    /// </summary>
    [Serializable]
    [ComponentCategory("ServiceDesk.Data.DataServices")]
    [PropertyPageJoin("Configuration",new string[]{"relative url", "headers", "inputs", "outputs"})]
    [PropertyPageJoin("Security",new string[]{"Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security"})]
    [PropertyPageJoin("Advanced",new string[]{"Others"})]
    [PropertyPageJoin("Params Usage",new string[]{"input params", "output params"})]
    [PropertyPageOrder(new string[]{"Configuration", "Advanced", "Settings"})]
    [PropertyPageJoin("Directory Service",new string[]{"Session"})]
    [AltirisPublisher()]
    public class GetAllCollectionsComponent : AbstractSinglePathProcessComponent, IStorable, ISinglePathDataAdded
    {
        #region security
        // Defaults to 10000. It is int-typed with allowValue false, and Run unboxes it with a
        // direct int cast, so a null or non-int variable makes the run throw.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof (int), 10000);
        [Category("Others")]
        [VariableOrValueNotEmptyRule]
        [VariableType(typeof (int), allowValue: false)]
        public VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            set
            {
                _Timeout = value;
                IsValid(true);
            }
        }

        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof (string));
        [Category("relative url")]
        [VariableOrValueNotEmptyRule]
        [VariableType(typeof(string), allowValue:false)]
        public VariableOrValueDataType Url
        {
            get { return _Url; }
            set
            {
                _Url = value;
                IsValid(true);
            }
        }



        // When not filled in, Run leaves the token null and hands that null to
        // ProxyFactory.GetProxy.
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
        [Category("Security")]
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
        #endregion
        
        // When false, a null reply throws; when true, a null reply is stored in the Result variable.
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

        #region output
        // This is the output variable's name. GetAddedData declares it and Run assigns the service
        // reply under it.
        private string _Result = "GetAllCollectionsComponentResult";
        [VariableType(typeof(string),true,  true)]
        [Category("outputs")]
        [Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [StringNotEmptyRule]
        public string Result
        {
            get { return _Result; }
            set
            {
                _Result = value;
                IsValid(true);
            }
        }
        #endregion
        // Returns the reasons from a newly created, empty list, so this override reports no
        // reasons itself.
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList invalidReasonsList = new InvalidReasonsList();
            return invalidReasonsList.GetInvalidReasons();
        }

        // Writes after the base state. The key strings are the contract with ReadFromStream, and
        // renaming one orphans the stored value.
        public override void WriteToStream(ObjectWriteStream stream)
        {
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
            _Url = (VariableOrValueDataType) stream.GetValue("_Url", typeof (VariableOrValueDataType));
            _Timeout = (VariableOrValueDataType) stream.GetValue("_Timeout", typeof (VariableOrValueDataType));

            // Guarded reads: an older stream without _canReturnNull or _securityToken leaves false
            // and an unfilled token in place, while _Url, _Timeout and _Result are always read.
            if (stream.ContainsValue("_canReturnNull")) _canReturnNull = stream.GetBoolean("_canReturnNull");

            _Result = (string) stream.GetValue("_Result", typeof (string));

            if (stream.ContainsValue("_securityToken")) _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));

        }

        public DataDefinition[] GetAddedData()
        {
            List<DataDefinition> definitions = new List<DataDefinition>();
            // No definition is added when the name is null or empty, so the array comes back
            // empty. With "GetAllCollectionsComponentResult" it holds one entry.
            if (Result != null && Result != "")
            {
                definitions.Add(
                    new DataDefinition(Result, typeof(string), true, CanReturnNull)
                    );
            }
            return definitions.ToArray();
        }

        public override void Run(IData data)
        {
            try
            {
                // A URL variable holding a non-string throws InvalidCastException here. A null URL
                // casts fine and is passed on to the proxy as null.
                string webServiceUrl = (string)Url.GetValue(data);
				if (IsDebugEnabled) LogDebug(data, "Url = " + webServiceUrl);
            
                int timeoutValue = (int)Timeout.GetValue(data);
				if (IsDebugEnabled) LogDebug(data, "Timeout = " + timeoutValue.ToString());

                ProxySecurityToken securityToken = null;
                if (_securityToken.IsFilledIn())
                {
                    securityToken = (ProxySecurityToken)_securityToken.GetValue(data);
                }

				// The proxy is configured before the call so GetAllCollections uses the URL and
				// timeout resolved for this run.
				ServiceDeskDataServices.ServiceDeskDataServices proxy = (ServiceDeskDataServices.ServiceDeskDataServices)
                    ProxyFactory.GetProxy(typeof(ServiceDeskDataServices.ServiceDeskDataServices), securityToken);
                proxy.Url = webServiceUrl;
                proxy.Timeout = timeoutValue;

                var svc = proxy.GetAllCollections();
                // With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
                if (svc != null || CanReturnNull)
                {
                    // Stores under the name held in Result, so two components sharing that name
                    // overwrite each other's value in the process data.
                    data[Result] = svc;
                }
                else if (CanReturnNull == false)
                {
                    // Thrown inside the try, this is caught below and logged a second time when
                    // error logging is enabled.
                    var exc = new Exception("Null return is not allowed");
					if (IsErrorEnabled) LogError(data, exc);
                    throw exc;
                }

				if (IsDebugEnabled) LogDebug(data, "done!");
            }
            catch(Exception exc)
            {
				// Only exc.Message is logged here, and throw; rethrows the same exception with its
				// stack intact.
				if (IsErrorEnabled) LogError(data, "Exception at Run method with message :" + exc.Message);
                throw;
            }
            
        }


    }

}
