/*
 * Shared base for the select-list fields. It injects the data list services, holds the Items shown
 * as options, and rejects a supplied but empty store or list name before any parameters are
 * applied.
 */
using TELTATRO.Common.OtherExtensions;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.CRUD.UI.Components.InputComponents.Model;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TELTATRO.CRUD.UI.Components.InputComponents
{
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


        /// <summary>
        /// Filled by each subclass in OnInitializedAsync; it stays null until then.
        /// </summary>
        protected List<SelectListItem> Items { get; set; }

        /// <summary>
        /// A name absent from the parameter set is not checked; only one passed as null or empty is
        /// rejected. Subclasses catch the ArgumentNullException and route it to OnException.
        /// </summary>
        public override Task SetParametersAsync(ParameterView parameters)
        {
            if (parameters.TryGetValue<string>(nameof(this.DataStoreName), out var dataStoreName))
            {
                if (dataStoreName.IsNullOrEmpty())
                    throw new ArgumentNullException(nameof(DataStoreName));
            }

            if (parameters.TryGetValue<string>(nameof(this.DataListName), out var dataListName))
            {
                if (dataListName.IsNullOrEmpty())
                    throw new ArgumentNullException(nameof(DataListName));
            }

            return base.SetParametersAsync(parameters);
        }

        /// <summary>
        /// Any non-empty string assigned to CurrentValueAsString would throw here, so subclasses
        /// override OnValueChanged and set CurrentValue directly.
        /// </summary>
        protected override bool TryParseValueFromString(string value, out object result)
        {
            throw new InvalidOperationException($"Converting from string is not supported for dropdowns!");
        }
    }
}
