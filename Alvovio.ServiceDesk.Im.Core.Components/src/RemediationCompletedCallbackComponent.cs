/*
 * Notifies an external web service that a remediation has completed by calling a named method with
 * three string parameters. Settings are kept as variable-or-value properties plus two override
 * flags; DoRun resolves them against the current data, falling back to the fixed method name
 * IncidentClosed and parameter names incid, close and refid when the flags are off.
 * ExecuteWebMethod then builds a dynamic proxy for the URL and invokes the method, and an
 * exception from that call is written as a message to the error variable instead of propagating.
 * WriteToStream and ReadFromStream persist every setting under matching underscore-prefixed keys.
 */
using System.ComponentModel;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Framework;
using LogicBase.Core.PropertySheets;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    [ServiceContext("ServiceDesk")]
    [ComponentName("Remediation Completed Callback")]
    [PropertyPageOrder(new string[] { "SErvice Definition", "Parameter Names", "Parameter Values", "Error Handling" })]
    public class RemediationCompletedCallbackComponent : RemediationProcessComponent
    {
        // Parameter values sent in the call; unlike the parameter names they have no defaults and
        // are resolved in every DoRun.
        VariableOrValueDataType closeCodeParameterValue;
        VariableOrValueDataType externalRefIDParameterValue;
        VariableOrValueDataType incidentIDParameterValue;
        // When false, DoRun ignores methodNameToCallback and calls IncidentClosed, even if that
        // property was edited.
        bool overrideMethodName;
        // When false, DoRun uses the names incid, close and refid and ignores the three
        // ParameterName properties.
        bool overrideParameterNames;
        VariableOrValueDataType urlOfCallbackService;
        
        // Resolved to a string at run time and used as the address handed to DynamicProxy.
        [VariableType(typeof(string))]
        [Category("Service Definition")]
        public VariableOrValueDataType UrlOfCallbackService
        {
            get
            {
                return urlOfCallbackService;
            }
            set
            {
                urlOfCallbackService = value;
            }
        }

        [Category("Service Definition")]
        public bool OverrideMethodName
        {
            get
            {
                return overrideMethodName;
            }
            set
            {
                overrideMethodName = value;
            }
        }

        [VariableType(typeof(string))]
        [BoolConditionalHide("OverrideMethodName", BoolConditionalHideType.Hide)]
        [Category("Service Definition")]
        public VariableOrValueDataType MethodNameToCallback
        {
            get
            {
                return methodNameToCallback;
            }
            set
            {
                methodNameToCallback = value;
            }
        }

        [Category("Parameter Names")]
        public bool OverrideParameterNames
        {
            get
            {
                return overrideParameterNames;
            }
            set
            {
                overrideParameterNames = value;
            }
        }

        [VariableType(typeof(string))]
        [BoolConditionalHide("OverrideParameterNames", BoolConditionalHideType.Hide)]
        [Category("Parameter Names")]
        public VariableOrValueDataType IncidentIDParameterName
        {
            get
            {
                return incidentIDParameterName;
            }
            set
            {
                incidentIDParameterName = value;
            }
        }

        [VariableType(typeof(string))]
        [BoolConditionalHide("OverrideParameterNames", BoolConditionalHideType.Hide)]
        [Category("Parameter Names")]
        public VariableOrValueDataType CloseCodeParameterName
        {
            get
            {
                return closeCodeParameterName;
            }
            set
            {
                closeCodeParameterName = value;
            }
        }

        [VariableType(typeof(string))]
        [BoolConditionalHide("OverrideParameterNames", BoolConditionalHideType.Hide)]
        [Category("Parameter Names")]
        public VariableOrValueDataType ExternalRefIdParameterName
        {
            get
            {
                return externalRefIDParameterName;
            }
            set
            {
                externalRefIDParameterName = value;
            }
        }

        [VariableType(typeof(string))]
        [Category("Parameter Values")]
        public VariableOrValueDataType IncidentIDParameterValue
        {
            get
            {
                return incidentIDParameterValue;
            }
            set
            {
                incidentIDParameterValue = value;
            }
        }

        [VariableType(typeof(string))]
        [Category("Parameter Values")]
        public VariableOrValueDataType CloseCodeParameterValue
        {
            get
            {
                return closeCodeParameterValue;
            }
            set
            {
                closeCodeParameterValue = value;
            }
        }

        [VariableType(typeof(string))]
        [Category("Parameter Values")]
        public VariableOrValueDataType ExternalRefIdParameterValue
        {
            get
            {
                return externalRefIDParameterValue;
            }
            set
            {
                externalRefIDParameterValue = value;
            }
        }

        [Category("Error Handling")]
        [VariableType(typeof(string), false, true)]
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                errorMessage = value;
            }
        }

        // These defaults match the fallback literals in DoRun, so turning an override flag on
        // without editing a name leaves the call unchanged; a change to one default has to be
        // repeated in DoRun.
        private VariableOrValueDataType closeCodeParameterName = new VariableOrValueDataType(typeof(string), "close");
        // Name of the variable that receives the exception message when the callback fails;
        // nothing is written to it when the call succeeds.
        private string errorMessage = "CallbackErrorMessage";
        private VariableOrValueDataType externalRefIDParameterName = new VariableOrValueDataType(typeof(string), "refid");
        private VariableOrValueDataType incidentIDParameterName = new VariableOrValueDataType(typeof(string), "incid");
        private VariableOrValueDataType methodNameToCallback = new VariableOrValueDataType(typeof(string), "IncidentClosed");

        public override void DoRun(RemediationDataService rDataService, IData data)
        {
            // Values are resolved before the try block, so a failure while reading them propagates
            // instead of landing in the error variable.
            string urlOfCallbackServiceValue = (string)urlOfCallbackService.GetValue(data);

            string methodNameToCallbackValue = "IncidentClosed";

            // Example: with overrideMethodName false and methodNameToCallback set to Done, the
            // call still goes to IncidentClosed; setting the flag makes it Done.
            if (overrideMethodName)
            {
                methodNameToCallbackValue = (string)methodNameToCallback.GetValue(data);
            }

            string incidentIDParameterNameValue = "incid";
            string closeCodeParameterNameValue = "close";
            string externalRefIDParameterNameValue = "refid";

            // The three names are switched together; the flag cannot override just one of them.
            if (overrideParameterNames)
            {
                incidentIDParameterNameValue = (string)incidentIDParameterName.GetValue(data);
                closeCodeParameterNameValue = (string)closeCodeParameterName.GetValue(data);
                externalRefIDParameterNameValue = (string)externalRefIDParameterName.GetValue(data);
            }

            string incidentIDParameterValueValue = (string)incidentIDParameterValue.GetValue(data);
            string closeCodeParameterValueValue = (string)closeCodeParameterValue.GetValue(data);
            string externalRefIDParameterValueValue = (string)externalRefIDParameterValue.GetValue(data);

            try
            {
            ExecuteWebMethod(urlOfCallbackServiceValue,
                methodNameToCallbackValue,
                incidentIDParameterNameValue, incidentIDParameterValueValue,
                closeCodeParameterNameValue, closeCodeParameterValueValue,
                externalRefIDParameterNameValue, externalRefIDParameterValueValue);
            }
            catch (System.Exception ex)
            {
                // Only the message text is kept and the exception is not rethrown, so the workflow
                // continues and must check this variable to detect the failure.
                data[errorMessage] = ex.Message;
            }
        }

        // Declares a single web method with three string parameters and invokes it by name on a
        // proxy for the given URL.
        private static void ExecuteWebMethod(string url, string methodName,
            string incidentIDPName, string incidentIDPValue,
            string closeCodePName, string closeCodePValue,
            string referenceIDPName, string referenceIDPValue)
        {
            var proxy = new DynamicProxy(url);

            var method = new DynamicWebMethod(methodName);
            // Parameters are declared in the order incident id, close code, reference id, and the
            // argument array below follows the same order; reordering one without the other sends
            // values under the wrong names.
            method.AddParameter(incidentIDPName, typeof(string));
            method.AddParameter(closeCodePName, typeof(string));
            method.AddParameter(referenceIDPName, typeof(string));

            proxy.AddMethod(method);

            // With the defaults this amounts to IncidentClosed(incid: incident id value, close:
            // close code value, refid: reference id value), all passed as strings.
            proxy.InvokeMethod(methodName, new object[] { incidentIDPValue, closeCodePValue, referenceIDPValue });
        }

        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);

            // Keys carry an underscore prefix that differs from the field names; ReadFromStream
            // must use the identical keys.
            info.AddValue("_urlOfCallbackService", urlOfCallbackService);
            info.AddValue("_overrideMethodName", overrideMethodName);
            info.AddValue("_methodNameToCallback", methodNameToCallback);
            info.AddValue("_overrideParameterNames", overrideParameterNames);
            info.AddValue("_incidentIDParameterName", incidentIDParameterName);
            info.AddValue("_closeCodeParameterName", closeCodeParameterName);
            info.AddValue("_externalRefIDParameterName", externalRefIDParameterName);
            info.AddValue("_incidentIDParameterValue", incidentIDParameterValue);
            info.AddValue("_closeCodeParameterValue", closeCodeParameterValue);
            info.AddValue("_externalRefIDParameterValue", externalRefIDParameterValue);
            info.AddValue("_errorMessage", errorMessage);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);

            // Each key is read without a ContainsValue check, so the stream is expected to hold
            // all eleven values written by WriteToStream.
            urlOfCallbackService = info.GetValue<VariableOrValueDataType>("_urlOfCallbackService");
            overrideMethodName = info.GetBoolean("_overrideMethodName");
            methodNameToCallback = info.GetValue<VariableOrValueDataType>("_methodNameToCallback");
            overrideParameterNames = info.GetBoolean("_overrideParameterNames");
            incidentIDParameterName = info.GetValue<VariableOrValueDataType>("_incidentIDParameterName");
            closeCodeParameterName = info.GetValue<VariableOrValueDataType>("_closeCodeParameterName");
            externalRefIDParameterName = info.GetValue<VariableOrValueDataType>("_externalRefIDParameterName");
            incidentIDParameterValue = info.GetValue<VariableOrValueDataType>("_incidentIDParameterValue");
            closeCodeParameterValue = info.GetValue<VariableOrValueDataType>("_closeCodeParameterValue");
            externalRefIDParameterValue = info.GetValue<VariableOrValueDataType>("_externalRefIDParameterValue");
            errorMessage = info.GetString("_errorMessage");
        }
    }
}
