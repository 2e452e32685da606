/*
 * Edit modal base that adds a SaveAndClose flag for the standard variants.
 */
using System.Web.Mvc;
using Gallerel.Model.Api.v4.FlowSearch;

namespace Gallerel.WebClient.Models.Modals
{
    public class StandardEditModal : Contracts.EditModal
    {
        public bool SaveAndClose { get; set; }
    }
}
