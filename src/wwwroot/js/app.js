function ShowLoading(hide, message) {
    var overlay = document.getElementById('loading-overlay');
    if (!overlay) return;
    if (hide) { overlay.style.display = 'none'; return; }
    var text = document.getElementById('loading-message');
    if (text) text.textContent = message || '';
    overlay.style.display = '';
}

function PopupCenter(url, title, w, h) {
    w = parseInt(w, 10); h = parseInt(h, 10);
    var left = (window.screenX || window.screenLeft || 0) + (window.outerWidth - w) / 2;
    var top = (window.screenY || window.screenTop || 0) + (window.outerHeight - h) / 2;
    var popup = window.open(url, title, 'scrollbars=yes,width=' + w + ',height=' + h + ',top=' + top + ',left=' + left);
    if (popup && popup.focus) popup.focus();
    return popup;
}

function closePopupLogin(selector) {
    if (!window.opener || window.opener.closed) return;
    var el = window.opener.document.querySelector(selector);
    if (el) el.click();
    window.close();
}

function updateTreeview() {
    var btn = document.getElementById('btnRefreshStores');
    if (btn) btn.click();
}

// Exact decimal arithmetic (BigInt) so the figures match the C# decimal ones.
function toDecimal(s) {
    s = String(s == null ? '' : s).trim();
    s = s.indexOf('.') < 0 ? s.replace(',', '.') : s.replace(/,/g, '');
    var m = /^(-?)(\d*)(?:\.(\d*))?$/.exec(s);
    if (!m) return { v: BigInt(0), s: 0 };
    var f = m[3] || '';
    return { v: BigInt(m[1] + (m[2] || '0') + f), s: f.length };
}

function formatDecimal(d) {
    var v = d.v < 0 ? -d.v : d.v;
    if (d.s > 2) { var p = BigInt(10) ** BigInt(d.s - 2); v = (v + p / BigInt(2)) / p; }
    else v = v * BigInt(10) ** BigInt(2 - d.s);
    var str = v.toString().padStart(3, '0');
    var sign = d.v < 0 && v > 0 ? '-' : '';
    return sign + str.slice(0, -2).replace(/\B(?=(\d{3})+(?!\d))/g, ',') + '.' + str.slice(-2);
}

function calculateRoyaltyInformation(total) {
    var sales = toDecimal(total);
    var mul = function (rate) { return { v: sales.v * rate.v, s: sales.s + rate.s }; };
    var add = function (a, b) {
        var s = Math.max(a.s, b.s), ten = BigInt(10);
        return { v: a.v * ten ** BigInt(s - a.s) + b.v * ten ** BigInt(s - b.s), s: s };
    };
    var setText = function (el, d) { if (el) el.textContent = formatDecimal(d); };
    var rateOf = function (el) { return toDecimal(el ? el.getAttribute('data-percent') : '0'); };

    var royalty = mul(rateOf(document.getElementById('txtRoyaltyRate')));
    var invoice = royalty;
    var adRates = document.querySelectorAll('[id=txtAdvertisementRate]');
    var adTotals = document.querySelectorAll('[id=txtTotalAdvertisementRate]');
    for (var i = 0; i < adRates.length; i++) {
        var amount = mul(rateOf(adRates[i]));
        invoice = add(invoice, amount);
        setText(adTotals[i], amount);
    }
    setText(document.getElementById('txtTotalNetSales'), sales);
    setText(document.getElementById('txtTotalRoyaltyRate'), royalty);
    setText(document.getElementById('txtTotalRoyalty'), invoice);
}

function filterFloat(event, input) {
    var key = event.key;
    if (event.ctrlKey || event.metaKey) return true;
    if (['Backspace', 'Delete', 'Tab', 'ArrowLeft', 'ArrowRight', 'ArrowUp', 'ArrowDown', 'Home', 'End', 'Enter'].indexOf(key) >= 0) return true;
    if (/^[0-9]$/.test(key)) return true;
    if (key === '.') return String(input && input.value || '').indexOf('.') < 0;
    return false;
}

window.DnetJs = {
    component: null,
    CacheMyComponent: function (ref) { window.DnetJs.component = ref; }
};

document.addEventListener('click', function (event) {
    var target = event.target && event.target.closest ? event.target.closest('#btn-validation') : null;
    if (!target) return;
    var missing = false;
    document.querySelectorAll('tr[id^="tr_"]').forEach(function (row) {
        var key = row.getAttribute('data-key');
        var input = document.getElementById('txtNetSaleAmt_' + key);
        if (!input || input.disabled) return;
        var value = input.value.trim();
        if (value !== '' && parseFloat(value) !== 0) return;
        var reason = document.getElementById('slcReasonZero_' + key);
        if (reason && reason.value && reason.value !== '0') return;
        missing = true;
        var zeroRow = document.getElementById('netZero_' + key);
        if (zeroRow) zeroRow.style.display = '';
    });
    if (missing) {
        if (window.DnetJs.component) window.DnetJs.component.invokeMethodAsync('ShowNotificationSalesZero');
        return;
    }
    var submit = document.getElementById('btn-sales');
    if (submit) submit.click();
});

// Radzen's upload list shows each picked file as an image; a preview that cannot load (a PDF) is
// hidden, as Radzen's own markup did before version 11.
document.addEventListener('error', function (e) {
    if (e.target.closest && e.target.closest('.rz-fileupload-row')) e.target.style.display = 'none';
}, true);
