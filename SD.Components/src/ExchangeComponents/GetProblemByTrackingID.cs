/*
 * Looks up one problem ticket by its tracking ID and branches on whether it was found. Run builds
 * a single equality query on the tracking_id attribute and asks the exchange for ProblemTicket
 * messages. When a payload of exactly that type comes back, it goes into the configured output
 * variable and the "Found" path is taken. Otherwise a debug line is logged and "Not Found" is
 * returned. GetAddedData declares the output variable for the "Found" path only, using the
 * persisted _dataType, which the stream methods save and restore along with the inputs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Text;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Messaging;
using LogicBase.Core.PropertySheets;
using LogicBase.Framework;
using Brareza.ServiceDesk.Data;

namespace SD.Components.ExchangeComponents
{
    [PropertyPageJoin("Inputs", "Definition", "Message ID")]
    [ComponentCategory("ServiceDesk.Data.Problems")]
    [ServiceContext("ServiceDesk")]
    public class GetProblemByTrackingID : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        /// <summary>
        /// Const path names shared by Run, GetConnectionPaths and GetAddedData; they must stay
        /// identical across the three.
        /// </summary>
        private const string OBJECT_EXISTS_PATH = "Found";
        private const string OBJECT_DOES_NOT_EXISTS_PATH = "Not Found";

        private VariableOrValueDataType _exchangeConnectionString = new VariableOrValueDataType(typeof(string), "lme://server[:port]/queueName");
        private VariableOrValueDataType problemProcessTrackingID;
        /// <summary>
        /// Starts as typeof(ProblemTicket) and is saved and read back with the component;
        /// GetAddedData declares the output with this type, while Run always checks against
        /// ProblemTicket itself.
        /// </summary>
        private Type _dataType = typeof(ProblemTicket);
        private string _resultObjectVariable;


        public GetProblemByTrackingID()
        {
            
        }



        [ComponentUsage("The message exchange to send this message to.")]
        [VariableType(typeof(string))]
        [Category("Inputs")]
        [PropertyIndex(0)]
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
        [Category("Inputs")]
        [VariableType(typeof(string))]
        [VariableOrValueNotEmptyRule]
        public VariableOrValueDataType ProblemProcessTrackingID
        {
            get { return problemProcessTrackingID; }
            set
            {
                problemProcessTrackingID = value;
                IsValid(true);
            }
        }

        /// <summary>
        /// Names the variable that receives the found ticket; its setter reruns validation like the
        /// inputs.
        /// </summary>
        [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        [Category("Outputs")]
        [VariableType(typeof(ProblemTicket), false, true)]
        public string ResultObjectVariable
        {
            get { return _resultObjectVariable; }
            set
            {
                _resultObjectVariable = value; 
                IsValid(true);
            }
        }
        public override string Run(IData data)
        {
            List<ExchangeAttributeQuery> queries = new List<ExchangeAttributeQuery>();

            string connectionString = (string)_exchangeConnectionString.GetValue(data); //Exchange Connection String

            // Uses the general IMessageExchange interface rather than casting, since this lookup
            // goes through Get and not through a relational query.
            IMessageExchange exchange = MessageExchangeFactory.GetExchange(connectionString);
            string problemTrackingID = (string)problemProcessTrackingID.GetValue(data);

            ExchangeAttributeQuery query = new ExchangeAttributeQuery();
            // Builds a single equality match on tracking_id, so only an exact tracking ID matches.
            query.Attribute = new ExchangeAttribute("tracking_id", problemTrackingID);
            query.QueryType = MessageQueryAttributeQueryType.Equals;


            queries.Add(query);

            // Queries for messages of type ProblemTicket that satisfy the tracking_id condition.
            Message[] messages = exchange.Get(typeof(ProblemTicket), queries.ToArray(), MessageQueryType.All);
            if (messages != null && messages.Length > 0)
            {
                // Only the first message is used; any further matches are ignored.
                object orgValue = messages[0].PayLoad;                 
                if (orgValue == null)
                    throw new Exception("Result Message PayLoad is Null");
                // Equals on the exact runtime type means a payload of a derived type fails this
                // test and falls through to "Not Found".
                if (orgValue.GetType().Equals(typeof(ProblemTicket)))
                {                    
                    data[ResultObjectVariable] = orgValue;
                    return OBJECT_EXISTS_PATH;
                }
            }
            // Reached when nothing comes back or when the first payload has another type; in both
            // cases the output variable is not written.
            log.LogDebug(this, "No Problems Found with this tracking ID");
            return OBJECT_DOES_NOT_EXISTS_PATH;
        }

        /// <summary>
        /// The designer sees exactly the two constants that Run can return.
        /// </summary>
        public override string[] GetConnectionPaths()
        {
            return new string[] { OBJECT_EXISTS_PATH, OBJECT_DOES_NOT_EXISTS_PATH };
        }

        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);

            info.AddValue("_exchangeConnectionString", _exchangeConnectionString);
            // The type object is written along with the inputs, so _dataType keeps whatever value
            // it had when saved.
            info.AddValue("_dataType", _dataType);
            info.AddValue("problemProcessTrackingID", problemProcessTrackingID);
            info.AddValue("_resultObjectVariable", _resultObjectVariable);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);

            _dataType = (Type)info.GetValue("_dataType", typeof(Type));
            _exchangeConnectionString = (VariableOrValueDataType)info.GetValue("_exchangeConnectionString", typeof(VariableOrValueDataType));
            problemProcessTrackingID = (VariableOrValueDataType)info.GetValue("problemProcessTrackingID", typeof(VariableOrValueDataType));
            _resultObjectVariable = (string)info.GetString("_resultObjectVariable");
        }

        #region IMultiPathDataAdded Members

        public DataDefinition[] GetAddedData(string path)
        {
            // Declares the output only for the "Found" path and only when a variable name is set
            // and _dataType is non-null; an empty name gives an empty array even on "Found".
            if (path == OBJECT_EXISTS_PATH && !string.IsNullOrEmpty(ResultObjectVariable) && _dataType != null)
            {
                // Passes false as the third argument, matching Run, which stores one ticket rather
                // than an array.
                return new DataDefinition[] { new DataDefinition(ResultObjectVariable, _dataType, false) };
            }
            else
                return new DataDefinition[0];
        }

        #endregion
    }
}
