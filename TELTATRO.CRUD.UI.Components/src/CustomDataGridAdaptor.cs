/*
 * Serves a Syncfusion Blazor grid from a server-side data list: ReadAsync turns each grid request
 * into a row query and a count query built from pre-filters, custom where filters, column filters,
 * search text and an optional archive filter. It fetches rows through DataListQuery, optionally
 * passes them through DataTransformer, caches them with the count, and maps each row to an
 * ExpandoObject shaped and date-coerced by DataColumns. Deletes go through DataListWrite, either
 * one record, a set of ids, or every row matching the last read's filters; when a publisher is
 * set, the rows are read first so delete notifications can be sent afterwards. ReadAsync stores
 * the request in _lastRequest, which GetFullDataRows, GetTodalRowsCountForLatestUsedFilter and
 * RemoveFilteredRowsAsync read, so a read must happen before they are called. Inserts and deletes
 * clear the cache so the next read goes back to the store, while UpdateAsync only patches the
 * cached copy.
 */
using TELTATRO.CRUD.DataAccess;
using TELTATRO.CRUD.UI.Components.Events;
using TELTATRO.CRUD.UI.Components.Helpers;
using TELTATRO.CRUD.UI.Components.Messaging;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.CRUD.UI.Components.Model;

using Microsoft.AspNetCore.Components;

using Syncfusion.Blazor;
using Syncfusion.Blazor.Data;

using System.Collections;
using System.Dynamic;

using TELTATRO.Messaging.Core.ServiceBus;
using TELTATRO.Common.Logging;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Data.Core.Dictionaries;
using Newtonsoft.Json;

namespace TELTATRO.CRUD.UI.Components;

public class CustomDataGridAdaptor : DataAdaptor
{
    [Inject]
    public IDataListQuery DataListQuery { get; set; }
    [Inject]
    public IDataListWrite DataListWrite { get; set; }
    [Inject]
    public IErrorLogger? ErrorLogger { get; set; }
    [Inject]
    public NavigationManager? NavigationManager { get; set; }
    [Parameter]
    public string DataStoreName { get; set; }
    [Parameter]
    public string DataListName { get; set; }
    /// <summary>
    /// Target list for deletes. OnParametersSet fills it with DataListName when left empty, so
    /// reads and deletes use the same list unless an edit list is given.
    /// </summary>
    [Parameter]
    public string DataListNameForEdit { get; set; }
    [Parameter]
    public IEnumerable<GridColumnModel> DataColumns { get; set; }
    /// <summary>
    /// Awaited on the raw rows after each uncached query, before counting, caching and mapping, so
    /// it can change the dictionaries in place. Keys it adds are kept only if DataColumns declares
    /// them.
    /// </summary>
    [Parameter]
    public Func<IDictionary<string, object>[], Task> DataTransformer { get; set; }
    /// <summary>
    /// Each non-null entry's ToString() text is ANDed into every row, count and filtered-delete
    /// query.
    /// </summary>
    [Parameter]
    public FilterDataSourceBy[] PreFilters { get; set; }
    /// <summary>
    /// Each entry becomes one clause through CreateMultipleFilterExpression. Entries that produce
    /// no clause are dropped rather than failing the query.
    /// </summary>
    [Parameter]
    public List<CustomWhereFilter> WhereFilters { get; set; }
    [Parameter]
    public bool IncludeArchivedRecords { get; set; }
    /// <summary>
    /// The archive clause is added only when this is true and IncludeArchivedRecords is false, so
    /// lists without the column never reference it.
    /// </summary>
    [Parameter]
    public bool HasIsArchivedColumn { get; set; }
    [Parameter]
    public OrderDirection DefaultOrderDirection { get; set; } = OrderDirection.Desc;
    /// <summary>
    /// Used only when the request carries no sort. When this is empty as well, the row query has no
    /// ORDER BY.
    /// </summary>
    [Parameter]
    public string DefaultOrderColumn { get; set; }
    /// <summary>
    /// Raised only by RemoveAsync, before anything is read or deleted. A handler can set Cancelled
    /// to stop the delete; the bulk removal methods do not raise it.
    /// </summary>
    [Parameter]
    public EventCallback<RecordsBeforeDeleteEventArgs> RecordsBeforeDeleted { get; set; }

    /// <summary>
    /// Calculated columns that are safe to sort on server-side.
    /// Each dictionary has "DisplayName" (client-facing sort name) and "ColumnName" (database column).
    /// These columns do not exist in the database, so they must be excluded from ORDER BY.
    /// </summary>
    [Parameter]
    public IDictionary<string, object>[] SortableCalculatedColumns { get; set; }

    /// <summary>
    /// When true, <see cref="MapDataRow"/> falls back to progressive prefix-splitting when
    /// <see cref="DateTime.TryParse(string, out DateTime)"/> fails — trying the first token, then
    /// the first two tokens, then the first three, and so on, keeping the last successful parse.
    /// This recovers a valid datetime from trailing junk such as <c>"2024-11-29 07:00:00 8936 5731"</c>
    /// while still failing safely for genuinely-typoed values (every prefix combination fails).
    /// </summary>
    [Parameter]
    public bool BestEffortDateParsing { get; set; }

    // Surfaces MapDataRow parse failures that would otherwise vanish after the raw-value fallback.
    // Keyed on column|raw value so a sick grid does not flood the error log.
    private readonly HashSet<string> _loggedDateParseFailures = new();

    // Tracks (DataListName|ColumnName) pairs already warned about so a DataTransformer that injects
    // an undeclared column does not flood the error log across page re-renders of the same grid.
    private readonly HashSet<string> _loggedUndeclaredTransformerColumns = new();

    protected override void OnParametersSet()
    {
        if (string.IsNullOrEmpty(DataListNameForEdit))
        {
            DataListNameForEdit = DataListName;
        }
    }

