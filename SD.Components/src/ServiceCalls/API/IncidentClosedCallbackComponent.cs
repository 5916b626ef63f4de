/*
 * Calls a web method on an external system to report a closed incident, passing three string
 * arguments, and picks a "Success" or "Error" path. Run resolves the callback URL and takes the
 * method name and three parameter names from fixed literals unless the matching override flag is
 * set. It then resolves the three parameter values and hands everything to ExecuteWebMethod, which
 * builds a DynamicProxy holding one DynamicWebMethod and invokes it. On an exception Run logs it
 * and writes the exception text to the variable named by ErrorMessage, which GetAddedData declares
 * for the Error path only. The stream overrides persist every setting under underscore-prefixed
 * keys.
 */
using System;
using System.ComponentModel;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.DataPickers;
using LogicBase.Core.Exceptions;
using LogicBase.Core.Licensing;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Logging;
using LogicBase.Core.Messaging;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Framework;
using LogicBase.Framework.Attributes;

namespace SD.Components.ServiceCalls.API
{
    /// <summary>
    /// <para >Call a web method back to an external system that integrates with Service Desk</para>
    /// </summary>
    [AlvovioPublisher()]   
    [ComponentCategory( "Servicedesk.Advanced.API" )]
    [ServiceContext("ServiceDesk")]
    [PropertyPageOrder(new string[]{"SErvice Definition", "Parameter Names", "Parameter Values", "Error Handling"})]


    public class IncidentClosedCallbackComponent : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        // These are the values Run returns, and GetAddedData compares the path it is given with
        // PATH_CALLBACK_FAILED, so a rename must keep both uses in step.
        private const string PATH_CALLBACK_FAILED = "Error";
        private const string PATH_CALLBACK_SUCCESS = "Success";

        // The three values have no default; Run resolves them on every run whatever the flags are,
        // then casts them to string.
        private VariableOrValueDataType closeCodeParameterValue;
        private VariableOrValueDataType externalRefIDParameterValue;
        private VariableOrValueDataType incidentIDParameterValue;
        
        // When false, Run ignores the matching configured names and uses its own literals.
        private bool overrideMethodName = false;
        private bool overrideParameterNames = false;

        // These defaults equal the literals Run uses without override, so editing a default here
        // alone does not change the call while OverrideParameterNames is false.
        private VariableOrValueDataType closeCodeParameterName = new VariableOrValueDataType(typeof(string), "close" );        
        // Holds the name of the output variable, not message text; Run writes the failure text
        // into the variable with this name.
        private string errorMessage = "CallbackErrorMessage";
        private VariableOrValueDataType externalRefIDParameterName = new VariableOrValueDataType( typeof( string  ), "refid" ); 
        private VariableOrValueDataType incidentIDParameterName = new VariableOrValueDataType( typeof( string ), "incid" );
        // Read only when OverrideMethodName is true; otherwise Run calls "IncidentClosed" from its
        // own literal.
        private VariableOrValueDataType methodNameToCallback = new VariableOrValueDataType( typeof( string ), "IncidentClosed" );
        // No default is set, so a run with no URL configured takes the Error path.
        private VariableOrValueDataType urlOfCallbackService;

        [Category("Service Definition"), VariableType(typeof(string))]
        public VariableOrValueDataType UrlOfCallbackService
        {
            get { return urlOfCallbackService; }
            set { urlOfCallbackService = value; }
        }

        // Drives both the designer, where BoolConditionalHide shows MethodNameToCallback only when
        // this is true, and Run's choice of method name.
        [Category("Service Definition")] 
        public bool OverrideMethodName
        {
            get { return overrideMethodName; }
            set { overrideMethodName = value; }
        }
       
        [Category( "Service Definition" )][VariableType( typeof( string ) )]
        [BoolConditionalHide("OverrideMethodName", BoolConditionalHideType.ShowWhenTrue)]
        public VariableOrValueDataType MethodNameToCallback
        {
            get { return methodNameToCallback; }
            set { methodNameToCallback = value; }
        }
       
        // One flag covers all three parameter names; the three name properties are shown, and used
        // by Run, only when it is true.
        [Category("Parameter Names")] 
        public bool OverrideParameterNames
        {
            get { return overrideParameterNames; }
            set { overrideParameterNames = value; }
        }
       
        [Category( "Parameter Names" )][VariableType( typeof( string ) )]
        [BoolConditionalHide("OverrideParameterNames", BoolConditionalHideType.ShowWhenTrue)]
        public VariableOrValueDataType IncidentIDParameterName
        {
            get { return incidentIDParameterName; }
            set { incidentIDParameterName = value; }
        }

        [Category("Parameter Names")]
        [BoolConditionalHide("OverrideParameterNames", BoolConditionalHideType.ShowWhenTrue)]
        [VariableType(typeof(string))]
        public VariableOrValueDataType CloseCodeParameterName
        {
            get { return closeCodeParameterName; }
            set { closeCodeParameterName = value; }
        }

        [Category("Parameter Names")]
        [BoolConditionalHide("OverrideParameterNames", BoolConditionalHideType.ShowWhenTrue)]
        [VariableType(typeof(string))]
        public VariableOrValueDataType ExternalRefIdParameterName
        {
            get { return externalRefIDParameterName; }
            set { externalRefIDParameterName = value; }
        }

        // Sent as the first positional argument, paired with the incident ID parameter name.
        [Category("Parameter Values"), VariableType(typeof(string))]
        public VariableOrValueDataType IncidentIDParameterValue
        {
            get { return incidentIDParameterValue; }
            set { incidentIDParameterValue = value; }
        }

        [Category("Parameter Values"), VariableType(typeof(string))]
        public VariableOrValueDataType CloseCodeParameterValue
        {
            get { return closeCodeParameterValue; }
            set { closeCodeParameterValue = value; }
        }

