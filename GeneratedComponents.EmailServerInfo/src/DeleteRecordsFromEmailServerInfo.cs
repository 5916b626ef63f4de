/*
 * Deletes rows from the table mapped to the configured data type and reports how many rows were
 * affected, running one command for each object in an input array. GetSQLQueries builds a single
 * parameterised DELETE from the type's TableDefinitionAttribute and, by default, from only its key
 * properties. Run reads the query text from SQLQueries, takes the first entry, binds each object's
 * key values as parameters and executes it. A failed row does not stop the loop: the object and
 * its error message are collected, and the Processed With Errors path is taken. The component
 * joins a transaction supplied by the flow or opens its own, and commits only a transaction it
 * created.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;

using LogicBase.Framework;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Evaluation;
using LogicBase.Core.Utilities.DynamicType;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities.PropertySheets;

using System.Reflection;
using EmailServerData = GeneratedComponents.EmailServerInfo;


namespace GeneratedComponents.EmailServerInfo
{
	[VirtuosoComponentDescription()]
	[DatabaseDriverDeployment("LogicBase.Core.Generators.SQL.DriverInfos.SQLDriverInfo")]
	public class DeleteRecordsFromEmailServerInfo : AbstractSQLMultiPathComponent, IOrchestrationComponent, IStorable, IMultiPathDataAdded
	{
		#region properties
		/// <summary>
		/// Defaults to the generated EmailServerInfoObject type. Its TableDefinitionAttribute and
		/// property attributes decide the table, the columns and the key fields used by both
		/// GetSQLQueries and Run.
		/// </summary>
		private System.Type _DataType = typeof(EmailServerData.EmailServerInfoObject);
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
	
		private string _InputVariable = "";
		[Category("input")]
		[VariableType("DataType", true, true)]
		[Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[StringNotEmptyRule()]
		public string InputVariable
		{
			get
			{
				return _InputVariable;	
			}
			set
			{					
				_InputVariable = value;	
				IsValid(true);
			}
		}	
	
		/// <summary>
		/// Not written to or read from the stream, so a loaded component keeps true unless code
		/// sets it. When true, GetSQLQueries and Run both limit the WHERE columns and bound
		/// parameters to key fields.
		/// </summary>
		bool _UseKeyFieldsOnly = true;
		[Browsable(false)]
		public bool UseKeyFieldsOnly
		{
			get
			{
				return _UseKeyFieldsOnly;	
			}
			set
			{					
				_UseKeyFieldsOnly = value;	
			}
		}	
	
		private string _ResultVariableName = "DeletedRowsCount";
		[Category("output")]
		[VariableType(typeof(System.Int32), false,true)]
		[Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[StringNotEmptyRule()]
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
	
		private string _ErrorRowsResultVariableName = "ErrorRowsCollection";
		[Category("output")]
		[VariableType("DataType", true,true)]
		[Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[StringNotEmptyRule()]
		public string ErrorRowsResultVariableName
		{
			get
			{
				return _ErrorRowsResultVariableName;	
			}
			set
			{					
				_ErrorRowsResultVariableName = value;	
				IsValid(true);
			}
		}	
	
		private string _ErrorDescriptionsVariableName = "ErrorRowsDescription";
		[VariableType(typeof(System.String), true,true)]
		[Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[StringNotEmptyRule()]
		[Category("output")]
		public string ErrorDescriptionsVariableName
		{
			get
			{
				return _ErrorDescriptionsVariableName;	
			}
			set
			{					
				_ErrorDescriptionsVariableName = value;	
				IsValid(true);
			}
		}
		


		/// <summary>
		/// Returns the first constant query when SQLQueries holds no variables. Otherwise it
		/// returns only a placeholder text, because the query is read from a variable against
		/// run-time data.
		/// </summary>
		[Browsable(false)]
		public string CurrentSQLQuery
		{
			get 
			{
				ArrayBuilderDataType query = this.SQLQueries;
				if (query.Variables.Count ==0) 
				{
					return ((string[])query.ConstantValues)[0];
				}
				else 
				{				
					return "(getting query from variable)";
				}
			}
		}
		#endregion
		#region IValid Members
		/// <summary>
		/// Adds no checks of its own, so the returned reasons are exactly those of the base class.
		/// </summary>
		protected override InvalidReason[] RunValidation()
		{
			// No Need for additional validation
			InvalidReasonsList reasons = new InvalidReasonsList();

			reasons.AddRange(base.RunValidation());

			return reasons.GetInvalidReasons();
		}
		#endregion
		#region IStorable Members

		/// <summary>
		/// UseKeyFieldsOnly is not stored. The keys written here must match the keys ReadFromStream
		/// reads.
		/// </summary>
		public override void WriteToStream(ObjectWriteStream stream)
		{
			base.WriteToStream(stream);
			stream.AddValue("_InputVariable", _InputVariable);
			stream.AddValue("_ResultVariableName", _ResultVariableName);
			stream.AddValue("_ErrorRowsResultVariableName", _ErrorRowsResultVariableName);
			stream.AddValue("_ErrorDescriptionsVariableName", _ErrorDescriptionsVariableName);
			stream.AddValue("_DataType", _DataType);
		}

		public override void ReadFromStream(ObjectReadStream stream)
		{
			base.ReadFromStream(stream);		
			// _DataType is read only when present, so a stream without it keeps the
			// EmailServerInfoObject default. The other four keys are read unconditionally.
			if (stream.ContainsValue("_DataType")) 
			{
				_DataType = (System.Type)stream.GetValue("_DataType", typeof(System.Type));
			}
			_InputVariable = (string)stream.GetValue("_InputVariable", typeof(string));
			_ResultVariableName = (string)stream.GetValue("_ResultVariableName", typeof(string));
			_ErrorRowsResultVariableName = (string)stream.GetValue("_ErrorRowsResultVariableName", typeof(string));
			_ErrorDescriptionsVariableName = (string)stream.GetValue("_ErrorDescriptionsVariableName", typeof(string));
		}
		#endregion

		#region Run Members
		/// <summary>
		/// True only when the property carries a non-inherited ColumnDefinitionAttribute with
		/// UseQuoting set. A missing attribute means no quoting.
		/// </summary>
		protected bool UseQuotes(PropertyInfo column)
		{
			object[] attributes = column.GetCustomAttributes(typeof(LogicBase.Framework.ColumnDefinitionAttribute),false);
			return (attributes.Length > 0) && ((attributes[0] as LogicBase.Framework.ColumnDefinitionAttribute).UseQuoting);
		}
		/// <summary>
		/// Uses the ColumnDefinitionAttribute's ColumnName when present, otherwise the property
		/// name. Run compares this value against its key list, so the key collection and the
		/// parameter filter depend on the same mapping.
		/// </summary>
		protected string GetColumnName(PropertyInfo column)
		{
			object[] attributes = column.GetCustomAttributes(typeof(LogicBase.Framework.ColumnDefinitionAttribute),false);
			if (attributes.Length > 0) 
			{
				return (attributes[0] as LogicBase.Framework.ColumnDefinitionAttribute).ColumnName;
			}
			return column.Name;
		}

		/// <summary>
		/// Wraps the clause from GetWHEREStatement, which gets double-quote delimiters and the @
		/// parameter prefix, in a DELETE. For example, Prefix "p.", Definition "T" and an empty
		/// Suffix give DELETE FROM p.T WHERE followed by that clause.
		/// </summary>
		private string GetDeleteCommandText(PropertyInfo[] infos, LogicBase.Framework.TableDefinitionAttribute table, IData data)
		{			
			string where = GetWHEREStatement(infos, table,"\"", "\"","@");
			
			return string.Format("DELETE FROM {2}{0}{3} WHERE {1}",table.Definition,where ,table.Prefix, table.Suffix);
		}

		/// <summary>
		/// Scans the type's TableDefinitionAttributes, including inherited ones, and keeps the last
		/// one found. Without any, it throws.
		/// </summary>
		protected override string[] GetSQLQueries(IData data)
		{
			object[] typeAttributes = DataType.GetCustomAttributes(typeof(LogicBase.Framework.TableDefinitionAttribute), true);
			LogicBase.Framework.TableDefinitionAttribute table = null;

			foreach (object o in typeAttributes) 
			{
				if (o is LogicBase.Framework.TableDefinitionAttribute) 
				{
					table = (LogicBase.Framework.TableDefinitionAttribute)o;
				}
			}
			
			// Logging needs a data context, so it is skipped when data is null. The missing-table
			// exception below is still thrown.
			if (data != null && IsDebugEnabled) 
			{
				LogDebug(data, typeAttributes.Length.ToString() + " TableDefinitionAttribute found in " + DataType.ToString() + " data type");
			}

			if (table == null) 
			{
				if (data != null && IsErrorEnabled) 
				{
					LogError(data, "TableDefinitionAttribute is not found in " +  DataType.ToString() + " data type");
				}
				throw new Exception("TableDefinitionAttribute is not found in " +  DataType.ToString() + " data type");
			}


			System.Collections.ArrayList properties = new ArrayList(DataType.GetProperties());
			if (UseKeyFieldsOnly)
			{
				// The index advances only when a property is kept, so a removal does not skip the
				// element that shifts into its slot. For [A(key), B, C(key)], A is kept at 0, B is
				// removed at 1, C is then found at 1, and the result is [A, C].
				for (int i = 0 ; i < properties.Count ; )
				{
					if (!IsKey(properties[i] as PropertyInfo))
					{
						properties.RemoveAt(i);
					}
					else 
					{
						i++;
					}
				}
				// With key filtering on, a type with no key properties has nothing to put in the
				// WHERE clause, so it is rejected here.
				if (properties.Count == 0)
				{
					throw new Exception("No key fields were found");
				}
			}

			// Always a single-element array. Run reads only the first entry of SQLQueries.
			return new string[]{GetDeleteCommandText((PropertyInfo[])properties.ToArray(typeof(PropertyInfo)), table,data)};
		}

		/// <summary>
		/// Executes the query once per input object and returns DonePath or DoneWithErrorsPath. The
		/// outer catch only logs and rethrows.
		/// </summary>
		public override string Run(IData data)
		{
			try 
			{
				PropertyInfo[] infos = DataType.GetProperties();

				// Holds the column names of properties that carry KeyFieldAttribute. It is used as
				// a set, and the stored value is ignored.
				SortedList keys = new SortedList();
				if (UseKeyFieldsOnly) 
				{
					int keysCount = 0 ;
					for (int i = 0 ; i < infos.Length; i++) 
					{
						LogicBase.Framework.KeyFieldAttribute[] keyAttributes = (LogicBase.Framework.KeyFieldAttribute[])infos[i].GetCustomAttributes(typeof(LogicBase.Framework.KeyFieldAttribute), false);
						if (keyAttributes != null && keyAttributes.Length > 0) 
						{
							// SortedList.Add throws on a duplicate key, so two key properties
							// mapped to the same column name fail here.
							keys.Add(GetColumnName(infos[i]), true);
							keysCount++;
						}
					}
					if (keysCount == 0) 
					{
						throw new Exception("No key fields are found");
					}
				}
				
				// SQLQueries is evaluated against data, so it may come from a variable. A null or
				// empty result is logged and thrown.
				Array queries = SQLQueries.GetValue(data) as Array;
				
				if (queries== null) 
				{
					if (IsErrorEnabled) 
					{
						LogError(data, "SQLQueries cannot be null");
					}
					throw new Exception("SQLQueries cannot be null");
				}
				
				if ((queries as string[]).Length == 0) 
				{
					if (IsErrorEnabled) 
					{
						LogError(data, "SQLQueries length cannot be 0. There must be at leat one query");
					}

					throw new Exception("SQLQueries length cannot be 0");
				}

				// Only the first query is executed; any further entries are ignored.
				string query = (queries as string[])[0];

				if (IsInfoEnabled) 
				{
					LogInfo(data, query);
				}
				
				IDbConnection conn = GetConnection(data) ;
				ArrayList Inputs = new ArrayList();
				ArrayList errors = new ArrayList();
				
				int currCount = 0;
				// Like the read component, the transaction is not fetched for
				// MustNotParticipate. The check below only handles MustParticipate.
				IDbTransaction tr = (TransactionConfiguration == LogicBase.Framework.TransactionParticipation.MustNotParticipate) ? null : GetTransaction(data);
				if (tr == null && TransactionConfiguration == LogicBase.Framework.TransactionParticipation.MustParticipate) 
				{
					throw new Exception("Transaction is required per the configuration of this component, cannot execute statement because there is no transaction");				
				}
				// Records whether this component owns the transaction. Only then does it commit,
				// roll back and dispose it, and close the connection.
				bool createdTransaction = false;
				try 
				{
					if (conn.State != ConnectionState.Open) 
					{
						conn.Open();
					}

					// A ReadCommitted transaction is started only when none was supplied and
					// participation is allowed. If BeginTransaction throws, the error is
					// swallowed, tr stays null and the commands run without a transaction.
					// createdTransaction stays true, so the connection is still closed at the end.
					if (tr == null && (TransactionConfiguration != LogicBase.Framework.TransactionParticipation.MustNotParticipate) ) 
					{
						createdTransaction = true;
						try 
						{
							tr  = conn.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
						}
						catch 
						{
						}
					}
					
					if (IsInfoEnabled) 
					{
						LogInfo(data, "Loading InputVariable values");
					}
					
					// The input variable must hold an object array. Each element gets its own
					// command, which is disposed after it executes.
					foreach (object current in (object[])(data[InputVariable]))
					{
						if (IsInfoEnabled) 
						{
							LogInfo(data, current.ToString());
						}

						IDbCommand comm = conn.CreateCommand();
						comm.CommandText = query;
						if (tr != null) 
						{
							comm.Transaction =  tr;
						}

						#region load values
						for (int i = 0; i < infos.Length; i++) 
						{
							// Every property is read and logged, but only key columns become
							// parameters, or all columns when UseKeyFieldsOnly is false.
							object obj = DataType.InvokeMember(infos[i].Name, BindingFlags.GetProperty, null, current, null);
							if (obj == null && IsErrorEnabled) 
							{
								LogError(data, "obj is null");
							}

							// Guid values are bound in their string form.
							if (obj is Guid) 
							{
								obj = obj.ToString();
							}


							if (IsInfoEnabled) 
							{
								if (obj == null) 
								{
									LogInfo(data, "param " + infos[i].Name + " is null" );
								}
								else 
								{
									LogInfo(data, "param " + infos[i].Name + ": " + obj  + "  " +  obj.GetType().FullName);
								}
							}

							string delimeter = GetColumnName(infos[i]);

							if ((!UseKeyFieldsOnly) || (UseKeyFieldsOnly && keys.ContainsKey(delimeter))) 
							{
								// The parameter is named after the property name, not the mapped
								// column name.
								SqlParameter param = new SqlParameter("@" + infos[i].Name ,obj);
								comm.Parameters.Add(param);
							}

								
						}
						#endregion

						// Only ExecuteNonQuery is guarded here. A failure is recorded with its
						// exception message and the loop continues, and matching positions in
						// Inputs and errors describe the same object.
						try 
						{
							#region execute statement and check results
							if (IsInfoEnabled) 
							{
								LogInfo (data, comm.Parameters.Count.ToString() + " params");
								LogInfo (data, "Executing Sql Command : " + comm.CommandText);
							}

							int executionResult = comm.ExecuteNonQuery();

							currCount += executionResult;
							#endregion
						}
						catch (Exception e)
						{
							Inputs.Add(current);
							errors.Add(e.Message);
						}
						finally
						{
							comm.Dispose();
						}
					}

					// The commit happens after the loop even when some rows failed, so the
					// successful deletes are kept. A supplied transaction is not committed here.
					if (tr != null) 
					{
						if (createdTransaction) 
						{
							tr.Commit();
						}
					}					
				}
				catch (Exception err) 
				{
					// Reached for failures outside per-row execution, such as opening the
					// connection, reading the input or property values, or committing. Only a
					// transaction created here is rolled back, and rollback errors are ignored so
					// the original exception is rethrown.
					if (tr != null) 
					{
						if (createdTransaction) 
						{
							try 
							{
								tr.Rollback();
							}
							catch 
							{
							}
						}
					}
					if (IsErrorEnabled)
					{
						LogError(data, err);
					}			

					throw;
				}
				finally 
				{
					if (tr != null) 
					{
						if (createdTransaction) 
						{
							try 
							{
								tr.Dispose();
							}
							catch 
							{
							}
						}
					}
					// The connection is closed when this component started the transaction or runs
					// with MustNotParticipate. With a supplied transaction it stays open, because
					// that transaction is bound to it.
					if (conn != null && conn.State == ConnectionState.Open) 
					{
						if (createdTransaction || TransactionConfiguration == LogicBase.Framework.TransactionParticipation.MustNotParticipate) 
						{
							conn.Close();
							conn.Dispose();
						}
					}
				}			

				// Set on both paths. It is the sum of the ExecuteNonQuery results, so one input
				// object can add zero or several rows.
				data[ResultVariableName] = currCount;
				if (Inputs.Count == 0)
				{
					return DonePath;
				}
				else 
				{
					// Set only on the error path. Both arrays have one entry per failed object,
					// and the rows are typed as DataType.
					data[ErrorDescriptionsVariableName] = (string[])errors.ToArray(typeof(string));
					data[ErrorRowsResultVariableName]  = Inputs.ToArray(DataType);
					return DoneWithErrorsPath;
				}
			}
			catch (Exception err) 
			{
				if (IsErrorEnabled) 
				{
					LogError(data, "Unhandled exception at Run with message :" + err.Message);
				}
				throw;
			}
		}		

		#endregion		
		#region IMultiPathComponent Members
		/// <summary>
		/// Must list every value Run can return.
		/// </summary>
		public override string[] GetConnectionPaths()
		{
			return new string[]{DonePath,DoneWithErrorsPath};
		}
		#endregion

		#region IMultiPathDataAdded Members

		/// <summary>
		/// Declares what Run writes on each path: Processed adds only the count, and Processed With
		/// Errors also adds the two arrays. Returns null when ResultVariableName is empty, DataType
		/// is null or the path is unknown.
		/// </summary>
		public virtual DataDefinition[] GetAddedData(string path)
		{
			if ((ResultVariableName != null) && (ResultVariableName != "")&&(DataType != null))
			{
				if (path == DonePath)
				{
					return new DataDefinition[]{new DataDefinition(ResultVariableName, typeof(int), false)};
				}
				else if (path == DoneWithErrorsPath)
				{
					return new DataDefinition[]{new DataDefinition(ResultVariableName, typeof(int), false),
												   new DataDefinition(ErrorRowsResultVariableName, DataType, true),
												   new DataDefinition(ErrorDescriptionsVariableName, typeof(string), true)};
				}
				
			}
			return null;
		}
		#endregion
		/// <summary>
		/// These strings are the path names returned by Run and declared by GetConnectionPaths and
		/// GetAddedData, so changing one renames that path.
		/// </summary>
		public const string DonePath = "Processed";
		public const string DoneWithErrorsPath = "Processed With Errors";
	}
}
