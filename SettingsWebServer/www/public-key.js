// Settings page script. The server writes its RSA public key over the block below at start-up.
// Each page starts an encrypted session: a fresh AES key and IV go to /start-encrypted-session
// RSA-encrypted (PKCS#1 v1.5, one base64 block per key size), then every API body goes both ways
// as base64 AES-CBC text.
var publicKey = "-----BEGIN PUBLIC KEY----------END PUBLIC KEY-----";
var session = null;

function hex(bytes) { return Array.from(bytes, function (b) { return ('0' + b.toString(16)).slice(-2); }).join(''); }
function randomBytes(n) { return crypto.getRandomValues(new Uint8Array(n)); }
function b64(bytes) { var s = ''; bytes.forEach(function (b) { s += String.fromCharCode(b); }); return btoa(s); }
function unb64(text) { return Uint8Array.from(atob(text), function (c) { return c.charCodeAt(0); }); }

// RSA: modulus and exponent read from the SubjectPublicKeyInfo DER.
function readRsaKey(pem) {
  var der = unb64(pem.replace(/-----[^-]+-----/g, '').replace(/\s/g, '')), pos = 0;
  function next() {
    var tag = der[pos++], len = der[pos++];
    if (len & 0x80) { var n = len & 0x7f; len = 0; while (n--) len = len * 256 + der[pos++]; }
    return { tag: tag, start: pos, end: pos + len };
  }
  function int(item) { return BigInt('0x' + hex(der.slice(item.start, item.end))); }
  next();
  pos = next().end;
  pos = next().start + 1;
  next();
  var n = next(); pos = n.end;
  var key = { n: int(n), e: int(next()) };
  key.size = Math.ceil(key.n.toString(16).length / 2);
  return key;
}
function modPow(b, e, m) { var r = 1n; b %= m; while (e > 0n) { if (e & 1n) r = r * b % m; b = b * b % m; e >>= 1n; } return r; }
function rsaEncrypt(key, bytes) {
  var em = new Uint8Array(key.size), ps = key.size - bytes.length - 3;
  em[1] = 2;
  for (var i = 2; i < ps + 2; i++) { do { em[i] = randomBytes(1)[0]; } while (!em[i]); }
  em.set(bytes, ps + 3);
  var c = modPow(BigInt('0x' + hex(em)), key.e, key.n).toString(16).padStart(key.size * 2, '0');
  return b64(c.match(/../g).map(function (h) { return parseInt(h, 16); }));
}

// AES-CBC with PKCS#7 padding; any key size the server's AesManaged takes (16, 24 or 32 bytes).
function mul(a, b) { var r = 0; while (b) { if (b & 1) r ^= a; a = (a << 1) ^ (a & 0x80 ? 0x11b : 0); b >>= 1; } return r; }
var SBOX = [], INV = [];
(function () {
  function rotl(x, s) { return ((x << s) | (x >> (8 - s))) & 0xff; }
  for (var a = 0; a < 256; a++) {
    var inv = 0;
    for (var b = 1; b < 256 && a; b++) { if (mul(a, b) == 1) { inv = b; break; } }
    SBOX[a] = inv ^ rotl(inv, 1) ^ rotl(inv, 2) ^ rotl(inv, 3) ^ rotl(inv, 4) ^ 0x63;
    INV[SBOX[a]] = a;
  }
})();
function expandKey(key) {
  var nk = key.length / 4, w = [], rcon = 1;
  for (var i = 0; i < 4 * (nk + 7); i++) {
    var t = i < nk ? Array.from(key.slice(4 * i, 4 * i + 4)) : w[i - 1].slice();
    if (i >= nk) {
      if (i % nk == 0) { t = [SBOX[t[1]] ^ rcon, SBOX[t[2]], SBOX[t[3]], SBOX[t[0]]]; rcon = mul(rcon, 2); }
      else if (nk > 6 && i % nk == 4) t = t.map(function (b) { return SBOX[b]; });
      t = t.map(function (b, j) { return b ^ w[i - nk][j]; });
    }
    w.push(t);
  }
  return w;
}
function addKey(s, w, r) { for (var i = 0; i < 16; i++) s[i] ^= w[4 * r + (i >> 2)][i & 3]; return s; }
function mix(s, m) { return s.map(function (b, i) { var x = 0; for (var j = 0; j < 4; j++) x ^= mul(s[(i & ~3) + j], m[(j - (i & 3) + 4) % 4]); return x; }); }
function encryptBlock(w, s) {
  var nr = w.length / 4 - 1;
  addKey(s, w, 0);
  for (var r = 1; r <= nr; r++) {
    s = s.map(function (b, i) { return SBOX[s[(i + 4 * (i % 4)) % 16]]; });
    if (r < nr) s = mix(s, [2, 3, 1, 1]);
    addKey(s, w, r);
  }
  return s;
}
function decryptBlock(w, s) {
  var nr = w.length / 4 - 1;
  addKey(s, w, nr);
  for (var r = nr - 1; r >= 0; r--) {
    s = addKey(s.map(function (b, i) { return INV[s[(i + 12 * (i % 4)) % 16]]; }), w, r);
    if (r > 0) s = mix(s, [14, 11, 13, 9]);
  }
  return s;
}
function aesEncrypt(text) {
  var data = new TextEncoder().encode(text), pad = 16 - data.length % 16, prev = Array.from(session.iv), out = [];
  var bytes = new Uint8Array(data.length + pad).fill(pad);
  bytes.set(data);
  for (var i = 0; i < bytes.length; i += 16) {
    prev = encryptBlock(session.w, Array.from(bytes.slice(i, i + 16), function (b, j) { return b ^ prev[j]; }));
    out.push.apply(out, prev);
  }
  return b64(out);
}
function aesDecrypt(text) {
  var bytes = unb64(text), prev = Array.from(session.iv), out = [];
  if (!bytes.length || bytes.length % 16) throw new Error('Not an encrypted body');
  for (var i = 0; i < bytes.length; i += 16) {
    var block = Array.from(bytes.slice(i, i + 16));
    out.push.apply(out, decryptBlock(session.w, block.slice()).map(function (b, j) { return b ^ prev[j]; }));
    prev = block;
  }
  var pad = out[out.length - 1];
  if (pad < 1 || pad > 16) throw new Error('Bad padding');
  return new TextDecoder().decode(new Uint8Array(out.slice(0, out.length - pad)));
}

