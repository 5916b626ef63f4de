/*
 * Finds incidents whose problem_ticket_tracking_id equals a configured problem ID and sends the
 * process down a "Found" or "Not Found" path. Run resolves the problem ID and the exchange
 * connection string against the process data. It builds a one-condition select over the columns in
 * IncidentSearchResult.Fields, sends it to the exchange, and reads the first table of the DataSet
 * in the first returned message. Each row becomes an IncidentSearchResult, and the array is
 * written to the variable named by IncidentListVariableName only when at least one row came back.
 * GetAddedData declares that variable on the Found path alone, and the stream overrides persist
 * the three settings under matching keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Exceptions;
using LogicBase.Core.Licensing;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Logging;
using LogicBase.Core.Messaging;
using LogicBase.Core.Messaging.Implementations;
using LogicBase.Core.PropertySheets;
using LogicBase.Framework;
using LogicBase.Framework.Attributes;
using System.Xml.Serialization;
using System.Data;
using System.ComponentModel.Design;
using LogicBase.Core.DataPickers;
using System.Drawing.Design;

namespace SD.Components.DB
{
    /// <summary>
    ///     <para>Search for Incidents based on their Problem Ticket ID</para>
    /// </summary>
    [ServiceContext("ServiceDesk")]    
    [PropertyPageJoin("Inputs", new[] { "Definition", "Message ID" })]
    [ComponentCategory("ServiceDesk.Data.Incidents")]
    public class FindIncidentsByProblem : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        // These strings are the path names given by GetConnectionPaths, the values Run returns and
        // the value GetAddedData compares against, so every use must stay identical.
        private const string OBJECT_EXISTS_PATH = "Found";
        private const string OBJECT_DOES_NOT_EXISTS_PATH = "Not Found";

        #region Properties

        // Resolved on each run, cast to string and handed to MessageExchangeFactory; the exchange
        // it names must be a RelationalMapperExchange or the cast in Run fails.
        private VariableOrValueDataType _exchangeConnectionString = new VariableOrValueDataType(typeof (string), "lme://server[:port]/queueName");

        [Category( "Inputs" ), VariableType( typeof( string ) )]
        [PropertyIndex(0), ComponentUsage("The message exchange to send this message to.")]
        public VariableOrValueDataType ExchangeConnectionString
        {
            get { return _exchangeConnectionString; }
            // Unlike the problem ID setter, assigning the exchange setting calls IsValid(true)
            // straight away.
            set { _exchangeConnectionString = value; IsValid(true); }
        }

        // Has no default value; its resolved value is the only filter condition, compared with
        // Equal against problem_ticket_tracking_id.
        private VariableOrValueDataType problemTicketTrackingId = new VariableOrValueDataType(typeof(string) );

        [Category( "Inputs" ), VariableType( typeof( string ) )]        
        [PropertyIndex(1), DisplayName("Problem ID")]
        public VariableOrValueDataType ProblemTicketTrackingId
        {
            get { return problemTicketTrackingId ; }
            set { problemTicketTrackingId = value; }
        }

        /// <summary>
        /// VariableName we should place the results ( Null if we shouldn't place it anywhere )
        /// </summary>
        private string incidentListVariableName = "IncidentsFound";

        [Category("Outputs"),
         VariableType(typeof(IncidentSearchResult), true, true), 
         EditorAttribute(typeof (VariableTypeEditor), typeof (UITypeEditor))]
        public string IncidentListVariableName
        {
            get { return incidentListVariableName; }
            set { incidentListVariableName = value; }
        }

        #endregion

        #region Overrides and Implementation

        public override string[] GetConnectionPaths()
        {
            return new[] { OBJECT_EXISTS_PATH, OBJECT_DOES_NOT_EXISTS_PATH };
        }

        // Reads, after the base state, the same three keys that WriteToStream writes, replacing
        // the field defaults with the stored values.
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream( stream );
            _exchangeConnectionString = stream.GetValue<VariableOrValueDataType>("exchangeConnectionString");
            problemTicketTrackingId  = stream.GetValue<VariableOrValueDataType>("problemTicketTrackingId");
            incidentListVariableName = stream.GetValue<string>("incidentListVariableName");
        }

        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream( stream );
            stream.AddValue("exchangeConnectionString", _exchangeConnectionString);
            stream.AddValue("problemTicketTrackingId", problemTicketTrackingId );
            stream.AddValue("incidentListVariableName", incidentListVariableName);
        }


        #region IMultiPathDataAdded Members

        public DataDefinition[] GetAddedData(string path)
        {
            // Only the Found path with a non-empty variable name declares output. For example,
            // path "Not Found", or "Found" with an empty name, both yield an empty array. This
            // matches Run, which writes the variable only just before returning Found.
            if (path == OBJECT_EXISTS_PATH  && !string.IsNullOrEmpty(IncidentListVariableName))
            {
                return new[] {new DataDefinition(IncidentListVariableName, typeof(IncidentSearchResult), true)};
            }

            return new DataDefinition[0];
        }


        #endregion

        // Builds an AND set holding a single equality condition, a select list copied from
        // IncidentSearchResult.Fields and a select statement on the ServiceDeskIncidentManagement
        // table, then queries the exchange with it.
        public override string Run( IData data )
        {
            //storage
            var returnObjects = new List<IncidentSearchResult>();

            //Create the Logic Base Criteria for Searching on the Problem Ticket ID
            var criteria = new AndWhereSet(new FieldWhereCondition("problem_ticket_tracking_id", MessageQueryAttributeQueryType.Equal, problemTicketTrackingId.GetValue(data)));

            //Create the Column List for Our Select Statement
            var selectList = new List<string>(IncidentSearchResult.Fields);

            //Create an Instance of Select Statement We Can Pass to the Exchange
            var simpleStatement = new SimpleSelectStatement("ServiceDeskIncidentManagement", new AbstractWhereSet[] { criteria }, selectList);

            try
            {                
                // The exchange is looked up on every run from the resolved connection string; an
                // exchange of another type makes this cast throw, and that exception leaves Run
                // through the catch below.
                var relDataStore = (RelationalMapperExchange)MessageExchangeFactory.GetExchange((string)this._exchangeConnectionString.GetValue(data));

                //Create The Request (This can support other style Queries AS WELL)
                var request = new SimpleSelectStatementQuery() { Statement = simpleStatement };

                //Get the results
                var results = relDataStore.Get(request);

                //create the associated datatable
                var returnData = (DataSet)results[0].PayLoad;

                //Validity
                if (returnData.Tables[0].Rows.Count > 0)
                {
                    //Convert the datatable to a strongly typed list of objects (we know what the returned columns will be based on our select list)
                    for (int count = 0; count < returnData.Tables[0].Rows.Count; count++)
                    {
                        // Rows are read by index from table 0, and each DataRow goes to the
                        // IncidentSearchResult constructor, which receives the columns named in
                        // the select list.
                        returnObjects.Add(new IncidentSearchResult(returnData.Tables[0].Rows[count]));
                    }

                    //Set the Variable
                    data[this.incidentListVariableName] = returnObjects.ToArray();
                    // For example, three matching rows give a three-element array stored under the
                    // output variable, and Run returns Found.
                    return OBJECT_EXISTS_PATH;
                }
                // With zero rows the output variable is not written, so any value it held earlier
                // in the process stays as it was.
                return OBJECT_DOES_NOT_EXISTS_PATH;
            }
            catch (Exception ex)
            {
                // Exceptions are not mapped to a path; they are rethrown and leave Run.
                throw ex;
            }
        }

        #endregion
    }
}
