/*
 * Four workflow steps that each turn configured inputs into one PMSync request: add a user, update
 * a user, add a group or remove a user. Each subclass keeps its inputs as variable-or-value
 * sources. Inside CreateMessage it resolves them against the run's IData, casts each result to the
 * type the message field needs and returns the message, which the inherited Run then sends.
 * WriteToStream and ReadFromStream save and restore only those sources, always after the base
 * class, under keys that must be identical on both sides.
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
    public class AddUserSyncMessage : SendSyncRequestComponent
    {
      
        /// <summary>
        /// Source for the group names sent with the new user; CreateMessage resolves it and casts
        /// it to a string array.
        /// </summary>
        private ArrayBuilderDataType groupsForUser;
        private VariableOrValueDataType userToAdd;

        /// <summary>
        /// Gets or sets the user to add.
        /// </summary>
        [VariableType(typeof(UserInfo))]
        public VariableOrValueDataType UserToAdd
        {
            get { return userToAdd; }
            set { userToAdd = value; }
        }

        /// <summary>
        /// Gets or sets the groups for user.
        /// </summary>
        [VariableType(typeof(string), true)]
        public ArrayBuilderDataType GroupsForUser
        {
            get { return groupsForUser; }
            set { groupsForUser = value; }
            
        }


        /// <summary>
        /// Builds an AddUser message whose UserData pairs the resolved user with its group names. A
        /// resolved value of another type makes a cast throw InvalidCastException, which fails the
        /// step before anything is sent.
        /// </summary>
        protected override PMSyncMessage CreateMessage(IData data)
        {
            AddUser addUser = new AddUser();
          
            PMUserGroupData ugData = new PMUserGroupData();
            ugData.User = (UserInfo)userToAdd.GetValue(data);
            ugData.Groups = (string[])groupsForUser.GetValue(data);
            addUser.UserData = ugData;

            return addUser;
        }

        #region Serialization Members

        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("_userToAdd", userToAdd);
            // This key differs from the field name. Changing it stops ReadFromStream from finding
            // values already saved under it.
            info.AddValue("_groupsToAddToUser", groupsForUser);
        }

        /// <summary>
        /// Reads the two sources back under the keys WriteToStream used, after the base class has
        /// read its own values.
        /// </summary>
        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);
            userToAdd = info.GetValue<VariableOrValueDataType>("_userToAdd");
            groupsForUser = info.GetValue<ArrayBuilderDataType>("_groupsToAddToUser");
        }

        #endregion
    }

    public class UpdateUserSyncMessage : SendSyncRequestComponent
    {

        private VariableOrValueDataType userToUpdate;

        /// <summary>
        /// Gets or sets the user to update.
        /// </summary>
        [VariableType(typeof(UserInfo))]
        public VariableOrValueDataType UserToUpdate
        {
            get { return userToUpdate; }
            set { userToUpdate = value; }
        }


        /// <summary>
        /// Places the resolved UserInfo into an UpdateUser message as is, with no checks on its
        /// fields.
        /// </summary>
        protected override PMSyncMessage CreateMessage(IData data)
        {
            UpdateUser updateUser = new UpdateUser();
            UserInfo userInfo = (UserInfo)userToUpdate.GetValue(data);
            updateUser.UserData = userInfo;
            return updateUser;
        }

        #region Serialization Members

        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("_userToUpdate", userToUpdate);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);
            userToUpdate = info.GetValue<VariableOrValueDataType>("_userToUpdate");
        }

        #endregion
    }

    public class AddGroupSyncMessage : SendSyncRequestComponent
    {

        private VariableOrValueDataType groupToAdd;

        /// <summary>
        /// Gets or sets the group to add.
        /// </summary>
        [VariableType(typeof(Group))]
        public VariableOrValueDataType GroupToAdd
        {
            get { return groupToAdd; }
            set { groupToAdd = value; }
        }


        /// <summary>
        /// Resolves the configured Group and sets it as the AddGroup message's GroupToAdd.
        /// </summary>
        protected override PMSyncMessage CreateMessage(IData data)
        {
            AddGroup addUserCmd = new AddGroup();
            Group group = (Group)groupToAdd.GetValue(data);
            addUserCmd.GroupToAdd = group;
            return addUserCmd;
        }

        #region Serialization Members

        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);
            // Unlike the user components, this key has no leading underscore, and ReadFromStream
            // must use the same literal.
            info.AddValue("groupToAdd", groupToAdd);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);
            groupToAdd = info.GetValue<VariableOrValueDataType>("groupToAdd");
        }

        #endregion
    }

    public class RemoveUserSyncMessage : SendSyncRequestComponent
    {

        private VariableOrValueDataType userIDToRemove;

        /// <summary>
        /// Gets or sets the user id to remove.
        /// </summary>
        [VariableType(typeof(string))]
        public VariableOrValueDataType UserIDToRemove
        {
            get { return userIDToRemove; }
            set { userIDToRemove = value; }
        }


        protected override PMSyncMessage CreateMessage(IData data)
        {
            RemoveUser removeUser = new RemoveUser();
            // A null resolved value passes the string cast, so it is sent as a null UserID rather
            // than failing here.
            string userID = (string)userIDToRemove.GetValue(data);
            removeUser.UserID = userID;
            return removeUser;
        }

        #region Serialization Members

        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("userIDToRemove", userIDToRemove);

        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);
            userIDToRemove = info.GetValue<VariableOrValueDataType>("userIDToRemove");
        }

        #endregion
    }
}
