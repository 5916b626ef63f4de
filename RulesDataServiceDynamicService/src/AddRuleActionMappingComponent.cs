/*
 * Wraps a call to a rules data web service's AddRuleActionMapping operation as a single-path
 * workflow component, with its settings shown on designer property pages. Every input is a
 * VariableOrValueDataType, so it is either a fixed value or a variable read from the running
 * IData. RunValidation checks those settings, WriteToStream and ReadFromStream persist them under
 * matching string keys, and GetAddedData declares the output variable that Run fills. At run time
 * Run reads the two web parameters, the URL and the timeout. It builds a proxy with an optional
 * security token and, if configured, a client certificate, calls the service and writes the string
 * reply into the variable named by Result.
 */
using System;
using System.Data;
using System.Web.Services;
using System.ComponentModel;
using System.Drawing.Design;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.ObjectReferenceBrowser;
using LogicBase.Core.Utilities.DynamicType;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Security;
using LogicBase.Framework;
using LogicBase.Components.Default.Security;

namespace RulesDataServiceDynamicService
{
    /// <summary>
    /// Each PropertyPageJoin merges the listed property categories into one named page, and
    /// PropertyPageOrder puts the Configuration, Advanced and Settings pages first; the category
    /// strings must match the Category attributes on the properties below or a property lands on
    /// its own page.
    /// </summary>
    [VirtuosoComponentDescription()]
    [PropertyPageJoin("Params Usage", new string[]{
				    "input params",
				    "output params"})]
    [PropertyPageJoin("Directory Service", new string[]{
				    "Session"})]
    [PropertyPageOrder(new string[]{
				    "Configuration",
				    "Advanced",
				    "Settings"})]
    [PropertyPageJoin("Configuration", new string[]{
				    "relative url",
				    "headers",
				    "inputs",
				    "outputs"})]
    [PropertyPageJoin("Advanced", new string[]{
				    "Others"})]
    [PropertyPageJoin("Security", new string[]{
				    "Client Credentials",
				    "Service Credentials",
				    "Request",
				    "Response",
				    "Fault",
				    "More Security"})]
    public class AddRuleActionMappingComponent : AbstractSinglePathProcessComponent,IStorable
                              ,ISinglePathDataAdded
    	{

        #region Properties

        // this component has own independent properties
        #region Url, DataReceive, Timeout 

        [Category("relative url")]
        [VariableOrValueNotEmptyRule()]
        [VariableType(typeof(String), false, false)]
        public VariableOrValueDataType Url
        {
            get { return _Url; }
            set { _Url = value; IsValid(true); }
        }

        // Starts empty with no default, so VariableOrValueNotEmptyRule fails until a URL is set;
        // the constructor only adds a default value in design mode.
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(String));