        [Category("Parameter Values"), VariableType(typeof(string))]
        public VariableOrValueDataType ExternalRefIdParameterValue
        {
            get { return externalRefIDParameterValue; }
            set { externalRefIDParameterValue = value; }
        }
        
        [Category( "Error Handling" ), VariableType( typeof( string ), false, true )]
        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; }
        }
     

        public override string[] GetConnectionPaths()
        {
            return new[] {PATH_CALLBACK_SUCCESS, PATH_CALLBACK_FAILED};
        }

        //Required by the IMultiPathDataAdded interface for the Process Composer
        //Indicates which data to add for each execution path
        public DataDefinition[] GetAddedData(string path)
        {
            // string.Equals is an ordinal, case-sensitive compare, so only the exact "Error" path
            // gets the string variable; "Success" or any other text declares nothing.
            if (PATH_CALLBACK_FAILED.Equals(path)) return new[] {new DataDefinition(errorMessage, typeof (string))};

            return new DataDefinition[0];
        }

        public override string Run( IData data )
        {
            // The try spans the whole run, so a failure while resolving the URL, the names or the
            // values also ends on the Error path.
            try
            {
            //Grab the current configuration parameter values
            var urlOfCallbackService = (string)this.urlOfCallbackService.GetValue(data);

            var methodName = "IncidentClosed";
            if(overrideMethodName)
            {
                 methodName = (string)methodNameToCallback.GetValue(data);
            }

            // For example, with OverrideParameterNames false the call uses incid, close and refid;
            // with it true all three come from the configured names, with no way to override just
            // one.
            var incidentIDPName = "incid";
            var closeCodePName = "close";
            var referenceIDPName = "refid";
            if (overrideParameterNames)
            {
                incidentIDPName = (string)this.incidentIDParameterName.GetValue(data);
                closeCodePName = (string)closeCodeParameterName.GetValue(data);
                referenceIDPName = (string)externalRefIDParameterName.GetValue(data);
            }


            //Grab the parameter values as well
            var incidentIDPValue = (string)this.incidentIDParameterValue.GetValue(data);
            var closeCodePValue = (string)closeCodeParameterValue.GetValue(data);
            var referenceIDPValue = (string)externalRefIDParameterValue.GetValue(data);

            // Any exception from building or invoking the proxy is turned into the Error path; a
            // failed callback never stops the process.
                //Execute the external web method
                ExecuteWebMethod(urlOfCallbackService, methodName , incidentIDPName, incidentIDPValue, closeCodePName, closeCodePValue, referenceIDPName, referenceIDPValue);

                // Reached whenever InvokeMethod returns without throwing; whatever the web method
                // returns is not inspected.
                return PATH_CALLBACK_SUCCESS;
            }
            catch (Exception ex)
            {
                //If an error occurs log it and set the error message to be used in the "Error" path
                LogError(data, ex);
                // Message and stack trace are joined with no separator, so "Timeout" is directly
                // followed by the first trace line, and the result is stored under the configured
                // variable name.
                data[errorMessage] = ex.Message + ex.StackTrace;
                return PATH_CALLBACK_FAILED;
            }
        }


        // The order of the AddParameter calls matches the order of values given to InvokeMethod,
        // so parameters pair with values by position: incident ID, close code, reference ID.
        private void ExecuteWebMethod(string url, string methodName, string incidentIDPName,string incidentIDPValue, string closeCodePName,  string closeCodePValue, string referenceIDPName, string referenceIDPValue)
        {
            // A new proxy is built for each call; nothing is cached between runs.
            var proxy = new DynamicProxy(url);

            var dynamicMethod = new DynamicWebMethod( methodName);
            dynamicMethod.AddParameter( incidentIDPName, typeof( string ) );
            dynamicMethod.AddParameter( closeCodePName, typeof( string ) );
            dynamicMethod.AddParameter( referenceIDPName, typeof( string ) );

            proxy.AddMethod( dynamicMethod );
            // The method is invoked by the same name it was added under, with the three values in
            // declared order.
            proxy.InvokeMethod( methodName, incidentIDPValue, closeCodePValue, referenceIDPValue );
        }

        #region IStorable Members

        // Every field is written, including the flags and the hidden name settings, so
        // ReadFromStream can restore them under the same keys.
        public override void WriteToStream( ObjectWriteStream info )
        {
            base.WriteToStream( info );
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

        public override void ReadFromStream( ObjectReadStream info)
        {
            base.ReadFromStream( info );
            urlOfCallbackService = info.GetValue<VariableOrValueDataType>("_urlOfCallbackService");
            // Flags are read with GetBoolean and the error variable name with GetString, the rest
            // as VariableOrValueDataType, mirroring how each was written.
            overrideMethodName = info.GetBoolean("_overrideMethodName");
            methodNameToCallback = info.GetValue<VariableOrValueDataType>("_methodNameToCallback");
            overrideParameterNames = info.GetBoolean("_overrideParameterNames");
            incidentIDParameterName = info.GetValue<VariableOrValueDataType>("_incidentIDParameterName");
            closeCodeParameterName = info.GetValue<VariableOrValueDataType>("_closeCodeParameterName");
            externalRefIDParameterName = info.GetValue<VariableOrValueDataType>("_externalRefIDParameterName");             
            incidentIDParameterValue = info.GetValue<VariableOrValueDataType>("_incidentIDParameterValue");
            closeCodeParameterValue = info.GetValue<VariableOrValueDataType>("_closeCodeParameterValue");
            externalRefIDParameterValue = info.GetValue<VariableOrValueDataType>("_externalRefIDParameterValue");
            errorMessage =  info.GetString("_errorMessage");
        }

        #endregion IStorable Members
    }
}
