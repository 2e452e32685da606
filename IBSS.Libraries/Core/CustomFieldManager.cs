/*
 * Manages custom fields, each a list of values of one custom field type, on top of the shared item
 * manager. Fill attaches the type and the non-deleted values, read through CustomValueManager, to
 * every field the base reads. SaveLinks writes the type id and the values after the field's row
 * within Save. Listings take an optional type condition from TypeCondition and can strip the
 * values for the basic model, and ForItem finds the fields whose values a repository item picked.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The custom fields: named lists of values, of a custom field type, that repository items pick from.
    /// </summary>
    public class CustomFieldManager : ConfigItemManager<CustomField>
    {
        public CustomFieldManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "CustomField";

        protected override string IdColumn => "CustomFieldId";

        /// <summary>
        /// Both counts filter by type only when customFieldTypeId is given; CountAll keeps deleted
        /// fields and CountAllActive drops them.
        /// </summary>
        public int CountAll(string filter, int? customFieldTypeId) => CountItems(true, filter, TypeCondition(customFieldTypeId, out var parameters), parameters);

        public int CountAllActive(string filter, int? customFieldTypeId) => CountItems(false, filter, TypeCondition(customFieldTypeId, out var parameters), parameters);

        /// <summary>
        /// The values are loaded by Fill inside GetItems and only then emptied by Basic, so the
        /// basic model still runs the value queries.
        /// </summary>
        public List<CustomField> GetAll(int numberOfItems, int page, string filter, int? customFieldTypeId, bool basicModel, string orderBy) =>
            Basic(GetItems(true, numberOfItems, page, filter, orderBy, TypeCondition(customFieldTypeId, out var parameters), parameters), basicModel);

        public List<CustomField> GetAllActive(int numberOfItems, int page, string filter, int? customFieldTypeId, bool basicModel, string orderBy) =>
            Basic(GetItems(false, numberOfItems, page, filter, orderBy, TypeCondition(customFieldTypeId, out var parameters), parameters), basicModel);

        /// <summary>
        /// The custom field; the basic model has no values, and deleted values only when asked for.
        /// </summary>
        public CustomField GetById(int id, bool basicModel, bool includeDeleted)
        {
            // The base GetById already ran Fill with non-deleted values. They are then replaced,
            // on a second connection, by an empty list or by the owner's values read with
            // includeDeleted honoured.
            var field = GetById(id);
            if (field == null)
                return null;

            using (var connection = Open())
                field.CustomValues = basicModel ? new List<CustomValue>() : CustomValueManager.GetByOwner(connection, "CustomFieldId", id, includeDeleted);

            return field;
        }

        public List<CustomField> GetCustomFieldsBySystemId(int systemId) => ForItem(CustomMetaDataRepositoryTypes.Systems, systemId);

        public List<CustomField> GetCustomFieldsByServiceId(int serviceId) => ForItem(CustomMetaDataRepositoryTypes.Services, serviceId);

        public List<CustomField> GetCustomFieldsByContractId(int contractId) => ForItem(CustomMetaDataRepositoryTypes.Contracts, contractId);

        public List<CustomField> GetCustomFieldsByEndPointId(int endPointId) => ForItem(CustomMetaDataRepositoryTypes.EndPoints, endPointId);

        public List<CustomField> GetCustomFieldsByIntegrationId(int integrationId) => ForItem(CustomMetaDataRepositoryTypes.Integrations, integrationId);

        public List<CustomField> GetCustomFieldsByMessageTypeId(int messageTypeId) => ForItem(CustomMetaDataRepositoryTypes.MessageTypes, messageTypeId);

        /// <summary>
        /// The custom fields the item picked values from, each with only the picked values.
        /// </summary>
        private List<CustomField> ForItem(CustomMetaDataRepositoryTypes repositoryType, int itemId)
        {
            using (var connection = Open())
            {
                // Pairs each value the item picked, through CustomValueInItem, with its field.
                // Values with no field are left out, so a field with no picked values is not
                // returned.
                var values = connection.Query<(int CustomFieldId, int CustomValueId)>(
                    "SELECT v.CustomFieldId, v.CustomValueId FROM CustomValue v JOIN CustomValueInItem i ON i.CustomValueId = v.CustomValueId " +
                    "WHERE i.RepositoryType = @type AND i.ItemId = @itemId AND v.CustomFieldId IS NOT NULL", new { type = (int)repositoryType, itemId }).ToList();

                var fields = new List<CustomField>();
                // Example: pairs (3,10), (3,11) and (4,20) give fields 3 and 4, with field 3
                // keeping values 10 and 11.
                foreach (var group in values.GroupBy(v => v.CustomFieldId))
                {
                    // Loads the field whether it is deleted or not; QueryFirst throws if the row
                    // is gone.
                    var field = connection.QueryFirst<CustomField>("SELECT * FROM CustomField WHERE CustomFieldId = @id", new { id = group.Key });
                    Fill(connection, new List<CustomField> { field });
                    // Keeps only the picked values among those Fill loaded with includeDeleted
                    // false, so a picked value missing from that list is dropped.
                    field.CustomValues = field.CustomValues.Where(v => group.Any(g => g.CustomValueId == v.CustomValueId)).ToList();
                    fields.Add(field);
                }

                return fields;
            }
        }

        private static List<string> TypeCondition(int? customFieldTypeId, out DynamicParameters parameters)
        {
            // The parameter is added even when null, but the condition only when an id is given,
            // so null means every type.
            parameters = new DynamicParameters(new { customFieldTypeId });
            return customFieldTypeId.HasValue ? new List<string> { "CustomFieldTypeId = @customFieldTypeId" } : new List<string>();
        }

        private static List<CustomField> Basic(List<CustomField> fields, bool basicModel)
        {
            // Empties the values on the same field objects and returns the list passed in.
            if (basicModel)
                fields.ForEach(f => f.CustomValues = new List<CustomValue>());
            return fields;
        }

        /// <summary>
        /// Each field with its type and its values (not deleted).
        /// </summary>
        protected override void Fill(IDbConnection connection, List<CustomField> items)
        {
            foreach (var item in items)
            {
                // Reads the type through the field's own CustomFieldTypeId, giving null when there
                // is none, then reads the values. CustomFieldId.Value throws if a field has no id.
                item.ValueType = connection.QueryFirstOrDefault<CustomFieldType>(
                    "SELECT t.* FROM CustomFieldType t JOIN CustomField f ON f.CustomFieldTypeId = t.CustomFieldTypeId WHERE f.CustomFieldId = @id", new { id = item.CustomFieldId });
                item.CustomValues = CustomValueManager.GetByOwner(connection, "CustomFieldId", item.CustomFieldId.Value, false);
            }
        }

        /// <summary>
        /// The field's type and its values.
        /// </summary>
        protected override void SaveLinks(IDbConnection connection, CustomField item, int id)
        {
            // Sets the type id from ValueType, or null without one, on the row Save just wrote.
            // The values are then saved for the field through CustomValueManager with the user
            // name.
            connection.Execute("UPDATE CustomField SET CustomFieldTypeId = @typeId WHERE CustomFieldId = @id", new { typeId = item.ValueType?.CustomFieldTypeId, id });
            CustomValueManager.SaveForOwner(connection, "CustomFieldId", id, item.CustomValues, UserName);
        }
    }
}
