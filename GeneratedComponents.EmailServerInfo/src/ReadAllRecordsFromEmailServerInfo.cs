/*
 * Reads rows from the table mapped to the configured data type and returns them as an array of
 * that type. Run builds a SELECT that lists every property's column, optionally ordered by the
 * first chosen sort column. It executes the query on the component's connection, inside a supplied
 * transaction when there is one, and copies each row into a new instance until MaxRowsCount rows
 * are read. Rows found go to ResultVariableName and the Data Found path. An empty result takes the
 * No Data path, or throws when ThrowOnNoData is set, and in that case GetConnectionPaths offers
 * only Data Found.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Text;

using LogicBase.Framework;
using LogicBase.Framework.ComponentIcons;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Evaluation;
using LogicBase.Core.Utilities.DynamicType;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities.PropertySheets;

using EmailServerData = GeneratedComponents.EmailServerInfo;
using System.Reflection;

namespace GeneratedComponents.EmailServerInfo
{
	[VirtuosoComponentDescription()]
	[DatabaseDriverDeployment("LogicBase.Core.Generators.SQL.DriverInfos.SQLDriverInfo")]
	[PropertyPageJoin("output", new string[] { "exceptions" })]
	public class ReadAllRecordsFromEmailServerInfo : AbstractConnectionStringMultiPathComponent, IOrchestrationComponent, IStorable, IMultiPathDataAdded
	{		
	
		#region properties
		// Holds property names, not column names. Only the first entry is used, by GetSortColumn.
		private string[] _sortByColumn = new string[]{};

		[Category("inputs")]
		[VariableType(typeof(int), false, false)]
		[VariableOrValueNotEmptyRule()]
		public VariableOrValueDataType MaxRowsCount
		{
			get
			{
				return _MaxRowsCount;	
			}
			set
			{					
				_MaxRowsCount = value;	
				IsValid(true);
			}
		}	
	
		// Defaults to int.MaxValue, which in effect reads every row. It may also be a variable
		// evaluated against run-time data.
		private VariableOrValueDataType _MaxRowsCount = new VariableOrValueDataType(typeof(int), int.MaxValue);
	
		[TypeConverter(typeof(ComplexTypeListTypeConverter))]
		[RefreshProperties(RefreshProperties.All)]
		[Category("setup")]
		[NullValueRule()]
		public System.Type DataType
		{
			get
			{
				return _DataType;	
			}
			set
			{					
				_DataType = value;	
				IsValid(true);
			}
		}	
	
		private System.Type _DataType = typeof(EmailServerData.EmailServerInfoObject);
	
		[PropertyEditor(typeof(RadioButtonGroup))]
		[PropertyIndex(1)]
		[Category("output")]
		public LogicBase.Framework.SortType Sort
		{
			get
			{
				return _sort;	
			}
			set
			{					
				_sort = value;	
				IsValid(true);
			}
		}	
	
		LogicBase.Framework.SortType _sort = LogicBase.Framework.SortType.UnSorted;
	
		[HideIfValueIs("Sort", LogicBase.Framework.SortType.UnSorted)]
		[PropertyIndex(2)]
		[PropertyEditor(typeof(PropertiesListTypeEditor), "DataType", false)]
		[Category("output")]
		public string[] SortByColumn
		{
			get
			{
				return _sortByColumn;	
			}
			set
			{					
				_sortByColumn = value;	
				IsValid(true);
			}
		}	

		[Category("exceptions")]
		public bool ThrowOnNoData
		{
			get
			{
				return _throwOnNoData;	
			}
			set
			{					
				_throwOnNoData = value;	
				IsValid(true);
			}
		}
		// When true, an empty result throws instead of returning FailedPath, and FailedPath is
		// dropped from the connection paths.
		bool _throwOnNoData = false;
	
		[PropertyIndex(0)]
		[StringNotEmptyRule()]
		[Category("output")]
		[Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[VariableType("DataType", true, true)]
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
	
		private string _ResultVariableName = "EmailServerInfoRetrievedData";		
		#endregion

		public ReadAllRecordsFromEmailServerInfo():base() 
		{
            
		}	

        #region IValid Members
		protected override InvalidReason[] RunValidation()
		{
			
            InvalidReasonsList reasons = new InvalidReasonsList();

			reasons.AddRange(base.RunValidation());
		
			// A sorted read needs at least one column, because GetSortColumn indexes
			// SortByColumn[0].
			if (Sort != LogicBase.Framework.SortType.UnSorted && SortByColumn.Length == 0)
			{
				reasons.Add(this, "At least one column must be selected", "SortByColumn");
			}
			
			return reasons.GetInvalidReasons();
		}
		#endregion		
		#region IStorable Members

		public override void WriteToStream(ObjectWriteStream stream)
		{
			base.WriteToStream(stream);
			stream.AddValue("_MaxRowsCount", _MaxRowsCount);
			stream.AddValue("_ResultVariableName", _ResultVariableName);
			stream.AddValue("_throwOnNoData", _throwOnNoData);
			stream.AddValue("_sort", _sort);
			stream.AddValue("_sortByColumn", _sortByColumn);
		}
		
		public override void ReadFromStream(ObjectReadStream stream)
		{
			base.ReadFromStream(stream);
			_MaxRowsCount = (VariableOrValueDataType)stream.GetValue("_MaxRowsCount", typeof(VariableOrValueDataType));
			_ResultVariableName = (string)stream.GetValue("_ResultVariableName", typeof(string));
			// _MaxRowsCount and _ResultVariableName are read unconditionally. The other three keep
			// their field defaults when the stream lacks them.
			if (stream.ContainsValue("_throwOnNoData")) 
			{
				_throwOnNoData = stream.GetBoolean("_throwOnNoData");
			}
			if (stream.ContainsValue("_sort")) 
			{
				_sort = (LogicBase.Framework.SortType)stream.GetValue("_sort", typeof(LogicBase.Framework.SortType));
			}
			if (stream.ContainsValue("_sortByColumn"))
			{
				_sortByColumn = (string[])stream.GetValue("_sortByColumn", typeof(string[]));
			}
		}

		#endregion

		#region Run Members
		
		// True only when a non-inherited ColumnDefinitionAttribute sets UseQuoting.
		private bool UseQuotes(PropertyInfo column)
		{
			object[] attributes = column.GetCustomAttributes(typeof(LogicBase.Framework.ColumnDefinitionAttribute),false);
			return (attributes.Length > 0) && ((attributes[0] as LogicBase.Framework.ColumnDefinitionAttribute).UseQuoting);
		}
		// Falls back to the property name when the property has no ColumnDefinitionAttribute.
		private string GetColumnName(PropertyInfo column)
		{
			object[] attributes = column.GetCustomAttributes(typeof(LogicBase.Framework.ColumnDefinitionAttribute),false);
			if (attributes.Length > 0) 
			{
				return (attributes[0] as LogicBase.Framework.ColumnDefinitionAttribute).ColumnName;
			}
			return column.Name;
		}
		// Maps the selected sort property to its column name, quoted when required.
		private string GetSortColumn()
		{
			// A name that matches no property is returned unchanged and unquoted.
			PropertyInfo column = DataType.GetProperty(SortByColumn[0]);
			if (column == null)
			{
				return SortByColumn[0];
			}
			string delimeter = UseQuotes(column) ? "\"" : "";
			return delimeter + GetColumnName(column) + delimeter;
		}

		public override string Run(IData data)
		{
			try 
			{
				// Keeps the last TableDefinitionAttribute found, including inherited ones. Without
				// one, Run throws.
				object[] typeAttributes = DataType.GetCustomAttributes(typeof(LogicBase.Framework.TableDefinitionAttribute), true);
				LogicBase.Framework.TableDefinitionAttribute table = null;

				foreach (object o in typeAttributes) 
				{
					if (o is LogicBase.Framework.TableDefinitionAttribute) 
					{
						table = (LogicBase.Framework.TableDefinitionAttribute)o;
					}
				}
								
				if (IsDebugEnabled) 
				{
					LogDebug(data, typeAttributes.Length.ToString() + " TableDefinitionAttribute found in " + DataType.ToString() + " data type");
				}

				if (table == null) 
				{
					throw new Exception("TableDefinitionAttribute is not found in " +  DataType.ToString() + " data type");
				}
							
				PropertyInfo[] infos = DataType.GetProperties() ;
				StringBuilder q = new StringBuilder();

				q.Append("SELECT ");
				// Columns follow the order of the infos array, which is also used when copying
				// values back, so reader ordinal j maps to infos[j]. For a property Id with no
				// attribute and a property Name mapped to quoted column N, the list reads Id,"N".
				for (int i = 0 ; i < infos.Length; i++) 
				{
					string delimeter = "";
					string delimeterEnd = "";
					if (UseQuotes(infos[i])) 
					{
						delimeter = "\"";
						delimeterEnd = "\"";
					}

					string name = GetColumnName(infos[i]);

					if (i != infos.Length - 1) 
					{
						q.Append(delimeter + name + delimeterEnd + "," );
					}
					else 
					{
						q.Append(delimeter + name + delimeterEnd);
					}
				}


				// The table text is Prefix, then Definition, then Suffix.
				q.AppendFormat(" FROM {1}{0}{2}",table.Definition,table.Prefix,table.Suffix);

				if (Sort == LogicBase.Framework.SortType.Ascending) 
				{
					// The mapped column name is inserted, quoted when the column requires it.
					q.AppendFormat(" ORDER BY {0} ASC",GetSortColumn());
				}
				else if (Sort == LogicBase.Framework.SortType.Descending) 
				{
					q.AppendFormat(" ORDER BY {0} DESC",GetSortColumn());
				}

				IDbConnection conn = GetConnection(data) ;
				// A supplied transaction is fetched unless participation is MustNotParticipate.
				// With MustParticipate, a missing transaction is an error. No transaction is
				// started here.
				IDbTransaction tr = TransactionConfiguration == LogicBase.Framework.TransactionParticipation.MustNotParticipate  ? null : GetTransaction(data);

				if (tr == null && TransactionConfiguration == LogicBase.Framework.TransactionParticipation.MustParticipate) 
				{
					throw new Exception("Transaction is required per the configuration of this component, cannot execute statement because there is no transaction");
				}

				SqlDataReader r = null;
				string stringQuery = q.ToString();

				if (IsInfoEnabled) 
				{
					LogInfo(data, stringQuery);
				}

				ArrayList Inputs = new ArrayList();
				try 
				{
					IDbCommand comm = conn.CreateCommand();
					comm.CommandText = stringQuery;

					if (conn.State != ConnectionState.Open) 
					{
						conn.Open();
					}
					
					if (tr != null) 
					{
						if (IsDebugEnabled) 
						{
							LogDebug(data, "using transaction");
						}

						comm.Transaction = tr;
					}


					// The cast requires a SqlClient connection; any other reader type makes it
					// throw InvalidCastException.
					r = (SqlDataReader)comm.ExecuteReader();
					int i = 0;
					// maxRows is evaluated once. Because the i < maxRows test comes before Read,
					// no extra row is consumed once the limit is reached, and a limit of 0 or less
					// reads nothing.
					for (int maxRows = (int)MaxRowsCount.GetValue(data);(i < maxRows) && r.Read() ;i++) 
					{
						// Creates the instance through its parameterless constructor, public or
						// not. The exact-type check rejects anything else.
						object o = DataType.InvokeMember(null, BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.NonPublic, null, null, null);
						if ((o == null)||(o.GetType() != DataType)) 
						{
							throw new Exception("cannot generate instance of dynamic type");
						}

						for (int j = 0; j < r.FieldCount ; j++) 
						{
							// Database NULLs are skipped, leaving the property at the value the
							// constructor set.
							if (!r.IsDBNull(j)) 
							{
								DataType.InvokeMember(infos[j].Name, BindingFlags.SetProperty, null, o, new object[]{r[j]}); 
							}
						}
						Inputs.Add(o);
					}

					// i counts copied rows, so zero means the query returned nothing or the limit
					// was 0 or less. ResultVariableName is not set on this path, and with
					// ThrowOnNoData the exception message is the path name.
					if (i == 0) 
					{								
						if (ThrowOnNoData) 
							{
								Exception ex = new Exception(FailedPath);
								if (IsErrorEnabled) 
								{
									LogError(data, ex);
								}

								throw ex;
							}
						return FailedPath;
					}
					data[ResultVariableName] = Inputs.ToArray(DataType);
				}
				catch (Exception e) 
				{
					if (IsErrorEnabled) 
					{
						LogError(data, e);
					}
					throw e;
				}
				finally 
				{
					// The reader is closed before the connection. The connection is closed only
					// when no transaction is in use, because a supplied transaction still needs
					// it.
					if (r != null) 
					{
						r.Close();
					}
					if (conn != null) 
					{	
						if (conn.State == ConnectionState.Open) 
						{
							if (tr == null) 
							{
								conn.Close(); 							
								conn.Dispose();
							}
						}
					}

				}
				return DonePath;
			}
			catch (Exception err) 
			{
				if (IsErrorEnabled) 
				{
					LogError(data, "Unhandled exception at Run with message :" + err.Message);
				}
				// Errors from the inner block are logged there and logged again here when error
				// logging is on.
				throw;
			}
		}
		#endregion
		#region IMultiPathComponent Members
		
		// Must list every value Run can return under the current ThrowOnNoData setting.
		public override string[] GetConnectionPaths()
		{
			if (ThrowOnNoData)
			{
				return new string[]{ReadAllRecordsFromEmailServerInfo.DonePath};
			}
			else
			{
				return new string[]{ReadAllRecordsFromEmailServerInfo.DonePath,ReadAllRecordsFromEmailServerInfo.FailedPath};
			}
		}
		#endregion

		#region IMultiPathDataAdded Members

		// Only Data Found adds data, an array of DataType under ResultVariableName. No Data adds
		// nothing.
		public virtual DataDefinition[] GetAddedData(string path)
		{
			if ((ResultVariableName != null) && (ResultVariableName != "")&&(DataType != null) && (path == ReadAllRecordsFromEmailServerInfo.DonePath))
			{
				return new DataDefinition[]{new DataDefinition(ResultVariableName, DataType, true)};
			}
			return null;
		}
		#endregion

		// Path names returned by Run. FailedPath is also the message of the ThrowOnNoData
		// exception.
		public const string DonePath = "Data Found";
		public const string FailedPath = "No Data";
		
	}
}
