/*
 * Shows a form for adding one record to a data list and writes it through IDataListWrite. After
 * the first render it checks the parameters, reads the list's column schema, builds one field list
 * per layout column from ShowDataColumnsInGridColumns, drops fields the current user's roles may
 * not view, and fills Record with nulls and DefaultValues. Input components call UpdateModel,
 * which stores the value and re-runs validation over the whole form. SaveRecord validates every
 * field, runs the before-save hook, assigns a fresh GUID and an optional FriendlyID, upserts,
 * raises RecordSaved and then resets the form. Record, the field layout and _touchedFieldNames are
 * shared state that LoadFormData resets.
 */
using Blazored.LocalStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.CRUD.Core.Compliance;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.CRUD.DataAccess.Exceptions;
using TELTATRO.CRUD.UI.Components.Events;
using TELTATRO.CRUD.UI.Components.Helpers;
using TELTATRO.CRUD.UI.Components.InputComponents;
using TELTATRO.CRUD.UI.Components.InputComponents.Model;
using TELTATRO.CRUD.UI.Components.Model;
using TELTATRO.Data.Core.Dictionaries;
using TELTATRO.UI.Components;
using TELTATRO.CRUD.UI.Components.BlockComponents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using TELTATRO.Common.DynamicComponent;
using TELTATRO.Common.Navigation;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.UI.Components.EditFields;
using TELTATRO.CRUD.UI.Components.InputComponents;
using TELTATRO.CRUD.UI.Components.Model.Blocks;
using TELTATRO.CRUD.UI.Components.Validators;
using Microsoft.Extensions.Configuration;

namespace TELTATRO.CRUD.UI.Components
{
    public partial class AddOne<TDataListIdentifierType> : ComponentBase, IDynamicComponent
    {
        /// <summary>
        /// Column name to current value for the record being built; the form markup renders only
        /// while this is non-empty, and the EditContext is built over it.
        /// </summary>
        protected IDictionary<string, object> Record { get; set; } = new Dictionary<string, object>();

        protected CustomValidator CustomValidator;

        bool CustomValidatorInitialized => CustomValidator != null;
        [Inject] AuthenticationStateProvider AuthenticationStateProvider { get; set; }
        [Inject] IEditFieldValidator EditFieldValidator { get; set; }
        [Inject] IFieldDefinitionFactory FieldDefinitionFactory { get; set; }
        [Inject] NavigationManager NavigationManager { get; set; }
        [Inject] IDataListWrite DataListWrite { get; set; }
        [Inject] IDataListQuery DataListQuery { get; set; }

        /// <summary>
        /// Fields whose errors may be shown under ValidationTiming.TouchedFields: a field is added
        /// when focus leaves its row, every visible edit field is added on submit, and the set is
        /// cleared when the form is reset.
        /// </summary>
        private readonly HashSet<string> _touchedFieldNames = new();

        /// <summary>
        /// Set only by DisplayValidationErrors; while false the Save button gets the disabled class
        /// and aria-disabled.
        /// </summary>
        protected bool IsFormValid = true;
        protected string Error { get; set; }

        /// <summary>
        /// Set when the server can't be reached; the markup then shows a refresh link that forces a
        /// full page reload.
        /// </summary>
        protected bool ShowReloadError;

        protected string SpinnerText = "";
        protected bool ShowSpinner;

        int _formLoadCount = 0;

        private AddEditFieldValueDialog _addEditDialog;

        /// <summary>
        /// Built once over the Record dictionary that exists in OnInitialized.
        /// </summary>
        protected EditContext editContext;

        /// <summary>
        /// The name of the DataStore.
        /// </summary>
        [EditorRequired]
        [Parameter]
        public string DataStoreName { get; set; }

        /// <summary>
        /// The name of the DataList. e.g. "Issues"
        /// </summary>
        [EditorRequired]
        [Parameter]
        public string DataListName { get; set; }

