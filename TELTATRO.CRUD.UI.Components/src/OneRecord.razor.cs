/*
 * Shows one record from a named DataList in a DataStore, laid out in up to four grid columns, with
 * optional formatting by value type and an optional edit mode. SetParametersAsync checks the
 * incoming parameters before Blazor assigns them, and reports any failure through Error and
 * OnException instead of throwing. After the first render, LoadColumns picks the visible column
 * definitions and groups, and then LoadRecord fetches the record and keeps only the visible
 * fields. LoadRecord filters on VisibleColumnDefinitionsInGridColumns, so LoadColumns must run
 * first. GetData then turns each field into encoded markup for display.
 */
using TELTATRO.Common;
using TELTATRO.Common.DynamicComponent;
using TELTATRO.Common.Navigation;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.CRUD.UI.Components.Events;
using TELTATRO.CRUD.UI.Components.Helpers;
using TELTATRO.Data.Core.Dictionaries;
using Microsoft.AspNetCore.Components;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Net;

namespace TELTATRO.CRUD.UI.Components
{
    /// <summary>
    /// Render record details from the DataStore
    /// </summary>   
    /// <typeparam name="TDataListIdentifierType">The Datatype of the Primary Key of the DataList</typeparam>
    public partial class OneRecord<TDataListIdentifierType> : ComponentBase, IDynamicComponent
    {
        /// <summary>
        /// Supplies both the column definitions and the record data, keyed by DataStoreName and
        /// DataListName.
        /// </summary>
        [Inject] public IDataListQuery DataListQuery { get; set; }
        /// <summary>
        /// Name of the DataStore to use to retrieve and edit values. Must exist and database associated with it must have the schemas and DataLists
        /// </summary>
        [Required]
        [Parameter] public string DataStoreName { get; set; }
        /// <summary>
        /// Name of the DataList to use to retrieve and edit values. Must exist in the DataStore
        /// </summary>
        [Required]
        [Parameter] public string DataListName { get; set; }
        /// <summary>
        /// The RecordID of the record being viewed/edited
        /// </summary>
        [Parameter] public TDataListIdentifierType RecordID { get; set; }
        /// <summary>
        /// The Friendly ID of the record being viewed/edited (used when RecordID is not present)
        /// </summary>
        [Parameter] public string FriendlyID { get; set; }
        /// <summary>
        /// When specified, shows only the data specified in the comma-delimited list of DataList columns. When not specified, shows all columns in data in the order they are in the DataList
        /// </summary>
        [Parameter] public string ShowDataColumnsInGridColumns { get; set; }
        /// <summary>
        /// When true, tries to automatically determine if columns would be better formatted by type (currency types are formatted in currency format, image urls are shown as <image> tags with the specified src url, valid emails are shown as mailto links, and general urls are shown as links to the site specified
        /// </summary>
        [Parameter] public bool AutoFormatData { get; set; } = true;
        /// <summary>
        /// Specifies whether the rendered view should allow editing or not
        /// </summary>
        [Parameter] public bool Editable { get; set; }
        /// <summary>
        /// Specifies an action to take when an exception occurs
        /// </summary>
        [Parameter] public EventCallback<Exception> OnException { get; set; }
        /// <summary>
        /// Specifies an action to take when the record is about to be loaded
        /// </summary>
        [Parameter] public EventCallback<IDictionary<string, object>> OnRecordLoading { get; set; }
        /// <summary>
        /// Specifies an action to take when the record is loaded
        /// </summary>
        [Parameter] public EventCallback<IDictionary<string, object>> RecordLoaded { get; set; }

        /// <summary>
        /// Message for the user, set whenever validation or loading fails.
        /// </summary>
        protected string Error { get; set; }
        protected bool IsRecordLoaded = false;
        /// <summary>
        /// One array of definitions per layout column, in the order the layout lists them.
        /// </summary>
        public List<IColumnDefinition[]> VisibleColumnDefinitionsInGridColumns { get; set; }
        public List<ColumnGroup> ColumnGroups { get; set; }
        public IDictionary<string, object> Record { get; set; }
        /// <summary>
        /// Set once in OnInitialized, so it stays the same for this component instance across
        /// re-renders.
        /// </summary>
        public string ComponentID;
        /// <summary>
        /// Closed again by HandleRecordSaved once an edit is saved.
        /// </summary>
        public bool ShowEditOne = false;

