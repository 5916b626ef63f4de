/*
 * Creates a service desk incident as one step of a workflow process. The property values are set
 * in a designer, and each is either a fixed value, a variable reference, or an array built from
 * several sources. When the step runs, Run resolves every input against the workflow data and
 * passes the values to an IncidentManagement proxy. It then writes the returned tracking ID, and
 * optionally the process ID, back into the data under the variable names held in Result and
 * ProcessIDResult. GetAddedData declares those same names as string outputs. WriteToStream and
 * ReadFromStream persist the configuration under string keys that must stay identical between the
 * two methods.
 */
using System;
using LogicBase.Core;
using LogicBase.Core.Attributes;
using LogicBase.Framework;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Utilities;
using System.DirectoryServices;
using LogicBase.Core.Utilities.SystemFieldsProvider.Components;
using LogicBase.Core.Utilities.PropertySheets;
using System.ComponentModel;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Data;
using SD.Components.ServiceDeskIncidentManagement;
using Brareza.ServiceDesk.Data;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities.Logging;
using LogicBase.Core.Ensemble.ReportingStorageGateway;
using System.Collections.Generic;
using LogicBase.Framework.Components.FileDataTypes;
using LogicBase.Components.Default.Security;
using LogicBase.Core.Security;
using SD.DataTypesCore.Data.Common;


namespace SD.Components.ServiceCalls
{
    /// <summary>
    /// This component defines and implements functionality to create an incident.
    /// </summary>
    [Serializable()]
    [ComponentCategory("ServiceDesk.ProcessConnectors")]
    [PropertyPageOrder("Configuration", "Advanced", "Settings")]
    [PropertyPageJoin("Configuration", "relative url", "headers", "inputs", "outputs")]
    [PropertyPageJoin("Advanced", "Others")]
    [PropertyPageJoin("Security", "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security")]
    [PropertyPageJoin("Params Usage", "input params", "output params")]
    [PropertyPageJoin("Directory Service", "Session")]
    
    [ServiceContext("ServiceDesk")]
    public class SubmitIncidentAdvancedComponent : AbstractSinglePathProcessComponent, ISinglePathDataAdded
    {
        /// <summary>
        /// Resolved in Run and passed as the last argument of the create call. Unlike the array
        /// inputs, Run reads it without an IsFilledIn check, and this setter does not call IsValid.
        /// </summary>
        private VariableOrValueDataType _locationReference = new VariableOrValueDataType(typeof (ReportProcessReference));
        /// <summary>
        /// Represents the Location Reference. If empty a default location will be chosen.
        /// </summary>
        [Category("inputs")]
        [VariableType(typeof(ReportProcessReference))]
        public VariableOrValueDataType LocationReference
        {
            get { return _locationReference; }
            set { _locationReference = value; }
        }


