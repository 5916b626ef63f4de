/*
 * Workflow components that read or update ServiceDesk incident data through a relational-mapper
 * message exchange, which is resolved at run time from a connection string. Two multi-path
 * components query data and send the workflow down "Found" or "Not Found", putting their result
 * into a named data variable. Three single-path components each write one linking column onto the
 * incident-management rows whose tracking_id matches an input. Each Run evaluates its
 * VariableOrValue inputs against the runtime IData and casts the exchange from
 * MessageExchangeFactory to RelationalMapperExchange. Settings persist through paired
 * WriteToStream/ReadFromStream methods whose key names must match exactly.
 */
using Brareza.ServiceDesk.Data;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using DataTypes = LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Messaging;
using LogicBase.Core.Messaging.Implementations;
using LogicBase.Core.PropertySheets;
using LogicBase.Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;

namespace SD.Components.DB
{
  /// <summary>
  /// Looks up ServiceDeskIncident objects whose tracking_id equals TrackingID. Only the first match
  /// is stored in ResultVariable and the component returns "Found"; with no match it returns "Not
  /// Found" and leaves the data unchanged.
  /// </summary>
  [ServiceContext("ServiceDesk")]
  [ComponentCategory("ServiceDesk.Data.Incidents")]
  public class GetIncidentByTrackingID : AbstractMultiPathProcessComponent, IStorable, IMultiPathDataAdded, IMultiPathComponent, IOrchestrationComponent, IValidWithNofication, IValid
  {
    /// <summary>
    /// Holds either a literal or a workflow variable reference; it is evaluated against the current
    /// IData on each Run.
    /// </summary>
    private DataTypes.VariableOrValueDataType _trackingID = new DataTypes.VariableOrValueDataType(typeof (string));
    /// <summary>
    /// Run, GetAddedData and GetConnectionPaths use the literals "Found" and "Not Found" directly,
    /// so those literals must stay identical to these constants and to each other.
    /// </summary>
    private const string OBJECT_EXISTS_PATH = "Found";
    private const string OBJECT_DOES_NOT_EXISTS_PATH = "Not Found";
    /// <summary>
    /// Exposed in the Search category and saved and restored with the other settings.
    /// </summary>
    private MessageQueryType _queryType = MessageQueryType.EqualWhere;
    private DataTypes.VariableOrValueDataType _exchangeConnectionString = new DataTypes.VariableOrValueDataType(typeof (string), (object) "lme://server[:port]/queueName");
    /// <summary>
    /// Name of the data variable that receives the found incident. It is only declared to later
    /// steps on the "Found" path, and only when it is non-empty.
    /// </summary>
    private string _resultVariable;

    [VariableType(typeof (string))]
    [Category("Inputs")]
    public DataTypes.VariableOrValueDataType TrackingID
    {
      get
      {
        return this._trackingID;
      }
      set
      {
        this._trackingID = value;
        // Re-runs validation so a designer sees updated validity as soon as an input changes.
        this.IsValid(true);
      }
    }

    [Category("Search")]
    public MessageQueryType QueryType
    {
      get
      {
        return this._queryType;
      }
      set
      {
        this._queryType = value;
        this.IsValid(true);
      }
    }

    [VariableType(typeof (string))]
    [ComponentUsage("The message exchange to send this message to.")]
    [PropertyIndex(0)]
    [Category("Inputs")]
    public DataTypes.VariableOrValueDataType ExchangeConnectionString
    {
      get
      {
        return this._exchangeConnectionString;
      }
      set
      {
        this._exchangeConnectionString = value;
        this.IsValid(true);
      }
    }

    [Editor(typeof (VariableTypeEditor), typeof (UITypeEditor))]
    [Category("Outputs")]
    [VariableType(typeof (ServiceDeskIncident), false, true)]
    public string ResultVariable
    {
      get
      {
        return this._resultVariable;
      }
      set
      {
        this._resultVariable = value;
        this.IsValid(true);
      }
    }

