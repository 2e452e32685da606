namespace Gallerel.WebClient.Models
{
    using Gallerel.Model.Config.Interfaces;

    /// <summary>
    /// Repository base item panel view model.
    /// </summary>
    public class RepositoryBaseItemPanelViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Gallerel.WebClient.Models.RepositoryBaseItemPanelViewModel"/> class.
        /// Uses a predefined model which is prepared for re-use.
        /// </summary>
        /// <param name="repoItem">Repo item.</param>
        /// <param name="isWrapped">If set to <c>true</c> this model will be rendered wrapped inside a specific page.</param>
        public RepositoryBaseItemPanelViewModel(IRepositoryItem repoItem, bool isWrapped)
        {
            this.RepositoryItem = repoItem;
            this.IsWrapped = isWrapped;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Gallerel.WebClient.Models.RepositoryBaseItemPanelViewModel"/> class.
        /// </summary>
        /// <param name="repoItem">Repo item.</param>
        public RepositoryBaseItemPanelViewModel(IRepositoryItem repoItem)
        {
            // IsWrapped keeps its default of false here.
            this.RepositoryItem = repoItem;
        }

        /// <summary>
        /// Gets or sets the repository item.
        /// </summary>
        public IRepositoryItem RepositoryItem { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is wrapped.
        /// </summary>
        public bool IsWrapped { get; set; }
    }
}
