/*
 * Loads one stored record by ID, renders its visible fields across up to four layout columns, and
 * upserts the edited values back to the data store. After the first render, parameters are
 * checked, then LoadColumns builds VisibleEditFieldsInGridColumns and LoadRecord fills Record from
 * it, so columns must always load before the record. Every input change goes through UpdateModel,
 * which writes into the shared Record dictionary and revalidates the whole form, and that drives
 * IsFormValid and the Save button. SaveRecord revalidates, raises the before-save event (which may
 * cancel), upserts, then raises the saved event. All failures end in HandleExceptionAsync, which
 * sets ErrorMessage or ShowReloadError for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TELTATRO.CRUD.UI.Components.EditFields;
using TELTATRO.CRUD.UI.Components.Events;
using TELTATRO.CRUD.UI.Components.InputComponents;
using TELTATRO.CRUD.UI.Components.Helpers;
using TELTATRO.CRUD.UI.Components.Validators;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.RichTextEditor;
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.CRUD.DataAccess.Exceptions;
using TELTATRO.CRUD.UI.Components.InputComponents.Model;
using TELTATRO.CRUD.UI.Components.Model;
using TELTATRO.CRUD.UI.Components.Model.Blocks;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Data.Core.Dictionaries;
using TELTATRO.Common.DynamicComponent;
using TELTATRO.Common.Logging;
using TELTATRO.Common.Navigation;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.UI.Components;
using System.Security.Claims;
using TELTATRO.CRUD.Core.Compliance;

namespace TELTATRO.CRUD.UI.Components
{
    public partial class EditOne<TDataListIdentifierType> : ComponentBase, IDynamicComponent
    {
        /// <summary>
        /// Set by the render tree's reference capture, and only once the form is rendered, which
        /// needs a non-empty Record. Validation methods therefore depend on a render having
        /// happened first.
        /// </summary>
        protected CustomValidator CustomValidator;

        /// <summary>
        /// When true, the render shows a "refresh" link that calls HandleRefresh. Only a
        /// CouldNotConnectException reaching HandleExceptionAsync sets it.
        /// </summary>
        protected bool    ShowReloadError;
        /// <summary>
        /// Captured from the AddEditFieldValueDialog rendered under each text field. Every text
        /// field overwrites it, so it holds the dialog of the text field rendered most recently.
        /// </summary>
        private   AddEditFieldValueDialog _addEditDialog;
        /// <summary>
        /// Bound to the Record dictionary instance created at initialization. Field CSS classes and
        /// validation messages are keyed by column name against this model.
        /// </summary>
        protected EditContext editContext;

        [Inject]
        public IErrorLogger ErrorLogger { get; set; }

        [Inject]
        public IDataListQuery DataListQuery { get; set; }

        [Inject]
        public IDataListWrite DataListWrite { get; set; }

        [Inject]
        public NavigationManager NavigationManager { get; set; }

        [Inject]
        public IFieldDefinitionFactory FieldDefinitionFactory { get; set; }

        [Inject]
        public IHTMLInputTypeProvider HtmlInputTypeProvider { get; set; }

        [Inject]
        public IEditFieldValidator EditFieldValidator { get; set; }

        [Inject]
        public AuthenticationStateProvider AuthenticationStateProvider { get; set; }

        [Parameter, EditorRequired]
        public string DataStoreName { get; set; }

        [Parameter, EditorRequired]
        public string DataListName { get; set; }

        /// <summary>
        /// When set, saves go to this data list and the container gets a different CSS class.
        /// Column definitions are still read from DataListName.
        /// </summary>
        [Parameter]
        public string DataListNameForEdit { get; set; }

        [Parameter]
        public TDataListIdentifierType RecordID { get; set; }

        /// <summary>
        /// Layout string: top-level "|" separates layout columns (at most four), and each part
        /// lists the field names for that column, with "[[AddressBlock]]" placeholders allowed.
        /// </summary>
        [Parameter]
        public string ShowDataColumnsInGridColumns { get; set; }

        /// <summary>
        /// Only specifications with at least one role in RolesWithViewRights take part in
        /// filtering; the others are ignored.
        /// </summary>
        [Parameter]
        public ColumnSecuritySpecification[] FieldSecuritySpecifications { get; set; }

        [Parameter]
        public bool ShouldIgnoreFieldsetGroupingConvention { get; set; }

        [Parameter]
        public EventCallback<BeforeDisplaySubmittedFormValidationErrorsEventArgs> BeforeDisplaySubmittedFormValidationErrors { get; set; }

        /// <summary>
        /// Splits on "|" only when the text after it does not close a parenthesis before a new one
        /// opens. For "A(x|y)|B" the first pipe is followed by "y)", so it is kept, and the result
        /// is ["A(x|y)", "B"]. It is only read after ShowDataColumnsInGridColumns has been checked
        /// as non-empty.
        /// </summary>
        private string[] FieldsByColumn
        {
            get { return Regex.Split(ShowDataColumnsInGridColumns, @"\|(?![^(]*\))"); }
        }

        /// <summary>
        /// Keyed by column name; LoadRecord uses these only for visible fields whose loaded value
        /// is missing or null.
        /// </summary>
        [Parameter]
        public IDictionary<string, object> DefaultValues { get; set; }

        [Parameter]
        public bool              ShowCancel       { get; set; }

        /// <summary>
        /// Handlers can set Cancelled on the event args to stop the save, and Canceled is then
        /// raised instead.
        /// </summary>
        [Parameter]
        public EventCallback<RecordBeforeSaveEventArgs> RecordBeforeSave { get; set; }

        [Parameter]
        public EventCallback<RecordSavedEventArgs> RecordSaved { get; set; }

        [Parameter]
        public EventCallback<MouseEventArgs> Canceled { get; set; }

        /// <summary>
        /// Receives a new Exception whose message is the chosen ErrorMessage and whose inner
        /// exception is the original.
        /// </summary>
        [Parameter]
        public EventCallback<Exception> OnException { get; set; }

        [Parameter]
        public ToolbarItemModel[] WysiwygToolbarItems { get; set; }

        [Parameter]
        public AddressBlockModel[] AddressBlockModels { get; set; }

        /// <summary>
        /// When false, the render puts a hidden submit button first in the form whose click returns
        /// false, so pressing Enter in a field does not submit.
        /// </summary>
        [Parameter]
        public bool AllowFormSubmissionOnEnter { get; set; }

        [Parameter]
        public RenderFragment BeforeFormFieldsBeforeCommandButtonsTemplate { get; set; }

        [Parameter]
        public RenderFragment AfterFormFieldsBeforeCommandButtonsTemplate { get; set; }

        [Parameter]
        public string FriendlyIDDisplayNameOverride { get; set; }

        /// <summary>
        /// When set, its SourceColumnKeys are copied into Record on load, and FriendlyID is
        /// recalculated from Record just before each upsert.
        /// </summary>
        [Parameter]
        public IFriendlyIDCalculator FriendlyIDCalculator { get; set; }

        [Parameter]
        public bool AllowDefaultValueSelection { get; set; } = true;
        public bool IsRecordLoaded { get; set; }

        /// <summary>
        /// Recomputed on every validation pass; when false, the Save button gets the "disabled"
        /// class and aria-disabled="true".
        /// </summary>
        protected bool IsFormValid = true;

        protected bool ShowSpinner = true;

        protected string SpinnerText = "";

        /// <summary>
        /// Holds only the requested columns, address columns and FriendlyID source columns, not the
        /// whole stored record. This is exactly what gets upserted.
        /// </summary>
        public IDictionary<string, object> Record { get; set; } = new Dictionary<string, object>();

        public string ErrorMessage { get; set; }

        private string _cssClassDataListName
        {
            get
            {
                if (!DataListNameForEdit.IsNullOrEmpty())
                    return "datalistname-for-edit";

                return "datalistname";
            }
        }

        /// <summary>
        /// Target list name for writes: the edit override if given, otherwise DataListName.
        /// </summary>
        private string _dataListName
        {
            get
            {
                if (!DataListNameForEdit.IsNullOrEmpty())
                    return DataListNameForEdit;

                return DataListName;
            }
        }

        /// <summary>
        /// A new GUID without hyphens, giving 32 hex characters. It is appended to every element ID
        /// so several instances on one page don't clash.
        /// </summary>
        public string ComponentID { get; private set; }

        /// <summary>
        /// Handles OnEdit from the add/edit value dialog. Being async void, nothing can await it or
        /// observe its exceptions, so it catches everything itself and then re-renders.
        /// </summary>
        private async void HandleOnEdit((string fieldName, string strValue) textField)
        {
            try
            {
                await UpdateModel(textField.fieldName, textField.strValue);
                StateHasChanged();
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex, "Sorry, we couldn't update data because an error occurred!");
            }
        }

        /// <summary>
        /// One entry per layout column, after security filtering. Items are EditFieldModel fields
        /// or AddressBlockModel blocks, in display order.
        /// </summary>
        public List<IEnumerable<EditDataModel>> VisibleEditFieldsInGridColumns { get; set; }

        /// <summary>
        /// Logs the exception, then picks the message by type. A service error uses its friendly
        /// message when present, otherwise its best relevant message. A FriendlyException shows its
        /// own message. A connection failure only turns on the reload link and leaves ErrorMessage
        /// as it was. Anything else shows the given fallback text and hides the reload link.
        /// </summary>
        private async Task HandleExceptionAsync(Exception ex, string error = "Sorry, we couldn't save the record because an error occurred!")
        {
            ErrorLogger.AddToErrorLog(ex, LogMetaData.None);

            if (ex is GeneralServiceException)
            {
                var gsEx = ex as GeneralServiceException;

                ErrorMessage = (string.IsNullOrEmpty(gsEx.ServiceErrorResponse.FriendlyMessage)) ? gsEx.GetBestRelevantMessage() : gsEx.ServiceErrorResponse.FriendlyMessage;
            }
            else if (ex is FriendlyException)
            {
                ErrorMessage = ex.Message;
            }
            else if (ex is CouldNotConnectException)
            {
                // Give an option to get the user to reload the page if there was a network error.  Some pages just take too long to load (e.g., stop and start the container), and we don't want users to be frustrated
                ShowReloadError = true;
            }
            else
            {
                ErrorMessage = error;
                ShowReloadError = false;
            }

            if (OnException.HasDelegate)
            {
                // Wrapping the original keeps its stack trace available to the parent while the
                // message matches what the user sees.
                await OnException.InvokeAsync(new Exception(ErrorMessage, ex));
            }

            StateHasChanged();
        }

        /// <summary>
        /// Runs once, before the first render. Loading itself is deferred to OnAfterRenderAsync, so
        /// the spinner appears first.
        /// </summary>
        protected override void OnInitialized()
        {
            IsRecordLoaded = false;
            ComponentID = Guid.NewGuid().ToString().Replace("-", "");

            // The context is bound to this dictionary instance, so later field updates must mutate
            // Record rather than replace it.
            editContext = new EditContext(Record);
            editContext.SetFieldCssClassProvider(new InputComponents.MyFieldCssClassProvider());
        }

        /// <summary>
        /// Loading runs only after the first render. Invalid parameters skip loading entirely and
        /// leave the spinner as it was.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                var isParametersValid = await ValidateComponentParameters();

                if (isParametersValid)
                    await LoadContent();
            }
        }

        /// <summary>
        /// Every check throws so that all failures share one path through HandleExceptionAsync. The
        /// method returns false instead of letting the exception escape.
        /// </summary>
        private async Task<bool> ValidateComponentParameters()
        {
            try
            {
                if (DataStoreName.IsNullOrEmpty())
                    throw new ArgumentNullException("DataStoreName");

                if (DataListName.IsNullOrEmpty())
                    throw new ArgumentNullException("DataListName");

                if (!ShowDataColumnsInGridColumns.IsNullOrEmpty())
                {
                    // For example, "A|B|C|D|E" splits into five layout columns and is rejected
                    // here.
                    if(FieldsByColumn.Length > 4)
                        throw new ArgumentException("EditOne component doesn't support grid layout with more than 4 columns", "ShowDataColumnsInGridColumns");

                    // Collects every field name across all layout columns. Address placeholders
                    // are excluded so that several of them are allowed.
                    var columns = FieldsByColumn
                            .Select(x => VisibleColumnParser.SplitByColumnSeparator(x))
                            .SelectMany(c => c).Where(x => x != "[[AddressBlock]]").ToArray();
                    // Uniqueness is checked across the whole layout, so the same field listed in
                    // two layout columns is also rejected.
                    if (columns.Distinct().Count() != columns.Length)
                        throw new ArgumentException("Column Names must be unique in each layout column separated by |", "ShowDataColumnsInGridColumns");
                }

                // A null ID, or one whose text equals the text of its type's default, stops the
                // form here.
                if (IsRecordIDEmpty(RecordID))
                    throw new ArgumentException("Record was not found because no ID was supplied.");

                Type recordIDType = typeof(TDataListIdentifierType);
                // SaveRecord and LoadRecord parse the ID text with Guid.Parse, whichever of the
                // two types is used.
                if (!recordIDType.IsString() && !recordIDType.IsGuid())
                    throw new ArgumentException($"DataList identifier type '{recordIDType.FullName}' not supported", "TDataListIdentifierType");

                return true;
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex, "Sorry, we couldn't show the form because an error occurred!");
                return false;
            }
        }

        /// <summary>
        /// Passing true forces a full browser reload of the current URL rather than in-app
        /// navigation.
        /// </summary>
        private void HandleRefresh()
        {
            NavigationManager.NavigateTo(NavigationManager.Uri, true);
        }

        private async Task HandleCancelClicked(MouseEventArgs args)
        {
            await Canceled.InvokeAsync();
        }

        /// <summary>
        /// The finally block clears the spinner on every exit path, including the early returns for
        /// invalid input or a cancelled save.
        /// </summary>
        public async Task SaveRecord()
        {
            try
            {
                ShowSpinner = true;
                SpinnerText = "Saving...";
                StateHasChanged();

                editContext.Validate();

                var recordID = RecordID.ToString(); // Get this now because the RecordID parameter may be changed by the event callback functions

                // An empty Record is reported through the FriendlyException branch of
                // HandleExceptionAsync, so this exact text is what the user sees.
                if (Record.IsNullOrEmpty())
                    throw new FriendlyException($"Could not save an empty record to '{DataListName}'. No fields contained data for record ID '{RecordID}'.");

                // Errors are collected first, so the handler below sees them before they are
                // displayed.
                var errors = GetFieldValidationErrors().ToList();

                if (BeforeDisplaySubmittedFormValidationErrors.HasDelegate)
                {
                    await BeforeDisplaySubmittedFormValidationErrors.InvokeAsync(new BeforeDisplaySubmittedFormValidationErrorsEventArgs(recordID, false, Record, errors));
                }

                DisplayValidationErrors(errors);

                // IsFormValid was just set by DisplayValidationErrors; any error stops the save
                // before any event or write happens.
                if (!IsFormValid)
                    return;

                var beforeEventArgs = new RecordBeforeSaveEventArgs(recordID, false, Record);
                await RecordBeforeSave.InvokeAsync(beforeEventArgs);
                if (beforeEventArgs.Cancelled)
                {
                    await Canceled.InvokeAsync();
                    return;
                }

                // Calculated after validation and the before-save event, so the value reflects the
                // final field values that are written.
                if (FriendlyIDCalculator != null)
                    Record["FriendlyID"] = FriendlyIDCalculator.CalculateFriendlyID(Record);

                // Loading and the write both use _dataListName, which may be the edit override.
                await DataListWrite.Upsert(new DataListItemKey(DataStoreName, _dataListName, Guid.Parse(recordID)), Record);

                await RecordSaved.InvokeAsync(new RecordSavedEventArgs(recordID, isNew: false, Record));
            }
            catch (CouldNotConnectException)
            {
                // Rewrapping as a FriendlyException means the user gets this message instead of
                // the reload link that a raw connection error would produce.
                await HandleExceptionAsync(new FriendlyException("Could not save record due to a network or server problem.  Please check your connection and try again after a few minutes"), "Sorry, we couldn't save the record because an error occurred!");
                return;
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex, "Sorry, we couldn't save the record because an error occurred! Please validate the input and try again!");
                return;
            }
            finally
            {
                // The spinner is cleared here even when an exception was handled, so the error
                // message and the form are visible again.
                SpinnerText = string.Empty;
                ShowSpinner = false;
                StateHasChanged();
            }
        }

        private async Task HandleValidSubmit()
        {
            await SaveRecord();
        }

        /// <summary>
        /// Only visible EditFieldModel fields are checked, so fields hidden by security rules and
        /// address blocks are never validated. Each failing field gets exactly one message, and
        /// every value is checked as a string.
        /// </summary>
        private IEnumerable<(string columnName, IEnumerable<string> validationMessages)> GetFieldValidationErrors()
        {
            CustomValidator.ClearErrors();

            var validationErrors = new List<(string columnName, IEnumerable<string> validationMessages)>();
            var fields = VisibleEditFieldsInGridColumns.SelectMany(x => x).OfType<EditFieldModel>();
            foreach (var field in fields)
            {
                (bool isValid, string validationMessage) = EditFieldValidator.IsValid(field, Record.GetSafeStringValue(field.Name));
                if (!isValid)
                {
                    validationErrors.Add((field.Name, new List<string>{validationMessage}));
                }
            }
            return validationErrors;
        }

        /// <summary>
        /// Clears before showing, so messages for fields that are now valid disappear.
        /// </summary>
        private void DisplayValidationErrors(IEnumerable<(string columnName, IEnumerable<string> validationMessages)> fieldErrors)
        {
            CustomValidator.ClearErrors();

            if (fieldErrors.Any())
                CustomValidator.DisplayErrors(fieldErrors.ToArray());

            // With no errors the form counts as valid, which re-enables Save in the render.
            IsFormValid = !fieldErrors.Any();
        }

        /// <summary>
        /// Called by every input's change callback. Writes to read-only fields are dropped
        /// silently, and each accepted change revalidates the whole form, not just the edited
        /// field.
        /// </summary>
        private Task UpdateModel(string fieldName, object value)
        {
            if (IsReadOnlyField(fieldName))
                return Task.CompletedTask;

            Record[fieldName] = value;
            DisplayValidationErrors(GetFieldValidationErrors());

            return Task.CompletedTask;
        }

        /// <summary>
        /// A column counts as read-only if its own field definition is read-only, or if a read-only
        /// address block uses it for any of its five address parts.
        /// </summary>
        private bool IsReadOnlyField(string fieldName)
        {
            return VisibleEditFieldsInGridColumns.SelectMany(x => x).OfType<EditFieldModel>()
                               .Any(x => x.Name == fieldName && x.FieldDefinition.IsReadonly) ||
            AddressBlockModels.OrEmpty().Any(x => x.IsReadOnly && new[] { x.Address1ColumnName, x.Address2ColumnName, x.CityColumnName, x.StateColumnName, x.PostalCodeColumnName }.Contains(fieldName));
        }

        /// <summary>
        /// Columns load before the record because LoadRecord reads VisibleEditFieldsInGridColumns.
        /// The spinner is turned off after the catch, so it is cleared whether or not loading
        /// failed.
        /// </summary>
        private async Task LoadContent()
        {
            ShowSpinner = true;
            SpinnerText = "Loading...";
            StateHasChanged();
            try
            {
                IsRecordLoaded = false;
                await LoadColumns();
                await LoadRecord();
            }
            catch (Exception ex)
            {
                // The fallback message joins the exception's message and its inner message on
                // separate lines.
                await HandleExceptionAsync(ex, error: ex.Message + Environment.NewLine + ex.InnerException?.Message);
            }

            ShowSpinner = false;
            SpinnerText = string.Empty;

            // Waits half a second after turning the spinner off before the final re-render.
            await Task.Delay(500);

            StateHasChanged();
        }

        /// <summary>
        /// Returns whatever MyFieldCssClassProvider gives for this column name in the current edit
        /// context; each input receives it as ValidationCssClasses.
        /// </summary>
        private string GetValidationCssClass(string columnName)
        {
            return editContext.FieldCssClass(editContext.Field(columnName));
        }

        /// <summary>
        /// Without a layout, every schema column goes into one layout column. With a layout, each
        /// layout column keeps only names that exist in the schema, in the order they were listed.
        /// </summary>
        private async Task LoadColumns()
        {
            VisibleEditFieldsInGridColumns = new List<IEnumerable<EditDataModel>>();
            var allRequestedEditFields = new List<EditDataModel>();
            var columnDefinitions = await DataListQuery.GetColumnDefinitions(DataStoreName, DataListName);

            // No layout was given, so a single layout column holds every column the schema
            // returns.
            if (ShowDataColumnsInGridColumns.IsNullOrEmpty())
            {
                allRequestedEditFields.AddRange(columnDefinitions.Select(x => new EditFieldModel(x, FieldDefinitionFactory.Create(x))));
                VisibleEditFieldsInGridColumns.Add(await FilterFieldsBySecurityRules(allRequestedEditFields));
            }
            else
            {
                foreach (var fieldNames in FieldsByColumn)
                {
                    // Drops "[[...]]" tokens, so placeholders never become field definitions.
                    var fieldDefinitions = VisibleColumnParser.SplitByColumnSeparator(fieldNames)
                        .Where(x => !x.StartsWith("[[") && !x.EndsWith("]]"))
                        .Select(x => FieldDefinitionFactory.Create(x, columnDefinitions)).ToArray();

                    // The join drops names with no schema column. Ordering by position in
                    // fieldDefinitions restores the listed order; for a listed order "C, A" with
                    // schema order "A, C", the result is C then A.
                    var editFieldsInColumns = columnDefinitions
                        .Join(fieldDefinitions, columnDefinition => columnDefinition.Name, fieldDefinition => fieldDefinition.Name,
                            (columnDefinition, fieldDefinition) => new { columnDefinition, fieldDefinition })
                        .OrderBy(c => Array.FindIndex(fieldDefinitions, s => c.fieldDefinition.Name == s.Name))
                        .Select(c => (EditDataModel)new EditFieldModel(c.columnDefinition, c.fieldDefinition))
                        .ToList();

                    // Placeholders are only acted on when AddressBlockModels was supplied.
                    var hasAddressBlockPlaceholder =
                        VisibleColumnParser.SplitByColumnSeparator(fieldNames).Any(x => x == "[[AddressBlock]]") && AddressBlockModels != null;
                    if (hasAddressBlockPlaceholder)
                    {
                        var visibleColumns = VisibleColumnParser.SplitByColumnSeparator(fieldNames)
                            .Where(x => x == "[[AddressBlock]]" || (!x.StartsWith("[[") && !x.EndsWith("]]") && columnDefinitions.Any(c => c.Name == FieldDefinitionFactory.Create(x, columnDefinitions).Name)))
                            .ToList();
                        var currentIndex = 0;
                        foreach (var addressModel in AddressBlockModels)
                        {
                            // Each address model takes the next placeholder after the previous
                            // match. The placeholder's index among the schema-matched names is
                            // used as the insert position. For a parsed list [A, [[AddressBlock]], B], the
                            // fields [A, B] become [A, block, B]. The search starts again at zero
                            // for every layout column.
                            var found = visibleColumns.IndexOf("[[AddressBlock]]", currentIndex);
                            if (found >= 0)
                            {
                                editFieldsInColumns.Insert(found, addressModel);
                                currentIndex = found+1;
                            }
                        }
                    }

                    // Fields are added before the security filter, so the check below fails only
                    // when nothing matched the schema, not when everything was hidden.
                    allRequestedEditFields.AddRange(editFieldsInColumns);
                    VisibleEditFieldsInGridColumns.Add(await FilterFieldsBySecurityRules(editFieldsInColumns));
                }
            }

            // Reaching this throw sends the message through LoadContent's catch and shows it on
            // the form.
            if (allRequestedEditFields.IsNullOrEmpty())
                throw new Exception("Columns specified couldn't match any column in the datalist schema");
        }

        /// <summary>
        /// When no specification names a viewing role, the fields are returned unchanged and the
        /// user is never looked up.
        /// </summary>
        private async Task<IEnumerable<EditDataModel>> FilterFieldsBySecurityRules(IEnumerable<EditDataModel> fields)
        {
            var columnSecuritySpecifications = FieldSecuritySpecifications.OrEmpty().Where(q => q.RolesWithViewRights.OrEmpty().Any());

            if (columnSecuritySpecifications.Any())
            {
                var currentUser = await GetCurrentUser();

                // Address blocks have no specification and are always kept. A field with no
                // matching specification is kept too. A field with a specification stays only if
                // the user is in at least one of its roles. For example, a spec for "Salary" with
                // role "HR" hides Salary from users without HR.
                return fields.Select(col => (col, col as EditFieldModel))
                    .Select(c => (c.col, columnSecuritySpecification: c.Item2 == null ? null : columnSecuritySpecifications.FirstOrDefault(q => q.ColumnName == c.Item2.Name)))
                    .Where(c => c.columnSecuritySpecification == null ||
                                (c.columnSecuritySpecification.RolesWithViewRights.Any(q => currentUser.IsInRole(q))))
                    .Select(c => c.col)
                    .ToArray();
            }

            return fields;
        }

        private async Task<ClaimsPrincipal> GetCurrentUser()
        {
            var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
            return authState.User;
        }

        /// <summary>
        /// Only visible edit fields are copied from the stored record, so Record starts as a
        /// projection of it.
        /// </summary>
        private async Task LoadRecord()
        {
            IEnumerable<EditFieldModel> allRequestedEditFields = VisibleEditFieldsInGridColumns.SelectMany(x => x).OfType<EditFieldModel>();
            // The record is read from _dataListName, the edit override when given, with the ID text
            // parsed as a Guid.
            var record = await DataListQuery.GetDataList(new DataListItemKey(DataStoreName, _dataListName, Guid.Parse(RecordID.ToString())));

            if (!record.IsNullOrEmpty())
            {
                foreach (var column in allRequestedEditFields)
                {
                    // When the column is absent, the out variable stays null, so the default-value
                    // branch below runs.
                    if (record.TryGetValue(column.Name, out object value))
                    {
                        if (column.Type.IsDateTime() || column.Type.IsLocalDate())
                        {
                            if (record[column.Name] != null)
                            {
                                value = Convert.ToDateTime(record[column.Name]);
                            }
                        }
                    }

                    // With no DefaultValues entry, FirstOrDefault returns an empty pair, so the
                    // column is stored with a null value.
                    if (value == null || (value is string stringValue && stringValue.Length == 0))
                    {
                        var defaultValueKeyMatch = DefaultValues.OrEmpty().FirstOrDefault(x => x.Key == column.Name);

                        Record[column.Name] = defaultValueKeyMatch.Value;
                    }
                    else
                    {
                        Record[column.Name] = value;
                    }
                }

                // Source columns already in Record keep the value loaded above; only columns that
                // are missing are copied in.
                if (FriendlyIDCalculator != null)
                {
                    foreach (var sourceColumnKey in FriendlyIDCalculator.SourceColumnKeys)
                    {
                        if (!Record.ContainsKey(sourceColumnKey) && record.TryGetValue(sourceColumnKey, out var value))
                            Record[sourceColumnKey] = value;
                    }
                }

                // Address parts are copied as strings even when they are not among the visible
                // fields, replacing any value set above.
                if (AddressBlockModels != null)
                {
                    foreach (var addressBlockModel in AddressBlockModels)
                    {
                        if (!string.IsNullOrEmpty(addressBlockModel.Address1ColumnName))
                        {
                            Record[addressBlockModel.Address1ColumnName] = record.GetSafeStringValue(addressBlockModel.Address1ColumnName);
                        }

                        if (!string.IsNullOrEmpty(addressBlockModel.Address2ColumnName))
                        {
                            Record[addressBlockModel.Address2ColumnName] = record.GetSafeStringValue(addressBlockModel.Address2ColumnName);
                        }

                        if (!string.IsNullOrEmpty(addressBlockModel.CityColumnName))
                        {
                            Record[addressBlockModel.CityColumnName] = record.GetSafeStringValue(addressBlockModel.CityColumnName);
                        }

                        if (!string.IsNullOrEmpty(addressBlockModel.StateColumnName))
                        {
                            Record[addressBlockModel.StateColumnName] = record.GetSafeStringValue(addressBlockModel.StateColumnName);
                        }

                        if (!string.IsNullOrEmpty(addressBlockModel.PostalCodeColumnName))
                        {
                            Record[addressBlockModel.PostalCodeColumnName] = record.GetSafeStringValue(addressBlockModel.PostalCodeColumnName);
                        }
                    }
                }
            }
            else
            {
                ErrorMessage = $"Record was not found.  Expected record with ID '{RecordID}'";
            }

            // The form counts as loaded only when Record holds a non-empty "_id". A missing record
            // leaves this false and sets ErrorMessage instead.
            IsRecordLoaded =
                !Record.IsNullOrEmpty()
                && Record.ContainsKey("_id")
                && Record.GetSafeStringValue("_id").Length > 0;
        }

        /// <summary>
        /// The field name must contain "Image", "Picture" or "Photo" in any case, and the value
        /// must be empty, a valid URI or Base64. For example, "ProfilePhoto" with no value
        /// qualifies.
        /// </summary>
        private bool IsImage(string fieldName)
        {
            var value = Record.GetSafeStringValue(fieldName);
            return fieldName.ContainsAny(StringComparison.InvariantCultureIgnoreCase, "Image", "Picture", "Photo")
                  && (value.IsNullOrEmpty() || value.IsValidUri() || value.IsBase64String());
        }

        /// <summary>
        /// The ID is compared as text with the text of the type's default, and an empty string is
        /// used when GetDefault returns null.
        /// </summary>
        private bool IsRecordIDEmpty(TDataListIdentifierType recordID)
        {
            var recordIDType = typeof(TDataListIdentifierType);
            var convertedEmptyValue = ((recordIDType.GetDefault() ?? string.Empty).ToString()); // Remember that strings are references

            return recordID == null || recordID.ToString() == convertedEmptyValue;
        }

        /// <summary>
        /// Raised by a text field's edit icon with the field's current text, display name and
        /// name. It opens the captured dialog, whose OnEdit result comes back through HandleOnEdit.
        /// </summary>
        private async Task ShowEditValuesDialog((string currentValues, string displayName, string fieldName) data)
        {
            try
            {
                await _addEditDialog.OpenDialog(data.currentValues, data.displayName, data.fieldName);
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex, "Sorry, we couldn't show the edit dialog because an error occurred!");
            }
        }

        /// <summary>
        /// Constant name this component reports through IDynamicComponent.
        /// </summary>
        public string Name => "EditOne";

        /// <summary>
        /// Neither property has a setter or initializer, so both stay null.
        /// </summary>
        public string Page { get; }
        public Type Component { get; }

        public IMenuItem MenuItem => null;
    }
}
