/*
 * Plain holder for a MessageViewType and a read-only flag.
 */
using Gallerel.Model.Config;

namespace Gallerel.WebClient.Models.Parts
{
    public class PermissionsPart
    {
        public MessageViewType ViewType { get; set; }
        public bool ReadOnly { get; set; }
    }
}
