// Script of the Zasilkovna component: loads the Packeta widget library once and hands the chosen
// pickup point back to the component.
let library = null;

export function init(libraryUrl, dotNetRef) {
    library ??= new Promise((resolve, reject) => {
        const script = document.createElement('script');
        script.src = libraryUrl;
        script.onload = resolve;
        script.onerror = reject;
        document.head.appendChild(script);
    });
    return library;
}

export async function afterOpen(apiKey, options, dotNetRef) {
    await library;
    Packeta.Widget.pick(apiKey, point => {
        // Closing the widget without a choice gives null.
        if (!point) return;
        const text = value => value == null ? '' : String(value);
        dotNetRef.invokeMethodAsync('SetBranch', { id: text(point.id), place: text(point.place), name: text(point.name), zip: text(point.zip) });
    }, options);
}
