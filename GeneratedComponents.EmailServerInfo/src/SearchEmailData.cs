/*
 * Runs a filtered SELECT against the table named by the chosen data type's
 * TableDefinitionAttribute and stores the matching rows as an array of that type in a workflow
 * variable. Each filter field is a group of three properties sharing one KeyField name: a value
 * taken from a variable or a literal, a string or scalar condition, and a flag that turns the
 * filter on. At run time GetValues collects the used values and conditions by reflection,
 * GetCommandText turns them into a WHERE clause with @-parameters, and Run binds those parameters,
 * reads the rows and fills one data-type instance per row. The result selects the "Data Found" or
 * "Data Not Found" path, or throws when ThrowOnNoData is set, and GetConnectionPaths and
 * GetAddedData declare exactly those outcomes. RunValidation, WriteToStream and ReadFromStream
 * cover the same fields for editing and persistence.
 */
namespace GeneratedComponents.EmailServerInfo
{
    using System;
    using System.ComponentModel.Design;
    using System.Data;
    using System.Data.SqlClient;
    using System.Collections;
    using System.Reflection;
    using System.Text;
    using LogicBase.Framework;
    using LogicBase.Core;
    using LogicBase.Core.Data;
    using LogicBase.Core.Data.DataTypes;
    using LogicBase.Core.Data.TypeEditors;
    using LogicBase.Core.Utilities;
    using LogicBase.Core.Utilities.PropertySheets;
    using LogicBase.Core.PropertySheets;
    using LogicBase.Core.Utilities.DynamicType;
    using System.ComponentModel;

    /// <summary>
    /// search EmailServerInfo for read from the database
    /// </summary>
    [VirtuosoComponentDescription()]
    [PropertyPageJoin("output", new string[] {
                "exceptions"})]
    [PropertyPageJoinAttribute("Inputs", new string[] {
                "MailAccountID", "EmailServerName", "EmailMonitoredBoxName", "EmailUserName", "EmailPassword", "UseSSL", "EmailServerProtocol", "EmailServerPort"})]
    [DatabaseDriverDeployment("LogicBase.Core.Generators.SQL.DriverInfos.SQLDriverInfo")]
    public class SearchEmailData : AbstractConnectionStringMultiPathComponent, IStorable, IMultiPathDataAdded
    {

        // Path returned by Run when at least one row was read. It is the only path on which
        // GetAddedData declares the result variable.
        public const String DonePath = "Data Found";

        // Path returned by Run when the query yields no rows and ThrowOnNoData is false.
        // GetConnectionPaths leaves it out when ThrowOnNoData is true.
        public const String FailedPath = "Data Not Found";

        // Type whose TableDefinitionAttribute names the table and whose public properties supply
        // the selected columns, the parameter names and the setters filled per row. Run throws if
        // the attribute is absent.
        private Type _DataType = typeof(EmailServerInfoObject);

        // Name of the variable in the data that receives the typed array of rows on the found
        // path.
        private String _ResultVariableName = "EmailServerInfoRetrievedData";

        // Ordering applied to the SELECT. None adds no ORDER BY and hides SortByColumn in the
        // editor.
        private SortType _sort = SortType.None;

        // Columns to sort by. GetCommandText uses only the first entry, matched against either a
        // property name or its mapped column name.
        private String[] _sortByColumn = new string[] {
        };

        // Value compared with the MailAccountID column. The KeyField name MailAccountID ties it to
        // the next two fields, and that name must equal the data type's column name, or the filter
        // never reaches the WHERE clause.
        private VariableOrValueDataType _MailAccountID = new VariableOrValueDataType(typeof(int));

        // Comparison for MailAccountID. As a ScalarCondition it renders as =, >, <, >= or <=
        // against the bound parameter.
        private ScalarCondition _MailAccountIDCondition = ScalarCondition.Equal;

        // Turns the MailAccountID filter on. While false, GetValues drops this field's value and
        // condition, so it adds neither a clause nor a parameter.
        private bool _useMailAccountID = false;

        private VariableOrValueDataType _EmailServerName = new VariableOrValueDataType(typeof(string));

        // String conditions default to Include, which GetCommandText renders as Like
        // '%'+@param+'%', a substring match.
        private StringCondition _EmailServerNameCondition = StringCondition.Include;

        private bool _useEmailServerName = false;

        private VariableOrValueDataType _EmailMonitoredBoxName = new VariableOrValueDataType(typeof(string));

        private StringCondition _EmailMonitoredBoxNameCondition = StringCondition.Include;

        private bool _useEmailMonitoredBoxName = false;

        private VariableOrValueDataType _EmailUserName = new VariableOrValueDataType(typeof(string));

        private StringCondition _EmailUserNameCondition = StringCondition.Include;

        private bool _useEmailUserName = false;

        // The password filter follows the same three-field pattern. When logging parameters, Run
        // prints *** in place of the value of the @EmailPassword parameter.
        private VariableOrValueDataType _EmailPassword = new VariableOrValueDataType(typeof(string));

        private StringCondition _EmailPasswordCondition = StringCondition.Include;

        private bool _useEmailPassword = false;

        private VariableOrValueDataType _UseSSL = new VariableOrValueDataType(typeof(bool));

        private ScalarCondition _UseSSLCondition = ScalarCondition.Equal;

        private bool _useUseSSL = false;

        private VariableOrValueDataType _EmailServerProtocol = new VariableOrValueDataType(typeof(string));

        private StringCondition _EmailServerProtocolCondition = StringCondition.Include;

        private bool _useEmailServerProtocol = false;

        private VariableOrValueDataType _EmailServerPort = new VariableOrValueDataType(typeof(int));

        private ScalarCondition _EmailServerPortCondition = ScalarCondition.Equal;

        private bool _useEmailServerPort = false;

        // When true, an empty result throws instead of returning the not-found path, and that path
        // is removed from the connection paths.
        private bool _throwOnNoData = false;

