/*
 * Removes one entry, looked up by its identifier, from a message exchange and routes the workflow
 * on whether that entry was there. The exchange is found at run time from a connection string. Run
 * resolves both inputs against the current process data and checks Contains before calling Remove.
 * It then returns one of the two path names that GetConnectionPaths lists. WriteToStream and
 * ReadFromStream save and load the two inputs under the same keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Messaging;
using LogicBase.Core.PropertySheets;
using LogicBase.Framework;
using LogicBase.Core.Messaging.Implementations;
using LogicBase.Core.ExecutionStatus.StatusReports;
using System.Web.Services.Protocols;
using System.ComponentModel.Design;
using SD.DataAccess.Decorators;
using LogicBase.Core.Licensing.New.Attributes;

namespace SD.Components.DB
{
    [ComponentCategory("ServiceDesk.Data.Incidents")]
    [PropertyPageJoin("Inputs", new string[] { "Definition", "Message ID" })]
    [ServiceContext("ServiceDesk")]
    public class RemoveIncidentByID : AbstractMultiPathProcessComponent, IStorable
    {
        #region ------------ CONST ------------
        // Run returns these strings to choose the outgoing path, so they must stay the same as the
        // ones GetConnectionPaths returns.
        private const string OBJECT_EXISTS_PATH = "Found";
        private const string OBJECT_DOES_NOT_EXISTS_PATH = "Not Found";
        #endregion

        #region ------------ VARIABLES ------------
        // Holds either a literal or a variable reference. It is resolved on each run with
        // GetValue(data), so each run can target a different exchange.
        private VariableOrValueDataType _exchangeConnectionString = new VariableOrValueDataType(typeof(string), "lme://server[:port]/queueName");
        private VariableOrValueDataType _objectId;
        #endregion

        #region ------------ PROPERTIES ------------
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

        [PropertyIndex(2)]
        [VariableType(typeof(string))]
        [VariableOrValueNotEmptyRule]
        [Category("Inputs")]
        public VariableOrValueDataType ObjectId
        {
            get { return _objectId; }
            set
            {
                _objectId = value;
                IsValid(true);
            }
        }
        #endregion

        #region ------------ PROCESSING ------------
        public override string Run(IData data)
        {
            // A resolved value that is not a string makes this cast throw InvalidCastException,
            // while a null value passes through as null.
            var conn = (string)_exchangeConnectionString.GetValue(data);
            var q = MessageExchangeFactory.GetExchange(conn);

            var id = (string)ObjectId.GetValue(data);

            // Removal happens only after Contains succeeds, so a missing id leaves the exchange
            // untouched and takes "Not Found". For example, id "42" present gives a removal and
            // "Found"; id "42" absent gives "Not Found".
            if (q.Contains(id))
            {
                q.Remove(id);
                return OBJECT_EXISTS_PATH;
            }
            return OBJECT_DOES_NOT_EXISTS_PATH;
        }
        #endregion

        #region ------------ CONNECTIONS ------------
        public override string[] GetConnectionPaths()
        {
            return new[] { OBJECT_EXISTS_PATH, OBJECT_DOES_NOT_EXISTS_PATH };
        }
        #endregion

        #region ------------ SERIALIZATION ------------
        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);
            // These keys must match those read in ReadFromStream, or saved components will not
            // load their inputs.
            info.AddValue("_exchangeConnectionString", _exchangeConnectionString);
            info.AddValue("_objectId", _objectId);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);
            // Both keys are read with no presence check, so every saved stream has to carry them.
            _exchangeConnectionString = (VariableOrValueDataType)info.GetValue("_exchangeConnectionString", typeof(VariableOrValueDataType));
            _objectId = (VariableOrValueDataType)info.GetValue("_objectId", typeof(VariableOrValueDataType));
        }
        #endregion
    }
}
