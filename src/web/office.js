// Folio's Office view: shows one sheet or document page at a time (the one that #page=N names, or
// the first), switches sheets from the tabs, prints, and tells the host which page is shown.
(function () {
  'use strict';
  var token = document.body.getAttribute('data-token');
  var pages = Array.prototype.slice.call(document.querySelectorAll('main[data-page]'));
  var tabs = Array.prototype.slice.call(document.querySelectorAll('#sheets button[data-sheet]'));
  var shown = 0;

  function requested() {
    var match = /^#page=(\d+)$/.exec(location.hash);
    return match ? parseInt(match[1], 10) : 1;
  }

  function show(page) {
    if (!pages.some(function (p) { return p.getAttribute('data-page') === String(page); })) page = 1;
    pages.forEach(function (p) { p.hidden = p.getAttribute('data-page') !== String(page); });
    tabs.forEach(function (t) { t.setAttribute('aria-selected', String(t.getAttribute('data-sheet') === String(page))); });
    if (page === shown) return;
    shown = page;
    if (window.chrome && window.chrome.webview) window.chrome.webview.postMessage({ token: token, page: page });
  }

  tabs.forEach(function (t) {
    t.addEventListener('click', function () { show(parseInt(t.getAttribute('data-sheet'), 10)); });
  });
  document.getElementById('print').addEventListener('click', function () { window.print(); });
  window.addEventListener('hashchange', function () { show(requested()); });
  show(requested());
})();
