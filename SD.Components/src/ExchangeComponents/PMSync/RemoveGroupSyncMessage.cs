/*
 * Builds a sync request that removes one group. The group ID is resolved from a literal or a
 * process variable when the message is created. The ID input is saved and restored under the key
 * groupIDToRemove.
 */
using LogicBase.Core;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Framework;
using LogicBase.Core.PropertySheets;
using SD.DataTypesCore.Data.ADSync;

namespace SD.Components.ExchangeComponents.PMSync
{
    public class RemoveGroupSyncMessage : SendSyncRequestComponent
    {
        private VariableOrValueDataType groupIDToRemove;
        [VariableType(typeof(string))]
        public VariableOrValueDataType GroupIDToRemove
        {
            get
            {
                return groupIDToRemove;
            }
            set
            {
                groupIDToRemove = value;
            }
        }
        protected override PMSyncMessage CreateMessage(LogicBase.Core.Data.IData data)
        {
            var syncRequest = new RemoveGroup();
            // A non-string resolved value makes this cast throw; a null value passes and is
            // assigned to GroupID as null.
            var groupId = (string) groupIDToRemove.GetValue(data);
            syncRequest.GroupID = groupId;
            return syncRequest;
        }
        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("groupIDToRemove", groupIDToRemove);
        }
        public override void ReadFromStream(ObjectReadStream info)
        {
            // Base state is read before this key, in the same order WriteToStream wrote it.
            base.ReadFromStream(info);
            groupIDToRemove = info.GetValue<VariableOrValueDataType>("groupIDToRemove");
        }
    }
}
