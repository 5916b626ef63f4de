/*
 * Runs a fixed report through the report management web service and turns its XML output into an
 * array of GetAllSoftwareTypesResult objects stored in a workflow variable. Run gets the service
 * proxy, replaces its URL if the override flag is set, and sets its timeout. It then builds a
 * comma-joined parameter string from the five input properties and chooses between RunReport and
 * RunReportWithParameters. FillDataSet loads the returned XML node into a DataTable. ConvertResult
 * copies each row into a new result object by matching the column names cleaned by GetDotNetName
 * to public properties. The IStorable methods persist the settings under matching keys, and
 * GetAddedData declares the output variable that Run writes.
 */
#region Using
using System;
using System.Drawing.Design;
using System.Text.RegularExpressions;
using System.Xml;
using System.Data;
using System.Web.Services.Protocols;
using System.ComponentModel;   
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.IO;

// LogicBase and Platform namespaces
using LogicBase.Core;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Framework;
using LogicBase.Framework.Forms;
using Alvovio.Workflow.Core;
using Alvovio.Workflow.Core.ReportMgmtWS7;

// common component infrastructure
using Constants = Alvovio.Workflow.Core.Constants;
using Alvovio.ServiceDesk.Components;
using Alvovio.ServiceDesk.Components.Errors;
#endregion

namespace SD.Components.NotificationServer7Reports
{
    /// <summary>
    /// Gets software types that match given search criteria. This method can be used to retrieve information about software data classes and software resource types to which the setting Is searchable to "Yes" is applied.
    /// </summary>
    [ServiceContext("ServiceDesk")]
    [ComponentCategory("Alvovio.Platform.Reporting.Search")]
    [PropertyPageJoin("Configuration", new[] { "relative url", "headers", "inputs", "outputs" })]
    [PropertyPageJoin("Advanced", new[] { "Others" })]
    [PropertyPageJoin("Params Usage", new[] { "input params", "output params" })]
    [PropertyPageOrder(new[] { "Configuration", "Advanced", "Params Usage", 
        "Notification Server", "Settings" })]
    [ComponentImage("BrarezaComponent.png", typeof(BaseBrarezaSinglePathWSComponent))]
    public class GetAllSoftwareTypes : BaseBrarezaSinglePathWSComponent, IStorable, ISinglePathDataAdded
    {
        #region Class Members

        // Matches any single character outside ASCII letters, digits and underscore. GetDotNetName
        // removes every match, so "Software Name" becomes "SoftwareName". One instance is built
        // per component and reused on every call.
        readonly Regex regex = new System.Text.RegularExpressions.Regex(@"[^a-zA-Z0-9_]");

        // Run applies this endpoint to the proxy only when overrideDefaultUrl is true; otherwise
        // the proxy keeps the URL it got from GetWebService. It is persisted under the key
        // "reportWebserviceUrl".
        private string reportWebserviceUrl = "http://reports.example/brareza/asdk.ns/ReportManagementService.asmx";

        // When true, Run overwrites the proxy's URL with reportWebserviceUrl. The HideIfValueIs
        // attribute on ReportWebserviceUrl ties that property's display to this flag.
        private bool overrideDefaultUrl;

        // reportGuid
        private const string reportGuid = "6391aa43-8567-4c59-9224-ef1f30f05d87";

        // Decides what ConvertResult does when a column value cannot be assigned to its property.
        // False logs the error and leaves the property at its default; true lets the exception
        // escape Run. It defaults to false and is exposed as ThrowExceptionOnBadValues.
        [Category("Error Handling")]
        bool throwExceptionWhenValuesMismatch  = false;
    
        // The report inputs hold text defaults. BuildReportParams reads each one through
        // GetValue(data) on every run and sends it as text in the parameter string.
        private VariableOrValueDataType _ResourceType = 
            new VariableOrValueDataType(typeof(String), "5ACDE8C3-A175-4718-9B61-CA94C0D0B2BA");
    
        private VariableOrValueDataType _DataClassFilter = 
            new VariableOrValueDataType(typeof(String), "43da31ab-9a28-4985-bfe6-15f33a6037d4");
    
        private VariableOrValueDataType _SearchString = 
            new VariableOrValueDataType(typeof(String), "");
    
