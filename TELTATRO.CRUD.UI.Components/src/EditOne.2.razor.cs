using System.ComponentModel;
using System.Text.RegularExpressions;
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.Compliance;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.CRUD.DataAccess.Exceptions;
using TELTATRO.CRUD.UI.Components.BlockComponents;
using TELTATRO.CRUD.UI.Components.EditFields;
using TELTATRO.CRUD.UI.Components.Events;
using TELTATRO.CRUD.UI.Components.Helpers;
using TELTATRO.CRUD.UI.Components.InputComponents;
using TELTATRO.CRUD.UI.Components.InputComponents.Model;
using TELTATRO.CRUD.UI.Components.Model;
using TELTATRO.CRUD.UI.Components.Model.Blocks;
using TELTATRO.CRUD.UI.Components.Validators;
using TELTATRO.Common.DynamicComponent;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.Logging;
using TELTATRO.Common.Navigation;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.Data.Core.Dictionaries;
using TELTATRO.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.RichTextEditor;

#pragma warning disable 8602

namespace TELTATRO.CRUD.UI.Components;

/// <summary>
/// Form for editing a single record of a DataList
/// </summary>
public class EditOne<TDataListIdentifierType> : ComponentBase, IDynamicComponent
{
    #region Injected dependencies

    /// <summary>
    /// Injected error log service
    /// </summary>
    [Inject] public IErrorLogger ErrorLogger { get; set; }

    /// <summary>
    /// Injected Query provider
    /// </summary>
    [Inject] public IDataListQuery DataListQuery { get; set; }

    /// <summary>
    /// Injected Write provider
    /// </summary>
    [Inject] public IDataListWrite DataListWrite { get; set; }

    /// <summary>
    /// Injected Navigation manager
    /// </summary>
    [Inject] public NavigationManager NavigationManager { get; set; }


    [Inject] public IFieldDefinitionFactory FieldDefinitionFactory { get; set; }

    [Inject] public IHTMLInputTypeProvider HtmlInputTypeProvider { get; set; }

    [Inject] public IEditFieldValidator EditFieldValidator { get; set; }
    [Inject] public AuthenticationStateProvider AuthenticationStateProvider { get; set; }

    #endregion
    #region Parameters

    /// <summary>
    /// Rich text editor toolbar items
    /// </summary>
    [Parameter]
    public ToolbarItemModel[] WysiwygToolbarItems { get; set; }

    /// <summary>
    /// Address block model
    /// </summary>
    [Parameter]
    public AddressBlockModel[] AddressBlockModels { get; set; }

    /// <summary>
    /// The Datastore Name of the DataList to manage
    /// </summary>
    [Parameter]
    [EditorRequired]
    public string DataStoreName { get; set; }

    /// <summary>
    /// The name of the DataList to manage
    /// </summary>
    [Parameter]
    [EditorRequired]
    public string DataListName { get; set; }

    /// <summary>
    /// Optional name of the DataList to use for editing the data contained in the DataList managed by this component
    /// </summary>
    [Parameter]
    public string DataListNameForEdit { get; set; }

    /// <summary>
    /// A required parameter indicating the Record ID
    /// </summary>
    [Parameter]
    public TDataListIdentifierType RecordID { get; set; }

    /// <summary>
    /// A parameter supporting the grid layout the datalist should be displayed in.  Controls the grid column and group(Fieldset) events.
    /// </summary>
    [Parameter]
    public string ShowDataColumnsInGridColumns { get; set; }

    /// <summary>
    /// Collection of column security specifications
    /// </summary>    
    [Parameter]
    public ColumnSecuritySpecification[] FieldSecuritySpecifications { get; set; }

    /// <summary>
    /// Layout columns containing fields with a group name are presented as "Fieldsets".
    ///
    /// Setting this to 'true' will ignore the fieldset presentation.
    /// </summary>
    [Parameter]
    public bool ShouldIgnoreFieldsetGroupingConvention { get; set; }

    /// <summary>
    /// Optional event that will fire before displaying any fieldset validation errors when submitting the form
    ///
    /// Allows consumers to do things like add or remove validation errors before being displayed on the form 
    /// </summary>    
    [Parameter]
    public EventCallback<BeforeDisplaySubmittedFormValidationErrorsEventArgs> BeforeDisplaySubmittedFormValidationErrors { get; set; }

    private string[] FieldsByColumn => Regex.Split(ShowDataColumnsInGridColumns, @"\|(?![^(]*\))");

    #endregion

    #region Protected fields

    /// <summary>
    /// Optional default values for a new record.  
    /// Provided as a dictionary for maximum flexibility
    /// </summary>    
    [Parameter]
    public IDictionary<string, object> DefaultValues { get; set; }

    /// <summary>
    /// Whether the form should display the cancel button
    /// </summary>
    [Parameter]
    public bool ShowCancel { get; set; }

    /// <summary>
    /// Whether or not a 'valid' submission should occur.  
    /// This occurs when the default form button is pressed or the Enter keys is pressed in a text 
    /// field.  
    /// </summary>
    [Parameter]
    public bool AllowFormSubmissionOnEnter { get; set; }

    /// <summary>
    /// A parameter supporting an optional asynchronous event for when the before save action has occurred.
    /// </summary>
    [Parameter]
    public EventCallback<RecordBeforeSaveEventArgs> RecordBeforeSave { get; set; }

    /// <summary>
    /// A parameter supporting an optional asynchronous event for when a record is saved.
    /// </summary>
    [Parameter]
    public EventCallback<RecordSavedEventArgs> RecordSaved { get; set; }

    /// <summary>
    /// A parameter supporting an optional asynchronous event for when the cancel button is clicked.
    /// </summary>
    [Parameter]
    public EventCallback<MouseEventArgs> Canceled { get; set; }

    [Parameter]
    public bool AllowDefaultValueSelection { get; set; } = true;

    /// <summary>
    /// A parameter supporting an optional asynchronous event for when an exception is thrown by the component.
    /// </summary>
    [Parameter]
    public EventCallback<Exception> OnException { get; set; }

