/*
 * Searches incident templates by name and stores the matches in a process variable. Run builds a
 * single attribute query on template_name from the configured comparison type and name value. It
 * sends that query to the exchange named by the connection string and keeps each returned payload
 * whose runtime type is exactly the incident template type. If any payloads remain, the array is
 * written to the result variable and Run takes the Found path; otherwise it takes Not Found.
 * GetAddedData declares that variable only on the Found path, which matches where Run writes it,
 * and the stream methods persist the four settings under fixed keys.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using LogicBase.Core.Data;
using DataTypes = LogicBase.Core.Data.DataTypes;
using LogicBase.Framework;
using LogicBase.Core;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Messaging;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities.PropertySheets;
using Brareza.ServiceDesk.Data;

namespace SD.Components.ExchangeComponents
{
    [ComponentCategory("ServiceDesk.Data.IncidentTemplate")]
    [ServiceContext("ServiceDesk")]
    public class SearchIncidentTemplates : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {

        private const string OBJECT_EXISTS_PATH = "Found";
        private const string OBJECT_DOES_NOT_EXISTS_PATH = "Not Found";

        #region properties

        /// <summary>
        /// Name of the process variable that receives the found templates; Run writes to it only
        /// when it takes the Found path.
        /// </summary>
        private string _resultVariable;

        [System.ComponentModel.Category("Name")]
        public MessageQueryAttributeQueryType NameQueryType
        {
            get { return this._nameQueryType; }
            set { this._nameQueryType = value; IsValid(true); }
        }

        /// <summary>
        /// Comparison applied to template_name; it stays Equals until it is set otherwise.
        /// </summary>
        private MessageQueryAttributeQueryType _nameQueryType = MessageQueryAttributeQueryType.Equals;

        DataTypes.VariableOrValueDataType _nameValue = new DataTypes.VariableOrValueDataType(typeof(string));
        [System.ComponentModel.Category("Name")]
        [VariableType(typeof(string))]
        public DataTypes.VariableOrValueDataType NameValue
        {
            get { return this._nameValue; }
            set { this._nameValue = value; IsValid(true); }
        }


        DataTypes.VariableOrValueDataType _exchangeConnectionString = new DataTypes.VariableOrValueDataType(typeof(string), "lme://server[:port]/queueName");
        [ComponentUsage("The message exchange to send this message to.")]
        [PropertyIndex(0)]
        [VariableType(typeof(string))]
        [System.ComponentModel.Category("Inputs")]
        public DataTypes.VariableOrValueDataType ExchangeConnectionString
        {
            get { return this._exchangeConnectionString; }
            set { this._exchangeConnectionString = value; IsValid(true); }
        }

        [System.ComponentModel.Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Category("Outputs")]
        [VariableType(typeof(Brareza.ServiceDesk.Data.IncidentTemplate), true, true)]
        public string ResultVariable
        {
            get { return _resultVariable; }
            set { _resultVariable = value; IsValid(true); }
        }

        #endregion

        #region methods
        public override string Run(IData data)
        {


            List<ExchangeAttributeQuery> queries = new List<ExchangeAttributeQuery>();
            ExchangeAttributeQuery query = new ExchangeAttributeQuery();
            // The name value goes into the attribute uncast, as whatever GetValue returns for the
            // current process data.
            query.Attribute = new ExchangeAttribute("template_name", this.NameValue.GetValue(data));
            query.QueryType = this.NameQueryType;
            queries.Add(query);


            string connectionString = (string)_exchangeConnectionString.GetValue(data);

            IMessageExchange exchange = MessageExchangeFactory.GetExchange(connectionString);

            // The per-attribute comparison comes from NameQueryType, while the request as a whole
            // is sent with MessageQueryType.Contains.
            Message[] messages = exchange.Get(typeof(Brareza.ServiceDesk.Data.IncidentTemplate), queries.ToArray(), MessageQueryType.Contains);

            ArrayList resultList = new ArrayList();
            foreach (Message message in messages)
            {
                object result = message.PayLoad;

                // A null payload aborts the whole search with an exception rather than being
                // skipped, so no partial result is stored.
                if (result == null)
                    throw new Exception("Result Message PayLoad is Null");

                // The check compares exact types, so payloads of a subclass or of any other type
                // are dropped without error. For example, three messages where one carries another
                // type give a two-element result.
                if (result.GetType().Equals(typeof(Brareza.ServiceDesk.Data.IncidentTemplate)))
                    resultList.Add(result);
            }

            if (resultList.Count > 0)
            {
                // ToArray with an element type yields a typed template array rather than an object
                // array.
                data[this.ResultVariable] = resultList.ToArray(typeof(Brareza.ServiceDesk.Data.IncidentTemplate));
                return OBJECT_EXISTS_PATH;
            }
            else
                return OBJECT_DOES_NOT_EXISTS_PATH;
        }


        public DataDefinition[] GetAddedData(string path)
        {
            // The variable is declared only for the Found path and only when a name is set; with
            // an empty name, no data is added on either path.
            if (path == OBJECT_EXISTS_PATH && !String.IsNullOrEmpty(this.ResultVariable))
            {
                return new DataDefinition[] { new DataDefinition(ResultVariable, typeof(Brareza.ServiceDesk.Data.IncidentTemplate), true) };
            }
            else
            {
                return new DataDefinition[] { };
            }

        }

        protected override InvalidReason[] RunValidation()
        {
            InvalidReason[] reasons = base.RunValidation();
            List<InvalidReason> list = new List<InvalidReason>();
            return list.ToArray();
        }

        public override string[] GetConnectionPaths()
        {
            return new string[] { OBJECT_EXISTS_PATH, OBJECT_DOES_NOT_EXISTS_PATH };
        }

        #endregion

        #region data

        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream info)
        {
            base.ReadFromStream(info);

            this._exchangeConnectionString = info.GetValue<DataTypes.VariableOrValueDataType>("_exchangeConnectionString");
            this._resultVariable = info.GetString("_resultVariable");

            this._nameQueryType = info.GetValue<LogicBase.Core.Messaging.MessageQueryAttributeQueryType>("_nameQueryType");
            this._nameValue = info.GetValue<DataTypes.VariableOrValueDataType>("_nameValue");
        }

        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream info)
        {
            base.WriteToStream(info);

            info.AddValue("_exchangeConnectionString", this._exchangeConnectionString);
            info.AddValue("_resultVariable", this._resultVariable);

            info.AddValue("_nameQueryType", _nameQueryType);
            info.AddValue("_nameValue", _nameValue);
        }
        #endregion
    }
}