        // These defaults are strings, not numbers, so they go into the parameter string as
        // written, giving "MaxResults=100,QueryTimeout=0".
        private VariableOrValueDataType _MaxResults = 
            new VariableOrValueDataType(typeof(String), "100");
    
        private VariableOrValueDataType _QueryTimeout = 
            new VariableOrValueDataType(typeof(String), "0");
    
        // Name of the workflow variable that receives the result array. Run and RunValidation both
        // reject an empty name, and GetAddedData publishes it as the component's output.
        private String _GetAllSoftwareTypesResultVariableName = "GetAllSoftwareTypesResult";

        // Unlike the report inputs, this is typed Int32, because Run casts its value straight to
        // int for the proxy's Timeout. A value that is not a boxed int makes that cast throw.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(Int32), 10000);

        #endregion

        #region Properties

        [Category("relative url")]
        [PropertyIndex(0)]
        [DefaultValue(false)]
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
        
        // Exposes throwExceptionWhenValuesMismatch, which is persisted under the key
        // "_throwExceptionWhenValuesMismatch".
        public bool ThrowExceptionOnBadValues
        {
            get { return throwExceptionWhenValuesMismatch; }
            set { throwExceptionWhenValuesMismatch = value; }
        }
    
        [VariableType(typeof(String))]
        [Category("inputs")]
        public VariableOrValueDataType ResourceType
        {
            get { return this._ResourceType; }
            set { _ResourceType = value; }
        }

        [VariableType(typeof(String))]
        [Category("inputs")]
        public VariableOrValueDataType DataClassFilter
        {
            get { return this._DataClassFilter; }
            set { _DataClassFilter = value; }
        }

        [VariableType(typeof(String))]
        [Category("inputs")]
        public VariableOrValueDataType SearchString
        {
            get { return this._SearchString; }
            set { _SearchString = value; }
        }
    
        [Category("inputs")]
        [VariableType(typeof(String))]
        public VariableOrValueDataType MaxResults
        {
            get { return this._MaxResults; }
            set { _MaxResults = value; }
        }

        [Category("inputs")]
        [VariableType(typeof(String))]
        public VariableOrValueDataType QueryTimeout
        {
            get { return this._QueryTimeout; }
            set { _QueryTimeout = value; }
        }

            
        // The name set here is also the key under which Run stores the array, so changing it
        // renames the output seen by later workflow steps.
        [Category("outputs")]
        [VariableType(typeof(GetAllSoftwareTypesResult), true, New = true)]
        [Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(UITypeEditor))]
        public string GetAllSoftwareTypesResultVariableName
        {
            get { return this._GetAllSoftwareTypesResultVariableName; }
            set { this._GetAllSoftwareTypesResultVariableName = value; this.IsValid(true); }
        }
    
        // The resolved value becomes the proxy's Timeout on each run.
        [VariableOrValueNotEmptyRule]
        [Category("Others")]
        [VariableType(typeof(Int32), false, false)]
        public VariableOrValueDataType Timeout
        {
            get { return this._Timeout; }
            set { this._Timeout = value; this.IsValid(true); }
        }

        #endregion

        #region BaseBrarezaSinglePathWSComponent Implementation

        /// <summary>
        /// Creates a DataSet from the given XML retrieved from report.
        /// </summary>
        /// <returns>The DataTable representing the XML.</returns>
        private DataTable FillDataSet(XmlNode node)
        {   
            // Turning the node back into UTF-8 text and letting ReadXml infer a schema means the
            // column names come from the XML element names, which is why ConvertResult has to
            // clean them. A null node fails at node.OuterXml with a NullReferenceException.
            DataSet result = new DataSet();

            byte[] bytes = Encoding.UTF8.GetBytes(node.OuterXml);

            MemoryStream ms = new MemoryStream(bytes);

            result.ReadXml(ms);

           // Only the first inferred table is used; if the XML yields no table an empty table is
           // returned.
           if (result.Tables.Count == 0) return new DataTable();
           return result.Tables[0];
        }

