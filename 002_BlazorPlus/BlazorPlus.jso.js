// BlazorPlus client script: embedded resource BlazorPlus.BlazorPlus.jso.js, served by BlazorSession.ProcessRequestAsync (?action=script).
// Sections: session and calls | toast and waiting mask | element objects, back button | dialog | uploader | refresh counter | swipe |
// PlusControl runtime.
(function (win) {
	"use strict";
	var doc = win.document;
	var script = doc.currentScript;
	var handlerUrl = script && script.src ? script.src.split("?")[0] : "_blazorplus";

	//==================== session and calls ====================
	var session = null;	// { ref, id, token, storage }
	var scriptMap = {};	// url -> version, scripts installed in this page

	win.BlazorPlus_Session = function (ref, sessionId, token, storageName, cssText) {
		var storage = win[storageName];
		session = { ref: ref, id: sessionId, token: token, storage: storage };
		if (cssText && !doc.getElementById("BlazorPlus-Style")) {
			var st = doc.createElement("style");
			st.id = "BlazorPlus-Style";
			st.textContent = cssText;
			doc.head.appendChild(st);
		}
		var cache = {};
		for (var i = 0; i < storage.length; i++) {
			var k = storage.key(i);
			if (k.indexOf("BlazorPlus_Script:") == 0) {
				try { cache[k.substring(18)] = { ver: JSON.parse(storage.getItem(k)).ver }; } catch (x) { }
			}
		}
		return JSON.stringify({
			touchui: ("ontouchstart" in win) ? "yes" : "no",
			tzo: String(new Date().getTimezoneOffset()),
			argument: location.hash ? location.hash.substring(1) : "",
			browseruid: storage.getItem("BlazorPlus_BrowserUID"),
			scriptmap: JSON.stringify(scriptMap),
			cachemap: JSON.stringify(cache)
		});
	};

	win.BlazorPlus_Session_SetBrowserUID = function (uid) {
		session.storage.setItem("BlazorPlus_BrowserUID", uid);
	};

	win.BlazorPlus_InstallScripts = function (item) {
		var key = "BlazorPlus_Script:" + item.url;
		var code = item.code;
		if (code == null) code = JSON.parse(session.storage.getItem(key)).code;
		else session.storage.setItem(key, JSON.stringify({ ver: item.ver, code: code }));
		if (scriptMap[item.url] == item.ver) return;
		scriptMap[item.url] = item.ver;
		(0, eval)(code);
	};

	// "console.log" -> console.log called on console
	function resolve(name) {
		var parts = name.split("."), owner = win, fn = win;
		for (var i = 0; i < parts.length; i++) { owner = fn; fn = fn[parts[i]]; }
		return { owner: owner, fn: fn };
	}

	win.BlazorPlus_VoidInvokeArray = function (calls) {
		for (var i = 0; i < calls.length; i++) {
			try {
				var r = resolve(calls[i][0]);
				r.fn.apply(r.owner, calls[i][1] || []);
			}
			catch (x) { console.error(x); }
		}
	};

	var evalCache = {};
	function compile(code, cache) {
		var f = cache ? evalCache[code] : null;
		if (!f) f = new Function(code);
		if (cache) evalCache[code] = f;
		return f;
	}
	win.BlazorPlus_VoidEval = function (code, args) {
		try { compile(code, false).apply(win, args || []); } catch (x) { console.error(x); }
	};
	win.BlazorPlus_VoidEvalCache = function (code, args) {
		try { compile(code, true).apply(win, args || []); } catch (x) { console.error(x); }
	};
	win.BlazorPlus_VoidEvalAsync = async function (code, args) {
		return await compile(code, true).apply(win, args || []);
	};

	//==================== toast and waiting mask ====================
	var toasts = {};
	win.Toast = function (message, timeout, key) {
		if (key != null && toasts[key]) toasts[key].remove();
		var box = doc.querySelector(".BlazorPlus-ToastBox");
		if (!box) {
			box = doc.createElement("div");
			box.className = "BlazorPlus-ToastBox";
			doc.body.appendChild(box);
		}
		var div = doc.createElement("div");
		div.className = "BlazorPlus-Toast";
		div.textContent = message;
		box.appendChild(div);
		if (key != null) toasts[key] = div;
		setTimeout(function () {
			div.remove();
			if (key != null && toasts[key] == div) delete toasts[key];
		}, timeout || 3000);
	};
	win.ToastClear = function () {
		var box = doc.querySelector(".BlazorPlus-ToastBox");
		if (box) box.innerHTML = "";
		toasts = {};
	};

	win.AddWaitingMask = function () {
		if (doc.querySelector(".BlazorPlus-WaitingMask")) return;
		var mask = doc.createElement("div");
		mask.className = "BlazorPlus-WaitingMask";
		doc.body.appendChild(mask);
	};
	win.SubWaitingMask = function () {
		var mask = doc.querySelector(".BlazorPlus-WaitingMask");
		if (mask) mask.remove();
	};

	//==================== element objects, back button ====================
	var objects = {};	// element id -> { ref, ... }
	var types = {};		// element id prefix -> init(el, obj, extra args)
	var topZ = 1000;

	win.BlazorPlus_Init = function (id, ref, token) {
		var obj = objects[id] || (objects[id] = {});
		if (ref) obj.ref = ref;
		if (token) obj.token = token;
		var el = doc.getElementById(id);
		var init = types[id.split("_")[0]];
		if (el && init) init(el, obj);
	};

	// a disposed element's back handlers are dropped without going back (the page may be navigating away)
	win.BlazorPlus_Dispose = function (id, count) {
		delete objects[id];
		backStack = backStack.filter(function (h) { return h.id != id; });
	};

	// Back: a history entry for each handler; going back calls the top handler's [JSInvokable] method
	var backStack = [];	// { id, method, param, mode }
	var skipPops = 0;

	win.BlazorPlus_PushBackHandler = function (id, method, param, mode) {
		backStack.push({ id: id, method: method, param: param, mode: mode });
		var state = { bpBack: backStack.length };
		if (param == "reload") history.replaceState(state, "");
		else history.pushState(state, "");
	};

	win.BlazorPlus_PopBack = function (id) {
		for (var i = backStack.length - 1; i >= 0; i--) {
			if (backStack[i].id != id) continue;
			backStack.splice(i, 1);
			skipPops++;
			history.back();
			return;
		}
	};

	win.addEventListener("popstate", function (e) {
		if (skipPops > 0) { skipPops--; return; }
		var depth = (e.state && e.state.bpBack) || 0;
		while (backStack.length > depth) {
			var h = backStack.pop();
			var obj = objects[h.id];
			if (obj && obj.ref) obj.ref.invokeMethodAsync(h.method, h.param, h.mode || null);
		}
	});

	//==================== dialog ====================
	types.BlazorDialog = function (el, obj) {
		if (el.style.display != "none") return;
		el.style.display = "";
		el.style.zIndex = ++topZ;
	};

	//==================== uploader ====================
	var nextFileId = 1;
	types.BlazorUploader = function (el, obj) {
		if (el.bpUploader) return;
		el.bpUploader = true;
		var xhrs = {};
		el.cancel_upload = function (fileId) {
			var xhr = xhrs[fileId];
			if (xhr) xhr.abort();
		};
		el.addEventListener("change", async function () {
			var files = {}, infos = [];
			for (var i = 0; i < el.files.length; i++) {
				var f = el.files[i], fid = nextFileId++;
				files[fid] = f;
				infos.push(fid + ":" + f.size + ":" + (f.type || "application/octet-stream") + ":" + f.name);
			}
			el.value = "";
			if (!infos.length || !obj.ref) return;
			var accepted = await obj.ref.invokeMethodAsync("BlazorUploaderQueryUploadAsync", infos.join("|"));
			if (!accepted) return;
			var list = accepted.split("|");
			for (var j = 0; j < list.length; j++) {
				var info = list[j], fileId = info.split(":")[0];
				var result = await new Promise(function (resolve) {
					var xhr = new XMLHttpRequest();
					xhrs[fileId] = xhr;
					xhr.open("POST", handlerUrl + "?session=" + session.id + ":" + encodeURIComponent(session.token)
						+ "&invoke=element&element=" + encodeURIComponent(el.id) + "&fileinfo=" + encodeURIComponent(info));
					xhr.onload = function () { resolve(xhr.status == 200 ? "done" : "error"); };
					xhr.onerror = function () { resolve("error"); };
					xhr.onabort = function () { resolve("abort"); };
					xhr.send(files[fileId]);
				});
				delete xhrs[fileId];
				if (obj.ref) obj.ref.invokeMethodAsync("BlazorUploaderProcess", result, info, null);
			}
		});
	};

	//==================== refresh counter ====================
	types.RefreshCounter = function (el, obj) {
		if (el.bpCounter) return;
		el.bpCounter = true;
		el.addEventListener("click", function () {
			if (obj.ref) obj.ref.invokeMethodAsync("RefreshCounterClientClick", new Date().toLocaleTimeString());
		});
	};

	//==================== typed elements: swipe ====================
	var typeHandlers = {};
	win.BlazorPlus_TypeInit = function (type, el) {
		typeHandlers[type].init.apply(null, Array.prototype.slice.call(arguments, 1));
	};
	win.BlazorPlus_TypeUpdate = function (type, el) {
		typeHandlers[type].update.apply(null, Array.prototype.slice.call(arguments, 1));
	};

	// el = div.bp-swipe holding div.bp-swipe-item children; the tabs (if any) are in the sibling div.bp-swipe-tabs
	typeHandlers.Swipe = {
		init: function (el, showIndicator, indicatorFunction, autoPlayInterval) {
			var sw = el.bpSwipe = { index: 0, timer: 0 };
			var container = el.parentNode.classList.contains("bp-swipe-container") ? el.parentNode : null;
			sw.tabs = container ? container.querySelector(".bp-swipe-tabs") : null;
			sw.items = function () { return el.querySelectorAll(":scope > .bp-swipe-item"); };
			sw.tabItems = function () {
				if (!sw.tabs) return [];
				var cells = sw.tabs.querySelectorAll("td");
				return cells.length ? cells : sw.tabs.children;
			};
			sw.go = function (index, animate) {
				var n = sw.items().length;
				if (!n) return;
				sw.index = index = (index + n) % n;
				el.classList.toggle("bp-swipe-moving", !!animate);
				el.style.setProperty("--bp-swipe-x", (-100 * index) + "%");
				var tabs = sw.tabItems();
				for (var i = 0; i < tabs.length; i++) tabs[i].classList.toggle("bp-swipe-tab-active", i == index);
				if (sw.showIndicator) {
					var fn = sw.indicatorFunction && win[sw.indicatorFunction];
					if (fn) fn(sw.tabs, index, tabs[index]);
					else if (tabs[index]) {
						var bar = sw.tabs.querySelector(".bp-swipe-indicator");
						if (!bar) { bar = doc.createElement("div"); bar.className = "bp-swipe-indicator"; sw.tabs.appendChild(bar); }
						bar.style.left = tabs[index].offsetLeft + "px";
						bar.style.width = tabs[index].offsetWidth + "px";
					}
				}
			};
			if (sw.tabs) sw.tabs.addEventListener("click", function (e) {
				var tabs = sw.tabItems();
				for (var i = 0; i < tabs.length; i++) if (tabs[i].contains(e.target)) sw.go(i, true);
			});
			var startX = null, dx = 0;
			el.addEventListener("pointerdown", function (e) { startX = e.clientX; dx = 0; });
			el.addEventListener("pointermove", function (e) {
				if (startX == null) return;
				dx = e.clientX - startX;
				el.classList.remove("bp-swipe-moving");
				el.style.setProperty("--bp-swipe-x", "calc(" + (-100 * sw.index) + "% + " + dx + "px)");
			});
			function end() {
				if (startX == null) return;
				startX = null;
				var step = Math.abs(dx) > el.clientWidth / 5 ? (dx < 0 ? 1 : -1) : 0;
				var n = sw.items().length;
				sw.go(Math.max(0, Math.min(n - 1, sw.index + step)), true);
			}
			el.addEventListener("pointerup", end);
			el.addEventListener("pointercancel", end);
			el.addEventListener("pointerleave", end);
			typeHandlers.Swipe.update(el, showIndicator, indicatorFunction, autoPlayInterval);
		},
		update: function (el, showIndicator, indicatorFunction, autoPlayInterval) {
			var sw = el.bpSwipe;
			sw.showIndicator = showIndicator;
			sw.indicatorFunction = indicatorFunction;
			clearInterval(sw.timer);
			if (autoPlayInterval > 0) sw.timer = setInterval(function () {
				if (!el.isConnected) return clearInterval(sw.timer);
				sw.go(sw.index + 1, true);
			}, autoPlayInterval);
			sw.go(sw.index, false);
		}
	};

	//==================== PlusControl runtime ====================
	// BlazorPlus_ProcessSyncItems(count, [[action, args], ...]) mirrors the server's PlusControl tree.
	// Every session queues CN for its root control "blazor-plus"; the other actions are set by the PlusControl runtime below.
	var controls = {};	// control id -> element
	var syncActions = {
		CN: function (id, tag, className, parentId, elementRef) {
			var el = elementRef || doc.createElement(tag);
			if (className) el.className = className;
			el.bpControlId = id;
			controls[id] = el;
			if (parentId && controls[parentId]) controls[parentId].appendChild(el);
		},
		CD: function (id) {
			delete controls[id];
		}
	};
	win.BlazorPlus_ProcessSyncItems = function (count, items) {
		for (var i = 0; i < items.length; i++) {
			var action = syncActions[items[i][0]];
			try {
				if (action) action.apply(null, items[i][1] || []);
				else console.warn("BlazorPlus: sync action " + items[i][0] + " is not handled");
			}
			catch (x) { console.error(x); }
		}
	};
})(window);

