/*
 * Repository-item edit modal for selecting a service, with a flag to disable its filters.
 */
using System.Web.Mvc;
using Gallerel.WebClient.Models.Cards.Contracts;

namespace Gallerel.WebClient.Models.Modals
{
    public class SelectServiceModal : EditRepositoryItemModal, IRepositoryItemViewModel
    {
        public bool FiltersDisabled { get; set; }
    }
}
