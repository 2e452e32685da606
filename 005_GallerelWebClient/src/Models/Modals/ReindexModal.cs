/*
 * Edit modal choosing what to reindex: message types by default, search fields only when that flag
 * is set.
 */
using System.Web.Mvc;
using Gallerel.Model.Api.v4.FlowSearch;

namespace Gallerel.WebClient.Models.Modals
{
    public class ReindexModal : Contracts.EditModal
    {
        public bool ForMessageTypes { get; set; } = true;
        public bool ForSearchFields { get; set; }
    
    }
}
