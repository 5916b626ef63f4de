/*
 * Looks up every ChangeRequest record whose is_available_as_template field equals "True" through a
 * relational-mapper message exchange, then routes the workflow by whether any came back. Run
 * resolves the exchange from the configured connection value, stores the whole array in the named
 * result variable and returns "Found". If nothing comes back it returns "Not Found" without
 * touching the data. GetConnectionPaths and GetAddedData publish the same two path names, and
 * expose the result variable only on "Found", the one path where Run writes it. ReadFromStream and
 * WriteToStream persist the two settings under matching keys.
 */
using System;
using System.Collections.Generic;
using LogicBase.Core;
using LogicBase.Core.Messaging.Implementations;
using System.ComponentModel;
using Brareza.ServiceDesk.Data;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Messaging;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Data;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Framework;
using LogicBase.Core.Data.DataTypes;


namespace SD.Components.DB
{
    [ComponentCategory("ServiceDesk.Data.Changes")]
    [ServiceContext("ServiceDesk")]
    public class GetAllChangesAvailableAsTemplate : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        /// <summary>
        /// Resolved against the workflow data on each run, so it can hold a literal value or a
        /// variable reference; Run casts the resolved value to string.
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

        [VariableType(typeof(ChangeRequest), true, true)]
        [Category("Outputs")]
        [Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string ResultVariable
        {
            get { return _resultVariable; }
            set { _resultVariable = value; IsValid(true); }
        }

        #endregion

        public override string Run(IData data)
        {
            // Get the original params passed in
            string exchangeConnectionString = (string)_exchangeConnectionString.GetValue(data);

            // Get the exchange
            RelationalMapperExchange exchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange(exchangeConnectionString);
            // Compares the field with Boolean.TrueString, the text "True", so only rows flagged as
            // templates are fetched.
            WhereCondition where = new FieldWhereCondition("is_available_as_template", MessageQueryAttributeQueryType.EQUAL, Boolean.TrueString);

            // Get all changes as template
            Array templateChanges = exchange.GetObjectsWhere(typeof(ChangeRequest), where);

            // A null result and a zero-length array both take "Not Found", and the result variable
            // is then left unset, which matches GetAddedData declaring nothing on that path.
            if (templateChanges != null && templateChanges.Length > 0)
            {
                // Set the results
                data[ResultVariable] = templateChanges;
                return OBJECT_EXISTS_PATH;
            }
            else
                return OBJECT_DOES_NOT_EXISTS_PATH;
        }


        #region IMultiPathDataAdded Members

        public DataDefinition[] GetAddedData(string path)
        {
            // Example: path "Found" with ResultVariable "Templates" yields one definition named
            // "Templates" of type ChangeRequest; "Not Found", or an empty name, yields an empty
            // array.
            if (path == OBJECT_EXISTS_PATH &&
                !string.IsNullOrEmpty(ResultVariable))
                return new DataDefinition[] { new DataDefinition(ResultVariable, typeof(ChangeRequest), true) };
            else
                return new DataDefinition[0];
        }

        #endregion

        #region Validation
        protected override InvalidReason[] RunValidation()
        {
            InvalidReason[] invalidReasons = base.RunValidation();
            // Copies the base reasons into a fresh list, so a null from the base becomes an empty
            // array; no component-specific checks are added.
            List<InvalidReason> _invalidReasons = new List<InvalidReason>();

            if (invalidReasons != null)
                _invalidReasons.AddRange(invalidReasons);

            return _invalidReasons.ToArray();

        }
        #endregion

        #region AbstractEventTrigger Members

        public override string[] GetConnectionPaths()
        {
            // Lists the same two constants that Run returns; any new outcome added to Run needs an
            // entry here too.
            return new string[] { OBJECT_EXISTS_PATH, OBJECT_DOES_NOT_EXISTS_PATH };
        }

        #endregion


        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);

            // Keys must match those in WriteToStream, and the base state is read first, mirroring
            // the write order.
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