    public override string Run(IData data)
    {
      // The evaluated value is cast to string, so a variable holding another type throws
      // InvalidCastException here.
      string connectionString = (string) this._exchangeConnectionString.GetValue(data);
      // The exchange must be a RelationalMapperExchange, otherwise the cast throws. The query has
      // a single equality condition on tracking_id, using the evaluated TrackingID value.
      Array objectsWhere = ((RelationalMapperExchange) MessageExchangeFactory.GetExchange(connectionString)).GetObjectsWhere(typeof (ServiceDeskIncident), new WhereCondition[1]
      {
        (WhereCondition) new FieldWhereCondition("tracking_id", MessageQueryAttributeQueryType.EqualWhere, (object) this._trackingID.GetValue(data))
      });
      // A null or empty result both lead to "Not Found". When several incidents share the tracking
      // ID, element 0 is the only one kept.
      if (objectsWhere != null && objectsWhere.Length > 0)
      {
        data[this._resultVariable] = objectsWhere.GetValue(0);
        return "Found";
      }
      return "Not Found";
    }

    /// <summary>
    /// Tells the workflow which variables exist after each outgoing path. Here that is one
    /// non-array ServiceDeskIncident variable on "Found"; every other path, or an empty
    /// ResultVariable, yields an empty array.
    /// </summary>
    public DataDefinition[] GetAddedData(string path)
    {
      if (path == "Found" && !string.IsNullOrEmpty(this.ResultVariable))
        return new DataDefinition[1]
        {
          new DataDefinition(this.ResultVariable, typeof (ServiceDeskIncident), false)
        };
      return new DataDefinition[0];
    }

    /// <summary>
    /// Copies the base reasons into a fresh list, so a null result from the base becomes an empty
    /// array. No extra rules are added.
    /// </summary>
    protected override InvalidReason[] RunValidation()
    {
      InvalidReason[] invalidReasonArray = base.RunValidation();
      List<InvalidReason> list = new List<InvalidReason>();
      if (invalidReasonArray != null)
        list.AddRange((IEnumerable<InvalidReason>) invalidReasonArray);
      return list.ToArray();
    }

    /// <summary>
    /// These two names must match the strings that Run returns, or the returned path has no
    /// connection.
    /// </summary>
    public override string[] GetConnectionPaths()
    {
      return new string[2]
      {
        "Found",
        "Not Found"
      };
    }

    public override void ReadFromStream(ObjectReadStream info)
    {
      base.ReadFromStream(info);
      // Reads by the same key names that WriteToStream writes; renaming a key on one side loses
      // that setting on load.
      this._exchangeConnectionString = info.GetValue<DataTypes.VariableOrValueDataType>("_exchangeConnectionString");
      this._resultVariable = info.GetString("_resultVariable");
      this._queryType = info.GetValue<MessageQueryType>("_queryType");
      this._trackingID = info.GetValue<DataTypes.VariableOrValueDataType>("_trackingID");
    }

    public override void WriteToStream(ObjectWriteStream info)
    {
      base.WriteToStream(info);
      info.AddValue("_exchangeConnectionString", (object) this._exchangeConnectionString);
      info.AddValue("_resultVariable", this._resultVariable);
      info.AddValue("_queryType", (object) this._queryType);
      info.AddValue("_trackingID", (object) this._trackingID);
    }
  }

  /// <summary>
  /// Finds incident IDs linked to a contact whose email equals SubmitterToFind with contact_type
  /// "Submitter". It keeps at most NumberOfIncidentsToFind of them, taken from the end of the query
  /// result, and returns them as a string array.
  /// </summary>
  [ServiceContext("ServiceDesk")]
  [ComponentCategory("ServiceDesk.Data.Incidents")]
  public class GetLastXIncidentsBySubmitter : AbstractMultiPathProcessComponent, IMultiPathDataAdded, IMultiPathComponent, IOrchestrationComponent, IValidWithNofication, IValid
  {
    private DataTypes.VariableOrValueDataType _exchangeConnectionString = new DataTypes.VariableOrValueDataType(typeof (string), (object) "ServiceDeskDatabase");
    private const string OBJECT_EXISTS_PATH = "Found";
    private const string OBJECT_DOES_NOT_EXISTS_PATH = "Not Found";
    /// <summary>
    /// Has no initializer and its setter does not call IsValid. Run calls GetValue on it without a
    /// null check, so it must be set or loaded from the stream before Run.
    /// </summary>
    private DataTypes.VariableOrValueDataType submitter;
    /// <summary>
    /// Optional limit: when null or not filled in, every matched ID is returned.
    /// </summary>
    private DataTypes.VariableOrValueDataType numberOfIncidentsToFind;
    /// <summary>
    /// Receives a string array of incident IDs, matching the array flag passed in GetAddedData.
    /// </summary>
    private string _resultVariable;

