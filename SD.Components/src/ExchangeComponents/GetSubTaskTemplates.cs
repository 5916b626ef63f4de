/*
 * Reads subtask templates from a message exchange into a process variable and routes the process
 * by whether any were found. Run resolves the exchange connection string against the process data
 * and asks the exchange for SubTaskTemplate messages. It collects the matching payloads, stores
 * them as one typed array under ResultVariable and returns "Found"; when none match it returns
 * "Not Found" and writes nothing. GetAddedData declares that variable only for the "Found" path,
 * which matches what Run writes. ReadFromStream and WriteToStream persist the two inputs under the
 * same keys, so those keys must change together.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Drawing.Design;
using System.Linq;
using System.Text;


using LB = LogicBase.Core;
using LI = LogicBase.Framework;
using LM = LogicBase.Core.Messaging;
using LC = LogicBase.Core;
using LD = LogicBase.Core.Data;
using LCDT = LogicBase.Core.Data.DataTypes;
using LDT = LogicBase.Core.Data.DataTypes;
using LBD = LogicBase.Core.Data.TypeEditors;

using SDC = SD.DataTypesCore;

#endregion

namespace SD.Components.ExchangeComponents
{
    [LB.ComponentCategory("ServiceDesk.Data.Subtasks")]
    [LB.Licensing.New.Attributes.ServiceContext("ServiceDesk")]
    public class GetSubTaskTemplates : LC.AbstractMultiPathProcessComponent, LC.IMultiPathDataAdded
    {
        #region Members

        /// <summary>
        /// These path names are what Run returns. GetConnectionPaths and GetAddedData use the same
        /// constants, so renaming one changes all three places.
        /// </summary>
        private const string OBJECT_EXISTS_PATH = "Found";
        private const string OBJECT_DOES_NOT_EXISTS_PATH = "Not Found";
        /// <summary>
        /// Starts as a literal string value rather than a variable binding; Run casts whatever it
        /// resolves to string.
        /// </summary>
        private LDT.VariableOrValueDataType _exchangeConnectionString = new LDT.VariableOrValueDataType(typeof (string), "lme://server[:port]/queueName");

        private string _resultVariable;

        #endregion

        #region 'Inputs' Properties

        [LB.PropertySheets.PropertyIndex(0)]
        [LB.VariableType(typeof(String))]
        [LB.ComponentUsage("The message exchange to send this message to.")]
        [Category("Inputs")]
        public LDT.VariableOrValueDataType ExchangeConnectionString
        {
            get { return _exchangeConnectionString; }
            set
            {
                _exchangeConnectionString = value;
                // IsValid(true) runs after the assignment, so the check sees the new input rather
                // than the old one.
                IsValid(true);
            }
        }
       

        #endregion'

        #region 'Outputs' Properties

  
        [LB.VariableType(typeof(SDC.Data.Incident.SubTaskTemplate), true, true)]
        [Editor(typeof(LBD.VariableTypeEditor), typeof (UITypeEditor))]
        [Category("Outputs")]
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



        public override string Run(LB.Data.IData data)
        {
            List<LM.ExchangeAttributeQuery> parameters = new List<LM.ExchangeAttributeQuery>();

            string ExchangeString = (string)_exchangeConnectionString.GetValue(data);
            LogicBase.Core.Messaging.IMessageExchange exchange = LogicBase.Core.Messaging.MessageExchangeFactory.GetExchange(ExchangeString);

            LM.Message[] messages = exchange.Get(typeof(SDC.Data.Incident.SubTaskTemplate), 500);
            ArrayList paramsFound = new ArrayList();

            foreach (LM.Message message in messages)
            {
                // A null payload throws and ends the run without taking either path, even if
                // earlier messages already matched.
                object payload = message.PayLoad;
                if (payload ==  null )
                    throw new Exception("Result Message PayLoad is Null");

                // The payload's exact runtime type must be SubTaskTemplate; a derived type or any
                // other type is skipped without error.
                if (payload.GetType().Equals(typeof(SDC.Data.Incident.SubTaskTemplate)))
                    paramsFound.Add(payload);
            }

            if (paramsFound.Count > 0)
            {
                // ArrayList.ToArray(Type) builds a SubTaskTemplate[] rather than an object[]. For
                // example, three matching messages give a typed array of length 3 in the variable.
                data[this.ResultVariable] = paramsFound.ToArray(typeof (SDC.Data.Incident.SubTaskTemplate));
                
                return OBJECT_EXISTS_PATH;
            }

            // Nothing is written to the process data on this path.
            return OBJECT_DOES_NOT_EXISTS_PATH;
        }



        public LB.Data.DataDefinition[] GetAddedData(string path)
        {
            // A null or empty ResultVariable declares nothing even on "Found", and the "Not Found"
            // path never adds data.
            if (path == OBJECT_EXISTS_PATH && !string.IsNullOrEmpty(ResultVariable))
                return new LB.Data.DataDefinition[]
                           {
                               new LB.Data.DataDefinition(ResultVariable, typeof (SDC.Data.Incident.SubTaskTemplate),
                                                          true)
                           };
          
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
            return new string[2] {OBJECT_EXISTS_PATH, OBJECT_DOES_NOT_EXISTS_PATH};
        }

        public override void ReadFromStream(LI.ObjectReadStream info)
        {
            base.ReadFromStream(info);
            // These keys must match the ones written in WriteToStream. Base state is read first,
            // mirroring the write side.
            _exchangeConnectionString = info.GetValue<LCDT.VariableOrValueDataType>("_exchangeConnectionString");
            _resultVariable = info.GetString("_resultVariable");
        }
        public override void WriteToStream(LI.ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("_exchangeConnectionString", _exchangeConnectionString);
            info.AddValue("_resultVariable", _resultVariable);
        }

        #endregion
    }
}
