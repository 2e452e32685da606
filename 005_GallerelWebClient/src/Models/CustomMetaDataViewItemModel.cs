namespace Gallerel.WebClient.Models
{
    using System;
    using Gallerel.Model.Config;
    using Gallerel.Model.Config.Interfaces;

    /// <summary>
    /// Custom meta item.
    /// </summary>
    public class CustomMetaDataViewItemModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomMetaDataViewItemModel"/> class.
        /// </summary>
        /// <param name="item">Item.</param>
        /// <param name="uniqueName">Unique name.</param>
        /// <param name="deferLoading">If set to <c>true</c> defer loading.</param>
        public CustomMetaDataViewItemModel(ICustomMetaDataItem item, string uniqueName = "", bool deferLoading = true)
        {
            // The id and repository type are both read from the item, so item must not be null.
            Id = item.GetItemId();
            this.Types = item.GetCustomMetaDataRepositoryType();
            this.UniqueName = uniqueName;
            this.PreviewMode = false;
            this.DeferredLoading = deferLoading;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomMetaDataViewItemModel"/> class.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="type">Type.</param>
        /// <param name="uniqueName">Unique name.</param>
        /// <param name="deferLoading">If set to <c>true</c> defer loading.</param>
        public CustomMetaDataViewItemModel(int id, CustomMetaDataRepositoryTypes type, string uniqueName = "", bool deferLoading = true)
        {
            Id = id;
            this.Types = type;
            this.UniqueName = uniqueName;
            this.PreviewMode = false;
            this.DeferredLoading = deferLoading;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomMetaDataViewItemModel"/> class.
        /// </summary>
        /// <param name="uniqueName">Unique name.</param>
        /// <param name="previewMode">If set to <c>true</c> preview mode.</param>
        /// <param name="deferLoading">If set to <c>true</c> defer loading.</param>
        public CustomMetaDataViewItemModel(string uniqueName = "", bool previewMode = true, bool deferLoading = true)
        {
            // With no item, Id stays null and Types is the zero value of the enum, so this
            // instance refers to no stored item.
            Id = null;
            // Zero may not be a named member of CustomMetaDataRepositoryTypes; code that switches
            // on Types should allow for it.
            this.Types = 0;
            this.UniqueName = uniqueName;
            // Only this constructor can set preview mode; the two constructors that identify an
            // item always set it to false.
            this.PreviewMode = previewMode;
            this.DeferredLoading = deferLoading;
        }

        /// <summary>
        /// Gets or sets the identifier of the item.
        /// </summary>
        public int? Id { get; set; }

        /// <summary>
        /// Gets or sets the types.
        /// </summary>
        public CustomMetaDataRepositoryTypes Types { get; set; }

        /// <summary>
        /// Defaults to empty rather than null, so views can use it without a null check.
        /// </summary>
        public string UniqueName { get; set; } = string.Empty;

        public bool PreviewMode { get; set; }

        /// <summary>
        /// Loading is deferred unless a caller asks otherwise, which matches the default of every
        /// constructor parameter.
        /// </summary>
        public bool DeferredLoading { get; set; } = true;
    }
}
