// Stand-in for the workflow engine's SDK: the client of the portal's user service (Userman.asmx) and its data types.
using System.Web.Services;
using System.Web.Services.Protocols;

namespace LogicBase.Core.Ensemble.UserMan
{
    [WebServiceBinding(Name = "UsermanSoap", Namespace = Ns)]
    public class Userman : SoapHttpClientProtocol
    {
        public const string Ns = "http://garrenia.com/ensemble";

        [SoapDocumentMethod(Ns + "/LoginUser", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string LoginUser(string userEmail, string password)
        {
            return (string)Invoke("LoginUser", new object[] { userEmail, password })[0];
        }

        [SoapDocumentMethod(Ns + "/GetUserInfoByEmail", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public UserInfo GetUserInfoByEmail(string sessionId, string email)
        {
            return (UserInfo)Invoke("GetUserInfoByEmail", new object[] { sessionId, email })[0];
        }

        [SoapDocumentMethod(Ns + "/GetUserInfoByID", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public UserInfo GetUserInfoByID(string sessionId, string userId)
        {
            return (UserInfo)Invoke("GetUserInfoByID", new object[] { sessionId, userId })[0];
        }

        [SoapDocumentMethod(Ns + "/GetRelationshipTypeByName", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public RelationshipType GetRelationshipTypeByName(string sessionId, string name)
        {
            return (RelationshipType)Invoke("GetRelationshipTypeByName", new object[] { sessionId, name })[0];
        }

        [SoapDocumentMethod(Ns + "/GetUserRelatedUsers", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public UsersRelationship[] GetUserRelatedUsers(string sessionId, string userId, string relationshipTypeId)
        {
            return (UsersRelationship[])Invoke("GetUserRelatedUsers", new object[] { sessionId, userId, relationshipTypeId })[0];
        }

        [SoapDocumentMethod(Ns + "/GetGroupByName", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public Group GetGroupByName(string sessionId, string groupName)
        {
            return (Group)Invoke("GetGroupByName", new object[] { sessionId, groupName })[0];
        }

        [SoapDocumentMethod(Ns + "/GetUserGroupsByGroupName", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public UserGroup[] GetUserGroupsByGroupName(string sessionId, string groupName, string relationshipTypeId)
        {
            return (UserGroup[])Invoke("GetUserGroupsByGroupName", new object[] { sessionId, groupName, relationshipTypeId })[0];
        }

        [SoapDocumentMethod(Ns + "/GetPermissionByName", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public Permission GetPermissionByName(string sessionId, string name)
        {
            return (Permission)Invoke("GetPermissionByName", new object[] { sessionId, name })[0];
        }

        [SoapDocumentMethod(Ns + "/GetUserPermissionByPermissionIDAndRelationshipTypeID", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public UserPermission[] GetUserPermissionByPermissionIDAndRelationshipTypeID(string sessionId, string permissionId, string relationshipTypeId)
        {
            return (UserPermission[])Invoke("GetUserPermissionByPermissionIDAndRelationshipTypeID", new object[] { sessionId, permissionId, relationshipTypeId })[0];
        }

        [SoapDocumentMethod(Ns + "/GetOrganizationUnitByPath", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public OrganizationUnit GetOrganizationUnitByPath(string sessionId, string path)
        {
            return (OrganizationUnit)Invoke("GetOrganizationUnitByPath", new object[] { sessionId, path })[0];
        }

        [SoapDocumentMethod(Ns + "/GetUserOrganizationUnitsByOrganizationUnitIDAndRelationshipTypeID", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public UserOrganizationUnit[] GetUserOrganizationUnitsByOrganizationUnitIDAndRelationshipTypeID(string sessionId, string organizationUnitId, string relationshipTypeId)
        {
            return (UserOrganizationUnit[])Invoke("GetUserOrganizationUnitsByOrganizationUnitIDAndRelationshipTypeID", new object[] { sessionId, organizationUnitId, relationshipTypeId })[0];
        }

        [SoapDocumentMethod(Ns + "/AddPermissionsToGroup", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public void AddPermissionsToGroup(string sessionId, string[] permissions, string groupName)
        {
            Invoke("AddPermissionsToGroup", new object[] { sessionId, permissions, groupName });
        }
    }

    public class UserInfo
    {
        public string UserID;
        public string PrimaryEmail;
    }

    public class RelationshipType
    {
        public string RelationShipTypeId;
        public string Name;
    }

    public class UsersRelationship
    {
        public string RelatesToUserID;
    }

    public class Group
    {
        public string GroupID;
        public string GroupName;
    }

    public class UserGroup
    {
        public string UserID;
    }

    public class Permission
    {
        public string PermissionID;
        public string Name;
    }

    public class UserPermission
    {
        public string UserID;
    }

    public class OrganizationUnit
    {
        public string OrganizationUnitID;
        public string Path;
    }

    public class UserOrganizationUnit
    {
        public string UserID;
    }
}
