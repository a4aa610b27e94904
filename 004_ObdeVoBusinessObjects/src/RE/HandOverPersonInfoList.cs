/*
 * Keeps a static, process-wide list of all hand-over persons, built from the "CRM_RESRC" lookup
 * category, plus a dictionary of them by code. GetInfoList builds the list sorted by code. The
 * dictionary is filled from that list, and ContainsCode, GetHandOverPersonInfo and GetDescription
 * read it and fall back to a placeholder on a miss. InvalidateCache clears both caches and the
 * lookup category cache so the next read reloads. A mismatch between _DTB and the current master
 * entity code also forces a rebuild.
 */
using System;
using Csla;
using JALRATO.Helper;
using JALRATO.CORE;
using JALRATO.Helper.Extension;
using System.Collections.Generic;
using System.Linq;
using JALRATO.BO.CRM;

namespace JALRATO.BO.RE
{

    [Serializable]
    public class HandOverPersonInfoList : ReadOnlyListBase<HandOverPersonInfoList, HandOverPersonInfo>
    {
        /// <summary>
        /// Cached list of all hand-over persons.
        /// </summary>
        [NonSerialized]
        static HandOverPersonInfoList _list;

        /// <summary>
        /// Provides cross-check with _list.
        /// </summary>
        [NonSerialized]
        static Dictionary<string, HandOverPersonInfo> _HandOverPersonDic;

        /// <summary>
        /// Compared with the current master entity code. A difference rebuilds both the list and
        /// the dictionary.
        /// </summary>
        private static string _DTB = string.Empty;

        #region Data Access

        [RunLocal]
        [Create]
        private void Create()
        { }

        #endregion

        /// <summary>
        /// Use this method for validation purposes only
        /// </summary>
        /// <param name="pCode"></param>
        /// <returns></returns>
        public static HandOverPersonInfo GetHandOverPersonInfo(string pCode)
        {
            // Returns a placeholder for an unknown code rather than null, so callers cannot tell a
            // miss from a hit without ContainsCode.
            HandOverPersonInfo info;
            ContainsCode(pCode, out info);
            return info;
        }

        public static string GetDescription(string pCode)
        {
            // An unknown code yields the placeholder's name "Description".
            return GetHandOverPersonInfo(pCode).Name;
        }

        public static HandOverPersonInfoList GetInfoList()
        {
            // Rebuilds when nothing is cached or when the master entity code differs from _DTB.
            if (_list == null || (_DTB != Ctx.EntityInfo.GetMasterEntityCode(typeof(HandOverPerson))))
            {
                _list = DataPortal.Create<HandOverPersonInfoList>();
                // Change events are muted and the read-only flag is lifted only while the list is
                // being filled; both are restored afterwards.
                _list.RaiseListChangedEvents = false;
                _list.IsReadOnly = false;

                LOOKUPInfoList list = LOOKUPInfoList.GetLOOKUPInfoList_ByCategory("CRM_RESRC");
                List<string> customerLists = new List<string>();
                // Sorted by code, so the list, and anything that enumerates it, comes out in
                // ascending code order.
                foreach (var item in list.OrderBy(itm => itm.Code))
                {

                    HandOverPersonInfo info = HandOverPersonInfo.GetHandOverPersonInfo(item);
                    _list.Add(info);
                    customerLists.Add(info.EmplCode);
                }
                _list.IsReadOnly = true;
                _list.RaiseListChangedEvents = true;
            }
            return _list;
        }

        public static void InvalidateCache()
        {
            // Clears both static caches and the underlying lookup category cache. Without the last
            // step, the rebuild could read stale lookup rows.
            _list = null;
            _HandOverPersonDic = null;
            LOOKUPInfoList.InvalidateCategoryCache("CRM_RESRC");
        }

        public static bool ContainsCode(string pCode, out HandOverPersonInfo RetInfo)
        {
            // On a miss, RetInfo is still set, to a placeholder built from the requested code.
            if (GetHandOverPersonDic().TryGetValue(pCode, out RetInfo))
            {
                return true;
            }
            RetInfo = HandOverPersonInfo.EmptyHandOverPersonInfo(pCode, "Description");
            return false;
        }

        /// <summary>
        /// Get all handoverperson id name dictionary.
        /// </summary>
        /// <returns></returns>
        private static Dictionary<string, HandOverPersonInfo> GetHandOverPersonDic()
        {
            if (_HandOverPersonDic == null || _DTB != Ctx.EntityInfo.GetMasterEntityCode(typeof(HandOverPerson)))
            {
                // Keys use the default case-sensitive comparer, so "e01" does not find "E01". A
                // duplicate code in the list makes Add throw.
                var dic = new Dictionary<string, HandOverPersonInfo>();
                foreach (var item in GetInfoList())
                {
                    dic.Add(item.EmplCode, item);
                }
                _HandOverPersonDic = dic;
            }
            return _HandOverPersonDic;
        }


        #region    Helper to AptDay
        /// <summary>
        /// Returns every cached person when the criteria string is null or empty. Otherwise it
        /// keeps only codes that pass FallsIn against it, in list order.
        /// </summary>
        internal static List<ISchedulingResource> GetUsableHandOverPersonInfoList(string pResCriteria)
        {
            List<ISchedulingResource> retVal = new List<ISchedulingResource>();

            HandOverPersonInfoList d = GetInfoList();

            foreach (HandOverPersonInfo item in d)
            {
                if (!string.IsNullOrEmpty(pResCriteria))
                {
                    if (item.EmplCode.FallsIn(pResCriteria))
                    {
                        retVal.Add(item);
                    }
                }
                else
                {
                    retVal.Add(item);
                }
            }

            return retVal;
        }

        #endregion

        #region Criteria

        /// <summary>
        /// Has no members; it exists to satisfy the criteria pattern.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        { }
        #endregion
    }
}