        /// <summary>
        /// Converts the Datatable report output to the structure used in this component.
        /// </summary>
        /// <param name="result">The report resulting table</param>
        /// <param name="data">The service desk workflow <see cref="LogicBase.Core.Data.IData"/></param>
        /// <returns>An array of <see cref="GetAllSoftwareTypesResult"/></returns>
        private GetAllSoftwareTypesResult[] ConvertResult(DataTable result, IData data)
        {
            // One result object is added per row, even when no column matches a property, so the
            // array length always equals the row count. An empty table gives an empty array.
            List<GetAllSoftwareTypesResult> results = new List<GetAllSoftwareTypesResult>();

            //get the properties of the dto class       
            Type dtoType = typeof(GetAllSoftwareTypesResult);
            // Lists the target properties so that a log reader can compare them with the column
            // names logged further down.
            if(IsDebugEnabled)
            {   
                LogDebug(data, string.Format("Properties for type {0}:", "GetAllSoftwareTypesResult"));
                foreach (var prop in dtoType.GetProperties())
                {
                    LogDebug(data, string.Format("Property is {0}", prop.Name));
                }
            }

            //loop through all the values in the DataTable and assign properties to our objects
            foreach (DataRow row in result.Rows)
            {               
                var current = new GetAllSoftwareTypesResult();

                foreach (DataColumn col in result.Columns)
                {
                    // We need to convert the column name obtained from the XSDschema to a 
                    // valid .NET Name, and we also need to handle empty names.  Because the
                    // names are important only at run time, it is okay to apply this fix-up
                    // as we're converting the data table into structures for the workflow.
                    string dotNetName = GetDotNetName( col.ColumnName , col ) ;
                    
                    if (IsDebugEnabled)
                    {
                        LogDebug(data, String.Format("Finding property {0} for column {1}.", dotNetName, col.ColumnName));
                    }

                    // The lookup is case-sensitive and limited to public instance properties. For
                    // example, a column "_guid" becomes "Field_guid" and sets Field_guid, while a
                    // column "name" would not match Name.
                    PropertyInfo pi = dtoType.GetProperty(dotNetName, 
                                                          BindingFlags.Public | BindingFlags.Instance) ;

                    if (pi != null) 
                    {
                        object val = row[col];

                        //if we encounter a value that is null (or DBNull) we will replace it with an empty string.
                        //This is because the output types of the result records are all string types and will throw
                        //an exception on null/DBNull.
                        if(Convert.IsDBNull(val))
                        {
                            val = string.Empty;
                            if(IsDebugEnabled) LogDebug(data, string.Format("Datacolumn {0} was DBNull-using string.Empty", col.ColumnName));
                        }

                        if(IsDebugEnabled)
                        {
                            LogDebug(data, string.Format("Setting property {0} from datacolumn {1} to value {2}", 
                                                         dotNetName, col.ColumnName, val));
                        }

                        // With the flag off, a failed assignment is logged and the loop goes on,
                        // leaving that property at its default while the object is still added.
                        // With the flag on, an exception from SetValue, such as an
                        // ArgumentException when the value's type does not match the property's
                        // type, leaves ConvertResult and Run, and no output variable is written.
                        if (!throwExceptionWhenValuesMismatch)
                        {
                            try
                            {
                                pi.SetValue(current, val, null);
                            }

                            catch (Exception ex)
                            {
                                LogError(data, string.Format("Could not set value for column because of exception: {0}", ex.Message));
                            }
                        }

                        else
                        {
                            pi.SetValue(current, val, null);
                        }
                    }
                    else
                    {
                        // Columns with no matching property are dropped from the output and only
                        // show up in debug logging.
                        if (IsDebugEnabled)
                            LogDebug(data, string.Format("Unable to find PropertyInfo for field {0}", dotNetName));
                    }
                }

                results.Add(current);
            }

            return results.ToArray();
        }

        // Column names can contain invalid characters in .NET reflection, so we will
        // apply some simple fix-ups.
        private string GetDotNetName(string name, DataColumn col)
        {
            // Replace invalid characters with empty string.
            string dotNetName = regex.Replace(name, "") ;

            // If the result is empty, use the column number as the field name.
            if (string.IsNullOrEmpty(dotNetName))
            {
                // For example, a column named "#" at ordinal 2 strips to an empty string and
                // becomes "Result_2". This also keeps the index check below from running on an
                // empty string.
                dotNetName = "Result_" + col.Ordinal;
            }

            // Column names can't start with numbers or underscore in .NET.
            if (!char.IsLetter(dotNetName[0]))
            {
                // Names that start with a digit or an underscore get a prefix: "123" becomes
                // "Field123" and "_guid" becomes "Field_guid". A "Result_" name starts with a
                // letter and is never prefixed.
                dotNetName = "Field" + dotNetName;
            }

            return (dotNetName);
        }

