/*
 * Two components read from the exchange chosen in the base class, both filtered by a configured
 * payload type. GetSyncMessasgeCount asks the exchange for the count for that type and stores it
 * as a long. GetSyncMessasges fetches messages whose DataTypeOfPayload attribute equals the type's
 * full name and optionally trims them to MaxCount. It then copies payloads of exactly that type
 * into a typed array stored in Result, and removes each copied message when PopMessages is set.
 * Both persist their settings after the base serialization and declare their output through
 * GetAddedData.
 */
using LogicBase.Core;
using LogicBase.Core.Messaging;
using LogicBase.Core.PropertySheets;
using LogicBase.Framework;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Data;

namespace SD.Components.ExchangeComponents.PMSync
{
    /// <summary>
    /// An empty abstract layer that adds nothing to BaseSyncRequestComponent.
    /// </summary>
    public abstract class GetSyncRequestComponents : BaseSyncRequestComponent { }

    public class GetSyncMessasgeCount : GetSyncRequestComponents, ISinglePathDataAdded
    {
        #region Variable Declarations

        /// <summary>
        /// The type whose messages are counted; NullValueRule requires a choice in the designer.
        /// </summary>
        private Type _dataType;

        /// <summary>
        /// The output variable name; it has no default, so it is null until configured.
        /// </summary>
        private string result;
        #endregion

        #region Variable Accessor

        [Category("Definition")]
        [PropertyIndex(1)]
        [TypeConverter(typeof(TypeListTypeConverter))]
        [NullValueRule]
        [RefreshPropertiesAttribute(RefreshProperties.All)]
        public Type DataType
        {
            get { return _dataType; }
            set
            {
                this._dataType = value;
            }
        }

        [VariableType(typeof(long), false ,true)]
        public string Result
        {
            get { return result; }
            set { result = value; }
        }

        #endregion

        #region Implementation of IOrchestrationComponent

        public override void Run(IData data)
        {
            IMessageExchange exchange = GetExchange(data);
            long count = exchange.GetCount(this.DataType);
            // The count is stored as a long, matching the declaration in GetAddedData.
            data[result] = count;
        }

        #endregion
        #region Serialization

        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);

            // These keys must match ReadFromStream; they are independent of the ones used by
            // GetSyncMessasges.
            info.AddValue("_dataType", this._dataType);
            info.AddValue("_result", this.result);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);

            this._dataType= info.GetValue<System.Type>("_dataType");
            this.result = info.GetString("_result");
        }

        #endregion

        #region ISinglePathDataAdded Members

        public LogicBase.Core.Data.DataDefinition[] GetAddedData()
        {
            return new DataDefinition[] { new DataDefinition(result, typeof(long)) };
        }

        #endregion
    }

    public class GetSyncMessasges : GetSyncRequestComponents, ISinglePathDataAdded
    {
        #region Variable Declarations

        private Type _dataType;

        /// <summary>
        /// May be null or unfilled; Run treats both as meaning no limit.
        /// </summary>
        private VariableOrValueDataType maxCount;
        
        private string resultName;

        /// <summary>
        /// Defaults to false, which leaves the fetched messages in the exchange.
        /// </summary>
        private bool popMessages;

        #endregion

        #region Variable Accessor

        [Category("Definition")]
        [PropertyIndex(1)]
        [TypeConverter(typeof(TypeListTypeConverter))]
        [NullValueRule]
        [RefreshPropertiesAttribute(RefreshProperties.All)]
        public Type DataType
        {
            get { return _dataType; }
            set
            {
                this._dataType = value;
            }
        }

        [VariableType(typeof(int))]
        public VariableOrValueDataType MaxCount
        {
            get { return this.maxCount; }
            set { this.maxCount = value; }
        }

        /// <summary>
        /// The output variable's type follows the DataType property.
        /// </summary>
        [VariableType("DataType", true)]
        public string Result
        {
            get { return resultName; }
            set { resultName = value; }
        }

        public bool PopMessages
        {
            get { return this.popMessages; }
            set { this.popMessages = value; }
        }

        #endregion

        private static Log MYLOG = new Log("GetSyncMessages");

        #region Implementation of IOrchestrationComponent

        public override void Run(IData data)
        {
            IMessageExchange exchange = GetExchange(data);

            
            // The single query matches the payload type's full name, so DataType must be set or
            // FullName throws.
            ExchangeAttributeQuery[] attributeQueries = new ExchangeAttributeQuery[]
            { 
                new ExchangeAttributeQuery(new ExchangeAttribute("DataTypeOfPayload",this.DataType.FullName), MessageQueryAttributeQueryType.Equals)
            };
            Message[] msgs = exchange.Get(attributeQueries, MessageQueryType.And);
            // MaxCount, when filled in and above 0, limits how many messages are returned and popped.
            int max = this.maxCount != null && this.maxCount.IsFilledIn() ? Convert.ToInt32(this.maxCount.GetValue(data)) : 0;
            // For example, 25 matches with MaxCount 10 resize the array to the first 10; the other
            // 15 are neither returned nor popped.
            if (max > 0 && msgs.Length > max)
            {
                Array.Resize(ref msgs, max);
            }
            // Length follows msgs, so any slot whose message is skipped below keeps the element
            // default (null for reference types).
            Array results = Array.CreateInstance(this.DataType, msgs.Length);
            for (int x = 0 ; x< msgs.Length;x++)
            {
                // Uses an exact type comparison, so a payload of a derived type is left out and
                // its message is not popped.
                if (msgs[x] != null && msgs[x].PayLoad != null && msgs[x].PayLoad.GetType() == this.DataType)
                {
                    MYLOG.LogDebug(this, string.Format("Adding message payload to array MID={0}", msgs[x].ID));
                    results.SetValue(msgs[x].PayLoad, x);
                    // A failed Remove is only logged and the loop goes on; that payload is already
                    // in the array, so its message stays in both the result and the exchange.
                    try
                    {
                        if (this.popMessages)
                        {
                            MYLOG.LogDebug(this, string.Format("Popping message out of Exchange"));
                            exchange.Remove(msgs[x].ID);
                        }
                    }
                    catch (Exception err)
                    {
                        MYLOG.LogError(this, err, "Failed to add message payload to array or pop message");
                    }
                }
            }

            // The array is stored even when it is empty or contains null slots.
            data[resultName] = results;
        }

        #endregion
        #region Serialization

        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);

            info.AddValue("_dataType", this._dataType);
            info.AddValue("_maxCount", this.maxCount);
            info.AddValue("_popMessages", this.popMessages);
            info.AddValue("_resultName", this.resultName);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);

            this._dataType= info.GetValue<System.Type>("_dataType");
            this.maxCount= info.GetValue<VariableOrValueDataType>("_maxCount");
            // Read without a ContainsValue check, so the stream must contain this key.
            this.popMessages = info.GetBoolean("_popMessages");
            this.resultName = info.GetString("_resultName");
        }

        #endregion

        #region ISinglePathDataAdded Members

        public LogicBase.Core.Data.DataDefinition[] GetAddedData()
        {
            // Declares an array of the configured type under the result name, matching the array
            // Run stores.
            return new DataDefinition[]{
                new DataDefinition(this.resultName, this._dataType, true)};
        }

        #endregion
    }
}
