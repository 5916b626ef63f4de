/*
 * Reads the rows of the ServiceDeskCategoryMapping table and hands them to the process as an array
 * of CategoryMappingResult. Run evaluates ExchangeConnectionString against the process data, gets
 * a RelationalMapperExchange from MessageExchangeFactory, runs a single select and converts each
 * row of the first result table. When rows exist, the array is stored under the variable named by
 * CategoryMappingListVariableName and Run returns Found. Otherwise it returns Not Found and writes
 * nothing. GetAddedData declares that variable only for the Found path, and the stream methods
 * persist the connection string and the variable name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using System.Linq;
using LogicBase.Core;
using LogicBase.Core.Collections;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Messaging;
using LogicBase.Core.Messaging.Implementations;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities.Collections;
using LogicBase.Framework;
using LogicBase.Components.Default;
using LogicBase.Components.Default.Properties;
using SD.Components.DB;
using Alvovio.ServiceDesk.Legacy.Core.ExchangeComponents;

namespace SD.Components.ExchangeComponents
{
    [ComponentCategory("ServiceDesk.Data.Routing Rules")]
    [ServiceContext("ServiceDesk")]
    [LogicBase.Core.PropertySheets.PropertyPageJoin("Inputs", new string[] { "Definition", "Message ID" })]
    public class GetServiceDeskCategoryMappings : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        #region Properties

        // The value is resolved against the process data in Run and must name an exchange that is
        // a RelationalMapperExchange; any other exchange type makes the cast there throw
        // InvalidCastException.
        [Category("Inputs")]        
        [PropertyIndex(0)]
        [VariableType(typeof(string))]
        [ComponentUsage("The message exchange to send this message to.")]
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


        // Name of the process variable that Run fills with the mapping array. It is set only on
        // the Found path, so a process following Not Found gets no value under this name from this
        // component.
        [Category("Outputs")]
        [VariableType(typeof(SD.Components.DB.CategoryMappingResult), true, true)]
        [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        public string CategoryMappingListVariableName
        {
            get
            {
                return categoryMappingListVariableName;
            }
            set
            {
                categoryMappingListVariableName = value;
            }
        }
        private string categoryMappingListVariableName = "MappingTablesFound";



        #endregion

        #region Run

        const string OBJECT_EXISTS_PATH = "Found";
        const string OBJECT_DOES_NOT_EXISTS_PATH = "Not Found";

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

            _exchangeConnectionString = stream.GetValue<VariableOrValueDataType>("exchangeConnectionString");
            // Both keys are read without a presence check and must match the names used in
            // WriteToStream.
            categoryMappingListVariableName = stream.GetValue<string>("categoryMappingListVariableName");
        }
        /// <summary>
        /// Writes the data of this object to a stream
        /// </summary>
        /// <param name="stream"><see cref="ObjectWriteStream"/> to write the data to</param>
        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream)
        {
            base.WriteToStream(stream);

            stream.AddValue("exchangeConnectionString", _exchangeConnectionString);
            stream.AddValue("categoryMappingListVariableName", categoryMappingListVariableName);
        }

        #endregion

        #region IMultiPathDataAdded Members

        public DataDefinition[] GetAddedData(string path)
        {
            // Mirrors Run: the variable is declared only for Found and only when a name is set, so
            // a Not Found branch is never offered a variable that Run leaves unset.
            if (path == OBJECT_EXISTS_PATH &&
                !String.IsNullOrEmpty(categoryMappingListVariableName))
            {
                DataDefinition[] all;

                all = new DataDefinition[] 
                { 
                    new DataDefinition(categoryMappingListVariableName, typeof(CategoryMappingResult), true)
                };

                return all;
            }
            return new DataDefinition[] { };
        }

        #endregion

        #region Run

        public override string Run(LogicBase.Core.Data.IData data)
        {
            List<CategoryMappingResult> startProfiles = new List<CategoryMappingResult>();

            // The filter passes "%" as the StartsWith value for CategoryName, and only the columns
            // in CategoryMappingResult.Fields are selected.
            AndWhereSet _whereSet = new AndWhereSet(new WhereCondition[] { new FieldWhereCondition("CategoryName", MessageQueryAttributeQueryType.StartsWith, "%") });
            List<String> fields = new List<string>(CategoryMappingResult.Fields);

            SimpleSelectStatement _getServicePolicyStatement = new SimpleSelectStatement("ServiceDeskCategoryMapping", new AbstractWhereSet[] { _whereSet }, fields);

            try
            {
                RelationalMapperExchange exchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange((string)_exchangeConnectionString.GetValue(data));                

                SimpleSelectStatementQuery simpleStatmeneQuery = new SimpleSelectStatementQuery();
                simpleStatmeneQuery.Statement = _getServicePolicyStatement;

                // Only the first returned message is used; its payload must be a DataSet, and only
                // its first table is read.
                Message[] vals = exchange.Get(simpleStatmeneQuery);
                DataSet rowSet = ((DataSet)vals[0].PayLoad);

                if (rowSet.Tables[0].Rows.Count > 0)
                {
                    // Example: a first table with four rows yields a four-element array stored
                    // under the output variable, and then Found is returned.
                    for (int i = 0; i < rowSet.Tables[0].Rows.Count; i++)
                    {
                        startProfiles.Add(new CategoryMappingResult(rowSet.Tables[0].Rows[i]));
                    }

                    // The array stored here has CategoryMappingResult as its element type, the
                    // same type GetAddedData declares for this variable.
                    data[CategoryMappingListVariableName] = startProfiles.ToArray();

                    return OBJECT_EXISTS_PATH;
                }

                else
                {
                    return OBJECT_DOES_NOT_EXISTS_PATH;
                }
            }
            catch(Exception e)
            {
                throw e;
            }
        }
        #endregion
    }
}
