/*
 * Runs a fixed report on a report management web service and turns the XML it returns into an
 * array of GetOperatingSystemsListResult records in the process data. Run reads its settings from
 * the data and gets a ReportManagementService proxy from the base class. It may replace the
 * proxy's URL, sets its timeout, and calls the report with or without a parameter string from
 * BuildReportParams. FillDataSet loads the reply into a DataSet and keeps its first table, and
 * ConvertResult copies each column into the public property whose cleaned name matches it. The
 * IStorable methods persist the configuration, GetAddedData declares the output variable, and the
 * data handler lets the framework create and recognise the record type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Design;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;

using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Security;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Framework;
using LogicBase.Core.Licensing.New;
using System.ComponentModel;

using Alvovio.Workflow.Core;
using Alvovio.Workflow.Core.ReportMgmtWS7;

namespace SD.Components.NotificationServer7Reports
{
    /// <summary>
    /// GetWebService, NotificationServerName, UseHTTPS, IsDebugEnabled and the logging calls used
    /// in Run are not declared in this class, so they come from BaseBrarezaSinglePathWSComponent.
    /// </summary>
    [LogicBase.Core.PropertySheets.PropertyPageOrder("Configuration", "Advanced", "Params Usage", "Notification Server", "Settings")]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Configuration", "relative url", "headers", "inputs", "outputs")]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Advanced", "Others")]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Params Usage", "input params", "output params")]
    [LogicBase.Core.ComponentImage("BrarezaComponent.png", typeof(BaseBrarezaSinglePathWSComponent))]
    [LogicBase.Core.Licensing.New.Attributes.ServiceContext("ServiceDesk")]
    [LogicBase.Core.ComponentCategory("Alvovio.Service Desk.Notification Server Reports")]
    public class GetOperatingSystemsList : BaseBrarezaSinglePathWSComponent, LogicBase.Framework.IStorable, LogicBase.Core.ISinglePathDataAdded, LogicBase.Core.ISinglePathComponent
    {
        /// <summary>
        /// Report identifier passed unchanged to both RunReport and RunReportWithParameters.
        /// </summary>
        private const string reportGuid = "bc740fd1-690c-4ede-8f59-493577d8c752";
        /// <summary>
        /// When false, Run keeps the URL of the proxy returned by GetWebService, and
        /// reportWebserviceUrl is only written to the debug log.
        /// </summary>
        private bool overrideDefaultUrl = false;
        private string reportWebserviceUrl = "http://192.168.20.189/brareza/asdk.ns/ReportManagementService.asmx";
        /// <summary>
        /// Matches every character that is not an ASCII letter, digit or underscore, so
        /// GetDotNetName removes it, e.g. "OS Name" becomes "OSName".
        /// </summary>
        private Regex regex = new Regex("[^a-zA-Z0-9_]");
        /// <summary>
        /// False means a failed property assignment in ConvertResult is logged and skipped; true
        /// lets the exception leave Run. Exposed as ThrowExceptionOnBadValues and stored under the
        /// key "_throwExceptionWhenValuesMismatch".
        /// </summary>
        [Category("Error Handling")]
        private bool throwExceptionWhenValuesMismatch = false;

        public GetOperatingSystemsList()
            :base()
        {
            
        }

        #region Properties

        [PropertyIndex(0)]
        [Category("relative url")]
        [DefaultValue(false)]
        public bool OverrideDefaultUrl
        {
            get { return overrideDefaultUrl; }
            set { overrideDefaultUrl = value; }
        }

        /// <summary>
        /// Read by Run only when OverrideDefaultUrl is true; it then replaces the proxy's URL.
        /// </summary>
        [HideIfValueIs("OverrideDefaultUrl", false)]
        [Category("relative url")]
        public string ReportWebserviceUrl
        {
            get { return reportWebserviceUrl; }
            set { reportWebserviceUrl = value;  }
        }



        public bool ThrowExceptionOnBadValues
        {
            get { return throwExceptionWhenValuesMismatch; }
            set { throwExceptionWhenValuesMismatch = value; }
        }


        #endregion

        #region Variable Definitions

        /// <summary>
        /// Name of the data entry that receives the result array. The setter calls IsValid(true)
        /// because RunValidation reports an empty name.
        /// </summary>
        private string _GetOperatingSystemsListResultVariableName = "GetOperatingSystemsListResult";
        [VariableType(typeof(SD.Components.NotificationServer7Reports.GetOperatingSystemsListResult), true, New = true), Category("outputs"), Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        public string GetOperatingSystemsListResultVariableName
        {
            get { return _GetOperatingSystemsListResultVariableName; }
            set { _GetOperatingSystemsListResultVariableName = value; this.IsValid(true); }
        }

        /// <summary>
        /// Holds either a literal or a variable that resolves to an Int32, with 10000 as the
        /// literal default. Run assigns it unchanged to the proxy's Timeout.
        /// </summary>
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _Timeout = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(int), (object)10000);
        [VariableOrValueNotEmptyRule(), VariableTypeAttribute(typeof(System.Int32), false, false), Category("Others")]
        public LogicBase.Core.Data.DataTypes.VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            set { _Timeout = value; this.IsValid(true); }
        }

        #endregion

        public override void Run(LogicBase.Core.Data.IData data)
        {

            #region get parameters

            // Checked again at run time so that an empty name fails before any web call, rather
            // than at the data assignment at the end.
            if (String.IsNullOrEmpty(GetOperatingSystemsListResultVariableName))
                throw new System.ArgumentException("GetOperatingSystemsListResultVariableName cannot be empty");



            // The server name is only written to the debug log in this method.
            string nsName = (this.NotificationServerName.GetValue(data) as string);

            if (this.IsDebugEnabled)
            {
                LogDebug(data, "nsName = " + nsName);
            }


            bool secure = (bool)this.UseHTTPS.GetValue(data);


            if (this.IsDebugEnabled)
            {
                LogDebug(data, "overrideDefaultUrl = " + overrideDefaultUrl);
            }
            if (this.IsDebugEnabled)
            {
                LogDebug(data, "Url = " + reportWebserviceUrl);
            }

            // The URL override below must come after this call, because it replaces the URL that
            // the proxy was created with.
            ReportManagementService service = (ReportManagementService)base.GetWebService(Constants.ReportMgmtWS7, data);


            if (overrideDefaultUrl)
            {
                service.Url = reportWebserviceUrl;
            }

            // The cast expects the resolved value to be an Int32 and fails on any other type.
            Int32 tmp_Timeout = (Int32)Timeout.GetValue(data);
            if (IsDebugEnabled)
            {
                LogDebug(data, "Timeout = " + tmp_Timeout.ToString());
            }



            service.Timeout = tmp_Timeout;

            if (IsDebugEnabled)
            {
                LogDebug(data, "Using Url = " + service.Url);
            }            

            #endregion

            #region execute

            XmlNode ret = null;
            // A null or empty string selects the plain RunReport call, and a non-empty one is sent
            // as the report's parameter string.
            string parameters = BuildReportParams(data);

            if (string.IsNullOrEmpty(parameters))
            {
                ret = service.RunReport(reportGuid);
            }
            else
            {
                ret = service.RunReportWithParameters(reportGuid, parameters);
            }
            // Throws if the service returns null, since FillDataSet reads node.OuterXml; XML that
            // yields no table gives an empty result.
            System.Data.DataTable dt = FillDataSet(ret);
            // An empty table gives an empty array, not null, so the output variable is always
            // assigned once this line is reached.
            SD.Components.NotificationServer7Reports.GetOperatingSystemsListResult[] result = ConvertResult(dt, data);
            data[GetOperatingSystemsListResultVariableName] = result;

            #endregion
        }

        /// <summary>
        /// Serialises the node to UTF-8 bytes and lets DataSet.ReadXml build tables from the XML.
        /// Only the first table is returned, so any further tables it builds are dropped, and a
        /// reply that builds no table gives an empty DataTable.
        /// </summary>
        private System.Data.DataTable FillDataSet(System.Xml.XmlNode node)
        {
            DataSet ds = new System.Data.DataSet();
            Byte[] bytes = System.Text.Encoding.UTF8.GetBytes(node.OuterXml);
            MemoryStream stream = new MemoryStream(bytes);
            ds.ReadXml(stream);
            if (ds.Tables.Count == 0)
            {
                return new System.Data.DataTable();
            }
            return ds.Tables[0];
        }

        private SD.Components.NotificationServer7Reports.GetOperatingSystemsListResult[] ConvertResult(DataTable result, IData data)
        {
            List<SD.Components.NotificationServer7Reports.GetOperatingSystemsListResult> list = new List<SD.Components.NotificationServer7Reports.GetOperatingSystemsListResult>();
            // Reflection is done on the record type once. It is reused for every row and column
            // below.
            Type t = typeof(SD.Components.NotificationServer7Reports.GetOperatingSystemsListResult);
            #region fill output record
            // Lists the record's property names in the debug log so they can be compared with the
            // column names logged below.
            if (IsDebugEnabled)
            {
                LogDebug(data, string.Format("Properties for type {0}:", "GetOperatingSystemsListResult"));
                foreach (PropertyInfo info in t.GetProperties())
                {
                    LogDebug(data, string.Format("Property is {0}", info.Name));
                }
            }            

            // Every row produces one record. If no column matches a property, the record keeps
            // null in all its properties.
            foreach (DataRow row in result.Rows)
            {
                SD.Components.NotificationServer7Reports.GetOperatingSystemsListResult 
                    resultRecord = new SD.Components.NotificationServer7Reports.GetOperatingSystemsListResult();
                foreach (DataColumn col in result.Columns)
                {
                    string propertyName = GetDotNetName(col.ColumnName, col);
                    if (IsDebugEnabled)
                    {
                        LogDebug(data, string.Format("Finding property {0} for column {1}.", propertyName, col.ColumnName));
                    }

                    // The lookup is case-sensitive and covers only public instance properties. A
                    // column without a matching property is logged and ignored.
                    PropertyInfo prop = t.GetProperty(propertyName, 
                        BindingFlags.Instance | BindingFlags.Public);

                    if (prop != null)
                    {
                        object myvalue = row[col];
                        // DBNull becomes an empty string, so the string properties of the record
                        // receive "" rather than null for missing cells.
                        if (Convert.IsDBNull(myvalue))
                        {
                            myvalue = "";
                            if (IsDebugEnabled) LogDebug(data, string.Format("Datacolumn {0} was DBNull-using string.Empty", col.ColumnName));
                        }
                        
                        if (IsDebugEnabled)
                        {
                            LogDebug(data, string.Format("Setting property {0} from datacolumn {1} to value {2}", 
                                propertyName, col.ColumnName, myvalue));
                        }

                        // With the flag off, a value the property cannot accept (for example a
                        // type mismatch) is logged as an error and the next column is tried.
                        if (!throwExceptionWhenValuesMismatch)
                        {
                            try
                            {
                                prop.SetValue(resultRecord, myvalue, null);
                            }
                            catch (Exception e)
                            {
                                LogError(data, string.Format("Could not set value for column because of exception: {0}",
                                    e.Message));
                            }
                        }
                        else
                        {
                            // if this works out - let desiring programmer catch this
                            prop.SetValue(resultRecord, myvalue, null);
                        }

                    }
                    else
                    {
                        if (IsDebugEnabled) LogDebug(data, string.Format("Unable to find PropertyInfo for field {0}", propertyName));
                    }
                }
                // The record is added even when some of its assignments failed.
                list.Add(resultRecord);
            }
            #endregion
            return list.ToArray();
        }

        /// <summary>
        /// Turns a column name into a property name. "OS Version" becomes "OSVersion", and "%%"
        /// strips to "", which at ordinal 3 becomes "Result_3". "2ndName" becomes "Field2ndName",
        /// and "_x" becomes "Field_x" because an underscore is not a letter.
        /// </summary>
        private string GetDotNetName(string name, DataColumn col)
        {
            string rt = regex.Replace(name, "");
            if (string.IsNullOrEmpty(rt))
            {
                rt = "Result_" + col.Ordinal;
            }
            if (!char.IsLetter(rt[0]))
            {
                rt = "Field" + rt;
            }
            return rt;
        }

        /// <summary>
        /// Joins the collected entries with commas, so "a=1" and "b=2" give "a=1,b=2". An empty
        /// list returns null, which Run treats as a call without parameters.
        /// </summary>
        private string BuildReportParams(IData data)
        {           
            List<string> parameters = new List<string>();

            #region build parameters
            #endregion

            if (parameters.Count > 0)
            {
                return string.Join(",", parameters.ToArray());
            }
            return null;
        }

        /// <summary>
        /// Reports an empty output variable name, the same condition that Run rejects with an
        /// ArgumentException.
        /// </summary>
        protected override LogicBase.Framework.InvalidReason[] RunValidation()
        {
            InvalidReasonsList invalids = new InvalidReasonsList();

            if (String.IsNullOrEmpty(GetOperatingSystemsListResultVariableName))
                invalids.Add(new InvalidReason(this, "GetOperatingSystemsListResultVariableName cannot be empty"));

            return invalids.GetInvalidReasons();
        }


        #region IStorable Members

        /// <summary>
        /// Reads the base state first, then reads each key only if it is present, so a missing key
        /// leaves that field's initial value. The keys must match those written by WriteToStream.
        /// </summary>
        void LogicBase.Framework.IStorable.ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);

            if (stream.ContainsValue("_Timeout"))
                this._Timeout = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType)stream.GetValue("_Timeout", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));

            if (stream.ContainsValue("overrideDefaultUrl"))
                this.overrideDefaultUrl = stream.GetValue<bool>("overrideDefaultUrl");

            if (stream.ContainsValue("reportWebserviceUrl"))
                this.reportWebserviceUrl = stream.GetValue<string>("reportWebserviceUrl");

            if (stream.ContainsValue("_GetOperatingSystemsListResultVariableName"))
                this._GetOperatingSystemsListResultVariableName = (string)stream.GetValue<string>("_GetOperatingSystemsListResultVariableName");

            if (stream.ContainsValue("_throwExceptionWhenValuesMismatch"))
            {
                this.throwExceptionWhenValuesMismatch = stream.GetBoolean("_throwExceptionWhenValuesMismatch");
            }
        }

        /// <summary>
        /// Writes the base state first, then the five settings under the keys that ReadFromStream
        /// looks up.
        /// </summary>
        void LogicBase.Framework.IStorable.WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);

            stream.AddValue("_Timeout", this._Timeout);
            stream.AddValue("reportWebserviceUrl", this.reportWebserviceUrl);
            stream.AddValue("overrideDefaultUrl", this.overrideDefaultUrl);
            stream.AddValue("_GetOperatingSystemsListResultVariableName", this._GetOperatingSystemsListResultVariableName);
            stream.AddValue("_throwExceptionWhenValuesMismatch", this.throwExceptionWhenValuesMismatch);
        }

        #endregion

        #region ISinglePathDataAdded Members

        /// <summary>
        /// Declares one data entry, named by the current output variable name and typed as
        /// GetOperatingSystemsListResult, so that later steps can refer to it.
        /// </summary>
        public LogicBase.Core.Data.DataDefinition[] GetAddedData()
        {
            #region Create the DataDefinition
            DataDefinition[] dataDefinition = new DataDefinition[1];

            dataDefinition[0] = new DataDefinition(GetOperatingSystemsListResultVariableName, typeof(SD.Components.NotificationServer7Reports.GetOperatingSystemsListResult), true);
            #endregion


            return dataDefinition;
        }

        #endregion
    }

    /// <summary>
    /// Record filled by ConvertResult. Its property names must equal the cleaned column names of
    /// the report exactly, including case, to receive values.
    /// </summary>
    [Serializable()]
    public class GetOperatingSystemsListResult
    {

        #region Field declarations

        private string m_OSName;

        private string m_OSVersion;

        #endregion

        #region Constructor(s)/destructor

        /// <summary>
        /// Creates a new GetOperatingSystemsListResult instance.
        /// </summary>
        public GetOperatingSystemsListResult()
        {
        }

        #endregion

        #region  Properties

        public string OSName
        {
            get { return this.m_OSName; }
            set { this.m_OSName = value; }
        }

        public string OSVersion
        {
            get { return this.m_OSVersion; }
            set { this.m_OSVersion = value; }
        }

        #endregion

        #region  Methods

        /// <summary>
        /// Builds a header line followed by one "Name = value" line per public property, found by
        /// reflection. A null property prints as an empty value.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder("GetOperatingSystemsListResult : ").AppendLine();
            Type t = this.GetType();
            foreach (PropertyInfo info in t.GetProperties())
            {
                builder.AppendFormat("{0} = {1}", info.Name, info.GetValue(this, null)).AppendLine();
            }
            return builder.ToString();
        }

        #endregion

    }

    /// <summary>
    /// Recognises only the exact GetOperatingSystemsListResult type, because it compares with
    /// Equals and so excludes subclasses. CreateNew returns an empty array or a new record,
    /// depending on the array flag.
    /// </summary>
    public class GetOperatingSystemsListResultDataHandler : LogicBase.Core.Data.AbstractDataHandler, LogicBase.Core.Data.IMultipleValueDataHandler
    {
        protected override bool CanConvertFrom(Type type)
        {
            if (type.Equals(typeof(SD.Components.NotificationServer7Reports.GetOperatingSystemsListResult)))
                return true;
            else return false;
        }
        public override object CreateNew(bool array)
        {
            if (array)
                return new SD.Components.NotificationServer7Reports.GetOperatingSystemsListResult[0];
            else return new SD.Components.NotificationServer7Reports.GetOperatingSystemsListResult();
        }
        public override Type DataType
        {
            get { return typeof(SD.Components.NotificationServer7Reports.GetOperatingSystemsListResult); }
        }

    }
}
