using System.Web.Mvc;
using Gallerel.WebClient.Attributes;

namespace Gallerel.WebClient.Controllers
{
    /// <summary>
    /// The repository items' own edit pages, Repository/{item}/add and Repository/{item}/{id}/edit
    /// (RouteConfig; HtmlExtensions builds their URLs), for users with repository access: the edit
    /// pages the administration has for the item.
    /// </summary>
    [GallerelAuthorization(ProtectionLevels.Repository)]
    public class RepositoryController : BaseController
    {
        public ActionResult Edit(string item, int? id)
        {
            switch ((item ?? string.Empty).ToLowerInvariant())
            {
                case "integration": return EditIntegration(id);
                case "system": return EditSystem(id);
                case "service": return EditService(id, false);
                case "contract": return EditContract(id);
                case "messagetype": return EditMessageType(id);
                case "endpoint": return EditEndPoint(id);
                default: return HttpNotFound();
            }
        }
    }
}
