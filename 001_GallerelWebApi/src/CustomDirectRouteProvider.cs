using System.Collections.Generic;
using System.Web.Http.Controllers;
using System.Web.Http.Routing;

namespace Gallerel.WebApi
{
    public class CustomDirectRouteProvider : DefaultDirectRouteProvider
    {
        protected override IReadOnlyList<IDirectRouteFactory> GetActionRouteFactories(HttpActionDescriptor actionDescriptor)
        {
            // inherit route attributes decorated on base class controller's actions           
            // (Mono returns the route of an inherited virtual action twice: each route is kept once)
            var seen = new HashSet<string>();
            var factories = new List<IDirectRouteFactory>();

            foreach (var factory in actionDescriptor.GetCustomAttributes<IDirectRouteFactory>(inherit: true))
            {
                var route = factory as IHttpRouteInfoProvider;
                if (route == null || seen.Add(factory.GetType().FullName + "|" + route.Template + "|" + route.Name + "|" + route.Order))
                    factories.Add(factory);
            }

            return factories;
        }
    }
}
