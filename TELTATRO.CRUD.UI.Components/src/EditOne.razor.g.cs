#pragma warning disable 1591

namespace TELTATRO.CRUD.UI.Components
{
    using System;
    using System.Linq;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Web;
    using Syncfusion.Blazor.RichTextEditor;
    using TELTATRO.CRUD.UI.Components.EditFields;
    using TELTATRO.CRUD.UI.Components.Events;
    using TELTATRO.CRUD.UI.Components.InputComponents;
    using TELTATRO.CRUD.UI.Components.Validators;
    using TELTATRO.CRUD.Core.Columns;
    using TELTATRO.CRUD.Core.Extensions;
    using TELTATRO.CRUD.DataAccess;
    using TELTATRO.CRUD.DataAccess.Exceptions;
    using TELTATRO.CRUD.UI.Components.InputComponents.Model;
    using TELTATRO.CRUD.UI.Components.Model;
    using TELTATRO.CRUD.UI.Components.Model.Blocks;
    using TELTATRO.Common.ErrorHandling.Exceptions;
    using TELTATRO.Data.Core.Dictionaries;
    using TELTATRO.Common.Logging;
    using TELTATRO.Common.OtherExtensions;
    using TELTATRO.UI.Components;
    using System.Security.Claims;
    using TELTATRO.CRUD.Core.Compliance;

