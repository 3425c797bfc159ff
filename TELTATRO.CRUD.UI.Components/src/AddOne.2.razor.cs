/*
 * A Blazor form component for entering and saving one new record in a data list. After the first
 * render it checks its parameters, reads the list's column definitions, arranges them into up to
 * four layout columns from a pipe-separated spec, drops fields the user's roles may not view, and
 * seeds the Record dictionary with nulls and DefaultValues. Each rendered input writes back
 * through UpdateModel, which stores the value in Record and revalidates every field. SaveRecord
 * validates again, raises the before-save events, upserts Record under a new GUID and then resets
 * the form. Failures from any stage go to HandleExceptionAsync, which sets the banner text or the
 * reload prompt.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TELTATRO.Blicks.Contracts;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.CRUD.UI.Components.EditFields;
using TELTATRO.CRUD.UI.Components.Model.Blocks;
using TELTATRO.CRUD.UI.Components.Model;
using TELTATRO.CRUD.UI.Components.Events;
using TELTATRO.CRUD.UI.Components.BlockComponents;
using TELTATRO.CRUD.Core.Compliance;
using Microsoft.Extensions.Options;
using TELTATRO.CRUD.UI.Components.Options;
using Syncfusion.Blazor.RichTextEditor;
using TELTATRO.Common.DynamicComponent;
using TELTATRO.CRUD.UI.Components.InputComponents;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Data.Core.Dictionaries;
using TELTATRO.CRUD.DataAccess.Exceptions;
using TELTATRO.CRUD.UI.Components.Validators;
using TELTATRO.Common.OtherExtensions;
using Microsoft.AspNetCore.Components.Authorization;
using System.Security.Claims;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.CRUD.UI.Components.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace TELTATRO.CRUD.UI.Components
{
    /// <summary>
    /// The component is also exposed as an IDynamicComponent, which is why it carries the Name,
    /// Page, Component and MenuItem members further down.
    /// </summary>
    public class AddOne<TDataListIdentifierType> : ComponentBase, IDynamicComponent
    {
        [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
        [Inject] private IEditFieldValidator EditFieldValidator { get; set; }
        [Inject] private IFieldDefinitionFactory FieldDefinitionFactory { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// DataListWrite is used only to upsert the finished record, and DataListQuery only to read
        /// the column definitions.
        /// </summary>
        [Inject] private IDataListWrite DataListWrite { get; set; }
        [Inject] private IDataListQuery DataListQuery { get; set; }

        [EditorRequired]
        [Parameter]
        public string DataStoreName { get; set; }

        [EditorRequired]
        [Parameter]
        public string DataListName { get; set; }

        /// <summary>
        /// When set, this list name is used both as the save target and for the container's CSS
        /// class. The schema is still read from DataListName.
        /// </summary>
        [Parameter]
        public string DataListNameForEdit { get; set; }

        /// <summary>
        /// Layout spec: layout columns are separated by "|", and each holds a field list that
        /// VisibleColumnParser splits. An entry written "[[AddressBlock]]" places an address block
        /// there. When the spec is empty, every schema column goes into one layout column.
        /// </summary>
        [Parameter]
        public string ShowDataColumnsInGridColumns { get; set; }

        [Parameter]
        public ColumnSecuritySpecification[] FieldSecuritySpecifications { get; set; }

        [Parameter]
        public EventCallback<BeforeDisplaySubmittedFormValidationErrorsEventArgs> BeforeDisplaySubmittedFormValidationErrors { get; set; }

        /// <summary>
        /// The regex splits on a pipe only when no ")" follows it before the next "(". A pipe
        /// inside parentheses therefore does not start a new layout column, so "A,B|C(x|y),D" gives
        /// "A,B" and "C(x|y),D". This is recomputed on every access.
        /// </summary>
        string[] FieldsByColumn => Regex.Split(ShowDataColumnsInGridColumns, "\\|(?![^(]*\\))");

        /// <summary>
        /// Copied into Record after the nulls are seeded, so a default overrides the seeded null. A
        /// key that matches no field adds an extra entry to Record.
        /// </summary>
        [Parameter]
        public IDictionary<string, object> DefaultValues { get; set; }

        [Parameter]
        public bool ShowCancel { get; set; }

        [Parameter]
        public EventCallback<RecordBeforeSaveEventArgs> RecordBeforeSave { get; set; }

        [Parameter]
        public EventCallback<RecordSavedEventArgs> RecordSaved { get; set; }

        [Parameter]
        public EventCallback<MouseEventArgs> Canceled { get; set; }

        [Parameter]
        public EventCallback<Exception> OnException { get; set; }

        [Parameter]
        public ToolbarItemModel[] WysiwygToolbarItems { get; set; }

        [Parameter]
        public AddressBlockModel[] AddressBlockModels { get; set; }

        /// <summary>
        /// When false, a hidden submit button that cancels its own click is rendered first in the
        /// form, so pressing Enter in a field does not submit.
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
        /// When set, its result is written to Record["FriendlyID"] after the before-save handlers
        /// run and just before the upsert. Handlers therefore never see it, and it replaces any
        /// value the user typed.
        /// </summary>
        [Parameter]
        public IFriendlyIDCalculator FriendlyIDCalculator { get; set; }

        /// <summary>
        /// Banner text shown above the form. It is only replaced by a later error, never cleared,
        /// so it stays visible after a later success.
        /// </summary>
        protected string Error { get; set; }

        /// <summary>
        /// CSS class on the outer div, so styles can tell an edit-list form from a plain one.
        /// </summary>
        private string _cssClassDataListName
        {
            get
            {
                if (!DataListNameForEdit.IsNullOrEmpty())
                {
                    return "datalistname-for-edit";
                }
                else
                {
                    return "datalistname";
                }
            }
        }

        /// <summary>
        /// Target list for the upsert: DataListNameForEdit when it has text, otherwise
        /// DataListName.
        /// </summary>
        private string _dataListName
        {
            get
            {
                if (!DataListNameForEdit.IsNullOrEmpty())
                {
                    return DataListNameForEdit;
                }
                else
                {
                    return DataListName;
                }
            }
        }

        /// <summary>
        /// Callback from the edit-values dialog. It receives a (field name, value) pair, writes it
        /// into Record with revalidation, and rerenders. Because the method is async void, its
        /// errors are routed to HandleExceptionAsync here rather than to the caller.
        /// </summary>
        private async void HandleOnAdd((string fieldName, string value) textField)
        {
            try
            {
                await UpdateModel(textField.fieldName, textField.value);
                StateHasChanged();
            }
            catch (Exception exception)
            {
                await HandleExceptionAsync(exception, "Sorry, we couldn't update data because an error occurred!");
            }
        }

        /// <summary>
        /// 32 hex characters from a GUID without dashes. Appended to element ids so that several
        /// instances on one page do not clash.
        /// </summary>
        public string ComponentID { get; private set; }

        /// <summary>
        /// One entry per layout column. Each holds that column's visible fields in display order:
        /// EditFieldModel items mixed with AddressBlockModel markers. Set by LoadColumns and read
        /// by rendering, validation and LoadFormData.
        /// </summary>
        protected List<IEnumerable<EditDataModel>> VisibleEditFieldsInGridColumns { get; set; }

        /// <summary>
        /// Maps an exception to what the user sees. A GeneralServiceException uses the service's
        /// friendly message, or its best relevant message when that is empty. A FriendlyException
        /// shows its own message. A CouldNotConnectException only turns on the reload prompt.
        /// Anything else shows the supplied fallback text and turns the prompt off. OnException
        /// then receives a new exception carrying the current Error text, with the original as its
        /// inner exception.
        /// </summary>
        private async Task HandleExceptionAsync(Exception ex, string error = "Sorry, we couldn't save the record because an error occurred!")
        {
            if (ex is GeneralServiceException serviceException)
            {
                Error = string.IsNullOrEmpty(serviceException.ServiceErrorResponse.FriendlyMessage)
                            ? serviceException.GetBestRelevantMessage()
                            : serviceException.ServiceErrorResponse.FriendlyMessage;
            }
            else if (ex is FriendlyException)
            {
                Error = ex.Message;
            }
            else if (ex is CouldNotConnectException)
            {
                // Error is left as it was, so the banner keeps any earlier message and the
                // OnException wrapper carries that earlier text, or null.
                ShowReloadError = true;
            }
            else
            {
                Error = error;
                ShowReloadError = false;
            }

            if (OnException.HasDelegate)
            {
                // Raised only when a handler is attached, and always after Error is updated, so
                // the wrapper message matches the banner.
                await OnException.InvokeAsync(new Exception(Error, ex));
            }

            StateHasChanged();
        }

        protected override void OnInitialized()
        {
            // Guid "N"-style text, for example "3f2b…" with 32 characters and no hyphens.
            ComponentID = Guid.NewGuid().ToString().Replace("-", "");
            // The EditContext is built over the Record dictionary as it is at this point. Field
            // CSS classes come from MyFieldCssClassProvider and are read back in
            // GetValidationCssClass.
            editContext = new EditContext(Record);
            editContext.SetFieldCssClassProvider(new MyFieldCssClassProvider());
        }

        /// <summary>
        /// Parameter checks and loading happen only once, after the first render. That first render
        /// shows just the empty container, because Record is still empty and the form is gated on
        /// it.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                var isValid = await ValidateComponentParameters();
                if (isValid)
                {
                    await LoadContent();
                }
            }
        }

        /// <summary>
        /// Returns false after reporting the problem through HandleExceptionAsync, and LoadContent
        /// is then skipped. It checks for a store and list name, at most four layout columns, and
        /// no repeated field name across all layout columns together. Address-block markers are
        /// excluded from the repeat check, so they may appear more than once.
        /// </summary>
        private async Task<bool> ValidateComponentParameters()
        {
            try
            {
                if (DataStoreName.IsNullOrEmpty())
                {
                    throw new ArgumentNullException(nameof(DataStoreName));
                }

                if (DataListName.IsNullOrEmpty())
                {
                    throw new ArgumentNullException(nameof(DataListName));
                }

                if (!ShowDataColumnsInGridColumns.IsNullOrEmpty())
                {
                    // For example "A|B|C|D|E" splits into 5 layout columns and is rejected. A pipe
                    // inside parentheses does not count.
                    if (FieldsByColumn.Length > 4)
                    {
                        throw new ArgumentException("AddOne component doesn't support grid layout with more than 4 columns", nameof(ShowDataColumnsInGridColumns));
                    }

                    // All layout columns are flattened into one array, so the uniqueness test
                    // spans the whole form, not each layout column alone. This also guards the
                    // ToDictionary call in LoadFormData against duplicate keys.
                    var builderParamToArray = FieldsByColumn.Select(x => VisibleColumnParser.SplitByColumnSeparator(x))
                        .SelectMany(c => c).Where(x => x != "[[AddressBlock]]").ToArray();

                    if (builderParamToArray.Distinct().Count() != builderParamToArray.Length)
                    {
                        throw new ArgumentException("Column Names must be unique in each layout column separated by |", nameof(ShowDataColumnsInGridColumns));
                    }
                }
                return true;
            }
            catch (Exception exception)
            {
                await HandleExceptionAsync(exception, "Sorry, we couldn't show the form because an error occurred!");
                return false;
            }
        }

        /// <summary>
        /// Reloads the current page with a full browser navigation instead of client-side routing.
        /// This is the action behind the "refresh" link in the connection error prompt.
        /// </summary>
        private void HandleRefresh()
        {
            NavigationManager.NavigateTo(NavigationManager.Uri, forceLoad: true);
        }

        /// <summary>
        /// Forwards the Cancel click. The form itself is not reset here.
        /// </summary>
        private async Task HandleCancelClicked(MouseEventArgs args)
        {
            await Canceled.InvokeAsync();
        }

        /// <summary>
        /// Public so a parent can trigger a save directly; it is also the form's submit handler.
        /// The finally block hides the spinner on every exit, including the early returns for
        /// invalid input and cancellation.
        /// </summary>
        public async Task SaveRecord()
        {
            try
            {
                ShowSpinner = true;
                SpinnerText = "Saving...";
                StateHasChanged();

                // A new GUID is made on each attempt. A failed save followed by a retry therefore
                // sends a different id.
                var newID = Guid.NewGuid();
                var id = newID.ToString();

                // The id goes into Record before validation, so the validation-error, before-save
                // and saved events all see the same "_id" that the upsert uses as its key.
                Record["_id"] = id;

                // Manual check of validation errors before running form validation to get error counts in one attempt
                var errors = GetFieldValidationErrors().ToList();
                // Parents receive the full error list before it is shown. The list is already
                // materialized, so they read the same list DisplayValidationErrors shows.
                if (BeforeDisplaySubmittedFormValidationErrors.HasDelegate)
                {
                    await BeforeDisplaySubmittedFormValidationErrors.InvokeAsync(
                        new BeforeDisplaySubmittedFormValidationErrorsEventArgs(id, true, Record, errors));
                }
                // Shows the errors and sets IsFormValid; a single pass yields every field's error
                // at once.
                DisplayValidationErrors(errors);

                // Stops before any before-save event when a field fails.
                if (!IsFormValid) return;

                // The second argument marks this as a new record. A handler may set Cancelled on
                // these args to stop the save.
                RecordBeforeSaveEventArgs beforeSaveEventArgs = new(id, true, Record);
                await RecordBeforeSave.InvokeAsync(beforeSaveEventArgs);
                // A cancelled save also raises Canceled, as if the user had pressed the Cancel
                // button.
                if (beforeSaveEventArgs.Cancelled)
                {
                    await Canceled.InvokeAsync();
                    return;
                }

                if (FriendlyIDCalculator != null)
                {
                    Record["FriendlyID"] = FriendlyIDCalculator.CalculateFriendlyID(Record);
                }

                // Written under the store, the edit-or-plain list name and the new GUID. Record is
                // passed as it is, holding nulls for untouched fields.
                await DataListWrite.Upsert(new DataListItemKey(DataStoreName, _dataListName, newID), Record);

                // RecordSaved receives the same dictionary that LoadFormData replaces next. A
                // handler that keeps the reference still holds the saved values.
                await RecordSaved.InvokeAsync(new RecordSavedEventArgs(id, true, Record));

                // Clears the form for the next entry by building a fresh Record from the field
                // layout and defaults.
                LoadFormData();
            }
            catch (CouldNotConnectException)
            {
                // A connection failure during a save becomes a FriendlyException, so its text
                // shows in the banner instead of the reload prompt that HandleExceptionAsync gives
                // a raw CouldNotConnectException.
                await HandleExceptionAsync(new FriendlyException("Could not save record due to a network or server problem.  Please check your connection and try again after a few minutes"),
                    "Sorry, we couldn't save the record because an error occurred!");
                return;
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex, "Sorry, we couldn't save the record because an error occurred! Please validate the input and try again!");
                return;
            }
            finally
            {
                // Reached on every path out of the try, so the spinner is never left on after a
                // save attempt.
                ShowSpinner = false;
                SpinnerText = string.Empty;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Bound to the form's OnSubmit rather than OnValidSubmit, so the save always runs and
        /// SaveRecord applies its own validation.
        /// </summary>
        private async Task HandleValidSubmit(EditContext context)
        {
            await SaveRecord();
        }

        private IEnumerable<(string ColumnName, IEnumerable<string> ValidationErrors)> GetFieldValidationErrors()
        {
            List<(string ColumnName, IEnumerable<string> ValidationErrors)> validationResult = new List<(string ColumnName, IEnumerable<string> ValidationErrors)>();

            // Reads the security-filtered layout, so a field the user cannot see is never
            // validated.
            var allVisibleFields = VisibleEditFieldsInGridColumns.SelectMany(x => x).OfType<EditFieldModel>().Where(q => !q.IsAutoGenerated);
            foreach (EditFieldModel field in allVisibleFields)
            {
                (bool isValid, string message) = EditFieldValidator.IsValid(field, Record.GetSafeStringValue(field.Name));
                if (!isValid)
                {
                    validationResult.Add((field.Name, new List<string>() { message }));
                }
            }

            return validationResult;
        }

        /// <summary>
        /// Replaces all errors shown by CustomValidator, and sets IsFormValid to true only when the
        /// list is empty.
        /// </summary>
        private void DisplayValidationErrors(IEnumerable<(string ColumnName, IEnumerable<string> ValidationErrors)> fieldErrors)
        {
            CustomValidator.ClearErrors();
            if (fieldErrors.Any())
            {
                CustomValidator.DisplayErrors(fieldErrors.ToArray());
            }

            // Drives the "disabled" class on the Save button. Because this runs after every
            // change, the class follows the latest edit.
            IsFormValid = !fieldErrors.Any();
        }

        /// <summary>
        /// Shared write path for every input. It stores the raw value under the field name, then
        /// revalidates the whole form, not just this field. It returns a completed task so it fits
        /// the EventCallback lambdas.
        /// </summary>
        private Task UpdateModel(string fieldName, object value)
        {
            Record[fieldName] = value;
            DisplayValidationErrors(GetFieldValidationErrors());
            return Task.CompletedTask;
        }

        public string Name { get { return "AddOne"; } }

        /// <summary>
        /// Spinner wraps the column load and the form seeding. Any failure goes to the banner, with
        /// the message and the inner exception's message on separate lines.
        /// </summary>
        private async Task LoadContent()
        {
            ShowSpinner = true;
            SpinnerText = "Loading...";
            StateHasChanged();

            try
            {
                await LoadColumns();
                LoadFormData();
            }
            catch (Exception exception)
            {
                // With no inner exception the second line is empty, for example "Timeout" followed
                // by a newline.
                await HandleExceptionAsync(exception, exception.Message + Environment.NewLine + exception.InnerException?.Message);
            }

            // Placed after the catch, so the spinner clears whether loading succeeded or failed.
            ShowSpinner = false;
            SpinnerText = string.Empty;
            StateHasChanged();
        }

        private void LoadFormData()
        {
            // ToDictionary throws on a repeated field name. The uniqueness check in
            // ValidateComponentParameters prevents that when a layout spec is given.
            var record = VisibleEditFieldsInGridColumns
                    .SelectMany(x => x)
                    .OfType<EditFieldModel>()
                    .ToDictionary(kv => kv.Name,
                        kv => (object)null);

            Record = record;

            // Address columns are not EditFieldModel items, so without these entries Record would
            // have no keys for them. Empty column names in a model are skipped.
            if (AddressBlockModels != null)
            {
                foreach (var addressBlockModel in AddressBlockModels)
                {
                    if (!string.IsNullOrEmpty(addressBlockModel.Address1ColumnName))
                    {
                        Record[addressBlockModel.Address1ColumnName] = null;
                    }

                    if (!string.IsNullOrEmpty(addressBlockModel.Address2ColumnName))
                    {
                        Record[addressBlockModel.Address2ColumnName] = null;
                    }

                    if (!string.IsNullOrEmpty(addressBlockModel.CityColumnName))
                    {
                        Record[addressBlockModel.CityColumnName] = null;
                    }

                    if (!string.IsNullOrEmpty(addressBlockModel.StateColumnName))
                    {
                        Record[addressBlockModel.StateColumnName] = null;
                    }

                    if (!string.IsNullOrEmpty(addressBlockModel.PostalCodeColumnName))
                    {
                        Record[addressBlockModel.PostalCodeColumnName] = null;
                    }
                }
            }

            // OrEmpty lets a null DefaultValues act as no defaults.
            foreach (var field in DefaultValues.OrEmpty())
            {
                Record[field.Key] = field.Value;
            }
        }

        /// <summary>
        /// Fills VisibleEditFieldsInGridColumns with one security-filtered list per layout column.
        /// It throws when neither branch produced any requested field.
        /// </summary>
        private async Task LoadColumns()
        {
            VisibleEditFieldsInGridColumns = new List<IEnumerable<EditDataModel>>();

            var allRequestedEditFields = new List<EditDataModel>();

            // The schema is always read from DataListName, even when DataListNameForEdit is the
            // save target.
            var columnDefinitions = await DataListQuery.GetColumnDefinitions(DataStoreName, DataListName);

            // With no layout spec, every schema column becomes a field in a single layout column,
            // in the schema's own order.
            if (ShowDataColumnsInGridColumns.IsNullOrEmpty())
            {
                allRequestedEditFields.AddRange(columnDefinitions.Select(x => new EditFieldModel(x, FieldDefinitionFactory.Create(x))));
                VisibleEditFieldsInGridColumns.Add(await FilterFieldsBySecurityRules(allRequestedEditFields));
            }
            else
            {
                foreach (var columnString in FieldsByColumn)
                {
                    // Bracketed tokens are dropped here, so editFieldDefinitions lines up one to
                    // one, in order, with the non-bracketed tokens of this layout column.
                    var editFieldDefinitions = VisibleColumnParser.SplitByColumnSeparator(columnString)
                           .Where(x => !x.StartsWith("[[") && !x.EndsWith("]]"))
                           .Select(x => FieldDefinitionFactory.Create(x, columnDefinitions)).ToArray();

                    // The join keeps only requested names that exist in the schema and drops
                    // unknown ones silently. The join yields schema order, so the OrderBy puts
                    // fields back in requested order: a spec of "C,A" gives C before A.
                    List<EditDataModel> fields = columnDefinitions.Join(editFieldDefinitions,
                                columnDefinition => columnDefinition.Name,
                                fieldDefinition => fieldDefinition.Name,
                                (columnDefinition, fieldDefinition) => new { columnDefinition, fieldDefinition })
                                .OrderBy(c => Array.FindIndex(editFieldDefinitions, s => c.fieldDefinition.Name == s.Name))
                                .Select(c => (EditDataModel)new EditFieldModel(c.columnDefinition, c.fieldDefinition))
                                .ToList();

                    // Re-split to keep the bracketed tokens, which are needed to find where
                    // address blocks go.
                    var builderParam = VisibleColumnParser.SplitByColumnSeparator(columnString);

                    // Markers are ignored when no AddressBlockModels are supplied, and then the
                    // layout column holds only the matched fields.
                    if (builderParam.Any(x => x == "[[AddressBlock]]") && AddressBlockModels != null)
                    {
                        var definitionIndex = 0;
                        // Mirrors the fields list with markers left in: a bracketed token is kept
                        // only if it is "[[AddressBlock]]", and a plain token only if its field
                        // exists in the schema. definitionIndex walks editFieldDefinitions in step
                        // with the plain tokens. For "Name,[[AddressBlock]],Fax,Phone" with no Fax
                        // column, the result is [Name, marker, Phone].
                        var index = builderParam.Where(x => (x.StartsWith("[[") || x.EndsWith("]]"))
                                ? x == "[[AddressBlock]]"
                                : columnDefinitions.Any(c => c.Name == editFieldDefinitions[definitionIndex++].Name)).ToList();
                        // This loop starts from the first AddressBlockModel in every layout
                        // column. Rendering, however, picks models with a counter that runs across
                        // all layout columns.
                        var lastIndex = 0;
                        foreach (var item in AddressBlockModels)
                        {
                            // Finds the next marker at or after lastIndex. In the example above i
                            // = 1, so fields [Name, Phone] becomes [Name, block, Phone].
                            var i = index.IndexOf("[[AddressBlock]]", lastIndex);

                            // When models outnumber the markers in this layout column, IndexOf
                            // returns -1 and the extra models are not inserted here. When markers
                            // outnumber the models, the extra markers get nothing.
                            if (i >= 0)
                            {
                                // Each insertion adds one element before later positions in both
                                // lists, so the marker positions still found in the index list
                                // stay valid for fields. A second marker at index 3 lands at 3
                                // after the first is inserted.
                                fields.Insert(i, (AddressBlockModel)item);
                                lastIndex = i + 1;
                            }
                        }
                    }
                    // Collected before the security filter, so the emptiness check below counts
                    // fields the user may not be allowed to see. Inserted address blocks count
                    // too.
                    allRequestedEditFields.AddRange(fields);

                    VisibleEditFieldsInGridColumns.Add(await FilterFieldsBySecurityRules(fields));
                }
            }

            // Fires only when nothing requested matched the schema, for example a spec naming only
            // misspelled columns and no address block.
            if (allRequestedEditFields.IsNullOrEmpty())
            {
                throw new Exception("Columns specified couldn't match any column in the datalist schema");
            }
        }

        /// <summary>
        /// Only specifications with at least one viewing role take part. When there are none, the
        /// fields are returned as given and the authentication state is never read.
        /// </summary>
        private async Task<IEnumerable<EditDataModel>> FilterFieldsBySecurityRules(IEnumerable<EditDataModel> fields)
        {
            var columnSecuritySpecifications = FieldSecuritySpecifications.OrEmpty().Where(q => q.RolesWithViewRights.OrEmpty().Any());
            if (columnSecuritySpecifications.Any())
            {
                var currentUser = await GetCurrentUser();
                // A field is kept when it is not an EditFieldModel (address blocks always pass),
                // when no specification names its column, or when the user is in any of the first
                // matching specification's roles. Order is preserved, and the result is an array.
                return fields.Select(col => new { col, editFieldModel = col as EditFieldModel })
                    .Select(c => new { c, columnSecuritySpecification = c.editFieldModel == null ? null : columnSecuritySpecifications.FirstOrDefault(q => q.ColumnName == c.editFieldModel.Name) })
                    .Where(c => c.columnSecuritySpecification == null || c.columnSecuritySpecification.RolesWithViewRights.Any(q => currentUser.IsInRole(q)))
                    .Select(c => c.c.col)
                    .ToArray();
            }
            else
            {
                return fields;
            }
        }

        private async Task<ClaimsPrincipal> GetCurrentUser()
        {
            var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
            return authState.User;
        }

        /// <summary>
        /// Reads the CSS class the EditContext's provider gives for this field, so inputs can show
        /// their validation state.
        /// </summary>
        private string GetValidationCssClass(string columnName)
        {
            var fieldIdentifier = editContext.Field(columnName);

            return editContext.FieldCssClass(in fieldIdentifier);
        }

        /// <summary>
        /// A field is treated as an image when its name contains Image, Picture or Photo in any
        /// casing, so "ProfilePhotoUrl" qualifies.
        /// </summary>
        bool IsImage(string fieldName)
        {
            return fieldName.ContainsAny(StringComparison.InvariantCultureIgnoreCase, "Image", "Picture", "Photo");
        }

        /// <summary>
        /// Captured from each rendered text field's dialog. Every text field renders its own dialog
        /// into this one field, so after a render it holds the last one rendered.
        /// </summary>
        private AddEditFieldValueDialog _addEditDialog;

        /// <summary>
        /// Opens the captured dialog with the list name, column name and current value from the
        /// text field's edit icon. Errors go to the banner.
        /// </summary>
        private async Task ShowEditValuesDialog((string dataListName, string columnName, string value) data)
        {
            try
            {
                await _addEditDialog.OpenDialog(data.dataListName, data.columnName, data.value);
            }
            catch (Exception exception)
            {
                await HandleExceptionAsync(exception, "Sorry, we couldn't show the edit dialog because an error occurred!");
            }
        }

        public string Page { get; }

        public Type Component { get; }

        /// <summary>
        /// Always null for this component.
        /// </summary>
        public Common.Navigation.IMenuItem MenuItem { get { return null; } }

        /// <summary>
        /// Hand-written render tree. The sequence numbers are fixed constants per call site so
        /// Blazor's diffing can match elements between renders; they must stay unique within each
        /// builder and should not change between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The outer div is always rendered, even before loading finishes, and holds the
            // spinner and any error banner.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container-fluid b3-addone-editone " + _cssClassDataListName + " p-2");
            builder.AddAttribute(2, "data-test-id", "add-one");
            builder.AddAttribute(3, "style", "min-width:200px");
            builder.AddAttribute(4, "id", "div_addone_container");

            builder.OpenComponent<Spinner>(6);
            builder.AddAttribute(7, "Show", ShowSpinner);
            builder.AddAttribute(8, "Text", SpinnerText);
            builder.CloseComponent();

            // Set only by a raw CouldNotConnectException. It shows a link that reloads the whole
            // page through HandleRefresh.
            if (ShowReloadError)
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "px-0 m-2 row error text-danger");
                builder.AddContent(13, " Could not connect to the server.  Please ");
                builder.OpenElement(14, "a");
                builder.AddAttribute(15, "class", "px-1");
                builder.AddAttribute(16, "href", "#");
                builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleRefresh));
                builder.AddContent(18, "refresh");
                builder.CloseElement();
                builder.AddContent(19, " to try again");
                builder.CloseElement();
            }

            if (!Error.IsNullOrEmpty())
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "px-0 m-2 row error text-danger");
                builder.AddContent(24, Error);
                builder.CloseElement();
            }

            // The form appears only once LoadFormData has filled Record. Before that, or when
            // loading fails before seeding, only the spinner and banners show.
            if (!Record.IsNullOrEmpty())
            {
                builder.OpenComponent<EditForm>(27);
                builder.AddAttribute(28, "EditContext", editContext);
                builder.AddAttribute(29, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
                // Turns off the browser's own constraint checks, so every validation message comes
                // from CustomValidator.
                builder.AddAttribute(30, "novalidate", true);
                builder.AddAttribute(31, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                {
                    if (!AllowFormSubmissionOnEnter)
                    {
                        // Implicit submission on Enter uses the form's first submit button. This
                        // hidden one cancels its own click, so Enter does nothing while the
                        // visible Save button still works.
                        formBuilder.AddMarkupContent(33, "<button type=\"submit\" onclick=\"return false;\" style=\"display:none;\"></button>");
                    }

                    formBuilder.OpenComponent<CustomValidator>(35);
                    // Captures the validator that DisplayValidationErrors writes errors into.
                    formBuilder.AddComponentReferenceCapture(36, value => CustomValidator = (CustomValidator)value);
                    formBuilder.CloseComponent();

                    formBuilder.OpenElement(38, "div");
                    formBuilder.AddContent(40, BeforeFormFieldsBeforeCommandButtonsTemplate);
                    formBuilder.CloseElement();

                    formBuilder.OpenElement(43, "div");
                    formBuilder.AddAttribute(44, "class", "row");

                    int addressBlockIndex = 0;
                    // One Bootstrap col-md div per layout column, with a 300px minimum width. The
                    // null-conditional count renders none before LoadColumns runs.
                    for (int columnIndex = 0; columnIndex < VisibleEditFieldsInGridColumns?.Count; columnIndex++)
                    {
                        formBuilder.OpenElement(48, "div");
                        formBuilder.AddAttribute(49, "class", "col-md");
                        formBuilder.AddAttribute(50, "style", "min-width: 300px");
                        formBuilder.AddAttribute(51, "id", "form-column_" + columnIndex.ToString());

                        if (VisibleEditFieldsInGridColumns[columnIndex] != null)
                        {
                            foreach (var field in VisibleEditFieldsInGridColumns[columnIndex])
                            {
                                // Address blocks take models in order from a counter shared across
                                // all layout columns, so the Nth marker rendered on the form shows
                                // AddressBlockModels[N]. A marker beyond the end of the array
                                // renders nothing.
                                if (field is AddressBlockModel && AddressBlockModels != null && AddressBlockModels.Length > addressBlockIndex)
                                {
                                    formBuilder.OpenComponent<AddressBlock>(54);
                                    // Prefixing the block number keeps ids distinct when several
                                    // blocks render in one instance.
                                    formBuilder.AddAttribute(55, "ComponentID", addressBlockIndex.ToString() + "-" + ComponentID);
                                    formBuilder.AddAttribute(56, "AddressBlockModel", AddressBlockModels[addressBlockIndex]);
                                    formBuilder.AddAttribute(57, "Record", Record);
                                    formBuilder.AddAttribute(58, "ValueChanged", EventCallback.Factory.Create<(string, object)>(this, x => UpdateModel(x.Item1, x.Item2)));
                                    formBuilder.CloseComponent();
                                    addressBlockIndex++;
                                }

                                if (field is EditFieldModel editField)
                                {
                                    if (editField.IsAutoGenerated)
                                    {
                                        formBuilder.OpenElement(61, "input");
                                        formBuilder.AddAttribute(62, "type", "hidden");
                                        formBuilder.AddAttribute(63, "name", editField.Name);
                                        formBuilder.AddAttribute(64, "id", "row_" + editField.SimplifiedName + "-" + ComponentID);
                                        formBuilder.AddAttribute(65, "value", Record[editField.Name]);
                                        formBuilder.AddAttribute(66, "class", "form-control");
                                        formBuilder.CloseElement();
                                    }
                                    else
                                    {
                                        // The label's "for" uses this id, so it must match the ID
                                        // passed to the chosen input component.
                                        var inputID = "data_" + editField.SimplifiedName + "-" + ComponentID;

                                        formBuilder.OpenElement(69, "div");
                                        formBuilder.AddAttribute(70, "class", "form-group addone-row");
                                        formBuilder.AddAttribute(71, "id", "row_" + editField.SimplifiedName + "-" + ComponentID);

                                        // Booleans come first and render without the separate
                                        // label, because BoolField shows its own text. Every other
                                        // type gets the bold label below.
                                        if (editField.Type.IsBoolean())
                                        {
                                            formBuilder.OpenComponent<BoolField>(74);
                                            formBuilder.AddAttribute(75, "Value", Record[editField.Name]);
                                            formBuilder.AddAttribute(76, "Text", editField.DisplayName);
                                            formBuilder.AddAttribute(77, "ID", inputID);
                                            formBuilder.AddAttribute(78, "IsDisabled", editField.FieldDefinition.IsReadonly);
                                            formBuilder.AddAttribute(79, "ValueChanged", EventCallback.Factory.Create<bool?>(this, newValue => UpdateModel(editField.Name, newValue)));
                                            formBuilder.CloseComponent();
                                        }
                                        else
                                        {
                                            formBuilder.OpenElement(82, "label");
                                            formBuilder.AddAttribute(83, "class", "font-weight-bold");
                                            formBuilder.AddAttribute(84, "for", inputID);
                                            // The FriendlyID column's label can be renamed by a
                                            // parameter. All other fields use their display name.
                                            formBuilder.AddContent(86, editField.Name == "FriendlyID" && !string.IsNullOrEmpty(FriendlyIDDisplayNameOverride) ? FriendlyIDDisplayNameOverride : editField.DisplayName);
                                            formBuilder.CloseElement();

                                            // The input component is chosen by the first check
                                            // that matches, in this order: date, defined list,
                                            // foreign key, image-named, currency, number, text,
                                            // text area, rich text. An image-named field with a
                                            // text definition therefore renders ImageControl. A
                                            // field matching none of these gets a label only.
                                            if (editField.Type.IsDateTime() || editField.Type.IsLocalDate())
                                            {
                                                formBuilder.OpenComponent<DateField>(90);
                                                formBuilder.AddAttribute(91, "ID", inputID);
                                                formBuilder.AddAttribute(92, "Value", Record[editField.Name]);
                                                formBuilder.AddAttribute(93, "IsRequired", editField.IsRequired);
                                                formBuilder.AddAttribute(94, "IsReadonly", editField.FieldDefinition.IsReadonly);
                                                formBuilder.AddAttribute(95, "ValidationCssClasses", GetValidationCssClass(editField.Name));
                                                formBuilder.AddAttribute(96, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, newValue => UpdateModel(editField.Name, newValue)));
                                                formBuilder.AddAttribute(97, "OnException", EventCallback.Factory.Create<Exception>(this, ex => HandleExceptionAsync(ex, "Sorry, we couldn't save the record because an error occurred!")));
                                                formBuilder.CloseComponent();
                                                formBuilder.OpenComponent<FieldValidationMessage>(99);
                                                formBuilder.AddAttribute(100, "For", editField.Name);
                                                formBuilder.CloseComponent();
                                            }
                                            else if (editField.IsDefinedListType)
                                            {
                                                // A defined-list column whose name contains "_CSV"
                                                // gets a multi-select that stores its selection as
                                                // one string. Any other defined-list column gets a
                                                // single-value dropdown. Both derive the list type
                                                // from the column name.
                                                if (editField.Name.Contains("_CSV"))
                                                {
                                                    formBuilder.OpenComponent<global::TELTATRO.UI.Components.DefinedListMultiSelectSF>(103);
                                                    formBuilder.AddAttribute(104, "ID", $"data_{editField.SimplifiedName}-{ComponentID}");
                                                    formBuilder.AddAttribute(105, "DataStoreName", DataStoreName);
                                                    formBuilder.AddAttribute(106, "DefinedListType", ColumnDefinitionExtensions.GetDefinedListTypeFromColumnName(editField.Name));
                                                    formBuilder.AddAttribute(107, "Value", Record.GetSafeStringValue(editField.Name));
                                                    formBuilder.AddAttribute(108, "PlaceHolderText", editField.FieldDefinition.PlaceholderText);
                                                    formBuilder.AddAttribute(109, "ValidationCssClasses", GetValidationCssClass(editField.Name));
                                                    formBuilder.AddAttribute(110, "ValueChanged", EventCallback.Factory.Create<string>(this, newItem => UpdateModel(editField.Name, newItem)));
                                                    formBuilder.AddAttribute(111, "OnException", EventCallback.Factory.Create<Exception>(this, ex => HandleExceptionAsync(ex, "Sorry, we couldn't save the record because an error occurred!")));
                                                    formBuilder.CloseComponent();
                                                    formBuilder.OpenComponent<FieldValidationMessage>(113);
                                                    formBuilder.AddAttribute(114, "For", editField.Name);
                                                    formBuilder.CloseComponent();
                                                }
                                                else
                                                {
                                                    formBuilder.OpenComponent<global::TELTATRO.UI.Components.DefinedListDropDownSF>(117);
                                                    formBuilder.AddAttribute(118, "ID", inputID);
                                                    formBuilder.AddAttribute(119, "DataStoreName", DataStoreName);
                                                    formBuilder.AddAttribute(120, "DefinedListType", ColumnDefinitionExtensions.GetDefinedListTypeFromColumnName(editField.Name));
                                                    formBuilder.AddAttribute(121, "Value", Record.GetSafeStringValue(editField.Name));
                                                    formBuilder.AddAttribute(122, "IsRequired", editField.IsRequired);
                                                    formBuilder.AddAttribute(123, "PlaceHolderText", editField.FieldDefinition.PlaceholderText);
                                                    formBuilder.AddAttribute(124, "ValueChanged", EventCallback.Factory.Create<string>(this, newItem => UpdateModel(editField.Name, newItem)));
                                                    formBuilder.CloseComponent();
                                                    formBuilder.OpenComponent<FieldValidationMessage>(126);
                                                    formBuilder.AddAttribute(127, "For", editField.Name);
                                                    formBuilder.CloseComponent();
                                                }
                                            }
                                            else if (editField.IsForeignKey)
                                            {
                                                formBuilder.OpenComponent<ForeignKeySelectField>(130);
                                                formBuilder.AddAttribute(131, "ID", inputID);
                                                formBuilder.AddAttribute(132, "Value", Record[editField.Name]);
                                                formBuilder.AddAttribute(133, "ForeignKey", editField.Name);
                                                formBuilder.AddAttribute(134, "DataStoreName", DataStoreName);
                                                formBuilder.AddAttribute(135, "DataListName", DataListName);
                                                formBuilder.AddAttribute(136, "IsRequired", editField.IsRequired);
                                                formBuilder.AddAttribute(137, "IsDisabled", editField.FieldDefinition.IsReadonly);
                                                formBuilder.AddAttribute(138, "ValidationCssClasses", GetValidationCssClass(editField.Name));
                                                // A foreign-key selection stores the chosen item's
                                                // FriendlyID in Record, not the item itself.
                                                formBuilder.AddAttribute(139, "SelectedItemChanged", EventCallback.Factory.Create<InputComponents.Model.SelectListItem>(this, newItem => UpdateModel(editField.Name, newItem.FriendlyID)));
                                                formBuilder.AddAttribute(140, "OnException", EventCallback.Factory.Create<Exception>(this, ex => HandleExceptionAsync(ex, "Sorry, we couldn't save the record because an error occurred!")));
                                                formBuilder.CloseComponent();
                                                formBuilder.OpenComponent<FieldValidationMessage>(142);
                                                formBuilder.AddAttribute(143, "For", editField.Name);
                                                formBuilder.CloseComponent();
                                            }
                                            else if (IsImage(editField.Name))
                                            {
                                                formBuilder.OpenComponent<ImageControl>(146);
                                                formBuilder.AddAttribute(147, "ID", inputID);
                                                formBuilder.AddAttribute(148, "Value", Record[editField.Name]);
                                                formBuilder.AddAttribute(149, "IsRequired", editField.IsRequired);
                                                formBuilder.AddAttribute(150, "ValueChanged", EventCallback.Factory.Create<string>(this, newValue => UpdateModel(editField.Name, newValue)));
                                                formBuilder.CloseComponent();
                                                formBuilder.OpenComponent<FieldValidationMessage>(152);
                                                formBuilder.AddAttribute(153, "For", editField.Name);
                                                formBuilder.CloseComponent();
                                            }
                                            else if (editField.FieldDefinition is CurrencyFieldDefinition currencyDefinition)
                                            {
                                                formBuilder.OpenComponent<CurrencyField>(156);
                                                formBuilder.AddAttribute(157, "ID", inputID);
                                                formBuilder.AddAttribute(158, "Value", Record[editField.Name]);
                                                formBuilder.AddAttribute(159, "Min", currencyDefinition.MinValue);
                                                formBuilder.AddAttribute(160, "Max", currencyDefinition.MaxValue);
                                                formBuilder.AddAttribute(161, "Step", currencyDefinition.Step);
                                                formBuilder.AddAttribute(162, "CurrencySymbol", currencyDefinition.CurrencySymbol);
                                                formBuilder.AddAttribute(163, "IsRequired", editField.IsRequired);
                                                formBuilder.AddAttribute(164, "IsReadonly", editField.FieldDefinition.IsReadonly);
                                                formBuilder.AddAttribute(165, "Placeholder", editField.FieldDefinition.PlaceholderText);
                                                formBuilder.AddAttribute(166, "ValidationCssClasses", GetValidationCssClass(editField.Name));
                                                formBuilder.AddAttribute(167, "ValueChanged", EventCallback.Factory.Create<object>(this, newValue => UpdateModel(editField.Name, newValue)));
                                                formBuilder.CloseComponent();
                                                formBuilder.OpenComponent<FieldValidationMessage>(169);
                                                formBuilder.AddAttribute(170, "For", editField.Name);
                                                formBuilder.CloseComponent();
                                            }
                                            else if (editField.FieldDefinition is NumberFieldDefinition numberDefinition)
                                            {
                                                formBuilder.OpenComponent<NumberField>(173);
                                                formBuilder.AddAttribute(174, "ID", inputID);
                                                formBuilder.AddAttribute(175, "HtmlInputType", numberDefinition.InputType);
                                                formBuilder.AddAttribute(176, "Value", Record[editField.Name]);
                                                formBuilder.AddAttribute(177, "Min", numberDefinition.MinValue);
                                                formBuilder.AddAttribute(178, "Max", numberDefinition.MaxValue);
                                                formBuilder.AddAttribute(179, "Step", numberDefinition.Step);
                                                formBuilder.AddAttribute(180, "IsRequired", editField.IsRequired);
                                                formBuilder.AddAttribute(181, "IsReadonly", editField.FieldDefinition.IsReadonly);
                                                formBuilder.AddAttribute(182, "Placeholder", editField.FieldDefinition.PlaceholderText);
                                                formBuilder.AddAttribute(183, "ValidationCssClasses", GetValidationCssClass(editField.Name));
                                                formBuilder.AddAttribute(184, "ValueChanged", EventCallback.Factory.Create<object>(this, newValue => UpdateModel(editField.Name, newValue)));
                                                formBuilder.CloseComponent();
                                                formBuilder.OpenComponent<FieldValidationMessage>(186);
                                                formBuilder.AddAttribute(187, "For", editField.Name);
                                                formBuilder.CloseComponent();
                                            }
                                            else if (editField.FieldDefinition is TextFieldDefinition textDefinition)
                                            {
                                                formBuilder.OpenComponent<TextField>(190);
                                                formBuilder.AddAttribute(191, "ID", inputID);
                                                formBuilder.AddAttribute(192, "HtmlInputType", textDefinition.InputType);
                                                formBuilder.AddAttribute(193, "Value", Record[editField.Name]);
                                                formBuilder.AddAttribute(194, "IsRequired", editField.IsRequired);
                                                formBuilder.AddAttribute(195, "IsReadonly", editField.FieldDefinition.IsReadonly);
                                                formBuilder.AddAttribute(196, "MinLength", (decimal?)textDefinition.MinLength);
                                                formBuilder.AddAttribute(197, "MaxLength", (decimal?)textDefinition.MaxLength);
                                                formBuilder.AddAttribute(198, "Pattern", textDefinition.RegexPattern);
                                                formBuilder.AddAttribute(199, "Placeholder", editField.FieldDefinition.PlaceholderText);
                                                formBuilder.AddAttribute(200, "ValidationCssClasses", GetValidationCssClass(editField.Name));
                                                formBuilder.AddAttribute(201, "ValueChanged", EventCallback.Factory.Create<object>(this, newValue => UpdateModel(editField.Name, newValue)));
                                                formBuilder.AddAttribute(202, "AllowEdit", true);
                                                formBuilder.AddAttribute(203, "FriendlyName", editField.DisplayName);
                                                formBuilder.AddAttribute(204, "FieldName", editField.Name);
                                                formBuilder.AddAttribute(205, "IsEditable", true);
                                                formBuilder.AddAttribute(206, "OnException", EventCallback.Factory.Create<Exception>(this, ex => HandleExceptionAsync(ex, "Sorry, we couldn't save the record because an error occurred!")));
                                                // The edit icon opens the shared dialog. The
                                                // dialog's result comes back through HandleOnAdd,
                                                // which writes it into Record.
                                                formBuilder.AddAttribute(207, "OnEditIconClick", EventCallback.Factory.Create<(string, string, string)>(this, ShowEditValuesDialog));
                                                formBuilder.CloseComponent();
                                                formBuilder.OpenComponent<FieldValidationMessage>(209);
                                                formBuilder.AddAttribute(210, "For", editField.Name);
                                                formBuilder.CloseComponent();
                                                formBuilder.OpenComponent<AddEditFieldValueDialog>(212);
                                                formBuilder.AddAttribute(213, "OnEdit", EventCallback.Factory.Create<(string, string)>(this, HandleOnAdd));
                                                formBuilder.AddComponentReferenceCapture(214, value => _addEditDialog = (AddEditFieldValueDialog)value);
                                                formBuilder.CloseComponent();
                                            }
                                            else if (editField.FieldDefinition is TextAreaFieldDefinition textAreaDefinition)
                                            {
                                                formBuilder.OpenComponent<TextAreaField>(217);
                                                formBuilder.AddAttribute(218, "ID", inputID);
                                                formBuilder.AddAttribute(219, "Value", Record[editField.Name]);
                                                formBuilder.AddAttribute(220, "IsRequired", editField.IsRequired);
                                                formBuilder.AddAttribute(221, "Rows", textAreaDefinition.Rows);
                                                formBuilder.AddAttribute(222, "IsReadonly", editField.FieldDefinition.IsReadonly);
                                                formBuilder.AddAttribute(223, "MaxLength", (decimal?)textAreaDefinition.MaxLength);
                                                formBuilder.AddAttribute(224, "Placeholder", editField.FieldDefinition.PlaceholderText);
                                                formBuilder.AddAttribute(225, "ValidationCssClasses", GetValidationCssClass(editField.Name));
                                                // A missing height is passed as 0 through
                                                // GetValueOrDefault, boxed so it matches the
                                                // attribute's object type.
                                                formBuilder.AddAttribute(226, "Height", (object)textAreaDefinition.Height.GetValueOrDefault());
                                                formBuilder.AddAttribute(227, "ValueChanged", EventCallback.Factory.Create<object>(this, newValue => UpdateModel(editField.Name, newValue)));
                                                formBuilder.CloseComponent();
                                                formBuilder.OpenComponent<FieldValidationMessage>(229);
                                                formBuilder.AddAttribute(230, "For", editField.Name);
                                                formBuilder.CloseComponent();
                                            }
                                            else if (editField.FieldDefinition is WysiwygFieldDefinition)
                                            {
                                                var wysiwygValue = Record.GetSafeStringValue(editField.Name);
                                                formBuilder.OpenComponent<InputComponents.RichTextEditor>(233);
                                                formBuilder.AddAttribute(234, "ID", inputID);
                                                formBuilder.AddAttribute(235, "Value", wysiwygValue);
                                                formBuilder.AddAttribute(236, "WysiwygToolbarItems", WysiwygToolbarItems);
                                                formBuilder.AddAttribute(237, "IsRequired", editField.IsRequired);
                                                formBuilder.AddAttribute(238, "ValueChanged", EventCallback.Factory.Create<string>(this, newValue => UpdateModel(editField.Name, newValue)));
                                                formBuilder.CloseComponent();
                                                formBuilder.OpenComponent<FieldValidationMessage>(240);
                                                formBuilder.AddAttribute(241, "For", editField.Name);
                                                formBuilder.CloseComponent();
                                            }
                                        }

                                        formBuilder.CloseElement();
                                    }
                                }
                            }
                        }

                        formBuilder.CloseElement();
                    }

                    formBuilder.CloseElement();

                    formBuilder.OpenElement(249, "div");
                    formBuilder.AddContent(251, AfterFormFieldsBeforeCommandButtonsTemplate);
                    formBuilder.CloseElement();

                    formBuilder.OpenElement(254, "div");
                    formBuilder.AddAttribute(255, "class", "mt-4 d-flex justify-content-between");
                    // Cancel is a reset-type button whose click raises the Canceled callback.
                    if (ShowCancel)
                    {
                        formBuilder.OpenElement(258, "div");
                        formBuilder.AddAttribute(259, "class", "me-auto");
                        formBuilder.OpenElement(261, "button");
                        formBuilder.AddAttribute(262, "type", "reset");
                        formBuilder.AddAttribute(263, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancelClicked));
                        formBuilder.AddAttribute(264, "class", "mx-1 btn btn-light btn-sm");
                        formBuilder.AddAttribute(265, "style", "min-width: 75px;");
                        formBuilder.AddContent(266, "Cancel");
                        formBuilder.CloseElement();
                        formBuilder.CloseElement();
                    }
                    formBuilder.OpenElement(270, "div");
                    formBuilder.AddAttribute(271, "class", true);
                    formBuilder.OpenElement(273, "button");
                    formBuilder.AddAttribute(274, "type", "submit");
                    // The Save button gets the "disabled" class whenever the last validation found
                    // errors.
                    formBuilder.AddAttribute(275, "class", "mx-1 btn btn-primary btn-sm " + (IsFormValid ? "" : "disabled"));
                    formBuilder.AddAttribute(276, "style", "min-width: 75px;");
                    formBuilder.AddContent(277, "Save");
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Starts true, so Save is not marked disabled before the first validation.
        /// </summary>
        protected bool IsFormValid = true;
        protected string SpinnerText = "";
        protected EditContext editContext;
        protected CustomValidator CustomValidator;
        protected bool ShowReloadError;
        protected bool ShowSpinner;
        /// <summary>
        /// Starts empty, which keeps the form hidden until LoadFormData replaces it. Shared by
        /// every input, the validator, the events and the upsert.
        /// </summary>
        protected IDictionary<string, object> Record { get; set; } = new Dictionary<string, object>();
    }
}
