/*
 * Deletes every row of the ServiceDeskRoutingRules table through a relational-mapper message
 * exchange and reports whether there was anything to delete. The exchange is found from a
 * connection string that is set in the designer and saved under the key
 * "exchangeConnectionString". Run selects the rows, deletes each one by its id, and returns the
 * name of one of the two paths from GetConnectionPaths. The component declares no output variables
 * on either path.
 */
using System;
using System.Collections.Generic;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Ensemble;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using System.ComponentModel;
using System.Drawing.Design;

using LogicBase.Framework;

using LogicBase.Core.Licensing.New.Attributes;
using System.Web.UI;
using LogicBase.Core.Messaging;
using LogicBase.Core.Messaging.Implementations;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Core.Utilities;
using LogicBase.Core.PropertySheets;
using LogicBase.Framework.Messaging;
using LogicBase.Components.Email;
using LogicBase.Components.Email.Queue;
using System.ComponentModel.Design;
using System.EnterpriseServices;
namespace SD.Components.ExchangeComponents
{
    [PropertyPageJoin("Inputs", "Definition", "Message ID")]
    [ServiceContext("ServiceDesk")]
    [ComponentCategory("ServiceDesk.Data.Routing Rules")]
    public class DeleteRoutingRules : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        /// <summary>
        /// The default is only a pattern-shaped string. At run time the resolved value goes to
        /// MessageExchangeFactory, and the result is cast to RelationalMapperExchange, so a
        /// connection string that resolves to any other exchange type throws InvalidCastException.
        /// </summary>
        private LogicBase.Core.Data.DataTypes.VariableOrValueDataType _exchangeConnectionString = new LogicBase.Core.Data.DataTypes.VariableOrValueDataType(typeof(string), "lme://server[:port]/queueName");
        [Category("Inputs")]
        [PropertyIndex(0)]
        [ComponentUsage(@"The message exchange to send this message to.")]
        [VariableType(typeof(string))]
        public VariableOrValueDataType ExchangeConnectionString
        {
            get { return _exchangeConnectionString; }
            set { _exchangeConnectionString = value; this.IsValid(true);}
        }
        private const string OBJECT_EXISTS_PATH = "Found";
        private const string OBJECT_DOES_NOT_EXISTS_PATH = "Not Found";
        /// <summary>
        /// Both names returned here must match the strings Run returns, because the host routes on
        /// that returned text.
        /// </summary>
        public override string[] GetConnectionPaths()
        {
            return new string[] { OBJECT_EXISTS_PATH, OBJECT_DOES_NOT_EXISTS_PATH };
        }
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            // Read with no ContainsValue check, so the key must be present in the stream; it
            // always is when the stream was written by WriteToStream.
            _exchangeConnectionString = stream.GetValue<VariableOrValueDataType>("exchangeConnectionString");
        }
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("exchangeConnectionString", _exchangeConnectionString);
        }

        /// <summary>
        /// Returns an empty array for both "Found" and "Not Found", so nothing downstream can read
        /// deleted ids or counts.
        /// </summary>
        public DataDefinition[] GetAddedData(string path)
        {
            return new DataDefinition[0];
        }

        public override string Run(IData data)
        {

            List<SD.Components.DB.GetRoutingRulesResult> routingRules = new List<SD.Components.DB.GetRoutingRulesResult>();
            //Get all rows
            AndWhereSet wSet = new AndWhereSet(new FieldWhereCondition("CategoryName", MessageQueryAttributeQueryType.Like, "%"));
            List<string> fields = new List<string>();
            // Selects every column that GetRoutingRulesResult knows how to read, so the row
            // constructor below finds the fields it maps.
            fields.AddRange(SD.Components.DB.GetRoutingRulesResult.Fields);
            SimpleSelectStatement stmt = new SimpleSelectStatement("ServiceDeskRoutingRules", wSet, fields);
            try
            {
                RelationalMapperExchange exchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange((string)_exchangeConnectionString.GetValue(data));
                SimpleSelectStatementQuery query = new SimpleSelectStatementQuery();
                query.Statement = stmt;
                Message[] messages = exchange.Get(query);
                // The first message's payload is taken as a DataSet, and only its first table is
                // used.
                System.Data.DataSet ds = (System.Data.DataSet)messages[0].PayLoad;
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DB.GetRoutingRulesResult routingRule = new SD.Components.DB.GetRoutingRulesResult();
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        // Each row is mapped to a fresh result object only to get its
                        // ServiceDeskRoutingRulesId, which DeleteObject then uses as the key for
                        // RoutingRulesORM.
                        routingRule = new SD.Components.DB.GetRoutingRulesResult(ds.Tables[0].Rows[i]);
                        exchange.DeleteObject(typeof(SD.DataTypesCore.Data.RoutingRules.RoutingRulesORM), routingRule.ServiceDeskRoutingRulesId);
                    }
                    // Reached only after the loop has deleted every row. For example, with three
                    // rows, three deletes run and then "Found" is returned. If any delete throws,
                    // the exception leaves Run and no path is returned.
                    return OBJECT_EXISTS_PATH;
                }
                else
                {
                    // An empty table means nothing was deleted.
                    return OBJECT_DOES_NOT_EXISTS_PATH;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
