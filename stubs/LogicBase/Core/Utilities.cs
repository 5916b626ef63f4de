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
    }
}
