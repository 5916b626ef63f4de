/*
 * Runs one fixed report through a report management web service and publishes its rows to the
 * workflow data as an array of GetAllSoftwareTypesResult. Run reads the server settings, takes a
 * proxy from the base component and may replace its URL. It sets the proxy timeout, builds a
 * comma-separated name=value parameter string from the five inputs, and calls the report.
 * FillDataSet parses the returned XML into a DataTable, and ConvertResult copies each row onto a
 * result object by matching column names to property names through reflection. The serialization
 * methods read both older and newer stream keys, and the data handler lets the platform create
 * result instances and arrays.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;


using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Framework;
using LogicBase.Core.Data.TypeEditors.Convert;
using LogicBase.Core.Utilities;
using LogicBase.Core.Data.DataTypes;
using System.Drawing.Design;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Licensing.New.Attributes;
using System.ComponentModel;
using Alvovio.Workflow.Core;
using Alvovio.Workflow.Core.TypeEditors;
using Alvovio.Workflow.Core.ReportMgmtWS;

namespace SD.Components.NotificationServerReports
{
	[ComponentImage("BrarezaComponent.png", typeof(BaseBrarezaSinglePathWSComponent))]
	[ServiceContext("ServiceDesk")]
	[ComponentCategory("Alvovio.Platform.Reporting.Search")]
	[PropertyPageJoin("Configuration", "relative url", "headers", "inputs", "outputs")]
	[PropertyPageJoin("Advanced", "Others")]
	[PropertyPageJoin("Params Usage", "input params", "output params")]
	[PropertyPageOrder("Configuration","Advanced","Params Usage","Notification Server","Settings")]
	public class GetAllSoftwareTypes : BaseBrarezaSinglePathWSComponent, IStorable, ISinglePathDataAdded
	{
		/// <summary>
		/// Report identifier passed to both RunReport and RunReportWithParameters, so every run
		/// targets the same report.
		/// </summary>
		private const string reportGuid = "6391aa43-8567-4c59-9224-ef1f30f05d87";

		/// <summary>
		/// Matches any character outside ASCII letters, digits and underscore; GetDotNetName
		/// deletes these matches to turn a column name into a property name.
		/// </summary>
		private System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9_]");

		#region Invocation properties
		private bool overrideDefaultUrl;

		[DefaultValue(false)]
		[Category("relative url")]
		[PropertyIndex(0)]
		public bool OverrideDefaultUrl
		{
			get
			{
				return overrideDefaultUrl;
			}
			set
			{
				overrideDefaultUrl = value;
			}
		}

		/// <summary>
		/// Only used when OverrideDefaultUrl is true; otherwise the proxy keeps the URL supplied by
		/// GetWebService.
		/// </summary>
		private string reportWebserviceUrl = @"http://203.0.113.71/brareza/asdk.ns/ReportManagementService.asmx";

		[HideIfValueIs("OverrideDefaultUrl", false)]
		[Category("relative url")]
		public string ReportWebserviceUrl
		{
			get
			{
				return reportWebserviceUrl;
			}
			set
			{
				reportWebserviceUrl = value;
			}
		}

		[Category("Error Handling")]
		private bool throwExceptionWhenValuesMismatch;

		/// <summary>
		/// When false, a failed property assignment in ConvertResult is logged and the row is still
		/// added with that property left at its default. When true, the exception leaves Run and
		/// nothing is written to the output variable.
		/// </summary>
		public bool ThrowExceptionOnBadValues
		{
			get { return throwExceptionWhenValuesMismatch; }
			set { throwExceptionWhenValuesMismatch = value; }
		}

		#endregion

		#region Command properties
		private VariableOrValueDataType _ResourceType = new VariableOrValueDataType(typeof(string), "5ACDE8C3-A175-4718-9B61-CA94C0D0B2BA");

		[VariableType(typeof(string))]
		[Category("inputs")]
		public VariableOrValueDataType ResourceType
		{
			get
			{
				return _ResourceType;
			}
			set
			{
				_ResourceType = value;
			}
		}

		private VariableOrValueDataType _DataClassFilter = new VariableOrValueDataType(typeof(string), "43da31ab-9a28-4985-bfe6-15f33a6037d4" );

		[VariableType(typeof(string))]
		[Category("inputs")]
		public VariableOrValueDataType DataClassFilter
		{
			get
			{
				return _DataClassFilter;
			}
			set
			{
				_DataClassFilter = value;
			}
		}

		private VariableOrValueDataType _SearchString = new VariableOrValueDataType(typeof(string), "");

		[VariableType(typeof(string))]
		[Category("inputs")]
		public VariableOrValueDataType SearchString
		{
			get
			{
				return _SearchString;
			}
			set
			{
				_SearchString = value;
			}
		}

		private VariableOrValueDataType _MaxResults = new VariableOrValueDataType(typeof(string), "100");

		[VariableType(typeof(string))]
		[Category("inputs")]
		public VariableOrValueDataType MaxResults
		{
			get
			{
				return _MaxResults;
			}
			set
			{
				_MaxResults = value;
			}
		}

		private VariableOrValueDataType _QueryTimeout = new VariableOrValueDataType(typeof(string), "0");

		[VariableType(typeof(string))]
		[Category("inputs")]
		public VariableOrValueDataType QueryTimeout
		{
			get
			{
				return _QueryTimeout;
			}
			set
			{
				_QueryTimeout = value;
			}
		}

		#endregion

		#region Return values

		// RETURN VALUES - GetAllSoftwareTypesResult
		private string _GetAllSoftwareTypesResultVariableName = "GetAllSoftwareTypesResult";

		[VariableType(typeof(GetAllSoftwareTypesResult), true, New=true)]
		[Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
		[Category("outputs")]
		public string GetAllSoftwareTypesResultVariableName
		{
			get
			{
				return _GetAllSoftwareTypesResultVariableName;
			}
			set
			{
				_GetAllSoftwareTypesResultVariableName = value;
				this.IsValid(true);
			}
		}
		
		#endregion

		#region Others properties
		/// <summary>
		/// Passed to the proxy's Timeout, which is in milliseconds, so the default waits 10 seconds
		/// for the report.
		/// </summary>
		private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000);
		
		[VariableType(typeof(int), false, false)]
		[VariableOrValueNotEmptyRule]
		[Category("Others")]
		public VariableOrValueDataType Timeout
		{
			get
			{
				return _Timeout;
			}
			set
			{
				_Timeout = value;
				this.IsValid(true);
			}
		}
		#endregion

		public override void Run(IData data)
		{
			// Checked before any service call, because the result is stored under this name at the
			// end of Run.
			if (this.GetAllSoftwareTypesResultVariableName==null || this.GetAllSoftwareTypesResultVariableName == string.Empty) throw new ArgumentException("GetAllSoftwareTypesResultVariableName cannot be empty");

			string nsName = this.NotificationServerName.GetValue(data) as string;
			if (IsDebugEnabled)
			{
				LogDebug(data, "nsName = " + nsName);
			}
			bool useHttps = (bool)this.UseHTTPS.GetValue(data);

			if (IsDebugEnabled)
			{
				LogDebug(data, "overrideDefaultUrl = " + overrideDefaultUrl);
			}
			if (IsDebugEnabled)
			{
				// Logs the configured override even when it is not applied; the later "Using Url"
				// entry shows the URL actually used.
				LogDebug(data, "Url = " + reportWebserviceUrl);
			}
			ReportManagementService proxy = (ReportManagementService)this.GetWebService(Constants.ReportMgmtWS, data);
			// Must come after GetWebService, since the override is applied to the proxy that call
			// returns.
			if (overrideDefaultUrl)
			{
				proxy.Url = reportWebserviceUrl;
			}

			int theTimeout = (int)Timeout.GetValue(data);
			if (IsDebugEnabled)
			{
				LogDebug(data, "Timeout = " + theTimeout.ToString());
			}
			proxy.Timeout = theTimeout;

			if (IsDebugEnabled)
			{
				LogDebug(data, "Using Url = " + proxy.Url);
			}

			System.Xml.XmlNode node = null;

			// Get the report's params
			string xmlParamsAsString = BuildReportParams(data);

			// Execute the report.
			if (string.IsNullOrEmpty(xmlParamsAsString))
			{
				node = proxy.RunReport(reportGuid);
			}
			else
			{
				node = proxy.RunReportWithParameters(reportGuid, xmlParamsAsString);
			}

			// Fill dataset with xmlresults
			DataTable result = FillDataSet(node);

			// Assigned only after every row converts, so a thrown conversion error leaves any
			// earlier value of the output variable untouched.
			GetAllSoftwareTypesResult[] invocationResult = ConvertResult(result, data);
			data[this.GetAllSoftwareTypesResultVariableName] = invocationResult;
		}

		/// <summary>
		/// Serializes the node back to UTF-8 text so DataSet.ReadXml can infer a schema from it.
		/// Only the first inferred table is used. A reply with no table gives an empty DataTable,
		/// which ConvertResult turns into an empty array.
		/// </summary>
		private DataTable FillDataSet(System.Xml.XmlNode node)
		{
			DataSet ds = new DataSet();
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(node.OuterXml);
			System.IO.MemoryStream ms = new System.IO.MemoryStream(bytes);
			ds.ReadXml(ms);
			if (ds.Tables.Count == 0) return new DataTable();
			return ds.Tables[0];
		}

		/// <summary>
		/// Builds one result object per row. Each column name is mapped through GetDotNetName to a
		/// public instance property. Columns with no matching property are skipped, and properties
		/// with no matching column keep their defaults.
		/// </summary>
		private GetAllSoftwareTypesResult[] ConvertResult(DataTable result, IData data)
		{
			List<GetAllSoftwareTypesResult> invocationResult = new List<GetAllSoftwareTypesResult>();
			Type t = typeof(GetAllSoftwareTypesResult);

			if (this.IsDebugEnabled)
			{
				LogDebug(data, string.Format("Properties for type {0}:", "GetAllSoftwareTypesResult"));
				foreach (System.Reflection.PropertyInfo _pi in t.GetProperties())
				{
					LogDebug(data, string.Format("Property is {0}", _pi.Name));
				}
			}

			foreach (DataRow row in result.Rows)
			{
				GetAllSoftwareTypesResult resultOfOne = new GetAllSoftwareTypesResult();
				foreach (DataColumn column in result.Columns)
				{
					string columnDotNetName = GetDotNetName(column.ColumnName, column);
					if (this.IsDebugEnabled)
					{
						LogDebug(data, string.Format("Finding property {0} for column {1}.", columnDotNetName, column.ColumnName));
					}
					// For example, a column named "_guid" becomes "Field_guid" and a column named
					// "Name" stays "Name", matching the two properties of the result type.
					System.Reflection.PropertyInfo p = t.GetProperty(columnDotNetName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
					if (p != null)
					{
						object value = row[column];
						// DBNull becomes string.Empty before assignment. SetValue does not convert
						// types, so this only succeeds for string properties; on other properties
						// it goes to the error handling below.
						if (Convert.IsDBNull(value))
						{
							value = string.Empty;
							if (this.IsDebugEnabled) LogDebug(data, string.Format("Datacolumn {0} was DBNull-using string.Empty", column.ColumnName));
						}
						if (this.IsDebugEnabled)
						{
							LogDebug(data, string.Format("Setting property {0} from datacolumn {1} to value {2}", columnDotNetName, column.ColumnName, value));
						}

						if (!throwExceptionWhenValuesMismatch)
						{
							try
							{
								p.SetValue(resultOfOne, value, null);
							}
							catch (Exception ex)
							{
								base.LogError(data, string.Format("Could not set value for column because of exception: {0}", ex.Message));
							}
						}
						else
						{
							p.SetValue(resultOfOne, value, null);
						}
					}
					else
					{
						if (this.IsDebugEnabled) LogDebug(data, string.Format("Unable to find PropertyInfo for field {0}", columnDotNetName));
					}
				}
				invocationResult.Add(resultOfOne);
			}
			return invocationResult.ToArray();
		}
		/// <summary>
		/// Deletes every regex match, falls back to "Result_" plus the column ordinal when nothing
		/// is left, and prefixes "Field" when the first character is not a letter. For example,
		/// "1st" becomes "Field1st", "_guid" becomes "Field_guid", and "#" in column 3 becomes
		/// "Result_3".
		/// </summary>
		private string GetDotNetName(string name, DataColumn col)
		{
			string DotNetName = regex.Replace(name, string.Empty);
			if (DotNetName == null || DotNetName == string.Empty)
			{
				DotNetName = "Result_" + col.Ordinal;
			}
			if (!char.IsLetter(DotNetName[0]))
			{
				DotNetName = "Field" + DotNetName;
			}
			return DotNetName;
		}

		#region Parameter building
		/// <summary>
		/// Produces, with default field values, a string like
		/// "ResourceType=...,DataClassFilter=...,SearchString=,MaxResults=100,QueryTimeout=0".
		/// Values are inserted as they are, so an empty SearchString still appears as
		/// "SearchString=".
		/// </summary>
		private string BuildReportParams(IData data)
		{
			List<string> list = new List<string>();

			if (ResourceType!=null) list.Add(string.Format("{0}={1}", "ResourceType", ResourceType.GetValue(data)));
			if (DataClassFilter!=null) list.Add(string.Format("{0}={1}", "DataClassFilter", DataClassFilter.GetValue(data)));
			if (SearchString!=null) list.Add(string.Format("{0}={1}", "SearchString", SearchString.GetValue(data)));
			if (MaxResults!=null) list.Add(string.Format("{0}={1}", "MaxResults", MaxResults.GetValue(data)));
			if (QueryTimeout!=null) list.Add(string.Format("{0}={1}", "QueryTimeout", QueryTimeout.GetValue(data)));

			if (list.Count > 0)
			{
				return string.Join(",", list.ToArray());
			}
			else
			{
				return null;
			}
		}
		#endregion

		#region Validation
		/// <summary>
		/// The only rule checked is the one Run also enforces: the output variable name must not be
		/// null or empty.
		/// </summary>
		protected override LogicBase.Framework.InvalidReason[] RunValidation()
		{
			InvalidReasonsList reasons = new InvalidReasonsList();

			if (GetAllSoftwareTypesResultVariableName==null || GetAllSoftwareTypesResultVariableName == string.Empty) reasons.Add(new InvalidReason(this, "GetAllSoftwareTypesResultVariableName cannot be empty"));

			return reasons.GetInvalidReasons();
		#endregion

		}
		
		#region Serialization
		/// <summary>
		/// Each field is replaced only when its key is in the stream, so missing keys keep the
		/// initializer defaults.
		/// </summary>
		void IStorable.ReadFromStream(ObjectReadStream stream)
		{
			base.ReadFromStream(stream);
			if (stream.ContainsValue("_Timeout")) _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
			if (stream.ContainsValue("overrideDefaultUrl")) overrideDefaultUrl = stream.GetValue<bool>("overrideDefaultUrl");
			if (stream.ContainsValue("reportWebserviceUrl")) reportWebserviceUrl = stream.GetValue<string>("reportWebserviceUrl");
			if (stream.ContainsValue("_GetAllSoftwareTypesResultVariableName")) _GetAllSoftwareTypesResultVariableName = stream.GetValue<string>("_GetAllSoftwareTypesResultVariableName");
			// The key carries a leading underscore that the field name lacks; it must stay
			// identical to the key written in WriteToStream.
			if (stream.ContainsValue("_throwExceptionWhenValuesMismatch")) {
				throwExceptionWhenValuesMismatch = stream.GetBoolean("_throwExceptionWhenValuesMismatch");
			}

			// DEPRECATED BELOW, see __SomeVariable below.
			if (stream.ContainsValue("_ResourceType")) {
				string value = stream.GetValue<string>("_ResourceType");
				_ResourceType = new VariableOrValueDataType(typeof(string), value);
			}
			if (stream.ContainsValue("__ResourceType")) {
				_ResourceType = stream.GetValue<VariableOrValueDataType>("__ResourceType");
			}

			// DEPRECATED BELOW, see __SomeVariable below.
			if (stream.ContainsValue("_DataClassFilter")) {
				string value = stream.GetValue<string>("_DataClassFilter");
				_DataClassFilter = new VariableOrValueDataType(typeof(string), value);
			}
			if (stream.ContainsValue("__DataClassFilter")) {
				_DataClassFilter = stream.GetValue<VariableOrValueDataType>("__DataClassFilter");
			}

			// DEPRECATED BELOW, see __SomeVariable below.
			if (stream.ContainsValue("_SearchString")) {
				string value = stream.GetValue<string>("_SearchString");
				_SearchString = new VariableOrValueDataType(typeof(string), value);
			}
			if (stream.ContainsValue("__SearchString")) {
				_SearchString = stream.GetValue<VariableOrValueDataType>("__SearchString");
			}

			// DEPRECATED BELOW, see __SomeVariable below.
			if (stream.ContainsValue("_MaxResults")) {
				string value = stream.GetValue<string>("_MaxResults");
				_MaxResults = new VariableOrValueDataType(typeof(string), value);
			}
			if (stream.ContainsValue("__MaxResults")) {
				_MaxResults = stream.GetValue<VariableOrValueDataType>("__MaxResults");
			}

			// DEPRECATED BELOW, see __SomeVariable below.
			if (stream.ContainsValue("_QueryTimeout")) {
				string value = stream.GetValue<string>("_QueryTimeout");
				_QueryTimeout = new VariableOrValueDataType(typeof(string), value);
			}
			if (stream.ContainsValue("__QueryTimeout")) {
				_QueryTimeout = stream.GetValue<VariableOrValueDataType>("__QueryTimeout");
			}
		}

		/// <summary>
		/// Writes only the newer "__" keys for the inputs; the single-underscore keys are only
		/// read, for older streams.
		/// </summary>
		void IStorable.WriteToStream(ObjectWriteStream stream)
		{
			base.WriteToStream(stream);
			stream.AddValue("_Timeout", _Timeout);
			stream.AddValue("reportWebserviceUrl", reportWebserviceUrl);
			stream.AddValue("overrideDefaultUrl", overrideDefaultUrl);
			stream.AddValue("_GetAllSoftwareTypesResultVariableName", _GetAllSoftwareTypesResultVariableName);
			stream.AddValue("_throwExceptionWhenValuesMismatch", throwExceptionWhenValuesMismatch);
			stream.AddValue("__ResourceType", _ResourceType);
			stream.AddValue("__DataClassFilter", _DataClassFilter);
			stream.AddValue("__SearchString", _SearchString);
			stream.AddValue("__MaxResults", _MaxResults);
			stream.AddValue("__QueryTimeout", _QueryTimeout);
		}
		#endregion

		#region Added data
		/// <summary>
		/// The name declared here must be the same property Run writes to, so later components see
		/// the variable with the result type.
		/// </summary>
		public DataDefinition[] GetAddedData()
		{
			return new DataDefinition[] {
				new DataDefinition(this.GetAllSoftwareTypesResultVariableName, typeof(GetAllSoftwareTypesResult), true),
			};
		}
		#endregion
	}
	/// <summary>
	/// Row shape for the report. Its property names are the targets ConvertResult looks up, so
	/// renaming one stops the matching column from being copied.
	/// </summary>
	[Serializable]
	public class GetAllSoftwareTypesResult
	{
		private Guid m_Field_guid;
		public Guid Field_guid
		{
			get
			{
				return m_Field_guid;
			}
			set
			{
				m_Field_guid = value;
			}
		}

		private string m_Name;
		public string Name
		{
			get
			{
				return m_Name;
			}
			set
			{
				m_Name = value;
			}
		}

		/// <summary>
		/// Lists every public property by reflection, one "name = value" line each, so properties
		/// added later appear without changes here.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("GetAllSoftwareTypesResult : ").AppendLine();

			Type t = this.GetType();
			foreach (System.Reflection.PropertyInfo _pi in t.GetProperties())
			{
				sb.AppendFormat("{0} = {1}", _pi.Name, _pi.GetValue(this, null)).AppendLine();
			}
			return sb.ToString();
		}
	}

	/// <summary>
	/// Lets the platform recognise GetAllSoftwareTypesResult values and create new ones for the
	/// output variable.
	/// </summary>
	public class GetAllSoftwareTypesResultDataHandler : AbstractDataHandler, IMultipleValueDataHandler
	{
		protected override bool CanConvertFrom(System.Type type)
		{
			// Accepts only the exact result type; derived types and arrays are not matched by this
			// check.
			if (type.Equals(typeof(GetAllSoftwareTypesResult) ) )
				return true;
			return false;
		}
		public override object CreateNew(bool array)
		{
			// An array request returns an empty array rather than null, so callers can enumerate
			// it directly.
			if (array)
				return new GetAllSoftwareTypesResult[] { };
			else
				return new GetAllSoftwareTypesResult();
		}
		public override System.Type DataType
		{
			get
			{
				return typeof(GetAllSoftwareTypesResult);
			}
		}
	}

}
