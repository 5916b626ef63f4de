/*
 * Searches problem records by title and description through a message exchange, then sends the
 * workflow down one of two paths depending on whether any rows come back. Run reads each input
 * from the workflow data and builds an AND where-set. That set can exclude resolved problems and
 * holds an OR where-set of the text filters. Run caps the row count and sends a select query to
 * the exchange named by ExchangeQueueName. Matching rows become ProblemSearchResult items stored
 * under ProblemListVariableName, which GetAddedData declares only for the found path.
 * WriteToStream and ReadFromStream persist the inputs under fixed keys, and the last two keys are
 * read only when present.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Collections.Generic;

using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Localizations;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Messaging;
using LogicBase.Core.Wizard;
using LogicBase.Core.Actors;

using LogicBase.Components.ServiceDesk.Messaging;
using SD.Components.DB;

using LogicBase.Core.Messaging.Implementations;
using LogicBase.Framework;

namespace SD.Components.ExchangeComponents
{
    [ServiceContext("ServiceDesk")]
    [PropertyPageJoin("Inputs", new string[] { "Definition", "Message ID" })]
    [ComponentCategory("ServiceDesk.Data.Problems")]
    [ComponentName("Search Problems By Name And Description")]
    public class SearchProblemsByNameAndDescription : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        // Run returns these path names and GetConnectionPaths lists them; GetAddedData compares
        // against the found path by string, so the same constant must be used in all three places.
        private const string OBJECT_EXISTS_PATH = "Problems Found";
        private const string OBJECT_DOES_NOT_EXISTS_PATH = "Problems Not Found";

        [VariableType(typeof(string)), ComponentUsage("The message exchange to send this message to."), PropertyIndex(0), VariableOrValueNotEmptyRule()]
        [Category("Inputs")]
        public VariableOrValueDataType ExchangeQueueName
        {
            get { return exchangeQueueName; }
            set { exchangeQueueName = value; IsValid(true); }
        }

        [PropertyIndex(3), VariableType(typeof(string))]
        [Category("Inputs")]
        public VariableOrValueDataType NameSearchText
        {
            get { return nameSearchString; }
            set { nameSearchString = value; }
        }

        [PropertyIndex(4), VariableType(typeof(string))]
        [Category("Inputs")]
        public VariableOrValueDataType DescriptionSearchText
        {
            get { return descSearchString; }
            set { descSearchString = value; }
        }

        /// <summary>
        /// Limits the result count
        /// </summary>
        [PropertyIndex(5), VariableType(typeof(Int32))]
        [Category("Inputs")]
        public VariableOrValueDataType ResultCountLimit
        {
            get { return resultCountLimit; }
            set { resultCountLimit = value; }
        }

        /// <summary>
        /// Whether resolved/satisfied problems are included
        /// </summary>
        [PropertyIndex(5), VariableType(typeof(bool))]
        [Category("Inputs")]
        public VariableOrValueDataType IncludeSatisfied
        {
            get { return includeSatisfied; }
            set { includeSatisfied = value; }
        }

        [VariableType(typeof(ProblemSearchResult), true, true), Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor)), Category("Outputs")]
        public string ProblemListVariableName
        {
            get { return problemListVariableName; }
            set { problemListVariableName = value; IsValid(true); }
        }

        // Declares the output variable only for the found path and only when a name is configured,
        // matching Run, which writes the variable only when rows exist; the not-found path adds no
        // data.
        public DataDefinition[] GetAddedData(string path)
        {
            if (path == OBJECT_EXISTS_PATH && !String.IsNullOrEmpty(ProblemListVariableName))
            {
                return new DataDefinition[] { new DataDefinition(ProblemListVariableName,
                                              typeof(ProblemSearchResult), true)};
            }
            else
            {
                return new DataDefinition[] { };
            }
        }

        private VariableOrValueDataType exchangeQueueName = new VariableOrValueDataType(typeof(string), "lme://server[:port]/queueName");
        private VariableOrValueDataType nameSearchString = new VariableOrValueDataType(typeof(string));
        private VariableOrValueDataType descSearchString = new VariableOrValueDataType(typeof(string));
        private VariableOrValueDataType includeSatisfied = new VariableOrValueDataType(typeof(bool));

        private string problemListVariableName = "ProblemSearchResults";
        // Unlike the other inputs this starts as null, which is why Run and the stream reader both
        // check for null before using it.
        private VariableOrValueDataType resultCountLimit = null;

        // The key names written here must match those read in ReadFromStream; changing one side
        // without the other loses the value on reload.
        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);

            info.AddValue("nameSearchString", nameSearchString);
            info.AddValue("descSearchString", descSearchString);
            info.AddValue("problemListVariableName", problemListVariableName);
            info.AddValue("exchangeQueueName", exchangeQueueName);
            info.AddValue("includeSatisfied", includeSatisfied);
            info.AddValue("resultCountLimit", resultCountLimit);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);

            descSearchString = (VariableOrValueDataType)info.GetValue("descSearchString", typeof(VariableOrValueDataType));
            nameSearchString = (VariableOrValueDataType)info.GetValue("nameSearchString", typeof(VariableOrValueDataType));
            problemListVariableName = (string)info.GetValue("problemListVariableName", typeof(string));
            exchangeQueueName = (VariableOrValueDataType)info.GetValue("exchangeQueueName", typeof(VariableOrValueDataType));

            // Streams that lack these two keys leave includeSatisfied at its initial value and
            // resultCountLimit at null, so Run falls back to excluding resolved problems and a
            // limit of 50.
            if (info.ContainsValue("includeSatisfied"))
            {
                includeSatisfied = (VariableOrValueDataType)info.GetValue("includeSatisfied", typeof(VariableOrValueDataType));
            }

            if (info.ContainsValue("resultCountLimit"))
            {
                resultCountLimit = info.GetValue<VariableOrValueDataType>("resultCountLimit");
            }
        }

        public override string Run(IData data)
        {
            // An empty or null text means the corresponding filter is not added at all, rather
            // than matching an empty string.
            string nameSearchText = (string)nameSearchString.GetValue(data);
            string descriptionSearchText = (string)descSearchString.GetValue(data);

            // Defaults to false, so resolved problems are excluded unless IncludeSatisfied is
            // filled in and true.
            bool resolvedShouldbeInclude = false;
            if (includeSatisfied != null && includeSatisfied.IsFilledIn())
            {
                resolvedShouldbeInclude = (bool)includeSatisfied.GetValue(data);
            }

            RelationalMapperExchange exchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange((string)exchangeQueueName.GetValue(data));
            List<ProblemSearchResult> results = new List<ProblemSearchResult>();
            // The selected columns are copied from ProblemSearchResult.Fields, so
            // BuildFromDataReader receives the columns that type lists.
            List<string> selects = new List<string>(ProblemSearchResult.Fields);

            // Example: name "disk", description "Disk", IncludeSatisfied false gives resolved =
            // "False" AND (title contains "disk" OR description begins with "Disk").
            AndWhereSet andWhereSet = new AndWhereSet();
            OrWhereSet orWhereSet = new OrWhereSet();

            WhereCondition nameFilter;
            if (!String.IsNullOrEmpty(nameSearchText))
            {
                nameFilter = new FieldWhereCondition(
                    "title",
                    MessageQueryAttributeQueryType.Contains,
                    nameSearchText);
                orWhereSet.WhereConditions.Add(nameFilter);
            }

            WhereCondition descFilter;
            if (!String.IsNullOrEmpty(descriptionSearchText))
            {
                descFilter = new FieldWhereCondition(
                    "description",
                    MessageQueryAttributeQueryType.BeginsWith,
                    descriptionSearchText);
                orWhereSet.WhereConditions.Add(descFilter);
            }

            WhereCondition resolvedFilter;
            if (!resolvedShouldbeInclude)
            {
                resolvedFilter = new FieldWhereCondition("resolved", MessageQueryAttributeQueryType.Equal, "False");
                andWhereSet.WhereConditions.Add(resolvedFilter);
            }

            SimpleSelectStatement sql;
            // The OR set is nested into the AND set only when it holds at least one text filter;
            // with no search text the query keeps just the resolved filter, or no filter at all
            // when resolved problems are included.
            if (orWhereSet.WhereConditions != null && orWhereSet.WhereConditions.Count > 0)
            {
                andWhereSet.WhereConditions.Add(orWhereSet);

                sql = new SimpleSelectStatement(
                    "ServiceDeskProblemManagement", new AbstractWhereSet[] { andWhereSet }, selects);
            }
            else
            {
                sql = new SimpleSelectStatement(
                    "ServiceDeskProblemManagement", new AbstractWhereSet[] { andWhereSet }, selects);
            }

            // Example: ResultCountLimit filled in with 10 sets Top to 10; if it is null or not
            // filled in, Top stays 50.
            int topCount = 50;
            if (resultCountLimit != null && resultCountLimit.IsFilledIn())
            {
                topCount = (int)resultCountLimit.GetValue(data);
            }
            sql.Top = topCount;

            SimpleSelectStatementQuery query = new SimpleSelectStatementQuery(sql);

            // Only the first returned message is read, and its payload is cast to a DataSet whose
            // first table decides the path.
            Message[] messages = exchange.Get(query);

            DataSet dataSet = (DataSet)messages[0].PayLoad;
            if (dataSet.Tables[0].Rows.Count > 0)
            {
                System.Data.DataTableReader reader = dataSet.CreateDataReader();

                // DataTableReader.Read stops at the end of the current table, so this loop reads
                // only the first table's rows.
                while (reader.Read())
                {
                    results.Add(ProblemSearchResult.BuildFromDataReader(reader));
                }
                // The variable is assigned only on this path; when nothing is found, whatever
                // value the variable already held is left unchanged.
                data[problemListVariableName] = results.ToArray();

                return OBJECT_EXISTS_PATH;
            }
            else
            {
                return OBJECT_DOES_NOT_EXISTS_PATH;
            }
        }

        // Lists the found path first and the not-found path second; these are the only two values
        // Run returns.
        public override string[] GetConnectionPaths()
        {
            return new string[] { OBJECT_EXISTS_PATH, OBJECT_DOES_NOT_EXISTS_PATH };
        }
    }
}