        // Changing the data type also changes what SortByColumn's editor and the result variable's
        // declared type refer to, since both attributes point back at DataType.
        [Category("setup")]
        [NullValueRule()]
        [TypeConverter(typeof(ComplexTypeListTypeConverter))]
        [RefreshPropertiesAttribute(RefreshProperties.All)]
        public Type DataType
        {
            get
            {
                return this._DataType;
            }
            set
            {
                this._DataType = value;
                this.IsValid(true);
            }
        }

        [Category("output")]
        [PropertyIndex(1)]
        [PropertyEditor(typeof(RadioButtonGroup))]
        public SortType Sort
        {
            get
            {
                return this._sort;
            }
            set
            {
                this._sort = value;
                this.IsValid(true);
            }
        }

        [Category("output")]
        [HideIfValueIs("Sort", SortType.None)]
        [PropertyIndex(2)]
        [PropertyEditor(typeof(PropertiesListTypeEditor), "DataType", false)]
        public String[] SortByColumn
        {
            get
            {
                return this._sortByColumn;
            }
            set
            {
                this._sortByColumn = value;
                this.IsValid(true);
            }
        }

        // Output variable name. StringNotEmptyRule rejects an empty name, and GetAddedData
        // declares nothing for a null or empty one.
        [Category("output")]
        [StringNotEmptyRule()]
        [Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [PropertyIndex(0)]
        [VariableType("DataType", true, true)]
        public String ResultVariableName
        {
            get
            {
                return this._ResultVariableName;
            }
            set
            {
                this._ResultVariableName = value;
                this.IsValid(true);
            }
        }

        // Value property of the MailAccountID group. RunValidation and GetValues find it by its
        // KeyField attribute and its VariableOrValueDataType property type, not by its name.
        [KeyField("MailAccountID")]
        [Category("MailAccountID")]
        [VariableType(typeof(int), false, false)]
        public VariableOrValueDataType MailAccountID
        {
            get
            {
                return this._MailAccountID;
            }
            set
            {
                this._MailAccountID = value;
                this.IsValid(true);
            }
        }

        // Condition property of the group, recognised by the reflection loops through its
        // ScalarCondition type.
        [KeyField("MailAccountID")]
        [Category("MailAccountID")]
        public ScalarCondition MailAccountIDCondition
        {
            get
            {
                return this._MailAccountIDCondition;
            }
            set
            {
                this._MailAccountIDCondition = value;
            }
        }

        // Use flag of the group, recognised by its bool type. ThrowOnNoData carries no KeyField,
        // so the loops never treat it as a flag.
        [KeyField("MailAccountID")]
        [Category("MailAccountID")]
        public bool UseMailAccountID
        {
            get
            {
                return this._useMailAccountID;
            }
            set
            {
                this._useMailAccountID = value;
                this.IsValid(true);
            }
        }

        // EmailServerName is filtered with a StringCondition, so its clause can be an equality, a
        // case-folded equality, a LIKE pattern, an inequality or a null test.
        [KeyField("EmailServerName")]
        [Category("EmailServerName")]
        [VariableType(typeof(string), false, false)]
        public VariableOrValueDataType EmailServerName
        {
            get
            {
                return this._EmailServerName;
            }
            set
            {
                this._EmailServerName = value;
                this.IsValid(true);
            }
        }

        [KeyField("EmailServerName")]
        [Category("EmailServerName")]
        public StringCondition EmailServerNameCondition
        {
            get
            {
                return this._EmailServerNameCondition;
            }
            set
            {
                this._EmailServerNameCondition = value;
            }
        }

        [KeyField("EmailServerName")]
        [Category("EmailServerName")]
        public bool UseEmailServerName
        {
            get
            {
                return this._useEmailServerName;
            }
            set
            {
                this._useEmailServerName = value;
                this.IsValid(true);
            }
        }

        // Same three-field pattern for the monitored box name, with a StringCondition and the
        // Include default.
        [KeyField("EmailMonitoredBoxName")]
        [Category("EmailMonitoredBoxName")]
        [VariableType(typeof(string), false, false)]
        public VariableOrValueDataType EmailMonitoredBoxName
        {
            get
            {
                return this._EmailMonitoredBoxName;
            }
            set
            {
                this._EmailMonitoredBoxName = value;
                this.IsValid(true);
            }
        }

        [KeyField("EmailMonitoredBoxName")]
        [Category("EmailMonitoredBoxName")]
        public StringCondition EmailMonitoredBoxNameCondition
        {
            get
            {
                return this._EmailMonitoredBoxNameCondition;
            }
            set
            {
                this._EmailMonitoredBoxNameCondition = value;
            }
        }

        [KeyField("EmailMonitoredBoxName")]
        [Category("EmailMonitoredBoxName")]
        public bool UseEmailMonitoredBoxName
        {
            get
            {
                return this._useEmailMonitoredBoxName;
            }
            set
            {
                this._useEmailMonitoredBoxName = value;
                this.IsValid(true);
            }
        }

        // User name filter, again a string value with a StringCondition under the KeyField name
        // EmailUserName.
        [KeyField("EmailUserName")]
        [Category("EmailUserName")]
        [VariableType(typeof(string), false, false)]
        public VariableOrValueDataType EmailUserName
        {
            get
            {
                return this._EmailUserName;
            }
            set
            {
                this._EmailUserName = value;
                this.IsValid(true);
            }
        }

        [KeyField("EmailUserName")]
        [Category("EmailUserName")]
        public StringCondition EmailUserNameCondition
        {
            get
            {
                return this._EmailUserNameCondition;
            }
            set
            {
                this._EmailUserNameCondition = value;
            }
        }

        [KeyField("EmailUserName")]
        [Category("EmailUserName")]
        public bool UseEmailUserName
        {
            get
            {
                return this._useEmailUserName;
            }
            set
            {
                this._useEmailUserName = value;
                this.IsValid(true);
            }
        }

        [KeyField("EmailPassword")]
        [Category("EmailPassword")]
        [VariableType(typeof(string), false, false)]
        public VariableOrValueDataType EmailPassword
        {
            get
            {
                return this._EmailPassword;
            }
            set
            {
                this._EmailPassword = value;
                this.IsValid(true);
            }
        }

        [KeyField("EmailPassword")]
        [Category("EmailPassword")]
        public StringCondition EmailPasswordCondition
        {
            get
            {
                return this._EmailPasswordCondition;
            }
            set
            {
                this._EmailPasswordCondition = value;
            }
        }

        [KeyField("EmailPassword")]
        [Category("EmailPassword")]
        public bool UseEmailPassword
        {
            get
            {
                return this._useEmailPassword;
            }
            set
            {
                this._useEmailPassword = value;
                this.IsValid(true);
            }
        }

        // The property named UseSSL is the value of a bool column filtered with a ScalarCondition.
        // UseUseSSL below is its use flag.
        [KeyField("UseSSL")]
        [Category("UseSSL")]
        [VariableType(typeof(bool), false, false)]
        public VariableOrValueDataType UseSSL
        {
            get
            {
                return this._UseSSL;
            }
            set
            {
                this._UseSSL = value;
                this.IsValid(true);
            }
        }

        [KeyField("UseSSL")]
        [Category("UseSSL")]
        public ScalarCondition UseSSLCondition
        {
            get
            {
                return this._UseSSLCondition;
            }
            set
            {
                this._UseSSLCondition = value;
            }
        }

        [KeyField("UseSSL")]
        [Category("UseSSL")]
        public bool UseUseSSL
        {
            get
            {
                return this._useUseSSL;
            }
            set
            {
                this._useUseSSL = value;
                this.IsValid(true);
            }
        }

        [KeyField("EmailServerProtocol")]
        [Category("EmailServerProtocol")]
        [VariableType(typeof(string), false, false)]
        public VariableOrValueDataType EmailServerProtocol
        {
            get
            {
                return this._EmailServerProtocol;
            }
            set
            {
                this._EmailServerProtocol = value;
                this.IsValid(true);
            }
        }

        [KeyField("EmailServerProtocol")]
        [Category("EmailServerProtocol")]
        public StringCondition EmailServerProtocolCondition
        {
            get
            {
                return this._EmailServerProtocolCondition;
            }
            set
            {
                this._EmailServerProtocolCondition = value;
            }
        }

        [KeyField("EmailServerProtocol")]
        [Category("EmailServerProtocol")]
        public bool UseEmailServerProtocol
        {
            get
            {
                return this._useEmailServerProtocol;
            }
            set
            {
                this._useEmailServerProtocol = value;
                this.IsValid(true);
            }
        }

        // The port is an int column filtered with a ScalarCondition, like MailAccountID.
        [KeyField("EmailServerPort")]
        [Category("EmailServerPort")]
        [VariableType(typeof(int), false, false)]
        public VariableOrValueDataType EmailServerPort
        {
            get
            {
                return this._EmailServerPort;
            }
            set
            {
                this._EmailServerPort = value;
                this.IsValid(true);
            }
        }

        [KeyField("EmailServerPort")]
        [Category("EmailServerPort")]
        public ScalarCondition EmailServerPortCondition
        {
            get
            {
                return this._EmailServerPortCondition;
            }
            set
            {
                this._EmailServerPortCondition = value;
            }
        }

        [KeyField("EmailServerPort")]
        [Category("EmailServerPort")]
        public bool UseEmailServerPort
        {
            get
            {
                return this._useEmailServerPort;
            }
            set
            {
                this._useEmailServerPort = value;
                this.IsValid(true);
            }
        }

        [Category("exceptions")]
        public bool ThrowOnNoData
        {
            get
            {
                return this._throwOnNoData;
            }
            set
            {
                this._throwOnNoData = value;
                this.IsValid(true);
            }
        }

        // Reflects over this component's own properties and sorts each KeyField-tagged one by its
        // property type. Bool properties are use flags, StringCondition and ScalarCondition
        // properties are conditions, and anything else is a value that must be a
        // VariableOrValueDataType or an ArrayBuilderDataType. It then requires at least one used
        // field and, for each used field, a filled-in value unless its string condition is Null or
        // NotNull. For example, with only UseEmailServerName true and the condition set to Null,
        // an empty EmailServerName passes; with Include it is reported.
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList list = new InvalidReasonsList();
            list.AddRange(base.RunValidation());
            Type dataType = this.GetType();
            // Field names whose use flag is true, collected across all KeyField groups.
            ArrayList usedFields = new ArrayList();
            // Maps a field name to whether its value property is filled in. A second value
            // property with the same KeyField name throws ArgumentException instead of overwriting
            // the first entry.
            Hashtable validations = new Hashtable();
            // Holds only fields whose string condition needs no value, namely Null or NotNull.
            // Scalar conditions never land here because they always compare against a parameter.
            Hashtable conditions = new Hashtable();
            PropertyInfo[] dataTypeProperties = dataType.GetProperties();
            for (int i = 0; (i < dataTypeProperties.Length); i = (i + 1))
            {
                KeyFieldAttribute[] attrs = ((KeyFieldAttribute[])(dataTypeProperties[i].GetCustomAttributes(typeof(KeyFieldAttribute), true)));
                if (((attrs != null) && (attrs.Length > 0)))
                {
                    if ((dataTypeProperties[i].PropertyType == typeof(bool)))
                    {
                        // The flag is read through InvokeMember, so the same loop serves every
                        // KeyField group.
                        if (((bool)(dataType.InvokeMember(dataTypeProperties[i].Name, (BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), null, this, null))))
                        {
                            usedFields.Add(attrs[0].FieldName);
                        }
                    }
                    else
                    {
                        if (((dataTypeProperties[i].PropertyType != typeof(StringCondition)) 
                                    && (dataTypeProperties[i].PropertyType != typeof(ScalarCondition))))
                        {
                            if (validations.ContainsKey(attrs[0].FieldName))
                            {
                                throw new System.ArgumentException(("FieldName " 
                                                + (attrs[0].FieldName + " was found more than one time on attribute KeyField ")));
                            }
                            if ((dataTypeProperties[i].PropertyType == typeof(VariableOrValueDataType)))
                            {
                                validations[attrs[0].FieldName] = ((VariableOrValueDataType)(dataType.InvokeMember(dataTypeProperties[i].Name, (BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), null, this, null))).IsFilledIn();
                            }
                            else
                            {
                                // Any value property that isn't a VariableOrValueDataType is cast
                                // to ArrayBuilderDataType, so a KeyField value property of another
                                // type throws InvalidCastException here.
                                validations[attrs[0].FieldName] = ((ArrayBuilderDataType)(dataType.InvokeMember(dataTypeProperties[i].Name, (BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), null, this, null))).IsFilledIn();
                            }
                        }
                        else
                        {
                            if ((dataTypeProperties[i].PropertyType == typeof(StringCondition)))
                            {
                                StringCondition cond = ((StringCondition)(dataTypeProperties[i].GetValue(this, null)));
                                if (((cond == StringCondition.Null) 
                                            || (cond == StringCondition.NotNull)))
                                {
                                    conditions.Add(attrs[0].FieldName, true);
                                }
                            }
                        }
                    }
                }
            }
            // With no use flag set, GetCommandText would build a SELECT without a WHERE clause.
            // Validation reports that case as an error.
            if ((usedFields.Count == 0))
            {
                list.Add(this, "At least one field must be used");
            }
            else
            {
                foreach (String field in usedFields)
                {
                    // validations[field] is unboxed to bool, so a used field with no value
                    // property under the same KeyField name throws here.
                    if ((!conditions.Contains(field) && !((bool)(validations[field]))))
                    {
                        list.Add(this, String.Format("Field {0} is used so it needs to be specified", field));
                    }
                }
            }
            // Sorting without a column is reported against the SortByColumn property so the editor
            // can mark it.
            if (((this.Sort != SortType.None) 
                        && (this.SortByColumn.Length == 0)))
            {
                list.Add(this, "At least one column must be selected", "SortByColumn");
            }
            return list.GetInvalidReasons();
        }

