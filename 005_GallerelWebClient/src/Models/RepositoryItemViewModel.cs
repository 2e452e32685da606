/*
 * Base view model for repository items that keeps their custom metadata definitions and builds the
 * HTML for the repository-type scope checkboxes of a custom metadata form.
 * BuildRepositoryTypesCheckboxes walks the given types, picks each icon from the icons map and
 * calls RepositoryTypesCheckboxesPart once per type, then appends fixed rows for Article and
 * Resource. Each row is raw HTML with AngularJS attributes that bind to repositoryTypes,
 * repositoryTypesOriginal, repositoryTypesRequired and customMetaData on the client scope.
 */
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.Mvc;
using Gallerel.Model.Config;

namespace Gallerel.WebClient.Models
{
    public class RepositoryItemViewModel : IRepositoryItemViewModel
    {
        // ICONS is based on Font-Awesome. Pick a suiting icon class from https://fontawesome.com/cheatsheet/free/solid
        // The icon will be prefixed with "fa-fw".
        // For RepotisotyTypes not included in ICONS the "Puzzle piece" icon is used as default.
        private Dictionary<RepositoryTypes, string> icons = new Dictionary<RepositoryTypes, string>()
        {
            { RepositoryTypes.MessageType, "fa-puzzle-piece" },
            { RepositoryTypes.System, "fa-cube" },
            { RepositoryTypes.Integration, "fa-gear" },
            { RepositoryTypes.Contract, "fa-handshake" },
            { RepositoryTypes.EndPoint, "fa-file" },
            { RepositoryTypes.Application, "fa-sign-in-alt" },
        };

        /// <summary>
        /// Stores the caller's list as-is; a null list stays null.
        /// </summary>
        public RepositoryItemViewModel(List<CustomMetaData> customMetaDatas)
        {
            this.CustomMetaDatas = customMetaDatas;
        }

        public List<CustomMetaData> CustomMetaDatas { get; set; }

        public PermittedCreateOrModify PermittedCreateOrModify { get; set; }

        /// <summary>
        /// Returns one row with two checkboxes for a type: a scope checkbox bound to
        /// repositoryTypes.{name}s and a mandatory checkbox bound to
        /// repositoryTypesRequired.{name}s. The name goes into ids and bindings unchanged; only the
        /// label text is respaced.
        /// </summary>
        public string RepositoryTypesCheckboxesPart(string name, string icon, bool isRepositoryEntity)
        {
            var repositoryEntityOrEntity = isRepositoryEntity ? " Repository entity" : " entity";
            // Adds the regular style prefix when the icon names no far, fal or fas style, using a
            // plain substring search; "fa-cube" becomes "far fa-cube" while "fal fa-newspaper" is
            // kept.
            if (icon.IndexOf("far") == -1 && icon.IndexOf("fal") == -1 && icon.IndexOf("fas") == -1)
            {
                icon = "far " + icon;
            }

            // The label appends an s to this, so "MessageType" shows as "Message Types",
            // "EndPoint" as "Endpoints", and other names unchanged.
            var nameWithoutCamelCasing = name;
            if (name == "MessageType")
            {
                nameWithoutCamelCasing = "Message Type";
            }
            else if (name == "EndPoint")
            {
                nameWithoutCamelCasing = "Endpoint";
            }

            // AngularJS tooltip text, non-empty only while the metadata has values, explaining why
            // the scope checkbox may be locked.
            var ngTitle =
                "{{(customMetaData.CustomValues.length > 0) ? \"Modifications are blocked while Values list is not empty.\" : \"\"}}";

            // The scope checkbox is disabled only when the type was enabled originally and the
            // values list is non-empty, so once values exist a type can still be added but not
            // removed. Input ids RepositoryTypes{name} and RepositoryTypes{name}Required match
            // their labels' for attributes.
            return "<div class='row mb-3'>\r\n" +
                   "                    <div class='col-6'>\r\n" +
                   "                        <div class='custom-control custom-checkbox' ng-attr-title='" + ngTitle + "'>\r\n" +
                   "                            <input type='checkbox' class='custom-control-input' id='RepositoryTypes" + name + "' ng-model='repositoryTypes." + name + "s' \r\n" +
                   "                                   ng-checked='repositoryTypes." + name + "s' ng-disabled='repositoryTypesOriginal." + name + "s && customMetaData.CustomValues.length > 0'>\r\n" +
                   "                            <label class='custom-control-label' for='RepositoryTypes" + name + "'><i class='fa-fw " + icon + "'></i> " + nameWithoutCamelCasing + "s</label>\r\n" +
                   "                        </div>\r\n" +
                   "                        <div class='small text-black-50 mb-2'>Limit the scope of the Custom Metadata with " + repositoryEntityOrEntity + " " +
                            nameWithoutCamelCasing +
                   "</div>\r\n" +
                   "                    </div>\r\n" +
                   "                    <div class='col-6'>\r\n" +
                   "                        <div class='custom-control custom-checkbox' \r\n" +
                   "                            title='If marked as mandatory, users will not be able to save the " + nameWithoutCamelCasing + " " +
                             "when the Custom Metadata field is empty. Tables and attachments can not be marked as mandatory.'>\r\n" +
                   "                            <input type='checkbox' class='custom-control-input' id='RepositoryTypes" + name + "Required' \r\n" +
                   "                                ng-model='repositoryTypesRequired." + name + "s' ng-checked='repositoryTypesRequired." + name + "s'>\r\n" +
                   "                            <label class='custom-control-label' for='RepositoryTypes" + name + "Required'>\r\n" +
                   "                                <span ng-show='repositoryTypesRequired." + name + "s'><i class='far fa-fw fa-lock'></i></span> \r\n" +
                   "                                <span ng-hide='repositoryTypesRequired." + name + "s'><i class='far fa-fw fa-lock-open'></i></span> \r\n" +
                   "                                Mandatory\r\n" +
                   "                            </label>\r\n" +
                   "                        </div>\r\n" +
                   "                    </div>\r\n" +
                   "                </div>";
        }

        /// <summary>
        /// Emits rows in the order of the given list, always followed by Article and Resource;
        /// MvcHtmlString makes Razor write the markup without encoding.
        /// </summary>
        public MvcHtmlString BuildRepositoryTypesCheckboxes(List<RepositoryTypes> repositoryTypes, bool useContracts)
        {
            var html = new StringBuilder();
            // Remove acts on the caller's list itself, so Contract is gone from that list after
            // this call too.
            if (!useContracts)
            {
                repositoryTypes.Remove(RepositoryTypes.Contract);
            }

            foreach (var repositoryType in repositoryTypes)
            {
                // Enum.GetName supplies the member name used for ids and bindings; types without
                // an entry in icons get fa-puzzle-piece.
                html.Append(RepositoryTypesCheckboxesPart(
                    System.Enum.GetName(typeof(RepositoryTypes), repositoryType),
                    icons.ContainsKey(repositoryType) ? icons[repositoryType] : "fa-puzzle-piece", true));
            }

            // Article and Resource rows are added by name regardless of the list; only Resource
            // uses the plain "entity" wording.
            html.Append(RepositoryTypesCheckboxesPart("Article", "fal fa-newspaper", true));
            html.Append(RepositoryTypesCheckboxesPart("Resource", "fa-lightbulb-on", false));

            return new MvcHtmlString(html.ToString());
        }
    }
}
