namespace Gallerel.WebClient.Models
{
    using Gallerel.Model.Config;
    using System.Diagnostics.CodeAnalysis;
    using System.Web;
    using System.Web.Mvc;

    /// <summary>
    /// Custom MetaDatas form view model.
    /// </summary>
    public class CustomMetaDatasFormViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomMetaDatasFormViewModel"/> class.
        /// </summary>
        /// <param name="customMetaData">Custom MetaData.</param>
        /// <param name="parentNameId">Parent name identifier.</param>
        public CustomMetaDatasFormViewModel(CustomMetaData customMetaData, string parentNameId)
        {
            this.CustomMetaData = customMetaData;

            this.ParentNameId = parentNameId;
        }

        /// <summary>
        /// Gets or sets the custom MetaData.
        /// </summary>
        public CustomMetaData CustomMetaData { get; set; }

        /// <summary>
        /// Gets or sets the permitted create or modify.
        /// </summary>
        public PermittedCreateOrModify PermittedCreateOrModify { get; set; }

        /// <summary>
        /// Gets or sets the type of the current repository.
        /// </summary>
        public CustomMetaDataRepositoryTypes CurrentRepositoryType { get; set; }

        /// <summary>
        /// Gets or sets the parent name identifier.
        /// </summary>
        public string ParentNameId { get; set; }

        /// <summary>
        /// Determines whether this instance is required.
        /// </summary>
        /// <returns><c>true</c> if this instance is required; otherwise, <c>false</c>.</returns>
        [SuppressMessage("Globalization", "CA1862:Use the \'StringComparison\' method overloads to perform case-insensitive string comparisons", Justification = "Unicode UTF-8 acceptable")]
        public bool IsRequired()
        {
            // HasFlag is true when every bit of CurrentRepositoryType is set in
            // RepositoryTypesRequired. If CurrentRepositoryType is zero (never set), HasFlag
            // always returns true, so the field counts as required.
            return this.CustomMetaData.RepositoryTypesRequired.HasFlag(this.CurrentRepositoryType);
        }

        /// <summary>
        /// Gets the ng-required attribute.
        /// </summary>
        /// <param name="and">And adds support for another condition.</param>
        /// <returns>MvcHtmlString.</returns>
        public MvcHtmlString NgRequired(string and = "")
        {
            // An extra condition is joined with "&&", so "form.x" gives ng-required='true &&
            // form.x'.
            if (and != "")
            {
                and = "&& " + and;
            }

            if (this.IsRequired())
            {
                // The condition is inserted without encoding and inside single quotes, so it must
                // be an Angular expression with no single quotes.
                return MvcHtmlString.Create("ng-required='true " + and + "'");
            }
            else
            {
                // When the field is not required, the extra condition is dropped.
                return MvcHtmlString.Create("ng-required='false'");
            }
        }
    }
}
