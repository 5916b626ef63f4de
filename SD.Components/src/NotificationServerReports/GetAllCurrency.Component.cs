/*
 * Runs a fixed report through a report-management web service and turns the XML it returns into an
 * array of GetAllCurrencyResult records stored in a workflow variable. Run gets the service and
 * sets its timeout, and can replace its URL. It builds a comma-separated name=value parameter
 * string with BuildReportParams and passes the returned XML through FillDataSet and then
 * ConvertResult. ConvertResult matches each column to a property of the same cleaned name by
 * reflection, so columns with no matching property are ignored. The IStorable read/write pair
 * writes inputs under double-underscore keys and also accepts single-underscore keys holding plain
 * strings. GetAllCurrencyResultDataHandler lets the workflow data system create and recognise the
 * result type.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Xml;
using System.Web.Services;
using System.IO;
using System.Text;

using LogicBase.Core;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Framework;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.VariableTypeEditorInternals;
using LogicBase.Core.Configuration;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Extensions;
using LogicBase.Core.Actors;
using LogicBase.Components.ServiceDesk;

using Alvovio.Workflow.Core;
using Alvovio.Workflow.Core.ReportMgmtWS;

namespace SD.Components.NotificationServerReports
{
	// component inherits from base Altiris component
	[ComponentImage("AltirisComponent.png", typeof(BaseAltirisSinglePathWSComponent))]
	// The following items are used for licensing, code-gen, and wizards
     	[ServiceContext("ServiceDesk")]
	[ComponentCategory("Alvovio.Platform.Reporting.Search")]
     	[PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" })]
     	[PropertyPageJoin("Advanced", new string[] { "Others" })]
     	[PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
     	[PropertyPageOrder(new string[] { "Configuration", "Advanced", "Params Usage", "Notification Server", "Settings" })]
	public class GetAllCurrency : Alvovio.Workflow.Core.BaseAltirisSinglePathWSComponent, IStorable, ISinglePathDataAdded
	{

		//Report GUID for Report Name: Search
		private const string reportGuid = "6391aa43-8567-4c59-9224-ef1f30f05d87";

		// When false, Run keeps whatever URL GetWebService gives the service, and
		// reportWebserviceUrl is only written to the debug log.
		bool overrideDefaultUrl = false;

		// Decides in ConvertResult whether a failing property assignment is logged and skipped
		// (false) or propagates out of Run (true); it is exposed as ThrowExceptionOnBadValues.
		[Category("Error Handling")]
		private bool throwExceptionWhenValuesMismatch = false;

		// Regex to clean non-valid DotNet property names
		private Regex regex = new Regex("[^a-zA-Z0-9_]");

		// Applied to the service only when overrideDefaultUrl is true.
		private string reportWebserviceUrl = "http://203.0.113.71/altiris/asdk.ns/ReportManagementService.asmx";

		// Constructor
		public GetAllCurrency()
		{
		}

		#region inputs
		// Every report input is a string, including the numeric ones, because BuildReportParams
		// formats each value straight into the parameter text.
		private VariableOrValueDataType _ResourceType = new VariableOrValueDataType(typeof(string), "53C541EE-A276-45AF-B477-AC5226838E77");
		private VariableOrValueDataType _DataClassFilter = new VariableOrValueDataType(typeof(string), "43da31ab-9a28-4985-bfe6-15f33a6037d4");
		private VariableOrValueDataType _SearchString = new VariableOrValueDataType(typeof(string), "");
		private VariableOrValueDataType _MaxResults = new VariableOrValueDataType(typeof(string), "100");
		private VariableOrValueDataType _QueryTimeout = new VariableOrValueDataType(typeof(string), "0");
		#endregion
		#region outputs
		private string _GetAllCurrencyResultVariableName = "GetAllCurrencyResult";
		#endregion
		#region others
		// An int passed unchanged to service.Timeout; the Timeout property carries a not-empty
		// rule because Run casts its value to int.
		private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000);
		#endregion
		#region designUI

		#region relative url
		[DefaultValue(false)]
		[Category("relative url")]
		[PropertyIndex(0)]
		public bool OverrideDefaultUrl
		{
			get { return overrideDefaultUrl; }
			set { overrideDefaultUrl = value; }
		}

		[Category("relative url")]
		[HideIfValueIs("OverrideDefaultUrl", false)]
		public string ReportWebserviceUrl
		{
			get { return reportWebserviceUrl; }
			set { reportWebserviceUrl = value; }
		}

		#endregion

		// Setting this to true makes any exception from setting a result property stop the whole
		// run instead of being logged.
		public bool ThrowExceptionOnBadValues
		{
			get { return throwExceptionWhenValuesMismatch; }
			set { throwExceptionWhenValuesMismatch = value; }
		}

		#region inputs
		[VariableType(typeof(string))]
		[Category("inputs")]
		public VariableOrValueDataType ResourceType
		{
			get { return _ResourceType; }
			set { _ResourceType = value; }
		}

		[Category("inputs")]
		[VariableType(typeof(string))]
		public VariableOrValueDataType DataClassFilter
		{
			get { return _DataClassFilter; }
			set { _DataClassFilter = value; }
		}

		[Category("inputs")]
		[VariableType(typeof(string))]
		public VariableOrValueDataType SearchString
		{
			get { return _SearchString; }
			set { _SearchString = value; }
		}

		[Category("inputs")]
		[VariableType(typeof(string))]
		public VariableOrValueDataType MaxResults
		{
			get { return _MaxResults; }
			set { _MaxResults = value; }
		}

		[Category("inputs")]
		[VariableType(typeof(string))]
		public VariableOrValueDataType QueryTimeout
		{
			get { return _QueryTimeout; }
			set { _QueryTimeout = value; }
		}
		#endregion
		#region outputs
		// The setter calls IsValid(true) after the change; RunValidation reports an error while
		// this name is empty.
		[Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Category("outputs")]
		[VariableType(typeof(GetAllCurrencyResult), true, New=true)]
		public string GetAllCurrencyResultVariableName
		{
			get { return _GetAllCurrencyResultVariableName; }
			set { _GetAllCurrencyResultVariableName = value; IsValid(true); }
		}
		#endregion
		#region others
		[Category("Others")]
		[VariableOrValueNotEmptyRule()]
		[VariableType(typeof(int),false,false)]
		public VariableOrValueDataType Timeout
		{
			get { return _Timeout; }
			set { _Timeout = value; IsValid(true); }
		}
		#endregion
		#endregion

		#region override Run method

		// Override the Run method. data is a data storage object for the current workflow.
		public override void Run(IData data)
		{

			// Checked again at run time so an empty name fails before any web service call is
			// made.
			if (String.IsNullOrEmpty(GetAllCurrencyResultVariableName))
				throw new System.ArgumentException("GetAllCurrencyResultVariableName cannot be empty");

			string nsName = this.NotificationServerName.GetValue(data) as string;
			if (this.IsDebugEnabled)
			{
				this.LogDebug(data, "nsName = " + nsName);
			}

			bool useHTTPS = (bool)this.UseHTTPS.GetValue(data);

			if (this.IsDebugEnabled)
			{
				this.LogDebug(data, "overrideDefaultUrl = " + overrideDefaultUrl);
			}

			if (this.IsDebugEnabled)
			{
				this.LogDebug(data, "Url = " + reportWebserviceUrl);
			}

			// The service comes from the base class first, and the URL is replaced only afterwards
			// when overriding is enabled, so the override takes precedence.
			ReportManagementService service = (ReportManagementService)base.GetWebService(Alvovio.Workflow.Core.Constants.ReportMgmtWS, data);

			if (overrideDefaultUrl)
			{
				service.Url = reportWebserviceUrl;
			}

			// The unboxing cast requires the resolved value to be an int.
			int timeout = (int)Timeout.GetValue(data);

			if (this.IsDebugEnabled)
			{
				this.LogDebug(data, "Timeout = " + timeout.ToString());
			}

			service.Timeout = timeout;

			if (this.IsDebugEnabled)
			{
				this.LogDebug(data, "Using Url = " + service.Url);
			}

			//run report via ReportManagementService Web Service
			XmlNode result = null;

			// A null string comes back only when all five input properties are null; in that case
			// the report runs without parameters.
			string paramString = this.BuildReportParams(data);

			if (string.IsNullOrEmpty(paramString))
			{
				result = service.RunReport(reportGuid);
			}
			else
			{
				result = service.RunReportWithParameters(reportGuid, paramString);
			}
			// create dataset from xml
			DataTable dataTable = this.FillDataSet(result);

			//convert DataTable data into strongly typed array of GetAllCurrencyResult
			GetAllCurrencyResult[] resultValue = this.ConvertResult(dataTable, data);

			//store result strong typed array of GetAllCurrencyResult
			// data is a data storage object for the current workflow. Put the results into the provided output variable.
			data[this.GetAllCurrencyResultVariableName] = resultValue;
		}

		// Serialises the node to UTF-8 and reads it back so DataSet.ReadXml can infer the schema.
		// Only the first inferred table is returned; an empty result with no table gives an empty
		// table.
		private DataTable FillDataSet(XmlNode node)
		{
			// create dataset from xml
			DataSet ds = new DataSet();

			byte[] reportBytes = System.Text.Encoding.UTF8.GetBytes(node.OuterXml);
			MemoryStream stream = new System.IO.MemoryStream(reportBytes);
			ds.ReadXml(stream);

			// return the first table from the dataset
			if (ds.Tables.Count == 0) return new DataTable();
			return ds.Tables[0];
		}

		//Dynamically converts DataTable data into strongly-typed array using Reflection
		private GetAllCurrencyResult[] ConvertResult(DataTable result, IData data)
		{
			// declare a new generic list of GetAllCurrencyResult
			List<GetAllCurrencyResult> list = new List<GetAllCurrencyResult>();

			// Used both for listing properties in the debug log and for finding the target
			// property for each column.
			Type type = typeof(GetAllCurrencyResult);

			if (this.IsDebugEnabled)
			{
				this.LogDebug(data, String.Format("Properties for type {0}:", "GetAllCurrencyResult"));
				foreach (PropertyInfo pi in type.GetProperties())
				{
					this.LogDebug(data, String.Format("Property is {0}", pi.Name));
				}
			}

			// Example: a column named "_guid" becomes "Field_guid" and fills the Field_guid
			// property, and a column named "Name" fills Name; any other column is ignored.
			foreach (DataRow row in result.Rows)
			{
				GetAllCurrencyResult item = new GetAllCurrencyResult();

				foreach (DataColumn col in result.Columns)
				{
					// DotNetize the column names
					string itemProperty = this.GetDotNetName(col.ColumnName, col);

					if (this.IsDebugEnabled)
					{
						this.LogDebug(data, String.Format("Finding property {0} for column {1}.", itemProperty, col.ColumnName));
					}

					// This lookup is case-sensitive and public-instance only, so a cleaned name
					// that differs in case from the property finds nothing and the column is
					// skipped.
					PropertyInfo pinfo = type.GetProperty(itemProperty, BindingFlags.Public | BindingFlags.Instance);

					if (pinfo != null)
					{
						object value = row[col];
						// DBNull becomes an empty string, which can be assigned to Name but not to
						// the Guid property, where SetValue throws and the error-handling flag
						// applies.
						if (Convert.IsDBNull(value))
						{
							value = String.Empty;
							if (this.IsDebugEnabled) this.LogDebug(data, string.Format("Datacolumn {0} was DBNull-using string.Empty", col.ColumnName));
						}

						if (this.IsDebugEnabled)
						{
							this.LogDebug(data, string.Format("Setting property {0} from datacolumn {1} to value {2}", itemProperty, col.ColumnName, value));
						}

						// SetValue does not convert types, so a value whose type does not fit the
						// property fails here; in this mode the failure is logged and the property
						// keeps its default.
						if (!this.throwExceptionWhenValuesMismatch)
						{
							try
							{
								pinfo.SetValue(item, value, null);
							}
							catch (Exception ex)
							{
								this.LogError(data, String.Format("Could not set value for column because of exception: {0}", ex.Message));
							}
						}
						else
						{
							pinfo.SetValue(item, value, null);
						}
					}
					else
					{
						if (this.IsDebugEnabled) this.LogDebug(data, string.Format("Unable to find PropertyInfo for field {0}", itemProperty));
					}

				}
				// Each row yields one item even when no property was set, so the array length
				// equals the table's row count.
				list.Add(item);
			}
			// convert generic list to array
			return list.ToArray();
		}

		// strip non-alphanumerics and leading chars until we have a valid .Net property name
		private string GetDotNetName(string name, DataColumn col)
		{
			// Example: "Cur Name" becomes "CurName"; "123" becomes "Field123"; "$$" in column
			// ordinal 2 becomes empty and then "Result_2", which already starts with a letter.
			string dotNetName = regex.Replace(name, "");

			if (string.IsNullOrEmpty(dotNetName))
			{
				dotNetName = "Result_" + col.Ordinal;
			}
			if (!Char.IsLetter(dotNetName[0]))
			{
				dotNetName = "Field" + dotNetName;
			}
			return dotNetName;
		}

		//Build parameter string for ReportManagementService
		private string BuildReportParams(IData data)
		{
			// turn the workflow component input properties into name=value pairs to be sent to websevice
			List<string> reportParams = new List<string>();

			//ResourceType
			if (this.ResourceType != null)
				reportParams.Add(String.Format("{0}={1}", "ResourceType", ResourceType.GetValue(data)));
			
			//DataClassFilter
			if (this.DataClassFilter != null)
				reportParams.Add(String.Format("{0}={1}", "DataClassFilter", DataClassFilter.GetValue(data)));
			
			//SearchString
			if (this.SearchString != null)
				reportParams.Add(String.Format("{0}={1}", "SearchString", SearchString.GetValue(data)));
			
			//MaxResults
			if (this.MaxResults != null)
				reportParams.Add(String.Format("{0}={1}", "MaxResults", MaxResults.GetValue(data)));
			
			//QueryTimeout
			if (this.QueryTimeout != null)
				reportParams.Add(String.Format("{0}={1}", "QueryTimeout", QueryTimeout.GetValue(data)));
			

			//return comma-separated pairs
			if (reportParams.Count > 0)
			{
				// Example:
				// "ResourceType=...,DataClassFilter=...,SearchString=usd,MaxResults=100,QueryTimeout=0";
				// values go in without escaping, and an empty value still adds "Name=".
				return string.Join(",", reportParams.ToArray());
			}
			else
			{
				// Lets Run choose RunReport instead of RunReportWithParameters.
				return null;
			}
		}

		#endregion

		#region override RunValidation
		// Only the output variable name is checked here; the other inputs carry their own
		// attribute rules or have initial values.
		protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList invalidReasons = new InvalidReasonsList();

			if (String.IsNullOrEmpty(GetAllCurrencyResultVariableName))
				invalidReasons.Add(new InvalidReason(this, "GetAllCurrencyResultVariableName cannot be empty"));


			return invalidReasons.GetInvalidReasons();
		}
		#endregion

		#region override methods ReadFromStream and WriteToSream
		#region ReadFromStream

		// Keys missing from the stream leave the field initializers in place, so a partial stream
		// still gives usable defaults.
		void IStorable.ReadFromStream(ObjectReadStream stream)
		{
			// call the base functionality
			base.ReadFromStream(stream);

			//variables used in constructor
			if (stream.ContainsValue("_Timeout"))
				_Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));

			// reportWebserviceUrl
			if (stream.ContainsValue("overrideDefaultUrl"))
				overrideDefaultUrl = stream.GetValue<bool>("overrideDefaultUrl");
			if (stream.ContainsValue("reportWebserviceUrl"))
				reportWebserviceUrl = stream.GetValue<string>("reportWebserviceUrl");

			//outputs
			if (stream.ContainsValue("_GetAllCurrencyResultVariableName"))
				_GetAllCurrencyResultVariableName = stream.GetValue<string>("_GetAllCurrencyResultVariableName");
			// The key has a leading underscore although the field name does not; it must stay
			// identical to the key used in WriteToStream.
			if (stream.ContainsValue("_throwExceptionWhenValuesMismatch"))
			{
				throwExceptionWhenValuesMismatch = stream.GetBoolean("_throwExceptionWhenValuesMismatch");
			}

			#region inputs
			// A single-underscore key holds a plain string, which is wrapped as a fixed string
			// value; the double-underscore check that follows runs afterwards and wins when both
			// keys are present.
			if (stream.ContainsValue("_ResourceType"))
			{
				string resIds = stream.GetValue<string>("_ResourceType");
				_ResourceType = new VariableOrValueDataType(typeof(string), resIds);
			}

			if (stream.ContainsValue("__ResourceType"))
			{
				_ResourceType = stream.GetValue<VariableOrValueDataType>("__ResourceType");
			}

			if (stream.ContainsValue("_DataClassFilter"))
			{
				string resIds = stream.GetValue<string>("_DataClassFilter");
				_DataClassFilter = new VariableOrValueDataType(typeof(string), resIds);
			}

			if (stream.ContainsValue("__DataClassFilter"))
			{
				_DataClassFilter = stream.GetValue<VariableOrValueDataType>("__DataClassFilter");
			}

			if (stream.ContainsValue("_SearchString"))
			{
				string resIds = stream.GetValue<string>("_SearchString");
				_SearchString = new VariableOrValueDataType(typeof(string), resIds);
			}

			if (stream.ContainsValue("__SearchString"))
			{
				_SearchString = stream.GetValue<VariableOrValueDataType>("__SearchString");
			}

			if (stream.ContainsValue("_MaxResults"))
			{
				string resIds = stream.GetValue<string>("_MaxResults");
				_MaxResults = new VariableOrValueDataType(typeof(string), resIds);
			}

			if (stream.ContainsValue("__MaxResults"))
			{
				_MaxResults = stream.GetValue<VariableOrValueDataType>("__MaxResults");
			}

			if (stream.ContainsValue("_QueryTimeout"))
			{
				string resIds = stream.GetValue<string>("_QueryTimeout");
				_QueryTimeout = new VariableOrValueDataType(typeof(string), resIds);
			}

			if (stream.ContainsValue("__QueryTimeout"))
			{
				_QueryTimeout = stream.GetValue<VariableOrValueDataType>("__QueryTimeout");
			}

			#endregion

		}
		#endregion

		#region WriteToStream

		// Inputs are written only under double-underscore keys as full VariableOrValueDataType
		// objects, so on reload only the later branch of each input pair runs.
		void IStorable.WriteToStream(ObjectWriteStream stream)
		{
			// call the base functionality
			base.WriteToStream(stream);

			//variables used in constructor
			stream.AddValue("_Timeout", _Timeout);

			// reportWebserviceUrl
			stream.AddValue("reportWebserviceUrl", reportWebserviceUrl);
			stream.AddValue("overrideDefaultUrl", overrideDefaultUrl);

			//outputs
			stream.AddValue("_GetAllCurrencyResultVariableName", this._GetAllCurrencyResultVariableName);
			stream.AddValue("_throwExceptionWhenValuesMismatch", throwExceptionWhenValuesMismatch);

			#region inputs
			stream.AddValue("__ResourceType", _ResourceType);
			stream.AddValue("__DataClassFilter", _DataClassFilter);
			stream.AddValue("__SearchString", _SearchString);
			stream.AddValue("__MaxResults", _MaxResults);
			stream.AddValue("__QueryTimeout", _QueryTimeout);
			#endregion

		}
		#endregion
		#endregion

		//returns objects instantiated data by this component (outputs)
		public DataDefinition[] GetAddedData()
		{
			// The output is declared on every call, with no check that the variable name is
			// non-empty; RunValidation and Run are the only places that reject an empty name.
			DataDefinition[] dataDefinition;

			dataDefinition = new DataDefinition[] {
				new DataDefinition(this.GetAllCurrencyResultVariableName, typeof(GetAllCurrencyResult), true)};
			return dataDefinition;
		}
	}

	#region strong typed class GetAllCurrencyResult
	/// <summary>
	/// ConvertResult fills these properties by name, so a new report column reaches the result only
	/// if a property with its cleaned column name is added here.
	/// </summary>
	[Serializable()]
	public class GetAllCurrencyResult
	{
		private System.Guid m_Field_guid;
		private string m_Name;

		public GetAllCurrencyResult() { }

		public System.Guid Field_guid
		{
			get { return this.m_Field_guid; }
			set { this.m_Field_guid = value; }
		}

		public string Name
		{
			get { return this.m_Name; }
			set { this.m_Name = value; }
		}


		/// <summary>
		/// Lists every public property through reflection, one "Name = value" line after the
		/// header; the property order is whatever GetProperties returns.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("GetAllCurrencyResult : ");
			sb.AppendLine();

			Type type = this.GetType();

			foreach (PropertyInfo pi in type.GetProperties())
			{
				sb.AppendFormat("{0} = {1}", pi.Name, pi.GetValue(this, null));
				sb.AppendLine();
			}
			return sb.ToString();
		}
	}
	#endregion
	#region Custom Data handler for strong typed class GetAllCurrencyResult
	/// <summary>
	/// CanConvertFrom accepts only the exact GetAllCurrencyResult type, and CreateNew returns
	/// either an empty array or a fresh instance depending on the flag.
	/// </summary>
	public class GetAllCurrencyResultDataHandler : AbstractDataHandler, IMultipleValueDataHandler
	{

		protected override bool CanConvertFrom(Type type)
		{
			if (type.Equals(typeof(GetAllCurrencyResult)))
				return true;
			else
				return false;
		}

		public override object CreateNew (bool array)
		{
			if (array)
				return new GetAllCurrencyResult[] {} ;
			else
				return new GetAllCurrencyResult() ;
		}

		public override Type DataType
		{
			get {return typeof(GetAllCurrencyResult);}
		}
	}
	#endregion
}
