using IBSS.Libraries.Plugins.Core.BrandingPlugin.Models;

namespace IBSS.Libraries.Plugins.Core.BrandingPlugin.Interfaces
{
    /// <summary>
    /// A plugin that brands the product.
    /// </summary>
    public interface IBrandingPlugin
    {
        string Name { get; }

        BrandingStyle GetBrandingStyle();
    }
}
