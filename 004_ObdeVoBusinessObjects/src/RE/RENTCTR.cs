/*
 * Defines a rental contract as an editable CSLA business object keyed by ContractId. Most fields
 * are strings on the surface even when stored as SmartDate, SmartInt32 or SmartFloat, so the UI
 * reads and writes text while the data code converts to integers and decimals. Each static factory
 * decides per call, from the app config, between the REST portal and the local data portal. Both
 * paths carry a private Criteria holding the master entity code and the key. SaveBOAsync guards a
 * save with dirty, savable and duplicate checks, then clears the cached contract list. Validation
 * rules are built from the class schema's field list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Data;

using Csla;
using Csla.Serialization;
using Csla.Data;
using Microsoft.Data.Sqlite;

using JALRATO.CORE;
using JALRATO.Interfaces;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.Database;
using JALRATO.API;
using JALRATO.SmartData;

namespace JALRATO.BO.RE
{
    [PhoebusCommand(Desc = "Rental Contract")]
    [DB(TableName = "pbs_RE_RENTCTR_XXX")]
    [Serializable]
    public partial class RENTCTR : EBO<RENTCTR>, IEditable , IDocLink
    {
           /// <summary>
           /// Passed as the command to every REST portal call made for this type.
           /// </summary>
           public const string APICommand = "pbs_bo_re_rentctr";

        #region StaticColumns

        /// <summary>
        /// Database code that picks the physical tables; code "ABC", for example, means
        /// pbs_RE_RENTCTR_ABC. It defaults to an empty string and is set by both create paths, by
        /// fetch and by copy.
        /// </summary>
        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);
        /// <summary>
        /// Internal, and loaded without rule checks or dirty tracking, so changing it alone never
        /// makes the contract dirty.
        /// </summary>
        internal string DTB
        {
            get { return ReadProperty<string>(DTBProperty); }
            set { LoadProperty<string>(DTBProperty, value); }
        }

        #endregion

        #region BusinessProperties


        /// <summary>
        /// The key. Fetch, delete and the existence check all match on it, and its private setter
        /// keeps code outside this class from changing it.
        /// </summary>
        public static readonly PropertyInfo<string> ContractIdProperty = RegisterProperty<string>(c => c.ContractId);
        /// <summary>
        /// Flags ContractId as the primary key to data-binding components.
        /// </summary>
        [DataObjectField(true, false)]
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Contract Info")]
        [JALRATO.Helper.Rule(Required = true)]
        public string ContractId
        {
            get { return GetProperty(ContractIdProperty); }
            private set { LoadProperty(ContractIdProperty, value); }
        }

        /// <summary>
        /// Refers to an earlier contract; its lookup source names this same business class, so the
        /// value is picked from other contracts.
        /// </summary>
        public static readonly PropertyInfo<string> OriginalContractIdProperty = RegisterProperty<string>(c => c.OriginalContractId);
        [JALRATO.CORE.Annotation.CellInfo(LookUpDataSource: "pbs.BO.RE.RENTCTR", GroupName = "Contract Info")]
        public string OriginalContractId
        {
            get { return GetProperty(OriginalContractIdProperty); }
            set { SetProperty(OriginalContractIdProperty, value); }
        }

        public static readonly PropertyInfo<string> TitleProperty = RegisterProperty<string>(c => c.Title);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Contract Info")]
        public string Title
        {
            get { return GetProperty(TitleProperty); }
            set { SetProperty(TitleProperty, value); }
        }

        public static readonly PropertyInfo<string> ContractTypeProperty = RegisterProperty<string>(c => c.ContractType);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Contract Info")]
        public string ContractType
        {
            get { return GetProperty(ContractTypeProperty); }
            set { SetProperty(ContractTypeProperty, value); }
        }
        
        /// <summary>
        /// ClientId carries the Required rule attribute. ContractId, ContrDate, StartDate, EndDate
        /// and FeeDate carry it too.
        /// </summary>
        public static readonly PropertyInfo<string> ClientIdProperty = RegisterProperty<string>(c => c.ClientId);
        [JALRATO.CORE.Annotation.CellInfo(LookUpDataSource: "CUS", GroupName = "Customer Info")]
        [JALRATO.Helper.Rule(Required = true)]
        public string ClientId
        {
            get { return GetProperty(ClientIdProperty); }
            set { SetProperty(ClientIdProperty, value); }
        }

        public static readonly PropertyInfo<string> PropertyIdProperty = RegisterProperty<string>(c => c.PropertyId);
        [JALRATO.CORE.Annotation.CellInfo(LookUpDataSource: "PRO", GroupName = "Customer Info")]
        public string PropertyId
        {
            get { return GetProperty(PropertyIdProperty); }
            set { SetProperty(PropertyIdProperty, value); }
        }

        public static readonly PropertyInfo<string> EmplCodeProperty = RegisterProperty<string>(c => c.EmplCode);
        [JALRATO.CORE.Annotation.CellInfo(LookUpDataSource: "EMP", GroupName = "Customer Info")]
        public string EmplCode
        {
            get { return GetProperty(EmplCodeProperty); }
            set { SetProperty(EmplCodeProperty, value); }
        }

        public static readonly PropertyInfo<string> SignedByProperty = RegisterProperty<string>(c => c.SignedBy);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Contract Info")]
        public string SignedBy
        {
            get { return GetProperty(SignedByProperty); }
            set { SetProperty(SignedByProperty, value); }
        }

        public static readonly PropertyInfo<string> DagProperty = RegisterProperty<string>(c => c.Dag);
        [JALRATO.CORE.Annotation.CellInfo(LookUpDataSource: "DA", GroupName = "Customer Info")]
        public string Dag
        {
            get { return GetProperty(DagProperty); }
            set { SetProperty(DagProperty, value); }
        }

        /// <summary>
        /// The stored value is a SmartDate, but the property is a string. The getter returns its
        /// Text, and the setter parses text through SetPropertyConvert, which runs the rules and
        /// marks the object dirty like SetProperty.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ContrDateProperty = RegisterProperty<SmartDate>(c => c.ContrDate);
        [JALRATO.CORE.Annotation.CellInfo("Calendar", GroupName = "Contract Info")]
        [JALRATO.Helper.Rule(Required = true)]
        public string ContrDate
        {
            get { return GetProperty(ContrDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(ContrDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> StartDateProperty = RegisterProperty<SmartDate>(c => c.StartDate);
        [JALRATO.CORE.Annotation.CellInfo("Calendar", GroupName = "Contract Info")]
        [JALRATO.Helper.Rule(Required = true)]
        public string StartDate
        {
            get { return GetProperty(StartDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(StartDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> EndDateProperty = RegisterProperty<SmartDate>(c => c.EndDate);
        [JALRATO.CORE.Annotation.CellInfo("Calendar", GroupName = "Contract Info")]
        [JALRATO.Helper.Rule(Required = true)]
        public string EndDate
        {
            get { return GetProperty(EndDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(EndDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> AnnualRevDateProperty = RegisterProperty<SmartDate>(c => c.AnnualRevDate);
        [JALRATO.CORE.Annotation.CellInfo("Calendar", GroupName = "Contract Info")]
        public string AnnualRevDate
        {
            get { return GetProperty(AnnualRevDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(AnnualRevDateProperty, value); }
        }

        /// <summary>
        /// Unlike the date properties, the getter formats the wrapped integer with ToString rather
        /// than returning the Smart value's Text.
        /// </summary>
        public static readonly PropertyInfo<SmartInt32> NotifyDaysProperty = RegisterProperty<SmartInt32>(c => c.NotifyDays);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Contract Info")]
        public string NotifyDays
        {
            get { return GetProperty(NotifyDaysProperty).Int.ToString(); }
            set { SetPropertyConvert<SmartInt32, string>(NotifyDaysProperty, value); }
        }

        #region Fee Info

        /// <summary>
        /// The getter formats the wrapped float with ToBusinessAmountStr. DepositAmount and
        /// PriceCorrection return Text instead.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> UnitPriceProperty = RegisterProperty<SmartFloat>(c => c.UnitPrice);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Fee Info")]
        public string UnitPrice
        {
            get { return GetProperty(UnitPriceProperty).Float.ToBusinessAmountStr(); }
            set { SetPropertyConvert<SmartFloat, string>(UnitPriceProperty, value); }
        }

        public static readonly PropertyInfo<string> TaxRateProperty = RegisterProperty<string>(c => c.TaxRate);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Fee Info")]
        public string TaxRate
        {
            get { return GetProperty(TaxRateProperty); }
            set { SetProperty(TaxRateProperty, value); }
        }

        public static readonly PropertyInfo<string> ConvCodeProperty = RegisterProperty<string>(c => c.ConvCode);
        [JALRATO.CORE.Annotation.CellInfo(LookUpDataSource: "CN", GroupName = "Fee Info")]
        public string ConvCode
        {
            get { return GetProperty(ConvCodeProperty); }
            set { SetProperty(ConvCodeProperty, value); }
        }

        public static readonly PropertyInfo<string> PaymtTermsProperty = RegisterProperty<string>(c => c.PaymtTerms);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Fee Info")]
        public string PaymtTerms
        {
            get { return GetProperty(PaymtTermsProperty); }
            set { SetProperty(PaymtTermsProperty, value); }
        }

        public static readonly PropertyInfo<string> PaymtDescProperty = RegisterProperty<string>(c => c.PaymtDesc);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Fee Info")]
        public string PaymtDesc
        {
            get { return GetProperty(PaymtDescProperty); }
            set { SetProperty(PaymtDescProperty, value); }
        }

        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
        [JALRATO.CORE.Annotation.CellInfo(LookUpDataSource: "Suspend", GroupName = "Contract Info")]
        public string Status
        {
            get { return GetProperty(StatusProperty); }
            set { SetProperty(StatusProperty, value); }
        }

        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
        [JALRATO.CORE.Annotation.CellInfo(ControlType = CtrlType.MemoExEdit, GroupName = "Contract Info")]
        public string Notes
        {
            get { return GetProperty(NotesProperty); }
            set { SetProperty(NotesProperty, value); }
        }

        public static readonly PropertyInfo<string> InterestProfileProperty = RegisterProperty<string>(c => c.InterestProfile);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Fee Info")]
        public string InterestProfile
        {
            get { return GetProperty(InterestProfileProperty); }
            set { SetProperty(InterestProfileProperty, value); }
        }

        /// <summary>
        /// Required, and named in the tips of PriceCorrectionStartDate and FocStartDate as the date
        /// to use when those are empty.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> FeeDateProperty = RegisterProperty<SmartDate>(c => c.FeeDate);
        [JALRATO.CORE.Annotation.CellInfo("Calendar", GroupName = "Fee Info")]
        [JALRATO.Helper.Rule(Required = true)]
        public string FeeDate
        {
            get { return GetProperty(FeeDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(FeeDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartFloat> DepositAmountProperty = RegisterProperty<SmartFloat>(c => c.DepositAmount);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Fee Info")]
        public string DepositAmount
        {
            get { return GetProperty(DepositAmountProperty).Text; }
            set { SetPropertyConvert<SmartFloat, string>(DepositAmountProperty, value); }
        }

        public static readonly PropertyInfo<string> RentalPurposeProperty = RegisterProperty<string>(c => c.RentalPurpose);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Fee Info")]
        public string RentalPurpose
        {
            get { return GetProperty(RentalPurposeProperty); }
            set { SetProperty(RentalPurposeProperty, value); }
        }

        public static readonly PropertyInfo<string> FirstBillingProperty = RegisterProperty<string>(c => c.FirstBilling);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Fee Info", Tips ="Number of months which the leasor charge the leasee for the first billing period")]
        public string FirstBilling
        {
            get { return GetProperty(FirstBillingProperty); }
            set { SetProperty(FirstBillingProperty, value); }
        }

        public static readonly PropertyInfo<string> BillingFreqProperty = RegisterProperty<string>(c => c.BillingFreq);
        [JALRATO.CORE.Annotation.CellInfo("Cron", GroupName = "Fee Info", Tips = "Enter the frequency expression, which defines how frequently the fee is charged by the leasor")]
        public string BillingFreq
        {
            get { return GetProperty(BillingFreqProperty); }
            set { SetProperty(BillingFreqProperty, value); }
        }

        public static readonly PropertyInfo<SmartFloat> PriceCorrectionProperty = RegisterProperty<SmartFloat>(c => c.PriceCorrection);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Fee Info", Tips = "Enter the percent of raising or decreasing the unit price will changed")]
        public string PriceCorrection
        {
            get { return GetProperty(PriceCorrectionProperty).Text; }
            set { SetPropertyConvert<SmartFloat, string>(PriceCorrectionProperty, value); }
        }

        public static readonly PropertyInfo<string> CorrectionFreqProperty = RegisterProperty<string>(c => c.CorrectionFreq);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Fee Info", Tips = "Enter the frequency expression, which defines how frequently the leasor correct the renting price")]
        public string CorrectionFreq
        {
            get { return GetProperty(CorrectionFreqProperty); }
            set { SetProperty(CorrectionFreqProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> PriceCorrectionStartDateProperty = RegisterProperty<SmartDate>(c => c.PriceCorrectionStartDate);
        [JALRATO.CORE.Annotation.CellInfo("Calendar", GroupName = "Fee Info", Tips = "When the price correction cycle will be started. If empty, the Fee Date will be used instead")]
        public string PriceCorrectionStartDate
        {
            get { return GetProperty(PriceCorrectionStartDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(PriceCorrectionStartDateProperty, value); }
        }

        public static readonly PropertyInfo<string> FocMonthsProperty = RegisterProperty<string>(c => c.FocMonths);
        [JALRATO.CORE.Annotation.CellInfo("Period", GroupName = "Fee Info", Tips = "Defined the periods, which leasor does not charge the leasee")]
        public string FocMonths
        {
            get { return GetProperty(FocMonthsProperty); }
            set { SetProperty(FocMonthsProperty, value); }
        }

        public static readonly PropertyInfo<string> FocFreqProperty = RegisterProperty<string>(c => c.FocFreq);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Fee Info", Tips = "Defined the frequency expression, which defines how frequently the leasor does not charge the leasee")]
        public string FocFreq
        {
            get { return GetProperty(FocFreqProperty); }
            set { SetProperty(FocFreqProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> FocStartDateProperty = RegisterProperty<SmartDate>(c => c.FocStartDate);
        [JALRATO.CORE.Annotation.CellInfo("Calendar", GroupName = "Fee Info", Tips = "When the FOC cycle will be started, If empty, the Fee Date will be used instead")]
        public string FocStartDate
        {
            get { return GetProperty(FocStartDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(FocStartDateProperty, value); }
        }

        #endregion

        #region Analysis Code

        /// <summary>
        /// The analysis code slots NcRc0 to NcRc9 map one to one onto the columns NC_RC0 to NC_RC9
        /// in fetch and insert.
        /// </summary>
        public static readonly PropertyInfo<string> NcRc0Property = RegisterProperty<string>(c => c.NcRc0);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Analysis Code")]
        public string NcRc0
        {
            get { return GetProperty(NcRc0Property); }
            set { SetProperty(NcRc0Property, value); }
        }

        public static readonly PropertyInfo<string> NcRc1Property = RegisterProperty<string>(c => c.NcRc1);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Analysis Code")]
        public string NcRc1
        {
            get { return GetProperty(NcRc1Property); }
            set { SetProperty(NcRc1Property, value); }
        }

        public static readonly PropertyInfo<string> NcRc2Property = RegisterProperty<string>(c => c.NcRc2);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Analysis Code")]
        public string NcRc2
        {
            get { return GetProperty(NcRc2Property); }
            set { SetProperty(NcRc2Property, value); }
        }

        public static readonly PropertyInfo<string> NcRc3Property = RegisterProperty<string>(c => c.NcRc3);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Analysis Code")]
        public string NcRc3
        {
            get { return GetProperty(NcRc3Property); }
            set { SetProperty(NcRc3Property, value); }
        }

        public static readonly PropertyInfo<string> NcRc4Property = RegisterProperty<string>(c => c.NcRc4);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Analysis Code")]
        public string NcRc4
        {
            get { return GetProperty(NcRc4Property); }
            set { SetProperty(NcRc4Property, value); }
        }

        public static readonly PropertyInfo<string> NcRc5Property = RegisterProperty<string>(c => c.NcRc5);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Analysis Code")]
        public string NcRc5
        {
            get { return GetProperty(NcRc5Property); }
            set { SetProperty(NcRc5Property, value); }
        }

        public static readonly PropertyInfo<string> NcRc6Property = RegisterProperty<string>(c => c.NcRc6);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Analysis Code")]
        public string NcRc6
        {
            get { return GetProperty(NcRc6Property); }
            set { SetProperty(NcRc6Property, value); }
        }

        public static readonly PropertyInfo<string> NcRc7Property = RegisterProperty<string>(c => c.NcRc7);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Analysis Code")]
        public string NcRc7
        {
            get { return GetProperty(NcRc7Property); }
            set { SetProperty(NcRc7Property, value); }
        }

        public static readonly PropertyInfo<string> NcRc8Property = RegisterProperty<string>(c => c.NcRc8);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Analysis Code")]
        public string NcRc8
        {
            get { return GetProperty(NcRc8Property); }
            set { SetProperty(NcRc8Property, value); }
        }

        public static readonly PropertyInfo<string> NcRc9Property = RegisterProperty<string>(c => c.NcRc9);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Analysis Code")]
        public string NcRc9
        {
            get { return GetProperty(NcRc9Property); }
            set { SetProperty(NcRc9Property, value); }
        }

        #endregion

        #region Ext Description

        /// <summary>
        /// The same one-to-one mapping holds for ExtDesc0 to ExtDesc9 and the columns EXT_DESC0 to
        /// EXT_DESC9.
        /// </summary>
        public static readonly PropertyInfo<string> ExtDesc0Property = RegisterProperty<string>(c => c.ExtDesc0);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Extended Description")]
        public string ExtDesc0
        {
            get { return GetProperty(ExtDesc0Property); }
            set { SetProperty(ExtDesc0Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc1Property = RegisterProperty<string>(c => c.ExtDesc1);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Extended Description")]
        public string ExtDesc1
        {
            get { return GetProperty(ExtDesc1Property); }
            set { SetProperty(ExtDesc1Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc2Property = RegisterProperty<string>(c => c.ExtDesc2);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Extended Description")]
        public string ExtDesc2
        {
            get { return GetProperty(ExtDesc2Property); }
            set { SetProperty(ExtDesc2Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc3Property = RegisterProperty<string>(c => c.ExtDesc3);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Extended Description")]
        public string ExtDesc3
        {
            get { return GetProperty(ExtDesc3Property); }
            set { SetProperty(ExtDesc3Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc4Property = RegisterProperty<string>(c => c.ExtDesc4);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Extended Description")]
        public string ExtDesc4
        {
            get { return GetProperty(ExtDesc4Property); }
            set { SetProperty(ExtDesc4Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc5Property = RegisterProperty<string>(c => c.ExtDesc5);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Extended Description")]
        public string ExtDesc5
        {
            get { return GetProperty(ExtDesc5Property); }
            set { SetProperty(ExtDesc5Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc6Property = RegisterProperty<string>(c => c.ExtDesc6);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Extended Description")]
        public string ExtDesc6
        {
            get { return GetProperty(ExtDesc6Property); }
            set { SetProperty(ExtDesc6Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc7Property = RegisterProperty<string>(c => c.ExtDesc7);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Extended Description")]
        public string ExtDesc7
        {
            get { return GetProperty(ExtDesc7Property); }
            set { SetProperty(ExtDesc7Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc8Property = RegisterProperty<string>(c => c.ExtDesc8);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Extended Description")]
        public string ExtDesc8
        {
            get { return GetProperty(ExtDesc8Property); }
            set { SetProperty(ExtDesc8Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc9Property = RegisterProperty<string>(c => c.ExtDesc9);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Extended Description")]
        public string ExtDesc9
        {
            get { return GetProperty(ExtDesc9Property); }
            set { SetProperty(ExtDesc9Property, value); }
        }

        #endregion

        #region Ext Values

        /// <summary>
        /// Its getter converts the SmartFloat to a string with GetPropertyConvert. The other
        /// extended values format their Float with ToBusinessAmountStr.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> ExtValue0Property = RegisterProperty<SmartFloat>(c => c.ExtValue0);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Extended Value")]
        public string ExtValue0
        {
            get { return GetPropertyConvert<SmartFloat, string>(ExtValue0Property); }
            set { SetPropertyConvert<SmartFloat, string>(ExtValue0Property, value); }
        }

        public static readonly PropertyInfo<SmartFloat> ExtValue1Property = RegisterProperty<SmartFloat>(c => c.ExtValue1);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Extended Value")]
        public string ExtValue1
        {
            get { return GetProperty(ExtValue1Property).Float.ToBusinessAmountStr(); }
            set { SetPropertyConvert<SmartFloat, string>(ExtValue1Property, value); }
        }

        public static readonly PropertyInfo<SmartFloat> ExtValue2Property = RegisterProperty<SmartFloat>(c => c.ExtValue2);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Extended Value")]
        public string ExtValue2
        {
            get { return GetProperty(ExtValue2Property).Float.ToBusinessAmountStr(); }
            set { SetPropertyConvert<SmartFloat, string>(ExtValue2Property, value); }
        }

        /// <summary>
        /// Stored in column EXT_VALUE3 rather than a column of its own.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> ManagementUnitFeeProperty = RegisterProperty<SmartFloat>(c => c.ManagementUnitFee);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Extended Value", Tips = "Define the management unit fee, if not define, the fee amount of the property will be used")]
        public string ManagementUnitFee
        {
            get { return GetProperty(ManagementUnitFeeProperty).Float.ToBusinessAmountStr(); }
            set { SetPropertyConvert<SmartFloat, string>(ManagementUnitFeeProperty, value); }
        }
        /// <summary>
        /// Stored in column EXT_VALUE4.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> RentAreaProperty = RegisterProperty<SmartFloat>(c => c.RentArea);
        [JALRATO.CORE.Annotation.CellInfo(GroupName = "Extended Value", Tips = "Enter the Rental area of this contract. If not define, the Floor area of the property will be used")]
        public string RentArea
        {
            get { return GetProperty(RentAreaProperty).Float.ToBusinessAmountStr(); }
            set { SetPropertyConvert<SmartFloat, string>(RentAreaProperty, value); }
        }

        #endregion

        /// <summary>
        /// Registered with an empty friendly name and a new SmartDate as its default. Its private
        /// setter loads without rules, and every local save writes today's date to the column
        /// regardless of this value.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, string.Empty, new SmartDate());
        [JALRATO.CORE.Annotation.CellInfo(Hidden = true)]
        public string Updated
        {
            get { return GetProperty(UpdatedProperty).Text; }
            private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
        }

        /// <summary>
        /// Set only by loading. Local saves send the signed-in user's code instead of this value.
        /// </summary>
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        [JALRATO.CORE.Annotation.CellInfo(Hidden = true)]
        public string UpdatedBy
        {
            get { return GetProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }

        #endregion BusinessProperties

        #region ToString

        /// <summary>
        /// Shows the key without trailing spaces, so "C001  " becomes "C001".
        /// </summary>
        public override string ToString()
        {
            return ContractId.TrimEnd();
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// The master entity code for this type becomes the criteria's DB value, and through it the
        /// table suffix, for every factory call.
        /// </summary>
        private static string GetDTB() { return JALRATO.Ctx.EntityInfo.GetMasterEntityCode(typeof(RENTCTR)); }


        /// <summary>
        /// Parameterless create that runs locally. The API path reaches it through
        /// DataPortal.Create with no criteria, which sets only DTB and leaves the other fields
        /// unset.
        /// </summary>
        [Create, RunLocal]
        private void Create()
        {
            DTB = JALRATO.Ctx.EntityInfo.GetMasterEntityCode(typeof(RENTCTR));
        }

        /// <summary>
        /// With the API portal on, the request goes straight to the server and no duplicate check
        /// runs here. Otherwise an existing ContractId is reported through BusinessRuleStop before
        /// the local create starts.
        /// </summary>
        public static async Task<RENTCTR> NewRENTCTRAsync(string pContractId)
        {
            // The portal is chosen on each call, so a config change affects later calls.
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(RENTCTR)))
                return await APIDataPortalCreateAsync(new Criteria { DB = GetDTB(), ContractId = pContractId });

            if (await ExistsAsync(pContractId))
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(RENTCTR).ToString(), pContractId));
            }

            // The criteria reaches DataPortal_Create, which sets DTB and the key, blanks the rest
            // and runs the rules.
            return await DataPortal.CreateAsync<RENTCTR>(new Criteria { DB = GetDTB(), ContractId = pContractId });
        }

        /// <summary>
        /// The API path returns null when the server sends no data. The local path goes to
        /// DataPortal_Fetch, which loads nothing when the key is absent.
        /// </summary>
        public static async Task<RENTCTR> GetRENTCTRAsync(string pContractId)
        {
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(RENTCTR)))
                return await APIDataPortalFetchAsync(new Criteria { DB = GetDTB(), ContractId = pContractId });

            return await DataPortal.FetchAsync<RENTCTR>(new Criteria { DB = GetDTB(), ContractId = pContractId });
        }

        /// <summary>
        /// Returns a string for what was deleted. The API path gives the filter's parameter string,
        /// or an empty string when there was no reply; the local path gives the key as passed in.
        /// </summary>
        public static async Task<string> DeleteRENTCTRAsync(string pContractId)
        {
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(RENTCTR)))
                return await APIDataPortalDeleteAsync(new Criteria { DB = GetDTB(), ContractId = pContractId });

            // Routed to DataPortal_Delete, which removes the contract and its RENT_PRICE lookup
            // rows in one command.
            await DataPortal.DeleteAsync<RENTCTR>(new Criteria { DB = GetDTB(), ContractId = pContractId });
            return pContractId;
        }
        public static async Task<Boolean> ExistsAsync(string pContractId)
        {
            // A null or empty key counts as not existing, and the database is not queried.
            if (string.IsNullOrEmpty(pContractId))
                return false;

            // Builds a COUNT query with the key inlined as a literal and its single quotes
            // doubled, so A'B becomes 'A''B'. The table suffix is the same master entity code that
            // GetDTB returns.
            string Sql = @"SELECT COUNT(*) FROM pbs_RE_RENTCTR_" + Ctx.EntityInfo.GetMasterEntityCode(typeof(RENTCTR)) + @" WHERE CONTRACT_ID = '" + pContractId.Replace("'", "''") + "'";

            // The same SQL text goes to the REST scalar call when the API portal is on, so both
            // paths run one query. Any count above zero means the key is taken.
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(RENTCTR)))
            {
                return await RESTDataPortal.GetScalarIntegerAsync(Sql) > 0;
            }

            return await SQLCommander.GetScalarIntegerAsync(Sql, "") > 0;
        }

        #endregion

                #region Save Methods

        /// <summary>
        /// Guards run in a fixed order: not dirty, then not savable, then, for new objects only, a
        /// duplicate key check. Each guard is reported through ExceptionThower before anything is
        /// written.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            // IsDirty is overridden to include the Prices collection, so a change to prices alone
            // passes this guard.
            if (!IsDirty) ExceptionThower.WarningAndStop(ResStrConst.NotDirty(this));

            if (!IsSavable) ExceptionThower.WarningAndStop(ResStrConst.NotSavable(this));

            if (IsNew)
            {
                // Existing objects skip this check, since their key was loaded from the table.
                if (await ExistsAsync(ContractId))
                {
                    ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(this));
                }
            }

            // Commits any open n-level edit first, so in-progress edits are part of what gets
            // saved.
            base.ApplyEdit();

            RENTCTR returnBO = this;
            // Callers should continue with the returned object. The local save returns the
            // instance produced by the data portal, and the API save returns a newly mapped object
            // when the server sends data.
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(RENTCTR)))
                returnBO = await APIDataPortalPostAsync(this);
            else
                returnBO = await base.SaveAsync();

            // Clears the cached contract list after each save, unless batch-saving mode is on, in
            // which case the cache is left as it is.
            if (!Ctx.IsBatchSavingMode)
                RENTCTRInfoList.InvalidateCache();

            return returnBO;
        }

        #endregion

        #region Copy

        /// <summary>
        /// Copy Method
        /// </summary>
        public async Task<RENTCTR> CopyBOAsync(string pContractId)
        {
            // Copies this contract under a new key. The new key must not exist yet, the clone
            // takes the current master entity code, and MarkNew also flags every price as new, so
            // the copy saves its own price rows.
            if (await ExistsAsync(pContractId))
                ExceptionThower.BusinessRuleStop(string.Format(Voca.Translate("CreateAlreadyExists"), this.GetType().PhoebusCommandDesc()));

            // Clone makes a deep copy through serialization, so later edits to the copy leave this
            // object untouched.
            RENTCTR newBO = this.Clone();
            newBO.DTB = JALRATO.Ctx.EntityInfo.GetMasterEntityCode(typeof(RENTCTR));
            // The private setter loads without rules or dirty tracking, which is why the rules are
            // checked explicitly below.
            newBO.ContractId = pContractId;
            newBO.MarkNew();

            newBO.BusinessRules.CheckRules();
            // Nothing is saved here; the caller saves the returned copy.
            newBO.ApplyEdit();

            return newBO;
        }

        #endregion

        #region ToString

        string IDocLink.GetDocLinkRef()
        {
            // Joins the document type, a hash sign and the key; a type "X" with key "C001" gives
            // "X#C001".
            return $"{((IDocLink)this).GetDocType()}#{ContractId}";
        }

        string IDocLink.GetDocType()
        {
            // Derived from the runtime type's editable class name, keeping only the segment that
            // Leaf returns.
            return this.GetType().ToEditableClassName().Leaf();
        }

        #endregion

        #region Private Methods

        private void AddSharedCommonRules()
        {
        }

        /// <summary>
        /// Builds the rules from the class schema instead of per property. Every field marked
        /// required gets a Required rule, and every non-empty regex pattern gets a RegExMatch rule.
        /// Each rule is attached to the registered property with the field's name.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();

            // The entries of this field list decide which rules exist, so a property only gets
            // rules through its schema entry.
            foreach (Field f in ClassSchema<RENTCTR>._fieldList.Values)
            {
                if (f.Required)
                {
                    // GetRegisteredProperty finds the property by the field's name, so each field
                    // name must match a registered property name.
                    BusinessRules.AddRule(new Csla.Rules.CommonRules.Required(FieldManager.GetRegisteredProperty(f.PropertyName)));
                }

                if (!String.IsNullOrEmpty(f.RegexPattern))
                {
                    BusinessRules.AddRule(new Csla.Rules.CommonRules.RegExMatch(FieldManager.GetRegisteredProperty(f.PropertyName), f.RegexPattern));
                }
            }

            AddSharedCommonRules();
        }

        #endregion

        /// <summary>
        /// Carries the contract key and the DB value the data methods read. DB is not declared
        /// here, so it comes from the base class. Every factory builds one, and the data portal
        /// passes it to the create, fetch and delete methods.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            /// <summary>
            /// Loaded without rules, so setting it in an object initializer runs no validation.
            /// </summary>
            public static readonly PropertyInfo<string> ContractIdProperty = RegisterProperty<string>(c => c.ContractId);
            public string ContractId
            {
                get { return ReadProperty(ContractIdProperty); }
                set { LoadProperty(ContractIdProperty, value); }
            }

            /// <summary>
            /// Ignores key case, so "contractid" and "ContractId" reach the same entry. This is the
            /// filter the REST calls send and the API delete echoes back.
            /// </summary>
            internal Dictionary<string, string> GetFilter()
            {
                var returnObj = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    { "ContractId", ContractId },
                };

                return returnObj;
            }

            /// <summary>
            /// To override the Criteria ToString.
            /// </summary>
            public override string ToString()
            {
                return ContractId.TrimEnd();
            }


        }
    }
}
