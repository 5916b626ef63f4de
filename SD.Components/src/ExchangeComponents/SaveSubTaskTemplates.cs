/*
 * Stores one subtask template on a message exchange and routes the process to "Success" or
 * "Failure". Run resolves the exchange from the connection string input, reads the template from
 * the process data, wraps it in a message and puts it on the exchange. A null template and an
 * empty reference from Put both log an error and return "Failure". The component adds no process
 * variables on either path. Both inputs are persisted by ReadFromStream and WriteToStream, where
 * the template's key differs from its field name.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;


using LB = LogicBase.Core;
using LI = LogicBase.Framework;
using LM = LogicBase.Core.Messaging;
using LC = LogicBase.Core;
using LD = LogicBase.Core.Data;
using LCDT = LogicBase.Core.Data.DataTypes;
using LDT = LogicBase.Core.Data.DataTypes;

using SDC = SD.DataTypesCore;

#endregion

namespace SD.Components.ExchangeComponents
{
    [LB.ComponentCategory("ServiceDesk.Data.Subtasks")]
    [LB.Licensing.New.Attributes.ServiceContext("ServiceDesk")]
    public class SaveSubTaskTemplates : LC.AbstractMultiPathProcessComponent, LC.IMultiPathDataAdded
    {
        #region Members

        private const string PATH_SUCCESS = "Success";
        private const string PATH_FAILURE = "Failure";
        private LDT.VariableOrValueDataType _exchangeConnectionString = new LDT.VariableOrValueDataType(typeof (string), "lme://server[:port]/queueName");
        /// <summary>
        /// Has no default value, unlike the connection string, so the template must come from a
        /// bound variable or a set value.
        /// </summary>
        private LDT.VariableOrValueDataType _subTaskToStore = new LDT.VariableOrValueDataType(typeof (SD.DataTypesCore.Data.Incident.SubTaskTemplate));
        #endregion

        #region 'Inputs' Properties

        [LB.PropertySheets.PropertyIndex(0)]
        [LB.ComponentUsage("The message exchange to send this message to.")]
        [LB.VariableType(typeof(String))]
        [Category("Inputs")]
        public LDT.VariableOrValueDataType ExchangeConnectionString
        {
            get { return _exchangeConnectionString; }
            set
            {
                _exchangeConnectionString = value;
                IsValid(true);
            }
        }

        [Category("Inputs")]
        [LB.PropertySheets.PropertyIndex(0)]
        [LB.ComponentUsage("The message exchange to send this message to.")]
        [LB.VariableType(typeof(SDC.Data.Incident.SubTaskTemplate))]
        public LDT.VariableOrValueDataType SubTaskTemplateToStore
        {
            get { return _subTaskToStore; }
            set
            {
                _subTaskToStore = value;
                IsValid(true);
            }
        }

        #endregion'

        public override string Run(LB.Data.IData data)
        {
            List<LM.ExchangeAttributeQuery> parameters = new List<LM.ExchangeAttributeQuery>();

            string ExchangeString = (string)_exchangeConnectionString.GetValue(data);
            // The exchange is resolved before the null check, so even a null template needs a
            // connection string that resolves.
            LogicBase.Core.Messaging.IMessageExchange exchange = LogicBase.Core.Messaging.MessageExchangeFactory.GetExchange(ExchangeString);

            // The resolved value must be a SubTaskTemplate or null; any other type makes this cast
            // throw InvalidCastException.
            SDC.Data.Incident.SubTaskTemplate subTaskTemplateToStore = (SDC.Data.Incident.SubTaskTemplate)_subTaskToStore.GetValue(data);

            if( subTaskTemplateToStore != null)
            {
                var message = new LM.Message(subTaskTemplateToStore);
                // Put returns a reference string. Only a null or empty reference counts as
                // failure; any other content counts as saved.
                string storeRef = exchange.Put(message);

                if (string.IsNullOrEmpty(storeRef))
                {
                    log.LogError(this, "Could not save SubTaskTemplate, an error occured.");
                    return PATH_FAILURE;
                }
            }
            else
            {
                // Reached when the input resolves to null; no message is sent to the exchange.
                log.LogError(this, "You cannot save an empty SubTaskTemplate.");
                return PATH_FAILURE;
            }

            return PATH_SUCCESS;
        }

        public LB.Data.DataDefinition[] GetAddedData(string path)
        {
            // Returns a new empty array on every call, so neither path declares output variables.
            return new LB.Data.DataDefinition[0];           
        }

        protected override LI.InvalidReason[] RunValidation()
        {
            var toReturn = base.RunValidation();

            List<LI.InvalidReason> runReasons = new List<LI.InvalidReason>();

            return runReasons.ToArray();

        }

        #region Serialization Implementation

        public override string[] GetConnectionPaths()
        {
            return new string[2] { PATH_SUCCESS, PATH_FAILURE };
        }

        public override void ReadFromStream(LI.ObjectReadStream info)
        {
            base.ReadFromStream(info);
            _exchangeConnectionString = info.GetValue<LCDT.VariableOrValueDataType>("_exchangeConnectionString");
            // The stream key "_subTaskTemplateToStore" is not the field name. It must match the
            // key in WriteToStream, and saved streams depend on it staying as it is.
            _subTaskToStore  = info.GetValue<LCDT.VariableOrValueDataType>("_subTaskTemplateToStore");
        }

        public override void WriteToStream(LI.ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("_exchangeConnectionString", _exchangeConnectionString);
            info.AddValue("_subTaskTemplateToStore", _subTaskToStore);
        }

        #endregion
    }
}
