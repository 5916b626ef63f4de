/*
 * Submits a new problem ticket with its process contacts to a Service Desk problem-management web
 * service from a workflow step. It stores the returned tracking ID, and optionally the process ID,
 * in workflow variables. Its properties configure the ticket input, the contacts array, their
 * usage modes, the URL, the timeout, an optional security token and the two output variable names.
 * RunValidation and GetAddedData report input problems and declared outputs to the designer, while
 * WriteToStream and ReadFromStream persist the settings under matching keys. Run resolves the
 * inputs against the IData, gets a proxy through ProxyFactory, calls SubmitNewProblemAndReturnPID
 * and writes the reply's fields; exceptions are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using LogicBase.Core.Data;
using LogicBase.Core.Utilities;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using System.ComponentModel;
using LogicBase.Core.PropertySheets;
using LogicBase.Core;
using LogicBase.Framework;
using LogicBase.Core.Utilities.PropertySheets;
using System.Drawing.Design;
using LogicBase.Core.Ensemble.ReportingStorageGateway;
using LogicBase.Components.Default.Security;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Components.Default;
using Brareza.ServiceDesk.Data;

namespace SD.Components.ServiceCalls
{
	[Serializable]
	[ComponentCategory("ServiceDesk.ProcessConnectors")]
	[LogicBase.Core.Licensing.New.Attributes.ServiceContext("ServiceDesk")]
	[PropertyPageJoin("Directory Service", new string[] 
        {
            "Session"
        })]
	[PropertyPageJoin("Advanced", new string[] 
        {
            "Others"
        })]
	[PropertyPageJoin("Security", new string[] 
        {
            "Client Credentials",
            "Service Credentials",
            "Request",
            "Response",
            "Fault",
            "More Security"
        })]
	[PropertyPageJoin("Params Usage", new string[] 
        {
            "input params",
            "output params"
        })]
	[PropertyPageJoin("Configuration", new string[] 
        {
            "relative url",
            "headers",
            "inputs",
            "outputs"
        })]
	[PropertyPageOrderAttribute(new string[] 
        {
            "Configuration",
            "Advanced",
			"Settings"
        })]
	public class SubmitProblemManagementRequest : 
		AbstractSinglePathProcessComponent, 
		IStorable, 
		ISinglePathDataAdded
	{
		#region properties
		// Resolved on each run and unboxed to int before being handed to the proxy's Timeout; the
		// default is 10000.
		private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000);

		[VariableOrValueNotEmptyRule]
		[VariableType(typeof(int), false, false)]
		[Category("Others")]
		public VariableOrValueDataType Timeout
		{
			get { return _Timeout; }
			set 
			{ 
				_Timeout = value; 
				IsValid(true);
			}
		}

		// UseVariable makes an unfilled Problem a blocking validation reason and AcceptEmpty
		// reports it with BreakLevel.None. Ignored suppresses the check and makes Run send null
		// instead of the resolved ticket.
		private WebParamUsageType _usage_Input_Problem = WebParamUsageType.AcceptEmpty;

		[PropertyEditor(typeof(RadioButtonGroup))]
		[DisplayName("Problem")]
		[Category("input params")]
		public WebParamUsageType Usage_Input_Problem
		{
			get { return _usage_Input_Problem; }
			set 
			{ 
				_usage_Input_Problem = value; 
				IsValid(true);
			}
		}

		private VariableOrValueDataType _Problem = new VariableOrValueDataType(typeof(Brareza.ServiceDesk.Data.ProblemTicket));

		[VariableType(typeof(global::Brareza.ServiceDesk.Data.ProblemTicket), false, false)]
		[HideIfValueIs("Usage_Input_Problem", WebParamUsageType.Ignored)]
		[Category("inputs")]
		public VariableOrValueDataType Problem
		{
			get { return _Problem; }
			set 
			{ 
				_Problem = value; 
				IsValid(true);
			}
		}

		// Governs the ProcessContacts array, shown as "ProcessContacts" in the designer.
		// RunValidation does not consult it; only Run does, where Ignored replaces the contacts
		// with null.
		private WebParamUsageType _usage_Input_SubmittingContact = WebParamUsageType.AcceptEmpty;

		[PropertyEditor(typeof(RadioButtonGroup))]
		[DisplayName("ProcessContacts")]
		[Category("input params")]
		public WebParamUsageType Usage_Input_SubmittingContact
		{
			get { return _usage_Input_SubmittingContact; }
			set 
			{ 
				_usage_Input_SubmittingContact = value; 
				IsValid(true);
			}
		}

		// Builds an array of ReportProcessContact items; Run casts the resolved value to
		// ReportProcessContact[] and passes it as the service's second argument.
		private ArrayBuilderDataType _processContacts = new ArrayBuilderDataType(typeof(LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessContact));

		[VariableType(typeof(LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessContact), true, false)]
		[HideIfValueIs("Usage_Input_SubmittingContact", WebParamUsageType.Ignored)]
		[Category("inputs")]
		public ArrayBuilderDataType ProcessContacts
		{
			get { return _processContacts; }
			set 
			{ 
				_processContacts = value; 
				IsValid(true);
			}
		}


		private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));

		[VariableOrValueNotEmptyRule]
		[VariableType(typeof(string), false, false)]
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

		// When left unfilled, Run hands a null token to ProxyFactory.GetProxy.
		private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));

		[VariableType(typeof(ProxySecurityToken))]
		[Category("Security")]
		public VariableOrValueDataType SecurityToken
		{
			get { return _securityToken; }
			set 
			{ 
				_securityToken = value; 
				IsValid(true);
			}
		}

		// Variable that receives WorkflowTrackingID from the service reply.
		private string _Result = "SubmitNewProblemComponentResult";

		[VariableType(typeof(string), false, true)]
		[StringNotEmptyRule]
		[Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
		[Category("outputs")]
		public string Result
		{
			get { return _Result; }
			set 
			{ 
				_Result = value; 
				IsValid(true);
			}
		}

		// Controls whether GetAddedData declares ProcessIDResult and whether Run writes the
		// process ID. The BoolConditionalHide attribute on ProcessIDResult keys off this property,
		// and its setter does not call IsValid.
		private bool _returnPID = false;

		[Category("outputs")]
		public bool ReturnProcessID
		{
			get { return _returnPID; }
			set { _returnPID = value; }
		}

		// Used only when ReturnProcessID is true.
		private string _ProcessIDResult = "NewProblemProcessID";

		[VariableType(typeof(string), false, true)]
		[BoolConditionalHide("ReturnProcessID", BoolConditionalHideType.Hide)]
		[Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
		[Category("outputs")]
		public string ProcessIDResult
		{
			get { return _ProcessIDResult; }
			set 
			{ 
				_ProcessIDResult = value; 
				IsValid(true);
			}
		}
		#endregion properties

		#region overridden IValid interface
		// Validates only Problem; the contacts, URL and timeout get no checks in this method.
		protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList list = new InvalidReasonsList();
			
			if (!_Problem.IsFilledIn())
			{
				if (_usage_Input_Problem == WebParamUsageType.UseVariable)
					list.Add(new InvalidReason(this, "'Problem' must be filled in", new string[] { "Problem" }));
				else 
				if (_usage_Input_Problem == WebParamUsageType.AcceptEmpty)
					list.Add(new InvalidReason(this, "'Problem' is empty", BreakLevel.None, new string[] { "Problem" }));
			}


			return list.GetInvalidReasons();
		}
		#endregion component property validation

		#region overridden private IStorable members
		// ReadFromStream looks up the same key strings, though in a different order.
		public override void WriteToStream(ObjectWriteStream stream)
		{
			base.WriteToStream (stream);
			stream.AddValue("_Url", _Url);
			stream.AddValue("_Timeout", _Timeout);
			stream.AddValue("_Result", _Result);
			stream.AddValue("_usage_Input_Problem", _usage_Input_Problem);
			stream.AddValue("_Problem", _Problem);
			stream.AddValue("_usage_Input_SubmittingContact", _usage_Input_SubmittingContact);
			stream.AddValue("_processContacts", _processContacts);
			stream.AddValue("_returnPID", _returnPID);
			stream.AddValue("_ProcessIDResult", _ProcessIDResult);
			stream.AddValue("_securityToken" , _securityToken);
		}
	
		// Only _Url, _Timeout and _Result are read unconditionally. Every other field is restored
		// only if its key exists and otherwise keeps its initializer value: ReturnProcessID false,
		// ProcessIDResult "NewProblemProcessID", both usages AcceptEmpty.
		public override void ReadFromStream(ObjectReadStream stream)
		{
			base.ReadFromStream (stream);
			_Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
			_Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
			_Result = (string)stream.GetValue("_Result", typeof(string));
			if (stream.ContainsValue("_returnPID"))
			{
				_returnPID = stream.GetBoolean("_returnPID");
			}
			if (stream.ContainsValue("_ProcessIDResult"))
			{
				_ProcessIDResult = (string)stream.GetValue("_ProcessIDResult", typeof(string));
			}
			if (stream.ContainsValue("_usage_Input_Problem"))
			{
				_usage_Input_Problem = (WebParamUsageType)stream.GetValue("_usage_Input_Problem", typeof(WebParamUsageType));
			}
			if (stream.ContainsValue("_Problem"))
			{
				_Problem = (VariableOrValueDataType)stream.GetValue("_Problem", typeof(VariableOrValueDataType));
			}
			if (stream.ContainsValue("_usage_Input_SubmittingContact"))
			{
				_usage_Input_SubmittingContact = (WebParamUsageType)stream.GetValue("_usage_Input_SubmittingContact", typeof(WebParamUsageType));
			}
			if (stream.ContainsValue("_processContacts"))
			{
				_processContacts = (ArrayBuilderDataType)stream.GetValue("_processContacts", typeof(ArrayBuilderDataType));
			}
			if (stream.ContainsValue("_securityToken")) _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
		}
		#endregion overridden private IStorable members

		#region IComponent Members

		// Result is declared when non-empty, and ProcessIDResult only when ReturnProcessID is set
		// and its name is non-empty. For example, ReturnProcessID true with the default names
		// yields two definitions, SubmitNewProblemComponentResult and NewProblemProcessID.
		public DataDefinition[] GetAddedData()
		{
			List<DataDefinition> daList = new List<DataDefinition>();

			if (Result != null && Result != "")
			{
				daList.Add(new DataDefinition(Result, typeof(string), false));
			}
			if (ReturnProcessID && !string.IsNullOrEmpty(_ProcessIDResult))
			{
				daList.Add(new DataDefinition(ProcessIDResult, typeof(string), false));
			}
			return daList.ToArray();
		}

		public override void Run(IData data)
		{
			try
			{
				// Null source for inputs set to Ignored; the IsValueType checks guard the casts,
				// because casting null cannot yield a value type.
				object pseudo = null;
				global::Brareza.ServiceDesk.Data.ProblemTicket problem
					= (Brareza.ServiceDesk.Data.ProblemTicket)
						Problem.GetValue(data);
				if (_usage_Input_Problem == WebParamUsageType.Ignored)
				{
					if (typeof(global::Brareza.ServiceDesk.Data.ProblemTicket).IsValueType)
						throw new Exception("ValueType webparam cannot be ignored");
					problem = (global::Brareza.ServiceDesk.Data.ProblemTicket)pseudo;
				}
				else
				{
					if (IsDebugEnabled)
					{
						if (problem != null)
							LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", 
								"Problem",
								typeof(global::Brareza.ServiceDesk.Data.ProblemTicket),
								problem));
						else
							LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", 
								"Problem",
								typeof(global::Brareza.ServiceDesk.Data.ProblemTicket)));
					}
				}

				// Resolved before the usage check, so a bound variable is still evaluated when the
				// mode is Ignored.
				ReportProcessContact [] processcontacts
					= (ReportProcessContact[])
						ProcessContacts.GetValue(data);
				if (_usage_Input_SubmittingContact == WebParamUsageType.Ignored)
				{
					// The check tests the element type ReportProcessContact, while the cast below
					// targets the array type.
					if (typeof(LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessContact).IsValueType)
						throw new Exception("ValueType webparam cannot be ignored");
					processcontacts = (ReportProcessContact[])pseudo;
				}
				else
				{
					if (IsDebugEnabled)
					{
						if (processcontacts != null)
							LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", 
								"ProcessContacts",
								typeof(LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessContact),
								processcontacts));
						else
							LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", 
								"ProcessContacts",
								typeof(LogicBase.Core.Ensemble.ReportingStorageGateway.ReportProcessContact)));
					}
				}

				string url = (string)Url.GetValue(data);
				if (IsDebugEnabled)
				{
					LogDebug(data, "Url = " + url);
				}

				// Unboxing cast: a non-int value throws InvalidCastException, which the catch
				// below logs and rethrows.
				int timeout = (int)Timeout.GetValue(data);
				if (IsDebugEnabled)
				{
					LogDebug(data, "Timeout = " + timeout.ToString());
				}

				ProxySecurityToken st = null;
				if (_securityToken.IsFilledIn())
				{
					st = (ProxySecurityToken)_securityToken.GetValue(data);
				}

				ServiceDeskProblemManagement.ProblemManagement service
					= (ServiceDeskProblemManagement.ProblemManagement)
						LogicBase.Core.Utilities.ProxyFactory.GetProxy(
							typeof(ServiceDeskProblemManagement.ProblemManagement), st);

				service.Url = url;
				service.Timeout = timeout;
				// A single reply object carries both the tracking ID and the process ID.
				SD.Components.ServiceDeskProblemManagement.TrackingIDAndProcessID idPid =
				service.SubmitNewProblemAndReturnPID(problem, processcontacts);
				
				// A null reply is not treated as an error: neither output variable is written and
				// the run completes normally.
				if (idPid != null)
				{
					data[Result] =
					    idPid.WorkflowTrackingID;
				}

				// The process ID is written only when it was requested and a reply arrived,
				// whereas the tracking ID is written whatever ReturnProcessID says.
				if (ReturnProcessID && idPid != null)
				{
					data[ProcessIDResult] =
					    idPid.ProcessID;
				}

				if (IsDebugEnabled)
				{
					LogDebug(data, "done!");
				}
			}
			catch (Exception ex)
			{
				// Logs only ex.Message, then rethrows the original exception so the caller sees
				// its real type and stack trace.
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
