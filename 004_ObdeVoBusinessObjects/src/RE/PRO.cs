/*
 * Defines a CSLA editable business object for one real-estate property row in pbs_REM_PROPERTY,
 * keyed by a data-set code (DTB) together with PropertyId. Each static factory call chooses
 * between a REST API data portal and the local CSLA data portal. The local path reads with a
 * SELECT, writes through one stored procedure for both insert and update, and deletes with plain
 * SQL. Status and Dag share the 15-character STATUS column, and Block and Floor live in ANAL_P0
 * and ANAL_P1. The same fetch and insert routines also run against a SQLite connection to copy
 * records into and out of local storage, and a script entry opens a map search built from the
 * address fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Data.SqlTypes;
using JALRATO.API;
using static JALRATO.Ctx;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.Report.Tags;
using JALRATO.Report;
using JALRATO.CORE.Annotation;
using JALRATO.CORE;
using JALRATO.Interfaces;
using JALRATO.Services.UI;
using JALRATO.Services;
using JALRATO.UI;
using JALRATO.SmartData;
using Csla;
using Csla.Data;
using Csla.Rules;
using Microsoft.Data.Sqlite;



namespace JALRATO.BO.RE
{
    /// <summary>
    /// Fields are CSLA managed properties. Money, rate and area fields are held as SmartFloat and
    /// dates as SmartDate, but both are exposed as strings, so bindings exchange text while
    /// persistence converts them to Decimal and Int32. The CellInfo attributes carry UI metadata,
    /// and AddBusinessRules turns the schema's required and regex entries into validation rules.
    /// </summary>
    [Serializable()]
    [PhoebusCommand(Desc="Property Definition (RE)")]
    [DB(TableName = "pbs_REM_PROPERTY")]
    public class PRO : EBO<PRO>, IEditable, IDocLink, ISupportScripts, ISupportLocalStorage
    {

        #region Business Properites

        /// <summary>
        /// REST command name sent with every create, fetch, save and delete call in the API CRUD
        /// region.
        /// </summary>
        public const string APICommand = "pbs_bo_re_pro";
        private const string Site = "";

        /// <summary>
        /// Data-set code that scopes every SQL statement and stored-procedure call. It is private,
        /// so callers never set it; Create, DataPortal_Create, DataPortal_Fetch, CopyBOAsync and
        /// the local-storage fetch fill it. ReadProperty and LoadProperty skip authorization and
        /// rule checks, and LoadProperty does not mark the object dirty.
        /// </summary>
        private string DTB
        {
            get { return ReadProperty(DTBProperty); }
            set { LoadProperty(DTBProperty, value); }
        }

        /// <summary>
        /// Persisted in the ANAL_P0 column rather than a column of its own; FetchObject and
        /// AddInsertParameters do that mapping.
        /// </summary>
        [CellInfo("JALRATO.BO.RE.BLK", CellDataType.String, GroupName = "Short info", Tips = "Block code, which this unit is belong to")]
        public string Block
        {
            get { return GetProperty(BlockProperty); }
            set { SetProperty(BlockProperty, value); }
        }

        /// <summary>
        /// Persisted in the ANAL_P1 column; FetchObject and AddInsertParameters do that mapping.
        /// </summary>
        [CellInfo("JALRATO.BO.RE.FLR", CellDataType.String, GroupName = "Short info", Tips = "Floor code, which this unit is belong to")]
        public string Floor
        {
            get { return GetProperty(FloorProperty); }
            set { SetProperty(FloorProperty, value); }
        }

        /// <summary>
        /// Has no column of its own. It is packed into characters 10 to 14 of the STATUS column
        /// after the 10-character Status part. On fetch only five characters are read back from
        /// that position, so a longer value cannot round-trip.
        /// </summary>
        [CellInfo("DA", CellDataType.String, GroupName = "Short info")]
        public string Dag // Developer Activity
        {
            get { return GetProperty(DagProperty); }
            set { SetProperty(DagProperty, value); }
        }

        /// <summary>
        /// Key within a data set. The setter is private and uses LoadProperty, so the key can
        /// change only inside this class, during creation, fetch and copy, and assigning it never
        /// marks the object dirty.
        /// </summary>
        [System.ComponentModel.DataObjectField(true, false)]
        [CellInfo("JALRATO.BO.RE.PRO", CellDataType.String, GroupName = "Short info")]
        [Rule(Required = true)]
        public string PropertyId
        {
            get { return GetProperty(PropertyIdProperty); }
            private set { LoadProperty(PropertyIdProperty, value); }
        }

        /// <summary>
        /// GetUnitCaption falls back to this value when no unit-caption setting is configured.
        /// </summary>
        [Rule(Required = true)]
        public string Caption
        {
            get { return GetProperty(CaptionProperty); }
            set { SetProperty(CaptionProperty, value); }
        }

        [CellInfo("MARKET", CellDataType.String, GroupName = "Short info")]
        public string Market // Segment
        {
            get { return GetProperty(MarketProperty); }
            set { SetProperty(MarketProperty, value); }
        }

        [CellInfo("PRO_TYPE", CellDataType.String, GroupName = "Short info")]
        public string PropType
        {
            get { return GetProperty(PropTypeProperty); }
            set { SetProperty(PropTypeProperty, value); }
        }

        [CellInfo("NA", CellDataType.String, GroupName = "Short info")]
        public string PropLocation
        {
            get { return GetProperty(PropLocationProperty); }
            set { SetProperty(PropLocationProperty, value); }
        }

        /// <summary>
        /// Backed by a string property. The setter stores "Y" or "N", and the getter converts the
        /// stored text back with ToBoolean. FetchObject loads the IS_PROMOTE text straight into the
        /// backing field, and AddInsertParameters writes it back unchanged.
        /// </summary>
        public Boolean IsPromote
        {
            get { return GetProperty(IsPromoteProperty).ToBoolean(); }
            set { SetProperty(IsPromoteProperty, (value ? "Y" : "N")); }
        }

        [CellInfo(Hidden = true)]
        public string PriceType
        {
            get { return GetProperty(PriceTypeProperty); }
            set { SetProperty(PriceTypeProperty, value); }
        }

        [CellInfo("PTD", CellDataType.String, Tips = "Default payment term, If not defined. the block payment-term will apply.")]
        public string PaymentTerm
        {
            get { return GetProperty(PaymentTermProperty); }
            set { SetProperty(PaymentTermProperty, value); }
        }

        /// <summary>
        /// The SmartFloat backing field is converted to and from text here. Persistence converts
        /// the same field to and from Decimal, and DataPortal_Create initializes it with an empty
        /// string. The other Price fields follow the same pattern.
        /// </summary>
        [CellInfo(GroupName = "Price")]
        public String Price
        {
            get { return GetPropertyConvert<SmartFloat, String>(PriceProperty); }
            set { SetPropertyConvert<SmartFloat, String>(PriceProperty, value); }
        }

        [CellInfo(GroupName = "Price")]
        public String Price1
        {
            get { return GetPropertyConvert<SmartFloat, String>(Price1Property); }
            set { SetPropertyConvert<SmartFloat, String>(Price1Property, value); }
        }

        [CellInfo(GroupName = "Price")]
        public String Price2
        {
            get { return GetPropertyConvert<SmartFloat, String>(Price2Property); }
            set { SetPropertyConvert<SmartFloat, String>(Price2Property, value); }
        }

        [CellInfo(GroupName = "Price")]
        public String Price3
        {
            get { return GetPropertyConvert<SmartFloat, String>(Price3Property); }
            set { SetPropertyConvert<SmartFloat, String>(Price3Property, value); }
        }

        [CellInfo(GroupName = "Price")]
        public String Price4
        {
            get { return GetPropertyConvert<SmartFloat, String>(Price4Property); }
            set { SetPropertyConvert<SmartFloat, String>(Price4Property, value); }
        }

        [CellInfo("PRO_AGE", CellDataType.String, GroupName = "Short Info")]
        public string Age
        {
            get { return GetProperty(AgeProperty); }
            set { SetProperty(AgeProperty, value); }
        }

        /// <summary>
        /// The getter trims the value, so the padding added when STATUS is packed with Dag never
        /// reaches callers. AddInsertParameters reads Status through this getter before padding it
        /// back to 10 characters.
        /// </summary>
        [CellInfo("PRO_STATUS", CellDataType.String, GroupName = "Short Info")]
        public string Status
        {
            get { return GetProperty(StatusProperty).DNz("").Trim(); }
            set { SetProperty(StatusProperty, value); }
        }

        /// <summary>
        /// The SmartDate backing field is exposed as its Text. The column holds an Int32 that
        /// FetchObject converts into SmartDate and AddInsertParameters converts back. The other
        /// date fields in this class follow the same pattern.
        /// </summary>
        [CellInfo("Calendar", CellDataType.String, GroupName = "Proposal")]
        public String AgRecvDate
        {
            get { return GetProperty(AgRecvDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, String>(AgRecvDateProperty, value); }
        }

        [CellInfo("Calendar", CellDataType.String, GroupName = "Proposal")]
        public String AgExprDate
        {
            get { return GetProperty(AgExprDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, String>(AgExprDateProperty, value); }
        }

        [CellInfo("SALE_METH", CellDataType.String, GroupName = "Short Info")]
        public string SaleMethod
        {
            get { return GetProperty(SaleMethodProperty); }
            set { SetProperty(SaleMethodProperty, value); }
        }

        [CellInfo("BRANCH", CellDataType.String, GroupName = "Short Info")]
        public string Branch
        {
            get { return GetProperty(BranchProperty); }
            set { SetProperty(BranchProperty, value); }
        }

        [CellInfo("JALRATO.BO.HR.EMP", CellDataType.String, GroupName = "Proposal", Tips = "Person incharge, who will deal contract terms with customer")]
        public string Negotiator
        {
            get { return GetProperty(NegotiatorProperty); }
            set { SetProperty(NegotiatorProperty, value); }
        }

        [CellInfo(ControlType = CtrlType.NotesBox, GroupName = "Short Info")]
        public string Notes
        {
            get { return GetProperty(NotesProperty); }
            set { SetProperty(NotesProperty, value); }
        }

        [CellInfo(GroupName = "Address")]
        public string Street
        {
            get { return GetProperty(StreetProperty); }
            set { SetProperty(StreetProperty, value); }
        }

        [CellInfo(GroupName = "Address")]
        public string TownCity
        {
            get { return GetProperty(TownCityProperty); }
            set { SetProperty(TownCityProperty, value); }
        }

        [CellInfo(GroupName = "Address")]
        public string CountryState
        {
            get { return GetProperty(CountryStateProperty); }
            set { SetProperty(CountryStateProperty, value); }
        }

        [CellInfo(GroupName = "Address")]
        public string ZipPostcode
        {
            get { return GetProperty(ZipPostcodeProperty); }
            set { SetProperty(ZipPostcodeProperty, value); }
        }

        [CellInfo(GroupName = "Address")]
        public string LongLat
        {
            get { return GetProperty(LongLatProperty); }
            set { SetProperty(LongLatProperty, value); }
        }

        [CellInfo(GroupName = "Legal", Tips = "Whor is the owner of this unit")]
        public string Owner
        {
            get { return GetProperty(OwnerProperty); }
            set { SetProperty(OwnerProperty, value); }
        }

        [CellInfo(GroupName = "Legal", Tips = "Owner's legal representative of this unit")]
        public string OLegalRep
        {
            get { return GetProperty(OLegalRepProperty); }
            set { SetProperty(OLegalRepProperty, value); }
        }

        [CellInfo(GroupName = "Legal", Tips = "The purchaser code of this unit")]
        public string Purchaser
        {
            get { return GetProperty(PurchaserProperty); }
            set { SetProperty(PurchaserProperty, value); }
        }

        [CellInfo(GroupName = "Legal", Tips = "Purchaser's legal representative of this unit")]
        public string PLegalRep
        {
            get { return GetProperty(PLegalRepProperty); }
            set { SetProperty(PLegalRepProperty, value); }
        }

        [CellInfo(GroupName = "Short Info")]
        public string Descriptn
        {
            get { return GetProperty(DescriptnProperty); }
            set { SetProperty(DescriptnProperty, value); }
        }

        [CellInfo(GroupName = "Short Info")]
        public string ShortDesc
        {
            get { return GetProperty(ShortDescProperty); }
            set { SetProperty(ShortDescProperty, value); }
        }

        /// <summary>
        /// The pattern accepts exactly four digits or a blank or whitespace-only value. "1998" and
        /// "" pass; "98" and "19980" fail.
        /// </summary>
        [CellInfo("Year", CellDataType.String, GroupName = "Technical", Tips = "When this unit is built")]
        [Rule(RegexRule = "^[0-9]{4}$|^\\s*$")]
        public string Built
        {
            get { return GetProperty(BuiltProperty); }
            set { SetProperty(BuiltProperty, value); }
        }

        /// <summary>
        /// Numeric area stored in its own Decimal column, alongside separate columns for the unit
        /// code and the free-text description below it.
        /// </summary>
        [CellInfo(GroupName = "Technical")]
        public String PlotArea
        {
            get { return GetPropertyConvert<SmartFloat, String>(PlotAreaProperty); }
            set { SetPropertyConvert<SmartFloat, String>(PlotAreaProperty, value); }
        }

        [CellInfo("UNIT_CODE", CellDataType.String, GroupName = "Technical")]
        public string PlotAreaUnit
        {
            get { return GetProperty(PlotAreaUnitProperty); }
            set { SetProperty(PlotAreaUnitProperty, value); }
        }

        [CellInfo(GroupName = "Technical")]
        public string PlotAreaText
        {
            get { return GetProperty(PlotAreaTextProperty); }
            set { SetProperty(PlotAreaTextProperty, value); }
        }

        [CellInfo(GroupName = "Technical", Tips = "Floor Area in number")]
        public String FloorArea
        {
            get { return GetPropertyConvert<SmartFloat, String>(FloorAreaProperty); }
            set { SetPropertyConvert<SmartFloat, String>(FloorAreaProperty, value); }
        }

        [CellInfo("UNIT_CODE", CellDataType.String, GroupName = "Technical", Tips = "Example m2")]
        public string FloorAreaUnit
        {
            get { return GetProperty(FloorAreaUnitProperty); }
            set { SetProperty(FloorAreaUnitProperty, value); }
        }

        [CellInfo(GroupName = "Technical", Tips = "Floor Area in text")]
        public string FloorAreaText
        {
            get { return GetProperty(FloorAreaTextProperty); }
            set { SetProperty(FloorAreaTextProperty, value); }
        }

        /// <summary>
        /// This and the following count fields are Int32 columns that DataPortal_Create sets to 0.
        /// </summary>
        [CellInfo(GroupName = "Technical", Tips = "How many floors this unit have")]
        public int Floors
        {
            get { return GetProperty(FloorsProperty); }
            set { SetProperty(FloorsProperty, value); }
        }

        [CellInfo(GroupName = "Technical")]
        public int Bathrooms
        {
            get { return GetProperty(BathroomsProperty); }
            set { SetProperty(BathroomsProperty, value); }
        }

        [CellInfo(GroupName = "Technical")]
        public int Bedrooms
        {
            get { return GetProperty(BedroomsProperty); }
            set { SetProperty(BedroomsProperty, value); }
        }

        [CellInfo(GroupName = "Technical")]
        public int LivingArea
        {
            get { return GetProperty(LivingAreaProperty); }
            set { SetProperty(LivingAreaProperty, value); }
        }

        [CellInfo(GroupName = "Technical")]
        public int Garages
        {
            get { return GetProperty(GaragesProperty); }
            set { SetProperty(GaragesProperty, value); }
        }

        [CellInfo("Calendar", CellDataType.String, GroupName = "Proposal")]
        public String TargetClosingDate
        {
            get { return GetProperty(TargetClosingDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, String>(TargetClosingDateProperty, value); }
        }

        [CellInfo(Hidden = true)]
        public String ProjectionStartDate
        {
            get { return GetProperty(ProjectionStartDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, String>(ProjectionStartDateProperty, value); }
        }

        [CellInfo("EMP", CellDataType.String, GroupName = "Proposal")]
        public string ClosedBy
        {
            get { return GetProperty(ClosedByProperty); }
            set { SetProperty(ClosedByProperty, value); }
        }

        [CellInfo("CTR", CellDataType.String, GroupName = "Proposal")]
        public string ContrNo
        {
            get { return GetProperty(ContrNoProperty); }
            set { SetProperty(ContrNoProperty, value); }
        }

        [CellInfo("Calendar", CellDataType.String, GroupName = "Proposal")]
        public String ContrDate
        {
            get { return GetProperty(ContrDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, String>(ContrDateProperty, value); }
        }

        [CellInfo(GroupName = "Price")]
        public String SellingPrice
        {
            get { return GetPropertyConvert<SmartFloat, String>(SellingPriceProperty); }
            set { SetPropertyConvert<SmartFloat, String>(SellingPriceProperty, value); }
        }

        [CellInfo(GroupName = "Price", Tips = "Can be used for calculation the land usage fee")]
        public String FeesAmt
        {
            get { return GetPropertyConvert<SmartFloat, String>(FeesAmtProperty); }
            set { SetPropertyConvert<SmartFloat, String>(FeesAmtProperty, value); }
        }

        [CellInfo(GroupName = "Price")]
        public String VatRate
        {
            get { return GetPropertyConvert<SmartFloat, String>(VatRateProperty); }
            set { SetPropertyConvert<SmartFloat, String>(VatRateProperty, value); }
        }

        [CellInfo(GroupName = "Price")]
        public String Discount
        {
            get { return GetPropertyConvert<SmartFloat, String>(DiscountProperty); }
            set { SetPropertyConvert<SmartFloat, String>(DiscountProperty, value); }
        }

        /// <summary>
        /// The private setter means only this class assigns it. FetchObject copies Block into it,
        /// while AddInsertParameters writes Block, not this value, to ANAL_P0, so it only mirrors
        /// Block for readers.
        /// </summary>
        [CellInfo(Tips = "Obsolete, use Block field instead", Hidden = true)]
        public string AnalP0
        {
            get { return GetProperty(AnalP0Property); }
            private set { LoadProperty(AnalP0Property, value); }
        }

        /// <summary>
        /// Mirrors Floor in the same way AnalP0 mirrors Block. Its private value is never written
        /// back; ANAL_P1 is saved from Floor.
        /// </summary>
        [CellInfo(Tips = "Obsolete. The analysis P0 become hierarchy code (Block code)")]
        public string AnalP1
        {
            get { return GetProperty(AnalP1Property); }
            private set { LoadProperty(AnalP1Property, value); }
        }

        /// <summary>
        /// AnalP2 to AnalP9 map one-to-one onto the ANAL_P2 to ANAL_P9 columns in fetch and insert.
        /// </summary>
        public string AnalP2
        {
            get { return GetProperty(AnalP2Property); }
            set { SetProperty(AnalP2Property, value); }
        }

        public string AnalP3
        {
            get { return GetProperty(AnalP3Property); }
            set { SetProperty(AnalP3Property, value); }
        }

        public string AnalP4
        {
            get { return GetProperty(AnalP4Property); }
            set { SetProperty(AnalP4Property, value); }
        }

        public string AnalP5
        {
            get { return GetProperty(AnalP5Property); }
            set { SetProperty(AnalP5Property, value); }
        }

        public string AnalP6
        {
            get { return GetProperty(AnalP6Property); }
            set { SetProperty(AnalP6Property, value); }
        }

        public string AnalP7
        {
            get { return GetProperty(AnalP7Property); }
            set { SetProperty(AnalP7Property, value); }
        }

        public string AnalP8
        {
            get { return GetProperty(AnalP8Property); }
            set { SetProperty(AnalP8Property, value); }
        }

        public string AnalP9
        {
            get { return GetProperty(AnalP9Property); }
            set { SetProperty(AnalP9Property, value); }
        }

        /// <summary>
        /// ExtDesc01 to ExtDesc10 map one-to-one onto the EXT_DESC01 to EXT_DESC10 columns.
        /// </summary>
        public string ExtDesc01
        {
            get { return GetProperty(ExtDesc01Property); }
            set { SetProperty(ExtDesc01Property, value); }
        }

        public string ExtDesc02
        {
            get { return GetProperty(ExtDesc02Property); }
            set { SetProperty(ExtDesc02Property, value); }
        }

        public string ExtDesc03
        {
            get { return GetProperty(ExtDesc03Property); }
            set { SetProperty(ExtDesc03Property, value); }
        }

        public string ExtDesc04
        {
            get { return GetProperty(ExtDesc04Property); }
            set { SetProperty(ExtDesc04Property, value); }
        }

        public string ExtDesc05
        {
            get { return GetProperty(ExtDesc05Property); }
            set { SetProperty(ExtDesc05Property, value); }
        }

        public string ExtDesc06
        {
            get { return GetProperty(ExtDesc06Property); }
            set { SetProperty(ExtDesc06Property, value); }
        }

        public string ExtDesc07
        {
            get { return GetProperty(ExtDesc07Property); }
            set { SetProperty(ExtDesc07Property, value); }
        }

        public string ExtDesc08
        {
            get { return GetProperty(ExtDesc08Property); }
            set { SetProperty(ExtDesc08Property, value); }
        }

        public string ExtDesc09
        {
            get { return GetProperty(ExtDesc09Property); }
            set { SetProperty(ExtDesc09Property, value); }
        }

        public string ExtDesc10
        {
            get { return GetProperty(ExtDesc10Property); }
            set { SetProperty(ExtDesc10Property, value); }
        }

        /// <summary>
        /// Audit field with a private setter that goes through LoadPropertyConvert. On every insert
        /// or update the stored procedure receives today's date and the current user code instead
        /// of this value. The property changes only when the object is fetched again or mapped from
        /// an API response.
        /// </summary>
        public string Updated
        {
            get { return GetProperty(UpdatedProperty).Text; }
            private set { LoadPropertyConvert<SmartDate, String>(UpdatedProperty, value); }
        }

        public string UpdatedBy
        {
            get { return GetProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }

        /// <summary>
        /// Loaded from LOCKED and written back as-is. Outside creation and fetch, nothing in this
        /// class changes it.
        /// </summary>
        public string Locked
        {
            get { return GetProperty(LockedProperty); }
            private set { LoadProperty(LockedProperty, value); }
        }

        #endregion

        #region Property Registration

        /// <summary>
        /// The only registration with an explicit string.Empty default, so DTB is never null before
        /// Create or DataPortal_Create assigns it.
        /// </summary>
        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);
        public static readonly PropertyInfo<string> BlockProperty = RegisterProperty<string>(c => c.Block);
        public static readonly PropertyInfo<string> FloorProperty = RegisterProperty<string>(c => c.Floor);
        public static readonly PropertyInfo<string> DagProperty = RegisterProperty<string>(c => c.Dag);
        public static readonly PropertyInfo<string> PropertyIdProperty = RegisterProperty<string>(c => c.PropertyId);
        public static readonly PropertyInfo<string> CaptionProperty = RegisterProperty<string>(c => c.Caption);
        public static readonly PropertyInfo<string> MarketProperty = RegisterProperty<string>(c => c.Market);
        public static readonly PropertyInfo<string> PropTypeProperty = RegisterProperty<string>(c => c.PropType);
        public static readonly PropertyInfo<string> PropLocationProperty = RegisterProperty<string>(c => c.PropLocation);
        /// <summary>
        /// Registered as string even though the public property is Boolean. The stored "Y"/"N" text
        /// is what persistence reads and writes.
        /// </summary>
        public static readonly PropertyInfo<string> IsPromoteProperty = RegisterProperty<string>(c => c.IsPromote);
        public static readonly PropertyInfo<string> PriceTypeProperty = RegisterProperty<string>(c => c.PriceType);
        public static readonly PropertyInfo<string> PaymentTermProperty = RegisterProperty<string>(c => c.PaymentTerm);
        public static readonly PropertyInfo<SmartFloat> PriceProperty = RegisterProperty<SmartFloat>(c => c.Price);
        public static readonly PropertyInfo<SmartFloat> Price1Property = RegisterProperty<SmartFloat>(c => c.Price1);
        public static readonly PropertyInfo<SmartFloat> Price2Property = RegisterProperty<SmartFloat>(c => c.Price2);
        public static readonly PropertyInfo<SmartFloat> Price3Property = RegisterProperty<SmartFloat>(c => c.Price3);
        public static readonly PropertyInfo<SmartFloat> Price4Property = RegisterProperty<SmartFloat>(c => c.Price4);
        public static readonly PropertyInfo<string> AgeProperty = RegisterProperty<string>(c => c.Age);
        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
        public static readonly PropertyInfo<SmartDate> AgRecvDateProperty = RegisterProperty<SmartDate>(c => c.AgRecvDate);
        public static readonly PropertyInfo<SmartDate> AgExprDateProperty = RegisterProperty<SmartDate>(c => c.AgExprDate);
        public static readonly PropertyInfo<string> SaleMethodProperty = RegisterProperty<string>(c => c.SaleMethod);
        public static readonly PropertyInfo<string> BranchProperty = RegisterProperty<string>(c => c.Branch);
        public static readonly PropertyInfo<string> NegotiatorProperty = RegisterProperty<string>(c => c.Negotiator);
        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
        public static readonly PropertyInfo<string> StreetProperty = RegisterProperty<string>(c => c.Street);
        public static readonly PropertyInfo<string> TownCityProperty = RegisterProperty<string>(c => c.TownCity);
        public static readonly PropertyInfo<string> CountryStateProperty = RegisterProperty<string>(c => c.CountryState);
        public static readonly PropertyInfo<string> ZipPostcodeProperty = RegisterProperty<string>(c => c.ZipPostcode);
        public static readonly PropertyInfo<string> LongLatProperty = RegisterProperty<string>(c => c.LongLat);
        public static readonly PropertyInfo<string> OwnerProperty = RegisterProperty<string>(c => c.Owner);
        public static readonly PropertyInfo<string> OLegalRepProperty = RegisterProperty<string>(c => c.OLegalRep);
        public static readonly PropertyInfo<string> PurchaserProperty = RegisterProperty<string>(c => c.Purchaser);
        public static readonly PropertyInfo<string> PLegalRepProperty = RegisterProperty<string>(c => c.PLegalRep);
        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);
        public static readonly PropertyInfo<string> ShortDescProperty = RegisterProperty<string>(c => c.ShortDesc);
        public static readonly PropertyInfo<string> BuiltProperty = RegisterProperty<string>(c => c.Built);
        public static readonly PropertyInfo<SmartFloat> PlotAreaProperty = RegisterProperty<SmartFloat>(c => c.PlotArea);
        public static readonly PropertyInfo<string> PlotAreaUnitProperty = RegisterProperty<string>(c => c.PlotAreaUnit);
        public static readonly PropertyInfo<string> PlotAreaTextProperty = RegisterProperty<string>(c => c.PlotAreaText);
        public static readonly PropertyInfo<SmartFloat> FloorAreaProperty = RegisterProperty<SmartFloat>(c => c.FloorArea);
        public static readonly PropertyInfo<string> FloorAreaUnitProperty = RegisterProperty<string>(c => c.FloorAreaUnit);
        public static readonly PropertyInfo<string> FloorAreaTextProperty = RegisterProperty<string>(c => c.FloorAreaText);
        public static readonly PropertyInfo<int> FloorsProperty = RegisterProperty<int>(c => c.Floors);
        public static readonly PropertyInfo<int> BathroomsProperty = RegisterProperty<int>(c => c.Bathrooms);
        public static readonly PropertyInfo<int> BedroomsProperty = RegisterProperty<int>(c => c.Bedrooms);
        public static readonly PropertyInfo<int> LivingAreaProperty = RegisterProperty<int>(c => c.LivingArea);
        public static readonly PropertyInfo<int> GaragesProperty = RegisterProperty<int>(c => c.Garages);
        public static readonly PropertyInfo<SmartDate> TargetClosingDateProperty = RegisterProperty<SmartDate>(c => c.TargetClosingDate);
        public static readonly PropertyInfo<SmartDate> ProjectionStartDateProperty = RegisterProperty<SmartDate>(c => c.ProjectionStartDate);
        public static readonly PropertyInfo<string> ClosedByProperty = RegisterProperty<string>(c => c.ClosedBy);
        public static readonly PropertyInfo<string> ContrNoProperty = RegisterProperty<string>(c => c.ContrNo);
        public static readonly PropertyInfo<SmartDate> ContrDateProperty = RegisterProperty<SmartDate>(c => c.ContrDate);
        public static readonly PropertyInfo<SmartFloat> SellingPriceProperty = RegisterProperty<SmartFloat>(c => c.SellingPrice);
        public static readonly PropertyInfo<SmartFloat> FeesAmtProperty = RegisterProperty<SmartFloat>(c => c.FeesAmt);
        public static readonly PropertyInfo<SmartFloat> VatRateProperty = RegisterProperty<SmartFloat>(c => c.VatRate);
        public static readonly PropertyInfo<SmartFloat> DiscountProperty = RegisterProperty<SmartFloat>(c => c.Discount);
        public static readonly PropertyInfo<string> AnalP0Property = RegisterProperty<string>(c => c.AnalP0);
        public static readonly PropertyInfo<string> AnalP1Property = RegisterProperty<string>(c => c.AnalP1);
        public static readonly PropertyInfo<string> AnalP2Property = RegisterProperty<string>(c => c.AnalP2);
        public static readonly PropertyInfo<string> AnalP3Property = RegisterProperty<string>(c => c.AnalP3);
        public static readonly PropertyInfo<string> AnalP4Property = RegisterProperty<string>(c => c.AnalP4);
        public static readonly PropertyInfo<string> AnalP5Property = RegisterProperty<string>(c => c.AnalP5);
        public static readonly PropertyInfo<string> AnalP6Property = RegisterProperty<string>(c => c.AnalP6);
        public static readonly PropertyInfo<string> AnalP7Property = RegisterProperty<string>(c => c.AnalP7);
        public static readonly PropertyInfo<string> AnalP8Property = RegisterProperty<string>(c => c.AnalP8);
        public static readonly PropertyInfo<string> AnalP9Property = RegisterProperty<string>(c => c.AnalP9);
        public static readonly PropertyInfo<string> ExtDesc01Property = RegisterProperty<string>(c => c.ExtDesc01);
        public static readonly PropertyInfo<string> ExtDesc02Property = RegisterProperty<string>(c => c.ExtDesc02);
        public static readonly PropertyInfo<string> ExtDesc03Property = RegisterProperty<string>(c => c.ExtDesc03);
        public static readonly PropertyInfo<string> ExtDesc04Property = RegisterProperty<string>(c => c.ExtDesc04);
        public static readonly PropertyInfo<string> ExtDesc05Property = RegisterProperty<string>(c => c.ExtDesc05);
        public static readonly PropertyInfo<string> ExtDesc06Property = RegisterProperty<string>(c => c.ExtDesc06);
        public static readonly PropertyInfo<string> ExtDesc07Property = RegisterProperty<string>(c => c.ExtDesc07);
        public static readonly PropertyInfo<string> ExtDesc08Property = RegisterProperty<string>(c => c.ExtDesc08);
        public static readonly PropertyInfo<string> ExtDesc09Property = RegisterProperty<string>(c => c.ExtDesc09);
        public static readonly PropertyInfo<string> ExtDesc10Property = RegisterProperty<string>(c => c.ExtDesc10);
        /// <summary>
        /// Registered with an empty friendly name and an empty SmartDate default, so an unset audit
        /// date shows blank Text.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        public static readonly PropertyInfo<string> LockedProperty = RegisterProperty<string>(c => c.Locked);

        #endregion

        #region Helper Functions

        /// <summary>
        /// Trailing spaces are removed. This throws if PropertyId is still null.
        /// </summary>
        public override string ToString()
        {
            return PropertyId.TrimEnd();
        }

        /// <summary>
        /// Prepares a value for embedding between single quotes in SQL text. Null becomes an empty
        /// string, and each single quote is doubled, so a'b becomes a''b.
        /// </summary>
        private static String SqlText(String pValue)
        {
            return (pValue ?? string.Empty).Replace("'", "''");
        }

        #region IDocLink

        /// <summary>
        /// Joins the doc type and the key with '#'. For a doc type T and PropertyId U01 the result
        /// is T#U01.
        /// </summary>
        String IDocLink.GetDocLinkRef()
        {
            return string.Format("{0}#{1}", ((IDocLink)this).GetDocType(), this.PropertyId);
        }

        /// <summary>
        /// Derived from this object's runtime type rather than from any stored field.
        /// </summary>
        String IDocLink.GetDocType()
        {
            return this.GetType().ToEditableClassName().Leaf();
        }

        #endregion

        #endregion

        #region Common Rules

        /// <summary>
        /// Called at the end of AddBusinessRules. Its body is empty, so no extra rules come from
        /// it.
        /// </summary>
        void AddSharedCommonRules()
        {
        }

        /// <summary>
        /// Adds rules after the base rules, driven by the field metadata in
        /// ClassSchema&lt;PRO&gt;._fieldList. Each entry flagged Required gets a CSLA Required
        /// rule. Each entry with a non-empty regex pattern gets a RegExMatch rule. Both rules bind
        /// to the registered property whose name matches the entry.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();

            foreach (var f in ClassSchema<PRO>._fieldList.Values)
            {
                // GetRegisteredProperty looks the property up by name, so a schema entry's
                // PropertyName must equal a property registered in this class.
                if (f.Required) BusinessRules.AddRule(new Csla.Rules.CommonRules.Required(FieldManager.GetRegisteredProperty(f.PropertyName)));
                if (!string.IsNullOrEmpty(f.RegexPattern)) BusinessRules.AddRule(new Csla.Rules.CommonRules.RegExMatch(FieldManager.GetRegisteredProperty(f.PropertyName), f.RegexPattern));
            }


            AddSharedCommonRules();             // client / server shared common rules

        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Supplies the data-set code for every Criteria built by the static factory methods.
        /// Create, ExistsAsync and CopyBOAsync repeat the same lookup inline.
        /// </summary>
        static String GetDTB()
        {
            return EntityInfo.GetMasterEntityCode(typeof(PRO));
        }

        /// <summary>
        /// Parameterless create, reached through DataPortal.Create&lt;PRO&gt;() in the API helpers
        /// and in Fetch. It sets only DTB and leaves every other field at its registered default.
        /// RunLocal keeps it on the calling side of the data portal.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
            this.DTB = EntityInfo.GetMasterEntityCode(typeof(PRO));
        }

        /// <summary>
        /// On the API path the request goes straight to the REST create, with no existence check in
        /// this method. On the local path an existing key stops with an AlreadyExists business-rule
        /// message before DataPortal_Create runs.
        /// </summary>
        public static async Task<PRO> NewPROAsync(String pPropertyId)
        {

            if (AppConfig.UseAPIDataPortal(typeof(PRO)))
            {
                return await APIDataPortalCreateAsync(new Criteria() { DB = GetDTB(), PropertyId = pPropertyId });
            }

            if (await ExistsAsync(pPropertyId)) ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(PRO).ToString(), pPropertyId));
            return await DataPortal.CreateAsync<PRO>(new Criteria() { DB = GetDTB(), PropertyId = pPropertyId });
        }

        /// <summary>
        /// The API path returns null when the response carries no data. The local path runs
        /// DataPortal_Fetch, which leaves default values in place when no row matches the key.
        /// </summary>
        public static async Task<PRO> GetPROAsync(String pPropertyId)
        {

            if (AppConfig.UseAPIDataPortal(typeof(PRO)))
            {
                return await APIDataPortalFetchAsync(new Criteria() { DB = GetDTB(), PropertyId = pPropertyId });
            }

            return await DataPortal.FetchAsync<PRO>(new Criteria() { DB = GetDTB(), PropertyId = pPropertyId });
        }

        /// <summary>
        /// Both paths return a string. The API path returns the filter's parameter text, or an
        /// empty string when no response arrives. The local path returns the given id after
        /// DataPortal_Delete completes.
        /// </summary>
        public static async Task<String> DeletePROAsync(String pPropertyId)
        {

            if (AppConfig.UseAPIDataPortal(typeof(PRO)))
            {
                return await APIDataPortalDeleteAsync(new Criteria() { DB = GetDTB(), PropertyId = pPropertyId });
            }

            await DataPortal.DeleteAsync<PRO>(new Criteria() { DB = GetDTB(), PropertyId = pPropertyId });
            return pPropertyId;
        }

        /// <summary>
        /// Null or empty ids return false without any query. Otherwise it counts rows for the
        /// master data-set code and the id, and any count above zero means the key exists. The same
        /// SQL text goes either to the REST scalar call or to the local SQLCommander.
        /// </summary>
        public static async Task<Boolean> ExistsAsync(String pPropertyId)
        {
            if (string.IsNullOrEmpty(pPropertyId)) return false;

            String sqlStm = "SELECT COUNT(*) FROM pbs_REM_PROPERTY WHERE DTB='" + SqlText(EntityInfo.GetMasterEntityCode(typeof(PRO))) + "' AND PROPERTY_ID = '" + SqlText(pPropertyId) + "'";

            if (AppConfig.UseAPIDataPortal(typeof(PRO)))
            {
                return await RESTDataPortal.GetScalarIntegerAsync(sqlStm) > 0;
            }

            return await SQLCommander.GetScalarIntegerAsync(sqlStm) > 0;
        }



        #endregion

        #region Instance Methods

        /// <summary>
        /// Guards run in this order: not dirty, not savable, then a duplicate-key check for new
        /// objects only. ApplyEdit then commits any open edit level before saving. Callers must
        /// continue with the returned object. CSLA's SaveAsync returns a new instance, and the API
        /// path returns either an object mapped from the response or this same object when the
        /// response has no data.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            if (!IsDirty) ExceptionThower.WarningAndStop(ResStrConst.NotDirty(this));
            if (!IsSavable) ExceptionThower.WarningAndStop(ResStrConst.NotSavable(this));
            if (IsNew)
            {
                if (await ExistsAsync(this.PropertyId)) ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(this));
            }

            this.ApplyEdit();

            PRO StoreCopy = this;

            if (AppConfig.UseAPIDataPortal(typeof(PRO)))
            {
                StoreCopy = await APIDataPortalPostAsync(this);
            }
            else
            {
                StoreCopy = await this.SaveAsync();
            }

            // Outside batch saving mode each save clears the PROInfoList cache, so lists reload
            // the changed record. In batch mode this method skips that step.
            if (!JALRATO.Ctx.IsBatchSavingMode)
            {
                PROInfoList.InvalidateCache();
            }
            return StoreCopy;
        }

        /// <summary>
        /// Stops if the target id already exists. It then clones this object, moves the copy to the
        /// master data-set code under the new id, and marks it new so a later save inserts rather
        /// than updates. It re-runs the rules so the broken-rule state reflects the copy's values,
        /// then commits edits. The copy is returned unsaved.
        /// </summary>
        public async Task<PRO> CopyBOAsync(String pPropertyId)
        {

            if (await PRO.ExistsAsync(pPropertyId)) ExceptionThower.BusinessRuleStop(String.Format(Voca.Translate("CreateAlreadyExists"), this.GetType().PhoebusCommandDesc()));

            var cp = this.Clone();

            cp.DTB = EntityInfo.GetMasterEntityCode(typeof(PRO));
            cp.PropertyId = pPropertyId;

            cp.MarkNew();

            cp.BusinessRules.CheckRules();
            cp.ApplyEdit();

            return cp;
        }

        #endregion

        #region Command - CRUD

        #region API CRUD

        /// <summary>
        /// Starts from a locally created default object, so a response without data still yields a
        /// usable new object with DTB set. When the REST create returns data, a freshly mapped
        /// object replaces it. Either way the result is marked new, so the first save inserts it.
        /// </summary>
        private static async Task<PRO> APIDataPortalCreateAsync(Criteria criteria)
        {
            var obj = DataPortal.Create<PRO>();
            APIBOReader read = await RESTDataPortal.CreateAsync(APICommand: APICommand, pFilter: criteria.GetFilter());

            if ((read != null) && (read.Data != null))
            {
                obj = Fetch(read.Data);
            }

            obj.MarkNew();
            return obj;
        }

        /// <summary>
        /// Maps the REST response into a new object and marks it old, so a later save updates
        /// rather than inserts. A missing response or missing data yields null.
        /// </summary>
        private static async Task<PRO> APIDataPortalFetchAsync(Criteria criteria)
        {
            APIBOReader read = (await RESTDataPortal.FetchAsync<APIBOReader>(APICommand: APICommand, pFilter: criteria.GetFilter()));
            if ((read != null) && (read.Data != null))
            {
                PRO obj = Fetch(read.Data);
                obj.MarkOld();
                return obj;
            }
            return null;
        }

        /// <summary>
        /// Builds the target through the parameterless Create and then copies each dictionary entry
        /// onto the property of the same name. The true argument tells CSLA's DataMapper to skip
        /// entries it cannot map instead of throwing, so dictionary keys must match property names,
        /// not column names.
        /// </summary>
        private static PRO Fetch(Dictionary<String, Object> pDic)
        {
            PRO obj = DataPortal.Create<PRO>();
            Csla.Data.DataMapper.Map(pDic, obj, true);
            return obj;
        }

        /// <summary>
        /// When the REST save returns data, a new object is mapped from it and marked old, and the
        /// server's message is shown through AlertService. Otherwise the object passed in is
        /// returned unchanged, still carrying whatever new or dirty state it had.
        /// </summary>
        static async Task<PRO> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO)
        {
            var resp = await RESTDataPortal.SaveAsync(APICommand: APICommand, pBO: pBO);

            if ((resp != null) && (resp.Data != null))
            {
                var ret = Fetch(resp.Data);
                ret.MarkOld();

                AlertService.Alert(resp.Message);
                return ret;
            }
            else
                return (pBO as PRO);
        }

        /// <summary>
        /// Any non-null response counts as success: its message is shown and the criteria's filter
        /// is returned as parameter text. A null response returns an empty string.
        /// </summary>
        static async Task<String> APIDataPortalDeleteAsync(Criteria criteria)
        {
            var resp = await RESTDataPortal.DeleteAsync(APICommand: APICommand, pFilter: criteria.GetFilter());
            if (resp != null)
            {
                AlertService.Alert(resp.Message);
                return criteria.GetFilter().ToParametersString();

            }
            else return String.Empty;

        }

        #endregion

        #region DataPortal

        /// <summary>
        /// Runs for DataPortal.Create&lt;PRO&gt;(criteria). It assigns an empty or zero value to
        /// every field inside BypassPropertyChecks, so the setters trigger neither authorization
        /// nor rules during initialization.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            using (BypassPropertyChecks)
            {
                // Taken from the criteria: the master code for factory calls, and the current BE
                // code for the local-storage fetch.
                DTB = criteria.DB;
                PropertyId = criteria.PropertyId;
                Block = string.Empty;
                Floor = string.Empty;
                Dag = string.Empty;
                Caption = string.Empty;
                Market = string.Empty;
                this.PropType = string.Empty;
                PropLocation = string.Empty;
                // Stores "N", not an empty string.
                IsPromote = false;
                PriceType = string.Empty;
                PaymentTerm = string.Empty;
                Price = string.Empty;
                Price1 = string.Empty;
                Price2 = string.Empty;
                Price3 = string.Empty;
                Price4 = string.Empty;
                Age = string.Empty;
                Status = string.Empty;
                AgRecvDate = string.Empty;
                AgExprDate = string.Empty;
                SaleMethod = string.Empty;
                Branch = string.Empty;
                Negotiator = string.Empty;
                Notes = string.Empty;
                Street = string.Empty;
                TownCity = string.Empty;
                CountryState = string.Empty;
                ZipPostcode = string.Empty;
                LongLat = string.Empty;
                Owner = string.Empty;
                OLegalRep = string.Empty;
                Purchaser = string.Empty;
                PLegalRep = string.Empty;
                Descriptn = string.Empty;
                ShortDesc = string.Empty;
                Built = string.Empty;
                PlotArea = string.Empty;
                PlotAreaUnit = string.Empty;
                PlotAreaText = string.Empty;
                FloorArea = string.Empty;
                FloorAreaUnit = string.Empty;
                FloorAreaText = string.Empty;
                Floors = 0;
                Bathrooms = 0;
                Bedrooms = 0;
                LivingArea = 0;
                Garages = 0;
                TargetClosingDate = string.Empty;
                ProjectionStartDate = string.Empty;
                ClosedBy = string.Empty;
                ContrNo = string.Empty;
                ContrDate = string.Empty;
                SellingPrice = string.Empty;
                FeesAmt = string.Empty;
                VatRate = string.Empty;
                Discount = string.Empty;
                AnalP0 = string.Empty;
                AnalP1 = string.Empty;
                AnalP2 = string.Empty;
                AnalP3 = string.Empty;
                AnalP4 = string.Empty;
                AnalP5 = string.Empty;
                AnalP6 = string.Empty;
                AnalP7 = string.Empty;
                AnalP8 = string.Empty;
                AnalP9 = string.Empty;
                ExtDesc01 = string.Empty;
                ExtDesc02 = string.Empty;
                ExtDesc03 = string.Empty;
                ExtDesc04 = string.Empty;
                ExtDesc05 = string.Empty;
                ExtDesc06 = string.Empty;
                ExtDesc07 = string.Empty;
                ExtDesc08 = string.Empty;
                ExtDesc09 = string.Empty;
                ExtDesc10 = string.Empty;
                // Updated, UpdatedBy and Locked have private setters, so these assignments load
                // empty values without going through SetProperty.
                Updated = string.Empty;
                UpdatedBy = string.Empty;
                Locked = string.Empty;
            }

            // Runs every rule once against the empty values, so a new object starts with rules
            // such as Required already evaluated.
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// DTB must be set before ExecuteFetch, because the WHERE clause reads this.DTB rather than
        /// criteria.DB.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            this.DTB = criteria.DB;
            using (var cn = ConnectionFactory.GetDBConnection())
            {
                ExecuteFetch(cn, criteria);
            }
        }

        /// <summary>
        /// Shared by the server fetch and the local-storage fetch. It works against whichever
        /// connection it is given.
        /// </summary>
        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // Both key values pass through SqlText before being placed between single quotes.
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_REM_PROPERTY WHERE DTB='" + SqlText(this.DTB) + "' AND PROPERTY_ID = '" + SqlText(criteria.PropertyId) + "'");

                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    FetchObject(dr);
                }
            }
        }

        /// <summary>
        /// Reads at most the first row. If the query returns none, every property keeps its earlier
        /// value and no error is raised here. Text columns are trimmed of trailing spaces before
        /// loading.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            if (dr.Read())
            {
                using (BypassPropertyChecks)
                {
                    LoadProperty(PropertyIdProperty, dr.GetString("PROPERTY_ID").TrimEnd());
                    LoadProperty(CaptionProperty, dr.GetString("CAPTION").TrimEnd());
                    LoadProperty(MarketProperty, dr.GetString("MARKET").TrimEnd());
                    LoadProperty(PropTypeProperty, dr.GetString("PROP_TYPE").TrimEnd());
                    LoadProperty(PropLocationProperty, dr.GetString("PROP_LOCATION").TrimEnd());
                    LoadProperty(IsPromoteProperty, dr.GetString("IS_PROMOTE").TrimEnd());
                    LoadProperty(PriceTypeProperty, dr.GetString("PRICE_TYPE").TrimEnd());
                    LoadPropertyConvert<SmartFloat, Decimal>(PriceProperty, dr.GetDecimal("PRICE"));
                    LoadPropertyConvert<SmartFloat, Decimal>(Price1Property, dr.GetDecimal("PRICE1"));
                    LoadPropertyConvert<SmartFloat, Decimal>(Price2Property, dr.GetDecimal("PRICE2"));
                    LoadPropertyConvert<SmartFloat, Decimal>(Price3Property, dr.GetDecimal("PRICE3"));
                    LoadPropertyConvert<SmartFloat, Decimal>(Price4Property, dr.GetDecimal("PRICE4"));
                    LoadProperty(AgeProperty, dr.GetString("AGE").TrimEnd());
                    // STATUS holds Status in characters 0 to 9 and Dag in characters 10 to 14.
                    // PadRight(15) keeps both Substring calls in range for short or empty stored
                    // values. For example, "SOLD" padded to 15 gives Status "SOLD" and Dag "", and
                    // "SOLD      D1   " gives "SOLD" and "D1".
                    string temp = dr.GetString("STATUS").PadRight(15);
                    Status = temp.Substring(0, 10).Trim(); // 增加空格，避免设置时被带出，蚕食了dag空间
                    Dag = temp.Substring(10, 5).Trim();
                    // Dates are stored as Int32 and converted into SmartDate when loaded.
                    LoadPropertyConvert<SmartDate, Int32>(AgRecvDateProperty, dr.GetInt32("AG_RECV_DATE"));
                    LoadPropertyConvert<SmartDate, Int32>(AgExprDateProperty, dr.GetInt32("AG_EXPR_DATE"));
                    LoadProperty(SaleMethodProperty, dr.GetString("SALE_METHOD").TrimEnd());
                    LoadProperty(BranchProperty, dr.GetString("BRANCH").TrimEnd());
                    LoadProperty(NegotiatorProperty, dr.GetString("NEGOTIATOR").TrimEnd());
                    LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
                    LoadProperty(StreetProperty, dr.GetString("STREET").TrimEnd());
                    LoadProperty(TownCityProperty, dr.GetString("TOWN_CITY").TrimEnd());
                    LoadProperty(CountryStateProperty, dr.GetString("COUNTRY_STATE").TrimEnd());
                    LoadProperty(ZipPostcodeProperty, dr.GetString("ZIP_POSTCODE").TrimEnd());
                    LoadProperty(LongLatProperty, dr.GetString("LONG_LAT").TrimEnd());
                    LoadProperty(OwnerProperty, dr.GetString("OWNER").TrimEnd());
                    LoadProperty(OLegalRepProperty, dr.GetString("O_LEGAL_REP").TrimEnd());
                    LoadProperty(PurchaserProperty, dr.GetString("PURCHASER").TrimEnd());
                    LoadProperty(PLegalRepProperty, dr.GetString("P_LEGAL_REP").TrimEnd());
                    LoadProperty(DescriptnProperty, dr.GetString("DESCRIPTN").TrimEnd());
                    LoadProperty(ShortDescProperty, dr.GetString("SHORT_DESC").TrimEnd());
                    LoadProperty(BuiltProperty, dr.GetString("BUILT").TrimEnd());
                    LoadPropertyConvert<SmartFloat, Decimal>(PlotAreaProperty, dr.GetDecimal("PLOT_AREA"));
                    LoadProperty(PlotAreaUnitProperty, dr.GetString("PLOT_AREA_UNIT").TrimEnd());
                    LoadProperty(PlotAreaTextProperty, dr.GetString("PLOT_AREA_TEXT").TrimEnd());
                    LoadPropertyConvert<SmartFloat, Decimal>(FloorAreaProperty, dr.GetDecimal("FLOOR_AREA"));
                    LoadProperty(FloorAreaUnitProperty, dr.GetString("FLOOR_AREA_UNIT").TrimEnd());
                    LoadProperty(FloorAreaTextProperty, dr.GetString("FLOOR_AREA_TEXT").TrimEnd());
                    LoadProperty(FloorsProperty, dr.GetInt32("FLOORS"));
                    LoadProperty(BathroomsProperty, dr.GetInt32("BATHROOMS"));
                    LoadProperty(BedroomsProperty, dr.GetInt32("BEDROOMS"));
                    LoadProperty(LivingAreaProperty, dr.GetInt32("LIVING_AREA"));
                    LoadProperty(GaragesProperty, dr.GetInt32("GARAGES"));
                    LoadPropertyConvert<SmartDate, Int32>(TargetClosingDateProperty, dr.GetInt32("TARGET_CLOSING_DATE"));
                    LoadProperty(ClosedByProperty, dr.GetString("CLOSED_BY").TrimEnd());
                    LoadProperty(ContrNoProperty, dr.GetString("CONTR_NO").TrimEnd());
                    LoadPropertyConvert<SmartDate, Int32>(ContrDateProperty, dr.GetInt32("CONTR_DATE"));
                    LoadPropertyConvert<SmartFloat, Decimal>(SellingPriceProperty, dr.GetDecimal("SELLING_PRICE"));
                    LoadPropertyConvert<SmartFloat, Decimal>(FeesAmtProperty, dr.GetDecimal("FEES_AMT"));
                    LoadPropertyConvert<SmartFloat, Decimal>(VatRateProperty, dr.GetDecimal("VAT_RATE"));
                    LoadPropertyConvert<SmartFloat, Decimal>(DiscountProperty, dr.GetDecimal("DISCOUNT"));
                    LoadProperty(BlockProperty, dr.GetString("ANAL_P0").TrimEnd()); // Floor, Block, DAG are put in analytical CD for historic reason. We move them to separate columns
                    // Copies the loaded Block into AnalP0, so code reading AnalP0 sees the same
                    // value.
                    this.AnalP0 = this.Block;
                    LoadProperty(FloorProperty, dr.GetString("ANAL_P1").TrimEnd()); // Floor, Block, DAG are put in analytical CD for historic reason. We move them to separate columns
                    // Copies the loaded Floor into AnalP1 in the same way.
                    this.AnalP1 = this.Floor;
                    LoadProperty(AnalP2Property, dr.GetString("ANAL_P2").TrimEnd());
                    LoadProperty(AnalP3Property, dr.GetString("ANAL_P3").TrimEnd());
                    LoadProperty(AnalP4Property, dr.GetString("ANAL_P4").TrimEnd());
                    LoadProperty(AnalP5Property, dr.GetString("ANAL_P5").TrimEnd());
                    LoadProperty(AnalP6Property, dr.GetString("ANAL_P6").TrimEnd());
                    LoadProperty(AnalP7Property, dr.GetString("ANAL_P7").TrimEnd());
                    LoadProperty(AnalP8Property, dr.GetString("ANAL_P8").TrimEnd());
                    LoadProperty(AnalP9Property, dr.GetString("ANAL_P9").TrimEnd());
                    LoadProperty(ExtDesc01Property, dr.GetString("EXT_DESC01").TrimEnd());
                    LoadProperty(ExtDesc02Property, dr.GetString("EXT_DESC02").TrimEnd());
                    LoadProperty(ExtDesc03Property, dr.GetString("EXT_DESC03").TrimEnd());
                    LoadProperty(ExtDesc04Property, dr.GetString("EXT_DESC04").TrimEnd());
                    LoadProperty(ExtDesc05Property, dr.GetString("EXT_DESC05").TrimEnd());
                    LoadProperty(ExtDesc06Property, dr.GetString("EXT_DESC06").TrimEnd());
                    LoadProperty(ExtDesc07Property, dr.GetString("EXT_DESC07").TrimEnd());
                    LoadProperty(ExtDesc08Property, dr.GetString("EXT_DESC08").TrimEnd());
                    LoadProperty(ExtDesc09Property, dr.GetString("EXT_DESC09").TrimEnd());
                    LoadProperty(ExtDesc10Property, dr.GetString("EXT_DESC10").TrimEnd());
                    // Audit values are loaded here and are otherwise read-only to callers.
                    LoadPropertyConvert<SmartDate, Int32>(UpdatedProperty, dr.GetInt32("UPDATED"));
                    LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
                    LoadProperty(LockedProperty, dr.GetString("LOCKED").TrimEnd());
                }
            }
        }

        /// <summary>
        /// Insert and update call the same stored procedure with the same parameter set.
        /// CopyToLocalStorageAsync reuses this insert routine as well.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (var cn = ConnectionFactory.GetDBConnection())
            {
                ExecuteInsert(cn);
            }
        }

        /// <summary>
        /// Creates a text command, then calls SetDBCommand with CommandType.StoredProcedure and the
        /// procedure name before the parameters are added.
        /// </summary>
        private void ExecuteInsert(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_PRO_InsertUpdate");
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
            }
        }

        private void AddInsertParameters(IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@DTB", this.ReadProperty(DTBProperty));
            cm.Parameters.AddWithValue("@SITE", Site);
            cm.Parameters.AddWithValue("@PROPERTY_ID", this.ReadProperty(PropertyIdProperty));
            cm.Parameters.AddWithValue("@CAPTION", this.ReadProperty(CaptionProperty));
            cm.Parameters.AddWithValue("@MARKET", this.ReadProperty(MarketProperty));
            cm.Parameters.AddWithValue("@PROP_TYPE", this.ReadProperty(PropTypeProperty));
            cm.Parameters.AddWithValue("@PROP_LOCATION", this.ReadProperty(PropLocationProperty));
            cm.Parameters.AddWithValue("@IS_PROMOTE", this.ReadProperty(IsPromoteProperty));
            cm.Parameters.AddWithValue("@PRICE_TYPE", this.ReadProperty(PriceTypeProperty));
            cm.Parameters.AddWithValue("@PRICE", this.ReadPropertyConvert<SmartFloat, Decimal>(PriceProperty));
            cm.Parameters.AddWithValue("@PRICE1", this.ReadPropertyConvert<SmartFloat, Decimal>(Price1Property));
            cm.Parameters.AddWithValue("@PRICE2", this.ReadPropertyConvert<SmartFloat, Decimal>(Price2Property));
            cm.Parameters.AddWithValue("@PRICE3", this.ReadPropertyConvert<SmartFloat, Decimal>(Price3Property));
            cm.Parameters.AddWithValue("@PRICE4", this.ReadPropertyConvert<SmartFloat, Decimal>(Price4Property));
            cm.Parameters.AddWithValue("@AGE", this.ReadProperty(AgeProperty));
            // Rebuilds the packed STATUS layout that FetchObject unpacks. Status "SOLD" and Dag
            // "D1" become "SOLD" plus six spaces followed by "D1" plus three spaces, 15 characters
            // in all. Values longer than 10 or 5 characters are not cut here.
            string tmp = Status.PadRight(10) + Dag.PadRight(5);
            cm.Parameters.AddWithValue("@STATUS", tmp);
            cm.Parameters.AddWithValue("@AG_RECV_DATE", this.ReadPropertyConvert<SmartDate, Int32>(AgRecvDateProperty));
            cm.Parameters.AddWithValue("@AG_EXPR_DATE", this.ReadPropertyConvert<SmartDate, Int32>(AgExprDateProperty));
            cm.Parameters.AddWithValue("@SALE_METHOD", this.ReadProperty(SaleMethodProperty));
            cm.Parameters.AddWithValue("@BRANCH", this.ReadProperty(BranchProperty));
            cm.Parameters.AddWithValue("@NEGOTIATOR", this.ReadProperty(NegotiatorProperty));
            cm.Parameters.AddWithValue("@NOTES", this.ReadProperty(NotesProperty));
            cm.Parameters.AddWithValue("@STREET", this.ReadProperty(StreetProperty));
            cm.Parameters.AddWithValue("@TOWN_CITY", this.ReadProperty(TownCityProperty));
            cm.Parameters.AddWithValue("@COUNTRY_STATE", this.ReadProperty(CountryStateProperty));
            cm.Parameters.AddWithValue("@ZIP_POSTCODE", this.ReadProperty(ZipPostcodeProperty));
            cm.Parameters.AddWithValue("@LONG_LAT", this.ReadProperty(LongLatProperty));
            cm.Parameters.AddWithValue("@OWNER", this.ReadProperty(OwnerProperty));
            cm.Parameters.AddWithValue("@O_LEGAL_REP", this.ReadProperty(OLegalRepProperty));
            cm.Parameters.AddWithValue("@PURCHASER", this.ReadProperty(PurchaserProperty));
            cm.Parameters.AddWithValue("@P_LEGAL_REP", this.ReadProperty(PLegalRepProperty));
            cm.Parameters.AddWithValue("@DESCRIPTN", this.ReadProperty(DescriptnProperty));
            cm.Parameters.AddWithValue("@SHORT_DESC", this.ReadProperty(ShortDescProperty));
            cm.Parameters.AddWithValue("@BUILT", this.ReadProperty(BuiltProperty));
            cm.Parameters.AddWithValue("@PLOT_AREA", this.ReadPropertyConvert<SmartFloat, Decimal>(PlotAreaProperty));
            cm.Parameters.AddWithValue("@PLOT_AREA_UNIT", this.ReadProperty(PlotAreaUnitProperty));
            cm.Parameters.AddWithValue("@PLOT_AREA_TEXT", this.ReadProperty(PlotAreaTextProperty));
            cm.Parameters.AddWithValue("@FLOOR_AREA", this.ReadPropertyConvert<SmartFloat, Decimal>(FloorAreaProperty));
            cm.Parameters.AddWithValue("@FLOOR_AREA_UNIT", this.ReadProperty(FloorAreaUnitProperty));
            cm.Parameters.AddWithValue("@FLOOR_AREA_TEXT", this.ReadProperty(FloorAreaTextProperty));
            cm.Parameters.AddWithValue("@FLOORS", this.ReadProperty(FloorsProperty));
            cm.Parameters.AddWithValue("@BATHROOMS", this.ReadProperty(BathroomsProperty));
            cm.Parameters.AddWithValue("@BEDROOMS", this.ReadProperty(BedroomsProperty));
            cm.Parameters.AddWithValue("@LIVING_AREA", this.ReadProperty(LivingAreaProperty));
            cm.Parameters.AddWithValue("@GARAGES", this.ReadProperty(GaragesProperty));
            cm.Parameters.AddWithValue("@TARGET_CLOSING_DATE", this.ReadPropertyConvert<SmartDate, Int32>(TargetClosingDateProperty));
            cm.Parameters.AddWithValue("@CLOSED_BY", this.ReadProperty(ClosedByProperty));
            cm.Parameters.AddWithValue("@CONTR_NO", this.ReadProperty(ContrNoProperty));
            cm.Parameters.AddWithValue("@CONTR_DATE", this.ReadPropertyConvert<SmartDate, Int32>(ContrDateProperty));
            cm.Parameters.AddWithValue("@SELLING_PRICE", this.ReadPropertyConvert<SmartFloat, Decimal>(SellingPriceProperty));
            cm.Parameters.AddWithValue("@FEES_AMT", this.ReadPropertyConvert<SmartFloat, Decimal>(FeesAmtProperty));
            cm.Parameters.AddWithValue("@VAT_RATE", this.ReadPropertyConvert<SmartFloat, Decimal>(VatRateProperty));
            cm.Parameters.AddWithValue("@DISCOUNT", this.ReadPropertyConvert<SmartFloat, Decimal>(DiscountProperty));
            // The private AnalP0 and AnalP1 values are not sent; Block and Floor fill these two
            // columns.
            cm.Parameters.AddWithValue("@ANAL_P0", this.ReadProperty(BlockProperty)); // Floor, Block, DAG are put in analytical CD for historic reason. We move them to separate columns
            cm.Parameters.AddWithValue("@ANAL_P1", this.ReadProperty(FloorProperty)); // Floor, Block, DAG are put in analytical CD for historic reason. We move them to separate columns
            cm.Parameters.AddWithValue("@ANAL_P2", this.ReadProperty(AnalP2Property));
            cm.Parameters.AddWithValue("@ANAL_P3", this.ReadProperty(AnalP3Property));
            cm.Parameters.AddWithValue("@ANAL_P4", this.ReadProperty(AnalP4Property));
            cm.Parameters.AddWithValue("@ANAL_P5", this.ReadProperty(AnalP5Property));
            cm.Parameters.AddWithValue("@ANAL_P6", this.ReadProperty(AnalP6Property));
            cm.Parameters.AddWithValue("@ANAL_P7", this.ReadProperty(AnalP7Property));
            cm.Parameters.AddWithValue("@ANAL_P8", this.ReadProperty(AnalP8Property));
            cm.Parameters.AddWithValue("@ANAL_P9", this.ReadProperty(AnalP9Property));
            cm.Parameters.AddWithValue("@EXT_DESC01", this.ReadProperty(ExtDesc01Property));
            cm.Parameters.AddWithValue("@EXT_DESC02", this.ReadProperty(ExtDesc02Property));
            cm.Parameters.AddWithValue("@EXT_DESC03", this.ReadProperty(ExtDesc03Property));
            cm.Parameters.AddWithValue("@EXT_DESC04", this.ReadProperty(ExtDesc04Property));
            cm.Parameters.AddWithValue("@EXT_DESC05", this.ReadProperty(ExtDesc05Property));
            cm.Parameters.AddWithValue("@EXT_DESC06", this.ReadProperty(ExtDesc06Property));
            cm.Parameters.AddWithValue("@EXT_DESC07", this.ReadProperty(ExtDesc07Property));
            cm.Parameters.AddWithValue("@EXT_DESC08", this.ReadProperty(ExtDesc08Property));
            cm.Parameters.AddWithValue("@EXT_DESC09", this.ReadProperty(ExtDesc09Property));
            cm.Parameters.AddWithValue("@EXT_DESC10", this.ReadProperty(ExtDesc10Property));
            // Audit values come from today's date, converted by ToSunDate, and the current user
            // code, not from the Updated and UpdatedBy properties.
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            cm.Parameters.AddWithValue("@UPDATED_BY", UserInfo.CurrentUserCode);
            cm.Parameters.AddWithValue("@LOCKED", this.ReadProperty(LockedProperty));

            // @IMG is always sent as a null value. A SqliteCommand gets DBNull.Value, and any
            // other command gets SqlBinary.Null.
            if (cm is SqliteCommand)
            {
                (cm as SqliteCommand).Parameters.AddWithValue("@IMG", DBNull.Value);
            }
            else
                cm.Parameters.AddWithValue("@IMG", SqlBinary.Null);

        }

        /// <summary>
        /// Uses the same stored procedure and the same AddInsertParameters call as ExecuteInsert.
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (var cn = ConnectionFactory.GetDBConnection())
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.SetDBCommand(CommandType.StoredProcedure, "pbs_PRO_InsertUpdate");
                    AddInsertParameters(cm);
                    cm.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Sends both DELETE statements in one command, joined by a semicolon: first the property
        /// row, then its rows in pbs_REM_PROPERTY_ROOMS for the same data set and id.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection())
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.CommandText = "DELETE FROM pbs_REM_PROPERTY WHERE DTB='" + SqlText(criteria.DB) + "' AND PROPERTY_ID = '" + SqlText(criteria.PropertyId) + "';" + Environment.NewLine;
                    cm.CommandText += "DELETE FROM pbs_REM_PROPERTY_ROOMS WHERE DTB='" + SqlText(criteria.DB) + "' AND PROPERTY_ID= '" + SqlText(criteria.PropertyId) + "'";
                    cm.ExecuteNonQuery();
                }
            }
        }

        #endregion


        #endregion

        #region Scripts

        /// <summary>
        /// Builds the script task shown on the item form under caption key "Maps". Using nameof
        /// ties the chained call to the GoogleMaps method, so the link still holds if that method
        /// is renamed.
        /// </summary>
        UITasks GoogleMaps_Imp()
        {
            var tsk = new UITasks(this) { CaptionKey = "Maps", ButtonLocation = ScriptButtonLocation.ItemForm } ;
            tsk.AddCallMethod(ChainedTaskType.Method, nameof(GoogleMaps));
            return tsk;
        }

        /// <summary>
        /// Passes the URL from MyGoogleMapUrl to RunURLService without awaiting the returned task.
        /// </summary>
        void GoogleMaps()
        {
            RunURLService.RunAsync(new CmdArg(MyGoogleMapUrl()));
        }

        /// <summary>
        /// A non-empty LongLat wins and is appended trimmed. Otherwise each non-empty address part
        /// is appended with spaces turned into '+' and followed by ",+". For example, Street "A B"
        /// and TownCity "C" give the base URL followed by "A+B,+C,+". With no address parts at all,
        /// the bare base URL is returned.
        /// </summary>
        String MyGoogleMapUrl()
        {
            String lsUrl = "http://maps.google.com/maps?q=";

            if (!string.IsNullOrEmpty(LongLat))
            {
                lsUrl += LongLat.Trim();
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(lsUrl);
                if (!string.IsNullOrEmpty(Street))
                {
                    sb.Append(Street.Replace(" ", "+") + ",+");
                }
                if (!string.IsNullOrEmpty(TownCity))
                {
                    sb.Append(TownCity.Replace(" ", "+") + ",+");
                }
                if (!string.IsNullOrEmpty(CountryState))
                {
                    sb.Append(CountryState.Replace(" ", "+") + ",+");
                }
                if (!string.IsNullOrEmpty(ZipPostcode))
                {
                    // Unlike the other parts, the postcode keeps its spaces.
                    sb.Append(ZipPostcode + ",+");
                }
                lsUrl = sb.ToString();
            }
            
            return lsUrl;
        }

        /// <summary>
        /// Keys are compared ignoring case, so "googlemap" finds the same entry. A new dictionary
        /// and a new task are built on every call.
        /// </summary>
        Dictionary<String, UITasks> ISupportScripts.GetScriptDictionary()
        {
            return new Dictionary<String, UITasks>(StringComparer.OrdinalIgnoreCase)
            {
                { "GoogleMap", GoogleMaps_Imp() } 
            };

        }

        #endregion

        #region Externel Functions

        /// <summary>
        /// Reads the unit-caption setting. An empty setting returns Caption. A setting starting
        /// with "=" is evaluated as a formula against this object. Any other setting is passed to
        /// DataMapper.GetPropertyValue as the property to read from this object.
        /// </summary>
        public String GetUnitCaption()
        {
            String ss = GetProperty_Imp.GetSettingProperty("JALRATO.BO.RE.Settings.HandoverUnitCaption");
            if (string.IsNullOrEmpty(ss)) return Caption;
            else if (ss.StartsWith("="))
            {
                return FormulaService.Evaluate(ss, this, "").DNz("");
            }
            else
                return JALRATO.Helper.DataMapper.GetPropertyValue(this, ss, ss).DNz("");
        }

        #endregion

        #region ISupportLocalStorage

        /// <summary>
        /// Writes this object into the SQLite store through the same insert routine and
        /// stored-procedure call as DataPortal_Insert. The work is synchronous, and the method
        /// returns an already completed task.
        /// </summary>
        Task ISupportLocalStorage.CopyToLocalStorageAsync()
        {
            using (var cn = SqliteProvider.GetConnection())
            {
                ExecuteInsert(cn);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Creates a fresh object through DataPortal_Create with the current BE code and the id, so
        /// every field starts empty with rules checked, then overwrites it from the SQLite row. If
        /// no row exists, the empty object is still returned. Rules are not re-run after the fetch.
        /// </summary>
        Task<ISupportLocalStorage> ISupportLocalStorage.FetchFromLocalStorageAsync(String pObjectId)
        {
            var crt = new Criteria() { DB = EntityInfo.CurrentBECode, PropertyId = pObjectId };
            var BO = DataPortal.Create<PRO>(crt);
            // ExecuteFetch reads this.DTB for its WHERE clause, so DTB is set here before
            // fetching.
            BO.DTB = EntityInfo.CurrentBECode;

            using (var cn = SqliteProvider.GetConnection())
            {
                BO.ExecuteFetch(cn, crt);
            }

            return Task.FromResult((ISupportLocalStorage)BO);
        }

        /// <summary>
        /// Targets the SQLite store with the current BE code and the given id, for both the
        /// property row and its rooms. The work is synchronous, and the method returns a completed
        /// task.
        /// </summary>
        Task ISupportLocalStorage.DeleteInLocalStorageAsync(String pObjectId)
        {
            var criteria = new Criteria() { DB = EntityInfo.CurrentBECode, PropertyId = pObjectId };
            using (var cn = SqliteProvider.GetConnection())
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.CommandText = "DELETE FROM pbs_REM_PROPERTY WHERE DTB='" + SqlText(criteria.DB) + "' AND PROPERTY_ID = '" + SqlText(criteria.PropertyId) + "';" + Environment.NewLine;
                    cm.ExecuteNonQuery();
                    cm.CommandText += "DELETE FROM pbs_REM_PROPERTY_ROOMS WHERE DTB='" + SqlText(criteria.DB) + "' AND PROPERTY_ID= '" + SqlText(criteria.PropertyId) + "'";
                    cm.ExecuteNonQuery();
                }
            }
            return Task.CompletedTask;
        }

        #endregion

        #region Criteria

        /// <summary>
        /// Marked Serializable so it can travel through the data portal. DB is inherited from CRB,
        /// and PropertyId is registered here.
        /// </summary>
        [Serializable()]
        private class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<string> PropertyIdProperty = RegisterProperty<string>(c => c.PropertyId);

            public string PropertyId
            {
                get { return ReadProperty(PropertyIdProperty); }
                set { LoadProperty(PropertyIdProperty, value); }
            }

            /// <summary>
            /// Only PropertyId goes into the REST filter, under a case-insensitive key. The DB
            /// value is not included.
            /// </summary>
            internal Dictionary<String, String> GetFilter()
            {
                return new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase)
                {
                    { "PropertyId", PropertyId }
                };
            }

            /// <summary>
            /// Throws if PropertyId has not been set.
            /// </summary>
            public override string ToString()
            {
                return PropertyId.TrimEnd();
            }
        }

        #endregion

    }
}
