/*
 * Looks up a change request by its process ID and routes the process to Found or Not Found. Run
 * opens the RelationalMapperExchange named by the connection string. It asks that exchange for
 * ChangeRequest objects whose process_id equals the resolved ProcessID, and on any match stores
 * the first one in the variable named by ResultVariable. GetAddedData mirrors that choice,
 * declaring the variable only for Found, so later steps see it exactly where Run has written it.
 * The remaining members persist the three settings and expose the two fixed paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using System.Linq;
using System.Text;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Framework;
using LogicBase.Core.Messaging.Implementations;
using Brareza.ServiceDesk.Lib;
using SD.Data;
using Alvovio.Components.AD.Shared;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Messaging;
using LogicBase.Core.Validate;
using LogicBase.Core.VersionControl;

namespace SD.Components.DB
{
    [ComponentCategory("ServiceDesk.Data.Changes")]
    [ServiceContext("ServiceDesk")]
    public class GetChangeByProcessID : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {

        #region Members

        private VariableOrValueDataType _processID = new VariableOrValueDataType(typeof(String));
        private VariableOrValueDataType _exchangeConnectionString = new VariableOrValueDataType(typeof(string), "lme://server[:port]/queueName");

        /// <summary>
        /// Path names shared by Run, GetAddedData and GetConnectionPaths; Run returns one of these
        /// two and no other.
        /// </summary>
        private const String OBJECT_EXISTS_PATH = "Found";
        private const String OBJECT_DOES_NOT_EXISTS_PATH = "Not Found";
        #endregion

        #region Properties
        #region Inputs
        [Category("Inputs")]
        [VariableType(typeof(String))]
        public VariableOrValueDataType ProcessID
        {
            get
            {
                return _processID;
            }
            set
            {
                _processID = value;
                IsValid(true);
            }
        }


        [VariableType(typeof(String))]
        [Category("Inputs"), ComponentUsage("The message exchange to send this message to.")]
        [LogicBase.Core.PropertySheets.PropertyIndex(0)]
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
        /// Name of the process variable that receives the matched ChangeRequest. It has no default,
        /// so it stays null until it is set in the designer or read from a stream.
        /// </summary>
        private string _resultVariable;
        [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        [VariableType(typeof(Brareza.ServiceDesk.Data.ChangeRequest), false, true)]
        [Category("Outputs")]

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

        public override string Run(IData data)
        {
            List<ExchangeAttributeQuery> mySearch = new List<ExchangeAttributeQuery>();
            string myConnectionString = (string)(_exchangeConnectionString.GetValue(data));
            RelationalMapperExchange myExchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange(myConnectionString);

            // The process ID is passed as resolved, with no cast to string, so the equality test
            // receives whatever value the variable holds.
            WhereCondition where = new FieldWhereCondition("process_id", MessageQueryAttributeQueryType.Equals, _processID.GetValue(data));
            Array results = myExchange.GetObjectsWhere(typeof(Brareza.ServiceDesk.Data.ChangeRequest), new WhereCondition[] { where });
            // A null array and an empty array both lead to Not Found. When several rows share the
            // process ID, only the first element is kept: three matches store results[0] and
            // discard the other two.
            if (results != null && results.Length > 0)
            {
                data[ResultVariable] = results.GetValue(0);
                return OBJECT_EXISTS_PATH;
            }
            else
                return OBJECT_DOES_NOT_EXISTS_PATH;

        }

        public DataDefinition[] GetAddedData(string path)
        {
            // Found with a named variable declares one ChangeRequest, flagged false, unlike the
            // list-valued search results elsewhere. Not Found or an empty name declares nothing.
            if (path == OBJECT_EXISTS_PATH && !String.IsNullOrEmpty(ResultVariable))
                return new DataDefinition[] { new DataDefinition(ResultVariable, typeof(Brareza.ServiceDesk.Data.ChangeRequest), false) };
            else
                return new DataDefinition[] { };
        }


        protected override InvalidReason[] RunValidation()
        {
            // Passes through the base class reasons, treating a null array as none; this component
            // adds no checks of its own.
            InvalidReason[] validResults = base.RunValidation();
            List<InvalidReason> myValidationResults = new List<InvalidReason>();

            if (validResults != null)
                myValidationResults.AddRange(validResults);

            return myValidationResults.ToArray();

        }

        public override string[] GetConnectionPaths()
        {
            return new string[] { OBJECT_EXISTS_PATH, OBJECT_DOES_NOT_EXISTS_PATH };
        }


        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream info)
        {
            base.ReadFromStream(info);
            // Each key read here matches one written in WriteToStream. The result name is stored
            // as a plain string and the other two as VariableOrValueDataType.
            _exchangeConnectionString = info.GetValue<VariableOrValueDataType>("_exchangeConnectionString");
            _resultVariable = info.GetString("_resultVariable");
            _processID = info.GetValue<VariableOrValueDataType>("_processID");
        }

        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("_exchangeConnectionString", _exchangeConnectionString);
            info.AddValue("_resultVariable", _resultVariable);
            info.AddValue("_processID", _processID);
        }
    }
}
