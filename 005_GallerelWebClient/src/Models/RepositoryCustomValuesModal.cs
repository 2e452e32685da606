/*
 * String settings for a custom values modal: id, aria label reference, title, description,
 * JSManager, and confirm and cancel click values.
 */
namespace Gallerel.WebClient.Models
{
    public class RepositoryCustomValuesModal
    {
        public string RepositoryCustomValuesModalId { get; set; }
        public string AriaLabelledBy { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string JSManager { get; set; }
        public string ConfirmClick { get; set; }
        public string CancelClick { get; set; }

    }
}
