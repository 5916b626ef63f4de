/*
 * Deletes every row that a select on the ServiceDeskCategoryMapping table returns, and reports by
 * exit path whether there were any. Run evaluates ExchangeConnectionString against the process
 * data and opens a RelationalMapperExchange through MessageExchangeFactory. It runs one
 * SimpleSelectStatement, then deletes each returned row by its id as a CategoryMappingORM object.
 * ReadFromStream and WriteToStream persist only the connection string, under one shared key, and
 * GetAddedData adds no variables on either path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Messaging;
using LogicBase.Core.Messaging.Implementations;
using LogicBase.Core.PropertySheets;
using SD.Components.DB;
using System.ComponentModel;
using SD.DataTypesCore.Data.RoutingRules;

namespace SD.Components.ExchangeComponents
{
    [ComponentCategory("ServiceDesk.Data.Routing Rules")]
    [ServiceContext("ServiceDesk")]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Inputs", new string[] { "Definition", "Message ID" })]
    public class DeleteCategoryMappings : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        #region Properties

        // Evaluated once per Run against the process data; the resulting string goes to
        // MessageExchangeFactory.GetExchange, and the exchange it names must be a
        // RelationalMapperExchange or the cast in Run throws InvalidCastException.
        [Category("Inputs")]
        [LogicBase.Core.PropertySheets.PropertyIndex(0)]
        [ComponentUsage("The message exchange to send this message to.")]
        [VariableType(typeof(string))]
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
        private VariableOrValueDataType _exchangeConnectionString = new VariableOrValueDataType(typeof(string), "lme://server[:port]/queueName");

        #endregion

        #region Run

        const string OBJECT_EXISTS_PATH = "Found";
        const string OBJECT_DOES_NOT_EXISTS_PATH = "Not Found";

        // These two names are the only values Run returns, so each must stay equal to a constant
        // used there.
        public override string[] GetConnectionPaths()
        {
            return new string[] { OBJECT_EXISTS_PATH, OBJECT_DOES_NOT_EXISTS_PATH };
        }


        #endregion


        #region Stream

        /// <summary>
        /// Reads the data from this stream
        /// </summary>
        /// <param name="stream"><see cref="ObjectReadStream"/> to read the data from</param>
        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream)
        {
            base.ReadFromStream(stream);

            // Reads back the key written by WriteToStream; the two names must stay identical for
            // saved components to reload their connection string.
            _exchangeConnectionString = stream.GetValue<VariableOrValueDataType>("exchangeConnectionString");
        }
        /// <summary>
        /// Writes the data of this object to a stream
        /// </summary>
        /// <param name="stream"><see cref="ObjectWriteStream"/> to write the data to</param>
        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream)
        {
            base.WriteToStream(stream);

            stream.AddValue("exchangeConnectionString", _exchangeConnectionString);
        }

        #endregion

        #region IMultiPathDataAdded Members

        // Returns an empty array for every path, because Run only deletes rows and writes no
        // variables into the process data.
        public DataDefinition[] GetAddedData(string path)
        {           
            return new DataDefinition[] { };
        }

        #endregion

        #region Run

        public override string Run(LogicBase.Core.Data.IData data)
        {
            List<CategoryMappingResult> startProfiles = new List<CategoryMappingResult>();

            // The filter passes "%" as the StartsWith value for CategoryName, and the select
            // returns only the columns listed in CategoryMappingResult.Fields.
            AndWhereSet _whereSet = new AndWhereSet(new WhereCondition[] { new FieldWhereCondition("CategoryName", MessageQueryAttributeQueryType.StartsWith, "%") });
            List<String> fields = new List<string>(CategoryMappingResult.Fields);

            SimpleSelectStatement _getServicePolicyStatement = new SimpleSelectStatement("ServiceDeskCategoryMapping", new AbstractWhereSet[] { _whereSet }, fields);

            try
            {
                RelationalMapperExchange exchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange((string)_exchangeConnectionString.GetValue(data));

                SimpleSelectStatementQuery simpleStatmeneQuery = new SimpleSelectStatementQuery();
                simpleStatmeneQuery.Statement = _getServicePolicyStatement;

                // Only the first returned message is used; its payload must be a DataSet, and only
                // that DataSet's first table is read.
                Message[] vals = exchange.Get(simpleStatmeneQuery);
                DataSet rowSet = ((DataSet)vals[0].PayLoad);

                if (rowSet.Tables[0].Rows.Count > 0)
                {
                    CategoryMappingResult found = new CategoryMappingResult();
                    // Each row is turned into a CategoryMappingResult only to get its
                    // ServiceDeskCategoryMapping_id. Rows are deleted one at a time, so if a
                    // delete throws, Run leaves without an exit path and nothing here restores the
                    // rows already deleted.
                    for (int i = 0; i < rowSet.Tables[0].Rows.Count; i++)
                    {
                        found = new CategoryMappingResult(rowSet.Tables[0].Rows[i]);
                        //delete
                        exchange.DeleteObject(typeof(CategoryMappingORM), found.ServiceDeskCategoryMapping_id);
                    }
                    // Example: three selected rows mean three DeleteObject calls and then Found;
                    // zero rows mean no deletes and Not Found.
                    return OBJECT_EXISTS_PATH;
                }
                else
                {
                    return OBJECT_DOES_NOT_EXISTS_PATH;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion
    }
}