    [VariableType(typeof (string))]
    public DataTypes.VariableOrValueDataType SubmitterToFind
    {
      get
      {
        return this.submitter;
      }
      set
      {
        this.submitter = value;
      }
    }

    [VariableType(typeof (int))]
    public DataTypes.VariableOrValueDataType NumberOfIncidentsToFind
    {
      get
      {
        return this.numberOfIncidentsToFind;
      }
      set
      {
        this.numberOfIncidentsToFind = value;
      }
    }

    [PropertyIndex(0)]
    [ComponentUsage("The message exchange to send this message to.")]
    [Category("Inputs")]
    [VariableType(typeof (string))]
    public DataTypes.VariableOrValueDataType ExchangeConnectionString
    {
      get
      {
        return this._exchangeConnectionString;
      }
      set
      {
        this._exchangeConnectionString = value;
        this.IsValid(true);
      }
    }

    [Editor(typeof (VariableTypeEditor), typeof (UITypeEditor))]
    [VariableType(typeof (string), true, true)]
    [Category("Outputs")]
    public string ResultVariable
    {
      get
      {
        return this._resultVariable;
      }
      set
      {
        this._resultVariable = value;
        this.IsValid(true);
      }
    }

    public override string Run(IData data)
    {
      string connectionString = (string) this._exchangeConnectionString.GetValue(data);
      string str = (string) this.submitter.GetValue(data);
      // The join table incident_contact_join (alias icjoin) is the left side of the query.
      JoinSelectStatement.TableDefinition leftTableDefinition = new JoinSelectStatement.TableDefinition("incident_contact_join", "icjoin");
      AndWhereSet andWhereSet = new AndWhereSet(new WhereCondition[1]
      {
        (WhereCondition) new FieldToFieldWhereCondition("icjoin.contact_id", "ic.IncidentContact_id", MessageQueryAttributeQueryType.EqualWhere)
      });
      // Left-joins IncidentContact (alias ic) on icjoin.contact_id = ic.IncidentContact_id. The
      // filters below then refer to ic columns.
      JoinSelectStatement.JoinDefinition joinDefinition = new JoinSelectStatement.JoinDefinition(JoinSelectStatement.JoinType.Left, new JoinSelectStatement.TableDefinition("IncidentContact", "ic"), (AbstractWhereSet) andWhereSet);
      JoinSelectStatement joinSelectStatement = new JoinSelectStatement(leftTableDefinition);
      joinSelectStatement.JoinList.Add(joinDefinition);
      // The evaluated submitter value is compared for equality with ic.emailaddress.
      WhereCondition whereCondition1 = (WhereCondition) new FieldWhereCondition("ic.emailaddress", MessageQueryAttributeQueryType.EqualWhere, (object) str);
      WhereCondition whereCondition2 = (WhereCondition) new FieldWhereCondition("ic.contact_type", MessageQueryAttributeQueryType.EqualWhere, (object) "Submitter");
      // Both conditions go into the same WhereConditions collection of the statement.
      joinSelectStatement.WhereConditions.WhereConditions.Add(whereCondition1);
      joinSelectStatement.WhereConditions.WhereConditions.Add(whereCondition2);
      DataSet dataSet = ((RelationalMapperExchange) MessageExchangeFactory.GetExchange(connectionString)).RunQuery((ReturnSetSQLStatement) joinSelectStatement);
      // The reader walks the DataSet rows in the order the query returned them.
      DataTableReader dataReader = dataSet.CreateDataReader();
      List<string> list = new List<string>();
      while (dataReader.Read())
        list.Add((string) dataReader["incident_id"]);
      // Example: 5 IDs and a limit of 3 give count 3; a limit of 10 gives min(5, 10) = 5; a limit
      // of 0 gives 0, which leads to "Not Found". A negative limit makes count negative, and
      // GetRange then throws ArgumentOutOfRangeException.
      int count = this.numberOfIncidentsToFind != null && this.numberOfIncidentsToFind.IsFilledIn() ? Math.Min(list.Count, Convert.ToInt32(this.numberOfIncidentsToFind.GetValue(data))) : list.Count;
      // Keeps the last count IDs: with 5 IDs and count 3, GetRange(2, 3) keeps indexes 2, 3 and 4
      // in read order.
      list = list.GetRange(list.Count - count, count);
      // Zero rows, or a limit of 0, lead to "Not Found" without writing ResultVariable.
      if (list.Count > 0)
      {
        data[this.ResultVariable] = (object) list.ToArray();
        return "Found";
      }
      return "Not Found";
    }

