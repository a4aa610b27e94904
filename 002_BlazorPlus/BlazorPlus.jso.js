// BlazorPlus client script: embedded resource BlazorPlus.BlazorPlus.jso.js, served by BlazorSession.ProcessRequestAsync (?action=script).
// Sections: session and calls | toast and waiting mask | element objects, back button | dialog | uploader | refresh counter | swipe |
// PlusControl runtime (issue 10).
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

	win.BlazorPlus_Dispose = function (id, count) {
		delete objects[id];
		win.BlazorPlus_PopBack(id);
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

	//==================== PlusControl runtime (issue 10) ====================
	// BlazorPlus_ProcessSyncItems(count, [[action, args], ...]) mirrors the server's PlusControl tree.
	// Every session queues CN for its root control "blazor-plus"; the other actions are issue 10's.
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
