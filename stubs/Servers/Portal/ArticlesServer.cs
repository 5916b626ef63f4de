// Stands in for the portal's articles service (/ProcessManager/Articles/Articles.asmx): blog categories from data/blogcategories.xml.
using System.Linq;
using System.Xml.Linq;
using LogicBase.Core.Ensemble.ArticlesMan;

namespace Servers.Portal
{
    public class ArticlesServer
    {
        public const string ServicePath = "/ProcessManager/Articles/Articles.asmx";

        readonly PortalDirectory directory;

        public ArticlesServer(PortalDirectory directory)
        {
            this.directory = directory;
        }

        public BlogCategory[] GetAllArticleCategories(string sessionId)
        {
            directory.CheckSession(sessionId);
            return XDocument.Load(Services.DataFile(directory.DataDirectory, "blogcategories.xml")).Root.Elements("category")
                .Select(c => new BlogCategory { CategoryID = (string)c.Attribute("id"), Name = (string)c.Attribute("name") }).ToArray();
        }
    }
}
