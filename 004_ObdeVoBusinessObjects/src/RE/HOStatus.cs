/*
 * Edits one entry of the HOSTATUS lookup category, whose values are kept in a shared LOOKUP record
 * rather than a table of its own: Description maps to Descriptn, ExtDescription to Descriptn1 and
 * Sorting to LookupAlt. Loading reads LOOKUPInfoList and copies those columns into a new object
 * that is then marked old. Saving finds or creates the matching LOOKUP business object, copies the
 * values back, saves it and clears the HOStatusInfoList cache. Deleting removes the LOOKUP row and
 * clears the same cache. Copying to local storage builds the LOOKUP object the same way as saving,
 * inside a SQLite connection scope.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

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
using Microsoft.Data.Sqlite;
using JALRATO.BO.RE;
using JALRATO.CORE;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// HOStatus
    /// </summary>
    [Serializable]
    [DB(TableName = "pbs_LOOKUP/HOSTATUS")]
    public class HOStatus : EBO<HOStatus>, IDocLink, IEditable, ISupportLocalStorage
    {
        #region Business Methods
        /// <summary>
        /// Calculation rules are skipped while the object is being deserialized, so restoring
        /// stored values does not trigger recalculation. Otherwise the rules for the changed
        /// property run before the base class raises the change notification.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            if (this._isDeserializing) return;
            Rules.CalculationRules.Calculator(this, propertyName);

            base.OnPropertyChanged(propertyName);
        }
        
        /// <summary>
        /// Holds the master entity code for HOStatus. It is private and written with LoadProperty,
        /// so setting it neither runs rules nor marks the object dirty.
        /// </summary>
        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB);
        private string DTB
        {
            get { return GetProperty(DTBProperty); }
            set { LoadProperty(DTBProperty, value); }
        }

        /// <summary>
        /// Gets the HOStatus Code.
        /// </summary>
        /// <value>The HOStatus Code.</value> 
        public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
        /// <summary>
        /// Marked as the key field, and GetIdValue returns it. The private setter means only the
        /// factory, criteria create, lookup mapping and copy code can assign it.
        /// </summary>
        [DataObjectField(true, false)]
        [CellInfo(Tips = "HOStatus Code")]
        public string Code
        {
            get { return GetProperty(CodeProperty); }
            private set { LoadProperty(CodeProperty, value); }
        }
        /// <summary>
        /// Gets or sets the HOStatus Name.
        /// </summary>
        /// <value>The HOStatus Name.</value>
        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
        [Rule(Required = true)]
        [CellInfo(Tips = "HOStatus Name")]
        public string Description
        {
            get { return GetProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }
        /// <summary>
        /// Gets or sets the HOStatus 外文名.
        /// </summary>
        /// <value>The HOStatus 外文名.</value>
        public static readonly PropertyInfo<string> ExtDescriptionProperty = RegisterProperty<string>(c => c.ExtDescription);
        [CellInfo(Tips = "HOStatus in other language")]
        public string ExtDescription
        {
            get { return GetProperty(ExtDescriptionProperty); }
            set { SetProperty(ExtDescriptionProperty, value); }
        }

        /// <summary>
        /// HOStatus Sorting Number
        /// </summary>
        public static readonly PropertyInfo<string> SortingProperty = RegisterProperty<string>(c => c.Sorting);
        [CellInfo("JALRATO.BO.CRM.Country", Tips = "For sorting in output report")]
        public string Sorting
        {
            get => GetProperty(SortingProperty);
            set => SetProperty(SortingProperty, value);
        }
        #endregion
        /// <summary>
        /// The code serves as the identity CSLA uses to tell objects apart.
        /// </summary>
        protected override object GetIdValue() => Code;

        #region Business Rules
        private void AddSharedCommonRules()
        {
        }
        /// <summary>
        /// Adds special common rules.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
            // Builds rules from the class schema: a field flagged Required gets a Required rule,
            // and a field with a non-empty regex pattern gets a RegExMatch rule. A null or empty
            // pattern adds nothing. Each property is looked up by name among the registered
            // properties.
            foreach (Field item in ClassSchema<HOStatus>._fieldList.Values)
            {
                if (item.Required)
                {
                    BusinessRules.AddRule(new Csla.Rules.CommonRules.Required(FieldManager.GetRegisteredProperty(item.PropertyName)));
                }
                if (item.RegexPattern != null && item.RegexPattern != "")
                {
                    this.BusinessRules.AddRule(new Csla.Rules.CommonRules.RegExMatch(FieldManager.GetRegisteredProperty(item.PropertyName), item.RegexPattern));
                }
            }

            AddSharedCommonRules();

        }
        #endregion
        #region Authorization Rules
        #endregion
        #region Factory Methods
        /// <summary>
        /// Resolved from the current context each time it is called, so the value can differ
        /// between calls if the master entity changes.
        /// </summary>
        private static string GetDTB() { return EntityInfo.GetMasterEntityCode(typeof(HOStatus)); }
        [RunLocal]
        [Create]
        private void Create()
        {
            // Runs for the parameterless DataPortal.Create, which is also what the lookup mapping
            // uses.
            DTB = GetDTB();
        }
        /// <summary>
        /// Returns a new <see cref="HOStatus"/> object.
        /// </summary>
        /// <param name="pCode">The pHOStatus.</param> 
        public static async Task<HOStatus> NewHOStatusAsync(string pCode)
        {
            // Creating a code that already exists stops with a business-rule error before any
            // object is built.
            if (await ExistsAsync(pCode))
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists("HOStatus", pCode));
            }
            // The criteria overload of create sets Code and runs the rules, so a new object starts
            // with its Description Required rule broken until a value is filled in.
            return await DataPortal.CreateAsync<HOStatus>(new Criteria() { DB = GetDTB(), Code = pCode });
        }
        /// <summary>
        /// Returns an existing <see cref="HOStatus"/> object.
        /// </summary>
        /// <param name="pCode">The pHOStatus.</param> 
        public static async Task<HOStatus> GetHOStatusAsync(string pCode)
        {
            // A found lookup row is mapped and then marked old, which makes a later save treat it
            // as an existing record.
            LOOKUPInfo info = await LOOKUPInfoList.GetLOOKUPInfoAsync("HOSTATUS", pCode);
            if (info != null)
            {
                HOStatus arg = SysLookup2HOStatus(info);
                arg.MarkOld();
                return arg;
            }

            // A code with no lookup row does not raise an error. The caller gets a fresh new
            // object with no Code.
            return DataPortal.Create<HOStatus>();
        }
        private static HOStatus SysLookup2HOStatus(LOOKUPInfo info)
        {
            // Code goes through LoadProperty. The other values go through SetProperty and so run
            // rules and change notification.
            HOStatus HOStatus = DataPortal.Create<HOStatus>();

            HOStatus.Code = info.Code;
            HOStatus.Description = info.Descriptn;
            HOStatus.Sorting = info.LookupAlt;
            HOStatus.ExtDescription = info.Descriptn1;
            return HOStatus;
        }
        /// <summary>
        /// Deletes the HOStatus with the specified pCode.
        /// </summary>
        public static async Task DeleteHOStatusAsync(string pCode)
        {
            // The cache is cleared after the delete so the next list read reloads without the
            // removed code.
            await LOOKUP.DeleteLOOKUPAsync("HOSTATUS", pCode);
            HOStatusInfoList.InvalidateCache();
        }

        #endregion
        #region Save override
        async Task<IEditable> IEditable.SaveBOAsync()
        {
            // A save is refused when nothing has changed, and it fails validation when the object
            // is not savable.
            if (!IsDirty)
            {
                ExceptionThower.NotDirty(ResStrConst.NotDirty(this));
            }
            if (!IsSavable)
            {
                throw new Csla.Rules.ValidationException(ResStrConst.NotSavable(this));
            }

            // Keys are matched case-insensitively. Category and code together identify the LOOKUP
            // row to find, or to create if it is missing.
            Dictionary<string, string> d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            d.Add("LookupCategory", "HOSTATUS");
            d.Add("Code", Code);

            LOOKUP item = await BOFactory.CreateBOIfNotExistsAsync("JALRATO.BO.LOOKUP", d) as LOOKUP;
            item.Descriptn = Description;
            item.Descriptn1 = ExtDescription;
            item.LookupAlt = Sorting;

            IEditable x = null;
            // The LOOKUP item is saved only when it is savable. Otherwise x stays null and null is
            // returned.
            if (item.IsSavable)
            {
                x = await ((IEditable)item).SaveBOAsync();
            }
            // In batch saving mode the cache is left as it is, so it is not cleared once per saved
            // item.
            if (!Ctx.IsBatchSavingMode)
                HOStatusInfoList.InvalidateCache();

            // Committing the edit and marking the object clean means it no longer reports IsDirty
            // after the LOOKUP save.
            ApplyEdit();
            MarkClean();
            return x;
        }
        #endregion
        #region Other Methods
        /// <summary>
        /// Check if HOStatus exists.
        /// </summary>
        /// <param name="pHOStatus">The pHOStatus.</param>
        public static async Task<bool> ExistsAsync(string pHOStatus)
        {
            return await LOOKUP.ExistsAsync("HOSTATUS", pHOStatus);
        }

        /// <summary>
        /// FB-8157 Copy a object and the only thing needed to be entered is PCode
        /// </summary>
        /// <param name="pHOStatus">The new HOStatus code.</param>
        public async Task<HOStatus> CopyBOAsync(string pHOStatus)
        {
            // The target code must not exist yet.
            if (await ExistsAsync(pHOStatus))
            {
                ExceptionThower.BusinessRuleStop(string.Format(Translate("CreateAlreadyExists"), this.GetType().PhoebusCommandDesc()));
            }

            // The clone keeps Description, ExtDescription and Sorting. DTB is refreshed from the
            // current context and Code is replaced. MarkNew makes a save insert a record rather
            // than update the source, and the rules are rechecked for the new code.
            HOStatus HOStatus = Clone();
            HOStatus.DTB = EntityInfo.GetMasterEntityCode(typeof(HOStatus));
            HOStatus.Code = pHOStatus;
            HOStatus.MarkNew();
            HOStatus.BusinessRules.CheckRules();
            HOStatus.ApplyEdit();

            return HOStatus;
        }
        #endregion
        #region Customized - Create Methods
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // Does not set DTB; only Code comes from the criteria.
            Code = criteria.Code;
            BusinessRules.CheckRules();
        }

        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            /// <summary>
            /// Defaults to an empty string when not assigned.
            /// </summary>
            public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code, "");
            public string Code
            {
                get { return ReadProperty(CodeProperty); }
                set { LoadProperty(CodeProperty, value); }
            }
        }
        #endregion

        #region IDocLink
        /// <summary>
        /// Joins the doc type and code with a hash: doc type X and code A1 give "X#A1".
        /// </summary>
        string IDocLink.GetDocLinkRef() => $"{((IDocLink)this).GetDocType()}#{Code}";
        string IDocLink.GetDocType() => this.GetType().ToClassSchemaName().Leaf();
        #endregion

        #region ISupportLocalStorage
        async Task<ISupportLocalStorage> ISupportLocalStorage.FetchFromLocalStorageAsync(string pObjectId)
        {
            // An unknown id returns a blank new object, as GetHOStatusAsync does.
            return await GetHOStatusAsync(pObjectId);
        }
        async Task ISupportLocalStorage.CopyToLocalStorageAsync()
        {
            // The connection is disposed when the block ends. The LOOKUP object is filled the same
            // way as in save, then performs the local copy itself. Nothing is saved to the main
            // store and no cache is cleared.
            using (JALRATO.Database.SqliteProvider.GetConnection())
            {
                Dictionary<string, string> d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                d.Add("LookupCategory", "HOSTATUS");
                d.Add("Code", Code);
                LOOKUP item = await BOFactory.CreateBOIfNotExistsAsync("JALRATO.BO.LOOKUP", d) as LOOKUP;
                item.Descriptn = Description;
                item.Descriptn1 = ExtDescription;
                item.LookupAlt = Sorting;

                await ((ISupportLocalStorage)item).CopyToLocalStorageAsync();
            }
        }
        /// <summary>
        /// Deletion from local storage does nothing and completes at once.
        /// </summary>
        Task ISupportLocalStorage.DeleteInLocalStorageAsync(string pObjectId) => Task.CompletedTask;
        #endregion
    }//EndOfClass
}//EndOfNamespace
