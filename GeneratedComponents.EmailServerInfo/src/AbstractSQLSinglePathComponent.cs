/*
 * Supplies reflection helpers that turn a component's or a data type's public properties into SQL
 * fragments and back. Column metadata comes from KeyFieldAttribute and ColumnDefinitionAttribute
 * on each property. GetValues reads this component's key properties into a value table and a
 * condition table. GetWHEREStatement and GetFieldsList render properties as parameter comparisons
 * and as a column list. FillDataType maps the rows of an IDataReader onto new instances of a data
 * type. The query list comes from the subclass's GetSQLQueries unless UseCustomQueries keeps a
 * cached or assigned list.
 */
namespace GeneratedComponents.EmailServerInfo
{
	using System;
	using System.Data;
	using System.Collections;
	using System.ComponentModel;
	using System.Text;
	using System.Reflection;
	
	using LogicBase.Core;
	using LogicBase.Core.Utilities.DynamicType;
	
	using LogicBase.Framework;
	using LogicBase.Core.Data;
   	using LogicBase.Core.Data.DataTypes;
   	using LogicBase.Core.Data.TypeEditors;

	/// <summary>
	/// This component was created by LogicBase: Virtuoso.  LogicBase allows you to
	/// generate components against many external sources of data.  These
	/// components are complete custom and created without writing any code!
	/// To create more custom components,  select "Import Components" from the
	/// bottom of your component tree, and from the window that pops up choose "Create Integration
	/// Library" 
	/// </summary>
	[ComponentDescription("This component was created by LogicBase: Virtuoso.  LogicBase allows you to generate components against many external sources of data.  These components are complete custom and created without writing any code!  To create more custom components, select \"Import Components\" from the bottom of your component tree, and from the window that pops up choose \"Create Integration Library\"")]
 public abstract class AbstractSQLSinglePathComponent :  AbstractConnectionStringSinglePathComponent
	{
		/// <summary>
		/// This function must return an array of available SQL queries that can be converted to 
		/// a specific sql syntax
		/// </summary>		
		protected abstract string[] GetSQLQueries(IData data);



	  /// <summary>
	  /// True only when the property carries a KeyFieldAttribute whose IsKey is set; only the first
	  /// such attribute is checked, and inherited attributes are ignored because the inherit flag
	  /// is false.
	  /// </summary>
	  public bool IsKey(PropertyInfo column)
	  {
	   object[] attributes = column.GetCustomAttributes(typeof(KeyFieldAttribute),false);
	   return (attributes.Length > 0 ) && ((KeyFieldAttribute)attributes[0]).IsKey;
	  }

	  /// <summary>
	  /// Returns the FieldName of the first KeyFieldAttribute, or null when the property has none;
	  /// GetValues uses this name as the key in both its value and condition tables.
	  /// </summary>
	  public string GetKeyName(PropertyInfo column)
	  {
	   object[] attributes = column.GetCustomAttributes(typeof(KeyFieldAttribute),false);
	   if (attributes.Length > 0 )
	   {
	    return ((KeyFieldAttribute)attributes[0]).FieldName;
	   }
	   return null;
	  }

	  /// <summary>
	  /// True only when a ColumnDefinitionAttribute is present with UseQuoting set;
	  /// GetWHEREStatement and GetFieldsList then wrap the column name in the caller's quote
	  /// strings.
	  /// </summary>
	  public bool UseQuotes(PropertyInfo column)
	  {
	   object[] attributes = column.GetCustomAttributes(typeof(ColumnDefinitionAttribute),false);
	   return (attributes.Length > 0 ) && ((ColumnDefinitionAttribute)attributes[0]).UseQuoting;
	  }

	  /// <summary>
	  /// Uses the ColumnDefinitionAttribute's ColumnName when present, otherwise the property name,
	  /// so an unattributed property maps to a column of the same name.
	  /// </summary>
	  public string GetColumnName(PropertyInfo column)
	  {
	   object[] attributes = column.GetCustomAttributes(typeof(ColumnDefinitionAttribute),false);
	   if (attributes.Length > 0 )
	    return ((ColumnDefinitionAttribute)attributes[0]).ColumnName;

	   return column.Name;
	  }

