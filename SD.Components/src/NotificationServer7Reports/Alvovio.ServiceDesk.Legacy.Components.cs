/*
 * Defines two workflow components that each run one fixed report through the report management web
 * service and turn its rows into typed records stored in a workflow variable. It also defines the
 * record classes and the data handlers for those records. Run gets the service proxy, may replace
 * its URL and proxy, sets its timeout and runs the report by GUID. FillDataSet loads the returned
 * XML into a DataTable, and ConvertResult maps each column to a public property through the
 * cleaned name from GetDotNetName. The two components share the same logic and differ in report
 * GUID, output variable name and record type.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using System.Data;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Framework;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities.PropertySheets;
using Alvovio.Workflow.Core;
using Alvovio.Workflow.Core.ReportMgmtWS7;
using System.ComponentModel;
using System.Drawing.Design;
using System.Text;
using System.Xml;
using System.Web.Services.Protocols;
using System.Text.RegularExpressions;
using System.Net;
using System.IO;

namespace SD.Components.NotificationServer7Reports
{
    /// <summary>
    /// Component that runs one fixed report and writes its rows to the workflow variable named by
    /// GetAllBusinessServicesResultVariableName as an array of GetAllBusinessServicesResult.
    /// Settings are saved through IStorable, and the output is declared through
    /// ISinglePathDataAdded.
    /// </summary>
    [ComponentImage(typeof(BaseAltirisSinglePathWSComponent), "AltirisComponent.png")]		
    [ComponentCategory("Alvovio 7.Platform.Reporting.Reports")]
    [PropertyPageJoin("Configuration", "relative url", "headers", "inputs", "outputs")]
    [PropertyPageJoin("Advanced", "Others")]
    [PropertyPageJoin("Params Usage", "input params", "output params")]

    [PropertyPageOrder("Configuration","Advanced","Params Usage","Notification Server","Settings")]


   public class GetAllBusinessServices: BaseAltirisSinglePathWSComponent, IStorable, ISinglePathDataAdded
   
	{
		/// <summary>
		/// Report identifier passed to RunReport or RunReportWithParameters. It selects which
		/// report the service runs, so the columns returned must match the properties of
		/// GetAllBusinessServicesResult.
		/// </summary>
		const string reportGuid = "88d8a3e7-82cd-4bc6-8004-fbd5aa975b81";

        /// <summary>
        /// When true, Run replaces the proxy URL that GetWebService set up with
        /// ReportWebserviceUrl. When false, the URL field is ignored and is hidden in the property
        /// sheet.
        /// </summary>
        private bool overrideDefaultUrl = false;
        [Category("relative url")]
        [DefaultValue( false )]
        [PropertyIndex(0)]
        public bool OverrideDefaultUrl
        {
            get { return overrideDefaultUrl; }
            set { overrideDefaultUrl = value; }
        }

        /// <summary>
        /// Used only when OverrideDefaultUrl is true. Run assigns it to proxy.Url after the proxy
        /// has been created.
        /// </summary>
        private string reportWebserviceUrl = "http://ns-server.example/altiris/asdk.ns/ReportManagementService.asmx";
        [HideIfValueIs("OverrideDefaultUrl", false)]
        [Category("relative url")]        
        public string ReportWebserviceUrl
        {
            get { return reportWebserviceUrl; }
            set { reportWebserviceUrl = value; }
        }

		[Category("Error Handling")]
		private bool throwExceptionWhenValuesMismatch;
        /// <summary>
        /// Chooses how mapping failures are handled. When false, a property that can't be set is
        /// logged and left at its default. When true, the exception goes up through ConvertResult
        /// and Run.
        /// </summary>
        public bool ThrowExceptionOnBadValues
        {
            get { return throwExceptionWhenValuesMismatch; }
            set { throwExceptionWhenValuesMismatch = value; }
        }

        /// <summary>
        /// Matches every character outside ASCII letters, digits and underscore. GetDotNetName
        /// deletes these matches to turn a column name into a property name.
        /// </summary>
        private Regex regex = new Regex("[^a-zA-Z0-9_]");

	

		/// <summary>
		/// Name of the workflow variable that receives the record array. Run and RunValidation both
		/// reject an empty name, and GetAddedData declares the variable under this name.
		/// </summary>
		private string _GetAllBusinessServicesResultVariableName = "GetAllBusinessServicesResult";
		
		[Category("outputs")]
		[Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(UITypeEditor))]
		[VariableType(typeof(GetAllBusinessServicesResult), true, New=true)]
				
		public string GetAllBusinessServicesResultVariableName
		{
			get {return _GetAllBusinessServicesResultVariableName;}
			set 
					{
				_GetAllBusinessServicesResultVariableName = value;
				IsValid(true);
			}

		}


				/// <summary>
				/// Web service timeout in milliseconds, as set on the SOAP proxy. It defaults to
				/// 10000, which is 10 seconds, and it may be a literal or a variable resolved at
				/// run time.
				/// </summary>
				private VariableOrValueDataType _Timeout = new
					VariableOrValueDataType ( typeof( Int32 ), 10000 );
				
				[Category("Others")]
				[VariableType(typeof(Int32))]
				[VariableOrValueNotEmptyRule]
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
				
				/// <summary>
				/// When it resolves to true, Run gives the proxy an empty WebProxy. It defaults to
				/// true.
				/// </summary>
				private VariableOrValueDataType _DisableWebProxyDetection = new
					VariableOrValueDataType ( typeof( bool ), true );
				
				[Category("Others")]
				[VariableType(typeof(Boolean))]
				[VariableOrValueNotEmptyRule]
				public VariableOrValueDataType DisableWebProxyDetection
				{
					get 
					{
						return _DisableWebProxyDetection;
					}
					set
					{
						_DisableWebProxyDetection = value;
						IsValid(true);
					}
				}
				


		/// <summary>
		/// Validates the output name, configures the proxy, runs the report, and converts the XML
		/// into records. The records are stored in the data collection only if the whole conversion
		/// succeeds.
		/// </summary>
		public override void Run(IData data) 
		{
			// Fails before any web call is made, so no request is sent when there is nowhere to
			// put the result.
			if(string.IsNullOrEmpty(GetAllBusinessServicesResultVariableName))
				throw new ArgumentException("GetAllBusinessServicesResultVariableName cannot be empty");
			 string nsName = NotificationServerName.GetValue(data) as string;
			 if(IsDebugEnabled)
			 {
			     LogDebug (data, "nsName = "+nsName);
			 }
			 bool useHttps = (bool)UseHTTPS.GetValue(data);

            
             if (IsDebugEnabled)
             {
                 LogDebug(data, "overrideDefaultUrl = " + overrideDefaultUrl);
             }
             if (IsDebugEnabled)
             {
                 LogDebug(data, "Url = " + reportWebserviceUrl);
             }
             // The proxy comes from the base class with its default URL. The URL, proxy and
             // timeout below must be set before RunReport, because the proxy reads them when the
             // call is made.
             Alvovio.Workflow.Core.ReportMgmtWS7.ReportManagementService proxy =
                 (Alvovio.Workflow.Core.ReportMgmtWS7.ReportManagementService)
                 GetWebService(Alvovio.Workflow.Core.Constants.ReportMgmtWS7, data );



             // Happens before the "Using Url" log line, so the log shows the URL that is really
             // called.
             if (overrideDefaultUrl)
             {
                 proxy.Url = reportWebserviceUrl;
             }

            // The null check covers a component whose stored value is missing. In that case the
            // proxy keeps whatever proxy setting it already had.
            if (_DisableWebProxyDetection != null && (bool)_DisableWebProxyDetection.GetValue(data))
             {
                 // An empty WebProxy sends this call directly, leaving the process-wide default proxy
                 // untouched.
                 proxy.Proxy = new WebProxy();
             }
             
            // The cast assumes the value resolves to an Int32. Any other type makes the cast throw
            // before the report is run.
            int timeout = (int)Timeout.GetValue(data);
            if (IsDebugEnabled)
             {             
                 LogDebug(data, "Timeout = " + timeout.ToString());
             }
             proxy.Timeout = timeout;
            
            
             if (IsDebugEnabled)
             {
                 LogDebug(data, "Using Url = " + proxy.Url);
             }

             
              XmlNode result = null;
             
             // A null or empty parameter string picks the plain RunReport call. Otherwise the
             // comma-joined string is sent with RunReportWithParameters.
             string repParams = BuildReportParams(data);
             if (string.IsNullOrEmpty(repParams))
             {
                 result = proxy.RunReport(reportGuid);
             }
             else
             {
                 result = proxy.RunReportWithParameters(reportGuid, repParams);
             }
            

             // A response whose XML infers no table gives an empty DataTable. That produces an
             // empty record array, not an error.
             DataTable dt = FillDataSet(result);

             // If ConvertResult throws, the variable is not assigned, so a failed run never leaves
             // a partial array. The exception leaves Run only when ThrowExceptionOnBadValues is
             // set.
             try
             {
                 GetAllBusinessServicesResult[] records = ConvertResult(dt, data);
                 data[GetAllBusinessServicesResultVariableName] = records;
             }
             catch
             {
                 if (throwExceptionWhenValuesMismatch)
                     throw;
             }

        }

        /// <summary>
        /// Loads the report's XML into a DataSet with an inferred schema and returns its first
        /// table. ReadXml infers columns from element names. If the XML yields no table, an empty
        /// table is returned.
        /// </summary>
        private DataTable FillDataSet(XmlNode node)
        {
            
            DataSet ds = new DataSet();
            // OuterXml is re-encoded as UTF-8 bytes so that ReadXml can read it from a stream.
            byte[] barray = Encoding.UTF8.GetBytes(node.OuterXml);
            MemoryStream stream = new MemoryStream(barray);            
            ds.ReadXml(stream);            
            
            if (ds.Tables.Count == 0) return new DataTable();
            return ds.Tables[0];
        }

        /// <summary>
        /// Builds one record per row. For each column it looks up a public instance property whose
        /// name matches the cleaned column name, case-sensitively. Columns with no matching
        /// property are skipped with a debug message, so extra report columns do no harm.
        /// </summary>
        private GetAllBusinessServicesResult[] ConvertResult(DataTable result, IData data)
        {
            List<GetAllBusinessServicesResult> records = new List<GetAllBusinessServicesResult>();

            Type t = typeof (GetAllBusinessServicesResult);
            if (IsDebugEnabled)
            {
                LogDebug(data, String.Format("Properties for type {0}:", "GetAllBusinessServicesResult"));
                foreach (PropertyInfo pi in t.GetProperties())
                {
                    LogDebug(data, String.Format("Property is {0}", pi.Name));
                }
            }
            foreach (DataRow dbrecord in result.Rows)
            {
                GetAllBusinessServicesResult record = new GetAllBusinessServicesResult();
                foreach (DataColumn column in result.Columns)
                {
                    // Runs once per column per row. The resulting name depends only on the column,
                    // so every row uses the same mapping.
                    String name = GetDotNetName(column.ColumnName, column);
                    if (IsDebugEnabled)
                    {
                        LogDebug(data, String.Format("Finding property {0} for column {1}.", name, column.ColumnName));
                    }
                    // Lookup is exact, with no case folding. A column that cleans to "name" would
                    // not fill the property Name.
                    PropertyInfo prop = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                    if (prop != null)
                    {
                        object value = dbrecord[column];
                        // Empty cells become string.Empty, not null. Setting a string property
                        // gives "", while SetValue throws for a property of another type, such as
                        // a Guid.
                        if (Convert.IsDBNull(value))
                        {
                            value = string.Empty;                            
                            if (IsDebugEnabled)
                                LogDebug(data, string.Format("Datacolumn {0} was DBNull-using string.Empty", column.ColumnName));
                        }
                        if (IsDebugEnabled)
                        {
                            LogDebug(data, string.Format("Setting property {0} from datacolumn {1} to value {2}",
                                                                    name, column.ColumnName, value));
                        }
                        // SetValue throws when the value's type can't be assigned to the property.
                        // Both branches log the error, and only the second one rethrows to stop
                        // the whole conversion.
                        if (!throwExceptionWhenValuesMismatch)
                        {
                            try
                            {                                
                                prop.SetValue(record, value, null);
                            }                            
                            catch (Exception ex)
                            {
                                LogError(data, string.Format("Could not set value for column because of exception: {0}", ex.Message));
                            }
                        }
                        else
                        {
                            try
                            {
                                prop.SetValue(record, value, null);
                            }
                            catch (Exception ex)
                            {
                                LogError(data, string.Format("Could not set value for column because of exception: {0}", ex.Message));
                                throw;
                            }
                        }
                    }
                    else
                    {
                        if (IsDebugEnabled)
                            LogDebug(data, string.Format("Unable to find PropertyInfo for field {0}", name));
                    }
                }
                records.Add(record);
            }
            return records.ToArray();
        }

        /// <summary>
        /// Example: "Service Name" loses its space and becomes "ServiceName". "#" cleans to "" and
        /// becomes "Result_3" for ordinal 3, then stays that way because 'R' is a letter. "123abc"
        /// becomes "Field123abc".
        /// </summary>
        private string GetDotNetName(String name, DataColumn col)
        {
            String fixedName = regex.Replace(name, "");
            if (string.IsNullOrEmpty(fixedName))
            {
                fixedName = "Result_" + col.Ordinal;
            }
            // Covers names that start with a digit or an underscore. For example, "_ResourceGuid"
            // becomes "Field_ResourceGuid". The index [0] is safe because the step above never
            // leaves the name empty.
            if (!Char.IsLetter(fixedName[0]))
            {
                fixedName = "Field" + fixedName;
            }
            return fixedName;
        }


        /// <summary>
        /// Joins collected parameter strings with commas. When none are collected it returns null,
        /// which makes Run call RunReport without parameters.
        /// </summary>
        private string BuildReportParams(IData data)
        {
            List<string> prms = new List<string>();
          
            if (prms.Count > 0)
            {
                return string.Join(",", prms.ToArray());
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Reports a missing output variable name at design time. This is the same condition that
        /// Run rejects with an ArgumentException.
        /// </summary>
        protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList reasonList = new InvalidReasonsList();
			if (String.IsNullOrEmpty(GetAllBusinessServicesResultVariableName))
				reasonList.Add(new InvalidReason(this, "GetAllBusinessServicesResultVariableName cannot be empty")); 
			return reasonList.GetInvalidReasons ();

			
		}

        #region IStorable Members
            
        /// <summary>
        /// The base class state is read first. Each field is then read only if its key is present,
        /// so data saved without a key keeps the field's initializer value.
        /// </summary>
        void IStorable.ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream (stream);
            if (stream.ContainsValue ("_Timeout"))
					_Timeout = (VariableOrValueDataType) stream.GetValue ("_Timeout", typeof (VariableOrValueDataType));
			if (stream.ContainsValue ("overrideDefaultUrl"))
					overrideDefaultUrl = stream.GetValue<bool>("overrideDefaultUrl");
            if (stream.ContainsValue("reportWebserviceUrl"))
					reportWebserviceUrl = stream.GetValue<string>("reportWebserviceUrl");
            if (stream.ContainsValue("_GetAllBusinessServicesResultVariableName"))
					_GetAllBusinessServicesResultVariableName = stream.GetValue<string> ("_GetAllBusinessServicesResultVariableName");
			// The stored key is "_throwExceptionWhenValuesMismatch", which is not the field name.
			// It must stay identical to the key in WriteToStream, or saved components will lose
			// the setting.
			if (stream.ContainsValue("_throwExceptionWhenValuesMismatch"))
			{
				throwExceptionWhenValuesMismatch = stream.GetBoolean("_throwExceptionWhenValuesMismatch");
			}
			if(stream.ContainsValue("_DisableWebProxyDetection"))
			{
				_DisableWebProxyDetection = (VariableOrValueDataType) stream.GetValue<VariableOrValueDataType>("_DisableWebProxyDetection");
			}
        }

        /// <summary>
        /// Writes every field under the same keys that ReadFromStream checks. Renaming a key here
        /// without renaming it there silently drops that value when the component is loaded.
        /// </summary>
        void IStorable.WriteToStream(ObjectWriteStream stream)
        {
               base.WriteToStream (stream);
            
            stream.AddValue ("_Timeout", _Timeout);
					stream.AddValue ("reportWebserviceUrl", reportWebserviceUrl);
					stream.AddValue ("overrideDefaultUrl", overrideDefaultUrl);
					stream.AddValue ("_GetAllBusinessServicesResultVariableName", _GetAllBusinessServicesResultVariableName);
			stream.AddValue("_throwExceptionWhenValuesMismatch", throwExceptionWhenValuesMismatch);
			stream.AddValue("_DisableWebProxyDetection", _DisableWebProxyDetection);
        }

        #endregion

        #region ISinglePathDataAdded Members

        /// <summary>
        /// Declares the single variable this component adds, using the current output name and
        /// record type. Renaming the output property changes what later steps can see.
        /// </summary>
        public DataDefinition[] GetAddedData()
        {
                       
            DataDefinition[] com = new DataDefinition[1];
        	com[0] = new DataDefinition (GetAllBusinessServicesResultVariableName, typeof (GetAllBusinessServicesResult), true);
            return com;
        }

        #endregion

		

	}
        /// <summary>
        /// One report row. ConvertResult fills each property from the column whose cleaned name is
        /// exactly the property name.
        /// </summary>
        [Serializable]
	public class GetAllBusinessServicesResult
	{


            public string Name { get; set; }
            
            public string Description { get; set; }

            public Guid ServiceGuid { get; set; }

        	
    	
		/// <summary>
		/// Lists every public property as "Name = value", one per line, after a header line. A null
		/// value prints as nothing after the equals sign.
		/// </summary>
		public override string ToString ()
		{
			StringBuilder result = new StringBuilder ("GetAllBusinessServicesResult : ")
				.AppendLine ();
			Type resultType = this.GetType ();
			foreach (PropertyInfo property in resultType.GetProperties ())
				result.AppendFormat ("{0} = {1}", property.Name,
					property.GetValue (this, null)).AppendLine ();
			
			return result.ToString ();
		}
	}





    /// <summary>
    /// Data handler for GetAllBusinessServicesResult values. It accepts only that exact type and
    /// creates either an empty array or a new record.
    /// </summary>
    public class GetAllBusinessServicesResultDataHandler : AbstractDataHandler, IMultipleValueDataHandler
    {
        protected override bool CanConvertFrom(Type type)
        {
            // Type.Equals is an exact match, so derived types and arrays are not accepted.
            if (type.Equals(typeof(GetAllBusinessServicesResult)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The flag chooses between an empty array and a single blank record.
        /// </summary>
        public override object CreateNew(bool array)
        {
            if (array)
                return new GetAllBusinessServicesResult[] { };
            else
                return new GetAllBusinessServicesResult();
        }

        public override Type DataType
        {
            get { return typeof(GetAllBusinessServicesResult); }
        }
    }
    /// <summary>
    /// Runs a different fixed report and writes an array of GetAllLocationsResult to the variable
    /// named by GetAllLocationsResultVariableName. Otherwise it works the same way as
    /// GetAllBusinessServices.
    /// </summary>
    [ComponentImage(typeof(BaseAltirisSinglePathWSComponent), "AltirisComponent.png")]		
    [ComponentCategory("Alvovio 7.Platform.Reporting.Reports")]
    [PropertyPageJoin("Configuration", "relative url", "headers", "inputs", "outputs")]
    [PropertyPageJoin("Advanced", "Others")]
    [PropertyPageJoin("Params Usage", "input params", "output params")]

    [PropertyPageOrder("Configuration","Advanced","Params Usage","Notification Server","Settings")]


   public class GetAllLocationsComponent: BaseAltirisSinglePathWSComponent, IStorable, ISinglePathDataAdded
   
	{
		/// <summary>
		/// Report identifier for this component. Its result columns must clean to the property
		/// names of GetAllLocationsResult to be filled.
		/// </summary>
		const string reportGuid = "cbd56d75-6a49-451e-8b8d-7da73de5f9b7";

        private bool overrideDefaultUrl = false;
        [Category("relative url")]
        [DefaultValue( false )]
        [PropertyIndex(0)]
        public bool OverrideDefaultUrl
        {
            get { return overrideDefaultUrl; }
            set { overrideDefaultUrl = value; }
        }

        private string reportWebserviceUrl = "http://ns-server.example/altiris/asdk.ns/ReportManagementService.asmx";
        [HideIfValueIs("OverrideDefaultUrl", false)]
        [Category("relative url")]        
        public string ReportWebserviceUrl
        {
            get { return reportWebserviceUrl; }
            set { reportWebserviceUrl = value; }
        }

		[Category("Error Handling")]
		private bool throwExceptionWhenValuesMismatch;
        public bool ThrowExceptionOnBadValues
        {
            get { return throwExceptionWhenValuesMismatch; }
            set { throwExceptionWhenValuesMismatch = value; }
        }

        private Regex regex = new Regex("[^a-zA-Z0-9_]");

	

		/// <summary>
		/// Name of the output variable for the location records. It must not be empty, which is
		/// checked in both Run and RunValidation.
		/// </summary>
		private string _GetAllLocationsResultVariableName = "GetAllLocationsResult";
		
		[Category("outputs")]
		[Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(UITypeEditor))]
		[VariableType(typeof(GetAllLocationsResult), true, New=true)]
				
		public string GetAllLocationsResultVariableName
		{
			get {return _GetAllLocationsResultVariableName;}
			set 
					{
				_GetAllLocationsResultVariableName = value;
				IsValid(true);
			}

		}


				private VariableOrValueDataType _Timeout = new
					VariableOrValueDataType ( typeof( Int32 ), 10000 );
				
				[Category("Others")]
				[VariableType(typeof(Int32))]
				[VariableOrValueNotEmptyRule]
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
				
				private VariableOrValueDataType _DisableWebProxyDetection = new
					VariableOrValueDataType ( typeof( bool ), true );
				
				[Category("Others")]
				[VariableType(typeof(Boolean))]
				[VariableOrValueNotEmptyRule]
				public VariableOrValueDataType DisableWebProxyDetection
				{
					get 
					{
						return _DisableWebProxyDetection;
					}
					set
					{
						_DisableWebProxyDetection = value;
						IsValid(true);
					}
				}
				


		/// <summary>
		/// Runs the same pipeline as GetAllBusinessServices.Run and stores the array under
		/// GetAllLocationsResultVariableName.
		/// </summary>
		public override void Run(IData data) 
		{
			if(string.IsNullOrEmpty(GetAllLocationsResultVariableName))
				throw new ArgumentException("GetAllLocationsResultVariableName cannot be empty");
			 string nsName = NotificationServerName.GetValue(data) as string;
			 if(IsDebugEnabled)
			 {
			     LogDebug (data, "nsName = "+nsName);
			 }
			 bool useHttps = (bool)UseHTTPS.GetValue(data);

            
             if (IsDebugEnabled)
             {
                 LogDebug(data, "overrideDefaultUrl = " + overrideDefaultUrl);
             }
             if (IsDebugEnabled)
             {
                 LogDebug(data, "Url = " + reportWebserviceUrl);
             }
             Alvovio.Workflow.Core.ReportMgmtWS7.ReportManagementService proxy =
                 (Alvovio.Workflow.Core.ReportMgmtWS7.ReportManagementService)
                 GetWebService(Alvovio.Workflow.Core.Constants.ReportMgmtWS7, data );



             if (overrideDefaultUrl)
             {
                 proxy.Url = reportWebserviceUrl;
             }

            // When the flag resolves to true, the proxy gets an empty WebProxy. A null stored
            // value skips this step entirely.
            if (_DisableWebProxyDetection != null && (bool)_DisableWebProxyDetection.GetValue(data))
             {
                 // An empty WebProxy sends this call directly, leaving the process-wide default proxy
                 // untouched.
                 proxy.Proxy = new WebProxy();
             }
             
            int timeout = (int)Timeout.GetValue(data);
            if (IsDebugEnabled)
             {             
                 LogDebug(data, "Timeout = " + timeout.ToString());
             }
             proxy.Timeout = timeout;
            
            
             if (IsDebugEnabled)
             {
                 LogDebug(data, "Using Url = " + proxy.Url);
             }

             
              XmlNode result = null;
             
             string repParams = BuildReportParams(data);
             if (string.IsNullOrEmpty(repParams))
             {
                 result = proxy.RunReport(reportGuid);
             }
             else
             {
                 result = proxy.RunReportWithParameters(reportGuid, repParams);
             }
            

             DataTable dt = FillDataSet(result);

             // Assignment happens only after the whole array is built. A failed conversion is
             // swallowed unless ThrowExceptionOnBadValues is true, and in that case the variable
             // stays unset.
             try
             {
                 GetAllLocationsResult[] records = ConvertResult(dt, data);
                 data[GetAllLocationsResultVariableName] = records;
             }
             catch
             {
                 if (throwExceptionWhenValuesMismatch)
                     throw;
             }

        }

        /// <summary>
        /// Loads the report's XML into a DataSet with an inferred schema and returns its first
        /// table. ReadXml infers columns from element names. If the XML yields no table, an empty
        /// table is returned.
        /// </summary>
        private DataTable FillDataSet(XmlNode node)
        {
            
            DataSet ds = new DataSet();
            byte[] barray = Encoding.UTF8.GetBytes(node.OuterXml);
            MemoryStream stream = new MemoryStream(barray);            
            ds.ReadXml(stream);            
            
            if (ds.Tables.Count == 0) return new DataTable();
            return ds.Tables[0];
        }

        /// <summary>
        /// Maps rows to GetAllLocationsResult by cleaned column name. Unmatched columns are
        /// skipped, and properties without a matching column keep their default values.
        /// </summary>
        private GetAllLocationsResult[] ConvertResult(DataTable result, IData data)
        {
            List<GetAllLocationsResult> records = new List<GetAllLocationsResult>();

            Type t = typeof (GetAllLocationsResult);
            if (IsDebugEnabled)
            {
                LogDebug(data, String.Format("Properties for type {0}:", "GetAllLocationsResult"));
                foreach (PropertyInfo pi in t.GetProperties())
                {
                    LogDebug(data, String.Format("Property is {0}", pi.Name));
                }
            }
            foreach (DataRow dbrecord in result.Rows)
            {
                GetAllLocationsResult record = new GetAllLocationsResult();
                foreach (DataColumn column in result.Columns)
                {
                    // A column named "_ResourceGuid" cleans to "Field_ResourceGuid", which is how
                    // it reaches the Field_ResourceGuid property.
                    String name = GetDotNetName(column.ColumnName, column);
                    if (IsDebugEnabled)
                    {
                        LogDebug(data, String.Format("Finding property {0} for column {1}.", name, column.ColumnName));
                    }
                    PropertyInfo prop = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                    if (prop != null)
                    {
                        object value = dbrecord[column];
                        if (Convert.IsDBNull(value))
                        {
                            value = string.Empty;                            
                            if (IsDebugEnabled)
                                LogDebug(data, string.Format("Datacolumn {0} was DBNull-using string.Empty", column.ColumnName));
                        }
                        if (IsDebugEnabled)
                        {
                            LogDebug(data, string.Format("Setting property {0} from datacolumn {1} to value {2}",
                                                                    name, column.ColumnName, value));
                        }
                        if (!throwExceptionWhenValuesMismatch)
                        {
                            try
                            {                                
                                prop.SetValue(record, value, null);
                            }                            
                            catch (Exception ex)
                            {
                                LogError(data, string.Format("Could not set value for column because of exception: {0}", ex.Message));
                            }
                        }
                        else
                        {
                            try
                            {
                                prop.SetValue(record, value, null);
                            }
                            catch (Exception ex)
                            {
                                LogError(data, string.Format("Could not set value for column because of exception: {0}", ex.Message));
                                throw;
                            }
                        }
                    }
                    else
                    {
                        if (IsDebugEnabled)
                            LogDebug(data, string.Format("Unable to find PropertyInfo for field {0}", name));
                    }
                }
                records.Add(record);
            }
            return records.ToArray();
        }

        private string GetDotNetName(String name, DataColumn col)
        {
            String fixedName = regex.Replace(name, "");
            if (string.IsNullOrEmpty(fixedName))
            {
                fixedName = "Result_" + col.Ordinal;
            }
            if (!Char.IsLetter(fixedName[0]))
            {
                fixedName = "Field" + fixedName;
            }
            return fixedName;
        }


        /// <summary>
        /// With no collected parameters, this returns null and Run uses RunReport.
        /// </summary>
        private string BuildReportParams(IData data)
        {
            List<string> prms = new List<string>();
          
            if (prms.Count > 0)
            {
                return string.Join(",", prms.ToArray());
            }
            else
            {
                return null;
            }
        }
        protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList reasonList = new InvalidReasonsList();
			if (String.IsNullOrEmpty(GetAllLocationsResultVariableName))
				reasonList.Add(new InvalidReason(this, "GetAllLocationsResultVariableName cannot be empty")); 
			return reasonList.GetInvalidReasons ();

			
		}

        #region IStorable Members
            
        /// <summary>
        /// Reads fields under the same keys used by WriteToStream. Any key that is missing leaves
        /// that field at its initializer value.
        /// </summary>
        void IStorable.ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream (stream);
            if (stream.ContainsValue ("_Timeout"))
					_Timeout = (VariableOrValueDataType) stream.GetValue ("_Timeout", typeof (VariableOrValueDataType));
			if (stream.ContainsValue ("overrideDefaultUrl"))
					overrideDefaultUrl = stream.GetValue<bool>("overrideDefaultUrl");
            if (stream.ContainsValue("reportWebserviceUrl"))
					reportWebserviceUrl = stream.GetValue<string>("reportWebserviceUrl");
            if (stream.ContainsValue("_GetAllLocationsResultVariableName"))
					_GetAllLocationsResultVariableName = stream.GetValue<string> ("_GetAllLocationsResultVariableName");
			if (stream.ContainsValue("_throwExceptionWhenValuesMismatch"))
			{
				throwExceptionWhenValuesMismatch = stream.GetBoolean("_throwExceptionWhenValuesMismatch");
			}
			if(stream.ContainsValue("_DisableWebProxyDetection"))
			{
				_DisableWebProxyDetection = (VariableOrValueDataType) stream.GetValue<VariableOrValueDataType>("_DisableWebProxyDetection");
			}
        }

        /// <summary>
        /// Keys written here must match those checked in ReadFromStream.
        /// </summary>
        void IStorable.WriteToStream(ObjectWriteStream stream)
        {
               base.WriteToStream (stream);
            
            stream.AddValue ("_Timeout", _Timeout);
					stream.AddValue ("reportWebserviceUrl", reportWebserviceUrl);
					stream.AddValue ("overrideDefaultUrl", overrideDefaultUrl);
					stream.AddValue ("_GetAllLocationsResultVariableName", _GetAllLocationsResultVariableName);
			stream.AddValue("_throwExceptionWhenValuesMismatch", throwExceptionWhenValuesMismatch);
			stream.AddValue("_DisableWebProxyDetection", _DisableWebProxyDetection);
        }

        #endregion

        #region ISinglePathDataAdded Members

        /// <summary>
        /// Declares one output variable of type GetAllLocationsResult under the configured name.
        /// </summary>
        public DataDefinition[] GetAddedData()
        {
                       
            DataDefinition[] com = new DataDefinition[1];
        	com[0] = new DataDefinition (GetAllLocationsResultVariableName, typeof (GetAllLocationsResult), true);
            return com;
        }

        #endregion

		

	}
    /// <summary>
    /// One location row. The Field_ prefix on the first property matches what GetDotNetName
    /// produces for a column name that starts with an underscore.
    /// </summary>
    [Serializable]
	public class GetAllLocationsResult
	{


            public Guid Field_ResourceGuid
            {
                get; set; }
            public string Name
            {
                get; set; }
            
            public string Description
            {
                get; set; }
            
            public string Id
            {
                get; set; }
            
            public string Address
            {
                get; set; }
            
            public string City
            {
                get; set; }
            
            public string State
            {
                get; set; }
            
            public string Country
            {
                get; set; }
            
            public string Zip
            {
                get; set; }

        	
    	
		/// <summary>
		/// Prints each public property as "Name = value" on its own line, below a header line.
		/// </summary>
		public override string ToString ()
		{
			StringBuilder result = new StringBuilder ("GetAllLocationsResult : ")
				.AppendLine ();
			Type resultType = this.GetType ();
			foreach (PropertyInfo property in resultType.GetProperties ())
				result.AppendFormat ("{0} = {1}", property.Name,
					property.GetValue (this, null)).AppendLine ();
			
			return result.ToString ();
		}
	}





    /// <summary>
    /// Data handler for GetAllLocationsResult. It matches only that exact type and creates an empty
    /// array or a blank record.
    /// </summary>
    public class GetAllLocationsResultDataHandler : AbstractDataHandler, IMultipleValueDataHandler
    {
        protected override bool CanConvertFrom(Type type)
        {
            if (type.Equals(typeof(GetAllLocationsResult)))
            {
                return true;
            }
            return false;
        }

        public override object CreateNew(bool array)
        {
            if (array)
                return new GetAllLocationsResult[] { };
            else
                return new GetAllLocationsResult();
        }

        public override Type DataType
        {
            get { return typeof(GetAllLocationsResult); }
        }
    }
}
