/*
 * Runs one fixed Notification Server report through the report management web service, passing a
 * login name or email as its parameter. It turns the returned XML into an array of typed user
 * records, which it stores in a workflow variable. Run configures the service proxy and builds the
 * parameter string with BuildReportParams. FillDataSet then infers a DataTable from the XML, and
 * ConvertResult copies each column into the same-named property of FindUserByNameOrEmailResult by
 * reflection. The IStorable members persist the configuration under fixed keys, GetAddedData
 * declares the output variable, and the data handler lets the engine create and recognise the
 * result type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Services.Protocols;
using System.Xml;
using System.Reflection;
using LogicBase.Framework;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities.PropertySheets;
using Alvovio.Workflow.Core;

namespace SD.Components.NotificationServer7Reports
{
    //FindUserByNameOrEmail Report Guid: "53c0a058-ffee-49fc-aec5-a6a4fbccf96c"
    [ComponentImage("BrarezaComponent.png", typeof(BaseBrarezaSinglePathWSComponent))]
    [ServiceContext("ServiceDesk")]
    [ComponentCategory("Alvovio.Platform.Reporting.User")]
    [PropertyPageJoin("Configuration", new[] { "relative url", "headers", "inputs", "outputs" })]
    [PropertyPageJoin("Advanced", new[] { "Others" })]
    [PropertyPageJoin("Params Usage", new[] {"input params", "output params" })]
    [PropertyPageOrder(new[] { "Configuration", "Advanced", "Params Usage", "Notification Server", "Settings" })]
    public class FindUserByNameOrEmail : BaseBrarezaSinglePathWSComponent, IStorable, ISinglePathDataAdded
    {
        //Report Guid from "Sample Agent Scripting Reports" 
        // Editor folder
        private const string reportGuid = "53c0a058-ffee-49fc-aec5-a6a4fbccf96c"; 
	    
        #region fields 

        // When true, Run replaces the URL of the proxy returned by GetWebService with
        // reportWebserviceUrl; when false that URL is kept.
        private bool overrideDefaultUrl;

        // defines if values that cause Exceptions (e.g. mapping DataTime to a String) are thrown (true) 
        // of ignored (false). The latter also excludes a report column from its assignments to the report's 
        // result objects
        [Category("Error Handling")]
        private bool throwExceptionWhenValuesMismatch;

        // Matches one character outside ASCII letters, digits and underscore; GetDotNetName
        // removes every match, so a column "E-mail Address" becomes "EmailAddress".
        private Regex regex = new Regex("[^a-zA-Z0-9_]"); // invalid field name characters

        // Used only while overrideDefaultUrl is true; it is persisted under the key
        // "reportWebserviceUrl".
        private string reportWebserviceUrl = "http://203.0.113.71/brareza/asdk.ns/ReportManagementService.asmx";

        // Resolved against the workflow data at run time and sent as the report's only parameter.
        private VariableOrValueDataType _LoginNameOrEmail = new VariableOrValueDataType(typeof(string), "");

        // Name of the workflow variable that receives the result array; Run throws and
        // RunValidation reports an invalid reason when it is empty.
        private string _FindUserByNameOrEmailResultVariableName = "FindUserByNameOrEmailResult";

        // Assigned to the proxy's Timeout, which is in milliseconds, so the default 10000 waits 10
        // seconds.
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000);

        // With the default true, Run gives the proxy an empty WebProxy instead of the detected
        // one.
        private VariableOrValueDataType _DisableWebProxyDetection = new VariableOrValueDataType(typeof(bool), true);

        #endregion
         
        #region Configuration properties

        // While this flag is false, HideIfValueIs hides ReportWebserviceUrl in the property sheet.
        [Category("relative url")]      
        [DefaultValue(false)]
        [PropertyIndex(0)]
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

        [Category("relative url")]
        [HideIfValueIs("OverrideDefaultUrl", false)]
        // change static string as needed for servers overrideDefaultUrl URL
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
        
        // sets/gets the error behavior for non-compilable assignments
        public bool ThrowExceptionOnBadValues
        {
            // Reads the field that ConvertResult checks; it is stored under the key
            // "_throwExceptionWhenValuesMismatch".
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

        #region Input properties
        // May hold a literal or a variable reference; BuildReportParams resolves it with
        // GetValue(data).
        [VariableType(typeof(string))]
        [Category("inputs")]
        public VariableOrValueDataType LoginNameOrEmail
        {
            get
            {
                return _LoginNameOrEmail;
            }
            set
            {
                _LoginNameOrEmail = value;
            }
      
        }
        #endregion

        #region Output properties
        // The second argument true marks the variable as an array, matching the
        // FindUserByNameOrEmailResult[] that Run stores.
        [VariableType(typeof(FindUserByNameOrEmailResult), true, New=true)]
        [Category("outputs")]
        [Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string FindUserByNameOrEmailResultVariableName
        {
            get
            {
                return _FindUserByNameOrEmailResultVariableName;
            }
            set
            {
                _FindUserByNameOrEmailResultVariableName = value;
                // Revalidating on each change lets the designer flag an emptied name at once
                // through RunValidation.
                this.IsValid(true);
            }
        }
        #endregion

        #region Others
        // Must not be empty, because Run unboxes the resolved value straight to int.
        [VariableOrValueNotEmptyRule]
        [Category("Others")]
        [VariableType(typeof(Int32),false,false)]
        public VariableOrValueDataType Timeout
        {
            get 
            { 
                return _Timeout; 
            }
            set 
            { 
                _Timeout = value;
                this.IsValid(true);
            }
        }
        [Category("Others")]
        [VariableOrValueNotEmptyRule]
        [VariableType(typeof(Boolean),false,false)]
        public VariableOrValueDataType DisableWebProxyDetection
        {
            get 
            { 
                return _DisableWebProxyDetection; 
            }
            set 
            { 
                _DisableWebProxyDetection = value;
                this.IsValid(true);
            }
        }
        #endregion

        #region IActivity Members

        // implementation for the componets run functionality   
        public override void Run(IData data)
        {
            // parameter validation 
            if (String.IsNullOrEmpty(FindUserByNameOrEmailResultVariableName)) throw new ArgumentException("FindUserByNameOrEmailResultVariableName cannot be empty");

            // NotificationServerName and UseHTTPS are inherited from the base component; the
            // server name is only logged.
            string nsName = this.NotificationServerName.GetValue(data) as string;

            // nsName is only for informational purposes
            if (IsDebugEnabled)
            {
                LogDebug(data, "nsName = " + nsName);
            }

            bool useHTTPS = (bool)this.UseHTTPS.GetValue(data);

            if (IsDebugEnabled)
            {
                LogDebug(data, "overrideDefaultUrl = " + overrideDefaultUrl);
            }
            if (IsDebugEnabled)
            {
                LogDebug(data, "Url = " + reportWebserviceUrl);
            }

            // service instance to use

            Alvovio.Workflow.Core.ReportMgmtWS7.ReportManagementService reportMgmnt =
                (Alvovio.Workflow.Core.ReportMgmtWS7.ReportManagementService)this.GetWebService(
                    Constants.ReportMgmtWS7, data);
            
            
            // overrideDefaultUrl hard-coded address         
            if (overrideDefaultUrl)
            {
                // The override is applied before the proxy and timeout are set, and the URL
                // finally used is logged afterwards.
                reportMgmnt.Url = reportWebserviceUrl;
            }
            if( _DisableWebProxyDetection != null && (bool) _DisableWebProxyDetection.GetValue( data))
            {
                // An empty WebProxy sends this client's requests directly, leaving the static
                // DefaultWebProxy untouched for every other WebRequest in the process.
                reportMgmnt.Proxy = new System.Net.WebProxy();
            }
            // The local variable shadows the property, so this.Timeout is needed to reach the
            // property; a resolved value that is not an int makes the unboxing cast throw.
            int Timeout = (int) this.Timeout.GetValue(data);
            if (IsDebugEnabled)
            {
                LogDebug(data, "Timeout = " + Timeout);
            }
            reportMgmnt.Timeout = Timeout;

            if (IsDebugEnabled)
            {
                LogDebug(data, "Using Url = " + reportMgmnt.Url);
            }

            // value to hold the result of the executed reports

            XmlNode resultNode = null;

            // start building the comma separated list of parameters for the report

            // taking NS params as given
            string reportParams = this.BuildReportParams(data);

            // exexute the report
            if (String.IsNullOrEmpty(reportParams))
            {
                // This path is taken only when BuildReportParams returns null, which happens when
                // LoginNameOrEmail is null.
                resultNode = reportMgmnt.RunReport(reportGuid);
            }
            else
            {
                // With input "admin" the string sent is "LoginNameOrEmail=admin".
                resultNode = reportMgmnt.RunReportWithParameters(reportGuid, reportParams);
            }

            // following steps only handle text not XML nodes

            DataTable resultTable = FillDataSet(resultNode);

            // process each row as report specific result object

            FindUserByNameOrEmailResult[] res = ConvertResult(resultTable, data);

            // set the output variable to this object
            data[FindUserByNameOrEmailResultVariableName] = res;
        }

        // fills a DataTable with given XmlNode
        private DataTable FillDataSet(XmlNode node)
        {
            // Turns the node back into text and lets DataSet.ReadXml infer a schema, so repeated
            // row elements become a table with one column per child element; a null node fails at
            // OuterXml.
            DataSet ds = new DataSet();
            byte[] b = Encoding.UTF8.GetBytes(node.OuterXml);
            MemoryStream mystream = new MemoryStream(b);
            ds.ReadXml(mystream);

            // Only the first inferred table is used. If the XML yields no table at all, an empty
            // table is returned.
            if (ds.Tables.Count == 0) return new DataTable();
            // Without an inline schema, ReadXml infers string columns, so ConvertResult usually
            // receives strings or DBNull.
            return ds.Tables[0];
        }

        // iterate the given table and tries to read 
        private FindUserByNameOrEmailResult[] ConvertResult(DataTable result, IData data)
        {
            // Each table row becomes one result object, even if none of its columns match a
            // property, so an empty table yields an empty array.
            List<FindUserByNameOrEmailResult> res = new List<FindUserByNameOrEmailResult>();

            Type type = typeof(FindUserByNameOrEmailResult);

            // Lists the target properties once per call, so a column name can be compared with
            // them in the log.
            if (IsDebugEnabled)
            {
                LogDebug(data, String.Format("Properties for type {0}:", "FindUserByNameOrEmailResult"));
                foreach (PropertyInfo info in type.GetProperties())
                {
                    LogDebug(data, String.Format("Property is {0}", info.Name));
                }
            }

            FindUserByNameOrEmailResult obj;

            // For each row, every column is mapped independently, and a failure on one column does
            // not stop the others when exceptions are suppressed.
            foreach (DataRow row in result.Rows)
            {
                obj = new FindUserByNameOrEmailResult();
                
                foreach (DataColumn dc in result.Columns)
                {
                    // find property name for column
                    var name = GetDotNetName(dc.ColumnName, dc);
                    if (IsDebugEnabled)
                    {
                        LogDebug(data, String.Format("Finding property {0} for column {1}.", name, dc.ColumnName));
                    }
                    // get property info by that name
                    System.Reflection.PropertyInfo pi = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
                    
                    // Columns without a matching public instance property are skipped and only
                    // logged at debug level.
                    if (pi != null)
                    {
                        // found
                        // get value from column
                        object value = row[dc];
                        // set value to property
                        if (Convert.IsDBNull(value))
                        {
                            // DBNull is replaced with an empty string, so matched string
                            // properties end up empty rather than null.
                            value = String.Empty;
                            if (IsDebugEnabled) LogDebug(data, String.Format("Datacolumn {0} was DBNull-using string.Empty", dc.ColumnName));
                        }

                        if (IsDebugEnabled)
                        {
                            LogDebug(data, String.Format("Setting property {0} from datacolumn {1} to value {2}", name, dc.ColumnName, value));
                        }


                        // When mismatches are ignored, a SetValue failure is logged and that
                        // property keeps its default. For example, a string column assigned to the
                        // Guid property is refused, and Guid stays Guid.Empty.
                        if (!throwExceptionWhenValuesMismatch)
                        {
                            try
                            {
                                pi.SetValue(obj, value, null);
                            }
                            catch (Exception ex)
                            {
                                LogError(data, String.Format("Could not set value for column because of exception: {0}", ex.Message));
                            }
                        }
                        else
                        {
                            // When mismatches must throw, the first failing assignment aborts
                            // ConvertResult and therefore Run, and no output variable is set.
                            pi.SetValue(obj, value, null);
                        }
                    
                    }
                    else
                    {
                        // Rows still get an object even when no column matched; all its properties
                        // then stay null or Guid.Empty.
                        if (IsDebugEnabled) LogDebug(data, String.Format("Unable to find PropertyInfo for field {0}",name));
                    }
                }

                // add new object to list
                res.Add(obj);
            }

            // return list (converted to an array)
            return res.ToArray();
        }

        // converts a string to an valid identifierName without invalid characters


        private string GetDotNetName(string  name, DataColumn col)
        {
            // Removes every character matched by regex, such as spaces and hyphens.
            string tmp = regex.Replace(name,""); // replace all invalid characters

            // An empty result gets a name from the column position, so a column "???" at ordinal 3
            // becomes "Result_3".
            if (String.IsNullOrEmpty(tmp)) tmp = "Result_" + col.Ordinal; // if all characters are invalid - introduce a fallback fieldname

            // A name that starts with a non-letter is prefixed: "1stName" becomes "Field1stName",
            // and "_id" becomes "Field_id".
            if (!char.IsLetter(tmp[0])) tmp = "Field" + tmp; // if the fieldname starts with a number

            return tmp;
        }

        // build up the report parameters for a report execution
        private string BuildReportParams(IData data)
        {
            // Each entry is a "name=value" pair; the pairs are joined with commas.
            List<string> pars = new List<string>();

            // The resolved value is formatted as is, with no quoting or escaping, and is also
            // written to the info log.
            if (LoginNameOrEmail != null)
            {
                pars.Add(String.Format("{0}={1}", "LoginNameOrEmail", LoginNameOrEmail.GetValue(data)));
                LogInfo(data, String.Format("{0}={1}", "LoginNameOrEmail", LoginNameOrEmail.GetValue(data)));
            }

            if (pars.Count > 0)
            {
                // With the one input, the result is a single pair such as "LoginNameOrEmail=admin"
                // and contains no comma.
                return String.Join(",", pars.ToArray());
            }
            else
            {
                // Null rather than empty tells Run to call RunReport without parameters.
                return null;
            }
        }

        // Runs at design time and checks only the output variable name; Timeout and
        // DisableWebProxyDetection are covered by their attributes.
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList invalidReasons = new InvalidReasonsList();

            if (String.IsNullOrEmpty(FindUserByNameOrEmailResultVariableName)) invalidReasons.Add(new InvalidReason(this, "FindUserByNameOrEmailResultVariableName cannot be empty"));

            return invalidReasons.GetInvalidReasons();
        }
        #endregion
        
        #region IStorable Members
        // Each key is read only if present, so fields missing from the stream keep their
        // initialiser defaults; the keys must match those written in WriteToStream.
        void IStorable.ReadFromStream(LogicBase.Framework.ObjectReadStream stream)
        {
            base.ReadFromStream(stream);

            if (stream.ContainsValue("_Timeout")) _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));

            // Default false applies when the key is missing.
            if(stream.ContainsValue("overrideDefaultUrl")) overrideDefaultUrl = stream.GetValue<bool>("overrideDefaultUrl");

            if (stream.ContainsValue("reportWebserviceUrl")) reportWebserviceUrl = stream.GetValue<string>("reportWebserviceUrl");

            if (stream.ContainsValue("_FindUserByNameOrEmailResultVariableName")) _FindUserByNameOrEmailResultVariableName = stream.GetValue<string>("_FindUserByNameOrEmailResultVariableName");

            if (stream.ContainsValue("_throwExceptionWhenValuesMismatch"))
            {
                throwExceptionWhenValuesMismatch = stream.GetBoolean("_throwExceptionWhenValuesMismatch");
            }

            // The input's key carries two leading underscores, unlike the field name; changing it
            // would stop stored values from loading.
            if (stream.ContainsValue("__LoginNameOrEmail"))
            {
                _LoginNameOrEmail = (VariableOrValueDataType)stream.GetValue("__LoginNameOrEmail", typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
            }


            if (stream.ContainsValue("_DisableWebProxyDetection")) _DisableWebProxyDetection = stream.GetValue<LogicBase.Core.Data.DataTypes.VariableOrValueDataType>("_DisableWebProxyDetection");


        }

        // The base state is written first, the same order that ReadFromStream reads it in.
        void IStorable.WriteToStream(LogicBase.Framework.ObjectWriteStream stream)        
        {
            base.WriteToStream(stream);

            stream.AddValue("_Timeout", _Timeout);

            stream.AddValue("reportWebserviceUrl", reportWebserviceUrl);

            stream.AddValue("overrideDefaultUrl", overrideDefaultUrl);

            stream.AddValue("_FindUserByNameOrEmailResultVariableName", _FindUserByNameOrEmailResultVariableName);

            stream.AddValue("_throwExceptionWhenValuesMismatch", throwExceptionWhenValuesMismatch);

            stream.AddValue("__LoginNameOrEmail", _LoginNameOrEmail);

            stream.AddValue("_DisableWebProxyDetection", _DisableWebProxyDetection);
        }

        #endregion

        #region IProposesData Members

        // Declares one variable, named by FindUserByNameOrEmailResultVariableName and flagged as
        // an array, matching what Run stores.
        public DataDefinition[] GetAddedData()
        {       
            DataDefinition[] definitions = new DataDefinition[1];

            definitions[0] = new DataDefinition(FindUserByNameOrEmailResultVariableName, typeof(FindUserByNameOrEmailResult), true);
            
            return definitions;    
        }
        #endregion

    }

    // typed class for the reports result object(s)
    [Serializable]
    public class FindUserByNameOrEmailResult
    {
        // private parameters for properties
        private System.Guid m_Guid;
        private string m_Name;
        private string m_Domain;
        private string m_PersonalTitle;
        private string m_GivenName;
        private string m_Initials;
        private string m_Surname;
        private string m_DisplayName;
        private string m_OfficeLocation;
        private string m_OfficeTelephone;
        private string m_Email;
        private string m_JobTitle;
        private string m_Department;
        private string m_Company;
        private string m_HomeTelephone;
        private string m_Mobile;
        private string m_Pager;
        private string m_Facsimile;
        private string m_StreetAddress;
        private string m_POBox;
        private string m_City;
        private string m_State;
        private string m_Zip;
        private string m_Country;

        // public getters and setters for each attribute
        public System.Guid Guid
        {
            // Inferred string columns cannot be assigned to this Guid property by SetValue, so it
            // stays Guid.Empty unless the data carries a Guid-typed column.
            get { return m_Guid; }
            set { m_Guid = value; }
        }
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
        public string Domain
        {
            get { return m_Domain; }
            set { m_Domain = value; }
        }
        public string PersonalTitle
        {
            get { return m_PersonalTitle; }
            set { m_PersonalTitle = value; }
        }
        public string GivenName
        {
            get { return m_GivenName; }
            set { m_GivenName = value; }
        }
        public string Initials
        {
            get { return m_Initials; }
            set { m_Initials = value; }
        }
        public string Surname
        {
            get { return m_Surname; }
            set { m_Surname = value; }
        }
        public string DisplayName
        {
            get { return m_DisplayName; }
            set { m_DisplayName = value; }
        }
        public string OfficeLocation
        {
            get { return m_OfficeLocation; }
            set { m_OfficeLocation = value; }
        }
        public string OfficeTelephone
        {
            get { return m_OfficeTelephone; }
            set { m_OfficeTelephone = value; }
        }
        public string Email
        {
            get { return m_Email; }
            set { m_Email = value; }
        }
        public string JobTitle
        {
            get { return m_JobTitle; }
            set { m_JobTitle = value; }
        }
        public string Department
        {
            get { return m_Department; }
            set { m_Department = value; }
        }
        public string Company
        {
            get { return m_Company; }
            set { m_Company = value; }
        }
        public string HomeTelephone
        {
            get { return m_HomeTelephone; }
            set { m_HomeTelephone = value; }
        }
        public string Mobile
        {
            get { return m_Mobile; }
            set { m_Mobile = value; }
        }
        public string Pager
        {
            get { return m_Pager; }
            set { m_Pager = value; }
        }
        public string Facsimile
        {
            get { return m_Facsimile; }
            set { m_Facsimile = value; }
        }
        public string StreetAddress
        {
            get { return m_StreetAddress; }
            set { m_StreetAddress = value; }
        }
        public string POBox
        {
            get { return m_POBox; }
            set { m_POBox = value; }
        }
        public string City
        {
            get { return m_City; }
            set { m_City = value; }
        }
        public string State
        {
            get { return m_State; }
            set { m_State = value; }
        }
        public string Zip
        {
            get { return m_Zip; }
            set { m_Zip = value; }
        }
        public string Country
        {
            get { return m_Country; }
            set { m_Country = value; }
        }
        #region (debugging) methods
        // automatic to string implementation
        public override string ToString()
        {
            // Builds a multi-line dump of the object for debugging.
            StringBuilder b =
                new StringBuilder("FindUserByNameOrEmailResult : ").AppendLine();

            Type t = this.GetType();

            // Walks every public property by reflection, so properties added later are included
            // without changes here.
            foreach (PropertyInfo pi in t.GetProperties())
            {
                // A null property value is printed as an empty string by AppendFormat.
                b.AppendFormat("{0} = {1}", pi.Name, pi.GetValue(this, null)).AppendLine();
            }
            return b.ToString();

        }
        #endregion
    }

    
    // provides handling of conversion and display of result data 
    public class FindUserByNameOrEmailResultDataHandler : AbstractDataHandler, IMultipleValueDataHandler
    {
        /// <summary>
        /// Accepts only the exact result type; derived types and arrays are not matched here.
        /// </summary>
        protected override bool CanConvertFrom(Type type)
        {
            if (type.Equals(typeof(FindUserByNameOrEmailResult)))
                return true;
            return false;
        }

        /// <summary>
        /// An array request returns a zero-length array, and a non-array request returns one object
        /// with every property unset.
        /// </summary>
        public override object CreateNew(bool array)
        {
            if (array) return new FindUserByNameOrEmailResult[0];
            else return new FindUserByNameOrEmailResult();
        }

        /// <summary>
        /// Tells the engine which type this handler manages, the type that Run stores and
        /// GetAddedData declares.
        /// </summary>
        public override Type DataType
        {
            get { return typeof(FindUserByNameOrEmailResult); }
        }
    }

}
