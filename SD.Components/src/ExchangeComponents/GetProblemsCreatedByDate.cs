/*
 * Finds problem records whose date_created lies within an inclusive date range and stores them in
 * a process variable. Run resolves the queue name and both dates from the process data and formats
 * the dates as strings. It then calls the nested static query helper and stores the array it
 * returns under ResultVariableName. The helper builds a two-condition AND select over the problem
 * management table, sends it through a relational mapper exchange, and turns each row of the first
 * returned message's DataSet into a ProblemSearchResult. The stored result picks the outgoing
 * path: Done when there are rows; for a null result, NoResult or a thrown exception, depending on
 * MethodCanReturnNull.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Globalization;
using Brareza.ServiceDesk.Data;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.PropertySheets;
using LogicBase.Framework;
using SD.Components.DB;
using LogicBase.Core.Design.Components;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Messaging.Implementations;
using LogicBase.Core.Messaging;



namespace SD.Components.ExchangeComponents
{
    #region Components

    [PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
    [ServiceContext("ServiceDesk")]
    [ComponentCategory("ServiceDesk.Data.Problems")]
    [Serializable]
    public class GetProblemsCreatedByDate : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        // Run returns these strings as path names, so they must match the names GetConnectionPaths
        // reports and the path GetAddedData checks.
        public const string DonePath = "Done";
        public const string NoResultPath = "NoResult";

        public class ProblemDBComponents
        {
            /// <summary>
            /// Returns null, not an empty array, when the query finds no rows, and Run relies on
            /// that null to choose NoResult. It expects the exchange to answer with at least one
            /// message whose payload is a DataSet; the index and cast below throw otherwise.
            /// </summary>
            public static ProblemSearchResult[] GetProblemsSubmittedByDateRange(string exchangeQueueName, string firstDate, string lastDate)
            {
                //create sql
                var firstDateCondition = new FieldWhereCondition("date_created", MessageQueryAttributeQueryType.GreaterThanOrEquals, firstDate);
                // Both bounds are inclusive and passed as strings. Run formats them in the
                // invariant sortable format, so the comparison does not depend on the current
                // culture's date format.
                var lastDateCondition = new FieldWhereCondition("date_created", MessageQueryAttributeQueryType.LessThanOrEquals, lastDate);
             
                // Both conditions must hold, so a row matches only when firstDate <= date_created
                // <= lastDate. If firstDate is later than lastDate, nothing matches and the method
                // returns null.
                var i = new AndWhereSet(firstDateCondition, lastDateCondition);
                // The selected columns come from ProblemSearchResult.Fields, copied into a new
                // list that is handed to the statement.
                var fields = new List<string>(ProblemSearchResult.Fields);
                var statement = new SimpleSelectStatement("ServiceDeskProblemManagement", new[] { i }, fields);

                try
                {
                    // The cast requires the queue name to resolve to a relational mapper exchange;
                    // any other exchange type raises InvalidCastException here.
                    RelationalMapperExchange exchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange(exchangeQueueName);
                    Message[] messages = exchange.Get(new SimpleSelectStatementQuery(statement));

                    // Only the first message is read, and its payload must be the DataSet that
                    // holds the query result.
                    DataSet results = (DataSet)messages[0].PayLoad;
                    DataTableReader reader = results.CreateDataReader();

                    // An empty result gives null here, which Run maps to the NoResult path or to
                    // an error.
                    if (!reader.HasRows)
                        return null;

                    List<ProblemSearchResult> problems = new List<ProblemSearchResult>();
                    while (reader.Read())
                    {
                        ProblemSearchResult r = ProblemSearchResult.BuildFromDataReader(reader);
                        problems.Add(r);
                    }

                    return problems.ToArray();

                }
                catch (Exception ex) {
                    throw ex;
                }
            }
        }

        #region vars
        // When false, Done is the only path and Run treats a null result as an error.
        private bool _canReturnNull = false;
        // These inputs may hold a literal value or name a process variable, and Run resolves them
        // against the process data. The casts in Run require DateTime values for both dates and a
        // string for the queue name.
        private VariableOrValueDataType _firstDate = new VariableOrValueDataType(typeof(DateTime));
        private VariableOrValueDataType _lastDate = new VariableOrValueDataType(typeof(DateTime));
        private VariableOrValueDataType _exchangeQueueName = new VariableOrValueDataType(typeof(String));
        
        // out params
        private string _resultName = "ProblemsResults";
        [Category("output")]
        public bool MethodCanReturnNull
        {
            get { return _canReturnNull; }
            set { _canReturnNull = value; }
        }

        [VariableType(typeof(DateTime))]
        [Category("input")]
        public VariableOrValueDataType firstDate
        {
            get
            {
                return _firstDate;
            }
            set
            {
                _firstDate = value;
                // Each setter re-runs validation, so the validation state follows every property
                // change.
                IsValid(true);
            }
        }
        [VariableType(typeof(DateTime))]
        [Category("input")]
        public VariableOrValueDataType lastDate
        {
            get
            {
                return _lastDate; 
            }
            set
            {
                _lastDate = value; 
                IsValid(true);
            }
        }
        [Category("input")]
        [VariableType(typeof(string))]
        public VariableOrValueDataType exchangeQueueName
        {
            get
            {
                return _exchangeQueueName;
            }
            set
            {
                _exchangeQueueName = value;
                IsValid(true);
            }
        }
        // Names the process variable that receives the ProblemSearchResult array; GetAddedData
        // declares it only for the Done path.
        [Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Category("output")]
        [VariableType(typeof(ProblemSearchResult), true, true)]
       
        public string ResultVariableName
        {
            get
            {
                return _resultName;
            }
            set
            {
                _resultName = value;
                IsValid(true);
            }
        }
        #endregion


        #region Overrides

        // Only the queue name is validated here; the two date inputs are not checked.
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList list = new InvalidReasonsList();

            // check params
            if (!exchangeQueueName.IsFilledIn()) list.Add(new InvalidReason(this, "exchangeQueueName must be filled in", BreakLevel.Moderate, "exchangeQueueName"));
            return list.GetInvalidReasons();
        }

        // These key names must match the ones ReadFromStream reads, or saved settings will not
        // load back into the right fields.
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_canReturnNull", _canReturnNull);
            stream.AddValue("_firstDate", _firstDate);
            stream.AddValue("_lastDate", _lastDate);
            stream.AddValue("_exchangeQueueName", _exchangeQueueName);
            
            // out params
            stream.AddValue("_resultName", _resultName);
        }

        // Reads the same five keys that WriteToStream writes, after the base class has read its
        // own values.
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            _canReturnNull = stream.GetBoolean("_canReturnNull");
            _firstDate = (VariableOrValueDataType)stream.GetValue("_firstDate", typeof(VariableOrValueDataType));
            _lastDate = (VariableOrValueDataType)stream.GetValue("_lastDate", typeof(VariableOrValueDataType));
            _exchangeQueueName = (VariableOrValueDataType)stream.GetValue("_exchangeQueueName", typeof(VariableOrValueDataType));

            // out params
            _resultName = stream.GetString("_resultName");
        }

        // NoResult is offered only when MethodCanReturnNull is set, which matches the paths Run
        // can actually return.
        public override string[] GetConnectionPaths()
        {
            if (MethodCanReturnNull)
                return new string[] { DonePath, NoResultPath };
            else
                return new string[] { DonePath };
        }

        public override string Run(IData data)
        {
            try
            { 
                //fetch input paramas
                string exchangeConnectionString = (string)exchangeQueueName.GetValue(data);
                DateTime firstDateVal = (DateTime)firstDate.GetValue(data);
                DateTime lastDateVal = (DateTime)lastDate.GetValue(data);
               

                //build params
                string resultsVarName = this.ResultVariableName;
                // The "s" format produces yyyy-MM-ddTHH:mm:ss, so the time of day on lastDate is
                // part of the upper bound. A lastDate at midnight therefore excludes records
                // created later that same day.
                data[resultsVarName] = ProblemDBComponents.GetProblemsSubmittedByDateRange(exchangeConnectionString, firstDateVal.ToString("s", CultureInfo.InvariantCulture), lastDateVal.ToString("s", CultureInfo.InvariantCulture));
                       
                // With MethodCanReturnNull set, a null result is left in the variable and Run
                // takes NoResult.
                if (data[resultsVarName] == null && MethodCanReturnNull)
                {
                    return NoResultPath;
                }
                // If null results are not allowed, Run logs the error when error logging is
                // enabled and then throws. The catch below also logs the message at debug level
                // before rethrowing.
                if (data[resultsVarName] == null && !MethodCanReturnNull)
                {
                    Exception e = new Exception("Null return is not allowed");
                    if (this.IsErrorEnabled) this.LogError(data, e);
                    throw e;
                }
                
                return DonePath;

            }
            catch (Exception exc)
            {
                this.LogDebug(data, exc.Message);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        #endregion

        #region IDataProducer Members

        // Only Done declares the result variable, as an array of ProblemSearchResult; NoResult
        // declares nothing, because the variable is null on that path.
        public DataDefinition[] GetAddedData(string path)
        {
            System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition> defs = new System.Collections.Generic.List<LogicBase.Core.Data.DataDefinition>();
            if (!String.IsNullOrEmpty(ResultVariableName) && path == DonePath) defs.Add(new LogicBase.Core.Data.DataDefinition(ResultVariableName, typeof(ProblemSearchResult), true));
            return defs.ToArray();
        }

        #endregion
    }


    #endregion
}
