/*
 * Edit modal carrying the confirm and cancel click expressions for search-field expressions.
 */
using Gallerel.WebClient.Models.Modals.Contracts;

namespace Gallerel.WebClient.Models.Modals
{
    public class SearchFieldExpressionsModal : EditModal
    {
        public string ConfirmClick { get; set; }
        public string CancelClick { get; set; }
    }
}