    /// <summary>
    /// Allows the bootom section of the form to overlay extra fields into the form before the command buttons
    /// </summary>
    [Parameter]
    public RenderFragment BeforeFormFieldsBeforeCommandButtonsTemplate { get; set; }

    /// <summary>
    /// Allows the bootom section of the form to overlay extra fields into the form after the command buttons
    /// </summary>
    [Parameter]
    public RenderFragment AfterFormFieldsBeforeCommandButtonsTemplate { get; set; }

    /// <summary>
    /// Whether the form is valid or not
    /// </summary>
    protected bool IsFormValid = true;

    /// <summary>
    /// Show Spinner
    /// </summary>
    protected bool ShowSpinner = true;

    /// <summary>
    /// Spinner text
    /// </summary>
    protected string SpinnerText = "";


    /// <summary>
    /// A parameter that allows you to override the 'FriendlyID'
    /// column displayed on the form.
    /// </summary>
    [Parameter]
    public string FriendlyIDDisplayNameOverride { get; set; }

    /// <summary>
    /// Optional FriendlyID calculator
    /// </summary>
    [Parameter]
    public IFriendlyIDCalculator FriendlyIDCalculator { get; set; }

    #endregion

    #region Data fields

    /// <summary>
    /// The record to edit, or 'New Record' is none was provided
    /// </summary>
    public IDictionary<string, object> Record { get; set; } = new Dictionary<string, object>();

    #endregion

    #region State fields

    /// <summary>
    /// Whether or not the record has been loaded
    /// </summary>
    public bool IsRecordLoaded { get; set; }


    ///<summary>
    /// System Error message to show if something goes wrong
    /// </summary>
    public string ErrorMessage { get; set; }

    /// <summary>
    /// Calculated CSS class for display DataList names    
    /// </summary>
    private string _cssClassDataListName
    {
        get
        {
            return DataListNameForEdit.IsNullOrEmpty() ? "datalistname" : "datalistname-for-edit";
        }
    }

    /// <summary>
    /// The data list name to use for reading and updating data for editing
    /// </summary>
    private string _dataListName
    {
        get
        {
            return DataListNameForEdit.IsNullOrEmpty() ? DataListName : DataListNameForEdit;
        }
    }

    /// <summary>
    /// Unique identifier for the component.  Used when multiple components are on the page
    /// </summary>
    public string ComponentID { get; private set; }
    #endregion
    #region Events

    /// <summary>
    /// Event handler for "editting" event
    /// </summary>
    /// <param name="textField">Content for edit</param>
    private async void HandleOnEdit((string textField, string updatedText) textField)
    {
        try
        {
            await UpdateModel(textField.textField, textField.updatedText);
            StateHasChanged();
        }
        catch (Exception e)
        {
            await HandleExceptionAsync(e, "Sorry, we couldn't update data because an error occurred!");
        }
    }

    #endregion



    /// <summary>
    /// the Visible Edit Fields In Grid Columns
    /// </summary>
    public List<IEnumerable<EditDataModel>> VisibleEditFieldsInGridColumns { get; set; }

    /// <summary>
    /// Display an error message if records could not be shown
    /// </summary>
    /// <param name="ex"></param>
    private async Task HandleExceptionAsync(Exception ex, string error = "Sorry, we couldn't save the record because an error occurred!")
    {
        // Log error
        ErrorLogger.AddToErrorLog(ex);

        // Good error response
        if (ex is GeneralServiceException serviceException)
        {
            ErrorMessage = string.IsNullOrEmpty(serviceException.ServiceErrorResponse.FriendlyMessage) ? serviceException.GetBestRelevantMessage() : serviceException.ServiceErrorResponse.FriendlyMessage;
        }
        else if (ex is FriendlyException)
        {
            ErrorMessage = ex.Message;
        }
        else if (ex is CouldNotConnectException)
        {
            ShowReloadError = true;
        }
        else
        {
            ErrorMessage = error;
            ShowReloadError = false;
        }

        // Allow external application to handle the exception
        if (OnException.HasDelegate)
        {
            await OnException.InvokeAsync(new Exception(ErrorMessage, ex));
        }
    }


    /// <summary>
    /// Initialized.. generate a component ID.. setup the edit form
    /// </summary>
    protected override void OnInitialized()
    {
        IsRecordLoaded = false;

        // Generate a unique component ID
        ComponentID = Guid.NewGuid().ToString().Replace("-", "");

        // Create empty edit context
        editContext = new EditContext(Record);

        // Change the css class for invalid fields
        editContext.SetFieldCssClassProvider(new InputComponents.MyFieldCssClassProvider());
    }

    /// <summary>
    /// Render to get Javascript interop references
    /// </summary>
    /// <param name="firstRender"></param>
    /// <returns></returns>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // global design goal:
            // - validate external parameters the caller is providing.
            // - attempt to "soft" correct the caller if possible
            // - if parameters are invalid they should be fatal and be shown in the application error email if the code cannot recover
            var valid = await ValidateComponentParameters();

