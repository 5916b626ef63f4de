/*
 * Builds a change-request search from designer settings and sends the process down a Found or Not
 * Found path. Each property setter stores its value and re-runs validation. RunValidation requires
 * at least one enabled criterion, and a value for each enabled criterion that takes input. At run
 * time Run turns each enabled criterion into an attribute query and asks the message exchange
 * named by ExchangeConnectionString for change-request messages. It writes the matching payloads
 * as an array into ResultVariable only on the Found path, which GetAddedData mirrors, while
 * WriteToStream and ReadFromStream persist every setting under fixed keys that must match on both
 * sides.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Messaging;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Framework;
using LogicBase.Core.Licensing.New.Attributes;

namespace SD.Components.DB
{
    /// <summary>
    /// The join groups these property categories onto one Search Criteria page, and the order
    /// attribute below puts that page first.
    /// </summary>
    [ComponentCategory("ServiceDesk.Data.Change")]
    [PropertyPageJoin("Search Criteria", "Search Type",
        "Add Criteria", "Name", "Description",
        "Create Date", "Priority", "Change Ticket Tracking Id", "Process ID",
        "Source", "Follow The Sun", "Status"
        )]
    [ComponentName("Search Changes Advanced")]
    [ServiceContext("ServiceDesk")]
    [PropertyPageOrder("Search Criteria", "Inputs", "Outputs", "Settings")]
    public class SearchChangesAdvanced : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        #region Private Constants

        /// <summary>
        /// Path names returned by Run and listed by GetConnectionPaths; GetAddedData compares
        /// against the same constant, so changing a value here keeps all three consistent.
        /// </summary>
        private const string OBJECT_EXISTS_PATH = "Found";
        private const string OBJECT_DOES_NOT_EXISTS_PATH = "Not Found";

        #endregion


        #region Private Variables
        /// <summary>
        /// Criterion switches; each enabled one adds one condition in Run. _searchByProcessId below
        /// starts true, so a freshly placed component already has one criterion selected.
        /// </summary>
        private bool _searchByName = false;
        private bool _searchByDescription = false;
        private bool _searchOpenChanges = false;

        /// <summary>
        /// Match mode for the name condition, used only when _searchByName is set.
        /// </summary>
        private MessageQueryAttributeQueryType _nameQueryType = MessageQueryAttributeQueryType.EQUALS;
        private VariableOrValueDataType _ChangeNameValue = new VariableOrValueDataType(typeof(string));

        private MessageQueryAttributeQueryType _descriptionQueryType = MessageQueryAttributeQueryType.EQUALS;
        private VariableOrValueDataType _ChangeDescriptionValue = new VariableOrValueDataType(typeof(string));

        private bool _searchByProcessId = true;
        private VariableOrValueDataType _processIDValue = new VariableOrValueDataType(typeof(string));

        /// <summary>
        /// Decides how Run's conditions combine at the exchange, e.g. AND requires every enabled
        /// condition to match.
        /// </summary>
        private MessageQueryType _queryType = MessageQueryType.AND;
        private VariableOrValueDataType _exchangeConnectionString = new VariableOrValueDataType(typeof(string), "lme://server[:port]/queueName");
        /// <summary>
        /// Name of the process variable that receives the result array; null until set in the
        /// designer or read from a stream.
        /// </summary>
        private string _resultVariable;
        #endregion


        #region Public Properties

        #region Search Criteria
        [Category("Add Criteria")]
        [PropertyIndex(0)]
        [DisplayName("Where name contains value")]
        public bool SearchByName
        {
            get
            {
                return _searchByName;
            }
            // Every setter in this class stores the value and then calls IsValid(true), so the
            // designer's validation state follows each change.
            set
            {
                _searchByName = value;
                IsValid(true);
            }
        }

        [Category("Add Criteria")]
        [PropertyIndex(1)]
        [DisplayName("Where description contains value")]
        public bool SearchByDescription
        {
            get
            {
                return _searchByDescription;
            }
            set
            {
                _searchByDescription = value;
                IsValid(true);
            }
        }

        /// <summary>
        /// Hidden in the property sheet while SearchByName is false; the stored value is still kept
        /// and serialized.
        /// </summary>
        [Category("Name")]
        [PropertyIndex(0)]
        [BoolConditionalHide("SearchByName", BoolConditionalHideType.HIDE_IF_FALSE)]
        public MessageQueryAttributeQueryType NameQueryType
        {
            get
            {
                return _nameQueryType;
            }
            set
            {
                _nameQueryType = value;
                IsValid(true);
            }
        }

        [Category("Name")]
        [PropertyIndex(2)]
        [VariableType(typeof(string))]
        [DisplayName("Name Search String")]
        [BoolConditionalHide("SearchByName", BoolConditionalHideType.HIDE_IF_FALSE)]
        public VariableOrValueDataType ChangeNameValue
        {
            get
            {
                return _ChangeNameValue;
            }
            set
            {
                _ChangeNameValue = value;
                IsValid(true);
            }
        }

        [Category("Description")]
        [PropertyIndex(0)]
        [BoolConditionalHide("SearchByDescription", BoolConditionalHideType.HIDE_IF_FALSE)]
        public MessageQueryAttributeQueryType DescriptionQueryType
        {
            get
            {
                return _descriptionQueryType;
            }
            set
            {
                _descriptionQueryType = value;
                IsValid(true);
            }
        }

        [Category("Description")]
        [PropertyIndex(2)]
        [VariableType(typeof(string))]
        [DisplayName("Description Search String")]
        [BoolConditionalHide("SearchByDescription", BoolConditionalHideType.HIDE_IF_FALSE)]
        public VariableOrValueDataType ChangeDescriptionValue
        {
            get
            {
                return _ChangeDescriptionValue;
            }
            set
            {
                _ChangeDescriptionValue = value;
                IsValid(true);
            }
        }

        /// <summary>
        /// Run always compares process ids with EQUALS_IGNORE_CASE; there is no query-type setting
        /// for this criterion.
        /// </summary>
        [Category("Add Criteria")]
        [PropertyIndex(4)]
        [DisplayName("Where process id equals value")]
        public bool SearchByProcessID
        {
            get
            {
                return _searchByProcessId;
            }
            set
            {
                _searchByProcessId = value;
                IsValid(true);
            }
        }

        [Category("Process ID")]
        [PropertyIndex(2)]
        [VariableType(typeof(string))]
        [BoolConditionalHide("SearchByProcessID", BoolConditionalHideType.HIDE_IF_FALSE)]
        public VariableOrValueDataType ProcessIDValue
        {
            get
            {
                return _processIDValue;
            }
            set
            {
                _processIDValue = value;
                IsValid(true);
            }
        }

        /// <summary>
        /// Applied to the whole condition list in Run, not to single criteria.
        /// </summary>
        [Category("Search Type")]
        public MessageQueryType QueryType
        {
            get
            {
                return _queryType;
            }
            set
            {
                _queryType = value;
                IsValid(true);
            }
        }

        /// <summary>
        /// Needs no value: Run adds a fixed condition that change_done equals bool.FalseString,
        /// which is "False".
        /// </summary>
        [Category("Add Criteria")]
        [PropertyIndex(7)]
        [DisplayName("Where the change is open")]
        public bool SearchOpenChanges
        {
            get
            {
                return _searchOpenChanges;
            }
            set
            {
                _searchOpenChanges = value;
                IsValid(true);
            }
        }

        #endregion
        #region Inputs

        /// <summary>
        /// Resolved once per Run as a string and handed to MessageExchangeFactory.GetExchange to
        /// choose the exchange that is queried.
        /// </summary>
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

        #endregion
        #region Outputs

        /// <summary>
        /// Typed as a change-request array variable; GetAddedData declares it only for the Found
        /// path.
        /// </summary>
        [Category("Outputs")]
        [VariableType(typeof(Brareza.ServiceDesk.Data.ChangeRequest), true, true)]
        [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        public string ResultVariable
        {
            get
            {
                return _resultVariable;
            }
            set
            {
                _resultVariable = value;
                IsValid(true);
            }
        }

        #endregion

        #endregion
        #region Run Method

        /// <summary>
        /// Conditions are appended in a fixed order (process id, name, description, open status)
        /// and then sent together with QueryType. Example: process id and open changes enabled with
        /// AND yields two conditions, process_id equal to the resolved id ignoring case and
        /// change_done equal to "False". If the exchange returns three messages of which two carry
        /// change requests, ResultVariable gets a two-element array and Run returns Found.
        /// </summary>
        public override string Run(IData data)
        {
            List<ExchangeAttributeQuery> messageQueryAttributes = new List<ExchangeAttributeQuery>();

            if (this.SearchByProcessID)
            {
                ExchangeAttributeQuery messageQueryAttribute = new ExchangeAttributeQuery();
                // GetValue resolves the configured literal or variable against the current process
                // data, so one component can search a different id on each run.
                messageQueryAttribute.Attribute = new ExchangeAttribute("process_id", ProcessIDValue.GetValue(data));
                messageQueryAttribute.QueryType = MessageQueryAttributeQueryType.EQUALS_IGNORE_CASE;
                messageQueryAttributes.Add(messageQueryAttribute);
            }

            if (this.SearchByName)
            {
                ExchangeAttributeQuery messageQueryAttribute = new ExchangeAttributeQuery();
                messageQueryAttribute.Attribute = new ExchangeAttribute("change_title", ChangeNameValue.GetValue(data));
                messageQueryAttribute.QueryType = this.NameQueryType;
                messageQueryAttributes.Add(messageQueryAttribute);
            }

            if (this.SearchByDescription)
            {
                ExchangeAttributeQuery messageQueryAttribute = new ExchangeAttributeQuery();
                messageQueryAttribute.Attribute = new ExchangeAttribute("change_description", ChangeDescriptionValue.GetValue(data));
                messageQueryAttribute.QueryType = this.DescriptionQueryType;
                messageQueryAttributes.Add(messageQueryAttribute);
            }

            if (this.SearchOpenChanges)
            {
                ExchangeAttributeQuery messageQueryAttribute = new ExchangeAttributeQuery();
                messageQueryAttribute.Attribute = new ExchangeAttribute("change_done", bool.FalseString);
                messageQueryAttribute.QueryType = MessageQueryAttributeQueryType.EQUALS;
                messageQueryAttributes.Add(messageQueryAttribute);
            }

            // The cast requires the resolved value to be a string; a value of another type throws
            // here.
            string exchangeStr = (string)_exchangeConnectionString.GetValue(data);
            IMessageExchange exchange = MessageExchangeFactory.GetExchange(exchangeStr);
            // Only change-request messages are requested, but the loop below still checks each
            // payload's exact type.
            Message[] messages = exchange.Get(typeof(Brareza.ServiceDesk.Data.ChangeRequest), messageQueryAttributes.ToArray(), QueryType);

            List<Brareza.ServiceDesk.Data.ChangeRequest> changeList = new List<Brareza.ServiceDesk.Data.ChangeRequest>();
            // A null payload aborts the whole run with an exception. A payload whose type is not
            // exactly the change-request type, including a subclass, is skipped without error.
            foreach (Message message in messages)
            {
                object payload = message.PayLoad;
                if (payload == null) throw new Exception("Result Message PayLoad is Null");
                if (payload.GetType().Equals(typeof(Brareza.ServiceDesk.Data.ChangeRequest)))
                    changeList.Add((Brareza.ServiceDesk.Data.ChangeRequest)payload);
            }

            List<Brareza.ServiceDesk.Data.ChangeRequest> objectList = changeList;
            // On Not Found the result variable is not written, so it keeps whatever value it held
            // before this run.
            if (objectList.Count > 0)
            {
                data[ResultVariable] = objectList.ToArray();
                return OBJECT_EXISTS_PATH;
            }
            else
                return OBJECT_DOES_NOT_EXISTS_PATH;
        }

        /// <summary>
        /// Tells the designer which variables exist after each outgoing path. The true flag marks
        /// ResultVariable as an array, matching the ToArray assignment in Run. The Not Found path,
        /// or an empty or unset ResultVariable, declares nothing.
        /// </summary>
        public DataDefinition[] GetAddedData(string path)
        {		
            if (path == OBJECT_EXISTS_PATH && !string.IsNullOrEmpty(ResultVariable))
            {
                DataDefinition[] result = new DataDefinition[1];
                result[0] = new DataDefinition(ResultVariable, typeof(Brareza.ServiceDesk.Data.ChangeRequest), true);
                return result;
            }

            return new DataDefinition[0];
        }
        #endregion

        #region Validation
        /// <summary>
        /// Starts from the base class's reasons, then adds one reason per enabled criterion with an
        /// empty value, and one more if no criterion is enabled. Example: all four switches off
        /// yields only "At least one field must be used in the search". Name enabled with an empty
        /// value yields the name error and no count error.
        /// </summary>
        protected override InvalidReason[] RunValidation()
        {
            InvalidReason[] invalidReasons = base.RunValidation();
            List<InvalidReason> reason = new List<InvalidReason>();
            if (invalidReasons != null) reason.AddRange(invalidReasons);

            bool isSearchSet = false;

            if (this.SearchByName)
            {
                isSearchSet = true;
                if (!this.ChangeNameValue.IsFilledIn())
                {
                    reason.Add(new InvalidReason(this, "Name Search Value must be filled in", new string[] { "ChangeNameValue" }));
                }
            }
            if (this.SearchByDescription)
            {
                isSearchSet = true;
                if (!this.ChangeDescriptionValue.IsFilledIn())
                {
                    reason.Add(new InvalidReason(this, "Description Search Value must be filled in", new string[] { "ChangeDescriptionValue" }));
                }
            }
            if (this.SearchByProcessID)
            {
                isSearchSet = true;
                if (!this.ProcessIDValue.IsFilledIn())
                {
                    reason.Add(new InvalidReason(this, "Process ID must be filled in", new string[] { "ProcessIDValue" }));
                }
            }
            // The open-changes criterion takes no input, so it only counts toward the at-least-one
            // rule.
            if (this.SearchOpenChanges)
            {
                isSearchSet = true;
            }

            if (!isSearchSet)
                reason.Add(new InvalidReason(this, "At least one field must be used in the search"));

            return reason.ToArray();
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Must list exactly the strings Run can return, so each outcome has a path that can be
        /// connected.
        /// </summary>
        public override string[] GetConnectionPaths()
        {
            string[] tmpRetPaths = { OBJECT_EXISTS_PATH, OBJECT_DOES_NOT_EXISTS_PATH };
            return tmpRetPaths;
        }

        /// <summary>
        /// Keys guarded by ContainsValue may be absent from a stream; the field then keeps its
        /// initializer, for example _searchOpenChanges stays false. The unguarded keys must be
        /// present. Every key must match WriteToStream exactly, including the short names
        /// _searchPID and _pidValue used for the process id fields.
        /// </summary>
        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);
            _exchangeConnectionString = info.GetValue<VariableOrValueDataType>("_exchangeConnectionString");
            _resultVariable = info.GetString("_resultVariable");
            _queryType = info.GetValue<MessageQueryType>("_queryType");
            if (info.ContainsValue("_searchByName"))
            {
                _searchByName = info.GetBoolean("_searchByName");
            }
            if (info.ContainsValue("_nameQueryType"))
            {
                _nameQueryType = info.GetValue<MessageQueryAttributeQueryType>("_nameQueryType");
            }
            _ChangeNameValue = info.GetValue<VariableOrValueDataType>("_ChangeNameValue");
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
            _ChangeDescriptionValue = info.GetValue<VariableOrValueDataType>("_ChangeDescriptionValue");
            _searchByProcessId = info.GetBoolean("_searchPID");
            _processIDValue = info.GetValue<VariableOrValueDataType>("_pidValue");
            if (info.ContainsValue("_searchOpenChanges"))
            {
                _searchOpenChanges = info.GetBoolean("_searchOpenChanges");
            }
        }

        public override void WriteToStream(ObjectWriteStream info)
        {
            // Base state is written before this class's keys, mirroring ReadFromStream, which also
            // calls the base first.
            base.WriteToStream(info);
            info.AddValue("_exchangeConnectionString", _exchangeConnectionString);
            info.AddValue("_resultVariable", _resultVariable);
            info.AddValue("_queryType", _queryType);
            info.AddValue("_searchByName", _searchByName);
            info.AddValue("_nameQueryType", _nameQueryType);
            info.AddValue("_ChangeNameValue", _ChangeNameValue);
            info.AddValue("_searchByDescription", _searchByDescription);
            info.AddValue("_descriptionQueryType", _descriptionQueryType);
            info.AddValue("_ChangeDescriptionValue", _ChangeDescriptionValue);
            info.AddValue("_searchPID", _searchByProcessId);
            info.AddValue("_pidValue", _processIDValue);
            info.AddValue("_searchOpenChanges", _searchOpenChanges);
        }
        #endregion
    }
}
