/*
 * Select-director filter part for categories that sets no singular or plural name.
 * ShowMonitorAgent defaults to false.
 */
using System.Web;
using DotLiquid;
using Gallerel.WebClient.Models.Parts.Filters.Base;

namespace Gallerel.WebClient.Models.Parts.Filters
{
    public class CategoryPart : SelectDirectorPart
    {
        public CategoryPart()
        {

        }

        public bool ShowMonitorAgent { get; set; } = false;
    }
}
