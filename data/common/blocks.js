// Blocks and fields of a device's parameters or state, as the program sends them in REPLACE / CHANGE
// ({blocks: {<block>: {$block: {...}, <field>: {label, value, ui, type, enum, minimum, maximum, unit,
// enabled, visible, action, group, inGroup, tooltip, preText, postText, tags}}}}), drawn as plain
// HTML. Needs avelour.js.
//   Avelour.renderBlocks(container, blocks, page, options) -> draws every block in container.
//   options.editable: edits send CHANGED "<block>#<field>" with the value as text; buttons (action
//   fields) send ACTION "<block>.<field>". options.blockTools(name, block) -> extra header elements.
//   A rows table's buttons send ACTION "<block>.<field>:<row>".
(function () {
    'use strict';
    var el = Avelour.el;

    function text(v) { return v === null || v === undefined ? '' : (typeof v === 'object' ? JSON.stringify(v) : String(v)); }

    function enumEntries(e) {
        if (Array.isArray(e)) return e.map(function (x) { return Avelour.isObj(x) ? [text(x.value !== undefined ? x.value : x.id), text(x.label !== undefined ? x.label : x.value)] : [text(x), text(x)]; });
        return Object.keys(e || {}).map(function (k) { var v = e[k]; return [k, Avelour.isObj(v) ? text(v.label !== undefined ? v.label : k) : text(v)]; });
    }

    function fieldLabel(name, f) { return text(f.label) || name; }

    function isButton(f) {
        return f.action === true || f.action === 'True' || /^(DoProcess|TestLora|LoraAction|DoClick|DoAction|ModemDiag|TestRetrieve|SmsTest|V2GetMeasure|GCalibrate|VCalibrate|pin|apn|rat_apn_pin|rat|activate_password|deactivate_password|change_password|button|Report|CertificateManagement|cert-\w+)$/.test(text(f.ui)) ||
            /^(Re|button|action)$/i.test(text(f.type));
    }

    // A table of tab-separated rows whose buttons act on one row (type CertificateManage: a Modbus
    // block's registers, each read by ACTION "<block>.<field>:<row>"). The types as the program
    // sends them: the kind's name less its last four letters (Report: "Re").
    function isRowsTable(f) { return /^CertificateManage$/.test(text(f.type)); }

    function rowsTable(blockName, name, f, page) {
        var t = el('table', { className: 'av-table', id: 'f-' + blockName + '#' + name });
        text(f.value).split(/\r?\n/).filter(Boolean).forEach(function (row) {
            t.appendChild(el('tr', {}, row.split('\t').map(function (c) { return el('td', { text: c }); }).concat([el('td', {}, [
                el('button', { text: page.t('read', 'Read'), disabled: f.enabled === false, onclick: function () { page.action(blockName + '.' + name + ':' + row); } })])])));
        });
        return t;
    }

    function input(blockName, name, f, page, editable) {
        var id = blockName + '#' + name, v = f.value;
        // a date is sent as the seconds of its wall clock since 1970 (the device's or the computer's time as read)
        if (/^dateTime$/i.test(text(f.type)) && typeof v === 'number') v = new Date(v * 1000).toISOString().slice(0, 19).replace('T', ' ');
        var disabled = !editable || f.enabled === false;
        function send(value) { page.send('CHANGED', id, value); }
        if (isRowsTable(f)) return rowsTable(blockName, name, f, page);
        if (isButton(f)) {
            return el('button', { id: 'f-' + blockName + '.' + name, text: fieldLabel(name, f), disabled: f.enabled === false,
                title: text(f.tooltip), onclick: function () { page.action(blockName + '.' + name); } });
        }
        if (f.enum) {
            var s = el('select', { id: 'f-' + id, disabled: disabled, onchange: function () { send(s.value); } });
            var found = false;
            enumEntries(f.enum).forEach(function (p) {
                var o = el('option', { value: p[0], text: p[1] });
                if (p[0] === text(v)) { o.selected = true; found = true; }
                s.appendChild(o);
            });
            if (!found && v !== null && v !== undefined) s.appendChild(el('option', { value: text(v), text: text(v), selected: true }));
            return s;
        }
        if (typeof v === 'boolean' || /bool/i.test(text(f.type))) {
            var c = el('input', { type: 'checkbox', id: 'f-' + id, checked: v === true, disabled: disabled,
                onchange: function () { send(c.checked ? 'true' : 'false'); } });
            return c;
        }
        var i = el('input', { type: 'text', id: 'f-' + id, value: text(v), disabled: disabled, size: 30,
            onchange: function () { send(i.value); } });
        if (f.minimum !== undefined || f.maximum !== undefined)
            i.title = '[' + text(f.minimum) + ' .. ' + text(f.maximum) + ']';
        return i;
    }

    function renderBlock(blockName, b, page, options) {
        var info = Avelour.isObj(b.$block) ? b.$block : {};
        var head = el('h2', { text: text(info.label) || blockName }, [el('span', { className: 'av-hint', text: blockName })]);
        if (options.blockTools) [].concat(options.blockTools(blockName, b) || []).forEach(function (t) { head.appendChild(t); });
        var card = el('div', { className: 'av-card av-block', id: 'b-' + blockName }, [head]);
        var groups = {};
        Object.keys(b).forEach(function (name) {
            var f = b[name];
            if (name.charAt(0) === '$' || !Avelour.isObj(f) || f.visible === false) return;
            var parent = (f.inGroup && groups[f.inGroup]) || card;
            if (f.group === true) {
                var g = el('fieldset', { className: 'av-group', id: 'g-' + blockName + '.' + name }, [el('legend', { text: fieldLabel(name, f) })]);
                groups[name] = g;
                groups[text(f.inGroup) + '/' + name] = g;
                parent.appendChild(g);
                return;
            }
            if (isButton(f)) { parent.appendChild(el('div', { className: 'av-field' }, [input(blockName, name, f, page, options.editable)])); return; }
            parent.appendChild(el('div', { className: 'av-field', id: 'r-' + blockName + '.' + name, title: blockName + '.' + name }, [
                el('label', { text: fieldLabel(name, f) }),
                f.preText ? el('span', { text: text(f.preText) + ' ' }) : null,
                input(blockName, name, f, page, options.editable),
                el('span', { className: 'av-hint', text: text(f.unit) + (f.postText ? ' ' + text(f.postText) : '') })]));
        });
        return card;
    }

    Avelour.renderBlocks = function (container, blocks, page, options) {
        options = options || {};
        container.innerHTML = '';
        var names = Object.keys(blocks || {}).filter(function (n) { return Avelour.isObj(blocks[n]); });
        names.sort(function (a, c) {
            var wa = ((blocks[a].$block || {}).uiWeight || 0), wc = ((blocks[c].$block || {}).uiWeight || 0);
            return wa - wc;
        });
        names.forEach(function (n) {
            if ((blocks[n].$block || {}).visible === false && !options.all) return;
            container.appendChild(renderBlock(n, blocks[n], page, options));
        });
        if (!names.length) container.appendChild(el('div', { className: 'av-hint', text: '-' }));
    };
})();
