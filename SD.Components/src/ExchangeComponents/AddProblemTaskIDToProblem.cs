/*
 * Records a task ID on a problem. It updates the task_id column of ServiceDeskProblemManagement
 * rows whose tracking_id equals a given problem tracking ID. Run resolves the connection string
 * and both IDs from the run's data, opens a relational mapper exchange and sends a single update
 * statement. The property setters rerun validation on every change. WriteToStream and
 * ReadFromStream persist the three inputs by name.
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
    public class AddProblemTaskIDToProblem : AbstractSinglePathProcessComponent
    {
        /// <summary>
        /// Holds a string-typed literal from construction; the class declares no constructor, and
        /// the two ID inputs stay null until set or read from a stream.
        /// </summary>
        private VariableOrValueDataType _exchangeConnectionString = new VariableOrValueDataType(typeof(string), "lme://server[:port]/queueName");
        private VariableOrValueDataType problemTrackingID;
        private VariableOrValueDataType problemTaskID;
        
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
                // Calls IsValid(true) after the assignment so validation reruns against the new
                // connection input.
                IsValid(true);
            }
        }
        /// <summary>
        /// Selects the target problem: its resolved value is matched against tracking_id, not
        /// against change_ticket_tracking_id.
        /// </summary>
        [Category("Inputs")]        
        [VariableOrValueNotEmptyRule]
        [VariableType(typeof(string))]
        [PropertyIndex(2)]
        public VariableOrValueDataType ProblemTrackingID
        {
            get { return problemTrackingID; }
            set
            {
                problemTrackingID = value;
                IsValid(true);
            }
        }

        
        /// <summary>
        /// Supplies the value written into task_id on every matched problem row.
        /// </summary>
        [VariableType(typeof(string))]
        [VariableOrValueNotEmptyRule]
        [PropertyIndex(2)]
        [Category("Inputs")]
        public VariableOrValueDataType ProblemTaskID
        {
            get { return problemTaskID; }
            set
            {
                problemTaskID = value;
                IsValid(true);
            }
        }


        public override void Run(IData data)
        {
            List<ExchangeAttributeQuery> queries = new List<ExchangeAttributeQuery>();

            // Inputs resolve per run, so a variable-bound ID reflects the current data; the casts
            // expect strings.
            string connectionString = (string)_exchangeConnectionString.GetValue(data); //Exchange Connection String
            string problemID = (string)problemTrackingID.GetValue(data);
            string taskID = (string)problemTaskID.GetValue(data);


            // The cast needs the exchange behind this connection string to be a
            // RelationalMapperExchange, otherwise it throws InvalidCastException.
            RelationalMapperExchange exchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange(connectionString);

            // Replaces any task_id already stored on the problem rather than adding to it.
            FieldSetValue[] fieldValues = new FieldSetValue[] {
                new FieldSetValue("task_id", taskID)
            };

            AndWhereSet whereSet = new AndWhereSet(new WhereCondition[] { 
                new FieldWhereCondition("tracking_id", MessageQueryAttributeQueryType.Equals, problemID)
            });

            // No result is inspected, so a problem tracking ID that matches no row finishes
            // without error and leaves the table unchanged.
            exchange.RunUpdateQuery(new UpdateStatement("ServiceDeskProblemManagement", fieldValues, whereSet));
        }
        public override void WriteToStream(ObjectWriteStream info)
        {
            // The base state is written before the component's own values, in the same order that
            // ReadFromStream reads it back.
            base.WriteToStream(info);

            info.AddValue("_exchangeConnectionString", _exchangeConnectionString);
            info.AddValue("problemTrackingID", problemTrackingID);
            info.AddValue("problemTaskID", problemTaskID);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {

            base.ReadFromStream(info);

            _exchangeConnectionString = (VariableOrValueDataType)info.GetValue("_exchangeConnectionString", typeof(VariableOrValueDataType));
            problemTrackingID = (VariableOrValueDataType)info.GetValue("problemTrackingID", typeof(VariableOrValueDataType));
            // Reads with the generic overload; the result has the same type as the cast reads
            // above.
            problemTaskID = info.GetValue<VariableOrValueDataType>("problemTaskID");
        }
    }
}
