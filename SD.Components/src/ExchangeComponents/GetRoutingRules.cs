using System;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;

using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Messaging;
using LogicBase.Core.Messaging.BuiltInSerializers;
using LogicBase.Core.Messaging.Implementations;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.PropertySheets;
using Alvovio.Components.ServiceDesk;
using LogicBase.Framework;


namespace SD.Components.ExchangeComponents
{
    /// <summary>
    /// Get the rules from the exchange
    /// </summary>
    [ComponentCategory("ServiceDesk.Data.Routing Rules")]
    [PropertyPageJoin("Inputs", new string[] { "Definition", "Message ID" })]
    [LogicBase.Core.Licensing.New.Attributes.ServiceContext("ServiceDesk")]
    public class GetRoutingRules : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        // These path names are what GetConnectionPaths returns and what Run returns; renaming one
        // breaks the links saved in existing processes.
        private const string OBJECT_EXISTS_PATH = "Found";
        private const string OBJECT_DOES_NOT_EXISTS_PATH = "Not Found";


        /// <summary>
        /// The exchange connection string.
        /// </summary>
        [ComponentUsage("The message exchange to send this message to.")]
        [PropertyIndex(0)]
        [VariableType(typeof(string))]
        [Category("Inputs")]
        public LogicBase.Core.Data.DataTypes.VariableOrValueDataType ExchangeConnectionString
        {
            get { return _exchangeConnectionString; }
            set
            {
                _exchangeConnectionString = value;
                this.IsValid(true);
            }
        }

        private VariableOrValueDataType _exchangeConnectionString = new VariableOrValueDataType(
                            typeof(string), 
                            "lme://server[:port]/queueName");


        private string routingRulesListVariableName = "RoutingRulesFound";
        
        /// <summary>
        /// Identifies the name of the bag in which the rules found will be placed
        /// </summary>
        [VariableType(typeof(SD.Components.DB.GetRoutingRulesResult), true, true)]
        [Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Category("Outputs")]
        public string RoutingRulesListVariableName
        {
            get { return this.routingRulesListVariableName; }
            set { this.routingRulesListVariableName = value; }
        }

        /// <summary>
        /// Gives a list of valid connection paths.
        /// </summary>
        /// <returns>String list of valid connection paths.</returns>
        public override string[] GetConnectionPaths()
        {
            return new string[] { OBJECT_EXISTS_PATH, OBJECT_DOES_NOT_EXISTS_PATH };
        }
        /// <summary>
        /// Invoked when deserializing a proces.
        /// </summary>
        /// <param name="stream">Information to read for this component.</param>
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            // The read keys must match the ones written in WriteToStream exactly; these keys have
            // no ContainsValue guard, so each must be present in the saved data.
            this._exchangeConnectionString = stream.GetValue<VariableOrValueDataType>("exchangeConnectionString");
            this.routingRulesListVariableName = stream.GetValue<string>("routingRulesListVariableName");
        }
        /// <summary>
        /// Invoked when serializing a proces.
        /// </summary>
        /// <param name="stream">Information to read for this component.</param>
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("exchangeConnectionString", this._exchangeConnectionString);
            stream.AddValue("routingRulesListVariableName", this.routingRulesListVariableName);
        }

        /// <summary>
        /// Gets a list of variables being added as output
        /// </summary>
        /// <param name="path">A path from those returned by GetConnectionPaths()</param>
        /// <returns>A data definition array of variables</returns>
        public DataDefinition[] GetAddedData(string path)
        {
            // The rules variable is declared only on the Found path, because only that path
            // assigns it.
            if (path == OBJECT_EXISTS_PATH && 
                !string.IsNullOrEmpty(this.routingRulesListVariableName))
            {
                return new DataDefinition[] { new DataDefinition(
                    this.routingRulesListVariableName, 
                    typeof(SD.Components.DB.GetRoutingRulesResult),
                    true)}; 
            }
            return new DataDefinition[] { }; 

        }


        /// <summary>
        /// The main action
        /// </summary>
        /// <param name="data">Data that may be used to help in processing</param>
        /// <returns>The correct path to return from</returns>
        public override string Run(LogicBase.Core.Data.IData data)
        {
            List<SD.Components.DB.GetRoutingRulesResult> RulesFound = new List<SD.Components.DB.GetRoutingRulesResult>();

            // Uses the wildcard "%" on CategoryName as the filter, so the query is meant to return
            // every routing rule.
            AndWhereSet whereSet = new AndWhereSet(
                 new FieldWhereCondition("CategoryName",
                    MessageQueryAttributeQueryType.Like, "%"));


            List<string> listOfResultColumns =    new List<string>(SD.Components.DB.GetRoutingRulesResult.Fields);
                

            SimpleSelectStatement stmt = 
                new SimpleSelectStatement("ServiceDeskRoutingRules", 
                    whereSet, listOfResultColumns);

            try
			{
                // The connection string is read per run and may come from a variable; the cast
                // requires the exchange to be a relational mapper exchange.
                RelationalMapperExchange exchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange((string)this._exchangeConnectionString.GetValue(data));

                SimpleSelectStatementQuery selectStmtQuery = new SimpleSelectStatementQuery();

                // Run query
                selectStmtQuery.Statement = stmt;
                Message[] messages = exchange.Get((IExchangeCustomQuery)selectStmtQuery);

                // Only the first message is read, and only its first table; an empty messages
                // array throws here.
                System.Data.DataSet result = (System.Data.DataSet)messages[0].PayLoad;

                // With zero rows, the Not Found path is taken and the output variable is left
                // untouched.
                if (result.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < result.Tables[0].Rows.Count; i++)
                    {
                        RulesFound.Add(new SD.Components.DB.GetRoutingRulesResult(result.Tables[0].Rows[i]));
                    }
                    data[this.RoutingRulesListVariableName] = RulesFound.ToArray();
                    return OBJECT_EXISTS_PATH;
                }
                else
                    return OBJECT_DOES_NOT_EXISTS_PATH;

			}
			catch(Exception ex)
			{
                // Rethrowing with throw ex resets the stack trace to this line.
                throw ex;
			}


        }
    }
}
