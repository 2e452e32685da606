/*
 * Serves the import page for a port and, for each parcel type's numeric value, the matching
 * template partial; unmapped values throw NotImplementedException.
 */
using Gallerel.Model.Parcels.Types;
using Gallerel.WebClient.Attributes;
using System.Web.Mvc;

namespace Gallerel.WebClient.Controllers
{
    public class ImportController : BaseController
    {
        public ActionResult Index(int portId)
        {
            ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("Import / Export", "/Admin/Port", "Import"), WebClientUrl);

            ViewBag.PortId = portId;

            return View();
        }

        public ActionResult Template(int id)
        {
            // The id is compared with each ParcelType's integer value; for example, an id equal to
            // (int)ParcelType.ROLE returns RolePartial.
            if (id == (int)ParcelType.USER)
            {
                return PartialView("Import/Template/UserPartial");
            }
            else if (id == (int)ParcelType.ROLE)
            {
                return PartialView("Import/Template/RolePartial");
            }
            else if (id == (int)ParcelType.INTEGRATION)
            {
                return PartialView("Import/Template/IntegrationPartial");
            }
            else if (id == (int)ParcelType.SERVICE)
            {
                return PartialView("Import/Template/ServicePartial");
            }
            else if (id == (int)ParcelType.ENDPOINT)
            {
                return PartialView("Import/Template/EndPointPartial");
            }
            else if (id == (int)ParcelType.MESSAGETYPE)
            {
                return PartialView("Import/Template/MessageTypePartial");
            }
            else if (id == (int)ParcelType.CONDITION)
            {
                // CONDITION is served SystemPartial and CONDITIONGROUP is served ContractPartial,
                // so these partial names don't follow the type names.
                return PartialView("Import/Template/SystemPartial");
            }
            else if (id == (int)ParcelType.CONDITIONGROUP)
            {
                return PartialView("Import/Template/ContractPartial");
            }
            else if (id == (int)ParcelType.COUSTOMFIELD)
            {
                return PartialView("Import/Template/CustomFieldPartial");
            }
            else if (id == (int)ParcelType.COUSTOMMETADATA)
            {
                return PartialView("Import/Template/CustomMetaDataPartial");
            }
            else if (id == (int)ParcelType.LOGAGENT)
            {
                return PartialView("Import/Template/LogAgentPartial");
            }
            else if (id == (int)ParcelType.ARTICLE)
            {
                return PartialView("Import/Template/ArticlePartial");
            }

            // Any id not matched above, including ParcelType members without a branch here,
            // throws, and the request fails.
            throw new System.NotImplementedException();
        }
    }
}