        /// <summary>
        /// The cssClassDataListName
        /// </summary>
        private string _cssClassDataListName
        {
            // When DataListNameForEdit is set the container gets a different CSS class.
            get
            {
                if (!DataListNameForEdit.IsNullOrEmpty()) return $"datalistname-for-edit";
                return $"datalistname";
            }
        }

        /// <summary>
        /// This should contain the datalistname value when using 
        /// multiple entry forms using the same datalist. For example, 
        /// if we insert datalist name variable {{datalistname}} which have 
        /// values selected as Epics or Issues we should be provide the 
        /// datalistnameforedit as Issues or Epics as length attribute contains
        /// only one value. This attribute is zero if using single entry form
        /// for the datalistname
        /// </summary>
        [Parameter]
        public string DataListNameForEdit { get; set; }

        /// <summary>
        /// See DataListName
        /// </summary>

        private string _dataListName
        {
            // Target list for the upsert: DataListNameForEdit wins when set, otherwise
            // DataListName; the column schema is still read from DataListName.
            get
            {
                if (!DataListNameForEdit.IsNullOrEmpty()) return DataListNameForEdit;
                return DataListName;
            }
        }


        /// <summary>
        /// OnEdit callback of AddEditFieldValueDialog; the tuple holds the field name and the new
        /// value, and both go through UpdateModel, so read-only fields are left unchanged.
        /// </summary>
        private async void HandleOnEdit((string fieldName, string value) editedValue)
        {
            try
            {
                await UpdateModel(editedValue.fieldName, editedValue.value);

                //This method is required after an awaited async task to update the component
                StateHasChanged();
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex, "Sorry, we couldn't update data because an error occurred!");
            }
        }

        /// <summary>
        /// Copied into Record after every field is reset to null, so a default can fill a visible
        /// field or add a key that has no field at all.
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

        /// <summary>
        /// Layout string: top-level '|' separates layout columns (at most four), and a
        /// [[AddressBlock]] token marks where an address block goes; when null or empty all schema
        /// columns go into one column.
        /// </summary>
        [Parameter]
        public string ShowDataColumnsInGridColumns { get; set; }

        /// <summary>
        /// Only specifications with at least one role in RolesWithViewRights have any effect; see
        /// FilterFieldsBySecurityRules.
        /// </summary>
        [Parameter]
        public ColumnSecuritySpecification[] FieldSecuritySpecifications { get; set; }

        /// <summary>
        /// Invoked on every submit with the record and its field errors, before those errors are
        /// shown.
        /// </summary>
        [Parameter]
        public EventCallback<BeforeDisplaySubmittedFormValidationErrorsEventArgs>
            BeforeDisplaySubmittedFormValidationErrors { get; set; }

        /// <summary>
        /// Seperated list of fields
        /// </summary>
        private string[] FieldsByColumn => System.Text.RegularExpressions.Regex.Split(ShowDataColumnsInGridColumns, @"\|(?![^(]*\))");

        /// <summary>
        /// A GUID with its dashes removed, appended to element IDs so that several forms on one
        /// page don't share IDs.
        /// </summary>
        public string ComponentID { get; private set; }

        /// <summary>
        /// One entry per layout column, in layout order, holding edit fields and address block
        /// models; null until LoadColumns runs.
        /// </summary>
        protected List<IEnumerable<EditDataModel>> VisibleEditFieldsInGridColumns { get; set; }

        [Parameter]
        public Syncfusion.Blazor.RichTextEditor.ToolbarItemModel[] WysiwygToolbarItems { get; set; }

        [Parameter]
        public AddressBlockModel[] AddressBlockModels { get; set; }

        [Parameter]
        public bool AllowFormSubmissionOnEnter { get; set; }

        [Parameter]
        public RenderFragment BeforeFormFieldsBeforeCommandButtonsTemplate { get; set; }

        [Parameter]
        public RenderFragment AfterFormFieldsBeforeCommandButtonsTemplate { get; set; }


        [Parameter]
        public string FriendlyIDDisplayNameOverride { get; set; }

        /// <summary>
        /// When set, its result is stored in Record["FriendlyID"] just before the upsert, after
        /// validation and the before-save hook.
        /// </summary>
        [Parameter]
        public IFriendlyIDCalculator FriendlyIDCalculator { get; set; }

