/*
 * Adds Id and JSManager strings, both empty by default, to BasePart.
 */
using Gallerel.WebClient.Models.Parts.Base;

namespace Gallerel.WebClient.Models.Parts
{
    public class TagsPart : BasePart
    {
        public string Id { get; set; } = "";
        public string JSManager { get; set; } = "";
    }
}
