/*
 * Defines a display field configuration item that places one column in a display at a given Order.
 * The column can reference a search field, event detail, event comment, repository, resource
 * detail or resource dynamic value, and can carry an artifact renaming of up to 256 characters.
 * The nullable DisplayFieldId serves as the item id.
 */
using Gallerel.Model.Config.Comparers;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;
using Gallerel.Model.Log;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config
{
    [global::System.Serializable]
    public class DisplayField : StandardItem
    {
        public int? DisplayFieldId { get; set; }
        public DisplayFieldType DisplayFieldType { get; set; }
        public SearchField SearchField { get; set; }

        public EventDetail EventDetail { get; set; }
        public EventComment EventComment { get; set; }
        public Repository Repository { get; set; }
        public ResourceDetail ResourceDetail { get; set; }

        public ResourceDynamicValue ResourceDynamicValue { get; set; }
        public int Order { get; set; }

        [Display(Name = "Artifact Renaming")]
        [StringLength(256)]
        public string ArtifactRenaming { get; set; }


        /// <summary>
        /// Gets the item identifier.
        /// </summary>
        /// <returns></returns>
        public override int? GetItemId()
        {
            return this.DisplayFieldId;
        }


        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.DisplayField;
        }
    }

    /// <summary>
    /// Marked obsolete with the error flag set, so any reference to this class fails to compile;
    /// DisplayField_Id_Comparer is the type to use.
    /// </summary>
    [Obsolete("Use DisplayField_Id_Comparer instead", true)]
    public class DisplayFieldComparer : DisplayField_Id_Comparer
    {
    }
}
