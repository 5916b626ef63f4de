/*
 * Finds a remediation request in a message exchange by its external reference id and stores the
 * first match in a workflow variable. Run reads the exchange name from StorageQueueName and casts
 * that exchange to RelationalMapperExchange. It then asks the exchange for RemediationRequest
 * objects whose ExternalReferenceId field equals the resolved input, and throws when nothing
 * matches. WriteToStream and ReadFromStream persist the three settings under matching keys, and
 * GetAddedData declares the output variable so later steps can bind to it.
 */
using System;
using System.Text;
using LogicBase.Core;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Data;
using System.ComponentModel;
using LogicBase.Core.Messaging;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Messaging.Implementations;
using LogicBase.Framework;
using LogicBase.Framework.Licensing;
using SD.DataTypesCore.Data.Remediation;

namespace Alvovio.Workflow.Integrations.CCS.Remediation.Core.Components
{
    [Serializable]
    [ComponentCategory("ServiceDesk.Data.Remediation")]
    [ServiceContext("ServiceDesk")]
    [ComponentName("Get Remediation Request By External Reference ID")]
    public class GetRemediationRequestByExternalReferenceIdComponent : AbstractSinglePathProcessComponent, ISinglePathDataAdded
    {
        /// <summary>
        /// Both inputs start as empty string-typed values; the VariableOrValueNotEmptyRule
        /// attributes on the properties require them to be filled in.
        /// </summary>
        private VariableOrValueDataType storageQueueName = new VariableOrValueDataType(typeof(string));
        private VariableOrValueDataType externalReferenceId = new VariableOrValueDataType(typeof(string));
        /// <summary>
        /// Default output name; Run writes to it and GetAddedData declares it, so a rename changes
        /// what downstream steps see.
        /// </summary>
        private string remediationRequestVariableName = "RemediationRequest";

        [ComponentUsage("The message exchange to send this message to.")]
        [VariableOrValueNotEmptyRule]
        [PropertyIndex(0)]
        [VariableType(typeof(string))]
        [System.ComponentModel.Category("Inputs")]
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


        [VariableOrValueNotEmptyRule]
        [VariableType(typeof(string), false, false)]
        [Category("Inputs")]
        public VariableOrValueDataType ExternalReferenceId
        {
            get
            {
                return this.externalReferenceId;
            }
            set
            {
                this.externalReferenceId = value;
            }
        }

        [VariableType(typeof(RemediationRequest), false, true)]
        [StringNotEmptyRule]
        [Category("Outputs")]
        public string RemediationRequestVariableName
        {
            get
            {
                return this.remediationRequestVariableName;
            }
            set
            {
                this.remediationRequestVariableName = value;
            }
        }


        public override void Run(IData data)
        {
            string queueName = this.StorageQueueName.GetString(data);

            // Get a message exchange
            RelationalMapperExchange exchange = (RelationalMapperExchange)MessageExchangeFactory.GetExchange(queueName);

            // The field name string must match the stored property name. The input value is
            // resolved here and again for the error message.
            WhereCondition whereCondition = new FieldWhereCondition("ExternalReferenceId", MessageQueryAttributeQueryType.Equals, this.ExternalReferenceId.GetValue(data));
            
            Array results = exchange.GetObjectsWhere(typeof(RemediationRequest), whereCondition);

            // When several requests share the id, only element 0 is kept, in whatever order the
            // exchange returns them.
            if (results != null && results.Length > 0)
            {
                data[this.RemediationRequestVariableName] = results.GetValue(0);
            }
            else
            {
                // A null or empty result stops the step with an exception instead of leaving the
                // output variable unset.
                throw new Exception("No Remediation Request was found with the provided external reference id [" + this.ExternalReferenceId.GetValue(data) + "]");
            }
        }

        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);

            // These keys must match the ones ReadFromStream uses, or saved components lose their
            // settings when loaded.
            info.AddValue("storageQueueName", this.storageQueueName);
            info.AddValue("externalReferenceId", this.externalReferenceId);
            info.AddValue("remediationRequestVariableName", this.remediationRequestVariableName);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);

            this.storageQueueName = info.GetValue<VariableOrValueDataType>("storageQueueName");
            this.externalReferenceId = info.GetValue<VariableOrValueDataType>("externalReferenceId");
            this.remediationRequestVariableName = info.GetString("remediationRequestVariableName");
        }

        #region ISinglePathDataAdded Members

        /// <summary>
        /// Declares one RemediationRequest under the configured name, matching the single object
        /// Run writes.
        /// </summary>
        public DataDefinition[] GetAddedData()
        {
            return new DataDefinition[] { new DataDefinition(this.remediationRequestVariableName, typeof(RemediationRequest), false) };
        }

        #endregion
    }
}
