/*
 * Settings on top of BasePart; JSManager and FormName default to empty strings, and Form defaults
 * to "Single".
 */
using Gallerel.WebClient.Models.Parts.Base;

namespace Gallerel.WebClient.Models.Parts
{
    public class MessageTypeRetentionPart : BasePart
    {
        public string JSManager { get; set; } = "";
        public string FormName { get; set; } = "";
        public string Form { get; set; } = "Single";
        public PermittedCreateOrModify PermittedCreateOrModify { get; set; }
    }
}
