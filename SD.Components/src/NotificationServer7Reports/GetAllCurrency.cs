/*
 * Runs one fixed report through a report management web service proxy and turns the returned rows
 * into an array of GetAllCurrencyResult objects stored in the workflow data. Run reads the server
 * settings and the timeout from the base component, and replaces the proxy URL only when the
 * override flag is set. It then builds a parameter string from the five string inputs and calls
 * either RunReport or RunReportWithParameters. The XML reply is reparsed into a DataTable by
 * FillDataSet, and ConvertResult copies each column into the result property whose name
 * GetDotNetName derives from the column name. Settings are persisted through IStorable under fixed
 * keys, GetAddedData declares the output variable, and a data handler lets the workflow create
 * single or array values of the result type.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Collections.Generic;
using Alvovio.Workflow.Core;
using LogicBase.Core;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Framework;

namespace SD.Components.NotificationServer7Reports
{
    [ServiceContext("ServiceDesk")]
    [ComponentCategory("Alvovio.Platform.Reporting.Search")]
    [ComponentImage("AltirisComponent.png", typeof(BaseAltirisSinglePathWSComponent))]
    [PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" }),
     PropertyPageJoin("Advanced", new string[] { "Others" }),
     PropertyPageJoin("Params Usage", new string[] { "input params", "output params" }),
     PropertyPageOrder(new string[] { "Configuration", "Advanced", "Params Usage", "Notification Server", "Settings" })]
    public class GetAllCurrency : BaseAltirisSinglePathWSComponent, IStorable, ISinglePathDataAdded
    {
        // Report identifier passed unchanged to both RunReport and RunReportWithParameters; it is
        // not configurable and is not persisted.
        const string reportGuid = "6391aa43-8567-4c59-9224-ef1f30f05d87";

        private bool overrideDefaultUrl = false;
        // Matches every character that is not an ASCII letter, digit or underscore; GetDotNetName
        // strips these from column names before looking up a property.
        private Regex regex = new Regex("[^a-zA-Z0-9_]");
        // Default endpoint, applied to the proxy only when overrideDefaultUrl is true; otherwise
        // the URL set up by GetWebService is kept.
        private string reportWebserviceUrl = "http://203.0.113.71/altiris/asdk.ns/ReportManagementService.asmx";

        public GetAllCurrency()
        {
        }

        #region Properties
        [PropertyIndex(0), DefaultValue(false), Category("relative url")]
        public bool OverrideDefaultUrl
        {
            get { return overrideDefaultUrl; }
            set { overrideDefaultUrl = value; }
        }

        [Category("relative url"), HideIfValueIs("OverrideDefaultUrl", false)]
        public string ReportWebserviceUrl
        {
            get { return reportWebserviceUrl; }
            set { reportWebserviceUrl = value; }
        }

        [Category("Error Handling")]
        private bool throwExceptionWhenValuesMismatch = false;
        // When false, a failed property assignment in ConvertResult is logged and skipped; when
        // true, the exception escapes and Run fails.
        public bool ThrowExceptionOnBadValues
        {
            get { return throwExceptionWhenValuesMismatch; }
            set { throwExceptionWhenValuesMismatch = value; }
        }

        private VariableOrValueDataType _ResourceType = new VariableOrValueDataType(typeof(string), "53C541EE-A276-45AF-B477-AC5226838E77");
        [Category("inputs"), VariableType(typeof(string))]
        public VariableOrValueDataType ResourceType
        {
            get { return _ResourceType; }
            set { this._ResourceType = value; }
        }
        private VariableOrValueDataType _DataClassFilter = new VariableOrValueDataType(typeof(string), "43da31ab-9a28-4985-bfe6-15f33a6037d4");
        [Category("inputs"), VariableType(typeof(string))]
        public VariableOrValueDataType DataClassFilter
        {
            get { return _DataClassFilter; }
            set { this._DataClassFilter = value; }
        }
        private VariableOrValueDataType _SearchString = new VariableOrValueDataType(typeof(string), "");
        [VariableType(typeof(string)), Category("inputs")]
        public VariableOrValueDataType SearchString
        {
            get { return _SearchString; }
            set { this._SearchString = value; }
        }
        // Held as a string and sent as text in the parameter string, so the default becomes
        // "MaxResults=100".
        private VariableOrValueDataType _MaxResults = new VariableOrValueDataType(typeof(string), "100");
        [VariableType(typeof(string)), Category("inputs")]
        public VariableOrValueDataType MaxResults
        {
            get { return _MaxResults; }
            set { this._MaxResults = value; }
        }
        private VariableOrValueDataType _QueryTimeout = new VariableOrValueDataType(typeof(string), "0");
        [Category("inputs"), VariableType(typeof(string))]
        public VariableOrValueDataType QueryTimeout
        {
            get { return _QueryTimeout; }
            set { this._QueryTimeout = value; }
        }

        // Name of the workflow variable that Run writes the result array to, and that GetAddedData
        // declares as an array of GetAllCurrencyResult.
        private string _GetAllCurrencyResultVariableName = "GetAllCurrencyResult";
        [VariableType(typeof(GetAllCurrencyResult), true, New = true), Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor)), Category("outputs")]
        public string GetAllCurrencyResultVariableName
        {
            get { return _GetAllCurrencyResultVariableName; }
            // Setting the name triggers revalidation, so an empty name is reported by
            // RunValidation right away rather than only when Run throws.
            set { _GetAllCurrencyResultVariableName = value; IsValid(true); }
        }
        #endregion

        #region Execution
        // Integer value, default 10000, that Run assigns to proxy.Timeout; the rule attribute
        // requires it to be non-empty.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000);
        [LogicBase.Core.Data.DataTypes.VariableOrValueNotEmptyRule, Category("Others"), VariableType(typeof(int), false, false)]
        public VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            set { _Timeout = value; IsValid(true); }
        }

        public override void Run(IData data)
        {
            // Same check as RunValidation, repeated because Run can be reached with an invalid
            // configuration; without it the array would be stored under an empty key.
            if (string.IsNullOrEmpty(GetAllCurrencyResultVariableName))
                throw new ArgumentException("GetAllCurrencyResultVariableName cannot be empty");

            string nsName = NotificationServerName.GetValue(data) as string;
            if (IsDebugEnabled)
            {
                LogDebug(data, "nsName = " + nsName);
            }

            // Direct cast, so a missing or non-boolean value throws InvalidCastException or
            // NullReferenceException here.
            bool useHTTPS = (bool)UseHTTPS.GetValue(data);

            if (IsDebugEnabled)
            {
                LogDebug(data, "overrideDefaultUrl = " + overrideDefaultUrl);
            }
            if (IsDebugEnabled)
            {
                LogDebug(data, "Url = " + reportWebserviceUrl);
            }
            
            Alvovio.Workflow.Core.ReportMgmtWS7.ReportManagementService proxy;

            // The base class builds the proxy for the configured server; the URL override and the
            // timeout must be applied after this call so they are not replaced.
            proxy = (Alvovio.Workflow.Core.ReportMgmtWS7.ReportManagementService)GetWebService(Alvovio.Workflow.Core.Constants.ReportMgmtWS7, data);
            

            if (overrideDefaultUrl)
            {
                proxy.Url = reportWebserviceUrl;
            }
            int timeout = (int)Timeout.GetValue(data);
            if (IsDebugEnabled)
                LogDebug(data, "Timeout = " + timeout);
            proxy.Timeout = timeout;
            if (IsDebugEnabled)
                LogDebug(data, "Using Url = " + proxy.Url);

            XmlNode result = null;
            string reportParams = BuildReportParams(data);
            // BuildReportParams returns null only when all five inputs are null, which the field
            // initializers prevent unless a setter assigned null; normally the parameterised call
            // is made.
            if (string.IsNullOrEmpty(reportParams))
            {
                result = proxy.RunReport(reportGuid);
            }
            else
            {
                result = proxy.RunReportWithParameters(reportGuid, reportParams);
            }

            // A reply with no rows or no inferred table gives an empty table, so the stored array
            // is empty rather than null.
            DataTable dataSet = FillDataSet(result);

            GetAllCurrencyResult[] resultArray = ConvertResult(dataSet, data);

            // Overwrites any earlier value of the variable on each run.
            data[GetAllCurrencyResultVariableName] = resultArray;
        }

        private DataTable FillDataSet(XmlNode node)
        {
            DataSet data = new DataSet();
            // The whole returned XML node is reparsed by DataSet.ReadXml; only the first table it
            // infers is used, and a response that yields no table gives an empty table.
            byte[] bytes = Encoding.UTF8.GetBytes(node.OuterXml);
            MemoryStream stream = new MemoryStream(bytes);
            data.ReadXml(stream);
            if (data.Tables.Count == 0)
                return new DataTable();

            return data.Tables[0];
        }

        // Creates one result object per row and, for each column, sets the public instance
        // property whose name GetDotNetName derives. Columns with no matching property are
        // ignored, so extra report columns are harmless. PropertyInfo.SetValue does no type
        // conversion: a value whose type differs from the property type throws. The row is still
        // added with that property left at its default unless throwExceptionWhenValuesMismatch is
        // set.
        private GetAllCurrencyResult[] ConvertResult(DataTable result, IData data)
        {
            List<GetAllCurrencyResult> list = new List<GetAllCurrencyResult>();

            Type type = typeof(GetAllCurrencyResult);

            if (IsDebugEnabled)
            {
                LogDebug(data, string.Format("Properties for type {0}:", "GetAllCurrencyResult"));
                // Lists the target type's properties so a column name that fails to match can be
                // compared with them in the log.
                foreach (PropertyInfo prop in type.GetProperties())
                {
                    LogDebug(data, string.Format("Property is {0}", prop.Name));
                }
            }

            GetAllCurrencyResult instance;

            foreach (DataRow row in result.Rows)
            {
                instance = new GetAllCurrencyResult();
                
                foreach (DataColumn col in result.Columns)
                {
                    string name = GetDotNetName(col.ColumnName, col);

                    if (IsDebugEnabled)
                    {
                        LogDebug(data, string.Format("Finding property {0} for column {1}.", name, col.ColumnName));
                    }
                    PropertyInfo info = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                    if (info != null)
                    {
                        object val = row[col];
                        // DBNull cannot be assigned to a string property, so an empty string is
                        // used instead; for a non-string property such as Field_guid the empty
                        // string then fails in SetValue.
                        if (Convert.IsDBNull(val))
                        {
                            val = string.Empty;
                            if (IsDebugEnabled)
                                LogDebug(data, string.Format("Datacolumn {0} was DBNull-using string.Empty", col.ColumnName));
                        }

                        if (IsDebugEnabled)
                        {
                            LogDebug(data, string.Format("Setting property {0} from datacolumn {1} to value {2}", name, col.ColumnName, val));
                        }

                        if (!throwExceptionWhenValuesMismatch)
                        {
                            try
                            {
                                info.SetValue(instance, val, null);
                            }
                            catch (Exception ex)
                            {
                                LogError(data, string.Format("Could not set value for column because of exception: {0}", ex.Message));
                            }
                        }
                        else
                        {
                            info.SetValue(instance, val, null);
                        }
                    }
                    else
                    {
                        if (IsDebugEnabled)
                            LogDebug(data, string.Format("Unable to find PropertyInfo for field {0}", name));
                    }
                }

                list.Add(instance);
            }

            return list.ToArray();
        }

        // Turns a column name into a property name: stripped characters are removed, an empty
        // result becomes "Result_" plus the column ordinal, and a name not starting with a letter
        // gets "Field" in front. Example: "_guid" stays "_guid", does not start with a letter, and
        // becomes "Field_guid", which matches the result property. "#" at ordinal 3 becomes
        // "Result_3".
        private string GetDotNetName(string name, DataColumn col)
        {
            string newName = regex.Replace(name, "");

            if (string.IsNullOrEmpty(newName))
            {
                newName = "Result_" + col.Ordinal;
            }

            // Char.IsLetter also accepts non-ASCII letters, but the regex has already removed
            // those, so only a leading digit or underscore gets the prefix.
            if (!Char.IsLetter(newName[0]))
            {
                newName = "Field" + newName;
            }

            return newName;
        }

        // Adds a "Name=value" pair for each non-null input in a fixed order and joins them with
        // commas. An input whose value is empty still contributes its pair, for example
        // "SearchString=". Values are inserted as they are, without escaping, so a value that
        // contains a comma or an equals sign changes how the string splits.
        private string BuildReportParams(IData data)
        {
            List<string> reportParams = new List<string>();
            if (ResourceType != null)
                reportParams.Add(string.Format("{0}={1}", "ResourceType", ResourceType.GetValue(data)));
            if (DataClassFilter != null)
                reportParams.Add(string.Format("{0}={1}", "DataClassFilter", DataClassFilter.GetValue(data)));
            if (SearchString != null)
                reportParams.Add(string.Format("{0}={1}", "SearchString", SearchString.GetValue(data)));
            if (MaxResults != null)
                reportParams.Add(string.Format("{0}={1}", "MaxResults", MaxResults.GetValue(data)));
            if (QueryTimeout != null)
                reportParams.Add(string.Format("{0}={1}", "QueryTimeout", QueryTimeout.GetValue(data)));

            if (reportParams.Count > 0)
            {
                return string.Join(",", reportParams.ToArray());
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region Serialization
        // Only the output variable name is checked; the inputs and the timeout rely on their
        // attributes and on the base class.
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList list = new InvalidReasonsList();
            if (string.IsNullOrEmpty(GetAllCurrencyResultVariableName))
                list.Add(new InvalidReason(this, "GetAllCurrencyResultVariableName cannot be empty"));
            return list.GetInvalidReasons();
        }

        void IStorable.ReadFromStream(ObjectReadStream stream)
        {
            // Base settings are read first, in the same order WriteToStream writes them.
            base.ReadFromStream(stream);

            // Each key is read only if present, so a stream saved without a key leaves that field
            // at its initializer default; the key strings must match WriteToStream exactly.
            if (stream.ContainsValue("_Timeout"))
                _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
            if (stream.ContainsValue("overrideDefaultUrl"))
                overrideDefaultUrl = stream.GetValue<bool>("overrideDefaultUrl");
            if (stream.ContainsValue("reportWebserviceUrl"))
                reportWebserviceUrl = stream.GetValue<string>("reportWebserviceUrl");
            if (stream.ContainsValue("_GetAllCurrencyResultVariableName"))
                _GetAllCurrencyResultVariableName = stream.GetValue<string>("_GetAllCurrencyResultVariableName");
            // This stored key differs from the field name; renaming it would make saved components
            // lose the setting.
            if (stream.ContainsValue("_throwExceptionWhenValuesMismatch"))
            {
                throwExceptionWhenValuesMismatch = stream.GetBoolean("_throwExceptionWhenValuesMismatch");
            }
            // Input keys carry a double underscore prefix; keep them identical to the keys used in
            // WriteToStream.
            if (stream.ContainsValue("__ResourceType"))
            {
                this._ResourceType = stream.GetValue<VariableOrValueDataType>("__ResourceType");
            }
            if (stream.ContainsValue("__DataClassFilter"))
            {
                this._DataClassFilter = stream.GetValue<VariableOrValueDataType>("__DataClassFilter");
            }
            if (stream.ContainsValue("__SearchString"))
            {
                this._SearchString = stream.GetValue<VariableOrValueDataType>("__SearchString");
            }
            if (stream.ContainsValue("__MaxResults"))
            {
                this._MaxResults = stream.GetValue<VariableOrValueDataType>("__MaxResults");
            }
            if (stream.ContainsValue("__QueryTimeout"))
            {
                this._QueryTimeout = stream.GetValue<VariableOrValueDataType>("__QueryTimeout");
            }

        }

        // Writes every persisted field on each save; a field added to the component must be added
        // both here and in ReadFromStream to survive a reload.
        void IStorable.WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);

            stream.AddValue("_Timeout", _Timeout);
            stream.AddValue("reportWebserviceUrl", reportWebserviceUrl);
            stream.AddValue("overrideDefaultUrl", overrideDefaultUrl);
            stream.AddValue("_GetAllCurrencyResultVariableName", _GetAllCurrencyResultVariableName);
            stream.AddValue("_throwExceptionWhenValuesMismatch", throwExceptionWhenValuesMismatch);
            stream.AddValue("__ResourceType", this._ResourceType);
            stream.AddValue("__DataClassFilter", this._DataClassFilter);
            stream.AddValue("__SearchString", this._SearchString);
            stream.AddValue("__MaxResults", this._MaxResults);
            stream.AddValue("__QueryTimeout", this._QueryTimeout);
        }

        #endregion

        #region ISinglePathDataAdded Members

        // Declares one output, an array (the true flag) of GetAllCurrencyResult under the current
        // variable name, so later workflow steps can bind to what Run stores.
        public DataDefinition[] GetAddedData()
        {
            DataDefinition[] resultDefs = new DataDefinition[1];
            resultDefs[0] = new DataDefinition(GetAllCurrencyResultVariableName, typeof(GetAllCurrencyResult), true);
            return resultDefs;
        }

        #endregion
    }

    #region Result class
    /// <summary>
    /// Row type filled by reflection in ConvertResult; its property names must equal the names
    /// GetDotNetName produces from the report's columns, or those columns are dropped.
    /// </summary>
    [Serializable]
    public class GetAllCurrencyResult
    {
        private Guid m_Field_guid;
        private string m_Name;

        public GetAllCurrencyResult()
        {
        }

        public Guid Field_guid
        {
            get { return m_Field_guid; }
            set { m_Field_guid = value;}
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value;  }
        }


        /// <summary>
        /// Writes a header line followed by one "Name = value" line for each public property, found
        /// by reflection, so new properties appear without changes here.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("GetAllCurrencyResult : ").AppendLine();
            Type t = this.GetType();
            foreach (PropertyInfo prop in t.GetProperties())
            {
                sb.AppendFormat("{0} = {1}", prop.Name, prop.GetValue(this, null)).AppendLine();
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Lets the workflow data system recognise GetAllCurrencyResult values and create empty single
    /// or array instances of them.
    /// </summary>
    public class GetAllCurrencyResultDataHandler : AbstractDataHandler, IMultipleValueDataHandler
    {
        protected override bool CanConvertFrom(Type type)
        {
            // Only the exact result type is accepted; an array type or a subclass returns false.
            if (type.Equals(typeof(GetAllCurrencyResult)))
                return true;
            return false;
        }

        public override object CreateNew(bool array)
        {
            // Returns a zero-length array for array variables, matching what Run stores when the
            // report returns no rows.
            if (array)
                return new GetAllCurrencyResult[0];
            return new GetAllCurrencyResult();
        }

        public override Type DataType
        {
            get { return typeof(GetAllCurrencyResult); }
        }
    }
    #endregion
}
