/*
 * A read-only snapshot of one "PRO_TYPE" lookup row, built by PropTypeInfoList from a LOOKUPInfo
 * or created as a placeholder for an unknown code. Its IInfo view exposes HandOverProfile as
 * Lookup and always returns an empty status.
 */
using System;
using System.Linq;
using JALRATO.Helper;
using JALRATO.CORE;
using JALRATO.Interfaces;
using Csla;
using Csla.Serialization;
 
namespace JALRATO.BO.RE
{
    [Serializable()]
    public class PropTypeInfo : ReadOnlyBase<PropTypeInfo>, IInfo, IDocLink
    {
         
        public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
          /// <summary>
          /// Read with ReadProperty, which skips CSLA authorization checks, unlike the other
          /// getters, which use GetProperty.
          /// </summary>
          public string Code
        {
            get { return ReadProperty(CodeProperty); }
            private set { LoadProperty(CodeProperty, value); }
         }

        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
          public string Description
        {
            get { return GetProperty(DescriptionProperty); }
            private set { LoadProperty(DescriptionProperty, value); }
         }

        public static readonly PropertyInfo<string> ExtDescriptionProperty = RegisterProperty<string>(c => c.ExtDescription);
          public string ExtDescription
        {
            get { return GetProperty(ExtDescriptionProperty); }
            private set { LoadProperty(ExtDescriptionProperty, value); }
         }

        public static readonly PropertyInfo<string> HandOverProfileProperty = RegisterProperty<string>(c => c.HandOverProfile);
          public string HandOverProfile
        {
            get { return GetProperty(HandOverProfileProperty); }
            private set { LoadProperty(HandOverProfileProperty, value); }
         }

 
        
        protected override object GetIdValue()
        {
            return Code;

        }


        string IInfo.Lookup
        {
            get { return this.HandOverProfile; }
        }

        string IInfo.Status
        {
            get { return ""; }
        }
        /// <summary>
        /// Clears the shared PropTypeInfoList caches; this instance keeps its values.
        /// </summary>
        public void InvalidateCache()
        {
            PropTypeInfoList.InvalidateCache();
        }
        
        /// <summary>
        /// Uses the same field mapping as PropType.SysLookup2PropType.
        /// </summary>
        internal static PropTypeInfo GetPropTypeInfo(LOOKUPInfo info)
        {
            PropTypeInfo tmp = DataPortal.Create<PropTypeInfo>();
            tmp.Code = info.Code;
            tmp.Description = info.Descriptn;
            tmp.ExtDescription = info.Descriptn1;
            tmp.HandOverProfile = info.LookupAlt;
             return tmp;
        }

        /// <summary>
        /// Placeholder returned for unknown codes; ExtDescription and HandOverProfile stay unset.
        /// </summary>
        internal static PropTypeInfo EmptyPropTypeInfo(string pPropType = "", string pDescription = "Description")
        {
            var tmp = DataPortal.Create<PropTypeInfo>();
            tmp.Code = pPropType;
            tmp.Description = pDescription;
            return tmp;
        }
        [RunLocal()]
        [Create]
        private void Create()
        {
        }
        #region JALRATO.Interfaces.IDocLink Members
        /// <summary>
        /// Same "type#code" format as PropType, so both produce the same reference for a given
        /// code.
        /// </summary>
        string IDocLink.GetDocLinkRef()
        {
            return string.Format("{0}#{1}", ((IDocLink)this).GetDocType(), this.Code);
        }
        string IDocLink.GetDocType()
        {
            return this.GetType().ToClassSchemaName().Leaf();
        }
        #endregion
    }
}
