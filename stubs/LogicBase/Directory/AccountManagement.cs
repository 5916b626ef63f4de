// Replacement of System.DirectoryServices.AccountManagement (the members the components call) and ActiveDs.IADsLargeInteger: a directory read from the data file named by the setting DirectoryDataFile.
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Xml;
using LogicBase.Core;

namespace System.DirectoryServices.AccountManagement
{
    public class PrincipalServerDownException : Exception
    {
        public PrincipalServerDownException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A domain of the directory file (<c>&lt;directory&gt;&lt;domain name=".."&gt;&lt;group name=".." distinguishedName=".."/&gt;</c>);
    /// no name means the file's first domain.
    /// </summary>
    public class PrincipalContext
    {
        private readonly XmlElement domain;

        public PrincipalContext(string name)
        {
            string file = EngineSettings.Get("DirectoryDataFile");
            if (!string.IsNullOrEmpty(file))
            {
                file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
            }
            // A missing file throws the same exception that the real PrincipalContext raises for a
            // server it cannot reach.
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                throw new PrincipalServerDownException("The server could not be contacted (no directory data file " + file + ").");
            }
            XmlDocument directory = new XmlDocument();
            directory.Load(file);
            foreach (XmlElement candidate in directory.DocumentElement.SelectNodes("domain"))
            {
                if (string.IsNullOrEmpty(name) || string.Equals(candidate.GetAttribute("name"), name, StringComparison.OrdinalIgnoreCase))
                {
                    domain = candidate;
                    break;
                }
            }
            if (domain == null)
            {
                throw new PrincipalServerDownException("The server could not be contacted: " + name);
            }
        }

        internal IEnumerable<GroupPrincipal> Groups()
        {
            foreach (XmlElement group in domain.SelectNodes("group"))
            {
                yield return new GroupPrincipal(this) { Name = group.GetAttribute("name"), DistinguishedName = group.GetAttribute("distinguishedName") };
            }
        }
    }

    public abstract class Principal : IDisposable
    {
        protected Principal(PrincipalContext context)
        {
            Context = context;
        }

        public PrincipalContext Context { get; private set; }

        public string Name { get; set; }

        public string DistinguishedName { get; internal set; }

        /// <summary>The directory entry of the principal, by its distinguished name on the local directory server.</summary>
        public object GetUnderlyingObject()
        {
            return new DirectoryEntry("LDAP://127.0.0.1/" + DistinguishedName);
        }

        public void Dispose()
        {
        }
    }

    public class GroupPrincipal : Principal
    {
        public GroupPrincipal(PrincipalContext context) : base(context)
        {
        }
    }

    /// <summary>Finds the principals of the query filter's kind in its context.</summary>
    public class PrincipalSearcher : IDisposable
    {
        public PrincipalSearcher(Principal queryFilter)
        {
            QueryFilter = queryFilter;
        }

        public Principal QueryFilter { get; set; }

        /// <summary>
        /// Returns every group of the context and ignores all properties set on the filter, such as
        /// Name, while any other kind of filter finds nothing; the real searcher returns only
        /// principals that match the filter's set properties.
        /// </summary>
        public PrincipalSearchResult<Principal> FindAll()
        {
            List<Principal> found = new List<Principal>();
            if (QueryFilter is GroupPrincipal)
            {
                found.AddRange(QueryFilter.Context.Groups());
            }
            return new PrincipalSearchResult<Principal>(found);
        }

        public void Dispose()
        {
        }
    }

    public class PrincipalSearchResult<T> : IEnumerable<T>
    {
        private readonly List<T> items;

        internal PrincipalSearchResult(List<T> items)
        {
            this.items = items;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace ActiveDs
{
    /// <summary>A 64-bit directory value in two halves.</summary>
    public interface IADsLargeInteger
    {
        int HighPart { get; }
        int LowPart { get; }
    }
}