    public partial class EditOne<TDataListIdentifierType> : ComponentBase, TELTATRO.Common.DynamicComponent.IDynamicComponent
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "container-fluid b3-addone-editone " + ( _cssClassDataListName ) + " p-2");
            __builder.AddAttribute(2, "data-test-id", "edit-one");
            __builder.AddAttribute(3, "style", "min-width:200px");
            __builder.AddAttribute(4, "id", "div_editone_container");
            __builder.AddMarkupContent(5, "\n    ");
            __builder.OpenComponent<TELTATRO.CRUD.UI.Components.InputComponents.Spinner>(6);
            __builder.AddAttribute(7, "Show", ShowSpinner);
            __builder.AddAttribute(8, "Text", SpinnerText);
            __builder.CloseComponent();
            __builder.AddMarkupContent(9, "\n");

            if (ShowReloadError)
            {
                __builder.AddContent(10, "        ");
                __builder.OpenElement(11, "div");
                __builder.AddAttribute(12, "class", "px-0 m-2 row error text-danger");
                __builder.AddContent(13, " Could not connect to the server.  Please ");
                __builder.OpenElement(14, "a");
                __builder.AddAttribute(15, "class", "px-1");
                __builder.AddAttribute(16, "href", "#");
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(17, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, HandleRefresh));
                __builder.AddContent(18, "refresh");
                __builder.CloseElement();
                __builder.AddContent(19, " to try again");
                __builder.CloseElement();
                __builder.AddMarkupContent(20, "\n");
            }

            if (!ErrorMessage.IsNullOrEmpty())
            {
                __builder.AddContent(21, "        ");
                __builder.OpenElement(22, "div");
                __builder.AddAttribute(23, "class", "px-0 m-2 row error text-danger");
                __builder.AddContent(24, ErrorMessage);
                __builder.CloseElement();
                __builder.AddMarkupContent(25, "\n");
            }

            if (!Record.IsNullOrEmpty())
            {
                __builder.AddContent(26, "        ");
                __builder.OpenComponent<Microsoft.AspNetCore.Components.Forms.EditForm>(27);
                __builder.AddAttribute(28, "EditContext", editContext);
                __builder.AddAttribute(29, "OnSubmit", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Forms.EditContext>(this, HandleValidSubmit));
                __builder.AddAttribute(30, "novalidate", true);
                __builder.AddAttribute(31, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Forms.EditContext>)((context) => (__builder2) => {
                    __builder2.AddMarkupContent(32, "\n\n");
                    if (!AllowFormSubmissionOnEnter)
                    {
                        __builder2.AddMarkupContent(33, "                <button type=\"submit\" onclick=\"return false;\" style=\"display:none;\"></button>\n");
                    }
                    __builder2.AddMarkupContent(34, "\n            ");
                    __builder2.OpenComponent<TELTATRO.CRUD.UI.Components.Validators.CustomValidator>(35);
                    __builder2.AddComponentReferenceCapture(36, (__value) => {
                        CustomValidator = (TELTATRO.CRUD.UI.Components.Validators.CustomValidator)__value;
                    }
                    );
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(37, "\n\n            ");
                    __builder2.OpenElement(38, "div");
                    __builder2.AddMarkupContent(39, "\n                ");
                    __builder2.AddContent(40, BeforeFormFieldsBeforeCommandButtonsTemplate);
                    __builder2.AddMarkupContent(41, "\n            ");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(42, "\n\n            ");
                    __builder2.OpenElement(43, "div");
                    __builder2.AddAttribute(44, "class", "row");
                    __builder2.AddMarkupContent(45, "\n");
                    int addressBlockIndex = 0;
                    __builder2.AddMarkupContent(46, "\n");
                    for (int j = 0; j < VisibleEditFieldsInGridColumns?.Count; j++)
                    {
                        __builder2.AddContent(47, "                    ");
                        __builder2.OpenElement(48, "div");
                        __builder2.AddAttribute(49, "class", "col-md");
                        __builder2.AddAttribute(50, "style", "min-width: min(300px, 100%)");
                        __builder2.AddAttribute(51, "id", "form-column_" + (j));
                        __builder2.AddMarkupContent(52, "\n\n");
                        if (VisibleEditFieldsInGridColumns[j] != null)
                        {
                            var groupByName = !ShouldIgnoreFieldsetGroupingConvention && VisibleEditFieldsInGridColumns[j].OfType<EditFieldModel>().Any(n => !string.IsNullOrEmpty(n.GroupName));
                            __builder2.AddContent(53, "                            ");
                            __builder2.OpenElement(54, "div");
                            __builder2.AddAttribute(55, "class", groupByName ? "fieldset" : "");
                            __builder2.AddMarkupContent(56, "\n");
                            if (groupByName && VisibleEditFieldsInGridColumns[j].OfType<EditFieldModel>().First().GroupName.Equals("(empty)") == false)
                            {
                                __builder2.AddContent(57, "                                    ");
                                __builder2.OpenElement(58, "h1");
                                __builder2.OpenElement(59, "span");
                                __builder2.AddContent(60, VisibleEditFieldsInGridColumns[j].OfType<EditFieldModel>().First().GroupName);
                                __builder2.CloseElement();
                                __builder2.CloseElement();
                                __builder2.AddMarkupContent(61, "\n");
                            }
                            __builder2.AddMarkupContent(62, "\n");
                            foreach (var column in VisibleEditFieldsInGridColumns[j])
                            {
                                if (column is AddressBlockModel && AddressBlockModels != null && AddressBlockModels.Length > addressBlockIndex)
                                {
                                    __builder2.AddContent(63, "                                        ");
                                    __builder2.OpenComponent<TELTATRO.CRUD.UI.Components.BlockComponents.AddressBlock>(64);
                                    __builder2.AddAttribute(65, "ComponentID", addressBlockIndex + "-" + ComponentID);
                                    __builder2.AddAttribute(66, "AddressBlockModel", AddressBlockModels[addressBlockIndex]);
                                    __builder2.AddAttribute(67, "Record", Record);
                                    __builder2.AddAttribute(68, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.ValueTuple<string, object>>(this, async (x) => { await UpdateModel(x.Item1, x.Item2); }));
                                    __builder2.CloseComponent();
                                    __builder2.AddMarkupContent(69, "\n");
                                    addressBlockIndex++;
                                }

                                var editField = column as EditFieldModel;

                                if (editField != null)
                                {
                                    if (editField.IsAutoGenerated)
                                    {
                                        __builder2.AddContent(70, "                                            ");
                                        __builder2.OpenElement(71, "input");
                                        __builder2.AddAttribute(72, "type", "hidden");
                                        __builder2.AddAttribute(73, "name", editField.Name);
                                        __builder2.AddAttribute(74, "id", "row_" + (editField.SimplifiedName) + "-" + (ComponentID));
                                        __builder2.AddAttribute(75, "value", Record[editField.Name]);
                                        __builder2.AddAttribute(76, "class", "form-control");
                                        __builder2.CloseElement();
                                        __builder2.AddMarkupContent(77, "\n");
                                    }
                                    else
                                    {
                                        __builder2.AddContent(78, "                                        ");
                                        __builder2.OpenElement(79, "div");
                                        __builder2.AddAttribute(80, "class", "mb-3 editone-row");
                                        __builder2.AddAttribute(81, "id", "row_" + (editField.SimplifiedName) + "-" + (ComponentID));
                                        __builder2.AddMarkupContent(82, "\n\n");
                                        if (editField.Type.IsBoolean())
                                        {
                                            __builder2.AddContent(83, "                                                ");
                                            __builder2.OpenComponent<TELTATRO.CRUD.UI.Components.InputComponents.BoolField>(84);
                                            __builder2.AddAttribute(85, "Value", (object)Record.GetSafeBooleanValue(editField.Name));
                                            __builder2.AddAttribute(86, "Text", editField.DisplayName);
                                            __builder2.AddAttribute(87, "ID", "data_" + editField.SimplifiedName + "-" + ComponentID);
                                            __builder2.AddAttribute(88, "IsDisabled", editField.FieldDefinition.IsReadonly);
                                            __builder2.AddAttribute(89, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<bool>>(this, newValue => UpdateModel(editField.Name, newValue)));
                                            __builder2.CloseComponent();
                                            __builder2.AddMarkupContent(90, "\n");
                                        }
                                        else
                                        {
                                            __builder2.AddContent(91, "                                                ");
                                            __builder2.OpenElement(92, "label");
                                            __builder2.AddAttribute(93, "class", "font-weight-bold form-label");
                                            __builder2.AddAttribute(94, "for", "data_" + (editField.SimplifiedName) + "-" + (ComponentID));
                                            __builder2.AddMarkupContent(95, "\n                                                    ");
                                            __builder2.AddContent(96, editField.Name == "FriendlyID" && !string.IsNullOrEmpty(FriendlyIDDisplayNameOverride) ? FriendlyIDDisplayNameOverride : editField.DisplayName);
                                            __builder2.AddMarkupContent(97, "\n                                                ");
                                            __builder2.CloseElement();
                                            __builder2.AddMarkupContent(98, "\n");
                                            if (editField.Type.IsDateTime() || editField.Type.IsLocalDate())
                                            {
                                                __builder2.AddContent(99, "                                                    ");
                                                __builder2.OpenComponent<TELTATRO.CRUD.UI.Components.InputComponents.DateField>(100);
                                                __builder2.AddAttribute(101, "ID", "data_" + editField.SimplifiedName + "-" + ComponentID);
                                                __builder2.AddAttribute(102, "Value", (object)Record.GetSafeDateTimeValue(editField.Name));
                                                __builder2.AddAttribute(103, "IsRequired", editField.IsRequired);
                                                __builder2.AddAttribute(104, "IsReadonly", editField.FieldDefinition.IsReadonly);
                                                __builder2.AddAttribute(105, "ValidationCssClasses", GetValidationCssClass(editField.Name));
                                                __builder2.AddAttribute(106, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<System.DateTime>>(this, newValue => UpdateModel(editField.Name, newValue)));
                                                __builder2.AddAttribute(107, "OnException", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Exception>(this, ex => HandleExceptionAsync(ex, "Sorry, we couldn't save the record because an error occurred!")));
                                                __builder2.CloseComponent();
                                                __builder2.AddMarkupContent(108, "\n                                                    ");
                                                __builder2.OpenComponent<FieldValidationMessage>(109);
                                                __builder2.AddAttribute(110, "For", editField.Name);
                                                __builder2.CloseComponent();
                                                __builder2.AddMarkupContent(111, "\n");
                                            }
                                            else if (editField.IsDefinedListType)
                                            {
                                                var isMultiSelect = editField.Name.Contains("_CSV");
                                                if (isMultiSelect)
                                                {
                                                    __builder2.AddContent(121, LockWhenReadOnly(editField.FieldDefinition.IsReadonly, __builder3 => {
                                                        __builder3.OpenComponent<TELTATRO.UI.Components.DefinedListMultiSelectSF>(112);
                                                        __builder3.AddAttribute(113, "ID", $"data_{editField.SimplifiedName}-{ComponentID}");
                                                        __builder3.AddAttribute(114, "DataStoreName", DataStoreName);
                                                        __builder3.AddAttribute(115, "DefinedListType", editField.Name.GetDefinedListTypeFromColumnName());
                                                        __builder3.AddAttribute(116, "Value", Record.GetSafeStringValue(editField.Name));
                                                        __builder3.AddAttribute(117, "PlaceHolderText", editField.FieldDefinition.PlaceholderText);
                                                        __builder3.AddAttribute(118, "ValidationCssClasses", GetValidationCssClass(editField.Name));
                                                        __builder3.AddAttribute(119, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, newItem => UpdateModel(editField.Name, newItem)));
                                                        __builder3.AddAttribute(120, "OnException", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Exception>(this, ex => HandleExceptionAsync(ex, "Sorry, we couldn't save the record because an error occurred!")));
                                                        __builder3.CloseComponent();
                                                    }));
                                                    __builder2.AddContent(122, "                                                        ");
                                                    __builder2.OpenComponent<FieldValidationMessage>(123);
                                                    __builder2.AddAttribute(124, "For", editField.Name);
                                                    __builder2.CloseComponent();
                                                    __builder2.AddMarkupContent(125, "\n");
                                                }
                                                else
                                                {
                                                    __builder2.AddContent(136, LockWhenReadOnly(editField.FieldDefinition.IsReadonly, __builder3 => {
                                                        __builder3.OpenComponent<TELTATRO.UI.Components.DefinedListDropDownSF>(126);
                                                        __builder3.AddAttribute(127, "ID", "data_" + editField.SimplifiedName + "-" + ComponentID);
                                                        __builder3.AddAttribute(128, "DataStoreName", DataStoreName);
                                                        __builder3.AddAttribute(129, "DefinedListType", editField.Name.GetDefinedListTypeFromColumnName());
                                                        __builder3.AddAttribute(130, "Value", Record.GetSafeStringValue(editField.Name));
                                                        __builder3.AddAttribute(131, "IsRequired", editField.IsRequired);
                                                        __builder3.AddAttribute(132, "PlaceHolderText", editField.FieldDefinition.PlaceholderText);
                                                        __builder3.AddAttribute(133, "AllowDefaultValueSelection", AllowDefaultValueSelection);
                                                        __builder3.AddAttribute(134, "ValidationCssClasses", GetValidationCssClass(editField.Name));
                                                        __builder3.AddAttribute(135, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, newItem => UpdateModel(editField.Name, newItem)));
                                                        __builder3.CloseComponent();
                                                    }));
                                                    __builder2.AddContent(137, "                                                        ");
                                                    __builder2.OpenComponent<FieldValidationMessage>(138);
                                                    __builder2.AddAttribute(139, "For", editField.Name);
                                                    __builder2.CloseComponent();
                                                    __builder2.AddMarkupContent(140, "\n");
                                                }
                                            }
                                            else if (editField.IsForeignKey)
                                            {
                                                __builder2.AddContent(141, "                                                    ");
                                                __builder2.OpenComponent<TELTATRO.CRUD.UI.Components.InputComponents.ForeignKeySelectField>(142);
                                                __builder2.AddAttribute(143, "ID", "data_" + editField.SimplifiedName + "-" + ComponentID);
                                                __builder2.AddAttribute(144, "Value", Record[editField.Name]);
                                                __builder2.AddAttribute(145, "ForeignKey", editField.Name);
                                                __builder2.AddAttribute(146, "DataStoreName", DataStoreName);
                                                __builder2.AddAttribute(147, "DataListName", DataListName);
                                                __builder2.AddAttribute(148, "IsRequired", editField.IsRequired);
                                                __builder2.AddAttribute(149, "IsDisabled", editField.FieldDefinition.IsReadonly);
                                                __builder2.AddAttribute(150, "ValidationCssClasses", GetValidationCssClass(editField.Name));
                                                __builder2.AddAttribute(151, "SelectedItemChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<TELTATRO.CRUD.UI.Components.InputComponents.Model.SelectListItem>(this, newItem => UpdateModel(editField.Name, newItem.FriendlyID)));
                                                __builder2.AddAttribute(152, "OnException", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Exception>(this, ex => HandleExceptionAsync(ex, "Sorry, we couldn't save the record because an error occurred!")));
                                                __builder2.CloseComponent();
                                                __builder2.AddMarkupContent(153, "\n                                                    ");
                                                __builder2.OpenComponent<FieldValidationMessage>(154);
                                                __builder2.AddAttribute(155, "For", editField.Name);
                                                __builder2.CloseComponent();
                                                __builder2.AddMarkupContent(156, "\n");
                                            }
                                            else if (IsImage(editField.Name))
                                            {
                                                __builder2.AddContent(162, LockWhenReadOnly(editField.FieldDefinition.IsReadonly, __builder3 => {
                                                    __builder3.OpenComponent<TELTATRO.CRUD.UI.Components.InputComponents.ImageControl>(157);
                                                    __builder3.AddAttribute(158, "ID", "data_" + editField.SimplifiedName + "-" + ComponentID);
                                                    __builder3.AddAttribute(159, "Value", Record[editField.Name]);
                                                    __builder3.AddAttribute(160, "IsRequired", editField.IsRequired);
                                                    __builder3.AddAttribute(161, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, newValue => UpdateModel(editField.Name, newValue)));
                                                    __builder3.CloseComponent();
                                                }));
                                                __builder2.AddContent(163, "                                                    ");
                                                __builder2.OpenComponent<FieldValidationMessage>(164);
                                                __builder2.AddAttribute(165, "For", editField.Name);
                                                __builder2.CloseComponent();
                                                __builder2.AddMarkupContent(166, "\n");
                                            }
                                            else if (editField.FieldDefinition is CurrencyFieldDefinition)
                                            {
                                                var fd = editField.FieldDefinition as CurrencyFieldDefinition;
                                                __builder2.AddContent(167, "                                                    ");
                                                __builder2.OpenComponent<TELTATRO.CRUD.UI.Components.InputComponents.CurrencyField>(168);
                                                __builder2.AddAttribute(169, "ID", "data_" + editField.SimplifiedName + "-" + ComponentID);
                                                __builder2.AddAttribute(170, "Value", Record[editField.Name]);
                                                __builder2.AddAttribute(171, "Min", fd.MinValue);
                                                __builder2.AddAttribute(172, "Max", fd.MaxValue);
                                                __builder2.AddAttribute(173, "Step", fd.Step);
                                                __builder2.AddAttribute(174, "CurrencySymbol", fd.CurrencySymbol);
                                                __builder2.AddAttribute(175, "IsRequired", editField.IsRequired);
                                                __builder2.AddAttribute(176, "IsReadonly", editField.FieldDefinition.IsReadonly);
                                                __builder2.AddAttribute(177, "Placeholder", editField.FieldDefinition.PlaceholderText);
                                                __builder2.AddAttribute(178, "ValidationCssClasses", GetValidationCssClass(editField.Name));
                                                __builder2.AddAttribute(179, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<object>(this, newValue => UpdateModel(editField.Name, newValue)));
                                                __builder2.CloseComponent();
                                                __builder2.AddMarkupContent(180, "\n                                                    ");
                                                __builder2.OpenComponent<FieldValidationMessage>(181);
                                                __builder2.AddAttribute(182, "For", editField.Name);
                                                __builder2.CloseComponent();
                                                __builder2.AddMarkupContent(183, "\n");
                                            }
                                            else if (editField.FieldDefinition is NumberFieldDefinition)
                                            {
                                                var fd = editField.FieldDefinition as NumberFieldDefinition;
                                                __builder2.AddContent(184, "                                                    ");
                                                __builder2.OpenComponent<TELTATRO.CRUD.UI.Components.InputComponents.NumberField>(185);
                                                __builder2.AddAttribute(186, "ID", "data_" + editField.SimplifiedName + "-" + ComponentID);
                                                __builder2.AddAttribute(187, "HtmlInputType", fd.InputType);
                                                __builder2.AddAttribute(188, "Value", Record[editField.Name]);
                                                __builder2.AddAttribute(189, "Min", fd.MinValue);
                                                __builder2.AddAttribute(190, "Max", fd.MaxValue);
                                                __builder2.AddAttribute(191, "Step", fd.Step);
                                                __builder2.AddAttribute(192, "IsRequired", editField.IsRequired);
                                                __builder2.AddAttribute(193, "IsReadonly", editField.FieldDefinition.IsReadonly);
                                                __builder2.AddAttribute(194, "Placeholder", editField.FieldDefinition.PlaceholderText);
                                                __builder2.AddAttribute(195, "ValidationCssClasses", GetValidationCssClass(editField.Name));
                                                __builder2.AddAttribute(196, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<object>(this, newValue => UpdateModel(editField.Name, newValue)));
                                                __builder2.CloseComponent();
                                                __builder2.AddMarkupContent(197, "\n                                                    ");
                                                __builder2.OpenComponent<FieldValidationMessage>(198);
                                                __builder2.AddAttribute(199, "For", editField.Name);
                                                __builder2.CloseComponent();
                                                __builder2.AddMarkupContent(200, "\n");
                                            }
                                            else if (editField.FieldDefinition is TextFieldDefinition)
                                            {
                                                var fd = editField.FieldDefinition as TextFieldDefinition;
                                                __builder2.AddContent(201, "                                                    ");
                                                __builder2.OpenComponent<TELTATRO.CRUD.UI.Components.InputComponents.TextField>(202);
                                                __builder2.AddAttribute(203, "ID", "data_" + editField.SimplifiedName + "-" + ComponentID);
                                                __builder2.AddAttribute(204, "HtmlInputType", fd.InputType);
                                                __builder2.AddAttribute(205, "Value", (object)Record.GetSafeStringValue(editField.Name));
                                                __builder2.AddAttribute(206, "IsRequired", editField.IsRequired);
                                                __builder2.AddAttribute(207, "IsReadonly", editField.FieldDefinition.IsReadonly);
                                                __builder2.AddAttribute(208, "MinLength", (decimal?)fd.MinLength);
                                                __builder2.AddAttribute(209, "MaxLength", (decimal?)fd.MaxLength);
                                                __builder2.AddAttribute(210, "Pattern", fd.RegexPattern);
                                                __builder2.AddAttribute(211, "Placeholder", editField.FieldDefinition.PlaceholderText);
                                                __builder2.AddAttribute(212, "FieldName", editField.Name);
                                                __builder2.AddAttribute(213, "ValidationCssClasses", GetValidationCssClass(editField.Name));
                                                __builder2.AddAttribute(214, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<object>(this, newValue => UpdateModel(editField.Name, newValue)));
                                                __builder2.AddAttribute(215, "AllowEdit", true);
                                                __builder2.AddAttribute(216, "FriendlyName", editField.DisplayName);
                                                __builder2.AddAttribute(217, "IsEditable", false);
                                                __builder2.AddAttribute(218, "OnException", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Exception>(this, ex => HandleExceptionAsync(ex, "Sorry, we couldn't save the record because an error occurred!")));
                                                __builder2.AddAttribute(219, "OnEditIconClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.ValueTuple<string, string, string>>(this, ShowEditValuesDialog));
                                                __builder2.CloseComponent();
                                                __builder2.AddMarkupContent(220, "\n                                                    ");
                                                __builder2.OpenComponent<FieldValidationMessage>(221);
                                                __builder2.AddAttribute(222, "For", editField.Name);
                                                __builder2.CloseComponent();
                                                __builder2.AddMarkupContent(223, "\n                                                    ");
                                                __builder2.OpenComponent<AddEditFieldValueDialog>(224);
                                                __builder2.AddAttribute(225, "IsEdit", true);
                                                __builder2.AddAttribute(226, "OnEdit", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.ValueTuple<string, string>>(this, HandleOnEdit));
                                                __builder2.AddComponentReferenceCapture(227, (__value) => {
                                                    _addEditDialog = (AddEditFieldValueDialog)__value;
                                                }
                                                );
                                                __builder2.CloseComponent();
                                                __builder2.AddMarkupContent(228, "\n");
                                            }
                                            else if (editField.FieldDefinition is TextAreaFieldDefinition)
                                            {
                                                var taFd = editField.FieldDefinition as TextAreaFieldDefinition;
                                                __builder2.AddContent(229, "                                                    ");
                                                __builder2.OpenComponent<TELTATRO.CRUD.UI.Components.InputComponents.TextAreaField>(230);
                                                __builder2.AddAttribute(231, "ID", "data_" + editField.SimplifiedName + "-" + ComponentID);
                                                __builder2.AddAttribute(232, "Value", (object)Record.GetSafeStringValue(editField.Name));
                                                __builder2.AddAttribute(233, "IsRequired", editField.IsRequired);
                                                __builder2.AddAttribute(234, "Rows", taFd.Rows);
                                                __builder2.AddAttribute(235, "IsReadonly", editField.FieldDefinition.IsReadonly);
                                                __builder2.AddAttribute(236, "MaxLength", (decimal?)taFd.MaxLength);
                                                __builder2.AddAttribute(237, "Placeholder", editField.FieldDefinition.PlaceholderText);
                                                __builder2.AddAttribute(238, "ValidationCssClasses", GetValidationCssClass(editField.Name));
                                                __builder2.AddAttribute(239, "Height", taFd.Height ?? 0);
                                                __builder2.AddAttribute(240, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<object>(this, newValue => UpdateModel(editField.Name, newValue)));
                                                __builder2.CloseComponent();
                                                __builder2.AddMarkupContent(241, "\n                                                    ");
                                                __builder2.OpenComponent<FieldValidationMessage>(242);
                                                __builder2.AddAttribute(243, "For", editField.Name);
                                                __builder2.CloseComponent();
                                                __builder2.AddMarkupContent(244, "\n");
                                            }
                                            else if (editField.FieldDefinition is WysiwygFieldDefinition)
                                            {
                                                string value = Record.GetSafeStringValue(editField.Name);
                                                __builder2.AddContent(251, LockWhenReadOnly(editField.FieldDefinition.IsReadonly, __builder3 => {
                                                    __builder3.OpenComponent<TELTATRO.CRUD.UI.Components.InputComponents.RichTextEditor>(245);
                                                    __builder3.AddAttribute(246, "ID", "data_" + editField.SimplifiedName + "-" + ComponentID);
                                                    __builder3.AddAttribute(247, "Value", value);
                                                    __builder3.AddAttribute(248, "WysiwygToolbarItems", WysiwygToolbarItems);
                                                    __builder3.AddAttribute(249, "IsRequired", editField.IsRequired);
                                                    __builder3.AddAttribute(250, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, newValue => UpdateModel(editField.Name, newValue)));
                                                    __builder3.CloseComponent();
                                                }));
                                                __builder2.AddContent(252, "                                                    ");
                                                __builder2.OpenComponent<FieldValidationMessage>(253);
                                                __builder2.AddAttribute(254, "For", editField.Name);
                                                __builder2.CloseComponent();
                                                __builder2.AddMarkupContent(255, "\n");
                                            }
                                        }
                                        __builder2.AddMarkupContent(256, "\n                                        ");
                                        __builder2.CloseElement();
                                        __builder2.AddMarkupContent(257, "\n");
                                    }
                                }
                            }
                            __builder2.AddContent(258, "                            ");
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(259, "\n");
                        }
                        __builder2.AddContent(260, "                    ");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(261, "\n");
                    }
                    __builder2.AddContent(262, "            ");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(263, "\n\n            ");
                    __builder2.OpenElement(264, "div");
                    __builder2.AddMarkupContent(265, "\n                ");
                    __builder2.AddContent(266, AfterFormFieldsBeforeCommandButtonsTemplate);
                    __builder2.AddMarkupContent(267, "\n            ");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(268, "\n\n            ");
                    __builder2.OpenElement(269, "div");
                    __builder2.AddAttribute(270, "class", "mt-4 d-flex justify-content-between");
                    __builder2.AddMarkupContent(271, "\n");
                    if (ShowCancel)
                    {
                        __builder2.AddContent(272, "                    ");
                        __builder2.OpenElement(273, "div");
                        __builder2.AddAttribute(274, "class", "me-auto");
                        __builder2.AddMarkupContent(275, "\n                        ");
                        __builder2.OpenElement(276, "button");
                        __builder2.AddAttribute(277, "type", "reset");
                        __builder2.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(278, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, HandleCancelClicked));
                        __builder2.AddAttribute(279, "class", "mx-1 btn btn-light btn-sm");
                        __builder2.AddAttribute(280, "style", "min-width: 75px;");
                        __builder2.AddMarkupContent(281, "\n                            Cancel\n                        ");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(282, "\n                    ");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(283, "\n");
                    }
                    __builder2.AddContent(284, "                ");
                    __builder2.OpenElement(285, "div");
                    __builder2.AddAttribute(286, "class", true);
                    __builder2.AddMarkupContent(287, "\n                    ");
                    __builder2.OpenElement(288, "button");
                    __builder2.AddAttribute(289, "type", "submit");
                    __builder2.AddAttribute(290, "class", "mx-1 btn btn-primary btn-sm " + (IsFormValid ? "" : "disabled"));
                    __builder2.AddAttribute(291, "aria-disabled", IsFormValid ? "false" : "true");
                    __builder2.AddAttribute(292, "style", "min-width: 75px;");
                    __builder2.AddMarkupContent(293, "\n                        Save\n                    ");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(294, "\n                ");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(295, "\n            ");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(296, "\n        ");
                } )
                );
                __builder.CloseComponent();
                __builder.AddMarkupContent(297, "\n");
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(298, "\n\n\n");
            __builder.AddMarkupContent(299, "<style type=\"text/css\">\n    .fieldset {\n        border: 1px solid #ddd;\n        margin-top: 1em;\n    }\n\n        .fieldset h1 {\n            font-size: 12px;\n            text-align: left;\n        }\n\n            .fieldset h1 span {\n                display: inline;\n                /*border: 1px solid #ddd;*/\n                border: 1px solid black;\n                background: #fff;\n                padding: 5px 10px;\n                position: relative;\n                top: -1.3em;\n            }\n</style>");
        }
        #pragma warning restore 1998

        Microsoft.AspNetCore.Components.RenderFragment LockWhenReadOnly(bool isReadOnly, Microsoft.AspNetCore.Components.RenderFragment control) =>
            !isReadOnly ? control : 
            (__builder2) =>
            {
                __builder2.OpenElement(300, "div");
                __builder2.AddAttribute(301, "class", "b3-readonly-lock");
                __builder2.AddAttribute(302, "inert", true);
                __builder2.AddContent(303, control);
                __builder2.CloseElement();
            };
    }
}
#pragma warning restore 1591
