/*
 * Extends DefaultPart with an Id that defaults to empty, a QuickAdd flag and
 * PermittedCreateOrModify.
 */
using IBSS.Libraries.Common.Generic;

namespace Gallerel.WebClient.Models.Parts.Select2
{
    public class DefaultQuickAddPart : DefaultPart
    {
        public string Id { get; set; } = string.Empty;
        public bool QuickAdd { get; set; }
        public PermittedCreateOrModify PermittedCreateOrModify { get; set; }
    }
}