        /// <summary>
        /// Formats the paramters for context in a status log.
        /// </summary>
        /// <returns>A <see cref="System.String"/> representing the parameters.</returns>
        private string BuildReportParams(IData data)
        {
            // Each non-null input adds a "Name=value" pair, and the pairs are joined with commas.
            // With the defaults, the string ends "SearchString=,MaxResults=100,QueryTimeout=0".
            // Values are inserted as GetValue returns them, without quoting.
            List<string> paramStrings = new List<string>();
    
            if (ResourceType != null)
                paramStrings.Add(string.Format("{0}={1}", "ResourceType", ResourceType.GetValue(data)));
    
            if (DataClassFilter != null)
                paramStrings.Add(string.Format("{0}={1}", "DataClassFilter", DataClassFilter.GetValue(data)));
    
            if (SearchString != null)
                paramStrings.Add(string.Format("{0}={1}", "SearchString", SearchString.GetValue(data)));
    
            if (MaxResults != null)
                paramStrings.Add(string.Format("{0}={1}", "MaxResults", MaxResults.GetValue(data)));
    
            if (QueryTimeout != null)
                paramStrings.Add(string.Format("{0}={1}", "QueryTimeout", QueryTimeout.GetValue(data)));
    
            if (paramStrings.Count > 0)
            {
               return string.Join(",", paramStrings.ToArray());
            }

            // Null comes back only when all five input properties are null, which makes Run call
            // RunReport without parameters. The fields start non-null, so this happens only if
            // they have been set to null.
            return null;
        }

        /// <summary>
        /// Runs the component
        /// </summary>
        /// <param name="data">A <see cref="LogicBase.Core.Data.IData"/> instance containing all the parameters for the componet.</param>
        
        public override void Run(IData data)
        {
            // This check runs before any web call, so a component with no output name fails
            // without contacting the server. RunValidation reports the same rule.
            if (string.IsNullOrEmpty(GetAllSoftwareTypesResultVariableName))
                throw new ArgumentException("GetAllSoftwareTypesResultVariableName cannot be empty");

            string nsName = NotificationServerName.GetValue(data) as string;
            if (IsDebugEnabled)
                LogDebug(data, "nsName = " + nsName);
            bool useHTTPS = (bool)UseHTTPS.GetValue(data);
            if (IsDebugEnabled)
                LogDebug(data, "overrideDefaultUrl = " + overrideDefaultUrl);
            if (IsDebugEnabled)
                LogDebug(data, "Url = " + reportWebserviceUrl);

            // The proxy comes from the base class's GetWebService. Its URL is replaced only when
            // the override flag is set, and the later debug line logs the URL actually used.
            ReportManagementService rs = (ReportManagementService)GetWebService(Constants.ReportMgmtWS7, data);
            if (overrideDefaultUrl)
            {
                rs.Url = reportWebserviceUrl;
            }

            // The cast needs the resolved value to be a boxed int; anything else throws
            // InvalidCastException before the report runs.
            int timeout = (int)Timeout.GetValue(data);
            if (IsDebugEnabled)
                LogDebug(data, "Timeout = " + timeout);
            rs.Timeout = timeout;

            if (IsDebugEnabled)
                LogDebug(data, "Using Url = " + rs.Url);
            
            XmlNode result = null;

            // A null or empty parameter string selects the call without parameters. Both calls run
            // the same fixed report identified by reportGuid.
            string reportParameters = BuildReportParams(data);
            if(string.IsNullOrEmpty(reportParameters))
            {
               result = rs.RunReport(reportGuid);
            }
            else
            {
               result = rs.RunReportWithParameters(reportGuid, reportParameters);
            }
    
            // Only the first table inferred from the XML is mapped; see FillDataSet.
            var dataSetTable = FillDataSet(result);

            var mappedResult = ConvertResult(dataSetTable, data);

            // The array is stored under the configured variable name, which is the name
            // GetAddedData declares.
            data[this.GetAllSoftwareTypesResultVariableName] = mappedResult;
        }
        
