/*
 * Process component that removes one remediation request, identified by a string id, from a named
 * message exchange. The exchange name and the id are VariableOrValueDataType inputs resolved from
 * the process data only when Run executes. WriteToStream and ReadFromStream persist both inputs
 * under the keys "storageQueueName" and "remediationRequestId", and any new setting needs a
 * matching key in both methods.
 */
namespace SD.Components.ExchangeComponents.Remediation
{
    using LogicBase.Core;
    using LogicBase.Core.Data;
    using LogicBase.Core.Data.DataTypes;
    using LogicBase.Core.Licensing.New.Attributes;
    using LogicBase.Core.Messaging;
    using LogicBase.Core.Messaging.Implementations;
    using LogicBase.Core.PropertySheets;
    using LogicBase.Framework;
    using System;
    using System.ComponentModel;

    [ComponentCategory("ServiceDesk.Data.Remediation"), ComponentName("Delete Remediation Request"), ServiceContext("ServiceDesk")]
    public class DeleteRemediationRequestComponent : AbstractSinglePathProcessComponent
    {
        private VariableOrValueDataType remediationRequestId = new VariableOrValueDataType(typeof(string));
        private VariableOrValueDataType storageQueueName = new VariableOrValueDataType(typeof(string));

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);
            this.storageQueueName = info.GetValue<VariableOrValueDataType>("storageQueueName");
            this.remediationRequestId = info.GetValue<VariableOrValueDataType>("remediationRequestId");
        }

        public override void Run(IData data)
        {
            string queue = this.StorageQueueName.GetString(data);
            // The exchange the factory returns for that name is cast to RelationalMapperExchange.
            // A queue name that resolves to any other kind of exchange fails with
            // InvalidCastException before anything is removed.
            RelationalMapperExchange exchange = (RelationalMapperExchange) MessageExchangeFactory.GetExchange(queue);
            // Remove runs only when Contains reports the id, so an unknown id makes the component
            // do nothing instead of failing. The id is resolved from the data twice, once for each
            // call.
            if (exchange.Contains(this.RemediationRequestId.GetString(data)))
            {
                exchange.Remove(this.RemediationRequestId.GetString(data));
            }
        }

        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("storageQueueName", this.storageQueueName);
            info.AddValue("remediationRequestId", this.remediationRequestId);
        }

        /// <summary>
        /// Both inputs carry VariableOrValueNotEmptyRule and are read in Run with GetString, so
        /// each must resolve to a string.
        /// </summary>
        [Category("Inputs"), PropertyIndex(0), VariableType(typeof(string)), VariableOrValueNotEmptyRule, ComponentUsage("The message exchange to send this message to.")]
        public VariableOrValueDataType StorageQueueName
        {
            get
            {
                return this.storageQueueName;
            }
            set
            {
                this.storageQueueName = value;
            }
        }

        [VariableType(typeof(string), false, false), VariableOrValueNotEmptyRule, Category("Inputs")]
        public VariableOrValueDataType RemediationRequestId
        {
            get
            {
                return this.remediationRequestId;
            }
            set
            {
                this.remediationRequestId = value;
            }
        }
    }
}
