/*
 * DefaultPart adds a Placeholder to SelectDirectorPart, and DefaultFilterPart adds a Filter string
 * to that; neither has logic.
 */
#region Imports

using Gallerel.WebClient.Models.Parts.Filters.Base;

#endregion

namespace Gallerel.WebClient.Models.Parts.Select2
{
    public class DefaultPart : SelectDirectorPart
    {
        public string Placeholder { get; set; }
    }

    public class DefaultFilterPart : DefaultPart
    {
        public string Filter { get; set; }
    }
}
