/*
 * Two workflow steps, one asking a routing web service for escalation targets and one for
 * assignment targets, each for a single incident; both store the returned AssignmentTarget array
 * in a process variable. The two classes share the same configuration and flow. Each property
 * setter calls IsValid(true), which reruns RunValidation. WriteToStream and ReadFromStream persist
 * the fields under matching keys, and GetAddedData declares the output variable so later steps can
 * bind to it. At run time, Run resolves the inputs against the process data, builds a Routing
 * proxy through ProxyFactory, calls the web method and writes the reply to the variable named by
 * Result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.PropertySheets;

using LogicBase.Framework;

using Alvovio.Components.ServiceDesk;




    namespace SD.Components.ServiceCalls
    {
    /// <summary>
    /// Returns escalation information, per the configured escalation rules.
    /// </summary>
    [Serializable]
    	[ComponentCategory("Servicedesk.Data.Incidents")]
        
        [PropertyPageJoin("Directory Service", new string[] { "Session" })]
        [PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" })]
        [PropertyPageJoin("Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" })]
        [PropertyPageJoin("Advanced", new string[] { "Others" })]
        [PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
        [PropertyPageOrder(new string[] { "Configuration", "Advanced", "Settings" })]
        [BrarezaPublisher]
        [LogicBase.Core.Licensing.New.Attributes.ServiceContext("ServiceDesk")]
    	public class DetermineEscalationComponent : AbstractSinglePathProcessComponent, ISinglePathDataAdded
    	{
            // Only in the designer does Url get a default value, so a newly placed step starts
            // with an address; at run time the URL comes from the value that ReadFromStream
            // restored.
            public DetermineEscalationComponent()
            {
                if (DesignMode.IsInDesignMode)
                {
                    this.Url.DefaultValue = "http://10.113.0.191/SD.RoutingRules/Routing.asmx";
                }
            }

			#region Configuration
			
            // Holds either a literal int or a variable resolved at run time; Run unboxes it to int
            // and assigns it unchanged to the proxy's Timeout, so a variable holding any other
            // type fails that cast.
            VariableOrValueDataType _Timeout = 
                new VariableOrValueDataType(typeof(int), 10000);
            [VariableOrValueNotEmptyRule]
            [VariableType(typeof(int), false, false)]
            [Category("Others")]
            public VariableOrValueDataType Timeout
            {
                get { return _Timeout; }
                // Like every setter here, it calls IsValid(true) after storing the value, so the
                // designer's validation reflects the change straight away.
                set
                {
                    _Timeout = value;
                    this.IsValid(true);
                }
            }
            
            // Chooses how the incident is treated: Variable (the default) gives an editor warning
            // when it is empty, Mandatory gives an error, and Ignore hides the Incident property
            // and makes Run send null.
            WebParamUsageType _usage_Input_Incident = WebParamUsageType.Variable;
            [Category("input params")]
            [DisplayName("Incident")]
            [PropertyEditor(typeof(RadioButtonGroup))]
            public WebParamUsageType Usage_Input_Incident
            {
                get { return _usage_Input_Incident; }
                set 
                { 
                    _usage_Input_Incident = value; 
                    this.IsValid(true);
                }
            }
            // Typed to the incident class and resolved in Run on every execution, even when the
            // usage mode is Ignore.
            VariableOrValueDataType _Incident = 
                new VariableOrValueDataType(typeof(Brareza.ServiceDesk.Data.ServiceDeskIncident));
            [Category("inputs")]
            [VariableType(typeof(Brareza.ServiceDesk.Data.ServiceDeskIncident), false, false)]
            [LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("Usage_Input_Incident", global::LogicBase.Framework.WebParamUsageType.Ignore)]
            public VariableOrValueDataType Incident
            {
                get { return _Incident; }
                set
                {
                    _Incident = value;
                    this.IsValid(true);
                }
            }

            // Has no default value outside design mode, and the not-empty rule requires it to be
            // set; Run assigns the resolved string to proxy.Url.
            VariableOrValueDataType _Url = 
                new VariableOrValueDataType(typeof(string));
            [Category("relative url")]
            [VariableType(typeof(string), false, false)]
            [VariableOrValueNotEmptyRule]
            public VariableOrValueDataType Url
            {
                get { return _Url; }
                set
                {
                    _Url = value;
                    this.IsValid(true);
                }
            }

            // Optional: Run resolves it only when IsFilledIn() is true and otherwise passes a null
            // token to ProxyFactory.GetProxy.
            VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(global::LogicBase.Components.Default.Security.ProxySecurityToken));
            [Category("Security")]
            [VariableType(typeof(global::LogicBase.Components.Default.Security.ProxySecurityToken))]
            public VariableOrValueDataType SecurityToken
            {
                get { return _securityToken; }
                set
                {
                    _securityToken = value;
                    this.IsValid(true);
                }
            }

            // When false, a null reply from the service fails the step; when true, the null reply
            // is written to the result variable, and the output is declared as possibly null.
            bool _canReturnNull = false;
            [PropertyIndex(0)]
            [Category("outputs")]
            public bool CanReturnNull
            {
                get { return _canReturnNull; }
                set
                {
                    _canReturnNull = value;
                    this.IsValid(true);
                }
            }
			
            // Name of the process variable that receives the AssignmentTarget array; GetAddedData
            // declares nothing when it is null or empty, but Run still writes to data[Result].
            string _Result = "DetermineEscalationComponentResult";
            [Category("outputs")]
            [VariableType(typeof(SD.DataTypesCore.Data.Common.AssignmentTarget), true, true)]
            [StringNotEmptyRule]
            [global::System.ComponentModel.Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
            public string Result
            {
                get { return _Result; }
                set
                {
                    _Result = value;
                    this.IsValid(true);
                }
            }
			
            #endregion

            // RunValidation occurs on call to IsValid()
            protected override InvalidReason[] RunValidation()
            {
                // Only the incident input is checked here. When it is not filled in, Mandatory
                // adds a reason with no explicit break level, Variable adds one at EditorWarning,
                // and Ignore adds nothing; a filled-in incident yields an empty array.
                InvalidReasonsList invalidReasonsList = new InvalidReasonsList();

                if (!_Incident.IsFilledIn())
                {
                    if (_usage_Input_Incident == WebParamUsageType.Mandatory)
                    {
                        invalidReasonsList.Add(new InvalidReason(this, "'Incident' must be filled in", new string[] { "Incident" }));
                    }
                    else if (_usage_Input_Incident == WebParamUsageType.Variable)
                    {
                        invalidReasonsList.Add(new InvalidReason(this, "'Incident' is empty", BreakLevel.EditorWarning, new string[] { "Incident" }));
                    }
                }
                return invalidReasonsList.GetInvalidReasons();
            }
			
            // Base state is written first. The key strings must match those read in
            // ReadFromStream, because a renamed key silently leaves that field at its default on
            // reload.
            public override void WriteToStream(ObjectWriteStream stream)
            {
                base.WriteToStream(stream);
                stream.AddValue("_Url", this._Url);
                stream.AddValue("_Timeout", this._Timeout);
                stream.AddValue("_canReturnNull", this._canReturnNull);

                stream.AddValue("_Result", this._Result);

                stream.AddValue("_usage_Input_Incident", _usage_Input_Incident);
                stream.AddValue("_Incident", _Incident);

                stream.AddValue("_securityToken", this._securityToken);
            }

            // _Url, _Timeout and _Result are read unconditionally, while the other four are
            // guarded by ContainsValue, so a stream without those keys keeps the field defaults:
            // CanReturnNull false, usage Variable, and an empty incident and token.
            public override void ReadFromStream(ObjectReadStream stream)
            {
                base.ReadFromStream(stream);
                this._Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
                this._Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
                if (stream.ContainsValue("_canReturnNull")) this._canReturnNull = stream.GetBoolean("_canReturnNull");
                this._Result = (string)stream.GetValue("_Result", typeof(string));

                if (stream.ContainsValue("_usage_Input_Incident")) { _usage_Input_Incident = (WebParamUsageType)stream.GetValue("_usage_Input_Incident", typeof(WebParamUsageType)); }
                if (stream.ContainsValue("_Incident")) { _Incident = (VariableOrValueDataType)stream.GetValue("_Incident", typeof(VariableOrValueDataType)); }
                
                if (stream.ContainsValue("_securityToken")) this._securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
            }
            
			// Returns _all_ data added at design-time or configuration-time, so that subsequent components know what data is available
			public DataDefinition[] GetAddedData()
			{
				// Declares one output named by Result, typed as AssignmentTarget, with
				// CanReturnNull as the last argument, so later steps see the variable as possibly
				// null only when that flag is on.
				System.Collections.Generic.List<DataDefinition> definitions = new System.Collections.Generic.List<DataDefinition>();
				
				if ((Result != null) && (Result != string.Empty))
				{
					definitions.Add(new global::LogicBase.Core.Data.DataDefinition(Result, typeof(SD.DataTypesCore.Data.Common.AssignmentTarget), true, CanReturnNull));
				}

				return definitions.ToArray();
			}

            public override void Run(IData data)
            {
                try
                {
                    // Stays null; it is the value substituted for the incident when the usage mode
                    // is Ignore.
                    object webParamTemp = null;

                    // Resolved before the usage mode is checked, so a variable holding some other
                    // type fails this cast even in Ignore mode.
                    global::Brareza.ServiceDesk.Data.ServiceDeskIncident _incident_ = (global::Brareza.ServiceDesk.Data.ServiceDeskIncident)Incident.GetValue(data);
                    // In Variable and Mandatory modes the resolved value, including null, goes to
                    // the service unchanged; this branch only adds debug logging.
                    if (_usage_Input_Incident != global::LogicBase.Framework.WebParamUsageType.Ignore)
                    {
                        if (this.IsDebugEnabled)
                        {
                            if (_incident_ != null)
                            {
                                this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "Incident", typeof(global::Brareza.ServiceDesk.Data.ServiceDeskIncident), _incident_));
                            }
                            else
                            {
                                this.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "Incident", typeof(global::Brareza.ServiceDesk.Data.ServiceDeskIncident)));
                            }
                        }
                    }
                    else
                    {
                        // A null object cannot be cast to a value type, so this throws before the
                        // cast for such a type; for the incident class it is false, and the
                        // resolved value is replaced with null.
                        if (typeof(global::Brareza.ServiceDesk.Data.ServiceDeskIncident).IsValueType) throw new Exception("ValueType webparam cannot be ignored");
                        _incident_ = (global::Brareza.ServiceDesk.Data.ServiceDeskIncident)webParamTemp;
                    }
                    string _Url_ = (string)Url.GetValue(data);
                    if (this.IsDebugEnabled)
                    {
                        this.LogDebug(data, "Url = " + _Url_);
                    }
                    // An unboxing cast, so the timeout must resolve to an int exactly; a long or a
                    // string throws InvalidCastException, which the catch logs and rethrows.
                    int _Timeout_ = (int)Timeout.GetValue(data);
                    if (this.IsDebugEnabled)
                    {
                        this.LogDebug(data, "Timeout = " + _Timeout_.ToString());
                    }
                    LogicBase.Components.Default.Security.ProxySecurityToken _securityTokenObj_ = null;
                    // Checking IsFilledIn avoids resolving an empty token; the proxy is then built
                    // with null.
                    if (this._securityToken.IsFilledIn()) _securityTokenObj_ = (LogicBase.Components.Default.Security.ProxySecurityToken)_securityToken.GetValue(data);
                    // A fresh proxy is built on each run, so Url and Timeout must be set on it
                    // before the web call, as the next two lines do.
                    global::SD.Components.ServiceDeskRoutingRules.Routing _proxy =
                               (global::SD.Components.ServiceDeskRoutingRules.Routing)global::LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(global::SD.Components.ServiceDeskRoutingRules.Routing), _securityTokenObj_);
                    _proxy.Url = _Url_;
                    _proxy.Timeout = _Timeout_;

                    // invoke web method
                    global::SD.DataTypesCore.Data.Common.AssignmentTarget[] result =
                               _proxy.DetermineEscalation(
                            _incident_
                            );

                    // Example: a non-null array is stored; a null reply with CanReturnNull true
                    // stores null in the variable; a null reply with CanReturnNull false reaches
                    // the else branch and fails the step.
                    if (result != null || CanReturnNull)
                    {
                    data[Result] = result;
                }
                    else if (CanReturnNull == false)
                    {
                        // This error is logged here and logged again by the catch below with its
                        // message, then rethrown.
                        Exception ex = new Exception("Null return is not allowed");
                        if (this.IsErrorEnabled) this.LogError(data, ex);
                        throw ex;
                    }

                    if (this.IsDebugEnabled)
                    {
                        this.LogDebug(data, "done!");
                    }
                }
                catch (Exception ex)
                {
                    // The bare throw rethrows the original exception with its stack trace intact
                    // after logging, so the workflow engine still sees the step fail.
                    if (this.IsErrorEnabled)
                    {
                        this.LogError(data, "Exception at Run method with message :" + ex.Message);
                    }
                    throw;
                }
            }
        } // DetermineEscalationComponent

        /// <summary>
        /// Returns assignment information, per the configured assignment rules.
        /// </summary>
        [Serializable]
    	[ComponentCategory("Servicedesk.Data.Incidents")]
        
        [PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" })]
        [PropertyPageJoin("Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" })]
        [PropertyPageJoin("Directory Service", new string[] { "Session" })]
        [PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
        [PropertyPageOrder(new string[] { "Configuration", "Advanced", "Settings" })]
        [PropertyPageJoin("Advanced", new string[] { "Others" })]
        [BrarezaPublisher]
        [LogicBase.Core.Licensing.New.Attributes.ServiceContext("ServiceDesk")]
    	public class DetermineAssignmentComponent : AbstractSinglePathProcessComponent, ISinglePathDataAdded
    	{
            // As in the escalation step, the default URL is applied only in the designer.
            public DetermineAssignmentComponent()
            {
                if (DesignMode.IsInDesignMode)
                {
                    this.Url.DefaultValue = "http://10.113.0.191/SD.RoutingRules/Routing.asmx";
                }
            }

			#region Configuration
			
            // The same int-or-variable timeout as in the escalation step, unboxed in Run and set
            // on the proxy.
            VariableOrValueDataType _Timeout = 
                new VariableOrValueDataType(typeof(int), 10000);
            [VariableOrValueNotEmptyRule]
            [VariableType(typeof(int), false, false)]
            [Category("Others")]
            public VariableOrValueDataType Timeout
            {
                get { return _Timeout; }
                set
                {
                    _Timeout = value;
                    this.IsValid(true);
                }
            }
            
            // Variable by default; Mandatory turns an empty incident into a validation error, and
            // Ignore hides the input and sends null to DetermineAssignment.
            WebParamUsageType _usage_Input_Incident = WebParamUsageType.Variable;
            [Category("input params")]
            [PropertyEditor(typeof(RadioButtonGroup))]
            [DisplayName("Incident")]
            public WebParamUsageType Usage_Input_Incident
            {
                get { return _usage_Input_Incident; }
                set 
                { 
                    _usage_Input_Incident = value; 
                    this.IsValid(true);
                }
            }
            // Resolved on every run, even in Ignore mode, so its type must still match the cast in
            // Run.
            VariableOrValueDataType _Incident = 
                new VariableOrValueDataType(typeof(Brareza.ServiceDesk.Data.ServiceDeskIncident));
            [Category("inputs")]
            [VariableType(typeof(Brareza.ServiceDesk.Data.ServiceDeskIncident), false, false)]
            [LogicBase.Core.Utilities.PropertySheets.HideIfValueIs("Usage_Input_Incident", global::LogicBase.Framework.WebParamUsageType.Ignore)]
            public VariableOrValueDataType Incident
            {
                get { return _Incident; }
                set
                {
                    _Incident = value;
                    this.IsValid(true);
                }
            }

            // Required by the not-empty rule; the resolved string becomes the proxy URL on each
            // run.
            VariableOrValueDataType _Url = 
                new VariableOrValueDataType(typeof(string));
            [Category("relative url")]
            [VariableType(typeof(string), false, false)]
            [VariableOrValueNotEmptyRule]
            public VariableOrValueDataType Url
            {
                get { return _Url; }
                set
                {
                    _Url = value;
                    this.IsValid(true);
                }
            }

            // Resolved only when filled in; otherwise the proxy is created with a null token.
            VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(global::LogicBase.Components.Default.Security.ProxySecurityToken));
            [Category("Security")]
            [VariableType(typeof(global::LogicBase.Components.Default.Security.ProxySecurityToken))]
            public VariableOrValueDataType SecurityToken
            {
                get { return _securityToken; }
                set
                {
                    _securityToken = value;
                    this.IsValid(true);
                }
            }

            // When false, a null reply fails the step; when true, the null reply is written to the
            // result variable.
            bool _canReturnNull = false;
            [PropertyIndex(0)]
            [Category("outputs")]
            public bool CanReturnNull
            {
                get { return _canReturnNull; }
                set
                {
                    _canReturnNull = value;
                    this.IsValid(true);
                }
            }
			
			// Target assignment
            string _Result = "DetermineAssignmentComponentResult";
            // The not-empty rule and GetAddedData both depend on this name; an empty name means no
            // variable is declared for later steps.
            [Category("outputs")]
            [VariableType(typeof(SD.DataTypesCore.Data.Common.AssignmentTarget), true, true)]
            [StringNotEmptyRule]
            [global::System.ComponentModel.Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
            public string Result
            {
                get { return _Result; }
                set
                {
                    _Result = value;
                    this.IsValid(true);
                }
            }
			
            #endregion

            // RunValidation occurs on call to IsValid()
            protected override InvalidReason[] RunValidation()
            {
                // Same rules as the escalation step: with no incident set, Mandatory yields an
                // error reason, Variable yields an editor warning and Ignore yields none.
                InvalidReasonsList invalidReasonsList = new InvalidReasonsList();

                if (!_Incident.IsFilledIn())
                {
                    if (_usage_Input_Incident == WebParamUsageType.Mandatory)
                    {
                        invalidReasonsList.Add(new InvalidReason(this, "'Incident' must be filled in", new string[] { "Incident" }));
                    }
                    else if (_usage_Input_Incident == WebParamUsageType.Variable)
                    {
                        invalidReasonsList.Add(new InvalidReason(this, "'Incident' is empty", BreakLevel.EditorWarning, new string[] { "Incident" }));
                    }
                }
                return invalidReasonsList.GetInvalidReasons();
            }
			
            // Writes the same keys as the escalation step, so the two components share one stored
            // shape; keep these keys in step with ReadFromStream.
            public override void WriteToStream(ObjectWriteStream stream)
            {
                base.WriteToStream(stream);
                stream.AddValue("_Url", this._Url);
                stream.AddValue("_Timeout", this._Timeout);
                stream.AddValue("_canReturnNull", this._canReturnNull);

                stream.AddValue("_Result", this._Result);

                stream.AddValue("_usage_Input_Incident", _usage_Input_Incident);
                stream.AddValue("_Incident", _Incident);
                stream.AddValue("_securityToken", this._securityToken);
            }

            // Keys missing from the stream keep the field defaults only for the four guarded
            // values; _Url, _Timeout and _Result are always read.
            public override void ReadFromStream(ObjectReadStream stream)
            {
                base.ReadFromStream(stream);
                this._Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
                this._Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
                if (stream.ContainsValue("_canReturnNull")) this._canReturnNull = stream.GetBoolean("_canReturnNull");
                this._Result = (string)stream.GetValue("_Result", typeof(string));

                if (stream.ContainsValue("_usage_Input_Incident")) { _usage_Input_Incident = (WebParamUsageType)stream.GetValue("_usage_Input_Incident", typeof(WebParamUsageType)); }
                if (stream.ContainsValue("_Incident")) { _Incident = (VariableOrValueDataType)stream.GetValue("_Incident", typeof(VariableOrValueDataType)); }
                if (stream.ContainsValue("_securityToken")) this._securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
            }
            
            // Returns _all_ data added at design-time or configuration-time, so that subsequent components know what data is available
			public DataDefinition[] GetAddedData()
			{
				// Declares the Result variable as AssignmentTarget, nullable only when
				// CanReturnNull is set, and declares nothing when the name is empty.
				System.Collections.Generic.List<DataDefinition> definitions = new System.Collections.Generic.List<DataDefinition>();
				
				if ((Result != null) && (Result != string.Empty))
				{
					definitions.Add(new global::LogicBase.Core.Data.DataDefinition(Result, typeof(SD.DataTypesCore.Data.Common.AssignmentTarget), true, CanReturnNull));
				}

				return definitions.ToArray();
			}

            // Same flow as the escalation Run, but it calls DetermineAssignment on the proxy.
            public override void Run(IData data)
            {
                try
                {
                    object webParamTemp = null;

                    // Cast before the usage check, so a mismatched variable type fails even in
                    // Ignore mode.
                    global::Brareza.ServiceDesk.Data.ServiceDeskIncident _incident_ = (global::Brareza.ServiceDesk.Data.ServiceDeskIncident)Incident.GetValue(data);
                    if (_usage_Input_Incident != global::LogicBase.Framework.WebParamUsageType.Ignore)
                    {
                        if (this.IsDebugEnabled)
                        {
                            if (_incident_ != null)
                            {
                                this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "Incident", typeof(global::Brareza.ServiceDesk.Data.ServiceDeskIncident), _incident_));
                            }
                            else
                            {
                                this.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "Incident", typeof(global::Brareza.ServiceDesk.Data.ServiceDeskIncident)));
                            }
                        }
                    }
                    else
                    {
                        // For the incident class this check is false, and the resolved incident is
                        // then replaced by null before the call.
                        if (typeof(global::Brareza.ServiceDesk.Data.ServiceDeskIncident).IsValueType) throw new Exception("ValueType webparam cannot be ignored");
                        _incident_ = (global::Brareza.ServiceDesk.Data.ServiceDeskIncident)webParamTemp;
                    }
                    string _Url_ = (string)Url.GetValue(data);
                    if (this.IsDebugEnabled)
                    {
                        this.LogDebug(data, "Url = " + _Url_);
                    }
                    // The timeout must resolve to a boxed int, or this cast throws inside the try.
                    int _Timeout_ = (int)Timeout.GetValue(data);
                    if (this.IsDebugEnabled)
                    {
                        this.LogDebug(data, "Timeout = " + _Timeout_.ToString());
                    }
                    LogicBase.Components.Default.Security.ProxySecurityToken _securityTokenObj_ = null;
                    if (this._securityToken.IsFilledIn()) _securityTokenObj_ = (LogicBase.Components.Default.Security.ProxySecurityToken)_securityToken.GetValue(data);
                    // A new proxy is built on each run with the optional token, then given this
                    // run's URL and timeout.
                    global::SD.Components.ServiceDeskRoutingRules.Routing _proxy =
                               (global::SD.Components.ServiceDeskRoutingRules.Routing)global::LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(global::SD.Components.ServiceDeskRoutingRules.Routing), _securityTokenObj_);
                    _proxy.Url = _Url_;
                    _proxy.Timeout = _Timeout_;

                    // invoke web method
                    global::SD.DataTypesCore.Data.Common.AssignmentTarget[] result =
                               _proxy.DetermineAssignment(
                            _incident_
                            );

                    // With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
                    if (result != null || CanReturnNull)
                    {
                        data[Result] = result;
                    }
                    else if (CanReturnNull == false)
                    {
                        // Reached only for a null reply with CanReturnNull false; it is logged
                        // here, then logged again and rethrown by the catch.
                        Exception ex = new Exception("Null return is not allowed");
                        if (this.IsErrorEnabled) this.LogError(data, ex);
                        throw ex;
                    }
                    if (this.IsDebugEnabled)
                    {
                        this.LogDebug(data, "done!");
                    }
                }
                catch (Exception ex)
                {
                    // Logs only the message, then rethrows with the original stack trace so the
                    // step fails visibly.
                    if (this.IsErrorEnabled)
                    {
                        this.LogError(data, "Exception at Run method with message :" + ex.Message);
                    }
                    throw;
                }
            }
    } // DetermineAssignmentComponent

    // namespace ends
    }
 /////////////////////////
    // File end
 /////////////////////////
