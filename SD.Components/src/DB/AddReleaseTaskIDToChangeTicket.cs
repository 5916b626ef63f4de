/*
 * Stores a release task ID on a change record by issuing a single UPDATE through a message
 * exchange. Run resolves the three configured inputs against the running process data and opens
 * the exchange named by the connection string. It then sets the task_idof_implementation_action
 * column of ServiceDeskChangeManagement rows whose tracking_id equals the given tracking ID.
 * WriteToStream and ReadFromStream persist the same three inputs under matching keys, so a saved
 * component reloads with its configuration.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.ComponentModel;
using System.Drawing.Design;
using System.Data;
using System.Net.Mail;

using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Messaging;
using LogicBase.Core.Messaging.Implementations;
using LogicBase.Core.Validate;
using LogicBase.Core.VersionControl;
using LogicBase.Framework;
using LogicBase.Core.PropertySheets;

using Brareza.ServiceDesk.SDK.Legacy.NET.Change;
using Brareza.ServiceDesk.SDK.Legacy.NET.Security;
using Alvovio.Components.AD.Shared.Legacy;
using Brareza.ServiceDesk.Lib;
using Alvovio.Components.ActiveDirectory.Shared.Legacy;


namespace SD.Components.DB
{
    [ServiceContext("ServiceDesk")]
    [ComponentCategory("ServiceDesk.Data.Problems")]
    [PropertyPageJoin("Inputs", "Definition", "Message ID")]
    public class AddReleaseTaskIDToChangeTicket :
        AbstractSinglePathProcessComponent
    {
        #region Members

        /// <summary>
        /// Resolved in Run to the connection string passed to MessageExchangeFactory. The exchange
        /// it names must be a RelationalMapperExchange, or the cast in Run throws
        /// InvalidCastException.
        /// </summary>
        private VariableOrValueDataType _exchangeConnectionString = new VariableOrValueDataType(typeof(string), "lme://server[:port]/queueName");

        #endregion
        #region Properties

        [PropertyIndex(0)]
        [VariableType(typeof(String))]
        [ComponentUsage("The message exchange to send this message to.")]
        [Category("Inputs")]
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


        /// <summary>
        /// Value compared with the tracking_id column; rows whose tracking_id equals it receive the
        /// update.
        /// </summary>
        VariableOrValueDataType changeProcessTrackingID;
        [PropertyIndex(2)]
        [Category("Inputs")]
        [VariableType(typeof(String))]
        [VariableOrValueNotEmptyRule()]
        public VariableOrValueDataType ChangeProcessTrackingID
        {
            get
            {
                return changeProcessTrackingID;
            }
            set
            {
                changeProcessTrackingID = value;
                this.IsValid(true);
            }
        }

        /// <summary>
        /// Value written into the task_idof_implementation_action column of the matched rows.
        /// </summary>
        VariableOrValueDataType releaseTaskID;
        [Category("Inputs")]
        [PropertyIndex(2)]
        [VariableOrValueNotEmptyRule()]
        [VariableType(typeof(String))]
       public VariableOrValueDataType ReleaseTaskID
        {
            get
            {
                return releaseTaskID;
            }
            set
            {
                releaseTaskID = value;
                this.IsValid(true);
            }
        }


        #endregion



        public override void Run(IData data)
        {
            List<ExchangeAttributeQuery> mySearch = new List<ExchangeAttributeQuery>();

            //Cast properties to string
            string myConnectionString = (string)(_exchangeConnectionString.GetValue(data));
             // These casts accept a null value but throw InvalidCastException if a variable
             // resolves to something other than a string.
             string myChangeProcessTrackingIDValue = (string)this.changeProcessTrackingID.GetValue(data);
            string myReleaseTaskIDValue = (string)this.releaseTaskID.GetValue(data);

            RelationalMapperExchange myExchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange(myConnectionString);

            // Only one column is set. The AndWhereSet below wraps the single tracking_id equality,
            // so an update with no matching row changes nothing.
            FieldSetValue[] setValues = new FieldSetValue[] { new FieldSetValue("task_idof_implementation_action", myReleaseTaskIDValue) };

            WhereCondition[] wheres = new WhereCondition[] { new FieldWhereCondition("tracking_id", MessageQueryAttributeQueryType.Equals, myChangeProcessTrackingIDValue) };

            AndWhereSet ws = new AndWhereSet(wheres);

            // The update's outcome is not inspected, so Run finishes the same way whether zero or
            // many rows matched.
            myExchange.RunUpdateQuery(new UpdateStatement("ServiceDeskChangeManagement", setValues, ws));
        }



        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream info)
        {
            base.WriteToStream(info);
            // Keys written here must match those read in ReadFromStream. Renaming a key on only
            // one side breaks reloading of that input.
            info.AddValue("_exchangeConnectionString", _exchangeConnectionString);
            info.AddValue("changeProcessTrackingID", this.changeProcessTrackingID);
            info.AddValue("releaseTaskID", this.releaseTaskID);
        }

        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream info)
        {
            base.ReadFromStream(info);
            _exchangeConnectionString = (VariableOrValueDataType)info.GetValue("_exchangeConnectionString", typeof(VariableOrValueDataType));
            changeProcessTrackingID = (VariableOrValueDataType)info.GetValue("changeProcessTrackingID", typeof(VariableOrValueDataType));
            // The generic and the typed GetValue forms are both used here; each returns the
            // VariableOrValueDataType stored under its key.
            releaseTaskID = info.GetValue<VariableOrValueDataType>("releaseTaskID");
        }



      
    }
}
