/*
 * Workflow component that decides whether a ServiceDesk incident is closed by reading its
 * close_code. Run resolves the connection string and the incident tracking ID from the workflow
 * data, then selects close_code from ServiceDeskIncidentManagement where tracking_id matches. It
 * takes the true path only when the first row's close code is a non-empty string, and copies that
 * code into the variable named by ClosedCodeVariableName. An incident that is not found is logged
 * as a warning and, like an empty close code, takes the false path. GetAddedData declares the
 * close-code variable for the true path, and the stream pair persists the three settings.
 */
using System;
using System.ComponentModel;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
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
    /// Calculates if the incident is closed
    /// </summary>
    [PropertyPageJoin("Inputs", new[] { "Outputs", "Definition", "Message ID" })]
    [ServiceContext("ServiceDesk")]
    [ComponentCategory("ServiceDesk.Data.Incidents")]
    public class IsIncidentClosed : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {

        // These names are both the branch labels and the values Run returns. GetAddedData compares
        // against PATH_TRUE, so they must stay identical.
        private static string PATH_TRUE = "true";
        private static string PATH_FALSE = "false";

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

        // Required setting. Run compares its resolved value for exact equality with tracking_id.
        private VariableOrValueDataType incidentTrackingID;
        [VariableOrValueNotEmptyRule]
        [PropertyIndex(2)]
        [Category("Inputs")]
        [VariableType(typeof(string))]
        public VariableOrValueDataType IncidentTrackingID
        {
            get { return incidentTrackingID; }
            set
            {
                incidentTrackingID = value;
                IsValid(true);
            }
        }

        #region parameters to return the close code

        // Defaults to "CloseCode". ReadFromStream keeps this default when a saved component has no
        // value stored under the key.
        private string closedCodeVariableName = "CloseCode";

        /// <summary>
        /// The variable name for the close code
        /// </summary>
        [Category("Outputs")]
        [VariableType(typeof(string), false, true)]
        public string ClosedCodeVariableName
        {
            get { return closedCodeVariableName; }
            set { closedCodeVariableName = value; }
        }

        #endregion

        #region Run
        /// <summary>
        /// Executes the component.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>Returns the true path when the incident is closed, otherwise the false path.</returns>
        public override string Run(IData data)
        {
            string connectionString = (string)this._exchangeConnectionString.GetValue(data);
            string ticketTrackingID = (string)incidentTrackingID.GetValue(data);

            // The cast expects a RelationalMapperExchange; any other exchange type returned by the
            // factory throws InvalidCastException here.
            var exchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange(connectionString);

            var fields = new System.Collections.Generic.List<string>();
            fields.Add("close_code");

            // An exact match on tracking_id; only the close_code column is selected.
            var andSet = new AndWhereSet(new WhereCondition[] { new FieldWhereCondition("tracking_id", MessageQueryAttributeQueryType.Equals, ticketTrackingID) });
            var statement = new SimpleSelectStatement("ServiceDeskIncidentManagement", new AbstractWhereSet[] { andSet }, fields);

            var results = exchange.RunQuery(statement);

            // Only the first row of the first table is used. If several rows share the tracking
            // ID, the rest are ignored.
            if (results.Tables[0].Rows.Count > 0)
            {
                // The as-cast yields null for DBNull or a non-string value, so a NULL close_code
                // counts as not closed, just like an empty one. For example, "Resolved" gives the
                // true path, while NULL or "" gives the false path.
                var closeCode = results.Tables[0].Rows[0][0] as string;
                if (!string.IsNullOrEmpty(closeCode))
                {
                    // The close-code variable is written only on the true path, as GetAddedData
                    // declares.
                    data[closedCodeVariableName] = closeCode;
                    return PATH_TRUE;
                }
                else
                {
                    return PATH_FALSE;
                }
            }
            else
            {
                // By path alone the caller cannot tell a missing incident from an open one; only
                // this warning, which carries the tracking ID, records the difference.
                log.LogWarn(this, "Incident not found when checking to see if incident closed [" + ticketTrackingID + "]. Returning false path.");
                return PATH_FALSE;
            }
        }


        #endregion

        // For the true path, declares the single string Run stores; the false path adds nothing.
        public DataDefinition[] GetAddedData(string path)
        {
            if (path == PATH_TRUE)
            {
                return new DataDefinition[] { new DataDefinition(closedCodeVariableName, typeof(string), false) };
            }
            else
            {
                return new DataDefinition[0];
            }
        }

        #region Object Members

        /// <summary>
        /// Get the connection paths for this AbstractMultiPathProcessComponent.
        /// </summary>
        /// <returns>Returns a string array of this objects path names.</returns>
        public override string[] GetConnectionPaths()
        {
            return new[] { PATH_TRUE, PATH_FALSE };
        }

        #endregion

        #region Persistence Members

        ///<summary>
        ///Provides the immutable object write stream for persistence.
        ///</summary>
        ///<param name="info">The stream to write the instance values to.</param>
        ///<exception cref="LogicBase.Core.SerializationException">Thrown when the object cannot be serialized.</exception>
        public override void WriteToStream(ObjectWriteStream info)
        {
            // Keys must match those read in ReadFromStream, or saved components lose that setting
            // on load.
            base.WriteToStream(info);
            info.AddValue("_exchangeConnectionString", _exchangeConnectionString);
            info.AddValue("incidentTrackingID", incidentTrackingID);
            info.AddValue("closedCodeVariableName", closedCodeVariableName);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);
            _exchangeConnectionString = (VariableOrValueDataType)info.GetValue("_exchangeConnectionString", typeof(VariableOrValueDataType));
            incidentTrackingID = (VariableOrValueDataType)info.GetValue("incidentTrackingID", typeof(VariableOrValueDataType));
            // The guard lets saved components without this key load and keep the "CloseCode"
            // default.
            if (info.ContainsValue("closedCodeVariableName")) closedCodeVariableName = info.GetString("closedCodeVariableName");
        }

        #endregion
    }
}