        /// <summary>
        /// With TouchedFields, errors appear only for fields the user has left or after a submit;
        /// any other value shows all errors on every change.
        /// </summary>
        [Parameter]
        public ValidationTiming ValidationTiming { get; set; }

        /// <summary>
        /// Turns an exception into the banner text: a service error's friendly message or its best
        /// message, a FriendlyException's own message, the reload banner for a connection failure
        /// (Error unchanged), or the given fallback text for anything else. OnException then
        /// receives a new exception carrying Error with the original as inner exception.
        /// </summary>
        private async Task HandleExceptionAsync(Exception ex,
            string error = "Sorry, we couldn't save the record because an error occurred!")
        {
            if (ex is GeneralServiceException gse)
            {
                Error = string.IsNullOrEmpty(gse.ServiceErrorResponse.FriendlyMessage)
                    ? gse.GetBestRelevantMessage()
                    : gse.ServiceErrorResponse.FriendlyMessage;
            }
            else if (ex is FriendlyException)
            {
                Error = ex.Message;
            }
            else if (ex is CouldNotConnectException)
            {
                ShowReloadError = true;
            }
            else
            {
                Error = error;
                ShowReloadError = false;
            }

            if(OnException.HasDelegate) await OnException.InvokeAsync(new Exception(Error, ex));

            StateHasChanged();
        }

        [Parameter]
        public EventCallback<Exception> OnException { get; set; }

        /// <summary>
        /// The ID is fixed for the component's lifetime, so element IDs stay stable across
        /// re-renders.
        /// </summary>
        protected override void OnInitialized()
        {
            ComponentID = Guid.NewGuid().ToString().Replace("-", "");

            editContext = new EditContext(Record);
            editContext.SetFieldCssClassProvider(new InputComponents.MyFieldCssClassProvider());
        }

        /// <summary>
        /// Loading waits until after the first render so the spinner can be shown; invalid
        /// parameters stop the load and leave only the error banner.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                var isValidParameters = await ValidateComponentParameters();

