/*
 * Workflow component that runs one fixed Notification Server report, with no parameters, through
 * the report management web service and stores its rows as a GetAllSoftwareManufacturersResult
 * array in the workflow data. Run gets the client from GetWebService and adjusts its URL, proxy
 * and timeout. It then calls RunReport, passes the XML through FillDataSet and maps the first
 * table with ConvertResult, which relies on GetDotNetName to turn column names into property
 * names. ThrowExceptionOnBadValues decides whether conversion failures are logged or rethrown. The
 * IStorable methods persist the settings under keys that must match each other, and GetAddedData
 * declares the output variable.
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
	/// The PropertyPageJoin attributes group properties by the Category names used below, so a
	/// property whose category is renamed leaves its page.
	/// </summary>
	[ComponentCategory("Alvovio 7.Platform.Reporting.Reports")]
	[PropertyPageJoin("Configuration",new string[]{"relative url", "headers", "inputs", "outputs"})]
	[PropertyPageJoin("Advanced",new string[]{"Others"})]
	[PropertyPageJoin("Params Usage",new string[]{"input params", "output params"})]
	[PropertyPageOrder(new string[]{"Configuration", "Advanced", "Params Usage", "Notification Server", "Settings"})]
	[ComponentImage("AltirisComponent.png", typeof(BaseAltirisSinglePathWSComponent))]
 
 	public class GetAllSoftwareManufacturers : BaseAltirisSinglePathWSComponent, IStorable, ISinglePathDataAdded
	{
		// Fields
		private System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9_]");
		
		// Report GUID
		private const string reportGuid = "0532be5c-35d6-4fce-93cb-db94b9365dd7";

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
		// When true, Run points the client at reportWebserviceUrl instead of the URL GetWebService
		// chose.
		private bool overrideDefaultUrl;

		// HideIfValueIs hides this field while OverrideDefaultUrl is false.
		[Category("relative url"),HideIfValueIs("OverrideDefaultUrl",false)]
		public string ReportWebserviceUrl
		{
			get { return reportWebserviceUrl; }
			set { reportWebserviceUrl = value; }
		}
		// Read only when overrideDefaultUrl is true; saved under the key reportWebserviceUrl.
		private string reportWebserviceUrl = "http://nsserver.example/altiris/asdk.ns/ReportManagementService.asmx";
		
		// Error Handling
		[Category("Error Handling")]
		private bool throwExceptionWhenValuesMismatch;
		// False, the default, logs per-property conversion failures and keeps going. True rethrows
		// them from ConvertResult and again from Run's catch block. It is persisted under
		// _throwExceptionWhenValuesMismatch.
		public bool ThrowExceptionOnBadValues
		{
			get { return throwExceptionWhenValuesMismatch; }
			set { throwExceptionWhenValuesMismatch = value; }
		}
		

		// outputs
		[Category("outputs"),VariableType(typeof(GetAllSoftwareManufacturersResult), true, New=true),Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
		public string GetAllSoftwareManufacturersResultVariableName
		{
			get { return _GetAllSoftwareManufacturersResultVariableName; }
			set { _GetAllSoftwareManufacturersResultVariableName = value; IsValid(true); }
		}
		// Default output variable name; an empty value is rejected by RunValidation and by Run.
		private string _GetAllSoftwareManufacturersResultVariableName = "GetAllSoftwareManufacturersResult";

		// Others
		[Category("Others"),VariableType(typeof(int), false),VariableOrValueNotEmptyRule()]
		public VariableOrValueDataType Timeout
		{
			get { return _Timeout; }
			set { _Timeout = value; IsValid(true); }
		}
		// Unboxed with an (int) cast in Run, so it must resolve to a boxed int or Run throws
		// InvalidCastException.
		private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000);

		[VariableType(typeof(bool), false),VariableOrValueNotEmptyRule(),Category("Others")]
		public VariableOrValueDataType DisableWebProxyDetection
		{
			get { return _DisableWebProxyDetection; }
			set { _DisableWebProxyDetection = value; IsValid(true); }
		}
		// Defaults to true, so calls skip proxy detection unless this is changed.
		private VariableOrValueDataType _DisableWebProxyDetection = new VariableOrValueDataType(typeof(bool), true);

		// Methods
		public GetAllSoftwareManufacturers()
		{
		}

		// Runs the manufacturers report. Unless ThrowExceptionOnBadValues is set, any exception from
		// ConvertResult or the variable assignment is caught and discarded, leaving the output
		// variable unset. Service and parse errors still propagate.
		public override void Run(IData data)
		{
			// check the output param variables
			if (string.IsNullOrEmpty(GetAllSoftwareManufacturersResultVariableName)) throw new ArgumentException("GetAllSoftwareManufacturersResultVariableName cannot be empty");
			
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

			// URL, proxy and timeout changes below affect only this client instance.
			ReportManagementService service = (ReportManagementService)GetWebService(Constants.ReportMgmtWS7, data);

			if (overrideDefaultUrl)
			{
				service.Url = reportWebserviceUrl;
			}

			// If the property was cleared to null, the client keeps the proxy that GetWebService
			// gave it.
			if (this._DisableWebProxyDetection != null && (bool)this._DisableWebProxyDetection.GetValue(data))
			{
				// An empty WebProxy sends this call directly, leaving the process-wide default proxy
				// untouched.
				service.Proxy = new WebProxy();
			}

			// Passed to service.Timeout as is; the default sends 10000.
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
			// BuildReportParams adds no pairs and so always returns null here, which means
			// RunReport is the call made.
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
			// convert the DataTable to the specific GetAllSoftwareManufacturersResult result object
			try
			{
				GetAllSoftwareManufacturersResult[] reportResult = ConvertResult(result, data);
				// write the result to the data item
				data[GetAllSoftwareManufacturersResultVariableName] = reportResult;
			}
			catch
			{
				// A bare throw keeps the original stack trace. With the flag off, the exception is
				// dropped and the output variable is left unset.
				if (throwExceptionWhenValuesMismatch) throw;
			}
		}
		/// <summary>
		/// Fill the datatable from the xmldocument retrieved by the web service
		/// </summary>
		private DataTable FillDataSet(XmlNode node)
		{
			// Only the first table is returned. XML yielding no table gives an empty table.
			DataSet ds = new DataSet();
			// OuterXml is turned into UTF-8 bytes and read back through a stream so ReadXml parses
			// the node as a standalone document. A null node throws NullReferenceException before
			// parsing.
			byte[] bytes = Encoding.UTF8.GetBytes(node.OuterXml);
			MemoryStream memoryStream = new MemoryStream(bytes);
			ds.ReadXml(memoryStream);
			if (ds.Tables.Count == 0) return new DataTable();
			return ds.Tables[0];
		}	
		// Creates one object per row in row order and skips columns that match no property. A
		// normal return has exactly as many objects as rows.
		private GetAllSoftwareManufacturersResult[] ConvertResult(DataTable result, IData data)
		{
			List<GetAllSoftwareManufacturersResult> fetchedData = new List<GetAllSoftwareManufacturersResult>();
			Type resultType = typeof(GetAllSoftwareManufacturersResult);
			if (IsDebugEnabled)
			{
				LogDebug(data, string.Format("Properties for type {0}:","GetAllSoftwareManufacturersResult"));
				foreach (PropertyInfo info in resultType.GetProperties())
				{
					LogDebug(data, string.Format("Property is {0}",info.Name));
				}
			}
			
			// No rows, including the no-table case from FillDataSet, gives an empty array.
			foreach (DataRow row in result.Rows)
			{
				GetAllSoftwareManufacturersResult newData = new GetAllSoftwareManufacturersResult();
				foreach (DataColumn col in result.Columns)
				{
					// Cleans the column name, so Company Name or Company-Name both become
					// CompanyName.
					string fieldName = GetDotNetName(col.ColumnName,col);
					if (IsDebugEnabled)
					{
						LogDebug(data, string.Format("Finding property {0} for column {1}.",fieldName,col.ColumnName));
					}
					
					// Matching is case-sensitive with these flags; CompanyName is the only
					// property that can be filled.
					PropertyInfo info = resultType.GetProperty(fieldName, BindingFlags.Public | BindingFlags.Instance);
					
					if (info != null)
					{
						object value = row[col];
						// Replacing DBNull with string.Empty suits CompanyName, which is a string,
						// so a missing value becomes an empty name rather than null.
						if (Convert.IsDBNull(value)) 
						{
							value = string.Empty;
							if (IsDebugEnabled) LogDebug(data, string.Format("Datacolumn {0} was DBNull-using string.Empty", col.ColumnName));
						}
						
						if (IsDebugEnabled)
						{
							LogDebug(data, string.Format("Setting property {0} from datacolumn {1} to value {2}",fieldName, col.ColumnName, value));
						}
						
						// With the flag off, failures are logged and the row is kept. With it on,
						// failures are logged and thrown.
						if (!throwExceptionWhenValuesMismatch)
						{
							try
							{
								// On failure CompanyName stays null and the row is still added.
								info.SetValue(newData, value, null);
							}
							catch(Exception e)
							{
								LogError(data, string.Format("Could not set value for column because of exception: {0}",e.Message));
							}
						}
						else
						{
							try
							{
								info.SetValue(newData, value, null);
							}
							catch(Exception e)
							{
								LogError(data, string.Format("Could not set value for column because of exception: {0}",e.Message));
								// Rethrowing leaves ConvertResult before ToArray, so every row
								// built so far is lost. Run's catch then rethrows because the flag
								// is true.
								throw;
							}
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
		// Keeps only ASCII letters, digits and underscore, then makes sure the name begins with a
		// letter.
		private string GetDotNetName(string name, DataColumn col)
		{
			string legalName = regex.Replace(name,"");
			if (string.IsNullOrEmpty(legalName))
			{
				// A name made only of symbols becomes Result_ plus the ordinal, for example
				// Result_0 for the first column.
				legalName = "Result_" + col.Ordinal.ToString();
			}

			// Catches names that start with a digit or an underscore: 99 becomes Field99 and _id
			// becomes Field_id.
			if (!Char.IsLetter(legalName[0]))
			{
				legalName = "Field" + legalName;
			}
			return legalName;
		}
		// No parameters are added, so the count check always takes the null branch; a non-null
		// result would need a pair added to the list.
		private string BuildReportParams(IData data)
		{
			List<string> parameters = new List<string>();
			if (parameters.Count > 0)
			{
				return string.Join(",", parameters.ToArray());
			}
			else
			{
				return null;
			}
		}
		
		// Same output-name rule that Run enforces, reported before execution.
		protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList invalidReasons = new InvalidReasonsList();
			if (string.IsNullOrEmpty(GetAllSoftwareManufacturersResultVariableName)) invalidReasons.Add(new InvalidReason(this, "GetAllSoftwareManufacturersResultVariableName cannot be empty"));	
			return invalidReasons.GetInvalidReasons();
		}
		// Each value is read only when its key exists, otherwise the field keeps its initializer.
		// The keys must match WriteToStream exactly, including _throwExceptionWhenValuesMismatch.
		void IStorable.ReadFromStream(ObjectReadStream stream)
		{
			// Base settings load first, in the same order as WriteToStream.
			base.ReadFromStream(stream);
			// load the data in this instance, fall back to defaults if required data does not exist.
			if (stream.ContainsValue("_Timeout")) this._Timeout = ((VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType)));
			if (stream.ContainsValue("overrideDefaultUrl")) overrideDefaultUrl = stream.GetValue<bool>("overrideDefaultUrl");
			if (stream.ContainsValue("reportWebserviceUrl")) reportWebserviceUrl = stream.GetValue<string>("reportWebserviceUrl");
			if (stream.ContainsValue("_GetAllSoftwareManufacturersResultVariableName")) _GetAllSoftwareManufacturersResultVariableName = stream.GetValue<string>("_GetAllSoftwareManufacturersResultVariableName");
			if (stream.ContainsValue("_throwExceptionWhenValuesMismatch"))
			{
				throwExceptionWhenValuesMismatch = stream.GetBoolean("_throwExceptionWhenValuesMismatch");
			}
			if (stream.ContainsValue("_DisableWebProxyDetection"))
			{
				this._DisableWebProxyDetection = stream.GetValue<VariableOrValueDataType>("_DisableWebProxyDetection");
			}
		}
		// All keys are always written, so a matching read restores every setting.
		void IStorable.WriteToStream(ObjectWriteStream stream)
		{
			base.WriteToStream(stream);
			// write all data in this instance
			stream.AddValue("_Timeout", this._Timeout);
			stream.AddValue("reportWebserviceUrl", reportWebserviceUrl);
			stream.AddValue("overrideDefaultUrl", overrideDefaultUrl);
			stream.AddValue("_GetAllSoftwareManufacturersResultVariableName", _GetAllSoftwareManufacturersResultVariableName);
			stream.AddValue("_throwExceptionWhenValuesMismatch", throwExceptionWhenValuesMismatch);
			stream.AddValue("_DisableWebProxyDetection", this._DisableWebProxyDetection);
		}

		#region ISinglePathDataAdded Members

		// One definition built from the current output name and typed as
		// GetAllSoftwareManufacturersResult. The true flag matches the VariableType attribute on
		// the name property.
		public DataDefinition[] GetAddedData()
		{
			DataDefinition[] result = new DataDefinition[1];
			result[0] = new DataDefinition(GetAllSoftwareManufacturersResultVariableName, typeof(GetAllSoftwareManufacturersResult),true);
			return result;
		}

		#endregion
	}
}
