/*
 * Filter part that renders select-director attributes. It picks the singular or plural property
 * name by IsMultiple, emits the multiple attribute, and builds ng-disabled from DisabledParameter.
 * Every output is an MvcHtmlString, so it reaches the page unencoded.
 */
using System.Web;
using System.Web.Mvc;
using DotLiquid;

namespace Gallerel.WebClient.Models.Parts.Filters.Base
{
    public class SelectDirectorPart : BaseFilterPart
    {
        public SelectDirectorPart(){}

        /// <summary>
        /// Forms the plural by appending s, so "service" becomes "services". Use the two-argument
        /// form for irregular plurals.
        /// </summary>
        public SelectDirectorPart(string singular)
        {
            Singular = singular;
            Plural = singular + "s";
        }

        public SelectDirectorPart(string singular, string plural)
        {
            this.Singular = singular;
            this.Plural = plural;
        }

        /// <summary>
        /// These are private, so only the constructors set them; the parameterless constructor
        /// leaves both null.
        /// </summary>
        string Singular { get; set; }
        string Plural { get; set; }

        public bool IsMultiple { get; set; }
        public string SelectDirector { get; set; }

        public string DisabledParameter { get; set; }

        public MvcHtmlString NgDisabled {
            get
            {
                return this.NgDisabledParameter();
            }
        }
        public MvcHtmlString Multiple
        {
            get
            {
                return new MvcHtmlString( this.IsMultiple ? "multiple" : "" );
            }
        }

        public MvcHtmlString PropertyName
        {
            get {
                return new MvcHtmlString( this.IsMultiple ? this.Plural : this.Singular );
            }
        }

        public MvcHtmlString NgDisabledParameter()
        {
            // A DisabledParameter of "vm.locked" yields ng-disabled="vm.locked", and a blank value
            // yields an empty string.
            if (!string.IsNullOrWhiteSpace(this.DisabledParameter))
            {
                return new MvcHtmlString($"ng-disabled=\"{this.DisabledParameter}\"");
            }

            return new MvcHtmlString(string.Empty);
        }
    }
}
