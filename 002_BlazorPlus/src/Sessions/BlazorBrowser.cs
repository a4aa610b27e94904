/*
 * Gives a per-session view of the connected browser, built from values held by its BlazorSession:
 * touch support, URL fragment argument, timezone offset, unique ID and script lists. It also
 * fronts BrowserMemoryItems, a process-wide store keyed by browser unique ID that lets data
 * outlive a single Blazor session. Static members address any browser by ID, while instance
 * members use this browser's ID and cache the entry they find. String items go through the
 * session's async methods instead of that store. Static debug properties and MemoryTimeout expose
 * and tune the background cleanup.
 */
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BlazorPlus
{
    /// <summary>
    /// 表示一个浏览器
    /// </summary>
    public sealed class BlazorBrowser
    {
        /// <summary>
        /// 获取当前的跏览器
        /// </summary>
        public static BlazorBrowser Current
        {
            get
            {
                // Resolves through BlazorSession.Current, so it is only meaningful where a current
                // session is available.
                return BlazorSession.Current.Browser;
            }
        }

        private BlazorSession session;

        internal BlazorSession Session
        {
            get { return session; }
            private set { session = value; }
        }

        internal BlazorBrowser(BlazorSession owner)
        {
            this.Session = owner;
            this.UniqueID = owner.m_browserUniqueId;
        }

        /// <summary>
        /// 获取是否支持touch事件(只有移动端浏览器才支持)
        /// </summary>
        public bool HasTouchEvent
        {
            get
            {
                // Exact string comparison, so any other value, including null, gives false.
                return this.Session.m_touchEvent == "yes";
            }
        }

        /// <summary>
        /// 获取浏览器的URL参数值部分(#)
        /// </summary>
        public string Argument
        {
            get
            {
                return this.Session.m_argument;
            }
        }

        /// <summary>
        /// 获取浏览器的时区偏移(分钟数)
        /// </summary>
        public int JavaScriptTimezoneOffset
        {
            get
            {
                // A missing or non-numeric offset falls back to 0, which treats the browser as
                // UTC.
                if (int.TryParse(this.Session.m_timezoneOffset, out int offset))
                {
                    return offset;
                }
                return 0;
            }
        }

        /// <summary>
        /// 转换服务器时间到浏览器客户端时间
        /// </summary>
        /// <param name="serverTime">要转换的服务器时间</param>
        /// <returns></returns>
        public DateTime ToBrowserTime(DateTime serverTime)
        {
            // Subtracts the server's current UTC offset to reach UTC, then adds the negated
            // JavaScript offset, which counts minutes from local time to UTC. Example: server at
            // UTC+8, serverTime 12:00, browser at UTC-5 (offset 300): 12:00 - 8h = 04:00 UTC, then
            // minus 300 minutes = 23:00 the previous day.
            return serverTime
                //本地与UTC时间的差量
                - (DateTime.Now - DateTime.Now.ToUniversalTime())
                //正好与Javascript的定义相反, 所以取负值
                //完成UTC时间转浏览器时间
                + TimeSpan.FromMinutes(-JavaScriptTimezoneOffset);
        }

        /// <summary>
        /// 获取浏览器的唯一ID
        /// </summary>
        public string UniqueID
        {
            get;
            internal set;
        }

        /// <summary>
        /// 脚本导入器已导入的脚本文件
        /// </summary>
        /// <returns>已导入的脚本文件列表</returns>
        public IReadOnlyList<string> GetImportedScripts()
        {
            // Never returns null; an unset list becomes an empty array.
            return Session.m_importedScripts == null ? Array.Empty<string>() : Session.m_importedScripts;
        }
        /// <summary>
        /// 获取缓存内的JS脚本ID
        /// </summary>
        /// <returns></returns>
        public IReadOnlyCollection<string> GetCachedScripts()
        {
            // Returns the keys of the session's cached script version dictionary, or an empty
            // array when it is unset.
            return Session.m_cachedScriptVersions == null ? Array.Empty<string>() : Session.m_cachedScriptVersions.Keys;
        }

        /// <summary>
        /// 检查指定编号的浏览器会话是否有效
        /// </summary>
        /// <param name="browseruid">浏览器唯一编号</param>
        /// <returns></returns>
        public static bool HasBrowserSession(string browseruid)
        {
            // Passes createnew as false, so checking never creates an entry.
            return BrowserMemoryItems.TryGetBrowserMemoryItems(browseruid, false) != null;
        }

        /// <summary>
        /// 获取指定浏览器的浏览器会话内存字典Item值
        /// </summary>
        /// <param name="browseruid">浏览器唯一编号</param>
        /// <param name="key">键</param>
        public static  object GetBrowserSessionMemoryItem(string browseruid,object key)  
        {
            // Looks up without creating; an unknown browser reads as null for every key.
            var items = BrowserMemoryItems.TryGetBrowserMemoryItems(browseruid, false) ;
            if (items == null) return null;
            return items.GetBrowserSessionMemoryItem(key);
        }
        /// <summary>
        /// 设置指定浏览器的浏览器会话内存字典Item值,为null表示删除
        /// </summary>
        /// <param name="browseruid">浏览器唯一编号</param>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        public static void SetBrowserSessionMemoryItem(string browseruid, object key, object value) 
        {
            // An entry is created only when there is a value to store, so clearing a key on an
            // unknown browser does nothing.
            var items = BrowserMemoryItems.TryGetBrowserMemoryItems(browseruid, value != null);
            if (items == null) return;
            items.SetBrowserSessionMemoryItem(key, value);
        }

        private BrowserMemoryItems browsermemoryitems;

        internal BrowserMemoryItems InternalItems
        {
            get
            {
                // The entry is created on first use and cached in this instance; later calls reuse
                // the cached reference without another lookup.
                if (browsermemoryitems == null)
                {
                    browsermemoryitems = BrowserMemoryItems.TryGetBrowserMemoryItems(this.UniqueID, true);
                }
                return browsermemoryitems;
            }
        }

        /// <summary>
        /// 设置当前浏览器会话内存字典内的字典Item值
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="value">值,为null表示删除</param>
        public void SetMemoryItem(object key, object value)
        {
            // A null key is rejected before any entry is created.
            if (key == null) throw new ArgumentNullException("key");
            this.InternalItems.SetBrowserSessionMemoryItem(key, value);
        }
        /// <summary>
        /// 获取当前浏览器会话内存字典内的字典Item值
        /// </summary>
        /// <param name="key">键</param>
        public object GetMemoryItem(object key)
        {
            if (key == null) throw new ArgumentNullException("key");
            return this.InternalItems.GetBrowserSessionMemoryItem(key);
        }

        /// <summary>
        /// 保存字符串对象到浏览器本地
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        public async Task SetStringItemAsync(string key, string value)
        {
            if (key == null) throw new ArgumentNullException("key");
            // Unlike SetMemoryItem, this goes through the session's async browser call instead of
            // the in-process dictionary.
            await this.Session.SetBrowserStringItemAsync(key, value);
        }

        /// <summary>
        /// 读取字符串对象到浏览器本地
        /// </summary>
        /// <param name="key">键</param>
        public async Task<string> GetStringItemAsync(string key)
        {
            if (key == null) throw new ArgumentNullException("key");
            return await this.Session.GetBrowserStringItemAsync(key);
        }

        /// <summary>
        /// 已存在的浏览器会话数量
        /// </summary>

        public static int BrowserSessionCount => BrowserMemoryItems.allBrowserItems.Count;
        /// <summary>
        /// 已存在的Blazor会话数量
        /// </summary>
        public int BlazorSessionCount
        {
            get
            {
                // Without a cached entry it looks one up without creating it. If none exists, it
                // counts live sessions carrying this browser's ID: two sessions with this ID and
                // one from another browser give 2.
                if (browsermemoryitems == null)
                {
                    var items = BrowserMemoryItems.TryGetBrowserMemoryItems(this.UniqueID, false);
                    if (items == null)
                    {
                        var allsessions = BlazorSession.GetSessions();
                        int cnt = 0;
                        foreach (var one in allsessions)
                        {
                            if (one.m_browserUniqueId == this.UniqueID) cnt++;
                        }
                        return cnt;
                    }
                    else
                    {
                        // Once an entry is found it is cached, so later reads skip the lookup.
                        browsermemoryitems = items;
                    }
                }
                // Counts the sessions registered in the entry, whether or not they are disposed.
                return browsermemoryitems.blazorsessions.Count;
            }
        }
        /// <summary>
        /// 检查浏览器会话驻留的内部异常
        /// </summary>
        public static Exception DebugBrowserMaintainException
        {
            get;
            internal set;
        }
        /// <summary>
        /// 检查浏览器会话驻留的状态信息
        /// </summary>
        public static string DebugBrowserMaintainMessage
        {
            get;
            internal set;
        }
        /// <summary>
        /// 检查浏览器会话驻留的情况,类型调试用
        /// </summary>
        public static string DebugBrowserMaintainDump()
        {
            return BrowserMemoryItems.DebugBrowserMaintainDump();
        }

        /// <summary>
        /// 获取设置浏览器会话超时时间(闭置时间超过此值,浏览器会话将被清除)
        /// </summary>
        public static TimeSpan MemoryTimeout
        { 
            // Shared by all browsers; the background cleanup compares each entry's idle time
            // against it, and it defaults to 600 seconds.
            get
            {
                return BrowserMemoryItems.browsersessiontimeout;
            }
            set
            {
                BrowserMemoryItems.browsersessiontimeout = value;
            }
        }

    }

}