    /// <summary>
    /// Declares ResultVariable as a string variable with the true flag on "Found" only, and nothing
    /// for any other path or an empty name.
    /// </summary>
    public DataDefinition[] GetAddedData(string path)
    {
      if (path == "Found" && !string.IsNullOrEmpty(this.ResultVariable))
        return new DataDefinition[1]
        {
          new DataDefinition(this.ResultVariable, typeof (string), true)
        };
      return new DataDefinition[0];
    }

    /// <summary>
    /// Passes the base reasons through unchanged, turning a null result into an empty array.
    /// </summary>
    protected override InvalidReason[] RunValidation()
    {
      InvalidReason[] invalidReasonArray = base.RunValidation();
      List<InvalidReason> list = new List<InvalidReason>();
      if (invalidReasonArray != null)
        list.AddRange((IEnumerable<InvalidReason>) invalidReasonArray);
      return list.ToArray();
    }

    /// <summary>
    /// Must list exactly the strings Run can return.
    /// </summary>
    public override string[] GetConnectionPaths()
    {
      return new string[2]
      {
        "Found",
        "Not Found"
      };
    }

    public override void ReadFromStream(ObjectReadStream info)
    {
      base.ReadFromStream(info);
      // The stream keys are not the field names: submitter is stored as "_userToSearchFor" and
      // numberOfIncidentsToFind as "_numberOfIncidents". These must match WriteToStream.
      this._exchangeConnectionString = info.GetValue<DataTypes.VariableOrValueDataType>("_exchangeConnectionString");
      this._resultVariable = info.GetString("_resultVariable");
      this.submitter = info.GetValue<DataTypes.VariableOrValueDataType>("_userToSearchFor");
      this.numberOfIncidentsToFind = info.GetValue<DataTypes.VariableOrValueDataType>("_numberOfIncidents");
    }

    public override void WriteToStream(ObjectWriteStream info)
    {
      base.WriteToStream(info);
      info.AddValue("_exchangeConnectionString", (object) this._exchangeConnectionString);
      info.AddValue("_resultVariable", this._resultVariable);
      info.AddValue("_numberOfIncidents", (object) this.numberOfIncidentsToFind);
      info.AddValue("_userToSearchFor", (object) this.submitter);
    }
  }

  /// <summary>
  /// Writes the evaluated IncidentTaskID into the task_id column of every
  /// ServiceDeskIncidentManagement row whose tracking_id equals IncidentTrackingID. It has a single
  /// outgoing path and produces no data.
  /// </summary>
  [ServiceContext("ServiceDesk")]
  [ComponentCategory("ServiceDesk.Data.Incidents")]
  [PropertyPageJoin("Inputs", new string[] {"Definition", "Message ID"})]
  public class AddIncidentTaskIDToIncident : AbstractSinglePathProcessComponent
  {
    // Has no initializer, and Run dereferences it without a null check, so it must be set or
    // loaded from the stream first. The VariableOrValueNotEmptyRule on the property flags it
    // during validation when left empty.
    private DataTypes.VariableOrValueDataType incidentTrackingID;
    private DataTypes.VariableOrValueDataType incidentTaskID;
    // Passed to MessageExchangeFactory.GetExchange at run time, and the result must be a
    // RelationalMapperExchange.
    private DataTypes.VariableOrValueDataType _exchangeConnectionString = new DataTypes.VariableOrValueDataType(typeof (string), (object) "lme://server[:port]/queueName");

