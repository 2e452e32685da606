/*
 * Edit modal for a repository item, carrying its custom metadata list, its create/modify
 * permission and a save-and-close flag. The parameterless constructor starts with an empty list.
 * The list stays non-null unless a caller passes or assigns null.
 */
using Gallerel.Model.Config;
using Gallerel.WebClient.Models.Cards.Contracts;
using System.Collections.Generic;
using System.Web;

namespace Gallerel.WebClient.Models.Modals
{
    public class EditRepositoryItemModal : Contracts.EditModal, IRepositoryItemViewModel
    {
        public EditRepositoryItemModal()
        {
            this.CustomMetaDatas = new List<CustomMetaData>();
        }

        public EditRepositoryItemModal(List<CustomMetaData> customMetaDatas)
        {
            this.CustomMetaDatas = customMetaDatas;
        }

        public List<CustomMetaData> CustomMetaDatas { get; set; }
        public PermittedCreateOrModify PermittedCreateOrModify { get; set; }

        public bool UseSaveAndClose { get; set; }
    }
}