        /// <summary>
        /// Runs the validation steps.
        /// </summary>
        /// <returns>A collection of <see cref="LogicBase.Framework.InvalidReason"/></returns>
        protected override LogicBase.Framework.InvalidReason[] RunValidation()
        {
            // The only rule checked here is a non-empty output variable name, the same condition
            // that Run enforces.
            InvalidReasonsList reasons = new InvalidReasonsList();
          
            if (string.IsNullOrEmpty(GetAllSoftwareTypesResultVariableName)) 
                reasons.Add(new InvalidReason(this, "GetAllSoftwareTypesResultVariableName cannot be empty"));
        
            return reasons.GetInvalidReasons();
        }

        #endregion

        #region IStorable Implementation

        void IStorable.ReadFromStream(ObjectReadStream stream)
        {
            // The base state is read first, in the same order WriteToStream writes it. Each key is
            // optional: when the stream lacks one, the field keeps its initializer value.
            base.ReadFromStream(stream);

            if(stream.ContainsValue("_Timeout")) this._Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
            if(stream.ContainsValue("overrideDefaultUrl")) this.overrideDefaultUrl = stream.GetValue<bool>("overrideDefaultUrl");
            if(stream.ContainsValue("reportWebserviceUrl")) reportWebserviceUrl = stream.GetValue<string>("reportWebserviceUrl");
            if(stream.ContainsValue("_GetAllSoftwareTypesResultVariableName")) this._GetAllSoftwareTypesResultVariableName = stream.GetValue<string>("_GetAllSoftwareTypesResultVariableName");
    
            // Key names must match the ones in WriteToStream exactly, including the single leading
            // underscore here and the double underscore on the input keys. A mismatched key means
            // the setting is not restored on reload.
            if (stream.ContainsValue("_throwExceptionWhenValuesMismatch"))
            {
                throwExceptionWhenValuesMismatch = stream.GetBoolean("_throwExceptionWhenValuesMismatch");
            }

            if (stream.ContainsValue("__ResourceType"))
            {
                this._ResourceType = (VariableOrValueDataType)stream.GetValue<VariableOrValueDataType>("__ResourceType");
            }

            if (stream.ContainsValue("__DataClassFilter"))
            {
                this._DataClassFilter = (VariableOrValueDataType)stream.GetValue<VariableOrValueDataType>("__DataClassFilter");
            }

            if (stream.ContainsValue("__SearchString"))
            {
                this._SearchString = (VariableOrValueDataType)stream.GetValue<VariableOrValueDataType>("__SearchString");
            }

            if (stream.ContainsValue("__MaxResults"))
            {
                this._MaxResults = (VariableOrValueDataType)stream.GetValue<VariableOrValueDataType>("__MaxResults");
            }

            if (stream.ContainsValue("__QueryTimeout"))
            {
                this._QueryTimeout = (VariableOrValueDataType)stream.GetValue<VariableOrValueDataType>("__QueryTimeout");
            }
        }

        void IStorable.WriteToStream(ObjectWriteStream stream)
        {
            // Every field that ReadFromStream reads is written here, so adding a setting means
            // adding it to both methods under the same key.
            base.WriteToStream(stream);
            stream.AddValue("_Timeout", this._Timeout);
            stream.AddValue("reportWebserviceUrl", reportWebserviceUrl);
            stream.AddValue("overrideDefaultUrl", overrideDefaultUrl);
            stream.AddValue("_GetAllSoftwareTypesResultVariableName", this._GetAllSoftwareTypesResultVariableName);
            stream.AddValue("_throwExceptionWhenValuesMismatch", throwExceptionWhenValuesMismatch);

            stream.AddValue("__ResourceType", this._ResourceType);
            stream.AddValue("__DataClassFilter", this._DataClassFilter);
            stream.AddValue("__SearchString", this._SearchString);
            stream.AddValue("__MaxResults", this._MaxResults);
            stream.AddValue("__QueryTimeout", this._QueryTimeout);
        }
        #endregion
        #region ISinglePathDataAdded Members
        public DataDefinition[] GetAddedData()
        {
            // Declares one output whose name and element type match what Run stores, so later
            // steps can bind to it. The name is read at call time, so a rename is picked up.
            DataDefinition[] dd = new DataDefinition[1];
     
            dd[0] = new DataDefinition(this.GetAllSoftwareTypesResultVariableName, typeof(GetAllSoftwareTypesResult), true);
    
            return dd;
        }
        #endregion
    }
}