        // Writes each filter field after the base class's state, keyed by its private field name.
        // ReadFromStream looks up the same keys, so renaming a key stops saved components from
        // restoring that field.
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_MailAccountID", this._MailAccountID);
            stream.AddValue("_MailAccountIDCondition", this._MailAccountIDCondition);
            stream.AddValue("_useMailAccountID", this._useMailAccountID);
            stream.AddValue("_EmailServerName", this._EmailServerName);
            stream.AddValue("_EmailServerNameCondition", this._EmailServerNameCondition);
            stream.AddValue("_useEmailServerName", this._useEmailServerName);
            stream.AddValue("_EmailMonitoredBoxName", this._EmailMonitoredBoxName);
            stream.AddValue("_EmailMonitoredBoxNameCondition", this._EmailMonitoredBoxNameCondition);
            stream.AddValue("_useEmailMonitoredBoxName", this._useEmailMonitoredBoxName);
            stream.AddValue("_EmailUserName", this._EmailUserName);
            stream.AddValue("_EmailUserNameCondition", this._EmailUserNameCondition);
            stream.AddValue("_useEmailUserName", this._useEmailUserName);
            stream.AddValue("_EmailPassword", this._EmailPassword);
            stream.AddValue("_EmailPasswordCondition", this._EmailPasswordCondition);
            stream.AddValue("_useEmailPassword", this._useEmailPassword);
            stream.AddValue("_UseSSL", this._UseSSL);
            stream.AddValue("_UseSSLCondition", this._UseSSLCondition);
            stream.AddValue("_useUseSSL", this._useUseSSL);
            stream.AddValue("_EmailServerProtocol", this._EmailServerProtocol);
            stream.AddValue("_EmailServerProtocolCondition", this._EmailServerProtocolCondition);
            stream.AddValue("_useEmailServerProtocol", this._useEmailServerProtocol);
            stream.AddValue("_EmailServerPort", this._EmailServerPort);
            stream.AddValue("_EmailServerPortCondition", this._EmailServerPortCondition);
            stream.AddValue("_useEmailServerPort", this._useEmailServerPort);
            stream.AddValue("_ResultVariableName", this._ResultVariableName);
            stream.AddValue("_throwOnNoData", this._throwOnNoData);
            stream.AddValue("_sort", this._sort);
            stream.AddValue("_sortByColumn", this._sortByColumn);
        }

