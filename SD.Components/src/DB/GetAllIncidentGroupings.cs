using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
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
    [PropertyPageJoin("Inputs", new[] { "Definition", "Message ID" })]
    [ComponentCategory("ServiceDesk.Data.Incidents")]
    [ServiceContext("ServiceDesk")]
    public class GetAllIncidentGroupings : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        #region Private Fields
        private const string OBJECT_EXISTS_PATH = "Found";
        private const string OBJECT_DOES_NOT_EXISTS_PATH = "Not Found";
        #endregion

        #region Properties
        private VariableOrValueDataType _exchangeConnectionString = new VariableOrValueDataType(typeof(string), "lme://server[:port]/queueName");
        [ComponentUsage("The message exchange to send this message to.")]
        [VariableType(typeof(string))]
        [PropertyIndex(0)]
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

        private string _resultObjectVariable;
        [Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Category("Outputs")]
        [VariableType(typeof(string), true, true)]
        public string ResultObjectVariable
        {
            get
            {
                return _resultObjectVariable;
            }
            set
            {
                _resultObjectVariable = value;
                IsValid(true);
            }
        }
        #endregion

        #region Object Overrides
        /// <summary>
        /// Gets the connection paths for this component. Connection paths are the named branching points for this
        /// component.
        /// </summary>
        /// <returns>Returns an array of strings that represent the branching point names.</returns>
        public override string[] GetConnectionPaths()
        {
            return new string[] { OBJECT_EXISTS_PATH, OBJECT_DOES_NOT_EXISTS_PATH };
        }

        /// <summary>
        /// Runs this component using the supplied data.
        /// </summary>
        /// <param name="data">The data to be used to by this component when it runs.</param>
        /// <returns>Returns the name of the connection path to follow.</returns>
        public override string Run(IData data)
        {
            string connectionString = (string)this._exchangeConnectionString.GetValue(data);
            IMessageExchange exchange = MessageExchangeFactory.GetExchange(connectionString);

            List<string> fields = new List<string>(1);
            fields.Add("incident_grouping");

            // No where set, so every incident row is scanned; Distinct reduces the output to
            // unique groupings.
            SimpleSelectStatement statement = new SimpleSelectStatement("ServiceDeskIncidentManagement", (AbstractWhereSet[])null, fields);
            statement.Distinct = true;

            DataSet ds = ( (RelationalMapperExchange)exchange ).RunQuery(statement);

            List<string> values = new List<string>();

            // Assumes the query returns at least one table.
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                // Null groupings are dropped, so a table holding only nulls takes the not-found
                // path.
                if (row[0] != null && !row[0].Equals(DBNull.Value))
                {
                    // The direct cast requires incident_grouping to be stored as a string.
                    values.Add((string)row[0]);
                }
            }

            if (values.Count > 0)
            {
                // Writes a string array; GetAddedData declares the variable as a collection of
                // strings to match.
                data[_resultObjectVariable] = values.ToArray();

                return OBJECT_EXISTS_PATH;
            }
            return OBJECT_DOES_NOT_EXISTS_PATH;
        }
        #endregion

        #region Persistence
        /// <summary>
        /// Writes the state of this component to the supplied ObjectWriteStream.
        /// </summary>
        /// <param name="info">The ObjectWriteStream that will hold the state of this component.</param>
        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("_exchangeConnectionString", _exchangeConnectionString);
            info.AddValue("_resultObjectVariable", _resultObjectVariable);
        }

        /// <summary>
        /// Reads the state of this component from the supplied ObjectReadStream.
        /// </summary>
        /// <param name="info">The ObjectReadStream containing the state of this component.</param>
        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);
            _exchangeConnectionString = (VariableOrValueDataType)info.GetValue("_exchangeConnectionString", typeof(VariableOrValueDataType));
            // Saved state must contain this key; it has no fallback when missing.
            _resultObjectVariable = info.GetString("_resultObjectVariable");
        }


        #endregion

        #region IMultiPathDataAdded Members

        public DataDefinition[] GetAddedData(string path)
        {
            // No data is declared when the variable name is empty, even on the found path.
            if (path == OBJECT_EXISTS_PATH
                && !string.IsNullOrEmpty(ResultObjectVariable))
            {
                return new DataDefinition[] { new DataDefinition(ResultObjectVariable, typeof(string), true) };
            }

            return new DataDefinition[0];
        }

        #endregion
    }
}