    [PropertyIndex(0)]
    [Category("Inputs")]
    [VariableType(typeof (string))]
    [ComponentUsage("The message exchange to send this message to.")]
    public DataTypes.VariableOrValueDataType ExchangeConnectionString
    {
      get
      {
        return this._exchangeConnectionString;
      }
      set
      {
        this._exchangeConnectionString = value;
        this.IsValid(true);
      }
    }

    [VariableOrValueNotEmptyRule]
    [VariableType(typeof (string))]
    [PropertyIndex(2)]
    [Category("Inputs")]
    public DataTypes.VariableOrValueDataType IncidentTrackingID
    {
      get
      {
        return this.incidentTrackingID;
      }
      set
      {
        this.incidentTrackingID = value;
        this.IsValid(true);
      }
    }

    [PropertyIndex(2)]
    [VariableType(typeof (string))]
    [Category("Inputs")]
    [VariableOrValueNotEmptyRule]
    public DataTypes.VariableOrValueDataType IncidentTaskID
    {
      get
      {
        return this.incidentTaskID;
      }
      set
      {
        this.incidentTaskID = value;
        this.IsValid(true);
      }
    }

    public override void Run(IData data)
    {
      string connectionString = (string) this._exchangeConnectionString.GetValue(data);
      // Both identifiers are cast to string; a variable of another type throws
      // InvalidCastException.
      string str1 = (string) this.incidentTrackingID.GetValue(data);
      string str2 = (string) this.incidentTaskID.GetValue(data);
      RelationalMapperExchange exchange = (RelationalMapperExchange) MessageExchangeFactory.GetExchange(connectionString);
      // task_id is the only column set by the update.
      FieldSetValue[] fieldSetValueArray = new FieldSetValue[1]
      {
        new FieldSetValue("task_id", (object) str2)
      };
      // The match is an equality on tracking_id, so every row sharing that tracking ID receives
      // the same task_id.
      AndWhereSet andWhereSet = new AndWhereSet(new WhereCondition[1]
      {
        (WhereCondition) new FieldWhereCondition("tracking_id", MessageQueryAttributeQueryType.EqualWhere, (object) str1)
      });
      // Builds an UpdateStatement against ServiceDeskIncidentManagement from the set values and
      // the single where set, then runs it without reading any result.
      exchange.RunUpdateQuery((NoReturnSqlStatement) new UpdateStatement("ServiceDeskIncidentManagement", fieldSetValueArray, new AbstractWhereSet[1]
      {
        (AbstractWhereSet) andWhereSet
      }));
    }

    // Key names written here are read back by ReadFromStream and must stay in step with it.
    public override void WriteToStream(ObjectWriteStream info)
    {
      base.WriteToStream(info);
      info.AddValue("_exchangeConnectionString", (object) this._exchangeConnectionString);
      info.AddValue("incidentTrackingID", (object) this.incidentTrackingID);
      info.AddValue("incidentTaskID", (object) this.incidentTaskID);
    }

    // Mixes the non-generic and generic GetValue forms; both read by the same keys that
    // WriteToStream wrote.
    public override void ReadFromStream(ObjectReadStream info)
    {
      base.ReadFromStream(info);
      this._exchangeConnectionString = (DataTypes.VariableOrValueDataType) info.GetValue("_exchangeConnectionString", typeof (DataTypes.VariableOrValueDataType));
      this.incidentTrackingID = (DataTypes.VariableOrValueDataType) info.GetValue("incidentTrackingID", typeof (DataTypes.VariableOrValueDataType));
      this.incidentTaskID = info.GetValue<DataTypes.VariableOrValueDataType>("incidentTaskID");
    }
  }

  /// <summary>
  /// Writes the evaluated ChangeTrackingID into change_ticket_tracking_id on every
  /// ServiceDeskIncidentManagement row whose tracking_id equals IncidentTrackingID. It has one
  /// outgoing path and adds no data.
  /// </summary>
  [PropertyPageJoin("Inputs", new string[] {"Definition", "Message ID"})]
  [ComponentCategory("ServiceDesk.Data.Incidents")]
  [ServiceContext("ServiceDesk")]
  public class AddChangeIDtoIncident : AbstractSinglePathProcessComponent
  {
    // Has no initializer, and Run dereferences it directly, so it must be set or loaded first; the
    // not-empty rule on the property flags it during validation.
    private DataTypes.VariableOrValueDataType incidentTrackingID;
    private DataTypes.VariableOrValueDataType changeTrackingID;
    private DataTypes.VariableOrValueDataType _exchangeConnectionString = new DataTypes.VariableOrValueDataType(typeof (string), (object) "lme://server[:port]/queueName");

