/*
 * Writes rows of the type in TypeOfValues (EmailServerInfoObject by default) into a SQL table,
 * using parameterized INSERT, UPDATE and SELECT statements built from the ColumnDefinition,
 * KeyField and TableDefinition attributes found through reflection. Run reads the input array and
 * builds SqlParameters for each row. It then picks the statements by Action; for InsertUpdate, a
 * count query on the key columns decides between update and insert. It joins a transaction
 * supplied through the data, or opens and commits its own, and closes the connection only when it
 * owns it. Rows with disallowed nulls or failed statements are collected with their messages for
 * the error path, while the written-row count and, optionally, the re-read inserted rows go to
 * output variables; WriteToStream, ReadFromStream and GetAddedData persist the settings and
 * declare those variables.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing.Design;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities.DynamicType;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Framework;

#endregion

using LogicBase.Components.Default;

namespace GeneratedComponents.EmailServerInfo  {
  [VirtuosoComponentDescription()]
  [DatabaseDriverDeployment( "LogicBase.Core.Generators.SQL.DriverInfos.SQLDriverInfo" )]
  public class WriteRecordsToEmailServerInfo : AbstractConnectionStringMultiPathComponent, LogicBase.Framework.IStorable, LogicBase.Core.IMultiPathDataAdded {

    /// <summary>
    /// Returned by Run when no row was rejected and no error message was collected;
    /// GetConnectionPaths and GetAddedData use the same strings, so a change here must stay in step
    /// with both.
    /// </summary>
    public const string DonePath            = "Data Processed";
    /// <summary>
    /// Returned when any row was rejected or any error was caught and not rethrown, including
    /// failures that stop the whole batch.
    /// </summary>
    public const string DoneWithErrorsPath  = "Processed With Errors";

    /// <summary>
    /// Row type whose public properties carrying ColumnDefinitionAttribute become the table columns
    /// and whose TableDefinitionAttribute names the table; Run also builds the output arrays with
    /// this element type.
    /// </summary>
    private System.Type _TypeOfValues = typeof(EmailServerInfoObject);
    [TypeConverter( typeof(ComplexTypeListTypeConverter) )][NullValueRule()][Category("setup")]
    public System.Type TypeOfValues {
      get {
        return _TypeOfValues;
      }
      set {
        _TypeOfValues = value;
      }
    }

    /// <summary>
    /// Chooses the statements Run executes per row; InsertUpdate runs a key-count query first and
    /// then updates or inserts.
    /// </summary>
    private DBAction _Action = DBAction.InsertUpdate;
    [Category("setup")]
    public DBAction Action {
      get {
        return _Action;
      }
      set {
        _Action = value;
      }
    }

    /// <summary>
    /// Supplies the rows; Run casts its value to object[] and reads each column through reflection
    /// on TypeOfValues.
    /// </summary>
    private ArrayBuilderDataType _InputVariable = new ArrayBuilderDataType(typeof(EmailServerInfoObject));
    [VariableType(typeof(EmailServerInfoObject), true), Category("inputs"), PropertyIndex(0), ArrayBuilderNotEmptyRule()]
    public ArrayBuilderDataType InputVariable {
      get {
        return _InputVariable;
      }
      set {
        _InputVariable = value;
        IsValid(true);
      }
    }

    private bool _NullForIdentitiesFields;
    [PropertyIndex(2), Category("inputs")]
    public bool NullForIdentitiesFields {
      get {
        return _NullForIdentitiesFields;
      }
      set {
        _NullForIdentitiesFields = value;
        IsValid(true);
      }
    }

    /// <summary>
    /// When true, a column whose value is null gets no update parameter, and GetUPDATEStatement
    /// then leaves it out of the SET list so the stored value is kept; insert and key parameters
    /// are not affected.
    /// </summary>
    private bool _SkipNullFields;
    [Category("inputs"), PropertyIndex(1), DisplayName("Update non nulls only"), HideIfValueIs("Action", DBAction.Insert)]
    public bool SkipNullFields {
      get {
        return _SkipNullFields;
      }
      set {
        _SkipNullFields = value;
        IsValid(true);
      }
    }

    /// <summary>
    /// Receives the count of rows whose statements ran without an exception, updates included.
    /// </summary>
    private string _ResultVariableName = "ProcessedRowsCount";
    [VariableType(typeof(int), false, true), DisplayName("Rows added count variable name"), StringNotEmptyRule(), Category("output")]
    [Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(UITypeEditor))]
    [PropertyIndex(2)]
    public string ResultVariableName {
      get {
        return _ResultVariableName;
      }
      set {
        _ResultVariableName = value;
        IsValid(true);
      }
    }

    /// <summary>
    /// Has effect only together with NullForIdentitiesFields, a table with an identity column and
    /// an Action other than Update; then each written row is re-read by its identity into
    /// AddedRowsVariableName.
    /// </summary>
    private bool _returnRowsAdded;
    [BoolConditionalHide("NullForIdentitiesFields", BoolConditionalHideType.IsFalse), PropertyIndex(3), Category("inputs"), DisplayName("Fetch Added Rows By Identity")]
    public bool ReturnRowsAdded {
      get {
        return _returnRowsAdded;
      }
      set {
        _returnRowsAdded = value;
        IsValid(true);
      }
    }

    private string _addedRowsVariableName="AddedRows";
    [HideIfValueIs("TypeOfValues", null), DisplayName("Added Rows"), BoolConditionalHide("ReturnRowsAdded", BoolConditionalHideType.IsFalse), Category("inputs"), PropertyIndex(4)]
    [Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(UITypeEditor))]
    [VariableType("TypeOfValues", true, true), BoolConditionalHide("NullForIdentitiesFields", BoolConditionalHideType.IsFalse)]
    public string AddedRowsVariableName {
      get {
        return _addedRowsVariableName;
      }
      set {
        _addedRowsVariableName = value;
        IsValid(true);
      }
    }

    /// <summary>
    /// Receives the rows rejected for a disallowed null or a failed statement; Run writes it only
    /// on the error path.
    /// </summary>
    private string _ErrorRowsResultVariableName = "InvalidRows";
    [VariableType("TypeOfValues", true, true), PropertyIndex(1), Category("output")]
    [Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(UITypeEditor))]
    public string ErrorRowsResultVariableName {
      get {
        return _ErrorRowsResultVariableName;
      }
      set {
        _ErrorRowsResultVariableName = value;
        IsValid(true);
      }
    }

    /// <summary>
    /// Receives one message per rejected row plus any batch-level error, in the order they
    /// occurred.
    /// </summary>
    private string _ErrorDescriptionsVariableName = "ErrorsDescriptions";
    [VariableType(typeof(string), true, true), Category("output"), PropertyIndex(0)]
    [Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(UITypeEditor))]
    public string ErrorDescriptionsVariableName {
      get {
        return _ErrorDescriptionsVariableName;
      }
      set {
        _ErrorDescriptionsVariableName = value;
        IsValid(true);
      }
    }

    /// <summary>
    /// When true, per-row and batch exceptions propagate out of Run instead of being collected;
    /// rows rejected for nulls are still collected either way.
    /// </summary>
    private bool _throwOnError;
    [Category("Exceptions")]
    public bool ThrowOnError {
      get {
        return _throwOnError;
      }
      set {
        _throwOnError = value;
        IsValid(true);
      }
    }

    /// <summary>
    /// Adds to the base reasons: the two error variable names are required only when ThrowOnError
    /// is off, and the added-rows name only when ReturnRowsAdded is on.
    /// </summary>
    protected override InvalidReason[] RunValidation() {
      InvalidReasonsList reasons = new InvalidReasonsList();
      reasons.AddRange(base.RunValidation());
      if(!ThrowOnError) {
        if(String.IsNullOrEmpty(ErrorRowsResultVariableName)) {
          reasons.Add(this, "ErrorRowsResultVariableName must be filled in", "ErrorRowsResultVariableName");
        }
        if(String.IsNullOrEmpty(ErrorDescriptionsVariableName)) {
          reasons.Add(this, "ErrorDescriptionsVariableName must be filled in", "ErrorDescriptionsVariableName");
        }
      }
      if(ReturnRowsAdded && String.IsNullOrEmpty(AddedRowsVariableName)) {
        reasons.Add(this, "Added Rows Variable Name must be filled in", "AddedRowsVariableName");
      }
      return reasons.GetInvalidReasons();
    }

    /// <summary>
    /// Each stored setting except TypeOfValues is written under its field name; ReadFromStream
    /// reads back the same keys, so a renamed key must change in both places.
    /// </summary>
    public override void WriteToStream(ObjectWriteStream stream) {
      base.WriteToStream(stream);
      stream.AddValue("_Action", _Action);
      stream.AddValue("_InputVariable", _InputVariable);
      stream.AddValue("_ResultVariableName", _ResultVariableName);
      stream.AddValue("_ErrorRowsResultVariableName", _ErrorRowsResultVariableName);
      stream.AddValue("_ErrorDescriptionsVariableName", _ErrorDescriptionsVariableName);
      stream.AddValue("_NullForIdentitiesFields", _NullForIdentitiesFields);
      stream.AddValue("_SkipNullFields", _SkipNullFields);
      stream.AddValue("_throwOnError", _throwOnError);
      stream.AddValue("_addedRowsVariableName", _addedRowsVariableName);
      stream.AddValue("_returnRowsAdded", _returnRowsAdded);
    }

    public override void ReadFromStream(ObjectReadStream stream) {
      base.ReadFromStream(stream);
      _Action = (DBAction) stream.GetValue( "_Action", typeof( DBAction ) );
      _InputVariable = (ArrayBuilderDataType) stream.GetValue( "_InputVariable", typeof( ArrayBuilderDataType ) );
      _ResultVariableName = (string) stream.GetValue( "_ResultVariableName", typeof( string ) );
      _ErrorRowsResultVariableName = (string) stream.GetValue( "_ErrorRowsResultVariableName", typeof( string ) );
      _ErrorDescriptionsVariableName = (string) stream.GetValue( "_ErrorDescriptionsVariableName", typeof( string ) );
      _NullForIdentitiesFields = stream.GetBoolean( "_NullForIdentitiesFields" );
      // These four keys are read only if present, so a stream without them leaves the field
      // initializers in place: false, false, "AddedRows" and false.
      if(stream.ContainsValue("_SkipNullFields")) {
        _SkipNullFields = stream.GetBoolean("_SkipNullFields");
      }
      if(stream.ContainsValue("_throwOnError")) {
        _throwOnError = stream.GetBoolean("_throwOnError");
      }
      if(stream.ContainsValue("_addedRowsVariableName")) {
        _addedRowsVariableName = stream.GetString("_addedRowsVariableName");
      }
      if(stream.ContainsValue("_returnRowsAdded")) {
        _returnRowsAdded = stream.GetBoolean("_returnRowsAdded");
      }
    }

    /// <summary>
    /// Reads only the first ColumnDefinitionAttribute declared directly on the property; when
    /// UseQuoting is set, the column name is wrapped in double quotes in every generated statement,
    /// e.g. Port becomes "Port".
    /// </summary>
    private bool UseQuotes(PropertyInfo column) {
      object[] attr = column.GetCustomAttributes(typeof(ColumnDefinitionAttribute), false);
      return attr.Length > 0 && (attr[0] as ColumnDefinitionAttribute).UseQuoting;
    }

    /// <summary>
    /// Reads IsIdentity from the first directly declared ColumnDefinitionAttribute; a property
    /// without one is never an identity.
    /// </summary>
    private bool IsIdentity(PropertyInfo column) {
      object[] attr = column.GetCustomAttributes(typeof(ColumnDefinitionAttribute), false);
      return attr.Length > 0 && (attr[0] as ColumnDefinitionAttribute).IsIdentity;
    }

    /// <summary>
    /// Returns the first identity column in GetColumnsProperties order, or null when there is none;
    /// Run uses it to choose the insert-first path and for the added-row fetch.
    /// </summary>
    private PropertyInfo GetIdentityProperty() {
      foreach(PropertyInfo column in GetColumnsProperties()) {
        if(IsIdentity(column)) {
          return column;
        }
      }
      return null;
    }

    private string GetColumnName(PropertyInfo column) {
      object[] attr = column.GetCustomAttributes(typeof(ColumnDefinitionAttribute), false);
      if(attr.Length > 0) {
        return (attr[0] as ColumnDefinitionAttribute).ColumnName;
      } else {
        return column.Name;
      }
    }

    /// <summary>
    /// A column is a key when it carries KeyFieldAttribute itself; inherited attributes are not
    /// looked at.
    /// </summary>
    private bool IsKey(PropertyInfo column) {
      KeyFieldAttribute[] attr = (KeyFieldAttribute[]) column.GetCustomAttributes(typeof(KeyFieldAttribute), false);
      return attr != null && attr.Length > 0;
    }

    private string GetSELECTIndexStatement(PropertyInfo indexProperty, TableDefinitionAttribute table) {
      StringBuilder select = new StringBuilder();
      StringBuilder where = new StringBuilder();

      select.AppendFormat("SELECT * FROM {1}{0}{2}", table.Definition, table.Prefix, table.Suffix);

      where.Append(" WHERE ");
      string prefixQuote = "";
      string suffixQuote = "";

      if(UseQuotes(indexProperty)) {
        prefixQuote = "\"";
        suffixQuote = "\"";
      }

      string columnName = GetColumnName(indexProperty);

      where.AppendFormat("{2}{1}{3} = @{0}", indexProperty.Name, columnName, prefixQuote, suffixQuote);

      return select.ToString() + where.ToString();
    }

    /// <summary>
    /// Builds the existence check for InsertUpdate from key columns only; its parameters come from
    /// whereCmd, which Run fills with the same key values.
    /// </summary>
    private string GetSELECTStatement(PropertyInfo[] infos, TableDefinitionAttribute table) {
      StringBuilder select = new StringBuilder();
      StringBuilder where = new StringBuilder();

      select.AppendFormat("SELECT count(*) FROM {1}{0}{2}", table.Definition, table.Prefix, table.Suffix);

      where.Append(" WHERE ");
      int keyCount = 0;
      for(int i = 0; i < infos.Length; i++) {
        string prefixQuote = "";
        string suffixQuote = "";

        if(UseQuotes(infos[i])) {
          prefixQuote = "\"";
          suffixQuote = "\"";
        }

        string columnName = GetColumnName(infos[i]);
        KeyFieldAttribute[] attrs = (KeyFieldAttribute[]) infos[i].GetCustomAttributes(typeof(KeyFieldAttribute), false);
        if(attrs != null && attrs.Length > 0) {
          where.AppendFormat("{2}{1}{3} = @{0} AND ", infos[i].Name, columnName, prefixQuote, suffixQuote);
          keyCount++;
        }
      }

      // Both checks match GetUPDATEStatement, so an InsertUpdate with no key column, or with only
      // key columns, fails before any of its statements run.
      if(keyCount == 0) {
        throw new Exception("no key is found!");
      }
      if(keyCount == infos.Length) {
        throw new Exception("All fields in row has a Key status. At least one non-key field should present for using UPDATE clause");
      }

      string sqlResult = select.ToString();
      string sqlWhereResult = where.ToString();

      // Each key adds a trailing " AND " of five characters, which this removes; with keys Host
      // and Port the clause ends as Host = @Host AND Port = @Port.
      if(sqlWhereResult.Length > 5) {
        sqlWhereResult = sqlWhereResult.Substring(0, sqlWhereResult.Length - 5);
      }

      return sqlResult + sqlWhereResult;
    }

    /// <summary>
    /// The column list and VALUES list follow the same skip rule as the insert parameters in Run,
    /// so names and parameters stay paired.
    /// </summary>
    private string GetINSERTStatement(PropertyInfo[] infos, TableDefinitionAttribute table) {
      StringBuilder insert = new StringBuilder();
      StringBuilder values = new StringBuilder();
      for(int i = 0; i < infos.Length; i++) {
        if(!NullForIdentitiesFields || !IsIdentity(infos[i])) { //skip identities

          string prefixQuote = "";
          string suffixQuote = "";

          if(UseQuotes(infos[i])) {
            prefixQuote = "\"";
            suffixQuote = "\"";
          }

          string columnName = GetColumnName(infos[i]);

          // The last column gets no separator, but when that last column is a skipped identity the
          // previous entry keeps its ", "; the trims below remove it, e.g. Host, Port, Id with Id
          // skipped gives (Host, Port) and ( @Host, @Port).
          if(i != infos.Length - 1) {
            insert.AppendFormat("{1}{0}{2}, ", columnName, prefixQuote, suffixQuote);
            values.AppendFormat(" @{0}, ", infos[i].Name);
          }

          else {
            insert.AppendFormat("{1}{0}{2}", columnName, prefixQuote, suffixQuote);
            values.AppendFormat(" @{0}", infos[i].Name);
          }
        }
      }


      string insertResult = insert.ToString();
      if(insertResult.EndsWith(", ")) {
        insertResult = insertResult.Remove(insertResult.Length - 2);
      }

      string valuesResult = values.ToString();
      if(valuesResult.EndsWith(", ")) {
        valuesResult = valuesResult.Remove(valuesResult.Length - 2);
      }

      return string.Format("INSERT INTO {1}{0}{2} ({3}) VALUES ({4})", table.Definition, table.Prefix, table.Suffix, insertResult, valuesResult);
    }

    private string GetUPDATEStatement(PropertyInfo[] infos, TableDefinitionAttribute table, IDbCommand cmd) {
      StringBuilder update = new StringBuilder();
      StringBuilder where = new StringBuilder();

      update.AppendFormat("UPDATE {1}{0}{2} SET  ", table.Definition, table.Prefix, table.Suffix);

      where.Append("  WHERE  ");
      int keyCount = 0;
      for(int i = 0; i < infos.Length; i++) {
        string prefixQuote = "";
        string suffixQuote = "";

        if(UseQuotes(infos[i])) {
          prefixQuote = "\"";
          suffixQuote = "\"";
        }


        string columnName = GetColumnName(infos[i]);
        KeyFieldAttribute[] attrs = (KeyFieldAttribute[]) infos[i].GetCustomAttributes(typeof(KeyFieldAttribute), false);
        if(attrs != null && attrs.Length > 0) {
          where.AppendFormat("{2}{1}{3} =  @{0} AND ", infos[i].Name, columnName, prefixQuote, suffixQuote);
          keyCount++;
        }
        else {
          if(cmd.Parameters.Contains("@" + infos[i].Name)) {
            update.AppendFormat("{2}{1}{3} =  @{0}, ", infos[i].Name, columnName, prefixQuote, suffixQuote);
          }
        }
      }

      // Thrown here, outside Run's per-row try, these stop the whole batch rather than rejecting
      // one row.
      if(keyCount == 0) {
        throw new Exception("no key is found!");
      }
      if(keyCount == infos.Length) {
        throw new Exception("All fields in row has a Key status. At least one non-key field should present for using UPDATE clause");
      }

      string megaSql = update.ToString();
      string whereResult = where.ToString();

      // Drops the trailing " AND " of the last key condition.
      if(whereResult.Length > 5) {
        whereResult = whereResult.Substring(0, whereResult.Length - 5);
      }

      // Drops the ", " after the last SET entry.
      megaSql = megaSql.Substring(0, megaSql.Length - 2);

      string result = megaSql + whereResult;
      return result;
    }

    /// <summary>
    /// Collects public properties of TypeOfValues that carry ColumnDefinitionAttribute, inherited
    /// attributes included; statement columns and parameters follow this array's order.
    /// </summary>
    public PropertyInfo[] GetColumnsProperties() {
      List<PropertyInfo> result = new List<PropertyInfo>();
      foreach(PropertyInfo prop in TypeOfValues.GetProperties()) {
        if(prop.GetCustomAttributes(typeof(ColumnDefinitionAttribute), true).Length > 0) {
          result.Add(prop);
        }
      }
      return result.ToArray();
    }

    /// <summary>
    /// Reparses the string and writes it back without the XML declaration; XmlResolver is null so
    /// no external resources are resolved while loading, and malformed XML throws an XmlException.
    /// </summary>
    private static string RemoveXMLDeclaration(string xml) {
      XmlDocument doc = new XmlDocument();
      doc.XmlResolver = null;
      doc.LoadXml(xml);
      StringBuilder jsonElementSB = new StringBuilder();
      XmlWriterSettings settings = new XmlWriterSettings();
      settings.OmitXmlDeclaration = true;
      using(XmlWriter writer = XmlWriter.Create(jsonElementSB, settings)) {
        doc.Save(writer);
      }
      string result = jsonElementSB.ToString();
      return result;
    }

    /// <summary>
    /// The result path and outputs depend on three levels of error handling: per row, for the whole
    /// batch once the connection is in use, and for setup before that.
    /// </summary>
    public override string Run(IData data) {
      ArrayList InvalidRows = new ArrayList();
      ArrayList ErrorsDescriptions = new ArrayList();

      try {
        // If several TableDefinitionAttribute instances are found, the last one in the array wins.
        object[] attributes = TypeOfValues.GetCustomAttributes(typeof(TableDefinitionAttribute), true);
        TableDefinitionAttribute table = null;
        foreach(object attr in attributes) {
          if(attr is TableDefinitionAttribute) {
            table = (TableDefinitionAttribute) attr;
          }
        }
        if(IsDebugEnabled) {
          LogDebug(data, "NullForIdentitiesFields is " + (_NullForIdentitiesFields ? "true" : "false"));
        }
        if(IsDebugEnabled) {
          LogDebug(data, attributes.Length + " TableDefinitionAttribute found in " + TypeOfValues.ToString() + " data type");
        }
        if(table == null) {
          throw new Exception("TableDefinitionAttribute is not found in " + TypeOfValues.ToString() + " data type");
        }
        PropertyInfo[] infos = GetColumnsProperties();


        // Setup failures up to here, such as a missing table attribute or a required but absent
        // transaction, reach the outermost catch, which writes no row count.
        IDbConnection conn = GetConnection(data);
        int processed = 0;
        ArrayList addedObjects = new ArrayList();
        // A transaction supplied through the data is joined and never committed, rolled back or
        // disposed here; that stays with its owner.
        IDbTransaction transaction = GetTransaction(data);

        // Fails before the connection is opened when the configuration demands a transaction and
        // the data supplies none.
        if(transaction == null && TransactionConfiguration == TransactionParticipation.TransactionRequired) {
          throw new Exception("Transaction is required per the configuration of this component, cannot execute statement because there is no transaction");
        }
        
        bool needToCommit = false;
        try {
          if(conn.State != ConnectionState.Open) {
            conn.Open();
          }

          // This step owns a transaction when none was supplied and participation is not
          // TransactionSupported; if BeginTransaction fails, the rows run without one, and
          // needToCommit still marks the connection for closing.
          if(transaction == null && TransactionConfiguration != TransactionParticipation.TransactionSupported) {
            needToCommit = true;
            try {
              transaction = conn.BeginTransaction(IsolationLevel.ReadCommitted);
            }
            catch {
            }
          }

          PropertyInfo identityProp = GetIdentityProperty();

          // A null input value makes the foreach throw, which the batch catch records as an error.
          object[] values = (object[]) InputVariable.GetValue(data);
          foreach(object currObject in values) {
            // Three fresh commands per row: insert and update carry column parameters subject to
            // their skip rules, and whereCmd carries only key parameters for the count query.
            IDbCommand insertCmd = conn.CreateCommand();
            IDbCommand updateCmd = conn.CreateCommand();
            IDbCommand whereCmd = conn.CreateCommand();

            if(transaction != null) {
              insertCmd.Transaction = transaction;
              updateCmd.Transaction = transaction;
              whereCmd.Transaction = transaction;
            }

            bool invalidRow = false;
            string fieldNull = "";
            // An exception in this loop or in statement building is outside the per-row try, so it
            // aborts the remaining rows and goes to the batch catch.
            for(int j = 0; j < infos.Length; j++) {
              object[] nonNulls = infos[j].GetCustomAttributes(typeof(FieldAllowsNullAttribute), true);
              bool nullsAllowed = nonNulls != null && nonNulls.Length > 0;

              PropertyInfo info = TypeOfValues.GetProperty(infos[j].Name);

              object value = info.GetValue(currObject, null);
              // Guid values are sent as their string form.
              if(value is Guid) {
                value = value.ToString();
              }

              if(IsInfoEnabled) {
                if(value == null) {
                  LogInfo(data, "param " + infos[j].Name + " is null");
                }
                else {
                  LogInfo(data, "param " + infos[j].Name + ": '" + value + "' (" + value.GetType().FullName + ")");
                }
              }

              // A null in a column without FieldAllowsNullAttribute stops parameter building and
              // marks the row invalid; the row is reported rather than executed, and ThrowOnError
              // does not apply.
              if(value == null && !nullsAllowed) {
                invalidRow = true;
                fieldNull = infos[j].Name;
                break;
              }

              object specificDBType = ColumnDefinitionAttribute.GetDbType(infos[j]);
              if(specificDBType != null) {
                LogDebug(data, "specific db parameter type is " + specificDBType.ToString());
              }

              // Remaining nulls become DBNull.Value, which is what the SkipNullFields test below
              // compares against.
              if(value == null) {
                value = DBNull.Value;
              }
              else if(specificDBType != null && (SqlDbType) specificDBType == SqlDbType.Xml && value is string && value.ToString() != String.Empty) {
                // Only non-empty strings bound for Xml columns are rewritten; a malformed one
                // throws out of the loop and ends the batch.
                value = RemoveXMLDeclaration((string) value);
              }

              if(!SkipNullFields || value != DBNull.Value) {
                IDataParameter updateParam = null;
                if(specificDBType == null) {
                  updateParam = new System.Data.SqlClient.SqlParameter("@" + infos[j].Name, value);
                }
                else {
                  updateParam = new System.Data.SqlClient.SqlParameter("@" + infos[j].Name, (SqlDbType) specificDBType);
                  updateParam.Value = value;
                }
                updateCmd.Parameters.Add(updateParam);
              }

              // Mirrors GetINSERTStatement's skip rule so the INSERT text and its parameters
              // match.
              if(!NullForIdentitiesFields || !IsIdentity(infos[j])) { //skip identities

                IDataParameter insertParam = null;
                if(specificDBType == null) {
                  insertParam = new System.Data.SqlClient.SqlParameter("@" + infos[j].Name, value);
                }
                else {
                  insertParam = new System.Data.SqlClient.SqlParameter("@" + infos[j].Name, (SqlDbType) specificDBType);
                  insertParam.Value = value;
                }

                insertCmd.Parameters.Add(insertParam);
              }

              // Key values also go to whereCmd, whose count query matches on the key columns.
              KeyFieldAttribute[] attrs = (KeyFieldAttribute[]) infos[j].GetCustomAttributes(typeof(KeyFieldAttribute), false);
              if(attrs != null && attrs.Length > 0) {
                IDataParameter whereParam = null;
                if(specificDBType == null) {
                  whereParam = new System.Data.SqlClient.SqlParameter("@" + infos[j].Name, value);
                }
                else {
                  whereParam = new System.Data.SqlClient.SqlParameter("@" + infos[j].Name, (SqlDbType) specificDBType);
                  whereParam.Value = value;
                }

                whereCmd.Parameters.Add(whereParam);
              }
            }

            // The row is not executed; the message names the first null field found.
            if(invalidRow) {
              InvalidRows.Add(currObject);
              ErrorsDescriptions.Add(String.Format("Field '{0}' has NULL value but it does not support by '{1}' data type", fieldNull, TypeOfValues));
            }

            else {
              //fill straight sql statements
              switch(Action) {
                // Statement text is built only after the parameters exist, since
                // GetUPDATEStatement reads them from updateCmd.
                case DBAction.Insert:
                  insertCmd.CommandText = GetINSERTStatement(infos, table);

                  if(IsInfoEnabled) {
                    LogInfo(data, insertCmd.CommandText);
                  }
                  break;

                case DBAction.Update:
                  updateCmd.CommandText = GetUPDATEStatement(infos, table, updateCmd);

                  if(IsInfoEnabled) {
                    LogInfo(data, updateCmd.CommandText);
                  }
                  break;

                case DBAction.InsertUpdate:
                  insertCmd.CommandText = GetINSERTStatement(infos, table);
                  updateCmd.CommandText = GetUPDATEStatement(infos, table, updateCmd);
                  whereCmd.CommandText = GetSELECTStatement(infos, table);

                  if(IsInfoEnabled) {
                    LogInfo(data, insertCmd.CommandText);
                    LogInfo(data, updateCmd.CommandText);
                    LogInfo(data, whereCmd.CommandText);
                  }
                  break;
              }

              //execute parameterized queries
              try {
                switch(Action) {
                  case DBAction.Insert:
                    if(IsInfoEnabled) {
                      LogInfo(data, "insertCmd params: " + insertCmd.Parameters.Count + " (" + insertCmd.CommandText + ")");
                      foreach(IDataParameter param1 in insertCmd.Parameters) {
                        LogInfo(data, param1.ParameterName + " = '" + param1.Value + "'");
                      }
                    }

                    insertCmd.ExecuteNonQuery();
                    break;
                  case DBAction.Update:
                    if(IsInfoEnabled) {
                      LogInfo(data, "updateCmd params: " + updateCmd.Parameters.Count + " (" + updateCmd.CommandText + ")");
                      foreach(IDataParameter param2 in updateCmd.Parameters) {
                        LogInfo(data, param2.ParameterName + " = '" + param2.Value + "'");
                      }
                    }
                    updateCmd.ExecuteNonQuery();

                    break;
                  case DBAction.InsertUpdate:
                    // With an identity key that the insert leaves out, the database supplies the
                    // key, so the row is inserted without the existence check.
                    if(identityProp != null && _NullForIdentitiesFields && IsKey(identityProp)) { //if there's identity key field - insert first
                      if(IsInfoEnabled) {
                        LogInfo(data, "insertCmd params: " + insertCmd.Parameters.Count + " (" + insertCmd.CommandText + ")");
                        foreach(IDataParameter param3 in insertCmd.Parameters) {
                          LogInfo(data, param3.ParameterName + " = '" + param3.Value + "'");
                        }
                      }
                      insertCmd.ExecuteNonQuery();
                    }

                    else {
                      if(IsInfoEnabled) {
                        LogInfo(data, "selectCmd params: " + whereCmd.Parameters.Count + " (" + whereCmd.CommandText + ")");
                        foreach(IDataParameter param4 in whereCmd.Parameters) {
                          LogInfo(data, param4.ParameterName + " = '" + param4.Value + "'");
                        }
                      }
                      // A count above zero means a row with these key values exists, so it is
                      // updated; otherwise it is inserted.
                      if(Convert.ToInt32(whereCmd.ExecuteScalar()) > 0) {//update existing

                        if(IsInfoEnabled) {
                          LogInfo(data, "updateCmd params: " + updateCmd.Parameters.Count + " (" + updateCmd.CommandText + ")");
                          foreach(IDataParameter param5 in updateCmd.Parameters) {
                            LogInfo(data, param5.ParameterName + " = '" + param5.Value + "'");
                          }
                        }

                        updateCmd.ExecuteNonQuery();
                      }

                      else {//insert if row is not exists
                        if(IsInfoEnabled) {
                          LogInfo(data, "insertCmd params: " + insertCmd.Parameters.Count + " (" + insertCmd.CommandText + ")");
                          foreach(IDataParameter param6 in insertCmd.Parameters) {
                            LogInfo(data, param6.ParameterName + " = '" + param6.Value + "'");
                          }
                        }
                        insertCmd.ExecuteNonQuery();

                      }
                    }

                    break;
                }

                // @@Identity returns the last identity value generated on this connection, which
                // then parameterizes the re-read by the identity column.
                if(ReturnRowsAdded && _NullForIdentitiesFields && identityProp != null && Action != DBAction.Update) {
                  IDbCommand identityCmd = conn.CreateCommand();
                  if(transaction != null) {
                    identityCmd.Transaction = transaction;
                  }
                  identityCmd.CommandText = "SELECT @@Identity";
                  object value = identityCmd.ExecuteScalar();
                  identityCmd = conn.CreateCommand();
                  if(transaction != null) {
                    identityCmd.Transaction = transaction;
                  }
                  identityCmd.CommandText = GetSELECTIndexStatement(identityProp, table);

                  object specificDBType = ColumnDefinitionAttribute.GetDbType(identityProp);
                  IDataParameter identityParam = null;
                  if(specificDBType == null) {
                    identityParam = new System.Data.SqlClient.SqlParameter("@" + identityProp.Name, value);
                  }
                  else {
                    identityParam = new System.Data.SqlClient.SqlParameter("@" + identityProp.Name, (SqlDbType) specificDBType);
                    identityParam.Value = value;
                  }

                  identityCmd.Parameters.Add(identityParam);

                  // Each column of the re-read row, except database nulls, is copied onto a new
                  // instance of TypeOfValues.
                  object result = Activator.CreateInstance(TypeOfValues);
                  // The reader must be closed before the next command on this connection, so the
                  // using block closes it also when it throws. Read() is not checked, so a missing
                  // row makes GetOrdinal or IsDBNull throw, and that lands in the row's catch.
                  using(SqlDataReader reader = (SqlDataReader) identityCmd.ExecuteReader()) {
                    reader.Read();

                    foreach(PropertyInfo prop in infos) {
                      string fieldName = GetColumnName(prop);
                      int ordinal = reader.GetOrdinal(fieldName);
                      if(fieldName != null && !reader.IsDBNull(ordinal)) {
                        prop.SetValue(result, reader[ordinal], null);
                      }
                    }

                    addedObjects.Add(result);
                  }
                }

                // Counted only when every statement for the row, and the optional re-read,
                // completed.
                processed++;
              }
              catch(Exception ex) {
                // A rethrown exception passes through the batch catch, which rolls back an owned
                // transaction, and then through the outermost catch.
                if(ThrowOnError) {
                  throw ex;
                }
                if(IsErrorEnabled) {
                  LogError(data, ex);
                }
                // A failed row is recorded, and the loop continues with the next row.
                InvalidRows.Add(currObject);
                ErrorsDescriptions.Add(ex.Message);
              }
            }
          }

          // Commit runs once after all rows, so rows that succeeded are kept even when others
          // failed.
          if(transaction != null) {
            if(needToCommit) {
              transaction.Commit();
            }
          }
        }
        catch(Exception ex) {
          // An owned transaction is rolled back, undoing rows already written in this run; a
          // failing rollback is ignored.
          if(transaction != null) {
            if(needToCommit) {
              try {
                transaction.Rollback();
              }
              catch {
              }
            }
          }

          if(ThrowOnError) {
            throw ex;
          }
          if(IsErrorEnabled) {
            LogError(data, ex);
          }
          // Execution then falls through to write the outputs below, so the error path is taken
          // even when no row was rejected.
          ErrorsDescriptions.Add(ex.Message);
        }
        finally {
          // The transaction is disposed only when this step began it.
          if(transaction != null) {
            if(needToCommit) {
              try {
                transaction.Dispose();
              }
              catch {
              }
            }
          }
          if(conn != null && conn.State == ConnectionState.Open) {
            // The connection is closed only when this step owns the lifetime: it began the
            // transaction, or participation is "supported" and no transaction was supplied.
            // Otherwise it is left open for the shared transaction.
            if(needToCommit || (transaction == null && TransactionConfiguration == TransactionParticipation.TransactionSupported)) {
              conn.Close();
              conn.Dispose();
            }
          }
        }

        // Example: five rows with one null rejection and one failed insert give 3 here, two
        // invalid rows and two messages, and the error path.
        data[ResultVariableName] = processed;
        if(ReturnRowsAdded) {
          data[AddedRowsVariableName] = addedObjects.ToArray(TypeOfValues);
        }

        if(InvalidRows.Count == 0 && ErrorsDescriptions.Count == 0) return DonePath;

        // Both error outputs are written only on the error path.
        data[ErrorDescriptionsVariableName] = (string[]) ErrorsDescriptions.ToArray(typeof(string));
        data[ErrorRowsResultVariableName] = InvalidRows.ToArray(TypeOfValues);

        return DoneWithErrorsPath;
      }
      catch(Exception ex) {
        if(IsErrorEnabled) {
          LogError(data, ex.ToString());
        }
        if(ThrowOnError) {
          throw ex;
        }
        // In the outermost catch only the error outputs are set, with an empty array of
        // TypeOfValues for the rows.
        ErrorsDescriptions.Add(ex.Message);
        data[ErrorDescriptionsVariableName] = (string[]) ErrorsDescriptions.ToArray(typeof(string));
        data[ErrorRowsResultVariableName] = Array.CreateInstance(TypeOfValues, 0);
      }

      return DoneWithErrorsPath;
    }

    /// <summary>
    /// Lists both result paths, in the same order as the constants.
    /// </summary>
    public override string[] GetConnectionPaths() {
      return new string[] { WriteRecordsToEmailServerInfo.DonePath, WriteRecordsToEmailServerInfo.DoneWithErrorsPath };
    }

    /// <summary>
    /// Declares per path the variables Run writes: the count always, the added rows on the done
    /// path when ReturnRowsAdded is set, and both error variables on the error path; returns null
    /// for an empty result name, a null TypeOfValues or an unknown path.
    /// </summary>
    public virtual DataDefinition[] GetAddedData(String path) {
      if(ResultVariableName != null && ResultVariableName != "" && TypeOfValues != null) {

        if(path == DonePath) {
          if(ReturnRowsAdded) {
            return new DataDefinition[] {
              new DataDefinition(ResultVariableName, typeof(int), false),
              new DataDefinition(AddedRowsVariableName, TypeOfValues, true) 
            };
          }
          else {
            return new DataDefinition[] {
              new DataDefinition(ResultVariableName, typeof(int), false),
            };
          }
        }
        else if(path == DoneWithErrorsPath) {
          return new DataDefinition[] {
            new DataDefinition(ResultVariableName, typeof(int), false),
            new DataDefinition(ErrorRowsResultVariableName, TypeOfValues, true),
            new DataDefinition(ErrorDescriptionsVariableName, typeof(string), true)
          };
        }

      }
      return null;
    }
  }
}