            // actually load data and such
            if (valid)
            {
                await LoadContent();
            }
        }
    }

    /// <summary>
    /// Execute exception logic if the component has been set up or invoked with bad parameters
    /// </summary>
    private async Task<bool> ValidateComponentParameters()
    {
        try
        {
            // Data list name is a required parameter
            if (DataStoreName.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(DataStoreName));
            }

            // Data list name is a required parameter
            if (DataListName.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(DataListName));
            }

            if (!ShowDataColumnsInGridColumns.IsNullOrEmpty())
            {
                // Only support 4 column display
                if (FieldsByColumn.Length > 4)
                {
                    throw new ArgumentException("EditOne component doesn't support grid layout with more than 4 columns", nameof(ShowDataColumnsInGridColumns));
                }

                // Get all field names
                var allFields = FieldsByColumn.Select(x => VisibleColumnParser.SplitByColumnSeparator(x)).SelectMany(c => c);

                // Ignore Address block "Fields"
                var actualFields = allFields.Where(x => x != "[[AddressBlock]]").ToArray();

                if (actualFields.Distinct().Count() != actualFields.Length)
                {
                    throw new ArgumentException("Column Names must be unique in each layout column separated by |", nameof(ShowDataColumnsInGridColumns));
                }
            }

            // Recordid is a required parameter
            if (IsRecordIDEmpty(RecordID))
            {
                throw new ArgumentException("Record was not found because no ID was supplied.");
            }

            // Check data list identifier type
            var identityType = typeof(TDataListIdentifierType);
            if (!identityType.IsString() && !identityType.IsGuid())
            {
                throw new ArgumentException($"DataList identifier type '{identityType.FullName}' not supported", nameof(TDataListIdentifierType));
            }

            return true;
        }
        catch (Exception e)
        {
            await HandleExceptionAsync(e, "Sorry, we couldn't show the form because an error occurred!");
            return false;
        }
    }

    /// <summary>
    /// Reloads the current page
    /// </summary>
    private void HandleRefresh()
    {
        NavigationManager.NavigateTo(NavigationManager.Uri, true);
    }

    /// <summary>
    /// Navigates away from the EditOne (or otherwise invokes the cancel event)
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    private async Task HandleCancelClicked(MouseEventArgs args)
    {
        await Canceled.InvokeAsync();
    }


    /// <summary>
    /// Write methods: by default, it will save the current record based on its primary key, RecordID.
    /// Developers may also extend this to provide custom functionality, e.g. a button to be submitted.
    ///
    /// To do so, create an Edit.razor.cs which creates an Edit class that inherits this.  
    /// Then create a corresponding Edit.razor page and set @inherits Edit on the razor page.
    /// </summary>
    /// <returns></returns>
    public async Task SaveRecord()
    {
        try
        {
            ShowSpinner = true;
            SpinnerText = "Saving...";
            StateHasChanged();

            // Required for RecordBeforeSave and RecordSaved events
            var recordID = RecordID.ToString();

            // Do not allow an empty record to be saved
            if (Record.IsNullOrEmpty())
            {
                throw new FriendlyException($"Could not save an empty record to '{DataListName}'. No fields contained data for record ID '{RecordID}'.");
            }

            // Get validation errors
            var errors = GetFieldValidationErrors().ToList();

            // Trigger RecordBeforeDisplaySubmitErrors event
            if (BeforeDisplaySubmittedFormValidationErrors.HasDelegate)
            {
                await BeforeDisplaySubmittedFormValidationErrors.InvokeAsync(new BeforeDisplaySubmittedFormValidationErrorsEventArgs(recordID, false, Record, errors));
            }

            DisplayValidationErrors(errors);

            if (!IsFormValid)
            {
                return;
            }

            // Trigger RecordBeforeSave event
            var beforeSaveEventArgs = new RecordBeforeSaveEventArgs(recordID, false, Record);
            await RecordBeforeSave.InvokeAsync(beforeSaveEventArgs);

            // Check to see if cancel was specified
            if (beforeSaveEventArgs.Cancelled)
            {
                await Canceled.InvokeAsync();
                return;
            }

            if (FriendlyIDCalculator != null)
            {
                Record["FriendlyID"] = FriendlyIDCalculator.CalculateFriendlyID(Record);
            }

            // Persist record using Upsert call to be compatible with all providers
            var primaryKeys = new DataListItemKey(DataStoreName, _dataListName, Guid.Parse(recordID));
            await DataListWrite.Upsert(primaryKeys, Record);

            // Trigger RecordSaved event
            await RecordSaved.InvokeAsync(new RecordSavedEventArgs(recordID, false, Record));
        }
        catch (CouldNotConnectException couldNotConnectException)
        {
            await HandleExceptionAsync(new FriendlyException("Could not save record due to a network or server problem.  Please check your connection and try again after a few minutes"),
                "Sorry, we couldn't save the record because an error occurred!");
        }
        catch (Exception e)
        {
            await HandleExceptionAsync(e, "Sorry, we couldn't save the record because an error occurred! Please validate the input and try again!");
        }
        finally
        {
            SpinnerText = string.Empty;
            ShowSpinner = false;
            StateHasChanged();
        }
    }

    private async Task HandleValidSubmit()
    {
        _ = SaveRecord();
    }

    private IEnumerable<(string, IEnumerable<string>)> GetFieldValidationErrors()
    {
        CustomValidator.ClearErrors();

        var errors = new List<(string, IEnumerable<string>)>();

        foreach (var editFieldModel in VisibleEditFieldsInGridColumns.SelectMany(x => x).OfType<EditFieldModel>())
        {
            var error = EditFieldValidator.IsValid(editFieldModel, Record.GetSafeStringValue(editFieldModel.Name));
            if (!error.isValid)
            {
                errors.Add((editFieldModel.Name, new List<string> { error.message }));
            }
        }

        return errors;
    }

    private void DisplayValidationErrors(IEnumerable<(string fieldName, IEnumerable<string> errors)> fieldErrors)
    {
        CustomValidator.ClearErrors();

        if (fieldErrors.Any())
        {
            CustomValidator.DisplayErrors(fieldErrors.ToArray());
        }

        IsFormValid = !fieldErrors.Any();
    }

    /// <summary>
    /// Revalidate on field change
    /// </summary>
    /// <param name="fieldName"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    private Task UpdateModel(string fieldName, object value)
    {
        Record[fieldName] = value;

        // Perform validation for the field
        DisplayValidationErrors(GetFieldValidationErrors());
        return Task.CompletedTask;
    }

    /// <summary>
    /// Loads or reloads the column and record contents of the page.
    /// </summary>
    /// <returns></returns>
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
        catch (Exception e)
        {
            await HandleExceptionAsync(e, e.Message + Environment.NewLine + e.InnerException?.Message);
        }

        ShowSpinner = false;
        SpinnerText = string.Empty;

        await Task.Delay(500);

        StateHasChanged();
    }

    /// <summary>
    /// Returns the CSS class for the validation
    /// </summary>
    /// <param name="columnName"></param>
    /// <returns></returns>
    private string GetValidationCssClass(string columnName)
    {
        return editContext.FieldCssClass(editContext.Field(columnName));
    }

    /// <summary>
    /// Load the column descriptions only
    /// </summary>
    /// <returns></returns>
    private async Task LoadColumns()
    {
        VisibleEditFieldsInGridColumns = new List<IEnumerable<EditDataModel>>();

        // Gets all the fields defined in the columns
        var allRequestedEditFields = new List<EditDataModel>();

        // Grab all the columns from the datalist
        var columnDefinitions = await DataListQuery.GetColumnDefinitions(DataStoreName, DataListName);

        if (ShowDataColumnsInGridColumns.IsNullOrEmpty())
        {
            allRequestedEditFields.AddRange(columnDefinitions.Select(x => new EditFieldModel(x, FieldDefinitionFactory.Create(x))));
            VisibleEditFieldsInGridColumns.Add(await FilterFieldsBySecurityRules(allRequestedEditFields));
        }
        else
        {
            // Show only columns matching the parameter
            foreach (var column in FieldsByColumn)
            {
                var fieldDefinitions = VisibleColumnParser.SplitByColumnSeparator(column)
                    .Where(x => !x.StartsWith("[[") && !x.EndsWith("]]")) // Ignore Address block "Fields"
                    .Select(x => FieldDefinitionFactory.Create(x, columnDefinitions)).ToArray();

                var fieldModels = (from columnDefinition in columnDefinitions
                                   join fieldDefinition in fieldDefinitions on
                                       columnDefinition.Name equals fieldDefinition.Name
                                   select new { columnDefinition, fieldDefinition }).OrderBy(c => Array.FindIndex<FieldDefinition>(fieldDefinitions, s => s.Name == c.fieldDefinition.Name))
                    .Select(c => (EditDataModel)new EditFieldModel(c.columnDefinition, c.fieldDefinition));

                // Convert to a list so that we can add blocks later
                var fieldModelList = fieldModels.ToList();

                // Add address block models
                var isAddressBlockDefined = VisibleColumnParser.SplitByColumnSeparator(column).Any(x => x == "[[AddressBlock]]");
                if (isAddressBlockDefined && AddressBlockModels != null)
                {
                    // Convert the list for easy manipulation
                    var names = VisibleColumnParser.SplitByColumnSeparator(column)
                        .Where(x => x == "[[AddressBlock]]" || (!x.StartsWith("[[") && !x.EndsWith("]]") && columnDefinitions.Any(c => c.Name == FieldDefinitionFactory.Create(x, columnDefinitions).Name)))
                        .ToList();

                    // Add in AddressBlockModel with an index.. numbering starts at 0
                    var index = 0;
                    foreach (var addressBlockModel in AddressBlockModels)
                    {
                        var i = names.IndexOf("[[AddressBlock]]", index);
                        if (i >= 0)
                        {
                            fieldModelList.Insert(i, addressBlockModel);
                            index = i + 1;
                        }
                    }
                }

                // add columns so we can get them individually soon
                allRequestedEditFields.AddRange(fieldModelList);

                // add columns presented within this layout division
                VisibleEditFieldsInGridColumns.Add(await FilterFieldsBySecurityRules(fieldModelList));
            }
        }

        if (allRequestedEditFields.IsNullOrEmpty())
        {
            throw new Exception("Columns specified couldn't match any column in the datalist schema");
        }
    }

    /// <summary>
    /// Filters a collection of edit models by security rules.
    /// If the user does not pass a security rule, the field is removed from the collection
    /// </summary>
    /// <param name="fields">List of fields to evaluate</param>
    /// <returns>A list of fields the current user is allowed to see</returns>
    private async Task<IEnumerable<EditDataModel>> FilterFieldsBySecurityRules(IEnumerable<EditDataModel> fields)
    {
        // Get column security exceptions
        var columnSecuritySpecifications = FieldSecuritySpecifications.OrEmpty().Where(q => q.RolesWithViewRights.OrEmpty().Any()).ToList();

        if (!columnSecuritySpecifications.Any())
        {
            return fields;
        }

        // Get current ClaimsPrincipal
        var currentUser = await GetCurrentUser();

        // Join the fields to their security specification if available
        var join =
            from col in fields
            let editFieldModel = col as EditFieldModel
            select new
            {
                col,
                columnSecuritySpecification = editFieldModel == null ? null : columnSecuritySpecifications.FirstOrDefault(q => q.ColumnName == editFieldModel.Name)
            };

        // Filter by security specifications
        var fields2 = join.Where(c => c.columnSecuritySpecification == null ||
                                      c.columnSecuritySpecification.RolesWithViewRights.Any(q => currentUser.IsInRole(q)));

        return fields2.Select(c => c.col).ToArray();
    }

    /// <summary>
    /// Get the current user from authentication state provider
    /// </summary>
    /// <returns>Current ClaimsPrincipal</returns>
    private async Task<System.Security.Claims.ClaimsPrincipal> GetCurrentUser()
    {
        var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
        var currentUser = authState.User;
        return currentUser;
    }

    /// <summary>
    /// Load the record - call after retrieving a dynamic type
    /// </summary>
    /// <returns></returns>
    private async Task LoadRecord()
    {
        var allRequestedEditFields = VisibleEditFieldsInGridColumns.SelectMany(x => x).OfType<EditFieldModel>();

        // Get the record
        var record = await DataListQuery.GetDataList(new DataAccess.DataListItemKey(DataStoreName, _dataListName, Guid.Parse(RecordID.ToString())));
        if (!record.IsNullOrEmpty())
        {
            foreach (var column in allRequestedEditFields)
            {
                if (record.TryGetValue(column.Name, out var value))
                {
                    // convert dates
                    if (column.Type.IsDateTime() || column.Type.IsLocalDate())
                    {
                        if (record[column.Name] != null)
                        {
                            value = Convert.ToDateTime(record[column.Name]);
                        }
                    }
                }

                // validate the value exists
                if (value == null || (value is string stringValue && stringValue.Length == 0))
                {
                    var defaultRecordValue = DefaultValues.OrEmpty().FirstOrDefault(x => x.Key == column.Name).Value; // Get the name value pair
                    Record[column.Name] = defaultRecordValue;
                }
                else
                {
                    // set values
                    Record[column.Name] = value;
                }
            }

            // Add FriendlyID calculator source to the record if needed
            if (FriendlyIDCalculator != null)
            {
                foreach (var friendlyIDSourceColumn in FriendlyIDCalculator.SourceColumnKeys)
                {
                    if (Record.ContainsKey(friendlyIDSourceColumn))
                    {
                        continue;
                    }

                    if (record.TryGetValue(friendlyIDSourceColumn, out var friendlyIDSourceValue))
                    {
                        Record[friendlyIDSourceColumn] = friendlyIDSourceValue;
                    }
                }
            }

            // Set address block information that's hard to get  any other way
            if (AddressBlockModels != null)
            {
                foreach (var addressBlockModel in AddressBlockModels)
                {
                    if(!string.IsNullOrEmpty(addressBlockModel.Address1ColumnName))
                        Record[addressBlockModel.Address1ColumnName] = record.GetSafeStringValue(addressBlockModel.Address1ColumnName);
                    if (!string.IsNullOrEmpty(addressBlockModel.Address2ColumnName))
                        Record[addressBlockModel.Address2ColumnName] = record.GetSafeStringValue(addressBlockModel.Address2ColumnName);
                    if (!string.IsNullOrEmpty(addressBlockModel.CityColumnName))
                        Record[addressBlockModel.CityColumnName] = record.GetSafeStringValue(addressBlockModel.CityColumnName);
                    if (!string.IsNullOrEmpty(addressBlockModel.StateColumnName))
                        Record[addressBlockModel.StateColumnName] = record.GetSafeStringValue(addressBlockModel.StateColumnName);
                    if (!string.IsNullOrEmpty(addressBlockModel.PostalCodeColumnName))
                        Record[addressBlockModel.PostalCodeColumnName] = record.GetSafeStringValue(addressBlockModel.PostalCodeColumnName);
                }
            }


        }
        else
        {
            ErrorMessage = $"Record was not found.  Expected record with ID '{RecordID}'";
        }

        IsRecordLoaded = !Record.IsNullOrEmpty() && Record.ContainsKey("_id") && Record.GetSafeStringValue("_id").Length > 0;
    }

    /// <summary>
    /// Returns true if the column names contain image OR if the content is a url to an image
    /// </summary>
    /// <returns></returns>
    private bool IsImage(string fieldName)
    {
        var content = Record.GetSafeStringValue(fieldName);
        return fieldName.ContainsAny(StringComparison.InvariantCultureIgnoreCase, "Image", "Picture", "Photo") // Possible an image column
               && (content.IsNullOrEmpty() || content.IsValidUri() || content.IsBase64String()); // Check content
    }

    /// <summary>
    /// Encapsulates logic around checking the record ID to determine if it is considered empty or whitespace
    /// </summary>
    /// <param name="recordID"></param>
    /// <returns></returns>
    private bool IsRecordIDEmpty(TDataListIdentifierType recordID)
    {
        var defaultValue = (typeof(TDataListIdentifierType).GetDefault() ?? string.Empty).ToString();
        return recordID == null || recordID.ToString() == defaultValue;
    }

    /// <summary>
    /// Show Edit Values dialog
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    private async Task ShowEditValuesDialog((string displayName, string textData, string columnName) data)
    {
        try
        {
            await _addEditDialog.OpenDialog(data.displayName, data.textData, data.columnName);
        }
        catch (Exception e)
        {
            await HandleExceptionAsync(e, "Sorry, we couldn't show the edit dialog because an error occurred!");
        }
    }

    /// <summary>
    /// Renders the edit form
    /// </summary>
    /// <param name="builder"></param>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "container-fluid b3-addone-editone " + _cssClassDataListName + " p-2");
        builder.AddAttribute(2, "data-test-id", "edit-one");
        builder.AddAttribute(3, "style", "min-width:200px");
        builder.AddAttribute(4, "id", "div_editone_container");

        builder.OpenComponent<InputComponents.Spinner>(6);
        builder.AddAttribute(7, "Show", ShowSpinner);
        builder.AddAttribute(8, "Text", SpinnerText);
        builder.CloseComponent();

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

        if (!ErrorMessage.IsNullOrEmpty())
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "px-0 m-2 row error text-danger");
            builder.AddContent(24, ErrorMessage);
            builder.CloseElement();
        }

        if (!Record.IsNullOrEmpty())
        {
            builder.OpenComponent<EditForm>(27);
            builder.AddAttribute(28, "EditContext", editContext);
            builder.AddAttribute(29, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            builder.AddAttribute(30, "novalidate", true);
            builder.AddAttribute(31, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();
        }

        builder.CloseElement();

        builder.AddMarkupContent(297, "<style type=\"text/css\">\n    .fieldset {\n        border: 1px solid #ddd;\n        margin-top: 1em;\n    }\n\n        .fieldset h1 {\n            font-size: 12px;\n            text-align: left;\n        }\n\n            .fieldset h1 span {\n                display: inline;\n                /*border: 1px solid #ddd;*/\n                border: 1px solid black;\n                background: #fff;\n                padding: 5px 10px;\n                position: relative;\n                top: -1.3em;\n            }\n</style>");
    }

    /// <summary>
    /// Renders the content of the edit form: the layout columns and the command buttons
    /// </summary>
    /// <param name="builder"></param>
    private void BuildFormContent(RenderTreeBuilder builder)
    {
        // Swallow the Enter key unless submission on Enter is allowed
        if (!AllowFormSubmissionOnEnter)
        {
            builder.AddMarkupContent(33, "<button type=\"submit\" onclick=\"return false;\" style=\"display:none;\"></button>");
        }

        builder.OpenComponent<Validators.CustomValidator>(35);
        builder.AddComponentReferenceCapture(36, value => CustomValidator = (Validators.CustomValidator)value);
        builder.CloseComponent();

        builder.OpenElement(38, "div");
        builder.AddContent(40, BeforeFormFieldsBeforeCommandButtonsTemplate);
        builder.CloseElement();

        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "row");

        // Index of the next address block to render
        var addressBlockIndex = 0;

        for (var columnIndex = 0; columnIndex < VisibleEditFieldsInGridColumns?.Count; columnIndex++)
        {
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "col-md");
            builder.AddAttribute(50, "style", "min-width: 300px");
            builder.AddAttribute(51, "id", "form-column_" + columnIndex);

            var fieldsInColumn = VisibleEditFieldsInGridColumns[columnIndex];
            if (fieldsInColumn != null)
            {
                var isFieldset = !ShouldIgnoreFieldsetGroupingConvention && fieldsInColumn.OfType<EditFieldModel>().Any(n => !string.IsNullOrEmpty(n.GroupName));

                builder.OpenElement(54, "div");
                builder.AddAttribute(55, "class", isFieldset ? "fieldset" : "");

                if (isFieldset && !fieldsInColumn.OfType<EditFieldModel>().First().GroupName.Equals("(empty)"))
                {
                    builder.OpenElement(58, "h1");
                    builder.OpenElement(59, "span");
                    builder.AddContent(60, fieldsInColumn.OfType<EditFieldModel>().First().GroupName);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                foreach (var editDataModel in fieldsInColumn)
                {
                    if (editDataModel is AddressBlockModel && AddressBlockModels != null && AddressBlockModels.Length > addressBlockIndex)
                    {
                        builder.OpenComponent<BlockComponents.AddressBlock>(64);
                        builder.AddAttribute(65, "ComponentID", addressBlockIndex + "-" + ComponentID);
                        builder.AddAttribute(66, "AddressBlockModel", AddressBlockModels[addressBlockIndex]);
                        builder.AddAttribute(67, "Record", Record);
                        builder.AddAttribute(68, "ValueChanged", EventCallback.Factory.Create<(string, object)>(this, x => UpdateModel(x.Item1, x.Item2)));
                        builder.CloseComponent();
                        addressBlockIndex++;
                    }

                    if (editDataModel is EditFieldModel editField)
                    {
                        BuildEditField(builder, editField);
                    }
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();

        builder.OpenElement(263, "div");
        builder.AddContent(265, AfterFormFieldsBeforeCommandButtonsTemplate);
        builder.CloseElement();

        builder.OpenElement(268, "div");
        builder.AddAttribute(269, "class", "mt-4 d-flex justify-content-between");

        if (ShowCancel)
        {
            builder.OpenElement(272, "div");
            builder.AddAttribute(273, "class", "me-auto");
            builder.OpenElement(275, "button");
            builder.AddAttribute(276, "type", "reset");
            builder.AddAttribute(277, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancelClicked));
            builder.AddAttribute(278, "class", "mx-1 btn btn-light btn-sm");
            builder.AddAttribute(279, "style", "min-width: 75px;");
            builder.AddContent(280, "Cancel");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(284, "div");
        builder.AddAttribute(285, "class", true);
        builder.OpenElement(287, "button");
        builder.AddAttribute(288, "type", "submit");
        builder.AddAttribute(289, "class", "mx-1 btn btn-primary btn-sm " + (IsFormValid ? "" : "disabled"));
        builder.AddAttribute(290, "style", "min-width: 75px;");
        builder.AddContent(291, "Save");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders the input control matching the type of a field
    /// </summary>
    /// <param name="builder"></param>
    /// <param name="editField"></param>
    private void BuildEditField(RenderTreeBuilder builder, EditFieldModel editField)
    {
        var elementID = "data_" + editField.SimplifiedName + "-" + ComponentID;

        if (editField.IsAutoGenerated)
        {
            builder.OpenElement(71, "input");
            builder.AddAttribute(72, "type", "hidden");
            builder.AddAttribute(73, "name", editField.Name);
            builder.AddAttribute(74, "id", "row_" + editField.SimplifiedName + "-" + ComponentID);
            builder.AddAttribute(75, "value", Record[editField.Name]);
            builder.AddAttribute(76, "class", "form-control");
            builder.CloseElement();
            return;
        }

        builder.OpenElement(79, "div");
        builder.AddAttribute(80, "class", "mb-3 editone-row");
        builder.AddAttribute(81, "id", "row_" + editField.SimplifiedName + "-" + ComponentID);

        if (editField.Type.IsBoolean())
        {
            builder.OpenComponent<InputComponents.BoolField>(84);
            builder.AddAttribute(85, "Value", Record.GetSafeBooleanValue(editField.Name, false));
            builder.AddAttribute(86, "Text", editField.DisplayName);
            builder.AddAttribute(87, "ID", elementID);
            builder.AddAttribute(88, "IsDisabled", editField.FieldDefinition.IsReadonly);
            builder.AddAttribute(89, "ValueChanged", EventCallback.Factory.Create<bool?>(this, newValue => { Record[editField.Name] = newValue; }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(92, "label");
            builder.AddAttribute(93, "class", "font-weight-bold form-label");
            builder.AddAttribute(94, "for", elementID);
            builder.AddContent(96, editField.Name == "FriendlyID" && !string.IsNullOrEmpty(FriendlyIDDisplayNameOverride) ? FriendlyIDDisplayNameOverride : editField.DisplayName);
            builder.CloseElement();

            if (editField.Type.IsDateTime() || editField.Type.IsLocalDate())
            {
                builder.OpenComponent<InputComponents.DateField>(100);
                builder.AddAttribute(101, "ID", elementID);
                builder.AddAttribute(102, "Value", Record.GetSafeDateTimeValue(editField.Name, false));
                builder.AddAttribute(103, "IsRequired", editField.IsRequired);
                builder.AddAttribute(104, "IsReadonly", editField.FieldDefinition.IsReadonly);
                builder.AddAttribute(105, "ValidationCssClasses", GetValidationCssClass(editField.Name));
                builder.AddAttribute(106, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, newValue => UpdateModel(editField.Name, newValue)));
                builder.AddAttribute(107, "OnException", EventCallback.Factory.Create<Exception>(this, ex => HandleExceptionAsync(ex)));
                builder.CloseComponent();

                builder.OpenComponent<FieldValidationMessage>(109);
                builder.AddAttribute(110, "For", editField.Name);
                builder.CloseComponent();
            }
            else if (editField.IsDefinedListType)
            {
                // Multiple values are stored as comma separated values
                var isMultiSelect = editField.Name.Contains("_CSV");
                if (isMultiSelect)
                {
                    builder.OpenComponent<DefinedListMultiSelectSF>(113);
                    builder.AddAttribute(114, "ID", $"data_{editField.SimplifiedName}-{ComponentID}-{Guid.NewGuid()}");
                    builder.AddAttribute(115, "DataStoreName", DataStoreName);
                    builder.AddAttribute(116, "DefinedListType", ColumnDefinitionExtensions.GetDefinedListTypeFromColumnName(editField.Name));
                    builder.AddAttribute(117, "Value", Record.GetSafeStringValue(editField.Name));
                    builder.AddAttribute(118, "PlaceHolderText", editField.FieldDefinition.PlaceholderText);
                    builder.AddAttribute(119, "ValidationCssClasses", GetValidationCssClass(editField.Name));
                    builder.AddAttribute(120, "ValueChanged", EventCallback.Factory.Create<string>(this, newItem => UpdateModel(editField.Name, newItem)));
                    builder.AddAttribute(121, "OnException", EventCallback.Factory.Create<Exception>(this, ex => HandleExceptionAsync(ex)));
                    builder.CloseComponent();

                    builder.OpenComponent<FieldValidationMessage>(123);
                    builder.AddAttribute(124, "For", editField.Name);
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<DefinedListDropDownSF>(127);
                    builder.AddAttribute(128, "ID", elementID);
                    builder.AddAttribute(129, "DataStoreName", DataStoreName);
                    builder.AddAttribute(130, "DefinedListType", ColumnDefinitionExtensions.GetDefinedListTypeFromColumnName(editField.Name));
                    builder.AddAttribute(131, "Value", Record.GetSafeStringValue(editField.Name));
                    builder.AddAttribute(132, "IsRequired", editField.IsRequired);
                    builder.AddAttribute(133, "PlaceHolderText", editField.FieldDefinition.PlaceholderText);
                    builder.AddAttribute(134, "AllowDefaultValueSelection", AllowDefaultValueSelection);
                    builder.AddAttribute(135, "ValueChanged", EventCallback.Factory.Create<string>(this, newItem => UpdateModel(editField.Name, newItem)));
                    builder.CloseComponent();

                    builder.OpenComponent<FieldValidationMessage>(137);
                    builder.AddAttribute(138, "For", editField.Name);
                    builder.CloseComponent();
                }
            }
            else if (editField.IsForeignKey)
            {
                builder.OpenComponent<InputComponents.ForeignKeySelectField>(141);
                builder.AddAttribute(142, "ID", elementID);
                builder.AddAttribute(143, "Value", Record[editField.Name]);
                builder.AddAttribute(144, "ForeignKey", editField.Name);
                builder.AddAttribute(145, "DataStoreName", DataStoreName);
                builder.AddAttribute(146, "DataListName", DataListName);
                builder.AddAttribute(147, "IsRequired", editField.IsRequired);
                builder.AddAttribute(148, "IsDisabled", editField.FieldDefinition.IsReadonly);
                builder.AddAttribute(149, "ValidationCssClasses", GetValidationCssClass(editField.Name));
                builder.AddAttribute(150, "SelectedItemChanged", EventCallback.Factory.Create<SelectListItem>(this, newItem => UpdateModel(editField.Name, newItem.FriendlyID)));
                builder.AddAttribute(151, "OnException", EventCallback.Factory.Create<Exception>(this, ex => HandleExceptionAsync(ex)));
                builder.CloseComponent();

                builder.OpenComponent<FieldValidationMessage>(153);
                builder.AddAttribute(154, "For", editField.Name);
                builder.CloseComponent();
            }
            else if (IsImage(editField.Name))
            {
                builder.OpenComponent<InputComponents.ImageControl>(157);
                builder.AddAttribute(158, "ID", elementID);
                builder.AddAttribute(159, "Value", Record[editField.Name]);
                builder.AddAttribute(160, "IsRequired", editField.IsRequired);
                builder.AddAttribute(161, "ValueChanged", EventCallback.Factory.Create<string>(this, newValue => UpdateModel(editField.Name, newValue)));
                builder.CloseComponent();

                builder.OpenComponent<FieldValidationMessage>(163);
                builder.AddAttribute(164, "For", editField.Name);
                builder.CloseComponent();
            }
            else if (editField.FieldDefinition is CurrencyFieldDefinition currencyField)
            {
                builder.OpenComponent<InputComponents.CurrencyField>(167);
                builder.AddAttribute(168, "ID", elementID);
                builder.AddAttribute(169, "Value", Record[editField.Name]);
                builder.AddAttribute(170, "Min", currencyField.MinValue);
                builder.AddAttribute(171, "Max", currencyField.MaxValue);
                builder.AddAttribute(172, "Step", currencyField.Step);
                builder.AddAttribute(173, "CurrencySymbol", currencyField.CurrencySymbol);
                builder.AddAttribute(174, "IsRequired", editField.IsRequired);
                builder.AddAttribute(175, "IsReadonly", editField.FieldDefinition.IsReadonly);
                builder.AddAttribute(176, "Placeholder", editField.FieldDefinition.PlaceholderText);
                builder.AddAttribute(177, "ValidationCssClasses", GetValidationCssClass(editField.Name));
                builder.AddAttribute(178, "ValueChanged", EventCallback.Factory.Create<object>(this, newValue => UpdateModel(editField.Name, newValue)));
                builder.CloseComponent();

                builder.OpenComponent<FieldValidationMessage>(180);
                builder.AddAttribute(181, "For", editField.Name);
                builder.CloseComponent();
            }
            else if (editField.FieldDefinition is NumberFieldDefinition numberField)
            {
                builder.OpenComponent<InputComponents.NumberField>(184);
                builder.AddAttribute(185, "ID", elementID);
                builder.AddAttribute(186, "HtmlInputType", numberField.InputType);
                builder.AddAttribute(187, "Value", Record[editField.Name]);
                builder.AddAttribute(188, "Min", numberField.MinValue);
                builder.AddAttribute(189, "Max", numberField.MaxValue);
                builder.AddAttribute(190, "Step", numberField.Step);
                builder.AddAttribute(191, "IsRequired", editField.IsRequired);
                builder.AddAttribute(192, "IsReadonly", editField.FieldDefinition.IsReadonly);
                builder.AddAttribute(193, "Placeholder", editField.FieldDefinition.PlaceholderText);
                builder.AddAttribute(194, "ValidationCssClasses", GetValidationCssClass(editField.Name));
                builder.AddAttribute(195, "ValueChanged", EventCallback.Factory.Create<object>(this, newValue => UpdateModel(editField.Name, newValue)));
                builder.CloseComponent();

                builder.OpenComponent<FieldValidationMessage>(197);
                builder.AddAttribute(198, "For", editField.Name);
                builder.CloseComponent();
            }
            else if (editField.FieldDefinition is TextFieldDefinition textField)
            {
                builder.OpenComponent<InputComponents.TextField>(201);
                builder.AddAttribute(202, "ID", elementID);
                builder.AddAttribute(203, "HtmlInputType", textField.InputType);
                builder.AddAttribute(204, "Value", Record.GetSafeStringValue(editField.Name));
                builder.AddAttribute(205, "IsRequired", editField.IsRequired);
                builder.AddAttribute(206, "IsReadonly", editField.FieldDefinition.IsReadonly);
                builder.AddAttribute(207, "MinLength", (decimal?)textField.MinLength);
                builder.AddAttribute(208, "MaxLength", (decimal?)textField.MaxLength);
                builder.AddAttribute(209, "Pattern", textField.RegexPattern);
                builder.AddAttribute(210, "Placeholder", editField.FieldDefinition.PlaceholderText);
                builder.AddAttribute(211, "FieldName", editField.Name);
                builder.AddAttribute(212, "ValidationCssClasses", GetValidationCssClass(editField.Name));
                builder.AddAttribute(213, "ValueChanged", EventCallback.Factory.Create<object>(this, newValue => UpdateModel(editField.Name, newValue)));
                builder.AddAttribute(214, "AllowEdit", true);
                builder.AddAttribute(215, "FriendlyName", editField.DisplayName);
                builder.AddAttribute(216, "IsEditable", false);
                builder.AddAttribute(217, "OnException", EventCallback.Factory.Create<Exception>(this, ex => HandleExceptionAsync(ex)));
                builder.AddAttribute(218, "OnEditIconClick", EventCallback.Factory.Create<(string, string, string)>(this, ShowEditValuesDialog));
                builder.CloseComponent();

                builder.OpenComponent<FieldValidationMessage>(220);
                builder.AddAttribute(221, "For", editField.Name);
                builder.CloseComponent();

                builder.OpenComponent<AddEditFieldValueDialog>(223);
                builder.AddAttribute(224, "IsEdit", true);
                builder.AddAttribute(225, "OnEdit", EventCallback.Factory.Create<(string, string)>(this, HandleOnEdit));
                builder.AddComponentReferenceCapture(226, value => _addEditDialog = (AddEditFieldValueDialog)value);
                builder.CloseComponent();
            }
            else if (editField.FieldDefinition is TextAreaFieldDefinition textAreaField)
            {
                builder.OpenComponent<InputComponents.TextAreaField>(229);
                builder.AddAttribute(230, "ID", elementID);
                builder.AddAttribute(231, "Value", Record.GetSafeStringValue(editField.Name));
                builder.AddAttribute(232, "IsRequired", editField.IsRequired);
                builder.AddAttribute(233, "Rows", textAreaField.Rows);
                builder.AddAttribute(234, "IsReadonly", editField.FieldDefinition.IsReadonly);
                builder.AddAttribute(235, "MaxLength", (decimal?)textAreaField.MaxLength);
                builder.AddAttribute(236, "Placeholder", editField.FieldDefinition.PlaceholderText);
                builder.AddAttribute(237, "ValidationCssClasses", GetValidationCssClass(editField.Name));
                builder.AddAttribute(238, "Height", textAreaField.Height.GetValueOrDefault());
                builder.AddAttribute(239, "ValueChanged", EventCallback.Factory.Create<object>(this, newValue => UpdateModel(editField.Name, newValue)));
                builder.CloseComponent();

                builder.OpenComponent<FieldValidationMessage>(241);
                builder.AddAttribute(242, "For", editField.Name);
                builder.CloseComponent();
            }
            else if (editField.FieldDefinition is WysiwygFieldDefinition)
            {
                var content = Record.GetSafeStringValue(editField.Name);

                builder.OpenComponent<InputComponents.RichTextEditor>(245);
                builder.AddAttribute(246, "ID", elementID);
                builder.AddAttribute(247, "Value", content);
                builder.AddAttribute(248, "WysiwygToolbarItems", WysiwygToolbarItems);
                builder.AddAttribute(249, "IsRequired", editField.IsRequired);
                builder.AddAttribute(250, "ValueChanged", EventCallback.Factory.Create<string>(this, newValue => UpdateModel(editField.Name, newValue)));
                builder.CloseComponent();

                builder.OpenComponent<FieldValidationMessage>(252);
                builder.AddAttribute(253, "For", editField.Name);
                builder.CloseComponent();
            }
        }

        builder.CloseElement();
    }

    private AddEditFieldValueDialog _addEditDialog;

    protected CustomValidator CustomValidator;

    protected bool ShowReloadError;
    protected EditContext editContext;

    /// <summary>
    /// The friendly menu item name for this component
    /// </summary>
    public string Name => "EditOne";

    /// <summary>
    /// The page route on which to expose this component
    /// </summary>
    /// <remarks>
    /// null or empty string will not register a route for this component
    /// </remarks>
    public string Page { get; }

    /// <summary>
    /// The Blazor component to create a route for
    /// </summary>
    /// <remarks>
    /// null will not register a route for this component
    /// </remarks>
    public Type Component { get; }

    /// <summary>
    /// Populate this property to automatically add a menu item for this component
    /// to the page navigation menu
    /// </summary>
    /// <remarks>
    /// null will not add a menu item for this component
    /// </remarks>
    /// <remarks>
    /// this property should only be populated when the controlling application is configured to
    /// use an MVC layout instead of the LoginLayout
    /// </remarks>
    public IMenuItem MenuItem => null;

}
