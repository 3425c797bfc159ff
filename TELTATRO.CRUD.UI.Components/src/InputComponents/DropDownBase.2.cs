/*
 * Shared base for list-backed selects: it holds the injected data-list services, the store and
 * list names, the Items that subclasses fill and render, and the SelectedItemChanged callback. It
 * rejects empty store or list names before parameters are applied. It also refuses string-to-value
 * conversion, so subclasses set CurrentValue directly.
 */
using TELTATRO.CRUD.DataAccess;
using TELTATRO.CRUD.UI.Components.InputComponents.Model;
using TELTATRO.Common.OtherExtensions;
using Microsoft.AspNetCore.Components;

namespace TELTATRO.CRUD.UI.Components.InputComponents;

public abstract class DropDownBase : InputFieldBase<object>
{
    [Inject]
    public IDataListQuery DataListQuery { get; set; }

    [Inject]
    public IDataListWrite DataListWrite { get; set; }

    [Parameter]
    public string DataStoreName { get; set; }

    [Parameter]
    public string DataListName { get; set; }

    [Parameter]
    public EventCallback<SelectListItem> SelectedItemChanged { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    protected List<SelectListItem> Items { get; set; }

    public override Task SetParametersAsync(ParameterView parameters)
    {
        // Each name is checked only when it is supplied in this parameter set; an omitted name is
        // not checked.
        if (parameters.TryGetValue<string>(nameof(DataStoreName), out var dataStoreName)
            && dataStoreName.IsNullOrEmpty())
            throw new ArgumentNullException(nameof(DataStoreName));

        if (parameters.TryGetValue<string>(nameof(DataListName), out var dataListName)
            && dataListName.IsNullOrEmpty())
            throw new ArgumentNullException(nameof(DataListName));

        return base.SetParametersAsync(parameters);
    }

    protected override bool TryParseValueFromString(string value, out object result)
    {
        throw new InvalidOperationException($"Converting from string is not supported for dropdowns!");
    }
}
