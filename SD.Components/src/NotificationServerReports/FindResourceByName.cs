/*
 * Runs one fixed report on the report management web service with an asset name as its parameter
 * and stores the rows in a workflow variable as an array of FindResourceByNameResult. Run takes
 * the service proxy from the base class, applies the optional URL override and the timeout, and
 * sends the parameter string. It then loads the returned XML into a DataTable whose columns are
 * matched by cleaned name to public properties of the result type. Editor settings persist through
 * IStorable under fixed keys, and GetAddedData declares the output variable under the same name
 * Run writes to.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.ComponentModel;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Framework;
using Alvovio.Workflow.Core;
using Alvovio.Workflow.Core.ReportMgmtWS;
namespace SD.Components.NotificationServerReports
{
	/// <summary>
	/// The join attributes put the relative url, headers, inputs and outputs categories on the
	/// Configuration page and Others on the Advanced page, so each Category attribute below picks
	/// the page its property appears on.
	/// </summary>
	[ServiceContext("ServiceDesk")]
	[ComponentCategory("Alvovio.Service Desk.Notification Server Reports")]
	[PropertyPageOrder(new String[] { "Configuration", "Advanced", "Params Usage", "Notification Server", "Settings" })]
	[PropertyPageJoin("Advanced", new System.String[] {
		"Others"})]
	[PropertyPageJoin("Params Usage", new System.String[] {
		"input params",
		"output params"})]
	[PropertyPageJoin("Configuration", new System.String[] {
		"relative url",
		"headers",
		"inputs",
		"outputs"})]
	[ComponentImage("AltirisComponent.png", typeof(BaseAltirisSinglePathWSComponent))]
	public class FindResourceByName : BaseAltirisSinglePathWSComponent, IStorable, ISinglePathDataAdded
	{
		// Report identifier sent with both RunReport and RunReportWithParameters; it is neither
		// configurable nor persisted.
		private const string reportGuid =  "f5616a33-5026-44dd-a5d6-8808926933b8";  
		
		// When false, Run keeps the URL the base class gave the proxy and ReportWebserviceUrl is
		// ignored, though it is still saved.
		private Boolean overrideDefaultUrl = false;
		// Read in ConvertResult: true lets a failed property assignment end Run with no output
		// stored; false logs the error and leaves that property at its default.
		[Category("Error Handling")]
		private Boolean throwExceptionWhenValuesMismatch = false;
		// Matches each character that is not an ASCII letter, digit or underscore, so
		// GetDotNetName turns a column 'Serial Number' into 'SerialNumber'.
		private Regex regex = new Regex("[^a-zA-Z0-9_]");
		private String reportWebserviceUrl = "http://192.168.20.189/altiris/asdk.ns/ReportManagementService.asmx";
		// Starts as a literal string value and can be bound to a workflow variable; it is resolved
		// only when BuildReportParams runs.
		private VariableOrValueDataType _AssetName = new VariableOrValueDataType(typeof(System.String), "");
		private String _FindResourceByNameResultVariableName = "FindResourceByNameResult";
		public FindResourceByName()
		{
		}
		[PropertyIndex(0)]
		[DefaultValue(false)]
		[Category("relative url")]
		public Boolean OverrideDefaultUrl
		{
			get { return overrideDefaultUrl; }
			set { overrideDefaultUrl = value; }
		}
		[HideIfValueIs("OverrideDefaultUrl", false)]
		[Category("relative url")]
		public String ReportWebserviceUrl
		{
			get { return reportWebserviceUrl; }
			set { this.reportWebserviceUrl = value; }
		}
		public Boolean ThrowExceptionOnBadValues
		{
			get { return throwExceptionWhenValuesMismatch; }
			set { this.throwExceptionWhenValuesMismatch = value; }
		}
		[VariableType(typeof(String))]
		[Category("inputs")]
		public VariableOrValueDataType AssetName
		{
			get { return _AssetName; }
			set { _AssetName = value; }
		}
		
		// Setting the name calls IsValid(true) so the empty-name check in RunValidation is
		// re-evaluated at once.
		[VariableType(typeof(FindResourceByNameResult), true, New = true)]
		[Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Category("outputs")]
		public String FindResourceByNameResultVariableName
		{
			get { return _FindResourceByNameResultVariableName; }
			set
			{
				_FindResourceByNameResultVariableName = value;
				this.IsValid(true);
			}
		}	
        // Run casts the resolved value to Int32 and copies it to the proxy's Timeout; the
        // not-empty rule keeps the value from being left blank.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(System.Int32), 10000);
        [Category("Others")]
        [VariableType(typeof(System.Int32), false, false)]
        [LogicBase.Core.Data.DataTypes.VariableOrValueNotEmptyRule]
        public VariableOrValueDataType Timeout
        {
            get
            {
                return _Timeout;
            }
            set
            {
                _Timeout = value;
                IsValid(true);
            }
         }			
		// The proxy's URL and timeout are set before the report call, and the output variable is
		// written only after every row converts, so an exception from the call or the conversion
		// leaves data unchanged.
		public override void Run(LogicBase.Core.Data.IData data)
		{
			if (String.IsNullOrEmpty(FindResourceByNameResultVariableName))
				throw new ArgumentException("FindResourceByNameResultVariableName cannot be empty");
			String nsName = NotificationServerName.GetValue(data) as String;
			if (IsDebugEnabled)
			{
				this.LogDebug(data, "nsName = " + nsName);
			}
			Boolean useHTTPS = (Boolean)UseHTTPS.GetValue(data);
			if (IsDebugEnabled)
			{
				this.LogDebug(data, "overrideDefaultUrl = " + overrideDefaultUrl);
			}
			if (IsDebugEnabled)
			{
				this.LogDebug(data, "Url = " + reportWebserviceUrl);
			}
			// When OverrideDefaultUrl is set, only the proxy's Url is replaced; its other settings
			// from GetWebService stay as they were.
			ReportManagementService rpt = (ReportManagementService)GetWebService(Constants.ReportMgmtWS, data);
			if (overrideDefaultUrl)
			{
				rpt.Url = reportWebserviceUrl;
			}
			// Unboxing throws if Timeout resolves to null or to a value that is not a boxed Int32.
			Int32 timeout = (Int32)Timeout.GetValue(data);
			if (IsDebugEnabled)
			{
				this.LogDebug(data, "Timeout = " + timeout.ToString());
			}
			rpt.Timeout = timeout;
			if (IsDebugEnabled)
			{
				this.LogDebug(data, "Using Url = " + rpt.Url);
			}
			
			XmlNode node = null;
			// BuildReportParams returns null only when AssetName is null, which selects RunReport;
			// otherwise a string such as 'AssetName=PC01' goes to RunReportWithParameters.
			String reportParams = BuildReportParams(data);
			if (String.IsNullOrEmpty(reportParams))
			{
				node = rpt.RunReport(reportGuid);
			}
			else
			{
				node = rpt.RunReportWithParameters(reportGuid, reportParams);
			}
			
			// FillDataSet may return an empty table, in which case ConvertResult yields an empty
			// array and that array is still stored.
			DataTable result = FillDataSet(node);
			FindResourceByNameResult[] array = ConvertResult(result, data);
			data[FindResourceByNameResultVariableName] = array;
		}
		
		// Only the first table is used; a result with no rows section gives an empty table.
		private DataTable FillDataSet(XmlNode node)
		{
			// The node's outer XML is encoded to UTF-8 bytes so DataSet.ReadXml can read it as a
			// stream and infer tables from the repeating elements.
			DataSet set = new DataSet();
			Byte[] buffer = Encoding.UTF8.GetBytes(node.OuterXml);
			MemoryStream stream = new MemoryStream(buffer);
			set.ReadXml(stream);
			if (set.Tables.Count == 0) return new DataTable();
			return set.Tables[0];
		}
		
		// Columns are matched by name, not by position: a column with no matching property is
		// skipped, a property with no column keeps its default, and every row produces one object
		// even if nothing matched.
		private FindResourceByNameResult[] ConvertResult(DataTable result, LogicBase.Core.Data.IData data)
		{
			List<FindResourceByNameResult> results = new List<FindResourceByNameResult>();
			Type resultObjetType = typeof(FindResourceByNameResult);
			if (IsDebugEnabled)
			{
				this.LogDebug(data, String.Format("Properties for type {0}:", "FindResourceByNameResult"));
				foreach(PropertyInfo info in resultObjetType.GetProperties())
				{
					this.LogDebug(data, String.Format("Property is {0}", info.Name));
				}
			}
			foreach(DataRow row in result.Rows)
			{
				FindResourceByNameResult thisResult = new FindResourceByNameResult();
				foreach(DataColumn column in result.Columns)
				{
					// A column 'Asset Type' becomes 'AssetType' and finds that property; a column
					// '_ResourceGuid' becomes 'Field_ResourceGuid' and finds the Guid property of
					// that name.
					String stringValue = GetDotNetName(column.ColumnName, column);
					if (IsDebugEnabled)
					{
					this.LogDebug(data, String.Format("Finding property {0} for column {1}.", stringValue, column.ColumnName));
					}
					// The lookup is case-sensitive because no IgnoreCase flag is given, so a
					// column 'model' does not match Model.
					PropertyInfo prop = resultObjetType.GetProperty(stringValue, BindingFlags.Instance  | BindingFlags.Public);
					if (prop != null)
					{
						Object value = row[column];
						// DBNull is replaced by an empty string, which the String properties
						// accept but the Guid and DateTime properties do not.
						if (Convert.IsDBNull(value))
						{
							value = String.Empty;
							if (IsDebugEnabled)
								this.LogDebug(data, String.Format("Datacolumn {0} was DBNull-using string.Empty", column.ColumnName));
						}
						if (IsDebugEnabled)
						{
							this.LogDebug(data, String.Format("Setting property {0} from datacolumn {1} to value {2}", stringValue, column.ColumnName, value));
						}
						// SetValue does no type conversion, so a value whose type differs from the
						// property's throws; with the flag off, the error is logged and the loop
						// moves on to the next column.
						if (!throwExceptionWhenValuesMismatch)
						{
							try
							{
								prop.SetValue(thisResult, value, null);
							}
							catch(Exception e)
							{
								this.LogError(data, String.Format("Could not set value for column because of exception: {0}", e.Message));
							}
						}
						else
						{
							prop.SetValue(thisResult, value, null);
						}
					}
					else
					{
						if (IsDebugEnabled)
							this.LogDebug(data, String.Format("Unable to find PropertyInfo for field {0}", stringValue));
					}
				}
				results.Add(thisResult);
			}
			return results.ToArray();
		}
		
		/// <summary>
		/// Create a .Net friendly name.
		/// </summary>
		private String GetDotNetName(String name, DataColumn col)
		{
			// first Strip out invalid names
			String returnName = regex.Replace(name, "");
			// A name made only of stripped characters, such as '#', falls back to 'Result_' plus
			// the column ordinal, e.g. 'Result_2' for the third column.
			if (String.IsNullOrEmpty(returnName))
			{
				//then we had no valid characters - use the column ordinal
				returnName = "Result_" + col.Ordinal;
			}
			// then check if first char is not a letter!.
			if (!Char.IsLetter(returnName[0]))
			{
				// A leading digit or underscore gets the prefix, so '_ResourceTypeGuid' becomes
				// 'Field_ResourceTypeGuid'; the 'Result_' fallback starts with a letter and is
				// left as it is.
				returnName = "Field" + returnName;
			}
			return returnName;
		}
		// Formats each parameter as name=value and joins several with commas; String.Format turns
		// an input that resolves to null into 'AssetName='.
		private String BuildReportParams(LogicBase.Core.Data.IData data)
		{
			List<String> parameters = new List<String>();
			if (AssetName != null)
				parameters.Add(String.Format("{0}={1}", "AssetName", AssetName.GetValue(data)));
			if (parameters.Count > 0)
			{
				return String.Join(",", parameters.ToArray());
			}
			else
			{
				return null;
			}
		}
		
		#region IValid Members
		// Only the output variable name is checked here; Run repeats the same check before calling
		// the service.
		protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList reasons = new InvalidReasonsList();
			if (String.IsNullOrEmpty(FindResourceByNameResultVariableName))
				reasons.Add(new InvalidReason(this,
				                              "FindResourceByNameResultVariableName cannot be empty"));
			return reasons.GetInvalidReasons();
		}
		#endregion
		
		#region IStorable Members

		// Each key is read only if present, so a stream without it leaves the field at its
		// initializer value; the keys must match those WriteToStream uses.
		void LogicBase.Framework.IStorable.ReadFromStream(LogicBase.Framework.ObjectReadStream stream)
		{
			base.ReadFromStream(stream);
			// Timeout
			if (stream.ContainsValue("_Timeout"))
			    _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
			// OverrideDefaultUrl
			if (stream.ContainsValue("overrideDefaultUrl"))
				overrideDefaultUrl = stream.GetValue<Boolean>("overrideDefaultUrl");
			// ReportWebserviceUrl
			if (stream.ContainsValue("reportWebserviceUrl"))
				reportWebserviceUrl = stream.GetValue<String>("reportWebserviceUrl");
			// FindResourceByNameResultVariableName
			if (stream.ContainsValue("_FindResourceByNameResultVariableName"))
				_FindResourceByNameResultVariableName = stream.GetValue<String>("_FindResourceByNameResultVariableName");
			// ThrowExceptionOnBadValues
			if (stream.ContainsValue("_throwExceptionWhenValuesMismatch"))
			{
				throwExceptionWhenValuesMismatch = stream.GetBoolean("_throwExceptionWhenValuesMismatch");
			}
			// AssetName
			if (stream.ContainsValue("_AssetName"))
			{
				// A value under _AssetName is a plain string and is wrapped as a literal input; a
				// value under __AssetName is the whole input object and, being read second, wins
				// when both keys exist.
				String strvalue = stream.GetValue<String>("_AssetName");
				_AssetName = new VariableOrValueDataType(typeof(String),
				                                       strvalue);
			}
			if (stream.ContainsValue("__AssetName"))
			{
				_AssetName = stream.GetValue<VariableOrValueDataType>("__AssetName");
			}
		}					

		// Writes base state first, as ReadFromStream reads it first; AssetName goes only under
		// __AssetName, so reading it back uses the second branch.
		void LogicBase.Framework.IStorable.WriteToStream(LogicBase.Framework.ObjectWriteStream stream)
		{
			base.WriteToStream(stream);
			// Timeout
			stream.AddValue("_Timeout", _Timeout);
			//reportWebserviceUrl
			stream.AddValue("reportWebserviceUrl", reportWebserviceUrl);
			// Overridedefaulturl
			stream.AddValue("overrideDefaultUrl",overrideDefaultUrl);
			// findresourcebynameresultvariablename
			stream.AddValue("_FindResourceByNameResultVariableName", _FindResourceByNameResultVariableName);
			// throwExceptionWhenValuesMismatch
			stream.AddValue("_throwExceptionWhenValuesMismatch", throwExceptionWhenValuesMismatch);
			// assetname
			stream.AddValue("__AssetName", _AssetName);
		}						
		#endregion
		#region ISinglePathDataAdded Members

		// Declares the one variable Run writes, using the current
		// FindResourceByNameResultVariableName and FindResourceByNameResult as its type, so the
		// declaration follows any rename.
		public LogicBase.Core.Data.DataDefinition[] GetAddedData()
		{
			DataDefinition[] datadef = new DataDefinition[1];
			datadef[0] = new DataDefinition(this.FindResourceByNameResultVariableName,
			                                typeof(FindResourceByNameResult), 
			                                true);
			return datadef;
		}				
		#endregion
	}
}
