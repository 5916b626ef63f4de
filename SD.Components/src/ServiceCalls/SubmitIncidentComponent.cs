/*
 * Builds a workflow step that submits a service-desk incident through a web-service proxy and
 * writes the returned tracking ID, and optionally a process ID, into the running process data.
 * Each input is held in a VariableOrValueDataType or ArrayBuilderDataType wrapper, and Run
 * resolves it against the current IData. RunValidation checks three required inputs, and
 * WriteToStream and ReadFromStream save and restore every field under fixed string keys.
 * GetAddedData declares the output variables the step produces, and Run writes to those same
 * names, so Result, ProcessIDResult, CanReturnNull and _returnPID must stay consistent between the
 * two methods.
 */
using System;using System.ComponentModel;using System.Drawing.Design;using System.Text;using System.Collections.Generic;using System.Globalization;using LogicBase.Core;using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;using LogicBase.Core.Licensing;using LogicBase.Core.Licensing.New.Attributes;using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.PropertySheets;using LogicBase.Core.Data.TypeEditors;using LogicBase.Core.PropertySheets;using LogicBase.Framework;using LogicBase.Core.Ensemble;
using LogicBase.Components.Default.Security;using SD.Components.ServiceDeskIncidentManagement;using SD.DataTypesCore.Data.Common;using Brareza.ServiceDesk.Data;


namespace SD.Components.ServiceCalls {
	/// <summary>Submit incident component</summary>
	[Serializable]
	[ServiceContext("ServiceDesk")]
	[PropertyPageJoin("Configuration",new string[] {"relative url","headers","inputs","outputs"})]
	[PropertyPageJoin("Advanced",new string[] {"Others"})]
	[PropertyPageOrder(new string[] {"Configuration","Advanced","Settings"})]
	[ComponentCategory("ServiceDesk.ProcessConnectors")]
	[PropertyPageJoin("Security",new string[] {"Client Credentials","Service Credentials","Request","Response","Fault","More Security"})]
	[PropertyPageJoin("Params Usage",new string[] {"input params","output params"})]
	[PropertyPageJoin("Directory Service",new string[] {"Session"})]
	public class SubmitIncidentComponent:AbstractSinglePathProcessComponent,ISinglePathDataAdded {

		#region Properties

