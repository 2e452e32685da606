/*
 * Edit card adding an ng-show expression for editing and a delete flag that defaults to true.
 */
using System.Web;
using Gallerel.WebClient.Models.Cards.Contracts;

namespace Gallerel.WebClient.Models.Cards
{
    public class CustomValueEditCard : Contracts.EditCard
    {
        public string NgShowEdit { get; set; }
        public bool ShowDelete { get; set; } = true;
    }
}
