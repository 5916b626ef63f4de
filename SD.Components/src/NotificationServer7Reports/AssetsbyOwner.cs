/*
 * Workflow component that runs one fixed Notification Server report through the report management
 * web service, passing the configured owner id, and stores the rows as an AssetsbyOwnerResult
 * array in the workflow data. Run gets the client from GetWebService and may change its URL, proxy
 * and timeout. It then builds the parameter string with BuildReportParams, calls the report, turns
 * the returned XML into a table with FillDataSet and maps that table to objects with
 * ConvertResult. ConvertResult matches each column to a public property using the name
 * GetDotNetName derives. The IStorable methods save and load the settings under fixed keys that
 * must match each other, and GetAddedData declares the output variable.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.ComponentModel;
using System.Drawing.Design;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Framework;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Data;
using System.Net;
using System.Text.RegularExpressions;
using LogicBase.Core.Data.TypeEditors;
using Alvovio.Workflow.Core;
using Alvovio.Workflow.Core.ReportMgmtWS7;

namespace SD.Components.NotificationServer7Reports
{
	/// <summary>
	/// The PropertyPageJoin attributes group properties by the Category names used below, so
	/// renaming a category moves a property off its page.
	/// </summary>
	[ComponentCategory("Alvovio.Service Desk.Notification Server Reports")]
	[PropertyPageJoin("Configuration",new string[]{"relative url", "headers", "inputs", "outputs"})]
	[PropertyPageJoin("Advanced",new string[]{"Others"})]
	[PropertyPageJoin("Params Usage",new string[]{"input params", "output params"})]
	[PropertyPageOrder(new string[]{"Configuration", "Advanced", "Params Usage", "Notification Server", "Settings"})]
	[LogicBase.Core.Licensing.New.Attributes.ServiceContext("ServiceDesk")]
	[ComponentImage("AltirisComponent.png", typeof(BaseAltirisSinglePathWSComponent))]
 
 	public class AssetsbyOwner : BaseAltirisSinglePathWSComponent, IStorable, ISinglePathDataAdded
	{
		// Fields
		private System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9_]");
		
		// Report GUID
		private const string reportGuid = "aeb8baec-cea9-4838-85fb-1572542f69a9";

		// Properties
		// relative url
		[PropertyIndex(0)]
		[DefaultValue(false)]
		[Category("relative url")]
		public bool OverrideDefaultUrl
		{
			get { return overrideDefaultUrl; }
			set { overrideDefaultUrl = value; }
		}
		// When true, Run replaces the URL of the client returned by GetWebService with
		// reportWebserviceUrl; when false that URL is only logged.
		private bool overrideDefaultUrl;

		// HideIfValueIs keeps this field out of view while OverrideDefaultUrl is false.
		[Category("relative url"),HideIfValueIs("OverrideDefaultUrl",false)]
		public string ReportWebserviceUrl
		{
			get { return reportWebserviceUrl; }
			set { reportWebserviceUrl = value; }
		}
		// Applied only when overrideDefaultUrl is true; persisted under the key
		// reportWebserviceUrl.
		private string reportWebserviceUrl = "http://192.168.20.189/altiris/asdk.ns/ReportManagementService.asmx";
		
		// Error Handling
		[Category("Error Handling")]
		private bool throwExceptionWhenValuesMismatch;
		// Chooses what ConvertResult does when a property cannot take a column value. False, the
		// default, logs the error and leaves that property unset. True lets the exception escape
		// Run, so no output is written. It is persisted under the key
		// _throwExceptionWhenValuesMismatch.
		public bool ThrowExceptionOnBadValues
		{
			get { return throwExceptionWhenValuesMismatch; }
			set { throwExceptionWhenValuesMismatch = value; }
		}
		
		// Resolved against the workflow data on each run and sent as the only report parameter, in
		// the form ownerId=value.
		[Category("inputs"),VariableType(typeof(string))]
		public VariableOrValueDataType ownerId
		{
			get { return this._ownerId; }
			set { this._ownerId = value; }
		} 
		// Starts as a fixed literal string; a stored __ownerId value replaces it when the
		// component is loaded.
		private VariableOrValueDataType _ownerId = new VariableOrValueDataType(typeof(string), "d5a51cce-c95c-4543-bfb9-0233cd580713");

		// outputs
		[Category("outputs"),VariableType(typeof(AssetsbyOwnerResult), true, New=true),Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
		public string AssetsbyOwnerResultVariableName
		{
			get { return _AssetsbyOwnerResultVariableName; }
			set { _AssetsbyOwnerResultVariableName = value; IsValid(true); }
		}
		// Default output variable name; RunValidation and Run both reject an empty name.
		private string _AssetsbyOwnerResultVariableName = "AssetsbyOwnerResult";

		// Others
		[Category("Others"),VariableType(typeof(int), false),VariableOrValueNotEmptyRule()]
		public VariableOrValueDataType Timeout
		{
			get { return _Timeout; }
			set { _Timeout = value; IsValid(true); }
		}
		// Run unboxes this with an (int) cast, so it must resolve to a boxed int; a long or a
		// string throws InvalidCastException.
		private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000);

		[VariableType(typeof(bool), false),VariableOrValueNotEmptyRule(),Category("Others")]
		public VariableOrValueDataType DisableWebProxyDetection
		{
			get { return _DisableWebProxyDetection; }
			set { _DisableWebProxyDetection = value; IsValid(true); }
		}
		// Defaults to true, so unless changed every call bypasses proxy detection.
		private VariableOrValueDataType _DisableWebProxyDetection = new VariableOrValueDataType(typeof(bool), true);

		// Methods
		public AssetsbyOwner()
		{
		}

		// The output name is checked before any network call, so no report runs when its result
		// could not be stored. The URL, proxy and timeout are all applied before the report call.
		// Service and XML errors propagate to the caller, while property-setting errors follow
		// ThrowExceptionOnBadValues.
		public override void Run(IData data)
		{
			// check the output param variables
			if (string.IsNullOrEmpty(AssetsbyOwnerResultVariableName)) throw new ArgumentException("AssetsbyOwnerResultVariableName cannot be empty");
			
			// get the report management web service
			string nsName = this.NotificationServerName.GetValue(data) as string;
			if (IsDebugEnabled)
			{
				LogDebug(data, "nsName = " + nsName);
			}
			
			bool useHTTPS = (bool)UseHTTPS.GetValue(data);

			if (IsDebugEnabled)
			{
				LogDebug(data, "overrideDefaultUrl = " + overrideDefaultUrl);
			}
		
			if (IsDebugEnabled)
			{
				LogDebug(data, "Url = " + reportWebserviceUrl);
			}

			// The URL, proxy and timeout changes below apply only to this client instance.
			ReportManagementService service = (ReportManagementService)GetWebService(Constants.ReportMgmtWS7, data);

			if (overrideDefaultUrl)
			{
				service.Url = reportWebserviceUrl;
			}

			// The null check means a cleared DisableWebProxyDetection leaves whatever proxy
			// GetWebService set.
			if (this._DisableWebProxyDetection != null && (bool)this._DisableWebProxyDetection.GetValue(data))
			{
				// An empty WebProxy sends this call directly, leaving the process-wide default proxy
				// untouched.
				service.Proxy = new WebProxy();
			}

			// The value goes unchanged to service.Timeout; for example, the default 10000 is
			// passed as 10000.
			int t = (int)Timeout.GetValue(data);

			if (IsDebugEnabled)
			{
				LogDebug(data, "Timeout = " + t.ToString());
			}

			service.Timeout = t;


			if (IsDebugEnabled)
			{
				LogDebug(data, "Using Url = " + service.Url);
			}

			// Create the report parameter string
			System.Xml.XmlNode results = null;
			// While ownerId is set, the string is never empty (an owner value abc gives
			// ownerId=abc), so RunReportWithParameters is used. RunReport is reached only when
			// ownerId is null.
			string reportParams = BuildReportParams(data);
			// execute the report
			if (string.IsNullOrEmpty(reportParams))
			{
				results = service.RunReport(reportGuid);
			}
			else
			{
				results = service.RunReportWithParameters(reportGuid, reportParams);
			}
			// convert the result to a DataTable
			DataTable result = FillDataSet(results);
			// convert the DataTable to the specific AssetsbyOwnerResult result object
			AssetsbyOwnerResult[] reportResult = ConvertResult(result, data);
			// write the result to the data item
			data[AssetsbyOwnerResultVariableName] = reportResult;
		}
		/// <summary>
		/// Fill the datatable from the xmldocument retrieved by the web service
		/// </summary>
		private DataTable FillDataSet(XmlNode node)
		{
			// Only the first table of the parsed DataSet is used. If the XML yields no table, an
			// empty table is returned.
			DataSet ds = new DataSet();
			// OuterXml is turned into UTF-8 bytes and read back through a stream so that ReadXml
			// parses the node as a standalone document. A null node throws NullReferenceException
			// here.
			byte[] bytes = Encoding.UTF8.GetBytes(node.OuterXml);
			MemoryStream memoryStream = new MemoryStream(bytes);
			ds.ReadXml(memoryStream);
			if (ds.Tables.Count == 0) return new DataTable();
			return ds.Tables[0];
		}	
		// Builds one object per row in row order, even if no column matched any property. Columns
		// without a matching property are skipped. When the method returns normally, the array
		// length equals the row count.
		private AssetsbyOwnerResult[] ConvertResult(DataTable result, IData data)
		{
			List<AssetsbyOwnerResult> fetchedData = new List<AssetsbyOwnerResult>();
			Type resultType = typeof(AssetsbyOwnerResult);
			if (IsDebugEnabled)
			{
				LogDebug(data, string.Format("Properties for type {0}:","AssetsbyOwnerResult"));
				foreach (PropertyInfo info in resultType.GetProperties())
				{
					LogDebug(data, string.Format("Property is {0}",info.Name));
				}
			}
			
			// An empty table, which includes the no-table case from FillDataSet, gives an empty
			// array.
			foreach (DataRow row in result.Rows)
			{
				AssetsbyOwnerResult newData = new AssetsbyOwnerResult();
				foreach (DataColumn col in result.Columns)
				{
					// Column names are cleaned into legal identifiers, for example Resource Type
					// Guid becomes ResourceTypeGuid.
					string fieldName = GetDotNetName(col.ColumnName,col);
					if (IsDebugEnabled)
					{
						LogDebug(data, string.Format("Finding property {0} for column {1}.",fieldName,col.ColumnName));
					}
					
					// These flags match case-sensitively, so a column named name does not fill
					// Name. Only Name, Description, Guid and ResourceTypeGuid can be filled.
					PropertyInfo info = resultType.GetProperty(fieldName, BindingFlags.Public | BindingFlags.Instance);
					
					if (info != null)
					{
						object value = row[col];
						// string.Empty fits Name and Description. For Guid and ResourceTypeGuid,
						// setting a string throws ArgumentException, which then follows the
						// error-handling branch below.
						if (Convert.IsDBNull(value)) 
						{
							value = string.Empty;
							if (IsDebugEnabled) LogDebug(data, string.Format("Datacolumn {0} was DBNull-using string.Empty", col.ColumnName));
						}
						
						if (IsDebugEnabled)
						{
							LogDebug(data, string.Format("Setting property {0} from datacolumn {1} to value {2}",fieldName, col.ColumnName, value));
						}
						
						// With the flag off, a failed set leaves that property at its default
						// (null or Guid.Empty) and the remaining columns of the row are still
						// processed.
						if (!throwExceptionWhenValuesMismatch)
						{
							try
							{
								info.SetValue(newData, value, null);
							}
							catch(Exception e)
							{
								LogError(data, string.Format("Could not set value for column because of exception: {0}",e.Message));
							}
						}
						else
						{
							// With the flag on, the exception leaves ConvertResult and Run, so
							// data is never assigned for this run.
							info.SetValue(newData, value, null);
						}
					}
					else
					{
						if (IsDebugEnabled) LogDebug(data, string.Format("Unable to find PropertyInfo for field {0}", fieldName));
					}
				}
				
				fetchedData.Add(newData);
			}
			
			return fetchedData.ToArray();
		}
		// Removes every character outside ASCII letters, digits and underscore, then makes sure
		// the name starts with a letter.
		private string GetDotNetName(string name, DataColumn col)
		{
			string legalName = regex.Replace(name,"");
			// A name made only of symbols becomes Result_ plus the column's ordinal, for example
			// Result_2 for the third column.
			if (string.IsNullOrEmpty(legalName))
			{
				legalName = "Result_" + col.Ordinal.ToString();
			}

			// This catches leading digits or underscores: 123 becomes Field123 and _x becomes
			// Field_x, while Result_2 already starts with a letter.
			if (!Char.IsLetter(legalName[0]))
			{
				legalName = "Field" + legalName;
			}
			return legalName;
		}
		// Joins name=value pairs with commas and returns null rather than an empty string when no
		// pair was added.
		private string BuildReportParams(IData data)
		{
			List<string> parameters = new List<string>();
 			// string.Format prints a null resolved value as empty, so a blank owner still sends
 			// ownerId= and takes the parameterised call.
 			if (ownerId != null) parameters.Add(string.Format("{0}={1}","ownerId",ownerId.GetValue(data)));
			if (parameters.Count > 0)
			{
				return string.Join(",", parameters.ToArray());
			}
			else
			{
				return null;
			}
		}
		
		// Repeats Run's output-name check so the problem shows up before the workflow executes.
		protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList invalidReasons = new InvalidReasonsList();
			if (string.IsNullOrEmpty(AssetsbyOwnerResultVariableName)) invalidReasons.Add(new InvalidReason(this, "AssetsbyOwnerResultVariableName cannot be empty"));	
			return invalidReasons.GetInvalidReasons();
		}
		// Each key is read only if the stream contains it, so a stream without a key leaves that
		// field at its initializer value. The keys must match WriteToStream exactly, including
		// __ownerId and _throwExceptionWhenValuesMismatch, which differ from their field names.
		void IStorable.ReadFromStream(ObjectReadStream stream)
		{
			// Base settings are loaded first, matching the order in WriteToStream.
			base.ReadFromStream(stream);
			// load the data in this instance, fall back to defaults if required data does not exist.
			if (stream.ContainsValue("_Timeout")) this._Timeout = ((VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType)));
			if (stream.ContainsValue("overrideDefaultUrl")) overrideDefaultUrl = stream.GetValue<bool>("overrideDefaultUrl");
			if (stream.ContainsValue("reportWebserviceUrl")) reportWebserviceUrl = stream.GetValue<string>("reportWebserviceUrl");
			if (stream.ContainsValue("_AssetsbyOwnerResultVariableName")) _AssetsbyOwnerResultVariableName = stream.GetValue<string>("_AssetsbyOwnerResultVariableName");
			if (stream.ContainsValue("_throwExceptionWhenValuesMismatch"))
			{
				throwExceptionWhenValuesMismatch = stream.GetBoolean("_throwExceptionWhenValuesMismatch");
			}
			if (stream.ContainsValue("__ownerId"))
			{
				this._ownerId = ((VariableOrValueDataType)stream.GetValue("__ownerId", typeof(VariableOrValueDataType)));
			}
			if (stream.ContainsValue("_DisableWebProxyDetection"))
			{
				this._DisableWebProxyDetection = stream.GetValue<VariableOrValueDataType>("_DisableWebProxyDetection");
			}
		}
		// Every key is written on each save, so a later ReadFromStream of this stream finds all of
		// them.
		void IStorable.WriteToStream(ObjectWriteStream stream)
		{
			base.WriteToStream(stream);
			// write all data in this instance
			stream.AddValue("_Timeout", this._Timeout);
			stream.AddValue("reportWebserviceUrl", reportWebserviceUrl);
			stream.AddValue("overrideDefaultUrl", overrideDefaultUrl);
			stream.AddValue("_AssetsbyOwnerResultVariableName", _AssetsbyOwnerResultVariableName);
			stream.AddValue("_throwExceptionWhenValuesMismatch", throwExceptionWhenValuesMismatch);
			stream.AddValue("__ownerId", this._ownerId);
			stream.AddValue("_DisableWebProxyDetection", this._DisableWebProxyDetection);
		}

		#region ISinglePathDataAdded Members

		// Returns exactly one definition, built from the current output name, so renaming the
		// output changes what is declared. Its true flag matches the one in the VariableType
		// attribute on AssetsbyOwnerResultVariableName.
		public DataDefinition[] GetAddedData()
		{
			DataDefinition[] result = new DataDefinition[1];
			result[0] = new DataDefinition(AssetsbyOwnerResultVariableName, typeof(AssetsbyOwnerResult),true);
			return result;
		}

		#endregion
	}
}
