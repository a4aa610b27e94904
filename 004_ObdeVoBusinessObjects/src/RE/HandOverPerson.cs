/*
 * Edits one hand-over person that is stored as a record of the shared LOOKUP table under the
 * category "CRM_RESRC", keyed by the employee code. Loading reads the lookup record through
 * LOOKUPInfoList and copies its fields into a new instance that is marked old. Creating a new one
 * first checks that the code is not taken. SaveBOAsync finds or creates the matching LOOKUP
 * object, copies Name, ExtDescription and Suspend onto its Descriptn, Descriptn1 and Status, saves
 * it and drops the cached HandOverPersonInfoList. The local-storage methods repeat the same field
 * mapping. Validation rules are added from the class schema's field list, not written per
 * property.
 */
using System;
using System.Threading.Tasks;
using Csla;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.Interfaces;
using JALRATO.Helper.Extension;
using JALRATO.SmartData;
using System.Reflection;
using System.ComponentModel;
using System.Collections.Generic;

namespace JALRATO.BO.RE
{

    [Serializable]
    [DBAttribute(TableName = "pbs_LOOKUP/CRM_RESRC")]
    public class HandOverPerson : EBO<HandOverPerson>, IDocLink, IEditable, ISupportLocalStorage
    {

        #region Business Properties and Methods

        /// <summary>
        /// Overridden with an empty body, so the base class's own property-changed handling does
        /// not run for this type.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
        }

