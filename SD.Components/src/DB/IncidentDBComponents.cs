using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel.Design;
using System.Drawing.Design;
using LogicBase.Core;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Exceptions;
using LogicBase.Core.Licensing.New.Attributes;
using System.Xml.Serialization;
using LogicBase.Core.Data;
using LogicBase.Core.Messaging;
using LogicBase.Core.Messaging.Implementations;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.DataPickers;
using LogicBase.Framework;


namespace SD.Components.DB
{
    /// <summary>
    /// Static versions of the incident components ( you don't have to create an instance of the component to call these ones )
    /// </summary>
    public class IncidentDBComponents
    {
        /// <summary>
        /// Dates are passed through as strings; the range is half-open, including firstDate and
        /// excluding lastDate, so consecutive ranges do not overlap.
        /// </summary>
        public static IncidentSearchResult[] GetIncidentSubmittedByDateRange( string exchangeQueueName, string firstDate, string lastDate )
        {
            //Create the Logic Base Criteria for Searching on the Created Date Between our Two Dates
            var criteria = new AndWhereSet(
                new FieldWhereCondition("date_created", MessageQueryAttributeQueryType.GreaterThanEquals, firstDate),
                new FieldWhereCondition("date_created", MessageQueryAttributeQueryType.LessThan , lastDate));

            //Create the Column List for Our Select Statement
            var selectList = new List<string>(IncidentSearchResult.Fields);

            //Create an Instance of Select Statement We Can Pass to the Exchange
            var simpleStatement = new SimpleSelectStatement("ServiceDeskIncidentManagement", new AbstractWhereSet[] { criteria }, selectList); //selectList of fields

            try
            {
                //Call the appropriate Message Exchange (SQL Server Message Exchange or Local Memory Exchange)
                var relDataStore = (RelationalMapperExchange)MessageExchangeFactory.GetExchange(exchangeQueueName);

                //Create The Request (This can support other style Queries AS WELL)
                var request = new SimpleSelectStatementQuery(simpleStatement);

                //Get the results
                Message[] results = relDataStore.Get(request);

                //create the associated datatable
                var returnData = (DataSet)results[0].PayLoad;

                //Create the Data Reader
                var reader = returnData.CreateDataReader();

                //Make sure We Got Some Rows
                if (!reader.HasRows)
                {
                    // Callers must handle null here rather than an empty array when nothing
                    // matches.
                    return null; //No Results!
                }

                var returnResults = new List<IncidentSearchResult>();

                while (reader.Read())
                {
                    //Use the Build From Data Reader Method to get an Instance 

                    var result = IncidentSearchResult.BuildFromDataReader(reader);
                    returnResults.Add(result); //add to the results
                }

                return returnResults.ToArray();
            }
            catch (Exception ex)
            {
                // Rethrowing with "throw ex" resets the stack trace to this method.
                throw ex;
            }
        }
    }
}
