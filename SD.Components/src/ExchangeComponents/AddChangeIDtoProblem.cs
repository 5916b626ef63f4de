/*
 * Links a problem record to a change. It sets the task_id column on rows of the
 * ServiceDeskProblemManagement table whose change_ticket_tracking_id equals a supplied tracking
 * ID, working through a relational mapper exchange. Each of the three inputs is either a literal
 * or a variable resolved against the run's data, and each setter reruns validation. Run resolves
 * the inputs, opens the exchange named by the connection string and issues one update statement.
 * WriteToStream and ReadFromStream persist the same three inputs under fixed keys, so a saved
 * component gets its configuration back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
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

namespace SD.Components.ExchangeComponents
{
    [PropertyPageJoin("Inputs", "Definition", "Message ID")]
    [ComponentCategory("ServiceDesk.Data.Problems")]
    [ServiceContext("ServiceDesk")]
    public class AddChangeIDtoProblem : AbstractSinglePathProcessComponent
    {
        /// <summary>
        /// Starts with a string-typed literal so a new component already has a connection value;
        /// the two ID inputs start null until they are set or read from a stream.
        /// </summary>
        private VariableOrValueDataType _exchangeConnectionString = new VariableOrValueDataType(typeof(string), "lme://server[:port]/queueName");
        private VariableOrValueDataType problemTaskID;
        private VariableOrValueDataType changeTrackingID;


        public AddChangeIDtoProblem()
        {
            
        }

        [ComponentUsage("The message exchange to send this message to.")]
        [VariableType(typeof(string))]
        [Category("Inputs")]
        [PropertyIndex(0)]
        public VariableOrValueDataType ExchangeConnectionString
        {
            get { return _exchangeConnectionString; }
            set
            {
                _exchangeConnectionString = value;
                // Calls IsValid(true) after each assignment so validation runs again with the new
                // input.
                IsValid(true);
            }
        }

        /// <summary>
        /// Its resolved value is what Run writes into task_id; it plays no part in choosing which
        /// rows are updated.
        /// </summary>
        [VariableOrValueNotEmptyRule]
        [VariableType(typeof(string))]
        [Category("Inputs")]
        [PropertyIndex(2)]
        public VariableOrValueDataType ProblemTaskID
        {
            get { return problemTaskID; }
            set
            {
                problemTaskID = value;
                IsValid(true);
            }
        }

        /// <summary>
        /// Its resolved value is compared with change_ticket_tracking_id, so every problem row
        /// carrying that value is updated: zero, one or several rows.
        /// </summary>
        [PropertyIndex(2)]
        [VariableType(typeof(string))]
        [VariableOrValueNotEmptyRule]
        [Category("Inputs")]
        public VariableOrValueDataType ChangeTrackingID
        {
            get { return changeTrackingID; }
            set
            {
                changeTrackingID = value;
                IsValid(true);
            }
        }

        public override void Run(IData data)
        {
            List<ExchangeAttributeQuery> queries = new List<ExchangeAttributeQuery>();

            // GetValue resolves each input against this run's data, so a variable-bound input
            // takes its current value; the cast expects that value to be a string.
            string connectionString = (string)_exchangeConnectionString.GetValue(data); //Exchange Connection String
            string taskID = (string)problemTaskID.GetValue(data);
            string trackingID = (string)changeTrackingID.GetValue(data);

            // The exchange named by the connection string must be a RelationalMapperExchange, or
            // this cast throws InvalidCastException before any update is attempted.
            RelationalMapperExchange exchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange(connectionString);

            // Only task_id is assigned; other columns of the matched rows keep their values.
            FieldSetValue[] fieldValues = new FieldSetValue[] {
                new FieldSetValue("task_id", taskID)
            };

            AndWhereSet whereSet = new AndWhereSet(new WhereCondition[] { 
                new FieldWhereCondition("change_ticket_tracking_id", MessageQueryAttributeQueryType.Equals, trackingID)
            });

            // Nothing here reads back how many rows matched, so a tracking ID that matches no
            // problem still completes normally on the single output path.
            exchange.RunUpdateQuery(new UpdateStatement("ServiceDeskProblemManagement", fieldValues, whereSet));
        }

        public override void WriteToStream(ObjectWriteStream info)
        {
            // Base state is written first, and ReadFromStream also reads the base first; the three
            // key names must stay identical to the ones read back.
            base.WriteToStream(info);

            info.AddValue("_exchangeConnectionString", _exchangeConnectionString);
            info.AddValue("problemTaskID", problemTaskID);
            info.AddValue("changeTrackingID", changeTrackingID);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {

            base.ReadFromStream(info);

            _exchangeConnectionString = (VariableOrValueDataType)info.GetValue("_exchangeConnectionString", typeof(VariableOrValueDataType));
            problemTaskID = (VariableOrValueDataType)info.GetValue("problemTaskID", typeof(VariableOrValueDataType));
            // The generic GetValue overload yields the same type that the two reads above get by
            // casting.
            changeTrackingID = info.GetValue<VariableOrValueDataType>("changeTrackingID");
        }

    }
}
