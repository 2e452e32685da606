/*
 * A stylesheet config item: a named Template with its TemplateType and linked MessageTypes,
 * identified by StylesheetId and starting active. Two older comparer names remain, but only as
 * compile-time errors that point to their replacements.
 */
using System;
using System.Collections.Generic;
using Gallerel.Model.Config.Comparers;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config
{
    [Serializable]
    public class Stylesheet : ConfigActiveDeletedItem
    {
        #region SetDefaultValues

        public Stylesheet()
        {
            IsActive = true;
        }

        #endregion

        public int? StylesheetId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Template { get; set; }
        public StylesheetTemplateType TemplateType { get; set; }
        /// <summary>
        /// Whether what the stylesheet makes of a message is shown as HTML (else as text).
        /// </summary>
        public bool RenderAsHTML { get; set; }
        public List<MessageType> MessageTypes { get; set; }


        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.Stylesheet;
        }

        public override int? GetItemId()
        {
            return StylesheetId;
        }
    }

    /// <summary>
    /// The true argument of Obsolete makes any use of this name a compile error; the class only
    /// inherits Stylesheet_Id_Comparer.
    /// </summary>
    [Obsolete("Use Stylesheet_Id_Comparer instead", true)]
    public class StylesheetComparer : Stylesheet_Id_Comparer
    {
    }

    /// <summary>
    /// Also a compile error on use; it only inherits Stylesheet_Data_Comparer.
    /// </summary>
    [Obsolete("Use Stylesheet_Data_Comparer instead", true)]
    public class StylesheetDataComparer : Stylesheet_Data_Comparer
    {
    }
}
