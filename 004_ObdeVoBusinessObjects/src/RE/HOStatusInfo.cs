/*
 * Read-only snapshot of one HOSTATUS lookup row, holding code, description, other-language
 * description and sorting value. Instances are built through the internal factories: one copies
 * the columns of a LOOKUPInfo row, the other makes a placeholder for codes that are not found.
 * HOStatusInfoList uses both to fill its cache and to answer lookups.
 */
using System;

using Csla;
using Csla.Data;
using Csla.Serialization;
using JALRATO.Helper.Extension;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using JALRATO.Interfaces;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using Csla.Threading;
using JALRATO.CORE.Annotation;
using static JALRATO.Ctx;
using static JALRATO.Helper.Voca;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// HOStatus object read only
    /// </summary>
    [Serializable]
    public class HOStatusInfo : ReadOnlyBase<HOStatusInfo>, IInfo, IDocLink
    {
        #region Business Properties

        /// <summary>
        /// Gets the HOStatus Code.
        /// </summary>
        /// <value>The HOStatus Code.</value>        
        public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
        public string Code
        {
            // ReadProperty skips authorization checks, unlike the GetProperty used by the other
            // properties.
            get { return ReadProperty(CodeProperty); }
            private set { LoadProperty(CodeProperty, value); }
        }
        /// <summary>
        /// Gets the HOStatus description.
        /// </summary>
        /// <value>The HOStatus description.</value>
        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
        public string Description
        {
            get { return GetProperty(DescriptionProperty); }
            private set { LoadProperty(DescriptionProperty, value); }
        }
        /// <summary>
        /// Gets the HOStatus description in 外文.
        /// </summary>
        /// <value>The HOStatus description.</value>
        public static readonly PropertyInfo<string> ExtDescriptionProperty = RegisterProperty<string>(c => c.ExtDescription);
        public string ExtDescription
        {
            get { return GetProperty(ExtDescriptionProperty); }
            private set { LoadProperty(ExtDescriptionProperty, value); }
        }
        /// <summary>
        /// Gets the HOStatus Sorting Number
        /// </summary>
        /// <value>The Sorting Number.</value>
        public static readonly PropertyInfo<string> SortingProperty = RegisterProperty<string>(c => c.Sorting);
        [CellInfo("JALRATO.BO.CRM.HOStatus")]
        public string Sorting
        {
            get { return GetProperty(SortingProperty); }
            private set { LoadProperty(SortingProperty, value); }
        }

        /// <summary>
        /// Exposes the sorting value as the lookup value. Status is always an empty string.
        /// </summary>
        string IInfo.Lookup => Sorting;
        string IInfo.Status => "";

        protected override object GetIdValue()
        {
            return Code;
        }
        /// <summary>
        /// Clears the shared static cache for every caller, not only this instance.
        /// </summary>
        public void InvalidateCache()
        {
            HOStatusInfoList.InvalidateCache();
        }

        #endregion

        #region  Factory Methods
        /// <summary>
        /// Returns an existing <see cref="HOStatusInfo"/> object.
        /// </summary>
        internal static HOStatusInfo GetHOStatusInfo(LOOKUPInfo info)
        {
            // Uses the same column mapping as HOStatus: Descriptn, Descriptn1 and LookupAlt. The
            // private setters use LoadProperty, so no rules run.
            HOStatusInfo HOStatus = DataPortal.Create<HOStatusInfo>();
            HOStatus.Code = info.Code;
            HOStatus.Description = info.Descriptn;
            HOStatus.ExtDescription = info.Descriptn1;
            HOStatus.Sorting = info.LookupAlt;
            return HOStatus;
        }
        /// <summary>
        /// Builds a placeholder with only Code and Description set, leaving ExtDescription and
        /// Sorting unset. For example, EmptyHOStatusInfo("X9") has Code "X9" and Description
        /// "Description".
        /// </summary>
        internal static HOStatusInfo EmptyHOStatusInfo(string pHOStatus = "", string pDescription = "Description")
        {
            HOStatusInfo HOStatus = DataPortal.Create<HOStatusInfo>();
            HOStatus.Code = pHOStatus;
            HOStatus.Description = pDescription;
            return HOStatus;
        }
        #endregion

        #region Data Access & Factory methods

        /// <summary>
        /// Lets DataPortal.Create build instances locally before the factories fill them.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
        }
        #endregion
        #region IDocLink
        string IDocLink.GetDocLinkRef() => $"{((IDocLink)this).GetDocType()}#{Code}";
        string IDocLink.GetDocType() => this.GetType().ToClassSchemaName().Leaf();
        #endregion
    }//EndOfClass
}//EndOfNamespace
