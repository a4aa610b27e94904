/*
 * Keeps one process-wide entry per browser unique ID, holding that browser's Blazor sessions plus
 * lazily created object and script dictionaries, so data can outlive any single session.
 * TryGetBrowserMemoryItems creates entries on demand, and ProcessAttach and ProcessDetach update
 * them as sessions come and go. An entry is removed on the last detach when both dictionaries are
 * empty, or later by background cleanup. A 12-second timer and every lifecycle call invoke
 * MaintainBrowserSession, which allows at most one cleanup run per 10 seconds on a new thread.
 * That run drops entries idle past browsersessiontimeout that have no undisposed session.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace BlazorPlus
{
    class BrowserMemoryItems
    {
        /// <summary>
        /// Held in a static field so the timer stays referenced for the life of the process.
        /// </summary>
        static Timer browsersessionmaintain;

        static BrowserMemoryItems()
        {
            // First due after 12 seconds, then every 12; the tick only calls
            // MaintainBrowserSession, whose own 10-second gate decides whether work runs.
            browsersessionmaintain = new Timer((a) =>
            {
                MaintainBrowserSession();
            }, null, 12 * 1000, 12 * 1000);
        }
        /// <summary>
        /// Keyed by browser unique ID; this dictionary object is also the lock used when entries
        /// are added, looked up or removed.
        /// </summary>
        internal static Dictionary<string, BrowserMemoryItems> allBrowserItems
            = new Dictionary<string, BrowserMemoryItems>();

        internal static string DebugBrowserMaintainDump()
        {
            // Seconds until the next run is allowed. The value goes negative once overdue: 15
            // seconds since the last run gives 10 - 15 = -5.
            var left = (int)Math.Floor((browsersessionmaintaintimespan-(DateTime.Now - lastbrowsermaintaintimestamp)).TotalSeconds);
            return string.Format("times:{0} next:{1}", browsersessionmaintaintimes, left);
        }

        internal static BrowserMemoryItems TryGetBrowserMemoryItems(string browseruid, bool createnew)
        {
            BrowserMemoryItems browsermemoryitems;
            lock (BrowserMemoryItems.allBrowserItems)
            {
                //获取存在的浏览器会话
                if (BrowserMemoryItems.allBrowserItems.TryGetValue(browseruid, out browsermemoryitems)) return browsermemoryitems;
                // A read-only lookup returns null and adds nothing.
                if (createnew == false) return null;
                browsermemoryitems = new BrowserMemoryItems(browseruid);
                // The new entry is published before its sessions are filled in. Filling happens
                // outside the dictionary lock but under a lock on the entry, the same lock
                // LifecycleProcess takes.
                BrowserMemoryItems.allBrowserItems[browseruid] = browsermemoryitems; 
            }
            lock(browsermemoryitems)
            {
                // Picks up this browser's sessions that attached before the entry existed, since
                // attach never creates entries.
                var allsessions = BlazorSession.GetSessions();
                foreach (var one in allsessions)
                {
                    if (one.m_browserUniqueId != browseruid) continue;
                    browsermemoryitems.blazorsessions[one.SessionId] = one;
                }
            }
            return browsermemoryitems;
        }
        /// <summary>
        /// 浏览器会话周期
        /// </summary>
        internal static TimeSpan browsersessiontimeout = TimeSpan.FromSeconds(600);
        /// <summary>
        /// Minimum gap between cleanup runs; the timer and lifecycle calls may ask more often than
        /// this.
        /// </summary>
        static TimeSpan browsersessionmaintaintimespan = TimeSpan.FromSeconds(10);
        static int browsersessionmaintaintimes = 0;
        /// <summary>
        /// Starts at type initialisation, so no cleanup runs within the first 10 seconds.
        /// </summary>
        static DateTime lastbrowsermaintaintimestamp=DateTime.Now;
        /// <summary>
        /// 浏览器会话维护工作
        /// </summary>
        private static void MaintainBrowserSession()
        {
            // With no entries there is nothing to clean, and the counter and timestamp are left
            // unchanged.
            if (allBrowserItems.Count <= 0) return;
            var now = DateTime.Now;
            if (now - lastbrowsermaintaintimestamp < browsersessionmaintaintimespan) return;
            lock (typeof(BrowserMemoryItems))
            {
                // Checked again inside the lock, so two concurrent callers cannot both start a run
                // for the same window.
                if (now - lastbrowsermaintaintimestamp < browsersessionmaintaintimespan) return;
                browsersessionmaintaintimes++;
                lastbrowsermaintaintimestamp = now;
                // The work runs on its own thread so the timer or the attach and detach caller is
                // not held up. Any exception is stored in DebugBrowserMaintainException instead of
                // escaping the thread.
                var maintenanceThread = new Thread(() =>
                {
                    try
                    {
                        BackgroundMaintainWork();
                    }
                    catch (Exception ex)
                    {
                        BlazorBrowser.DebugBrowserMaintainException = ex;
                    }
                });
                maintenanceThread.Start();
            }
        }

        private static void BackgroundMaintainWork()
        {
            var now = DateTime.Now;
            List<BrowserMemoryItems> tempitems = new List<BrowserMemoryItems>();
            lock (allBrowserItems)
            {
                // Works on a snapshot so the global lock is not held while each entry is examined.
                tempitems.AddRange(allBrowserItems.Values);
            }
            List<BrowserMemoryItems> newdestroy = new List<BrowserMemoryItems>();
            foreach (var one in tempitems)
            {
                // Entries attached or created within the timeout are kept: with the 600-second
                // default, an entry last attached 5 minutes ago is skipped.
                if ((now - one.lastBrowserSessionTimeStamp) < browsersessiontimeout) continue;
                //检查浏览器会话中关联的会话是否还存在独立运行
                int cnt = 0;
                // Counts registered sessions that are not yet disposed.
                if (one.blazorsessions.Count != 0)
                {
                    lock(one.blazorsessions)
                    {
                        foreach (var blazorsession in one.blazorsessions.Values)
                        {
                            if (blazorsession.IsDisposed == false)
                            {
                                cnt++;
                            }
                        }
                    }
                    
                }
                // These branches only record a DebugBrowserMaintainMessage code when the attach
                // and clear timestamps disagree with the session counts; removal below depends on
                // cnt alone.
                if (one.lastBlazorSessionTimeStamp > one.lastBlazorSessionClearTimeStamp)
                {
                    if (cnt == 0)
                    {
                        BlazorBrowser.DebugBrowserMaintainMessage = "failed#1";
                    }
                }
                else//到这里说明超时周期已经到了,说明上一次关联会话创建时间已清除时间
                {
                    if (one.blazorsessions.Count != 0)
                    {
                        BlazorBrowser.DebugBrowserMaintainMessage = "failed#2";
                    }
                    if (cnt != 0)
                    {
                        BlazorBrowser.DebugBrowserMaintainMessage = "failed#3";
                    }
                }
                // An idle entry with no live session is dropped even if its memory or script items
                // are non-empty.
                if (cnt == 0) //仍然没有任何关联会话超过时间
                {
                    lock (allBrowserItems)
                    {
                        //清除浏览器会话
                        allBrowserItems.Remove(one.browserUnifiedId); 
                    }
                    //等待内存回收
                }
            }
        }
        /// <summary>
        /// 浏览器唯一编号
        /// </summary>
        internal string browserUnifiedId
        {
            get => browserid;
            private set => browserid = value;
        }
        private string browserid;


        /// <summary>
        /// Sessions of this browser keyed by SessionId, filled at creation and by attach, emptied
        /// by detach.
        /// </summary>
        internal Dictionary<int, BlazorSession> blazorsessions = new Dictionary<int, BlazorSession>();
        /// <summary>
        /// Idle time is measured from the last attach, or from creation if none has happened.
        /// </summary>
        internal DateTime lastBrowserSessionTimeStamp
        {
            get => lastBlazorSessionTimeStamp;
        }
        internal DateTime lastBlazorSessionTimeStamp = DateTime.Now;
        /// <summary>
        /// Starts one minute before creation, so a new entry reads as attached after its last
        /// clear.
        /// </summary>
        internal DateTime lastBlazorSessionClearTimeStamp = DateTime.Now.AddMinutes(-1);
        private BrowserMemoryItems(string uid)
        {
            browserUnifiedId = uid;
        }

        /// <summary>
        /// Both dictionaries are created only on the first set, so an entry that never stored
        /// anything holds none.
        /// </summary>
        private Dictionary<object, object> memoryitems;
        private Dictionary<string, string> scriptitems;

        private static void LifecycleProcess(BlazorSession session, string lifecycle)
        {
            // Every attach and detach also gives cleanup a chance to run, subject to the 10-second
            // gate.
            MaintainBrowserSession();
            var uid = session.m_browserUniqueId;
            BrowserMemoryItems browsermemoryitems;
            lock (BrowserMemoryItems.allBrowserItems)
            {
                // A browser with no entry is not tracked here; attach does not create one.
                if (!BrowserMemoryItems.allBrowserItems.TryGetValue(uid, out browsermemoryitems)) return;
            }
            lock (browsermemoryitems)
            {
                if (lifecycle == "attach")
                {
                    browsermemoryitems.blazorsessions[session.SessionId] = session;
                    // Refreshes the idle timestamp that the cleanup compares against the timeout.
                    browsermemoryitems.lastBlazorSessionTimeStamp = DateTime.Now;
                }
                if (lifecycle == "detach")
                {
                    browsermemoryitems.blazorsessions.Remove(session.SessionId);
                    if (browsermemoryitems.blazorsessions.Count == 0)
                    {
                        // Records when the last session left, which the cleanup's diagnostic
                        // checks compare against the attach time.
                        browsermemoryitems.lastBlazorSessionClearTimeStamp = DateTime.Now;
                        if (browsermemoryitems.memoryitems != null)
                        {
                            // An entry still holding memory or script items is kept for the timed
                            // cleanup instead of being removed now.
                            if (browsermemoryitems.memoryitems.Count > 0) return;
                        }
                        if (browsermemoryitems.scriptitems != null)
                        {
                            if (browsermemoryitems.scriptitems.Count > 0) return;
                        }
                        lock (BrowserMemoryItems.allBrowserItems)
                        {
                            // The global lock is taken while the entry's own lock is still held.
                            BrowserMemoryItems.allBrowserItems.Remove(uid);
                        }
                    }
                }
            }
        }

        internal static void ProcessAttach(BlazorSession session)
        {
            LifecycleProcess(session, "attach");
        }
        internal static void ProcessDetach(BlazorSession session)
        {
            LifecycleProcess(session, "detach");
        }

        internal void SetBrowserSessionMemoryItem(object key, object value)
        {
            // Double-checked creation under a lock on this entry, so two first writers end up
            // sharing one dictionary.
            if (memoryitems == null)
            {
                lock (this)
                {
                    if (memoryitems == null)
                    {
                        memoryitems = new Dictionary<object, object>();
                    }
                }
            }
            lock (memoryitems)
            {
                // A null value removes the key, so stored values are never null and a null read
                // means the key is absent.
                if (value != null)
                {
                    memoryitems[key] = value;
                }
                else
                {
                    memoryitems.Remove(key);
                }
            }
        }

        internal object GetBrowserSessionMemoryItem(object key)
        {
            if (memoryitems == null)
            {
                // Before any set there is no dictionary, and every key reads as null.
                return null;
            }
            object v;
            lock (memoryitems)
            {
                memoryitems.TryGetValue(key, out v);
            }
            return v;
        }
        internal void SetBrowserSessionScriptCacheItem(string jsname, string content)
        {
            // Same double-checked lazy creation as the memory dictionary, also locked on this
            // entry.
            if (scriptitems == null)
            {
                lock (this)
                {
                    if (scriptitems == null)
                    {
                        scriptitems = new Dictionary<string, string>();
                    }
                }
            }
            lock (scriptitems)
            {
                // A null content removes the script, so a null read means nothing is cached under
                // that name.
                if (content != null)
                {
                    scriptitems[jsname] = content;
                }
                else
                {
                    scriptitems.Remove(jsname);
                }
            }
        }

        internal string GetBrowserSessionScriptCacheItem(string jsname)
        {
            if (scriptitems == null)
            {
                // Before any script is cached, every name reads as null.
                return null;
            }
            string v;
            lock (scriptitems)
            {
                scriptitems.TryGetValue(jsname, out v);
            }
            return v;
        }


    }
}
