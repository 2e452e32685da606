/*
 * View modal type adding nothing to the inherited EditModal fields.
 */
using System.Web.Mvc;
using Gallerel.Model.Api.v4.FlowSearch;

namespace Gallerel.WebClient.Models.Modals
{
    public class StandardViewModal : Contracts.EditModal
    {

    }
}
