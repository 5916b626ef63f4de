/*
 * Searches problem tickets through a message exchange with a user-chosen set of criteria and puts
 * the matches into a process variable. Run builds one attribute query for each enabled criterion
 * (tracking id, process id, title, description) and sends them with the chosen query type. It
 * keeps only payloads that are ProblemTicket instances, and when SearchOpenProblems is set it
 * drops resolved tickets afterwards. Matches are stored in ResultVariable and take the Found path;
 * an empty list takes Not Found and leaves the variable untouched. RunValidation requires at least
 * one criterion and a value for every enabled one. The stream methods save all settings and read
 * some keys only when they are present.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Collections.Generic;
using Brareza.ServiceDesk.Data;
using Brareza.ServiceDesk.DataQuery;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Data.ComponentModel.Converters;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Framework;
using LogicBase.Core.Design.Components;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Messaging;
using LogicBase.Core.Messaging.Implementations;

namespace SD.Components.ExchangeComponents
{
    [LogicBase.Core.ComponentCategory("ServiceDesk.Data.Incidents")]
    [PropertyPageJoin("Search Criteria", new [] { "Search Type", "Add Criteria", "SearchByDescription", "SearchByName", "Problem Ticket Tracking Id", "Process ID" })]
    [PropertyPageOrder(new string[] { "Search Criteria", "Inputs", "Outputs", "Settings" })]
    [ServiceContext("ServiceDesk")]
    public class SearchProblemAdvanced : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        #region Private Variables

        // Run returns these path names, and GetConnectionPaths and GetAddedData use the same
        // strings, so they must stay in step.
        private const string OBJECT_EXISTS_PATH = "Found";

        private const string OBJECT_DOES_NOT_EXISTS_PATH = "Not Found";

        //Search By Name
        private bool _searchByName = false;
        // Comparison used for the title attribute; it applies only while _searchByName is true.
        private MessageQueryAttributeQueryType _nameQueryType = MessageQueryAttributeQueryType.Equals;
        private VariableOrValueDataType _problemNameValue = new VariableOrValueDataType(typeof(string));

        //Search By Description
        private bool _searchByDescription = false;
        // Comparison used for the description attribute; it applies only while
        // _searchByDescription is true.
        private MessageQueryAttributeQueryType _descriptionQueryType = MessageQueryAttributeQueryType.Equals;
        private VariableOrValueDataType _problemDescriptionValue = new VariableOrValueDataType(typeof(string));

        //Search By problemTicketTrackingID
        private bool _searchByProblemTicketTrackingID = false;
        private VariableOrValueDataType _ProblemTicketTrackingIDValue = new VariableOrValueDataType(typeof(string));
        //Search By Process ID
        private bool _searchByProcessId = true;
        // Process id search is the only criterion enabled by default, so a new component already
        // passes the at-least-one-criterion rule once a process id value is supplied.
        private VariableOrValueDataType _processIDValue = new VariableOrValueDataType(typeof(string));
        // Passed to the exchange together with the attribute queries to set how they are combined;
        // AND is the default.
        private MessageQueryType _queryType = MessageQueryType.AND;
        // Resolved in Run and handed to MessageExchangeFactory to choose the exchange that answers
        // the query.
        private VariableOrValueDataType _exchangeConnectionString = new VariableOrValueDataType(typeof(string), "lme://server[:port]/queueName");

        //Search Open Problems
        private bool _searchOpenProblems = false;
        // The variable that receives the ProblemTicket array, written only on the Found path.
        private string _resultVariable = "Outputs.Problems";
        #endregion

        #region Properties

        // Each criterion flag re-runs validation when changed, because enabling a criterion makes
        // its value required.
        [Category("Add Criteria")]
        [DisplayName("Where name contains value")]
        [PropertyIndex(0)]
        public bool SearchByName
        {
            get { return _searchByName; }
            set { _searchByName = value; IsValid(true); }
        }

        // Visible only while SearchByName is on; Run applies this comparison to the title
        // attribute.
        [Category("Add Criteria")]
        [BoolConditionalHide("SearchByName", BoolConditionalHideType.Visible)]
        [PropertyIndex(1)]
        public MessageQueryAttributeQueryType NameQueryType
        {
            get { return _nameQueryType; }
            set { _nameQueryType = value; IsValid(true); }
        }

        [Category("Add Criteria")]
        [PropertyIndex(2)]
        [VariableType(typeof(String))]
        [BoolConditionalHide("SearchByName", BoolConditionalHideType.Visible)]
        [DisplayName("Name Search String")]
        public VariableOrValueDataType ProblemNameValue
        {
            get { return _problemNameValue; }
            set { _problemNameValue = value; IsValid(true); }
        }

        [DisplayName("Where description contains value")]
        [Category("Add Criteria")]
        [PropertyIndex(3)]
        public bool SearchByDescription
        {
            get { return _searchByDescription; }
            set { _searchByDescription = value; IsValid(true); }
        }

        // Visible only while SearchByDescription is on; Run applies this comparison to the
        // description attribute.
        [Category("Add Criteria")]
        [BoolConditionalHide("SearchByDescription", BoolConditionalHideType.Visible)]
        [PropertyIndex(4)]
        public MessageQueryAttributeQueryType DescriptionQueryType
        {
            get { return _descriptionQueryType; }
            set { _descriptionQueryType = value; IsValid(true); }
        }

        [VariableType(typeof(String))]
        [Category("Add Criteria")]
        [PropertyIndex(5)]
        [BoolConditionalHide("SearchByDescription", BoolConditionalHideType.Visible)]
        [DisplayName("Description Search String")]
        public VariableOrValueDataType ProblemDescriptionValue
        {
            get { return _problemDescriptionValue; }
            set { _problemDescriptionValue = value; IsValid(true); }
        }

        [Category("Add Criteria")]
        [DisplayName("Where problem ticket tracking id equals value")]
        [PropertyIndex(6)]
        public bool SearchByProblemTicketTrackingID
        {
            get { return _searchByProblemTicketTrackingID; }
            set { _searchByProblemTicketTrackingID = value; IsValid(true); }
        }

        // Tracking id search always uses Equals, because no query type property exists for it.
        [Category("Problem Ticket Tracking ID")]
        [VariableType(typeof(String))]
        [BoolConditionalHide("SearchByProblemTicketTrackingID", BoolConditionalHideType.Visible)]
        [PropertyIndex(7)]
        public VariableOrValueDataType ProblemTicketTrackingIDValue
        {
            get { return _ProblemTicketTrackingIDValue; }
            set { _ProblemTicketTrackingIDValue = value; IsValid(true); }
        }

        [Category("Add Criteria")]
        [PropertyIndex(8)]
        [DisplayName("Where process id equals value")]
        public bool SearchByProcessID
        {
            get { return _searchByProcessId; }
            set { _searchByProcessId = value; IsValid(true); }
        }

        [BoolConditionalHide("SearchByProcessID", BoolConditionalHideType.Visible)]
        [PropertyIndex(9)]
        [Category("Process ID")]
        [VariableType(typeof(String))]
        public VariableOrValueDataType ProcessIDValue
        {
            get { return _processIDValue; }
            set { _processIDValue = value; IsValid(true); }
        }

        // Applies across all enabled attribute queries. AND narrows the results with every added
        // criterion, while OR widens them.
        [Category("Search Type")]
        public MessageQueryType QueryType
        {
            get { return _queryType; }
            set { _queryType = value; IsValid(true); }
        }

        // This flag adds nothing to the exchange query; Run filters the returned tickets on
        // Resolved afterwards. It still counts as a criterion in validation, so on its own it can
        // satisfy the at-least-one rule, and the exchange is then queried with an empty attribute
        // list.
        [DisplayName("Where the problem is open")]
        [Category("Add Criteria")]
        [PropertyIndex(10)]
        public bool SearchOpenProblems
        {
            get { return _searchOpenProblems; }
            set { _searchOpenProblems = value; IsValid(true); }
        }

        // Must resolve to a string at run time, because Run casts the resolved value directly to
        // string.
        [PropertyIndex(0)]
        [Category("Inputs")]
        [VariableType(typeof(String))]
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

        [Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [VariableType(typeof(ProblemTicket), true, true)]
        [Category("Outputs")]
        public string ResultVariable
        {
            get { return _resultVariable; }
            set { _resultVariable = value; IsValid(true); }
        }

        #endregion

        #region Overrides

        // Queries are added in a fixed order: tracking id, process id, title, description. For
        // example, with SearchByProcessID and SearchByName on, NameQueryType Contains and
        // QueryType AND, qParams holds process_id Equals <pid> followed by title Contains <name>,
        // so a ticket must satisfy both to come back.
        public override string Run(IData data)
        {
            List<ExchangeAttributeQuery> qParams = new List<ExchangeAttributeQuery>();
            if (SearchByProblemTicketTrackingID)
            {
                ExchangeAttributeQuery query = new ExchangeAttributeQuery();
                // Values are resolved against the current process data, so a variable-bound value
                // takes the value it holds for this run.
                query.Attribute = new ExchangeAttribute("tracking_id", ProblemTicketTrackingIDValue.GetValue(data));
                query.QueryType = MessageQueryAttributeQueryType.Equals;
                qParams.Add(query);
            }
            if (SearchByProcessID)
            {
                ExchangeAttributeQuery query = new ExchangeAttributeQuery();
                query.Attribute = new ExchangeAttribute("process_id", ProcessIDValue.GetValue(data));
                // Process id is always an exact match, as the "equals" display name states.
                query.QueryType = MessageQueryAttributeQueryType.Equals;
                qParams.Add(query);
            }
            if (SearchByName)
            {
                ExchangeAttributeQuery query = new ExchangeAttributeQuery();
                query.Attribute = new ExchangeAttribute("title", ProblemNameValue.GetValue(data));
                query.QueryType = NameQueryType;
                qParams.Add(query);
            }
            if (SearchByDescription)
            {
                ExchangeAttributeQuery query = new ExchangeAttributeQuery();
                query.Attribute = new ExchangeAttribute("description", ProblemDescriptionValue.GetValue(data));
                query.QueryType = DescriptionQueryType;
                qParams.Add(query);
            }

            // Reads the backing field directly; it is the same object the ExchangeConnectionString
            // property exposes.
            string exchangeConnection = (string)_exchangeConnectionString.GetValue(data);

            IMessageExchange exchange = MessageExchangeFactory.GetExchange(exchangeConnection);

            // Asks the exchange for ProblemTicket objects matching the attribute queries, combined
            // as QueryType specifies.
            Message[] messages = exchange.Get(typeof(ProblemTicket), qParams.ToArray(), QueryType);
            List<ProblemTicket> allProblems = new List<ProblemTicket>();
            foreach (Message message in messages)
            {
                // A single null payload aborts the whole search with an exception, while payloads
                // of any other type are skipped silently.
                object payload = (object)message.PayLoad;
                if (payload == null)
                    throw new Exception("Result Message PayLoad is Null");

                if (payload.GetType().Equals(typeof(ProblemTicket)))
                    allProblems.Add((ProblemTicket)payload);
            }

            // Without the open-only option, the unfiltered list is used as it is.
            List<ProblemTicket> problems = allProblems;


            //get only open problems
            if (SearchOpenProblems)
            {
                // A new list leaves allProblems unchanged; only tickets whose Resolved flag is
                // false are copied over.
                problems = new List<ProblemTicket>();
                foreach (ProblemTicket i in allProblems)
                {
                    if (i.Resolved == false)
                    {
                        problems.Add(i);
                    }
                }
            }

            //if we return at least one problem
            if (problems.Count > 0)
            {
                // The variable is written only when something matched, so on Not Found it keeps
                // whatever value it held before.
                data[ResultVariable] = problems.ToArray();
                return OBJECT_EXISTS_PATH;
            }

            return OBJECT_DOES_NOT_EXISTS_PATH;
        }

        // Declares the array variable only for Found, matching the only path on which Run writes
        // it.
        public DataDefinition[] GetAddedData(string path)
        {
            if (path == OBJECT_EXISTS_PATH && !string.IsNullOrEmpty(ResultVariable))
            {
                return new DataDefinition[] { new DataDefinition(ResultVariable, typeof(ProblemTicket), true) };
            }
            return new DataDefinition[0];
        }

        protected override InvalidReason[] RunValidation()
        {
            // Starts from the base class's reasons, which may be null; that is why the check below
            // comes before AddRange.
            InvalidReason[] reasons = base.RunValidation();

            List<InvalidReason> realReasons = new List<InvalidReason>();
            if (reasons != null)
                realReasons.AddRange(reasons);

            //continue validating other properties

            //Search By Name
            var hasSearchCriteria = false;
            // Each enabled criterion marks that a criterion exists and requires its value to be
            // filled in; disabled criteria are not checked.
            if (SearchByName)
            {
                hasSearchCriteria = true;
                if (!ProblemNameValue.IsFilledIn()) realReasons.Add(new InvalidReason(this, "Name Search Value must be filled in", "ProblemNameValue"));
            }

            //Search By Description
            if (SearchByDescription)
            {
                hasSearchCriteria = true;
                if (!ProblemDescriptionValue.IsFilledIn()) realReasons.Add(new InvalidReason(this, "Description Search Value must be filled in", "ProblemDescriptionValue"));
            }

            //Search By Process ID
            if (SearchByProcessID)
            {
                hasSearchCriteria = true;
                if (!ProcessIDValue.IsFilledIn()) realReasons.Add(new InvalidReason(this, "Process ID must be filled in", "ProcessIDValue"));
            }

            //Search By problemTicketTrackingID
            if (SearchByProblemTicketTrackingID)
            {
                hasSearchCriteria = true;
                if (!ProblemTicketTrackingIDValue.IsFilledIn()) realReasons.Add(new InvalidReason(this, "Problem Ticket Tracking ID must be filled in", "ProblemTicketTrackingIDValue"));
            }
            // Open-only filtering counts as a criterion but needs no value.
            if (SearchOpenProblems)
            {
                hasSearchCriteria = true;
            }

            // With no criterion enabled, Run would send no attributes and keep no filter, so this
            // configuration is reported as invalid.
            if (!hasSearchCriteria)
                realReasons.Add(new InvalidReason(this, "At least one field must be used in the search"));

            return realReasons.ToArray();
        }

        public override string[] GetConnectionPaths()
        {
            return new string[] { OBJECT_EXISTS_PATH, OBJECT_DOES_NOT_EXISTS_PATH };
        }

        // Keys guarded with ContainsValue are optional and keep their field defaults when absent;
        // the other keys are read unconditionally.
        public override void ReadFromStream(ObjectReadStream info)
        {

            base.ReadFromStream(info);

            _exchangeConnectionString = info.GetValue<VariableOrValueDataType>("_exchangeConnectionString");
            _resultVariable = info.GetString("_resultVariable");

            _queryType = info.GetValue<MessageQueryType>("_queryType");

            //Read Name values if available (do not err if they are not there)
            if (info.ContainsValue("_searchByName"))
            {
                _searchByName = info.GetBoolean("_searchByName");
            }

            if (info.ContainsValue("_nameQueryType"))
            {
                _nameQueryType = info.GetValue<MessageQueryAttributeQueryType>("_nameQueryType");
            }

            _problemNameValue = info.GetValue<VariableOrValueDataType>("_problemNameValue");


            //Read Description values if available (do not err if they are not there)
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

            _problemDescriptionValue = info.GetValue<VariableOrValueDataType>("_problemDescriptionValue");

            // find enabled params

            _searchByProcessId = info.GetBoolean("_searchPID");
            // Process id settings are stored under the short keys _searchPID and _pidValue rather
            // than the field names, and WriteToStream uses the same keys.
            _processIDValue = info.GetValue<VariableOrValueDataType>("_pidValue");

            if (info.ContainsValue("_searchOpenProblems"))
            {
                _searchOpenProblems = info.GetBoolean("_searchOpenProblems");
            }

            //set Tracking ID
            if (info.ContainsValue("_searchByProblemTicketTrackingID")) {
                _searchByProblemTicketTrackingID = info.GetBoolean("_searchByProblemTicketTrackingID");
            }
            if (info.ContainsValue("_problemTicketTrackingIDValue"))
            {
                // The saved key starts with a lowercase letter although the field starts with an
                // uppercase one; only the key has to match WriteToStream.
                _ProblemTicketTrackingIDValue = info.GetValue<VariableOrValueDataType>("_problemTicketTrackingIDValue");
            }
        }

        // Writes every setting unconditionally after the base class values. Key names here must
        // stay in step with ReadFromStream, including the short process id keys.
        public override void WriteToStream(ObjectWriteStream info)
        {

            base.WriteToStream(info);

            info.AddValue("_exchangeConnectionString", _exchangeConnectionString);
            info.AddValue("_resultVariable", _resultVariable);

            info.AddValue("_queryType", _queryType);

            //Write Name values
            info.AddValue("_searchByName", _searchByName);
            info.AddValue("_nameQueryType", _nameQueryType);
            info.AddValue("_problemNameValue", _problemNameValue);

            //Write Description values
            info.AddValue("_searchByDescription", _searchByDescription);
            info.AddValue("_descriptionQueryType", _descriptionQueryType);
            info.AddValue("_problemDescriptionValue", _problemDescriptionValue);

            // write if enabled

            info.AddValue("_searchPID", _searchByProcessId);
            info.AddValue("_pidValue", _processIDValue);

            //write change for searchbyproblemtrackingid
            info.AddValue("_searchByProblemTicketTrackingID", _searchByProblemTicketTrackingID);
            info.AddValue("_problemTicketTrackingIDValue", _ProblemTicketTrackingIDValue);

            //write problem open changes
            info.AddValue("_searchOpenProblems", _searchOpenProblems);
        }

        #endregion
    }
}
