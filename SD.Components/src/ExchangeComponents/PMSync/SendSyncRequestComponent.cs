/*
 * Sends one sync request to a message exchange. Run asks the subclass for a PMSyncMessage built
 * from the current run's data, looks up the exchange through GetExchange, wraps the message in a
 * Message and puts it on that exchange.
 */
using LogicBase.Framework;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.Xml;
using LogicBase.Core.Ensemble.UserMan;
using LogicBase.Core.Configuration;
using LogicBase.Core.Exceptions;
using LogicBase.Core.Utilities.Logging;
using LogicBase.Core.Data;
using LogicBase.Core;
using SD.DataTypesCore.Data.ADSync;
using LogicBase.Core.Utilities;
using LogicBase.Core.Messaging;




namespace SD.Components.ExchangeComponents.PMSync
{
    public abstract class SendSyncRequestComponent : BaseSyncRequestComponent
    {
        /// <summary>
        /// Called once per Run, before the exchange lookup, so a failure here stops the step before
        /// any exchange is looked up or written to.
        /// </summary>
        protected abstract PMSyncMessage CreateMessage(IData data);

        public override void Run(IData data)
        {
            if (LOG.IsDebugEnabled) LOG.LogDebug(this, "Preparing message to send to exchange.");
            
            PMSyncMessage message = CreateMessage(data);

            if (LOG.IsDebugEnabled) LOG.LogDebug(this, string.Format("Message created, type = {0}", message.GetType()));

            IMessageExchange exchange = GetExchange(data);

            if (LOG.IsDebugEnabled) LOG.LogDebug(this, string.Format("Message exchange found = {0}", exchange));



            exchange.Put(new Message(message));

        }


    }
}