        /// <summary>
        /// Defaults to 10000 milliseconds, which is 10 seconds. Run unboxes the resolved value with
        /// an int cast and assigns it to the proxy's Timeout before the call.
        /// </summary>
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000);
        /// <summary>
        /// The number of milliseconds that it is acceptable for the Service Agent to wait to receive a response from the controller once the request is sent.
        /// </summary>
        [VariableType(typeof(int))]
        [VariableOrValueNotEmptyRule()]
        [Category("Others")]
        public VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            // Every input setter except LocationReference and ReturnProcessID calls IsValid(true)
            // after replacing its value.
            set { _Timeout = value; this.IsValid(true); }
        }

        #region Service Call Param Properties

        /// <summary>
        /// Required: RunValidation adds an invalid reason when this is not filled in. Run casts the
        /// resolved value to ServiceDeskIncident and passes it on even when it is null, logging it
        /// as NULL in debug mode.
        /// </summary>
        private VariableOrValueDataType _incident = new VariableOrValueDataType(typeof(ServiceDeskIncident));
        /// <summary>
        /// The incident to create.
        /// </summary>
        [Category("inputs")]
        [VariableType(typeof(ServiceDeskIncident))]
        public VariableOrValueDataType Incident
        {
            get {
                return _incident;
            }
            set {
                _incident = value;
                this.IsValid(true);
            }
        }

        /// <summary>
        /// Optional. When it is not filled in, Run passes 0 instead of resolving a value.
        /// </summary>
        private VariableOrValueDataType _minutesWorked = new VariableOrValueDataType(typeof(int));
        /// <summary>
        /// Represents the amount of time the reporter worked preparing this report in minutes.
        /// </summary>
        [Category("inputs")]
        [VariableType(typeof(int))]
        public VariableOrValueDataType MinutesWorked
        {
            get
            {
                return _minutesWorked;
            }
            set
            {
                _minutesWorked = value;
                this.IsValid(true);
            }
        }

        /// <summary>
        /// Persisted under the key "_businessServices", which differs from the field name. Both
        /// stream methods use that literal key, so renaming it on one side only would make stored
        /// configurations lose this value.
        /// </summary>
        private ArrayBuilderDataType _businessService = new ArrayBuilderDataType(typeof(BusinessServiceSearchResult));
        /// <summary>
        /// The service/s this incident is related to.
        /// </summary>
        [Category("inputs")]
        [VariableType(typeof(BusinessServiceSearchResult), true)]
        public ArrayBuilderDataType BusinessService
        {
            get { return _businessService; }
            set { _businessService = value; this.IsValid(true); }        
        }

        /// <summary>
        /// Run resolves this with a direct cast to FileDataType[] and no IsFilledIn check. It does
        /// not use the null fallback applied to the other array inputs.
        /// </summary>
        private ArrayBuilderDataType _Attachments = new ArrayBuilderDataType(typeof (FileDataType));
        /// <summary>
        /// List of File variables
        /// </summary>
        [Category("inputs")]
        [VariableType(typeof(FileDataType), true)]
        public ArrayBuilderDataType Attachments
        {
            get { return _Attachments; }
            set { _Attachments = value; this.IsValid(true); }
        }

        /// <summary>
        /// When it is not filled in, Run passes null rather than an empty array.
        /// </summary>
        private ArrayBuilderDataType _comments = new ArrayBuilderDataType(typeof (string));
        /// <summary>
        /// The comments provided by the submitter when reporting the service call record.
        /// </summary>
        [Category("inputs")]
        [VariableType(typeof(string), true)]
        public ArrayBuilderDataType Comments
        {
            get { return _comments; }
            set { _comments = value; this.IsValid(true); }
        }

        /// <summary>
        /// Stored under the key "_procReferences". When it is not filled in, it reaches the service
        /// as null.
        /// </summary>
        private ArrayBuilderDataType _procReferences = new ArrayBuilderDataType(typeof (ReportProcessReference));
        /// <summary>
        /// The additional processes to be associated with the reported process.
        /// </summary>
        [Category("inputs")]
        [VariableType(typeof(ReportProcessReference), true)]
        public ArrayBuilderDataType ProcessReferences
        {
            get { return _procReferences; }
            set { _procReferences = value; this.IsValid(true); }
        }

        private ArrayBuilderDataType _relevantArticleIDs = new ArrayBuilderDataType(typeof (string));
        /// <summary>
        /// List of article ids of relevant solutions for the Incident.
        /// </summary>
        [Category("inputs")]
        [VariableType(typeof(string), true)]
        public ArrayBuilderDataType RelevantArticleIDs
        {
            get { return _relevantArticleIDs; }
            set { _relevantArticleIDs = value; this.IsValid(true); }
        }

        /// <summary>
        /// Resolved as a string array of classification names. It becomes null when not filled in,
        /// like the other optional arrays.
        /// </summary>
        private ArrayBuilderDataType _classicClassificationCategory = new ArrayBuilderDataType(typeof(string));
        /// <summary>
        /// List of Classification names that the incident belongs to.
        /// </summary>
        [Category("inputs")]
        [VariableType(typeof(string), true)]
        public ArrayBuilderDataType ClassicClassificationCategory
        {
            get { return _classicClassificationCategory; }
            set { _classicClassificationCategory = value; this.IsValid(true); }
        }

        /// <summary>
        /// Passed as the second argument of the create call. It becomes null when not filled in.
        /// </summary>
        private ArrayBuilderDataType _specificAssignments = new ArrayBuilderDataType(typeof(AssignmentTarget));
        /// <summary>
        /// User/Group to which incident should be assigned to, instead of default assignment algorithm
        /// </summary>
        [Category("inputs")]
        [VariableType(typeof(AssignmentTarget), true)]
        public ArrayBuilderDataType SpecificAssignments
        {
            get { return _specificAssignments; }
            set { _specificAssignments = value; this.IsValid(true); }
        }
        /// <summary>
        /// Gates two things: whether GetAddedData declares the ProcessIDResult variable, and
        /// whether Run writes the returned process ID. Its setter does not call IsValid.
        /// </summary>
        private bool _returnPID = false;
        /// <summary>
        /// set to true if process id is needed as output
        /// </summary>
        [Category("outputs")]
        public bool ReturnProcessID
        {
            get { return _returnPID; }
            set{ _returnPID = value; }
        }

        /// <summary>
        /// Holds the name of the output variable, not the ID itself. It is hidden in the designer
        /// while ReturnProcessID is false. GetAddedData declares it only when ReturnProcessID is
        /// set and the name is non-empty.
        /// </summary>
        private string _ProcessIDResult = "NewIncidentProcessID";
        /// <summary>
        /// The created incident's ProcessID
        /// </summary>
        [Category("outputs")]
        [BoolConditionalHide("ReturnProcessID", BoolConditionalHideType.EqualsFalse)]
        [VariableType(typeof(string), false,true)]
        [Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string ProcessIDResult
        {
            get
            {
                return _ProcessIDResult;
            }
            set
            {
                _ProcessIDResult = value;
                this.IsValid(true);
            }
        }
        /// <summary>
        /// Required by RunValidation. Run's debug log labels this value "SubmittingContact", and it
        /// is passed to the service as the primary contact.
        /// </summary>
        private VariableOrValueDataType _primaryContact = new VariableOrValueDataType(typeof(ReportProcessContact));
        /// <summary>
        /// The primary contact associated with the incident
        /// </summary>
        [Category("inputs")]
        [VariableType(typeof(ReportProcessContact))]
        public VariableOrValueDataType PrimaryContact
        {
            get
            {
                return _primaryContact;
            }
            set
            {
                _primaryContact = value;
                this.IsValid(true);
            }
        }

        /// <summary>
        /// Resolved to a ReportProcessContact array, or null when not filled in.
        /// </summary>
        private ArrayBuilderDataType _additionalContacts = new ArrayBuilderDataType(typeof(ReportProcessContact));
        /// <summary>
        /// The additional contacts associated with the incident
        /// </summary>
        [Category("inputs")]
        [VariableType(typeof(ReportProcessContact), true)]
        public ArrayBuilderDataType AdditionalContacts
        {
            get { return _additionalContacts; }
            set { _additionalContacts = value; this.IsValid(true); }
        }

        /// <summary>
        /// Resolved as a string in Run and assigned to the proxy's Url before the service call.
        /// </summary>
        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
        /// <summary>
        /// Url of the process connector CreateIncidentAdvanced calls.
        /// </summary>
        [Category("relative url")]
        [VariableType(typeof(string))]
        [VariableOrValueNotEmptyRule()]
        public VariableOrValueDataType Url
        {
            get { return _Url; }
            set { _Url = value; this.IsValid(true); }
        }

        /// <summary>
        /// Optional. When it is not filled in, the proxy is requested with a null token.
        /// </summary>
        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
        /// <summary>
        /// The variable containing the security token used to access the service.
        /// </summary>
        [Category("Security")]
        [VariableType(typeof(ProxySecurityToken))]        
        public VariableOrValueDataType SecurityToken
        {
            get
            {
                return _securityToken;
            }
            set
            {
                _securityToken = value;
                this.IsValid(true);
            }
        }


        /// <summary>
        /// Names the variable that receives the WorkflowTrackingID returned by the service. Run
        /// writes to data[Result] directly, so this name must match the definition produced by
        /// GetAddedData.
        /// </summary>
        private string _Result = "SubmitIncidentComponentResult";
        /// <summary>
        /// Result of the CreateIncidentAdvanced method call.
        /// </summary>
        [Category("outputs")]
        [VariableType(typeof(string),false,true)]
        [StringNotEmptyRule()]
        [Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string Result
        {
            get { return _Result; }
            set { _Result = value; this.IsValid(true); }
        }

        #endregion

        /// <summary>
        /// Checks only Incident and PrimaryContact here. The rule attributes on Url, Timeout and
        /// Result are declared separately. Each failure adds one reason whose third argument is the
        /// display label, so a step with both inputs empty yields two reasons.
        /// </summary>
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList returnValue = new InvalidReasonsList();

            if (!_incident.IsFilledIn())
            {
                returnValue.Add(new InvalidReason(this, "'Incident' must be filled in", "Incident"));
            }

            if (!_primaryContact.IsFilledIn())
            {
                returnValue.Add(new InvalidReason(this, "'PrimaryContact' must be filled in", "Primary Contact"));
            }

            return returnValue.GetInvalidReasons();
        }

        /// <summary>
        /// The base state is written first, then each field under a fixed key. ReadFromStream must
        /// use the same keys. Note the keys "_Incident" (capital I), "_businessServices" and
        /// "_locationRef", which do not match their field names.
        /// </summary>
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);                    
            
            stream.AddValue("_returnPID", _returnPID);
            stream.AddValue("_ProcessIDResult", _ProcessIDResult);            
            stream.AddValue("_Result", _Result);
                                    
            //new params
            stream.AddValue("_Incident", _incident);
            stream.AddValue("_Attachments", _Attachments);          
            stream.AddValue("_securityToken", _securityToken);
            stream.AddValue("_primaryContact", _primaryContact);
            stream.AddValue("_minutesWorked", _minutesWorked);
            stream.AddValue("_businessServices", _businessService);
            stream.AddValue("_comments", _comments);
            stream.AddValue("_additionalContacts", _additionalContacts);
            stream.AddValue("_procReferences", _procReferences);
            stream.AddValue("_relevantArticleIDs", _relevantArticleIDs);
            stream.AddValue("_classicClassificationCategory", _classicClassificationCategory);
            stream.AddValue("_specificAssignments", _specificAssignments);
            stream.AddValue("_locationRef", _locationReference);
        }

        /// <summary>
        /// Mirrors WriteToStream. _Url, _Timeout, _Result, _primaryContact, _minutesWorked and the
        /// later array fields are read unconditionally. The remaining keys are guarded by
        /// ContainsValue, so a stream lacking them leaves the field initializers in place. For
        /// example, a stream without "_returnPID" keeps ReturnProcessID false and ProcessIDResult
        /// "NewIncidentProcessID".
        /// </summary>
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            _Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
            _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));            
            _Result = (string)stream.GetValue("_Result", typeof(string));

            // GetBoolean is used here instead of GetValue with a cast, since the field is a plain
            // bool.
            if (stream.ContainsValue("_returnPID"))
            {
                _returnPID = stream.GetBoolean("_returnPID");
            }

            if (stream.ContainsValue("_ProcessIDResult"))
            {
                _ProcessIDResult =  (string)stream.GetValue("_ProcessIDResult", typeof(string));
            }

            //new params
            if (stream.ContainsValue("_Incident"))
            {
                _incident = (VariableOrValueDataType)stream.GetValue("_Incident", typeof(VariableOrValueDataType));
            }

            if (stream.ContainsValue("_Attachments"))
            {
                _Attachments = (ArrayBuilderDataType)stream.GetValue("_Attachments", typeof(ArrayBuilderDataType));
            }

            if (stream.ContainsValue("_securityToken"))
                _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));

            // Read without a ContainsValue guard, so this relies on the key being present in the
            // stream.
            _primaryContact = (VariableOrValueDataType)stream.GetValue("_primaryContact", typeof(VariableOrValueDataType));
            _minutesWorked = (VariableOrValueDataType)stream.GetValue("_minutesWorked", typeof(VariableOrValueDataType));

            if (stream.ContainsValue("_businessServices"))
            {
                _businessService = (ArrayBuilderDataType)stream.GetValue("_businessServices", typeof(ArrayBuilderDataType));
            }

            _comments = (ArrayBuilderDataType)stream.GetValue("_comments", typeof(ArrayBuilderDataType));
            _additionalContacts = (ArrayBuilderDataType)stream.GetValue("_additionalContacts", typeof(ArrayBuilderDataType));
            _procReferences = (ArrayBuilderDataType)stream.GetValue("_procReferences", typeof(ArrayBuilderDataType));
            _relevantArticleIDs = (ArrayBuilderDataType)stream.GetValue("_relevantArticleIDs", typeof(ArrayBuilderDataType));
            _classicClassificationCategory = (ArrayBuilderDataType)stream.GetValue("_classicClassificationCategory", typeof(ArrayBuilderDataType));
            _specificAssignments = (ArrayBuilderDataType)stream.GetValue("_specificAssignments", typeof(ArrayBuilderDataType));
            // Guarded, so a stream without "_locationRef" keeps the empty VariableOrValueDataType
            // created by the field initializer.
            if (stream.ContainsValue("_locationRef"))
            {
                _locationReference = stream.GetValue<VariableOrValueDataType>("_locationRef");
            }
            
        }

        #region ISinglePathDataAdded Members

        /// <summary>
        /// Reports the output variables this step adds to the process data, all typed as string.
        /// With the defaults and ReturnProcessID false, it returns one definition named
        /// "SubmitIncidentComponentResult". With ReturnProcessID true, it returns two, the second
        /// named "NewIncidentProcessID".
        /// </summary>
        public DataDefinition[] GetAddedData()
        {
            #region Add Data Definitions of class properties that are outputs
            List<DataDefinition> dataDefinitions = new List<DataDefinition>();

            // Equivalent to a not-null-or-empty test. An empty Result name produces no definition,
            // although Run still indexes data with it when the call returns a result.
            if (Result != null && Result != "")
            {
                dataDefinitions.Add(new DataDefinition(Result, typeof(string)));
            }

            if (_returnPID && !string.IsNullOrEmpty(_ProcessIDResult))
            {
                dataDefinitions.Add(new DataDefinition(_ProcessIDResult, typeof(string)));
            }
            #endregion Add Data Definitions of class properties that are outputs

            return dataDefinitions.ToArray();
        }

        #endregion

        /// <summary>
        /// Resolves every input against the workflow data, builds and configures the proxy, makes a
        /// single create call and stores the outputs. Any exception is logged at error level and
        /// rethrown unchanged, so the caller sees a failed step.
        /// </summary>
        public override void Run(IData data)
        {
            try
            {
                // The cast accepts null. A null incident is only logged in debug mode and is still
                // sent to the service.
                ServiceDeskIncident tempincident = (ServiceDeskIncident)Incident.GetValue(data);

                if (IsDebugEnabled)
                {
                    if (tempincident != null)
                    {
                        LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "Incident", typeof(ServiceDeskIncident), tempincident));
                    }
                    else
                    {
                        LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "Incident", typeof(ServiceDeskIncident)));
                    }
                }

                // Resolved unconditionally. This differs from the arrays below, which fall back to
                // null when not filled in.
                FileDataType[] tempAttachments = (FileDataType[])Attachments.GetValue(data);

                if (IsDebugEnabled)
                {
                    if (tempAttachments != null)
                    {
                        LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "Attachments", typeof(FileDataType[]), tempAttachments));
                    }
                    else
                    {
                        LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "Attachments", typeof(FileDataType[])));
                    }
                }

                ReportProcessContact tempPrimaryContact = (ReportProcessContact)_primaryContact.GetValue(data);

                if (IsDebugEnabled)
                {
                    if (tempPrimaryContact != null)
                    {
                        LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "SubmittingContact", typeof(ReportProcessContact), tempPrimaryContact));
                    }
                    else
                    {
                        LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "SubmittingContact", typeof(ReportProcessContact)));
                    }
                }

                // Each optional input becomes a default when its field is null or not filled in: 0
                // for minutes worked, null for every array. GetValue is never called on an empty
                // input. For example, an unset MinutesWorked yields 0.
                int minutesWorked = _minutesWorked != null && _minutesWorked.IsFilledIn() ? (int)_minutesWorked.GetValue(data) : 0;
                string[] comments = _comments != null && _comments.IsFilledIn() ? (string[])_comments.GetValue(data) : null;
                ReportProcessContact[] additionalContacts = _additionalContacts != null && _additionalContacts.IsFilledIn() ? (ReportProcessContact[])_additionalContacts.GetValue(data) : null;
                ReportProcessReference[] references = _procReferences != null && _procReferences.IsFilledIn() ? (ReportProcessReference[])_procReferences.GetValue(data) : null;
                string[] relevantArticleIDs = _relevantArticleIDs != null && _relevantArticleIDs.IsFilledIn() ? (string[])_relevantArticleIDs.GetValue(data) : null;
                string[] classicClassificationCategory = _classicClassificationCategory != null && _classicClassificationCategory.IsFilledIn() ? (string[])_classicClassificationCategory.GetValue(data) : null;                
                BusinessServiceSearchResult[] businessServices = _businessService != null && _businessService.IsFilledIn() ? (BusinessServiceSearchResult[])_businessService.GetValue(data) : null;
                AssignmentTarget[] assignmentTargetSpecific = _specificAssignments != null && _specificAssignments.IsFilledIn() ? (AssignmentTarget[])_specificAssignments.GetValue(data) : null;
                // Url and Timeout are resolved without IsFilledIn checks. The Timeout cast
                // requires the resolved value to be a boxed int.
                string tempUrl = (string)Url.GetValue(data);

                if (IsDebugEnabled)
                {
                    LogDebug(data, "Url = " + tempUrl);
                }

                int TempTimeout = (int)Timeout.GetValue(data);

                if (IsDebugEnabled)
                {
                    LogDebug(data, "Timeout = " + TempTimeout);
                }
                                
                // Stays null unless a token is configured, and the proxy is then requested with
                // that null.
                ProxySecurityToken proxySecurityToken = null;

                if (_securityToken.IsFilledIn())
                {
                    proxySecurityToken = (ProxySecurityToken)_securityToken.GetValue(data);
                }

                // The proxy is obtained with the token first. Url and Timeout must then be set on
                // it before the call, otherwise the request would not target the configured
                // address and timeout.
                IncidentManagement svcWS = (IncidentManagement)ProxyFactory.GetProxy(typeof(IncidentManagement), proxySecurityToken);
                svcWS.Url = tempUrl;
                svcWS.Timeout = TempTimeout;
                // Resolved inline, right before the call, and passed as the final argument.
                ReportProcessReference locationReference = (ReportProcessReference) _locationReference.GetValue(data);
                // A single call creates the incident and returns both the workflow tracking ID and
                // the process ID together.
                TrackingIDAndProcessID result = svcWS.CreateIncidentAdvancedAndReturnPID(tempincident, assignmentTargetSpecific, tempPrimaryContact, additionalContacts, minutesWorked, comments, references, relevantArticleIDs, tempAttachments,
                                                                           classicClassificationCategory, businessServices, locationReference);                

                // When the service returns null, neither output is written, so the variables
                // declared by GetAddedData stay unset for later steps.
                if (result != null)
                {
                    data[Result] = result.WorkflowTrackingID;
                }

                // The process ID is stored only when ReturnProcessID is true and a result exists,
                // mirroring the condition GetAddedData uses to declare the variable.
                if(_returnPID && result != null)
                {
                    data[ProcessIDResult] = result.ProcessID;
                }

                if (IsDebugEnabled)
                {
                    LogDebug(data, "done!");
                }
            }
            catch (Exception ex)
            {
                // Logging depends on the error level being enabled. The rethrow below happens
                // either way.
                if (IsErrorEnabled)
                {
                    LogError(data, "Exception at Run method with message :" + ex.Message);
                }

                // A bare throw rethrows the caught exception with its original stack trace instead
                // of starting a new one.
                throw;
            }
        }        
    }
}
