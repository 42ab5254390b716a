// The site's page hooks that the module's markup calls: app.load(name, handler) and lightbox(selector).
window.app = window.app || { load: (name, handler) => handler(new Event(name)) };

// Links matching the selector open their image in an overlay; a click closes it.
window.lightbox = window.lightbox || function (selector) {
    document.querySelectorAll(selector).forEach(a => a.onclick = e => {
        e.preventDefault();
        const overlay = document.createElement('div');
        overlay.className = 'lightbox-overlay';
        overlay.innerHTML = '<img alt="">';
        overlay.firstChild.src = a.getAttribute('href');
        overlay.onclick = () => overlay.remove();
        document.body.appendChild(overlay);
    });
};
