/*
 * Reads rows from a SQL table into instances of a record type, selecting them by key values
 * configured on this component. Run reads the table name from the record type's
 * TableDefinitionAttribute. GetValues then collects key values and comparison operators from this
 * component's KeyField properties. GetCommandText uses them to build a parameterised SELECT with
 * WHERE and optional ORDER BY clauses. Run executes that query on the configured connection,
 * optionally inside a transaction, copies each row into a new record, and stores the array in a
 * data variable. The path it returns, or the exception it throws, depends on whether any rows came
 * back and on ThrowOnNoData.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Utilities.DynamicType;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Framework;

namespace GeneratedComponents.EmailServerInfo
{

	[VirtuosoComponentDescriptionAttribute]
[DatabaseDriverDeploymentAttribute("LogicBase.Core.Generators.SQL.DriverInfos.SQLDriverInfo")]
	[PropertyPageJoinAttribute("output", new string[] {"exceptions"})]
[PropertyPageJoinAttribute("Inputs", new string[] {"MailAccountID", "EmailServerName", "EmailMonitoredBoxName", "EmailUserName", "EmailPassword", "UseSSL", "EmailServerProtocol", "EmailServerPort"})]
	public class ReadRecordsFromEmailServerInfo : AbstractConnectionStringMultiPathComponent, IStorable, IMultiPathDataAdded
	{

		// Run returns one of these path names, and GetConnectionPaths and GetAddedData list and
		// check the same constants, so they must stay in step.
		public const string DonePath = "Data Found";
		public const string FailedPath = "Data Not Found";

		#region Backend properties region

		//---------------- Output("output") properties
		private string[] _sortByColumn = new string[0];

		//---------------- setup properties

		// checking for required fields
		[Category("setup"), NullValueRule("DataType must be supplied"), RefreshProperties(RefreshProperties.All), TypeConverter(typeof(ComplexTypeListTypeConverter))]
		public Type DataType {
			get { return _DataType; }
			set 
			{
				_DataType = value;
				IsValid(true); // clear cache before getting new validation reasons
			}
		}

		// Run builds the query and the result objects from this type's properties and attributes,
		// so it needs a TableDefinitionAttribute or Run throws.
		private Type _DataType  = typeof(EmailServerInfoObject);

		SortType _sort;
		[PropertyEditor(typeof(RadioButtonGroup)), PropertyIndex(1), Category("output")]

	
		public SortType Sort {
			get { return _sort; }
			set 
			{
				_sort = value;
				IsValid(true); // clear cache before getting new validation reasons
			}
		}

		// Only the first selected column is used in ORDER BY; RunValidation rejects an empty list
		// whenever Sort is not None.
		[PropertyEditor(typeof(PropertiesListTypeEditor), new object[] { "DataType", false }), PropertyIndex(2), Category("output"), HideIfValueIs("Sort", SortType.None)]

	
		public string[] SortByColumn {
			get { return this._sortByColumn; }
			set
			{
				_sortByColumn = value;
				IsValid(true); // clear cache before getting new validation reasons
			}
		}

		[Category("setup")]
	
		public MatchesType TypeOfMatches {
			get { return this._TypeOfMatches; }
			set
			{
				_TypeOfMatches = value;
			}
		}
		// GetCommandText joins the WHERE clauses with AND for AllMatches and with OR for any other
		// value.
		private MatchesType _TypeOfMatches = MatchesType.AnyMatches;

		// checking for required fields
		[VariableOrValueNotEmptyRule, VariableType(typeof(int), false, false)]
		[KeyField("MailAccountID"), Category("MailAccountID")]
	
		public VariableOrValueDataType MailAccountID {
			get { return this._MailAccountID; }
			set
			{
				_MailAccountID = value;
				IsValid(true); // clear cache before getting new validation reasons
			}
		}
		// The value and the condition below share the KeyField name "MailAccountID". GetValues
		// stores them in two hashtables under that key, and GetCommandText looks both up by the
		// record type's column name, so the key name must equal that column name.
		private VariableOrValueDataType _MailAccountID = new VariableOrValueDataType(typeof(int));

		// Unlike the value, this enum is never null, so GetValues always adds an operator for
		// MailAccountID to the condition table.
		private ScalarCondition _MailAccountIDCondition;

		[KeyField("MailAccountID"), Category("MailAccountID")]
	
		public ScalarCondition MailAccountIDCondition {
			get { return _MailAccountIDCondition; }
			set
			{
				_MailAccountIDCondition = value;
			}
		}

		// The name of the data variable that Run fills and GetAddedData declares.
		private string _ResultVariableName = "EmailServerInfoRetrievedData";
		bool _throwOnNoData;

		[Category("exceptions")]
	
		public bool ThrowOnNoData {
			get { return _throwOnNoData; }
			set 
			{
				_throwOnNoData = value;
				IsValid(true); // clear cache before getting new validation reasons
			}
		}

		[Category("output"), Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
	
		[VariableType("DataType", true, true)]
		
		[StringNotEmptyRule]
		[PropertyIndex(0)]
		public string ResultVariableName
		{
			get { return _ResultVariableName; }
			set 
			{ 
				_ResultVariableName = value;
				IsValid(true);
			
			}//set
		}//public string ResultVariableName


		#endregion

		#region component methods

		// A non-None Sort with no SortByColumn entries is invalid, because GetCommandText reads
		// SortByColumn[0].
		protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList reasons = new InvalidReasonsList();
			reasons.AddRange(base.RunValidation());
			if(Sort != SortType.None && SortByColumn.Length == 0)
			{
				reasons.Add(this, "At least one column must be selected","SortByColumn" );
			}
			return reasons.GetInvalidReasons();
		}


		// Every field here is saved under its own key name, which ReadFromStream reads back under
		// the same key.
		public override void WriteToStream(ObjectWriteStream stream)
		{
			base.WriteToStream (stream);
			stream.AddValue("_TypeOfMatches", this._TypeOfMatches);
			stream.AddValue("_MailAccountID", this._MailAccountID);
			stream.AddValue("_MailAccountIDCondition", _MailAccountIDCondition);
			stream.AddValue("_ResultVariableName", _ResultVariableName);
			stream.AddValue("_throwOnNoData", _throwOnNoData);
			stream.AddValue("_sort", _sort);
			stream.AddValue("_sortByColumn", _sortByColumn);
		}

		// The type-of-matches, MailAccountID and result variable keys are read without a check and
		// must be present; the other keys are optional, and the field keeps its default when one
		// is missing.
		public override void ReadFromStream(ObjectReadStream stream)
		{
			base.ReadFromStream (stream);
			this._TypeOfMatches = (MatchesType)stream.GetValue("_TypeOfMatches", typeof(MatchesType));
			this._MailAccountID = (VariableOrValueDataType)stream.GetValue("_MailAccountID", typeof(VariableOrValueDataType));

			if(stream.ContainsValue("_MailAccountIDCondition"))
				_MailAccountIDCondition = (ScalarCondition)stream.GetValue("_MailAccountIDCondition", typeof(ScalarCondition)); 

			_ResultVariableName = (string)stream.GetValue("_ResultVariableName", typeof(string)); 
			if(stream.ContainsValue("_throwOnNoData"))
				_throwOnNoData = stream.GetBoolean("_throwOnNoData");
			if(stream.ContainsValue("_sort"))
				_sort = (SortType)stream.GetValue("_sort", typeof(SortType)); 
			if(stream.ContainsValue("_sortByColumn"))
				_sortByColumn = (string[])stream.GetValue("_sortByColumn", typeof(string[])); 
		}

		// Reflects over this component's own public properties and uses only those with a
		// KeyFieldAttribute, keyed by the first attribute's FieldName. Condition properties go
		// into the condition table; value properties are resolved against the data and go into the
		// returned table.
		Hashtable GetValues(IData data, ref Hashtable condition)
		{
			Hashtable hash = new Hashtable();
			Type t = GetType(); // self type
			PropertyInfo[] pi = t.GetProperties();
			for(int i=0;i<pi.Length;i++)
			{
				KeyFieldAttribute[] ids = (KeyFieldAttribute[])pi[i].GetCustomAttributes(typeof(KeyFieldAttribute), true);
				if(ids != null && ids.Length >0 )
				{
					// String and scalar condition properties hold operators, not values, so they
					// are read as they are and never evaluated against the data.
					if(pi[i].PropertyType == typeof(StringCondition))
					{
						// condition operator
						StringCondition operand = (StringCondition)t.InvokeMember(pi[i].Name, BindingFlags.GetProperty, null, this, null);
						condition.Add(ids[0].FieldName, operand);

					}else if(pi[i].PropertyType == typeof(ScalarCondition))
					{
						// condition operator
						ScalarCondition operand = (ScalarCondition)t.InvokeMember(pi[i].Name, BindingFlags.GetProperty, null, this, null);
						condition.Add(ids[0].FieldName, operand);

					}else
					{
						object val = null;
						// Any other key property that is not a VariableOrValueDataType is cast to
						// ArrayBuilderDataType, so a key property of another type fails here with
						// an InvalidCastException.
						if(pi[i].PropertyType == typeof(VariableOrValueDataType))
						{
							// static value or simple variable
							VariableOrValueDataType dt = (VariableOrValueDataType)t.InvokeMember(pi[i].Name, BindingFlags.GetProperty, null, this, null);
							val = dt.GetValue(data);

						}else
						{
							// multi value variable
							ArrayBuilderDataType dt = (ArrayBuilderDataType)t.InvokeMember(pi[i].Name, BindingFlags.GetProperty, null, this, null);
							val = dt.GetValue(data);
						}
						// Hashtable.Add throws if two value properties share the same FieldName.
						hash.Add(ids[0].FieldName, val);
					}
				}
			}
			return hash;
		}

		// A property without a ColumnDefinitionAttribute is never quoted.
		private bool UseQuotes(PropertyInfo column)
		{
			object[] attrs = column.GetCustomAttributes(typeof(ColumnDefinitionAttribute), false);
			return (attrs.Length > 0 && (attrs[0] as ColumnDefinitionAttribute).UseQuoting);			
		}

		// Falls back to the property name when no ColumnDefinitionAttribute is present.
		private string GetColumnName(PropertyInfo column)
		{
			object[] attrs = column.GetCustomAttributes(typeof(ColumnDefinitionAttribute), false);
			if(attrs.Length > 0)
				return (attrs[0] as ColumnDefinitionAttribute).ColumnName;
			else
				return column.Name;
		}

		// Every property of the record type becomes a selected column, in property order. Run
		// relies on that order when it maps reader fields back to properties by index.
		private string GetCommandText(PropertyInfo[] infos, Hashtable values, Hashtable condition, TableDefinitionAttribute table)
		{
			StringBuilder colNames = new StringBuilder();
			StringBuilder clauses = new StringBuilder();

			foreach(PropertyInfo info in infos)
			{
				string quote = ""; 
				string endQuote = "";
				if(UseQuotes(info))
				{
					quote = "\"";
					endQuote = "\"";
				}
				string column = GetColumnName(info);

				// Format arguments are column, opening quote, closing quote and separator; for
				// example, a quoted column Name gives "Name", with the separator.
				colNames.AppendFormat("{1}{0}{2}{3}", column,quote, endQuote, ",");

				
				// search for keys and build clauses array
				KeyFieldAttribute[] ids = (KeyFieldAttribute[])info.GetCustomAttributes(typeof(KeyFieldAttribute), true);

				if(ids != null && ids.Length >0)
				{
					// Every key column of the record type must have a value from GetValues; a key
					// with only a condition still fails here.
					if(!values.ContainsKey(column))
						throw new Exception(string.Format("Key '{0}' from '{1}' data type is not defined in component", info.Name, DataType.ToString()));

					// Placeholders: {0} is the property name used as the parameter name, {1} is
					// the column, and {2} and {3} are the quotes. An equality test is kept when no
					// condition exists for the column or the enum value matches no case.
					string condit = "{2}{1}{3} = @{0}";

					if(condition.ContainsKey(column))
					{
						// look in condition hash and replace coresponding ScalarCondition
						if(condition[column] is StringCondition)
						{
							// Both Contains cases produce the same Like test, and IsNull and
							// IsNotNull reference no parameter, so Run adds none for them.
							StringCondition cond =(StringCondition)condition[column];
							switch(cond)
							{
								case StringCondition.EqualWithCase:
									condit = "BINARY_CHECKSUM({2}{1}{3}) = BINARY_CHECKSUM(@{0})"; // for SQL Server this works even for memory fields
									break;
								case StringCondition.EqualWithoutCase:
									condit = "UPPER({2}{1}{3}) = UPPER(@{0})"; // Upper does not work with memo fields
									break;
								case StringCondition.ContainsWithCase:
									condit = "{2}{1}{3} Like @{0}"; 
									break;
								case StringCondition.ContainsWithoutCase:
									condit = "{2}{1}{3} Like @{0}";
									break;
								case StringCondition.StartsWithCase:
									condit = "{2}{1}{3} Like @{0}+'%'";
									break;
								case StringCondition.EndsWithCase:
									condit = "{2}{1}{3} Like '%'+@{0}";
									break;
								case StringCondition.ContainsWordWithoutCase:
									condit = "{2}{1}{3} Like '%'+@{0}+'%'";
									break;
								case StringCondition.NotEqual:
									condit = "{2}{1}{3} <> @{0}";
									break;
								case StringCondition.IsNull:
									condit = "{2}{1}{3} IS NULL";
									break;
								case StringCondition.IsNotNull:
									condit = "{2}{1}{3} IS NOT NULL";
									break;
							}


						}else
						{
							ScalarCondition cond = (ScalarCondition)condition[column];
							switch(cond)
							{
								case ScalarCondition.Equal:
									condit = "{2}{1}{3} = @{0}";
									break;
								case ScalarCondition.More:
									condit = "{2}{1}{3} > @{0}";
									break;
								case ScalarCondition.Less:
									condit = "{2}{1}{3} < @{0}";
									break;
								case ScalarCondition.MoreOrEqual:
									condit = "{2}{1}{3} >= @{0}";
									break;
								case ScalarCondition.LessOrEqual:
									condit = "{2}{1}{3} <= @{0}";
									break;
							}
						}
					}

					if(TypeOfMatches == MatchesType.AllMatches)
					{
						// For example, column MailAccountID with ScalarCondition.More and no
						// quoting appends "MailAccountID > @MailAccountID AND ".
						clauses.AppendFormat(condit + " AND ", info.Name, column, quote, endQuote);
					}else
					{
						clauses.AppendFormat(condit + " OR  ", info.Name, column, quote, endQuote);
					}

				}	

			}

			// generate command text here
			string colss = colNames.ToString();
			// Drops the trailing comma left after the last column.
			colss = colss.Substring(0,colss.Length-1);

			string clauss = clauses.ToString();
			// " AND " and " OR  " are both five characters, so this drops the last separator. With
			// no key columns the string is empty and Substring throws ArgumentOutOfRangeException.
			clauss = clauss.Substring(0,clauss.Length-5);

			// The table name is the attribute's Prefix, Definition and Suffix joined with nothing
			// between them.
			string commandText = "SELECT " + colss + " FROM " + table.Prefix + table.Definition + table.Suffix + " WHERE " + clauss;

			// The sort column goes through QuoteIdentifier because it comes straight from the
			// SortByColumn setting, not from a ColumnDefinitionAttribute.
			if(Sort == SortType.Ascending)
				commandText += string.Format(" ORDER BY {0} ASC", QuoteIdentifier(SortByColumn[0]));
			else
				if(Sort == SortType.Descending)
				commandText += string.Format(" ORDER BY {0} DESC", QuoteIdentifier(SortByColumn[0]));

			return commandText;
		}

		// Brackets a name and doubles any closing bracket inside it, so "a]b" becomes "[a]]b]";
		// null is returned unchanged.
		private static string QuoteIdentifier(string name)
		{
			if(name == null)
				return name;
			return "[" + name.Replace("]", "]]") + "]";
		}

		// All failures are logged and rethrown. Exceptions from executing the query are logged
		// once by the inner handler and again, as a message, by the outer one.
		public override string Run(IData data)
		{
			try
			{
				// get table definition attribute
				object[] atr = DataType.GetCustomAttributes(typeof(TableDefinitionAttribute), true);
				TableDefinitionAttribute table = null;
				// If several attributes are returned, the last matching one is used.
				foreach(object o in atr)
				{
					if(o is TableDefinitionAttribute)
						table = (TableDefinitionAttribute)o;
				}

				if(this.IsDebugEnabled)
					LogDebug(data, atr.Length + " TableDefinitionAttribute found in " + DataType.ToString() + " data type");

				if(table == null)
				{
					throw new Exception("TableDefinitionAttribute is not found in " + DataType.ToString() + " data type");
				}


				PropertyInfo[] infos = DataType.GetProperties();

				Hashtable condition = new Hashtable();
				Hashtable values = GetValues(data, ref condition); // values passed to component

				string commandText = GetCommandText(infos, values, condition, table);

				if(this.IsInfoEnabled)
					LogInfo(data, commandText);

				IDbConnection connection = GetConnection(data); // will throw exception if connection is not properly configured
				IDbTransaction tx;
				// With Never the component stays out of any transaction. With Always, a missing
				// transaction is an error. Any other setting uses a transaction only when
				// GetTransaction supplies one.
				if(this.TransactionConfiguration == TransactionParticipation.Never)
					tx = null;
				else
					tx = GetTransaction(data); 

				if(tx == null && TransactionConfiguration == TransactionParticipation.Always)
					throw new Exception("Transaction is required per the configuration of this component, cannot execute statement because there is no transaction");

				SqlDataReader reader = null;
				ArrayList list = new ArrayList();

				try
				{
					// create command
					IDbCommand comm = connection.CreateCommand();
					comm.CommandText = commandText;
					comm.CommandType = CommandType.Text;

					// Each parameter is named after the property, matching the @{0} placeholders
					// written by GetCommandText, and takes its value from GetValues by column
					// name.
					for(int i=0;i<infos.Length;i++)
					{
						string column = GetColumnName(infos[i]);

						// skip this filed if there is condition like IsNull or IsNotNull
						if(condition.ContainsKey(column))
						{
							if(condition[column] is StringCondition)
							{
								// IsNull and IsNotNull clauses contain no parameter, so none is
								// added for them.
								if((StringCondition)condition[column] == StringCondition.IsNull  || (StringCondition)condition[column] == StringCondition.IsNotNull )
									continue;
							}
						}

						if(!values.ContainsKey(column))
							continue;

						object val = values[column];
						// Guid values are passed to the parameter as strings.
						if(val is Guid)
							val = val.ToString();

						IDataParameter pr = new SqlParameter("@" + infos[i].Name, val);
						comm.Parameters.Add(pr);
					}

					// open connection if needed
					if(connection.State != ConnectionState.Open)
						connection.Open();

					// if there is transaction, use transaction

					if(tx != null)
					{
						if(this.IsDebugEnabled)
							LogDebug(data, "using transaction");
						comm.Transaction = tx;
					}

					// get data
					reader = (SqlDataReader)comm.ExecuteReader();
					while(reader.Read())
					{

						// create instance of entity class
						object ent = DataType.InvokeMember(null, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic| BindingFlags.CreateInstance, null, null, null);

						// The instance is created through the record type's public or non-public
						// instance constructor taking no arguments.
						if(ent == null || ent.GetType() != DataType)
							throw new Exception("cannot generate instance of dynamic type");

						// Field i is written to property i. This holds only because the SELECT
						// lists the columns in the same order as the properties.
						for(int i=0;i<reader.FieldCount;i++)
						{
							// A NULL column leaves the property at whatever value the new instance
							// already has.
							if(!reader.IsDBNull(i))
							{
								DataType.InvokeMember(infos[i].Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, ent, new object[]{reader[i]});
							} 
						}

						// save data to data variable var
						list.Add(ent);

					}
				}
				catch(Exception e)
				{
					if(this.IsErrorEnabled)
						LogError(data, e);
					throw;

				}
				finally
				{
					if(reader != null)
						reader.Close();

					// When a transaction is in use the connection stays open, because the
					// transaction still needs it after this call.
					if(connection != null && connection.State == ConnectionState.Open && tx == null) // if connection opened because of this call then close it
					{
						// if there is no transaction then close connection
						connection.Close();
						connection.Dispose();
					}
				}

				if(list.Count > 0)
				{
					// ToArray(DataType) produces an array typed as the record type, as
					// GetAddedData declares.
					data[ResultVariableName] = list.ToArray(DataType);

					return DonePath;
				}else
				{
					// With ThrowOnNoData, an empty result is an error, which is why
					// GetConnectionPaths then offers no FailedPath.
					if(ThrowOnNoData)
					{
						Exception e = new Exception("No Data");
						if(this.IsErrorEnabled)
							LogError(data, e);
						throw e;
					}
					return FailedPath;
				}

			}
			catch(Exception e)
			{
				// log exception if logging is enabled
				if(this.IsErrorEnabled)
					LogError(data, "Unhandled exception at Run with message :" + e.Message);

				throw;
			}


		}

		// The paths shown for wiring depend on ThrowOnNoData, so Run must never return FailedPath
		// while it is set; the throw above keeps that rule.
		public override string[] GetConnectionPaths()
		{
			if(ThrowOnNoData)
			{
				return new string[]{DonePath};
			}else
				return new string[]{DonePath, FailedPath};

		}

		// functionality looks at DataType and ResultVariableName properties
		public virtual DataDefinition[] GetAddedData(string path)
		{
			// The result variable is declared only on DonePath and only when both a name and a
			// record type are set; otherwise null is returned.
			if( ResultVariableName != null && ResultVariableName != "" && DataType != null && path == DonePath)
			{
				return new DataDefinition[]{new DataDefinition(ResultVariableName, DataType, true)};
			}else
				return null;
		}

		#endregion ReadRecords methods

	}//public class ReadRecordsFromEmailServerInfo

}//namespace GeneratedComponents.EmailServerInfo
