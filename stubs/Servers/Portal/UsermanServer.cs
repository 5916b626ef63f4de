// Stands in for the portal's user service (/ProcessManager/Userman/Userman.asmx): sign-in, users, relationships, groups, permissions and org units from data/users.xml.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LogicBase.Core.Ensemble.UserMan;

namespace Servers.Portal
{
    public class UsermanServer
    {
        public const string ServicePath = "/ProcessManager/Userman/Userman.asmx";

        readonly PortalDirectory directory;

        public UsermanServer(PortalDirectory directory)
        {
            this.directory = directory;
        }

        public string LoginUser(string userEmail, string password)
        {
            lock (directory.Sync)
            {
                return directory.Login(userEmail, password);
            }
        }

        public UserInfo GetUserInfoByEmail(string sessionId, string email)
        {
            return User(Lookup(sessionId, "user", "email", email));
        }

        public UserInfo GetUserInfoByID(string sessionId, string userId)
        {
            return User(Lookup(sessionId, "user", "id", userId));
        }

        public RelationshipType GetRelationshipTypeByName(string sessionId, string name)
        {
            XElement type = Lookup(sessionId, "relationshipType", "name", name);
            return type == null ? null : new RelationshipType { RelationShipTypeId = (string)type.Attribute("id"), Name = (string)type.Attribute("name") };
        }

        // The users that userId relates to through the relationship type (e.g. the user's manager).
        public UsersRelationship[] GetUserRelatedUsers(string sessionId, string userId, string relationshipTypeId)
        {
            return Query(sessionId, () => directory.All("relation")
                .Where(r => (string)r.Attribute("user") == userId && (string)r.Attribute("type") == relationshipTypeId)
                .Select(r => new UsersRelationship { RelatesToUserID = (string)r.Attribute("relatesTo") }));
        }

        public Group GetGroupByName(string sessionId, string groupName)
        {
            XElement group = Lookup(sessionId, "group", "name", groupName);
            return group == null ? null : new Group { GroupID = (string)group.Attribute("id"), GroupName = (string)group.Attribute("name") };
        }

        public UserGroup[] GetUserGroupsByGroupName(string sessionId, string groupName, string relationshipTypeId)
        {
            return Query(sessionId, () => Members(directory.Find("group", "name", groupName), relationshipTypeId).Select(id => new UserGroup { UserID = id }));
        }

        public Permission GetPermissionByName(string sessionId, string name)
        {
            XElement permission = Lookup(sessionId, "permission", "name", name);
            return permission == null ? null : new Permission { PermissionID = (string)permission.Attribute("id"), Name = (string)permission.Attribute("name") };
        }

        // The users holding the permission: members, through the relationship type, of the groups granted it.
        public UserPermission[] GetUserPermissionByPermissionIDAndRelationshipTypeID(string sessionId, string permissionId, string relationshipTypeId)
        {
            return Query(sessionId, () => directory.All("group")
                .Where(g => g.Elements("grant").Any(p => (string)p.Attribute("permission") == permissionId))
                .SelectMany(g => Members(g, relationshipTypeId)).Distinct()
                .Select(id => new UserPermission { UserID = id }));
        }

        public OrganizationUnit GetOrganizationUnitByPath(string sessionId, string path)
        {
            XElement unit = Lookup(sessionId, "orgUnit", "path", path);
            return unit == null ? null : new OrganizationUnit { OrganizationUnitID = (string)unit.Attribute("id"), Path = (string)unit.Attribute("path") };
        }

        public UserOrganizationUnit[] GetUserOrganizationUnitsByOrganizationUnitIDAndRelationshipTypeID(string sessionId, string organizationUnitId, string relationshipTypeId)
        {
            return Query(sessionId, () => Members(directory.Find("orgUnit", "id", organizationUnitId), relationshipTypeId).Select(id => new UserOrganizationUnit { UserID = id }));
        }

        public void AddPermissionsToGroup(string sessionId, string[] permissions, string groupName)
        {
            lock (directory.Sync)
            {
                directory.CheckSession(sessionId);
                XElement group = directory.Find("group", "name", groupName);
                if (group == null)
                {
                    throw new ArgumentException("No group named '" + groupName + "'.");
                }
                foreach (string name in permissions ?? new string[0])
                {
                    XElement permission = directory.Find("permission", "name", name);
                    if (permission == null)
                    {
                        throw new ArgumentException("No permission named '" + name + "'.");
                    }
                    string id = (string)permission.Attribute("id");
                    if (!group.Elements("grant").Any(g => (string)g.Attribute("permission") == id))
                    {
                        group.Add(new XElement("grant", new XAttribute("permission", id)));
                    }
                }
            }
        }

        static IEnumerable<string> Members(XElement owner, string relationshipTypeId)
        {
            return owner == null ? Enumerable.Empty<string>() : owner.Elements("member")
                .Where(m => (string)m.Attribute("type") == relationshipTypeId).Select(m => (string)m.Attribute("user"));
        }

        static UserInfo User(XElement user)
        {
            return user == null ? null : new UserInfo { UserID = (string)user.Attribute("id"), PrimaryEmail = (string)user.Attribute("email") };
        }

        XElement Lookup(string sessionId, string element, string attribute, string value)
        {
            lock (directory.Sync)
            {
                directory.CheckSession(sessionId);
                return directory.Find(element, attribute, value);
            }
        }

        T[] Query<T>(string sessionId, Func<IEnumerable<T>> query)
        {
            lock (directory.Sync)
            {
                directory.CheckSession(sessionId);
                return query().ToArray();
            }
        }
    }
}
