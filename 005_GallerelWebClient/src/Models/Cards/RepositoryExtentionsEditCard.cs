/*
 * Edit card type with no members beyond those inherited from EditCard.
 */
using System.Web;
using Gallerel.WebClient.Models.Cards.Contracts;

namespace Gallerel.WebClient.Models.Cards
{
    public class RepositoryExtentionsEditCard : Contracts.EditCard
    {
    }
}
