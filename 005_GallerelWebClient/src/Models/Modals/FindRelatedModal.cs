/*
 * Edit modal type adding nothing to the inherited EditModal fields.
 */
using System.Web;
using System.Web.Mvc;
using Gallerel.WebClient.Models.Modals.Contracts;

namespace Gallerel.WebClient.Models.Modals
{
    public class FindRelatedModal : Contracts.EditModal
    {

    }
}
