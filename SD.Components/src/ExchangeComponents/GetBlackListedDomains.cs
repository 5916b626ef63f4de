/*
 * Queries a relational-mapper message exchange for rows of the ServiceDeskBlackList table and
 * chooses the workflow path by whether any rows came back. Run resolves the connection string from
 * the process data, gets the exchange from MessageExchangeFactory, sends a
 * SimpleSelectStatementQuery, and turns each row of the first table in the returned DataSet into a
 * BlackListSearchResult. When rows exist, the array is stored under the configured variable and
 * "Found" is returned; otherwise "Not Found" is returned and nothing is written. GetAddedData
 * declares that variable only on "Found", which matches what Run writes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.PropertySheets;
using LogicBase.Framework;
using LogicBase.Core.Utilities;
using LogicBase.Core.Work.Implementation;
using SD.Components.DB;
using LogicBase.Core.Messaging.Implementations;
using LogicBase.Core.Messaging;

namespace SD.Components.ExchangeComponents
{
    /// <summary>
    /// Provides all blacklisted domain names.
    /// Remark: The configured Exchange is a Relational Mapper Exchange
    /// </summary>
    [LogicBase.Core.Licensing.New.Attributes.ServiceContext(LogicBase.Core.Licensing.New.Attributes.ServicesDefinition.ServiceDesk)]
    [ComponentCategory("ServiceDesk.Data.Blacklist")]
    [ComponentName("Get Blacklisted Domains")]
    [PropertyPageJoin("Inputs", "Definition", "Message ID")]
    public class GetBlackListedDomains : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        private VariableOrValueDataType _exchangeConnectionString = new VariableOrValueDataType(typeof(string), "lme://server[:port]/queueName");

        private string blackListedDomainsListVariableName = "BlackListedDomainsFound";

        [PropertyIndex(0)]
        [VariableType(typeof(string))]
        [ComponentUsage("The message exchange to send this message to.")]
        [Category("Inputs")]
        public VariableOrValueDataType ExchangeConnectionString
        {
            get { return _exchangeConnectionString; }
            set
            {
                _exchangeConnectionString = value;
                IsValid(true);
            }
        }

        /// <summary>
        /// Gets or sets the blacklisted domains list variable name
        /// </summary>
        [VariableType(typeof(BlackListSearchResult), true, true)]
        [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        [Category("Outputs")]
        public string BlackListedDomainsListVariableName
        {
            get { return blackListedDomainsListVariableName; }
            set { blackListedDomainsListVariableName = value; }
        }

        /// <summary>
        /// Run returns these names verbatim and GetAddedData compares against them with ==, so they
        /// must stay identical to the entries listed by GetConnectionPaths.
        /// </summary>
        private const string OBJECT_EXISTS_PATH = "Found";
        private const string OBJECT_DOES_NOT_EXISTS_PATH = "Not Found";


        public override string[] GetConnectionPaths()
        {
            return new string[] { OBJECT_EXISTS_PATH, OBJECT_DOES_NOT_EXISTS_PATH };
        }

        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            // These keys must match the ones written in WriteToStream, and base state is read
            // first in the same order it is written.
            _exchangeConnectionString = stream.GetValue<VariableOrValueDataType>("exchangeConnectionString");

            blackListedDomainsListVariableName = stream.GetValue<string>("blackListedDomainsListVariableName");
        }

        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("exchangeConnectionString", _exchangeConnectionString);
            stream.AddValue("blackListedDomainsListVariableName", blackListedDomainsListVariableName);
        }


        #region IMultiPathDataAdded Members

		/// <summary>
        /// Needed to declare output variable <see cref="BlackListedDomainsListVariableName"/> on the found path.
		/// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public DataDefinition[] GetAddedData(string path)
        {
            // Any other path, or an empty variable name, declares nothing, so the Not Found path
            // carries no output variable.
            if ((path == OBJECT_EXISTS_PATH) && !string.IsNullOrEmpty(blackListedDomainsListVariableName))
            {
                return new DataDefinition[]
                       { new DataDefinition(blackListedDomainsListVariableName, typeof(BlackListSearchResult), true)};
            }
            else
                return new DataDefinition[0];
        }

        #endregion

		/// <summary>
		/// Reads all blacklisted domains from the exchange and stores them in the output variable.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
        public override string Run(IData data)
        {
            List<BlackListSearchResult> result = new List<BlackListSearchResult>();
            AndWhereSet conditions
                = new AndWhereSet(new FieldWhereCondition("Domain", MessageQueryAttributeQueryType.Contains, "%"));


            // The selected columns come from BlackListSearchResult.Fields, the same type that
            // later builds each result from a DataRow, so the column list and the row constructor
            // must agree.
            List<string> blacklistColumns =
                                    new List<string>(BlackListSearchResult.Fields);            

            SimpleSelectStatement returnDefStatement =
                        new SimpleSelectStatement("ServiceDeskBlackList", conditions, blacklistColumns);

            try
            {
                // The cast throws InvalidCastException if the connection string resolves to any
                // other kind of exchange.
                RelationalMapperExchange exchange =
                    (RelationalMapperExchange)
                    MessageExchangeFactory.GetExchange(
                        (string)_exchangeConnectionString.GetValue(data));

                SimpleSelectStatementQuery customQuery = new SimpleSelectStatementQuery();
                customQuery.Statement = returnDefStatement;



                Message[] returnedMessages = exchange.Get(customQuery);


                // This assumes the first returned message carries a DataSet payload with at least
                // one table. An empty message array or a different payload type throws here, and
                // the catch below rethrows it.
                System.Data.DataSet filterResult = (System.Data.DataSet)returnedMessages[0].PayLoad;

                // For example, three rows produce a three-element array that is stored in the
                // output variable, and Found is returned. Zero rows return Not Found and leave the
                // variable untouched.
                if (filterResult.Tables[0].Rows.Count > 0)
                {
                    for (int indx = 0; indx < filterResult.Tables[0].Rows.Count; indx++)
                    {
                        result.Add(new BlackListSearchResult(filterResult.Tables[0].Rows[indx]));                       
                    }
                    data[BlackListedDomainsListVariableName] = result.ToArray();
                    return OBJECT_EXISTS_PATH;
                }
                else
                    return OBJECT_DOES_NOT_EXISTS_PATH;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            
        }
    }
}