//==================== PlusControl runtime: controls, events, grid view, popup menu, canvas ====================
// Server -> browser: BlazorPlus_ProcessSyncItems(count, [[action, args], ...]) (this one replaces the CN/CD placeholder above).
// Browser -> server: InvokeList({RequestIndex, ParamArray: [{Method, Arguments}]}) on the session's DotNetObjectReference,
// Methods UpdateProperty, UpdateAttribute, ClientEvent, ClientCommand with Arguments [controlId, name, ...].
(function (win) {
	"use strict";
	var doc = win.document, SVG = "http://www.w3.org/2000/svg";
	var ctrls = {};	// control id -> { id, tag, el, cls, attrCls, css: [optional, css, runtime], kids: [ids], ev: {name: listener}, txt }
	var sessionRef = null, pending = [], requestIndex = 0, evalCache = {};

	var startSession = win.BlazorPlus_Session;	// keep the session's DotNetObjectReference for InvokeList
	win.BlazorPlus_Session = function (ref) {
		sessionRef = ref;
		return startSession.apply(this, arguments);
	};

	// queue a call; calls queued in the same tick go in one InvokeList, in order; resolves to the call's Value
	function invoke(method, args) {
		return new Promise(function (resolve) {
			pending.push({ p: { Method: method, Arguments: args }, done: resolve });
			if (pending.length == 1) setTimeout(flush, 0);
		});
	}
	function flush() {
		var calls = pending;
		pending = [];
		function fail(x) {
			console.error(x);
			calls.forEach(function (c) { c.done(null); });
		}
		if (!sessionRef) return fail("BlazorPlus: the session has not started");
		sessionRef.invokeMethodAsync("InvokeList", { RequestIndex: ++requestIndex, ParamArray: calls.map(function (c) { return c.p; }) }).then(function (res) {
			res.ResultArray.forEach(function (r, i) {
				if (r.Status != "Succeed") console.error("BlazorPlus " + calls[i].p.Method + ": " + r.Message);
				calls[i].done(r.Value);
			});
		}, fail);
	}

	function compile(code) {
		return evalCache[code] || (evalCache[code] = new Function(code));
	}

	function inSvg(el) {
		return el && el.namespaceURI == SVG && el.localName != "foreignObject";
	}
	function create(tag, parentEl) {
		if (tag == "text-node") return doc.createTextNode("");
		return tag == "svg" || inSvg(parentEl) ? doc.createElementNS(SVG, tag) : doc.createElement(tag);
	}
	function setClass(c) {
		var v = ((c.cls || "") + " " + (c.attrCls || "")).trim();
		if (v) c.el.setAttribute("class", v);
		else c.el.removeAttribute("class");
	}
	function setStyle(c, i, v) {
		c.css[i] = v || "";
		c.el.style.cssText = c.css.filter(function (s) { return s; }).join(";");
	}
	function attach(p, c) {
		var i = p.kids.indexOf(c.id);
		if (i < 0) p.kids.push(c.id);
		if (inSvg(p.el) && c.el.namespaceURI != SVG && c.el.nodeType == 1) {	// made before it had an svg parent (new PlusControl + AppendChild)
			var el = doc.createElementNS(SVG, c.tag);
			Array.prototype.forEach.call(c.el.attributes, function (a) { el.setAttribute(a.name, a.value); });
			while (c.el.firstChild) el.appendChild(c.el.firstChild);
			for (var name in c.ev) {
				c.el.removeEventListener(c.ev[name].type, c.ev[name]);
				el.addEventListener(c.ev[name].type, c.ev[name]);
			}
			el.bpControlId = c.id;
			c.el = el;
		}
		p.el.appendChild(c.el);
	}
	function text(c, v, html) {
		c.kids = [];
		c.txt = true;
		if (c.el.nodeType == 3 && html) {
			var t = doc.createElement("textarea");
			t.innerHTML = v;
			c.el.nodeValue = t.value;
		}
		else if (html) c.el.innerHTML = v;
		else c.el.textContent = v;
	}

	// the value and checked state the user changes go back before the change event that follows them
	function watchValue(c) {
		function report() {
			var el = c.el;
			if (el.type == "checkbox" || el.type == "radio") {
				invoke("UpdateAttribute", [c.id, "checked", el.checked ? "checked" : null]);
				if (el.type == "radio" && el.name) Array.prototype.forEach.call(doc.getElementsByName(el.name), function (r) {
					if (r != el && r.bpControlId != null) invoke("UpdateAttribute", [r.bpControlId, "checked", r.checked ? "checked" : null]);
				});
			}
			else invoke("UpdateProperty", [c.id, "value", el.value]);
		}
		c.el.addEventListener("input", report);
		c.el.addEventListener("change", report);
	}

	var eventKeys = ["type", "altKey", "ctrlKey", "shiftKey", "button", "which", "x", "y", "clientX", "clientY", "layerX", "layerY",
		"offsetX", "offsetY", "pageX", "pageY", "screenX", "screenY"];
	function eventData(e, el) {
		var d = {};
		eventKeys.forEach(function (k) { if (e[k] != null && typeof e[k] != "object" && typeof e[k] != "function") d[k] = e[k]; });
		["offsetWidth", "offsetHeight", "clientLeft", "clientTop"].forEach(function (k) { if (typeof el[k] == "number") d[k] = el[k]; });
		return d;
	}
	var domEvents = { enterkey: "keydown", changing: "input" };

	var actions = {
		CN: function (id, tag, className, parentId, elementRef) {
			var p = ctrls[parentId];
			var c = ctrls[id] = { id: id, tag: tag, el: elementRef || create(tag, p && p.el), cls: className, kids: [], css: ["", "", ""], ev: {} };
			c.el.bpControlId = id;
			if (className) setClass(c);
			if (/^(input|select|textarea)$/.test(tag)) watchValue(c);
			if (p) attach(p, c);
		},
		CD: function (id) {
			delete ctrls[id];
		},
		SIT: function (id, v) { text(ctrls[id], v, false); },
		SIH: function (id, v) { text(ctrls[id], v, true); },
		SCT: function (id, v) { setStyle(ctrls[id], 1, v); },
		SOCT: function (id, v) { setStyle(ctrls[id], 0, v); },
		SRCT: function (id, v) { setStyle(ctrls[id], 2, v); },
		SA: function (id, name, v) {
			var c = ctrls[id], el = c.el;
			if (name == "class") {
				c.attrCls = v;
				return setClass(c);
			}
			if (v == null) el.removeAttribute(name);
			else el.setAttribute(name, v);
			if (name == "value" && c.tag != "option" && "value" in el) el.value = v == null ? "" : v;
			if (name == "checked") {
				if (c.tag == "option") el.selected = v != null;	// the server marks the selected option "checked"
				else el.checked = v != null;
			}
		},
		CA: function (parentId, childId) { attach(ctrls[parentId], ctrls[childId]); },
		CR: function (parentId, childId) {
			var p = ctrls[parentId], c = ctrls[childId];
			var i = p.kids.indexOf(childId);
			if (i >= 0) p.kids.splice(i, 1);
			if (c && c.el.parentNode == p.el) p.el.removeChild(c.el);
		},
		CI: function (parentId, from, to) {
			var p = ctrls[parentId], id = p.kids.splice(from, 1)[0];
			p.kids.splice(to, 0, id);
			var next = ctrls[p.kids[to + 1]];
			p.el.insertBefore(ctrls[id].el, next ? next.el : null);
		},
		CCC: function (id) {
			var c = ctrls[id];
			c.kids.forEach(function (k) { if (ctrls[k] && ctrls[k].el.parentNode == c.el) c.el.removeChild(ctrls[k].el); });
			c.kids = [];
			if (c.txt) c.el.textContent = "";
			c.txt = false;
		},
		CF: function (id, delay) {
			var el = ctrls[id].el;
			setTimeout(function () { if (el.focus) el.focus(); }, delay || 0);
		},
		EA: function (id, name) {
			var c = ctrls[id];
			if (c.ev[name]) return;
			var listener = c.ev[name] = function (e) {
				if (name == "enterkey" && e.key != "Enter") return;
				invoke("ClientEvent", [id, name, eventData(e, c.el)]);
			};
			listener.type = domEvents[name] || name;
			c.el.addEventListener(listener.type, listener);
		},
		ED: function (id, name) {
			var c = ctrls[id], listener = c.ev[name];
			if (!listener) return;
			c.el.removeEventListener(listener.type, listener);
			delete c.ev[name];
		},
		CE: function (id, code) {
			compile(code).apply(ctrls[id].el, Array.prototype.slice.call(arguments, 2));
		}
	};

	win.BlazorPlus_ProcessSyncItems = function (count, items) {
		for (var i = 0; i < items.length; i++) {
			try {
				var action = actions[items[i][0]];
				if (action) action.apply(null, items[i][1] || []);
				else console.warn("BlazorPlus: sync action " + items[i][0] + " is not handled");
			}
			catch (x) { console.error(x); }
		}
	};

	// a command to the control of el (or of its nearest ancestor that is one); resolves to the server's ReturnValue
	win.Plus_ClientCommand = function (el, name, args) {
		while (el && el.bpControlId == null) el = el.parentNode;
		if (!el) return Promise.resolve(null);
		return invoke("ClientCommand", [el.bpControlId, name].concat(args == null ? [] : args));
	};

	//---------- grid view: item click / double click / context menu, switched on by the grid-icl, grid-idc, grid-icm attributes
	win.PlusGridView_Init = function (table) {
		// the innermost control clicked inside an item row of this table (not inside a nested table's row)
		function target(e) {
			var ctrl = null;
			for (var t = e.target; t && t != table; t = t.parentNode) {
				if (ctrl == null && t.bpControlId != null) ctrl = t;
				if (t.nodeName == "TR" && t.parentNode && t.parentNode.parentNode == table) return t.classList.contains("bpcgriditem") ? ctrl : null;
			}
			return null;
		}
		function onItem(attr, command) {
			return function (e) {
				if (!table.hasAttribute(attr) || /^(INPUT|LABEL|SELECT|TEXTAREA|BUTTON|A)$/.test(e.target.nodeName)) return;
				var ctrl = target(e);
				if (ctrl) Plus_ClientCommand(table, command, [ctrl.bpControlId]);
			};
		}
		table.addEventListener("click", onItem("grid-icl", "ItemClick"));
		table.addEventListener("dblclick", onItem("grid-idc", "ItemDoubleClick"));
		table.addEventListener("contextmenu", function (e) {
			var menu = ctrls[table.getAttribute("grid-icm")], ctrl = target(e);
			if (!menu || !ctrl) return;
			e.preventDefault();
			showMenu(menu.el, ctrl, e.clientX, e.clientY);
		});
	};

	//---------- popup menu: items loaded from the server on open (LoadItems), a click goes back as Clicked
	var panels = [];
	function closeMenu(level) {
		while (panels.length > (level || 0)) {
			var p = panels.pop();
			if (p.parentNode) p.parentNode.removeChild(p);
		}
	}
	function showMenu(menuEl, ctrlEl, x, y) {
		closeMenu();
		Plus_ClientCommand(menuEl, "LoadItems", [ctrlEl.bpControlId]).then(function (items) {
			if (items) openPanel(items, x, y, 0);
		});
		function openPanel(items, x, y, level) {
			closeMenu(level);
			var box = doc.createElement("div");
			box.className = "bpcpopupmenu-panel";
			items.forEach(function (it) {
				if (!it.Visible) return;
				var sub = it.SubItems && it.SubItems.length ? it.SubItems : null;
				var row = doc.createElement("div");
				row.className = "bpcpopupmenu-item" + (it.Enabled ? "" : " bpcpopupmenu-disabled") + (it.Checked ? " bpcpopupmenu-checked" : "")
					+ (sub ? " bpcpopupmenu-hassub" : "") + (it.CssClass ? " " + it.CssClass : "");
				if (it.Title) row.title = it.Title;
				if (it.Icon) row.appendChild(doc.createElement("i")).className = it.Icon;
				row.appendChild(doc.createTextNode(it.Text || it.Name || ""));
				row.addEventListener("mouseenter", function () {
					closeMenu(level + 1);
					if (sub && it.Enabled) {
						var r = row.getBoundingClientRect();
						openPanel(sub, r.right, r.top, level + 1);
					}
				});
				row.addEventListener("click", function () {
					if (!it.Enabled || sub) return;
					closeMenu();
					Plus_ClientCommand(menuEl, "Clicked", [ctrlEl.bpControlId, it.Name]);
				});
				box.appendChild(row);
			});
			doc.body.appendChild(box);
			box.style.left = Math.max(0, Math.min(x, win.innerWidth - box.offsetWidth)) + "px";
			box.style.top = Math.max(0, Math.min(y, win.innerHeight - box.offsetHeight)) + "px";
			panels.push(box);
		}
	}
	doc.addEventListener("mousedown", function (e) {
		if (panels.length && !(e.target.closest && e.target.closest(".bpcpopupmenu-panel"))) closeMenu();
	}, true);
	doc.addEventListener("keydown", function (e) { if (e.key == "Escape") closeMenu(); });

	//---------- canvas: Plus_CanvasDraw(canvas, [[opcode, args...], ...]) as PlusCanvas.Flush queues them
	var canvasProps = { ISE: "imageSmoothingEnabled", ISQ: "imageSmoothingQuality", GA: "globalAlpha", GCO: "globalCompositeOperation",
		Fil: "filter", Di: "direction", LW: "lineWidth", ML: "miterLimit", LC: "lineCap", LJ: "lineJoin", LDO: "lineDashOffset", TA: "textAlign",
		TBL: "textBaseline", Fo: "font", FS: "fillStyle", SS: "strokeStyle", SC: "shadowColor", SB: "shadowBlur", SOX: "shadowOffsetX", SOY: "shadowOffsetY" };
	var canvasCalls = { Sa: "save", Rs: "restore", SLD: "setLineDash", Fi: "fill", St: "stroke", Cl: "clip", BP: "beginPath", CP: "closePath",
		Sc: "scale", Tr: "translate", Tf: "transform", ST: "setTransform", FT: "fillText", STx: "strokeText", MT: "moveTo", LT: "lineTo",
		Re: "rect", CR: "clearRect", FR: "fillRect", SR: "strokeRect", Ar: "arc", AT: "arcTo", QCT: "quadraticCurveTo", BCT: "bezierCurveTo" };
	var canvasOther = {	// (ctx, objects, args, canvas); objects are named gradients, patterns, images and image data
		ECo: function (ctx, o, a) { compile(a[0]).apply(ctx, a[1] || []); },
		ECa: function (ctx, o, a, canvas) { compile(a[0]).apply(canvas, a[1] || []); },
		FS_O: function (ctx, o, a) { ctx.fillStyle = o[a[0]]; },
		SS_O: function (ctx, o, a) { ctx.strokeStyle = o[a[0]]; },
		A_CS: function (ctx, o, a) { o[a[0]].addColorStop(a[1], a[2]); },
		C_LG: function (ctx, o, a) { o[a[0]] = ctx.createLinearGradient(a[1], a[2], a[3], a[4]); },
		C_RG: function (ctx, o, a) { o[a[0]] = ctx.createRadialGradient(a[1], a[2], a[3], a[4], a[5], a[6]); },
		C_P: function (ctx, o, a) { o[a[0]] = ctx.createPattern(o[a[1]], a[2]); },
		C_O_BS: function (ctx, o, a) { o[a[0]] = compile(a[1]).apply(ctx, a[2] || []); },
		D_O: function (ctx, o, a) { delete o[a[0]]; },
		DI: function (ctx, o, a) { ctx.drawImage.apply(ctx, [o[a[0]]].concat(a.slice(1))); },
		SID: function (ctx, o, a) { o[a[0]] = ctx.getImageData(a[1], a[2], a[3], a[4]); },
		LID: function (ctx, o, a) { ctx.putImageData(o[a[0]], a[1], a[2]); }
	};
	win.Plus_CanvasDraw = function (canvas, list) {
		var ctx = canvas.getContext("2d"), objects = canvas.bpObjects || (canvas.bpObjects = {});
		list.forEach(function (act) {
			var op = act[0], args = act.slice(1);
			if (canvasProps[op]) ctx[canvasProps[op]] = args[0];
			else if (canvasCalls[op]) ctx[canvasCalls[op]].apply(ctx, args);
			else if (canvasOther[op]) canvasOther[op](ctx, objects, args, canvas);
			else console.warn("BlazorPlus: canvas opcode " + op + " is not handled");
		});
	};
})(window);