    /// <summary>
    /// When null, deletes skip the pre-delete read and no notifications are sent.
    /// </summary>
    [Parameter]
    public IMessagePublisher<CRUDOperationNotification>? MessagePublisher { get; set; }

    /// <summary>
    /// Holds the last row query text, its rows after DataTransformer, and the total count. GetData
    /// reuses it only when the next row query text is identical. Insert and delete paths set it to
    /// null to force a refetch.
    /// </summary>
    private GridDataSourceCacheModel _cachedData;
    /// <summary>
    /// The most recent request given to ReadAsync. Its filters drive RemoveFilteredRowsAsync,
    /// GetFullDataRows and the latest-filter count, so these throw if no read has happened yet.
    /// </summary>
    private DataManagerRequest _lastRequest;


    /// <summary>
    /// Entry point for every grid read. It builds the queries, fetches or reuses cached rows, then
    /// applies grouping and aggregation in memory over the mapped rows.
    /// </summary>
    public override async Task<object> ReadAsync(DataManagerRequest dm, string key = null)
    {
        try
        {
            // Grouping needs every matching row, so Take is zeroed. GetRowsQuery paginates only
            // when Take is above zero, so no page limit is applied.
            if (dm.Group != null)
            {
                dm.Take = 0;
            }

            // Stored before the queries are built, so later bulk operations reuse exactly the
            // filters this read used, including a zeroed Take.
            _lastRequest = dm;
            string query = GetRowsQuery(dm);

            string totalRowsQuery = GetTotalRowsQuery(dm);

            var data = await GetData(query, totalRowsQuery);
            if (dm.Group != null)
            {
                // Groups in memory by the first entry of dm.Group, starting at level 0, with the
                // grid's lazy-load options passed through.
                data.Result = DataUtil.Group<ExpandoObject>(data.Result, dm.Group[0], dm.Aggregates, 0, dm.GroupByFormatter, dm.LazyLoad, dm.LazyExpandAllGroup);
            }
            if (dm.Aggregates != null)
            {
                // Computed over whatever Result holds at this point: the current page, or the
                // grouped set when grouping ran.
                data.Aggregates = DataUtil.PerformAggregation(data.Result, dm.Aggregates);
            }
            // When the grid asks for counts it gets the DataResult with Count; otherwise it gets
            // only the row list.
            return dm.RequiresCounts ? data : data.Result;
        }
        catch (GeneralServiceException ex)
        {
            // Service exceptions are logged without extra context. Any other exception is logged
            // with the key. Both are rethrown to the grid.
            LogError(ex);
            throw;
        }
        catch (Exception ex)
        {
            LogError(ex, $"Could not read record, key='{key}'");
            throw;
        }
    }

    public override Task<object> InsertAsync(DataManager dataManager, object data, string key)
    {
        try
        {
            // Cleared first so the next ReadAsync queries the store instead of serving rows cached
            // before the insert.
            _cachedData = null;
            return base.InsertAsync(dataManager, data, key);
        }
        catch (Exception ex)
        {
            LogError(ex, $"Could not insert record for type '{data.GetType().Name}', key='{key}'");
            throw;
        }
    }

    /// <summary>
    /// Deletes every row in DataListNameForEdit that matches the filters of the last read, ignoring
    /// its paging and sort. With no filters at all, the WHERE clause is omitted.
    /// </summary>
    public async Task RemoveFilteredRowsAsync()
    {
        // Declared outside the try so the catch can log whatever query text was built before the
        // failure.
        var query = "";
        try
        {
            QueryBuilder queryBuilder = new();
            queryBuilder.Select("*");
            queryBuilder.FromTable(DataListNameForEdit);
            var filters = GetFilters(_lastRequest);
            if (filters.Any())
            {
                queryBuilder.Where(string.Join(" AND ", filters));
            }
            query = queryBuilder.Build();

            // Capture identifying fields before the delete.
            IEnumerable<IDictionary<string, object>> rowsToDelete = null;
            if (MessagePublisher != null)
            {
                // Reads the same query that the delete will use, because the rows and their fields
                // are gone once the delete runs.
                rowsToDelete = await DataListQuery.GetDataListByQuery(DataStoreName, query);
            }

            await DataListWrite.DeleteByQuery(DataListNameForEdit, DataStoreName, query);

            // Notifications go out only after the delete returned. If the delete throws, the catch
            // rethrows and nothing is published.
            if (MessagePublisher != null && rowsToDelete != null)
            {
                await PublishDeleteNotifications(rowsToDelete);
            }
        }
        catch (Exception ex)
        {
            LogError(ex, $"Delete failed with query '{query}' on DataStoreName '{DataStoreName}', DataListNameForEdit '{DataListNameForEdit}'");
            throw;
        }

        // Reached only on success; a failed delete leaves the cache as it was.
        _cachedData = null;
    }

    /// <summary>
    /// Deletes the given records by _id. For two ids the clause is "_id='&lt;first&gt;' OR
    /// _id='&lt;second&gt;'", each Guid written through Convert.ToString.
    /// </summary>
    public async Task RemoveSelectedRowsAsync(IEnumerable<Guid> ids)
    {
        var query = "";
        try
        {
            QueryBuilder queryBuilder = new();
            queryBuilder.Select("*");
            queryBuilder.FromTable(DataListNameForEdit);

            // Each Guid becomes its own equality term; the terms are ORed below.
            var idQueries = ids.Select(s => "_id='" + Convert.ToString(s) + "'").ToArray();
            if (idQueries.Any())
            {
                queryBuilder.Where(string.Join(" OR ", idQueries));
            }
            else
            {
                // No ids select no rows, so nothing is deleted.
                return;
            }
            // Only reached with at least one id. An empty id set returns early above, leaving
            // store and cache untouched.
            query = queryBuilder.Build();

            // Capture identifying fields before the delete.
            IEnumerable<IDictionary<string, object>> rowsToDelete = null;
            if (MessagePublisher != null)
            {
                // Captures the rows before deletion so their FriendlyID and author fields can go
                // into the notifications.
                rowsToDelete = await DataListQuery.GetDataListByQuery(DataStoreName, query);
            }

            await DataListWrite.DeleteByQuery(DataListNameForEdit, DataStoreName, query);

            if (MessagePublisher != null && rowsToDelete != null)
            {
                await PublishDeleteNotifications(rowsToDelete);
            }
        }
        catch (Exception ex)
        {
            LogError(ex, $"Delete failed with query '{query}' on DataStoreName '{DataStoreName}', DataListNameForEdit '{DataListNameForEdit}'");
            throw;
        }

        _cachedData = null;
    }

