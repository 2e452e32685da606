/*
 * Registers the site's script and style bundles at startup, each built by a GallerelBundles
 * factory method: third-party libraries such as Chart.js, Font Awesome, CodeMirror, jsPlumb and
 * jQuery, then the base, repository, banner, user and admin scripts, then the CodeMirror, base and
 * print styles. It then forces bundling and minification on, even in debug builds.
 */
using System.Web.Optimization;

namespace Gallerel.WebClient
{
    public class BundleConfig
	{
		// For more information on bundling, visit https://go.microsoft.com/fwlink/?LinkId=301862
		public static void RegisterBundles(BundleCollection bundles)
		{
			//START Scripts
			bundles.Add(GallerelBundles.ScriptChartJs());
			bundles.Add(GallerelBundles.ScriptFontAwesomeJs());

			bundles.Add(GallerelBundles.ScriptsCodeMirrorJs());

			bundles.Add(GallerelBundles.ScriptsJsPlumbtoolkit());

			bundles.Add(GallerelBundles.ScriptsJquery());
			bundles.Add(GallerelBundles.ScriptsBase());
			bundles.Add(GallerelBundles.ScriptsRepository());
			bundles.Add(GallerelBundles.ScriptBanner());
			bundles.Add(GallerelBundles.ScriptsUser());
			bundles.Add(GallerelBundles.ScriptsAdmin());
			//END Scripts

			//START Styles
			bundles.Add(GallerelBundles.StylesCodeMirror());
			bundles.Add(GallerelBundles.StylesBase());
			bundles.Add(GallerelBundles.StylesPrint());
			//END Styles

			BundleTable.EnableOptimizations = true;
		}
    }
}
