/*
 * Runs a fixed report on a report-management web service with an asset name as its parameter and
 * stores the returned rows in a workflow variable as an array of FindResourceByNameResult. The
 * flow matches the other report components: Run configures the proxy, BuildReportParams builds the
 * parameter string, FillDataSet parses the XML, and ConvertResult maps columns onto properties
 * through GetDotNetName. This component can also give the proxy an empty WebProxy. Run guards the
 * conversion with a try/catch, so throwExceptionWhenValuesMismatch governs both per-value
 * assignment errors and any other failure while storing the result.
 * FindResourceByNameResultDataHandler declares how the workflow data layer creates and recognises
 * the result type.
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
	/// The attributes group member categories into designer pages in the order Configuration,
	/// Advanced, Params Usage, Notification Server, Settings; the Timeout and
	/// DisableWebProxyDetection members use the "Others" category, which is shown on the Advanced
	/// page.
	/// </summary>
	[LogicBase.Core.PropertySheets.PropertyPageJoin("Configuration", new string[] {"relative url", "headers", "inputs", "outputs"})]
	[ComponentCategory("Alvovio.Service Desk.Notification Server Reports")]
	[LogicBase.Core.Licensing.New.Attributes.ServiceContext("ServiceDesk")]
	[LogicBase.Core.PropertySheets.PropertyPageJoin("Advanced", new string[] {"Others"})]
	[LogicBase.Core.PropertySheets.PropertyPageJoin("Params Usage", new string[] {"input params", "output params"})]
	[LogicBase.Core.PropertySheets.PropertyPageOrder(new string[] {"Configuration", "Advanced", "Params Usage", "Notification Server", "Settings"})]
	[ComponentImage("BrarezaComponent.png", typeof(BaseBrarezaSinglePathWSComponent))]
	public class FindResourceByName: BaseBrarezaSinglePathWSComponent, IStorable, ISinglePathDataAdded, LogicBase.Core.ISinglePathComponent, LogicBase.Core.IOrchestrationComponent, LogicBase.Framework.IValidWithNofication, LogicBase.Framework.IValid
	{
		
		// Report identifier passed unchanged to RunReport or RunReportWithParameters.
		const string reportGuid 								= "f5616a33-5026-44dd-a5d6-8808926933b8";
		
		bool 			overrideDefaultUrl					= false;		
		// Takes effect only when overrideDefaultUrl is true; otherwise the URL from GetWebService
		// is kept.
		string 		reportWebserviceUrl 				= "http://192.168.20.189/brareza/asdk.ns/ReportManagementService.asmx";
		
		// When true, ConvertResult logs and then rethrows assignment errors, and the catch in Run
		// rethrows them as well. When false, assignment errors are only logged, and any other
		// failure in conversion or storage is swallowed.
		[Category("Error Handling")]
		bool			throwExceptionWhenValuesMismatch 	= false;
		
		// Any character outside ASCII letters, digits and underscore; GetDotNetName removes these
		// when turning a column name into a property name.
		Regex regex = new Regex(@"[^a-zA-Z0-9_]");

		// The default is an empty string, so BuildReportParams still produces "AssetName=" and the
		// parameterised call is made.
		VariableOrValueDataType		_AssetName				= new VariableOrValueDataType(typeof(string), "");

		string						_FindResourceByNameResultVariableName	="FindResourceByNameResult";
		// Resolved and cast to int in Run, then assigned to service.Timeout.
		VariableOrValueDataType		_Timeout				= new VariableOrValueDataType(typeof(int), 10000);
		// Defaults to true, so unless changed the proxy of the service call is cleared on every
		// run.
		VariableOrValueDataType		_DisableWebProxyDetection = new VariableOrValueDataType(typeof(bool), true);

		#region Constructors and Properties

		public FindResourceByName()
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
	public VariableOrValueDataType AssetName
	{
		get
		{
			return _AssetName;
		}
		set
		{
			_AssetName=value;
		}
	}


	// Changing the name re-runs validation, which rejects an empty name.
	[Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
	[Category("outputs")]
	[VariableType(typeof(FindResourceByNameResult), true, New=true)]
	public string FindResourceByNameResultVariableName
	{
		get
		{
			return _FindResourceByNameResultVariableName;
		}
		set
		{
			_FindResourceByNameResultVariableName=value;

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
	
	// Run casts the resolved value to bool, so a bound variable must produce a bool.
	[Category("Others")]
	[VariableType(typeof(bool), false, false)]
	[VariableOrValueNotEmptyRuleAttribute()]
	public VariableOrValueDataType DisableWebProxyDetection 
	{
		get 
		{
			return _DisableWebProxyDetection;
		}
		set
		{
			_DisableWebProxyDetection=value;
			IsValid(true);
		}
	}
	#endregion

	#region Component to be run once per path at the start of the path
		
	// Proxy settings (URL, web proxy, timeout) are applied before the report call. The result
	// variable is assigned only if the whole array converts, so a failure leaves it unchanged.
	public override void Run(IData data)
		{
			// Ensure we have a variables that we need to mark up
			if (string.IsNullOrEmpty(FindResourceByNameResultVariableName) )
				throw new ArgumentException("FindResourceByNameResultVariableName cannot be empty");
			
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

			// The base class builds the proxy; the code below only overrides its URL, proxy and
			// timeout.
			ReportManagementService service = (ReportManagementService)GetWebService(Constants.ReportMgmtWS7, data);
			
			#region Set Url
			
			if (overrideDefaultUrl)
			{
				service.Url = reportWebserviceUrl;
			}

			// An empty WebProxy sends this service call directly, leaving the process-wide default
			// proxy untouched.
			if(_DisableWebProxyDetection != null && (bool)_DisableWebProxyDetection.GetValue(data))
			{
				service.Proxy = new System.Net.WebProxy();
			}

			#endregion
			
			#region Set Timeout
			
			// A value that does not unbox to int throws InvalidCastException here, before any
			// request is sent.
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
			
			// Only a null AssetName property leads to RunReport without parameters; otherwise at
			// least "AssetName=" is sent.
			string reportParams = BuildReportParams(data);

			if (string.IsNullOrEmpty(reportParams))
			{
				resultsNode = service.RunReport(reportGuid);	
			}
			else
			{
				resultsNode = service.RunReportWithParameters(reportGuid, reportParams);
			}
			
			// No tables in the response gives an empty DataTable, which converts to an empty
			// array.
			DataTable results = FillDataSet(resultsNode);

			// Unless ThrowExceptionOnBadValues is set, any failure while converting or storing the
			// result is swallowed, so the output variable is simply left unset.
			try
			{
				FindResourceByNameResult[] newData = ConvertResult(results, data);

				data[FindResourceByNameResultVariableName] = newData;
			}
			catch
			{
				if (throwExceptionWhenValuesMismatch)
					throw;
			}
		}

		// Serialises the node to UTF-8 and parses it with DataSet.ReadXml, which infers tables
		// from the element structure; only the first table is used.
		private DataTable FillDataSet(XmlNode node)
		{
			DataSet ds = new DataSet();
			byte[] bytesContent = Encoding.UTF8.GetBytes(node.OuterXml);
			MemoryStream stream = new MemoryStream(bytesContent);
			ds.ReadXml(stream);
			if (ds.Tables.Count == 0) return new DataTable();
			return ds.Tables[0];
		}

		// Creates one FindResourceByNameResult per row and assigns each column whose sanitised
		// name matches a public instance property. Unmatched columns are logged in debug mode and
		// skipped, and unmatched properties keep their defaults, such as DateTime.MinValue for
		// LastBarcodeScan.
		private FindResourceByNameResult[] ConvertResult(DataTable result, IData data)
		{
			List<FindResourceByNameResult> items = new List<FindResourceByNameResult>();

			Type t = typeof(FindResourceByNameResult);

			if (this.IsDebugEnabled)
			{
				LogDebug(data, string.Format("Properties for type {0}:", "FindResourceByNameResult"));
				foreach (PropertyInfo pi in t.GetProperties())
				{
					LogDebug(data, string.Format("Property is {0}", pi.Name));

				}
			}


			foreach (DataRow r in result.Rows)
			{
				FindResourceByNameResult newResult = new FindResourceByNameResult();

				foreach (DataColumn col in result.Columns)
				{
					// For example, "Serial Number" gives SerialNumber, and "_ResourceTypeGuid"
					// gives Field_ResourceTypeGuid.
					string dotNetName = GetDotNetName(col.ColumnName, col);

					if (this.IsDebugEnabled)
					{
						LogDebug(data, string.Format("Finding property {0} for column {1}.", dotNetName, col.ColumnName));
					}


					// The lookup is case-sensitive because BindingFlags.IgnoreCase is not
					// included.
					PropertyInfo pi2 = t.GetProperty(dotNetName, BindingFlags.Public | BindingFlags.Instance);

					if (pi2 != null)
					{
						object newValue = r[col];

						// Null cells become empty strings. SetValue does no type conversion, so a
						// string assigned to a Guid or DateTime property throws and is handled by
						// the branches below.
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

						// In this mode the failure is logged, the property keeps its default and
						// the remaining columns are still processed.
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
							// The error is logged before the rethrow so the message reaches the
							// log even though Run will rethrow it again.
							try{
							pi2.SetValue(newResult, newValue, null);
							}
							catch (Exception x)
							{
								LogError(data, string.Format("Could not set value for column because of exception: {0}", x.Message));
								throw;
							}
						}
					}
					else
					{
						if (this.IsDebugEnabled)
							LogDebug(data, string.Format("Unable to find PropertyInfo for field {0}", dotNetName));
					}

				}
				// Added even if no property was set, so the array keeps one entry per row.
				items.Add(newResult);
			}
			return items.ToArray();

		}

		// Removes disallowed characters, substitutes "Result_" plus the column ordinal when
		// nothing is left, and prefixes "Field" when the name does not start with a letter. For
		// example, "%" at ordinal 3 gives "Result_3", and "2nd" gives "Field2nd".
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

		// Returns comma-joined name=value pairs for RunReportWithParameters, or null when no
		// parameter is present.
		private string BuildReportParams(IData data)
		{
			List<string> p=new List<string>();

			if (AssetName != null) p.Add(String.Format("{0}={1}", "AssetName", AssetName.GetValue(data)));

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

	// The only rule is a non-empty output variable name, matching the check at the top of Run.
	protected override InvalidReason[] RunValidation()
	{
		InvalidReasonsList reasons = new InvalidReasonsList(); 
		
		if (String.IsNullOrEmpty(FindResourceByNameResultVariableName))
			reasons.Add(new InvalidReason(this, "FindResourceByNameResultVariableName cannot be empty"));
		
		return reasons.GetInvalidReasons();
	}

	#region Storage
	// Reads each setting only when its key exists, so data saved before a key was added keeps the
	// field's initial value; for DisableWebProxyDetection that initial value is true.
	void IStorable.ReadFromStream(ObjectReadStream stream)
	{
		base.ReadFromStream(stream);

		if (stream.ContainsValue("_Timeout"))_Timeout =  (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
		
		if (stream.ContainsValue("overrideDefaultUrl"))
			overrideDefaultUrl = stream.GetValue<bool>("overrideDefaultUrl");
		
		if (stream.ContainsValue("reportWebserviceUrl"))
			reportWebserviceUrl = stream.GetValue<string>("reportWebserviceUrl");

		if (stream.ContainsValue("_FindResourceByNameResultVariableName"))
			_FindResourceByNameResultVariableName = stream.GetValue<string>("_FindResourceByNameResultVariableName");
		
		if (stream.ContainsValue("_throwExceptionWhenValuesMismatch"))
		{
			throwExceptionWhenValuesMismatch = stream.GetBoolean("_throwExceptionWhenValuesMismatch");
		}
		

	if (stream.ContainsValue("__AssetName"))
	{
		_AssetName = stream.GetValue<VariableOrValueDataType>("__AssetName");
	}
	if (stream.ContainsValue("_DisableWebProxyDetection"))
	{
		_DisableWebProxyDetection = stream.GetValue<VariableOrValueDataType>("_DisableWebProxyDetection");
	}
	}

	// The keys must match those read in ReadFromStream; a mismatch would reset that setting to its
	// default on reload.
	void IStorable.WriteToStream(ObjectWriteStream stream)
	{
		base.WriteToStream(stream);

		stream.AddValue("_Timeout", _Timeout);
		stream.AddValue("reportWebserviceUrl", reportWebserviceUrl);
		stream.AddValue("overrideDefaultUrl", overrideDefaultUrl);
		stream.AddValue("_FindResourceByNameResultVariableName", _FindResourceByNameResultVariableName);
		stream.AddValue("_throwExceptionWhenValuesMismatch", throwExceptionWhenValuesMismatch);


	stream.AddValue("__AssetName", _AssetName);
	stream.AddValue("_DisableWebProxyDetection", _DisableWebProxyDetection);
	}
	#endregion

	#region Component Data
	// Declares one output variable, named by FindResourceByNameResultVariableName and typed as
	// FindResourceByNameResult.
	public LogicBase.Core.Data.DataDefinition[] GetAddedData()
	{
		DataDefinition[] data=new DataDefinition[1];
		data[0]=new DataDefinition(this.FindResourceByNameResultVariableName, typeof(FindResourceByNameResult), true);
		return data;
	}
	#endregion
	}

#region Result Class
	/// <summary>
	/// Target of the reflection mapping in ConvertResult; each property name must equal a sanitised
	/// column name exactly, case included.
	/// </summary>
	[Serializable]
	public class FindResourceByNameResult
	{
		#region Fields
		private Guid m_Field_ResourceGuid;
		private Guid m_Field_ResourceTypeGuid;
		private Guid m_Field_AssetStatusGuid;
		private string m_AssetType;
		private string m_Status;
		private string m_Manufacturer;
		private string m_Model;
		private string m_SerialNumber;
		private string m_SystemNumber;
		private string m_Barcode;
		/// <summary>
		/// A non-nullable DateTime, so a row without this column leaves DateTime.MinValue, and an
		/// empty-string cell cannot be assigned to it.
		/// </summary>
		private System.DateTime m_LastBarcodeScan;
		private string m_AssetTag;
		private string m_Name;
		#endregion
		
		#region Public Methods

		public FindResourceByNameResult()
		{
		}

		#endregion

		#region Public Properties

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
		
		public Guid Field_ResourceTypeGuid
		{
			get
			{
				return m_Field_ResourceTypeGuid;
			}
			set
			{
				m_Field_ResourceTypeGuid = value;
			}
		}
		
		public Guid Field_AssetStatusGuid
		{
			get
			{
				return m_Field_AssetStatusGuid;
			}
			set
			{
				m_Field_AssetStatusGuid = value;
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
		
		public string Status
		{
			get
			{
				return m_Status;
			}
			set
			{
				m_Status = value;
			}
		}
		
		public string Manufacturer
		{
			get
			{
				return m_Manufacturer;
			}
			set
			{
				m_Manufacturer = value;
			}
		}
		
		public string Model
		{
			get
			{
				return m_Model;
			}
			set
			{
				m_Model = value;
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
		
		public string Barcode
		{
			get
			{
				return m_Barcode;
			}
			set
			{
				m_Barcode = value;
			}
		}

		public System.DateTime LastBarcodeScan
		{
			get
			{
				return m_LastBarcodeScan;
			}
			set
			{
				m_LastBarcodeScan = value;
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
		
		#endregion

		#region Overridden methods

		/// <summary>
		/// Outputs a header line and then one "Name = value" line for each public property,
		/// discovered by reflection.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("FindResourceByNameResult : ").AppendLine();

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

#region DataHandler Class
	/// <summary>
	/// Tells the workflow data layer how to handle FindResourceByNameResult values: which type it
	/// accepts, how to create a new value and which type it represents.
	/// </summary>
	public class FindResourceByNameResultDataHandler : LogicBase.Core.Data.AbstractDataHandler, LogicBase.Core.Data.IMultipleValueDataHandler
	{

		/// <summary>
		/// Accepts only the exact type; a derived type or an array of results returns false.
		/// </summary>
		protected override bool CanConvertFrom(Type type)
		{
			if (type.Equals( typeof(FindResourceByNameResult) ))
				return true;
			else 
				return false;
		}

		/// <summary>
		/// Returns an empty array when array is true; otherwise it returns a single result whose
		/// properties are at their defaults.
		/// </summary>
		public override object CreateNew(bool array)
		{
			if(array)
				return new FindResourceByNameResult[]{};
			else
				return new FindResourceByNameResult();
		}

		public override Type DataType
		{
			get {
				return typeof(FindResourceByNameResult);
			}
		}

	}	
	#endregion
}
