/*
 * Process-wide static cache of HOSTATUS entries, held both as a list sorted by code and as a
 * dictionary keyed by code that is built from that list. Both are rebuilt when empty or when the
 * current master entity code differs from the one stored at the last build. Clearing the cache
 * also clears the category cache in LOOKUPInfoList, so a rebuild rereads the lookup rows. Lookups
 * of a missing code return a placeholder instead of null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Csla;

namespace JALRATO.BO.RE
{
	/// <summary>
	/// HOStatusInfoList (read only list).
	/// </summary>
	[Serializable]
	public class HOStatusInfoList : ReadOnlyListBase<HOStatusInfoList, HOStatusInfo>
	{
		#region Factory Methods

        [RunLocal]
        [Create]
        private void Create()
        {
        }

        [NonSerialized]
        static HOStatusInfoList _list;
        public static HOStatusInfo GetHOStatusInfo(string pCode)
        {
            // Never returns null: a missing code yields a placeholder whose Code is the requested
            // code.
            HOStatusInfo info;
            ContainsCode(pCode, out info);
            return info;
        }

        public static string GetDescription(string pCode)
        {
            // A missing code returns the placeholder text "Description".
            return GetHOStatusInfo(pCode).Description;
        }
        /// <summary>
        /// The master entity code that the cached list was built for.
        /// </summary>
        static string _DTB = string.Empty;
        /// <summary>
        /// Returns a <see cref="HOStatusInfoList"/> object.
        /// </summary>
        /// <returns>A reference to the fetched <see cref="HOStatusInfoList"/> object.</returns>
        public static HOStatusInfoList GetInfoList()
        {
            // Rebuilds when the cache is empty or the context has moved to another master entity.
            // For example, a list built for entity A is reloaded once the context reports B. The
            // dictionary is dropped too, so it is rebuilt from the new list.
            if (_list == null || _DTB != JALRATO.Ctx.EntityInfo.GetMasterEntityCode(typeof(HOStatus)))
            {
                _DTB = JALRATO.Ctx.EntityInfo.GetMasterEntityCode(typeof(HOStatus));
                _HOStatusDic = null;
                _list = DataPortal.Create<HOStatusInfoList>();

                // temporarily turn off event 
                // raising and editing 
                // to allow sorting and filtering 
                _list.RaiseListChangedEvents = false;
                // The read-only flag must be lifted for Add to work, and it is restored after the
                // loop.
                _list.IsReadOnly = false;
                var sysItems = LOOKUPInfoList.GetLOOKUPInfoList_ByCategory("HOSTATUS");
                // Entries are ordered by code, using the default string comparison.
                foreach (var item in sysItems.OrderBy(itm=> itm.Code))
                {
                    HOStatusInfo HOStatus = HOStatusInfo.GetHOStatusInfo(item);
                    _list.Add(HOStatus);
                }
                _list.IsReadOnly = true;
                _list.RaiseListChangedEvents = true;
            }
            return _list;
        }
        /// <summary>
        /// Invalidates the Cache.
        /// </summary>
        public static void InvalidateCache()
        {
            // Clearing both fields forces the next lookup to rebuild the list and the dictionary.
            _list = null;
            _HOStatusDic = null;
            LOOKUPInfoList.InvalidateCategoryCache("HOSTATUS");
        }
        #endregion

        #region Dictionary Search

        [NonSerialized]
        static Dictionary<string, HOStatusInfo> _HOStatusDic;

        public static bool ContainsCode(string pCode, out HOStatusInfo RetInfo)
        {
            HOStatusInfo info;
            // The dictionary uses the default case-sensitive comparer, so "a1" does not match
            // "A1". A null code makes TryGetValue throw.
            if (GetHOStatusDic().TryGetValue(pCode, out info))
            {
                RetInfo = info;
                return true;
            }
            else
            {
                RetInfo = HOStatusInfo.EmptyHOStatusInfo(pCode);
                return false;
            }
        }

        private static Dictionary<string, HOStatusInfo> GetHOStatusDic()
        {
            // Rebuilt from GetInfoList, which reloads itself when the entity has changed. Add
            // throws if two items share a code.
            if (_HOStatusDic == null || _DTB != JALRATO.Ctx.EntityInfo.GetMasterEntityCode(typeof(HOStatus)))
            {
                var list = GetInfoList();
                var dic = new Dictionary<string, HOStatusInfo>();
                foreach (var item in list)
                {
                    dic.Add(item.Code, item);
                }
                _HOStatusDic = dic;
            }
            return _HOStatusDic;
        }

        #endregion
    }//EndOfClass
}//EndOfNamespace