	  /// <summary>
	  /// Defaults to reading key properties only.
	  /// </summary>
	  public Hashtable GetValues(IData data, ref Hashtable condition)
	  {		   
	   return GetValues(data, ref  condition, true);
	  }

	  public Hashtable GetValues(IData data,ref Hashtable condition, bool keysonly)	  
	  {
	   // Reflects over this component's own runtime type.
	   return GetValues(this.GetType(), data, ref condition, keysonly);
	  }

	  /// <summary>
	  /// Walks the public properties of t, reading each from this component instance, and sorts
	  /// them by type: bool properties act as include switches, StringCondition and ScalarCondition
	  /// properties go into condition, and every other property is resolved against data into the
	  /// returned table, each keyed by GetKeyName. With keysonly true, properties that are not keys
	  /// are skipped entirely.
	  /// </summary>
	  public Hashtable GetValues(Type t, IData data, ref Hashtable condition, bool keysonly)	  
	  {
	   Hashtable list = new Hashtable();
   	   ArrayList remove = new ArrayList();

		   PropertyInfo[] infos = t.GetProperties();

		   for (int i=0; i < infos.Length; i++)
		   {
		    if (!keysonly || IsKey(infos[i]))
		    {
		     // A false switch only schedules its key name for removal after the loop, so it drops
		     // the matching value and condition whatever order the properties come in.
		     if (infos[i].PropertyType == typeof(bool))
		     {
		      bool isincluded = (bool)t.InvokeMember(infos[i].Name,
			   BindingFlags.GetProperty,
			   null,
			   this, null);

		      if (!isincluded)
		      {
		       remove.Add(GetKeyName(infos[i]));
		      }
		     } else if (infos[i].PropertyType == typeof(StringCondition))
		     {
		      StringCondition condition2 = (StringCondition)t.InvokeMember(infos[i].Name,
			BindingFlags.GetProperty,
			null,
			this,
			null);

		      // Hashtable.Add throws if condition already holds this key, so a table passed in
		      // from an earlier call must not repeat keys.
		      condition.Add(GetKeyName(infos[i]),condition2);
		     } else if (infos[i].PropertyType == typeof(ScalarCondition))
		     {
		      ScalarCondition condition2 = (ScalarCondition)t.InvokeMember(infos[i].Name,
			BindingFlags.GetProperty,
			null,
			this,
			null);

		      condition.Add(GetKeyName(infos[i]), condition2);
		     } else if (data == null )
		     {
		      // With no data to resolve against, the key is still entered with a null value.
		      list.Add(GetKeyName(infos[i]), null);
		     } else 
		     {
		      object v = null;

		      // Any property type other than VariableOrValueDataType is cast to
		      // ArrayBuilderDataType, so an unrelated type reaching this branch throws
		      // InvalidCastException.
		      if ( infos[i].PropertyType == typeof(VariableOrValueDataType) )
		      {
		       VariableOrValueDataType temp = (VariableOrValueDataType)t.InvokeMember(infos[i].Name,
         	                                          BindingFlags.GetProperty,
         	                                          null,
         	                                          this, null);

		       v = temp.GetValue(data);
		      } else
		      {
		       ArrayBuilderDataType temp = (ArrayBuilderDataType)t.InvokeMember(infos[i].Name,
			BindingFlags.GetProperty,
			null,
			this,
			null);

		       v = temp.GetValue(data);

		      }
		   
		   
		      list.Add(GetKeyName(infos[i]), v);
		     }
		    }
		   }

		   // For example, a false switch whose key name is "Id" removes both an "Id" value and an
		   // "Id" condition added earlier in the loop.
		   foreach (string key in remove)
		   {
		    if (list.ContainsKey(key))
		    {
		     list.Remove(key);
		    }
		    if (condition.ContainsKey(key))
		    {
		     condition.Remove(key);
		    }
		   }
	  
		   return list;
	  }

	  /// <summary>
	  /// With null value and condition tables, no property is filtered out and every property gets
	  /// a plain '=' comparison.
	  /// </summary>
	  public string GetWHEREStatement(PropertyInfo[] infos,TableDefinitionAttribute table, string openQuote, string closeQuote, string parameterPreffix)
	  {
	   return GetWHEREStatement(infos, null, null, table, openQuote, closeQuote, parameterPreffix,null);
	  }


