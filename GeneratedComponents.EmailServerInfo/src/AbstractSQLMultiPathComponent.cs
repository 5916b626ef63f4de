/*
 * Lets generated SQL components build query parts from their own properties and turn query results
 * into objects. Column names, key names and quoting come from ColumnDefinition and KeyField
 * attributes found by reflection. GetValues reads the component's property values and conditions
 * into tables keyed by key name, and GetWHEREStatement then joins one comparison for each column
 * whose name is present. GetFieldsList builds a column list, and FillDataType reads a data reader
 * into new instances of a row type by matching column names. Subclasses supply their query text
 * through GetSQLQueries, which the SQLQueries property exposes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Text;
using LogicBase.Components.Default.Connectivity.Database;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Debugger;
using LogicBase.Framework;

namespace GeneratedComponents.EmailServerInfo
{
	[ComponentDescription("This component was created by LogicBase: Virtuoso.  LogicBase allows you to generate components against many external sources of data.  These components are complete custom and created without writing any code!  To create more custom components, select \"Import Components\" from the bottom of your component tree, and from the window that pops up choose \"Create Integration Library\"")]
	public abstract class AbstractSQLMultiPathComponent:AbstractConnectionStringMultiPathComponent
	{
		/// <summary>
		/// The SQLQueries getter calls this with null data, so it must work without run-time data.
		/// </summary>
		protected abstract string[] GetSQLQueries(IData data);
		ArrayBuilderDataType _sqlqueries;
		bool _useCustomQueries;
		
		#region Helper Methods
		#region SQL values helpers

		/// <summary>
		/// True only when the first KeyField attribute says IsKey; a property without that
		/// attribute is never a key.
		/// </summary>
		public bool IsKey(PropertyInfo column)
		{
			object[] attrs=column.GetCustomAttributes(typeof(KeyFieldAttribute),false);
			return attrs.Length!=0 && (((KeyFieldAttribute)attrs[0])).IsKey;					
		}

		/// <summary>
		/// Null when the property has no KeyField attribute; GetValues uses this name as its table
		/// key.
		/// </summary>
		public string GetKeyName(PropertyInfo column)
		{
			object[] attrs=column.GetCustomAttributes(typeof(KeyFieldAttribute),false);
			if(attrs.Length!=0)
			{
				return ((KeyFieldAttribute)attrs[0]).FieldName;
			}
			return null;
		}
		
		public bool UseQuotes(PropertyInfo column)
		{
			object[] attrs=column.GetCustomAttributes(typeof(ColumnDefinitionAttribute),false);
			return attrs.Length!=0 && (((ColumnDefinitionAttribute)attrs[0])).UseQuoting;					
		}

		public string GetColumnName(PropertyInfo column)
		{
			object[] attrs=column.GetCustomAttributes(typeof(ColumnDefinitionAttribute),false);
			if(attrs.Length!=0)
			{
				return ((ColumnDefinitionAttribute)attrs[0]).ColumnName;
			}
			// Without a ColumnDefinition attribute the property name itself is the column name.
			return column.Name;
		}

		public Hashtable GetValues(IData data, ref Hashtable condition)
		{
			return GetValues(data, ref condition, true);
		}
		public Hashtable GetValues(IData data, ref Hashtable condition, bool keysonly)
		{
			// base.GetType() still returns the runtime type, so the subclass's own properties are
			// scanned.
			return GetValues(base.GetType(), data, ref condition, keysonly);
		}
		public Hashtable GetValues(Type t, IData data, ref Hashtable condition, bool keysonly)
		{
			Hashtable ret=new Hashtable();
			ArrayList nulldesig=new ArrayList();
			PropertyInfo[] infos=t.GetProperties();
			for(int i=0;i<infos.Length;i++)
			{
				// With keysonly, only properties for which IsKey is true are read; otherwise every
				// public property is.
				if(!keysonly || IsKey(infos[i]))
				{
					// A bool property works as an include flag: when it is false, its key name is
					// collected and later removed from both the values and the conditions.
					if(infos[i].PropertyType==typeof(bool))
					{
						bool isnull=(bool)t.InvokeMember(infos[i].Name, BindingFlags.GetProperty, null, this, null);
						if(!isnull)
						{
							nulldesig.Add(GetKeyName(infos[i]));
						}
					}
					else if(infos[i].PropertyType==typeof(StringCondition))
					{
						StringCondition cond=(StringCondition)t.InvokeMember(infos[i].Name, BindingFlags.GetProperty, null, this, null);
						// Hashtable.Add throws on a duplicate key, so each key name may occur only
						// once among the properties read.
						condition.Add(GetKeyName(infos[i]),cond);
					}
					else if(infos[i].PropertyType==typeof(ScalarCondition))
					{
						ScalarCondition cond=(ScalarCondition)t.InvokeMember(infos[i].Name, BindingFlags.GetProperty, null, this, null);
						condition.Add(GetKeyName(infos[i]),cond);
					}
					else if(data==null)
					{
						// Without run-time data the key is still listed with a null value, so the
						// WHERE builder still includes that column.
						ret.Add(GetKeyName(infos[i]),null);
					}
					else
					{
					
						object v=null;
						if(infos[i].PropertyType==typeof(VariableOrValueDataType))
						{
							VariableOrValueDataType dt=(VariableOrValueDataType)t.InvokeMember(infos[i].Name, BindingFlags.GetProperty, null, this, null);
							v=dt.GetValue(data);
						}
						else
						{
							// Any property type not matched above is read as an array builder.
							ArrayBuilderDataType adt=(ArrayBuilderDataType)t.InvokeMember(infos[i].Name, BindingFlags.GetProperty, null, this, null);
							v=adt.GetValue(data);
						}
						ret.Add(GetKeyName(infos[i]),v);
					}
				}
			}
			// Removal runs after the loop, so a flag excludes its field whatever order the
			// properties were read in; condition must be non-null whenever a flag is false or a
			// condition property is read.
			foreach(string s in nulldesig)
			{
				if(ret.ContainsKey(s))
				{
					ret.Remove(s);
				}
				if(condition.ContainsKey(s))
				{
					condition.Remove(s);
				}
			}
			return ret;
		}



		public string GetWHEREStatement(PropertyInfo[] infos, TableDefinitionAttribute table, string openQuote, string closeQuote, string parameterPreffix)
		{
			// With no values and no conditions, every column in infos gets a plain equality test.
			return GetWHEREStatement(infos, null, null, table, openQuote, closeQuote, parameterPreffix, null);
		}

		public string GetWHEREStatement(PropertyInfo[] infos, Hashtable values, Hashtable condition, TableDefinitionAttribute table, string openQuote, string closeQuote, string parameterPreffix, IData data)
		{

			if(data!=null && IsDebugEnabled)
			{
				LogDebug(data, "Building WHERE statement");
			}
			StringBuilder sb=new StringBuilder();
			foreach(PropertyInfo column in infos)
			{
				if(data!=null && IsDebugEnabled)
				{
					LogDebug(data, string.Format("Property {0}:",column.Name));
				}
				string preffix="";
				string successor="";
				if(UseQuotes(column))
				{
					if(data!=null && IsDebugEnabled)
					{
						LogDebug(data, string.Format("({0}) using quotes:",column.Name));
					}
					preffix=openQuote;
					successor=closeQuote;
				}

				
				string columnname=GetColumnName(column);
				if(data!=null && IsDebugEnabled)
				{
					LogDebug(data, string.Format("({0}) -> {2}{1}{3}",column.Name,columnname,preffix,successor));
				}

				
				// A column is included only when values is null or has an entry under its column
				// name; GetValues keys its table by key name, so the two names have to match.
				if(values==null || values.ContainsKey(columnname))
				{
					if(condition!=null && condition.ContainsKey(columnname))
					{
						if(condition[columnname] is StringCondition)
						{
							StringCondition cond=(StringCondition)condition[columnname];
							switch(cond)
							{
								case StringCondition.BINARY_EQUALS:
									// Each clause compares the column name, quoted when the column
									// asks for it, with a parameter named by the prefix plus the
									// property name, and ends in two spaces, AND and a space.
									sb.AppendFormat("BINARY_CHECKSUM({2}{1}{3}) = BINARY_CHECKSUM({4}{0})  AND ",column.Name, columnname, preffix, successor, parameterPreffix);
									break;
								case StringCondition.CASE_INSENSITIVE_EQUALS:
									sb.AppendFormat("UPPER({2}{1}{3}) = UPPER({4}{0})  AND ",column.Name, columnname, preffix, successor, parameterPreffix);
									break;
								case StringCondition.LIKE:
									sb.AppendFormat("{2}{1}{3} Like {4}{0}  AND ",column.Name, columnname, preffix, successor, parameterPreffix);
									break;
								case StringCondition.LIKE_INSENSITIVE:
									sb.AppendFormat("{2}{1}{3} Like {4}{0}  AND ",column.Name, columnname, preffix, successor, parameterPreffix);
									break;
								case StringCondition.LIKE_STARTS_WITH:
									sb.AppendFormat("{2}{1}{3} Like {4}{0}+'%'  AND ",column.Name, columnname, preffix, successor, parameterPreffix);
									break;
								case StringCondition.LIKE_INSENS_STARTS_WITH:
									sb.AppendFormat("UPPER({2}{1}{3}) Like UPPER({4}{0})+'%'  AND ",column.Name, columnname, preffix, successor, parameterPreffix);
									break;
								case StringCondition.LIKE_CONTAINS:
									sb.AppendFormat("{2}{1}{3} Like '%'+{4}{0}+'%'  AND ",column.Name, columnname, preffix, successor, parameterPreffix);
									break;
								case StringCondition.NOT_EQUALS:
									sb.AppendFormat("{2}{1}{3} <> {4}{0}  AND ",column.Name, columnname, preffix, successor, parameterPreffix);
									break;
								case StringCondition.NotLike:
									sb.AppendFormat("{2}{1}{3} Not Like {4}{0}  AND ",column.Name, columnname, preffix, successor, parameterPreffix);
									break;
								case StringCondition.IS_NULL:
									sb.AppendFormat("{2}{1}{3} IS NULL  AND ",column.Name, columnname, preffix, successor, parameterPreffix);
									break;
								case StringCondition.IS_NOT_NULL:
									sb.AppendFormat("{2}{1}{3} IS NOT NULL  AND ",column.Name, columnname, preffix, successor, parameterPreffix);									
									break;												
							}
						}
						else
						{
							// Any condition that is not a StringCondition is taken as a
							// ScalarCondition; a value outside the listed cases adds no clause.
							ScalarCondition cond=(ScalarCondition)condition[columnname];
							switch(cond)
							{
								case ScalarCondition.EQUALS:
									sb.AppendFormat("{2}{1}{3} = "+parameterPreffix+"{0}  AND ",column.Name, columnname, preffix, successor, parameterPreffix);
									break;
								case ScalarCondition.GREATER:
									sb.AppendFormat("{2}{1}{3} > "+parameterPreffix+"{0}  AND ",column.Name, columnname, preffix, successor, parameterPreffix);
									break;
								case ScalarCondition.LESS:
									sb.AppendFormat("{2}{1}{3} < "+parameterPreffix+"{0}  AND ",column.Name, columnname, preffix, successor, parameterPreffix);
									break;
								case ScalarCondition.GREATER_OR_EQUAL:
									sb.AppendFormat("{2}{1}{3} >= "+parameterPreffix+"{0}  AND ",column.Name, columnname, preffix, successor, parameterPreffix);
									break;
								case ScalarCondition.LESS_OR_EQUAL:
									sb.AppendFormat("{2}{1}{3} <= "+parameterPreffix+"{0}  AND ",column.Name, columnname, preffix, successor, parameterPreffix);
									break;
							}
						}
					}
					else
					{
						if(data!=null && IsDebugEnabled)
						{
							LogDebug(data, string.Format("({0}) Using simple '=' comparision :",column.Name));
						}
						// Example: property Id mapped to column ID, without quoting and with
						// prefix @, appends 'ID =  @Id  AND '.
						sb.AppendFormat("{2}{1}{3} =  "+parameterPreffix+"{0}  AND ",column.Name, columnname, preffix, successor, parameterPreffix);
					}
				}
				else
				{
					if(data!=null && IsDebugEnabled)
					{
						LogDebug(data, string.Format("({0}) not included in WHERE statement",column.Name));
					}
				}
			}
			if(data!=null && IsDebugEnabled)
			{
				LogDebug(data, "WHERE statement --> "+sb);
			}
			string ret= sb.ToString();
			// Cuts the last five characters, ' AND ', from the final clause, so the example above
			// becomes 'ID =  @Id ' with one space left over; an empty result is returned as it is.
			if(ret.Length>5)
			{
				return ret.Substring(0,ret.Length-5);
			}
			return ret;
		}

		public string GetFieldsList(PropertyInfo[] infos, TableDefinitionAttribute table, string openQuote, string closeQuote, IData data)
		{
			if(data!=null && IsDebugEnabled)
			{
				LogDebug(data, "Building Fields list");
			}
			StringBuilder sb=new StringBuilder();
			foreach(PropertyInfo column in infos)
			{
				if(data!=null && IsDebugEnabled)
				{
					LogDebug(data, string.Format("Property {0}:",column.Name));
				}
				string preffix="";
				string successor="";
				if(UseQuotes(column))
				{
					if(data!=null && IsDebugEnabled)
					{
						LogDebug(data, string.Format("({0}) using quotes:",column.Name));
					}
					preffix=openQuote;
					successor=closeQuote;
				}

				
				string columnname=GetColumnName(column);
				if(data!=null && IsDebugEnabled)
				{
					LogDebug(data, string.Format("({0}) -> {2}{1}{3}:",column.Name,columnname,preffix,successor));
				}

				// Every entry ends in a comma, and the last comma is removed after the loop; for
				// columns A and B, both quoted with brackets, the result is '[A],[B]'.
				sb.AppendFormat("{1}{0}{2},",columnname,preffix,successor);
			}

			string ret=sb.ToString();
			ret=ret.Remove(ret.Length-1);
			return ret;
		}

		protected object[] FillDataType(Type datatype, IDataReader reader, ArrayList missing)
		{
			PropertyInfo[] infos=datatype.GetProperties(BindingFlags.Public|BindingFlags.Instance);
			Hashtable columns=new Hashtable();
			// One table maps each reader ordinal to its property and each matched column name to
			// its ordinal; int and string keys never collide. Names are compared case-sensitively,
			// and the first matching property wins.
			for(int i=0;i<reader.FieldCount;i++)
			{
				string columnName=reader.GetName(i);
				
				foreach(PropertyInfo pi in infos)
				{
					if(columnName==GetColumnName(pi))
					{
						columns[i]=pi;
						columns[columnName]=i;
						break;
					}
				}
			}

			if(missing!=null)
			{
				// When a list is passed in, properties whose column name the reader lacks are
				// added to it.
				foreach(PropertyInfo pi in infos)
				{
					if(!columns.ContainsKey(GetColumnName(pi)))
					{
						missing.Add(pi);
					}
				}
			}
			
			ArrayList ret=new ArrayList();
			while(reader.Read())
			{
				// The row type needs a public parameterless constructor; DBNull values and
				// unmatched columns leave properties at their defaults.
				object data=Activator.CreateInstance(datatype);
				for(int i=0;i<reader.FieldCount;i++)
				{
					if(!reader.IsDBNull(i) && columns.ContainsKey(i))
					{
						((PropertyInfo)columns[i]).SetValue(data,reader[i],null);
					}
				}
				ret.Add(data);
			}
			return ret.ToArray();
		}
		#endregion
		#endregion
		#region properties
		[Browsable(false)]
		public ArrayBuilderDataType SQLQueries
		{
			get
			{
				if(UseCustomQueries)
				{
					// In custom mode the list is built once from GetSQLQueries and then kept, so
					// edits to it persist; otherwise a fresh list is built on each read and any
					// set value is ignored.
					if(_sqlqueries==null)
					{
						_sqlqueries=new ArrayBuilderDataType(typeof(string));
						_sqlqueries.ConstantValues=GetSQLQueries(null);
					}
					return _sqlqueries;
				}
				else
				{
					ArrayBuilderDataType ret=new ArrayBuilderDataType(typeof(string));
					ret.ConstantValues=GetSQLQueries(null);
					return ret;
				}
			}
			set
			{
				_sqlqueries=value;
			}
		}
		[Browsable(false)]
		public bool UseCustomQueries
		{
			get
			{
				return _useCustomQueries;
			}
			set
			{
				_useCustomQueries=value;
			}
		}
		#endregion

		#region Component Overrides

		

		protected override InvalidReason[] RunValidation()
		{
			
			InvalidReasonsList reasons=new InvalidReasonsList();
			// Adds no checks of its own; the base class's reasons are passed through.
			reasons.AddRange(base.RunValidation());
			return reasons.GetInvalidReasons();
		}
		#endregion
		#region serialization methods

		
		
		public override void WriteToStream(ObjectWriteStream info)
		{
			// Only base fields are written here; this class's query list and custom flag are not
			// added to the stream.
			base.WriteToStream (info);
		}
		
		public override void ReadFromStream(ObjectReadStream info)
		{
			base.ReadFromStream (info);
		}
		#endregion
		
	}
}