        // attribute for property editor
        // "Others" in Category attribute above the property - groups properties in the same category
        [VariableType(typeof(Int32), false, false)]
    		[Category("Others")]
        [VariableOrValueNotEmptyRule()]
        public VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            set { _Timeout = value; IsValid(true); }
        }

        // the variable holds its type and value		
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(Int32), 30000);

        #endregion


        #region UI dynamic properties

        //---------------------------------------param 'sessionID'-----------------------------------------

        private WebParamUsageType _usage_Input_sessionID = WebParamUsageType.Undefined;

        // Chooses how the sessionID parameter is treated. RunValidation reads it when the value is
        // empty, Run reads it to skip the parameter, and the HideIfValueIs on sessionID hides the
        // input once it is Ignored.
        [Category("input params")]
        [PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        [DisplayNameAttribute("sessionID")]
        public WebParamUsageType Usage_Input_sessionID
        {
            get { return _usage_Input_sessionID; }
            set { _usage_Input_sessionID = value; IsValid(true); }
        }

        // the variable holds its type and value		
        private VariableOrValueDataType _sessionID = new VariableOrValueDataType(typeof(String));

        // The value passed as the first argument of AddRuleActionMapping; Run casts whatever
        // GetValue returns to String.
        [Category("inputs")]
        [VariableType(typeof(String), false, false)]
        [HideIfValueIs("Usage_Input_sessionID", WebParamUsageType.Ignored)]
        public VariableOrValueDataType sessionID
        {
            get { return _sessionID; }
            set { _sessionID = value; IsValid(true); }
        }

        //---------------------------------------param 'ruleActionMapping'-----------------------------------------

        private WebParamUsageType _usage_Input_ruleActionMapping = WebParamUsageType.Undefined;

        [Category("input params")]
        [PropertyEditor(typeof(LogicBase.Core.Utilities.PropertySheets.RadioButtonGroup))]
        [DisplayNameAttribute("ruleActionMapping")]
        public WebParamUsageType Usage_Input_ruleActionMapping
        {
            get { return _usage_Input_ruleActionMapping; }
            set { _usage_Input_ruleActionMapping = value; IsValid(true); }
        }

        // the variable holds its type and value		
        private VariableOrValueDataType _ruleActionMapping = new VariableOrValueDataType(typeof(RuleActionMapping));

        // Read in Run and cast to RuleActionMapping, so a variable of any other type fails the
        // cast at run time.
        [Category("inputs")]
        [VariableType(typeof(RuleActionMapping), false, false)]
        [HideIfValueIs("Usage_Input_ruleActionMapping", WebParamUsageType.Ignored)]
        public VariableOrValueDataType ruleActionMapping
        {
            get { return _ruleActionMapping; }
            set { _ruleActionMapping = value; IsValid(true); }
        }

        

        #endregion


        #region Security UI properties
        /// <summary>
        /// security token is used for Web servce Security
        /// </summary>
        [VariableType(typeof(ProxySecurityToken))]
        [Category("Security")]
        public VariableOrValueDataType SecurityToken
        {
            // Optional: Run fetches it only when it is filled in, otherwise the proxy is created
            // with a null token.
            get { return _securityToken; }
            set { _securityToken = value;IsValid(true); }
        }

        // the variable holds its type and value		
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));

        #endregion


        #region Client Certificate UI UI properties

        /// <summary>
        /// The use of Client Certificate
        /// </summary>
        [Category("Client Certificate")]
        [PropertyIndex(0)]
        public bool UseClientCertificate
        {
            get { return this.useClientCertificate; }
            set { this.useClientCertificate = value;IsValid(true); }
        }

        // When true, validation demands FindValue and Run looks up a certificate. The four
        // settings below are hidden in the designer while it is false.
        private bool useClientCertificate;

        /// <summary>
        /// The type of store to open.
        /// </summary>
        [Category("Client Certificate")]
        [PropertyIndex(1)]
        [HideIfValueIs("UseClientCertificate", false)]
        public StoreName StoreName
        {
            get { return _StoreName; }
            set { _StoreName = value; }
        }

        // StoreName, StoreLocation and FindType are plain enums rather than variables, so they are
        // fixed at design time and go straight into X509Store and Find in Run.
        private StoreName _StoreName = StoreName.My;


        /// <summary>
        /// The location of store to open.
        /// </summary>
        [Category("Client Certificate")]
        [PropertyIndex(2)]
        [HideIfValueIs("UseClientCertificate", false)]
        public StoreLocation StoreLocation
        {
            get { return _StoreLocation; }
            set { _StoreLocation = value; }
        }

        private StoreLocation _StoreLocation = StoreLocation.CurrentUser;

        /// <summary>
        /// The type of search to perform.
        /// </summary>
        [Category("Client Certificate")]
        [PropertyIndex(3)]
        [HideIfValueIs("UseClientCertificate", false)]
        public X509FindType FindType
        {
            get { return _FindType; }
            set { _FindType = value; }
        }

        // With FindBySubjectName, Find matches certificates whose subject name contains FindValue,
        // so a short value can match several and Run takes the first.
        private X509FindType _FindType = X509FindType.FindBySubjectName;

        /// <summary>
        /// An object representing the search criteria.
        /// </summary>
        [Category("Client Certificate")]
        [PropertyIndex(4)]
        [HideIfValueIs("UseClientCertificate", false)]
        [VariableType(typeof(String))]
        public VariableOrValueDataType FindValue
        {
            get { return _FindValue; }
            set { _FindValue = value;IsValid(true); }
        }

        // Resolved against the run data and passed to Certificates.Find as the search object; it
        // must fit FindType, e.g. a string for subject name or thumbprint searches.
        private VariableOrValueDataType _FindValue = new VariableOrValueDataType(typeof(String));

        #endregion

        #region Result UI Properties

        /// <summary>
        /// Indicates if the method option can return null values
        /// </summary>
        [Category("outputs")]
        [PropertyIndex(0)]
        public bool CanReturnNull
        {
            get { return _canReturnNull; }
            // When this is false, a null reply from the service makes Run throw. When it is true,
            // a null reply is stored in the Result variable.
            set { _canReturnNull = value;IsValid(true); }
        }

        // Also passed to GetAddedData as the nullability of the Result variable, so changing it
        // changes both the declared variable and the null check in Run.
        private bool _canReturnNull = false;

        // Names the output variable rather than holding a value: GetAddedData declares a string
        // variable with this name and Run writes the reply into data under it.
        [Category("outputs")]
        [StringNotEmptyRule]
        [VariableType(typeof(String), false,true)]
        [Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor),typeof(System.Drawing.Design.UITypeEditor))]
        
        public string Result
        {
            get { return _Result; }
            set { _Result = value; IsValid(true); }
        }

        // Default name of the output variable; StringNotEmptyRule rejects clearing it.
        private string _Result = "AddRuleActionMappingComponentResult";
        #endregion

        #endregion

        #region Constructors
        // Outside design mode the URL stays empty, so it must be set in the component's properties
        // before it can run.
        public AddRuleActionMappingComponent() : base()
        {
            
       

            // if in designtime set the demo url from the web reference
            if (DesignMode.IsInDesignMode)
            {
                // Sets only the default shown to the designer; the value actually used is what
                // Url.GetValue returns in Run.
                Url.DefaultValue = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
            }
        }
        #endregion

        #region Validation
        // Collects every problem instead of stopping at the first, and returns them together so
        // the designer can flag each property named in a reason.
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList invalidReasons = new InvalidReasonsList();

            // The certificate search value is only required while client certificates are on; with
            // UseClientCertificate false an empty FindValue is accepted.
            if (useClientCertificate)
            {
                if (this._FindValue == null || !this._FindValue.IsFilledIn())
                {
                    invalidReasons.Add(new InvalidReason(this, "Client Certificate not set", BreakLevel.InvalidateOut, new string[] { "FindValue" }));
                }
            }

            #region 'sessionID' param validation rules
            // An empty parameter is an error only for some usages: Required adds a reason naming
            // sessionID, Undefined adds one at BreakLevel.CannotRun, and any other usage adds
            // nothing, so an Ignored parameter may stay blank.
            if (!_sessionID.IsFilledIn())
            {
                if (_usage_Input_sessionID == WebParamUsageType.Required)
                {
                    invalidReasons.Add(new InvalidReason(this, "'sessionID' must be filled in", "sessionID"));
                }
                else if (_usage_Input_sessionID == WebParamUsageType.Undefined)
                {
                    invalidReasons.Add(new InvalidReason(this, "'sessionID' is empty", BreakLevel.CannotRun, "sessionID"));
                }
            }
            #endregion 'sessionID'

            #region 'ruleActionMapping' param validation rules
            // Same three-way rule as sessionID, applied to the ruleActionMapping parameter.
            if (!_ruleActionMapping.IsFilledIn())
            {
                if (_usage_Input_ruleActionMapping == WebParamUsageType.Required)
                {
                    invalidReasons.Add(new InvalidReason(this, "'ruleActionMapping' must be filled in", "ruleActionMapping"));
                }
                else if (_usage_Input_ruleActionMapping == WebParamUsageType.Undefined)
                {
                    invalidReasons.Add(new InvalidReason(this, "'ruleActionMapping' is empty", BreakLevel.CannotRun, "ruleActionMapping"));
                }
            }
            #endregion 'ruleActionMapping'
            // An empty list here means the component has no validation problems.
            return invalidReasons.GetInvalidReasons();
        }
        #endregion

        #region Serialization
        // write all fields and properties of the component into LogicBase stream
    		public override void WriteToStream(ObjectWriteStream stream)
        {
            // Base state goes first; ReadFromStream reads it back first in the same way.
            base.WriteToStream(stream);

            // Each key string must match the one used in ReadFromStream exactly, or the value will
            // not be found when the component is loaded.
            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);

            stream.AddValue("_canReturnNull", _canReturnNull);
            stream.AddValue("_Result", _Result);

            stream.AddValue("_usage_Input_sessionID", _usage_Input_sessionID);
            stream.AddValue("_sessionID", _sessionID);

            stream.AddValue("_usage_Input_ruleActionMapping", _usage_Input_ruleActionMapping);
            stream.AddValue("_ruleActionMapping", _ruleActionMapping);

            // The certificate keys have no underscore prefix; ReadFromStream uses these same
            // strings.
            stream.AddValue("StoreName", _StoreName);
            stream.AddValue("StoreLocation", _StoreLocation);
            stream.AddValue("FindType", _FindType);
            stream.AddValue("FindValue", _FindValue);
            stream.AddValue("useClientCertificate", useClientCertificate);

            stream.AddValue("_securityToken", _securityToken);
        }

        // read all fields and properties of the component from LogicBase stream
    		public override void ReadFromStream(ObjectReadStream stream)
        {
            // Keys checked with ContainsValue are optional: if a stored component lacks one, the
            // field keeps the initial value set in its declaration.
            base.ReadFromStream(stream);

            // Url, Timeout and Result are read without a ContainsValue check, so the stream is
            // expected to hold them.
            _Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
            _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));

            // If absent, CanReturnNull stays false and Run treats a null reply as an error.
            if (stream.ContainsValue("_canReturnNull"))
            { 
                _canReturnNull = stream.GetBoolean("_canReturnNull");
            }
            _Result = (String)stream.GetValue("_Result", typeof(string)); 
            if (stream.ContainsValue("_usage_Input_sessionID")) { 
                _usage_Input_sessionID = (WebParamUsageType)stream.GetValue("_usage_Input_sessionID", typeof(WebParamUsageType));
            }
            if (stream.ContainsValue("_sessionID")) { 
                _sessionID = (VariableOrValueDataType)stream.GetValue("_sessionID", typeof(VariableOrValueDataType));
            }
            if (stream.ContainsValue("_usage_Input_ruleActionMapping")) { 
                _usage_Input_ruleActionMapping = (WebParamUsageType)stream.GetValue("_usage_Input_ruleActionMapping", typeof(WebParamUsageType));
            }
            if (stream.ContainsValue("_ruleActionMapping")) { 
                _ruleActionMapping = (VariableOrValueDataType)stream.GetValue("_ruleActionMapping", typeof(VariableOrValueDataType));
            }
            if (stream.ContainsValue("StoreName"))
            {
                _StoreName = stream.GetValue<StoreName>("StoreName");
            }

            if (stream.ContainsValue("StoreLocation"))
            {
                _StoreLocation = stream.GetValue<StoreLocation>("StoreLocation");
            }

            if (stream.ContainsValue("FindType"))
            {
                _FindType = stream.GetValue<X509FindType>("FindType");
            }

            if (stream.ContainsValue("FindValue"))
            {
                _FindValue = stream.GetValue<VariableOrValueDataType>("FindValue");
            }

            if (stream.ContainsValue("useClientCertificate"))
            {
                useClientCertificate = stream.GetBoolean("useClientCertificate");
            }

            // Without this key the token keeps its empty initial value and Run passes a null token
            // to the proxy factory.
            if (stream.ContainsValue("_securityToken"))
            {
                _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
            }
        }
        #endregion

        #region AddDataType
        // Tells the framework which variables this component adds to the process data. It is a
        // string whose nullability follows CanReturnNull, e.g. the default gives
        // AddRuleActionMappingComponentResult as a string that is not nullable.
        public DataDefinition[] GetAddedData()
        {
            List<DataDefinition> added = new List<DataDefinition>();

            // A null or empty Result name declares no variable, giving an empty array.
            if (this.Result != null && this.Result != "")
                added.Add(new DataDefinition(this.Result, typeof(string), false, this.CanReturnNull));

            return added.ToArray();
        }
        #endregion

        #region Run Method
        /// <summary>
        /// The method that does the actual work
        /// </summary>   
        public override void Run(IData data)
        {
            // Any failure in the steps below, from a bad cast to a missing certificate or a
            // service error, goes to the catch block, which logs it and rethrows.
            try
            {
                object webParamValue;
                #region 'sessionID' param for the method

                // get 'sessionID' param value
                string l_sessionID = (String)sessionID.GetValue(data);

                // Ignored means the service still gets the argument, but as null; any other usage
                // sends the value resolved from the data.
                if (_usage_Input_sessionID != WebParamUsageType.Ignored)
                {
                    // log param value
                    if (IsDebugEnabled)
                    {
                        // The session value itself is never logged: the message shows *** when it
                        // is present and says NULL otherwise.
                        if (l_sessionID != null)
                            LogDebug(data, String.Format("Param {0} of type = {1} and value = {2}", "sessionID", typeof(String), "***"));
                        else
                            LogDebug(data, String.Format("Param {0} of type = {1} and value is NULL", "sessionID", typeof(String)));
                    }
                }
                else
                {
                    // don't pass this webparam - its value is a value-type -> it must be sent
                    if (typeof(String).IsValueType)
                        throw new Exception("ValueType webparam cannot be ignored");

                    // String is a reference type, so the IsValueType check above does not throw
                    // and the argument is simply sent as null.
                    webParamValue = null;
                    l_sessionID = (String)webParamValue;
                }
                #endregion

                #region 'ruleActionMapping' param for the method

                // get 'ruleActionMapping' param value
                RuleActionMapping l_ruleActionMapping = (RuleActionMapping)ruleActionMapping.GetValue(data);

                // Same Ignored handling as sessionID; RuleActionMapping is checked with
                // IsValueType in the same way before it is replaced by null.
                if (_usage_Input_ruleActionMapping != WebParamUsageType.Ignored)
                {
                    // log param value
                    if (IsDebugEnabled)
                    {
                        // Unlike sessionID, this value is logged in full through its string form
                        // inside String.Format.
                        if (l_ruleActionMapping != null)
                            LogDebug(data, String.Format("Param {0} of type = {1} and value = {2}", "ruleActionMapping", typeof(RuleActionMapping), l_ruleActionMapping));
                        else
                            LogDebug(data, String.Format("Param {0} of type = {1} and value is NULL", "ruleActionMapping", typeof(RuleActionMapping)));
                    }
                }
                else
                {
                    // don't pass this webparam - its value is a value-type -> it must be sent
                    if (typeof(RuleActionMapping).IsValueType)
                        throw new Exception("ValueType webparam cannot be ignored");

                    webParamValue = null;
                    l_ruleActionMapping = (RuleActionMapping)webParamValue;
                }
                #endregion

                // URL and timeout are resolved per run, so they can come from process variables;
                // Timeout defaults to 30000 and must resolve to an Int32 or the unboxing cast
                // throws.
                string l_Url = (String)Url.GetValue(data);
                if (IsDebugEnabled)
                    this.LogDebug(data, "Url = " + l_Url);

                int l_Timeout = (Int32)Timeout.GetValue(data);
                if (IsDebugEnabled)
                    this.LogDebug(data, "Timeout = " + l_Timeout.ToString());


                        
                // Stays null unless a token is configured, so the proxy factory gets a token only
                // when one is set.
                ProxySecurityToken secToken = null;
                if (this._securityToken.IsFilledIn())
                    secToken = (ProxySecurityToken)this._securityToken.GetValue(data);

                // Gets the proxy from the framework's proxy factory, passing the optional token,
                // and casts it to RulesDataService.
                RulesDataService svc = (RulesDataService)LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(RulesDataService), secToken);

                // Set on every run because the URL and timeout can differ each time.
                svc.Url = l_Url;
                svc.Timeout = l_Timeout;
				
                X509Store certificateStore;
				X509Certificate2Collection certCollection;

				// The store is opened read-only and searched only when client certificates are
				// enabled; otherwise no certificate is added to the proxy.
				if (this.useClientCertificate)
				{
						certificateStore = new X509Store(this.StoreName, this.StoreLocation);
						certificateStore.Open(OpenFlags.ReadOnly);

						// The last argument true asks Find for valid certificates only, so an
						// expired or untrusted match is left out and can make the collection
						// empty.
						certCollection = certificateStore.Certificates.Find(this.FindType, this.FindValue.GetValue(data), true);

						// No matching certificate stops the run with an exception instead of
						// calling the service without one.
						if (certCollection.Count < 1)
						{
							throw new Exception("Client Certificate is not found!");
						}					
							// Only the first match is attached, even when FindValue matches
							// several certificates.
							svc.ClientCertificates.Add(certCollection[0]);
				}

                        // The single web call; both arguments may be null if their parameters were
                        // ignored.
                        string result = svc.AddRuleActionMapping(
                            l_sessionID, l_ruleActionMapping);
                
                // A non-null reply is always stored. A null reply is stored only when
                // CanReturnNull is true, so the variable is never set to null unless it was
                // declared nullable.
                if (result != null || this.CanReturnNull)
                {
                    data[this.Result] = result;
                }
                else
                {
                    // Reached only when the reply is null and nulls are not allowed; the error is
                    // logged here and then again by the catch block below.
                    if (!this.CanReturnNull)
                    {
                        Exception exx = new Exception("Null return is not allowed");
                        if (IsErrorEnabled)
                            this.LogError(data, exx);

                        throw exx;
                    }
                }
                // Logged only after the result has been stored, so its presence marks a finished
                // call.
                if (IsDebugEnabled)
                    this.LogDebug(data, "done!");
            }

            catch (Exception err)
            {
                // Only the message is logged here; the full exception goes on to the caller.
                if (IsErrorEnabled)
                    this.LogError(data, "Exception at Run method with message :" + err.Message);

                // The bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
        }
        #endregion
    }
}