        // Reads each key only if the stream contains it. A stream without a given key leaves that
        // field at its initializer value, for example Include for string conditions and false for
        // use flags.
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            if (stream.ContainsValue("_MailAccountID"))
            {
                this._MailAccountID = ((VariableOrValueDataType)(stream.GetValue("_MailAccountID", typeof(VariableOrValueDataType))));
            }
            if (stream.ContainsValue("_MailAccountIDCondition"))
            {
                this._MailAccountIDCondition = ((ScalarCondition)(stream.GetValue("_MailAccountIDCondition", typeof(ScalarCondition))));
            }
            if (stream.ContainsValue("_useMailAccountID"))
            {
                this._useMailAccountID = stream.GetBoolean("_useMailAccountID");
            }
            if (stream.ContainsValue("_EmailServerName"))
            {
                this._EmailServerName = ((VariableOrValueDataType)(stream.GetValue("_EmailServerName", typeof(VariableOrValueDataType))));
            }
            if (stream.ContainsValue("_EmailServerNameCondition"))
            {
                this._EmailServerNameCondition = ((StringCondition)(stream.GetValue("_EmailServerNameCondition", typeof(StringCondition))));
            }
            if (stream.ContainsValue("_useEmailServerName"))
            {
                this._useEmailServerName = stream.GetBoolean("_useEmailServerName");
            }
            if (stream.ContainsValue("_EmailMonitoredBoxName"))
            {
                this._EmailMonitoredBoxName = ((VariableOrValueDataType)(stream.GetValue("_EmailMonitoredBoxName", typeof(VariableOrValueDataType))));
            }
            if (stream.ContainsValue("_EmailMonitoredBoxNameCondition"))
            {
                this._EmailMonitoredBoxNameCondition = ((StringCondition)(stream.GetValue("_EmailMonitoredBoxNameCondition", typeof(StringCondition))));
            }
            if (stream.ContainsValue("_useEmailMonitoredBoxName"))
            {
                this._useEmailMonitoredBoxName = stream.GetBoolean("_useEmailMonitoredBoxName");
            }
            if (stream.ContainsValue("_EmailUserName"))
            {
                this._EmailUserName = ((VariableOrValueDataType)(stream.GetValue("_EmailUserName", typeof(VariableOrValueDataType))));
            }
            if (stream.ContainsValue("_EmailUserNameCondition"))
            {
                this._EmailUserNameCondition = ((StringCondition)(stream.GetValue("_EmailUserNameCondition", typeof(StringCondition))));
            }
            if (stream.ContainsValue("_useEmailUserName"))
            {
                this._useEmailUserName = stream.GetBoolean("_useEmailUserName");
            }
            if (stream.ContainsValue("_EmailPassword"))
            {
                this._EmailPassword = ((VariableOrValueDataType)(stream.GetValue("_EmailPassword", typeof(VariableOrValueDataType))));
            }
            if (stream.ContainsValue("_EmailPasswordCondition"))
            {
                this._EmailPasswordCondition = ((StringCondition)(stream.GetValue("_EmailPasswordCondition", typeof(StringCondition))));
            }
            if (stream.ContainsValue("_useEmailPassword"))
            {
                this._useEmailPassword = stream.GetBoolean("_useEmailPassword");
            }
            if (stream.ContainsValue("_UseSSL"))
            {
                this._UseSSL = ((VariableOrValueDataType)(stream.GetValue("_UseSSL", typeof(VariableOrValueDataType))));
            }
            if (stream.ContainsValue("_UseSSLCondition"))
            {
                this._UseSSLCondition = ((ScalarCondition)(stream.GetValue("_UseSSLCondition", typeof(ScalarCondition))));
            }
            if (stream.ContainsValue("_useUseSSL"))
            {
                this._useUseSSL = stream.GetBoolean("_useUseSSL");
            }
            if (stream.ContainsValue("_EmailServerProtocol"))
            {
                this._EmailServerProtocol = ((VariableOrValueDataType)(stream.GetValue("_EmailServerProtocol", typeof(VariableOrValueDataType))));
            }
            if (stream.ContainsValue("_EmailServerProtocolCondition"))
            {
                this._EmailServerProtocolCondition = ((StringCondition)(stream.GetValue("_EmailServerProtocolCondition", typeof(StringCondition))));
            }
            if (stream.ContainsValue("_useEmailServerProtocol"))
            {
                this._useEmailServerProtocol = stream.GetBoolean("_useEmailServerProtocol");
            }
            if (stream.ContainsValue("_EmailServerPort"))
            {
                this._EmailServerPort = ((VariableOrValueDataType)(stream.GetValue("_EmailServerPort", typeof(VariableOrValueDataType))));
            }
            if (stream.ContainsValue("_EmailServerPortCondition"))
            {
                this._EmailServerPortCondition = ((ScalarCondition)(stream.GetValue("_EmailServerPortCondition", typeof(ScalarCondition))));
            }
            if (stream.ContainsValue("_useEmailServerPort"))
            {
                this._useEmailServerPort = stream.GetBoolean("_useEmailServerPort");
            }
            // Read without a presence check, so the stream has to carry this key. The stored name
            // replaces the default one.
            this._ResultVariableName = ((String)(stream.GetValue("_ResultVariableName", typeof(String))));
            if (stream.ContainsValue("_throwOnNoData"))
            {
                this._throwOnNoData = stream.GetBoolean("_throwOnNoData");
            }
            if (stream.ContainsValue("_sort"))
            {
                this._sort = ((SortType)(stream.GetValue("_sort", typeof(SortType))));
            }
            if (stream.ContainsValue("_sortByColumn"))
            {
                this._sortByColumn = ((String[])(stream.GetValue("_sortByColumn", typeof(String[]))));
            }
        }

        // Walks the same KeyField-tagged properties as RunValidation, evaluating each value
        // property against the current data and recording each condition into the caller's table,
        // both keyed by KeyField name. Flags that are off are only noted during the loop and
        // applied afterwards, because reflection gives no fixed property order and a flag may come
        // before or after its value and condition. For example, with only UseEmailServerName true,
        // the result holds just EmailServerName's value and condition keeps just its
        // StringCondition.
        private Hashtable GetValues(IData data, ref Hashtable condition)
        {
            Hashtable values = new Hashtable();
            Type dataType = this.GetType();
            ArrayList removeKeys = new ArrayList();
            PropertyInfo[] dataTypeProperties = dataType.GetProperties();
            for (int i = 0; (i < dataTypeProperties.Length); i = (i + 1))
            {
                KeyFieldAttribute[] attrs = ((KeyFieldAttribute[])(dataTypeProperties[i].GetCustomAttributes(typeof(KeyFieldAttribute), true)));
                if (((attrs != null) && (attrs.Length > 0)))
                {
                    if ((dataTypeProperties[i].PropertyType == typeof(bool)))
                    {
                        bool used = ((bool)(dataType.InvokeMember(dataTypeProperties[i].Name, (BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), null, this, null)));
                        if (!(used))
                        {
                            removeKeys.Add(attrs[0].FieldName);
                        }
                    }
                    else
                    {
                        if ((dataTypeProperties[i].PropertyType == typeof(StringCondition)))
                        {
                            StringCondition cond = ((StringCondition)(dataType.InvokeMember(dataTypeProperties[i].Name, (BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), null, this, null)));
                            // Hashtable.Add throws on a duplicate key, so two condition properties
                            // sharing one KeyField name fail here.
                            condition.Add(attrs[0].FieldName, cond);
                        }
                        else
                        {
                            if ((dataTypeProperties[i].PropertyType == typeof(ScalarCondition)))
                            {
                                ScalarCondition cond = ((ScalarCondition)(dataType.InvokeMember(dataTypeProperties[i].Name, (BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), null, this, null)));
                                condition.Add(attrs[0].FieldName, cond);
                            }
                            else
                            {
                                Object val = null;
                                if ((dataTypeProperties[i].PropertyType == typeof(VariableOrValueDataType)))
                                {
                                    VariableOrValueDataType value = ((VariableOrValueDataType)(dataType.InvokeMember(dataTypeProperties[i].Name, (BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), null, this, null)));
                                    // Evaluated with the data of the current run. The resulting
                                    // object is what Run later binds as the SQL parameter.
                                    val = value.GetValue(data);
                                }
                                else
                                {
                                    ArrayBuilderDataType value = ((ArrayBuilderDataType)(dataType.InvokeMember(dataTypeProperties[i].Name, (BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), null, this, null)));
                                    val = value.GetValue(data);
                                }
                                values.Add(attrs[0].FieldName, val);
                            }
                        }
                    }
                }
            }
            // Removal by field name drops both the value and the condition of an unused filter, so
            // GetCommandText emits no clause and Run binds no parameter for it.
            foreach (String key in removeKeys)
            {
                if (values.ContainsKey(key))
                {
                    values.Remove(key);
                }
                if (condition.ContainsKey(key))
                {
                    condition.Remove(key);
                }
            }
            return values;
        }

        // True only when the property carries a ColumnDefinitionAttribute with UseQuoting set. A
        // property without the attribute is not quoted.
        private bool UseQuotes(PropertyInfo column)
        {
            object[] attrs = column.GetCustomAttributes(typeof(ColumnDefinitionAttribute), false);
            return ((attrs.Length > 0) 
                        && (attrs[0] as ColumnDefinitionAttribute).UseQuoting);
        }

        // The SQL column name comes from ColumnDefinitionAttribute when present, otherwise from
        // the property name. This name is also the key looked up in the values and conditions
        // tables, so filter KeyField names must match it.
        private string GetColumnName(PropertyInfo column)
        {
            object[] attrs = column.GetCustomAttributes(typeof(ColumnDefinitionAttribute), false);
            if ((attrs.Length > 0))
            {
                return (attrs[0] as ColumnDefinitionAttribute).ColumnName;
            }
            else
            {
                return column.Name;
            }
        }

        // Builds one SELECT listing every property of the data type in array order, plus one WHERE
        // clause per column that has a value, each clause ending in "  AND ". Clauses use the
        // mapped, optionally quoted column name, while placeholders use the property name (@Name),
        // which Run binds under the same name. For example, MailAccountID with Equal gives
        // MailAccountID = @MailAccountID, and EmailServerName with Include gives EmailServerName
        // Like '%'+@EmailServerName+'%'.
        private string GetCommandText(PropertyInfo[] infos, Hashtable values, Hashtable condition, TableDefinitionAttribute table)
        {
            StringBuilder stmtCols = new StringBuilder();
            StringBuilder query = new StringBuilder();
            // Only the first sort column is considered, and a null or empty array means no sort
            // column.
            string sortColumn = (((this.SortByColumn != null) && (this.SortByColumn.Length > 0)) ? this.SortByColumn[0] : null);
            bool sortColumnKnown = false;
            string sortColumnName = null;
            foreach (PropertyInfo column in infos)
            {
                string quote = "";
                string closequote = "";
                if (this.UseQuotes(column))
                {
                    quote = "\"";
                    closequote = "\"";
                }
                string columnName = this.GetColumnName(column);
                // The sort column may be given as the property name or the mapped column name. If
                // no property matches, sortColumnKnown stays false and no ORDER BY is added.
                if (((sortColumn != null) && ((column.Name == sortColumn) || (columnName == sortColumn))))
                {
                    sortColumnKnown = true;
                    sortColumnName = (quote + columnName + closequote);
                }
                // Every property becomes a selected column, in the same order Run relies on when
                // it maps reader ordinals back to properties.
                stmtCols.AppendFormat("{1}{0}{2},", columnName, quote, closequote);
                // Only columns still present in values, that is used filters, get a clause. A used
                // column with no condition entry falls back to plain equality.
                if (values.ContainsKey(columnName))
                {
                    if (condition.ContainsKey(columnName))
                    {
                        if ((condition[columnName] is StringCondition))
                        {
                            StringCondition cond = ((StringCondition)(condition[columnName]));
                            String prefix = "@";
                            switch (cond)
                            {
                                case StringCondition.Equal:
                                    // Equal compares BINARY_CHECKSUM of the column with
                                    // BINARY_CHECKSUM of the parameter instead of comparing the
                                    // raw text.
                                    query.AppendFormat("BINARY_CHECKSUM({2}{1}{3}) = BINARY_CHECKSUM({4}{0})  AND ", column.Name, columnName, quote, closequote, prefix);
                                    break;
                                case StringCondition.EqualUpper:
                                    query.AppendFormat("UPPER({2}{1}{3}) = UPPER({4}{0})  AND ", column.Name, columnName, quote, closequote, prefix);
                                    break;
                                case StringCondition.Contains:
                                    query.AppendFormat("{2}{1}{3} Like {4}{0}  AND ", column.Name, columnName, quote, closequote, prefix);
                                    break;
                                case StringCondition.ContainsUpper:
                                    query.AppendFormat("{2}{1}{3} Like {4}{0}  AND ", column.Name, columnName, quote, closequote, prefix);
                                    break;
                                case StringCondition.StartWith:
                                    // StartWith appends the wildcard to the parameter in SQL, so
                                    // the bound value stays unchanged and only a prefix must
                                    // match. EndWith puts the wildcard in front instead.
                                    query.AppendFormat("{2}{1}{3} Like {4}{0}+'%'  AND ", column.Name, columnName, quote, closequote, prefix);
                                    break;
                                case StringCondition.EndWith:
                                    query.AppendFormat("{2}{1}{3} Like '%'+{4}{0}  AND ", column.Name, columnName, quote, closequote, prefix);
                                    break;
                                case StringCondition.Include:
                                    query.AppendFormat("{2}{1}{3} Like '%'+{4}{0}+'%'  AND ", column.Name, columnName, quote, closequote, prefix);
                                    break;
                                case StringCondition.NotEqual:
                                    query.AppendFormat("{2}{1}{3} <> {4}{0}  AND ", column.Name, columnName, quote, closequote, prefix);
                                    break;
                                case StringCondition.Null:
                                    // Null and NotNull reference no parameter. That is why Run
                                    // binds none for them and why RunValidation doesn't require a
                                    // value.
                                    query.AppendFormat("{2}{1}{3} IS NULL  AND ", column.Name, columnName, quote, closequote, prefix);
                                    break;
                                case StringCondition.NotNull:
                                    query.AppendFormat("{2}{1}{3} IS NOT NULL  AND ", column.Name, columnName, quote, closequote, prefix);
                                    break;
                            }
                        }
                        else
                        {
                            ScalarCondition cond = ((ScalarCondition)(condition[columnName]));
                            String prefix = "@";
                            switch (cond)
                            {
                                case ScalarCondition.Equal:
                                    // Scalar conditions splice the @ prefix straight into the
                                    // format string, and each of the five maps to one SQL
                                    // comparison operator.
                                    query.AppendFormat("{2}{1}{3} = " + prefix + "{0}  AND ", column.Name, columnName, quote, closequote);
                                    break;
                                case ScalarCondition.BiggerThan:
                                    query.AppendFormat("{2}{1}{3} > " + prefix + "{0}  AND ", column.Name, columnName, quote, closequote);
                                    break;
                                case ScalarCondition.SmallerThan:
                                    query.AppendFormat("{2}{1}{3} < " + prefix + "{0}  AND ", column.Name, columnName, quote, closequote);
                                    break;
                                case ScalarCondition.BiggerEqual:
                                    query.AppendFormat("{2}{1}{3} >= " + prefix + "{0}  AND ", column.Name, columnName, quote, closequote);
                                    break;
                                case ScalarCondition.SmallerEqual:
                                    query.AppendFormat("{2}{1}{3} <= " + prefix + "{0}  AND ", column.Name, columnName, quote, closequote);
                                    break;
                            }
                        }
                    }
                    else
                    {
                        query.AppendFormat("{2}{1}{3} =  @{0}  AND ", column.Name, columnName, quote, closequote);
                    }
                }
            }
            string cols = stmtCols.ToString();
            // Drops the trailing comma of the column list. A data type with no public properties
            // leaves cols empty, and Substring would then throw.
            cols = cols.Substring(0, (cols.Length - 1));
            string where = query.ToString();
            string commandText = "";
            // An empty WHERE text has length 0; a non-empty one ends in "  AND ". Removing its
            // last five characters leaves one trailing space, so "UseSSL = @UseSSL  AND " becomes
            // "UseSSL = @UseSSL ".
            if ((where.Length > 5))
            {
                where = where.Substring(0, (where.Length - 5));
                // The table attribute's Prefix, Definition and Suffix are concatenated unchanged
                // to form the FROM target.
                commandText = (((((((("SELECT " + cols) + " FROM ") + table.Prefix) + table.Definition) + table.Suffix) + " WHERE ") + where));
            }
            else
            {
                commandText = (((("SELECT " + cols) + " FROM ") + table.Prefix) + table.Definition) + table.Suffix;
            }
            if (((this.Sort == SortType.Asc) && sortColumnKnown))
            {
                // The ORDER BY text is the mapped column name from GetColumnName, quoted like the
                // selected column.
                commandText = (commandText + String.Format(" ORDER BY {0} ASC", sortColumnName));
            }
            else
            {
                // Desc mirrors Asc. When Sort is None, nothing is appended regardless of
                // SortByColumn.
                if (((this.Sort == SortType.Desc) && sortColumnKnown))
                {
                    commandText = (commandText + String.Format(" ORDER BY {0} DESC", sortColumnName));
                }
            }
            return commandText;
        }

        // Finds the table from DataType, builds the command text, binds parameters, then executes
        // the reader and maps each row to a new DataType instance. Any exception is logged and
        // rethrown by the outer handler, so a failure returns no path. The connection is closed
        // here only when no transaction is involved.
        public override string Run(IData data)
        {
            try
            {
                // generate select based on attributes
                object[] attrs = this.DataType.GetCustomAttributes(typeof(TableDefinitionAttribute), true);
                TableDefinitionAttribute table = null;
                // If several TableDefinitionAttribute instances are returned, the last one in the
                // array is used.
                foreach (object attr in attrs)
                {
                    if ((attr is TableDefinitionAttribute))
                    {
                        table = ((TableDefinitionAttribute)(attr));
                    }
                }
                if (this.IsDebugEnabled)
                {
                    this.LogDebug(data, ((attrs.Length + " TableDefinitionAttribute found in ") 
                                    + (this.DataType.ToString() + " data type")));
                }
                if ((table == null))
                {
                    throw new System.Exception(("TableDefinitionAttribute is not found in " 
                                    + (this.DataType.ToString() + " data type")));
                }
                PropertyInfo[] dataTypeProperties = this.DataType.GetProperties();
                Hashtable conditions = new Hashtable();
                // GetValues fills conditions through the ref parameter, so both tables reflect the
                // same use flags.
                Hashtable values = this.GetValues(data, ref conditions);
                string cmdTxt = this.GetCommandText(dataTypeProperties, values, conditions, table);
                if (this.IsInfoEnabled)
                {
                    this.LogInfo(data, cmdTxt);
                }
                IDbConnection conn = this.GetConnection(data);
                // get transaction if appropiate
                IDbTransaction trans = ((this.TransactionConfiguration == TransactionParticipation.AdHoc) ? null : this.GetTransaction(data));
                // Only Required turns a missing transaction into an error. Other non-AdHoc
                // settings run without one.
                if (((trans == null) 
                            && (this.TransactionConfiguration == TransactionParticipation.Required)))
                {
                    throw new System.Exception("Transaction is required per the configuration of this component, cannot execute statement because there is no transaction");
                }
                SqlDataReader dr = null;
                ArrayList resultData = new ArrayList();
                try
                {
                    IDbCommand cmd = conn.CreateCommand();
                    cmd.CommandText = cmdTxt;
                    cmd.CommandType = CommandType.Text;
                    // build the parameters from the modified properties
                    // add query parameters
                    for (int i = 0; (i < dataTypeProperties.Length); i = (i + 1))
                    {
                        string columnName = GetColumnName(dataTypeProperties[i]);
                        // For a string condition of Null or NotNull no parameter is added,
                        // matching the placeholder-free IS NULL / IS NOT NULL clause. Otherwise a
                        // parameter is bound whenever the column has a value.
                        if ((!conditions.ContainsKey(columnName) 
                                    || ((!(conditions[columnName] is StringCondition) 
                                    || (((StringCondition)(conditions[columnName])) != StringCondition.Null)) 
                                    && (((StringCondition)(conditions[columnName])) != StringCondition.NotNull))))
                        {
                            if (values.ContainsKey(columnName))
                            {
                                object value = values[columnName];
                                // patch to handle the fact that mssql sometimes gives Guids
                                if ((value is Guid))
                                {
                                    // Guid values are bound as their string form.
                                    value = value.ToString();
                                }
                                // The parameter name is @ plus the property name, matching the {0}
                                // placeholder GetCommandText wrote, not the mapped column name.
                                SqlParameter parameter = new SqlParameter(("@" + dataTypeProperties[i].Name), value);
                                cmd.Parameters.Add(parameter);
                            }
                        }
                    }
                    if (this.IsInfoEnabled)
                    {
                        this.LogInfo(data, ("cmd.Text: " + cmd.CommandText));
                        this.LogInfo(data, "value keys:");
                        foreach (object key in values.Keys)
                        {
                            this.LogInfo(data, key.ToString());
                        }
                        this.LogInfo(data, ("param count: " + cmd.Parameters.Count));
                        foreach (IDataParameter param in cmd.Parameters)
                        {
                            this.LogInfo(data, (param.ParameterName 
                                            + (": \'" 
                                            + (((param.ParameterName == "@EmailPassword") ? ((object)("***")) : param.Value) + "\'"))));
                        }
                    }
                    // open connection
                    if ((conn.State != ConnectionState.Open))
                    {
                        // Opens only when needed, so a connection that is already open, such as
                        // one held by a transaction, is used as it is.
                        conn.Open();
                    }
                    // attach to transaction if applicable
                    if ((trans != null))
                    {
                        if (this.IsDebugEnabled)
                        {
                            this.LogDebug(data, "using transaction");
                        }
                        cmd.Transaction = trans;
                    }
                    // The cast to SqlDataReader requires the connection to produce SQL Server
                    // readers.
                    dr = ((SqlDataReader)(cmd.ExecuteReader()));
                    while (dr.Read())
                    {
                        // Creates the row object through reflection with no arguments, so DataType
                        // needs a parameterless constructor, which may be non-public. The type
                        // check rejects a null or differently typed instance.
                        object o = DataType.InvokeMember(null, ((BindingFlags.DeclaredOnly | (BindingFlags.Instance | (BindingFlags.Public | BindingFlags.NonPublic))) 
                                        | BindingFlags.CreateInstance), null, null, null);
                        if (((o == null) 
                                    || (o.GetType() != DataType)))
                        {
                            throw new System.Exception("cannot generate instance of dynamic type");
                        }
                        // Reader ordinal i maps to dataTypeProperties[i], which holds because the
                        // SELECT listed the same properties in the same array order. DBNull
                        // columns are skipped, so those properties keep their default values.
                        for (int i = 0; (i < dr.FieldCount); i = (i + 1))
                        {
                            if (!(dr.IsDBNull(i)))
                            {
                                this.DataType.InvokeMember(dataTypeProperties[i].Name, (BindingFlags.SetProperty | (BindingFlags.Instance | (BindingFlags.Public | BindingFlags.NonPublic))), null, o, new object[] {
                                                            dr[i]});
                            }
                        }
                        resultData.Add(o);
                    }
                }
                catch (System.Exception ex)
                {
                    if (this.IsErrorEnabled)
                    {
                        this.LogError(data, ex);
                    }
                    // The full exception is logged here, and the outer handler logs its message
                    // again before rethrowing.
                    throw;
                }
                finally
                {
                    if ((dr != null))
                    {
                        // The reader is closed before the connection so the connection can be
                        // closed or reused afterwards.
                        dr.Close();
                    }
                    // close connection if required
                    if ((((conn != null) 
                                && (conn.State == ConnectionState.Open)) 
                                && (trans == null)))
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
                if ((resultData.Count > 0))
                {
                    // The array is typed as DataType[] rather than object[], matching the type
                    // GetAddedData declares for this variable.
                    data[this.ResultVariableName] = resultData.ToArray(this.DataType);
                    return DonePath;
                }
                else
                {
                    if (this.ThrowOnNoData)
                    {
                        // This exception also passes through the outer catch, so with error
                        // logging on it is logged twice.
                        System.Exception ex = new System.Exception("No Data");
                        if (this.IsErrorEnabled)
                        {
                            this.LogError(data, ex);
                        }
                        throw ex;
                    }
                    else
                    {
                        return FailedPath;
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (this.IsErrorEnabled)
                {
                    this.LogError(data, ("Unhandled exception at Run with message :" 
                                    + (ex.Message + "")));
                }
                throw;
            }
        }

        // With ThrowOnNoData set, an empty result throws instead of choosing a path, so only the
        // found path is offered.
        public override String[] GetConnectionPaths()
        {
            if (this.ThrowOnNoData)
            {
                return new string[] {
                        DonePath};
            }
            else
            {
                return new string[] {
                        DonePath,
                        FailedPath};
            }
        }

        // Declares the result variable only for the found path, because Run assigns it only when
        // rows were read. Any other path, or a missing name or type, yields null.
        public virtual DataDefinition[] GetAddedData(string path)
        {
            if (((this.ResultVariableName != null) 
                        && ((this.ResultVariableName != "") 
                        && ((this.DataType != null) 
                        && (path == DonePath)))))
            {
                return new DataDefinition[] {
                        new DataDefinition(this.ResultVariableName, this.DataType, true)};
            }
            else
            {
                return null;
            }
        }
    }
}
