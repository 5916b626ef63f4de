/*
 * Searches a message exchange for incident payloads that match optional criteria chosen in the
 * designer, and returns the matches as an array in a process variable. Each SearchBy flag turns on
 * one criterion. Run turns the enabled criteria into attribute queries, combines them with
 * QueryType, fetches the matching messages and keeps payloads whose exact type is
 * ServiceDeskIncident. It can then narrow the list to incidents with an empty CloseCode. A
 * non-empty result is written to ResultVariable and the run takes "Found"; otherwise it takes "Not
 * Found" and leaves the variable unchanged. GetAddedData declares the variable only for "Found".
 * RunValidation requires at least one criterion, and the stream methods accept streams that lack
 * some keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using LogicBase.Core.Messaging.Implementations;
using Brareza.ServiceDesk.Data;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Messaging;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Framework;
using SD.BusinessRules.Incidents;
using SD.BusinessRules.Options.Ticket;
using ProblemMetadata = SD.DataTypesCore.Metadata.ProblemMetadata;
using LogicBase.Core.Licensing.New.Attributes;

namespace SD.Components.DB
{
    [ComponentCategory("ServiceDesk.Data.Incidents")]
    [PropertyPageOrder(new string[] { "Search Criteria", "Inputs", "Outputs", "Settings" })]
    [PropertyPageJoin("Search Criteria", new string[] { "Search Type", "Add Criteria", "Name", "Description", "Create Date", "Priority", "Problem Ticket Tracking Id", "Process ID", "Source", "Follow The Sun", "Status" })]
    [ServiceContext("ServiceDesk")]
    public class SearchIncident : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        #region ------------ CONST ------------
        private const string OBJECT_EXISTS_PATH = "Found";
        private const string OBJECT_DOES_NOT_EXISTS_PATH = "Not Found";
        #endregion

        #region ------------ VARIABLES ------------
        // Each SearchBy flag pairs with a value field, and some also pair with a query-type field.
        // Run and RunValidation ignore the paired fields while the flag is false.
        private bool _searchByName = false;
        private bool _searchByDescription = false;
        private MessageQueryAttributeQueryType _nameQueryType = MessageQueryAttributeQueryType.Equals;
        private VariableOrValueDataType _IncidentNameValue = new VariableOrValueDataType(typeof(string));
        private MessageQueryAttributeQueryType _descriptionQueryType = MessageQueryAttributeQueryType.Equals;
        private VariableOrValueDataType _IncidentDescriptionValue = new VariableOrValueDataType(typeof(string));

        private bool _searchByProblemTicketTrackingID = false;
        private VariableOrValueDataType _ProblemTicketTrackingIDValue = new VariableOrValueDataType(typeof(string));

        // Process ID is the only criterion on by default. A new component therefore passes the
        // at-least-one-criterion check but must have ProcessIDValue filled in.
        private bool _searchByProcessId = true;
        private VariableOrValueDataType _processIDValue = new VariableOrValueDataType(typeof(string));

        private bool _searchBySource = false;
        private MessageQueryAttributeQueryType _SourceQueryType = MessageQueryAttributeQueryType.Equals;
        private VariableOrValueDataType _SourceValue = new VariableOrValueDataType(typeof(string));

        private bool _searchByCreateDate = false;
        private MessageQueryAttributeQueryType _CreateDateQueryType = MessageQueryAttributeQueryType.Equals;
        // Unlike the other search values, this one is typed DateTime, which matches the
        // VariableType attribute on CreateDateValue.
        private VariableOrValueDataType _CreateDateValue = new VariableOrValueDataType(typeof(DateTime));
        // Holds the name of the process variable that receives the result array, not the data
        // itself. It stays null until set, and GetAddedData declares nothing while it is empty.
        private string _resultVariable;
        // Passed to exchange.Get to say how the attribute criteria are combined, with And as the
        // default.
        private MessageQueryType _queryType = MessageQueryType.And;
        private bool _searchByFTS = false;
        // Unlike the other flags, this one never becomes an exchange query. Run applies it as a
        // filter after the messages are fetched.
        private bool _searchOpenIncidents = false;
        private VariableOrValueDataType _exchangeConnectionString = new VariableOrValueDataType(typeof(string), "lme://server[:port]/queueName");
        #endregion

        #region ------------ PROPERTIES ------------
        // The BoolConditionalHide attributes on the related Name properties hide them while this
        // flag is false. The other Add Criteria flags work the same way for their own categories.
        [PropertyIndex(0)]
        [Category("Add Criteria")]
        [DisplayName("Where name contains value")]
        public bool SearchByName
        {
            get { return _searchByName; }
            set
            {
                _searchByName = value;
                IsValid(true);
            }
        }

        [PropertyIndex(0)]
        [BoolConditionalHide("SearchByName", BoolConditionalHideType.Hide_When_Value_Is_False)]
        [Category("Name")]
        public MessageQueryAttributeQueryType NameQueryType
        {
            get { return _nameQueryType; }
            set
            {
                _nameQueryType = value;
                IsValid(true);
            }
        }

        [PropertyIndex(2)]
        [VariableType(typeof(string))]
        [BoolConditionalHide("SearchByName", BoolConditionalHideType.Hide_When_Value_Is_False)]
        [Category("Name")]
        [DisplayName("Name Search String")]
        public VariableOrValueDataType IncidentNameValue
        {
            get { return _IncidentNameValue; }
            set
            {
                _IncidentNameValue = value;
                IsValid(true);
            }
        }

        [PropertyIndex(1)]
        [Category("Add Criteria")]
        [DisplayName("Where description contains value")]
        public bool SearchByDescription
        {
            get { return _searchByDescription; }
            set
            {
                _searchByDescription = value;
                IsValid(true);
            }
        }

        [PropertyIndex(0)]
        [BoolConditionalHide("SearchByDescription", BoolConditionalHideType.Hide_When_Value_Is_False)]
        [Category("Description")]
        public MessageQueryAttributeQueryType DescriptionQueryType
        {
            get { return _descriptionQueryType; }
            set
            {
                _descriptionQueryType = value;
                IsValid(true);
            }
        }

        [PropertyIndex(2)]
        [VariableType(typeof(string))]
        [BoolConditionalHide("SearchByDescription", BoolConditionalHideType.Hide_When_Value_Is_False)]
        [Category("Description")]
        [DisplayName("Description Search String")]
        public VariableOrValueDataType IncidentDescriptionValue
        {
            get { return _IncidentDescriptionValue; }
            set
            {
                _IncidentDescriptionValue = value;
                IsValid(true);
            }
        }

        [PropertyIndex(3)]
        [Category("Add Criteria")]
        [DisplayName("Where problem ticket tracking id equals value")]
        public bool SearchByProblemTicketTrackingID
        {
            get { return _searchByProblemTicketTrackingID; }
            set
            {
                _searchByProblemTicketTrackingID = value;
                IsValid(true);
            }
        }

        [PropertyIndex(2)]
        [VariableType(typeof(string))]
        [BoolConditionalHide("SearchByProblemTicketTrackingID", BoolConditionalHideType.Hide_When_Value_Is_False)]
        [Category("Problem Ticket Tracking ID")]
        public VariableOrValueDataType ProblemTicketTrackingIDValue
        {
            get { return _ProblemTicketTrackingIDValue; }
            set
            {
                _ProblemTicketTrackingIDValue = value;
                IsValid(true);
            }
        }

        [PropertyIndex(4)]
        [Category("Add Criteria")]
        [DisplayName("Where process id equals value")]
        public bool SearchByProcessID
        {
            get { return _searchByProcessId; }
            set
            {
                _searchByProcessId = value;
                IsValid(true);
            }
        }

        [PropertyIndex(2)]
        [VariableType(typeof(string))]
        [BoolConditionalHide("SearchByProcessID", BoolConditionalHideType.Hide_When_Value_Is_False)]
        [Category("Process ID")]
        public VariableOrValueDataType ProcessIDValue
        {
            get { return _processIDValue; }
            set
            {
                _processIDValue = value;
                IsValid(true);
            }
        }

        [PropertyIndex(5)]
        [Category("Add Criteria")]
        [DisplayName("Where source meets condition")]
        public bool SearchBySource
        {
            get { return _searchBySource; }
            set
            {
                _searchBySource = value;
                IsValid(true);
            }
        }

        [PropertyIndex(1)]
        [BoolConditionalHide("SearchBySource", BoolConditionalHideType.Hide_When_Value_Is_False)]
        [Category("Source")]
        public MessageQueryAttributeQueryType SourceQueryType
        {
            get { return _SourceQueryType; }
            set
            {
                _SourceQueryType = value;
                IsValid(true);
            }
        }

        [PropertyIndex(2)]
        [VariableType(typeof(string))]
        [BoolConditionalHide("SearchBySource", BoolConditionalHideType.Hide_When_Value_Is_False)]
        [Category("Source")]
        public VariableOrValueDataType SourceValue
        {
            get { return _SourceValue; }
            set
            {
                _SourceValue = value;
                IsValid(true);
            }
        }

        [PropertyIndex(1)]
        [Category("Add Criteria")]
        [DisplayName("Where date meets condition")]
        public bool SearchByCreateDate
        {
            get { return _searchByCreateDate; }
            set
            {
                _searchByCreateDate = value;
                IsValid(true);
            }
        }

        [PropertyIndex(1)]
        [BoolConditionalHide("SearchByCreateDate", BoolConditionalHideType.Hide_When_Value_Is_False)]
        [Category("Create Date")]
        public MessageQueryAttributeQueryType CreateDateQueryType
        {
            get { return _CreateDateQueryType; }
            set
            {
                _CreateDateQueryType = value;
                IsValid(true);
            }
        }

        [PropertyIndex(2)]
        [VariableType(typeof(DateTime))]
        [BoolConditionalHide("SearchByCreateDate", BoolConditionalHideType.Hide_When_Value_Is_False)]
        [Category("Create Date")]
        public VariableOrValueDataType CreateDateValue
        {
            get { return _CreateDateValue; }
            set
            {
                _CreateDateValue = value;
                IsValid(true);
            }
        }

        [Category("Search Type")]
        public MessageQueryType QueryType
        {
            get { return _queryType; }
            set
            {
                _queryType = value;
                IsValid(true);
            }
        }

        [PropertyIndex(6)]
        [Category("Add Criteria")]
        [DisplayName("Where the incident follows the sun")]
        public bool SearchByFTS
        {
            get { return _searchByFTS; }
            set
            {
                _searchByFTS = value;
                IsValid(true);
            }
        }

        [PropertyIndex(7)]
        [Category("Add Criteria")]
        [DisplayName("Where the incident is open")]
        public bool SearchOpenIncidents
        {
            get { return _searchOpenIncidents; }
            set
            {
                _searchOpenIncidents = value;
                IsValid(true);
            }
        }

        [PropertyIndex(0)]
        [VariableType(typeof(string))]
        [Category("Inputs")]
        [ComponentUsage("The message exchange to send this message to.")]
        public VariableOrValueDataType ExchangeConnectionString
        {
            get { return _exchangeConnectionString; }
            set
            {
                _exchangeConnectionString = value;
                IsValid(true);
            }
        }

        // The editor lets the designer pick a variable name of incident type. Run stores an array
        // of ServiceDeskIncident under this name.
        [Category("Outputs")]
        [VariableType(typeof(ServiceDeskIncident), true, true)]
        [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        public string ResultVariable
        {
            get { return _resultVariable; }
            set
            {
                _resultVariable = value;
                IsValid(true);
            }
        }
        #endregion

        #region ------------ PROCESSING ------------
        public override string Run(IData data)
        {
            // Criteria are collected here and passed to the exchange as an array. When only
            // SearchOpenIncidents is on, the array is empty, and narrowing depends on how
            // exchange.Get treats no criteria, followed by the CloseCode check below.
            var properties = new List<ExchangeAttributeQuery>();

            if (SearchByProblemTicketTrackingID)
            {
                var attquery = new ExchangeAttributeQuery();
                // The resolved value is passed to the attribute as an object without a cast, so
                // its runtime type is whatever the variable holds.
                attquery.Attribute = new ExchangeAttribute("problem_ticket_tracking_id", ProblemTicketTrackingIDValue.GetValue(data));
                // This criterion has no query-type property, so it always compares with Equals.
                attquery.QueryType = MessageQueryAttributeQueryType.Equals;
                properties.Add(attquery);
            }

            if (SearchByProcessID)
            {
                var attquery = new ExchangeAttributeQuery();
                attquery.Attribute = new ExchangeAttribute("process_id", ProcessIDValue.GetValue(data));
                // Process ID always uses an exact match, so a value such as "SD-1" does not match
                // "SD-10" or "SD-123".
                attquery.QueryType = MessageQueryAttributeQueryType.Equals;
                properties.Add(attquery);
            }

            if (SearchByName)
            {
                var attquery = new ExchangeAttributeQuery();
                // The attribute names are literal strings and must match the names the exchange
                // stores on incident messages. Their casing varies: snake case here, while
                // "Source" and "CreateDate" below are capitalised.
                attquery.Attribute = new ExchangeAttribute("incident_name", IncidentNameValue.GetValue(data));
                attquery.QueryType = NameQueryType;
                properties.Add(attquery);
            }

            if (SearchByDescription)
            {
                var attquery = new ExchangeAttributeQuery();
                attquery.Attribute = new ExchangeAttribute("incident_description", IncidentDescriptionValue.GetValue(data));
                attquery.QueryType = DescriptionQueryType;
                properties.Add(attquery);
            }

            if (SearchBySource)
            {
                var attquery = new ExchangeAttributeQuery();
                attquery.Attribute = new ExchangeAttribute("Source", SourceValue.GetValue(data));
                attquery.QueryType = SourceQueryType;
                properties.Add(attquery);
            }

            if (SearchByCreateDate)
            {
                var attquery = new ExchangeAttributeQuery();
                attquery.Attribute = new ExchangeAttribute("CreateDate", CreateDateValue.GetValue(data));
                attquery.QueryType = CreateDateQueryType;
                properties.Add(attquery);
            }

            if (SearchByFTS)
            {
                var attquery = new ExchangeAttributeQuery();
                // Only the value true is ever searched for, so incidents that do not follow the
                // sun cannot be selected by this criterion. No QueryType is set, so the query
                // keeps ExchangeAttributeQuery's default.
                attquery.Attribute = new ExchangeAttribute("follow_the_sun", true);
                properties.Add(attquery);
            }

            var conn = (string)_exchangeConnectionString.GetValue(data);
            var exchange = MessageExchangeFactory.GetExchange(conn);
            // QueryType decides how the collected criteria combine. The result is then filtered
            // locally by payload type.
            var messages = exchange.Get(typeof(ServiceDeskIncident), properties.ToArray(), QueryType);
            var incidents = new List<ServiceDeskIncident>();
            foreach (var message in messages)
            {
                var p = message.PayLoad;
                // One message with a null payload aborts the whole run with an exception, even if
                // other messages matched.
                if (p == null)
                {
                    throw new Exception("Result Message PayLoad is Null");
                }
                // The exact type comparison skips payloads of a subclass or any other type without
                // error, while a null payload throws.
                if (p.GetType().Equals(typeof(ServiceDeskIncident)))
                {
                    incidents.Add((ServiceDeskIncident)p);
                }
            }

            // This starts as the same list as incidents and is replaced by a new list only when
            // the open filter is on.
            var finalIncidents = incidents;
            if (SearchOpenIncidents)
            {
                finalIncidents = new List<ServiceDeskIncident>();
                foreach (var incident in incidents)
                {
                    // An incident counts as open when its CloseCode is null or empty. For example,
                    // if 3 incidents are fetched and 1 has a CloseCode, 2 remain.
                    if (string.IsNullOrEmpty(incident.CloseCode))
                    {
                        finalIncidents.Add(incident);
                    }
                }
            }
            // If the open filter removes every incident, the run takes "Not Found" even though the
            // exchange returned matches, and ResultVariable is not written.
            if (finalIncidents.Count > 0)
            {
                // The list is turned into an array before being stored, so readers of the variable
                // get a ServiceDeskIncident array.
                data[ResultVariable] = finalIncidents.ToArray();
                return OBJECT_EXISTS_PATH;
            }
            return OBJECT_DOES_NOT_EXISTS_PATH;
        }
        #endregion

        #region ------------ DATA_GENERATION ------------
        // Declares the output variable only for "Found" and only when a name is set. This matches
        // Run, which writes the variable only before returning that path.
        public DataDefinition[] GetAddedData(string path)
        {
            // With a null or empty ResultVariable, no definition is added for either path.
            if (path != OBJECT_EXISTS_PATH || string.IsNullOrEmpty(ResultVariable))
            {
                return new DataDefinition[0];
            }
            return new[]
                       {
                           new DataDefinition(ResultVariable, typeof (ServiceDeskIncident), true)
                       };
        }
        #endregion

        #region ------------ VALIDATION ------------
        protected override InvalidReason[] RunValidation()
        {
            var reasons = new List<InvalidReason>();
            // Reasons from the base class come first, and a null array from the base is tolerated.
            var so = base.RunValidation();
            if (so != null)
            {
                reasons.AddRange(so);
            }

            var bFoundSearchCondition = false; //we need to make sure the at least one condition is provided for the search, and this is to see if any is provided
            if (SearchByName)
            {
                bFoundSearchCondition = true;
                // A flag that is on but has no value yields one reason that names the property to
                // fix, so several empty criteria give several reasons.
                if (!IncidentNameValue.IsFilledIn())
                {
                    reasons.Add(new InvalidReason(this, "Name Search Value must be filled in", "IncidentNameValue"));
                }
            }
            if (SearchByDescription)
            {
                bFoundSearchCondition = true;
                if (!IncidentDescriptionValue.IsFilledIn())
                {
                    reasons.Add(new InvalidReason(this, "Description Search Value must be filled in", "IncidentDescriptionValue"));
                }
            }
            if (SearchByProcessID)
            {
                bFoundSearchCondition = true;
                if (!ProcessIDValue.IsFilledIn())
                {
                    reasons.Add(new InvalidReason(this, "Process ID must be filled in", "ProcessIDValue"));
                }
            }
            if (SearchByProblemTicketTrackingID)
            {
                bFoundSearchCondition = true;
                if (!ProblemTicketTrackingIDValue.IsFilledIn())
                {
                    reasons.Add(new InvalidReason(this, "Problem Ticket Tracking ID must be filled in", "ProblemTicketTrackingIDValue"));
                }
            }
            if (SearchBySource)
            {
                bFoundSearchCondition = true;
                if (!SourceValue.IsFilledIn())
                {
                    reasons.Add(new InvalidReason(this, "Source Value must be filled in", "SourceValue"));
                }
            }
            if (SearchByCreateDate)
            {
                bFoundSearchCondition = true;
                if (!CreateDateValue.IsFilledIn())
                {
                    reasons.Add(new InvalidReason(this, "CreateDate Value must be filled in", "CreateDateValue"));
                }
            }
            // Follow-the-sun and open-only take no value, so they count as criteria with nothing
            // further to check.
            if (SearchByFTS)
            {
                bFoundSearchCondition = true;
            }
            if (SearchOpenIncidents)
            {
                bFoundSearchCondition = true;
            }
            // For example, with all eight flags false, this adds the single "At least one field"
            // reason. Because SearchByProcessID defaults to true, this happens only after it has
            // been cleared.
            if (!bFoundSearchCondition)
            {
                reasons.Add(new InvalidReason(this, "At least one field must be used in the search"));
            }
            return reasons.ToArray();
        }
        #endregion

        #region ------------ CONNECTIONS ------------
        public override string[] GetConnectionPaths()
        {
            return new[] { OBJECT_EXISTS_PATH, OBJECT_DOES_NOT_EXISTS_PATH };
        }
        #endregion

        #region ------------ SERIALIZATION ------------
        // Keys guarded by ContainsValue are optional: when absent, the field keeps its initializer
        // default. The other keys are read without a check, so every stream has to carry them.
        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);
            _exchangeConnectionString = info.GetValue<VariableOrValueDataType>("_exchangeConnectionString");
            _resultVariable = info.GetString("_resultVariable");
            // The query type is read with no presence check, so a stream without "_queryType"
            // cannot rely on the And default.
            _queryType = info.GetValue<MessageQueryType>("_queryType");

            if (info.ContainsValue("_searchByName"))
            {
                _searchByName = info.GetBoolean("_searchByName");
            }
            if (info.ContainsValue("_nameQueryType"))
            {
                _nameQueryType = info.GetValue<MessageQueryAttributeQueryType>("_nameQueryType");
            }
            _IncidentNameValue = info.GetValue<VariableOrValueDataType>("_IncidentNameValue");

            if (info.ContainsValue("_searchByName"))
            {
                _searchByName = info.GetBoolean("_searchByName");
            }
            if (info.ContainsValue("_searchByDescription"))
            {
                _searchByDescription = info.GetBoolean("_searchByDescription");
            }
            if (info.ContainsValue("_descriptionQueryType"))
            {
                _descriptionQueryType = info.GetValue<MessageQueryAttributeQueryType>("_descriptionQueryType");
            }
            _IncidentDescriptionValue = info.GetValue<VariableOrValueDataType>("_IncidentDescriptionValue");

            //source
            _searchBySource = info.GetBoolean("_searchBySource");
            // The source query type and value are also read unconditionally, like the source flag
            // above.
            _SourceQueryType = info.GetValue<MessageQueryAttributeQueryType>("_SourceQueryType");
            _SourceValue = info.GetValue<VariableOrValueDataType>("_SourceValue");

            //PID
            _searchByProcessId = info.GetBoolean("_searchPID");
            // Process ID uses the keys "_searchPID" and "_pidValue", which differ from the field
            // names. They must stay equal to the keys written in WriteToStream.
            _processIDValue = info.GetValue<VariableOrValueDataType>("_pidValue");

            //created date
            _searchByCreateDate = info.GetBoolean("_searchByCreateDate");
            // Create date settings are read without a presence check, like the source and process
            // ID groups.
            _CreateDateQueryType = info.GetValue<MessageQueryAttributeQueryType>("_CreateDateQueryType");
            _CreateDateValue = info.GetValue<VariableOrValueDataType>("_CreateDateValue");

            //Search by FTS
            if (info.ContainsValue("_searchByFTS"))
            {
                // When the key is missing, follow the sun stays false, so loaded components
                // without it do not add that criterion.
                _searchByFTS = info.GetBoolean("_searchByFTS");
            }

            //Search by Open Incidents
            if (info.ContainsValue("_searchOpenIncidents"))
            {
                // When the key is missing, the open-only filter stays off and closed incidents are
                // returned as well.
                _searchOpenIncidents = info.GetBoolean("_searchOpenIncidents");
            }

            //Search by PTTID
            if (info.ContainsValue("_searchByProblemTicketTrackingID"))
            {
                _searchByProblemTicketTrackingID = info.GetBoolean("_searchByProblemTicketTrackingID");
            }
            if (info.ContainsValue("_problemTicketTrackingIDValue"))
            {
                // The key starts with a lowercase "p", unlike the field name, and must match the
                // key WriteToStream uses.
                _ProblemTicketTrackingIDValue = info.GetValue<VariableOrValueDataType>("_problemTicketTrackingIDValue");
            }
        }

        // Writes every key that ReadFromStream looks for, including the optional ones. Values are
        // looked up by key, so the write order does not have to follow the read order.
        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("_exchangeConnectionString", _exchangeConnectionString);
            info.AddValue("_resultVariable", _resultVariable);
            info.AddValue("_queryType", _queryType);

            info.AddValue("_searchByName", _searchByName);
            info.AddValue("_nameQueryType", _nameQueryType);
            info.AddValue("_IncidentNameValue", _IncidentNameValue);

            info.AddValue("_searchByDescription", _searchByDescription);
            info.AddValue("_descriptionQueryType", _descriptionQueryType);
            info.AddValue("_IncidentDescriptionValue", _IncidentDescriptionValue);

            info.AddValue("_searchBySource", _searchBySource);
            info.AddValue("_SourceQueryType", _SourceQueryType);
            info.AddValue("_SourceValue", _SourceValue);

            // These process ID keys are the ones ReadFromStream reads. Renaming them would break
            // loading of saved components.
            info.AddValue("_searchPID", _searchByProcessId);
            info.AddValue("_pidValue", _processIDValue);

            info.AddValue("_searchByCreateDate", _searchByCreateDate);
            info.AddValue("_CreateDateQueryType", _CreateDateQueryType);
            info.AddValue("_CreateDateValue", _CreateDateValue);

            info.AddValue("_searchByProblemTicketTrackingID", _searchByProblemTicketTrackingID);
            // This key must keep the same casing as in ReadFromStream, which checks for it with
            // ContainsValue before reading.
            info.AddValue("_problemTicketTrackingIDValue", _ProblemTicketTrackingIDValue);

            // The flags with no paired value are written last, and ReadFromStream reads both only
            // when present.
            info.AddValue("_searchByFTS", _searchByFTS);
            info.AddValue("_searchOpenIncidents", _searchOpenIncidents);

        }
        #endregion
    }
}
