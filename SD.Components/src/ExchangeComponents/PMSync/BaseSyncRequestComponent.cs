/*
 * Shared base for the sync components that holds one configurable exchange name, persists it and
 * resolves it to a live message exchange at run time. Subclasses call GetExchange(data) from their
 * Run methods and call the base WriteToStream and ReadFromStream so the setting round-trips.
 */
using LogicBase.Framework;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Messaging;
using LogicBase.Core.PropertySheets;
using System.ComponentModel;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Framework.Licensing;

namespace SD.Components.ExchangeComponents.PMSync
{
    [ServiceContext("ServiceDesk")]
    public abstract class BaseSyncRequestComponent : AbstractSinglePathProcessComponent
    {
        /// <summary>
        /// Static, so one log instance serves every instance of every subclass.
        /// </summary>
        protected static Log LOG = new Log("Send Sync Request Component");
       
        /// <summary>
        /// Has no initializer, so it stays null until set in the designer or read from a stream;
        /// GetExchange needs it set.
        /// </summary>
        private VariableOrValueDataType exchange;

        [ComponentUsage("The message exchange to send this message to.")]
        [VariableOrValueNotEmptyRule]
        [VariableType(typeof(string))]
        [Category("Inputs")]
        [PropertyIndex(0)]
        public VariableOrValueDataType Exchange
        {
            get
            {
                return this.exchange;
            }
            set
            {
                this.exchange = value;
            }
        }

        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);
            // The stored key "_mxConnection" differs from the field name; ReadFromStream must use
            // the same key.
            info.AddValue("_mxConnection", this.exchange);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);
            this.exchange = info.GetValue<VariableOrValueDataType>("_mxConnection");
        }

        public IMessageExchange GetExchange(IData data)
        {
            // The resolved value is cast to string, so a variable holding any other type throws
            // InvalidCastException here.
            return MessageExchangeFactory.GetExchange((string)exchange.GetValue(data));
        }
    }
}
