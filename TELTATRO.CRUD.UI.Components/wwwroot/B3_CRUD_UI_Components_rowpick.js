// Arrow keys on the pick buttons of a DataGridInMemory, imported by JsModules/RowPickJsModule.cs as
// ./_content/B3.CRUD.UI.Components/B3_CRUD_UI_Components_rowpick.js.

const listeners = new WeakMap();

// ArrowUp or ArrowDown on a focused pick button asks the grid (target: a DotNetObjectReference)
// to move focus to the pick button of the row above or below, through MovePickFocusAsync.
export function B3_CRUD_UI_Components_attachPickKeys(element, target) {
    if (!element || listeners.has(element)) {
        return;
    }
    const listener = event => {
        const button = event.target.closest?.("button.b3-row-pick");
        if (button?.dataset.rowKey && (event.key === "ArrowUp" || event.key === "ArrowDown")) {
            event.preventDefault();
            target.invokeMethodAsync("MovePickFocusAsync", button.dataset.rowKey, event.key);
        }
    };
    listeners.set(element, listener);
    element.addEventListener("keydown", listener);
}

export function B3_CRUD_UI_Components_detachPickKeys(element) {
    const listener = element && listeners.get(element);
    if (listener) {
        element.removeEventListener("keydown", listener);
        listeners.delete(element);
    }
}