    [VariableType(typeof (string))]
    [Category("Inputs")]
    [PropertyIndex(0)]
    [ComponentUsage("The message exchange to send this message to.")]
    public DataTypes.VariableOrValueDataType ExchangeConnectionString
    {
      get
      {
        return this._exchangeConnectionString;
      }
      set
      {
        this._exchangeConnectionString = value;
        this.IsValid(true);
      }
    }

    [PropertyIndex(2)]
    [Category("Inputs")]
    [VariableType(typeof (string))]
    [VariableOrValueNotEmptyRule]
    public DataTypes.VariableOrValueDataType IncidentTrackingID
    {
      get
      {
        return this.incidentTrackingID;
      }
      set
      {
        this.incidentTrackingID = value;
        this.IsValid(true);
      }
    }

    [VariableType(typeof (string))]
    [VariableOrValueNotEmptyRule]
    [Category("Inputs")]
    [PropertyIndex(2)]
    public DataTypes.VariableOrValueDataType ChangeTrackingID
    {
      get
      {
        return this.changeTrackingID;
      }
      set
      {
        this.changeTrackingID = value;
        this.IsValid(true);
      }
    }

    public override void Run(IData data)
    {
      string connectionString = (string) this._exchangeConnectionString.GetValue(data);
      string str1 = (string) this.incidentTrackingID.GetValue(data);
      string str2 = (string) this.changeTrackingID.GetValue(data);
      RelationalMapperExchange exchange = (RelationalMapperExchange) MessageExchangeFactory.GetExchange(connectionString);
      // change_ticket_tracking_id is the only column changed; the evaluated change tracking ID is
      // written as-is.
      FieldSetValue[] fieldSetValueArray = new FieldSetValue[1]
      {
        new FieldSetValue("change_ticket_tracking_id", (object) str2)
      };
      // Equality on tracking_id selects the rows to update; all rows sharing that value are
      // changed.
      AndWhereSet andWhereSet = new AndWhereSet(new WhereCondition[1]
      {
        (WhereCondition) new FieldWhereCondition("tracking_id", MessageQueryAttributeQueryType.EqualWhere, (object) str1)
      });
      // Runs the update as a statement with no returned rows.
      exchange.RunUpdateQuery((NoReturnSqlStatement) new UpdateStatement("ServiceDeskIncidentManagement", fieldSetValueArray, new AbstractWhereSet[1]
      {
        (AbstractWhereSet) andWhereSet
      }));
    }

    public override void WriteToStream(ObjectWriteStream info)
    {
      base.WriteToStream(info);
      info.AddValue("_exchangeConnectionString", (object) this._exchangeConnectionString);
      info.AddValue("incidentTrackingID", (object) this.incidentTrackingID);
      info.AddValue("changeTrackingID", (object) this.changeTrackingID);
    }

    // Keys must match those written in WriteToStream, including "changeTrackingID".
    public override void ReadFromStream(ObjectReadStream info)
    {
      base.ReadFromStream(info);
      this._exchangeConnectionString = (DataTypes.VariableOrValueDataType) info.GetValue("_exchangeConnectionString", typeof (DataTypes.VariableOrValueDataType));
      this.incidentTrackingID = (DataTypes.VariableOrValueDataType) info.GetValue("incidentTrackingID", typeof (DataTypes.VariableOrValueDataType));
      this.changeTrackingID = info.GetValue<DataTypes.VariableOrValueDataType>("changeTrackingID");
    }
  }

