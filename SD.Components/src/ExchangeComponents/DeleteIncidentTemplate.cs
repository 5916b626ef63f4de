/*
 * Deletes incident template records found by their primary key and reports whether any existed.
 * Run reads the template id and the exchange connection string from the process data and selects
 * matching rows from the ServiceDeskIncidentTemplate table through a relational mapper exchange.
 * It then deletes each returned row by its id. The outcome picks one of two outgoing paths, Found
 * or Not Found. ReadFromStream and WriteToStream persist the two inputs under the same fixed keys.
 */
using System;
using System.Data;
using LogicBase.Core.Data;
using DataTypes = LogicBase.Core.Data.DataTypes;
using LogicBase.Framework;
using LogicBase.Core;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Messaging;
using LogicBase.Core.PropertySheets;
using Brareza.ServiceDesk.Data;
using System.Collections.Generic;
using SD.Components.DB;

using LogicBase.Core.Messaging.Implementations;


namespace SD.Components.ExchangeComponents
{
    [ComponentCategory("ServiceDesk.Data.Incident")]
    [ServiceContext("ServiceDesk")]
    [PropertyPageJoin("Inputs", new string[] { "Definition", "Message ID" })]
    public class DeleteIncidentTemplate : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {


        // Run returns one of these path names, and they must match the strings GetConnectionPaths
        // lists, because the returned string selects the outgoing connection.
        private const string OBJECT_EXISTS_PATH = "Found";
        private const string OBJECT_DOES_NOT_EXISTS_PATH = "Not Found";

        DataTypes.VariableOrValueDataType _exchangeConnectionString = new DataTypes.VariableOrValueDataType(typeof(string), "lme://server[:port]/queueName");
        [VariableType(typeof(string))]
        [ComponentUsage("The message exchange to send this message to.")]
        [System.ComponentModel.Category("Inputs")]
        [PropertyIndex(0)]
        public DataTypes.VariableOrValueDataType ExchangeConnectionString
        {
            get { return this._exchangeConnectionString; }
            set { this._exchangeConnectionString = value; IsValid(true); }
        }

        // Run casts its value to string and compares it for equality with the template id column,
        // so a variable holding another type fails at that cast.
        DataTypes.VariableOrValueDataType templateToDelete = new DataTypes.VariableOrValueDataType(typeof(string), "");
        [System.ComponentModel.Category("Inputs")]
        [PropertyIndex(0)]
        [VariableType(typeof(string))]
        [ComponentUsage("Guid (PrimaryKeyID) of template to remove")]
        public DataTypes.VariableOrValueDataType TemplateToDelete
        {
            get { return templateToDelete; }
            set { templateToDelete = value; }
        }



        public override string[] GetConnectionPaths()
        {
            return new string[] { OBJECT_EXISTS_PATH, OBJECT_DOES_NOT_EXISTS_PATH };
        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);

            this._exchangeConnectionString = stream.GetValue<DataTypes.VariableOrValueDataType>("exchangeConnectionString");
            this.templateToDelete = stream.GetValue<DataTypes.VariableOrValueDataType>("templateToDelete");
        }

        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);

            stream.AddValue("exchangeConnectionString", this.ExchangeConnectionString);
            stream.AddValue("templateToDelete", this.templateToDelete);
        }

        // Returns an empty array for every path, so downstream components see no new variables
        // from this one.
        public DataDefinition[] GetAddedData(string path)
        {
            return new DataDefinition[] { };
        }

        public override string Run(IData data)
        {
            WhereCondition[] conditions = 
            {
                new LogicBase.Core.Messaging.Implementations.FieldWhereCondition("ServiceDeskIncidentTemplate_id", MessageQueryAttributeQueryType.Equals, (string)templateToDelete.GetValue(data))
            };
            AndWhereSet WSet = new AndWhereSet(conditions);
            List<string> fields = new List<string>(IncidentTemplateResult.Fields);
            // The select asks for the columns listed in IncidentTemplateResult.Fields, and each
            // returned row is later wrapped in an IncidentTemplateResult to get the id passed to
            // DeleteObject.
            SimpleSelectStatement SelectStatement = new SimpleSelectStatement("ServiceDeskIncidentTemplate", new AbstractWhereSet[] { WSet }, fields);
            try
            {
                // The exchange must be a relational mapper exchange; any other exchange type from
                // the factory fails this cast with an InvalidCastException before a query runs.
                RelationalMapperExchange Exchange = (LogicBase.Core.Messaging.Implementations.RelationalMapperExchange)MessageExchangeFactory.GetExchange((string)_exchangeConnectionString.GetValue(data));
                SimpleSelectStatementQuery query = new SimpleSelectStatementQuery();
                query.Statement = (ReturnSetSQLStatement)SelectStatement;
                Message[] messages = Exchange.Get(query);
                // The query result arrives as a DataSet in the first message's payload, and only
                // the first table of that DataSet is read.
                DataSet ds = (DataSet)messages[0].PayLoad;
                if (ds.Tables[0].Rows.Count > 0)
                {
                    IncidentTemplateResult tmpResult = new IncidentTemplateResult();
                    // Every matching row is deleted, not just one. If two rows come back, two
                    // DeleteObject calls run and the method returns Found. With zero rows nothing
                    // is deleted and Not Found is returned.
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        tmpResult = new IncidentTemplateResult(ds.Tables[0].Rows[i]);
                        Exchange.DeleteObject(typeof(IncidentTemplate), tmpResult.ServiceDeskIncidentTemplate_id);
                    }
                    return OBJECT_EXISTS_PATH;
                }
                return OBJECT_DOES_NOT_EXISTS_PATH;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

    }
}
