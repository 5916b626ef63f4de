/*
 * Runs one fixed Notification Server report through the report management web service and stores
 * its rows as an array of AllLocationsResult objects in a workflow variable. Run gets the service
 * proxy from the base class, can replace its Url, applies the timeout, and then calls RunReport or
 * RunReportWithParameters depending on what BuildReportParams returns. FillDataSet loads the XML
 * reply into a DataSet and passes on its first table. ConvertResult then copies each column into
 * the property with the same cleaned name, using reflection. The settings are saved and reloaded
 * through IStorable under fixed keys, GetAddedData declares the output variable, and
 * AllLocationsResultDataHandler creates empty values of the result type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Web.Services.Protocols;
using System.Xml;
using System.Text;
using System.Text.RegularExpressions;

using Alvovio.Workflow.Core;
using Alvovio.Workflow.Core.ReportMgmtWS;

using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.PropertySheets;

using LogicBase.Framework;


namespace SD.Components.NotificationServerReports
{
    #region Component
    /// <summary>
    /// The PropertyPageJoin attributes group the Category names used on the properties below, such
    /// as "relative url", "outputs" and "Others", under the page names listed in PropertyPageOrder.
    /// </summary>
    [PropertyPageOrder(new string[] { "Configuration", "Advanced", "Params Usage", "Notification Server", "Settings" })]
    [ComponentCategory("Alvovio.Service Desk.Notification Server Reports")]
    [ComponentImage("AltirisComponent.png", typeof(BaseAltirisSinglePathWSComponent))]
    [ServiceContext("ServiceDesk")]
    [PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" })]
    [PropertyPageJoin("Advanced", new string[] { "Others" })]
    [PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
    public class AllLocations : BaseAltirisSinglePathWSComponent, IStorable, ISinglePathDataAdded
    {
        // This component always runs this one report, with or without parameters.
        private const string reportGuid = "cbd56d75-6a49-451e-8b8d-7da73de5f9b7";

        // When false, Run keeps the Url the proxy already has from GetWebService, and
        // reportWebserviceUrl is only logged.
        private bool overrideDefaultUrl = false;
        // Used only when overrideDefaultUrl is true. It is still saved and reloaded with the
        // component either way.
        private string reportWebserviceUrl = "http://192.168.20.189/altiris/asdk.ns/ReportManagementService.asmx";

        // The workflow variable that Run fills and GetAddedData declares. An empty name fails
        // validation and makes Run throw before any network call.
        private string _AllLocationsResultVariableName = "AllLocationsResult";

        // Decides what ConvertResult does when a value cannot be assigned to its property. False
        // logs the error and leaves the property at its default; true lets the exception from
        // SetValue escape Run.
        [Category("Error Handling")]
    	private bool throwExceptionWhenValuesMismatch = false;

        // Matches every character other than ASCII letters, digits and underscore. GetDotNetName
        // deletes these, so "Zip Code" becomes "ZipCode".
        private Regex regex = new Regex("[^a-zA-Z0-9_]");
		
		
		// The proxy timeout in milliseconds, 10000 (ten seconds) by default. It may be a literal
		// or a variable that is resolved on each run.
		private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(Int32), 10000);
		

        // ReportWebserviceUrl is hidden in the property sheet while this stays false.
        [Category("relative url")]
        [PropertyIndex(0)]
        [DefaultValue(false)]
        public bool OverrideDefaultUrl
        {
            get { return overrideDefaultUrl; }
            set { overrideDefaultUrl = value; }
        }

        [Category("relative url")]
        [LogicBase.Core.Utilities.PropertySheets.HideIfValueIsAttribute("OverrideDefaultUrl", false)]
        public string ReportWebserviceUrl
        {
            get { return reportWebserviceUrl; }
            set { reportWebserviceUrl = value; }
        }

        public bool ThrowExceptionOnBadValues
        {
            get { return throwExceptionWhenValuesMismatch; }
            set { throwExceptionWhenValuesMismatch = value; }
        }

        [Category("outputs")]
        [VariableType(typeof(AllLocationsResult), true, New = true)]
        [Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string AllLocationsResultVariableName
        {
            get { return _AllLocationsResultVariableName; }
            set
            {
                _AllLocationsResultVariableName = value;
                // Validation is re-run on every change, so an empty name is flagged as soon as it
                // is set.
                IsValid(true);
            }
        }

        // The attribute requires a value. Like the output name, setting it re-runs validation.
        [Category("Others")]
        [VariableType(typeof(Int32), false, false)]
        [VariableOrValueNotEmptyRule]
        public VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            set
            {
                _Timeout = value;
                IsValid(true);
            }
        }

        // The order matters: the Url override and the timeout must be set on the proxy before the
        // report call. The output variable is written only after every row has converted, so an
        // exception anywhere leaves it unwritten.
        public override void Run(IData data)
        {
            // The same rule as RunValidation, enforced again at run time.
            if (string.IsNullOrEmpty(this.AllLocationsResultVariableName)) throw new ArgumentException("AllLocationsResultVariableName cannot be empty");
            string nsName = this.NotificationServerName.GetValue(data) as string;
            if (this.IsDebugEnabled) { LogDebug(data, "nsName = " + nsName); }

			bool UseHTTPS = (bool)this.UseHTTPS.GetValue(data);
			
            if (this.IsDebugEnabled) { LogDebug(data, "overrideDefaultUrl = " + this.overrideDefaultUrl); }
            if (this.IsDebugEnabled) { LogDebug(data, "Url = " + this.reportWebserviceUrl); }

            // The proxy is built by the base class from the run data. Its Url is used unchanged
            // unless the override is on.
            ReportManagementService rs = (ReportManagementService)GetWebService(Constants.ReportMgmtWS, data);

            if (this.overrideDefaultUrl)
            {
                rs.Url = this.reportWebserviceUrl;
            }
			
			// The unboxing cast needs the resolved value to be an Int32. Any other type throws
			// InvalidCastException.
			int timeout = (int)this.Timeout.GetValue(data);
            if (this.IsDebugEnabled) { LogDebug(data, "Timeout = " + timeout.ToString()); }
			
			((WebClientProtocol)rs).Timeout = timeout;
            if (this.IsDebugEnabled) { LogDebug(data, "Using Url = " + rs.Url); }

            XmlNode result = null;
            // A null or empty parameter string selects the plain RunReport call.
            string reportParams = this.BuildReportParams(data);
            if (string.IsNullOrEmpty(reportParams))
            {
                result = rs.RunReport(reportGuid);
            }
            else
            {
                result = rs.RunReportWithParameters(reportGuid, reportParams);
            }

            // Only the first table of the parsed XML is read. If the XML yields no table, an empty
            // table is returned.
            DataTable returnResults = this.FillDataSet(result);
            // One object is made per row, so a report with no rows stores an empty array, not
            // null.
            AllLocationsResult[] nodeData = this.ConvertResult(returnResults, data);

            data[this.AllLocationsResultVariableName] = nodeData;
        }

        // Turns the reply back into markup and lets DataSet.ReadXml build tables and columns from
        // its element structure. A null reply throws NullReferenceException at node.OuterXml.
        private DataTable FillDataSet(XmlNode node)
        {
            DataSet ds = new DataSet();

            byte[] ba = System.Text.Encoding.UTF8.GetBytes(node.OuterXml);
            System.IO.MemoryStream ms = new System.IO.MemoryStream(ba);

            ds.ReadXml(ms);

            if (ds.Tables.Count == 0) return new DataTable();
            return ds.Tables[0];
        }

        // Builds one result per row. Each column is matched to a public instance property whose
        // name equals GetDotNetName of the column. Columns with no matching property are skipped,
        // and properties with no matching column keep their defaults. For example, column "_id"
        // becomes "Field_id" and fills Field_id, while "City" fills City.
        private AllLocationsResult[] ConvertResult(DataTable result, IData data)
        {
            List<AllLocationsResult> items = new List<AllLocationsResult>();
            Type dataType = typeof(AllLocationsResult);

            if (this.IsDebugEnabled)
            {
                LogDebug(data, string.Format("Properties for type {0}:", "AllLocationsResult"));
                foreach (PropertyInfo proppy in dataType.GetProperties())
                {
                    LogDebug(data, string.Format("Property is {0}", proppy.Name));
                }
            }

            foreach (DataRow row in result.Rows)
            {
                AllLocationsResult temp = new AllLocationsResult();

                foreach (DataColumn column in result.Columns)
                {
                    string name = GetDotNetName(column.ColumnName, column);
                    if (this.IsDebugEnabled) { LogDebug(data, string.Format("Finding property {0} for column {1}.", name, column.ColumnName)); }


                    // The lookup is case sensitive because IgnoreCase is not among the flags, so a
                    // column "city" would not reach City.
                    System.Reflection.PropertyInfo propInfo = dataType.GetProperty(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                    if (propInfo != null)
                    {
                        object value = row[column];
                        // DBNull is replaced by an empty string. That suits the string properties,
                        // but assigning it to the Guid or Int64 properties makes SetValue throw
                        // ArgumentException, which is then handled by the flag below.
                        if (Convert.IsDBNull(value))
                        {
                            value = string.Empty;
                            if (this.IsDebugEnabled) LogDebug(data, string.Format("Datacolumn {0} was DBNull-using string.Empty", column.ColumnName));
                        }


                        if (this.IsDebugEnabled) { LogDebug(data, string.Format("Setting property {0} from datacolumn {1} to value {2}", name, column.ColumnName, value)); }

                        // With the flag off, a failed assignment is logged and the row is still
                        // added, with that property left at its default.
                        if (!this.throwExceptionWhenValuesMismatch)
                        {
                            try
                            {
                                propInfo.SetValue(temp, value, null);
                            }
                            catch (Exception ex2)
                            {
                                LogError(data, string.Format("Could not set value for column because of exception: {0}", ex2.Message));
                            }
                        }
                        else
                        {
                            // With the flag on, the first failed assignment ends ConvertResult and
                            // Run, and no array is stored.
                            propInfo.SetValue(temp, value, null);
                        }
                    }
                    else
                    {
                        if (this.IsDebugEnabled) LogDebug(data, string.Format("Unable to find PropertyInfo for field {0}", name));
                    }
                }
                items.Add(temp);
            }

            return items.ToArray();
        }

        // Strips the characters matched by regex. If nothing is left, it falls back to "Result_"
        // plus the column ordinal. If the name does not start with a letter, it adds the prefix
        // "Field". Examples: "Zip" stays "Zip", "2nd" becomes "Field2nd", and "#" at ordinal 3
        // becomes "Result_3", which needs no prefix.
        private string GetDotNetName(string name, DataColumn col)
        {
            string result = regex.Replace(name, "");
            if (string.IsNullOrEmpty(result))
            {
                result = string.Concat("Result_", col.Ordinal);
            }
            if (!char.IsLetter(result[0]))
            {
                result = "Field" + result;
            }

            return result;
        }

        // Joins parameter strings with commas for RunReportWithParameters. The list starts empty
        // and nothing is added, so this returns null and Run calls RunReport.
        private string BuildReportParams(IData data)
        {
            List<string> reportParams = new List<string>();
            if (reportParams.Count > 0)
            {
                return string.Join(",", reportParams.ToArray());
            }
            else
            {
                return null;
            }
        }

        // Only the output variable name is checked here.
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList reasons = new InvalidReasonsList();
            if (string.IsNullOrEmpty(this.AllLocationsResultVariableName)) reasons.Add(new InvalidReason(this, "AllLocationsResultVariableName cannot be empty"));
            return reasons.GetInvalidReasons();
        }

        // Each key is read only if it is present, so data saved without it keeps the field's
        // initial value. Keys must match WriteToStream exactly, including
        // "_throwExceptionWhenValuesMismatch", whose leading underscore differs from the field
        // name.
        void IStorable.ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);

            if (stream.ContainsValue("_Timeout")) _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
			
            if (stream.ContainsValue("overrideDefaultUrl")) this.overrideDefaultUrl = stream.GetValue<bool>("overrideDefaultUrl");
            if (stream.ContainsValue("reportWebserviceUrl")) this.reportWebserviceUrl = stream.GetValue<string>("reportWebserviceUrl");
            if (stream.ContainsValue("_AllLocationsResultVariableName")) this._AllLocationsResultVariableName = stream.GetValue<string>("_AllLocationsResultVariableName");

            if (stream.ContainsValue("_throwExceptionWhenValuesMismatch"))
            {
                this.throwExceptionWhenValuesMismatch = stream.GetBoolean("_throwExceptionWhenValuesMismatch");
            }
        }

        // The base settings are written first, then this component's five values under the keys
        // ReadFromStream looks for. Renaming a key makes earlier saved data fall back to defaults.
        void IStorable.WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);

            stream.AddValue("_Timeout", _Timeout);
            stream.AddValue("reportWebserviceUrl", this.reportWebserviceUrl);
            stream.AddValue("overrideDefaultUrl", this.overrideDefaultUrl);
            stream.AddValue("_AllLocationsResultVariableName", this._AllLocationsResultVariableName);
            stream.AddValue("_throwExceptionWhenValuesMismatch", this.throwExceptionWhenValuesMismatch);
        }

        // Declares a single output: the variable currently named by
        // AllLocationsResultVariableName, typed as AllLocationsResult. Run fills it with an array.
        public DataDefinition[] GetAddedData()
        {
            DataDefinition[] res = new DataDefinition[1];
            res[0] = new DataDefinition(this.AllLocationsResultVariableName, typeof(AllLocationsResult), true);
            return res;
        }
    }
    #endregion


    #region Data Type
    /// <summary>
    /// The row type that ConvertResult fills by property name. Field_ResourceGuid and Field_id
    /// receive columns whose cleaned names start with an underscore, such as "_ResourceGuid" and
    /// "_id", because GetDotNetName adds "Field" in front of those.
    /// </summary>
    [Serializable]
    public class AllLocationsResult
    {

        private Guid m_Field_ResourceGuid;
        private string m_Name;
        private Int64 m_Field_id;
        private string m_Address;
        private string m_City;
        private string m_State;
        private string m_Country;
        private string m_Zip;        

        public AllLocationsResult()
        {
        }

        public Guid Field_ResourceGuid
        {
            get { return this.m_Field_ResourceGuid; }
            set { this.m_Field_ResourceGuid = value; }
        }

        public string Name
        {
            get { return this.m_Name; }
            set { this.m_Name = value; }
        }

        public Int64 Field_id
        {
            get { return this.m_Field_id; }
            set { this.m_Field_id = value; }
        }

        public string Address
        {
            get { return this.m_Address; }
            set { this.m_Address = value; }
        }

        public string City
        {
            get { return this.m_City; }
            set { this.m_City = value; }
        }

        public string State
        {
            get { return this.m_State; }
            set { this.m_State = value; }
        }

        public string Country
        {
            get { return this.m_Country; }
            set { this.m_Country = value; }
        }

        public string Zip
        {
            get { return this.m_Zip; }
            set { this.m_Zip = value; }
        }

        /// <summary>
        /// Writes one "Name = value" line per public property, found by reflection, so new
        /// properties appear here without changes to this method.
        /// </summary>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder("AllLocationsResult : ").AppendLine();
            PropertyInfo[] properties = this.GetType().GetProperties();
            foreach (PropertyInfo info in properties)
            {
                sb.AppendFormat("{0} = {1}", info.Name, info.GetValue(this, null)).AppendLine();
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// CanConvertFrom accepts only the exact AllLocationsResult type, because Type.Equals refuses
    /// subclasses. CreateNew returns an empty array or a new instance, depending on the flag.
    /// </summary>
    public class AllLocationsResultDataHandler : AbstractDataHandler, IMultipleValueDataHandler
    {
        protected override bool CanConvertFrom(Type type)
        {
            if (type.Equals(typeof(AllLocationsResult))) return true;
            else return false;
        }

        public override object CreateNew(bool array)
        {
            if (array) return new AllLocationsResult[0];
            else return new AllLocationsResult();
        }

        public override Type DataType
        {
            get { return typeof(AllLocationsResult); }
        }
    }
    #endregion
}
