/*
 * Represents one row of the pbs_CONTRACT_PAYMENT_PLAN table as a CSLA editable business object:
 * each value is stored in a typed smart value (date, period, float, int) but exposed as a string
 * for editing. The static factories check configuration on every call and either go through the
 * REST data portal or through the local CSLA DataPortal. Both paths use the private Criteria,
 * which carries the entity code and the line number. The local path ends in the DataPortal_
 * methods, which run SQL and stored procedures. A parent object uses NewChildCPP, GetChildCPP,
 * Insert, Update and DeleteSelf with a connection it passes in. SaveBOAsync must be used for
 * standalone saves: it checks state, commits edits, saves and then invalidates the CPPInfoList
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

using Csla;
using Csla.Data;

using JALRATO.API;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services.UI;
using JALRATO.SmartData;
using JALRATO.UI;

namespace JALRATO.BO.RE
{

    [Serializable()]
     [PhoebusCommand(Desc = "Contract Payment Plan")]
    [DB(TableName = "pbs_CONTRACT_PAYMENT_PLAN")]
    public class CPP : BusinessBase<CPP>, IEditable, IDocLink, ISupportScripts
    {

        #region SharedProperty

        /// <summary>
        /// Entity code that scopes rows to the current master entity. It is read and written with
        /// ReadProperty/LoadProperty, so changing it skips authorization and rules and never makes
        /// the object dirty.
        /// </summary>
        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);

        internal string DTB
        {
            get { return ReadProperty(DTBProperty); }
            set { LoadProperty(DTBProperty, value); }
        }

        /// <summary>
        /// Row key. It is zero until a line number is parsed from criteria or copied, or until the
        /// insert procedure returns one.
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);

        /// <summary>
        /// Command name sent with every RESTDataPortal call in this class, so it must match what
        /// the API side expects for this object.
        /// </summary>
        public const string APICommand = "pbs_bo_re_cpp";

        [System.ComponentModel.DataObjectField(true, true)]
     [CellInfo(GroupName = "Short Info")]
    public Int32 LineNo
        {
            get { return GetProperty(LineNoProperty); }
            // Private setter: only this class assigns the key, through creation, copy, fetch or
            // insert output. LoadProperty does not mark the object dirty.
            private set { LoadProperty(LineNoProperty, value); }
        }

        public static readonly PropertyInfo<string> ContractIdProperty = RegisterProperty<string>(c => c.ContractId);
        [CellInfo("CTR", CellDataType.Object, GroupName = "Short Info")]
    public string ContractId
        {
            get { return GetProperty(ContractIdProperty); }
            set { SetProperty(ContractIdProperty, value); }
        }

        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
        [CellInfo(GroupName = "Short Info" , Hidden = true)]
    public string Description
        {
            get { return GetProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }

        public static readonly PropertyInfo<string> AnalR0Property = RegisterProperty<string>(c => c.AnalR0);
        public string AnalR0
        {
            get { return GetProperty(AnalR0Property); }
            set { SetProperty(AnalR0Property, value); }
        }


        public static readonly PropertyInfo<string> AnalR1Property = RegisterProperty<string>(c => c.AnalR1);
        public string AnalR1
        {
            get { return GetProperty(AnalR1Property); }
            set { SetProperty(AnalR1Property, value); }
        }


        public static readonly PropertyInfo<string> AnalR2Property = RegisterProperty<string>(c => c.AnalR2);
        public string AnalR2
        {
            get { return GetProperty(AnalR2Property); }
            set { SetProperty(AnalR2Property, value); }
        }


        public static readonly PropertyInfo<string> AnalR3Property = RegisterProperty<string>(c => c.AnalR3);
        public string AnalR3
        {
            get { return GetProperty(AnalR3Property); }
            set { SetProperty(AnalR3Property, value); }
        }


        public static readonly PropertyInfo<string> AnalR4Property = RegisterProperty<string>(c => c.AnalR4);
        public string AnalR4
        {
            get { return GetProperty(AnalR4Property); }
            set { SetProperty(AnalR4Property, value); }
        }


        public static readonly PropertyInfo<string> AnalR5Property = RegisterProperty<string>(c => c.AnalR5);
        public string AnalR5
        {
            get { return GetProperty(AnalR5Property); }
            set { SetProperty(AnalR5Property, value); }
        }


        public static readonly PropertyInfo<string> AnalR6Property = RegisterProperty<string>(c => c.AnalR6);
        public string AnalR6
        {
            get { return GetProperty(AnalR6Property); }
            set { SetProperty(AnalR6Property, value); }
        }


        public static readonly PropertyInfo<string> AnalR7Property = RegisterProperty<string>(c => c.AnalR7);
        public string AnalR7
        {
            get { return GetProperty(AnalR7Property); }
            set { SetProperty(AnalR7Property, value); }
        }


        public static readonly PropertyInfo<string> AnalR8Property = RegisterProperty<string>(c => c.AnalR8);
        public string AnalR8
        {
            get { return GetProperty(AnalR8Property); }
            set { SetProperty(AnalR8Property, value); }
        }


        public static readonly PropertyInfo<string> AnalR9Property = RegisterProperty<string>(c => c.AnalR9);
        public string AnalR9
        {
            get { return GetProperty(AnalR9Property); }
            set { SetProperty(AnalR9Property, value); }
        }


        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        [CellInfo(GroupName = "Short Info" , Hidden = true)]
    public string UpdatedBy
        {
            get { return GetProperty(UpdatedByProperty); }
            set { SetProperty(UpdatedByProperty, value); }
        }


        /// <summary>
        /// Registered with an empty friendly name and a fresh SmartDate default, so Updated has a
        /// value object even before anything is loaded.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, string.Empty, new SmartDate());
        [CellInfo(GroupName = "Short Info" , Hidden = true)]
    public string Updated
        {
            // Display only. Insert and update send today's date and the current user instead of
            // this value or UpdatedBy.
            get { return GetProperty(UpdatedProperty)?.DateViewFormat(); }
            private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
        }

        #endregion SharedProperty

        #region Pt1

        public static readonly PropertyInfo<string> PaymentNoProperty = RegisterProperty<string>(c => c.PaymentNo);
        [CellInfo(GroupName = "Planning")]
    public string PaymentNo
        {
            get { return GetProperty(PaymentNoProperty); }
            set { SetProperty(PaymentNoProperty, value); }
        }


        public static readonly PropertyInfo<SmartDate> PayDateProperty = RegisterProperty<SmartDate>(c => c.PayDate);
        [CellInfo("Calendar", CellDataType.Object, GroupName = "Planning")]
    public string PayDate
        {
            // Shown through DateViewFormat, while BillingFromDate and BillingToDate expose the
            // SmartDate's Text. The two kinds of date field can therefore render differently.
            get { return GetProperty(PayDateProperty)?.DateViewFormat(); }
            set { SetPropertyConvert<SmartDate, string>(PayDateProperty, value); }
        }


        public static readonly PropertyInfo<SmartPeriod> PayPeriodProperty = RegisterProperty<SmartPeriod>(c => c.PayPeriod);
        [CellInfo("Period", CellDataType.Object, GroupName = "Planning")]
    public string PayPeriod
        {
            get { return GetProperty(PayPeriodProperty).PeriodViewFormat(); }
            set { SetPropertyConvert<SmartPeriod, string>(PayPeriodProperty, value); }
        }


        public static readonly PropertyInfo<SmartFloat> TransAmtProperty = RegisterProperty<SmartFloat>(c => c.TransAmt);
        [CellInfo(GroupName = "Planning")]
    public string TransAmt
        {
            // Text is the smart float's own string form. The setter parses the incoming string
            // back into a SmartFloat, so callers set amounts as text.
            get { return GetProperty(TransAmtProperty).Text; }
            set { SetPropertyConvert<SmartFloat, string>(TransAmtProperty, value); }
        }


        public static readonly PropertyInfo<string> CurrencyProperty = RegisterProperty<string>(c => c.Currency);
        [CellInfo("CN", CellDataType.Object, GroupName = "Planning")]
    public string Currency
        {
            get { return GetProperty(CurrencyProperty); }
            set { SetProperty(CurrencyProperty, value); }
        }


        public static readonly PropertyInfo<SmartFloat> ConvRateProperty = RegisterProperty<SmartFloat>(c => c.ConvRate);
        [CellInfo(GroupName = "Planning" , Hidden = true)]
    public string ConvRate
        {
            // Unlike the other amounts, this returns the raw float's default ToString rather than
            // the smart value's Text.
            get { return GetProperty(ConvRateProperty).Float.ToString(); }
            set { SetPropertyConvert<SmartFloat, string>(ConvRateProperty, value); }
        }


        public static readonly PropertyInfo<SmartFloat> AmountProperty = RegisterProperty<SmartFloat>(c => c.Amount);
        [CellInfo(GroupName = "Planning" , Hidden = true)]
    public string Amount
        {
            get { return GetProperty(AmountProperty).Text; }
            set { SetPropertyConvert<SmartFloat, string>(AmountProperty, value); }
        }


        public static readonly PropertyInfo<SmartFloat> MemoAmtProperty = RegisterProperty<SmartFloat>(c => c.MemoAmt);
        [CellInfo(GroupName = "Planning" , Hidden = true)]
    public string MemoAmt
        {
            get { return GetProperty(MemoAmtProperty).Text; }
            set { SetPropertyConvert<SmartFloat, string>(MemoAmtProperty, value); }
        }


        #endregion Pt1

        #region Rental Billing

        public static readonly PropertyInfo<SmartDate> BillingFromDateProperty = RegisterProperty<SmartDate>(c => c.BillingFromDate);
        [CellInfo("Calendar", CellDataType.Object, GroupName = "Rental Billing")]
    public string BillingFromDate
        {
            get { return GetProperty(BillingFromDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(BillingFromDateProperty, value); }
        }


        public static readonly PropertyInfo<SmartDate> BillingToDateProperty = RegisterProperty<SmartDate>(c => c.BillingToDate);
        [CellInfo("Calendar", CellDataType.Object, GroupName = "Rental Billing")]
    public string BillingToDate
        {
            get { return GetProperty(BillingToDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(BillingToDateProperty, value); }
        }


        public static readonly PropertyInfo<SmartFloat> QuantityProperty = RegisterProperty<SmartFloat>(c => c.Quantity);
        [CellInfo(GroupName = "Rental Billing", Tips = "Example : 120 m2")]
    public string Quantity
        {
            get { return GetProperty(QuantityProperty).Text; }
            set { SetPropertyConvert<SmartFloat, string>(QuantityProperty, value); }
        }


        public static readonly PropertyInfo<SmartFloat> UnitPriceProperty = RegisterProperty<SmartFloat>(c => c.UnitPrice);
        [CellInfo(GroupName = "Rental Billing", Tips = "Example 35$/m2 per month")]
    public string UnitPrice
        {
            get { return GetProperty(UnitPriceProperty).Text; }
            set { SetPropertyConvert<SmartFloat, string>(UnitPriceProperty, value); }
        }


        public static readonly PropertyInfo<SmartFloat> BillingValueProperty = RegisterProperty<SmartFloat>(c => c.BillingValue);
        [CellInfo(GroupName = "Rental Billing")]
    public string BillingValue
        {
            get { return GetProperty(BillingValueProperty).Text; }
            set { SetPropertyConvert<SmartFloat, string>(BillingValueProperty, value); }
        }


        public static readonly PropertyInfo<SmartInt32> BillingFreqProperty = RegisterProperty<SmartInt32>(c => c.BillingFreq);
        [CellInfo(GroupName = "Rental Billing", Tips = "Use together with BillingFreqUnit")]
    public string BillingFreq
        {
            // Converted in both directions through the SmartInt32 conversion helpers, so the int
            // stored in the database becomes text only at this boundary.
            get { return GetPropertyConvert<SmartInt32, string>(BillingFreqProperty); }
            set { SetPropertyConvert<SmartInt32, string>(BillingFreqProperty, value); }
        }


        public static readonly PropertyInfo<string> BillingFreqUnitProperty = RegisterProperty<string>(c => c.BillingFreqUnit);
        [CellInfo("PaymtTerms", CellDataType.Object, GroupName = "Rental Billing", Tips = "M-Monthly, ME=MonthEnd, empty = Monthly, Q=quarterly, QE=End of quarter")]
    public string BillingFreqUnit
        {
            get { return GetProperty(BillingFreqUnitProperty); }
            set { SetProperty(BillingFreqUnitProperty, value); }
        }


        public static readonly PropertyInfo<string> ExtDescProperty = RegisterProperty<string>(c => c.ExtDesc);
        [CellInfo(GroupName = "Rental Billing")]
    public string ExtDesc
        {
            get { return GetProperty(ExtDescProperty); }
            set { SetProperty(ExtDescProperty, value); }
        }

        #endregion Rental Billing

        /// <summary>
        /// Shows the line number, so an object not yet inserted shows whatever line number it was
        /// created with, often 0.
        /// </summary>
        public override string ToString()
        {
            return LineNo.ToString();
        }

        string IDocLink.GetDocLinkRef()
        {
            return string.Format("{0}#{1}", ((IDocLink)this).GetDocType(), LineNo);
        }

        string IDocLink.GetDocType()
        {
            // Derived from the runtime type's editable class name, cut to its last segment by
            // Leaf.
            return GetType().ToEditableClassName().Leaf();
        }

        private void AddSharedCommonRules()
        {
        }


        /// <summary>
        /// CSLA calls this once per type to build the rule set. Rules come from the schema field
        /// list rather than from attributes here.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();

            // add validation rules
            foreach (Field iField in ClassSchema<CPP>._fieldList.Values)
            {
                if (iField.Required)
                {
                    BusinessRules.AddRule(new Csla.Rules.CommonRules.Required(FieldManager.GetRegisteredProperty(iField.PropertyName)));
                }
                if (!string.IsNullOrEmpty(iField.RegexPattern))
                {
                    BusinessRules.AddRule(new Csla.Rules.CommonRules.RegExMatch(FieldManager.GetRegisteredProperty(iField.PropertyName), iField.RegexPattern));
                }
            }
            AddSharedCommonRules();
        }


        /// <summary>
        /// Resolved at each factory call, so the criteria always carry the entity code of the
        /// current context.
        /// </summary>
        private static string GetDTB()
        {
            return Ctx.EntityInfo.GetMasterEntityCode(typeof(CPP));
        }


        /// <summary>
        /// Parameterless create, used by every DataPortal.Create&lt;CPP&gt;() in this class. It
        /// sets only DTB, so other properties keep their registered defaults and no rules run.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
            DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(CPP));
        }


        /// <summary>
        /// The criteria-bearing local create reaches DataPortal_Create(Criteria), which blanks
        /// every field and checks rules.
        /// </summary>
        public static async System.Threading.Tasks.Task<CPP> NewCPPAsync(string pLineNo)
        {
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(CPP)))
            {
                return await APIDataPortalCreateAsync(new Criteria() { DB = GetDTB(), LineNo = pLineNo });
            }
            else
            {
                return await DataPortal.CreateAsync<CPP>(new Criteria() { DB = GetDTB(), LineNo = pLineNo });
            }
        }


        /// <summary>
        /// The API path returns null when the server sends no data. The local path runs
        /// DataPortal_Fetch.
        /// </summary>
        public static async System.Threading.Tasks.Task<CPP> GetCPPAsync(string pLineNo)
        {
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(CPP)))
            {
                return await APIDataPortalFetchAsync(new Criteria() { DB = GetDTB(), LineNo = pLineNo });
            }
            else
            {
                return await DataPortal.FetchAsync<CPP>(new Criteria() { DB = GetDTB(), LineNo = pLineNo });
            }
        }


        /// <summary>
        /// The API path returns the server's filter string, or empty when there is no response. The
        /// local path always returns the input line number, however many rows were deleted.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> DeleteCPPAsync(string pLineNo)
        {
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(CPP)))
            {
                return await APIDataPortalDeleteAsync(new Criteria() { DB = GetDTB(), LineNo = pLineNo });
            }
            else
            {
                await DataPortal.DeleteAsync<CPP>(new Criteria() { DB = GetDTB(), LineNo = pLineNo });
            }
            return pLineNo;
        }


        public static async System.Threading.Tasks.Task<bool> ExistsAsync(string pLineNo)
        {
            // A line number that parses to zero or below returns false without any query.
            int lLineNo = pLineNo.ToInteger();
            if (lLineNo <= 0)
            {
                return false;
            }

            // Filters by both DTB and LINE_NO. For example, "15" under entity code E counts rows
            // with DTB='E' AND LINE_NO = 15, and any count above zero means the row exists.
            string lSQL = string.Format("SELECT COUNT(*) FROM pbs_CONTRACT_PAYMENT_PLAN WHERE DTB='{0}' AND LINE_NO = {1}"
                                                , Ctx.EntityInfo.GetMasterEntityCode(typeof(CPP)), lLineNo);

            if (Ctx.AppConfig.UseAPIDataPortal(typeof(CPP)))
            {
                return await RESTDataPortal.GetScalarIntegerAsync(lSQL) > 0;
            }
            else
            {
                return await SQLCommander.GetScalarIntegerAsync(lSQL, string.Empty) > 0;
            }
        }


        public async Task<IEditable> SaveBOAsync()
        {
            // Saving is refused when there are no changes, and again when broken rules or another
            // state make the object unsavable.
            if (!IsDirty) JALRATO.Helper.Exceptions.ExceptionThower.WarningAndStop(JALRATO.Helper.ResStrConst.NotDirty(this));
            if (!IsSavable) JALRATO.Helper.Exceptions.ExceptionThower.WarningAndStop(JALRATO.Helper.ResStrConst.NotSavable(this));

            // Commits any open BeginEdit level, so the saved state includes in-progress edits.
            ApplyEdit();

            // Callers should continue with the returned instance. Both branches can hand back a
            // different object from this one.
            CPP lResult = this;
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(CPP)))
            {
                // The API branch rebuilds the object from the server response. If the response has
                // no data, it returns this object unchanged.
                lResult = await APIDataPortalPostAsync(this);
            }
            else
            {
                // CSLA save, which runs DataPortal_Insert when the object is new and
                // DataPortal_Update when it is old.
                lResult = await SaveAsync();
            }

            // In batch saving mode the cache is left alone, so cached lists may show old data
            // until something else invalidates them.
            if (!JALRATO.Ctx.IsBatchSavingMode)
            {
                CPPInfoList.InvalidateCache();
            }

            return lResult;
        }


        /// <summary>
        /// Copies run synchronously and are wrapped in a completed task.
        /// </summary>
        public Task<CPP> CopyBOAsync(string pLineNo)
        {
            // Clone is a deep copy. The copy then gets the current entity code and the requested
            // line number.
            CPP lCopy = Clone();
            lCopy.DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(CPP));
            lCopy.LineNo = pLineNo.ToInteger();
            // MarkNew makes the next save insert a row instead of updating the source row.
            lCopy.MarkNew();
            // Rules are checked again so the copy's broken-rule state matches its values before
            // edits are committed.
            lCopy.BusinessRules.CheckRules();
            lCopy.ApplyEdit();
            return Task.FromResult(lCopy);
        }


        private async static Task<CPP> APIDataPortalCreateAsync(Criteria criteria)
        {
            // A local default object is made first, so a null or empty response still gives a
            // usable new object.
            CPP ret = DataPortal.Create<CPP>();

            // No body is sent; only the criteria filter goes to the server.
            var lResult = await RESTDataPortal.CreateAsync(APICommand, criteria.GetFilter(), null);
            if (lResult != null && lResult.Data != null)
            {
                ret = Fetch(lResult.Data);
            }
            // Marked new in both branches so the first save inserts. Data mapped from the server
            // also passes through setters and leaves the object dirty.
            ret.MarkNew();
            return ret;
        }


        private async static Task<CPP> APIDataPortalFetchAsync(Criteria criteria)
        {
            // Only the line number travels in the filter (see GetFilter).
            var lResult = await RESTDataPortal.FetchAsync<APIBOReader>(APICommand, criteria.GetFilter(), null);
            if (lResult != null && lResult.Data != null)
            {
                CPP ret = Fetch(lResult.Data);
                // MarkOld clears both the new and dirty flags that mapping left set, so the next
                // save updates.
                ret.MarkOld();
                return ret;
            }
            return null;
        }


        /// <summary>
        /// Builds a fresh object and copies dictionary entries onto matching properties through
        /// their string setters.
        /// </summary>
        private static CPP Fetch(System.Collections.Generic.Dictionary<string, Object> pDic)
        {
            CPP ret = DataPortal.Create<CPP>();
            // The third argument makes Map skip keys that have no matching property instead of
            // failing on them.
            Csla.Data.DataMapper.Map(pDic, ret, true);
            return ret;
        }

        private async static Task<CPP> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO)
        {
            APIBOReader lResult = await RESTDataPortal.SaveAsync(APICommand, pBO);
            if (lResult != null && lResult.Data != null)
            {
                CPP ret = Fetch(lResult.Data);
                ret.MarkOld();
                // The server's message is shown only when data came back.
                AlertService.Alert(lResult.Message);
                return ret;
            }
            // With no data, the caller gets the original object, whose new and dirty state is
            // unchanged.
            return pBO as CPP;
        }


        private async static Task<string> APIDataPortalDeleteAsync(Criteria criteria)
        {
            APIDataReader lResult = await RESTDataPortal.DeleteAsync(APICommand, criteria.GetFilter());

            if (lResult != null)
            {
                AlertService.Alert(lResult.Message);
                // Reports what was deleted as the filter's parameter string, which holds only the
                // line number.
                return criteria.GetFilter().ToParametersString();
            }

            return string.Empty;
        }

        #region Criteria

        /// <summary>
        /// Carries the line number for create, fetch and delete. The DB value comes from the base
        /// type and is set by each factory.
        /// </summary>
        [Serializable()]
        private class Criteria : CRB<Criteria>
        {

            public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);

            /// <summary>
            /// Stored as an int but exposed as a string, so text such as "42" is parsed on set and
            /// comes back in canonical int form.
            /// </summary>
            public string LineNo
            {
                get { return ReadProperty(LineNoProperty).ToString(); }
                set { LoadProperty(LineNoProperty, value.ToInteger()); }
            }

            internal Dictionary<string, string> GetFilter()
            {
                // Case-insensitive keys. Only LineNo is sent, so the DB value is not part of the
                // REST filter.
                return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    { "LineNo", LineNo.ToString()}
                };
            }

            public override string ToString() { return LineNo.ToString(); }

        }

        #endregion Criteria

        #region DataPortal_xxx

        /// <summary>
        /// Runs on the caller's side because of RunLocal, so creating a new object needs no
        /// database trip.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // Bypassing property checks lets every field be blanked without authorization checks,
            // rule runs or change notifications per assignment.
            using (BypassPropertyChecks)
            {
                DTB = criteria.DB;
                // The criteria's line number text is parsed again to an int.
                LineNo = criteria.LineNo.ToInteger();
                ContractId = string.Empty;
                Description = string.Empty;
                AnalR0 = string.Empty;
                AnalR1 = string.Empty;
                AnalR2 = string.Empty;
                AnalR3 = string.Empty;
                AnalR4 = string.Empty;
                AnalR5 = string.Empty;
                AnalR6 = string.Empty;
                AnalR7 = string.Empty;
                AnalR8 = string.Empty;
                AnalR9 = string.Empty;
                UpdatedBy = string.Empty;
                // Passes through the private converting setter. The empty string becomes whatever
                // blank value SmartDate gives.
                Updated = string.Empty;
                PaymentNo = string.Empty;
                PayDate = string.Empty;
                PayPeriod = string.Empty;
                TransAmt = string.Empty;
                Currency = string.Empty;
                ConvRate = string.Empty;
                Amount = string.Empty;
                MemoAmt = string.Empty;
                BillingFromDate = string.Empty;
                BillingToDate = string.Empty;
                Quantity = string.Empty;
                UnitPrice = string.Empty;
                BillingValue = string.Empty;
                BillingFreq = string.Empty;
                BillingFreqUnit = string.Empty;
                ExtDesc = string.Empty;
            }
            // One rule pass after all fields are blank, so Required rules mark empty fields at
            // once.
            BusinessRules.CheckRules();
        }

        private void DataPortal_Fetch(Criteria criteria)
        {
            // DTB is taken from the criteria because the row query below filters only by line
            // number.
            DTB = criteria.DB;

            using (IDbConnection cn = ConnectionFactory.GetDBConnection())
            {
                ExecuteFetch(cn, criteria);
            }
        }


        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (IDbCommand cm = cn.CreateSQLCommand())
            {
                // Columns are read by name later, so SELECT * does not depend on column order.
                cm.SetDBCommand(System.Data.CommandType.Text, "SELECT * FROM pbs_CONTRACT_PAYMENT_PLAN WHERE LINE_NO = " + criteria.LineNo);

                using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // If no row matches, nothing is loaded and the object keeps its default values
                    // apart from DTB.
                    FetchObject(dr);
                }
            }
        }


        private void FetchObject(SafeDataReader dr)
        {
            // Calls Read itself, so only the next row of the reader is loaded. Callers must not
            // advance to the row beforehand.
            if (dr.Read())
            {
                // Loading uses LoadProperty inside the bypass block so fetched values neither mark
                // the object dirty nor run rules.
                using (BypassPropertyChecks)
                {
                    LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));                   //LineNo               
                    // SafeDataReader turns database nulls into empty or zero values. TrimEnd
                    // removes trailing padding from fixed-width character columns.
                    LoadProperty(ContractIdProperty, dr.GetString("CONTRACT_ID").TrimEnd());        //ContractId               
                    LoadProperty(DescriptionProperty, dr.GetString("DESCRIPTION").TrimEnd());        //Description               
                    LoadProperty(AnalR0Property, dr.GetString("ANAL_R0").TrimEnd());        //AnalR0               
                    LoadProperty(AnalR1Property, dr.GetString("ANAL_R1").TrimEnd());        //AnalR1               
                    LoadProperty(AnalR2Property, dr.GetString("ANAL_R2").TrimEnd());        //AnalR2               
                    LoadProperty(AnalR3Property, dr.GetString("ANAL_R3").TrimEnd());        //AnalR3
                    LoadProperty(AnalR4Property, dr.GetString("ANAL_R4").TrimEnd());        //AnalR4               
                    LoadProperty(AnalR5Property, dr.GetString("ANAL_R5").TrimEnd());        //AnalR5               
                    LoadProperty(AnalR6Property, dr.GetString("ANAL_R6").TrimEnd());        //AnalR6               
                    LoadProperty(AnalR7Property, dr.GetString("ANAL_R7").TrimEnd());        //AnalR7               
                    LoadProperty(AnalR8Property, dr.GetString("ANAL_R8").TrimEnd());        //AnalR8               
                    LoadProperty(AnalR9Property, dr.GetString("ANAL_R9").TrimEnd());        //AnalR9               
                    LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());      //UpdatedBy               
                    // Dates and periods are stored as integers and converted into
                    // SmartDate/SmartPeriod on load. Writes convert them back to int.
                    LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));             //Updated               
                    LoadProperty(PaymentNoProperty, dr.GetString("PAYMENT_NO").TrimEnd());      //PaymentNo               
                    LoadPropertyConvert<SmartDate, int>(PayDateProperty, dr.GetInt32("PAY_DATE"));             //PayDate               
                    LoadPropertyConvert<SmartPeriod, int>(PayPeriodProperty, dr.GetInt32("PAY_PERIOD"));           //PayPeriod               
                    // Decimal columns become SmartFloat values. Writes convert them back to
                    // decimal.
                    LoadPropertyConvert<SmartFloat, decimal>(TransAmtProperty, dr.GetDecimal("TRANS_AMT"));         //TransAmt               
                    LoadProperty(CurrencyProperty, dr.GetString("CURRENCY").TrimEnd());      //Currency               
                    LoadPropertyConvert<SmartFloat, decimal>(ConvRateProperty, dr.GetDecimal("CONV_RATE"));         //ConvRate               
                    LoadPropertyConvert<SmartFloat, decimal>(AmountProperty, dr.GetDecimal("AMOUNT"));          //Amount               
                    LoadPropertyConvert<SmartFloat, decimal>(MemoAmtProperty, dr.GetDecimal("MEMO_AMT"));         //MemoAmt               
                    LoadPropertyConvert<SmartDate, int>(BillingFromDateProperty, dr.GetInt32("BILLING_FROM_DATE"));           //BillingFromDate               
                    LoadPropertyConvert<SmartDate, int>(BillingToDateProperty, dr.GetInt32("BILLING_TO_DATE"));             //BillingToDate               
                    LoadPropertyConvert<SmartFloat, decimal>(QuantityProperty, dr.GetDecimal("QUANTITY"));              //Quantity               
                    LoadPropertyConvert<SmartFloat, decimal>(UnitPriceProperty, dr.GetDecimal("UNIT_PRICE"));             //UnitPrice               
                    LoadPropertyConvert<SmartFloat, decimal>(BillingValueProperty, dr.GetDecimal("BILLING_VALUE"));           //BillingValue               
                    LoadPropertyConvert<SmartInt32, int>(BillingFreqProperty, dr.GetInt32("BILLING_FREQ"));               //BillingFreq               
                    LoadProperty(BillingFreqUnitProperty, dr.GetString("BILLING_FREQ_UNIT").TrimEnd());  //BillingFreqUnit               
                    LoadProperty(ExtDescProperty, dr.GetString("EXT_DESC").TrimEnd());      //ExtDesc
                }
            }
        }

        /// <summary>
        /// CSLA calls this on save when IsNew is set. It opens and disposes its own connection.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection())
            {
                ExecuteInsert(cn);
            }
        }


        private void ExecuteInsert(IDbConnection cn)
        {
            using (IDbCommand cm = cn.CreateSQLCommand())
            {
                cm.SetDBCommand(System.Data.CommandType.StoredProcedure, "pbs_CPP_Insert1");

                // Declared as output so the insert procedure can assign the key. The current value
                // is sent along but not relied on.
                cm.Parameters.AddWithValue("@LINE_NO", LineNo, ParameterDirection.Output);
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
                // Read only after ExecuteNonQuery, when the output value is filled. For example, a
                // new object with LineNo 0 whose procedure returns 57 ends with LineNo 57.
                LineNo = cm.GetReturnIdAsInteger("@LINE_NO");
            }
        }


        /// <summary>
        /// Shared by insert and update, so both procedures must accept these same parameter names.
        /// ReadProperty skips read authorization.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@DTB", DTB);
            cm.Parameters.AddWithValue("@CONTRACT_ID", ReadProperty(ContractIdProperty));
            cm.Parameters.AddWithValue("@DESCRIPTION", ReadProperty(DescriptionProperty));
            cm.Parameters.AddWithValue("@ANAL_R0", ReadProperty(AnalR0Property));
            cm.Parameters.AddWithValue("@ANAL_R1", ReadProperty(AnalR1Property));
            cm.Parameters.AddWithValue("@ANAL_R2", ReadProperty(AnalR2Property));
            cm.Parameters.AddWithValue("@ANAL_R3", ReadProperty(AnalR3Property));
            cm.Parameters.AddWithValue("@ANAL_R4", ReadProperty(AnalR4Property));
            cm.Parameters.AddWithValue("@ANAL_R5", ReadProperty(AnalR5Property));
            cm.Parameters.AddWithValue("@ANAL_R6", ReadProperty(AnalR6Property));
            cm.Parameters.AddWithValue("@ANAL_R7", ReadProperty(AnalR7Property));
            cm.Parameters.AddWithValue("@ANAL_R8", ReadProperty(AnalR8Property));
            cm.Parameters.AddWithValue("@ANAL_R9", ReadProperty(AnalR9Property));
            // Audit values come from the current user and today's date, not from UpdatedBy and
            // Updated.
            cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            cm.Parameters.AddWithValue("@PAYMENT_NO", ReadProperty(PaymentNoProperty));
            // Converting reads turn each smart value into the int or decimal that the columns
            // hold.
            cm.Parameters.AddWithValue("@PAY_DATE", ReadPropertyConvert<SmartDate, int>(PayDateProperty));
            cm.Parameters.AddWithValue("@PAY_PERIOD", ReadPropertyConvert<SmartPeriod, int>(PayPeriodProperty));
            cm.Parameters.AddWithValue("@TRANS_AMT", ReadPropertyConvert<SmartFloat, decimal>(TransAmtProperty));
            cm.Parameters.AddWithValue("@CURRENCY", ReadProperty(CurrencyProperty));
            cm.Parameters.AddWithValue("@CONV_RATE", ReadPropertyConvert<SmartFloat, decimal>(ConvRateProperty));
            cm.Parameters.AddWithValue("@AMOUNT", ReadPropertyConvert<SmartFloat, decimal>(AmountProperty));
            cm.Parameters.AddWithValue("@MEMO_AMT", ReadPropertyConvert<SmartFloat, decimal>(MemoAmtProperty));
            cm.Parameters.AddWithValue("@BILLING_FROM_DATE", ReadPropertyConvert<SmartDate, int>(BillingFromDateProperty));
            cm.Parameters.AddWithValue("@BILLING_TO_DATE", ReadPropertyConvert<SmartDate, int>(BillingToDateProperty));
            cm.Parameters.AddWithValue("@QUANTITY", ReadPropertyConvert<SmartFloat, decimal>(QuantityProperty));
            cm.Parameters.AddWithValue("@UNIT_PRICE", ReadPropertyConvert<SmartFloat, decimal>(UnitPriceProperty));
            cm.Parameters.AddWithValue("@BILLING_VALUE", ReadPropertyConvert<SmartFloat, decimal>(BillingValueProperty));
            cm.Parameters.AddWithValue("@BILLING_FREQ", ReadPropertyConvert<SmartInt32, int>(BillingFreqProperty));
            cm.Parameters.AddWithValue("@BILLING_FREQ_UNIT", ReadProperty(BillingFreqUnitProperty));
            cm.Parameters.AddWithValue("@EXT_DESC", ReadProperty(ExtDescProperty));
        }

        /// <summary>
        /// CSLA calls this on save when the object is old and dirty.
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection())
            {
                ExecuteUpdate(cn);
            }
        }

        private void ExecuteUpdate(IDbConnection cn)
        {
            using (IDbCommand cm = cn.CreateSQLCommand())
            {
                cm.SetDBCommand(System.Data.CommandType.StoredProcedure, "pbs_CPP_Update1");
                // The key is an input here and selects the row that the update procedure changes.
                cm.Parameters.AddWithValue("@LINE_NO", LineNo);

                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
            }

        }

        private void DataPortal_Delete(Criteria criteria)
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection())
            {
                using (IDbCommand cm = cn.CreateSQLCommand())
                {
                    // Deletes by line number alone. The DB value in the criteria is not used.
                    cm.CommandText = "DELETE FROM pbs_CONTRACT_PAYMENT_PLAN WHERE LINE_NO = " + criteria.LineNo + " ";
                    cm.ExecuteNonQuery();
                }
            }
        }


        #endregion DataPortal_xxx

        #region "Scripts"

        /// <summary>
        /// Builds the ribbon button descriptor for the RentalFeePlan script. The step refers to its
        /// target by method name, so renaming that method breaks the button.
        /// </summary>
        private JALRATO.UI.UITasks RentalFeePlan_Imp()
        {
            UITasks lTasks = new UITasks(this)
            {
                IconName = "Scheduling/Calendar",
                CaptionKey = "Rental Plan",
                ButtonLocation = JALRATO.UI.ScriptButtonLocation.RibbonHome,
            };
            // The string must match the method name exactly, because the step calls it by name.
            lTasks.AddCallMethod((int)UITasks.ScriptStepTypes.CallMethod, "RentalFeePlan");
            return lTasks;
        }

        private void RentalFeePlan()
        {
        }

        /// <summary>
        /// Keys are case-insensitive. A new dictionary and new task objects are built on every
        /// call.
        /// </summary>
        Dictionary<string, UITasks> ISupportScripts.GetScriptDictionary()
        {
            return new Dictionary<string, UITasks>(StringComparer.OrdinalIgnoreCase)
            {
                {"RentalFeePlan", RentalFeePlan_Imp() }
            };
        }


        #endregion scripts

        /// <summary>
        /// Lets same-assembly code, such as a parent collection, run a rule pass on a child.
        /// </summary>
        internal void CheckRules()
        {
            BusinessRules.CheckRules();
        }


        #region various factory of child objects

        /// <summary>
        /// The parameterless Create sets only DTB, so fields are not blanked as in
        /// DataPortal_Create.
        /// </summary>
        internal static CPP NewChildCPP(CTR parentCTR)
        {
            CPP newChildCPP = DataPortal.Create<CPP>();
            // Set through SetProperty, so the child is dirty at once and its first Insert call
            // writes it.
            newChildCPP.ContractId = parentCTR.ContractId;
            // Marked as a child so the parent saves it through Insert/Update/DeleteSelf instead of
            // the data portal.
            newChildCPP.MarkAsChild();
            return newChildCPP;
        }

        internal static CPP GetChildCPP(SafeDataReader dr, bool SuppressValidation)
        {
            CPP childCPP = DataPortal.Create<CPP>();
            // Each call reads one row forward. When no row is left, the child stays with default
            // values.
            childCPP.FetchObject(dr);
            childCPP.MarkAsChild();
            // Fetched children are old and clean, so Update skips them until they are edited.
            childCPP.MarkOld();
            return childCPP;
        }

        internal void DeleteSelf(IDbConnection cn)
        {
            // A new child was never written, so there is no row to delete.
            if (IsNew) { return; }

            using (IDbCommand cm = cn.CreateSQLCommand())
            {
                // Runs on the caller's connection, which the caller opens and owns along with any
                // transaction it has.
                cm.CommandText = String.Format("DELETE FROM pbs_CONTRACT_PAYMENT_PLAN WHERE LINE_NO = {0} ", LineNo);
                cm.ExecuteNonQuery();
            }
        }

        internal void Insert(IDbConnection cn)
        {
            // A clean child is skipped. After a write, MarkOld clears the flags so a repeat call
            // does nothing.
            if (!IsDirty) { return; }
            ExecuteInsert(cn);
            MarkOld();
        }

        internal void Update(IDbConnection cn)
        {
            // Same dirty check as Insert. A successful update leaves the child old and clean.
            if (!IsDirty) { return; }
            ExecuteUpdate(cn);
            MarkOld();
        }

        #endregion

    }
}
