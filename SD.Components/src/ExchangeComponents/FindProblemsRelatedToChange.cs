/*
 * Finds the problems linked to a change and branches on whether there are any. Run selects the
 * ProblemSearchResult.Fields columns from ServiceDeskProblemManagement rows whose
 * change_ticket_tracking_id equals the resolved change tracking ID. It wraps each returned row in
 * a ProblemSearchResult and stores the array under the configured result variable. Run,
 * GetConnectionPaths and GetAddedData share the two path names, so the designer and the runtime
 * agree on the outputs and on which path adds data. The stream methods persist the connection, the
 * tracking ID and the result variable name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Drawing.Design;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Messaging;
using LogicBase.Framework;
using LogicBase.Core.Messaging.Implementations;
using SD.Components.DB;
using System.Data;

namespace SD.Components.ExchangeComponents
{
    [PropertyPageJoin("Inputs", "Definition", "Message ID")]
    [ComponentCategory("ServiceDesk.Data.Problems")]
    [ServiceContext("ServiceDesk")]
    public class FindProblemsRelatedToChange : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        /// <summary>
        /// These path strings are both the branch labels returned by Run and the keys tested in
        /// GetAddedData; a change to one must keep all three methods in step.
        /// </summary>
        private static string PATH_FOUND = "Data Found";
        private static string PATH_NONE_FOUND = "Data Not Found";

        /// <summary>
        /// Starts as a string-typed literal; the tracking-ID input and the result name stay null
        /// until configured or read from a stream.
        /// </summary>
        private VariableOrValueDataType _exchangeConnectionString = new VariableOrValueDataType(typeof(string), "lme://server[:port]/queueName");

        private VariableOrValueDataType changeProcessTrackingID;
        private string resultName;


        public FindProblemsRelatedToChange()
        {
            
        }
        
        [ComponentUsage("The message exchange to send this message to.")]
        [PropertyIndex(0)]
        [Category("Inputs")]
        [VariableType(typeof(string))]
        public VariableOrValueDataType ExchangeConnectionString
        {
            get { return _exchangeConnectionString; }
            set
            {
                _exchangeConnectionString = value;
                IsValid(true);
            }
        }

        /// <summary>
        /// Its resolved value is matched against change_ticket_tracking_id on problem rows, so all
        /// problems tied to that change come back.
        /// </summary>
        [Category("Inputs")]        
        [VariableType(typeof(string))]
        [PropertyIndex(2)]
        [VariableOrValueNotEmptyRule]
        public VariableOrValueDataType ChangeProcessTrackingID
        {
            get { return changeProcessTrackingID; }
            set
            {
                changeProcessTrackingID = value;
                IsValid(true);
            }
        }


        /// <summary>
        /// Holds only the name of the output variable, set through the variable editor; the setter,
        /// unlike the others, does not rerun validation.
        /// </summary>
        [VariableType(typeof(ProblemSearchResult), true, true)]
        [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        public string ResultName
        {
            get { return resultName; }
            set { resultName = value; }
        }


        public override string Run(IData data)
        {
            List<ExchangeAttributeQuery> queries = new List<ExchangeAttributeQuery>();

            string connectionString = (string)_exchangeConnectionString.GetValue(data); //Exchange Connection String
            string trackingID = (string)changeProcessTrackingID.GetValue(data);

            // Throws InvalidCastException if the exchange for this connection string is not a
            // RelationalMapperExchange.
            RelationalMapperExchange exchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange(connectionString);

            // Copies the column list so the statement gets its own list built from
            // ProblemSearchResult.Fields.
            List<string> fields = new List<string>(ProblemSearchResult.Fields);
            
            AndWhereSet whereSet = new AndWhereSet(new WhereCondition[] { 
                new FieldWhereCondition("change_ticket_tracking_id", MessageQueryAttributeQueryType.Equals, trackingID)
            });

            // One AND set holding one equality condition, so rows must match the change tracking
            // ID exactly.
            SimpleSelectStatement command = new SimpleSelectStatement("ServiceDeskProblemManagement", new AbstractWhereSet[] { whereSet }, fields);


            DataSet ds = exchange.RunQuery(command);

            // Every level is checked so that a null result, a DataSet with no tables, or a first
            // table with no rows all go to the not-found path; for example, one table with zero
            // rows returns "Data Not Found" and leaves the result variable unset.
            if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows != null && ds.Tables[0].Rows.Count > 0)
            {
                List<ProblemSearchResult> problems = new List<ProblemSearchResult>();
                // Only the first table is read; each of its rows becomes one ProblemSearchResult,
                // in the order the exchange returned them.
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    problems.Add(new ProblemSearchResult(row));
                }
                // Writes an array even when just one row matched, under the name in resultName.
                data[resultName] = problems.ToArray();
                return PATH_FOUND;
            }
            else
                return PATH_NONE_FOUND;

        }

        /// <summary>
        /// The path set offered to the designer must contain exactly the strings Run can return.
        /// </summary>
        public override string[] GetConnectionPaths()
        {
            return new string[] { PATH_FOUND, PATH_NONE_FOUND };
        }

        #region IMultiPathDataAdded Members

        /// <summary>
        /// Only "Data Found" declares new data, because only that branch writes resultName; it
        /// passes true as the third argument, where GetProblemByTrackingID passes false for its
        /// single object.
        /// </summary>
        public DataDefinition[] GetAddedData(string path)
        {
            if (PATH_FOUND == path)
            {
                return new DataDefinition[] { new DataDefinition(resultName, typeof(ProblemSearchResult), true) };
            }
            else
                return new DataDefinition[0];
        }

        #endregion

        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);

            info.AddValue("_exchangeConnectionString", _exchangeConnectionString);
            info.AddValue("changeProcessTrackingID", changeProcessTrackingID);
            info.AddValue("resultName", resultName);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);

            _exchangeConnectionString = (VariableOrValueDataType)info.GetValue("_exchangeConnectionString", typeof(VariableOrValueDataType));
            changeProcessTrackingID = (VariableOrValueDataType)info.GetValue("changeProcessTrackingID", typeof(VariableOrValueDataType));
            // The result name is read back with GetString, matching the plain string written by
            // WriteToStream.
            resultName = (string)info.GetString("resultName");

            
        }
    }
}
