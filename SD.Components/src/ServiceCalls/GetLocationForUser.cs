/*
 * Calls a ServiceDesk data web service to find the business location of a user given by id, email
 * or both, and stores the BusinessLocationSearchResult in a workflow variable. Run resolves each
 * optional user input only when it is filled in. It then builds a proxy through ProxyFactory with
 * an optional security token, sets the proxy's Url and Timeout, and calls GetLocationforUser.
 * RunValidation requires at least one of the two user inputs, and every property setter calls
 * IsValid(true) after storing its value. ReadFromStream reads some keys only when present, so a
 * stream without them keeps the field defaults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using LogicBase.Components.Default.Security;
using LogicBase.Core;
using ProcessManager.WebServices.DataServices.ServiceCatalogRequestItems;
using ProcessManager.WebServices.DataServices.Users;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Messaging;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities;
using LogicBase.Framework;
using LogicBase.Framework.Licensing;
using LogicBase.Core.Data;
using SD.Components.ServiceDeskDataServices;
using SD.DataTypesCore.Data;
using SD.DataTypesCore.Data.Common;

namespace SD.Components.ServiceCalls
{
    [Serializable()]
    [ServiceContext("ServiceDesk")]
    [PropertyPageJoin("Configuration", new string[]{"relative url", 
                                                    "headers", 
                                                    "inputs", 
                                                    "outputs"})]
    [PropertyPageJoin("Advanced", new string[] { "Others"})]
    [PropertyPageJoin("Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" })]
    [PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
    [PropertyPageJoin("Directory Service", new string[] { "Session" })]
    [PropertyPageOrder(new string[] { "Configuration", "Advanced", "Settings" })]
    [ComponentCategory("ServiceDesk.Data.DataServices")]
    public class GetLocationForUser : AbstractSinglePathProcessComponent, IStorable, ISinglePathDataAdded
    {
        #region Attributes

        // Resolved in Run with a direct int cast and passed to the proxy's Timeout; the field
        // default is 10000.
        [VariableOrValueNotEmptyRule]
        [Category("Others")]
        [VariableTypeAttribute(typeof(int), false, false)]
        public VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            set
            {
                _Timeout = value;
                IsValid(true);
            }
        }

        [Category("inputs")]
        [VariableType(typeof(string), false, false)]
        public VariableOrValueDataType UserID
        {
            get { return _userId; }
            set
            {
                _userId = value;
                IsValid(true);
            }
        }

        [Category("inputs")]
        [VariableType(typeof(string), false, false)]
        public VariableOrValueDataType UserEmail
        {
            get { return _userEmail; }
            set
            {
                _userEmail = value;
                IsValid(true);
            }
        }

        /// <summary>
        /// The URL of the service
        /// </summary>
        [VariableType(typeof(string), false, false)]
        [VariableOrValueNotEmptyRule]
        [Category("relative url")]
        public VariableOrValueDataType Url
        {
            get { return _Url; }
            set
            {
                _Url = value;
                IsValid(true);
            }
        }

        /// <summary>
        /// The security token used to invoke the webservice
        /// </summary>
        [Category("Security")]
        [VariableTypeAttribute(typeof(ProxySecurityToken))]
        public VariableOrValueDataType SecurityToken
        {
            get { return _securityToken; }
            set
            {
                _securityToken = value;
                IsValid(true);
            }
        }

        // When false, a null reply from the service makes Run throw; when true, Run stores it in
        // the Result variable.
        [PropertyIndex(0)]
        [Category("outputs")]
        public bool CanReturnNull
        {
            get { return _canReturnNull; }
            set
            {
                _canReturnNull = value;
                IsValid(true);
            }
        }

        /// <summary>
        /// the variable name to save results into
        /// </summary>
        [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        [StringNotEmptyRule]
        [Category("outputs")]
        [VariableType(typeof(BusinessLocationSearchResult), false, true)]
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

        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList reasons = new InvalidReasonsList();

            // The check fails only when both inputs are null or unfilled. With just an email
            // filled in it passes, and the single reason is attached to the UserID property.
            if ((_userId == null || !_userId.IsFilledIn()) &&
                (_userEmail == null || !_userEmail.IsFilledIn()))
                reasons.Add(new InvalidReason(this, "You must specify either user email or user id to search.", new[] { "UserID" }));

            return reasons.GetInvalidReasons();
        }

        #region Serialization
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);

            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);
            stream.AddValue("_canReturnNull", _canReturnNull);
            stream.AddValue("_Result", _Result);
            stream.AddValue("_userId", _userId);
            stream.AddValue("_userEmail", _userEmail);
            stream.AddValue("_securityToken", _securityToken);
        }
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);

            // Url, Timeout and Result are read without presence checks, while the other keys are
            // read only when present.
            _Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
            _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
            if (stream.ContainsValue("_canReturnNull"))
                _canReturnNull = stream.GetBoolean("_canReturnNull");
            _Result = (string)stream.GetValue("_Result", typeof(string));

            if (stream.ContainsValue("_userEmail"))
            {
                _userEmail = (VariableOrValueDataType)stream.GetValue("_userEmail", typeof(VariableOrValueDataType));
            }

            if (stream.ContainsValue("_userId"))
            {
                _userId = (VariableOrValueDataType)stream.GetValue("_userId", typeof(VariableOrValueDataType));
            }

            if (stream.ContainsValue("_securityToken"))
                _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
        }
        #endregion

        #region ISinglePathDataAdded Members

        public DataDefinition[] GetAddedData()
        {
            List<DataDefinition> defs = new List<DataDefinition>();
            // With an empty or null name no definition is returned, so no output variable is
            // declared.
            if (Result != null && Result != "")
            {
                defs.Add(new DataDefinition(Result, typeof(BusinessLocationSearchResult), false, CanReturnNull));
            }

            return defs.ToArray();
        }
        #endregion


        // These defaults apply to new components and to any key that ReadFromStream skips.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000);
        private VariableOrValueDataType _userId = new VariableOrValueDataType(typeof(string));
        private VariableOrValueDataType _userEmail = new VariableOrValueDataType(typeof(string));
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
        private bool _canReturnNull = false;
        private string _Result = "LocationForUserResult";

        #region Implementation of IOrchestrationComponent

        public override void Run(IData data)
        {

            try
            {
                // An unfilled input is passed to the service as null, so the service receives only
                // the identifiers that were supplied.
                string userId = null;
                if (_userId != null && _userId.IsFilledIn())
                {
                    userId = (string)_userId.GetValue(data);
                }
                string userEmail = null;
                if (_userEmail != null && _userEmail.IsFilledIn())
                {
                    userEmail = (string)_userEmail.GetValue(data);
                }

                string url = (string)Url.GetValue(data);
                if (IsDebugEnabled)
                {
                    LogDebug(data, "Url = " + url);
                }

                // The direct cast throws InvalidCastException when the resolved value is not an
                // int.
                int timeout = (int)Timeout.GetValue(data);
                if (IsDebugEnabled)
                {
                    LogDebug(data, "Timeout = " + timeout.ToString());
                }

                // The token stays null when not filled in, and ProxyFactory receives that null.
                ProxySecurityToken securityToken = null;
                if (_securityToken.IsFilledIn())
                {
                    securityToken = (ProxySecurityToken)_securityToken.GetValue(data);
                }

                SD.Components.ServiceDeskDataServices.ServiceDeskDataServices proxyService = (SD.Components.ServiceDeskDataServices.ServiceDeskDataServices)ProxyFactory.GetProxy(typeof(SD.Components.ServiceDeskDataServices.ServiceDeskDataServices), securityToken);
                proxyService.Url = url;
                proxyService.Timeout = timeout;

                BusinessLocationSearchResult theResult = proxyService.GetLocationforUser(userId, userEmail);

                // When CanReturnNull is true a null reply is still stored, which sets the variable
                // to null; otherwise a null reply goes to the else branch and throws.
                if (theResult != null || CanReturnNull)
                {
                    data[Result] = theResult;
                }
                else
                {
                    if (!CanReturnNull)
                    {
                        Exception ex = new Exception("Null return is not allowed");
                        if (IsErrorEnabled)
                            LogError(data, ex);
                        throw ex;
                    }
                }
                if (IsDebugEnabled)
                {
                    LogDebug(data, "done!");
                }
            }

            catch (Exception ex)
            {
                // Every exception is logged here and rethrown with its original stack, so with
                // error logging on the null-reply exception is logged twice.
                if (IsErrorEnabled)
                {
                    LogError(data, "Exception at Run method with message :" + ex.Message);
                }
                throw;
            }
        }
        #endregion
    }
}
