/*
 * Searches change records whose title or description is like the supplied text and returns them as
 * ChangeRequestSearchResult objects. Run builds a select on ServiceDeskChangeManagement with OR-ed
 * criteria, one for each non-empty search text, and optionally caps the row count. It sends the
 * select through the RelationalMapperExchange named by ExchangeQueueName and turns each returned
 * row into a result. A non-empty result table is stored under ChangeListVariableName and takes the
 * Changes Found path; an empty table takes Changes Not Found and writes nothing. GetAddedData
 * declares the list variable only for the found path, matching where Run writes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using System.Linq;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Framework;
using LogicBase.Core.Messaging.Implementations;
using Brareza.ServiceDesk.Lib;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Messaging;
using LogicBase.Core.Validate;
using LogicBase.Core.VersionControl;
using LogicBase.Core.PropertySheets;

using SD.Data;

namespace SD.Components.DB
{
    [ComponentName("Search Changes By Name And Description")]
    [PropertyPageJoin("Inputs", "Definition", "Message ID")]
    [ServiceContext("ServiceDesk")]
    [ComponentCategory("ServiceDesk.Data.Changes")]
    public class SearchChangesByNameAndDescription : 
        AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        /// <summary>
        /// Returned by Run and listed by GetConnectionPaths; GetAddedData checks for the found path
        /// name.
        /// </summary>
        private const String OBJECT_EXISTS_PATH = "Changes Found";
        private const String OBJECT_DOES_NOT_EXISTS_PATH = "Changes Not Found";

        #region properties

        #region Inputs
        private VariableOrValueDataType exchangeQueueName = new VariableOrValueDataType(typeof(string), "lme://server[:port]/queueName");
        [ComponentUsage("The message exchange to send this message to.")]
        [Category("Inputs")]
        [VariableType(typeof(String))]
        [VariableOrValueNotEmptyRule()]
        [PropertyIndex(0)]
        public VariableOrValueDataType ExchangeQueueName
        {
            get
            {
                return exchangeQueueName;
            }
            set
            {
                exchangeQueueName = value;
                IsValid(true);
            }
        }
        /// <summary>
        /// Matched against change_title; an empty or null resolved value drops the title criterion
        /// from the search.
        /// </summary>
        private VariableOrValueDataType nameSearchString = new VariableOrValueDataType(typeof(string));
        [Category("Inputs")]
        [VariableType(typeof(String))]
        [VariableOrValueNotEmptyRule()]
        [PropertyIndex(3)]
        public VariableOrValueDataType NameSearchText
        {
            get
            {
                return nameSearchString;
            }
            set
            {
                nameSearchString = value;
            }
        }
        /// <summary>
        /// Matched against change_description; like the title text, an empty value leaves its
        /// criterion out.
        /// </summary>
        private VariableOrValueDataType descSearchString = new VariableOrValueDataType(typeof(string));
        [Category("Inputs")]
        [VariableType(typeof(String))]
        [PropertyIndex(4)]
        public VariableOrValueDataType DescriptionSearchText
        {
            get
            {
                return descSearchString;
            }
            set
            {
                descSearchString = value;
            }
        }

        /// <summary>
        /// Null by default and optional. Run applies a limit only when this is set and filled in;
        /// otherwise no cap is put on the row count.
        /// </summary>
        private VariableOrValueDataType resultCountLimit = null;
        [Category("Inputs")]
        [VariableType(typeof(int))]
        [PropertyIndex(5)]
        public VariableOrValueDataType ResultCountLimit
        {
            get { return resultCountLimit; }
            set { resultCountLimit = value; }
        }
        #endregion



        #region Outputs
        /// <summary>
        /// Receives an array of ChangeRequestSearchResult built from the matching rows.
        /// </summary>
        string changeListVariableName = "ChangeSearchResults";
        [Category("Outputs")]
        [VariableType(typeof(ChangeRequestSearchResult), true, true)]
        [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        public string ChangeListVariableName
        {
            get
            {
                return changeListVariableName;
            }
            set
            {
                changeListVariableName = value;
                IsValid(true);
            }
        }
        #endregion


        #endregion


        public DataDefinition[] GetAddedData(string path)
        {
            // Only the found path with a non-empty variable name declares the array; Not Found
            // gets no variable because Run writes none there.
            if (path == OBJECT_EXISTS_PATH && !String.IsNullOrEmpty(ChangeListVariableName))
                return new DataDefinition[] { new DataDefinition(ChangeListVariableName, typeof(ChangeRequestSearchResult), true) };
            else
            {
                return new DataDefinition[] { };
            }
        }

        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("nameSearchString", this.nameSearchString);
            info.AddValue("descSearchString", this.descSearchString);
            info.AddValue("changeListVariableName", changeListVariableName);
            info.AddValue("exchangeQueueName", this.exchangeQueueName);
            info.AddValue("resultCountLimit", this.resultCountLimit);
        }

        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream info)
        {
            base.ReadFromStream(info);
            this.descSearchString = (VariableOrValueDataType)info.GetValue("descSearchString", typeof(VariableOrValueDataType));
            this.nameSearchString = (VariableOrValueDataType)info.GetValue("nameSearchString", typeof(VariableOrValueDataType));
            changeListVariableName = (string)info.GetValue("changeListVariableName", typeof(string));
            this.exchangeQueueName = (VariableOrValueDataType)info.GetValue("exchangeQueueName", typeof(VariableOrValueDataType));
            // Streams saved without a resultCountLimit key leave the field null, which Run treats
            // as no limit.
            if (info.ContainsValue("resultCountLimit"))
            {
                this.resultCountLimit = info.GetValue<VariableOrValueDataType>("resultCountLimit");
            }
        }

        public override string Run(IData data)
        {
            String nameSearchQuery = (string)nameSearchString.GetValue(data);
            String descSearchQuery = (string)descSearchString.GetValue(data);
            // -1 means no limit. A limit variable resolving to 25 sets MaxResultSetSize to 25,
            // while an unset limit keeps -1 and leaves MaxResultSetSize untouched. A resolved
            // value of -1 is also treated as unlimited.
            int resultsLimit = -1;
            if (resultCountLimit != null && resultCountLimit.IsFilledIn())
            {
                // This cast throws InvalidCastException if the limit variable does not resolve to
                // a boxed int.
                resultsLimit = (int)resultCountLimit.GetValue(data);
            }
            RelationalMapperExchange exchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange((string)exchangeQueueName.GetValue(data));

            List<ChangeRequestSearchResult> searchResults = new List<ChangeRequestSearchResult>();

            // The selected columns come from ChangeRequestSearchResult.Fields, copied into a new
            // list that the statement receives.
            List<string> returnFields = new List<string>(ChangeRequestSearchResult.Fields);

            // Criteria are OR-ed, so a row matches if its title is like the name text or its
            // description is like the description text; with both texts filled, either match is
            // enough.
            OrWhereSet orWheres = new OrWhereSet();
            if (!string.IsNullOrEmpty(nameSearchQuery))
            {
                WhereCondition nameSearch = new FieldWhereCondition("change_title", MessageQueryAttributeQueryType.Like, nameSearchQuery);
                orWheres.WhereConditions.Add(nameSearch);
            }


            if (!string.IsNullOrEmpty(descSearchQuery))
            {
                // Like the title search above, the description criterion matches rows like the text.
                WhereCondition descSearch = new FieldWhereCondition("change_description", MessageQueryAttributeQueryType.Like, descSearchQuery);
                orWheres.WhereConditions.Add(descSearch);
            }

            SimpleSelectStatement statement = new SimpleSelectStatement("ServiceDeskChangeManagement", new AbstractWhereSet[] { orWheres }, returnFields);
            if (resultsLimit != -1)
            {
                statement.MaxResultSetSize = resultsLimit;
            }
            SimpleSelectStatementQuery query = new SimpleSelectStatementQuery(statement);

            Message[] results = exchange.Get(query);
            // The first returned message carries a DataSet payload, and only that DataSet's first
            // table is checked for rows.
            System.Data.DataSet reader = (DataSet)(results[0].PayLoad);
            if (reader.Tables[0].Rows.Count > 0)
            {
                // The reader starts at the first table, and Read advances only within it. The loop
                // therefore converts each row of the same table whose row count was just checked.
                DataTableReader tableReader = reader.CreateDataReader();

                while (tableReader.Read())
                {
                    searchResults.Add(ChangeRequestSearchResult.BuildFromDataReader(tableReader));
                }
            // The array is written only on the found path; on Not Found any earlier value under
            // this name is left as it was.
            data[changeListVariableName] = searchResults.ToArray();
            return OBJECT_EXISTS_PATH;
            }else
            return OBJECT_DOES_NOT_EXISTS_PATH;
        }

        public override string[] GetConnectionPaths()
        {
            return new string[] { OBJECT_EXISTS_PATH, OBJECT_DOES_NOT_EXISTS_PATH };
        }
    }
}
