/*
 * Reads and writes CustomValue rows, each owned through either a CustomFieldId or a
 * CustomMetaDataId column. The public lookups pass that column name to the private Page and Count
 * helpers, which build a WHERE list and hand it to the base SelectPage and Count. The static
 * GetByOwner and SaveForOwner instead work on a connection the caller has already opened. When
 * basicModel is set, the File bytes are cleared after loading. The owner column is pasted into the
 * SQL text, so callers pass one of the two column names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The values a custom field or a custom metadata offers (a value may keep a file).
    /// </summary>
    public class CustomValueManager : ConfigDatabaseManager
    {
        /// <summary>
        /// This is the Description that marks a value as holding a table custom metadata's default
        /// layout.
        /// </summary>
        private const string DefaultTableLayout = "Default table layout";

        public CustomValueManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        public CustomValue GetCustomValueById(int id)
        {
            // Returns null when no row has the id.
            using (var connection = Open())
                return connection.QueryFirstOrDefault<CustomValue>("SELECT * FROM CustomValue WHERE CustomValueId = @id", new { id });
        }

        /// <summary>
        /// Deleted values are left out and files are kept. The -1 item count and page are the same
        /// values GetAll in EndPointManager passes to load every item.
        /// </summary>
        public List<CustomValue> GetByCustomFieldId(int customFieldId) => Page("CustomFieldId", customFieldId, -1, -1, false, null, false, false);

        public List<CustomValue> GetByCustomFieldId(int customFieldId, int numberOfItems, int page, bool includeDeleted, string filter, bool basicModel) =>
            Page("CustomFieldId", customFieldId, numberOfItems, page, includeDeleted, filter, basicModel, false);

        public int CountByCustomFieldId(int customFieldId, bool includeDeleted, string filter) => Count("CustomFieldId", customFieldId, includeDeleted, filter, false);

        /// <summary>
        /// With matchNameOnly the filter searches only Value; otherwise it searches Description as
        /// well.
        /// </summary>
        public List<CustomValue> GetByCustomMetaDataId(int customMetaDataId, int numberOfItems, int page, bool includeDeleted, string filter, bool basicModel, bool matchNameOnly) =>
            Page("CustomMetaDataId", customMetaDataId, numberOfItems, page, includeDeleted, filter, basicModel, matchNameOnly);

        public int CountByCustomMetaDataId(int customMetaDataId, bool includeDeleted, string filter, bool matchNameOnly) =>
            Count("CustomMetaDataId", customMetaDataId, includeDeleted, filter, matchNameOnly);

        /// <summary>
        /// The values of a table custom metadata that hold its default layout.
        /// </summary>
        public List<CustomValue> GetDefaultTableValueByCustomMetaDataId(int customMetaDataId)
        {
            // COLLATE NOCASE lets the marker match in any letter case; deleted values never match.
            using (var connection = Open())
                return connection.Query<CustomValue>("SELECT * FROM CustomValue WHERE CustomMetaDataId = @customMetaDataId AND IsDeleted = 0 AND Description = @description COLLATE NOCASE",
                    new { customMetaDataId, description = DefaultTableLayout }).ToList();
        }

        /// <summary>
        /// The values of one owner (custom field or custom metadata), without the deleted ones unless
        /// asked for; the basic model leaves out the files.
        /// </summary>
        internal static List<CustomValue> GetByOwner(IDbConnection connection, string ownerColumn, int ownerId, bool includeDeleted, bool basicModel = false)
        {
            // When @includeDeleted is true the OR makes IsDeleted irrelevant. Rows are sorted by
            // Value with the default collation, unlike Page, which sorts with NOCASE.
            var values = connection.Query<CustomValue>($"SELECT * FROM CustomValue WHERE {ownerColumn} = @ownerId AND (IsDeleted = 0 OR @includeDeleted) ORDER BY Value",
                new { ownerId, includeDeleted }).ToList();

            // The bytes are still read from the database and dropped only afterwards.
            if (basicModel)
                values.ForEach(v => v.File = null);

            return values;
        }

        /// <summary>
        /// Inserts the owner's new values and updates those it already has (a changed file only when
        /// FileChanged); the stamps carry the user.
        /// </summary>
        internal static void SaveForOwner(IDbConnection connection, string ownerColumn, int ownerId, IEnumerable<CustomValue> values, string userName)
        {
            // All values saved in one call share this single UTC stamp.
            var now = DateTime.UtcNow;

            // A null sequence saves nothing.
            foreach (var value in values ?? new List<CustomValue>())
            {
                // The Base64 text is decoded only for a changed file that has no bytes yet.
                // Malformed text throws, and values earlier in the loop stay written.
                if (value.FileChanged && value.File == null && value.FileBase64 != null)
                    value.File = Convert.FromBase64String(value.FileBase64);

                // Size is the byte length when a file is present, else the value's own Size; a
                // 2048-byte file gives 2048.
                var row = new
                {
                    ownerId, value.CustomValueId, value.Value, value.Description, value.WebSite, value.File, value.ContentType,
                    Size = value.File?.Length ?? value.Size, value.IsActive, value.IsDeleted, value.FileChanged, user = userName, now
                };

                // A value with an id is updated. Because the WHERE also checks the owner column,
                // an id that belongs to another owner updates no row.
                if (value.CustomValueId.HasValue)
                {
                    // File, ContentType and Size keep their stored values unless FileChanged is
                    // set. With FileChanged set and neither File nor FileBase64 given, the file is
                    // cleared.
                    connection.Execute("UPDATE CustomValue SET Value = @Value, Description = @Description, WebSite = @WebSite, IsActive = @IsActive, IsDeleted = @IsDeleted, " +
                        "File = CASE WHEN @FileChanged THEN @File ELSE File END, ContentType = CASE WHEN @FileChanged THEN @ContentType ELSE ContentType END, " +
                        $"Size = CASE WHEN @FileChanged THEN @Size ELSE Size END, ChangedBy = @user, Changed = @now WHERE CustomValueId = @CustomValueId AND {ownerColumn} = @ownerId", row);
                }
                else
                {
                    // A new row always starts active and not deleted, whatever the value says. The
                    // new id is read with last_insert_rowid() and written back to the object.
                    value.CustomValueId = connection.ExecuteScalar<int>($"INSERT INTO CustomValue ({ownerColumn}, Value, Description, WebSite, File, ContentType, Size, IsActive, IsDeleted, CreatedBy, Created) " +
                        "VALUES (@ownerId, @Value, @Description, @WebSite, @File, @ContentType, @Size, 1, 0, @user, @now); SELECT last_insert_rowid();", row);
                }
            }
        }

        private List<CustomValue> Page(string ownerColumn, int ownerId, int numberOfItems, int page, bool includeDeleted, string filter, bool basicModel, bool matchNameOnly)
        {
            var parameters = new DynamicParameters(new { ownerId });
            var where = new List<string> { $"{ownerColumn} = @ownerId" };
            // Deleted values are excluded unless the caller asks for them.
            if (!includeDeleted) where.Add("IsDeleted = 0");

            using (var connection = Open())
            {
                var values = SelectPage<CustomValue>(connection, "CustomValue", where, parameters, filter, matchNameOnly ? new[] { "Value" } : new[] { "Value", "Description" },
                    null, new[] { "Value" }, "Value COLLATE NOCASE", numberOfItems, page);

                if (basicModel)
                    values.ForEach(v => v.File = null);

                return values;
            }
        }

        /// <summary>
        /// Uses the same owner condition, deleted rule and filter columns as Page, so a count
        /// matches the pages of the same arguments.
        /// </summary>
        private int Count(string ownerColumn, int ownerId, bool includeDeleted, string filter, bool matchNameOnly)
        {
            var where = new List<string> { $"{ownerColumn} = @ownerId" };
            if (!includeDeleted) where.Add("IsDeleted = 0");

            using (var connection = Open())
                return Count(connection, "CustomValue", where, new DynamicParameters(new { ownerId }), filter, matchNameOnly ? new[] { "Value" } : new[] { "Value", "Description" });
        }
    }
}