                if (isValidParameters)
                {
                    await LoadContent();
                }
            }
        }

        /// <summary>
        /// Returns false after showing the error instead of throwing. Example: "A|B|C|D|E" splits
        /// into 5 columns and is rejected, and "Name|Name" lists one column twice and is rejected
        /// too.
        /// </summary>
        private async Task<bool> ValidateComponentParameters()
        {
            try
            {
                if (DataStoreName.IsNullOrEmpty())
                {
                    throw new ArgumentNullException("DataStoreName");
                }

                if (DataListName.IsNullOrEmpty())
                {
                    throw new ArgumentNullException("DataListName");
                }

                if (!ShowDataColumnsInGridColumns.IsNullOrEmpty())
                {
                    if (FieldsByColumn.Length > 4)
                    {
                        throw new ArgumentException("AddOne component doesn't support grid layout with more than 4 columns", nameof(ShowDataColumnsInGridColumns));
                    }

                    // Flattens all layout columns into one list of names; [[AddressBlock]] is
                    // removed first because it may legally appear more than once.
                    var columns = FieldsByColumn.Select(x => VisibleColumnParser.SplitByColumnSeparator(x))
                        .SelectMany(c => c)
                        .Where(x => x != "[[AddressBlock]]").ToArray();

                    if (columns.Distinct().Count() != columns.Length)
                    {
                        throw new ArgumentException("Column Names must be unique in each layout column separated by |",
                            nameof(ShowDataColumnsInGridColumns));
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex, $"Sorry, we couldn't show the form because an error occurred!");

                return false;
            }
        }

        private void HandleRefresh()
        {
            NavigationManager.NavigateTo(NavigationManager.Uri, forceLoad: true);
        }

        private async Task HandleCancelClicked(MouseEventArgs args)
        {
            await Canceled.InvokeAsync();
        }

        /// <summary>
        /// Public so a host can trigger a save; the form's submit also comes here.
        /// </summary>
        public async Task SaveRecord()
        {
            try
            {
                ShowSpinner = true;
                SpinnerText = "Saving...";

                StateHasChanged();

                // Runs whatever validators are attached to the EditContext; its result is not used
                // here, since validity comes from GetFieldValidationErrors below.
                editContext.Validate();

                // A new GUID on every attempt, written into Record before validation so the hooks
                // and the event args all see the same _id that is used as the key.
                var newID = Guid.NewGuid();
                var id = newID.ToString();
                Record["_id"] = id;

                var errors = GetFieldValidationErrors().ToList();
                // Marks every visible edit field as touched so that, in TouchedFields mode, errors
                // for fields never focused are shown after a submit.
                var fieldNamesToSet = VisibleEditFieldsInGridColumns
                    .SelectMany(x => x)
                    .OfType<EditFieldModel>()
                    .Select(x => x.Name);

                foreach (var fieldName in fieldNamesToSet)
                {
                    _touchedFieldNames.Add(fieldName);
                }

                if (BeforeDisplaySubmittedFormValidationErrors.HasDelegate)
                {
                    await BeforeDisplaySubmittedFormValidationErrors.InvokeAsync(
                        new BeforeDisplaySubmittedFormValidationErrorsEventArgs(id, true, Record, errors));
                }

                // Sets IsFormValid, so a failed submit disables Save until an edit clears every
                // error.
                DisplayValidationErrors(errors);

                if (!IsFormValid)
                {
                    return;
                }

                var beforeSaveEventArgs = new RecordBeforeSaveEventArgs(id, true, Record);
                // EventCallback.InvokeAsync completes at once when no handler is bound, so the
                // hook is optional; a handler that sets Cancelled stops the save and raises
                // Canceled instead.
                await RecordBeforeSave.InvokeAsync(beforeSaveEventArgs);

                if (beforeSaveEventArgs.Cancelled)
                {
                    await Canceled.InvokeAsync();
                    return;
                }

                if (FriendlyIDCalculator != null)
                {
                    Record["FriendlyID"] = FriendlyIDCalculator.CalculateFriendlyID(Record);
                }

                // Upsert under the new GUID in the store and the list chosen by _dataListName.
                await DataListWrite.Upsert(new DataListItemKey(DataStoreName, _dataListName, newID), Record);

                await RecordSaved.InvokeAsync(new RecordSavedEventArgs(id, true, Record));


                // Resets the form for the next record: values return to null plus DefaultValues,
                // touched fields are cleared and the inputs are rebuilt.
                LoadFormData();
            }
            catch (CouldNotConnectException)
            {
                // Wrapped as a FriendlyException so this message appears in the error banner
                // instead of the reload banner.
                await HandleExceptionAsync(
                    new FriendlyException(
                        "Could not save record due to a network or server problem.  Please check your connection and try again after a few minutes"),
                    "Sorry, we couldn't save the record because an error occurred!");

                return;
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex,
                    "Sorry, we couldn't save the record because an error occurred! Please validate the input and try again!");

                return;
            }
            finally
            {
                // Runs on every path, including validation failure, cancellation and exceptions,
                // so the spinner never stays on.
                ShowSpinner = false;
                SpinnerText = String.Empty;

                StateHasChanged();
            }
        }

        /// <summary>
        /// Bound to OnSubmit rather than OnValidSubmit, so SaveRecord always runs and decides
        /// validity itself.
        /// </summary>
        private async Task HandleValidSubmit(EditContext context)
        {
            await SaveRecord();
        }

        private IEnumerable<(string Key, IEnumerable<string> Value)> GetFieldValidationErrors()

        {
            var result = new List<(string key, IEnumerable<string> value)>();

            var editableFields = VisibleEditFieldsInGridColumns
                .SelectMany(x => x)
                .OfType<EditFieldModel>()
                .Where(q => !q.IsAutoGenerated);

            foreach (var fieldModel in editableFields)
            {
                var (visibleDataIsValid, visibleDataValidationError) = EditFieldValidator.IsValid(fieldModel,
                    Record.GetSafeStringValue(fieldModel.Name));

                if (!visibleDataIsValid)
                {
                    result.Add((fieldModel.Name, new List<string> { visibleDataValidationError }));
                }
            }

            return result;
        }

        /// <summary>
        /// Replaces every shown message with the given set, so errors that have been fixed
        /// disappear; an empty set leaves IsFormValid true.
        /// </summary>
        private void DisplayValidationErrors(IEnumerable<(string Key, IEnumerable<string> Value)> fieldErrors)
        {
            CustomValidator.ClearErrors();

            

            if (fieldErrors.Any())
            {
                CustomValidator.DisplayErrors(fieldErrors.ToArray());
            }

            
            
            IsFormValid = !fieldErrors.Any();
        }

        /// <summary>
        /// Returns a completed task so it can be awaited from component callbacks. Every change
        /// re-validates the whole form, not only the edited field.
        /// </summary>
        private Task UpdateModel(string fieldName, object value)
        {
            if (IsReadOnlyField(fieldName))
            {
                return Task.CompletedTask;
            }

            Record[fieldName] = value;

            var fieldErrors = GetValidationErrorsToShow();
            DisplayValidationErrors(fieldErrors);
            
            return Task.CompletedTask;
        }

        /// <summary>
        /// A field is read-only when its edit field definition says so, or when it is one of the
        /// five column names of a read-only address block; for example, with a read-only block
        /// whose CityColumnName is "City", UpdateModel("City", …) is ignored.
        /// </summary>
        private bool IsReadOnlyField(string fieldName)
        {
            return VisibleEditFieldsInGridColumns
                       .SelectMany(x => x)
                       .OfType<EditFieldModel>()
                       .Any(x => x.Name == fieldName && x.FieldDefinition.IsReadonly) ||
                   (AddressBlockModels?.OrEmpty()?.Any(x =>
                       x.IsReadOnly && new[]
                       {
                           x.Address1ColumnName, x.Address2ColumnName, x.CityColumnName, x.StateColumnName,
                           x.PostalCodeColumnName
                       }.Contains(fieldName)) ?? false);
        }

        /// <summary>
        /// Example: under TouchedFields, with errors for A and B and only A touched, only A's error
        /// is returned; with any other timing, both are.
        /// </summary>
        private IEnumerable<(string Key, IEnumerable<string> Value)> GetValidationErrorsToShow()
        {
            var fieldErrors = GetFieldValidationErrors();
            if (ValidationTiming != ValidationTiming.TouchedFields) return fieldErrors;
            return fieldErrors.Where(x => _touchedFieldNames.Contains(x.Key)).ToList();
        }

        /// <summary>
        /// A default EventCallback has no delegate, so outside TouchedFields mode focus leaving a
        /// row does nothing. The handler sits on the row's div, and focusout bubbles up from the
        /// inputs inside it.
        /// </summary>
        private EventCallback<FocusEventArgs> GetFieldBlurHandler(string fieldName)
        {
            if (ValidationTiming != ValidationTiming.TouchedFields) return new EventCallback<FocusEventArgs>();
            return EventCallback.Factory.Create<FocusEventArgs>(this, _ =>
            {
                _touchedFieldNames.Add(fieldName);
                var fieldErrors = GetValidationErrorsToShow();
                DisplayValidationErrors(fieldErrors);
                StateHasChanged();
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// The spinner is cleared after the catch, so it stops whether or not loading failed.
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
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex, $"{ex.Message}{Environment.NewLine}{ex.InnerException?.Message}");
            }

            ShowSpinner = false;
            SpinnerText = String.Empty;

            StateHasChanged();
        }

        private void LoadFormData()
        {
            _touchedFieldNames.Clear();
            _formLoadCount++;
            // ToDictionary throws on a repeated name, which the uniqueness check in
            // ValidateComponentParameters rules out for the layout string.
            Record = VisibleEditFieldsInGridColumns.SelectMany(x => x).OfType<EditFieldModel>().ToDictionary(kv => kv.Name, kv => (object)null);
            // The indexer overwrites, so an address column may also be a visible edit field, as it
            // is when no layout is given.
            if (AddressBlockModels != null)
            {
                foreach (var addressBlockModel in AddressBlockModels)
                {
                    if (!string.IsNullOrEmpty(addressBlockModel.Address1ColumnName))
                        Record[addressBlockModel.Address1ColumnName] = null;
                    if (!string.IsNullOrEmpty(addressBlockModel.Address2ColumnName))
                        Record[addressBlockModel.Address2ColumnName] = null;
                    if (!string.IsNullOrEmpty(addressBlockModel.CityColumnName))
                        Record[addressBlockModel.CityColumnName] = null;
                    if (!string.IsNullOrEmpty(addressBlockModel.StateColumnName))
                        Record[addressBlockModel.StateColumnName] = null;
                    if (!string.IsNullOrEmpty(addressBlockModel.PostalCodeColumnName))
                        Record[addressBlockModel.PostalCodeColumnName] = null;
                }
            }

            // The indexer overwrites, so defaults win over the nulls set above.
            foreach (var defaultValue in DefaultValues.OrEmpty())
            {
                Record[defaultValue.Key] = defaultValue.Value;
            }

        }

        /// <summary>
        /// Builds VisibleEditFieldsInGridColumns. Without a layout string, every schema column goes
        /// into one layout column in schema order; with one, each layout column holds only the
        /// names it lists that exist in the schema. Security filtering is applied per layout
        /// column.
        /// </summary>
        private async Task LoadColumns()
        {
            VisibleEditFieldsInGridColumns = new List<IEnumerable<EditDataModel>>();

            // A mapping from all requested fields to all field in the grid columns
            // Required to determine if at least one field has been requested that
            // the schema doesn't return
            List<EditDataModel> allRequestedEditFields = new List<EditDataModel>();

            var columnDefinitions = await DataListQuery.GetColumnDefinitions(DataStoreName, DataListName);

            if (ShowDataColumnsInGridColumns.IsNullOrEmpty())
            {
                allRequestedEditFields.AddRange(columnDefinitions.Select(x => new EditFieldModel(x, FieldDefinitionFactory.Create(x))));

                VisibleEditFieldsInGridColumns.Add(
                    await FilterFieldsBySecurityRules(
                        allRequestedEditFields));
            }
            else
            {
                foreach (var fieldsInColumn in FieldsByColumn)
                {
                    // get all fields in column visible on the ui
                    var editFieldDefinitions = VisibleColumnParser.SplitByColumnSeparator(fieldsInColumn).Where(x => !x.StartsWith("[[") && !x.EndsWith("]]")).Select(x => FieldDefinitionFactory.Create(x, columnDefinitions)).ToArray();

                    // mapping all columns and fields based on field order
                    var selectedColumnsFromDataColumns = (columnDefinitions.Join(editFieldDefinitions, columnDefinition => columnDefinition.Name, fieldDefinition => fieldDefinition.Name, (columnDefinition, fieldDefinition) => new
                        {
                            columnDefinition, fieldDefinition
                        })
                        .OrderBy(c => Array.FindIndex(editFieldDefinitions, s => c.fieldDefinition.Name == s.Name))
                        .Select(c => new EditFieldModel(c.columnDefinition, c.fieldDefinition))).ToList<EditDataModel>();

                    // Each [[AddressBlock]] token gets the next AddressBlockModel, inserted at the
                    // token's position among the column's schema-matched tokens. Example: "A,[[AddressBlock]],B"
                    // puts the block at index 1, giving [A, block, B]. The search restarts after
                    // the last match, so repeated tokens take successive models.
                    var containsAddressBlock = VisibleColumnParser.SplitByColumnSeparator(fieldsInColumn)
                        .Any(x => x == "[[AddressBlock]]");
                    if (containsAddressBlock && AddressBlockModels != null)
                    {
                        var editColumnsFromColumnsDefinition = VisibleColumnParser.SplitByColumnSeparator(fieldsInColumn)
                            .Where(x => x == "[[AddressBlock]]" || (!x.StartsWith("[[") && !x.EndsWith("]]") &&
                                columnDefinitions.Any(c => c.Name == FieldDefinitionFactory.Create(x, columnDefinitions).Name)))
                            .ToList();
                        var addressBlockPosition = 0;
                        foreach (var addressBlockModel in AddressBlockModels)
                        {
                            var indexOfAddressBlock = editColumnsFromColumnsDefinition.IndexOf("[[AddressBlock]]", addressBlockPosition);
                            if (indexOfAddressBlock >= 0)
                            {
                                selectedColumnsFromDataColumns.Insert(indexOfAddressBlock, addressBlockModel);
                                addressBlockPosition = indexOfAddressBlock + 1;
                            }
                        }
                    }

                    allRequestedEditFields.AddRange(selectedColumnsFromDataColumns);

                    VisibleEditFieldsInGridColumns.Add(
                        await FilterFieldsBySecurityRules(
                            selectedColumnsFromDataColumns));
                }
            }

            // Checked on the list before security filtering, so it fires only when the schema
            // matched nothing, not when roles hide every field.
            if (allRequestedEditFields.IsNullOrEmpty())
            {
                throw new Exception($"Columns specified couldn't match any column in the datalist schema");
            }
        }

        /// <summary>
        /// Keeps a field when it is not an EditFieldModel (for example an address block), when no
        /// active specification names its column, or when the user has any of that specification's
        /// view roles. Example: a spec for "Salary" with role "HR" hides Salary from users outside
        /// HR and leaves every other field alone.
        /// </summary>
        private async Task<IEnumerable<EditDataModel>> FilterFieldsBySecurityRules(
            IEnumerable<EditDataModel> fields)
        {
            var columnSecuritySpecifications =
                FieldSecuritySpecifications.OrEmpty().Where(q => q.RolesWithViewRights.OrEmpty().Any());
            if (columnSecuritySpecifications.Any())
            {
                // The user is fetched only when some specification applies.
                var currentUser = await GetCurrentUser();
                // the rule is if its an editfield && it has a columnsecurityspecification then and only then enforce security roles
                return fields.Select(col => new { col, editFieldModel = col as EditFieldModel })
                    .Select(c => new
                    {
                        c.col,
                        columnSecuritySpecification =
                            c.editFieldModel == null
                                ? null
                                : columnSecuritySpecifications.FirstOrDefault(q =>
                                    q.ColumnName == c.editFieldModel.Name)
                    }).Where(c => c.columnSecuritySpecification == null || c.columnSecuritySpecification
                        .RolesWithViewRights.Any(q => currentUser.IsInRole(q))).Select(c => c.col).ToArray();
            }

            return fields;
        }

        private async Task<ClaimsPrincipal> GetCurrentUser()
        {
            var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
            return authState.User;
        }

        private string GetValidationCssClass(string columnName)
        {
            // The class comes from the MyFieldCssClassProvider set on the EditContext in
            // OnInitialized.
            return editContext.FieldCssClass(editContext.Field(columnName));
        }

        private bool IsImage(string fieldName)
        {
            // Matched with ContainsAny against these words, ignoring case, so a name such as
            // "ProfilePhotoUrl" gets the image control.
            return
                fieldName.ContainsAny(StringComparison.InvariantCultureIgnoreCase, new[] { "Image", "Picture", "Photo" });
        }

        /// <summary>
        /// Called from a TextField's edit icon; failures while opening the dialog go to the error
        /// banner instead of escaping the event.
        /// </summary>
        private async Task ShowEditValuesDialog((string currentValues, string displayName, string fieldName) data)
        {
            try
            {
                await _addEditDialog.OpenDialog(data.currentValues, data.displayName, data.fieldName);

            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex,
                    "Sorry, we couldn't show the edit dialog because an error occurred!");
            }
        }

        /// <summary>
        /// IDynamicComponent members; Page and Component are get-only and are not assigned in this
        /// class.
        /// </summary>
        public string Name => "AddOne";

        public string Page { get; }

        public Type Component { get; }

        public IMenuItem MenuItem => null;

    }
}
