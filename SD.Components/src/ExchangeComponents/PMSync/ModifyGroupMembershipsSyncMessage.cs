/*
 * Builds a sync request that changes a group's membership, using a group ID and a list of user
 * IDs. Both values are resolved against the running process data when the message is created. The
 * two inputs are set through the properties, saved by WriteToStream and restored by ReadFromStream
 * under matching keys. CreateMessage reads them when the base component asks for the message.
 */
using LogicBase.Core;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Framework;
using SD.DataTypesCore.Data.ADSync;

namespace SD.Components.ExchangeComponents.PMSync
{
    public class ModifyGroupMembershipsSyncMessage : SendSyncRequestComponent
    {

        /// <summary>
        /// Holds either a literal string or a variable reference; it is resolved on each run in
        /// CreateMessage.
        /// </summary>
        private VariableOrValueDataType groupIDToModify;
        private ArrayBuilderDataType userIDsInGroup;


        [VariableType(typeof(string))]
        public VariableOrValueDataType GroupIDToModify
        {
            get
            {
                return groupIDToModify;
            }
            set
            {
                groupIDToModify = value;
            }
        }


        [VariableType(typeof(string), true)]
        public ArrayBuilderDataType UserIDsInGroup
        {
            get
            {
                return userIDsInGroup;
            }
            set
            {
                userIDsInGroup = value;
            }
        }

        protected override PMSyncMessage CreateMessage(LogicBase.Core.Data.IData data)
        {
            var syncRequest = new ModifyGroupMemberships();
            // Both casts throw InvalidCastException if a resolved value has another type; a null
            // value passes the cast and is assigned as null.
            syncRequest.GroupID = (string)groupIDToModify.GetValue(data);
            syncRequest.UserIDs = (string[])userIDsInGroup.GetValue(data);
            return syncRequest;
        }

        public override void WriteToStream(ObjectWriteStream info)
        {
            // Base state is written first and read first, and the keys below must match those read
            // in ReadFromStream.
            base.WriteToStream(info);
            info.AddValue("groupIDToModify", groupIDToModify);
            info.AddValue("userIDsInGroup", userIDsInGroup);

        }
        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);
            groupIDToModify = info.GetValue<VariableOrValueDataType>("groupIDToModify");
            userIDsInGroup = info.GetValue<ArrayBuilderDataType>("userIDsInGroup");
        }
    }
}
