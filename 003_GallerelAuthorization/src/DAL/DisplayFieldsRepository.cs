/*
 * Reads display fields through stored procedures and writes the display fields attached to log
 * views and message views. The read methods pass their parameters to Query or QueryLogView, which
 * use Dapper multi-mapping to fold joined rows into one DisplayField per id, attach the linked
 * detail object that matches the field's type, and then rename two event detail labels. The write
 * methods take the new list and the previously stored list, match them by
 * DisplayField_Id_Comparer, and call one insert, update or delete procedure per changed field.
 * Deleting and inserting-or-updating are separate passes over the same pair of lists.
 */
#region Using Directives

using Gallerel.DAL.Dapper;

using Gallerel.DAL;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Comparers;
using Gallerel.Model.Config.Interfaces;

using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using VALRITO.Libraries.Common.Generic;
using MODELConfig = Gallerel.Model.Config;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Gallerel.Authorization.DAL.Abstractions;

#endregion

namespace Gallerel.Authorization.DAL;

/// <summary>
/// Repository over the configuration stored procedures; connections, Execute, Count and currentUser
/// come from the DataAccess base class.
/// </summary>
public class DisplayFieldsRepository : DataAccess, IDisplayFieldsRepository
{
    #region Constructors

    /// <summary>
    /// Configuration and the HTTP context accessor are handed to DataAccess unchanged; this class
    /// keeps no state of its own.
    /// </summary>
    public DisplayFieldsRepository(IConfiguration configuration, IHttpContextAccessor httpContextAccessor)
        : base(configuration, httpContextAccessor) { }

    #endregion

    #region Obsolete Methods

    /// <summary>
    ///     Selects display field by key identifier.
    /// </summary>
    /// <param name="displayFieldId">The display field identifier.</param>
    /// <returns></returns>
    [Obsolete("Use SelectById", true)]
    public MODELConfig.DisplayField SelectByKey(int displayFieldId)
    {
        // The Obsolete attribute's second argument is true, so any call to this method is a
        // compile error; the body only forwards to SelectById.
        return SelectById(displayFieldId);
    }

    #endregion

    #region Interface Methods