	  /// <summary>
	  /// Each property becomes one comparison between its column and a parameter named
	  /// parameterPreffix plus the property name, joined by AND. A property is skipped only when
	  /// values is supplied and lacks its column name. The operator comes from condition when it
	  /// has an entry, otherwise it is '='. Debug logging happens only when data is non-null.
	  /// </summary>
	  public string GetWHEREStatement(PropertyInfo[] infos, Hashtable values, Hashtable condition,TableDefinitionAttribute table, string openQuote, string closeQuote, string parameterPreffix, IData data)
	  {
		   if (data != null && IsDebugEnabled)
		   {
		    LogDebug(data,"Building WHERE statement");
		   }
  		 StringBuilder builder = new StringBuilder();
		   foreach (PropertyInfo info in infos)
		   {
		    if (data != null && IsDebugEnabled)
		    {
		     LogDebug(data, string.Format("Property {0}:", info.Name));
		    }

		    string oq = "";
		    string cq = "";
		    if (UseQuotes(info))
		    {
		     if (data != null && IsDebugEnabled)
		     {
		      LogDebug(data, string.Format("({0}) using quotes:", info.Name));
		     }
		     oq = openQuote;
		     cq = closeQuote;
		    }

		    string columnname = GetColumnName(info);

		    if (data != null && IsDebugEnabled)
		    {
		     LogDebug(data, string.Format("({0}) -> {2}{1}{3}", info.Name, columnname, oq, cq));
		    }
	
		    // Lookups use the column name, so keys in values and condition must match
		    // GetColumnName, while the parameter itself is named after the property.
		    if (values == null || values.ContainsKey(columnname))
		    {
		     if (condition != null && condition.ContainsKey(columnname))
		     {
		      if (condition[columnname] is StringCondition)
		      {
		       StringCondition stringcondition = (StringCondition)condition[columnname];

		       // Some cases emit matching SQL that differs from what their names suggest, for
		       // example Equal emits a Like. Change the SQL text only together with the callers
		       // that choose these conditions. An enum value with no case adds nothing.
		       switch (stringcondition)
		       {
		        case StringCondition.ChecksumEqual:
{
		         builder.AppendFormat("BINARY_CHECKSUM({2}{1}{3}) = BINARY_CHECKSUM({4}{0})  AND ", info.Name, columnname, oq, cq, parameterPreffix);
		         break;
}
		        case StringCondition.ChecksumNotEqual:
{
		         builder.AppendFormat("BINARY_CHECKSUM({2}{1}{3}) <> BINARY_CHECKSUM({4}{0})  AND ", info.Name, columnname, oq, cq, parameterPreffix);
		         break;
}
		        case StringCondition.Equal:
{
		         builder.AppendFormat("{2}{1}{3} Like {4}{0}  AND ", info.Name, columnname, oq, cq, parameterPreffix);
		         break;
}
		        case StringCondition.EqualWithWildcards:
{
		         builder.AppendFormat("{2}{1}{3} Like {4}{0}  AND ", info.Name, columnname, oq, cq, parameterPreffix);
		         break;
}
		        case StringCondition.StartsWith:
{
		         builder.AppendFormat("{2}{1}{3} Like {4}{0}+'%'  AND ", info.Name, columnname, oq, cq, parameterPreffix);
		         break;
}
		        case StringCondition.EndsWith:
{
		         builder.AppendFormat("{2}{1}{3} Like '%'+{4}{0}  AND ", info.Name, columnname, oq, cq, parameterPreffix);
		         break;
}
		        case StringCondition.Contains:
{
		         builder.AppendFormat("{2}{1}{3} Like '%'+{4}{0}+'%'  AND ", info.Name, columnname, oq, cq, parameterPreffix);
		         break;
}
		        case StringCondition.NotEqual:
{
		         builder.AppendFormat("{2}{1}{3} <> {4}{0}  AND ", info.Name, columnname, oq, cq, parameterPreffix);
		         break;
}
		        case StringCondition.IsNull:
{
		         builder.AppendFormat("{2}{1}{3} IS NULL  AND ", info.Name, columnname, oq, cq, parameterPreffix);
		         break;
}
		        case StringCondition.IsNotNull:
{
		         builder.AppendFormat("{2}{1}{3} IS NOT NULL  AND ", info.Name, columnname, oq, cq, parameterPreffix);
		         break;
}
		       }
		      } else
		      {
		       // Any condition value that is not a StringCondition is cast to ScalarCondition
		       // here; a ScalarCondition value with no case adds nothing.
		       ScalarCondition scalarcondition = (ScalarCondition)condition[columnname];

		       switch (scalarcondition)
		       {
		        case ScalarCondition.Equal:
{
		         builder.AppendFormat("{2}{1}{3} = " + parameterPreffix + "{0}  AND ", info.Name, columnname, oq, cq);
		         break;
}
		        case ScalarCondition.GreaterThan:
{
		         builder.AppendFormat("{2}{1}{3} > " + parameterPreffix + "{0}  AND ", info.Name, columnname, oq, cq);
		         break;
}
		        case ScalarCondition.LessThan:
{
		         builder.AppendFormat("{2}{1}{3} < " + parameterPreffix + "{0}  AND ", info.Name, columnname, oq, cq);
		         break;
}
		        case ScalarCondition.GreaterThanEqual:
{
		         builder.AppendFormat("{2}{1}{3} >= " + parameterPreffix + "{0}  AND ", info.Name, columnname, oq, cq);
		         break;
}
		        case ScalarCondition.LessThanEqual:
{
		         builder.AppendFormat("{2}{1}{3} <= " + parameterPreffix + "{0}  AND ", info.Name, columnname, oq, cq);
		         break;
}
		       }
		      }
		     } else
		     {
		      if (data != null && IsDebugEnabled)
		      {
		       LogDebug(data, string.Format("({0}) Using simple '=' comparision :", info.Name));
		      }
		      // For example, property Id with column ID, quotes [ and ], and prefix @ yields "[ID]
		      // =  @Id  AND ".
		      builder.AppendFormat("{2}{1}{3} =  " + parameterPreffix + "{0}  AND ", info.Name, columnname, oq, cq);
		     }
		    }else
		    {
		     if (data != null && IsDebugEnabled)
		     {
		      LogDebug(data,string.Format("({0}) not included in WHERE statement", info.Name));
		     }
		    }
		   }

		   if (data != null && IsDebugEnabled)
		   {
		    LogDebug(data, "WHERE statement --> " + builder);
		   }

		   string result = builder.ToString();

		   // Each fragment ends with "  AND " (six characters); cutting five leaves one trailing
		   // space, so "[ID] =  @Id  AND " becomes "[ID] =  @Id ". An empty result is returned
		   // unchanged.
		   if (result.Length > 5)
		    return result.Substring(0, result.Length - 5);

		   return result;
	  }

