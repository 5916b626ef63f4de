/*
 * Runs a fixed report on a report-management web service, filtered by a location, and stores the
 * rows it returns in a workflow variable as an array of AssetsByLocationResult. Run gets the
 * service proxy, applies the optional URL override and the timeout, and sends the parameter string
 * from BuildReportParams. FillDataSet then turns the returned XML into a DataTable. ConvertResult
 * copies each column onto the result property whose name GetDotNetName derives from the column
 * name. The throwExceptionWhenValuesMismatch flag decides whether a value that cannot be assigned
 * stops the run or is only logged, and the IStorable methods save and reload every setting under
 * matching keys.
 */
using System;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using Alvovio.Workflow.Core;
using Alvovio.Workflow.Core.ReportMgmtWS7;
using System.ComponentModel;
using LogicBase.Framework;
using System.Data;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Text;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities.PropertySheets;
using System.Text.RegularExpressions;
using Alvovio.Workflow.Core.DAL;
using System.Xml;

namespace SD.Components.NotificationServer7Reports
{
	/// <summary>
	/// The PropertyPageJoin and PropertyPageOrder attributes group the Category names used on the
	/// members below into property pages: "relative url", "inputs" and "outputs" go under
	/// Configuration, and "Others" goes under Advanced.
	/// </summary>
	[LogicBase.Core.PropertySheets.PropertyPageJoin("Configuration", new string[] {"relative url", "headers", "inputs", "outputs"})]
	[ComponentCategory("Alvovio.Service Desk.Notification Server Reports")]
	[LogicBase.Core.Licensing.New.Attributes.ServiceContext("ServiceDesk")]
	[LogicBase.Core.PropertySheets.PropertyPageJoin("Advanced", new string[] {"Others"})]
	[LogicBase.Core.PropertySheets.PropertyPageJoin("Params Usage", new string[] {"input params", "output params"})]
	[LogicBase.Core.PropertySheets.PropertyPageOrder(new string[] {"Configuration", "Advanced", "Params Usage", "Notification Server", "Settings"})]
	[ComponentImage("BrarezaComponent.png", typeof(BaseBrarezaSinglePathWSComponent))]
	public class AssetsByLocation: BaseBrarezaSinglePathWSComponent, IStorable, ISinglePathDataAdded, LogicBase.Core.ISinglePathComponent, LogicBase.Core.IOrchestrationComponent, LogicBase.Framework.IValidWithNofication, LogicBase.Framework.IValid
	{
		
		// Identifies the report on the service and is passed unchanged to both RunReport and
		// RunReportWithParameters.
		const string reportGuid 								= "8e05b836-d1e6-4c6e-83c1-1c3fc8067fe0";
		
		bool 			overrideDefaultUrl					= false;		
		// Run assigns this to the proxy only when overrideDefaultUrl is true; otherwise the proxy
		// keeps the URL that GetWebService gave it.
		string 		reportWebserviceUrl 				= "http://10.113.0.71/brareza/asdk.ns/ReportManagementService.asmx";
		
		// When false, ConvertResult logs a failed property assignment and carries on; when true,
		// the exception leaves Run before the output variable is written.
		[Category("Error Handling")]
		bool			throwExceptionWhenValuesMismatch 	= false;
		
		// Matches every character that is not an ASCII letter, digit or underscore, so that
		// GetDotNetName can delete those characters when it turns a column name into a property
		// name.
		Regex regex = new Regex(@"[^a-zA-Z0-9_]");

		VariableOrValueDataType		_LocationId				= new VariableOrValueDataType(typeof(string), "fc3e4f52-58ed-40cc-b43a-0b8f84677aee");

		string						_AssetsByLocationResultVariableName	="AssetsByLocationResult";
		// Run casts the resolved value straight to int and assigns it to service.Timeout, so a
		// variable bound here must produce an int.
		VariableOrValueDataType		_Timeout				= new VariableOrValueDataType(typeof(int), 10000);

		#region Constructors and Properties

		public AssetsByLocation()
		{
		}
		
		[System.ComponentModel.Category("relative url")]
		[PropertyIndex(0)]
		[DefaultValue(false)]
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

		[HideIfValueIs("OverrideDefaultUrl", false)]
		[System.ComponentModel.Category("relative url")]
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

		public bool ThrowExceptionOnBadValues
		{
			get
			{
				return throwExceptionWhenValuesMismatch;
			}
			set
			{
				throwExceptionWhenValuesMismatch = value;
			}
		}
		

		#endregion
		

