/*
 * Runs one fixed Notification Server report through the report management web service and turns
 * its rows into an array of GetAllDepartmentsResult objects stored in a workflow variable. Run
 * sets up the service client from the URL override, proxy flag and timeout, then calls the report.
 * It hands the returned XML to FillDataSet and passes the resulting table to ConvertResult, which
 * matches each column to a property by the name GetDotNetName builds. The throw-on-bad-values flag
 * decides whether failed property assignments are only logged or stop the run. Settings persist
 * through the IStorable methods, and the data handler creates and recognises the result type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Data;

using System.Xml;
using System.IO;
using System.Net;

using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities;

using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Utilities.PropertySheets;

using LogicBase.Framework;
using Alvovio.Workflow.Core;

namespace SD.Components.NotificationServer7Reports
{
    [ComponentImage("AltirisComponent.png", typeof(Alvovio.Workflow.Core.BaseAltirisSinglePathWSComponent))]
    [ComponentCategory("Alvovio 7.Platform.Reporting.Reports")]
    [PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" })]
    [PropertyPageJoin("Advanced", new string[] { "Others" })]
    [PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
    [PropertyPageOrder(new string[] { "Configuration", "Advanced", "Params Usage", "Notification Server", "Settings" })]
    public class GetAllDepartmentsComponent : BaseAltirisSinglePathWSComponent, IStorable, ISinglePathDataAdded
    {
        // Identifies the report to run. Run passes it unchanged to either RunReport or
        // RunReportWithParameters.
        private const string reportGuid = "5467C454-E66E-484D-A1A9-893BE49715B3";

        // Matches every character that is not an ASCII letter, digit or underscore. GetDotNetName
        // deletes these characters from column names before looking up a property.
        private System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9_]");
        // When true, Run replaces the service client's URL with reportWebserviceUrl. When false,
        // that URL is only logged.
        private bool overrideDefaultUrl = false;
        private string reportWebserviceUrl = "http://reportserver.example/altiris/asdk.ns/ReportManagementService.asmx";
        // Read by both Run and ConvertResult. When false, a value that cannot be assigned to its
        // property is logged and skipped. When true, the exception ends the run.
        [Category("Error Handling")]
        private bool throwExceptionWhenValuesMismatch = false;       

        // Names the workflow variable that receives the converted array. Run, RunValidation and
        // GetAddedData all read it, so an empty name fails validation and also makes Run throw.
        private string _GetAllDepartmentsResultVariableName = "GetAllDepartmentsResult";
        // Resolved against the workflow data in Run, cast to int and given to the service client's
        // Timeout. The default is 10000.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000);
        // True by default, in which case Run gives the client an empty WebProxy.
        private VariableOrValueDataType _DisableWebProxyDetection = new VariableOrValueDataType(typeof(bool), true);

        public GetAllDepartmentsComponent()
            : base()
        {
            // nothing to do
        }

        #region Properties

        [Category("relative url"),
            PropertyIndex(0),
            DefaultValue(false)]
        public bool OverrideDefaultUrl
        {
            get { return this.overrideDefaultUrl; }
            // Unlike the output-name and timeout setters, this setter does not re-run validation.
            set { this.overrideDefaultUrl = value; }
        }

        // Shown in the property sheet only when OverrideDefaultUrl is true, which is also the only
        // case in which Run uses it.
        [Category("relative url"),
                HideIfValueIs("OverrideDefaultUrl", false)]
        public string ReportWebserviceUrl
        {
            get { return this.reportWebserviceUrl; }
            set { this.reportWebserviceUrl = value; }
        }

        // Persisted by WriteToStream under the key _throwExceptionWhenValuesMismatch.
        public bool ThrowExceptionOnBadValues
        {
            get { return this.throwExceptionWhenValuesMismatch; }
            set { this.throwExceptionWhenValuesMismatch = value; }
        }

        [Category("outputs"),
         Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor)),
         VariableType(typeof(SD.Components.NotificationServer7Reports.GetAllDepartmentsResult), true, New = true)]
        public string GetAllDepartmentsResultVariableName
        {
            get { return this._GetAllDepartmentsResultVariableName; }
            // Re-runs validation so that an empty name is reported at once; see RunValidation.
            set { this._GetAllDepartmentsResultVariableName = value; this.IsValid(true); }
        }

        [Category("Others"),
        VariableOrValueNotEmptyRule(),
        VariableType(typeof(int), false, false)]
        public VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            // Every assignment re-runs validation.
            set { this._Timeout = value; this.IsValid(true); }
        }

        [Category("Others"),
        VariableOrValueNotEmptyRule(),
        VariableType(typeof(bool), false, false)]
        public VariableOrValueDataType DisableWebProxyDetection
        {
            get { return _DisableWebProxyDetection; }
            set { this._DisableWebProxyDetection = value; this.IsValid(true); }
        }

        #endregion

        // The order of steps matters. The client is fetched first, then the URL override, proxy
        // and timeout are applied, and only then is the report called, so every setting affects
        // that call. The result variable is written only after ConvertResult returns.
        public override void Run(IData data)
        {
            // Repeats the RunValidation check, so nothing is sent to the service when the output
            // name is empty.
            if (string.IsNullOrEmpty(this.GetAllDepartmentsResultVariableName))
                throw new ArgumentException("GetAllDepartmentsResultVariableName cannot be empty");

            string nsName = this.NotificationServerName.GetValue(data) as string;
            if (this.IsDebugEnabled)
            {
                LogDebug(data, "nsName = " + nsName);
            }

            bool UseHTTPS = (bool)this.UseHTTPS.GetValue(data);

            if (this.IsDebugEnabled)
            {
                LogDebug(data, "overrideDefaultUrl = " + this.overrideDefaultUrl);
            }
            if (this.IsDebugEnabled)
            {
                LogDebug(data, "Url = " + this.reportWebserviceUrl);
            }

            // GetWebService supplies the report management client. The cast throws
            // InvalidCastException if the object is not a ReportManagementService.
            Alvovio.Workflow.Core.ReportMgmtWS7.ReportManagementService wsReportManagement = (Alvovio.Workflow.Core.ReportMgmtWS7.ReportManagementService)this.GetWebService(Alvovio.Workflow.Core.Constants.ReportMgmtWS7, data);
            // Applied after GetWebService, so the override replaces whatever URL the client was
            // given.
            if (this.overrideDefaultUrl)
            {
                wsReportManagement.Url = this.reportWebserviceUrl;
            }
            // A null setting leaves the client's proxy unchanged.
            if (_DisableWebProxyDetection != null && (bool)_DisableWebProxyDetection.GetValue(data))
            {
                // An empty WebProxy sends this call directly, leaving the process-wide default proxy
                // untouched.
                wsReportManagement.Proxy = new System.Net.WebProxy();
            }
            // Unboxing with (int) requires the resolved value to be an int. Any other type throws
            // InvalidCastException before the report is called.
            int timeout = (int)Timeout.GetValue(data);
            if (this.IsDebugEnabled)
            {
                LogDebug(data, "Timeout = " + timeout);
            }
            wsReportManagement.Timeout = timeout;

            if (IsDebugEnabled)
            {
                // Logs the URL actually used, after any override, which can differ from the
                // configured URL logged above.
                LogDebug(data, "Using Url = " + wsReportManagement.Url);
            }
            XmlNode node = null;

            // A null or empty string selects the plain RunReport call. Any other string goes to
            // RunReportWithParameters as a comma-joined list.
            string reportParams = BuildReportParams(data);

            if (string.IsNullOrEmpty(reportParams))
            {
                node = wsReportManagement.RunReport(reportGuid);
            }
            else
            {
                node = wsReportManagement.RunReportWithParameters(reportGuid, reportParams);
            }

            // If the XML yields no table, the table is empty and the variable receives a
            // zero-length array.
            DataTable result = FillDataSet(node);

            // If conversion or storing throws, the variable is left as it was; the exception
            // reaches the caller only when ThrowExceptionOnBadValues is set.
            try
            {
                // With the flag off, ConvertResult logs and skips failed assignments, so the array
                // is stored with those properties left at their defaults. With the flag on, the
                // exception rethrown from ConvertResult is passed on by the catch below.
                GetAllDepartmentsResult[] converted = this.ConvertResult(result, data);

                // Stores the array, possibly empty, under the configured name. GetAddedData
                // declares the same name.
                data[GetAllDepartmentsResultVariableName] = converted;
            }
            catch
            {
                if (throwExceptionWhenValuesMismatch)
                    throw;
            }
        }

        // Re-reads the returned XML through a DataSet so the columns and their types are inferred
        // from the XML itself; only the first table is used. A result that yields no table gives
        // an empty table.
        private DataTable FillDataSet(XmlNode node)
        {
            DataSet ds = new DataSet();

            // Encoded to UTF-8 bytes only to give ReadXml a stream to read from.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(node.OuterXml);

            MemoryStream stm = new MemoryStream(bytes);

            ds.ReadXml(stm);
            if (ds.Tables.Count == 0) return new DataTable();
            return ds.Tables[0];
        }

        // Builds one result object per row. For each column it sets the public instance property
        // whose name GetDotNetName derives, using a case-sensitive lookup. Columns with no
        // matching property are skipped, and properties with no column keep their defaults. For
        // example, a column named _ResourceGuid becomes Field_ResourceGuid and fills that
        // property, while a column named Phone is only noted in the debug log.
        private GetAllDepartmentsResult[] ConvertResult(DataTable result, IData data)
        {
            List<GetAllDepartmentsResult> output = new List<GetAllDepartmentsResult>();

            Type resultType = typeof(GetAllDepartmentsResult);

            // Lists the result type's public properties in the debug log, so they can be compared
            // with the column names logged below.
            if (this.IsDebugEnabled)
            {
                LogDebug(data, string.Format("Properties for type {0}:", "GetAllDepartmentsResult"));
                PropertyInfo[] infos = resultType.GetProperties();
                foreach (PropertyInfo pi in infos)
                {
                    LogDebug(data, string.Format("Property is {0}", pi.Name));
                }
            }

            foreach (DataRow dataRow in result.Rows)
            {
                GetAllDepartmentsResult res = new GetAllDepartmentsResult();

                foreach (DataColumn col in result.Columns)
                {
                    // The column is passed so its ordinal can name a column whose name reduces to
                    // nothing.
                    String propertyName = this.GetDotNetName(col.ColumnName, col);
                    if (this.IsDebugEnabled)
                    {
                        LogDebug(data, string.Format("Finding property {0} for column {1}.", propertyName, col.ColumnName));
                    }
                    PropertyInfo pInfo = resultType.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public);
                    if (pInfo != null)
                    {
                        object value = dataRow[col];
                        // DBNull becomes an empty string, which only string properties accept. For
                        // Field_ResourceGuid, a Guid, the SetValue below throws instead.
                        if (Convert.IsDBNull(value))
                        {
                            value = String.Empty;
                            if (IsDebugEnabled)
                                LogDebug(data, string.Format("Datacolumn {0} was DBNull-using string.Empty", col.ColumnName));
                        }
                        if (this.IsDebugEnabled)
                        {
                            LogDebug(data, string.Format("Setting property {0} from datacolumn {1} to value {2}", propertyName, col.ColumnName, value));
                        }
                        if (!this.throwExceptionWhenValuesMismatch)
                        {
                            try
                            {
                                // SetValue does no type conversion. The column's runtime value
                                // must already fit the property type; otherwise the exception is
                                // logged and the property keeps its default.
                                pInfo.SetValue(res, value, null);
                            }
                            catch (Exception ex)
                            {
                                LogError(data, string.Format("Could not set value for column because of exception: {0}", ex.Message));
                            }
                        }
                        else
                        {
                            // With the flag on, a failed assignment is logged and the exception
                            // is propagated.
                            try
                            {
                                pInfo.SetValue(res, value, null);
                            }
                            catch (Exception ex)
                            {
                                // log the failure, then pass it on to the caller
                                LogError(data, string.Format("Could not set value for column because of exception: {0}", ex.Message));
                                // Rethrown to Run, whose catch passes it on because the same flag
                                // is set.
                                throw;
                            }
                        }
                    }
                    else
                    {
                        if (this.IsDebugEnabled)
                            LogDebug(data, string.Format("Unable to find PropertyInfo for field {0}", propertyName));
                    }
                }
                // Added even when some of its properties failed, as long as no exception left the
                // column loop.
                output.Add(res);
            }

            return output.ToArray();
        }

        // Turns a column name into a candidate property name. Characters outside the regex set are
        // deleted, a name left empty becomes Result_ plus the column ordinal, and a name not
        // starting with a letter gets Field in front. Name stays Name, _ResourceGuid gives
        // Field_ResourceGuid, 2nd Line gives Field2ndLine, and a column named # at ordinal 3 gives
        // Result_3.
        private string GetDotNetName(string name, DataColumn col)
        {
            string result = regex.Replace(name, string.Empty);
            if (string.IsNullOrEmpty(result))
            {
                result = "Result_" + col.Ordinal;
            }
            // Result cannot be empty here, so result[0] is always in range.
            if (!char.IsLetter(result[0]))
            {
                result = "Field" + result;
            }

            return result;
        }

        // Joins the collected entries with commas and returns null when there are none, which Run
        // treats as a report without parameters.
        private string BuildReportParams(IData data)
        {
            List<string> parameterList = new List<string>();

            if (parameterList.Count > 0)
            {
                string reportParams = string.Join(",", parameterList.ToArray());
                return reportParams;
            }
            else
            {
                return null;
            }
        }

        // Checks only the output variable name; the same condition makes Run throw.
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList reasons = new InvalidReasonsList();

            if (string.IsNullOrEmpty(this.GetAllDepartmentsResultVariableName))
                reasons.Add(new InvalidReason(this, "GetAllDepartmentsResultVariableName cannot be empty"));

            return reasons.GetInvalidReasons();
        }

        #region IStorable Members

        // Loads base state first, then each setting only if its key was saved, so a missing key
        // keeps the field's initializer value. Keys must match those written by WriteToStream
        // exactly, or saved values fall back to defaults. Fields are assigned directly, so the
        // setters' validation is not triggered.
        void IStorable.ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);

            if (stream.ContainsValue("_Timeout"))
                this._Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));

            if (stream.ContainsValue("overrideDefaultUrl"))
                this.overrideDefaultUrl = stream.GetValue<bool>("overrideDefaultUrl");
            if (stream.ContainsValue("reportWebserviceUrl"))
                this.reportWebserviceUrl = stream.GetValue<string>("reportWebserviceUrl");

            if (stream.ContainsValue("_GetAllDepartmentsResultVariableName"))
                this._GetAllDepartmentsResultVariableName = stream.GetValue<string>("_GetAllDepartmentsResultVariableName");
            if (stream.ContainsValue("_throwExceptionWhenValuesMismatch"))
            {
                this.throwExceptionWhenValuesMismatch = stream.GetBoolean("_throwExceptionWhenValuesMismatch");
            }
            if (stream.ContainsValue("_DisableWebProxyDetection"))
                this._DisableWebProxyDetection = stream.GetValue<VariableOrValueDataType>("_DisableWebProxyDetection");
        }

        // Writes base state first, as ReadFromStream reads it first. The other values are looked
        // up by key on reading, so their order here need not match.
        void IStorable.WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);

            stream.AddValue("_Timeout", this._Timeout);
            stream.AddValue("reportWebserviceUrl", this.reportWebserviceUrl);
            stream.AddValue("overrideDefaultUrl", this.overrideDefaultUrl);

            stream.AddValue("_GetAllDepartmentsResultVariableName", this._GetAllDepartmentsResultVariableName);
            stream.AddValue("_throwExceptionWhenValuesMismatch", this.throwExceptionWhenValuesMismatch);
            stream.AddValue("_DisableWebProxyDetection", this._DisableWebProxyDetection);
        }

        #endregion

        #region ISinglePathDataAdded Members

        // Declares the one variable Run writes, using the configured name and the result type, so
        // a renamed output is declared under its new name.
        public DataDefinition[] GetAddedData()
        {
            DataDefinition[] added = new DataDefinition[1];
            added[0] = new DataDefinition(this.GetAllDepartmentsResultVariableName, typeof(GetAllDepartmentsResult), true);
            return added;
        }

        #endregion
    }

    /// <summary>
    /// Holds one report row. ConvertResult fills the properties by name, so renaming a property
    /// breaks its match with a column unless GetDotNetName yields the new name.
    /// </summary>
    [Serializable]
    public class GetAllDepartmentsResult
    {
        public GetAllDepartmentsResult()
        {
        }

        /// <summary>
        /// Filled from a column named _ResourceGuid, because GetDotNetName prefixes Field to names
        /// that start with an underscore.
        /// </summary>
        public Guid Field_ResourceGuid
        {
            get { return m_Field_ResourceGuid; }
            set { m_Field_ResourceGuid = value; }
        }

        private Guid m_Field_ResourceGuid;

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        private string m_Name;

        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }

        private string m_Description;

        public string Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        private string m_Id;

        public string Telephone
        {
            get { return m_Telephone; }
            set { m_Telephone = value; }
        }

        private string m_Telephone;

        public string Fax
        {
            get { return m_Fax; }
            set { m_Fax = value; }
        }

        private string m_Fax;

        public string Email
        {
            get { return m_Email; }
            set { m_Email = value; }
        }

        private string m_Email;

        /// <summary>
        /// Writes a header line and then one "name = value" line per public property found by
        /// reflection, so any added property appears without changes here.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder("GetAllDepartmentsResult : ").AppendLine();

            Type type = this.GetType();
            foreach (PropertyInfo p in type.GetProperties())
            {
                builder.AppendFormat("{0} = {1}", p.Name, p.GetValue(this, null)).AppendLine();
            }

            return builder.ToString();
        }
    }

    /// <summary>
    /// Accepts exactly the GetAllDepartmentsResult type and creates empty arrays or fresh instances
    /// of it.
    /// </summary>
    public class GetAllDepartmentsResultDataHandler : AbstractDataHandler, IMultipleValueDataHandler
    {
        protected override bool CanConvertFrom(Type type)
        {
            // Type.Equals matches only the exact type; derived types are rejected.
            if (type.Equals(typeof(GetAllDepartmentsResult)))
                return true;
            else
                return false;
        }

        public override object CreateNew(bool array)
        {
            // A zero-length array is also what Run stores when the report returns no rows.
            if (array)
                return new GetAllDepartmentsResult[0];
            else
                return new GetAllDepartmentsResult();
        }

        public override Type DataType
        {
            get
            {
                return typeof(GetAllDepartmentsResult);
            }
        }
    }
}
