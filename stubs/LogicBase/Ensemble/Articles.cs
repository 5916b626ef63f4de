// Stand-in for the workflow engine's SDK: the client of the portal's articles service (Articles.asmx) and its blog category type.
using System.Web.Services;
using System.Web.Services.Protocols;

namespace LogicBase.Core.Ensemble.ArticlesMan
{
    [WebServiceBinding(Name = "ArticlesSoap", Namespace = Ns)]
    public class Articles : SoapHttpClientProtocol
    {
        public const string Ns = "http://garrenia.com/ensemble";

        [SoapDocumentMethod(Ns + "/GetAllArticleCategories", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public BlogCategory[] GetAllArticleCategories(string sessionId)
        {
            return (BlogCategory[])Invoke("GetAllArticleCategories", new object[] { sessionId })[0];
        }
    }

    public class BlogCategory
    {
        public string CategoryID;
        public string Name;

        public override string ToString()
        {
            return CategoryID + " " + Name;
        }
    }
}
