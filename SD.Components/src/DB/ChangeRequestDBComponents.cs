/*
 * Static data-access helpers for the ServiceDeskChangeManagement table, each reaching the database
 * through a RelationalMapperExchange looked up by queue name. The read methods build a
 * SimpleSelectStatement over ChangeRequestSearchResult.Fields with one AND-ed where set and run it
 * through exchange.Get. They then take the DataSet payload of the first returned message and map
 * rows with ChangeRequestSearchResult.BuildFromDataReader. Single-record lookups map the first
 * row, list lookups map every row, and all the reads return null rather than an empty result when
 * nothing matches. The one write method updates a single column, matched by tracking id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using LogicBase.Core.Messaging;
using LogicBase.Core.Messaging.Implementations;
using SD.Core.Security;

namespace SD.Components.DB
{
    public class ChangeRequestDBComponents
    {
        /// <summary>
        /// Looks up one change request by change_request_id; if several rows match, only the first
        /// row the reader yields is mapped and the rest are ignored.
        /// </summary>
        public static ChangeRequestSearchResult GetChangeRequestById(string exchangeQueueName, string changeRequestId)
        {
            AndWhereSet cond1 = new AndWhereSet(new FieldWhereCondition("change_request_id", MessageQueryAttributeQueryType.Equals, changeRequestId));
            List<string> fields = new List<string>(ChangeRequestSearchResult.Fields);

            SimpleSelectStatement st = new SimpleSelectStatement("ServiceDeskChangeManagement", new AbstractWhereSet[] { cond1 }, fields);
            try
            {
                // The cast assumes the named exchange is a RelationalMapperExchange; any other
                // exchange type makes it throw InvalidCastException.
                RelationalMapperExchange exchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange(exchangeQueueName);
                Message[] result = exchange.Get(new SimpleSelectStatementQuery(st));
                // Expects at least one message whose payload is a DataSet; an empty result array
                // makes the index throw, and a different payload type makes the cast throw.
                DataSet dataSet = (DataSet)result[0].PayLoad;
                DataTableReader reader = dataSet.CreateDataReader();
                // A missing record yields null, so callers must check for null rather than expect
                // an exception.
                if (!reader.HasRows)
                    return null;

                // Read moves onto the first row, which BuildFromDataReader then maps column by
                // column.
                reader.Read();
                return ChangeRequestSearchResult.BuildFromDataReader(reader);

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Same lookup as GetChangeRequestById, but matched on ticket_id instead of
        /// change_request_id.
        /// </summary>
        public static ChangeRequestSearchResult GetChangeRequestByTicketId(string exchangeQueueName, string ticketId)
        {
            AndWhereSet cond1 = new AndWhereSet(new FieldWhereCondition("ticket_id", MessageQueryAttributeQueryType.Equals, ticketId));
            List<string> fields = new List<string>(ChangeRequestSearchResult.Fields);

            SimpleSelectStatement st = new SimpleSelectStatement("ServiceDeskChangeManagement", new AbstractWhereSet[] { cond1 }, fields);
            try
            {
                RelationalMapperExchange exchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange(exchangeQueueName);
                Message[] result = exchange.Get(new SimpleSelectStatementQuery(st));
                DataSet dataSet = (DataSet)result[0].PayLoad;
                DataTableReader reader = dataSet.CreateDataReader();
                if (!reader.HasRows)
                    return null;

                reader.Read();
                return ChangeRequestSearchResult.BuildFromDataReader(reader);

            }
            catch (Exception e)
            {
                throw e;
            }

        }
        
        public static ChangeRequestSearchResult[] GetChangeRequestsNotCompleted(string exchangeQueueName)
        {
            List<string> fields = new List<string>(ChangeRequestSearchResult.Fields);

            // false.ToString() produces the text "False", so change_done is compared against that
            // string value.
            AndWhereSet cond1 = new AndWhereSet(new FieldWhereCondition("change_done", MessageQueryAttributeQueryType.Equals, false.ToString()));
            SimpleSelectStatement st = new SimpleSelectStatement("ServiceDeskChangeManagement", new AbstractWhereSet[] { cond1 }, fields);
            try
            {
                RelationalMapperExchange exchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange(exchangeQueueName);
                Message[] result = exchange.Get(new SimpleSelectStatementQuery(st));
                DataSet dataSet = (DataSet)result[0].PayLoad;
                DataTableReader reader = dataSet.CreateDataReader();
                // Returns null rather than an empty array when no open change request exists.
                if (!reader.HasRows)
                    return null;



                List<ChangeRequestSearchResult> ret = new List<ChangeRequestSearchResult>();
                // Each row becomes one result, kept in the order the exchange returned them.
                while (reader.Read())
                {
                    ChangeRequestSearchResult current = ChangeRequestSearchResult.BuildFromDataReader(reader);
                    ret.Add(current);
                }
                return ret.ToArray();

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Writes changeTaskId into task_idof_implementation_action on every row whose tracking_id
        /// equals changeRequestWorkflowId. Nothing is read back, so the caller learns neither
        /// whether a row matched nor how many were changed.
        /// </summary>
        public static void AddChangeTaskIdToChange(string exchangeQueueName, string changeTaskId, string changeRequestWorkflowId)
        {

            try
            {
                RelationalMapperExchange exchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange(exchangeQueueName);
                FieldSetValue[] values = new FieldSetValue[]
                                             {
                                                 new FieldSetValue("task_idof_implementation_action", changeTaskId)                                                 
                                             };


                AndWhereSet cond1 = new AndWhereSet(new FieldWhereCondition("tracking_id", MessageQueryAttributeQueryType.Equals, changeRequestWorkflowId));

                
                exchange.RunUpdateQuery(new UpdateStatement("ServiceDeskChangeManagement", values, new AbstractWhereSet[] { cond1 }));
                
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        public static ChangeRequestSearchResult[] GetChangeRequestsByDateCompleted(string exchangeQueueName, string firstDate, string lastDate)
        {
            List<string> fields = new List<string>(ChangeRequestSearchResult.Fields);

            // Both conditions sit in one AndWhereSet, giving a range inclusive at both ends: a row
            // matches when implementation_end_date is at least firstDate and at most lastDate. The
            // bounds are passed on as the strings given.
            AndWhereSet cond1 = new AndWhereSet(new FieldWhereCondition("implementation_end_date", MessageQueryAttributeQueryType.MoreEqualsThan, firstDate), new FieldWhereCondition("implementation_end_date", MessageQueryAttributeQueryType.LessEqualsThan, lastDate));
            SimpleSelectStatement st = new SimpleSelectStatement("ServiceDeskChangeManagement", new AbstractWhereSet[] { cond1 }, fields);
            try
            {
                RelationalMapperExchange exchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange(exchangeQueueName);
                Message[] result = exchange.Get(new SimpleSelectStatementQuery(st));
                DataSet dataSet = (DataSet)result[0].PayLoad;
                DataTableReader reader = dataSet.CreateDataReader();
                if (!reader.HasRows)
                    return null;



                List<ChangeRequestSearchResult> ret = new List<ChangeRequestSearchResult>();
                while (reader.Read())
                {
                    ChangeRequestSearchResult current = ChangeRequestSearchResult.BuildFromDataReader(reader);
                    ret.Add(current);
                }
                return ret.ToArray();

            }
            catch (Exception e)
            {
                throw e;
            }
        }
        public static ChangeRequestSearchResult[] GetChangeRequestsByDateScheduled(string exchangeQueueName, string firstDate, string lastDate)
        {
            List<string> fields = new List<string>(ChangeRequestSearchResult.Fields);

            // Same inclusive range filter as GetChangeRequestsByDateCompleted, applied to
            // scheduled_date instead.
            AndWhereSet cond1 = new AndWhereSet(new FieldWhereCondition("scheduled_date", MessageQueryAttributeQueryType.MoreEqualsThan, firstDate), new FieldWhereCondition("scheduled_date", MessageQueryAttributeQueryType.LessEqualsThan, lastDate));
            SimpleSelectStatement st = new SimpleSelectStatement("ServiceDeskChangeManagement", new AbstractWhereSet[] { cond1 }, fields);
            try
            {
                RelationalMapperExchange exchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange(exchangeQueueName);
                Message[] result = exchange.Get(new SimpleSelectStatementQuery(st));
                DataSet dataSet = (DataSet)result[0].PayLoad;
                DataTableReader reader = dataSet.CreateDataReader();
                // As in the other list lookups, an empty range yields null rather than an empty
                // array.
                if (!reader.HasRows)
                    return null;



                List<ChangeRequestSearchResult> ret = new List<ChangeRequestSearchResult>();
                while (reader.Read())
                {
                    ChangeRequestSearchResult current = ChangeRequestSearchResult.BuildFromDataReader(reader);
                    ret.Add(current);
                }
                return ret.ToArray();

            }
            catch (Exception e)
            {
                throw e;
            }
        }
     


    }
}
