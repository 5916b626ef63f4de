/*
 * Fetches every RecurringChangeRequest record, with no filter, from a relational-mapper message
 * exchange and routes the workflow on whether any exist. Run turns the configured connection value
 * into an exchange, writes the full array to the named result variable and returns "Found".
 * Otherwise it returns "Not Found" and leaves the data untouched. GetConnectionPaths and
 * GetAddedData advertise the same two paths and expose the result variable only on "Found".
 * ReadFromStream and WriteToStream store the two settings under matching keys.
 */
using System;
using LogicBase.Core;
using System.ComponentModel;
using LogicBase.Core.Messaging.Implementations;
using SD.DataTypesCore.Data.Change;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Messaging;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Data;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Framework;
using LogicBase.Core.Data.DataTypes;
using System.Collections.Generic;



namespace SD.Components.DB
{
    [ComponentCategory("ServiceDesk.Data.Changes.Recurring")]
    [ServiceContext("ServiceDesk")]
    public class GetAllRecurringChanges : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        /// <summary>
        /// Evaluated against the workflow data on each run, so it can be a literal or a variable
        /// reference; Run casts the resolved value to string and hands it to
        /// MessageExchangeFactory.
        /// </summary>
        private VariableOrValueDataType _exchangeConnectionString = new VariableOrValueDataType(typeof(string), "lme://server[:port]/queueName");
        private string _resultVariable;

        #region Component Properties

        [VariableType(typeof(string))]
        [Category("Inputs"), PropertyIndex(0)]
        [ComponentUsage("The message exchange to send this message to.")]
        public VariableOrValueDataType ExchangeConnectionString
        {
            get { return _exchangeConnectionString; }
            set { _exchangeConnectionString = value; IsValid(true); }
        }

        [VariableType(typeof(RecurringChangeRequest), true, true)]
        [Category("Outputs")]
        [Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string ResultVariable
        {
            get { return _resultVariable; }
            set { _resultVariable = value; IsValid(true); }
        }

        #endregion

        /// <summary>
        /// The cast to RelationalMapperExchange throws InvalidCastException if the connection
        /// resolves to a different exchange type, and nothing here catches it.
        /// </summary>
        public override string Run(IData data)
        {
            // Get the original params passed in
            string exchangeConnectionString = (string)_exchangeConnectionString.GetValue(data);

            // Get the exchange
            RelationalMapperExchange exchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange(exchangeConnectionString);

            // Get all recurring changes
            Array recurringChanges = exchange.GetAllObjects(typeof(RecurringChangeRequest));

            // Null and zero length both route to "Not Found"; example: three stored records give
            // an array of length 3, which is stored whole and routes to "Found".
            if (recurringChanges != null && recurringChanges.Length > 0)
            {
                // Set the results
                data[ResultVariable] = recurringChanges;
                return OBJECT_EXISTS_PATH;
            }
            else
                return OBJECT_DOES_NOT_EXISTS_PATH;
        }


        #region IMultiPathDataAdded Members

        public LogicBase.Core.Data.DataDefinition[] GetAddedData(string path)
        {
            // Declares the result variable only when Run would have written it, that is on "Found"
            // with a non-empty name; every other case returns an empty array.
            if (path == OBJECT_EXISTS_PATH &&
                !string.IsNullOrEmpty(ResultVariable))
                return new DataDefinition[] { new DataDefinition(ResultVariable, typeof(RecurringChangeRequest), true) };
            else
                return new DataDefinition[0];            
        }

        #endregion

        #region Validation
        protected override InvalidReason[] RunValidation()
        {
            InvalidReason[] invalidReasons = base.RunValidation();
            // Wraps the base reasons so a null from the base becomes an empty array; this
            // component adds no checks of its own.
            List<InvalidReason> _invalidReasons = new List<InvalidReason>();

            if (invalidReasons != null)
                _invalidReasons.AddRange(invalidReasons);

            return _invalidReasons.ToArray();

        }
        #endregion

        #region AbstractEventTrigger Members

        public override string[] GetConnectionPaths()
        {
            // Same constants that Run returns; a new outcome in Run needs an entry here as well.
            return new string[] { OBJECT_EXISTS_PATH, OBJECT_DOES_NOT_EXISTS_PATH};
        }

        #endregion


        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);

            // Uses the same key names as WriteToStream, after the base state; renaming a key would
            // stop previously saved settings from loading.
            _exchangeConnectionString = info.GetValue<VariableOrValueDataType>("_exchangeConnectionString");
            _resultVariable = info.GetString("_resultVariable");
        }

        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);

            info.AddValue("_exchangeConnectionString", _exchangeConnectionString);
            info.AddValue("_resultVariable", _resultVariable);
        }

        /// <summary>
        /// Hard coded results for determining if the object was found
        /// </summary>
        const string OBJECT_EXISTS_PATH = "Found";
        const string OBJECT_DOES_NOT_EXISTS_PATH = "Not Found";

    }
}
