using System.Collections.Generic;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The custom field types: the built-in ones (ids up to 99) and those of plugins (known by the
    /// plugin's GUID).
    /// </summary>
    public class CustomFieldTypeManager : ConfigItemManager<CustomFieldType>
    {
        public CustomFieldTypeManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "CustomFieldType";

        protected override string IdColumn => "CustomFieldTypeId";

        public int CountAll(string filter) => CountItems(true, filter);

        public int CountAllActive(string filter) => CountItems(false, filter);

        public IList<CustomFieldType> GetAll(int numberOfItems, int page, string filter) => GetItems(true, numberOfItems, page, filter, null);

        public IList<CustomFieldType> GetAllActive(int numberOfItems, int page, string filter) => GetItems(false, numberOfItems, page, filter, null);
    }
}