	#region Input/Output properties
	[Category("inputs")]
	[VariableType(typeof(string))]
	public VariableOrValueDataType LocationId
	{
		get
		{
			return _LocationId;
		}
		set
		{
			_LocationId=value;
		}
	}


	// The setter re-runs validation so that RunValidation can flag an empty name as soon as it is
	// set.
	[Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
	[Category("outputs")]
	[VariableType(typeof(AssetsByLocationResult), true, New=true)]
	public string AssetsByLocationResultVariableName
	{
		get
		{
			return _AssetsByLocationResultVariableName;
		}
		set
		{
			_AssetsByLocationResultVariableName=value;

			// call validation
			IsValid(true);
		}
	}

	
	
	
	[Category("Others")]
	[VariableType(typeof(Int32), false, false)]
	[VariableOrValueNotEmptyRuleAttribute()]
	public VariableOrValueDataType Timeout 
	{
		get 
		{
			return _Timeout;
		}
		set
		{
			_Timeout=value;

			// call validation
			IsValid(true);
		}
	}
	#endregion

	#region Component to be run once per path at the start of the path
		
	// The order matters: the URL override and the timeout must be set on the proxy before the
	// report call, and the output is written only after every row has converted.
	public override void Run(IData data)
		{
			// Ensure we have a variables that we need to mark up
			if (string.IsNullOrEmpty(AssetsByLocationResultVariableName) )
				throw new ArgumentException("AssetsByLocationResultVariableName cannot be empty");
			
			string nsName = NotificationServerName.GetValue(data) as string;
			
			if (this.IsDebugEnabled)
			{
				LogDebug(data, "nsName = " + nsName );
			}

			bool useHTTPS = (bool)UseHTTPS.GetValue(data);

			if (this.IsDebugEnabled)
			{
				LogDebug(data, "overrideDefaultUrl = " + overrideDefaultUrl);
			}

			if (this.IsDebugEnabled)
			{
				LogDebug(data, "Url = " + reportWebserviceUrl );
			}

			// The base class creates the proxy; the settings below only adjust it for this call.
			ReportManagementService service = (ReportManagementService)GetWebService(Constants.ReportMgmtWS7, data);
			
			#region Set Url
			
			if (overrideDefaultUrl)
			{
				service.Url = reportWebserviceUrl;
			}

			#endregion
			
			#region Set Timeout
			
			// Unboxing with (int) throws InvalidCastException if the value resolves to any other
			// type, such as a string "10000".
			int timeout = (int)Timeout.GetValue(data);
			if (this.IsDebugEnabled)
			{
				LogDebug(data, "Timeout = " + timeout.ToString());
			}

			service.Timeout = timeout;
			
			#endregion
			
			if (this.IsDebugEnabled)
			{
				LogDebug(data, "Using Url = " + service.Url);
			}
			
			XmlNode resultsNode = null;
			
			// LocationId is non-null by default, so the string is at least "LocationId=", and
			// RunReport without parameters is used only when the LocationId property has been set
			// to null.
			string reportParams = BuildReportParams(data);

			if (string.IsNullOrEmpty(reportParams))
			{
				resultsNode = service.RunReport(reportGuid);	
			}
			else
			{
				resultsNode = service.RunReportWithParameters(reportGuid, reportParams);
			}
			
			// The zero-table case yields an empty DataTable, and ConvertResult then returns an
			// empty array, so the variable is still assigned.
			DataTable results = FillDataSet(resultsNode);

			AssetsByLocationResult[] newData = ConvertResult(results, data);

			data[AssetsByLocationResultVariableName] = newData;
		}

		// Serialises the node to UTF-8 bytes and lets DataSet.ReadXml infer a schema from them;
		// repeated child elements become rows of a table, and only the first table is returned.
		private DataTable FillDataSet(XmlNode node)
		{
			DataSet ds = new DataSet();
			byte[] bytesContent = Encoding.UTF8.GetBytes(node.OuterXml);
			MemoryStream stream = new MemoryStream(bytesContent);
			ds.ReadXml(stream);
			if (ds.Tables.Count == 0) return new DataTable();
			return ds.Tables[0];
		}

		// Builds one result object per row. For each column it looks up a public instance property
		// named by GetDotNetName and assigns the cell value by reflection. Columns with no
		// matching property are skipped, and properties with no matching column keep their
		// defaults (null for strings, Guid.Empty for Guids).
		private AssetsByLocationResult[] ConvertResult(DataTable result, IData data)
		{
			List<AssetsByLocationResult> items = new List<AssetsByLocationResult>();

			Type t = typeof(AssetsByLocationResult);

			if (this.IsDebugEnabled)
			{
				// Debug-only listing of the target type's properties, useful for comparing them
				// with the column names logged below.
				LogDebug(data, string.Format("Properties for type {0}:", "AssetsByLocationResult"));
				foreach (PropertyInfo pi in t.GetProperties())
				{
					LogDebug(data, string.Format("Property is {0}", pi.Name));

				}
			}


			foreach (DataRow r in result.Rows)
			{
				AssetsByLocationResult newResult = new AssetsByLocationResult();

				foreach (DataColumn col in result.Columns)
				{
					// For example, a column "Asset Name" maps to AssetName, and "_ResourceGuid"
					// maps to Field_ResourceGuid.
					string dotNetName = GetDotNetName(col.ColumnName, col);

					if (this.IsDebugEnabled)
					{
						LogDebug(data, string.Format("Finding property {0} for column {1}.", dotNetName, col.ColumnName));
					}


					// Without BindingFlags.IgnoreCase the lookup is case-sensitive, so a column
					// "assetname" finds no property.
					PropertyInfo pi2 = t.GetProperty(dotNetName, BindingFlags.Public | BindingFlags.Instance);

					if (pi2 != null)
					{
						object newValue = r[col];

						// A null cell becomes an empty string. A string property accepts it, but
						// SetValue does not convert types, so assigning it to a Guid or DateTime
						// property throws and is handled by the branch below.
						if (Convert.IsDBNull(newValue))
						{
							newValue = string.Empty;
							if (this.IsDebugEnabled)
								LogDebug(data, string.Format("Datacolumn {0} was DBNull-using string.Empty", col.ColumnName));
						}


						if (this.IsDebugEnabled)
						{
							LogDebug(data, string.Format("Setting property {0} from datacolumn {1} to value {2}", dotNetName, col.ColumnName, newValue));
						}

						// Only the error message is logged here, and the property keeps its
						// default, so one bad cell does not drop the row.
						if (!throwExceptionWhenValuesMismatch)
						{
							try
							{
								pi2.SetValue(newResult, newValue, null);
							}
							catch (Exception x)
							{
								LogError(data, string.Format("Could not set value for column because of exception: {0}", x.Message));
							}
						}
						else
						{
							pi2.SetValue(newResult, newValue, null);
						}
					}
					else
					{
						if (this.IsDebugEnabled)
							LogDebug(data, string.Format("Unable to find PropertyInfo for field {0}", dotNetName));
					}

				}
				// The object is added even when no column matched any property, so the array
				// length always equals the row count.
				items.Add(newResult);
			}
			return items.ToArray();

		}

		// Strips disallowed characters, falls back to an ordinal name and prefixes "Field" when
		// needed. Examples: "#" in column 0 becomes "" and then "Result_0"; "1st" becomes
		// "Field1st".
		private string GetDotNetName(string name, DataColumn col)
		{

			string newName = regex.Replace(name, "");

			// if newName is empty, give it a name based on the ordinal position
			if (string.IsNullOrEmpty(newName))
			{
				newName = "Result_" + col.Ordinal;
			}

			// if the first char is not a letter, add Field to the front
			if (!Char.IsLetter(newName[0]))
			{
				newName = "Field" + newName;
			}
			return newName;
		}

		// Produces comma-separated name=value pairs for RunReportWithParameters, or null when
		// there are none; the value is formatted with String.Format, so a null value gives
		// "LocationId=".
		private string BuildReportParams(IData data)
		{
			List<string> p=new List<string>();

			if (LocationId != null) p.Add(String.Format("{0}={1}", "LocationId", LocationId.GetValue(data)));

			if (p.Count > 0)
			{
				return String.Join(",", p.ToArray());
			}
			else
			{
				return null;
			}
		}
		#endregion

	// Checks only the output variable name, the same condition Run enforces with an
	// ArgumentException.
	protected override InvalidReason[] RunValidation()
	{
		InvalidReasonsList reasons = new InvalidReasonsList(); 
		
		if (String.IsNullOrEmpty(AssetsByLocationResultVariableName))
			reasons.Add(new InvalidReason(this, "AssetsByLocationResultVariableName cannot be empty"));
		
		return reasons.GetInvalidReasons();
	}

	#region Storage
	// Each key is read only if it is present, so data saved without a key leaves that field at its
	// initial value. The keys must stay identical to those in WriteToStream.
	void IStorable.ReadFromStream(ObjectReadStream stream)
	{
		base.ReadFromStream(stream);

		if (stream.ContainsValue("_Timeout"))_Timeout =  (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
		
		if (stream.ContainsValue("overrideDefaultUrl"))
			overrideDefaultUrl = stream.GetValue<bool>("overrideDefaultUrl");
		
		if (stream.ContainsValue("reportWebserviceUrl"))
			reportWebserviceUrl = stream.GetValue<string>("reportWebserviceUrl");

		if (stream.ContainsValue("_AssetsByLocationResultVariableName"))
			_AssetsByLocationResultVariableName = stream.GetValue<string>("_AssetsByLocationResultVariableName");
		
		if (stream.ContainsValue("_throwExceptionWhenValuesMismatch"))
		{
			throwExceptionWhenValuesMismatch = stream.GetBoolean("_throwExceptionWhenValuesMismatch");
		}
		

	if (stream.ContainsValue("__LocationId"))
	{
		_LocationId = stream.GetValue<VariableOrValueDataType>("__LocationId");
	}
	}

	// Writes every setting that ReadFromStream restores. Renaming a key here without doing the
	// same there would silently reset that setting on the next load.
	void IStorable.WriteToStream(ObjectWriteStream stream)
	{
		base.WriteToStream(stream);

		stream.AddValue("_Timeout", _Timeout);
		stream.AddValue("reportWebserviceUrl", reportWebserviceUrl);
		stream.AddValue("overrideDefaultUrl", overrideDefaultUrl);
		stream.AddValue("_AssetsByLocationResultVariableName", _AssetsByLocationResultVariableName);
		stream.AddValue("_throwExceptionWhenValuesMismatch", throwExceptionWhenValuesMismatch);


	stream.AddValue("__LocationId", _LocationId);
	}
	#endregion

	#region Component Data
	// Declares the single variable this component adds to the workflow data: the name set in
	// AssetsByLocationResultVariableName, typed as AssetsByLocationResult.
	public LogicBase.Core.Data.DataDefinition[] GetAddedData()
	{
		DataDefinition[] data=new DataDefinition[1];
		data[0]=new DataDefinition(this.AssetsByLocationResultVariableName, typeof(AssetsByLocationResult), true);
		return data;
	}
	#endregion
	}

	#region Result Class
	/// <summary>
	/// ConvertResult fills these properties by reflection, so each property name must equal the
	/// sanitised name of a report column, case included.
	/// </summary>
	[Serializable]
	public class AssetsByLocationResult
	{
		#region Fields
		private string m_AssetName;
		private Guid m_Field_ResourceGuid;
		private string m_AssetType;
		private string m_AssetTag;
		private string m_Location;
		private string m_SerialNumber;
		private string m_SystemNumber;
		#endregion
		
		#region Public Methods

		public AssetsByLocationResult()
		{
		}

		#endregion

		#region Public Properties

		public string AssetName
		{
			get
			{
				return m_AssetName;
			}
			set
			{
				m_AssetName = value;
			}
		}
		
		/// <summary>
		/// Filled from a column named "_ResourceGuid" or "Field_ResourceGuid", because
		/// GetDotNetName prefixes "Field" when the first character is not a letter.
		/// </summary>
		public Guid Field_ResourceGuid
		{
			get
			{
				return m_Field_ResourceGuid;
			}
			set
			{
				m_Field_ResourceGuid = value;
			}
		}
		
		public string AssetType
		{
			get
			{
				return m_AssetType;
			}
			set
			{
				m_AssetType = value;
			}
		}
		
		public string AssetTag
		{
			get
			{
				return m_AssetTag;
			}
			set
			{
				m_AssetTag = value;
			}
		}
		
		public string Location
		{
			get
			{
				return m_Location;
			}
			set
			{
				m_Location = value;
			}
		}
		
		public string SerialNumber
		{
			get
			{
				return m_SerialNumber;
			}
			set
			{
				m_SerialNumber = value;
			}
		}

		public string SystemNumber
		{
			get
			{
				return m_SystemNumber;
			}
			set
			{
				m_SystemNumber = value;
			}
		}
		
		#endregion

		#region Overridden methods

		/// <summary>
		/// Writes a header line followed by one "Name = value" line per public property, found by
		/// reflection, so properties added later appear without changes here.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("AssetsByLocationResult : ").AppendLine();

			Type type = this.GetType();
			foreach (PropertyInfo field in type.GetProperties())
			{
				sb.AppendFormat("{0} = {1}", field.Name, field.GetValue(this, null))
					.AppendLine();
			}

			return sb.ToString();
		}

		#endregion
	}
#endregion
}