	  /// <summary>
	  /// Builds a comma-separated column list in property order, quoting the names that ask for it;
	  /// for column A and quoted column B with [ and ] the result is "A,[B]".
	  /// </summary>
	  public string GetFieldsList(PropertyInfo[] infos, TableDefinitionAttribute table, string openQuote, string closeQuote, IData data)
	  {
		   if (data != null && IsDebugEnabled)
		   {
		    LogDebug(data,"Building Fields list");
		   }
  		 StringBuilder builder = new StringBuilder();
		   foreach (PropertyInfo info in infos)
		   {
		    if (data != null && IsDebugEnabled)
		    {
		     LogDebug(data, string.Format("Property {0}:", info.Name));
		    }

		    string oq = "";
		    string cq = "";
		    if (UseQuotes(info))
		    {
		     if (data != null && IsDebugEnabled)
		     {
		      LogDebug(data, string.Format("({0}) using quotes:", info.Name));
		     }
		     oq = openQuote;
		     cq = closeQuote;
		    }

		    string columnname = GetColumnName(info);

		    if (data != null && IsDebugEnabled)
		    {
		     LogDebug(data, string.Format("({0}) -> {2}{1}{3}:", info.Name, columnname, oq, cq));
		    }

		    builder.AppendFormat("{1}{0}{2},", columnname, oq, cq);
		   }

		   string result = builder.ToString();

		   // Drops the trailing comma. infos must be non-empty, because on an empty string
		   // Remove(-1) throws ArgumentOutOfRangeException.
		   result = result.Remove(result.Length -1);
		   return result;
	  }


