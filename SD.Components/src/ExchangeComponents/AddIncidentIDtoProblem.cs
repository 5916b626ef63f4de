/*
 * Links an incident to a problem. It writes a problem tracking ID into the
 * problem_ticket_tracking_id column of ServiceDeskIncidentManagement rows whose tracking_id equals
 * the incident's tracking ID. Run resolves the connection string and both IDs from the run's data,
 * gets a relational mapper exchange and sends one update statement through it. Each property
 * setter reruns validation after storing the new input. The stream methods save and restore the
 * three inputs under fixed key names.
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
    public class AddIncidentIDtoProblem : AbstractSinglePathProcessComponent
    {
        /// <summary>
        /// Starts with a string-typed literal connection value; the two tracking-ID inputs remain
        /// null until configured or read from a stream.
        /// </summary>
        private VariableOrValueDataType _exchangeConnectionString = new VariableOrValueDataType(typeof(string), "lme://server[:port]/queueName");
        private VariableOrValueDataType problemTrackingID;
        private VariableOrValueDataType incidentTrackingID;


        public AddIncidentIDtoProblem()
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
                // Calls IsValid(true) after each assignment so the not-empty rules and other
                // checks run against the new value.
                IsValid(true);
            }
        }

        /// <summary>
        /// Supplies the value stored into the incident's problem_ticket_tracking_id column, not a
        /// match condition.
        /// </summary>
        [VariableType(typeof(string))]
        [VariableOrValueNotEmptyRule]
        [PropertyIndex(2)]
        [Category("Inputs")]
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
        /// Chooses which incident rows change: every row whose tracking_id equals this resolved
        /// value gets the problem ID written.
        /// </summary>
        [VariableOrValueNotEmptyRule]
        [PropertyIndex(2)]
        [VariableType(typeof(string))]
        [Category("Inputs")]
        public VariableOrValueDataType IncidentTrackingID
        {
            get { return incidentTrackingID; }
            set
            {
                incidentTrackingID = value;
                IsValid(true);
            }
        }
        public override void Run(IData data)
        {
            List<ExchangeAttributeQuery> queries = new List<ExchangeAttributeQuery>();

            // Each GetValue resolves a literal or variable against this run's data; the casts
            // expect string values.
            string connectionString = (string)_exchangeConnectionString.GetValue(data); //Exchange Connection String
            string problemID = (string)problemTrackingID.GetValue(data);
            string trackingID = (string)incidentTrackingID.GetValue(data);

            // Throws InvalidCastException if the connection string yields an exchange that is not
            // a RelationalMapperExchange.
            RelationalMapperExchange exchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange(connectionString);
            
            // Overwrites any problem tracking ID the incident already had; for example, an
            // incident linked to one problem and run again with another problem's ID ends up
            // linked only to the second.
            FieldSetValue[] fieldValues = new FieldSetValue[] {
                new FieldSetValue("problem_ticket_tracking_id", problemID)
            };

            AndWhereSet whereSet = new AndWhereSet(new WhereCondition[] { 
                new FieldWhereCondition("tracking_id", MessageQueryAttributeQueryType.Equals, trackingID)
            });

            // The update's row count is not checked, so an unknown incident tracking ID leaves the
            // table unchanged without any error.
            exchange.RunUpdateQuery(new UpdateStatement("ServiceDeskIncidentManagement", fieldValues, whereSet));
        }
        public override void WriteToStream(ObjectWriteStream info)
        {
            // Base state goes first to mirror ReadFromStream; the key strings must match on both
            // sides.
            base.WriteToStream(info);

            info.AddValue("_exchangeConnectionString", _exchangeConnectionString);
            info.AddValue("problemTrackingID", problemTrackingID);
            info.AddValue("incidentTrackingID", incidentTrackingID);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);

            _exchangeConnectionString = (VariableOrValueDataType)info.GetValue("_exchangeConnectionString", typeof(VariableOrValueDataType));
            problemTrackingID = (VariableOrValueDataType)info.GetValue("problemTrackingID", typeof(VariableOrValueDataType));
            // The generic GetValue overload returns the typed value directly, like the cast reads
            // above it.
            incidentTrackingID = info.GetValue<VariableOrValueDataType>("incidentTrackingID");
        }
    }
}
