/*
 * Calls the GetAssetsinCollection web method with a collection name and stores the returned
 * ReportProcessReference array in the workflow data under the name held in Result. The collection
 * name has a usage setting: Required, NullableParam or Ignored. This setting drives validation and
 * the editor, which hides the input when it is Ignored, and it drives Run, which sends null when
 * it is Ignored. Url, Timeout and an optional security token are resolved against the IData at run
 * time. The proxy from ProxyFactory is configured with the resolved Url and Timeout before the
 * call. GetAddedData and the two stream methods keep the output declaration and the saved settings
 * in step with these fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using LogicBase.Components.Default.Security;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Ensemble;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Security;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Framework;
using SD.ServiceFunctions.Common;
using LogicBase.Core.Ensemble.ReportingStorageGateway;


namespace SD.Components.ServiceCalls
{
    /// <summary>
    /// PropertyPageJoin places "input params", which holds the usage selector, on the Params Usage
    /// page. It places "inputs", which holds the CollectionName value, on the Configuration page.
    /// </summary>
    [Serializable,
    ComponentCategory("ServiceDesk.Data.DataServices"),
    PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" }),
    PropertyPageJoin("Directory Service", new string[] { "Session" }),
    PropertyPageOrder("Configuration", "Advanced", "Settings"),
    PropertyPageJoin("Advanced", new string[] { "Others" }),
    PropertyPageJoin("Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" }),
    PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
    public class GetAssetsinCollectionComponent : AbstractSinglePathProcessComponent, ISinglePathDataAdded
    {
        [Category("Others")]
        [VariableType(typeof(int), false, false)]
        [VariableOrValueNotEmptyRule]
        public VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            set { _Timeout = value; this.IsValid(true); }
        }

        // The default of 10000 stays until it is reconfigured. Run unboxes the resolved value as
        // Int32, so a null from a variable throws inside the try.
        VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000);

        // The default is NullableParam. A new component with no collection name therefore gets the
        // non-error "is empty" reason from RunValidation rather than the Required error.
        WebParamUsageType _usage_Input_CollectionName = WebParamUsageType.NullableParam;
        [Category("input params")]
        [DisplayName("CollectionName")]
        [PropertyEditor(typeof(RadioButtonGroup))]
        public WebParamUsageType Usage_Input_CollectionName
        {
            get
            {
                return _usage_Input_CollectionName;
            }
            set
            {
                _usage_Input_CollectionName = value;
                this.IsValid(true);
            }
        }

        private VariableOrValueDataType _collectionName = new VariableOrValueDataType(typeof(string));
        // HideIfValueIs ties this property's visibility to Usage_Input_CollectionName, hiding the
        // value input when the usage is Ignored.
        [HideIfValueIs("Usage_Input_CollectionName", WebParamUsageType.Ignored)]
        [Category("inputs")]
        [VariableType(typeof(string), false, false)]
        public VariableOrValueDataType CollectionName
        {
            get
            {
                return _collectionName;
            }
            set
            {
                _collectionName = value;
                this.IsValid(true);
            }
        }

        [Category("relative url")]
        [VariableType(typeof(string), false, false)]
        [VariableOrValueNotEmptyRule]
        public VariableOrValueDataType Url
        {
            get { return _Url; }
            set { _Url = value; this.IsValid(true); }
        }

        VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));

        // Optional. When it is unfilled, Run passes a null token to GetProxy.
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
        [PropertyIndex(0)]
        [Category("outputs")]
        public bool CanReturnNull
        {
            get { return _canReturnNull; }
            set { _canReturnNull = value; this.IsValid(true); }
        }

        // Default name of the output variable. GetAddedData declares nothing when this is null or
        // empty.
        string _Result = "GetAssetsinCollectionComponentResult";
        /// <summary>
        /// The result from this component operation SERVICEDESK::GetAssetsinCollection
        /// </summary>
        [VariableType(typeof(ReportProcessReference), true, true)]
        [StringNotEmptyRule]
        [Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Category("outputs")]
        public string Result
        {
            get { return _Result; }
            set { _Result = value; this.IsValid(true); }
        }

        #region Sub stock overwrites

        protected override InvalidReason[] RunValidation()
        {

            InvalidReasonsList reasons = new InvalidReasonsList();

            // The usage decides what an empty CollectionName means. With Required it is an error.
            // With NullableParam it is a reason at BreakLevel.Undefined. With Ignored, or any
            // other usage value, nothing is added.
            if (!_collectionName.IsFilledIn())
            {
                if (_usage_Input_CollectionName == WebParamUsageType.Required)
                {
                    reasons.Add(new InvalidReason(this, "'CollectionName' must be filled in", new String[] { "CollectionName" }));
                }
                else if (_usage_Input_CollectionName == WebParamUsageType.NullableParam)
                {
                    // This overload of InvalidReason takes a BreakLevel; the Required case above
                    // uses the overload without one.
                    reasons.Add(new InvalidReason(this, "'CollectionName' is empty", BreakLevel.Undefined, new String[] { "CollectionName" }));
                }
            }


            return reasons.GetInvalidReasons();
        }
        #endregion

        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            // Each key here must match ReadFromStream. The collection name is saved under
            // "_CollectionName", with a capital C, even though the field is spelled
            // _collectionName.
            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);
            stream.AddValue("_canReturnNull", _canReturnNull);
            stream.AddValue("_Result", _Result);
            stream.AddValue("_usage_Input_CollectionName", _usage_Input_CollectionName);
            stream.AddValue("_CollectionName", _collectionName);
            stream.AddValue("_securityToken", _securityToken);
        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            // _Url, _Timeout and _Result are read without a presence check.
            _Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
            _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
            if (stream.ContainsValue("_canReturnNull")) _canReturnNull = stream.GetBoolean("_canReturnNull");
            _Result = (string)stream.GetValue("_Result", typeof(string));
            // The usage, the collection name, the null flag and the token are read only when
            // present. Older streams without these keys keep the defaults: NullableParam, an empty
            // string variable, false and an unfilled token.
            if (stream.ContainsValue("_usage_Input_CollectionName")) { _usage_Input_CollectionName = (WebParamUsageType)stream.GetValue("_usage_Input_CollectionName", typeof(WebParamUsageType)); }
            if (stream.ContainsValue("_CollectionName")) { _collectionName = (VariableOrValueDataType)stream.GetValue("_CollectionName", typeof(VariableOrValueDataType)); }
            if (stream.ContainsValue("_securityToken")) _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
        }

        public DataDefinition[] GetAddedData()
        {
            List<DataDefinition> defs = new List<DataDefinition>();
            if (Result != null && Result != "")
            {
                // The third argument is true, matching the array that Run stores under this name.
                defs.Add(new DataDefinition(Result, typeof(ReportProcessReference), true, CanReturnNull));
            }
            return defs.ToArray();
        }

        public override void Run(IData data)
        {

            try
            {
                object inputValue = null;


                // The configured value is always resolved, even when the usage is Ignored and the
                // value is about to be replaced.
                string collectionName = (String)CollectionName.GetValue(data);
                // With Ignored, the resolved name is discarded and replaced with inputValue, which
                // is null at this point, so the web method receives null.
                if (_usage_Input_CollectionName == WebParamUsageType.Ignored)
                {
                    // string is a reference type, so this check does not throw for this parameter
                    // and the null is assigned.
                    if (typeof(string).IsValueType) throw new Exception("ValueType webparam cannot be ignored");
                    collectionName = (string)inputValue;
                }
                else
                {
                    if (IsDebugEnabled)
                    {
                        // The debug output tells a null name apart from a set one, for example
                        // "Param CollectionName of type = System.String and value is NULL".
                        if (collectionName == null) LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "CollectionName", typeof(string)));
                        else LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "CollectionName", typeof(string), collectionName));
                    }
                }
                string URL = (String)Url.GetValue(data);
                if (IsDebugEnabled) { LogDebug(data, "Url = " + URL); }

                // The Int32 cast throws if the timeout variable resolves to null; the catch logs
                // that and rethrows it.
                int Timeout_ = (Int32)Timeout.GetValue(data);
                if (IsDebugEnabled) { LogDebug(data, "Timeout = " + Timeout_.ToString()); }


                ProxySecurityToken securityToken = null;
                // The token is resolved only when it is configured, so GetProxy may receive null.
                if (_securityToken.IsFilledIn())
                {
                    securityToken = (ProxySecurityToken)_securityToken.GetValue(data);
                }

                ServiceDeskDataServices.ServiceDeskDataServices dataServices = (ServiceDeskDataServices.ServiceDeskDataServices)ProxyFactory.GetProxy(typeof(ServiceDeskDataServices.ServiceDeskDataServices), securityToken);

                // Url and Timeout are set on the proxy before GetAssetsinCollection runs, so the
                // call uses them.
                dataServices.Url = URL;

                dataServices.Timeout = Timeout_;




                // collectionName is null here whenever the usage is Ignored.
                ReportProcessReference[] result = dataServices.GetAssetsinCollection(collectionName);

                // Worked cases: a returned array, even an empty one, is non-null and is stored. A
                // null result is stored as null only when CanReturnNull is true. Otherwise the
                // else branch throws.
                if (result != null || CanReturnNull)
                {
                    data[this.Result] = result;
                }
                else
                {
                    if (!CanReturnNull)
                    {
                        Exception e = new Exception("Null return is not allowed");
                        // With error logging on, this exception is logged once here and once more
                        // in the catch.
                        if (IsErrorEnabled) LogError(data, e);
                        throw e;
                    }
                }


                if (IsDebugEnabled) { LogDebug(data, "done!"); }
            }
            catch (Exception e)
            {
                if (IsErrorEnabled) { LogError(data, "Exception at Run method with message :" + e.Message); }
                // A bare throw rethrows the original exception with its stack trace, so the
                // failure reaches the caller after it is logged.
                throw;
            }
        }
    }
}
