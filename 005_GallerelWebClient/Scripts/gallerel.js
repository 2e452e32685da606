// The Web Client's pages that load their data in the browser: a list of the items of a Web API
// resource and a plain form for one item, both through the client's own proxy (api/{resource}).
var gallerel = (function () {
    function call(method, path, item) {
        var api = (document.body.getAttribute('data-webclient-api') || '/') + 'api/';
        var init = { method: method, credentials: 'same-origin', headers: { 'Accept': 'application/json' } };
        if (item !== undefined) {
            init.headers['Content-Type'] = 'application/json';
            init.body = JSON.stringify(item);
        }
        return fetch(api + path, init).then(function (response) {
            return response.text().then(function (text) {
                var reply = text ? JSON.parse(text) : {};
                var collection = reply.Collection || {};
                if (!response.ok) {
                    var error = collection.Error || { Message: response.statusText };
                    var details = (collection.Items || []).map(function (i) { return i.Data && (i.Data.Title ? i.Data.Title + ': ' : '') + i.Data.Message; }).filter(Boolean);
                    throw new Error(response.status + ' ' + (error.Title || '') + ': ' + error.Message + (details.length ? ' (' + details.join('; ') + ')' : ''));
                }
                return collection;
            });
        });
    }

    function text(value) {
        var span = document.createElement('span');
        span.textContent = value === null || value === undefined ? '' : (typeof value === 'object' ? JSON.stringify(value) : value);
        return span.innerHTML;
    }

    function showError(element, error) {
        element.querySelector('.message').textContent = error.message;
    }

    // Lists the items of the resource: columns (property names), the id property, the edit page
    // (the item's id is appended; no Add link when add is false), a filter (options.filter to begin with), deleted
    // items and pages of 25.
    function list(element, resource, options) {
        var page = 1;
        element.innerHTML = '<p><input class="filter" placeholder="Filter"> <label><input type="checkbox" class="deleted"> Include deleted</label>' +
            (options.editUrl && options.add !== false ? ' <a href="' + options.editUrl + '">Add</a>' : '') + '</p><p class="message"></p><table></table>' +
            '<p><button class="previous">Previous</button> <span class="page"></span> <button class="next">Next</button></p>';
        function load() {
            var query = resource + (resource.indexOf('?') < 0 ? '?' : '&') + 'numberOfItems=25&page=' + page +
                '&filter=' + encodeURIComponent(element.querySelector('.filter').value) + '&includeDeleted=' + element.querySelector('.deleted').checked;
            call('GET', query).then(function (collection) {
                var rows = (collection.Items || []).map(function (i) {
                    var item = i.Data, id = item[options.id];
                    return '<tr>' + options.columns.map(function (c, n) {
                        var value = text(item[c]);
                        return '<td>' + (n === 0 && options.editUrl ? '<a href="' + options.editUrl + id + '">' + value + '</a>' : value) + '</td>';
                    }).join('') + (item.IsDeleted ? '<td>deleted</td>' : '') + '</tr>';
                });
                element.querySelector('table').innerHTML = '<tr>' + options.columns.map(function (c) { return '<th>' + c + '</th>'; }).join('') + '</tr>' + rows.join('');
                var pagination = collection.Pagination || { TotalNumberOfItemsAvailable: rows.length };
                element.querySelector('.page').textContent = 'Page ' + page + ', ' + pagination.TotalNumberOfItemsAvailable + ' items';
                element.querySelector('.message').textContent = '';
            }).catch(function (error) { showError(element, error); });
        }
        element.querySelector('.filter').onchange = function () { page = 1; load(); };
        element.querySelector('.deleted').onchange = load;
        element.querySelector('.previous').onclick = function () { if (page > 1) { page--; load(); } };
        element.querySelector('.next').onclick = function () { page++; load(); };
        element.querySelector('.filter').value = options.filter || '';
        load();
    }

    // Edits one item of the resource (adds one when id is empty): its fields (a path such as
    // 'TransportContract.Name' for a property of a property) as inputs, those of options.lines as
    // text areas, those of options.choices as a choice of the items of a resource
    // ({ resource, id, name }), and all of it as JSON; options.prepare(item) completes the item
    // before it is saved; save (PUT, or POST with the query given), delete and restore.
    function edit(element, resource, id, options) {
        var choices = options.choices || {};
        element.innerHTML = (options.fields || []).map(function (f) {
            var input = choices[f] ? '<select name="' + f + '"><option value=""></option></select>' :
                (options.lines || []).indexOf(f) >= 0 ? '<textarea name="' + f + '" rows="6" cols="60"></textarea>' : '<input name="' + f + '" size="60">';
            return '<p><label>' + f + '<br>' + input + '</label></p>';
        }).join('') + '<p><label>All properties (JSON)<br><textarea class="json" rows="16" cols="100"></textarea></label></p>' +
            '<p><button class="save">Save</button> <button class="delete">Delete</button> <button class="restore">Restore</button></p><p class="message"></p>';
        var json = element.querySelector('.json');
        function get(item, f) { return f.split('.').reduce(function (v, k) { return v === null || v === undefined ? v : v[k]; }, item); }
        function set(item, f, value) { var keys = f.split('.'), last = keys.pop(); keys.reduce(function (v, k) { return v[k] = v[k] || {}; }, item)[last] = value; }
        function show(item) {
            (options.fields || []).forEach(function (f) { var value = get(item, f); element.querySelector('[name="' + f + '"]').value = value === null || value === undefined ? '' : value; });
            json.value = JSON.stringify(item, null, 2);
        }
        function item() {
            var value = JSON.parse(json.value || '{}');
            (options.fields || []).forEach(function (f) { set(value, f, element.querySelector('[name="' + f + '"]').value); });
            if (options.prepare) { options.prepare(value); }
            return value;
        }
        Object.keys(choices).forEach(function (f) {
            var choice = choices[f], select = element.querySelector('[name="' + f + '"]');
            call('GET', choice.resource + '?numberOfItems=-1&page=-1').then(function (collection) {
                (collection.Items || []).forEach(function (i) { select.add(new Option(i.Data[choice.name], i.Data[choice.id])); });
                select.value = get(JSON.parse(json.value || '{}'), f) || '';
            }).catch(function (error) { showError(element, error); });
        });
        function done(message) { return function (collection) { element.querySelector('.message').textContent = message; return collection; }; }
        if (id) {
            call('GET', resource + '/' + id).then(function (collection) { show(collection.Items[0].Data); }).catch(function (error) { showError(element, error); });
        } else {
            show(options.template || {});
        }
        element.querySelector('.save').onclick = function () {
            var request = id ? call('PUT', resource + '/' + id, item()) : call('POST', resource + (options.query || ''), item());
            request.then(function (collection) {
                var saved = collection.Items && collection.Items[0] && collection.Items[0].Data;
                if (saved && typeof saved === 'object') { show(saved); if (!id && options.id) { id = saved[options.id]; } }
                done('Saved')();
            }).catch(function (error) { showError(element, error); });
        };
        element.querySelector('.delete').onclick = function () {
            call('DELETE', resource + '/' + id).then(done('Deleted')).catch(function (error) { showError(element, error); });
        };
        element.querySelector('.restore').onclick = function () {
            call('PUT', resource + '/' + id + '/Restore').then(done('Restored')).catch(function (error) { showError(element, error); });
        };
    }

    // Lists the items of the resource (first 100 matching the filter) to choose from; Export reads
    // each chosen one whole and has the client make the export file of the parcel type, then
    // downloads it.
    function exportItems(element, resource, type, options) {
        element.innerHTML = '<p><input class="filter" placeholder="Filter"> <button class="export">Export</button></p><p class="message"></p><table></table>';
        function load() {
            call('GET', resource + '?numberOfItems=100&page=1&filter=' + encodeURIComponent(element.querySelector('.filter').value)).then(function (collection) {
                element.querySelector('table').innerHTML = '<tr><th></th>' + options.columns.map(function (c) { return '<th>' + c + '</th>'; }).join('') + '</tr>' +
                    (collection.Items || []).map(function (i) {
                        var id = i.Data[options.id];
                        return '<tr><td><input type="checkbox" value="' + id + '"' + (id === options.selected ? ' checked' : '') + '></td>' +
                            options.columns.map(function (c) { return '<td>' + text(i.Data[c]) + '</td>'; }).join('') + '</tr>';
                    }).join('');
            }).catch(function (error) { showError(element, error); });
        }
        element.querySelector('.filter').onchange = load;
        element.querySelector('.export').onclick = function () {
            var ids = [].map.call(element.querySelectorAll('input:checked'), function (c) { return c.value; });
            Promise.all(ids.map(function (id) { return call('GET', resource + '/' + id).then(function (c) { return c.Items[0].Data; }); })).then(function (items) {
                var site = document.body.getAttribute('data-webclient-api') || '/';
                return fetch(site + 'Export/Items?type=' + type, { method: 'POST', credentials: 'same-origin', headers: { 'Content-Type': 'application/json' }, body: JSON.stringify(items) });
            }).then(function (response) {
                return response.json().then(function (reply) {
                    var collection = reply.Collection || {};
                    if (!response.ok) { throw new Error(response.status + ': ' + ((collection.Error || {}).Message || response.statusText)); }
                    element.querySelector('.message').textContent = 'Exported ' + ids.length + ' items';
                    window.location.href = collection.Items[0].Href;
                });
            }).catch(function (error) { showError(element, error); });
        };
        load();
    }

    // Shows the items of an export file and adds each one (without its id) to the resource.
    function importItems(element, resource, options) {
        element.innerHTML = '<p><input type="file" class="file" accept=".json"> <button class="import">Import</button></p><p class="message"></p><table></table>';
        var items = [];
        element.querySelector('.file').onchange = function () {
            var reader = new FileReader();
            reader.onload = function () {
                try { items = JSON.parse(reader.result); } catch (e) { items = []; showError(element, e); }
                element.querySelector('table').innerHTML = '<tr>' + options.columns.map(function (c) { return '<th>' + c + '</th>'; }).join('') + '<th></th></tr>' +
                    items.map(function (item) { return '<tr>' + options.columns.map(function (c) { return '<td>' + text(item[c]) + '</td>'; }).join('') + '<td></td></tr>'; }).join('');
            };
            reader.readAsText(this.files[0]);
        };
        element.querySelector('.import').onclick = function () {
            var rows = element.querySelectorAll('tr');
            items.forEach(function (item, n) {
                var cell = rows[n + 1].lastChild;
                delete item[options.id];
                call('POST', resource, item).then(function () { cell.textContent = 'Imported'; }).catch(function (error) { cell.textContent = error.message; });
            });
        };
    }

    return { call: call, list: list, edit: edit, exportItems: exportItems, importItems: importItems };
})();
