/*
 * An editable property-type record that has no table access of its own: reads, writes and deletes
 * all go through LOOKUP rows in category "PRO_TYPE". GetPropTypeAsync copies a cached LOOKUPInfo
 * into a new instance and marks it old. SaveBOAsync copies the fields onto a LOOKUP that it finds
 * or creates, saves that, and then marks this object clean. Saves and deletes invalidate
 * PropTypeInfoList so that the cached info lists reload. Validation rules come from the class
 * schema field list.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using JALRATO.Helper;
using JALRATO.CORE;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Exceptions;
using Csla.Rules;
using Csla.Rules.CommonRules;
using Csla;
using Csla.Serialization;
using System.Collections.Generic;
using JALRATO.Interfaces;
using static JALRATO.Ctx;
namespace JALRATO.BO.RE
{

    [Serializable()]
    [JALRATO.Helper.DBAttribute(TableName = "pbs_LOOKUP/PROP_TYPE")]
    public class PropType : EBO<PropType>, IDocLink,IEditable
    {
        /// <summary>
        /// Does not call the base implementation, so the base handling for a changed property is
        /// skipped for this type.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
        }
        #region Property Value
        [JALRATO.CORE.Annotation.CellInfo(Tips = "PropType Code")]

        [DataObjectField(true, false)]
        public  string Code
        {
            get { return GetProperty(CodeProperty); }
            // Private; set only by DataPortal_Create, SysLookup2PropType and CopyBOAsync.
            private set { LoadProperty(CodeProperty, value); }
        }

        [JALRATO.CORE.Annotation.CellInfo(Tips = "PropType Name")]

        [JALRATO.Helper.Rule(Required = true)]
        public  string Description
        {
            get { return GetProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }

        [JALRATO.CORE.Annotation.CellInfo(Tips = "PropType in other language")]

        public  string ExtDescription
        {
            get { return GetProperty(ExtDescriptionProperty); }
            set { SetProperty(ExtDescriptionProperty, value); }
        }

        [JALRATO.CORE.Annotation.CellInfo(Tips = "For sorting in output report")]

        public  string HandOverProfile
        {
            get { return GetProperty(HandOverProfileProperty); }
            set { SetProperty(HandOverProfileProperty, value); }
        }

        #endregion
        /// <summary>
        /// Holds the master entity code, set in Create and CopyBOAsync; SaveBOAsync does not copy
        /// it to the LOOKUP.
        /// </summary>
        public  readonly static PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB);
        private string DTB
        {
            get { return GetProperty(DTBProperty); }
            set { LoadProperty(DTBProperty, value); }
        }
         
        public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
        public static readonly PropertyInfo<string> ExtDescriptionProperty = RegisterProperty<string>(c => c.ExtDescription);
        public static readonly PropertyInfo<string> HandOverProfileProperty = RegisterProperty<string>(c => c.HandOverProfile);
        protected override object GetIdValue()
        {
            return Code;
        }

        #region Business Rules
        private void AddSharedCommonRules()
        {
        }
        /// <summary>
        /// For each schema field, a Required rule is added when the field is flagged as required,
        /// and a RegExMatch rule is added when it has a pattern.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();

            foreach (Field _field in ClassSchema<PropType>._fieldList.Values)
            {
                if (_field.Required)
                {
                    BusinessRules.AddRule(new Required(FieldManager.GetRegisteredProperty(_field.PropertyName)));
                }
                if (!String.IsNullOrEmpty(_field.RegexPattern))
                {
                    BusinessRules.AddRule(new RegExMatch(FieldManager.GetRegisteredProperty(_field.PropertyName), _field.RegexPattern));
                }
            }
            AddSharedCommonRules(); 
        }

        #endregion

        #region Factory Methods

         /// <summary>
         /// Passes the new Code to DataPortal_Create; DB comes from CRB.
         /// </summary>
         [Serializable()]
         private class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
            public string Code
            {
                get { return ReadProperty<string>(CodeProperty); }
                set { LoadProperty<string>(CodeProperty, value); }
            }
        }
        private static string GetDTB()
        {
            return EntityInfo.GetMasterEntityCode(typeof(PropType));
        }
        [RunLocal()]
        [Create]
        private void Create()
        {
            DTB = EntityInfo.GetMasterEntityCode(typeof(PropType));
        }

        /// <summary>
        /// Checks the "PRO_TYPE" lookup for the code before creating. The new object gets the code
        /// and has its rules checked in DataPortal_Create.
        /// </summary>
        public static async Task<PropType> NewPropTypeAsync(string pCode)
        {
            if (await ExistsAsync(pCode))
                ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists("PropType", pCode));
            return await DataPortal.CreateAsync<PropType>(new Criteria { DB = GetDTB(),Code = pCode });
        }
        /// <summary>
        /// A found lookup is copied and marked old, so a save updates it. A missing code returns a
        /// blank new object, not null.
        /// </summary>
        public static async Task<PropType> GetPropTypeAsync(string pCode)
        {
            LOOKUPInfo info = await LOOKUPInfoList.GetLOOKUPInfoAsync("PRO_TYPE", pCode);
            if (info != null)
            {
                PropType retBO = SysLookup2PropType(info);
                retBO.MarkOld();
                return retBO;
            }
            return DataPortal.Create<PropType>();
        }
        /// <summary>
        /// Maps Descriptn to Description, Descriptn1 to ExtDescription and LookupAlt to
        /// HandOverProfile; SaveBOAsync writes them back the same way.
        /// </summary>
        private static PropType SysLookup2PropType(LOOKUPInfo info)
        {
            PropType data = DataPortal.Create<PropType>();
            data.Code = info.Code;
            data.Description = info.Descriptn;
            data.HandOverProfile = info.LookupAlt;
            data.ExtDescription = info.Descriptn1; 
            return data;
        }
        /// <summary>
        /// Invalidation after the delete makes the next info-list read reload the category.
        /// </summary>
        public static async Task DeletePropTypeAsync(string pCode)
        {
            await  LOOKUP.DeleteLOOKUPAsync("PRO_TYPE", pCode);
            PropTypeInfoList.InvalidateCache();
        }
        #region Saving
#pragma warning disable
        /// <summary>
        /// Requires the object to be dirty and savable. The returned value is the saved LOOKUP, or
        /// null when the LOOKUP had nothing savable. This object itself is only marked clean and
        /// never persisted.
        /// </summary>
        async Task<IEditable> IEditable.SaveBOAsync()
        {
            if (!this.IsDirty)
            {
                ExceptionThower.NotDirty(ResStrConst.NotDirty(this));
            }
            if (!this.IsSavable)
            {
                throw new ValidationException(ResStrConst.NotSavable(this));
            } 
            // Case-insensitive keys let the factory match the criteria names regardless of case.
            var criteria = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            criteria.Add("LookupCategory", "PRO_TYPE");
            criteria.Add("Code", this.Code);
            LOOKUP lkp = await BOFactory.CreateBOIfNotExistsAsync("JALRATO.BO.LOOKUP", criteria) as LOOKUP;
            lkp.Descriptn = this.Description;
            lkp.Descriptn1 = this.ExtDescription;
            lkp.LookupAlt = this.HandOverProfile;

            IEditable retBO = null;
            if (lkp.IsSavable)
            {
                retBO = await ((IEditable)lkp).SaveBOAsync();
            }
            // In batch saving mode the cache is left as it is.
            if (!Ctx.IsBatchSavingMode)
            {
                PropTypeInfoList.InvalidateCache();
            }
            this.ApplyEdit();
            this.MarkClean();
            return retBO;
        }
#pragma warning restore
        #endregion
        public static async Task<bool> ExistsAsync(string pPropType)
        {
            return await LOOKUP.ExistsAsync("PRO_TYPE", pPropType);
        }
        /// <summary>
        /// Refuses an existing code, then clones this object with the new code and the current
        /// master entity, marks it new so a save inserts it, and rechecks rules. Copying "APT" to
        /// "VIL" keeps the descriptions under code "VIL".
        /// </summary>
        public async Task<PropType> CopyBOAsync( string pPropType)
        {
            if (await ExistsAsync(pPropType))
            {
                ExceptionThower.BusinessRuleStop(string.Format(Voca.Translate("CreateAlreadyExists"), Reflect.PhoebusCommandDesc(this.GetType())));
            }
            var retBO = this.Clone();
            retBO.DTB = EntityInfo.GetMasterEntityCode(typeof(PropType));
            retBO.Code = pPropType;
            retBO.MarkNew();
            retBO.BusinessRules.CheckRules();
            retBO.ApplyEdit();
            return retBO;
        }
        [RunLocal()]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            this.Code = criteria.Code;
            this.BusinessRules.CheckRules();
        }
        #endregion
        #region JALRATO.Interfaces.IDocLink Members
        /// <summary>
        /// Formats the link as type and code joined by "#": a type of "X" with code "APT" gives
        /// "X#APT".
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
