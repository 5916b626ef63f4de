/*
 * Looks up one ChangeRequest record whose tracking_id column equals a given value, and routes the
 * workflow by whether one was found. Run resolves the exchange connection string and the tracking
 * ID against the running data package. It queries that exchange, stores the first match under
 * ResultVariable and returns "Found" or "Not Found". GetConnectionPaths offers exactly those two
 * names, and GetAddedData declares ResultVariable only downstream of "Found". The three settings
 * are saved and restored by key through WriteToStream and ReadFromStream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing.Design;
using System.ComponentModel;
using LogicBase.Core;
using LogicBase.Framework;
using LogicBase.Core.Data;
using LogicBase.Framework.Validation.WithNotification;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Messaging.Implementations;
using LogicBase.Core.Messaging;
using LogicBase.Core.Data.Editors;
using Brareza.ServiceDesk.Data;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.PropertySheets;

namespace SD.Components.DB
{
    [ComponentCategory("ServiceDesk.Data.Changes")]
    [ServiceContext("ServiceDesk")]
    public class GetChangeByTrackingID : AbstractMultiPathProcessComponent, IStorable, IMultiPathDataAdded
    {
        #region Private Members

        /// <summary>
        /// Run returns these exact strings, and GetConnectionPaths and GetAddedData compare against
        /// the same constants, so all three must use them rather than literals.
        /// </summary>
        private const string OBJECT_EXISTS_PATH = "Found";
        private const string OBJECT_DOES_NOT_EXISTS_PATH = "Not Found";

        VariableOrValueDataType _trackingID = new VariableOrValueDataType(typeof(string));
        VariableOrValueDataType _exchangeConnectionString = new VariableOrValueDataType(typeof(string), @"lme://server[:port]/queueName");

        string _resultVariable;
        #endregion

        #region Public Properties
        [Category("Inputs")]
        [VariableType(typeof(string))]
        public VariableOrValueDataType TrackingID
        {
            get { return _trackingID; }

            set
            {
                // Each setter in this class calls IsValid(true) so that validation is re-run as
                // soon as an input or output setting changes.
                _trackingID = value;
                IsValid(true);
            }
        }

        [PropertyIndex(0)]
        [ComponentUsage("The message exchange to send this message to.")]
        [Category("Inputs")]
        [VariableType(typeof(string))]
        public VariableOrValueDataType ExchangeConnectionString
        {
            get { return _exchangeConnectionString; }

            set
            {
                _exchangeConnectionString = value;
                IsValid(true);
            }
        }

        [Category("Outputs")]
        [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        [VariableType(typeof(ChangeRequest), false, true)]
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
        
        #region IMultiPathProcessComponent Members

        /// <summary>
        /// Start the process component.
        /// </summary>
        /// <param name="data">Package to pass data between process component</param>
        /// <returns>Return the path name</returns>
        public override string Run(IData data)
        {
            string connectionString = (string)_exchangeConnectionString.GetValue(data);
            // The cast requires the factory to hand back a RelationalMapperExchange for this
            // connection string; any other exchange type throws InvalidCastException here, before
            // any query runs.
            RelationalMapperExchange messageExchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange(connectionString);

            // The tracking ID is resolved from the data package at run time and compared for
            // equality against the tracking_id column.
            WhereCondition where = new FieldWhereCondition("tracking_id", MessageQueryAttributeQueryType.Equals, _trackingID.GetValue(data));

            // The single condition is wrapped in an array because GetObjectsWhere takes a list of
            // conditions.
            Array objects = messageExchange.GetObjectsWhere(typeof(ChangeRequest), new WhereCondition[] { @where });

            // A null result and an empty array are treated alike: both lead to "Not Found", and
            // ResultVariable is not written.
            if (objects != null && objects.Length > 0)
            {
                // When several rows share the tracking ID, only the element at index 0 is stored
                // and the rest are ignored.
                data[ResultVariable] = objects.GetValue(0);
                return OBJECT_EXISTS_PATH;
            }
            else
                return OBJECT_DOES_NOT_EXISTS_PATH;
        }

        #endregion IMultiPathProcess Members

        #region IDataAdder Members

        public LogicBase.Core.Data.DataDefinition[] GetAddedData(string path)
        {
            // The output variable is declared only for the "Found" path and only when a name is
            // set, so branches after "Not Found" never see it; every other case returns an empty
            // array.
            if (path == OBJECT_EXISTS_PATH && !string.IsNullOrEmpty(ResultVariable))
            {
                DataDefinition[] dataDefinition = new DataDefinition[1];
                dataDefinition[0] = new DataDefinition(ResultVariable, typeof(ChangeRequest));
                return dataDefinition;
            }
            else
                return new DataDefinition[0];
        }

        #endregion

        #region IValidWithNofication Members

        protected override InvalidReason[] RunValidation()
        {
            // No checks of its own are added here: the base reasons are copied into the list, and
            // a null base result yields an empty array.
            InvalidReason[] baseReasons = base.RunValidation();

            List<InvalidReason> invalidReasons = new List<InvalidReason>();
            if (baseReasons != null)
                invalidReasons.AddRange(baseReasons);

            return invalidReasons.ToArray();
        }

        #endregion

        #region IMultiPathComponent Members

        /// <summary>
        /// Gets the possible connections path names
        /// </summary>
        /// <returns></returns>
        public override string[] GetConnectionPaths()
        {
            return new string[] { OBJECT_EXISTS_PATH, OBJECT_DOES_NOT_EXISTS_PATH };
        }

        #endregion

        #region IStorable Members

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);

            // Values are looked up by the same key strings WriteToStream uses, so renaming a key
            // on only one side leaves that field unreadable from stored components.
            _exchangeConnectionString = info.GetValue<VariableOrValueDataType>("_exchangeConnectionString");
            _resultVariable = info.GetString("_resultVariable");
            _trackingID = info.GetValue<VariableOrValueDataType>("_trackingID");
        }

        public override void WriteToStream(ObjectWriteStream info)
        {
            // Base state is written before this class's three values, matching ReadFromStream,
            // which also calls the base first.
            base.WriteToStream(info);

            info.AddValue("_exchangeConnectionString", _exchangeConnectionString);
            info.AddValue("_resultVariable", _resultVariable);
            info.AddValue("_trackingID", _trackingID);
        }

        #endregion
    }
}
