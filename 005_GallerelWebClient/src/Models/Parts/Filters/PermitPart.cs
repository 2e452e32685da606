/*
 * Select-director filter part for permits, without property names, adding an icon helper.
 */
using Gallerel.WebClient.Models.Parts.Filters.Base;

namespace Gallerel.WebClient.Models.Parts.Filters
{
    public class PermitPart : SelectDirectorPart
    {
        public PermitPart()
        {

        }

        public string IconHelper { get; set; }
    }
}
