/*
 * Runs a fixed Notification Server report through the report management web service and stores its
 * rows as an array of AssetsByLocationResult in a workflow variable. Run reads the server name,
 * URL override and timeout from the workflow data. It builds a filter string from LocationId with
 * BuildReportParams and calls the report with or without parameters. FillDataSet turns the reply
 * XML into a DataTable, and ConvertResult maps each column to a property by the name GetDotNetName
 * derives. ReadFromStream and WriteToStream persist the settings, and RunValidation and
 * GetAddedData describe the output variable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Design;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Xml;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Messaging;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Utilities.PropertySheets;

using LogicBase.Framework;
using LogicBase.Core.Licensing.New.Attributes;

using Alvovio.Workflow.Core;


namespace SD.Components.NotificationServerReports
{
    /// <summary>
    /// Adds one output variable to the workflow (see GetAddedData) and loads and saves its settings
    /// through the explicit IStorable members.
    /// </summary>
    [PropertyPageOrder("Configuration",
        "Advanced",
        "Params Usage",
        "Notification Server",
        "Settings")]
    [ComponentImage("AltirisComponent.png", typeof(BaseAltirisSinglePathWSComponent))]
    [ServiceContext("ServiceDesk")]
    [ComponentCategory("Alvovio.Service Desk.Notification Server Reports")]
    [PropertyPageJoin("Configuration", "relative url", "headers", "inputs", "outputs")]
    [PropertyPageJoin("Advanced", "Others")]
    [PropertyPageJoin("Params Usage", "input params", "output params")]

    public class AssetsByLocation : BaseAltirisSinglePathWSComponent, IStorable, ISinglePathDataAdded
    {
        #region private Fields

        /// <summary>
        /// Identifies the report passed to both RunReport and RunReportWithParameters; it is a
        /// constant and is not persisted.
        /// </summary>
        private const string reportGuid = "8e05b836-d1e6-4c6e-83c1-1c3fc8067fe0";
        /// <summary>
        /// When true, Run replaces the URL of the proxy returned by GetWebService with
        /// reportWebserviceUrl; when false that URL is only logged.
        /// </summary>
        private bool overrideDefaultUrl = false;
        private string reportWebserviceUrl = @"http://notificationserver.example/altiris/asdk.ns/ReportManagementService.asmx"; // Default text field for the relative URL.
        /// <summary>
        /// Matches every character other than ASCII letters, digits and underscore, so
        /// GetDotNetName can strip column names down to identifier characters.
        /// </summary>
        Regex regex = new Regex("[^a-zA-Z0-9_]");
        /// <summary>
        /// Chooses whether a failed property assignment in ConvertResult aborts the run (true) or
        /// is logged and skipped (false, the default).
        /// </summary>
        [Category("Error Handling")]
        private bool throwExceptionWhenValuesMismatch;
        /// <summary>
        /// Report filter sent as the Location Id parameter; it holds a literal string unless
        /// replaced by the property setter or by ReadFromStream.
        /// </summary>
        VariableOrValueDataType _LocationId = new VariableOrValueDataType(typeof(string), @"fc3e4f52-58ed-40cc-b43a-0b8f84677aee"); //Variable/Value as DataType
        string _AssetsByLocationResultVariableName = "AssetsByLocationResult"; // Variable name field.
        /// <summary>
        /// Evaluated in Run and cast to int before it is assigned to the proxy's Timeout, so it
        /// must resolve to an int; the default is 10000.
        /// </summary>
        VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000); // Default Timeout field.
        #endregion

        #region Constructor

        public AssetsByLocation() : base()
        {

        }

        #endregion

        #region Properties

        [DefaultValue(false)]
        [Category("relative url")]
        [PropertyIndex(0)]
        public bool OverrideDefaultUrl
        {
            get { return overrideDefaultUrl; }
            set { this.overrideDefaultUrl = value; }
        }

        [HideIfValueIs("OverrideDefaultUrl", false)]
        [Category("relative url")]
        public string ReportWebserviceUrl
        {
            get { return this.reportWebserviceUrl; }
            set { this.reportWebserviceUrl = value; }
        }

        /// <summary>
        /// Setting this to true makes ConvertResult rethrow conversion errors instead of logging
        /// them and continuing.
        /// </summary>
        public bool ThrowExceptionOnBadValues
        {
            get { return this.throwExceptionWhenValuesMismatch; }
            set { this.throwExceptionWhenValuesMismatch = value; }
        }

        [VariableType(typeof(string))]
        [Category("inputs")]
        public VariableOrValueDataType LocationId
        {
            get { return this._LocationId; }
            set
            {
                this._LocationId = value;

            }
        }

        /// <summary>
        /// Names the variable that Run writes the result array into; an empty name fails validation
        /// and makes Run throw before any web call.
        /// </summary>
        [VariableType(typeof(AssetsByLocationResult), true, New=true)]
        [Category("outputs")]
        [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        public string AssetsByLocationResultVariableName
        {
            get { return this._AssetsByLocationResultVariableName; }
            set
            {
                this._AssetsByLocationResultVariableName = value;
                // Reruns validation at once so the empty-name reason from RunValidation reflects
                // the new value.
                this.IsValid(true);
            }
        }

        [Category("Others")]
        [VariableOrValueNotEmptyRule]
        [VariableType(typeof(int), false, false)]
        public VariableOrValueDataType Timeout
        {
            get { return this._Timeout; }
            set
            {
                this._Timeout = value;
                // Revalidates so the rules on Timeout are checked against the new value.
                this.IsValid(true);
            }
        }


        #endregion



        /// <summary>
        /// Reads every setting from the current workflow data, calls the report, and assigns the
        /// converted array to the result variable; errors from the web call propagate out
        /// unchanged.
        /// </summary>
        public override void Run(IData data)
        {
            // Checked first so no web call is made when the output has nowhere to go.
            if (string.IsNullOrEmpty(this.AssetsByLocationResultVariableName))
                throw new ArgumentException("AssetsByLocationResultVariableName cannot be empty");

            string nsName = this.NotificationServerName.GetValue(data) as string;
            if (this.IsDebugEnabled)
            {
                this.LogDebug(data,"nsName = " + nsName);
            }

            // Cast to bool, so the UseHTTPS value must resolve to a bool or the run fails here.
            bool useHttps = (bool)this.UseHTTPS.GetValue(data);
            
            if (this.IsDebugEnabled)
            {
                this.LogDebug(data,"overrideDefaultUrl = "+ this.overrideDefaultUrl);
            }

            if (this.IsDebugEnabled)
            {
                this.LogDebug(data, "Url = " + this.reportWebserviceUrl);
            }


            // Get the webservice
            Alvovio.Workflow.Core.ReportMgmtWS.ReportManagementService WS =  (Alvovio.Workflow.Core.ReportMgmtWS.ReportManagementService) this.GetWebService(Constants.ReportMgmtWS, data);
            
            // If OverrideDefaultURL is set we should use the alternate URL.
            if (this.overrideDefaultUrl)
            {
                // Replaces whatever URL GetWebService configured; this happens before the "Using
                // Url" log, so that log shows the address actually used.
                WS.Url = this.reportWebserviceUrl;
            }

            // Get the Timeout value and set it on the webservice
            int timeout = (int)this.Timeout.GetValue(data);
            if (this.IsDebugEnabled)
            {
                this.LogDebug(data, "Timeout = " + timeout.ToString());
            }
            WS.Timeout = timeout;
            if (this.IsDebugEnabled)
            {
                this.LogDebug(data, "Using Url = " + WS.Url);
            }


            //This is the XML which will be returned from the Webservice.
            XmlNode node = null;
            
            // Null when LocationId is null; otherwise a comma-separated list such as "Location
            // Id=<value>", which selects the parameterised call.
            string reportParamString = this.BuildReportParams(data);
            if (string.IsNullOrEmpty(reportParamString))
            {
                //Call the Webperservice Method with out filter params.
                node = WS.RunReport(reportGuid);
            }
            else
            {
                //Call the Webperservice Method with filter params.
                node = WS.RunReportWithParameters(reportGuid, reportParamString);
            }
                 

            // A reply with no table or no rows gives an empty array rather than null.
            DataTable result = this.FillDataSet(node);
            AssetsByLocationResult[] converted = this.ConvertResult(result, data);
            data[this.AssetsByLocationResultVariableName] = converted;
            
        }

        /// <summary>
        /// Parses the response XML into a DataSet and returns its first table. An empty response
        /// with no table gives an empty table.
        /// </summary>
        private DataTable FillDataSet(XmlNode node)
        {
            DataSet ds = new DataSet();
            // Feeds the node's serialised XML to ReadXml as a UTF-8 stream, so node must be
            // non-null; without an inline schema ReadXml infers the columns from element names.
            byte[] buffer = (new UTF8Encoding()).GetBytes(node.OuterXml);
            MemoryStream xmlStream = new MemoryStream(buffer);
            ds.ReadXml(xmlStream);
            if (ds.Tables.Count == 0) return new DataTable();
            // Only the first table is used; any further tables that ReadXml creates for nested
            // elements are ignored.
            return ds.Tables[0];
        }

        /// <summary>
        /// Builds one AssetsByLocationResult per row by reflection. Each column name is turned into
        /// a property name, and columns with no matching public instance property are skipped,
        /// leaving that property at its default.
        /// </summary>
        private AssetsByLocationResult[] ConvertResult(DataTable result, IData data)
        {
            List<AssetsByLocationResult> al = new List<AssetsByLocationResult>();
            Type current = typeof(AssetsByLocationResult);

            // List all fields of type in a Log
            if (this.IsDebugEnabled)
            {
                this.LogDebug(data, string.Format("Properties for type {0}:", "AssetsByLocationResult"));
                foreach (PropertyInfo pi in current.GetProperties())
                {
                    this.LogDebug(data, string.Format("Property is {0}", pi.Name));
                }
            }
            
            foreach (DataRow row in result.Rows)
            {
                AssetsByLocationResult res = new AssetsByLocationResult();
                foreach (DataColumn col in result.Columns)
                {
                    string dotNetName = this.GetDotNetName(col.ColumnName, col);
                    if (this.IsDebugEnabled)
                    {
                        this.LogDebug(data,string.Format("Finding property {0} for column {1}.", dotNetName, col.ColumnName));
                    }
                    // The lookup is case-sensitive, so a column "assetname" does not fill
                    // AssetName.
                    PropertyInfo pi = current.GetProperty(dotNetName, BindingFlags.Public | BindingFlags.Instance);
                    if (pi != null)
                    {
                        object value = row[col];
                        if (Convert.IsDBNull(value))
                        {
                            // DBNull becomes string.Empty, which suits the string properties; for
                            // the Guid property SetValue then throws, so it stays Guid.Empty when
                            // errors are only logged.
                            value = string.Empty;
                            if (this.IsDebugEnabled) this.LogDebug(data, string.Format("Datacolumn {0} was DBNull-using string.Empty", col.ColumnName));
                        }
                        if (this.IsDebugEnabled)
                        {
                            this.LogDebug(data, string.Format("Setting property {0} from datacolumn {1} to value {2}", dotNetName, col.ColumnName, value));
                        }
                        // With the flag off, a value whose type does not match its property, such
                        // as a string for a Guid, is logged and that property keeps its default
                        // while the rest of the row is still filled.
                        if (!this.throwExceptionWhenValuesMismatch)
                        {
                            try
                            {
                                pi.SetValue(res, value, null);
                            }
                            catch (Exception e)
                            {
                                this.LogError(data, string.Format("Could not set value for column because of exception: {0}", e.Message));
                            }
                        }
                        else
                        {
                            // With the flag on, the same failure propagates out of Run before the
                            // result variable is assigned.
                            pi.SetValue(res, value, null);
                        }
                    }
                    else
                    {
                        if (this.IsDebugEnabled) this.LogDebug(data, string.Format("Unable to find PropertyInfo for field {0}", dotNetName));
                    }
                }
                al.Add(res);
            }
            return al.ToArray();
        }

        /// <summary>
        /// Examples: "Asset Name" becomes AssetName; "_ResourceGuid" keeps its underscore and,
        /// since it does not start with a letter, becomes Field_ResourceGuid; "123" becomes
        /// Field123; "%" strips to empty and becomes Result_3 for ordinal 3, which then keeps its
        /// name because R is a letter.
        /// </summary>
        private string GetDotNetName(string name, DataColumn col)
        {
            string dotNetName = regex.Replace(name, "");
            if (string.IsNullOrEmpty(dotNetName))
            {
                // The ordinal keeps fallback names distinct when several columns strip to nothing.
                dotNetName = "Result_" + col.Ordinal;
            }
            if (!char.IsLetter(dotNetName[0]))
            {
                dotNetName = "Field" + dotNetName;
            }
            return dotNetName;
        }


        /// <summary>
        /// Each parameter is written as name=value using the value's string form, with no escaping,
        /// and parameters are joined by commas; a null value gives "Location Id=".
        /// </summary>
        private string BuildReportParams(IData data)
        {
            List<string> paramList = new List<string>();

            if (this.LocationId != null)
                paramList.Add(string.Format("{0}={1}", this.BuildParameterNameWithSpacesIfNeeded("LocationId"), this.LocationId.GetValue(data)));

            if (paramList.Count > 0)
            {
                return string.Join(",", paramList.ToArray());
            }
            return null;
        }

        /// <summary>
        /// Inserts a space before each uppercase letter that follows a letter, with IndexOffset
        /// tracking where p[i] sits in result after earlier inserts. Trace for LocationId: the
        /// first match is at i=8 ('I' after 'n'), when IndexOffset is 8, so result becomes
        /// "Location Id". Runs of capitals are each split, so "LocationID" gives "Location I D"; an
        /// empty string is returned unchanged.
        /// </summary>
        private string BuildParameterNameWithSpacesIfNeeded(string p)
        {
            string result = p;
            int IndexOffset = 1;
            for (int lenCount = p.Length, i = 1; i < lenCount; i++)
            {
                if (char.IsLetter(p[i - 1]) && char.IsUpper(p[i]))
                {
                    string s1 = result.Substring(0, IndexOffset);
                    string s2 = result.Substring(IndexOffset);
                    result = s1 + " " + s2;
                    IndexOffset++;
                }
                IndexOffset++;
            }
            return result;
        }

        /// <summary>
        /// Repeats the empty-name check from Run so the problem is reported before Run executes.
        /// </summary>
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList reasons = new InvalidReasonsList();

            if (string.IsNullOrEmpty(this.AssetsByLocationResultVariableName))
                reasons.Add(new InvalidReason(this, "AssetsByLocationResultVariableName cannot be empty"));

            return reasons.GetInvalidReasons();
        }

        #region IStorable Members

        /// <summary>
        /// Each value is read only if its key is present, so a stream missing a key leaves that
        /// field at its initializer default.
        /// </summary>
        void IStorable.ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            if (stream.ContainsValue("_Timeout"))
                this._Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
            if (stream.ContainsValue("overrideDefaultUrl"))
                this.overrideDefaultUrl = stream.GetValue<bool>("overrideDefaultUrl");
            if (stream.ContainsValue("reportWebserviceUrl"))
                this.reportWebserviceUrl = stream.GetValue<string>("reportWebserviceUrl");
            if (stream.ContainsValue("_AssetsByLocationResultVariableName"))
                this._AssetsByLocationResultVariableName = stream.GetValue<string>("_AssetsByLocationResultVariableName");
            if (stream.ContainsValue("_throwExceptionWhenValuesMismatch"))
            {
                this.throwExceptionWhenValuesMismatch = stream.GetBoolean("_throwExceptionWhenValuesMismatch");
            }
            // A plain string under _LocationId is wrapped as a literal string value; __LocationId,
            // the key WriteToStream uses, is read afterwards and so wins when both are present.
            if (stream.ContainsValue("_LocationId"))
            {
                string locationId = stream.GetValue<string>("_LocationId");
                this._LocationId = new VariableOrValueDataType(typeof(string), locationId);
            }
            if (stream.ContainsValue("__LocationId"))
            {
                this._LocationId = stream.GetValue<VariableOrValueDataType>("__LocationId");
            }
        }

        /// <summary>
        /// Keys must stay in step with ReadFromStream, including
        /// "_throwExceptionWhenValuesMismatch", whose name differs from the field's; LocationId is
        /// written only under "__LocationId".
        /// </summary>
        void IStorable.WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_Timeout", this._Timeout);
            stream.AddValue("reportWebserviceUrl", this.reportWebserviceUrl);
            stream.AddValue("overrideDefaultUrl", this.overrideDefaultUrl);
            stream.AddValue("_AssetsByLocationResultVariableName", this._AssetsByLocationResultVariableName);
            stream.AddValue("_throwExceptionWhenValuesMismatch", this.throwExceptionWhenValuesMismatch);
            stream.AddValue("__LocationId", this._LocationId);
        }

        #endregion

        #region ISinglePathDataAdded Members

        /// <summary>
        /// Declares the single output variable under the configured name, typed
        /// AssetsByLocationResult with the true flag, in line with the array Run stores.
        /// </summary>
        public DataDefinition[] GetAddedData()
        {
            DataDefinition[] added = new DataDefinition[1];
            added[0] = new DataDefinition(this.AssetsByLocationResultVariableName, typeof(AssetsByLocationResult), true);
            return added;
        }

        #endregion
    }
}