        //declare members
        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB);
        /// <summary>
        /// Holds the master entity code for this type; it is set when an object is created or
        /// copied.
        /// </summary>
        private string DTB
        {
            get { return GetProperty(DTBProperty); }
            set { LoadProperty(DTBProperty, value); }
        }

        /// <summary>
        /// The employee code is the object's identity (see GetIdValue) and the lookup record's
        /// Code. Its setter is private, so only the factory and criteria code in this class assign
        /// it.
        /// </summary>
        [DataObjectField(true, false)]
        [CellInfo("JALRATO.BO.HR.EMP", CellDataType.String, Tips = "HandOverPerson Code")]
        public string EmplCode
        {
            get
            {
                return GetProperty(EmplCodeProperty);
            }
            private set
            {
                LoadProperty<string>(EmplCodeProperty, value);
            }
        }

        public static readonly PropertyInfo<string> EmplCodeProperty = RegisterProperty<string>(c => c.EmplCode);

        #region Detail! Relationship between pbs_LOOKUP & BO.

        /// <summary>
        /// Name is saved as the lookup record's Descriptn.
        /// </summary>
        [CellInfo(Tips = "HandOverPerson Name")]
        [Rule(Required = true)]
        public string Name
        {

            get
            {
                return GetProperty(NameProperty);
            }
            set
            {
                SetProperty(NameProperty, value);
            }


            #endregion


        }
        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);

        /// <summary>
        /// ExtDescription is saved as the lookup record's Descriptn1.
        /// </summary>
        [CellInfo(Tips = "HandOverPerson in other language")]
        public string ExtDescription
        {

            get
            {
                return GetProperty(ExtDescriptionProperty);
            }
            set
            {
                SetProperty(ExtDescriptionProperty, value);
            }
        }

        public static readonly PropertyInfo<string> ExtDescriptionProperty = RegisterProperty<string>(c => c.ExtDescription);

        /// <summary>
        /// Suspend is saved as the lookup record's Status.
        /// </summary>
        [CellInfo(Tips = "For sorting in output report")]
        public string Suspend
        {

            get
            {
                return GetProperty(SuspendProperty);
            }
            set
            {
                SetProperty(SuspendProperty, value);
            }
        }

        public static readonly PropertyInfo<string> SuspendProperty = RegisterProperty<string>(c => c.Suspend);


        /// <summary>
        /// The employee code serves as the identity value for this object.
        /// </summary>
        protected override object GetIdValue()
        {
            return EmplCode;
        }

        private void AddSharedCommonRules()
        {
        }

        /// <summary>
        /// For each field in the schema, adds a Required rule when the field is flagged and a
        /// RegExMatch rule when it has a non-empty pattern. The property is found by name in the
        /// FieldManager, so a schema PropertyName must match a registered property here.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();

            foreach (Field fld in ClassSchema<HandOverPerson>._fieldList.Values)
            {
                if (fld.Required)
                {
                    BusinessRules.AddRule(new Csla.Rules.CommonRules.Required(this.FieldManager.GetRegisteredProperty(fld.PropertyName)));
                }

                if (!string.IsNullOrEmpty(fld.RegexPattern))
                {
                    BusinessRules.AddRule(new Csla.Rules.CommonRules.RegExMatch(this.FieldManager.GetRegisteredProperty(fld.PropertyName), fld.RegexPattern));
                }
            }

            AddSharedCommonRules();
        }



        #endregion

        #region Factory methods

        private static string GetDTB()
        {
            // Looked up on each call, so a change of the current master entity is picked up.
            return Ctx.EntityInfo.GetMasterEntityCode(typeof(HandOverPerson));
        }

        [RunLocal]
        [Create]
        private void Create()
        {
            DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(HandOverPerson)); ;
        }


        /// <summary>
        /// The existence check runs before the data portal create, so an already used code is
        /// stopped with an already-exists business rule. The criteria carry the code into
        /// DataPortal_Create(Criteria).
        /// </summary>
        public static async Task<HandOverPerson> NewHandOverPersonAsync(string pCode)
        {
            if (await ExistsAsync(pCode))
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists("HandOverPerson", pCode));
            }
            return await DataPortal.CreateAsync<HandOverPerson>(new Criteria() { DB = GetDTB(), EmplCode = pCode });
        }

        /// <summary>
        /// When the lookup record is found, it is mapped and MarkOld is called so that a later save
        /// updates the record. When it is not found, a blank new object with no code is returned
        /// instead of null.
        /// </summary>
        public async static Task<HandOverPerson> GetHandOverPersonAsync(string pCode)
        {
            LOOKUPInfo info =
              await LOOKUPInfoList.GetLOOKUPInfoAsync("CRM_RESRC", pCode);
            if (info != null)
            {
                HandOverPerson HandOverPerson = SysLookup2HandOverPerson(info);
                HandOverPerson.MarkOld();
                return HandOverPerson;
            }
            return DataPortal.Create<HandOverPerson>();
        }

        /// <summary>
        /// Maps Code, Descriptn, Status and Descriptn1 onto the properties. Name and Suspend go
        /// through SetProperty and so run their rules.
        /// </summary>
        private static HandOverPerson SysLookup2HandOverPerson(LOOKUPInfo info)
        {
            HandOverPerson obj = DataPortal.Create<HandOverPerson>();

            obj.EmplCode = info.Code;
            obj.Name = info.Descriptn;
            obj.Suspend = info.Status;
            obj.ExtDescription = info.Descriptn1;

            return obj;
        }

        /// <summary>
        /// Delete the LOOKUP record.
        /// </summary>
        public async static Task DeleteHandOverPersonAsync(string pCode)
        {
            // The cache is dropped after the delete so the next list read no longer contains the
            // code.
            await LOOKUP.DeleteLOOKUPAsync("CRM_RESRC", pCode);
            HandOverPersonInfoList.InvalidateCache();
        }

        /// <summary>
        /// Refuses to save when nothing has changed or when rules are broken. Otherwise it finds or
        /// creates the LOOKUP object for this category and code, copies the values across and saves
        /// it only if it is savable, so the return value is the saved LOOKUP result or null, never
        /// this object.
        /// </summary>
        async Task<IEditable> IEditable.SaveBOAsync()
        {
            if (!IsDirty)
                ExceptionThower.NotDirty(ResStrConst.NotDirty(this));

            if (!IsSavable)
                throw new Csla.Rules.ValidationException(ResStrConst.NotSavable(this));

            // Keys compare case-insensitively, so the factory can match "Code" or "code".
            Dictionary<string, string> criteria = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            criteria.Add("LookupCategory", "CRM_RESRC");
            criteria.Add("Code", EmplCode);

            LOOKUP bo = await BOFactory.CreateBOIfNotExistsAsync("JALRATO.BO.LOOKUP", criteria) as LOOKUP;

            bo.Descriptn = this.Name;
            bo.Descriptn1 = this.ExtDescription;
            bo.Status = this.Suspend;

            IEditable reval = null;
            if (bo.IsSavable)
            {
                reval = await ((IEditable)bo).SaveBOAsync();
            }

            // In batch saving mode the cache is left alone, so each save in a batch does not force
            // a reload.
            if (!Ctx.IsBatchSavingMode)
            {
                // List needs be dropped!
                HandOverPersonInfoList.InvalidateCache();
            }

            // Accepts the edit and clears the dirty flag, so a second save without changes stops
            // at the not-dirty check.
            base.ApplyEdit();
            base.MarkClean();
            return reval;
        }

        public async static Task<bool> ExistsAsync(string pHandOverPerson)
        {
            return await LOOKUP.ExistsAsync("CRM_RESRC", pHandOverPerson);
        }

        /// <summary>
        /// Clones this object under a new code. MarkNew makes a later save treat the clone as a new
        /// record, and CheckRules re-runs validation for the new state.
        /// </summary>
        public async Task<HandOverPerson> CopyBOAsync(string pHandOverPerson)
        {

            if (await ExistsAsync(pHandOverPerson))
            {
                ExceptionThower.BusinessRuleStop(string.Format(
                        Voca.Translate("CreateAlreadyExists"), this.GetType().PhoebusCommandDesc()));
            }

            HandOverPerson LookUp = base.Clone();

            LookUp.DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(HandOverPerson));
            LookUp.EmplCode = pHandOverPerson;
            LookUp.MarkNew();
            LookUp.BusinessRules.CheckRules();
            LookUp.ApplyEdit();
            return LookUp;
        }



        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            EmplCode = criteria.EmplCode;

            BusinessRules.CheckRules();
        }

        #endregion

        #region IDocLink

        string IDocLink.GetDocLinkRef()
        {
            // Produces "<doc type>#<EmplCode>", where the doc type comes from GetDocType below.
            return string.Format("{0}#{1}", ((IDocLink)this).GetDocType(), EmplCode);
        }

        string IDocLink.GetDocType()
        {
            return this.GetType().ToClassSchemaName().Leaf();
        }
        #endregion

        /// <summary>
        /// Uses the same lookup mapping as SaveBOAsync, but hands the LOOKUP object to its own
        /// local-storage copy instead of saving it.
        /// </summary>
        async Task ISupportLocalStorage.CopyToLocalStorageAsync()
        {
            Dictionary<string, string> criteria = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            criteria.Add("LookupCategory", "CRM_RESRC");
            criteria.Add("Code", EmplCode);

            LOOKUP bo = await BOFactory.CreateBOIfNotExistsAsync("JALRATO.BO.LOOKUP", criteria) as LOOKUP;

            bo.Descriptn = this.Name;
            bo.Descriptn1 = this.ExtDescription;
            bo.Status = this.Suspend;
            // replace it with LocalStorage

            await ((ISupportLocalStorage)bo).CopyToLocalStorageAsync();

        }

        /// <summary>
        /// Static counterpart that copies from a read-only info object rather than from an editable
        /// instance.
        /// </summary>
        public async static Task CopyToLocalStorageFromAsync(HandOverPersonInfo info)
        {
            Dictionary<string, string> criteria = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            criteria.Add("LookupCategory", "CRM_RESRC");
            criteria.Add("Code", info.EmplCode);

            LOOKUP bo = await BOFactory.CreateBOIfNotExistsAsync("JALRATO.BO.LOOKUP", criteria) as LOOKUP;

            bo.Descriptn = info.Name;
            bo.Descriptn1 = info.ExtDescription;
            bo.Status = info.Suspend;
            // replace it with LocalStorage

            await ((ISupportLocalStorage)bo).CopyToLocalStorageAsync();
        }


        async Task<ISupportLocalStorage> ISupportLocalStorage.FetchFromLocalStorageAsync(string pObjectId)
        {
            // Goes through GetHandOverPersonAsync, so a missing code yields a blank new object
            // rather than null.
            return await GetHandOverPersonAsync(pObjectId);
        }

        Task ISupportLocalStorage.DeleteInLocalStorageAsync(string pObjectId)
        {
            // Nothing to delete here; the returned task is already completed.
            return Task.CompletedTask;
        }

        #region Criteria

        /// <summary>
        /// Carries the requested code into DataPortal_Create(Criteria). NewHandOverPersonAsync also
        /// sets DB on it to the master entity code.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<string> EmplCodeProperty = RegisterProperty<string>(c => c.EmplCode, "");
            public string EmplCode
            {
                get { return ReadProperty(EmplCodeProperty); }
                set { LoadProperty(EmplCodeProperty, value); }
            }

            public Criteria()
            {
            }
        }

        #endregion
    }
}
