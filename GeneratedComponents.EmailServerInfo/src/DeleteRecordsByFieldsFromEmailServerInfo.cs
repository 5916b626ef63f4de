/*
 * Builds and runs a SQL DELETE against the table named by the TableDefinitionAttribute on the
 * configured data type, filtering on whichever of eight fields have their Use flag switched on.
 * Each field has three members linked by the same KeyField name: a value, a condition and a Use
 * flag. RunValidation finds these members by reflection and checks that at least one field is used
 * and that each used field has a value. Run takes the first statement from SQLQueries, binds
 * parameters from GetValues, executes it inside a transaction it may open itself, and reports the
 * deleted-row count through the "Deleted" or "Not Deleted" path. WriteToStream and ReadFromStream
 * persist every field under string keys that must stay identical between the two.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Collections;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.Expressions;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Drawing;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities.DynamicType;
using LogicBase.Core.ProcessSteps.Utilities;
using LogicBase.Framework;
using LogicBase.Core.ProcessSteps;
using LogicBase.Components;
using LogicBase.Core.Generators.SQL;
namespace GeneratedComponents.EmailServerInfo
{
///	<summary>
///	Delete component created for EmailServerInfoObject type
///	</summary>
[VirtuosoComponentDescription]
[DatabaseDriverDeployment("LogicBase.Core.Generators.SQL.DriverInfos.SQLDriverInfo")]
[PropertyPageJoin("Inputs", new string[] {
"MailAccountID",
"EmailServerName",
"EmailMonitoredBoxName",
"EmailUserName",
"EmailPassword",
"UseSSL",
"EmailServerProtocol",
"EmailServerPort"})]
 public class DeleteRecordsByFieldsFromEmailServerInfo : AbstractSQLMultiPathComponent, IStorable, IMultiPathDataAdded, IMultiPathComponent, IOrchestrationComponent,  IValidWithNofication,	IValid
{
		///	<summary>
		///	 path name that identifies successfull row deletion
		///	</summary>
		public const string DonePath = "Deleted";
		
		///	<summary>
		///	 path name that identifies failure on delete row 
		///	</summary>
		public const string FailedPath = "Not Deleted";
// The table definition and the property list used for parameter binding both come from this type.
// GetSQLQueries reads its TableDefinitionAttribute, and Run walks its public properties, so a type
// without that attribute makes query generation throw.
private Type _DataType = typeof(EmailServerInfoObject);
		[RefreshProperties(RefreshProperties.All)]
		[Category("setup")]
		[TypeConverter(typeof(ComplexTypeListTypeConverter))]
		[NullValueRule]

		
    	    	
		public Type DataType
		{
			get
			{
				return _DataType;
			}
			set
			{
			   _DataType = value;
			   // Setters of values, Use flags, DataType and ResultVariableName call IsValid(true)
			   // so the validation reasons are recomputed. The Condition setters below do not, so
			   // a changed condition shows up only at the next validation run.
			   IsValid(true);
			}
		}
// The name of the data variable that receives the affected-row count. Run writes it only when at
// least one row was deleted. GetAddedData declares it only for the Deleted path, so later steps on
// "Not Deleted" cannot rely on it.
private string _ResultVariableName = "DeletedRowsCount";
		
		///	<summary>
		///	stores the number of rows deleted
		///	</summary>
		
		[Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor),typeof(System.Drawing.Design.UITypeEditor))]
		[VariableType(typeof(int), false, true)]
		[StringNotEmptyRule()]
		[Category("output")]
		
    	    	
		public string ResultVariableName
		{
			get
			{
				return _ResultVariableName;
			}
			set
			{
			   _ResultVariableName = value;
			   IsValid(true);
			}
		}
// The KeyField name ties this value to MailAccountIDCondition and UseMailAccountID. RunValidation
// keys its tables by that name, and two value properties carrying the same KeyField name make
// validation throw an ArgumentException.
private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _MailAccountID = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(int));
		
		///	<summary>
		///	Value used in where clause 
		///	</summary>
		[RefreshProperties(RefreshProperties.All)]
		[VariableType(typeof(int), false, false)]
[KeyField("MailAccountID")][Category("MailAccountID")]
		
    	    	
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType MailAccountID
		{
			get
			{
				return _MailAccountID;
			}
			set
			{
			   _MailAccountID = value;
			   IsValid(true);
			}
		}
// String fields start out as VariableOrValueDataType(typeof(string)). Until a value or variable is
// set, IsFilledIn reports them empty, and validation fails once their Use flag is on.
private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _EmailServerName = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
		
		///	<summary>
		///	Value used in where clause 
		///	</summary>
		[RefreshProperties(RefreshProperties.All)]
		[VariableType(typeof(string), false, false)]
[KeyField("EmailServerName")][Category("EmailServerName")]
		
    	    	
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType EmailServerName
		{
			get
			{
				return _EmailServerName;
			}
			set
			{
			   _EmailServerName = value;
			   IsValid(true);
			}
		}
private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _EmailMonitoredBoxName = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
		
		///	<summary>
		///	Value used in where clause 
		///	</summary>
		[RefreshProperties(RefreshProperties.All)]
		[VariableType(typeof(string), false, false)]
[KeyField("EmailMonitoredBoxName")][Category("EmailMonitoredBoxName")]
		
    	    	
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType EmailMonitoredBoxName
		{
			get
			{
				return _EmailMonitoredBoxName;
			}
			set
			{
			   _EmailMonitoredBoxName = value;
			   IsValid(true);
			}
		}
private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _EmailUserName = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
		
		///	<summary>
		///	Value used in where clause 
		///	</summary>
		[RefreshProperties(RefreshProperties.All)]
		[VariableType(typeof(string), false, false)]
[KeyField("EmailUserName")][Category("EmailUserName")]
		
    	    	
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType EmailUserName
		{
			get
			{
				return _EmailUserName;
			}
			set
			{
			   _EmailUserName = value;
			   IsValid(true);
			}
		}
private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _EmailPassword = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
		
		///	<summary>
		///	Value used in where clause 
		///	</summary>
		[RefreshProperties(RefreshProperties.All)]
		[VariableType(typeof(string), false, false)]
[KeyField("EmailPassword")][Category("EmailPassword")]
		
    	    	
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType EmailPassword
		{
			get
			{
				return _EmailPassword;
			}
			set
			{
			   _EmailPassword = value;
			   IsValid(true);
			}
		}
// This is the value to match, not a flag. Because its type is VariableOrValueDataType rather than
// bool, RunValidation counts it as a field value; only the plain bool UseUseSSL is read as the Use
// flag for this field.
private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _UseSSL = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(bool));
		
		///	<summary>
		///	Value used in where clause 
		///	</summary>
		[RefreshProperties(RefreshProperties.All)]
		[VariableType(typeof(bool), false, false)]
[KeyField("UseSSL")][Category("UseSSL")]
		
    	    	
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType UseSSL
		{
			get
			{
				return _UseSSL;
			}
			set
			{
			   _UseSSL = value;
			   IsValid(true);
			}
		}
private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _EmailServerProtocol = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string));
		
		///	<summary>
		///	Value used in where clause 
		///	</summary>
		[RefreshProperties(RefreshProperties.All)]
		[VariableType(typeof(string), false, false)]
[KeyField("EmailServerProtocol")][Category("EmailServerProtocol")]
		
    	    	
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType EmailServerProtocol
		{
			get
			{
				return _EmailServerProtocol;
			}
			set
			{
			   _EmailServerProtocol = value;
			   IsValid(true);
			}
		}
// The port is matched as an int value. Because its condition is a ScalarCondition, it can never be
// exempted from the value check the way IsNull and IsNotNull string conditions are.
private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _EmailServerPort = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(int));
		
		///	<summary>
		///	Value used in where clause 
		///	</summary>
		[RefreshProperties(RefreshProperties.All)]
		[VariableType(typeof(int), false, false)]
[KeyField("EmailServerPort")][Category("EmailServerPort")]
		
    	    	
		public LogicBase.Core.Data.DataTypes.VariableOrValueDataType EmailServerPort
		{
			get
			{
				return _EmailServerPort;
			}
			set
			{
			   _EmailServerPort = value;
			   IsValid(true);
			}
		}
// Scalar conditions have no initializer, so they start at the enum's default value. ReadFromStream
// overwrites them only when the stream holds the key, so streams without it keep that default.
private LogicBase.Framework.ScalarCondition _MailAccountIDCondition;
		
		///	<summary>
		///	Condition used in where clause for MailAccountID
		///	</summary>
		[KeyField("MailAccountID")][Category("MailAccountID")]
		
    	    	
		public LogicBase.Framework.ScalarCondition MailAccountIDCondition
		{
			get
			{
				return _MailAccountIDCondition;
			}
			set
			{
			   _MailAccountIDCondition = value;
			}
		}
// RunValidation recognises Use flags by their bool type plus a KeyField attribute. When a flag is
// true, it adds the attribute's field name to the list of fields that must be checked.
bool _useMailAccountID =false;
/// <summary>
///  if true creates the part of where clause using MailAccountID in WHERE clause with condition = MailAccountIDCondition
/// </summary>
[KeyField("MailAccountID")][RefreshProperties(RefreshProperties.All)]
[Category("MailAccountID")]

public bool UseMailAccountID
	{
		get
		{
			return _useMailAccountID;
		}
	    set
		{
		  _useMailAccountID = value;
		  IsValid(true);
        }
	}

// String conditions default to LIKE, while scalar conditions keep the enum default; a field
// only affects the query when its Use flag is set.
private LogicBase.Framework.StringCondition _EmailServerNameCondition = LogicBase.Framework.StringCondition.LIKE;
		
		///	<summary>
		///	Condition used in where clause for EmailServerName
		///	</summary>
		[KeyField("EmailServerName")][RefreshProperties(RefreshProperties.All)][Category("EmailServerName")]
		
    	    	
		public LogicBase.Framework.StringCondition EmailServerNameCondition
		{
			get
			{
				return _EmailServerNameCondition;
			}
			set
			{
			   _EmailServerNameCondition = value;
			}
		}
// Defaults to false like every other Use flag, so a freshly created component has no field in use
// and fails validation with "At least one field must be used".
bool _useEmailServerName =false;
/// <summary>
///  if true creates the part of where clause using EmailServerName in WHERE clause with condition = EmailServerNameCondition
/// </summary>
[KeyField("EmailServerName")][RefreshProperties(RefreshProperties.All)]
[Category("EmailServerName")]

public bool UseEmailServerName
	{
		get
		{
			return _useEmailServerName;
		}
	    set
		{
		  _useEmailServerName = value;
		  IsValid(true);
        }
	}

// A LIKE default only affects the query once UseEmailMonitoredBoxName is set. Switching this to
// IsNull or IsNotNull removes the need for a value in both validation and parameter binding.
private LogicBase.Framework.StringCondition _EmailMonitoredBoxNameCondition = LogicBase.Framework.StringCondition.LIKE;
		
		///	<summary>
		///	Condition used in where clause for EmailMonitoredBoxName
		///	</summary>
		[KeyField("EmailMonitoredBoxName")][RefreshProperties(RefreshProperties.All)][Category("EmailMonitoredBoxName")]
		
    	    	
		public LogicBase.Framework.StringCondition EmailMonitoredBoxNameCondition
		{
			get
			{
				return _EmailMonitoredBoxNameCondition;
			}
			set
			{
			   _EmailMonitoredBoxNameCondition = value;
			}
		}
bool _useEmailMonitoredBoxName =false;
/// <summary>
///  if true creates the part of where clause using EmailMonitoredBoxName in WHERE clause with condition = EmailMonitoredBoxNameCondition
/// </summary>
[KeyField("EmailMonitoredBoxName")][RefreshProperties(RefreshProperties.All)]
[Category("EmailMonitoredBoxName")]

public bool UseEmailMonitoredBoxName
	{
		get
		{
			return _useEmailMonitoredBoxName;
		}
	    set
		{
		  _useEmailMonitoredBoxName = value;
		  IsValid(true);
        }
	}

private LogicBase.Framework.StringCondition _EmailUserNameCondition = LogicBase.Framework.StringCondition.LIKE;
		
		///	<summary>
		///	Condition used in where clause for EmailUserName
		///	</summary>
		[KeyField("EmailUserName")][RefreshProperties(RefreshProperties.All)][Category("EmailUserName")]
		
    	    	
		public LogicBase.Framework.StringCondition EmailUserNameCondition
		{
			get
			{
				return _EmailUserNameCondition;
			}
			set
			{
			   _EmailUserNameCondition = value;
			}
		}
// Each Use flag is persisted and restored together with its value and condition, so a loaded
// component keeps the same WHERE selection.
bool _useEmailUserName =false;
/// <summary>
///  if true creates the part of where clause using EmailUserName in WHERE clause with condition = EmailUserNameCondition
/// </summary>
[KeyField("EmailUserName")][RefreshProperties(RefreshProperties.All)]
[Category("EmailUserName")]

public bool UseEmailUserName
	{
		get
		{
			return _useEmailUserName;
		}
	    set
		{
		  _useEmailUserName = value;
		  IsValid(true);
        }
	}

private LogicBase.Framework.StringCondition _EmailPasswordCondition = LogicBase.Framework.StringCondition.LIKE;
		
		///	<summary>
		///	Condition used in where clause for EmailPassword
		///	</summary>
		[KeyField("EmailPassword")][RefreshProperties(RefreshProperties.All)][Category("EmailPassword")]
		
    	    	
		public LogicBase.Framework.StringCondition EmailPasswordCondition
		{
			get
			{
				return _EmailPasswordCondition;
			}
			set
			{
			   _EmailPasswordCondition = value;
			}
		}
bool _useEmailPassword =false;
/// <summary>
///  if true creates the part of where clause using EmailPassword in WHERE clause with condition = EmailPasswordCondition
/// </summary>
[KeyField("EmailPassword")][RefreshProperties(RefreshProperties.All)]
[Category("EmailPassword")]

public bool UseEmailPassword
	{
		get
		{
			return _useEmailPassword;
		}
	    set
		{
		  _useEmailPassword = value;
		  IsValid(true);
        }
	}

// Like the other scalar conditions, this is ignored by RunValidation's null-check exemption, which
// only inspects StringCondition properties.
private LogicBase.Framework.ScalarCondition _UseSSLCondition;
		
		///	<summary>
		///	Condition used in where clause for UseSSL
		///	</summary>
		[KeyField("UseSSL")][Category("UseSSL")]
		
    	    	
		public LogicBase.Framework.ScalarCondition UseSSLCondition
		{
			get
			{
				return _UseSSLCondition;
			}
			set
			{
			   _UseSSLCondition = value;
			}
		}
// The doubled name comes from the flag prefix "Use" applied to the field UseSSL. Its KeyField is
// "UseSSL", which links it to the value and condition above.
bool _useUseSSL =false;
/// <summary>
///  if true creates the part of where clause using UseSSL in WHERE clause with condition = UseSSLCondition
/// </summary>
[KeyField("UseSSL")][RefreshProperties(RefreshProperties.All)]
[Category("UseSSL")]

public bool UseUseSSL
	{
		get
		{
			return _useUseSSL;
		}
	    set
		{
		  _useUseSSL = value;
		  IsValid(true);
        }
	}

private LogicBase.Framework.StringCondition _EmailServerProtocolCondition = LogicBase.Framework.StringCondition.LIKE;
		
		///	<summary>
		///	Condition used in where clause for EmailServerProtocol
		///	</summary>
		[KeyField("EmailServerProtocol")][RefreshProperties(RefreshProperties.All)][Category("EmailServerProtocol")]
		
    	    	
		public LogicBase.Framework.StringCondition EmailServerProtocolCondition
		{
			get
			{
				return _EmailServerProtocolCondition;
			}
			set
			{
			   _EmailServerProtocolCondition = value;
			}
		}
bool _useEmailServerProtocol =false;
/// <summary>
///  if true creates the part of where clause using EmailServerProtocol in WHERE clause with condition = EmailServerProtocolCondition
/// </summary>
[KeyField("EmailServerProtocol")][RefreshProperties(RefreshProperties.All)]
[Category("EmailServerProtocol")]

public bool UseEmailServerProtocol
	{
		get
		{
			return _useEmailServerProtocol;
		}
	    set
		{
		  _useEmailServerProtocol = value;
		  IsValid(true);
        }
	}

// When EmailServerPortCondition is absent from a stream, it is restored to the enum default rather
// than read from the stream.
private LogicBase.Framework.ScalarCondition _EmailServerPortCondition;
		
		///	<summary>
		///	Condition used in where clause for EmailServerPort
		///	</summary>
		[KeyField("EmailServerPort")][Category("EmailServerPort")]
		
    	    	
		public LogicBase.Framework.ScalarCondition EmailServerPortCondition
		{
			get
			{
				return _EmailServerPortCondition;
			}
			set
			{
			   _EmailServerPortCondition = value;
			}
		}
// When this flag is true and the port value is not filled in, validation reports "Field
// EmailServerPort is used so it needs to be specified".
bool _useEmailServerPort =false;
/// <summary>
///  if true creates the part of where clause using EmailServerPort in WHERE clause with condition = EmailServerPortCondition
/// </summary>
[KeyField("EmailServerPort")][RefreshProperties(RefreshProperties.All)]
[Category("EmailServerPort")]

public bool UseEmailServerPort
	{
		get
		{
			return _useEmailServerPort;
		}
	    set
		{
		  _useEmailServerPort = value;
		  IsValid(true);
        }
	}

		/// <summary>
		/// the query held as constant value, or a hint when it comes from a variable
		/// </summary>
		[Browsable(false)]
		public string CurrentSQLQuery
		{
			// Shown nowhere in the property grid; it exposes the statement for display.
			get
			{
				ArrayBuilderDataType queries = SQLQueries;
				// With no variables, the queries are constant, so the first constant string is
				// returned. If ConstantValues is not a string array, the cast yields null and
				// indexing throws; an empty array throws IndexOutOfRangeException.
				if(queries.Variables.Count == 0)
				{
					return (queries.ConstantValues as string[])[0];
				}
				return "(getting query from variable)";
			}
		}

		/// <summary>
		/// constructs the query needed to delete info
		/// </summary>
		/// <param name="infos">properties of type</param>
		/// <param name="values">values provided for properties</param>
		/// <param name="condition">values for conditions on certain fields</param>
		/// <param name="table">the definition of table</param>
		/// <param name="data">the Data object of process step</param>
		private string GetCommandText(PropertyInfo[] infos, Hashtable values, Hashtable condition, TableDefinitionAttribute table, IData data)
		{
			// Double-quote strings and "@" are passed along with the values and conditions. Run
			// binds parameters named "@" plus each data-type property name, so the placeholders in
			// this text must use that form.
			string whereClause = GetWHEREStatement(infos, values, condition, table, "\"", "\"", "@", data);
			string query = "";
			// An empty WHERE text gives an unfiltered statement. For example, a prefix "dbo.",
			// definition "T" and empty suffix give "DELETE FROM dbo.T", which removes every row.
			if(whereClause.Length > 0)
				query = "DELETE  FROM " + table.Prefix + table.Definition + table.Suffix + " WHERE " + whereClause;
			else
				query = "DELETE FROM " + table.Prefix + table.Definition + table.Suffix;

			return query;
		}
		
		
		// Base reasons are collected first. The field checks are then skipped when
		// UseCustomQueries is true, because the statement then does not come from these fields.
		protected override LogicBase.Framework.InvalidReason[] RunValidation()
		{
			LogicBase.Framework.InvalidReasonsList reasons = new LogicBase.Framework.InvalidReasonsList();
			reasons.AddRange(base.RunValidation());
			// if CustomQueries will be used don't run the validataion
			if(UseCustomQueries == false)
			{				
				// Reflection runs over this component's own properties, not over DataType, since
				// the KeyField attributes sit on the component.
				Type type = this.GetType();
			
				// gets the list of fields that are used to create the where clause
				// these from the KeyField attribute
				ArrayList fields = new ArrayList();
			
				// contains properties to keep track of fieldnames
				Hashtable property = new Hashtable();

				Hashtable conditions = new Hashtable();
			
				PropertyInfo[] infos = type.GetProperties();
				for(int i = 0; i < infos.Length;i++)
				{
					// Only the first KeyField attribute of a property is used. Properties without
					// one are ignored, including all base-class settings.
					KeyFieldAttribute[] keys = (KeyFieldAttribute[])infos[i].GetCustomAttributes(typeof(KeyFieldAttribute),true);
				
					if(keys != null && keys.Length >0)
					{
						// A bool property here is a Use flag. Its current value is read through
						// InvokeMember, and only true flags add their field name.
						if(infos[i].PropertyType == typeof(bool))
						{
							// set the fields that is going to be used
							if((bool)type.InvokeMember(infos[i].Name,BindingFlags.GetProperty,null,this,null))
							{							
								fields.Add(keys[0].FieldName);							
							}							

						}
						else if(infos[i].PropertyType != typeof(StringCondition) && infos[i].PropertyType != typeof(ScalarCondition))
						{


							// Only value properties are stored in this table. So a second value
							// property with the same KeyField name stops validation with an
							// exception instead of adding a reason.
							if(property.ContainsKey(keys[0].FieldName))
							{
								throw new ArgumentException("FieldName " + keys[0].FieldName + " was found more than one time on attribute KeyField ");
							}


							// save the DataType to be used 
							if(infos[i].PropertyType == typeof(VariableOrValueDataType))
							{
								// This stores whether the value is filled in, not the value
								// itself. A property that is neither VariableOrValueDataType nor a
								// condition must be an ArrayBuilderDataType, or the cast in the
								// else branch throws.
								property[keys[0].FieldName] = ((VariableOrValueDataType)type.InvokeMember(infos[i].Name,BindingFlags.GetProperty,null,this,null)).IsFilledIn();
							}
							else
							{
								property[keys[0].FieldName] = ((ArrayBuilderDataType)type.InvokeMember(infos[i].Name,BindingFlags.GetProperty,null,this,null)).IsFilledIn();

							}
						}
						else if(infos[i].PropertyType == typeof(StringCondition))
						{
							// Only StringCondition values of IsNull or IsNotNull are recorded,
							// because those compare without a value. ScalarCondition properties
							// are never examined, so a used scalar field always needs a value.
							StringCondition c = (StringCondition)infos[i].GetValue(this,null);
							if(c == StringCondition.IsNotNull || c == StringCondition.IsNull)
							{
								conditions.Add(keys[0].FieldName,true);
							}
						}


					}
				
				}

				// No Use flag was true, so no WHERE part would be built. A single reason is added,
				// and the per-field checks are skipped.
				if(fields.Count == 0)
				{
					reasons.Add(this,"At least one field must be used");
				}
				else
				{
					// For example, UseEmailServerName true with IsNull and no value adds nothing.
					// UseEmailServerPort true with an empty port adds "Field EmailServerPort is
					// used so it needs to be specified".
					foreach(string name in fields)					
					{
						// skip the condition fields because IsNull and IsNotNull don't need to have a value
						if(conditions.Contains(name) == false)
						{
							// The cast assumes every used field name also has a value property in
							// the table. A flag whose name has no value entry makes the unboxing
							// of null throw.
							if((bool)property[name] == false)
							{
								reasons.Add(this, string.Format("Field {0} is used so it needs to be specified",name));
							}
						}
					}
				}
			}
			// Reasons from the base class and from the field checks are returned together.
			return reasons.GetInvalidReasons();

		}
		
		// The base state is written first, then each field's value, condition and flag under keys
		// that ReadFromStream reads back by the same strings. Renaming a key breaks loading of
		// saved components.
		public override void WriteToStream(ObjectWriteStream stream)
{
base.WriteToStream(stream);
stream.AddValue("_MailAccountID",_MailAccountID);
stream.AddValue("_MailAccountIDCondition",_MailAccountIDCondition);
stream.AddValue("_useMailAccountID",_useMailAccountID);
stream.AddValue("_EmailServerName",_EmailServerName);
stream.AddValue("_EmailServerNameCondition",_EmailServerNameCondition);
stream.AddValue("_useEmailServerName",_useEmailServerName);
stream.AddValue("_EmailMonitoredBoxName",_EmailMonitoredBoxName);
stream.AddValue("_EmailMonitoredBoxNameCondition",_EmailMonitoredBoxNameCondition);
stream.AddValue("_useEmailMonitoredBoxName",_useEmailMonitoredBoxName);
stream.AddValue("_EmailUserName",_EmailUserName);
stream.AddValue("_EmailUserNameCondition",_EmailUserNameCondition);
stream.AddValue("_useEmailUserName",_useEmailUserName);
stream.AddValue("_EmailPassword",_EmailPassword);
stream.AddValue("_EmailPasswordCondition",_EmailPasswordCondition);
stream.AddValue("_useEmailPassword",_useEmailPassword);
stream.AddValue("_UseSSL",_UseSSL);
stream.AddValue("_UseSSLCondition",_UseSSLCondition);
stream.AddValue("_useUseSSL",_useUseSSL);
stream.AddValue("_EmailServerProtocol",_EmailServerProtocol);
stream.AddValue("_EmailServerProtocolCondition",_EmailServerProtocolCondition);
stream.AddValue("_useEmailServerProtocol",_useEmailServerProtocol);
stream.AddValue("_EmailServerPort",_EmailServerPort);
stream.AddValue("_EmailServerPortCondition",_EmailServerPortCondition);
stream.AddValue("_useEmailServerPort",_useEmailServerPort);
stream.AddValue("_ResultVariableName",_ResultVariableName);
}

// The base state must be read first to mirror WriteToStream. Value, flag and string-condition keys
// are read unconditionally, while the three ScalarCondition keys are read only when present.
public override void ReadFromStream(ObjectReadStream stream)
{
base.ReadFromStream(stream);
_MailAccountID = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType) stream.GetValue("_MailAccountID",typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
if(stream.ContainsValue("_MailAccountIDCondition"))
		{
			_MailAccountIDCondition = (LogicBase.Framework.ScalarCondition) stream.GetValue("_MailAccountIDCondition",typeof(LogicBase.Framework.ScalarCondition));
		}
// Use flags are read with GetBoolean, not GetValue, matching the plain bool written by
// WriteToStream.
_useMailAccountID = stream.GetBoolean("_useMailAccountID");
_EmailServerName = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType) stream.GetValue("_EmailServerName",typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
_EmailServerNameCondition = (LogicBase.Framework.StringCondition) stream.GetValue("_EmailServerNameCondition",typeof(LogicBase.Framework.StringCondition));
_useEmailServerName = stream.GetBoolean("_useEmailServerName");
_EmailMonitoredBoxName = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType) stream.GetValue("_EmailMonitoredBoxName",typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
_EmailMonitoredBoxNameCondition = (LogicBase.Framework.StringCondition) stream.GetValue("_EmailMonitoredBoxNameCondition",typeof(LogicBase.Framework.StringCondition));
_useEmailMonitoredBoxName = stream.GetBoolean("_useEmailMonitoredBoxName");
_EmailUserName = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType) stream.GetValue("_EmailUserName",typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
_EmailUserNameCondition = (LogicBase.Framework.StringCondition) stream.GetValue("_EmailUserNameCondition",typeof(LogicBase.Framework.StringCondition));
_useEmailUserName = stream.GetBoolean("_useEmailUserName");
_EmailPassword = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType) stream.GetValue("_EmailPassword",typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
_EmailPasswordCondition = (LogicBase.Framework.StringCondition) stream.GetValue("_EmailPasswordCondition",typeof(LogicBase.Framework.StringCondition));
_useEmailPassword = stream.GetBoolean("_useEmailPassword");
_UseSSL = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType) stream.GetValue("_UseSSL",typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
if(stream.ContainsValue("_UseSSLCondition"))
		{
			_UseSSLCondition = (LogicBase.Framework.ScalarCondition) stream.GetValue("_UseSSLCondition",typeof(LogicBase.Framework.ScalarCondition));
		}
_useUseSSL = stream.GetBoolean("_useUseSSL");
_EmailServerProtocol = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType) stream.GetValue("_EmailServerProtocol",typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
_EmailServerProtocolCondition = (LogicBase.Framework.StringCondition) stream.GetValue("_EmailServerProtocolCondition",typeof(LogicBase.Framework.StringCondition));
_useEmailServerProtocol = stream.GetBoolean("_useEmailServerProtocol");
_EmailServerPort = (LogicBase.Core.Data.DataTypes.VariableOrValueDataType) stream.GetValue("_EmailServerPort",typeof(LogicBase.Core.Data.DataTypes.VariableOrValueDataType));
if(stream.ContainsValue("_EmailServerPortCondition"))
		{
			_EmailServerPortCondition = (LogicBase.Framework.ScalarCondition) stream.GetValue("_EmailServerPortCondition",typeof(LogicBase.Framework.ScalarCondition));
		}
_useEmailServerPort = stream.GetBoolean("_useEmailServerPort");
// The result variable name is read last, mirroring its position in WriteToStream.
_ResultVariableName = (System.String) stream.GetValue("_ResultVariableName",typeof(System.String));
}


// GetValues returns the field values and fills conditions through the ref argument; both tables
// are keyed by column name and go straight into GetCommandText.
protected override string[] GetSQLQueries(IData data)
{
Hashtable conditions = new Hashtable();
Hashtable m_Values = GetValues(data, ref conditions);
object[] attributes = this.DataType.GetCustomAttributes(typeof(TableDefinitionAttribute),true);
TableDefinitionAttribute tableAttr = null;

// If the data type carries several TableDefinitionAttribute instances, the loop keeps the last one
// found.
foreach(object att in attributes)
{
if(att is TableDefinitionAttribute)
{	
	tableAttr =(TableDefinitionAttribute)att;
}
}
// Logging needs a process data object, so it is skipped when data is null. The missing-attribute
// exception below is still thrown in that case.
if(data != null && this.IsDebugEnabled == true)
{
	this.LogDebug(data, attributes.Length + " TableDefinitionAttribute found in " + this.DataType.ToString() + " data type" );
}
if(tableAttr == null)
{
if(data != null && this.IsErrorEnabled == true)
{
this.LogError(data, "TableDefinitionAttribute is not found in " + this.DataType.ToString() + " data type");

}
throw new Exception("TableDefinitionAttribute is not found in " + this.DataType.ToString() + " data type");
}

	// Exactly one statement is produced, wrapped in an array because the override returns a list
	// of queries.
	string[] queries = {GetCommandText(this.DataType.GetProperties(),m_Values,conditions,tableAttr,data)};
	return queries;
}   

// The outer try logs any failure, including the ones already logged inside, and rethrows it to the
// caller.
public override string Run (IData data)
{
try
	{
		PropertyInfo[] infos = DataType.GetProperties();

        // SQLQueries is evaluated against the process data, so it may come from a variable. Only
        // its first entry is executed.
        Array sqlArrString = SQLQueries.GetValue(data);  
		if(sqlArrString == null)
		{
			if(this.IsErrorEnabled == true)
			{
				this.LogError(data,"SQLQueries cannot be null");
			}
			throw new Exception("SQLQueries cannot be null");
		}
		// The value is cast to string[]; a non-string array makes this cast throw, which the outer
		// catch logs.
		if(((string[])sqlArrString).Length == 0)
		{
			if(this.IsErrorEnabled == true)
			{
				this.LogError(data,"SQLQueries length cannot be 0. There must be at leat one query");
			}
			throw new Exception("SQLQueries length cannot be 0");
		}
		string commandText = ((string[])sqlArrString)[0];

		Hashtable conditions = new Hashtable();
		// The values are recomputed here rather than carried over from GetSQLQueries. They supply
		// the parameter values, and the conditions tell which fields get no parameter.
		Hashtable values = GetValues(data, ref conditions);

		if(this.IsInfoEnabled == true)
		{
			this.LogInfo(data, commandText);
		}

		// get the connection and execute the request
		IDbConnection conn = GetConnection(data);
		// This stays 0 if execution throws, but in that case the method leaves through the
		// exception and never reaches the path choice.
		int affectedRows = 0;
		// get the connection transaction
		IDbTransaction trans = GetTransaction(data);

		// A Mandatory setting with no ambient transaction fails before any connection is opened.
		if(trans == null && this.TransactionConfiguration == LogicBase.Framework.TransactionParticipation.Mandatory)
		{
			Exception ex = new Exception("Transaction is required per the configuration of this component, cannot execute statement because there is no transaction");
			if(this.IsErrorEnabled == true)
			{
				this.LogError(data, ex);
			}

			throw ex;
		}


		// This records whether the transaction was begun here, which decides the commit, rollback,
		// dispose and connection close below.
		bool ownTransaction = false;
		try
		{
			// The connection may already be open when it is shared with an enclosing transaction,
			// so it is opened only when needed.
			if(conn.State != ConnectionState.Open)
			{
				conn.Open();
			}

			IDbCommand command=conn.CreateCommand();
			command.CommandText = commandText;

			// begin an own transaction if none exists and configuration is not RequiresNew
			if(trans == null && this.TransactionConfiguration != LogicBase.Framework.TransactionParticipation.RequiresNew)
			{
				// The flag is set before BeginTransaction. If beginning fails, trans stays null
				// and the statement runs without a transaction, but the connection is still closed
				// in finally.
				ownTransaction = true;
				try
				{
					trans = conn.BeginTransaction(IsolationLevel.ReadCommitted);
				}
				catch(Exception ex)
				{
					if(this.IsDebugEnabled == true)
					{
						this.LogDebug(data, string.Format("Cannot begin own transaction. Error message : {0}",ex));
					}
				}
			}

			// Parameters follow the data type's properties. The lookup uses the column name from
			// GetColumnName, while the parameter is named "@" plus the property name.
			foreach(PropertyInfo info in infos)
			{

				string columnName = GetColumnName(info);
			
				// A field compared with IsNull or IsNotNull gets no parameter, because its WHERE
				// part carries no placeholder.
				if((conditions.ContainsKey(columnName))  && (conditions[columnName] is StringCondition  && 
					(((StringCondition)conditions[columnName]) == StringCondition.IsNotNull ||
					((StringCondition)conditions[columnName]) == StringCondition.IsNull))) // skip the where fields with IsNotNull and IsNull
				{
					// no parameter is needed for a (not) null condition
				}
				else if(values.ContainsKey(columnName) == true)
				{
					// Parameters are created as SqlParameter instances and carry the value
					// GetValues produced for the column.
					IDataParameter parameter = new System.Data.SqlClient.SqlParameter("@" + info.Name,values[columnName]);
					command.Parameters.Add(parameter);
				}
			}

			// The command joins either the caller's transaction or the one begun here.
			if(trans != null)
			{
				command.Transaction = trans;
			}

			// executes the statement
			affectedRows = command.ExecuteNonQuery();

			// Only a transaction begun here is committed. An enclosing transaction is left for its
			// owner to finish.
			if(trans != null)
			{
				if(ownTransaction == true)
					trans.Commit();
			}
		}
		catch(Exception ex)
		{
			// Only a transaction begun here is rolled back. A rollback failure is only
			// debug-logged, so the original exception is the one rethrown.
			if(trans != null)
			{
				if(ownTransaction == true)
				{
					try
					{
						trans.Rollback();
					}
					catch(Exception ex2)
					{
						if(this.IsDebugEnabled == true)
						{
							this.LogDebug(data, string.Format("Cannot rollback transaction. Error message : {0}", ex2));
						}
					}
				}
			}
			if(this.IsErrorEnabled == true)
			{
				this.LogError(data, ex);
			}
			throw ex;
		}
		finally
		{
			// Disposal runs on success and on failure, and again only for a transaction this
			// method began.
			if(trans != null)
			{
				if(ownTransaction == true)
				{
					try
					{
						trans.Dispose();
					}
					catch(Exception ex) 
					{
						if(this.IsDebugEnabled == true)
						{
							this.LogDebug(data, string.Format("Cannot dispose transaction. Error message : {0}", ex));
						}
					}
				}
			}
			// The connection is closed and disposed only when the transaction was begun here or
			// the setting is RequiresNew. Otherwise it stays open for the enclosing transaction.
			if(conn != null)
			{
				if(conn.State == ConnectionState.Open)
				{
					if(ownTransaction == true) // close when has own transaction
					{
						conn.Close();
						conn.Dispose();
					}
					else if(this.TransactionConfiguration == LogicBase.Framework.TransactionParticipation.RequiresNew) // or the configuration is RequiresNew
					{
						conn.Close();
						conn.Dispose();
					}
				}
			}
		}

		// For example, deleting 3 rows stores 3 in the result variable and returns "Deleted".
		// Matching no rows returns "Not Deleted" and leaves the variable untouched.
		if(affectedRows > 0)
		{
			data[ResultVariableName] = affectedRows;
		
			return DonePath;
		}
		else
		{	
			return FailedPath;
		}
}
catch(Exception ex)
{
	// Errors thrown inside the inner block reach here already logged once, so they appear twice in
	// the error log.
	if(this.IsErrorEnabled == true)
	{
		this.LogError(data, "Unhandled exception at Run with message :" + ex);
	}
	throw ex;
}
}


		// These are the two outcomes Run can return, in success-then-failure order.
		public override string[] GetConnectionPaths()
		{
			string[] paths = {DonePath,FailedPath};
			return paths;
		}

		#region IMultiPathDataAdded Members

		/// <summary>
		/// Returns a <see cref="LogicBase.Core.Data.DataDefinition"/> of the added data.
		/// </summary>
		/// <param name="path">The path name.</param>
		/// <returns>A <see cref="LogicBase.Core.Data.DataDefinition"/> of the added data, if no data is added, a null reference is returned.</returns>
		public virtual LogicBase.Core.Data.DataDefinition[] GetAddedData(string path)
		{
			// Data is declared only for the Deleted path, and only when a result name and data
			// type are set. Every other case returns null, meaning nothing is added.
			if(this.ResultVariableName != null && this.ResultVariableName != "" && this.DataType != null)
			{
				if(path == DonePath)
				{
					LogicBase.Core.Data.DataDefinition[] definitions = {new LogicBase.Core.Data.DataDefinition(ResultVariableName, typeof(int),false)}
					;
					return definitions;
				}					
			}
			return null;
		}

		#endregion



}
}
