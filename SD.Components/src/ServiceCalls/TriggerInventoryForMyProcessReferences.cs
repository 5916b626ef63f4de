/*
 * Calls the ServiceDeskDataServices web service to trigger inventory for references, passing an
 * optional tracking ID. Run resolves the URL and timeout from the process data and resolves the
 * security token only when it is filled in. It then gets a service proxy from ProxyFactory with
 * that token and sets the proxy's Url and Timeout before the call. Debug messages trace each step
 * when debug logging is on, and any exception is logged at error level and rethrown. The stream
 * methods persist all four inputs, but the tracking ID and security token are read only when
 * present in the stream.
 */
using System;
using System.ComponentModel;

using LB = LogicBase.Core;
using LI = LogicBase.Framework;

namespace SD.Components.ServiceCalls
{
    [Serializable]
    [LB.ComponentCategory("ServiceDesk.Data.DataServices")]
    [LB.Licensing.New.Attributes.ServiceContext("ServiceDesk")]
    [LB.PropertySheets.PropertyPageJoin("Directory Service", "Session"  )]
    [LB.PropertySheets.PropertyPageJoin("Configuration", "relative url", "headers", "inputs", "outputs")]
    [LB.PropertySheets.PropertyPageJoin("Advanced", "Others")]
    [LB.PropertySheets.PropertyPageJoin("Security", "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security")]
    [LB.PropertySheets.PropertyPageJoin("Params Usage", "input params", "output params")]
    [LB.PropertySheets.PropertyPageOrder("Configuration", "Advanced", "Settings")]
    public class TriggerInventoryForMyProcessReferences : LB.AbstractSinglePathProcessComponent
    {
        /// <summary>
        /// Defaults to the integer 10000, which Run unboxes to int and assigns to the proxy's
        /// Timeout, so a bound variable must hold an int.
        /// </summary>
        private LB.Data.DataTypes.VariableOrValueDataType _Timeout = new LB.Data.DataTypes.VariableOrValueDataType(typeof(int), 10000);
        private LB.Data.DataTypes.VariableOrValueDataType _Url = new LB.Data.DataTypes.VariableOrValueDataType(typeof(string));
        private LB.Data.DataTypes.VariableOrValueDataType _securityToken = new LB.Data.DataTypes.VariableOrValueDataType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken));
        /// <summary>
        /// Has no initializer, so it stays null until it is set or loaded; Run checks for null
        /// before resolving it.
        /// </summary>
        private LB.Data.DataTypes.VariableOrValueDataType _myProcessTrackingID;

        [Category("Others")]
        [LB.Data.DataTypes.VariableOrValueNotEmptyRule]
        [LB.VariableType(typeof(int), false, false)]
        public LB.Data.DataTypes.VariableOrValueDataType Timeout
        {
            get
            {
                return _Timeout;
            }
            set
            {
                _Timeout = value;
                IsValid(true);
            }
        }

        [Category("relative url")]
        [LB.Data.DataTypes.VariableOrValueNotEmptyRule]
        [LB.VariableType(typeof(string), false, false)]
        public LB.Data.DataTypes.VariableOrValueDataType Url
        {
            get
            {
                return _Url;
            }
            set
            {
                _Url = value;
                IsValid(true);
            }
        }

        /// <summary>
        /// The tracking id passed to the data service when inventory is triggered.
        /// </summary>
        [LB.VariableType(typeof(string))]
        public LB.Data.DataTypes.VariableOrValueDataType MyProcessTrackingID
        {
            get { return _myProcessTrackingID; }
            set { _myProcessTrackingID = value; }
        }

        [Category("Security")]
        [LB.VariableType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken))]
        public LB.Data.DataTypes.VariableOrValueDataType SecurityToken
        {
            get { return _securityToken; }
            set { _securityToken = value; IsValid(true); }
        }

        protected override LI.InvalidReason[] RunValidation()
        {
            var reasons = new LI.InvalidReasonsList();

            // Returns an empty list and does not include the base class's reasons.
            return reasons.GetInvalidReasons();
        }

        public override void WriteToStream(LI.ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);
            stream.AddValue("_myProcessTrackingID", _myProcessTrackingID);
            stream.AddValue("_securityToken", _securityToken); 
        }

        public override void ReadFromStream(LI.ObjectReadStream stream)
        {
            base.ReadFromStream(stream);

            _Url = (LB.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Url", typeof(LB.Data.DataTypes.VariableOrValueDataType));
            _Timeout = (LB.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Timeout", typeof(LB.Data.DataTypes.VariableOrValueDataType));
            // A stream without this key leaves _myProcessTrackingID null. A stream without the
            // token key keeps the default token input created with the object.
            if(stream.ContainsValue("_myProcessTrackingID"))
               _myProcessTrackingID = stream.GetValue<LB.Data.DataTypes.VariableOrValueDataType>("_myProcessTrackingID");
            if(stream.ContainsValue("_securityToken"))
               _securityToken = (LB.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_securityToken", typeof(LB.Data.DataTypes.VariableOrValueDataType)); 
        }

        public override void Run(LB.Data.IData data)
        {
            try
            {
                string Url = (string)_Url.GetValue(data);
                // The IsDebugEnabled check skips building the log string when debug logging is
                // off.
                if (IsDebugEnabled)
                {
                    LogDebug(data, "Url = " + Url);
                }
                int Timeout = (int)_Timeout.GetValue(data);
                if (IsDebugEnabled)
                {
                    LogDebug(data, "Timeout = " + Timeout);
                }
                LogicBase.Components.Default.Security.ProxySecurityToken securityToken = null;
                // When the token is not filled in, null is passed to ProxyFactory.GetProxy.
                if (_securityToken.IsFilledIn())
                {
                    securityToken = (LogicBase.Components.Default.Security.ProxySecurityToken)_securityToken.GetValue(data);
                }
                SD.Components.ServiceDeskDataServices.ServiceDeskDataServices svc = (SD.Components.ServiceDeskDataServices.ServiceDeskDataServices)LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(SD.Components.ServiceDeskDataServices.ServiceDeskDataServices), securityToken);
                // Url and Timeout are set on the proxy before the call, so the call uses them.
                svc.Url = Url;
                svc.Timeout = Timeout;
                // If the tracking ID input was never set, the field is null and null is passed on.
                string myProcessTrackingID = _myProcessTrackingID == null ? null : (string)_myProcessTrackingID.GetValue(data);
                svc.TriggerInventoryForReferences(myProcessTrackingID);
                if (IsDebugEnabled)
                {
                    LogDebug(data, "done!");
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. The bare throw rethrows the original exception with
                // its stack trace, so the process still sees the failure.
                if (IsErrorEnabled)
                {
                    LogError(data, "Exception at Run method with message :" +
                    ex.Message);
                }
                throw;
            }
        }
    }
}