        /// <summary>
        /// Validates only the parameters present in this call, so a parameter that is not passed is
        /// not rechecked against its earlier value.
        /// </summary>
        public override async Task SetParametersAsync(ParameterView parameters)
        {
            try
            {
                string paramDataStoreName;
                if (parameters.TryGetValue(nameof(DataStoreName), out paramDataStoreName))
                {
                    if (paramDataStoreName.IsNullOrEmpty())
                    {
                        throw new ArgumentNullException(nameof(DataStoreName));
                    }
                }

                string paramDataListName;
                if (parameters.TryGetValue(nameof(DataListName), out paramDataListName))
                {
                    if (paramDataListName.IsNullOrEmpty())
                    {
                        throw new ArgumentNullException(nameof(DataListName));
                    }
                }

                string paramShowDataColumnsInGridColumns;
                if (parameters.TryGetValue(nameof(ShowDataColumnsInGridColumns), out paramShowDataColumnsInGridColumns))
                {
                    if (paramShowDataColumnsInGridColumns != null)
                    {
                        // Each part split on "|" is one layout column, and a trailing "|" adds an
                        // empty part. For example, "A|B|C|D|E" gives five parts and is rejected.
                        var gridColumns = paramShowDataColumnsInGridColumns.Split("|");
                        if (gridColumns.Length > 4)
                        {
                            // e.g. "FirstName#Last Name;..;...;...|..;..;...#Address;..;...;...|"
                            throw new ArgumentException("OneRecord component doesn't support grid layout with more than 4 columns", nameof(ShowDataColumnsInGridColumns));
                        }

                        var allShowDataColumns = gridColumns.Select(x =>
                        {
                            return VisibleColumnParser.SplitByColumnSeparator(x);
                        }).SelectMany(c => c).ToArray();

                        // Duplicates are counted across all layout columns together. For example,
                        // "Email" in two different layout columns gives 2 names but 1 distinct
                        // name, so the value is rejected.
                        var distinctColumns = allShowDataColumns.Distinct();
                        if (distinctColumns.Count() != allShowDataColumns.Count())
                        {
                            // e.g. "FirstName;First Name;...;Email|Email Address;..;...|..;..;...#DuplicateShowColumn|Email"
                            throw new ArgumentException("Column Names must be unique in each layout column separated by |", nameof(ShowDataColumnsInGridColumns));
                        }
                    }
                }

                TDataListIdentifierType paramRecordID;
                if (parameters.TryGetValue(nameof(RecordID), out paramRecordID))
                {
                    Type typeOfDataListIdentifier = typeof(TDataListIdentifierType);
                    // Only string and Guid identifiers are accepted, because LoadRecord parses the
                    // id's text as a Guid. This check runs only when RecordID is among the
                    // incoming parameters.
                    if (typeOfDataListIdentifier.IsString() == false && typeOfDataListIdentifier.IsGuid() == false)
                    {
                        throw new ArgumentException($"DataList identifier type '{typeOfDataListIdentifier.FullName}' not supported");
                    }
                }

                // Parameters are assigned only after every check passes. If a check throws, the
                // properties keep their previous values.
                await base.SetParametersAsync(parameters);
            }
            catch (Exception ex)
            {
                // If the failure happened before base.SetParametersAsync, OnException may still be
                // unassigned, so the callback is read directly from the incoming parameters.
                if (!OnException.HasDelegate) OnException = parameters.GetValueOrDefault<EventCallback<Exception>>(nameof(OnException));
                Error = $"Sorry, we couldn't load the record because an error occurred!";
                await OnException.InvokeAsync(new Exception(Error, ex));
            }
        }

        protected override void OnInitialized()
        {
            // A Guid without hyphens gives 32 hex characters, usable as a unique id for this
            // instance.
            ComponentID = Guid.NewGuid().ToString().Replace("-", "");
        }

        protected override async Task OnParametersSetAsync()
        {
        }

