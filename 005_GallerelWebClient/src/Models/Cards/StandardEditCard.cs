/*
 * Plain EditCard subtype that is the base for the resource, role and time-interval cards.
 */
using Gallerel.Model.Config;
using Gallerel.WebClient.Models.Cards.Contracts;
using System.Web;

namespace Gallerel.WebClient.Models.Cards
{
    public class StandardEditCard : Contracts.EditCard
    {
    }
}
