// CallAjax: lists up to ten matches for the typed text from a list handler (e.g. GenericAjaxList.ashx)
// under the text box; a click on one adds it to the page's lstClients.
function CallAjax(box, handler, event, query) {
    var list = document.getElementById(box.id + '_ajax');
    if (!list) {
        list = document.createElement('div');
        list.id = box.id + '_ajax';
        box.parentNode.insertBefore(list, box.nextSibling);
    }
    if (box.value == '' || query == '') { list.innerHTML = ''; return; }
    var request = new XMLHttpRequest();
    request.open('GET', '../' + handler + '.ashx?letters=' + encodeURIComponent(box.value) + '&search=' + encodeURIComponent(query));
    request.onload = function () {
        list.innerHTML = '';
        request.responseText.split('\n').filter(function (line) { return line != ''; }).forEach(function (line) {
            var parts = line.split('\t'), item = document.createElement('div');
            item.textContent = parts[0];
            item.onclick = function () {
                // The id is the last '@' part of "Kind@text@id".
                document.getElementById('lstClients').add(new Option(parts[0], parts[1].split('@').pop()));
                list.innerHTML = '';
                box.value = '';
            };
            list.appendChild(item);
        });
    };
    request.send();
}
