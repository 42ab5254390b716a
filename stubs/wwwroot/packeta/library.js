// Stand-in for the Packeta (Zásilkovna) pickup-point widget: lists the points of points.json beside this script.
(function () {
    var script = document.currentScript || document.querySelector('script[src*="packeta/library.js"]');
    var pointsUrl = new URL('points.json', script ? script.src : location.href).href;

    function el(tag, style, text) {
        var e = document.createElement(tag);
        if (style) e.style.cssText = style;
        if (text) e.textContent = text;
        return e;
    }

    // options (language, country, ...) are accepted as the real widget takes them; the list is not narrowed by them
    function pick(apiKey, callback, options) {
        var overlay = el('div', 'position:fixed;inset:0;background:rgba(0,0,0,.5);z-index:10000;display:flex;align-items:center;justify-content:center');
        overlay.className = 'packeta-widget-overlay';
        var box = el('div', 'background:#fff;width:min(40em,92vw);max-height:80vh;overflow:auto;padding:1em;border-radius:4px;font-family:sans-serif');
        var head = el('div', 'display:flex;justify-content:space-between;align-items:center;margin-bottom:.5em');
        head.appendChild(el('strong', null, 'Vyberte výdejní místo Zásilkovny'));
        var close = el('button', 'border:0;background:none;font-size:1.5em;cursor:pointer', '×');
        close.type = 'button';
        close.className = 'packeta-widget-close';
        head.appendChild(close);
        var list = el('ul', 'list-style:none;margin:0;padding:0');
        list.className = 'packeta-widget-points';
        list.appendChild(el('li', null, 'Načítám…'));
        box.appendChild(head);
        box.appendChild(list);
        overlay.appendChild(box);
        document.body.appendChild(overlay);

        var done = false;
        function finish(point) {
            if (done) return;
            done = true;
            overlay.remove();
            callback(point);
        }
        close.onclick = function () { finish(null); };
        overlay.onclick = function (e) { if (e.target === overlay) finish(null); };

        fetch(pointsUrl).then(function (r) { return r.json(); }).then(function (data) {
            var points = data.points;
            list.innerHTML = '';
            points.forEach(function (p) {
                var item = el('li', 'padding:.5em;border-bottom:1px solid #ddd;cursor:pointer');
                item.className = 'packeta-widget-point';
                item.appendChild(el('strong', null, p.place));
                item.appendChild(el('div', null, p.name + ', ' + p.zip + ' ' + p.city));
                item.onclick = function () {
                    finish({
                        id: String(p.id), place: String(p.place), name: String(p.name), zip: String(p.zip),
                        city: String(p.city), formatedValue: p.place + ', ' + p.name + ', ' + p.zip + ' ' + p.city
                    });
                };
                list.appendChild(item);
            });
        }).catch(function (err) {
            list.innerHTML = '';
            list.appendChild(el('li', 'color:#c00', 'Výdejní místa nelze načíst: ' + err));
        });
    }

    window.Packeta = { Widget: { pick: pick } };
})();
