/*
 * Caches the "PRO_TYPE" lookup rows as PropTypeInfo items sorted by Code, plus a dictionary keyed
 * by Code. Lookups by code never return null: unknown codes give a placeholder whose description
 * is "Description". InvalidateCache clears both caches and the category cache in LOOKUPInfoList.
 */
using System;
using System.Collections.Generic;
using JALRATO.Helper;
using JALRATO.CORE;
using Csla;
using Csla.Serialization;
using System.Linq;
using static JALRATO.Ctx;


namespace JALRATO.BO.RE
{

    [Serializable()]
    public class PropTypeInfoList : ReadOnlyListBase<PropTypeInfoList, PropTypeInfo>
    {
        #region Factory Methods
#pragma warning disable CS0169
        [Serializable()]
        private class Criteria : CRB<Criteria>
        {
        }

        [RunLocal()]
        [Create]
        private void Create()
        {
        }
        /// <summary>
        /// For an unknown code, GetDescription("ZZ") returns "Description" from the placeholder,
        /// never null.
        /// </summary>
        public static PropTypeInfo GetPropTypeInfo(string pCode)
        {
            PropTypeInfo info;
            ContainsCode( pCode, out info);
            return info;
        }
        public static string GetDescription(string pCode)
        {
            return GetPropTypeInfo(pCode).Description;
        }

        [NonSerialized()]
        static PropTypeInfoList _list;

        private static string _DTB = string.Empty;

        /// <summary>
        /// Builds the list from the category's lookups ordered by Code, with one PropTypeInfo per
        /// row. While filling, the list is unlocked and its change events are muted.
        /// </summary>
        public static PropTypeInfoList GetInfoList()
        {
            if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(PropType)))
            {
                _list = DataPortal.Create<PropTypeInfoList>();
                _list.RaiseListChangedEvents = false;
                _list.IsReadOnly = false;
                var lookupInfoList = LOOKUPInfoList.GetLOOKUPInfoList_ByCategory("PRO_TYPE");
                List<string> orderList = new List<string>();
                foreach (LOOKUPInfo info in lookupInfoList.OrderBy(itm => itm.Code))
                {
                    PropTypeInfo bo = PropTypeInfo.GetPropTypeInfo(info);
                    _list.Add(bo);
                    orderList.Add(bo.Code);
                }
                _list.IsReadOnly = true;
                _list.RaiseListChangedEvents = true;
            }
            return _list;
        }
        /// <summary>
        /// The lookup category cache is cleared as well, so the rebuild rereads the rows instead of
        /// reusing stale LOOKUPInfo data.
        /// </summary>
        public static void InvalidateCache()
        {
            _list = null;
            _PropTypeDic = null;
            LOOKUPInfoList.InvalidateCategoryCache("PRO_TYPE");
        }

        [NonSerialized()]
        static Dictionary<string, PropTypeInfo> _PropTypeDic = null;

        /// <summary>
        /// Returns false with a placeholder in RetInfo when the code is absent.
        /// </summary>
        public static bool ContainsCode(string pCode, out PropTypeInfo RetInfo)
        {
            if (GetPropTypeDic().TryGetValue(pCode, out var info))
            {
                RetInfo = info;
                return true;
            }
            else
            {
                RetInfo = PropTypeInfo.EmptyPropTypeInfo(pCode, "Description");
                return false;
            }
        }

        /// <summary>
        /// Indexes the info list by Code. Dictionary.Add throws ArgumentException if two rows share
        /// a code.
        /// </summary>
        private static Dictionary<string, PropTypeInfo> GetPropTypeDic()
        {
            if (_PropTypeDic == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(PropType)))
            {
                var dic = new Dictionary<string, PropTypeInfo>();
                foreach (var itm in GetInfoList())
                {
                    dic.Add(itm.Code, itm);
                }
                _PropTypeDic = dic;
            }
            return _PropTypeDic;
        }
 #pragma warning restore
        #endregion
    }
}