  /// <summary>
  /// Writes the evaluated ProblemTrackingID into problem_ticket_tracking_id on every
  /// ServiceDeskIncidentManagement row whose tracking_id equals IncidentTrackingID. It has one
  /// outgoing path and adds no data.
  /// </summary>
  [ComponentCategory("ServiceDesk.Data.Incidents")]
  [PropertyPageJoin("Inputs", new string[] {"Definition", "Message ID"})]
  [ServiceContext("ServiceDesk")]
  public class AddProblemIDToIncident : AbstractSinglePathProcessComponent
  {
    // Has no initializer, and Run dereferences it directly, so it must be set or loaded before
    // Run; the not-empty rule on the property flags it during validation.
    private DataTypes.VariableOrValueDataType incidentTrackingID;
    private DataTypes.VariableOrValueDataType problemTrackingID;
    private DataTypes.VariableOrValueDataType _exchangeConnectionString = new DataTypes.VariableOrValueDataType(typeof (string), (object) "lme://server[:port]/queueName");

    [VariableType(typeof (string))]
    [Category("Inputs")]
    [ComponentUsage("The message exchange to send this message to.")]
    [PropertyIndex(0)]
    public DataTypes.VariableOrValueDataType ExchangeConnectionString
    {
      get
      {
        return this._exchangeConnectionString;
      }
      set
      {
        this._exchangeConnectionString = value;
        this.IsValid(true);
      }
    }

    [VariableType(typeof (string))]
    [Category("Inputs")]
    [PropertyIndex(2)]
    [VariableOrValueNotEmptyRule]
    public DataTypes.VariableOrValueDataType IncidentTrackingID
    {
      get
      {
        return this.incidentTrackingID;
      }
      set
      {
        this.incidentTrackingID = value;
        this.IsValid(true);
      }
    }

    [VariableOrValueNotEmptyRule]
    [Category("Inputs")]
    [PropertyIndex(2)]
    [VariableType(typeof (string))]
    public DataTypes.VariableOrValueDataType ProblemTrackingID
    {
      get
      {
        return this.problemTrackingID;
      }
      set
      {
        this.problemTrackingID = value;
        this.IsValid(true);
      }
    }

    public override void Run(IData data)
    {
      string connectionString = (string) this._exchangeConnectionString.GetValue(data);
      string str1 = (string) this.incidentTrackingID.GetValue(data);
      string str2 = (string) this.problemTrackingID.GetValue(data);
      RelationalMapperExchange exchange = (RelationalMapperExchange) MessageExchangeFactory.GetExchange(connectionString);
      // problem_ticket_tracking_id is the only column set; the value is the evaluated problem
      // tracking ID string.
      FieldSetValue[] fieldSetValueArray = new FieldSetValue[1]
      {
        new FieldSetValue("problem_ticket_tracking_id", (object) str2)
      };
      AndWhereSet andWhereSet = new AndWhereSet(new WhereCondition[1]
      {
        (WhereCondition) new FieldWhereCondition("tracking_id", MessageQueryAttributeQueryType.EqualWhere, (object) str1)
      });
      // Sends the update through the exchange; no rows are returned and no outcome is checked.
      exchange.RunUpdateQuery((NoReturnSqlStatement) new UpdateStatement("ServiceDeskIncidentManagement", fieldSetValueArray, new AbstractWhereSet[1]
      {
        (AbstractWhereSet) andWhereSet
      }));
    }

    public override void WriteToStream(ObjectWriteStream info)
    {
      base.WriteToStream(info);
      info.AddValue("_exchangeConnectionString", (object) this._exchangeConnectionString);
      info.AddValue("incidentTrackingID", (object) this.incidentTrackingID);
      info.AddValue("problemTrackingID", (object) this.problemTrackingID);
    }

    // Reads back the three keys written by WriteToStream; a renamed key on either side leaves that
    // field unset after loading.
    public override void ReadFromStream(ObjectReadStream info)
    {
      base.ReadFromStream(info);
      this._exchangeConnectionString = (DataTypes.VariableOrValueDataType) info.GetValue("_exchangeConnectionString", typeof (DataTypes.VariableOrValueDataType));
      this.incidentTrackingID = (DataTypes.VariableOrValueDataType) info.GetValue("incidentTrackingID", typeof (DataTypes.VariableOrValueDataType));
      this.problemTrackingID = info.GetValue<DataTypes.VariableOrValueDataType>("problemTrackingID");
    }
  }
}
