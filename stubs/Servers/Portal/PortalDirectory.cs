// Stands in for the portal's user directory and sign-in sessions, shared by the Userman, WorkflowTasks and Articles replacements (data/users.xml).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LogicBase.Core.Ensemble.WorkflowTasks;

namespace Servers.Portal
{
    // users.xml: <user id email password/>, <relationshipType id name/>, <relation user type relatesTo/>,
    // <group id name> with <member user type/> and <grant permission/>, <permission id name/>, <orgUnit id path> with <member user type/>.
    public class PortalDirectory
    {
        public const string Namespace = "http://garrenia.com/ensemble";

        readonly XElement root;
        readonly Dictionary<string, string> sessions = new Dictionary<string, string>();

        public PortalDirectory(string dataDirectory)
        {
            DataDirectory = dataDirectory;
            root = XDocument.Load(Services.DataFile(dataDirectory, "users.xml")).Root;
        }

        public string DataDirectory { get; private set; }

        public object Sync
        {
            get { return root; }
        }

        public static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        public string Login(string email, string password)
        {
            XElement user = Find("user", "email", email);
            if (user == null || (string)user.Attribute("password") != password)
            {
                throw new UnauthorizedAccessException("Login failed: unknown user or wrong password.");
            }
            string session = Guid.NewGuid().ToString();
            lock (sessions)
            {
                sessions[session] = (string)user.Attribute("id");
            }
            return session;
        }

        public void CheckSession(string sessionId)
        {
            lock (sessions)
            {
                if (sessionId == null || !sessions.ContainsKey(sessionId))
                {
                    throw new UnauthorizedAccessException("Invalid session; log in first.");
                }
            }
        }

        public IEnumerable<XElement> All(string element)
        {
            return root.Elements(element);
        }

        // The element whose attribute equals value (ids exactly, names in any case).
        public XElement Find(string element, string attribute, string value)
        {
            return root.Elements(element).FirstOrDefault(e => attribute == "id" ? (string)e.Attribute("id") == value : Same((string)e.Attribute(attribute), value));
        }

        // Fills in the assignment's id and name from what it refers to; false when the directory does not know it.
        public bool Resolve(TaskAssignment assignment)
        {
            string element = assignment.ReferenceType == PermissionType.User ? "user" : assignment.ReferenceType == PermissionType.Group ? "group"
                : assignment.ReferenceType == PermissionType.Permission ? "permission" : "orgUnit";
            string nameAttribute = element == "user" ? "email" : element == "orgUnit" ? "path" : "name";
            XElement found = string.IsNullOrEmpty(assignment.ReferenceID) ? Find(element, nameAttribute, assignment.ReferenceName) : Find(element, "id", assignment.ReferenceID);
            if (found == null)
            {
                return false;
            }
            assignment.ReferenceID = (string)found.Attribute("id");
            assignment.ReferenceName = (string)found.Attribute(nameAttribute);
            return true;
        }
    }
}
