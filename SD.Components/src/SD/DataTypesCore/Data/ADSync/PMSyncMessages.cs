/*
 * Describes user and group changes as serializable messages. Each subclass of the empty base
 * PMSyncMessage carries just what one change needs: whole user or group objects for additions and
 * updates, or only ids for removals and membership changes. Every ToString builds a one-line
 * description and copes with a null payload by leaving the name off instead of throwing.
 */
using System;
using LogicBase.Core.Ensemble.UserMan;

namespace SD.DataTypesCore.Data.ADSync
{
    /// <summary>A directory change queued for the Process Manager user store.</summary>
    [Serializable]
    public abstract class PMSyncMessage
    {
    }

    [Serializable]
    public class PMUserGroupData
    {
        public UserInfo User { get; set; }
        public string[] Groups { get; set; }
    }

    [Serializable]
    public class AddUser : PMSyncMessage
    {
        public PMUserGroupData UserData { get; set; }

        public override string ToString()
        {
            // Both UserData and its User are checked, so a message with either one missing gives
            // "add user ".
            return "add user " + (UserData == null || UserData.User == null ? "" : UserData.User.UserID);
        }
    }

    [Serializable]
    public class UpdateUser : PMSyncMessage
    {
        public UserInfo UserData { get; set; }

        public override string ToString()
        {
            return "update user " + (UserData == null ? "" : UserData.UserID);
        }
    }

    [Serializable]
    public class RemoveUser : PMSyncMessage
    {
        public string UserID { get; set; }

        public override string ToString()
        {
            return "remove user " + UserID;
        }
    }

    [Serializable]
    public class AddGroup : PMSyncMessage
    {
        public Group GroupToAdd { get; set; }

        public override string ToString()
        {
            return "add group " + (GroupToAdd == null ? "" : GroupToAdd.GroupName);
        }
    }

    [Serializable]
    public class RemoveGroup : PMSyncMessage
    {
        public string GroupID { get; set; }

        public override string ToString()
        {
            return "remove group " + GroupID;
        }
    }

    [Serializable]
    public class ModifyGroupMemberships : PMSyncMessage
    {
        public string GroupID { get; set; }
        public string[] UserIDs { get; set; }

        public override string ToString()
        {
            // A null UserIDs is read as empty. With GroupID "G1", null gives "group G1 members "
            // and {"a","b"} gives "group G1 members a,b".
            return "group " + GroupID + " members " + string.Join(",", UserIDs ?? new string[0]);
        }
    }
}
