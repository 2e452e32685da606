using System.Web.Optimization;

namespace Gallerel.WebClient
{
    /// <summary>
    /// The client's script and style bundles. Only the site's own script and style have files; the
    /// bundles of the third-party libraries the pages could use (charts, icons, code editor,
    /// diagrams, jQuery) are left empty.
    /// </summary>
    public static class GallerelBundles
    {
        public static Bundle ScriptChartJs() => new ScriptBundle("~/bundles/chartjs");

        public static Bundle ScriptFontAwesomeJs() => new ScriptBundle("~/bundles/fontawesome");

        public static Bundle ScriptsCodeMirrorJs() => new ScriptBundle("~/bundles/codemirror");

        public static Bundle ScriptsJsPlumbtoolkit() => new ScriptBundle("~/bundles/jsplumbtoolkit");

        public static Bundle ScriptsJquery() => new ScriptBundle("~/bundles/jquery");

        public static Bundle ScriptsBase() => new ScriptBundle("~/bundles/base").Include("~/Scripts/gallerel.js");

        public static Bundle ScriptsRepository() => new ScriptBundle("~/bundles/repository");

        public static Bundle ScriptBanner() => new ScriptBundle("~/bundles/banner");

        public static Bundle ScriptsUser() => new ScriptBundle("~/bundles/user");

        public static Bundle ScriptsAdmin() => new ScriptBundle("~/bundles/admin");

        public static Bundle StylesCodeMirror() => new StyleBundle("~/Content/codemirror");

        public static Bundle StylesBase() => new StyleBundle("~/Content/base").Include("~/Content/gallerel.css");

        public static Bundle StylesPrint() => new StyleBundle("~/Content/print");
    }
}
