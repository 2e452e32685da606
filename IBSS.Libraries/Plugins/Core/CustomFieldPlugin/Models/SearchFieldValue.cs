namespace IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models
{
    /// <summary>
    /// A value an event has for a search field.
    /// </summary>
    public class SearchFieldValue
    {
        public int SearchFieldId { get; set; }

        public string Name { get; set; }

        public long SearchFieldValueId { get; set; }

        public string Value { get; set; }
    }
}
