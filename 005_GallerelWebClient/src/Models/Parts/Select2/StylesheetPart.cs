/*
 * Subclass of DefaultPart that adds no members of its own.
 */
#region Imports

using System.Web;

#endregion

namespace Gallerel.WebClient.Models.Parts.Select2
{
    public class StylesheetPart : DefaultPart
    {
    }
}