        /// <summary>
        /// Loading runs only after the first render, so later parameter changes do not reload the
        /// record. The explicit StateHasChanged calls are needed because OnAfterRenderAsync does
        /// not trigger a re-render by itself.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    // The first StateHasChanged shows the not-loaded state while the awaited loads
                    // run.
                    IsRecordLoaded = false;
                    StateHasChanged();
                    await LoadColumns();
                    await LoadRecord();
                    IsRecordLoaded = true;
                    StateHasChanged();
                    // RecordLoaded fires only on success. On failure, the catch reports the error
                    // and leaves IsRecordLoaded false.
                    await RecordLoaded.InvokeAsync(Record);
                }
                catch (Exception ex)
                {
                    Error = $"Sorry, we couldn't load the record because an error occurred!";
                    await OnException.InvokeAsync(new Exception(Error, ex));
                    StateHasChanged();
                }
            }
        }

        /// <summary>
        /// Replaces Record with the saved data as given, without the visible-column filter that
        /// LoadRecord applies.
        /// </summary>
        protected void HandleRecordSaved(RecordSavedEventArgs args)
        {
            ShowEditOne = false;

            Record = args.Data;
        }

        /// <summary>
        /// Unlike OnAfterRenderAsync, this marks the record loaded and fires RecordLoaded even
        /// after a failure, passing whatever Record then holds.
        /// </summary>
        private async Task LoadContent()
        {
            try
            {
                IsRecordLoaded = false;
                await LoadColumns();
                await LoadRecord();
            }
            catch (Exception ex)
            {
                Error = $"Sorry, we couldn't load the record because an error occurred!";
                await OnException.InvokeAsync(new Exception(Error, ex));
            }
            IsRecordLoaded = true;
            await RecordLoaded.InvokeAsync(Record);
        }

        private async Task LoadColumns()
        {
            // Both lists are rebuilt from scratch on every call, so repeated calls do not add
            // entries twice.
            VisibleColumnDefinitionsInGridColumns = new List<IColumnDefinition[]>();
            ColumnGroups = new List<ColumnGroup>();
            IColumnDefinition[] columnDefinitions = await DataListQuery.GetColumnDefinitions(DataStoreName, DataListName);
            // With no layout given, there is one layout column holding every definition in
            // DataList order.
            if (ShowDataColumnsInGridColumns.IsNullOrEmpty())
            {
                VisibleColumnDefinitionsInGridColumns.Add(columnDefinitions);
                var groups = ColumnGroup.GenerateColumnGroups(columnDefinitions);
                ColumnGroups.AddRange(groups);
            }
            else
            {
                var showColumnLayouts = ShowDataColumnsInGridColumns.Split("|");
                for (int layoutColumnIndex = 0; layoutColumnIndex < showColumnLayouts.Length; layoutColumnIndex++)
                {
                    string layoutColumnContent = showColumnLayouts[layoutColumnIndex];
                    string[] showColumnNames = VisibleColumnParser.SplitByColumnSeparator(layoutColumnContent);
                    // The join drops names that match no definition, without raising an error, and
                    // the sort restores the layout's order. For example, names ["Email","Name"]
                    // against definitions Name, Email give Email, then Name.
                    var visibleColumnDefinitions = columnDefinitions
                       .Join(showColumnNames,
                            columnDefinition => columnDefinition.Name,
                            showColumnName => showColumnName,
                            (columnDefinition, showColumnName) => new { columnDefinition, showColumnName })
                       .OrderBy(c => Array.FindIndex(showColumnNames, s => c.showColumnName == s))
                       .Select(c => c.columnDefinition)
                       .ToArray();
                    VisibleColumnDefinitionsInGridColumns.Add(visibleColumnDefinitions);

                    // ColumnGroups collects the groups of all layout columns into one flat list.
                    var groups = ColumnGroup.GenerateColumnGroups(visibleColumnDefinitions);
                    ColumnGroups.AddRange(groups);
                }
            }
        }

        private async Task LoadRecord()
        {
            // If no branch below applies, this empty dictionary stays in place. It is not null, so
            // the record shows no fields and no error is raised.
            IDictionary<string, object> dataItem = new Dictionary<string, object>();
            if (OnRecordLoading.HasDelegate)
            {
                // A handler takes priority over RecordID and FriendlyID, and it must fill the
                // dictionary passed to it in place.
                await OnRecordLoading.InvokeAsync(dataItem);
            }
            else if (!IsRecordIdEmpty(RecordID))
            {
                // The id goes through its text form into Guid.Parse, so a string identifier must
                // hold Guid text.
                dataItem = await DataListQuery.GetDataList(new DataListItemKey(DataStoreName, DataListName, Guid.Parse(RecordID.ToString())));
            }
            else if (!FriendlyID.IsNullOrEmpty())
            {
                var dataItems = await DataListQuery.GetByFieldValue(DataStoreName, DataListName, "FriendlyID", FriendlyID);
                dataItem = dataItems?.FirstOrDefault();
                // The record's id, so that Editable can open it in EditOne.
                if (dataItem != null) RecordID = dataItem.GetSafeObjectValue<TDataListIdentifierType>("_id");
            }
            // Null comes, for example, from a FriendlyID lookup that matched nothing. In that case
            // RecordID in the message may still be empty.
            if (dataItem == null)
            {
                throw new InvalidOperationException($"No record found in {DataListName} with ID '{RecordID}'");
            }

            // Keeps only fields named by a visible column. For example, "_id" is dropped unless
            // the layout includes it.
            Record = dataItem.Where(x => VisibleColumnDefinitionsInGridColumns.SelectMany(f => f).Any(c => c.Name == x.Key)).ToDictionary(k => k.Key, v => v.Value);
        }

        private bool IsImage(IColumnDefinition columnDefinition)
        {
            var value = SafeDictionaryValues.GetSafeStringValue(Record, columnDefinition.Name);
            // Both conditions must hold: the name contains Image, Picture or Photo in any case,
            // and the value is a URI or Base64 text.
            return columnDefinition.Name.ContainsAny(StringComparison.InvariantCultureIgnoreCase, "Image", "Picture", "Photo") && (value.IsValidUri() || value.IsBase64String());
        }

        /// <summary>
        /// The checks run in a fixed order: currency, then image, email, URI and plain text. The
        /// first match wins, so a value that is an email gets a mailto link even if it could also
        /// pass as a URI. Every value is HTML-encoded because MarkupString renders its content as
        /// raw HTML.
        /// </summary>
        private MarkupString GetData(IColumnDefinition columnDefinition)
        {
            if (AutoFormatData)
            {
                if (ColumnDataIsProbablyCurrencyType(columnDefinition, SafeDictionaryValues.GetSafeObjectValue(Record, columnDefinition.Name)))
                {
                    // The "C" format uses the current culture. For example, 12.5 becomes "$12.50"
                    // under en-US.
                    var markup = $"{SafeDictionaryValues.GetSafeObjectValue(Record, columnDefinition.Name):C}";
                    return (new MarkupString(WebUtility.HtmlEncode(markup.Trim())));
                }
                else if (IsImage(columnDefinition))
                {
                    var data = SafeDictionaryValues.GetSafeStringValue(Record, columnDefinition.Name);
                    // The image source is encoded so it cannot break out of the src attribute.
                    return (new MarkupString($"<img src=\"{WebUtility.HtmlEncode(ImageHelper.ConvertToImageSource(data))}\" class=\"img-fluid rounded mx-auto d-block h-100\" style=\"width:inherit;\">"));
                }
                else if (SafeDictionaryValues.GetSafeStringValue(Record, columnDefinition.Name).IsValidEmail())
                {
                    var email = SafeDictionaryValues.GetSafeStringValue(Record, columnDefinition.Name);
                    var encodedValue = WebUtility.HtmlEncode(email);
                    return (new MarkupString($"<a href=\"mailto:{encodedValue}\">{encodedValue}</a>"));
                }
                else if (SafeDictionaryValues.GetSafeStringValue(Record, columnDefinition.Name).IsValidUri())
                {
                    var url = SafeDictionaryValues.GetSafeStringValue(Record, columnDefinition.Name);
                    var encodedValue = WebUtility.HtmlEncode(url);
                    return (new MarkupString($"<a href=\"{encodedValue}\" target=\"_blank\">{encodedValue}</a>"));
                }
                else
                {
                    // A missing field yields a null string here, which the ?. passes on to
                    // HtmlEncode unchanged.
                    return (new MarkupString(WebUtility.HtmlEncode(SafeDictionaryValues.GetSafeStringValue(Record, columnDefinition.Name)?.Trim())));
                }
            }
            else
            {
                return (new MarkupString(WebUtility.HtmlEncode(SafeDictionaryValues.GetSafeStringValue(Record, columnDefinition.Name)?.Trim())));
            }
        }

        private bool IsRecordIdEmpty(TDataListIdentifierType recordID)
        {
            // A null id counts as empty. Otherwise the id's text is compared with the text of the
            // type's GetDefault value, falling back to an empty string when that value is null.
            var emptyString = (typeof(TDataListIdentifierType).GetDefault() ?? string.Empty).ToString();
            return recordID == null || recordID.ToString() == emptyString;
        }

        /// <summary>
        /// Three things must all hold: the column type is decimal, the value parses as a number in
        /// the current culture, and the DisplayName starts or ends with "Price" or "Cost". The name
        /// check is case-sensitive. For example, "Unit Price" holding 9.99 counts as currency, but
        /// "unit price" does not.
        /// </summary>
        private bool ColumnDataIsProbablyCurrencyType(IColumnDefinition columnDefinition, object data)
        {
            var culture = CultureInfo.CurrentCulture;
            var isNumeric = double.TryParse(Convert.ToString(data), NumberStyles.Any, culture, out double parsedQuantity);
            if (columnDefinition.Type.IsDecimal() && isNumeric)
            {
                if (columnDefinition.DisplayName.EndsWith("Price") || columnDefinition.DisplayName.EndsWith("Cost") ||
                    columnDefinition.DisplayName.StartsWith("Price") || columnDefinition.DisplayName.StartsWith("Cost"))
                {
                    return true;
                }
            }
            return false;
        }

        #region IDynamicComponent
        /// <summary>
        /// nameof on the generic type gives "OneRecord" without its type argument.
        /// </summary>
        public string Name => nameof(OneRecord<TDataListIdentifierType>);

        /// <summary>
        /// Page and Component have no setter and are never assigned here, so both stay null.
        /// </summary>
        public string Page { get; }

        public Type Component { get; }

        public IMenuItem MenuItem => null;
        #endregion
    }
}
