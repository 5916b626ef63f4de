// Stand-in for the workflow engine's SDK: proxy creation, design mode and proxy security.
using System;
using LogicBase.Core.Security;

namespace LogicBase.Core.Utilities
{
    public static class DesignMode
    {
        /// <summary>Always false: components here run, they are never in the designer.</summary>
        public static bool IsInDesignMode
        {
            get { return false; }
        }
    }

    public static class ProxyFactory
    {
        public static object GetProxy(Type proxyType, IProxySecurityProvider securityProvider)
        {
            return Activator.CreateInstance(proxyType);
        }
    }
}

namespace LogicBase.Core.Security
{
    public interface IProxySecurityProvider
    {
    }
}

namespace LogicBase.Components.Default.Security
{
    public class ProxySecurityToken : LogicBase.Core.Security.IProxySecurityProvider
    {
        /// <summary>The login the token carries (none: connections keep their own).</summary>
        public string UserName { get; set; }
        public string Password { get; set; }

        public ProxySecurityToken SecurityProvider
        {
            get { return this; }
        }

        /// <summary>Puts the token's login into a (not yet opened) database connection's connection string.</summary>
        public void SetAuthentication(System.Data.IDbConnection connection)
        {
            if (!string.IsNullOrEmpty(UserName))
            {
                var builder = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connection.ConnectionString };
                builder.Remove("Integrated Security");
                builder["User ID"] = UserName;
                builder["Password"] = Password;
                connection.ConnectionString = builder.ConnectionString;
            }
        }
    }
}