// Session, login and API calls.
function startSession() {
  var key = randomBytes(32), iv = randomBytes(16), rsa = readRsaKey(publicKey), body = '';
  var message = new TextEncoder().encode(JSON.stringify({ key: hex(key), iv: hex(iv) }));
  for (var i = 0; i < message.length; i += rsa.size - 11) body += rsaEncrypt(rsa, message.slice(i, i + rsa.size - 11));
  return fetch('/start-encrypted-session', { method: 'POST', body: body }).then(function (r) {
    if (!r.ok) throw new Error('Encrypted session is not started: ' + r.status);
    session = { w: expandKey(key), iv: iv };
  });
}
function api(method, route, body) {
  var init = { method: method };
  if (method != 'GET') init.body = aesEncrypt(JSON.stringify(body === undefined ? {} : body));
  return fetch(route, init).then(function (r) {
    return r.text().then(function (text) {
      if (r.status == 401) location.href = '/pin.html';
      var data = text;
      try { data = aesDecrypt(text); } catch (e) { }
      try { data = JSON.parse(data); } catch (e) { }
      return { status: r.status, data: data };
    });
  });
}
function login(pin) {
  return api('POST', '/log-in', { PIN: pin }).then(function (result) {
    if (result.data && result.data.redirectUrl) location.href = result.data.redirectUrl;
    return result;
  });
}

// Every <form data-route="/path" data-method="GET|POST"> sends its fields as JSON and shows the
// reply in its <pre>. Field names with dots nest ("addNetwork.Password"), "*" is the whole body;
// data-type="json" parses the text, data-type="list" splits it at commas. data-load sends on load.
function formBody(form) {
  var body = {};
  Array.from(form.elements).forEach(function (el) {
    if (!el.name) return;
    var value = el.type == 'checkbox' ? el.checked : el.type == 'number' ? Number(el.value) : el.value;
    if (el.dataset.type == 'json') value = JSON.parse(el.value);
    if (el.dataset.type == 'list') value = el.value.split(',').map(function (v) { return v.trim(); }).filter(Boolean);
    if (el.name == '*') { body = value; return; }
    var names = el.name.split('.'), target = body;
    names.slice(0, -1).forEach(function (n) { target = target[n] = target[n] || {}; });
    target[names[names.length - 1]] = value;
  });
  return body;
}
function sendForm(form) {
  var out = form.querySelector('pre');
  return api(form.dataset.method || 'POST', form.dataset.route, formBody(form)).then(function (result) {
    out.textContent = result.status + ' ' + (typeof result.data == 'string' ? result.data : JSON.stringify(result.data, null, 1));
    return result;
  });
}
window.addEventListener('DOMContentLoaded', function () {
  startSession().then(function () {
    document.querySelectorAll('form[data-route]').forEach(function (form) {
      form.addEventListener('submit', function (e) { e.preventDefault(); sendForm(form); });
      if (form.hasAttribute('data-load')) sendForm(form);
    });
    if (window.onSession) window.onSession();
  }).catch(function (e) { document.body.insertAdjacentText('afterbegin', e.message); });
});
