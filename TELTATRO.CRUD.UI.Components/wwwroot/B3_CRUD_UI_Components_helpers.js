// Browser helpers of the DataGrid, imported by JsModules/ComponentHelpersJsModule.cs as
// ./_content/B3.CRUD.UI.Components/B3_CRUD_UI_Components_helpers.js.

// Has the browser download the file at url (a path under the web root) as fileName.
export function B3_CRUD_UI_Components_triggerFileDownload(fileName, url) {
    const link = document.createElement("a");
    link.href = url;
    link.download = fileName ?? "";
    document.body.appendChild(link);
    link.click();
    link.remove();
}

// Enter or Space on a focused row command button presses it, rather than reaching the grid.
export function B3_CRUD_UI_Components_enableCommandKeyboard(element) {
    if (!element || element.dataset.b3CommandKeyboard) {
        return;
    }
    element.dataset.b3CommandKeyboard = "true";
    element.addEventListener("keydown", event => {
        const button = event.target.closest?.("td button");
        if (button && (event.key === "Enter" || event.key === " ")) {
            event.preventDefault();
            event.stopPropagation();
            button.click();
        }
    });
}

// Names the grid's table after the wrapper's labelled grid element, labels header cells that have
// no text, and states the number of data rows (when totalDataRows is not negative).
export function B3_CRUD_UI_Components_setGridAccessibility(element, totalDataRows) {
    const table = element?.querySelector("table");
    if (!table) {
        return;
    }
    const label = element.querySelector("[role=grid][aria-label]")?.getAttribute("aria-label");
    if (label) {
        table.setAttribute("aria-label", totalDataRows === 0 ? `${label} (no rows)` : label);
    }
    table.querySelectorAll("th").forEach(header => {
        if (!header.textContent.trim() && !header.hasAttribute("aria-label")) {
            header.setAttribute("aria-label", header.querySelector("input[type=checkbox]") ? "Select rows" : "Actions");
        }
    });
    if (totalDataRows >= 0) {
        table.setAttribute("aria-rowcount", String(totalDataRows));
    }
}

// Gives each command button found by its CSS class an aria-label: the row's own label (the row
// attribute named by rowLabelAttribute) or else the mapping's label.
export function B3_CRUD_UI_Components_setCommandAriaLabels(element, mappings) {
    for (const mapping of mappings ?? []) {
        if (!element || !mapping.cssClass) {
            continue;
        }
        element.querySelectorAll(`button.${CSS.escape(mapping.cssClass)}`).forEach(button => {
            const rowLabel = mapping.rowLabelAttribute ? button.closest("tr")?.getAttribute(mapping.rowLabelAttribute) : null;
            const text = rowLabel || mapping.ariaLabel;
            if (text) {
                button.setAttribute("aria-label", text);
            }
        });
    }
}
