/*
 * Registers two CSS bundles, Font Awesome and the site stylesheet, each wrapping one
 * already-minified file under its own virtual bundle path.
 */
using System.Web.Optimization;

namespace Gallerel.WebApi
{
    public class BundleConfig
    {
        public static void RegisterBundles (BundleCollection bundles)
        {
            bundles.Add(new StyleBundle("~/bundles/fontawesome").Include(
                      "~/fontawesome/all.min.css"));

            bundles.Add(new StyleBundle("~/bundles/gallerel").Include(
                      "~/Content/gallerel.min.css"));
        }
    }
}
