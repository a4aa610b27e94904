/*
 * Holds one server-side Blazor session per browser connection and bridges .NET code with browser
 * script. Each instance is registered in static maps keyed by its render SynchronizationContext
 * and by an incrementing id, so Current and FindSession can find it later; in WASM mode a single
 * static instance is used instead. The constructor starts a handshake with the browser through
 * BlazorPlus_Session, which returns client details and the script versions the browser already
 * caches. Outgoing script calls and control sync commands are buffered and sent as one batched JS
 * interop call per render-thread tick by QueueFlush and FlushToClient, while calls from the
 * browser arrive through JSInvokeTarget.InvokeList. Dialogs, timers and render-thread marshalling
 * route their errors through ExceptionReport, and disposal unregisters the session and disposes
 * every object queued with QueueDisposable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using BlazorPlus.Runtime;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace BlazorPlus
{
	public class BlazorSession: IDisposable
	{
		private const int MaxReportedInvokeErrors = 20;
		#region StaticExceptionReportMode

		/// <summary>
		/// Default report mode for sessions created later. Each instance copies it once when its
		/// field initializer runs, so changing this value does not affect sessions that already
		/// exist.
		/// </summary>
		private static BlazorExceptionReportMode s_staticExceptionReportMode = BlazorExceptionReportMode.None;
		/// <summary>
		/// When true, Current returns the single static session, and the render-thread helpers run
		/// work inline or on the next tick instead of posting to a SynchronizationContext.
		/// </summary>
		public static bool IsWasmMode { get; private set; } = false;
		#region Detect WASM environment

		/// <summary>
		/// Must run before any session is constructed. Otherwise the constructor takes the server
		/// path, finds no SynchronizationContext and throws.
		/// </summary>
		public static void InitForWasm(IServiceCollection services)
		{
			if(services == null) throw new ArgumentNullException(nameof(services));
			IsWasmMode = true;
		}
		private static int s_createdCount = 0;
		private static int s_recycledCount = 0;
		private static int s_disposedCount = 0;
		private static string s_wasmDetectResult = null;
		private static int s_wasmMatchCount = 0;

		/// <summary>
		/// Scores six environment checks and reports WASM when at least three match. The result and
		/// match count are cached in statics on the first call, so later changes to the environment
		/// are not seen. For example, a host with the WebAssembly components assembly, no Kestrel
		/// assembly and no SynchronizationContext scores 3 and returns true.
		/// </summary>
		public static bool DetectWasmEnvironment(out int matches, out int rules)
		{

			if(s_wasmDetectResult == null)
			{
				// resolve env
				int matchcnt = 0; //至少三項需吻合才判定為WASM
				//--------------------------------------------
				var _ = AppDomain.CurrentDomain.GetAssemblies().Where(v => v.FullName.StartsWith("Microsoft.")).Select(v => v.GetName().Name);
				// The query is deferred, so this count and the Any and All checks below each
				// enumerate the loaded assemblies again.
				if(_.Count() < 60) matchcnt++;
				if(_.Any(v => v == "Microsoft.AspNetCore.Components.WebAssembly")) matchcnt++;
				if(_.All(v => v != "Microsoft.AspNetCore.Server.Kestrel")) matchcnt++;
				if(SynchronizationContext.Current == null) matchcnt++;
				if(Environment.CurrentDirectory == "/") matchcnt++;
				if(Environment.MachineName == "emscripten") matchcnt++;
				//--------------------------------------------
				bool matchres = (matchcnt >= 3);
				// Stored as "yes" or "no". Null means not yet computed, which is what triggers the
				// block above.
				s_wasmDetectResult = matchres ? "yes" : "no";
				s_wasmMatchCount = matchcnt;
			}
			// Always 6, the number of checks counted above.
			rules = 6;
			matches = s_wasmMatchCount;
			if(s_wasmDetectResult == "yes") return true;
			else if(s_wasmDetectResult == "no") return false;
			else throw new NotImplementedException();
		}

		public static bool DetectWasmEnvironment()
		{
			return DetectWasmEnvironment(out var _, out var __);
		}
		#endregion

		public static BlazorExceptionReportMode StaticExceptionReportMode
		{
			get { return s_staticExceptionReportMode; }
			set { s_staticExceptionReportMode = value; }
		}

		public BlazorExceptionReportMode ExceptionReportMode
		{
			get
			{
				return m_exceptionReportMode;
			}
			set
			{
				m_exceptionReportMode = value;
			}
		}

		public Exception LastException
		{
			get
			{
				return m_lastException;
			}
			set
			{
				m_lastException = value;
			}
		}
		/// <summary>
		/// Copied from the static default when the instance is created.
		/// </summary>
		private BlazorExceptionReportMode m_exceptionReportMode = StaticExceptionReportMode;
		#endregion

		#region ExceptionReport
		private Exception m_lastException = null;

		private EventHandler m_exceptionReporting;

		/// <summary>
		/// Lock-free add and remove: the current delegate is read, a combined or reduced delegate
		/// is built, and the swap is retried if another thread changed the field in between.
		/// InstanceCreated, Disposing and Disposed use the same loop.
		/// </summary>
		public event EventHandler ExceptionReporting
		{
			add
			{
				EventHandler oldhandler;
				EventHandler newhandler;
				do
				{
					oldhandler = m_exceptionReporting;
					newhandler = (EventHandler)Delegate.Combine(oldhandler, value);
				} while(Interlocked.CompareExchange(ref m_exceptionReporting, newhandler, oldhandler) != oldhandler);
			}
			remove
			{
				EventHandler oldhandler;
				EventHandler newhandler;
				do
				{
					oldhandler = m_exceptionReporting;
					newhandler = (EventHandler)Delegate.Remove(oldhandler, value);
				} while(Interlocked.CompareExchange(ref m_exceptionReporting, newhandler, oldhandler) != oldhandler);
			}
		}

		/// <summary>
		/// Records the exception and raises ExceptionReporting before checking the mode, so
		/// handlers fire even in None mode. Message mode sends only err.Message, and any other mode
		/// sends err.ToString(). ConsoleError only queues the text for the next flush, and any
		/// failure while queuing is swallowed.
		/// </summary>
		public virtual void ExceptionReport(Exception err)
		{
			LastException = err;
			m_exceptionReporting?.Invoke(this, EventArgs.Empty);
			if(ExceptionReportMode == BlazorExceptionReportMode.None) return;
			string eout;
			if(ExceptionReportMode == BlazorExceptionReportMode.Message)
				eout = err.Message;
			else
				eout = err.ToString();
			try
			{
				ConsoleError(eout);
			}
			catch
			{
			}
		}
		#endregion

		#region Instance management
		private static Action<BlazorSession> s_instanceCreated;
		/// <summary>
		/// Assigned by the constructor in WASM mode. The most recently constructed session replaces
		/// any earlier one.
		/// </summary>
		private static BlazorSession s_wasmSession = null;
		public static event Action<BlazorSession> InstanceCreated
		{
			add
			{
				Action<BlazorSession> oldhandler;
				Action<BlazorSession> newhandler;
				do
				{
					oldhandler = s_instanceCreated;
					newhandler = (Action<BlazorSession>)Delegate.Combine(oldhandler, value);
				} while(Interlocked.CompareExchange(ref s_instanceCreated, newhandler, oldhandler) != oldhandler);
			}
			remove
			{
				Action<BlazorSession> oldhandler;
				Action<BlazorSession> newhandler;
				do
				{
					oldhandler = s_instanceCreated;
					newhandler = (Action<BlazorSession>)Delegate.Remove(oldhandler, value);
				} while(Interlocked.CompareExchange(ref s_instanceCreated, newhandler, oldhandler) != oldhandler);
			}
		}
		#endregion
		#region InstanceRegistry

		/// <summary>
		/// Counts registry entries. An entry stays until DisposeCore removes it, so it can outlive
		/// the point where its weak target is gone.
		/// </summary>
		public static int InstanceCount => s_sessionMap.Count;
		public static int InstanceCreatedCount => s_createdCount;
		public static int InstanceRecycledCount => s_recycledCount;
		public static int InstanceDisposedCount => s_disposedCount;

		/// <summary>
		/// Maps a render SynchronizationContext to the id of the session created on it. Add throws
		/// if a second session is constructed on the same context while the first is still
		/// registered.
		/// </summary>
		private static Dictionary<SynchronizationContext, int> s_contextMap = new Dictionary<SynchronizationContext, int>();
		/// <summary>
		/// Holds weak references so the registry does not keep sessions alive, which lets the
		/// finalizer reach DisposeCore for abandoned sessions.
		/// </summary>
		private static Dictionary<int, WeakReference<BlazorSession>> s_sessionMap = new Dictionary<int, WeakReference<BlazorSession>>();

		/// <summary>
		/// Identity mapping. Every add, lookup and removal on s_contextMap passes keys through it,
		/// so a change here must keep all three consistent.
		/// </summary>
		private static SynchronizationContext MapContext(SynchronizationContext a)
		{
			return a;
		}

		/// <summary>
		/// 尝试获取当前呈现线程上所处的Session, 如果失败则返回NULL
		/// </summary>
		/// <returns></returns>
		public static BlazorSession FindCurrent()
		{
			try
			{
				return Current;
			}
			catch(Exception)
			{
				return null;
			}
		}
		/// <summary>
		/// 获取当前呈现线程上所处的Session
		/// </summary>
		public static BlazorSession Current
		{
			// On the server the lookup runs from the calling thread's SynchronizationContext to a
			// session id and then to the weakly held session. Each failure step throws with its
			// own message.
			get
			{
				if(IsWasmMode)
				{
					if(s_wasmSession == null) throw new Exception("Session not initiized.");
					return s_wasmSession;
				}
				var context = SynchronizationContext.Current;
				if(context == null) throw new Exception("Require SynchronizationContext");
				int id;
				lock(s_contextMap)
				{
					if(!s_contextMap.TryGetValue(MapContext(context), out id))
					{
						// Compared by type name. A context of any other type, such as one on a
						// non-render thread, is reported as invalid rather than as an uninjected
						// session.
						if(context.GetType().FullName != "Microsoft.AspNetCore.Components.Rendering.RendererSynchronizationContext") throw new Exception("Invalid SynchronizationContext " + context.GetType().FullName);
						throw new Exception("BlazorSession is not injected so the BlazorSession.Current is not available.");
					}
				}
				// The context-map lock is released before FindSession takes the session-map lock,
				// so the two locks are never held together here.
				BlazorSession sess = FindSession(id);
				if(sess != null) return sess;
				else throw new Exception("Invalid session id " + id);
			}
		}
		/// <summary>
		/// 尝试获取指定的sessionId的Session, 失败返回NULL
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public static BlazorSession FindSession(int id)
		{
			WeakReference<BlazorSession> w;
			lock(s_sessionMap)
			{
				if(!s_sessionMap.TryGetValue(id, out w)) return null;
			}
			if(!w.TryGetTarget(out var mysess)) return null;
			return mysess;
		}

		/// <summary>
		/// Takes a snapshot under the lock and skips collected and disposed sessions. The capacity
		/// is at least 1 even when the map is empty.
		/// </summary>
		public static List<BlazorSession> GetSessions()
		{
			lock(s_sessionMap)
			{
				var res = new List<BlazorSession>(Math.Max(s_sessionMap.Count, 1));
				foreach(var itm in s_sessionMap)
				{
					if(itm.Value.TryGetTarget(out var sess) && !sess.IsDisposed) res.Add(sess);
				}
				return res;
			}
		}
		#endregion
		#region JSRuntime

		public IJSRuntime JSRuntime { get; }
		#endregion

		#region SynchronizationContext
		/// <summary>
		/// Captured in the constructor from the constructing thread. It stays null in WASM mode.
		/// </summary>
		private readonly SynchronizationContext m_syncContext;

		/// <summary>
		/// Browser Render Thread context
		/// </summary>
		public SynchronizationContext SynchronizationContext
		{
			get
			{
				return m_syncContext;
			}
		}
		#endregion

		#region NavigationManager
		public NavigationManager NavigationManager { get; private set; }
		#endregion

		#region Initialize
		private JSInvokeTarget m_invokeTarget;
		/// <summary>
		/// Handed to the browser in the handshake so script can call JSInvokeTarget.InvokeList. It
		/// is disposed and cleared in DisposeCore.
		/// </summary>
		private DotNetObjectReference<JSInvokeTarget> m_invokeTargetRef;
		private PlusControl m_rootControl;
		/// <summary>
		/// Embedded stylesheet text, loaded once and shared by every session.
		/// </summary>
		private static string s_styleCode;
		/// <summary>
		/// URLs the browser already has loaded. Filled from the handshake scriptmap and by
		/// InstallScriptCore, and used to skip repeat installs.
		/// </summary>
		internal List<string> m_importedScripts;
		/// <summary>
		/// Maps a script URL to the "writeTicks-length" version string the browser has cached, so
		/// unchanged scripts are sent without code.
		/// </summary>
		internal Dictionary<string, string> m_cachedScriptVersions;
		private string m_webRootPath;
		/// <summary>
		/// Serializes the dispose flag against browser-memory attach, so attach and detach cannot
		/// interleave.
		/// </summary>
		private object m_disposeLock = new object();
		internal string m_argument;
		internal string m_browserUniqueId;
		internal string m_touchEvent;
		internal string m_timezoneOffset;
		/// <summary>
		/// Set only after BrowserMemoryItems.ProcessAttach has run, so DisposeCore calls
		/// ProcessDetach only for sessions that were attached.
		/// </summary>
		private bool m_registered;
		/// <summary>
		/// Random part of the session token. ProcessRequestAsync compares requests against
		/// StartTime ticks joined to this value with "-".
		/// </summary>
		private string m_sessionToken = Guid.NewGuid().ToString();
		internal long m_lastControlId;

		/// <summary>
		/// Must be constructed on the render thread in server mode, because the current
		/// SynchronizationContext becomes the registry key. The id comes from the created counter,
		/// so the first session gets id 1. Registration happens before the browser handshake
		/// starts, and the handshake runs without being awaited, so the constructor returns before
		/// any client data arrives. InstanceCreated is raised last, after the root control exists.
		/// </summary>
		public BlazorSession(IJSRuntime jsRuntime, NavigationManager navigationManager)
		{
			SessionId = Interlocked.Increment(ref s_createdCount);
			JSRuntime = jsRuntime;
			NavigationManager = navigationManager;
			if(IsWasmMode)
			{
				s_wasmSession = this;
			}
			else
			{
				m_syncContext = SynchronizationContext.Current;
				// Reads the property, which returns the m_syncContext just captured.
				if(SynchronizationContext == null)
				{
					// A missing context that looks like WASM gets a more specific message,
					// pointing at InitForWasm.
					if(DetectWasmEnvironment()) throw new Exception("This shall be WASM environment, but BlazorPlus.BlazorSession.InitFormWasm() is not called.");
					throw new Exception("SynchronizationContext not ready");
				}
				lock(s_contextMap)
				{
					s_contextMap.Add(MapContext(SynchronizationContext), SessionId);
				}
			}
			lock(s_sessionMap)
			{
				s_sessionMap.Add(SessionId, new WeakReference<BlazorSession>(this));
			}
			m_invokeTarget = new JSInvokeTarget() { Session = this };
			m_invokeTargetRef = DotNetObjectReference.Create(m_invokeTarget);
			// Fire-and-forget: m_browserUniqueId and the other client fields stay null until the
			// handshake completes. WaitBrowserReady polls for that.
			_ = InitializeAsync();
			m_rootControl = new PlusControl("blazor-plus");
			s_instanceCreated?.Invoke(this);
		}

		/// <summary>
		/// Runs the client handshake on the thread pool. Any failure is written to the browser
		/// console through ConsoleLog instead of being thrown to anyone.
		/// </summary>
		private async Task InitializeAsync()
		{
			try
			{
				await Task.Run(() => InitializeClientAsync());
			}
			catch(Exception err)
			{
				ConsoleLog(err.ToString());
			}
		}

		/// <summary>
		/// In WASM mode the embedded script is evaluated first, so the BlazorPlus_Session function
		/// exists. The browser answers with a flat JSON object of strings, and the method stops
		/// early if the session was disposed while waiting.
		/// </summary>
		private async Task InitializeClientAsync()
		{
			if(IsWasmMode)
			{
				LoadScriptCode();
				await JSRuntime.InvokeAsync<string>("eval", s_scriptCode);
			}
			if(s_styleCode == null)
			{
				Stream stream = typeof(BlazorSession).Assembly.GetManifestResourceStream("BlazorPlus.BlazorPlus.css");
				s_styleCode = new StreamReader(stream).ReadToEnd();
			}
			string storageName = "localStorage";
			// Passes the session token as "<StartTime ticks>-<guid>". For example, ticks 100 and
			// guid g give "100-g", which ProcessRequestAsync later checks.
			string json = await JSRuntime.InvokeAsync<string>("BlazorPlus_Session", m_invokeTargetRef, SessionId, StartTime.Ticks.ToString() + "-" + m_sessionToken, storageName, s_styleCode);
			if(IsDisposed) return;
			// Every value must be a JSON string. The nested scriptmap and cachemap therefore
			// arrive as JSON text and are parsed a second time below.
			var map = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
			map.TryGetValue("touchui", out m_touchEvent);
			map.TryGetValue("tzo", out m_timezoneOffset);
			map.TryGetValue("argument", out m_argument);
			map.TryGetValue("browseruid", out m_browserUniqueId);
			// A stored id that fails validation is discarded, so a fresh one is generated and
			// written back to browser storage without waiting for the result.
			if(m_browserUniqueId != null && !IsValidBrowserUniqueID(m_browserUniqueId)) m_browserUniqueId = null;
			if(m_browserUniqueId == null)
			{
				m_browserUniqueId = GenerateBrowserUniqueID();
				_ = JSRuntime.InvokeAsync<object>("BlazorPlus_Session_SetBrowserUID", m_browserUniqueId);
			}
			// If DisposeCore already ran, attach is skipped and m_registered stays false, so
			// detach is never attempted for an unattached session.
			lock(m_disposeLock)
			{
				if(!IsDisposed)
				{
					BrowserMemoryItems.ProcessAttach(this);
					m_registered = true;
				}
			}
			map.TryGetValue("scriptmap", out string scriptmap);
			map.TryGetValue("cachemap", out string cachemap);
			// The text "{}" is treated as empty. Only the keys of scriptmap are used, as
			// already-imported URLs.
			if(scriptmap != null && scriptmap != "{}")
			{
				var scripts = JsonSerializer.Deserialize<Dictionary<string, object>>(scriptmap);
				foreach(string url in scripts.Keys)
				{
					if(m_importedScripts == null) m_importedScripts = new List<string>();
					m_importedScripts.Add(url);
				}
			}
			if(cachemap != null && cachemap != "{}")
			{
				// Entries without a "ver" property are skipped. GetString throws if "ver" is not a
				// JSON string, and InitializeAsync then logs that failure.
				var caches = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(cachemap);
				foreach(var item in caches)
				{
					if(item.Value.TryGetProperty("ver", out JsonElement ver))
					{
						if(m_cachedScriptVersions == null) m_cachedScriptVersions = new Dictionary<string, string>();
						m_cachedScriptVersions[item.Key] = ver.GetString();
					}
				}
			}
		}

		/// <summary>
		/// Polls every 100 ms until the handshake sets the browser id, then schedules the callback
		/// 1 ms later. There is no retry limit. After disposal, SetTimeoutAsync reports an error
		/// instead of running the next step, which ends the chain.
		/// </summary>
		public void WaitBrowserReady(Action callback)
		{
			if(callback == null) throw new ArgumentNullException(nameof(callback));
			if(m_browserUniqueId != null)
			{
				SetTimeout(1, callback);
				return;
			}
			SetTimeout(100, () =>
			{
				if(m_browserUniqueId != null)
				{
					SetTimeout(1, callback);
					return;
				}
				WaitBrowserReady(callback);
			});
		}
		#endregion

		#region InstallScript

		/// <summary>
		/// Defaults lazily to "wwwroot" under the current directory. Setting null makes the next
		/// read fall back to that default again.
		/// </summary>
		public string WebRootPath
		{
			get
			{
				if(m_webRootPath == null)
					m_webRootPath = Path.Combine(Environment.CurrentDirectory, "wwwroot");
				return m_webRootPath;
			}
			set
			{
				m_webRootPath = value;
			}
		}

		/// <summary>
		/// Installs a script and its dependencies depth-first: "require:" lines in a sidecar
		/// ".info" file are installed before the script itself. URLs already imported are skipped.
		/// The version is the file's last-write ticks, "-", then its length. For example, ticks T
		/// and 1200 bytes give "T-1200". When the browser's cached version matches, only url and
		/// ver are sent and the code is left out.
		/// </summary>
		private void InstallScriptCore(string absolutePath, ScriptInstallStack stack)
		{
			if(string.IsNullOrEmpty(absolutePath)) throw new ArgumentNullException(nameof(absolutePath));
			if(!absolutePath.StartsWith("/")) throw new ArgumentException("must starts with /");
			if(!absolutePath.EndsWith(".js")) throw new ArgumentException("must ends with .js");
			if(m_importedScripts != null && m_importedScripts.Contains(absolutePath)) return;
			string filepath = Path.Combine(WebRootPath, absolutePath.Substring(1));
			FileInfo fileinfo = new FileInfo(filepath);
			// Throws on a cycle, for example a.js requires b.js, which requires a.js again.
			stack.Enter(filepath);
			string infopath = filepath + ".info";
			if(File.Exists(infopath))
			{
				foreach(string line in File.ReadAllLines(infopath))
				{
					if(line.StartsWith("require:"))
					{
						// Takes the text after the first colon, trimmed, and resolves it against
						// the requiring script's URL.
						string required = line.Substring(line.IndexOf(':') + 1).Trim();
						required = InternalHelper.CombinePath(absolutePath, required);
						InstallScriptCore(required, stack);
					}
				}
			}
			bool sendCode = true;
			string version = File.GetLastWriteTime(filepath).Ticks.ToString() + "-" + fileinfo.Length.ToString();
			if(m_cachedScriptVersions != null && m_cachedScriptVersions.TryGetValue(absolutePath, out string cachedVersion) && cachedVersion == version)
				sendCode = false;
			string code = null;
			if(sendCode) code = File.ReadAllText(filepath);
			var item = new Dictionary<string, object>();
			item["url"] = absolutePath;
			item["ver"] = version;
			if(code != null) item["code"] = code;
			// Not awaited, so the install calls for a dependency chain go out in the order this
			// recursion issues them.
			JSRuntime.InvokeVoidAsync("BlazorPlus_InstallScripts", item);
			if(m_cachedScriptVersions == null) m_cachedScriptVersions = new Dictionary<string, string>();
			m_cachedScriptVersions[absolutePath] = version;
			if(m_importedScripts == null) m_importedScripts = new List<string>();
			m_importedScripts.Add(absolutePath);
			// Reached only on success. An exception leaves the stack unbalanced, but each
			// top-level InstallScript uses a new stack.
			stack.Leave(filepath);
		}

		public void InstallScript(string absolutePath)
		{
			InstallScriptCore(absolutePath, new ScriptInstallStack());
		}
		#endregion

		#region m_SessionId

		private int m_sessionId = 0;

		/// <summary>
		/// Assigned once in the constructor from the created counter, and used as the key in
		/// s_sessionMap and in the request session parameter.
		/// </summary>
		public int SessionId
		{
			get
			{
				return m_sessionId;
			}
			private set
			{
				m_sessionId = value;
			}
		}
		#endregion

		#region m_StartTime
		/// <summary>
		/// Local time at construction. Its Ticks form the first half of the session token.
		/// </summary>
		readonly DateTime m_startTime = DateTime.Now;

		public DateTime StartTime
		{
			get
			{
				return m_startTime;
			}
		}
		#endregion
		#region UserItems

		private Dictionary<object, object> m_userItems = null;

		/// <summary>
		/// Per-session bag created lazily. Assigning null removes the key, and a missing key reads
		/// as null, so absent and null cannot be told apart. Assigning null to an empty bag
		/// allocates nothing.
		/// </summary>
		public object this[object key]
		{
			get
			{
				if(m_userItems == null) return null;
				if(m_userItems.TryGetValue(key, out var res)) return res;
				return null;
			}
			set
			{
				if(m_userItems == null)
				{
					if(value == null) return;
					m_userItems = new Dictionary<object, object>();
				}
				if(value == null) m_userItems.Remove(key);
				else m_userItems[key] = value;
			}
		}

		/// <summary>
		/// May return null when nothing was stored and createIfNotExists is false. Otherwise it
		/// returns the live dictionary the indexer uses.
		/// </summary>
		public Dictionary<object, object> GetItemMap(bool createIfNotExists)
		{
			if(m_userItems == null)
			{
				if(createIfNotExists) m_userItems = new Dictionary<object, object>();
			}
			return m_userItems;
		}
		#endregion
		#region Disposing

		private EventHandler m_disposing;

		/// <summary>
		/// Raised only by an explicit Dispose, before Disposed, and never from the finalizer.
		/// </summary>
		public event EventHandler Disposing
		{
			add
			{
				EventHandler oldhandler;
				EventHandler newhandler;
				do
				{
					oldhandler = m_disposing;
					newhandler = (EventHandler)Delegate.Combine(oldhandler, value);
				} while(Interlocked.CompareExchange(ref m_disposing, newhandler, oldhandler) != oldhandler);
			}
			remove
			{
				EventHandler oldhandler;
				EventHandler newhandler;
				do
				{
					oldhandler = m_disposing;
					newhandler = (EventHandler)Delegate.Remove(oldhandler, value);
				} while(Interlocked.CompareExchange(ref m_disposing, newhandler, oldhandler) != oldhandler);
			}
		}
		#endregion
		#region Disposed

		EventHandler m_disposed;

		public event EventHandler Disposed
		{
			add
			{
				EventHandler oldhandler;
				EventHandler newhandler;
				do
				{
					oldhandler = m_disposed;
					newhandler = (EventHandler)Delegate.Combine(oldhandler, value);
				} while(Interlocked.CompareExchange(ref m_disposed, newhandler, oldhandler) != oldhandler);
			}
			remove
			{
				EventHandler oldhandler;
				EventHandler newhandler;
				do
				{
					oldhandler = m_disposed;
					newhandler = (EventHandler)Delegate.Remove(oldhandler, value);
				} while(Interlocked.CompareExchange(ref m_disposed, newhandler, oldhandler) != oldhandler);
			}
		}

		private bool m_isDisposed = false;

		public bool IsDisposed
		{
			get
			{
				return m_isDisposed;
			}
			private set
			{
				m_isDisposed = value;
			}
		}

		/// <summary>
		/// Explicit interface method, so callers must go through IDisposable. The finalizer still
		/// runs later, finds IsDisposed set, and only bumps the recycled count.
		/// </summary>
		void IDisposable.Dispose()
		{
			if(IsDisposed) return;
			DisposeCore(true);
		}

		/// <summary>
		/// Counts every collected session. DisposeCore(false) runs only if the session was never
		/// disposed, and it skips events and user items.
		/// </summary>
		~BlazorSession()
		{
			Interlocked.Increment(ref s_recycledCount);
			if(!IsDisposed) DisposeCore(false);
		}

		/// <summary>
		/// Order matters: the session is marked disposed and detached under the lock, removed from
		/// both registries, and its JS object reference is released. For explicit disposal,
		/// Disposing then Disposed are raised and cleared, and user items are dropped. The finally
		/// block disposes queued objects even if an event handler threw, and swallows each object's
		/// own exceptions.
		/// </summary>
		private void DisposeCore(bool disposing)
		{
			lock(m_disposeLock)
			{
				IsDisposed = true;
				if(m_registered)
				{
					BrowserMemoryItems.ProcessDetach(this);
				}
			}
			lock(s_sessionMap) s_sessionMap.Remove(SessionId);
			// Null in WASM mode, where no context-map entry was added.
			if(SynchronizationContext != null)
			{
				lock(s_contextMap) s_contextMap.Remove(MapContext(SynchronizationContext));
			}
			Interlocked.Increment(ref s_disposedCount);
			try
			{
				if(m_invokeTargetRef != null)
				{
					m_invokeTargetRef.Dispose();
					m_invokeTargetRef = null;
				}
				if(disposing)
				{
					if(m_disposing != null)
					{
						m_disposing(this, EventArgs.Empty);
						m_disposing = null;
					}
					if(m_disposed != null)
					{
						m_disposed(this, EventArgs.Empty);
						m_disposed = null;
					}
					if(m_userItems != null)
					{
						m_userItems.Clear();
						m_userItems = null;
					}

				}
			}
			finally
			{
				if(m_disposeList != null)
				{
					// Iterates a snapshot so nodes can be removed from the live list during the
					// loop.
					var ls = m_disposeList.ToList();
					foreach(var itm in ls)
					{
						m_disposeList.Remove(itm);
						try
						{
							itm.Value.Dispose();
						}
						catch { }
					}
					m_disposeList = null;
				}
			}

		}
		#endregion

		#region DisposeList

		/// <summary>
		/// Created by the first QueueDisposable call and set to null once DisposeCore has drained
		/// it.
		/// </summary>
		DualLinkList<IDisposable> m_disposeList = null;

		/// <summary>
		/// Returns the node so the caller can later withdraw the object with RemoveDisposable
		/// before the session disposes it.
		/// </summary>
		public DualLinkedNode<IDisposable> QueueDisposable(IDisposable obj)
		{
			if(m_disposeList == null) m_disposeList = new DualLinkList<IDisposable>();
			return m_disposeList.Add(obj);
		}

		/// <summary>
		/// Requires an earlier QueueDisposable on this session, and the node must come from that
		/// list.
		/// </summary>
		public void RemoveDisposable(DualLinkedNode<IDisposable> node)
		{
			m_disposeList.Remove(node);
		}
		#endregion

		/// <summary>
		/// WASM path: the yield makes the action run after the caller returns, and exceptions are
		/// reported rather than thrown.
		/// </summary>
		private async Task RunOnNextTickAsync(Action a)
		{
			await Task.Yield();
			try
			{
				a();
			}
			catch(Exception err)
			{
				ExceptionReport(err);
			}
		}

		/// <summary>
		/// Always asynchronous, even on the render thread. Exceptions from the action go to
		/// ExceptionReport and never to the caller.
		/// </summary>
		public void PostToRenderThread(Action action)
		{
			if(IsWasmMode)
			{
				_ = RunOnNextTickAsync(action);
			}
			else
			{
				SynchronizationContext.Post(o =>
				{
					try
					{
						action();
					}
					catch(Exception err)
					{
						ExceptionReport(err);
					}
				}, null);
			}
		}
		#region FreezeTheUI

		/// <summary>
		/// Shared nesting counter: only the 0→1 transition shows the mask and only the 1→0
		/// transition hides it, so overlapping operations share one mask.
		/// </summary>
		private int m_waitingMaskCount = 0;

		public void AddWaitingMask()
		{
			if(Interlocked.Increment(ref m_waitingMaskCount) == 1)
				JSRuntime.InvokeVoidAsync("AddWaitingMask");
		}

		public void SubWaitingMask()
		{
			if(Interlocked.Decrement(ref m_waitingMaskCount) == 0)
				JSRuntime.InvokeVoidAsync("SubWaitingMask");
		}

		/// <summary>
		/// Without a mask or a completion handler, this defers to the plain overload. On the render
		/// context, the 1 ms delay returns control to the caller before the wrapped work starts.
		/// The completion handler and mask removal sit in finally, so they run even when the action
		/// throws.
		/// </summary>
		public async Task InvokeInRenderThreadAsync(Func<Task> action, bool showWaitingMask, Action completeHandler = null)
		{
			if(!showWaitingMask && completeHandler == null)
			{
				await InvokeInRenderThreadAsync(action);
				return;
			}
			if(SynchronizationContext.Current == SynchronizationContext) await Task.Delay(1);
			await InvokeInRenderThreadAsync(async () =>
			{
				if(showWaitingMask) AddWaitingMask();
				try
				{
					await action();
				}
				finally
				{
					if(showWaitingMask) SubWaitingMask();
					completeHandler?.Invoke();
				}
			});
		}
		public async Task InvokeInRenderThreadAsync(Action action, bool showWaitingMask, Action completeHandler = null)
		{
			if(!showWaitingMask && completeHandler == null)
			{
				await InvokeInRenderThreadAsync(action);
				return;
			}
			if(SynchronizationContext.Current == SynchronizationContext) await Task.Delay(1);
			await InvokeInRenderThreadAsync(() =>
			{
				if(showWaitingMask) AddWaitingMask();
				try
				{
					action();
				}
				finally
				{
					if(showWaitingMask) SubWaitingMask();
					completeHandler?.Invoke();
				}
			});
		}
		#endregion

		/// <summary>
		/// Runs inline in WASM mode or on the session's own context. Otherwise it posts the work
		/// and waits on an infinite delay that the continuation cancels once the action's task ends
		/// or throws synchronously. Only the first inner exception of a faulted task is kept, and a
		/// canceled task counts as success. Errors are wrapped in BlazorAsyncException, reported
		/// and rethrown.
		/// </summary>
		public async Task InvokeInRenderThreadAsync(Func<Task> action)
		{
			if(action == null) throw new ArgumentNullException(nameof(action));
			if(IsWasmMode || SynchronizationContext.Current == SynchronizationContext)
			{
				await action();
				return;
			}
			var cts = new CancellationTokenSource();
			Exception err = null;
			SynchronizationContext.Post(a =>
			{
				try
				{
					action().ContinueWith(b => { err = b.Exception?.InnerException; cts.Cancel(); });
				}
				catch(Exception _)
				{
					err = _;
					cts.Cancel();
				}
			}, null);
			try
			{
				await Task.Delay(Timeout.InfiniteTimeSpan, cts.Token);
			}
			catch { }
			if(err != null)
			{
				BlazorAsyncException wrapper = new BlazorAsyncException(err);
				ExceptionReport(wrapper);
				throw wrapper;
			}
		}

		/// <summary>
		/// Same wait pattern as the Func&lt;Task&gt; overload, but cancellation happens right after
		/// the synchronous action returns or throws.
		/// </summary>
		public async Task InvokeInRenderThreadAsync(Action action)
		{
			if(action == null) throw new ArgumentNullException(nameof(action));
			if(IsWasmMode || SynchronizationContext.Current == SynchronizationContext)
			{
				action();
				return;
			}
			CancellationTokenSource cts = new CancellationTokenSource();
			Exception err = null;
			SynchronizationContext.Post(a =>
			{
				try
				{
					action();
				}
				catch(Exception _)
				{
					err = _;
				}
				cts.Cancel();
			}, null);
			try
			{
				await Task.Delay(Timeout.InfiniteTimeSpan, cts.Token);
			}
			catch { }
			if(err != null)
			{
				BlazorAsyncException wrapper = new BlazorAsyncException(err);
				ExceptionReport(wrapper);
				throw wrapper;
			}
		}

		/// <summary>
		/// Blocking counterpart of the async mask overload. The completion handler and mask removal
		/// run in finally.
		/// </summary>
		public void InvokeInRenderThread(Action action, bool showWaitingMask, Action completeHandler = null)
		{
			if(!showWaitingMask && completeHandler == null)
			{
				InvokeInRenderThread(action);
				return;
			}
			InvokeInRenderThread(() =>
			{
				if(showWaitingMask) AddWaitingMask();
				try
				{
					action();
				}
				finally
				{
					if(showWaitingMask) SubWaitingMask();
					completeHandler?.Invoke();
				}
			});
		}
		/// <summary>
		/// Blocks the calling thread on a ManualResetEvent until the posted action has run, unless
		/// already on the render context or in WASM mode. A failure is rethrown as a plain
		/// Exception with the same message and the original as inner exception.
		/// </summary>
		public void InvokeInRenderThread(Action action)
		{
			if(action == null) throw new ArgumentNullException(nameof(action));
			if(IsWasmMode || SynchronizationContext.Current == SynchronizationContext)
			{
				action();
				return;
			}
			var mre = new ManualResetEvent(false);
			Exception err = null;
			SynchronizationContext.Post(a =>
			{
				try
				{
					action();
				}
				catch(Exception _)
				{
					err = _;
				}
				mre.Set();
			}, null);
			mre.WaitOne();
			if(err != null) throw new Exception(err.Message, err);
		}

		#region FlushToClient

		private bool m_flushQueued = false;
		/// <summary>
		/// Double-checked flag under lock(this) keeps at most one flush posted at a time. The flag
		/// is cleared inside the posted callback before flushing, so items queued during
		/// FlushToClient schedule a new flush.
		/// </summary>
		void QueueFlush()
		{
			if(m_flushQueued) return; //already queued, skip
			lock(this)
			{
				if(m_flushQueued) return; //already queued, skip
				m_flushQueued = true;
				PostToRenderThread(() =>
				{
					m_flushQueued = false;
					FlushToClient();
				});
			}
		}
		/// <summary>
		/// Pairs of [function expression, argument array]. Null means no InvokeFunction flush is
		/// pending.
		/// </summary>
		List<object[]> m_pendingInvokes = null;
		private bool m_scriptChecked = false;

		/// <summary>
		/// Takes all sync commands and pending calls at once. The sync commands are appended as one
		/// BlazorPlus_ProcessSyncItems call with arguments [count, array of [action, args]]. A
		/// single entry is invoked directly, and several are wrapped in one
		/// BlazorPlus_VoidInvokeArray call. For example, one ConsoleLog plus three sync items form
		/// two entries, which are sent as one batched call. The interop call is not awaited.
		/// </summary>
		public void FlushToClient()
		{
			List<object[]> arr = null;
			var syncItems = TakeSyncQueue();
			lock(this)
			{
				arr = m_pendingInvokes;
				m_pendingInvokes = null;
				if(syncItems.Length != 0)
				{
					// Only Action and Arguments are sent. The Key used by QueueSyncReplacing stays
					// on the server.
					var q = (from item in syncItems select new object[] { item.Action, item.Arguments }).ToArray();
					if(arr == null) arr = new List<object[]>();
					arr.Add(new object[] { "BlazorPlus_ProcessSyncItems", new object[] { q.Length, q } });
				}
			}
			if(arr != null)
			{
				string jscode;
				object[] jsparams;
				// With one entry, its argument array is spread into separate JS arguments,
				// matching how the batched form passes each entry.
				if(arr.Count == 1)
				{
					jscode = (string)arr[0][0];
					jsparams = (object[])arr[0][1];
				}
				else
				{
					jscode = "BlazorPlus_VoidInvokeArray";
					jsparams = new object[] { arr };
				}
				JSRuntime.InvokeAsync<object>(jscode, jsparams);
			}

			// Once per session, on the first flush, the browser is asked to log an error if the
			// BlazorPlus script functions are missing.
			if(!m_scriptChecked)
			{
				m_scriptChecked = true;
				JSRuntime.InvokeAsync<object>("eval", "\r\nif(typeof(BlazorPlus_VoidEval)=='undefined')console.error('BlazorPlus-Err001 script is not installed.')\r\n");
			}
		}


		/// <summary>
		/// Queues the call. Only the first call after a flush creates the list and schedules a
		/// flush, which works because FlushToClient resets the list to null.
		/// </summary>
		public void InvokeFunction(string funcexp, params object[] args)
		{
			lock(this)
			{
				if(m_pendingInvokes == null)
				{
					m_pendingInvokes = new List<object[]>();
					QueueFlush(); // 任务计划
				}
				m_pendingInvokes.Add(new object[] { funcexp, args });
			}
		}
		#endregion
		#region EvalCodeAsync

		/// <summary>
		/// Flushes first, so calls queued earlier reach the browser before this one. It then awaits
		/// the evaluated result.
		/// </summary>
		public async Task<object> EvalCodeAsync(string code, params object[] args)
		{
			FlushToClient();
			return await JSRuntime.InvokeAsync<object>("BlazorPlus_VoidEvalAsync", code, args);
		}

		public async Task<T> EvalCodeAsync<T>(string code, params object[] args)
		{
			FlushToClient();
			return await JSRuntime.InvokeAsync<T>("BlazorPlus_VoidEvalAsync", code, args);
		}
		#endregion
		#region EvalCode

		/// <summary>
		/// Queued, not sent at once. The browser receives the code and the whole args array as two
		/// arguments.
		/// </summary>
		public void EvalCode(string code, params object[] args)
		{
			InvokeFunction("BlazorPlus_VoidEval", code, args);
		}
		public void EvalCodeCache(string code, params object[] args)
		{
			InvokeFunction("BlazorPlus_VoidEvalCache", code, args);
		}
		#endregion

		#region HistoryBack

		/// <summary>
		/// Like window.history.back(). This caused current url updated to last history entry.
		/// </summary>
		public void HistoryBack()
		{
			// Queued like any EvalCode call, so it runs on the next flush.
			EvalCode(@"history.back()");
		}
		#endregion
		#region Console
		/// <summary>
		/// Write a log to debug console
		/// </summary>
		/// <param name="items"></param>
		public void ConsoleLog(params object[] items)
		{
			// The items array becomes the call's argument list, so each item is a separate
			// console.log argument.
			InvokeFunction(@"console.log", items);
		}
		/// <summary>
		/// Write a message to debug console
		/// </summary>
		/// <param name="items"></param>
		public void ConsoleInfo(params object[] items)
		{
			InvokeFunction(@"console.info", items);
		}

		/// <summary>
		/// Write a warning to debug console
		/// </summary>
		/// <param name="items"></param>
		public void ConsoleWarn(params object[] items)
		{
			InvokeFunction(@"console.warn", items);
		}

		/// <summary>
		/// Write a error to debug console
		/// </summary>
		/// <param name="items"></param>
		public void ConsoleError(params object[] items)
		{
			InvokeFunction(@"console.error", items);
		}
		#endregion

		#region Focus

		public void Focus(ElementReference element)
		{
			// A default ElementReference has a null Id and is ignored silently.
			if(element.Id == null) return;
			EvalCodeCache(@"arguments[0].focus()", element);
		}
		#endregion
		#region BlazorContainer
		/// <summary>
		/// Must be set before any dialog helper is used. Otherwise they throw Err002.
		/// </summary>
		public BlazorContainer SharedContainer { get; set; } = null;

		internal void AddToSharedContainer<T>(Action<T> handleCreated) where T : ComponentBase
		{
			if(SharedContainer == null) throw new Exception("BlazorPlus-Err002 BlazorContainer is not installed");
			SharedContainer.Add(handleCreated);
		}

		internal void AddToSharedContainer(Type type, Action<object> handleCreated)
		{
			if(SharedContainer == null) throw new Exception("BlazorPlus-Err002 BlazorContainer is not installed");
			SharedContainer.Add(type, handleCreated);
		}

		internal void AddDialog(Action<BlazorDialog> handleCreated)
		{
			AddToSharedContainer(handleCreated);
		}

		private static void CheckLayoutType(Type a)
		{
			// Null is allowed and means no layout. Any other type must derive from
			// LayoutComponentBase.
			if(a != null && !a.IsSubclassOf(typeof(LayoutComponentBase))) throw new ArgumentException(a.FullName + " does not inherit LayoutComponentBase");
		}
		#endregion



		#region ShowDialog

		public void ShowDialog<T>(Action<T, BlazorDialog> handleCreated = null, Action<BlazorDialog> handleDlgInit = null) where T : ComponentBase
		{
			ShowDialogWithLayout<T>(null, handleCreated, handleDlgInit);
		}

		/// <summary>
		/// Asks the shared container to create a BlazorDialog. Once created, the dialog removes
		/// itself from the container when its element is removed, handleDlgInit runs before
		/// showing, and handleCreated gets the component instance together with the dialog.
		/// </summary>
		public void ShowDialogWithLayout<T>(Type layoutType, Action<T, BlazorDialog> handleCreated = null, Action<BlazorDialog> handleDlgInit = null) where T : ComponentBase
		{
			CheckLayoutType(layoutType);
			AddDialog(dlg =>
			{
				dlg.ElementRemoved += (a, b) =>
				{
					SharedContainer.Remove(dlg);
				};
				if(handleDlgInit != null) handleDlgInit(dlg);
				dlg.ShowWithLayout<T>(layoutType, obj =>
				{
					handleCreated?.Invoke(obj, dlg);
				});
			});
		}

		public void ShowDialog(Type type, Action<object, BlazorDialog> handleCreated = null, Action<BlazorDialog> handleDlgInit = null)
		{
			ShowDialogWithLayout(type, null, handleCreated, handleDlgInit);
		}

		public void ShowDialogWithLayout(Type type, Type layoutType, Action<object, BlazorDialog> handleCreated = null, Action<BlazorDialog> handleDlgInit = null)
		{
			CheckLayoutType(layoutType);
			AddDialog(dlg =>
			{
				dlg.ElementRemoved += (a, b) =>
				{
					SharedContainer.Remove(dlg);
				};
				if(handleDlgInit != null) handleDlgInit(dlg);
				dlg.ShowWithLayout(type, layoutType, obj =>
				{
					handleCreated?.Invoke(obj, dlg);
				});
			});
		}

		public void ShowDialog(RenderFragment content, Action<BlazorDialog> handleCreated = null, Action<BlazorDialog> handleDlgInit = null)
		{
			ShowDialogWithLayout(content, null, handleCreated, handleDlgInit);
		}
		public void ShowDialogWithLayout(RenderFragment content, Type layoutType, Action<BlazorDialog> handleCreated = null, Action<BlazorDialog> handleDlgInit = null)
		{
			CheckLayoutType(layoutType);
			AddDialog(dlg =>
			{
				dlg.ElementRemoved += (a, b) =>
				{
					SharedContainer.Remove(dlg);
				};
				if(handleDlgInit != null) handleDlgInit(dlg);
				dlg.ShowWithLayout(content, layoutType, () =>
				{
					handleCreated?.Invoke(dlg);
				});
			});
		}

		public void ShowDialog(string routeurl, Action<object, BlazorDialog> handleCreated = null, Action<BlazorDialog> handleDlgInit = null)
		{
			ShowDialogWithLayout(routeurl, null, handleCreated, handleDlgInit);
		}
		public void ShowDialogWithLayout(string routeurl, Type layoutType, Action<object, BlazorDialog> handleCreated = null, Action<BlazorDialog> handleDlgInit = null)
		{
			AddDialog(dlg =>
			{
				dlg.ElementRemoved += (a, b) =>
				{
					SharedContainer.Remove(dlg);
				};
				if(handleDlgInit != null) handleDlgInit(dlg);
				dlg.ShowWithLayout(routeurl, layoutType, obj =>
				{
					handleCreated?.Invoke(obj, dlg);
				});
			});
		}

		/// <summary>
		/// Sets the static reload flag on BlazorDialog, which is shared by all sessions, then opens
		/// the current URL as a base-relative route in a dialog.
		/// </summary>
		public void ReloadDialog()
		{
			BlazorDialog.ReloadedByOpenedOrReload = true;
			ShowDialogWithLayout(NavigationManager.ToBaseRelativePath(NavigationManager.Uri), null, null, null);
		}
		public void ReloadDialog(string routeurl)
		{
			BlazorDialog.ReloadedByOpenedOrReload = true;
			ShowDialogWithLayout(routeurl, null, null, null);
		}
		public void ReloadDialog(Action<object, BlazorDialog> handleCreated, Action<BlazorDialog> handleDlgInit = null)
		{
			BlazorDialog.ReloadedByOpenedOrReload = true;
			ShowDialogWithLayout(NavigationManager.ToBaseRelativePath(NavigationManager.Uri), null, handleCreated, handleDlgInit);
		}
		public void ReloadDialog(string routeurl, Action<object, BlazorDialog> handleCreated, Action<BlazorDialog> handleDlgInit = null)
		{
			BlazorDialog.ReloadedByOpenedOrReload = true;
			ShowDialogWithLayout(routeurl, null, handleCreated, handleDlgInit);
		}

		#endregion

		#region Alert, Confirm, Prompt
		/// <summary>
		/// Starts AlertAsync without awaiting and returns the option object at once. The handler is
		/// posted to the render thread after the task ends, whether it succeeded or faulted.
		/// </summary>
		public UIDialogOption Alert(string title, string message, Action handler = null)
		{
			var dia = new UIDialogOption();
			dia.Title = title;
			dia.Message = message;
			var task = AlertAsync(dia);
			if(handler != null)
				task.ContinueWith(task => PostToRenderThread(() => handler()));
			return dia;
		}

		public UIDialogOption ConfirmYes(string title, string message, Action handler)
		{
			if(handler == null) throw new ArgumentNullException(nameof(handler));
			var dia = new UIDialogOption();
			dia.Title = title;
			dia.Message = message;
			var task = ConfirmAsync(dia);
			// The handler runs only for a true result. If the task faulted, reading Result throws
			// inside the continuation and the handler never runs.
			task.ContinueWith(task =>
			{
				if(task.Result == true)
				{
					PostToRenderThread(() => handler());
				}
			});
			return dia;
		}

		public UIDialogOption Confirm(string title, string message, Action<bool?> handler)
		{
			if(handler == null) throw new ArgumentNullException(nameof(handler));
			var dia = new UIDialogOption();
			dia.Title = title;
			dia.Message = message;
			var task = ConfirmAsync(dia);
			// The handler receives true or false from the buttons, or null when the dialog was
			// dismissed through its cancel handler.
			task.ContinueWith(task => PostToRenderThread(() => handler(task.Result)));
			return dia;
		}

		public UIDialogOption Prompt(string title, string message, string defval, Action<string> handler)
		{
			if(handler == null) throw new ArgumentNullException(nameof(handler));
			var dia = new UIDialogOption();
			dia.Title = title;
			dia.Message = message;
			dia.DefaultValue = defval;
			var task = PromptAsync(dia);
			task.ContinueWith(task => PostToRenderThread(() => handler(task.Result)));
			return dia;
		}
		/// <summary>
		/// The component type comes from the option or the overridable TypeGetUIDialogAlert and
		/// must derive from UIDialogAlertBase. Unless MustClickButton is set, a dialog cancel
		/// closes it. The method waits on an infinite delay that closing, cancelling or a setup
		/// error cancels, then waits 20 ms more. A setup error is wrapped, reported and rethrown.
		/// </summary>
		public async Task AlertAsync(UIDialogOption option)
		{
			if(option == null) throw new ArgumentNullException(nameof(option));
			Type type = option.ComponentType;
			if(type == null)
			{
				type = TypeGetUIDialogAlert(option);
			}
			// An override returning null fails here with the parameter name "type".
			if(type == null) throw new ArgumentNullException(nameof(type));
			if(!typeof(UIDialogAlertBase).IsAssignableFrom(type)) throw new ArgumentException(type.FullName + " does not inherit UIDialogAlertBase");
			var cts = new CancellationTokenSource();
			Exception err = null;
			AddDialog(dlg =>
			{
				if(!option.MustClickButton)
				{
					dlg.CancelHandler =s =>
					{
						cts.Cancel();
						dlg.Close();
						SharedContainer.Remove(dlg);
					};
				}
				dlg.SetCssClass("BlazorPlus-Alert");
				dlg.Show(type, obj =>
				{
					try
					{
						var diaalert = (UIDialogAlertBase)obj;
						diaalert.closeHandler = () =>
						{
							cts.Cancel();
							dlg.Close();
							SharedContainer.Remove(dlg);
						};
						diaalert.Option = option;
						diaalert.UpdateParameters();
					}
					catch(Exception _)
					{
						err = _;
						cts.Cancel();
						dlg.Close();
						SharedContainer.Remove(dlg);
					}
				});
			});
			try
			{
				await Task.Delay(Timeout.InfiniteTimeSpan, cts.Token);
			}
			catch(TaskCanceledException) { }//忽略此异常
			await Task.Delay(20);
			if(err != null)
			{
				var ex = new BlazorAsyncException(err);
				ExceptionReport(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Same lifecycle as AlertAsync. The result is set only by the component's closeHandler, so
		/// dismissal through the cancel handler returns null.
		/// </summary>
		public async Task<bool?> ConfirmAsync(UIDialogOption option)
		{
			if(option == null) throw new ArgumentNullException(nameof(option));
			Type type = option.ComponentType;
			if(type == null)
			{
				type = TypeGetUIDialogConfirm(option);
			}
			if(type == null) throw new ArgumentNullException(nameof(type));
			if(!typeof(UIDialogConfirmBase).IsAssignableFrom(type)) throw new ArgumentException(type.FullName + " does not inherit UIDialogConfirmBase");
			bool? result = null;
			var cts = new CancellationTokenSource();
			Exception err = null;
			AddDialog(dlg =>
			{
				if(!option.MustClickButton)
				{
					dlg.CancelHandler =s =>
					{
						cts.Cancel();
						dlg.Close();
						SharedContainer.Remove(dlg);
					};
				}
				dlg.SetCssClass("BlazorPlus-Confirm");
				dlg.Show(type, obj =>
				{
					try
					{
						var diaconfirm = (UIDialogConfirmBase)obj;
						diaconfirm.closeHandler = retval =>
						{
							result = retval;
							cts.Cancel();
							dlg.Close();
							SharedContainer.Remove(dlg);
						};
						diaconfirm.Option = option;
						diaconfirm.UpdateParameters();
					}
					catch(Exception _)
					{
						err = _;
						cts.Cancel();
						dlg.Close();
						SharedContainer.Remove(dlg);
					}
				});
			});
			try
			{
				await Task.Delay(Timeout.InfiniteTimeSpan, cts.Token);
			}
			catch(TaskCanceledException) { }//忽略此异常
			await Task.Delay(20);
			if(err != null)
			{
				var ex = new BlazorAsyncException(err);
				ExceptionReport(ex);
				throw ex;
			}
			return result;
		}

		/// <summary>
		/// Same lifecycle as ConfirmAsync, returning the entered text, or null when the dialog was
		/// dismissed without the component closing it.
		/// </summary>
		public async Task<string> PromptAsync(UIDialogOption option)
		{
			if(option == null) throw new ArgumentNullException(nameof(option));
			Type type = option.ComponentType;
			if(type == null)
			{
				type = TypeGetUIDialogPrompt(option);
			}
			if(type == null) throw new ArgumentNullException(nameof(type));
			if(!typeof(UIDialogPromptBase).IsAssignableFrom(type)) throw new ArgumentException(type.FullName + " does not inherit UIDialogPromptBase");
			string result = null;
			var cts = new CancellationTokenSource();
			Exception err = null;
			AddDialog(dlg =>
			{
				if(!option.MustClickButton)
				{
					dlg.CancelHandler =s =>
					{
						cts.Cancel();
						dlg.Close();
						SharedContainer.Remove(dlg);
					};
				}
				dlg.SetCssClass("BlazorPlus-Prompt");
				dlg.Show(type, obj =>
				{
					try
					{
						var diaprompt = (UIDialogPromptBase)obj;
						diaprompt.closeHandler = retval =>
						{
							result = retval;
							cts.Cancel();
							dlg.Close();
							SharedContainer.Remove(dlg);
						};
						diaprompt.Option = option;
						diaprompt.UpdateParameters();
					}
					catch(Exception _)
					{
						err = _;
						cts.Cancel();
						dlg.Close();
						SharedContainer.Remove(dlg);
					}
				});
			});
			try
			{
				await Task.Delay(Timeout.InfiniteTimeSpan, cts.Token);
			}
			catch(TaskCanceledException) { }//忽略此异常
			await Task.Delay(20);
			if(err != null)
			{
				var ex = new BlazorAsyncException(err);
				ExceptionReport(ex);
				throw ex;
			}
			return result;
		}


		/// <summary>
		/// The default ignores caller and creates a new T. Overrides can choose per caller.
		/// </summary>
		public virtual T CreateProvider<T>(object caller) where T : class, new()
		{
			return new T();
		}

		/// <summary>
		/// Overridable hooks that pick the default alert, confirm and prompt components when an
		/// option sets no ComponentType.
		/// </summary>
		public virtual Type TypeGetUIDialogAlert(UIDialogOption dialogOption)
		{
			return typeof(DefaultImpl.UIDialogAlertImpl);
		}
		public virtual Type TypeGetUIDialogConfirm(UIDialogOption dialogOption)
		{
			return typeof(DefaultImpl.UIDialogConfirmImpl);
		}
		public virtual Type TypeGetUIDialogPrompt(UIDialogOption dialogOption)
		{
			return typeof(DefaultImpl.UIDialogPromptImpl);
		}
		#endregion

		#region 生命周期调度

		/// <summary>
		/// 经过指定的时间, 于浏览器呈现线程上调用回调函数. 除非Blazor自行更新, 否级需要自行调用StateHasChanged()以便Blazor更新界面.
		/// </summary>
		/// <param name="ms"></param>
		/// <param name="handler"></param>
		public void SetTimeout(int ms, Action handler)
		{
			// Fire-and-forget: errors never reach the caller and go to ExceptionReport.
			_ = SetTimeoutAsync(ms, handler);
		}

		/// <summary>
		/// Resumes after the delay on whatever context was captured when SetTimeout was called. A
		/// disposed session skips the handler and reports an error instead.
		/// </summary>
		async private Task SetTimeoutAsync(int ms, Action handler)
		{
			await Task.Delay(ms);
			try
			{
				if(IsDisposed) throw new Exception("session has been disposed");
				handler();
			}
			catch(Exception e)
			{
				ExceptionReport(e);
			}
		}
		#endregion
		#region SetElementHandler

		/// <summary>
		/// Handlers keyed by element name. ProcessSessionRequestAsync runs them for requests with
		/// invoke=element.
		/// </summary>
		Dictionary<string, Func<HttpContext, Task>> m_elementHandlers = null;

		public void SetElementHandler(string element, Func<HttpContext, Task> handler)
		{
			if(m_elementHandlers == null) m_elementHandlers = new Dictionary<string, Func<HttpContext, Task>>();
			m_elementHandlers[element] = handler;
		}

		public void RemoveElementHandler(string element)
		{
			if(m_elementHandlers != null)
			{
				m_elementHandlers.Remove(element);
				// Reset to null once empty, so it is allocated only while handlers exist.
				if(m_elementHandlers.Count == 0) m_elementHandlers = null;
			}
		}
		#endregion

		#region Toast
		/// <param name="message"></param>
		/// <param name="timeout">过期时间，单位：毫秒</param>
		/// <param name="key">如果设置了相同的key，则下一个Toast会覆盖上一个Toast</param>
		public void Toast(string message, int? timeout = null, string key = null)
		{
			// Picks the call by which arguments are given. With a key, timeout is passed even if
			// null. Without a key, timeout is passed only when it has a value.
			if(key != null)
				EvalCode(@"Toast(arguments[0],arguments[1],arguments[2])", message, timeout, key);
			else if(timeout.HasValue)
				EvalCode(@"Toast(arguments[0],arguments[1])", message, timeout);
			else
				EvalCode(@"Toast(arguments[0])", message);
		}

		public void ToastClear()
		{
			EvalCode(@"ToastClear()");
		}
		#endregion

		#region ProcessRequest

		/// <summary>
		/// Only "element" is supported. The handler is chosen by the first "element" query value,
		/// and an unknown name or a missing handler throws.
		/// </summary>
		protected virtual async Task ProcessSessionRequestAsync(HttpContext ctx)
		{
			string invoke = ctx.Request.Query["invoke"].FirstOrDefault();
			switch(invoke)
			{
				case "element":
					Func<HttpContext, Task> e = null;
					m_elementHandlers?.TryGetValue(ctx.Request.Query["element"][0], out e);
					if(e == null) throw new Exception("invalid element");
					await e(ctx);
					break;
				default:
					throw new Exception("invalid invoke");
			}
		}



		/// <summary>
		/// Static HTTP entry point. action=script serves the embedded script. A session parameter
		/// of the form "id:token" must name a live session whose token matches, for example
		/// "5:100-g" for session 5 with StartTime ticks 100 and guid g. Session errors are reported
		/// to that session and rethrown. A request with no session gets the plain text
		/// "BlazorPlus".
		/// </summary>
		public static async Task ProcessRequestAsync(HttpContext ctx)
		{
			var reqAction = ctx.Request.Query["action"].FirstOrDefault();
			switch(reqAction)
			{
				case "script":
					await SendScriptAsync(ctx);
					break;
				default:
					string qsess_arr = ctx.Request.Query["session"].FirstOrDefault();
					if(!string.IsNullOrEmpty(qsess_arr))
					{
						string[] cc = qsess_arr.Split(':');
						// int.Parse throws on a non-numeric id. A missing ":" makes cc[1] throw on
						// the next check.
						BlazorSession session = FindSession(int.Parse(cc[0]));
						if(session == null) throw new Exception("session expired");
						if((session.StartTime.Ticks.ToString() + "-" + session.m_sessionToken) != cc[1]) throw new Exception("invalid session");
						try
						{
							await session.ProcessSessionRequestAsync(ctx);
						}
						catch(Exception err)
						{
							session.ExceptionReport(err);
							throw;
						}
					}
					else
					{
						//request connection info
						ctx.Response.ContentType = "text/plain";
						var arr = Encoding.UTF8.GetBytes("BlazorPlus");
						await ctx.Response.Body.WriteAsync(arr, 0, arr.Length);
					}
					break;
			}
		}

		private static string s_scriptCode = null;

		/// <summary>
		/// Loads the embedded script once and shares it across sessions. Both the HTTP script
		/// response and WASM initialization use it.
		/// </summary>
		private static void LoadScriptCode()
		{
			if(s_scriptCode == null)
			{
				Stream a = typeof(BlazorSession).Assembly.GetManifestResourceStream("BlazorPlus.BlazorPlus.jso.js");
				StreamReader r = new StreamReader(a);
				s_scriptCode = r.ReadToEnd();
			}
		}
		/// <summary>
		/// Fixed ETag. The 304 check compares only against this value, so clients holding it keep
		/// their copy whatever the embedded script contains.
		/// </summary>
		private const string ScriptETag = "1a2b3c4d5e6f8g-10245";
		private const string ScriptLastModified = "Tue, 31 Mar 2020 1:02:45 GMT";

		/// <summary>
		/// Always sets ETag and Last-Modified. A matching If-None-Match gets 304 with no body, and
		/// anything else gets the full UTF-8 script, after which the body stream is closed.
		/// </summary>
		private static async Task SendScriptAsync(HttpContext ctx)
		{
			LoadScriptCode();
			ctx.Response.ContentType = "application/javascript";
			ctx.Response.Headers.Add("ETag", ScriptETag);
			ctx.Response.Headers.Add("Last-Modified", ScriptLastModified);
			if(ctx.Request.Headers["If-None-Match"].FirstOrDefault() == ScriptETag)
			{
				ctx.Response.StatusCode = 304;
			}
			else
			{
				byte[] arr = Encoding.UTF8.GetBytes(s_scriptCode);
				await ctx.Response.Body.WriteAsync(arr, 0, arr.Length);
				await ctx.Response.Body.FlushAsync();
				ctx.Response.Body.Close();
			}
		}
		#endregion

		#region Browser

		private BlazorBrowser m_browser = null;
		/// <summary>
		/// Null until the handshake supplies or generates a browser id, then created once and
		/// cached.
		/// </summary>
		public BlazorBrowser Browser
		{
			get
			{
				if(m_browser == null)
				{
					if(m_browserUniqueId == null) return null;
					m_browser = new BlazorBrowser(this);
				}
				return m_browser;
			}
		}


		/// <summary>
		/// Accepts only Base64 of exactly 32 bytes with the ASCII tag in bytes 16–23 and creation
		/// ticks in bytes 24–31 that are not in the future and not older than one year. For
		/// example, an id made 13 months ago fails, so InitializeClientAsync replaces it. Any
		/// decoding error also returns false.
		/// </summary>
		protected internal virtual bool IsValidBrowserUniqueID(string uid)
		{
			try
			{
				var data = Convert.FromBase64String(uid);
				if(data.Length != 32) return false;
				var asc = Encoding.ASCII.GetString(data, 16, 8);
				if(asc != "BPBUIDv1") return false;
				var tm = new DateTime(BitConverter.ToInt64(data, 24));
				var tmnow = DateTime.Now;
				if(tm > tmnow || tm < tmnow.AddYears(-1)) return false;
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

		private const string BrowserUidTag = "BPBUIDv1";
		/// <summary>
		/// Lays out 16 GUID bytes, the 8-byte tag and 8 bytes of NextTicks, matching what
		/// IsValidBrowserUniqueID checks. 32 bytes encode to a 44-character Base64 string.
		/// </summary>
		protected internal virtual string GenerateBrowserUniqueID()
		{
			//Create a 256-bit browser unique ID
			//16BYTE--RANDOM GUID
			//8Byte"BPBUIDv1"
			//8Byte createtime
			var data = new byte[32];
			System.Buffer.BlockCopy(Guid.NewGuid().ToByteArray(), 0, data, 0, 16);
			System.Buffer.BlockCopy(Encoding.ASCII.GetBytes(BrowserUidTag), 0, data, 16, 8);
			System.Buffer.BlockCopy(BitConverter.GetBytes(NextTicks()), 0, data, 24, 8);
			return Convert.ToBase64String(data);
		}

		private static long s_lastTicks = 0;
		private static object s_tickLock = new object();
		/// <summary>
		/// Returns strictly increasing ticks across the process. If the clock has not advanced, it
		/// returns the last value plus one. For example, last 100 and now 100 give 101.
		/// </summary>
		private static long NextTicks()
		{
			lock(s_tickLock)
			{
				long ticks = DateTime.Now.Ticks;
				if(ticks > s_lastTicks)
				{
					s_lastTicks = ticks;
					return ticks;
				}
				else
				{
					return ++s_lastTicks;
				}
			}
		}

		/// <summary>
		/// Completes synchronously. Requires Browser to be non-null, which means the handshake has
		/// set the browser id.
		/// </summary>
		protected internal virtual async Task SetBrowserStringItemAsync(string key, string value)
		{
			Browser.InternalItems.SetBrowserSessionScriptCacheItem(key, value);
		}

		protected internal virtual async Task<string> GetBrowserStringItemAsync(string key)
		{
			return Browser.InternalItems.GetBrowserSessionScriptCacheItem(key);
		}
		#endregion

		#region HandleEventAsync
		/// <summary>
		/// Internal use.
		/// </summary>
		/// <param name="item">Internal use.</param>
		/// <param name="arg">Internal use.</param>
		/// <param name="StateHasChanged">Internal use.</param>
		/// <returns>Internal use.</returns>
		public Task HandleEventAsync(EventCallbackWorkItem item, object arg, Action StateHasChanged)
		{
			Task task;
			try
			{
				task = item.InvokeAsync(arg);
			}
			catch(Exception err)
			{
				ExceptionReport(err);
				StateHasChanged();
				return Task.CompletedTask;
			}

			try
			{
				if(task.IsCompleted)
				{
					if(!task.IsCanceled)
					{
						if(task.Exception != null)
						{
							ExceptionReport(task.Exception);
						}
					}
				}
				else
				{
					return HandleEventAsyncAwaited(task, StateHasChanged);
				}
			}
			catch(Exception err)
			{
				ExceptionReport(err);
			}
			StateHasChanged();
			return Task.CompletedTask;
		}

		/// <summary>
		/// Awaited path for callbacks still running. Cancellation is not reported, and
		/// StateHasChanged runs after the task ends either way.
		/// </summary>
		private async Task HandleEventAsyncAwaited(Task task, Action StateHasChanged)
		{
			try
			{
				await task;
			}
			catch(Exception err)
			{
				if(!task.IsCanceled)
				{
					ExceptionReport(err);
				}
			}
			StateHasChanged();
		}
		#endregion

		#region ControlID-Dict

		/// <summary>
		/// Weak references so registration does not keep controls alive. FindControl returns null
		/// once a control is collected.
		/// </summary>
		Dictionary<long, WeakReference> m_controls = new Dictionary<long, WeakReference>();

		public PlusControl FindControl(long ctrlid)
		{
			if(!m_controls.TryGetValue(ctrlid, out var val)) return null;
			return (PlusControl)val.Target;
		}


		/// <summary>
		/// Raised by RegisterControl after the create command has been queued.
		/// </summary>
		public event EventHandler<PlusEventArgs> ControlCreating;
		#endregion

		#region SendQueue

		/// <summary>
		/// Commands waiting for the next flush, guarded by locking the list itself.
		/// </summary>
		List<PlusInvokeSync> m_syncQueue = new List<PlusInvokeSync>();

		#endregion

		#region SendTask
		/// <summary>
		/// Records the control by id, replacing any earlier entry, then queues a "CN" command with
		/// its id, tag, class name, parent id and optional reference node, then raises
		/// ControlCreating.
		/// </summary>
		internal void RegisterControl(PlusControl ctrl, long parent, ElementReference? refnode)
		{
			lock(m_controls)
			{
				m_controls[ctrl.ControlID] = new WeakReference(ctrl);
			}
			QueueSync(@"CN", ctrl.ControlID, ctrl.TagName, ctrl.ControlClassName(), parent, refnode);
			if(ControlCreating != null)
			{
				var ea = new PlusEventArgs();
				ea.Control = ctrl;
				ControlCreating(this, ea);
			}
		}

		/// <summary>
		/// Queues "CD" only when the id was registered, so repeat unregisters are no-ops.
		/// </summary>
		internal void UnregisterControl(long ctrlid)
		{
			lock(m_controls)
			{
				if(!m_controls.Remove(ctrlid)) return;
			}
			QueueSync(@"CD", ctrlid);
		}

		/// <summary>
		/// Find all controls used in current session.
		/// </summary>
		/// <returns></returns>
		public IReadOnlyList<PlusControl> FindControls()
		{
			WeakReference[] list;
			lock(m_controls)
			{
				list = new WeakReference[m_controls.Count];
				m_controls.Values.CopyTo(list, 0);
			}
			var res = new List<PlusControl>(list.Length);
			foreach(WeakReference weak in list)
			{
				PlusControl ctrl = (PlusControl)weak.Target;
				if(ctrl != null) res.Add(ctrl);
			}
			return res;
		}

		/// <summary>
		/// 相比QueueSync, QueueSyncReplacing会清除目标控件之前的同名命令，
		/// 以防止Server端以近乎无延时的频繁发送同名命令时产生积压命令，
		/// 以及在Client端造成卡死
		/// </summary>
		/// <param name="ident"></param>
		/// <param name="action"></param>
		/// <param name="args"></param>
		internal void QueueSyncReplacing(long ident, string action, params object[] args)
		{
			lock(m_syncQueue)
			{
				int co = 5;
				int z = 0;
				for(int i = m_syncQueue.Count - 1; i >= 0; i--)
				{
					var itm = m_syncQueue[i];
					if(itm.Key == ident)
					{
						if(itm.Action == action)
						{
							m_syncQueue.RemoveAt(i);
						}
					}
					z++;
					if(z > co) break;
				}
				var req = new PlusInvokeSync();
				req.Key = ident;
				req.Action = action;
				req.Arguments = args;
				m_syncQueue.Add(req);
			}
			QueueFlush();
		}
		/// <summary>
		/// Unkeyed command: Key keeps its default, so QueueSyncReplacing never matches it unless
		/// its ident equals that default.
		/// </summary>
		internal void QueueSync(string action, params object[] args)
		{
			lock(m_syncQueue)
			{
				var req = new PlusInvokeSync();
				req.Action = action;
				req.Arguments = args;
				m_syncQueue.Add(req);
			}
			QueueFlush();
		}
		/// <summary>
		/// Hands over a snapshot and empties the queue. Capacity is set after Clear, so shrinking
		/// to 4 is valid and releases a large buffer.
		/// </summary>
		internal PlusInvokeSync[] TakeSyncQueue()
		{
			lock(m_syncQueue)
			{
				if(m_syncQueue.Count == 0) return Array.Empty<PlusInvokeSync>();
				var arr = m_syncQueue.ToArray();
				m_syncQueue.Clear();
				m_syncQueue.Capacity = 4;
				return arr;
			}
		}
		#endregion

		#region ControlInvoke

		/// <summary>
		/// Each parameter is processed independently. A failure becomes an "Error" entry with the
		/// exception text while the rest still run, and the response echoes the request index.
		/// </summary>
		private PlusInvokeResponse ProcessInvokeRequest(PlusInvokeRequest msg)
		{
			List<PlusInvokeResult> resList = new List<PlusInvokeResult>();
			foreach(PlusInvokeParam invoke in msg.ParamArray)
			{
				var invRes = new PlusInvokeResult();
				invRes.Status = @"Succeed";
				try
				{
					invRes.Value = ProcessInvokeParam(invoke);
				}
				catch(Exception err)
				{
					invRes.Status = @"Error";
					invRes.Message = err.ToString();
				}
				resList.Add(invRes);
			}
			var resMsg = new PlusInvokeResponse();
			resMsg.ResponseIndex = msg.RequestIndex;
			resMsg.ResultArray = resList.ToArray();
			return resMsg;
		}

		/// <summary>
		/// Arguments[0] is the control id and Arguments[1] a name. The remaining arguments are
		/// passed along. Property and attribute updates, ClientCommand and ClientEvent report their
		/// own errors and still succeed. ClientInvoke lets errors escape, so they become an "Error"
		/// result for that entry.
		/// </summary>
		private object ProcessInvokeParam(PlusInvokeParam a)
		{
			a.FixJsonIssue();
			switch(a.Method)
			{
				case "UpdateProperty":
				case "UpdateAttribute":
				case "ClientInvoke":
				case "ClientCommand":
				case "ClientEvent":
					{
						long id = Convert.ToInt64(a.Arguments[0]);
						var obj = FindControl(id);
						// The message includes the method, the name argument and the unknown
						// control id.
						if(obj == null) throw new Exception($"{a.Method}:{a.Arguments[1]} - Invalid Control : {a.Arguments[0]}");
						if(a.Method == "UpdateProperty")
						{
							try
							{
								obj.DoUpdateProperty((string)a.Arguments[1], (string)a.Arguments[2]);
							}
							catch(Exception x)
							{
								ExceptionReport(x);
							}
							return null;
						}
						else if(a.Method == "UpdateAttribute")
						{
							try
							{
								obj.DoUpdateAttribute((string)a.Arguments[1], (string)a.Arguments[2]);
							}
							catch(Exception x)
							{
								ExceptionReport(x);
							}
							return null;
						}
						else
						{
							// Needs at least two arguments. For example, [7, "click", {...}] gives
							// a one-element data array.
							var data = new object[a.Arguments.Length - 2];
							if(data.Length > 0)
							{
								Array.Copy(a.Arguments, 2, data, 0, data.Length);
							}
							var ea = new PlusEventArgs();
							ea.Name = (string)a.Arguments[1];
							ea.Arguments = data;
							ea.Control = obj;
							switch(a.Method)
							{
								case "ClientInvoke":
									obj.AcceptClientCommand(ea);
									break;
								case "ClientCommand":
									try
									{
										obj.AcceptClientCommand(ea);
									}
									catch(Exception x)
									{
										ExceptionReport(x);
									}
									break;
								case "ClientEvent":
									if(a.Arguments.Length > 2)
									{
										// The third argument is also parsed as the browser event,
										// while it stays in Arguments as well.
										ea.JSEvent = PlusJSEvent.FromJson((Dictionary<string, object>)a.Arguments[2]);
									}
									try
									{
										obj.AcceptClientEvent(ea);
									}
									catch(Exception x)
									{
										ExceptionReport(x);
									}
									break;
							}
							return ea.ReturnValue;
						}
					}
				default:
					throw new NotImplementedException($@"Method '{a.Method}' not found.");
			}
		}


		#endregion

		/// <summary>
		/// 仅供内部使用：Translate the template html (e.g comes from _Host.cshtml)
		/// </summary>
		/// <param name="code"></param>
		/// <returns>Internal use.</returns>
		public virtual string TranslateTemplate(string code)
		{
			if(TranslateTemplateHandler != null)
				return TranslateTemplateHandler(code);
			return code;
		}

		private Func<string, string> m_translateTemplateHandler = null;

		public Func<string, string> TranslateTemplateHandler { get => m_translateTemplateHandler; set => m_translateTemplateHandler = value; }

		#region Nested types

		/// <summary>
		/// Exposed to browser script through a DotNetObjectReference. InvokeList is the single
		/// entry point for control updates, commands and events from the client.
		/// </summary>
		internal class JSInvokeTarget
		{
			internal BlazorSession Session;

			[JSInvokable]
			public PlusInvokeResponse InvokeList(PlusInvokeRequest request)
			{
				return Session.ProcessInvokeRequest(request);
			}
		}

		/// <summary>
		/// Tracks the script files currently being installed so require cycles are detected. Leave
		/// checks that exits happen in strict last-in, first-out order.
		/// </summary>
		private class ScriptInstallStack
		{
			private Stack<string> m_paths = new Stack<string>();

			internal void Enter(string path)
			{
				// The top of the stack is the script whose requirement closed the cycle, shown as
				// the caller.
				if(m_paths.Contains(path)) throw new Exception("dependence recursive : " + path + " , caller :" + m_paths.Peek());
				m_paths.Push(path);
			}

			internal void Leave(string path)
			{
				string top = m_paths.Pop();
				if(top != path) throw new Exception("invalid stack value");
			}
		}
		#endregion
	}
}