		/// <summary>timeout</summary>
		[Category("Others")]
		[VariableTypeAttribute(typeof(System.Int32),false,false)]
		[VariableOrValueNotEmptyRuleAttribute()]
		public VariableOrValueDataType Timeout
		{ 
			get{ return (VariableOrValueDataType)_Timeout; }
			set{_Timeout = value; IsValid(true);}
		}
		// Defaults to the int value 10000, and its NotEmpty rule makes it required. Run unboxes
		// the resolved value with an (int) cast and assigns it to the proxy's Timeout, so the
		// bound variable must hold an Int32 or that cast throws.
		private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int),10000);

		/// <summary>incident</summary>
		[Category("inputs")]
		[VariableTypeAttribute(typeof(Brareza.ServiceDesk.Data.ServiceDeskIncident),false,false)]
		public VariableOrValueDataType Incident
		{ 
			get{ return (VariableOrValueDataType)_Incident; }
			set{_Incident = value; IsValid(true);}
		}
		// Starts with no value. RunValidation reports it when it is not filled in, and Run casts
		// the resolved value to ServiceDeskIncident before passing it to the service.
		private VariableOrValueDataType _Incident = new VariableOrValueDataType(typeof(Brareza.ServiceDesk.Data.ServiceDeskIncident));

		/// <summary>attachments</summary>
		[Category("inputs")]
		[VariableTypeAttribute(typeof(LogicBase.Core.Data.DataTypes.FileDataType),true,false)]
		public ArrayBuilderDataType Attachments
		{ 
			get{ return (ArrayBuilderDataType)_Attachments; }
			set{_Attachments = value; IsValid(true);}
		}
		// Run resolves this builder and casts the result to FileDataType[]. That array, which may
		// be null, goes to the service unchanged.
		private ArrayBuilderDataType _Attachments = new ArrayBuilderDataType(typeof(LogicBase.Core.Data.DataTypes.FileDataType));

		/// <summary>submittingContact</summary>
		[Category("inputs")]
		[VariableTypeAttribute(typeof(LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessContact),false,false)]
		public VariableOrValueDataType SubmittingContact
		{ 
			get{ return (VariableOrValueDataType)_SubmittingContact; }
			set{_SubmittingContact = value; IsValid(true);}
		}
		// Required by RunValidation. Run casts its value to ReportProcessContact and passes it as
		// the submitting-contact argument.
		private VariableOrValueDataType _SubmittingContact = new VariableOrValueDataType(typeof(LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessContact));

		/// <summary>specificAssignment</summary>
		[Category("inputs")]
		[VariableTypeAttribute(typeof(SD.DataTypesCore.Data.Common.AssignmentTarget),true,false)]
		public ArrayBuilderDataType SpecificAssignment
		{ 
			get{ return (ArrayBuilderDataType)_SpecificAssignment; }
			set{_SpecificAssignment = value; IsValid(true);}
		}
		// Optional. Run casts the built value to AssignmentTarget[] and forwards it, null
		// included, as the specific-assignment argument.
		private ArrayBuilderDataType _SpecificAssignment = new ArrayBuilderDataType(typeof(SD.DataTypesCore.Data.Common.AssignmentTarget));

		/// <summary>processReferences</summary>
		[Category("inputs")]
		[VariableTypeAttribute(typeof(LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessReference),true,false)]
		public ArrayBuilderDataType ProcessReferences
		{ 
			get{ return (ArrayBuilderDataType)_ProcessReferences; }
			set{_ProcessReferences = value; IsValid(true);}
		}
		// Optional. Its array elements share the ReportProcessReference type with
		// LocationAffected, which holds only a single reference.
		private ArrayBuilderDataType _ProcessReferences = new ArrayBuilderDataType(typeof(LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessReference));

		/// <summary>locationAffected</summary>
		[Category("inputs")]
		[VariableTypeAttribute(typeof(LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessReference),false,false)]
		public VariableOrValueDataType LocationAffected
		{ 
			get{ return (VariableOrValueDataType)_LocationAffected; }
			set{_LocationAffected = value; IsValid(true);}
		}
		// Optional single reference. Run forwards it as the location-affected argument, and it may
		// be null there.
		private VariableOrValueDataType _LocationAffected = new VariableOrValueDataType(typeof(LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessReference));

		/// <summary>startFromAdvanced</summary>
		[Category("inputs")]
		[VariableTypeAttribute(typeof(System.Boolean),false,false)]
		public VariableOrValueDataType StartFromAdvanced
		{ 
			get{ return (VariableOrValueDataType)_StartFromAdvanced; }
			set{_StartFromAdvanced = value; IsValid(true);}
		}
		// Created with no value. Run only reads it when IsFilledIn is true, so an unset property
		// sends false to the service.
		private VariableOrValueDataType _StartFromAdvanced = new VariableOrValueDataType(typeof(bool));

		/// <summary>affectedUser</summary>
		[Category("inputs")]
		[VariableTypeAttribute(typeof(LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessContact),false,false)]
		public VariableOrValueDataType AffectedUser
		{ 
			get{ return (VariableOrValueDataType)_AffectedUser; }
			set{_AffectedUser = value; IsValid(true);}
		}
		// Required by RunValidation. It is the last argument of the service call.
		private VariableOrValueDataType _AffectedUser = new VariableOrValueDataType(typeof(LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessContact));

		/// <summary>relative url</summary>
		[Category("relative url")]
		[VariableTypeAttribute(typeof(System.String),false,false)]
		[VariableOrValueNotEmptyRuleAttribute()]
		public VariableOrValueDataType Url
		{ 
			get{ return (VariableOrValueDataType)_Url; }
			set{_Url = value; IsValid(true);}
		}
		// Required by its NotEmpty rule. Run assigns the resolved string to the proxy's Url before
		// the call, so the target endpoint comes from this value.
		private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));

		
		/// <summary>SecurityToken</summary>
		[Category("Security")]
		[VariableTypeAttribute(typeof(LogicBase.Components.Default.Security.ProxySecurityToken))]
		public VariableOrValueDataType SecurityToken
		{ 
			get{ return (VariableOrValueDataType)_securityToken; }
			set{_securityToken = value; IsValid(true);}
		}
		// Optional. When it is not filled in, Run passes a null token to ProxyFactory.GetProxy.
		private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(LogicBase.Components.Default.Security.ProxySecurityToken));



		/// <summary>canReturnNull</summary>
		[Category("outputs")]
		[PropertyIndex(0)]
		public Boolean CanReturnNull
		{ 
			get{ return _canReturnNull; }
			set{_canReturnNull = value; IsValid(true); }
		}
		// Used in two places that must agree. GetAddedData uses it to declare Result as nullable,
		// and Run uses it to decide whether a null service reply stores nulls or throws.
		private bool _canReturnNull = false;

		/// <summary>Result</summary>
		[Category("outputs")]
		[Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[VariableTypeAttribute(typeof(System.String),false,true)]
		[StringNotEmptyRule()]
		public String Result
		{ 
			get{ return (String)_Result; }
			set{_Result = value; IsValid(true);}
		}
		// The name of the process variable that receives the tracking ID. GetAddedData declares it
		// only when the name is non-empty.
		private string _Result = "SubmitIncidentComponentResult";

		/// <summary>returnPID</summary>
		[Category("outputs")]
		public Boolean ReturnProcessID
		{ 
			get{ return _returnPID; }
			set{_returnPID = value; }
		}
		// Gates two things: GetAddedData declares ProcessIDResult only when this is set, and Run
		// writes to it only when this is set. ProcessIDResult's BoolConditionalHide attribute is
		// tied to the ReturnProcessID property that wraps this field.
		private bool _returnPID = false;

		/// <summary>processIDResult</summary>
		[Category("outputs")]
		[Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[VariableTypeAttribute(typeof(System.String),false,true)]
		[BoolConditionalHide("ReturnProcessID",BoolConditionalHideType.False)]
		public String ProcessIDResult
		{ 
			get{ return (String)_ProcessIDResult; }
			set{_ProcessIDResult = value; IsValid(true);}
		}
		// The name of the variable that receives the process ID from the service result. It only
		// takes effect together with _returnPID.
		private string _ProcessIDResult = "NewIncidentProcessID";

		#endregion

		#region Constructor

		/// <summary>Create new instance of the class</summary>
		public SubmitIncidentComponent() { 
				// Only a designer-mode instance gets a preset default for Url. At run time the
				// value comes from the saved stream.
				if(DesignMode.IsInDesignMode) {Url.DefaultValue="http://10.113.0.111/SD.IncidentManagementProcess/IncidentManagement.asmx";}
			}

		#endregion

		#region Overrides 

		/// <summary>Validation run</summary>
		protected override InvalidReason[] RunValidation() { 
			// Collects one reason for each required input that is left empty. For example, an
			// unset Incident together with an unset AffectedUser yields two reasons, each naming
			// its property.
			InvalidReasonsList invalidReasonsList = new InvalidReasonsList();
			if(!_Incident.IsFilledIn()) invalidReasonsList.Add(new InvalidReason(this,"'Incident' must be filled in",new string[] {"Incident"}));
			if(!_SubmittingContact.IsFilledIn()) invalidReasonsList.Add(new InvalidReason(this,"'SubmittingContact' must be filled in",new string[] {"SubmittingContact"}));
			if(!_AffectedUser.IsFilledIn()) invalidReasonsList.Add(new InvalidReason(this,"'AffectedUser' must be filled in",new string[] {"AffectedUser"}));
			// Url and Timeout are not checked here. Attachments, SpecificAssignment,
			// ProcessReferences, LocationAffected and StartFromAdvanced may be empty.
			return invalidReasonsList.GetInvalidReasons();
		}

		/// <summary>writes properties to the stream</summary>
		public override void WriteToStream(ObjectWriteStream stream) { 
			// The base class writes its own state first. ReadFromStream reads in the same
			// base-first order.
			base.WriteToStream(stream);
			// Each key string must match the key read in ReadFromStream. Renaming a key here stops
			// saved components from restoring that field.
			stream.AddValue("_Url", _Url);
			stream.AddValue("_Timeout", _Timeout);
			stream.AddValue("_canReturnNull",_canReturnNull);
			stream.AddValue("_Result",_Result);
			stream.AddValue("_Incident", _Incident);
			stream.AddValue("_Attachments", _Attachments);
			stream.AddValue("_SubmittingContact", _SubmittingContact);
			stream.AddValue("_SpecificAssignment", _SpecificAssignment);
			stream.AddValue("_ProcessReferences", _ProcessReferences);
			stream.AddValue("_LocationAffected", _LocationAffected);
			stream.AddValue("_StartFromAdvanced", _StartFromAdvanced);
			stream.AddValue("_AffectedUser", _AffectedUser);
			stream.AddValue("_returnPID",_returnPID);
			stream.AddValue("_ProcessIDResult",_ProcessIDResult);
		
			// The security token is written last. On reading it is guarded by ContainsValue, so
			// streams without this key keep the field's default empty wrapper.
			stream.AddValue("_securityToken", _securityToken);
		}

		/// <summary>reads properties from the stream</summary>
		public override void ReadFromStream(ObjectReadStream stream) { 
			base.ReadFromStream(stream);
			// _Url, _Timeout and _Result are read without a ContainsValue check, while every field
			// after _canReturnNull is checked first.
			_Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
			_Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
			if(stream.ContainsValue("_canReturnNull")) _canReturnNull = stream.GetBoolean("_canReturnNull");
			_Result = (string)stream.GetValue("_Result", typeof(string));
			// When a key is absent, the field keeps the default set by its initializer, such as an
			// empty wrapper or false, instead of being set to null.
			if(stream.ContainsValue("_Incident")) {_Incident = (VariableOrValueDataType)stream.GetValue("_Incident", typeof(VariableOrValueDataType));}
			if(stream.ContainsValue("_Attachments")) {_Attachments = (ArrayBuilderDataType)stream.GetValue("_Attachments", typeof(ArrayBuilderDataType));}
			if(stream.ContainsValue("_SubmittingContact")) {_SubmittingContact = (VariableOrValueDataType)stream.GetValue("_SubmittingContact", typeof(VariableOrValueDataType));}
			if(stream.ContainsValue("_SpecificAssignment")) {_SpecificAssignment = (ArrayBuilderDataType)stream.GetValue("_SpecificAssignment", typeof(ArrayBuilderDataType));}
			if(stream.ContainsValue("_ProcessReferences")) {_ProcessReferences = (ArrayBuilderDataType)stream.GetValue("_ProcessReferences", typeof(ArrayBuilderDataType));}
			if(stream.ContainsValue("_LocationAffected")) {_LocationAffected = (VariableOrValueDataType)stream.GetValue("_LocationAffected", typeof(VariableOrValueDataType));}
			if(stream.ContainsValue("_StartFromAdvanced")) {_StartFromAdvanced = (VariableOrValueDataType)stream.GetValue("_StartFromAdvanced", typeof(VariableOrValueDataType));}
			if(stream.ContainsValue("_AffectedUser")) {_AffectedUser = (VariableOrValueDataType)stream.GetValue("_AffectedUser", typeof(VariableOrValueDataType));}
			if(stream.ContainsValue("_returnPID")) {_returnPID = stream.GetBoolean("_returnPID");}
			// When ProcessIDResult is absent, its default name is kept even if _returnPID was read
			// as true.
			if(stream.ContainsValue("_ProcessIDResult")) {_ProcessIDResult = (string)stream.GetValue("_ProcessIDResult", typeof(string));}
			
			if(stream.ContainsValue("_securityToken")) _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
		}

		#endregion
		#region ISinglePathDataAdded Members

		/// <summary>Get added data</summary>
		/// <returns>added data</returns>
		public DataDefinition[] GetAddedData()
		{
			// Returns an empty array when both output names are empty or disabled, so the step
			// then declares no variables.
			List<DataDefinition> addedData = new List< DataDefinition>();
			// The nullability flag on the declared Result output follows CanReturnNull. It has to
			// match Run, which stores null in Result when the service returns null.
			if(Result!=null && Result!="") addedData.Add(new DataDefinition(Result,typeof(string),false,this.CanReturnNull));
			// The process ID output is declared non-nullable with the three-argument
			// DataDefinition constructor, even though Run can write null to it when CanReturnNull
			// is set and the reply is null.
			if(this._returnPID && !string.IsNullOrEmpty(_ProcessIDResult)) addedData.Add(new DataDefinition(this._ProcessIDResult,typeof(string), false));
			return addedData.ToArray();
		}

		#endregion

		#region IScropedProcessComponent Members

		// Resolves every input against data in a fixed order, builds the proxy, sets Url and
		// Timeout, calls SubmitIncidentAndReturnPID, and then stores the outputs. Any failure is
		// logged and rethrown.
		public override void Run(IData data)
		{
			#region Proxy Call
			// The single try block covers both resolving the inputs and the remote call, so an
			// error in either reaches the same catch.
			try
			{
				// parameters setup code
				//For Input Parameter incident
				LogDebug(data,string.Format( "Incident = {0}",Incident));
				// If the bound variable holds a value of another type, this cast throws
				// InvalidCastException and the run ends through the catch below.
				Brareza.ServiceDesk.Data.ServiceDeskIncident incidentValue 
								  = (Brareza.ServiceDesk.Data.ServiceDeskIncident) Incident.GetValue(data);
				// The formatted parameter dumps are built only when debug logging is on, which
				// avoids formatting work on normal runs.
				if(base.IsDebugEnabled)
				{
					if(incidentValue!=null)
						LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}",
							"Incident",typeof(Brareza.ServiceDesk.Data.ServiceDeskIncident),incidentValue));
					else
						LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL",
							"Incident",typeof(Brareza.ServiceDesk.Data.ServiceDeskIncident)));
				}
				//For Input Parameter attachments
				LogDebug(data,string.Format( "Attachments = {0}",Attachments));
				LogicBase.Core.Data.DataTypes.FileDataType[] attachmentsValue 
								  = (LogicBase.Core.Data.DataTypes.FileDataType[]) Attachments.GetValue(data);
				if(base.IsDebugEnabled)
				{
					if(attachmentsValue!=null)
						LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}",
							"Attachments",typeof(LogicBase.Core.Data.DataTypes.FileDataType[]),attachmentsValue));
					else
						LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL",
							"Attachments",typeof(LogicBase.Core.Data.DataTypes.FileDataType[])));
				}
				//For Input Parameter submittingContact
				LogDebug(data,string.Format( "SubmittingContact = {0}",SubmittingContact));
				LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessContact submittingContactValue 
								  = (LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessContact) SubmittingContact.GetValue(data);
				if(base.IsDebugEnabled)
				{
					if(submittingContactValue!=null)
						LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}",
							"SubmittingContact",typeof(LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessContact),submittingContactValue));
					else
						LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL",
							"SubmittingContact",typeof(LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessContact)));
				}
				//For Input Parameter specificAssignment
				LogDebug(data,string.Format( "SpecificAssignment = {0}",SpecificAssignment));
				SD.DataTypesCore.Data.Common.AssignmentTarget[] specificAssignmentValue 
								  = (SD.DataTypesCore.Data.Common.AssignmentTarget[]) SpecificAssignment.GetValue(data);
				if(base.IsDebugEnabled)
				{
					if(specificAssignmentValue!=null)
						LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}",
							"SpecificAssignment",typeof(SD.DataTypesCore.Data.Common.AssignmentTarget[]),specificAssignmentValue));
					else
						LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL",
							"SpecificAssignment",typeof(SD.DataTypesCore.Data.Common.AssignmentTarget[])));
				}
				//For Input Parameter processReferences
				LogDebug(data,string.Format( "ProcessReferences = {0}",ProcessReferences));
				LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessReference[] processReferencesValue 
								  = (LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessReference[]) ProcessReferences.GetValue(data);
				if(base.IsDebugEnabled)
				{
					if(processReferencesValue!=null)
						LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}",
							"ProcessReferences",typeof(LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessReference[]),processReferencesValue));
					else
						LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL",
							"ProcessReferences",typeof(LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessReference[])));
				}
				//For Input Parameter locationAffected
				LogDebug(data,string.Format( "LocationAffected = {0}",LocationAffected));
				LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessReference locationAffectedValue 
								  = (LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessReference) LocationAffected.GetValue(data);
				if(base.IsDebugEnabled)
				{
					if(locationAffectedValue!=null)
						LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}",
							"LocationAffected",typeof(LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessReference),locationAffectedValue));
					else
						LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL",
							"LocationAffected",typeof(LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessReference)));
				}
				//For Input Parameter affectedUser
				LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessContact affectedUserValue 
								  = (LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessContact) AffectedUser.GetValue(data);
				if(base.IsDebugEnabled)
				{
					if(affectedUserValue!=null)
						LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}",
							"AffectedUser",typeof(LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessContact),affectedUserValue));
					else
						LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL",
							"AffectedUser",typeof(LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessContact)));
				}
				
				// The string is read on every run, so a Url bound to a variable can point each run
				// at a different endpoint.
				string url = (string) Url.GetValue(data);
				if(base.IsDebugEnabled) LogDebug(data, "Url = "+url);
				// An unboxing cast needs an exact Int32, so a long or string value in the variable
				// throws here.
				int timeout = (int)Timeout.GetValue(data);
				if(base.IsDebugEnabled) LogDebug(data, "Timeout = "+timeout);

				#region Secure Proxy Support
				ProxySecurityToken token = null; 
				// The token is resolved only when the property is filled in. Otherwise it stays
				// null for the factory call.
				if(_securityToken.IsFilledIn()) token = (ProxySecurityToken)_securityToken.GetValue(data);
				LogDebug(data,"Getting the WebService Proxy"); 
				// The factory result is cast to IncidentManagement, which is the only type this
				// method calls into.
				SD.Components.ServiceDeskIncidentManagement.IncidentManagement manager = 
					(SD.Components.ServiceDeskIncidentManagement.IncidentManagement)ProxyFactory.GetProxy(typeof(SD.Components.ServiceDeskIncidentManagement.IncidentManagement),token);
				#endregion

				LogDebug(data, string.Format( "Proxy is: {0}", manager));
				// web service call
				manager.Url = url;
				// Url and Timeout are set on the proxy after GetProxy returns and before the call,
				// so they apply to this request.
				manager.Timeout = timeout;
				 

				LogDebug(data, "Calling the Web Service Method Now");
				// For StartFromAdvanced, && short-circuits, so GetValue is never called on an
				// unset property. Unset or false both send false.
				SD.Components.ServiceDeskIncidentManagement.TrackingIDAndProcessID aResult
					= manager.SubmitIncidentAndReturnPID(incidentValue, attachmentsValue, submittingContactValue, specificAssignmentValue, processReferencesValue, locationAffectedValue, StartFromAdvanced.IsFilledIn() && (bool)StartFromAdvanced.GetValue(data), affectedUserValue);				 
				LogDebug(data, "Got a result");
				// With CanReturnNull true, a null reply stores null in Result and, when requested,
				// in the process number; otherwise it fails the run.
				if(aResult!=null)
				{
					LogDebug(data, "Get Tracking ID");
					// The tracking ID is written under the variable name held in Result, which
					// GetAddedData declared when that name was non-empty.
					data[Result]=aResult.WorkflowTrackingID;
					if(this._returnPID)
					{
						LogDebug(data, "Got PID");
						// Written only when _returnPID is set. This matches GetAddedData, which
						// declares ProcessIDResult under the same condition.
						data[ProcessIDResult] = aResult.ProcessID; 
					}
				}
				else if(CanReturnNull)
				{
					// Both outputs are set to null rather than left absent, so later steps find
					// the declared variables.
					data[Result] = null;
					if(this._returnPID) data[ProcessIDResult] = null;
				}
				else
				{
					// When error logging is on, this exception is logged here and then again by
					// the catch below before it leaves Run.
					Exception aex = new Exception("Null return is not allowed");
					if(IsErrorEnabled) LogError(data, aex);
					throw aex;
				}
				// debugging
				if(base.IsDebugEnabled) { LogDebug(data,"done!");}
			}
			catch(Exception ex) { 
				// Logs only the message, and only when error logging is enabled, before
				// rethrowing.
				if (base.IsErrorEnabled){ 
					LogError(data,"Exception at Run method with message :"+ex.Message);
				}
				// A bare throw rethrows the same exception object with its original stack trace,
				// so the caller sees the proxy or cast failure as it was raised.
				throw; 
			}
			#endregion
		}

		#endregion
	}
}
