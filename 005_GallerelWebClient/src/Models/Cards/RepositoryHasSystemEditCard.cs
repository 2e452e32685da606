/*
 * Repository edit card adding a HideSystem flag to the inherited quick-edit permission logic.
 */
using Gallerel.Model.Config;
using System.Web;
using Gallerel.WebClient.Models.Cards.Contracts;

namespace Gallerel.WebClient.Models.Cards
{
    public class RepositoryHasSystemEditCard : RepositoryEditCard
    {
        public bool HideSystem { get; set; }
    }
}