    /// <summary>
    ///     Returns a filtered list of Display fields based on list of specified DisplayTypes.
    /// </summary>
    /// <param name="displayFieldTypes">The types to use as Filter.</param>
    /// <param name="orderBy">The Column to order by.</param>
    /// <param name="numberOfItems">The number of items to return for current Page.</param>
    /// <param name="page">What page to return items for. Index start at 1.</param>
    /// <param name="filter">The string to filter items by.</param>
    /// <param name="includeDeleted">Bool value indicating if deleted items should be included in result.</param>
    /// <returns></returns>
    public List<DisplayField> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter, List<DisplayFieldType> displayFieldTypes, string orderBy)
    {
        var p = new DynamicParameters();
        p.Add("@includeDeleted", includeDeleted);
        p.Add("@numberOfItems", numberOfItems);
        p.Add("@page", page);

        // A null or empty filter is left out, so the procedure receives no @filter parameter; a
        // whitespace-only filter is still sent, unlike orderBy below.
        if (!string.IsNullOrEmpty(filter))
        {
            p.Add("@filter", filter);
        }

        // Enum values go to the database as their integer values in a table-valued parameter. A
        // null list makes Select throw ArgumentNullException, and an empty list is sent as an
        // empty table.
        var displayFieldTypeIntList = displayFieldTypes.Select(dft => (int)dft).ToList();
        var tableDisplayFieldTypes = TableTypes.IntArrayTableType.Create(displayFieldTypeIntList);
        p.Add("@displayFieldTypes", tableDisplayFieldTypes);

        // IsNullOrWhiteSpace is used here, so an orderBy of spaces is treated as absent.
        if (!string.IsNullOrWhiteSpace(orderBy))
        {
            p.Add("@orderBy", orderBy);
        }


        return Query(p, "cnfg_DisplayFields_SelectAll").ToList();
    }

    /// <summary>
    /// Sends the same include-deleted, filter and type parameters as SelectAll, but no paging, and
    /// returns the procedure's count.
    /// </summary>
    public int CountAll(bool includeDeleted, string filter, List<DisplayFieldType> displayFieldTypes)
    {
        var p = new DynamicParameters();

        p.Add("@includeDeleted", includeDeleted);

        if (!string.IsNullOrEmpty(filter))
        {
            p.Add("@filter", filter);
        }

        var displayFieldTypeIntList = displayFieldTypes.Select(dft => (int)dft).ToList();
        var tableDisplayFieldTypes = TableTypes.IntArrayTableType.Create(displayFieldTypeIntList);
        p.Add("@displayFieldTypes", tableDisplayFieldTypes);

        var count = Count(p, "cnfg_DisplayFields_CountAll");

        return count;
    }

    public List<DisplayField> SelectForDisplayFieldConfiguration(int displayFieldConfigurationId)
    {
        var p = new DynamicParameters();
        p.Add("@displayFieldConfigurationId", displayFieldConfigurationId);

        var displayFields = Query(p, "cnfg_DisplayFields_SelectByDisplayFieldConfigurationId").ToList();
        return displayFields;
    }

    public List<DisplayField> SelectForMessageView(int logViewId)
    {
        var p = new DynamicParameters();
        // The argument is sent as @messageViewId.
        p.Add("@messageViewId", logViewId);

        var displayFields = Query(p, "cnfg_DisplayFields_SelectByMessageViewId").ToList();
        return displayFields;
    }

    

    public DisplayField SelectById(int displayFieldId)
    {
        var p = new DynamicParameters();
        p.Add("@displayFieldId", displayFieldId);

        // Returns null when the procedure yields no row.
        return Query(p, "cnfg_DisplayFields_SelectByKey").FirstOrDefault();
    }

    public List<DisplayField> SelectFieldsForLogView(int logViewId)
    {
        var p = new DynamicParameters();
        p.Add("@logViewId", logViewId);

        return Query(p, "cnfg_DisplayFields_SelectByLogViewId").ToList();
    }
    public List<DisplayField> SelectLogViewGroupBy(int logViewId)
    {
        var p = new DynamicParameters();
        p.Add("@logViewId", logViewId);

        // Uses QueryLogView, whose six-way mapping has no resource detail or resource dynamic
        // value columns.
        return QueryLogView(p, "cnfg_LogViewsGroupByDisplayFields_SelectByLogViewId").ToList();
    }

    public void WithoutTransaction_LogViewGroupBy_Delete(LogView logView, List<DisplayField> oldGroupByDisplayFields, Guid correlationId)
    {
        // Replaces a null GroupByFields with an empty list on the caller's LogView, so Except then
        // treats every old field as removed.
        if (logView.GroupByFields == null) { logView.GroupByFields = new List<DisplayField>(); }
        // Fields present in the old list but absent from the new one, matched by id.
        // oldGroupByDisplayFields must be non-null because Except throws on a null source.
        IEnumerable<DisplayField> fieldsToBeDeleted = oldGroupByDisplayFields.Except(logView.GroupByFields, new DisplayField_Id_Comparer());

        // ToList evaluates the difference once before any procedure runs.
        foreach (var field in fieldsToBeDeleted.ToList())
        {
            var p = new DynamicParameters();

            // LogViewId and DisplayFieldId are nullable; Value throws InvalidOperationException
            // when either is null.
            p.Add("@logViewId", logView.LogViewId.Value);
            p.Add("@displayFieldId", field.DisplayFieldId.Value);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_LogViewsGroupByDisplayFields_Delete");
        }
    }
    public void WithoutTransaction_LogViewGroupBy_InsertOrUpdate(LogView logView, List<DisplayField> oldGroupByDisplayFields, Guid correlationId)
    {
        // An empty or null new list returns without doing anything; removing old entries is the
        // delete method's job.
        if (logView.GroupByFields == null || logView.GroupByFields.Count == 0) { return; }
        // A null old list counts as empty, so every new field is inserted.
        if (oldGroupByDisplayFields == null) { oldGroupByDisplayFields = new List<DisplayField>(); }

        foreach (var displayField in logView.GroupByFields)
        {
            var p = new DynamicParameters();

            p.Add("@logViewId", logView.LogViewId.Value);
            p.Add("@displayFieldId", displayField.DisplayFieldId.Value);

            // Whitespace-only renaming is stored as null.
            if (!string.IsNullOrWhiteSpace(displayField.ArtifactRenaming))
            {
                p.Add("@artifactRenaming", displayField.ArtifactRenaming);
            }
            else
            {
                p.Add("@artifactRenaming", null);
            }

            p.Add("@order", displayField.Order);

            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            var cmp = new DisplayField_Id_Comparer();
            // Example: old list {id 3, order 1}, new list {id 3, order 2; id 4}: id 4 is not found
            // and is inserted, while id 3 is found and goes to the update check.
            if (!oldGroupByDisplayFields.Contains(displayField, cmp))
            {
                // insert the display field
                Execute(p, "cnfg_LogViewsGroupByDisplayFields_Insert");
            }
            else
            {
                // Single throws if the old list holds the same id more than once.
                var oldField = oldGroupByDisplayFields.Single(df => cmp.Equals(df, displayField));

                // Compares the raw new renaming, so a whitespace renaming against a stored null
                // counts as a change even though null is sent.
                if (oldField.ArtifactRenaming != displayField.ArtifactRenaming || oldField.Order != displayField.Order)
                {
                    Execute(p, "cnfg_LogViewsGroupByDisplayFields_Update");
                }
            }
        }
    }
    public void WithoutTransaction_DeleteCustomizedColumnsInMessageView(int messageViewId, List<DisplayField> customizedColumns, List<DisplayField> oldCustomizedColumns, Guid? correlationId)
    {
        if (customizedColumns == null) { customizedColumns = new List<DisplayField>(); }

        // Same id-based difference as the log view delete: old columns missing from the new list
        // are deleted, and a null new list deletes them all. oldCustomizedColumns must not be
        // null.
        foreach (var field in oldCustomizedColumns.Except(customizedColumns, new DisplayField_Id_Comparer()).ToList())
        {
            var p = new DynamicParameters();

            p.Add("@displayFieldId", field.DisplayFieldId.Value);
            p.Add("@messageViewId", messageViewId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_CustomizedColumnsInMessageViews_Delete");
        }
    }
    public void WithoutTransaction_DeleteFieldsInLogView(int logViewId, List<DisplayField> fields, List<DisplayField> oldFields, Guid? correlationId)
    {
        if (fields == null) { fields = new List<DisplayField>(); }
        // mark Field display field that are in the old list but not in the new list as deleted

        foreach (var field in oldFields.Except(fields, new DisplayField_Id_Comparer()).ToList())
        {
            var p = new DynamicParameters();

            p.Add("@displayFieldId", field.DisplayFieldId.Value);
            p.Add("@logViewId", logViewId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_DisplayFieldsInLogViews_Delete");
        }
    }

    /// <summary>
    /// Inserts or updates CustomizedColumnsInMessageView.
    /// </summary>
    /// <param name="messageViewId">The MessageView Id</param>
    /// <param name="customizedColumns">List of CustomizedColumnsInMessageView</param>
    /// <param name="oldCustomizedColumns">List of CustomizedColumnsInMessageView</param>
    /// <param name="correlationId">The CorrelationId</param>
    public void WithoutTransaction_InsertOrUpdateCustomizedColumnsInMessageView(int messageViewId, List<DisplayField> customizedColumns, List<DisplayField> oldCustomizedColumns, Guid? correlationId)
    {
        // Returns early on an empty new list and treats a null old list as empty, like the
        // group-by insert-or-update.
        if (customizedColumns == null || customizedColumns.Count == 0) { return; }
        if (oldCustomizedColumns == null) { oldCustomizedColumns = new List<DisplayField>(); }

        var cmp = new DisplayField_Id_Comparer();

        foreach (var displayField in customizedColumns)
        {
            var p = new DynamicParameters();

            // DisplayFieldId is passed as the nullable value itself, without Value, so no
            // exception is raised here when it is null.
            p.Add("@displayFieldId", displayField.DisplayFieldId);
            p.Add("@messageViewId", messageViewId);
            p.Add("@order", displayField.Order);
            // The renaming is sent as given, with no whitespace-to-null step.
            p.Add("@artifactRenaming", displayField.ArtifactRenaming);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            // FirstOrDefault takes the first old entry with the same id, so duplicates in the old
            // list do not throw here.
            var oldField = oldCustomizedColumns.FirstOrDefault(d => cmp.Equals(displayField, d));

            if (oldField == null)
            {
                // insert the display field
                Execute(p, "cnfg_CustomizedColumnsInMessageViews_Insert");
            }
            else if (oldField.Order != displayField.Order || !Strings.Compare(oldField.ArtifactRenaming, displayField.ArtifactRenaming))
            {
                Execute(p, "cnfg_CustomizedColumnsInMessageViews_Update");
            }
        }
    }

    /// <summary>
    /// Works like the customized-column method, but sends no order, so only a renaming change
    /// causes an update.
    /// </summary>
    public void WithoutTransaction_InsertOrUpdateFieldsInLogView(int logViewId, List<DisplayField> fields, List<DisplayField> oldFields, Guid? correlationId)
    {
        if (fields == null || fields.Count == 0) { return; }
        if (oldFields == null) { oldFields = new List<DisplayField>(); }

        var cmp = new DisplayField_Id_Comparer();

        foreach (var displayField in fields)
        {
            var p = new DynamicParameters();

            p.Add("@displayFieldId", displayField.DisplayFieldId);
            p.Add("@logViewId", logViewId);
            p.Add("@artifactRenaming", displayField.ArtifactRenaming);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            // A null result means the field is new for this log view and is inserted.
            var oldField = oldFields.FirstOrDefault(d => cmp.Equals(displayField, d));

            if (oldField == null)
            {
                // insert the display field
                Execute(p, "cnfg_DisplayFieldsInLogViews_Insert");
            }
            else if (!Strings.Compare(oldField.ArtifactRenaming, displayField.ArtifactRenaming))
            {
                Execute(p, "cnfg_DisplayFieldsInLogViews_Update");
            }
        }
    }

    #endregion

    #region private/protected Members

    private IEnumerable<DisplayField> Query(DynamicParameters p, string procedureName)
    {
        // current holds the DisplayField being built; rows are grouped only against the previous
        // row, so the procedure must return all rows of one field consecutively or the field is
        // added twice.
        DisplayField current = null;
        var displayFields = new List<DisplayField>();

        using (var conn = GetSqlConnection())
        {
            // The mapped sequence Dapper returns is ignored; results are gathered in displayFields
            // by the callback. Because Dapper buffers by default, the callback runs before the
            // connection is disposed.
            conn.Query<DisplayField, EventDetail, Repository, SearchField, SearchFieldDataType, EventComment, ResourceDetail, ResourceDynamicValue, DisplayField>(procedureName, (df, ed, r, sf, sfdt, ec, rd, rdv) =>
            {
                // Example: rows (field 5, detail A), (field 5, detail B), (field 7) give two
                // fields, and field 5 ends with detail B because later rows overwrite.
                if (current == null || df.DisplayFieldId != current.DisplayFieldId)
                {
                    displayFields.Add(df);
                    current = df;
                }

                // A linked object is attached only when it is non-null and matches the field's
                // DisplayFieldType; a type mismatch drops the object.
                if (ed != null && current.DisplayFieldType == DisplayFieldType.EventDetail)
                    current.EventDetail = ed;

                if (r != null && current.DisplayFieldType == DisplayFieldType.Repository)
                    current.Repository = r;

                if (sf != null && current.DisplayFieldType == DisplayFieldType.SearchField)
                {
                    current.SearchField = sf;
                    // The data type is set even when sfdt is null, replacing any earlier value.
                    current.SearchField.SearchFieldDataType = sfdt;
                }

                if (ec != null && current.DisplayFieldType == DisplayFieldType.EventComment)
                    current.EventComment = ec;

                if (rd != null && current.DisplayFieldType == DisplayFieldType.ResourceDetail)
                    current.ResourceDetail = rd;

                if (rdv != null && current.DisplayFieldType == DisplayFieldType.ResourceDynamicValue)
                    current.ResourceDynamicValue = rdv;

                return df;
            }, p, commandType: CommandType.StoredProcedure,
            splitOn: "EventDetailId,RepositoryId,SearchFieldId,SearchFieldDataTypeId,EventCommentId,ResourceDetailId,ResourceDynamicValueId");
        }

        // Renaming happens after the connection is closed, on the assembled list.
        displayFields = RenameCorrelations(displayFields);
        return displayFields;
    }
    /// <summary>
    /// Same row folding as Query, with five joined types instead of seven.
    /// </summary>
    private IEnumerable<DisplayField> QueryLogView(DynamicParameters p, string procedureName)
    {
        DisplayField current = null;
        var displayFields = new List<DisplayField>();

        using (var conn = GetSqlConnection())
        {
            conn.Query<DisplayField, EventDetail, Repository, SearchField, SearchFieldDataType, EventComment, DisplayField>(procedureName, (df, ed, r, sf, sfdt, ec) =>
            {
                if (current == null || df.DisplayFieldId != current.DisplayFieldId)
                {
                    displayFields.Add(df);
                    current = df;
                }

                if (ed != null && current.DisplayFieldType == DisplayFieldType.EventDetail)
                    current.EventDetail = ed;

                if (r != null && current.DisplayFieldType == DisplayFieldType.Repository)
                    current.Repository = r;

                if (sf != null && current.DisplayFieldType == DisplayFieldType.SearchField)
                {
                    current.SearchField = sf;
                    current.SearchField.SearchFieldDataType = sfdt;
                }

                if (ec != null && current.DisplayFieldType == DisplayFieldType.EventComment)
                    current.EventComment = ec;

                return df;
            }, p, commandType: CommandType.StoredProcedure,
            splitOn: "EventDetailId,RepositoryId,SearchFieldId,SearchFieldDataTypeId,EventCommentId");
        }

        displayFields = RenameCorrelations(displayFields);
        return displayFields;
    }

    /// <summary>
    /// Changes the event detail display names in place and returns the same list; a null list is
    /// returned as null.
    /// </summary>
    public List<DisplayField> RenameCorrelations(List<DisplayField> displayFields)
    {
        foreach (var displayfield in displayFields ?? Enumerable.Empty<DisplayField>())
        {
            if (displayfield?.EventDetail != null)
            {
                // The two checks run in sequence, but a label renamed by the first check no longer
                // matches the second, so no label is renamed twice.
                if (displayfield.EventDetail.DisplayName.Compare("System interchange id"))
                {
                    displayfield.EventDetail.DisplayName = "Application interchange id";
                }
                if (displayfield.EventDetail.DisplayName.Compare("Service interchange id"))
                {
                    displayfield.EventDetail.DisplayName = "Service instance activity id";
                }
            }
        }
        return displayFields;
    }

    #endregion
}
