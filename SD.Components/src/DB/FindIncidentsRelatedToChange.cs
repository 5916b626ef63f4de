/*
 * Workflow component that finds the ServiceDesk incidents whose change_ticket_tracking_id equals a
 * given change tracking ID and branches on whether any matched. Run resolves the exchange
 * connection string and the tracking ID from the workflow data. It then queries
 * ServiceDeskIncidentManagement for the IncidentSearchResult.Fields columns, wraps each returned
 * row in an IncidentSearchResult and stores the array under ResultName. GetConnectionPaths names
 * the two branches Run can return, and GetAddedData tells the designer that only the found branch
 * adds the result variable. WriteToStream and ReadFromStream persist the three settings under
 * matching keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Messaging;
using LogicBase.Core.Messaging.Implementations;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Util;
using LogicBase.Framework;
using Alvovio.Workflow.Core;
using Alvovio.Workflow.Core.Exceptions;

namespace SD.Components.DB
{
    /// <summary>
    /// Finds the incidents in ServiceDesk related to a change
    /// </summary>
    [PropertyPageJoin("Inputs", new[] { "Definition", "Message ID" })]
    [ServiceContext("ServiceDesk")]
    [ComponentCategory("ServiceDesk.Data.Incidents")]
    public class FindIncidentsRelatedToChange : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        // Run returns this name when at least one row matches. GetConnectionPaths and GetAddedData
        // use the same string, so the three places stay in step.
        private static string PATH_FOUND = "Data Found";
        private static string PATH_NONE_FOUND = "Data Not Found";

        // Holds either a literal connection string or a variable reference, resolved on each run
        // by GetValue. Run casts the resolved value to string.
        private VariableOrValueDataType _exchangeConnectionString = new VariableOrValueDataType(typeof(string), "lme://server[:port]/queueName");
        [PropertyIndex(0)]
        [VariableType(typeof(string))]
        [ComponentUsage("The message exchange to send this message to.")]
        [Category("Inputs")]
        public VariableOrValueDataType ExchangeConnectionString
        {
            get
            {
                return _exchangeConnectionString;
            }
            set
            {
                _exchangeConnectionString = value;
                IsValid(true);
            }
        }
        private VariableOrValueDataType changeProcessTrackingID;
        // Required setting. Run compares its resolved value for exact equality with
        // change_ticket_tracking_id.
        [VariableOrValueNotEmptyRule]
        [PropertyIndex(2)]
        [VariableType(typeof(string))]
        [Category("Inputs")]
        public VariableOrValueDataType ChangeProcessTrackingID
        {
            get { return changeProcessTrackingID; }
            set
            {
                changeProcessTrackingID = value;
                IsValid(true);
            }
        }

        // Name of the workflow variable that receives the IncidentSearchResult array, and only on
        // the found path.
        private string resultName;
        [Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [VariableType(typeof(IncidentSearchResult), true, true)]
        public string ResultName
        {
            get { return resultName; }
            set
            {
                resultName = value;
            }
        }

        #region Run
        public override string Run(IData data)
        {
            string connectionString = (string)this._exchangeConnectionString.GetValue(data);
            string changeTrackingID = (string)changeProcessTrackingID.GetValue(data);

            // The cast expects the factory to return a RelationalMapperExchange for this
            // connection string; any other exchange type throws InvalidCastException here.
            var exchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange(connectionString);

            var fields = new System.Collections.Generic.List<string>(IncidentSearchResult.Fields);

            // A single equality condition. For example, the ID "CH-12" selects only rows whose
            // change_ticket_tracking_id is exactly "CH-12".
            var andSet = new AndWhereSet(new WhereCondition[] { new FieldWhereCondition("change_ticket_tracking_id", MessageQueryAttributeQueryType.Equals, changeTrackingID) });
            var statement = new SimpleSelectStatement("ServiceDeskIncidentManagement", new AbstractWhereSet[] { andSet }, fields);

            var results = exchange.RunQuery(statement);

            // Each link of the result chain is checked. A null DataSet, no tables, or an empty
            // first table all take the not-found path without writing ResultName.
            if (results != null
                && results.Tables != null
                && results.Tables.Count > 0
                && results.Tables[0].Rows != null
                && results.Tables[0].Rows.Count > 0)
            {
                List<IncidentSearchResult> incidents = new List<IncidentSearchResult>();
                // Builds one IncidentSearchResult per row, in the order the query returned the
                // rows.
                foreach (System.Data.DataRow row in results.Tables[0].Rows)
                {
                    incidents.Add(new IncidentSearchResult(row));
                }
                // ResultName is assigned only here, so on the not-found path any earlier value in
                // that variable stays as it was.
                data[resultName] = incidents.ToArray();
                return PATH_FOUND;
            }
            else
            {
                return PATH_NONE_FOUND;
            }
        }

        #endregion

        #region Object Members

        /// <summary>
        /// Get the connection paths for this AbstractMultiPathProcessComponent.
        /// </summary>
        /// <returns>Returns a string array of this objects path names.</returns>
        public override string[] GetConnectionPaths()
        {
            return new[] { PATH_FOUND, PATH_NONE_FOUND };
        }

        #endregion

        // Declares the result variable for the found path only. Any other path string gets an
        // empty array, matching Run, which writes nothing on that branch.
        public DataDefinition[] GetAddedData(string path)
        {
            if (PATH_FOUND == path)
            {
                return new DataDefinition[] { new DataDefinition(resultName, typeof(IncidentSearchResult), true) };
            }
            else
            {
                return new DataDefinition[0];
            }
        }

        #region Persistence Members

        ///<summary>
        ///Provides the immutable object write stream for persistence.
        ///</summary>
        ///<param name="info">The stream to write the instance values to.</param>
        ///<exception cref="LogicBase.Core.SerializationException">Thrown when the object cannot be serialized.</exception>
        public override void WriteToStream(ObjectWriteStream info)
        {
            // The base state is written first, then each setting under a fixed key. ReadFromStream
            // reads the same keys, so a key renamed in one method and not the other leaves that
            // setting unrestored.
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
            resultName = info.GetString("resultName");
        }

        #endregion
    }
}