    /// <summary>
    /// Deletes one record whose key arrives in data. Guid.Parse runs outside the try, so a key that
    /// is not a GUID throws FormatException without being logged.
    /// </summary>
    public override async Task<object> RemoveAsync(DataManager dataManager, object data, string keyField, string key)
    {
        Guid recordID = Guid.Parse(Convert.ToString(data));
        IDictionary<string, object>? recordToDelete = null;
        try
        {
            // The event args carry the single id. When no handler is bound, Cancelled keeps its
            // initial value and the delete proceeds.
            var args = new RecordsBeforeDeleteEventArgs(new Guid[] { recordID });
            if (RecordsBeforeDeleted.HasDelegate)
            {
                await RecordsBeforeDeleted.InvokeAsync(args);
            }

            if (!args.Cancelled)
            {
                // Capture identifying fields before the delete — once the row is gone we
                // only have the GUID.
                if (MessagePublisher != null)
                {
                    // Read by key from the edit list only when a publisher exists; otherwise
                    // recordToDelete stays null and nothing is published.
                    recordToDelete = await DataListQuery.GetDataList(new DataListItemKey(DataStoreName, DataListNameForEdit, recordID));
                }

                await DataListWrite.Delete(new DataListItemKey(DataStoreName, DataListNameForEdit, recordID));
            }
        }
        catch (Exception ex)
        {
            LogError(ex, $"Could not delete, data = '{recordID}', key='{key}', keyField='{keyField}'");
            throw;
        }
        finally
        {
            // Runs whether the delete succeeded, failed or was cancelled, so the next read always
            // refetches.
            _cachedData = null;
        }

        // Runs after the try, so it is reached only when no exception was rethrown. A cancelled
        // delete never filled recordToDelete and publishes nothing.
        if (recordToDelete != null)
        {
            await PublishDeleteNotifications([recordToDelete]);
        }

        // The grid receives null whether or not the record was deleted.
        return null;
    }

