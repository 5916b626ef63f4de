/*
 * Registers a SQL-backed message exchange in the shared exchange configuration. Run resolves a
 * database connection string and an exchange name from the workflow data, then loads the
 * configuration message stored under "LBQ_Local_Defaults" from the configuration exchange. It adds
 * a SqlExchangeConfiguration for that name using identity-select key generation and puts the
 * updated message back. WriteToStream and ReadFromStream persist the two settings.
 */
using System;
using LogicBase.Core;
using LogicBase.Core.Messaging;
using LogicBase.Core.Data;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Messaging.Implementations;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Data.EventArgs;

namespace SD.Components.ExchangeComponents.PMSync
{
    [ServiceContext("ServiceDesk")]
    public class CreateADSyncMessageExchange : AbstractSinglePathProcessComponent
    {
        private VariableOrValueDataType adToPMSyncExchangeName;
        private VariableOrValueDataType dbConnectionString;

        [VariableType(typeof(String))]
        public VariableOrValueDataType DbConnectionString
        {
            get { return dbConnectionString; }
            set { dbConnectionString = value; }
        }

        
        [VariableType(typeof(String))]
        public VariableOrValueDataType AdToPMSyncExchangeName
        {
            get { return adToPMSyncExchangeName; }
            set { adToPMSyncExchangeName = value; }
        }

        public override void Run(IData data)
        {
            string dbConnectionString = (string)this.dbConnectionString.GetValue(data);
            string exchName = (string)this.adToPMSyncExchangeName.GetValue(data);

            IMessageExchange exch = MessageExchangeFactory.GetExchange(Alvovio.SymQ.SymQConstants.Q_CONFIG);
            Message msg = exch.Get("LBQ_Local_Defaults");

            // When no configuration message exists, nothing is registered and Run returns
            // normally, so the workflow gets no sign that the exchange was not added.
            if (msg != null)
            {
                ExchangeConfiguration exchConfig = (ExchangeConfiguration)msg.PayLoad;
                exchConfig.AddExchangeConfiguration(new SqlExchangeConfiguration(exchName, false, true, KeyGenerationStrategy.IdentitySelect, dbConnectionString));
                // The payload is reassigned and the message put back so that the added
                // configuration is written to the configuration exchange.
                msg.PayLoad = exchConfig;
                ((IMessageDeliveryTarget)exch).Put(msg);
            }
        }

        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream info)
        {
            base.WriteToStream(info);

            info.AddValue("dbConnectionString", dbConnectionString);
            // The stored key is "adToPMExchangeName", not the field name; ReadFromStream reads the
            // same key, so the two must change together.
            info.AddValue("adToPMExchangeName", adToPMSyncExchangeName);
        }

        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream info)
        {
            base.ReadFromStream(info);

            dbConnectionString = info.GetValue<VariableOrValueDataType>("dbConnectionString");
            adToPMSyncExchangeName = info.GetValue<VariableOrValueDataType>("adToPMExchangeName");
        }
    }
}
