// Shared script of the program's own pages (served from the exe folder on http://localhost:5004/).
// Plain JavaScript, no framework. Load it with <script src="/common/avelour.js"></script>.
//
// API (global Avelour):
//   Avelour.connect(handlers, confId) -> page    opens ws://<host>/<page path>?<query>, confId first
//       (confId defaults to the page's own ?confId=, URL-decoded; the rest of the query follows).
//       handlers (all optional): open(page), close(page), info(delta, page), lang(page),
//       replace(data, page), change(delta, page), message(msg, page) for every message,
//       and one per message type: handlers.REFRESHED(msg, page), handlers.ACTION_DONE(msg, page)...
//   page.send(type, id, data, ackId)   sends {type, id, ackId, confId, data}; an object data goes as
//       its JSON text (the services read data as text). Returns the ackId (a new one when none given).
//   page.action(id, data)              ACTION with an ackId.
//   page.state                         INFO deltas deep-merged (null deletes a key).
//   page.ui                            REPLACE data, then CHANGE deltas deep-merged.
//   page.lang / page.t(key, fallback)  LANG texts (a missing key shows as itself).
//   Avelour.merge(target, delta)       the deep merge used above; Avelour.isObj(v) a plain object?
//   Avelour.query()                    the page query as an object (URL-decoded).
//   Avelour.el(tag, attrs, children)   builds an element; attrs.on<event> become listeners.
//   Avelour.notify(text, type)         a short notice at the bottom of the page.
// MESSAGE_SHOW / MESSAGE_HIDE are shown in a bar at the top (element #av-messages, made if absent);
// their buttons send ACTION "<message id>+<button key>". MODAL_SHOW / MODAL_HIDE show a modal box;
// its buttons send ACTION "<button key>" (closeAction for the close button). A REPLACE is answered
// REPLACE_DONE and a CHANGE with an ackId CHANGED_DONE, with the ack id under the name the message
// carries it (ackId or ackid). A message {data:{status:{message,type}}} is shown as a notice.
(function () {
    'use strict';

    function isObj(v) { return v !== null && typeof v === 'object' && !Array.isArray(v); }

    function merge(target, delta) {
        if (!isObj(delta)) return delta;
        if (!isObj(target)) target = {};
        Object.keys(delta).forEach(function (k) {
            var v = delta[k];
            if (v === null) delete target[k];
            else if (isObj(v)) target[k] = merge(target[k], v);
            else target[k] = v;
        });
        return target;
    }

    function el(tag, attrs, children) {
        var e = document.createElement(tag);
        Object.keys(attrs || {}).forEach(function (k) {
            var v = attrs[k];
            if (v === undefined || v === null || v === false) return;
            if (k.indexOf('on') === 0 && typeof v === 'function') e.addEventListener(k.substring(2), v);
            else if (k === 'text') e.textContent = v;
            else if (k === 'html') e.innerHTML = v;
            else if (k in e && typeof e[k] !== 'function' && k !== 'list') e[k] = v;
            else e.setAttribute(k, v === true ? '' : v);
        });
        [].concat(children || []).forEach(function (c) {
            if (c === null || c === undefined) return;
            e.appendChild(typeof c === 'string' ? document.createTextNode(c) : c);
        });
        return e;
    }

    function query() {
        var out = {};
        (location.search || '').replace(/^\?/, '').split('&').forEach(function (p) {
            if (!p) return;
            var i = p.indexOf('=');
            var k = decodeURIComponent((i < 0 ? p : p.substring(0, i)).replace(/\+/g, ' '));
            out[k] = i < 0 ? '' : decodeURIComponent(p.substring(i + 1).replace(/\+/g, ' '));
        });
        return out;
    }

    function notify(text, type) {
        var box = document.getElementById('av-notify');
        if (!box) { box = el('div', { id: 'av-notify', className: 'av-notify' }); document.body.appendChild(box); }
        var n = el('div', { className: 'av-note av-' + String(type || 'INFO').toLowerCase(), text: text });
        box.appendChild(n);
        setTimeout(function () { if (n.parentNode) n.parentNode.removeChild(n); }, 6000);
    }

    var ackCount = 0;

    function connect(handlers, confId) {
        handlers = handlers || {};
        var q = query();
        confId = confId || q.confId || '';
        var parts = ['confId=' + encodeURIComponent(confId)];
        Object.keys(q).forEach(function (k) { if (k !== 'confId') parts.push(encodeURIComponent(k) + '=' + encodeURIComponent(q[k])); });
        var page = { confId: confId, state: {}, ui: {}, lang: {}, socket: null };

        page.t = function (key, fallback) {
            var v = page.lang[key];
            return v !== undefined && v !== null && v !== '' ? v : (fallback !== undefined ? fallback : key);
        };
        page.send = function (type, id, data, ackId) {
            if (ackId === undefined) ackId = 'w' + Date.now() + '_' + (++ackCount);
            var msg = { type: type, id: id === undefined ? null : id, ackId: ackId, confId: confId };
            if (data !== undefined && data !== null) msg.data = typeof data === 'string' ? data : JSON.stringify(data);
            if (page.socket && page.socket.readyState === 1) page.socket.send(JSON.stringify(msg));
            return ackId;
        };
        page.action = function (id, data) { return page.send('ACTION', id, data); };

        function call(name, a) { if (typeof handlers[name] === 'function') handlers[name](a, page); }

        function showMessage(msg) {
            var bar = document.getElementById('av-messages');
            if (!bar) { bar = el('div', { id: 'av-messages' }); document.body.insertBefore(bar, document.body.firstChild); }
            var id = msg.id || (msg.data && msg.data.type) || '';
            var old = document.getElementById('av-msg-' + id);
            if (old) old.parentNode.removeChild(old);
            var d = msg.data || {};
            var box = el('div', { id: 'av-msg-' + id, className: 'av-message av-' + String(d.icon || 'info').replace(/[^a-z]/gi, '-').toLowerCase() },
                [el('span', { html: d.message || '' })]);
            buttons(d.buttons).forEach(function (b) {
                box.appendChild(el('button', { text: b.text || b.key, className: b.default ? 'av-default' : '',
                    onclick: function () { page.action(id + '+' + b.key); } }));
            });
            bar.appendChild(box);
        }

        function hideMessage(id) {
            var old = document.getElementById('av-msg-' + id);
            if (old) old.parentNode.removeChild(old);
        }

        function buttons(b) {
            return Object.keys(b || {}).map(function (k) { var o = isObj(b[k]) ? b[k] : { text: b[k] }; o.key = k; return o; });
        }

        function showModal(msg) {
            hideModal();
            var d = msg.data || {};
            var box = el('div', { className: 'av-modal-box' }, [
                el('h3', { text: d.title || '' }),
                el('div', { className: 'av-modal-text av-' + String(d.icon || 'info').toLowerCase(), html: d.message || '' })]);
            var row = el('div', { className: 'av-modal-buttons' });
            buttons(d.buttons).forEach(function (b) {
                row.appendChild(el('button', { text: b.text || b.key, className: b.default ? 'av-default' : '',
                    onclick: function () { hideModal(); page.action(b.key); } }));
            });
            row.appendChild(el('button', { text: d.closeText || 'OK', onclick: function () {
                hideModal(); if (d.closeAction) page.action(d.closeAction);
            } }));
            box.appendChild(row);
            document.body.appendChild(el('div', { id: 'av-modal', className: 'av-modal' }, [box]));
        }

        function hideModal() {
            var m = document.getElementById('av-modal');
            if (m) m.parentNode.removeChild(m);
        }

        function onMessage(ev) {
            var msg;
            try { msg = JSON.parse(ev.data); } catch (e) { return; }
            var ack = msg.ackId !== undefined ? msg.ackId : msg.ackid;
            var ackName = msg.ackId !== undefined ? 'ackId' : 'ackid';
            if (isObj(msg.data) && isObj(msg.data.status) && !msg.type) notify(msg.data.status.message, msg.data.status.type);
            switch (msg.type) {
                case 'INFO':
                    if (msg.id) { page[msg.id] = merge(page[msg.id] || {}, msg.data || {}); call('info', msg.data || {}); break; }
                    merge(page.state, msg.data || {});
                    call('info', msg.data || {});
                    break;
                case 'LANG':
                    if (msg.id) page.lang[msg.id] = msg.data; else merge(page.lang, msg.data || {});
                    call('lang');
                    break;
                case 'REPLACE':
                    page.ui = isObj(msg.data) ? msg.data : {};
                    call('replace', page.ui);
                    if (ack !== undefined && ack !== null) {
                        var r = { type: 'REPLACE_DONE', confId: confId }; r[ackName] = ack; r.ackId = ack;
                        page.socket.send(JSON.stringify(r));
                    }
                    break;
                case 'CHANGE':
                    if (msg.data) { merge(page.ui, msg.data); call('change', msg.data); }
                    if (ack !== undefined && ack !== null) {
                        var c = { type: 'CHANGED_DONE', confId: confId }; c[ackName] = ack; c.ackId = ack;
                        page.socket.send(JSON.stringify(c));
                    }
                    break;
                case 'MESSAGE_SHOW': showMessage(msg); break;
                case 'MESSAGE_HIDE': hideMessage(msg.id); break;
                case 'MODAL_SHOW': showModal(msg); break;
                case 'MODAL_HIDE': hideModal(); break;
                case 'ACTION_DONE':
                    if (isObj(msg.status)) notify(msg.status.message, msg.status.type);
                    break;
            }
            call('message', msg);
            if (msg.type) call(msg.type, msg);
        }

        var path = location.pathname.replace(/\/index\.html$/, '').replace(/\/$/, '') || '/';
        page.socket = new WebSocket((location.protocol === 'https:' ? 'wss://' : 'ws://') + location.host + path + '?' + parts.join('&'));
        page.socket.onopen = function () { call('open'); };
        page.socket.onclose = function () { document.body.classList.add('av-closed'); call('close'); };
        page.socket.onmessage = onMessage;
        return page;
    }

    window.Avelour = { connect: connect, merge: merge, el: el, notify: notify, query: query, isObj: isObj };
})();
