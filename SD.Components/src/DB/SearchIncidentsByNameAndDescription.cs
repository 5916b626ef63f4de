/*
 * Workflow component that searches ServiceDesk incidents not yet linked to a problem ticket, using
 * Like matches on the incident name or description. Run resolves the connection string, both
 * search texts and an optional row limit from the workflow data. It builds one where set:
 * problem_ticket_tracking_id is null AND (incident_name Like name OR incident_description Like
 * description), adding each Like clause only when its text is non-empty. The query is capped at 50
 * rows unless ResultCountLimit is filled in. Each returned row becomes an IncidentSearchResult,
 * and the array is stored under ResultName on the found path, which GetAddedData declares to the
 * designer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Messaging;
using LogicBase.Core.Messaging.Implementations;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Util;
using LogicBase.Framework;
using Alvovio.Workflow.Core;
using Alvovio.Workflow.Core.Exceptions;

namespace SD.Components.DB
{
    /// <summary>
    /// Searches incidents in ServiceDesk by name and description
    /// </summary>
    [PropertyPageJoin("Inputs", new[] { "Definition", "Message ID" })]
    [ServiceContext("ServiceDesk")]
    [ComponentCategory("ServiceDesk.Data.Incidents")]
    public class SearchIncidentsByNameAndDescription : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        // Run returns this name when at least one row matches. GetConnectionPaths and GetAddedData
        // use the same string.
        private static string PATH_FOUND = "Data Found";
        private static string PATH_NONE_FOUND = "Data Not Found";

        private VariableOrValueDataType _exchangeConnectionString = new VariableOrValueDataType(typeof(string), "lme://server[:port]/queueName");
        [PropertyIndex(0)]
        [VariableType(typeof(string))]
        [ComponentUsage("The message exchange to send this message to.")]
        [Category("Inputs")]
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

        // Both search texts carry the not-empty rule, yet Run still skips either one whose
        // resolved value is null or empty.
        private VariableOrValueDataType descriptionSearchText;
        [VariableOrValueNotEmptyRule]
        [PropertyIndex(2)]
        [VariableType(typeof(string))]
        [Category("Inputs")]
        public VariableOrValueDataType DescriptionSearchText
        {
            get { return descriptionSearchText; }
            set
            {
                descriptionSearchText = value;
                IsValid(true);
            }
        }

        private VariableOrValueDataType nameSearchText;
        [VariableOrValueNotEmptyRule]
        [PropertyIndex(2)]
        [VariableType(typeof(string))]
        [Category("Inputs")]
        public VariableOrValueDataType NameSearchText
        {
            get { return nameSearchText; }
            set
            {
                nameSearchText = value;
                IsValid(true);
            }
        }

        // Receives the IncidentSearchResult array on the found path. It stays null after
        // ReadFromStream if the stream holds no value under its key.
        private string resultName;
        [Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [VariableType(typeof(IncidentSearchResult), true, true)]
        public string ResultName
        {
            get { return resultName; }
            set
            {
                resultName = value;
            }
        }
        // Optional. When it is null or not filled in, Run falls back to its cap of 50 rows.
        private VariableOrValueDataType resultCountLimit = null;
        [PropertyIndex(5)]
        [VariableType(typeof(int))]
        [Category("Inputs")]
        public VariableOrValueDataType ResultCountLimit
        {
            get { return resultCountLimit; }
            set { resultCountLimit = value; }
        }

        #region Run
        public override string Run(IData data)
        {
            string connectionString = (string)this._exchangeConnectionString.GetValue(data);
            string incidentDesc = (string)descriptionSearchText.GetValue(data);
            string incidentName = (string)nameSearchText.GetValue(data);

            // The cast expects a RelationalMapperExchange; any other exchange type throws
            // InvalidCastException here.
            var exchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange(connectionString);

            var fields = new System.Collections.Generic.List<string>(IncidentSearchResult.Fields);

            // Outer AND set: only incidents whose problem_ticket_tracking_id is null qualify.
            var pastFitAndSet = new AndWhereSet(new WhereCondition[] { new FieldWhereCondition("problem_ticket_tracking_id", MessageQueryAttributeQueryType.Null, null) });
            // Despite its name, andSet is an OrWhereSet, so a row qualifies if either the name
            // clause or the description clause holds.
            var andSet = new OrWhereSet();
            if (!string.IsNullOrEmpty(incidentName))
            {
                // The search text goes into the Like condition unchanged; this code adds no
                // wildcard characters.
                var searchCond = new FieldWhereCondition("incident_name", MessageQueryAttributeQueryType.Like, incidentName);
                andSet.WhereConditions.Add(searchCond);
            }
            if (!string.IsNullOrEmpty(incidentDesc))
            {
                var searchCond = new FieldWhereCondition("incident_description", MessageQueryAttributeQueryType.Like, incidentDesc);
                andSet.WhereConditions.Add(searchCond);
            }
            // The OR set is nested inside the AND set. For example, name "vpn" and description
            // "timeout" give: problem id null AND (name Like "vpn" OR description Like "timeout").
            // With only a name, the OR set holds one clause.
            pastFitAndSet.WhereConditions.Add(andSet);

            var statement = new SimpleSelectStatement("ServiceDeskIncidentManagement", new AbstractWhereSet[] { pastFitAndSet }, fields);
            // Worked case: if the limit resolves to 10, Top is 10; if it is unset or not filled
            // in, Top stays 50. The int cast throws if the resolved value is not a boxed int.
            int topc = 50;
            if (resultCountLimit != null && resultCountLimit.IsFilledIn())
            {
                topc = (int)resultCountLimit.GetValue(data);
            }
            statement.Top = topc;

            var results = exchange.RunQuery(statement);

            // Each link of the result chain is checked, so a null DataSet, no tables, or an empty
            // first table all take the not-found path.
            if (results != null
                && results.Tables != null
                && results.Tables.Count > 0
                && results.Tables[0].Rows != null
                && results.Tables[0].Rows.Count > 0)
            {
                List<IncidentSearchResult> incidents = new List<IncidentSearchResult>();
                foreach (System.Data.DataRow row in results.Tables[0].Rows)
                {
                    incidents.Add(new IncidentSearchResult(row));
                }
                // ResultName is written only here, so on the not-found path any earlier value
                // stays untouched.
                data[resultName] = incidents.ToArray();
                return PATH_FOUND;
            }
            else
            {
                return PATH_NONE_FOUND;
            }
        }

        #endregion

        #region Object Members

        /// <summary>
        /// Get the connection paths for this AbstractMultiPathProcessComponent.
        /// </summary>
        /// <returns>Returns a string array of this objects path names.</returns>
        public override string[] GetConnectionPaths()
        {
            return new[] { PATH_FOUND, PATH_NONE_FOUND };
        }

        #endregion

        // Declares the result variable for the found path only; any other path gets an empty
        // array.
        public DataDefinition[] GetAddedData(string path)
        {
            if (PATH_FOUND == path)
            {
                return new DataDefinition[] { new DataDefinition(resultName, typeof(IncidentSearchResult), true) };
            }
            else
            {
                return new DataDefinition[0];
            }
        }

        #region Persistence Members

        ///<summary>
        ///Provides the immutable object write stream for persistence.
        ///</summary>
        ///<param name="info">The stream to write the instance values to.</param>
        ///<exception cref="LogicBase.Core.SerializationException">Thrown when the object cannot be serialized.</exception>
        public override void WriteToStream(ObjectWriteStream info)
        {
            // Keys must match those read in ReadFromStream, or saved components lose that setting
            // on load.
            base.WriteToStream(info);
            info.AddValue("_exchangeConnectionString", _exchangeConnectionString);
            info.AddValue("descriptionSearchText", descriptionSearchText);
            info.AddValue("nameSearchText", nameSearchText);
            info.AddValue("resultName", resultName);
            info.AddValue("resultCountLimit", resultCountLimit);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);
            _exchangeConnectionString = (VariableOrValueDataType)info.GetValue("_exchangeConnectionString", typeof(VariableOrValueDataType));
            descriptionSearchText = (VariableOrValueDataType)info.GetValue("descriptionSearchText", typeof(VariableOrValueDataType));
            nameSearchText = (VariableOrValueDataType)info.GetValue("nameSearchText", typeof(VariableOrValueDataType));
            // Without this key, resultCountLimit stays null and Run uses the 50-row cap.
            if (info.ContainsValue("resultCountLimit"))
            {
                resultCountLimit = info.GetValue<VariableOrValueDataType>("resultCountLimit");
            }
            // Guarded like resultCountLimit. If the key is absent, resultName keeps its current
            // value.
            if (info.ContainsValue("resultName")) resultName = info.GetString("resultName");
        }

        #endregion
    }
}
