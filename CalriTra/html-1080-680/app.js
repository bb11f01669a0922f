/* Shared script for all pages. Functions called by the host (frmMain.cs via
   ExecuteScriptAsync) are plain declarations and only act when the current
   page has the element they need. */

// Page -> host. Safe in a plain browser (no WebView2).
function send(key, value) {
  var w = window.chrome && window.chrome.webview;
  if (w) w.postMessage({key: key, value: value || ""});
  else if (window.console) console.log("send", key, value || "");
}

function $(id) { return document.getElementById(id); }
function all(sel) { return Array.prototype.slice.call(document.querySelectorAll(sel)); }
function setText(id, t) { var e = $(id); if (e) e.textContent = (t == null ? "" : t); }
function show(id, on) { var e = $(id); if (e) e.classList.toggle("hide", !on); }
function isTrue(v) { return v === true || v === 1 || v === "1" || String(v).toLowerCase() === "true"; }
function esc(s) {
  return String(s == null ? "" : s).replace(/[&<>"']/g, function (c) {
    return {"&": "&amp;", "<": "&lt;", ">": "&gt;", '"': "&quot;", "'": "&#39;"}[c];
  });
}
function parseJson(v, dflt) {
  if (typeof v !== "string") return v || dflt;
  try { return JSON.parse(v); } catch (e) { return dflt; }
}
function lockNav(lock) { all("nav button").forEach(function (b) { b.disabled = !!lock; }); }

/* ---- everywhere ---- */
function updateSystemInfo(machine, os) { setText("mach", machine); setText("os", os); }

function adjustFooterTopMargin(css) { var f = $("footer"); if (f) f.style.cssText = css || ""; }

function toggleControlsForRegistration(isRegd) {
  var r = isTrue(isRegd), s = $("regState");
  if (s) { s.textContent = r ? "Registered" : "Unregistered"; s.className = r ? "reg ok" : "reg"; }
  show("regLink", !r);
}

function toggleControlsForFV6M(inMode) {
  if (!isTrue(inMode)) return; // registration state is set separately
  var s = $("regState");
  if (s) { s.textContent = "Licensed (6-month activation)"; s.className = "reg ok"; }
  show("regLink", false);
}

function showCats(json) {
  var box = $("cats"); if (!box) return;
  var c = parseJson(json, {}), h = "";
  for (var k in c) if (c.hasOwnProperty(k)) h += '<div class="cat"><b>' + esc(c[k]) + "</b>" + esc(k) + "</div>";
  box.innerHTML = h || '<span class="muted">No category data yet.</span>';
}

function showModalAlert(text) {
  var m = $("modal");
  if (!m) {
    m = document.createElement("div"); m.id = "modal";
    m.innerHTML = '<div><p id="modalText"></p><button class="btn" onclick="show(\'modal\', false)">OK</button></div>';
    document.body.appendChild(m);
  }
  setText("modalText", text); show("modal", true);
}

function toggleProgress(on) {
  on = isTrue(on); show("prog", on); show("busy", !on); // "busy": indeterminate bar, if the page has one
  if (on) updateProgress("0%");
}

function updateProgress(text) {
  var b = $("progBar"); if (b) b.style.width = Math.min(100, parseFloat(text) || 0) + "%";
  setText("progText", text);
}

/* ---- overview ---- */
function updateScanSlogan(text) { setText("slogan", text); }
function toggleFixNow(on) { show("fixNow", isTrue(on)); }

/* ---- scan / check for updates: lock the tabs while busy ---- */
function toggleControlsForScan(enabled) { lockNav(!isTrue(enabled)); }
function toggleControlsForCheckUpdating(enabled) { lockNav(!isTrue(enabled)); }

/* ---- scan results ---- */
function updateTotals(count, text, lastScan) { setText("totCount", count); setText("totText", text); setText("lastScan", lastScan); }

function toggleControlsForUpdate(enabled) {
  var on = isTrue(enabled);
  all(".upd, #updAll").forEach(function (b) { b.disabled = !on || b.getAttribute("data-done") === "1"; });
}
function enableUpdateButtons() { toggleControlsForUpdate(true); }

function updateDriverElement(id, text, enabled) {
  var b = $(id); if (!b) return;
  b.textContent = text;
  b.disabled = !isTrue(enabled);
  if (b.disabled) b.setAttribute("data-done", "1"); else b.removeAttribute("data-done");
}

/* ---- register / about ---- */
var sourcePage = "";
function setSourcePage(cmd) { sourcePage = cmd; }

function regnFailure(message) { var m = $("regMsg"); if (m) { m.textContent = message; m.className = "msg err"; } }

// "true": registration controls usable (register page) / licence present (about page)
function toggleControlsForRegn(s) {
  var on = isTrue(s);
  all(".rc").forEach(function (e) { e.disabled = !on; });
  show("buyBox", !on);
}
