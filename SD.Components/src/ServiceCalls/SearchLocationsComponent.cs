/*
 * Searches locations through the ServiceDesk data web service using text taken from the process
 * data, and stores the reply in a process variable. Run resolves the URL, timeout, optional
 * security token and search text, gets a proxy from ProxyFactory, configures it and calls
 * SearchLocations with that text, then writes the reply under the name held in Result.
 * GetAddedData declares that variable as BusinessLocationSearchResult, with nullability following
 * CanReturnNull, the same flag Run uses to accept or reject a null reply. The stream methods
 * persist six settings, the search text under the key "_searchText".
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

using SD.Components.ServiceDeskDataServices;
using SD.DataTypesCore.Data.Common;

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
    public class SearchLocationsComponent : AbstractSinglePathProcessComponent, ISinglePathDataAdded
    {
        // Default 10000. It is variable-only (allowValue false), and Run's direct int cast means a
        // null or non-int variable value aborts the run.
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
        
        // Left unfilled, it yields a null token that Run passes to ProxyFactory.GetProxy.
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

        // When false, a null reply from the service makes Run throw; when true, a null reply
        // is written to the Result variable as null.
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

        #region input
        // Search text is variable-only (allowValue false) and is resolved from the process data on
        // each run.
        VariableOrValueDataType textToFind = new VariableOrValueDataType(typeof(string));
        [Category("inputs")]
        [VariableType(typeof(string), allowValue:false)]
        [VariableOrValueNotEmptyRule]
        public VariableOrValueDataType TextToFind
        {
            get { return textToFind; }
            set { textToFind = value; }
        }
        #endregion

        #region output
        // Names the output variable, defaulting to "SearchResult". Both GetAddedData and Run use
        // this name.
        private string _Result = "SearchResult";
        [VariableType(typeof(BusinessLocationSearchResult),true,  true)]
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
        // Creates an empty InvalidReasonsList and returns its reasons, so this override
        // contributes none of its own.
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList invalidReasonsList = new InvalidReasonsList();
            return invalidReasonsList.GetInvalidReasons();
        }

        // The base state goes first. Every key must match its read in ReadFromStream for a saved
        // component to reload.
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);
            stream.AddValue("_canReturnNull", _canReturnNull);
            stream.AddValue("_Result", _Result);
            // The search text is stored under "_searchText", not a key matching the field name.
            // ReadFromStream reads that same key, so renaming either side breaks loading.
            stream.AddValue("_searchText", textToFind);
            stream.AddValue("_securityToken", _securityToken);
        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            _Url = (VariableOrValueDataType) stream.GetValue("_Url", typeof (VariableOrValueDataType));
            _Timeout = (VariableOrValueDataType) stream.GetValue("_Timeout", typeof (VariableOrValueDataType));

            // Only _canReturnNull and _securityToken are checked with ContainsValue, so streams
            // lacking them keep false and an unfilled token.
            if (stream.ContainsValue("_canReturnNull")) _canReturnNull = stream.GetBoolean("_canReturnNull");

            _Result = (string) stream.GetValue("_Result", typeof (string));

            textToFind = stream.GetValue<VariableOrValueDataType>("_searchText");
            if (stream.ContainsValue("_securityToken")) _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));

        }

        public DataDefinition[] GetAddedData()
        {
            List<DataDefinition> definitions = new List<DataDefinition>();
            // With a null or empty name nothing is declared and an empty array is returned.
            // Otherwise exactly one definition is returned.
            if (Result != null && Result != "")
            {
                definitions.Add(
                    new DataDefinition(Result, typeof(BusinessLocationSearchResult), true, CanReturnNull)
                    ); 
            }
            return definitions.ToArray();
        }

        public override void Run(IData data)
        {
            try
            {
                // A URL variable holding a non-string makes this cast throw InvalidCastException,
                // which the catch logs and rethrows.
                string webServiceUrl = (string)Url.GetValue(data);
                if (IsDebugEnabled) LogDebug(data, "Url = " + webServiceUrl);

                int timeoutValue = (int)Timeout.GetValue(data);
                if (IsDebugEnabled) LogDebug(data, "Timeout = " + timeoutValue.ToString());

                ProxySecurityToken securityToken = null;
                if (_securityToken.IsFilledIn())
                {
                    securityToken = (ProxySecurityToken)_securityToken.GetValue(data);
                }

                // Casting a null value to string succeeds, so an unset search variable reaches
                // SearchLocations as null.
                string text2Search = (string)textToFind.GetValue(data);
                ServiceDeskDataServices.ServiceDeskDataServices proxy = (ServiceDeskDataServices.ServiceDeskDataServices)
                    ProxyFactory.GetProxy(typeof(ServiceDeskDataServices.ServiceDeskDataServices), securityToken);
                proxy.Url = webServiceUrl;
                proxy.Timeout = timeoutValue;

                // The proxy already carries the URL and timeout resolved for this run, set just
                // above.
                var svc = proxy.SearchLocations(text2Search);
                // With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
                if (svc != null || CanReturnNull)
                {
                    data[Result] = svc;
                }
                else if (CanReturnNull == false)
                {
                    // Raised inside the try, so the catch below logs it again when error logging
                    // is on before rethrowing.
                    var exc = new Exception("Null return is not allowed");
                    if (IsErrorEnabled) LogError(data, exc);
                    throw exc;
                }

                if (IsDebugEnabled) LogDebug(data, "done!");
            }
            catch(Exception exc)
            {
                // Logs just the message, then throw; passes the same exception and stack trace on
                // to the caller.
                if (IsErrorEnabled) LogError(data, "Exception at Run method with message :" + exc.Message);
                throw;
            }
            
        }

    }

}
