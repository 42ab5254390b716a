// The site's page hook that the module calls: lightbox(selector).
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