	  /// <summary>
	  /// Reads every remaining row of reader into a new instance of datatype, created through its
	  /// public parameterless constructor, and returns the instances in row order. Result columns
	  /// are matched to public instance properties through GetColumnName. When missing is supplied,
	  /// properties with no matching column are appended to it.
	  /// </summary>
	  protected object[] FillDataType(Type datatype, IDataReader reader, ArrayList missing)
	  {
	 	 PropertyInfo[] infos = datatype.GetProperties(BindingFlags.Instance | BindingFlags.Public);

		 //first initialize a hastable to serve as a reference between the column in the result set
		 //and the property associated with that column  (based on the the name mapped in the datatype)
		 Hashtable columns = new Hashtable();
		 // columns holds two kinds of keys: each matched ordinal (int) maps to its PropertyInfo,
		 // and each matched field name (string) maps back to its ordinal, so the two kinds never
		 // collide.
		 for (int i = 0; i < reader.FieldCount; i++)
		 {

		  string field = reader.GetName(i);
		  //see which column in the current resultset maps to this property
		  foreach (PropertyInfo info in infos)
		  {

		   // The name comparison is exact and case-sensitive; the first matching property wins,
		   // and a column with no match is skipped when rows are read.
		   if ( field == GetColumnName(info))
		    {
		     columns[i]=info;  //this is the reference that i can use to the column in the resultset back to the property in the datatype
		     columns[field] = i; //this is a reference as to what column
		     break;
		    }
		   }
		  }


		  if (missing != null)
		  {
   		   foreach (PropertyInfo info in infos)
		   {
		    // Field names are stored only for matched columns, so a property absent here had no
		    // result column with its mapped name.
		    if (!columns.ContainsKey(GetColumnName(info)))
		    {
		     missing.Add(info);
		    }
		   }
		  }


		  ArrayList parameters = new ArrayList();

		  while (reader.Read())
		  {
		   object adt = Activator.CreateInstance(datatype);
		   for (int i=0; i < reader.FieldCount; i++)
		   {
		    // DBNull values are skipped, so such a property keeps whatever value the constructor
		    // gave it.
		    if (!reader.IsDBNull(i))
		    {
		     if (columns.ContainsKey(i))
		     {	
		      ((PropertyInfo)columns[ i ]).SetValue(adt, reader[i], null);  //sets the property in the adt associated with column
		     }
		    }
		   }
		   parameters.Add(adt);
		  }
		  return parameters.ToArray();
	  }

		[System.ComponentModel.Browsable(false)]
	  public ArrayBuilderDataType SQLQueries
	  {
	   get	   
	   {
	    // When UseCustomQueries is set, the list is built once from GetSQLQueries(null) and
	    // cached, and an assigned list is returned as is; otherwise a fresh list is built on every
	    // read and any assigned value is ignored.
	    if ( UseCustomQueries )
	    {
	     if ( _sqlqueries == null )
	     {
	      _sqlqueries = new ArrayBuilderDataType(typeof(string));
	      _sqlqueries.ConstantValues = GetSQLQueries(null);
	     }
	     return _sqlqueries;
	    } else
	    {
	     ArrayBuilderDataType temp = new ArrayBuilderDataType(typeof(string));
	     temp.ConstantValues = GetSQLQueries(null);
	     return temp;
	    }
	   }
	   set
	   {
	    _sqlqueries = value;
	   }
	  }

	  	[System.ComponentModel.Browsable(false)]
	  public bool UseCustomQueries
	  {
	   get
	   {
	    return _useCustomQueries;
	   }
	   set
	   {
	    _useCustomQueries = value;
	   }
	  }

	  /// <summary>
	  /// Backing store for SQLQueries, read only while UseCustomQueries is true.
	  /// </summary>
	  ArrayBuilderDataType _sqlqueries;
	  bool _useCustomQueries;

		/// <summary>
		/// Adds no checks of its own; the reasons returned are exactly those of the base class.
		/// </summary>
		protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList errors = new InvalidReasonsList();

			
			errors.AddRange(base.RunValidation());
			
			
			return errors.GetInvalidReasons();
		}
		
		/// <summary>
		/// Writes and reads only what the base class handles; these overrides add no fields to the
		/// stream.
		/// </summary>
		public override void WriteToStream(ObjectWriteStream info)
		{
			base.WriteToStream(info);

			
		}
		
		public override void ReadFromStream(ObjectReadStream info)
		{
			base.ReadFromStream(info);
			
		}
	}
}