    /// <summary>
    /// Writes nothing to the store. It replaces the cached row whose keyField value matches as a
    /// string, so a later read with the same query returns the edited row without refetching.
    /// </summary>
    public override Task<object> UpdateAsync(DataManager dataManager, object data, string keyField, string key)
    {
        try
        {
            if (_cachedData != null && _cachedData.Rows.Any())
            {
                // data must be an ExpandoObject here; any other type leaves updatedRow null, and
                // the next line throws, is logged and is rethrown.
                var updatedRow = data as ExpandoObject;
                var id = updatedRow!.GetSafeStringValue(keyField);
                for (var i = 0; i < _cachedData.Rows.Length; i++)
                {
                    var row = _cachedData.Rows[i];
                    if (row.GetSafeStringValue(keyField) == id)
                    {
                        // The edited row's entries are copied into a new dictionary, so the cache
                        // does not keep a reference to the grid's object.
                        _cachedData.Rows[i] = new Dictionary<string, object>(updatedRow);
                        return Task.FromResult((object)updatedRow);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LogError(ex, $"Could not update, data = '{Convert.ToString(data)}', key='{key}', keyField='{keyField}'");
            throw;
        }


        // Empty cache or no matching key: the incoming data is handed back unchanged.
        return Task.FromResult(data);
    }

    public void UpdatePreFilters(FilterDataSourceBy[] preFilters)
    {
        // The cache is not cleared, but new filters change the row query text, so GetData misses
        // the cache on the next read anyway.
        PreFilters = preFilters;
    }

    public void UpdateWhereFilter(List<CustomWhereFilter> whereFilters)
    {
        WhereFilters = whereFilters;
    }

    /// <summary>
    /// Lets code in the same assembly force a refetch when the query text would not change.
    /// </summary>
    internal void ClearCache()
    {
        _cachedData = null;
    }

    #region Exposed props and methods
    /// <summary>
    /// Fetches one record from DataListName (not the edit list) by key; id's ToString() must parse
    /// as a Guid. The row is shaped by DataColumns like grid rows are.
    /// </summary>
    public async Task<ExpandoObject> GetDataOneRow<TIdentifier>(TIdentifier id)
    {
        var row = await DataListQuery.GetDataList(new DataListItemKey(DataStoreName, DataListName, Guid.Parse(id.ToString())));
        return MapDataRow(row, DataColumns);
    }
    /// <summary>
    /// Reruns the last read's Where filters with caller-chosen paging. takeCount 0 disables paging,
    /// so all matching rows come back. Rows bypass the cache and DataTransformer, and are mapped
    /// with no columns, so every key is kept and dates are not coerced.
    /// </summary>
    public async Task<IEnumerable<ExpandoObject>> GetFullDataRows(int skipCount = 0, int takeCount = 0)
    {
        // Without a sort from the last read, ordering falls back to _id so repeated paged calls
        // return rows in one fixed order.
        var defaultSortedColumn = _lastRequest.Sorted.OrEmpty().Any() ? _lastRequest.Sorted : new List<Sort> { new Sort { Name = "_id" } };
        // Only Where and Sorted are copied from the last request, so its search text is not
        // applied here.
        var query = GetRowsQuery(new DataManagerRequest { Where = _lastRequest.Where, Sorted = defaultSortedColumn, Skip = skipCount, Take = takeCount });
        try
        {
            var rowsData = await DataListQuery.GetDataListByQuery(DataStoreName, query);
            return rowsData.Select(row => MapDataRow(row, null));
        }
        catch (Exception ex)
        {
            LogError(ex, $"Could not get rows, query = '{query}'");
            throw;
        }
    }

    public async Task<int> GetTodalRowsCountForLatestUsedFilter()
    {
        // Like GetFullDataRows, the count uses the last Where predicates plus the adaptor-level
        // filters but not the last search text.
        var query = GetTotalRowsQuery(new DataManagerRequest { Where = _lastRequest.Where });
        try
        {
            return await DataListQuery.GetScalar<int>(DataStoreName, query);
        }
        catch (Exception ex)
        {
            LogError(ex, $"Could not get rows count, query = '{query}'");
            throw;
        }
    }
    #endregion

    #region Get data methods

    /// <summary>
    /// Builds the SELECT for one grid page from DataListName: paging, then sort (grid sort, else
    /// the default column), then the ANDed filters from GetFilters.
    /// </summary>
    internal string GetRowsQuery(DataManagerRequest dm)
    {
        QueryBuilder queryBuilder = new();
        queryBuilder.Select("*");
        queryBuilder.FromTable(DataListName);

        // Handle pagination
        if (dm.Take > 0 && dm.Take < int.MaxValue)
        {
            queryBuilder.Paginate(dm.Skip, dm.Take);
        }

        // Handle sorting
        if (dm.Sorted.OrEmpty().Any())
        {
            // The sort list is reversed before use, so the last entry in dm.Sorted becomes the
            // first ORDER BY key. Each sort name is mapped through SortableCalculatedColumns.
            var orderColumns = dm.Sorted.AsEnumerable()
                .Reverse() // to make them in ORDER
                .Select(sort => (
                    GetSortableCalculatedColumnName(sort),
                    sort.Direction == "ascending" ? OrderDirection.Asc : OrderDirection.Desc
                ));

            queryBuilder.OrderBy(orderColumns);
        }
        else if (!string.IsNullOrEmpty(DefaultOrderColumn))
        {
            queryBuilder.OrderBy([DefaultOrderColumn], DefaultOrderDirection);
        }

        // Every filter piece is ANDed; a multi-term piece such as the search group carries its own
        // parentheses.
        var filters = GetFilters(dm);
        if (filters.Any())
        {
            queryBuilder.Where(string.Join(" AND ", filters));
        }

        return queryBuilder.Build();
    }

    /// <summary>
    /// Returns the server-side column name for a sort field.
    /// Checks SortableCalculatedColumns first so that calculated columns (e.g. DisplayName)
    /// are sorted by their actual database column (e.g. FirstName) instead of failing in SQL.
    /// </summary>
    private string GetSortableCalculatedColumnName(Sort sort)
    {
        // Returns the ColumnName of the first entry whose DisplayName equals the sort name,
        // compared by exact string match. Names with no entry pass through unchanged.
        if (SortableCalculatedColumns != null && SortableCalculatedColumns.Any())
        {
            var match = SortableCalculatedColumns.FirstOrDefault(
                q => q.GetSafeStringValue("DisplayName") == sort.Name);
            if (match != null)
            {
                return match.GetSafeStringValue("ColumnName");
            }
        }

        return sort.Name;
    }

    /// <summary>
    /// Gets where filters
    /// CustomWherefilter(multiple filter), datasource level filter(single filter),and searching(multiple filter) can be passed through DataManagerRequest and IDictionary
    /// </summary>
    /// <param name="dm"></param>
    /// <returns></returns>
    private List<string> GetFilters(DataManagerRequest dm)
    {
        // Collects clauses in a fixed order: pre-filters, custom where filters, grid column
        // predicates, the search group, then the archive clause. Callers join them with AND.
        var filters = new List<string>();

        if (PreFilters?.Any() == true)
        {
            // Null pre-filters are skipped, so a sparse array does not break query building.
            filters.AddRange(PreFilters.Where(x => x != null).Select(q => q.ToString()));
        }

        // Custom Where filters
        filters.AddRange(WhereFilters.OrEmpty().Select(CreateMultipleFilterExpression).Where(f => f != null).ToList());

        // Build filter criteria from the `Where` collection in the DataManager.
        filters.AddRange(dm.Where.OrEmpty().SelectMany(x => x.predicates).Select(x => CreateFilterExpression(x.Field, x.value)).Where(f => f != null));

        List<string> searchFilters = new List<string>();

        // Handle server-side searching
        if (dm.Search?.Count > 0)
        {
            // Only the first search entry is used. Its key is matched against each named field
            // through CreateFilterExpression, and fields not found in DataColumns yield null and
            // drop out.
            searchFilters.AddRange(dm.Search[0].Fields
                .Where(f => !string.IsNullOrEmpty(f))
                .Select(x => CreateFilterExpression(x, dm.Search[0].Key)).Where(f => f != null));
        }

        // Get search filter results and concat them
        if (searchFilters.Any(x => !string.IsNullOrWhiteSpace(x)))
        {
            // Search terms are alternatives, so they are ORed. When other clauses already precede
            // them, the group is parenthesised so the outer AND joins the whole group, e.g. "A AND
            // (x like '%k%' OR y like '%k%')".
            if (filters.Count == 0)
                filters.Add(string.Join(" OR ", searchFilters.Where(x => !string.IsNullOrWhiteSpace(x))));
            else
                filters.Add("(" + string.Join(" OR ", searchFilters.Where(x => !string.IsNullOrWhiteSpace(x))) + ")");
        }

        if(HasIsArchivedColumn && !IncludeArchivedRecords)
        {
            // Rows with a NULL IsArchived count as not archived.
            filters.Add("(IsArchived=0 OR IsArchived IS NULL)");
        }
        return filters;
    }


    /// <summary>
    /// Same table and filters as GetRowsQuery, but no paging or sorting, so the count covers every
    /// matching row, not just the page.
    /// </summary>
    private string GetTotalRowsQuery(DataManagerRequest dm)
    {
        QueryBuilder queryBuilder = new();
        queryBuilder.Select("count(*)");
        queryBuilder.FromTable(DataListName);
        var filters = GetFilters(dm).Where(x => x != null).ToList();
        if (filters.Any())
        {
            queryBuilder.Where(string.Join(" AND ", filters));
        }

        return queryBuilder.Build();
    }

    /// <summary>
    /// Serves rows from the cache when the row query text matches the cached one; otherwise it
    /// fetches rows, runs the transformer, fetches the count and caches all three. The count query
    /// is not compared, since it comes from the same filters.
    /// </summary>
    private async Task<DataResult> GetData(string rowsDataQuery, string totalRowsQuery)
    {
        if (_cachedData == null || _cachedData.Query != rowsDataQuery || _cachedData.Rows == null)
        {
            var rowsData = await DataListQuery.GetDataListByQuery(DataStoreName, rowsDataQuery);
            if (DataTransformer != null)
            {
                // Track which keys arrived from the query so we can warn about any the
                // consumer added via the transformer but did not declare in DataColumns —
                // those would otherwise be silently dropped by MapDataRow
                // and surface as a blank cell that is hard to diagnose later.
                var keysBeforeTransform = CollectKeys(rowsData);
                // Runs once per distinct row query; later cache hits reuse the transformed rows
                // without calling it again.
                await DataTransformer!(rowsData);
                WarnAboutUndeclaredTransformerColumns(rowsData, keysBeforeTransform);
            }
            // A separate store call made after the rows, so the count reflects the same filters
            // but not necessarily the same moment.
            var totalRowsCount = await DataListQuery.GetScalar<int>(DataStoreName, totalRowsQuery);
            _cachedData = new GridDataSourceCacheModel(rowsDataQuery, rowsData, totalRowsCount);
        }
        // Mapping runs on every read, including cache hits, so the grid gets fresh ExpandoObjects
        // each time while the cached dictionaries stay raw.
        var rows = MapDataSource(_cachedData.Rows);
        return new DataResult() { Result = rows, Count = _cachedData.TotalRowsCount };
    }

    /// <summary>
    /// With columns, the output holds exactly the declared columns in declaration order; undeclared
    /// keys are dropped. Without columns, the row is copied as is.
    /// </summary>
    internal ExpandoObject MapDataRow(IDictionary<string, object> row, IEnumerable<GridColumnModel> columns)
    {
        var modifiedRow = new ExpandoObject();
        if (columns.OrEmpty().Any())
        {
            foreach (var column in columns)
            {
                // Both DateTime and local-date columns are coerced; values that cannot be resolved
                // keep their raw form.
                if (column.Type.IsDateTime() || column.Type.IsLocalDate())
                {
                    var rawValue = row.GetSafeObjectValue(column.Name);
                    var parsedDateValue = ResolveDateTimeValue(rawValue, column.Name);
                    if (parsedDateValue != null)
                    {
                        var valueToUse = (DateTime)parsedDateValue;
                        // Rebuilt from its parts, so the result has DateTimeKind.Unspecified and
                        // loses ticks below one millisecond. For example, 2024-01-02
                        // 10:30:15.1234567 becomes 10:30:15.123.
                        modifiedRow.TryAdd(column.Name, new DateTime(valueToUse.Year, valueToUse.Month, valueToUse.Day, valueToUse.Hour, valueToUse.Minute, valueToUse.Second, valueToUse.Millisecond));
                    }
                    else
                    {
                        // Unparseable or empty values keep the raw object so the cell still shows
                        // something.
                        modifiedRow.TryAdd(column.Name, rawValue);
                    }
                }
                else
                {
                    modifiedRow.TryAdd(column.Name, row.GetSafeObjectValue(column.Name));
                }
            }
        }
        else
        {
            // No columns → no column types to coerce against, so all values are copied through untouched.
            foreach (var key in row.Keys)
            {
                modifiedRow.TryAdd(key, row[key]);
            }
        }

        return modifiedRow;
    }

    /// <summary>
    /// Resolves a raw DataList value into a <see cref="DateTime"/>. Tries a strict parse first;
    /// when that fails AND <see cref="BestEffortDateParsing"/> is enabled, falls back to
    /// <see cref="TryProgressiveDateParse"/>. Null result preserves the caller's existing
    /// behavior of falling back to the raw value.
    /// </summary>
    private DateTime? ResolveDateTimeValue(object rawValue, string columnName)
    {
        // Passthrough: an already typed value is returned unchanged.
        if (rawValue is DateTime dt)
        {
            return dt;
        }

        // Convert.ToString turns null into an empty string, so null and blank values both return
        // null without logging.
        var stringValue = Convert.ToString(rawValue);
        if (string.IsNullOrWhiteSpace(stringValue))
        {
            return null;
        }

        // TryParse uses the current culture, so a value such as "03/04/2024" resolves to different
        // dates under different server cultures.
        if (DateTime.TryParse(stringValue, out var strict))
        {
            return strict;
        }

        // Surface the failure before we mask it with the null-return / raw-fallback below.
        LogDateParseFailure(columnName, stringValue);

        // Without best-effort parsing, a failed value returns null and the caller keeps the raw
        // value.
        if (BestEffortDateParsing)
        {
            return TryProgressiveDateParse(stringValue);
        }

        return null;
    }

    /// <summary>
    /// Progressive prefix-splitter used by <see cref="BestEffortDateParsing"/>. Splits on spaces and
    /// tries successively longer prefixes; returns the longest prefix that <see cref="DateTime.TryParse(string, out DateTime)"/>
    /// accepts, or null when no prefix parses.
    /// <para>
    /// Example: <c>"2024-11-29 07:00:00 8936 5731"</c> splits into
    /// <c>["2024-11-29", "07:00:00", "8936", "5731"]</c> and tries, in order:
    /// <list type="bullet">
    /// <item><c>"2024-11-29"</c> ✓</item>
    /// <item><c>"2024-11-29 07:00:00"</c> ✓ (longer, overwrites)</item>
    /// <item><c>"2024-11-29 07:00:00 8936"</c> ✗</item>
    /// <item><c>"2024-11-29 07:00:00 8936 5731"</c> ✗</item>
    /// </list>
    /// Result kept: <c>2024-11-29 07:00:00</c>. The assumption is that valid date
    /// tokens always lead the string.
    /// </para>
    /// </summary>
    internal static DateTime? TryProgressiveDateParse(string value)
    {
        // Blank input returns null before any splitting.
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        DateTime? best = null;
        // Splits only on the space character; empty entries are dropped, so runs of spaces
        // collapse into one when tokens are rejoined.
        var tokens = value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var candidate = new System.Text.StringBuilder();
        foreach (var token in tokens)
        {
            if (candidate.Length > 0)
            {
                candidate.Append(' ');
            }
            candidate.Append(token);

            // Every prefix is tried even after a failure, so a later, longer success replaces an
            // earlier one. "abc def" tries "abc" and "abc def", both fail, and null is returned.
            if (DateTime.TryParse(candidate.ToString(), out var parsed))
            {
                best = parsed;
            }
        }
        return best;
    }

    /// <summary>
    /// Without a logger it returns before recording the key, so nothing is remembered for later.
    /// With a logger, each column-and-value pair is warned about once per adaptor instance.
    /// </summary>
    private void LogDateParseFailure(string columnName, string rawValue)
    {
        if (ErrorLogger == null)
        {
            return;
        }

        var key = columnName + "|" + rawValue;
        if (!_loggedDateParseFailures.Add(key))
        {
            return; // already logged this column+value pair — avoid flooding on re-render
        }

        LogWarning($"Could not parse '{rawValue}' as DateTime for column '{columnName}'. " +
                   $"DataList='{DataListName}', DataStore='{DataStoreName}'");
    }

    /// <summary>
    /// Union of keys across all rows, compared case-insensitively, so "Name" and "name" count as
    /// one key.
    /// </summary>
    internal static HashSet<string> CollectKeys(IEnumerable<IDictionary<string, object>> rows)
    {
        var keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var row in rows.OrEmpty())
        {
            foreach (var key in row.Keys)
            {
                keys.Add(key);
            }
        }
        return keys;
    }

    /// <summary>
    /// Warns about keys present after the transform that were neither in the query result nor
    /// declared in DataColumns, all compared case-insensitively. Example: the query returns Id and
    /// Name, the transformer adds FullName, and DataColumns lists Id and Name, so one warning for
    /// FullName is logged once per DataListName.
    /// </summary>
    internal void WarnAboutUndeclaredTransformerColumns(IEnumerable<IDictionary<string, object>> rowsAfterTransform, HashSet<string> keysBeforeTransform)
    {
        // If DataColumns is not set, MapDataRow copies everything through and nothing is dropped.
        if (!DataColumns.OrEmpty().Any())
        {
            return;
        }

        var declaredNames = new HashSet<string>(DataColumns.Select(c => c.Name), StringComparer.OrdinalIgnoreCase);
        var addedKeys = CollectKeys(rowsAfterTransform).Where(k => !keysBeforeTransform.Contains(k) && !declaredNames.Contains(k));

        foreach (var key in addedKeys)
        {
            var logKey = DataListName + "|" + key;
            if (!_loggedUndeclaredTransformerColumns.Add(logKey))
            {
                continue; // already warned about this column+datalist pair across re-renders
            }

            LogWarning($"DataTransformer added column '{key}' but it is not declared in DataColumns, so MapDataRow will drop it and the grid will render a blank cell for it. " +
                       $"DataList='{DataListName}', DataStore='{DataStoreName}'.");
        }
    }

    /// <summary>
    /// A no-op without a logger. Otherwise the context gets the current page appended before the
    /// exception is logged.
    /// </summary>
    private void LogError(Exception ex, string? context = null)
    {
        if (ErrorLogger == null)
        {
            return;
        }

        ErrorLogger.AddToErrorLog(ex, AppendPage(context), LogMetaData.None);
    }

    /// <summary>
    /// Same page suffix as LogError, written as a warning entry with no exception.
    /// </summary>
    private void LogWarning(string message)
    {
        if (ErrorLogger == null)
        {
            return;
        }

        ErrorLogger.AddWarningToErrorLog(AppendPage(message), LogMetaData.None);
    }

    /// <summary>
    /// Any exception while reading the Uri is swallowed into a placeholder, so building the page
    /// suffix cannot make logging throw. Example: with no NavigationManager, context "Delete
    /// failed" becomes "Delete failed | Page='(unknown)'".
    /// </summary>
    private string AppendPage(string? context)
    {
        string page;
        try
        {
            page = NavigationManager?.Uri ?? "(unknown)";
        }
        catch
        {
            page = "(unavailable)";
        }
        return string.IsNullOrEmpty(context) ? $"Page='{page}'" : $"{context} | Page='{page}'";
    }

    /// <summary>
    /// Null input yields an empty list rather than null, so the grid always gets a collection.
    /// </summary>
    private List<ExpandoObject> MapDataSource(IEnumerable<IDictionary<string, object>> rowsData)
    {
        var result = new List<ExpandoObject>();
        if (rowsData != null)
        {
            foreach (var row in rowsData)
            {
                result.Add(MapDataRow(row, DataColumns));
            }
        }
        return result;
    }

    /// <summary>
    /// Builds one clause for a grid column predicate or a search field. The field must match a
    /// DataColumns name exactly (case-sensitive); otherwise null is returned and the caller drops
    /// it.
    /// </summary>
    private string CreateFilterExpression(string field, object value)
    {
        if (string.IsNullOrWhiteSpace(field))
        {
            return null;
        }

        var fieldColumn = DataColumns.FirstOrDefault(x => x.Name == field);
        if (fieldColumn == null)
        {
            return null;
        }

        if (fieldColumn.Type.IsLocalDate())
        {
            if (DateTime.TryParse(value?.ToString(), out var date))
            {
                // Local dates are matched as text. A value of 2024-03-05T10:00 gives "<col> like
                // '%2024-03-05%'", ignoring the time.
                return $"{QueryBuilder.GetSafeSqlColumnName(field)} like '%{date:yyyy-MM-dd}%'";
            }
            return null;
        }

        if (fieldColumn.Type.IsDateTime())
        {
            if (DateTime.TryParse(value?.ToString(), out var date))
            {
                var nextDay = date.AddDays(1);
                // Date-time values match the whole calendar day. 2024-03-05 gives "> '2024-03-05'
                // and < '2024-03-06'", with both bounds exclusive.
                return $"{QueryBuilder.GetSafeSqlColumnName(field)} > '{date:yyyy-MM-dd}' and {QueryBuilder.GetSafeSqlColumnName(field)} < '{nextDay:yyyy-MM-dd}'";
            }
            return null;
        }

        if (fieldColumn.Type.IsBoolean())
        {
            if (bool.TryParse(value?.ToString(), out var boolean))
            {
                // bool.ToString writes "True" or "False", so the column is compared to that quoted
                // text.
                return $"{QueryBuilder.GetSafeSqlColumnName(field)} = '{boolean}'";
            }
            return null;
        }

        // Single quotes are doubled before embedding, so O'Brien becomes O''Brien inside the LIKE
        // pattern.
        var safeStringValue = Convert.ToString(value).Replace("'", "''");
        return QueryBuilder.GetSafeSqlColumnName(field) + " like '%" + safeStringValue + "%'";
    }

    // Operators accepted by BuildStringFilterExpression — anything outside
    // this set falls through to `like '%value%'` and surfaces a warning.
    private static readonly HashSet<string> _knownStringOperators = new(StringComparer.OrdinalIgnoreCase)
    {
        "contains", "equal", "notequal", "startswith", "endswith", "=", "<>"
    };

    // SQL comparison operators accepted on date-range and number predicates.
    private static readonly HashSet<string> _comparisonOperators = new(StringComparer.Ordinal)
    {
        "=", "<>", "!=", "<", ">", "<=", ">="
    };

    /// <summary>
    /// Trims the operator and accepts it only by exact match against the comparison set. " &gt;= "
    /// yields "&gt;=", while "gte" logs a warning and returns null so the caller drops the
    /// predicate.
    /// </summary>
    private string GetComparisonOperator(string filterOperator, string field)
    {
        var trimmed = filterOperator?.Trim();
        if (trimmed != null && _comparisonOperators.Contains(trimmed))
        {
            return trimmed;
        }

        LogWarning($"Unknown Operator '{filterOperator}' on comparison predicate for column '{field}'; predicate ignored.");
        return null;
    }

    /// <summary>
    /// A filter with CustomPredicates is a composite: each predicate becomes a clause using its own
    /// operator, and the clauses are joined by the outer Condition. Otherwise the filter itself is
    /// the single predicate.
    /// </summary>
    internal string CreateMultipleFilterExpression(CustomWhereFilter where)
    {
        // Composite filter (e.g. a date range): the conditions operate on their own fields
        // and are joined by the outer Condition.
        if (where?.CustomPredicates != null && where.CustomPredicates.Any())
        {
            var clauses = new List<string>();
            foreach (var predicate in where.CustomPredicates)
            {
                // Passing false makes date-time predicates use their Operator instead of a
                // whole-day range, which is what lets two predicates form a date range.
                var clause = GetFilterQuery(predicate, false); // false -> not a range; use predicate.Operator
                if (clause != null)
                {
                    clauses.Add(clause);
                }
            }

            // When every predicate was invalid, the composite yields no clause at all instead of
            // an empty "()".
            if (!clauses.Any())
            {
                return null;
            }

            // Note: only the outer Condition is honoured.
            var condition = string.Equals(where.Condition?.Trim(), "or", StringComparison.OrdinalIgnoreCase) ? "OR" : "AND";
            // Example: predicates ">= 2024-01-01" and "<= 2024-01-31" on a date-time column with
            // Condition "and" give "(<col> >= '2024-01-01' AND <col> <= '2024-01-31')". Any
            // Condition other than "or", in any case, means AND.
            return "(" + string.Join(" " + condition + " ", clauses) + ")";
        }

        // Single filter: predicate IS the payload (Field/Operator/Value at top level).
        return GetFilterQuery(where, true);
    }

    /// <summary>
    /// Picks the clause form by the predicate's Type, checked in order: local date, date-time,
    /// boolean, number, then string. A missing Type or an unparseable value yields null, which
    /// callers drop.
    /// </summary>
    internal string GetFilterQuery(CustomWhereFilter predicate, bool isSingleFilter)
    {
        if (predicate?.Type == null)
        {
            return null;
        }

        if (predicate.Type.IsLocalDate())
        {
            if (DateTime.TryParse(predicate.value?.ToString(), out var date))
            {
                return $"{QueryBuilder.GetSafeSqlColumnName(predicate.Field)} like '%{date:yyyy-MM-dd}%'";
            }
            return null;
        }
        if (predicate.Type.IsDateTime())
        {
            if (DateTime.TryParse(predicate.value?.ToString(), out DateTime date))
            {
                if (isSingleFilter)
                {
                    var nextDay = date.AddDays(1);
                    return $"{QueryBuilder.GetSafeSqlColumnName(predicate.Field)} > '{date:yyyy-MM-dd}' and {QueryBuilder.GetSafeSqlColumnName(predicate.Field)} < '{nextDay:yyyy-MM-dd}'";
                }
                else
                {
                    var dateOperator = GetComparisonOperator(predicate.Operator, predicate.Field);
                    if (dateOperator == null)
                    {
                        return null;
                    }
                    // Only the date part is used, so ">= 2024-01-15 18:00" compares against
                    // '2024-01-15'.
                    return $"{QueryBuilder.GetSafeSqlColumnName(predicate.Field)} {dateOperator} '{date:yyyy-MM-dd}'";
                }
            }
            return null;
        }
        if (predicate.Type.IsBoolean())
        {
            if (bool.TryParse(predicate.value?.ToString(), out var boolean))
            {
                return $"{QueryBuilder.GetSafeSqlColumnName(predicate.Field)} = '{boolean}'";
            }
            return null;
        }

        if (predicate.Type.IsNumber())
        {
            // Parsed with the current culture and embedded unquoted, so value "10" with operator
            // ">" gives "<col> > 10".
            if (decimal.TryParse(predicate.value?.ToString(), out var number))
            {
                var numberOperator = GetComparisonOperator(predicate.Operator, predicate.Field);
                if (numberOperator == null)
                {
                    return null;
                }
                return $"{QueryBuilder.GetSafeSqlColumnName(predicate.Field)} {numberOperator} {number}";
            }
            return null;
        }

        // Quotes are doubled here once; BuildStringFilterExpression embeds the value as given.
        var safeStringValue = Convert.ToString(predicate.value).Replace("'", "''");
        return BuildStringFilterExpression(predicate.Field, predicate.Operator, safeStringValue);
    }

    /// <summary>
    /// Maps a string operator to SQL. Empty or "contains" gives a contains LIKE; unknown operators
    /// also fall back to it with a warning. Known operators log a warning on every call, with no
    /// de-duplication, and then map to equality, inequality, starts-with or ends-with. Example:
    /// "startswith" with value Ab gives "&lt;col&gt; like 'Ab%'".
    /// </summary>
    private string BuildStringFilterExpression(string field, string filterOperator, object value)
    {
        var safeFieldName = QueryBuilder.GetSafeSqlColumnName(field);

        if (string.IsNullOrEmpty(filterOperator) || filterOperator.Equals("contains", StringComparison.OrdinalIgnoreCase))
        {
            return $"{safeFieldName} like '%{value}%'";
        }

        if (!_knownStringOperators.Contains(filterOperator))
        {
            LogWarning($"Unknown Operator '{filterOperator}' on string predicate for column '{field}'; falling back to LIKE.");
            return $"{safeFieldName} like '%{value}%'";
        }

        LogWarning($"Operator on string predicate is now honoured; it was previously ignored. " +
                   $"Field='{field}', Operator='{filterOperator}'.");

        return filterOperator.ToLowerInvariant() switch
        {
            "equal" or "=" => $"{safeFieldName} = '{value}'",
            "notequal" or "<>" => $"{safeFieldName} <> '{value}'",
            "startswith" => $"{safeFieldName} like '{value}%'",
            "endswith" => $"{safeFieldName} like '%{value}'",
            _ => $"{safeFieldName} like '%{value}%'",
        };
    }

    #endregion

    #region Delete-side outbound messaging

    /// <summary>
    /// Sends one Delete notification per captured row. Each row has its own try, so one failed
    /// publish is logged and the rest still go out; nothing is rethrown to the delete caller.
    /// </summary>
    private async Task PublishDeleteNotifications(IEnumerable<IDictionary<string, object>> rows)
    {
        if (MessagePublisher == null || rows == null)
        {
            return;
        }

        foreach (var row in rows)
        {
            try
            {
                var id = row.GetSafeStringValue("_id");
                var friendlyId = row.GetSafeStringValue("FriendlyID");
                var changedBy = ResolveChangedByFromRow(row);
                // DateChanged is the publish time, not a stored delete time. DataListName is the
                // edit list the delete ran against.
                var message = new CRUDOperationNotification
                {
                    OperationType = CRUDOperationType.Delete,
                    ID = id,
                    FriendlyID = friendlyId,
                    ChangedBy = changedBy,
                    DateChanged = DateTime.UtcNow,
                    DataStoreName = DataStoreName,
                    DataListName = DataListNameForEdit
                };

                await MessagePublisher.EnqueueMessage(message, TypeNameHandling.All);
            }
            catch (Exception ex)
            {
                LogError(ex, "Failed to publish Delete notification for row");
            }
        }
    }

    /// <summary>
    /// A blank or whitespace UpdatedBy counts as absent. The CreatedBy value is returned as read,
    /// even when it is empty too.
    /// </summary>
    private static string ResolveChangedByFromRow(IDictionary<string, object> data)
    {
        // UpdatedBy wins; CreatedBy carries the original author whenever UpdatedBy is absent.
        var updatedBy = data.GetSafeStringValue("UpdatedBy");
        if (!string.IsNullOrWhiteSpace(updatedBy))
        {
            return updatedBy;
        }
        return data.GetSafeStringValue("CreatedBy");
    }

    #endregion

}
