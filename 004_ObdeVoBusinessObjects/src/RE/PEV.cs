/*
 * Represents one editable property event row, keyed by an entity code (DTB) and an integer LineNo,
 * with reference codes, ten amounts, five extra dates, ten analysis codes and five extra
 * descriptions. Each static factory method decides per call, through
 * Ctx.AppConfig.UseAPIDataPortal, whether to use a REST API portal or the CSLA DataPortal. The
 * DataPortal path runs the private Create, Fetch, Insert, Update and Delete methods, which work on
 * the database directly. Insert runs inside a transaction: it numbers the row one above the
 * entity's highest LineNo, then writes all columns through one stored procedure that also serves
 * updates. The value in EventType chooses the subform used for editing and supplies the captions
 * for the generic value, date, description and analysis fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

using Csla;
using Csla.Data;
using Csla.Serialization;

using JALRATO.Helper;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;

using JALRATO.BO;
using JALRATO.BO.LA;
using JALRATO.SmartData;
using JALRATO.Services.UI;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Exceptions;
using JALRATO.Interfaces;
using JALRATO.API;
using JALRATO.Database;


namespace JALRATO.BO.RE
{
  // This is a Editable Root object: PEV
  // Inherits CSLA Library's Editable Base class and Its Interfaces

  [Serializable()]
  [DBAttribute(TableName = "pbs_REM_EVENT")]
  [PhoebusCommandAttribute(Desc="Property Event")]

  public class PEV : EBO<PEV>, IEditable, IDocLink, IRequireDataType, ISupportDynamicCaption
  { 
    // Constants
    #region [Constants] 

    public const string APICommand = "pbs_bo_re_pev";

    #endregion
    
    // Properties
    #region [Properties]

    public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);
    private string DTB
    {
      get { return ReadProperty<string>(DTBProperty); }
      // LoadProperty stores the value without running rules or marking the object dirty, so
      // changing DTB alone does not make the object savable.
      set { LoadProperty<string>(DTBProperty, value); }
    }

    /// <summary>
    /// Row number within one DTB. Together with DTB it identifies a row in every SELECT and DELETE
    /// and in the stored procedure call.
    /// </summary>
    public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
    /// <summary>
    /// Flags LineNo as the key and identity column for data binding.
    /// </summary>
    [DataObjectField(true, true)]
    public int LineNo
    {
      get { return GetProperty<int>(LineNoProperty); }
      // Set only inside the class: DataPortal_Create takes it from the criteria, FetchObject from
      // the LINE_NO column, CopyBOAsync from its argument, and GetLineNo during insert, which
      // overwrites any earlier value.
      private set  { LoadProperty<int>(LineNoProperty, value); }
    }

    public static readonly PropertyInfo<string> EventTypeProperty = RegisterProperty<string>(c => c.EventType);
    /// <summary>
    /// EventType selects the event definition used by GetSubform, AskForDataTypeAsync and
    /// GetCaption, so changing it changes the captions shown for the generic fields.
    /// </summary>
    [Rule(Required=true)]
    public string EventType
    { 
      get { return GetProperty<string>(EventTypeProperty); }
      set  { SetProperty<string>(EventTypeProperty, value) ; }
    }

    /// <summary>
    /// Held as a SmartDate but exposed as text. The database stores it in an integer column,
    /// converted by LoadPropertyConvert on fetch and ReadPropertyConvert on insert.
    /// </summary>
    public static readonly PropertyInfo<SmartDate> EventDateProperty = RegisterProperty<SmartDate>(c => c.EventDate);
    [Rule(Required=true)]
    [CellInfo("Calendar", GroupName= "DateTime")]
    public string EventDate
    { 
      // Returns the SmartDate's Text, so callers get a string even for an empty date.
      get { return GetProperty<SmartDate>(EventDateProperty).Text; }
      // The incoming string is converted into a SmartDate, so the accepted input format is
      // whatever SmartDate parses.
      set  { SetPropertyConvert<SmartDate, string>(EventDateProperty, value); }
    }

    public static readonly PropertyInfo<string> ClientIdProperty = RegisterProperty<string>(c => c.ClientId);
    [CellInfo("JALRATO.BO.LA.CL", GroupName= "Reference")]
    public string ClientId
    { 
      get { return GetProperty<string>(ClientIdProperty); }
      set  { SetProperty<string>(ClientIdProperty, value); }
    }

    /// <summary>
    /// PropertyId also feeds GetDocLinkRef, which builds the document link from it rather than from
    /// LineNo.
    /// </summary>
    public static readonly PropertyInfo<string> PropertyIdProperty = RegisterProperty<string>(c => c.PropertyId);
    [CellInfo("JALRATO.BO.RE.PRO", GroupName= "Reference")]
    public string PropertyId
    { 
      get { return GetProperty<string>(PropertyIdProperty); }
      set  { SetProperty<string>(PropertyIdProperty, value); }
    }
    
    public static readonly PropertyInfo<string> ContractIdProperty = RegisterProperty<string>(c => c.ContractId);
    [CellInfo("JALRATO.BO.RE.CTR", GroupName= "Reference")]
    public string ContractId
    { 
      get { return GetProperty<string>(ContractIdProperty); }
      set  { SetProperty<string>(ContractIdProperty, value); }
    }

    public static readonly PropertyInfo<string> LocationProperty = RegisterProperty<string>(c => c.Location);
    /// <summary>
    /// Location's cell names the same class in its CellInfo as PropertyId's cell.
    /// </summary>
    [CellInfo("JALRATO.BO.RE.PRO", GroupName= "Reference")]
    public string Location
    { 
      get { return GetProperty<string>(LocationProperty); }
      set  { SetProperty<string>(LocationProperty, value); }
    }
    
    public static readonly PropertyInfo<string> AssetCodeProperty = RegisterProperty<string>(c => c.AssetCode);
    [CellInfo("JALRATO.BO.FA.AR", GroupName= "Reference")]
    public string AssetCode
    { 
      get { return GetProperty<string>(AssetCodeProperty); }
      set  { SetProperty<string>(AssetCodeProperty, value); }
    }

    public static readonly PropertyInfo<string> AccntCodeProperty = RegisterProperty<string>(c => c.AccntCode);
    [CellInfo("JALRATO.BO.LA.CA", GroupName= "Reference")]
    public string AccntCode
    { 
      get { return GetProperty<string>(AccntCodeProperty); }
      set  { SetProperty<string>(AccntCodeProperty, value); }
    }

    public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);
    /// <summary>
    /// AddBusinessRules turns required schema fields into CSLA Required rules on the property with
    /// the same name.
    /// </summary>
    [Rule(Required= true)]
    [CellInfo(Tips= "Event Description", GroupName= "Details")]
    public string Descriptn
    { 
      get { return GetProperty<string>(DescriptnProperty); }
      set  { SetProperty<string>(DescriptnProperty, value); }
    }

    public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
    /// <summary>
    /// Notes is edited as rich text but is stored and trimmed like any other string column.
    /// </summary>
    [CellInfo(ControlType= CtrlType.RichTxt, GroupName= "Details")]
    public string Notes
    { 
      get { return GetProperty<string>(NotesProperty); }
      set  { SetProperty<string>(NotesProperty, value); }
    }

    /// <summary>
    /// Each EvValue is held as a SmartFloat and read and written as a string through
    /// GetPropertyConvert and SetPropertyConvert. On fetch and insert it is converted to and from
    /// the decimal column with the matching number.
    /// </summary>
    public static readonly PropertyInfo<SmartFloat> EvValue0Property = RegisterProperty<SmartFloat>(c => c.EvValue0);
    [CellInfo(DataType= CellDataType.Amount, GroupName= "Values")]
    public string EvValue0
    { 
      get { return GetPropertyConvert<SmartFloat, string>(EvValue0Property); }
      set  { SetPropertyConvert<SmartFloat, string>(EvValue0Property, value); }
    }

    public static readonly PropertyInfo<SmartFloat> EvValue1Property = RegisterProperty<SmartFloat>(c => c.EvValue1);
    [CellInfo(DataType= CellDataType.Amount, GroupName= "Values")]
    public string EvValue1
    { 
      get { return GetPropertyConvert<SmartFloat, string>(EvValue1Property); }
      set  { SetPropertyConvert<SmartFloat, string>(EvValue1Property, value); }
    }

    /// <summary>
    /// EvValue3 is registered before EvValue2. Fetch, create and insert address each value by its
    /// own property and column name, so this order does not change which column feeds which
    /// property.
    /// </summary>
    public static readonly PropertyInfo<SmartFloat> EvValue3Property = RegisterProperty<SmartFloat>(c => c.EvValue3);
    [CellInfo(DataType= CellDataType.Amount, GroupName= "Values")]
    public string EvValue3
    { 
      get { return GetPropertyConvert<SmartFloat, string>(EvValue3Property); }
      set  { SetPropertyConvert<SmartFloat, string>(EvValue3Property, value); }
    }

    public static readonly PropertyInfo<SmartFloat> EvValue2Property = RegisterProperty<SmartFloat>(c => c.EvValue2);
    [CellInfo(DataType= CellDataType.Amount, GroupName= "Values")]
    public string EvValue2
    { 
      get { return GetPropertyConvert<SmartFloat, string>(EvValue2Property); }
      set  { SetPropertyConvert<SmartFloat, string>(EvValue2Property, value); }
    }

    public static readonly PropertyInfo<SmartFloat> EvValue4Property = RegisterProperty<SmartFloat>(c => c.EvValue4);
    [CellInfo(DataType= CellDataType.Amount, GroupName= "Values")]
    public string EvValue4
    { 
      get { return GetPropertyConvert<SmartFloat, string>(EvValue4Property); }
      set  { SetPropertyConvert<SmartFloat, string>(EvValue4Property, value); }
    }

    public static readonly PropertyInfo<SmartFloat> EvValue5Property = RegisterProperty<SmartFloat>(c => c.EvValue5);
    [CellInfo(DataType= CellDataType.Amount, GroupName= "Values")]
    public string EvValue5
    { 
      get { return GetPropertyConvert<SmartFloat, string>(EvValue5Property); }
      set  { SetPropertyConvert<SmartFloat, string>(EvValue5Property, value); }
    }

    public static readonly PropertyInfo<SmartFloat> EvValue6Property = RegisterProperty<SmartFloat>(c => c.EvValue6);
    [CellInfo(DataType= CellDataType.Amount, GroupName= "Values")]
    public string EvValue6
    { 
      get { return GetPropertyConvert<SmartFloat, string>(EvValue6Property); }
      set  { SetPropertyConvert<SmartFloat, string>(EvValue6Property, value); }
    }

    public static readonly PropertyInfo<SmartFloat> EvValue7Property = RegisterProperty<SmartFloat>(c => c.EvValue7);
    [CellInfo(DataType= CellDataType.Amount, GroupName= "Values")]
    public string EvValue7
    { 
      get { return GetPropertyConvert<SmartFloat, string>(EvValue7Property); }
      set  { SetPropertyConvert<SmartFloat, string>(EvValue7Property, value); }
    }

    public static readonly PropertyInfo<SmartFloat> EvValue8Property = RegisterProperty<SmartFloat>(c => c.EvValue8);
    [CellInfo(DataType= CellDataType.Amount, GroupName= "Values")]
    public string EvValue8
    { 
      get { return GetPropertyConvert<SmartFloat, string>(EvValue8Property); }
      set  { SetPropertyConvert<SmartFloat, string>(EvValue8Property, value); }
    }

    public static readonly PropertyInfo<SmartFloat> EvValue9Property = RegisterProperty<SmartFloat>(c => c.EvValue9);
    [CellInfo(DataType= CellDataType.Amount, GroupName= "Values")]
    public string EvValue9
    { 
      get { return GetPropertyConvert<SmartFloat, string>(EvValue9Property); }
      set  { SetPropertyConvert<SmartFloat, string>(EvValue9Property, value); }
    }

    /// <summary>
    /// The five extra dates follow EventDate: SmartDate storage, text access, integer columns
    /// EV_DATE1 to EV_DATE5, and captions from the event type's NameEvDate fields.
    /// </summary>
    public static readonly PropertyInfo<SmartDate> EvDate1Property = RegisterProperty<SmartDate>(c => c.EvDate1);
    [CellInfo("Calendar", GroupName= "DateTime")]
    public string EvDate1
    { 
      get { return GetProperty<SmartDate>(EvDate1Property).Text; }
      set  { SetPropertyConvert<SmartDate, string>(EvDate1Property, value); }
    }

    public static readonly PropertyInfo<SmartDate> EvDate2Property = RegisterProperty<SmartDate>(c => c.EvDate2);
    [CellInfo("Calendar", GroupName= "DateTime")]
    public string EvDate2
    { 
      get { return GetProperty<SmartDate>(EvDate2Property).Text; }
      set  { SetPropertyConvert<SmartDate, string>(EvDate2Property, value); }
    }

    public static readonly PropertyInfo<SmartDate> EvDate3Property = RegisterProperty<SmartDate>(c => c.EvDate3);
    [CellInfo("Calendar", GroupName= "DateTime")]
    public string EvDate3
    { 
      get { return GetProperty<SmartDate>(EvDate3Property).Text; }
      set  { SetPropertyConvert<SmartDate, string>(EvDate3Property, value); }
    }

    public static readonly PropertyInfo<SmartDate> EvDate4Property = RegisterProperty<SmartDate>(c => c.EvDate4);
    [CellInfo("Calendar", GroupName= "DateTime")]
    public string EvDate4
    { 
      get { return GetProperty<SmartDate>(EvDate4Property).Text; }
      set  { SetPropertyConvert<SmartDate, string>(EvDate4Property, value); }
    }

    public static readonly PropertyInfo<SmartDate> EvDate5Property = RegisterProperty<SmartDate>(c => c.EvDate5);
    [CellInfo("Calendar", GroupName= "DateTime")]
    public string EvDate5
    { 
      get { return GetProperty<SmartDate>(EvDate5Property).Text; }
      set  { SetPropertyConvert<SmartDate, string>(EvDate5Property, value); }
    }

    /// <summary>
    /// Analysis code shown as a drop-down. Its caption comes from the event type's EvAnalysis0
    /// through the NcRe0 branch of GetCaption, and the other nine follow the same pattern with
    /// their own digit.
    /// </summary>
    public static readonly PropertyInfo<string> NcRe0Property = RegisterProperty<string>(c => c.NcRe0);
    [CellInfo("!", ControlType= CtrlType.DropDown)]
    public string NcRe0
    { 
      get { return GetProperty<string>(NcRe0Property); }
      set  { SetProperty<string>(NcRe0Property, value); }
    }

    public static readonly PropertyInfo<string> NcRe1Property = RegisterProperty<string>(c => c.NcRe1);
    [CellInfo("!", ControlType= CtrlType.DropDown)]
    public string NcRe1
    { 
      get { return GetProperty<string>(NcRe1Property); }
      set  { SetProperty<string>(NcRe1Property, value); }
    }

    public static readonly PropertyInfo<string> NcRe2Property = RegisterProperty<string>(c => c.NcRe2);
    [CellInfo("!", ControlType= CtrlType.DropDown)]
    public string NcRe2
    { 
      get { return GetProperty<string>(NcRe2Property); }
      set  { SetProperty<string>(NcRe2Property, value); }
    }

    public static readonly PropertyInfo<string> NcRe3Property = RegisterProperty<string>(c => c.NcRe3);
    [CellInfo("!", ControlType= CtrlType.DropDown)]
    public string NcRe3
    { 
      get { return GetProperty<string>(NcRe3Property); }
      set  { SetProperty<string>(NcRe3Property, value); }
    }

    public static readonly PropertyInfo<string> NcRe4Property = RegisterProperty<string>(c => c.NcRe4);
    [CellInfo("!", ControlType= CtrlType.DropDown)]
    public string NcRe4
    { 
      get { return GetProperty<string>(NcRe4Property); }
      set  { SetProperty<string>(NcRe4Property, value); }
    }

    public static readonly PropertyInfo<string> NcRe5Property = RegisterProperty<string>(c => c.NcRe5);
    [CellInfo("!", ControlType= CtrlType.DropDown)]
    public string NcRe5
    { 
      get { return GetProperty<string>(NcRe5Property); }
      set  { SetProperty<string>(NcRe5Property, value); }
    }

    public static readonly PropertyInfo<string> NcRe6Property = RegisterProperty<string>(c => c.NcRe6);
    [CellInfo("!", ControlType= CtrlType.DropDown)]
    public string NcRe6
    { 
      get { return GetProperty<string>(NcRe6Property); }
      set  { SetProperty<string>(NcRe6Property, value); }
    }

    public static readonly PropertyInfo<string> NcRe7Property = RegisterProperty<string>(c => c.NcRe7);
    [CellInfo("!", ControlType= CtrlType.DropDown)]
    public string NcRe7
    { 
      get { return GetProperty<string>(NcRe7Property); }
      set  { SetProperty<string>(NcRe7Property, value); }
    }

    public static readonly PropertyInfo<string> NcRe8Property = RegisterProperty<string>(c => c.NcRe8);
    [CellInfo("!", ControlType= CtrlType.DropDown)]
    public string NcRe8
    { 
      get { return GetProperty<string>(NcRe8Property); }
      set  { SetProperty<string>(NcRe8Property, value); }
    }

    public static readonly PropertyInfo<string> NcRe9Property = RegisterProperty<string>(c => c.NcRe9);
    [CellInfo("!", ControlType= CtrlType.DropDown)]
    public string NcRe9
    { 
      get { return GetProperty<string>(NcRe9Property); }
      set  { SetProperty<string>(NcRe9Property, value); }
    }

    /// <summary>
    /// Free-text descriptions without attributes; their captions come from NameEvDesc1 to
    /// NameEvDesc5 of the event type.
    /// </summary>
    public static readonly PropertyInfo<string> EvDesc1Property = RegisterProperty<string>(c => c.EvDesc1);
    public string EvDesc1
    { 
      get { return GetProperty<string>(EvDesc1Property); }
      set  { SetProperty<string>(EvDesc1Property, value); }
    }

    public static readonly PropertyInfo<string> EvDesc2Property = RegisterProperty<string>(c => c.EvDesc2);
    public string EvDesc2
    { 
      get { return GetProperty<string>(EvDesc2Property); }
      set  { SetProperty<string>(EvDesc2Property, value); }
    }

    public static readonly PropertyInfo<string> EvDesc3Property = RegisterProperty<string>(c => c.EvDesc3);
    public string EvDesc3
    { 
      get { return GetProperty<string>(EvDesc3Property); }
      set  { SetProperty<string>(EvDesc3Property, value); }
    }

    public static readonly PropertyInfo<string> EvDesc4Property = RegisterProperty<string>(c => c.EvDesc4);
    public string EvDesc4
    { 
      get { return GetProperty<string>(EvDesc4Property); }
      set  { SetProperty<string>(EvDesc4Property, value); }
    }

    public static readonly PropertyInfo<string> EvDesc5Property = RegisterProperty<string>(c => c.EvDesc5);
    public string EvDesc5
    { 
      get { return GetProperty<string>(EvDesc5Property); }
      set  { SetProperty<string>(EvDesc5Property, value); }
    }

    /// <summary>
    /// Locked and LockedBy are set only through LoadProperty, from the database on fetch or blank
    /// on create, and are written back unchanged as parameters on every save.
    /// </summary>
    public static readonly PropertyInfo<string> LockedProperty = RegisterProperty<string>(c => c.Locked);
    [CellInfo(GroupName= "System")]
    public string Locked
    { 
      get { return GetProperty<string>(LockedProperty); }
      private set  { LoadProperty<string>(LockedProperty, value); }
    }

    public static readonly PropertyInfo<string> LockedByProperty = RegisterProperty<string>(c => c.LockedBy);
    [CellInfo(GroupName= "System")]
    public string LockedBy
    { 
      get { return GetProperty<string>(LockedByProperty); }
      private set  { LoadProperty<string>(LockedByProperty, value); }
    }

    /// <summary>
    /// Registered with an empty friendly name and an empty SmartDate as default, so the value stays
    /// empty until a fetch loads it.
    /// </summary>
    public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, string.Empty, new SmartDate());
    [CellInfo(GroupName= "System")]
    public string Updated
    { 
      get { return GetProperty<SmartDate>(UpdatedProperty).Text; }
      // Unlike Locked, this private setter uses SetPropertyConvert, which goes through CSLA's
      // normal set path and marks the object dirty when the value changes.
      private set  { SetPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
    }

    public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
    [CellInfo(GroupName= "System")]
    public string UpdatedBy
    { 
      get { return GetProperty<string>(UpdatedByProperty); }
      private set  { SetProperty<string>(UpdatedByProperty, value); }
    }



    /// <summary>
    /// The display text is the row number alone, e.g. "12". A new object shows the number it was
    /// created with until insert replaces it.
    /// </summary>
    public override string ToString()
		{
			return this.LineNo.ToString();
		}

    #endregion

    #region IDocLink
    /// <summary>
		/// 取得對應的 Block Reference ID 如果沒有回應空白
		/// </summary>
		/// <returns></returns>
		string IDocLink.GetDocLinkRef() {
			// Joins the document type and PropertyId with "#", so the link points at the property
			// the event belongs to, not at the event row. If GetDocType gives "PEV" and PropertyId
			// is "P01", the result is "PEV#P01"; an empty PropertyId still yields the type
			// followed by "#".
			return $"{((IDocLink)this).GetDocType()}#{this.PropertyId}";
		}

    /// <summary>
    /// 取得對應的 RelationalDocument類型，通常是「Class.LinkString」請看RelationalDocument說明
    /// </summary>
    /// <returns></returns>
    string IDocLink.GetDocType() {
      // Computed from the runtime type through ToEditableClassName and Leaf rather than from a
      // constant.
      return ((this.GetType().ToEditableClassName()).Leaf());
    }

    #endregion
    
    #region Validation Rules
    
    void AddSharedCommonRules()
    {
    }
   
    /// <summary>
    /// Builds the rule set from the class schema: each field in ClassSchema&lt;PEV&gt;._fieldList
    /// may add a Required rule, a RegExMatch rule, or both, to the registered property with the
    /// same name.
    /// </summary>
    protected override void AddBusinessRules()
    {
      // Base rules are added first, and the schema rules are added on top of whatever the base
      // class registers.
      base.AddBusinessRules();

      foreach (Field field in ClassSchema<PEV>._fieldList.Values)
      {
        if (field.Required == true) {
          // The field's PropertyName must match a name registered with RegisterProperty in this
          // class, because FieldManager looks the PropertyInfo up by that name.
          BusinessRules.AddRule(new Csla.Rules.CommonRules.Required(FieldManager.GetRegisteredProperty(field.PropertyName)));          
        }
        // A null or empty pattern adds no rule, so only fields with a configured pattern get
        // format checking.
        if(!string.IsNullOrEmpty(field.RegexPattern))
        {
          BusinessRules.AddRule(new Csla.Rules.CommonRules.RegExMatch(FieldManager.GetRegisteredProperty(field.PropertyName), field.RegexPattern));          
        }
      }

      // Runs last, after every schema-driven rule has been added.
      AddSharedCommonRules();
    }
    #endregion

    #region Factory Methods

    /// <summary>
    /// Every static factory builds its criteria with this value, so create, fetch, delete and
    /// existence checks act on the current master entity of PEV.
    /// </summary>
    private static string GetDTB()
    {
      return Ctx.EntityInfo.GetMasterEntityCode(typeof(PEV));
    }
    
    // PEV 如果依照傳統使用 new 方法在前端處理是無法Call 到 DataPortal_Create，所以必須在new 當時提供Criteria 參數
    // 類別本身有提供public 必須再加Attribute[RunLocal]
    // 否則new 時不會自動呼叫 DataPortal_Create

    /// <summary>
    /// NewPEVAsync (new kind of singleton) method creates a new PEV object using the factory, where the object is always created as a new object.
    /// </summary>
    /// <returns>A task containing the PEV reference.</returns> 
    /// <param name="pLineNo"> 
    /// Key 相同於PK, 可以在參數內提供資料欄位參數讓Create可以指定初始值
    /// </param>
    public static async Task<PEV> NewPEVAsync(string pLineNo) 
    {
      // The API-or-DataPortal choice is made afresh in each factory and in SaveBOAsync, from the
      // same configuration check for this type.
      if (Ctx.AppConfig.UseAPIDataPortal(typeof(PEV))) 
      {
        // The API path sends the criteria as a filter and maps any returned fields onto a new
        // object.
        return await PEV.APIDataPortalCreateAsync(new PEV.Criteria(){DB= GetDTB(), LineNo= pLineNo});
      } 
      else
      {
        // Passing a Criteria makes the DataPortal run DataPortal_Create(Criteria) rather than the
        // parameterless Create, so LineNo and DB come from the arguments. Criteria.LineNo converts
        // pLineNo to an integer on the way in.
        return await DataPortal.CreateAsync<PEV>(
          new Criteria(){DB= GetDTB(), LineNo= pLineNo, });
      }
    }

    /// <summary>
    /// Loads one event by number for the current master entity; the two paths behave differently
    /// when no row matches.
    /// </summary>
    public static async Task<PEV> GetPEVAsync(string pLineNo) 
    {
      if (Ctx.AppConfig.UseAPIDataPortal(typeof(PEV))) 
      {
        // Returns null when the API sends no data.
        return await PEV.APIDataPortalFetchAsync
            (new PEV.Criteria(){DB= GetDTB(), LineNo= pLineNo});
      }
      else
      {
        // DataPortal_Fetch loads nothing when no row matches, so this path then returns an object
        // holding only DTB and default values instead of null.
        return await DataPortal.FetchAsync<PEV>(
          new Criteria(){DB= GetDTB(), LineNo= pLineNo});
      }
    }

    /// <summary>
    /// Deletes by key without loading the object first, and returns a text identifying what was
    /// deleted.
    /// </summary>
    public static async Task<string> DeletePEVAsync(string pLineNo)
    {
      if (Ctx.AppConfig.UseAPIDataPortal(typeof(PEV))) 
      {
        // The API path returns the filter text from APIDataPortalDeleteAsync, or an empty string
        // when the API sends no reply.
        return await PEV.APIDataPortalDeleteAsync( new Criteria(){DB = GetDTB(), LineNo= pLineNo});
      } 
      else
      {
        // Runs DataPortal_Delete with the criteria. The key is echoed back because this portal
        // call returns nothing.
        await DataPortal.DeleteAsync<PEV>(new Criteria(){DB = GetDTB(), LineNo= pLineNo });
        return pLineNo;      
      }

    }

    /// <summary>
    /// Checks for a row with this number in the current master entity without loading it.
    /// </summary>
    public static async Task<bool> ExistsAsync(string pLineNo)
    {
			// The string key is parsed once, and the integer, not the raw string, is placed in the
			// query.
			int l = pLineNo.ToInteger();
      // Zero or negative numbers, including any key that parses to 0, return false without
      // touching the database.
      if (l <= 0)
      	return false;

      // Counts rows for the current master entity and this number; for l = 12 the WHERE clause
      // ends in LINE_NO = 12.
      string pSQL = $"SELECT COUNT(*) FROM pbs_REM_EVENT WHERE DTB='{Ctx.EntityInfo.GetMasterEntityCode(typeof(PEV))}' AND LINE_NO = {l}";

			if (Ctx.AppConfig.UseAPIDataPortal(typeof(PEV))) 
      {
        // Both paths run the same SQL text and treat any count above zero as existing.
        return (await RESTDataPortal.GetScalarIntegerAsync(pSQL) > 0);
      }
      else
      {
        return (await SQLCommander.GetScalarIntegerAsync(pSQL) > 0);
      }
    }

    /// <summary>
    /// 非同步存檔作業
    /// </summary>
		public async Task<IEditable> SaveBOAsync()
    {

      // Both checks run before ApplyEdit: an unchanged object and one that is not savable are each
      // reported through ExceptionThower.WarningAndStop.
      if (!IsDirty)
        ExceptionThower.WarningAndStop(ResStrConst.NotDirty(this));
      
      if (!IsSavable)
        ExceptionThower.WarningAndStop(ResStrConst.NotSavable(this));
    
      // Commits any open BeginEdit level, because CSLA does not save a root object that is still
      // being edited.
      ApplyEdit();

      PEV vBO = this;

      if (Ctx.AppConfig.UseAPIDataPortal(typeof(PEV))) 
      {
        // Gets back either a fresh object mapped from the server reply or this same instance when
        // the reply has no data.
        vBO = await APIDataPortalPostAsync(this);
      }
      else
      {
        // CSLA returns the saved object as a new reference, so callers must use the returned value
        // rather than keep this instance.
        vBO = await base.SaveAsync();
      }

     // In batch saving mode the info list cache is left as is, so a series of saves does not clear
     // it once per row.
     if (!Ctx.IsBatchSavingMode) PEVInfoList.InvalidateCache();

      return vBO;
    }

    /// <summary>
    /// Returns a new tree-level PEV object with that is a copy of this instance.
    /// </summary>
    public Task<PEV> CopyBOAsync(string pLineNo)
    {
      // Clone gives an independent deep copy, so edits on the copy do not reach this object.
      PEV vBO = base.Clone();
      // The copy is moved to the current master entity, whatever entity the source came from.
      vBO.DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(PEV));
      // This number is provisional: DataPortal_Insert replaces it with the next free number when
      // the copy is saved.
      vBO.LineNo = pLineNo.ToInteger();
      // Marking the copy new makes its next save run DataPortal_Insert instead of
      // DataPortal_Update, so the source row is left untouched.
      vBO.MarkNew();
      // Rules are run again on the copy so its broken-rule state reflects the copied values before
      // it is returned.
      vBO.BusinessRules.CheckRules();
      vBO.ApplyEdit();
      // All the work is synchronous; the result is wrapped in a completed task to fit the async
      // API.
      return Task<PEV>.FromResult<PEV>(vBO);
    }

    #region API Fetch, Create and Post Methods
    /// <summary>
    /// Builds a new object locally through the parameterless Create, which sets DTB, then replaces
    /// it with the server's defaults when the API returns data.
    /// </summary>
    private static async Task<PEV> APIDataPortalCreateAsync(PEV.Criteria criteria) {
      // Create new PEV object
      PEV ret = DataPortal.Create<PEV>();  
      // Try to fetch backend Json:Dictionary as server side data and populate back to PEV object after return.
      APIBOReader rd = await RESTDataPortal.CreateAsync(APICommand, criteria.GetFilter());
      if(rd != null && rd.Data != null)
        ret = PEV.Fetch(rd.Data);    

      // Forces the new state in both cases, so the first save of this object goes to insert.
      ret.MarkNew();
      
      return ret;
    }

    /// <summary>
    /// Maps the API reply onto a new object and marks it old; a reply without data gives null.
    /// </summary>
    private static async Task<PEV> APIDataPortalFetchAsync(PEV.Criteria criteria) {

      APIBOReader rd = await RESTDataPortal.FetchAsync<APIBOReader>(APICommand, criteria.GetFilter());

      if (rd != null && rd.Data != null) {
        PEV dbo = PEV.Fetch(rd.Data);
        dbo.MarkOld();  // every data fetch from backend is a old object.
        return dbo;
      } else {
        // Null means the API sent no row, so the caller gets no object, unlike on the DataPortal
        // fetch path.
        return null;
      }
    }   

    /// <summary>
    /// Creates a fresh object and copies each dictionary entry onto the property of the same name
    /// with Csla.Data.DataMapper. It does not set the new or old state, so every caller follows it
    /// with MarkNew or MarkOld.
    /// </summary>
    static PEV Fetch(Dictionary<string, object> pDic) 
    {
      var obj = DataPortal.Create<PEV>();
      Csla.Data.DataMapper.Map(pDic, obj);
      return obj;
    }

    /// <summary>
    /// Posts the object to the API. When the server replies with data, it returns a new object
    /// built from that data in place of the one sent.
    /// </summary>
    private async static Task<PEV> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO)
    {
			// The whole business object is posted under the PEV API command.
			APIBOReader rd = await RESTDataPortal.SaveAsync(APICommand, pBO);

      if(rd != null && rd.Data != null) 
      {
        PEV dbo =  PEV.Fetch(rd.Data);
        // The server's copy is treated as saved, so a further edit and save on it goes to update.
        dbo.MarkOld();
        // Any message the server returns is shown to the user after a post that comes back with
        // data.
        AlertService.Alert(rd.Message);
        return dbo;
      }
      else
        return pBO as PEV;      
    } 

    /// <summary>
    /// Sends the delete to the API and, when a reader comes back, shows its message.
    /// </summary>
    private async static Task<string> APIDataPortalDeleteAsync(PEV.Criteria criteria) 
    {
			// The delete goes out with the same filter dictionary used for fetch, which holds only
			// LineNo.
			APIDataReader rd = await RESTDataPortal.DeleteAsync(APICommand, criteria.GetFilter());

      if(rd != null) 
      {
        AlertService.Alert(rd.Message);
        // Returns the filter rendered by ToParametersString, not the bare number the DataPortal
        // path returns.
        return criteria.GetFilter().ToParametersString();
      } else
				return string.Empty;
    } 
    #endregion

    #region Data Access
    
    /// <summary>
    /// RunLocal keeps this creation on the client, and it only stamps DTB. The portal runs this
    /// overload when DataPortal.Create is called without criteria, as APIDataPortalCreateAsync and
    /// Fetch do.
    /// </summary>
    [RunLocal]
    [Create]
    private void Create()
    {
      DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(PEV));
    }

    /// <summary>
    /// Runs for DataPortal.CreateAsync with a Criteria, on the client because of RunLocal, and
    /// gives every field a blank starting value.
    /// </summary>
    [RunLocal]
    [Create]
    private void DataPortal_Create(Criteria criteria)
    {
      // BypassPropertyChecks stops each default from triggering its own rule run; the rules are
      // checked once after the block.
      using (BypassPropertyChecks)
			{   
        // 設定Default 值
        this.DTB = criteria.DB;
        // Criteria.LineNo is stored as an integer and read back as text, so a key "007" becomes
        // "7" and then 7 here.
        this.LineNo = criteria.LineNo.ToInteger();

        // Every field is set to empty so string properties start non-null and the SmartDate and
        // SmartFloat properties start from the empty string through their conversions.
        this.EventType = string.Empty;
        this.EventDate = string.Empty;
        this.ClientId = string.Empty;
        this.PropertyId = string.Empty;
        this.ContractId = string.Empty;
        this.Location = string.Empty;
        this.AssetCode = string.Empty;
        this.AccntCode = string.Empty;
        this.Descriptn = string.Empty;
        this.Notes = string.Empty;
        this.EvValue0 = string.Empty;
        this.EvValue1 = string.Empty;
        this.EvValue3 = string.Empty;
        this.EvValue2 = string.Empty;
        this.EvValue4 = string.Empty;
        this.EvValue5 = string.Empty;
        this.EvValue6 = string.Empty;
        this.EvValue7 = string.Empty;
        this.EvValue8 = string.Empty;
        this.EvValue9 = string.Empty;
        this.EvDate1 = string.Empty;
        this.EvDate2 = string.Empty;
        this.EvDate3 = string.Empty;
        this.EvDate4 = string.Empty;
        this.EvDate5 = string.Empty;
        this.NcRe0 = string.Empty;
        this.NcRe1 = string.Empty;
        this.NcRe2 = string.Empty;
        this.NcRe3 = string.Empty;
        this.NcRe4 = string.Empty;
        this.NcRe5 = string.Empty;
        this.NcRe6 = string.Empty;
        this.NcRe7 = string.Empty;
        this.NcRe8 = string.Empty;
        this.NcRe9 = string.Empty;
        this.EvDesc1 = string.Empty;
        this.EvDesc2 = string.Empty;
        this.EvDesc3 = string.Empty;
        this.EvDesc4 = string.Empty;
        this.EvDesc5 = string.Empty;
        this.Locked = string.Empty;
        this.LockedBy = string.Empty;
        this.Updated = string.Empty;
        this.UpdatedBy = string.Empty;

      }

      // BusinessRule 檢核
      BusinessRules.CheckRules();
    }


    /// <summary>
    /// Reached through DataPortal.FetchAsync with a Criteria.
    /// </summary>
    private void DataPortal_Fetch(Criteria criteria)
    {
      // DTB must be set before ExecuteFetch, because the query takes @DTB from this property and
      // not from the criteria.
      DTB = criteria.DB;

      // The connection lives only for this fetch and is disposed when the using block ends.
      using (var ctx = ConnectionFactory.GetDBConnection())
			{
        ExecuteFetch(ctx, criteria);
      }
    }

    /// <summary>
    /// Runs the row query on the given connection and hands the reader to FetchObject.
    /// </summary>
    private void ExecuteFetch(IDbConnection cn, Criteria criteria) 
    {
      using (var cm = cn.CreateSQLCommand())
			{
        // The line number is appended to the SQL text while DTB is bound as a parameter.
        // Criteria.LineNo renders its stored integer, e.g. "12".
        cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_REM_EVENT WHERE DTB=@DTB AND LINE_NO = " + criteria.LineNo);
        cm.Parameters.AddWithValue("@DTB", DTB);
        // SafeDataReader returns empty strings and zero for database nulls, so the TrimEnd calls
        // and conversions in FetchObject do not meet null.
        using (var rd = new SafeDataReader(cm.ExecuteReader()))
        {
          FetchObject(rd);
        }
      }
    }

    /// <summary>
    /// Copies the columns of the first row onto the properties, each addressed by column name.
    /// </summary>
    private void FetchObject(SafeDataReader dr)
    {
      // Only the first row is read. With no row, nothing is loaded and the object keeps DTB and
      // its default values.
      if (dr.Read())
			{
        using (BypassPropertyChecks)
        {
          // LoadProperty stores values without marking the object dirty, so a freshly fetched
          // object is not savable until it is edited.
          LoadProperty<int>(LineNoProperty, dr.GetInt32("LINE_NO"));
          // TrimEnd removes trailing spaces, such as the padding of fixed-width character columns,
          // so comparisons and lookups by code see the bare value.
          LoadProperty<string>(EventTypeProperty, dr.GetString("EVENT_TYPE").TrimEnd());
          // Dates are stored as integers and converted into SmartDate here; insert converts them
          // back with ReadPropertyConvert<SmartDate, int>.
          LoadPropertyConvert<SmartDate, int>(EventDateProperty, dr.GetInt32("EVENT_DATE"));
          LoadProperty<string>(ClientIdProperty, dr.GetString("CLIENT_ID").TrimEnd());
          LoadProperty<string>(PropertyIdProperty, dr.GetString("PROPERTY_ID").TrimEnd());
          LoadProperty<string>(ContractIdProperty, dr.GetString("CONTRACT_ID").TrimEnd());
          LoadProperty<string>(LocationProperty, dr.GetString("LOCATION").TrimEnd());
          LoadProperty<string>(AssetCodeProperty, dr.GetString("ASSET_CODE").TrimEnd());
          LoadProperty<string>(AccntCodeProperty, dr.GetString("ACCNT_CODE").TrimEnd());
          LoadProperty<string>(DescriptnProperty, dr.GetString("DESCRIPTN").TrimEnd());
          LoadProperty<string>(NotesProperty, dr.GetString("NOTES").TrimEnd());
          // Amounts are read as decimals and wrapped in SmartFloat; insert converts them back to
          // decimal.
          LoadPropertyConvert<SmartFloat, decimal>(EvValue0Property, dr.GetDecimal("EV_VALUE0"));
          LoadPropertyConvert<SmartFloat, decimal>(EvValue1Property, dr.GetDecimal("EV_VALUE1"));
          LoadPropertyConvert<SmartFloat, decimal>(EvValue3Property, dr.GetDecimal("EV_VALUE3"));
          LoadPropertyConvert<SmartFloat, decimal>(EvValue2Property, dr.GetDecimal("EV_VALUE2"));
          LoadPropertyConvert<SmartFloat, decimal>(EvValue4Property, dr.GetDecimal("EV_VALUE4"));
          LoadPropertyConvert<SmartFloat, decimal>(EvValue5Property, dr.GetDecimal("EV_VALUE5"));
          LoadPropertyConvert<SmartFloat, decimal>(EvValue6Property, dr.GetDecimal("EV_VALUE6"));
          LoadPropertyConvert<SmartFloat, decimal>(EvValue7Property, dr.GetDecimal("EV_VALUE7"));
          LoadPropertyConvert<SmartFloat, decimal>(EvValue8Property, dr.GetDecimal("EV_VALUE8"));
          LoadPropertyConvert<SmartFloat, decimal>(EvValue9Property, dr.GetDecimal("EV_VALUE9"));
          LoadPropertyConvert<SmartDate, int>(EvDate1Property, dr.GetInt32("EV_DATE1"));
          LoadPropertyConvert<SmartDate, int>(EvDate2Property, dr.GetInt32("EV_DATE2"));
          LoadPropertyConvert<SmartDate, int>(EvDate3Property, dr.GetInt32("EV_DATE3"));
          LoadPropertyConvert<SmartDate, int>(EvDate4Property, dr.GetInt32("EV_DATE4"));
          LoadPropertyConvert<SmartDate, int>(EvDate5Property, dr.GetInt32("EV_DATE5"));
          LoadProperty<string>(NcRe0Property, dr.GetString("NC_RE0").TrimEnd());
          LoadProperty<string>(NcRe1Property, dr.GetString("NC_RE1").TrimEnd());
          LoadProperty<string>(NcRe2Property, dr.GetString("NC_RE2").TrimEnd());
          LoadProperty<string>(NcRe3Property, dr.GetString("NC_RE3").TrimEnd());
          LoadProperty<string>(NcRe4Property, dr.GetString("NC_RE4").TrimEnd());
          LoadProperty<string>(NcRe5Property, dr.GetString("NC_RE5").TrimEnd());
          LoadProperty<string>(NcRe6Property, dr.GetString("NC_RE6").TrimEnd());
          LoadProperty<string>(NcRe7Property, dr.GetString("NC_RE7").TrimEnd());
          LoadProperty<string>(NcRe8Property, dr.GetString("NC_RE8").TrimEnd());
          LoadProperty<string>(NcRe9Property, dr.GetString("NC_RE9").TrimEnd());
          LoadProperty<string>(EvDesc1Property, dr.GetString("EV_DESC1").TrimEnd());
          LoadProperty<string>(EvDesc2Property, dr.GetString("EV_DESC2").TrimEnd());
          LoadProperty<string>(EvDesc3Property, dr.GetString("EV_DESC3").TrimEnd());
          LoadProperty<string>(EvDesc4Property, dr.GetString("EV_DESC4").TrimEnd());
          LoadProperty<string>(EvDesc5Property, dr.GetString("EV_DESC5").TrimEnd());
          LoadProperty<string>(LockedProperty, dr.GetString("LOCKED").TrimEnd());
          LoadProperty<string>(LockedByProperty, dr.GetString("LOCKED_BY").TrimEnd());
          LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
          LoadProperty<string>(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
        }
      } 
    }

    /// <summary>
    /// Runs when a new object is saved through the DataPortal; numbering and writing share one
    /// connection and one transaction.
    /// </summary>
    protected override void DataPortal_Insert()
    {
      using (var ctx = ConnectionFactory.GetDBConnection())
      using (var tr = ctx.BeginTransaction())
			{
        // The number must be taken before the insert, because AddInsertParameters sends the LineNo
        // property as @LINE_NO.
        GetLineNo(ctx);
        ExecuteInsert(ctx);
        // If either step throws, the transaction is disposed without a commit and ADO.NET rolls it
        // back.
        tr.Commit();
      } // using Connection
    }

    /// <summary>
    /// Reads the highest LineNo of the current entity and stores one more in LineNo.
    /// </summary>
    private void GetLineNo(IDbConnection cn) 
    {
      using (var cm = cn.CreateSQLCommand()) {
        cm.CommandText = "SELECT MAX(LINE_NO) FROM pbs_REM_EVENT WHERE DTB=@DTB";
        cm.Parameters.AddWithValue("@DTB", DTB);
        // With no rows for this DTB, MAX gives NULL, which the "0" fallback turns into 0, so the
        // first row gets 1; a highest number of 41 gives 42.
        int l = Str.DNz(cm.ExecuteScalar(), "0").ToInteger();
        LineNo = l + 1;
      }
    }

    /// <summary>
    /// DataPortal_Insert and DataPortal_Update both call here, and the same stored procedure
    /// handles new and existing rows.
    /// </summary>
    private void ExecuteInsert(IDbConnection cn)
    {
      using (var cm = cn.CreateSQLCommand())
			{
        // Stored procedure call, so the parameter names added next must match the ones it
        // declares.
        cm.SetDBCommand(CommandType.StoredProcedure, "pbs_PEV_InsertUpdate");
        AddInsertParameters(cm);
        cm.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Every column is sent as a parameter on each save, new or existing.
    /// </summary>
    private void AddInsertParameters(IDbCommand cm) 
    {
        cm.Parameters.AddWithValue("@DTB", DTB);
        // ReadProperty reads the stored values without authorization checks.
        cm.Parameters.AddWithValue("@LINE_NO", ReadProperty<int>(LineNoProperty));
        cm.Parameters.AddWithValue("@EVENT_TYPE", ReadProperty<string>(EventTypeProperty));
        // Dates go out as integers, the same form FetchObject reads back.
        cm.Parameters.AddWithValue("@EVENT_DATE", ReadPropertyConvert<SmartDate, int>(EventDateProperty));
        cm.Parameters.AddWithValue("@CLIENT_ID", ReadProperty<string>(ClientIdProperty));
        cm.Parameters.AddWithValue("@PROPERTY_ID", ReadProperty<string>(PropertyIdProperty));
        cm.Parameters.AddWithValue("@CONTRACT_ID", ReadProperty<string>(ContractIdProperty));
        cm.Parameters.AddWithValue("@LOCATION", ReadProperty<string>(LocationProperty));
        cm.Parameters.AddWithValue("@ASSET_CODE", ReadProperty<string>(AssetCodeProperty));
        cm.Parameters.AddWithValue("@ACCNT_CODE", ReadProperty<string>(AccntCodeProperty));
        cm.Parameters.AddWithValue("@DESCRIPTN", ReadProperty<string>(DescriptnProperty));
        cm.Parameters.AddWithValue("@NOTES", ReadProperty<string>(NotesProperty));
        cm.Parameters.AddWithValue("@EV_VALUE0", ReadPropertyConvert<SmartFloat, decimal>(EvValue0Property));
        cm.Parameters.AddWithValue("@EV_VALUE1", ReadPropertyConvert<SmartFloat, decimal>(EvValue1Property));
        cm.Parameters.AddWithValue("@EV_VALUE3", ReadPropertyConvert<SmartFloat, decimal>(EvValue3Property));
        cm.Parameters.AddWithValue("@EV_VALUE2", ReadPropertyConvert<SmartFloat, decimal>(EvValue2Property));
        cm.Parameters.AddWithValue("@EV_VALUE4", ReadPropertyConvert<SmartFloat, decimal>(EvValue4Property));
        cm.Parameters.AddWithValue("@EV_VALUE5", ReadPropertyConvert<SmartFloat, decimal>(EvValue5Property));
        cm.Parameters.AddWithValue("@EV_VALUE6", ReadPropertyConvert<SmartFloat, decimal>(EvValue6Property));
        cm.Parameters.AddWithValue("@EV_VALUE7", ReadPropertyConvert<SmartFloat, decimal>(EvValue7Property));
        cm.Parameters.AddWithValue("@EV_VALUE8", ReadPropertyConvert<SmartFloat, decimal>(EvValue8Property));
        cm.Parameters.AddWithValue("@EV_VALUE9", ReadPropertyConvert<SmartFloat, decimal>(EvValue9Property));
        cm.Parameters.AddWithValue("@EV_DATE1", ReadPropertyConvert<SmartDate, int>(EvDate1Property));
        cm.Parameters.AddWithValue("@EV_DATE2", ReadPropertyConvert<SmartDate, int>(EvDate2Property));
        cm.Parameters.AddWithValue("@EV_DATE3", ReadPropertyConvert<SmartDate, int>(EvDate3Property));
        cm.Parameters.AddWithValue("@EV_DATE4", ReadPropertyConvert<SmartDate, int>(EvDate4Property));
        cm.Parameters.AddWithValue("@EV_DATE5", ReadPropertyConvert<SmartDate, int>(EvDate5Property));
        cm.Parameters.AddWithValue("@NC_RE0", ReadProperty<string>(NcRe0Property));
        cm.Parameters.AddWithValue("@NC_RE1", ReadProperty<string>(NcRe1Property));
        cm.Parameters.AddWithValue("@NC_RE2", ReadProperty<string>(NcRe2Property));
        cm.Parameters.AddWithValue("@NC_RE3", ReadProperty<string>(NcRe3Property));
        cm.Parameters.AddWithValue("@NC_RE4", ReadProperty<string>(NcRe4Property));
        cm.Parameters.AddWithValue("@NC_RE5", ReadProperty<string>(NcRe5Property));
        cm.Parameters.AddWithValue("@NC_RE6", ReadProperty<string>(NcRe6Property));
        cm.Parameters.AddWithValue("@NC_RE7", ReadProperty<string>(NcRe7Property));
        cm.Parameters.AddWithValue("@NC_RE8", ReadProperty<string>(NcRe8Property));
        cm.Parameters.AddWithValue("@NC_RE9", ReadProperty<string>(NcRe9Property));
        cm.Parameters.AddWithValue("@EV_DESC1", ReadProperty<string>(EvDesc1Property));
        cm.Parameters.AddWithValue("@EV_DESC2", ReadProperty<string>(EvDesc2Property));
        cm.Parameters.AddWithValue("@EV_DESC3", ReadProperty<string>(EvDesc3Property));
        cm.Parameters.AddWithValue("@EV_DESC4", ReadProperty<string>(EvDesc4Property));
        cm.Parameters.AddWithValue("@EV_DESC5", ReadProperty<string>(EvDesc5Property));
        // Lock fields are passed through as loaded; nothing in this class sets them to other
        // values.
        cm.Parameters.AddWithValue("@LOCKED", ReadProperty<string>(LockedProperty));
        cm.Parameters.AddWithValue("@LOCKED_BY", ReadProperty<string>(LockedByProperty));
        // UPDATED and UPDATED_BY always get today's date and the current user, not the Updated and
        // UpdatedBy properties. On the DataPortal path those properties keep their old values
        // after the save until the row is fetched again.
        cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
        cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);


    }

    /// <summary>
    /// Updates run without a transaction or renumbering, so the existing DTB and LineNo select the
    /// row the stored procedure writes.
    /// </summary>
    protected override void DataPortal_Update()
    {
      using (var ctx = ConnectionFactory.GetDBConnection())
			{
        ExecuteInsert(ctx);
      } 
    }

    /// <summary>
    /// Runs for DataPortal.DeleteAsync with a Criteria on a fresh portal instance, so nothing is
    /// loaded first.
    /// </summary>
    private void DataPortal_Delete(Criteria criteria)
    {
      using (var ctx = ConnectionFactory.GetDBConnection())
			{
        using(var cm = ctx.CreateSQLCommand())
				{
          // LINE_NO comes from the criteria's integer rendered as text, as in the fetch query.
          cm.CommandText = "DELETE FROM pbs_REM_EVENT WHERE DTB =@DTB AND LINE_NO = " + criteria.LineNo;
          // DTB comes from criteria.DB rather than the DTB property, because the object that runs
          // a static delete never has DTB set.
          cm.Parameters.AddWithValue("@DTB", criteria.DB);
          cm.ExecuteNonQuery();
        };
      }
    }

    #endregion

    #endregion

    #region DataPortal Criteria

    /// <summary>
    /// Key passed to every factory and portal method: DB comes from the base class and LineNo is
    /// defined here.
    /// </summary>
    [Serializable]
    private class Criteria : CRB<PEV.Criteria>
    {
      /// <summary>
      /// Stored as an int, so any key string is normalised on the way in.
      /// </summary>
      public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
      public string LineNo
      { 
        get { return ReadProperty<int>(LineNoProperty).ToString(); }
        // ToInteger parses the text, and whatever it returns for non-numeric input becomes the
        // stored key.
        set  { LoadProperty<int>(LineNoProperty, value.ToInteger()); }
      }
      
      /// <summary>
      /// Filter sent to the REST API for create, fetch and delete. Only LineNo is included, so the
      /// API receives no DB value.
      /// </summary>
      internal Dictionary<string, string> GetFilter()
      { 
        // Case-insensitive keys, so a lookup for "lineno" finds the entry.
        return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
          {"LineNo", LineNo.ToString() },          
        };
      }
      public override string ToString()
      {
        // Same text as the LineNo property.
        return LineNo.ToString();
      }
    }

    #endregion

    #region IRequireDataType

    /// <summary>
    /// Resolves which subform to use for a given event type, asking the user to pick a type when
    /// pType is not a known event type.
    /// </summary>
    async Task<string> IRequireDataType.AskForDataTypeAsync(string pType) 
		{
			// Passing false makes the lookup return null for an unknown type instead of a
			// placeholder.
			EVTInfo info = EVTInfoList.GetEVTInfo(pType, false); // Only try to get if exists
			if(info != null) { // 如果找到需要的物件
				// Nz falls back to pType when the subform setting is empty.
				return info.GetSubForm().Nz(pType); // 回應不是空白的 subform 設定, 否則就用  pType
			}//if

		  IList pEVT;

      // Event types come from the URL in the RED settings when one is set, and otherwise from the
      // local EVTInfoList.
      string m_url = RED.GetRED().CreateNewEventUrl.DecorateWithDictionary(new Dictionary<string, string>());
      if(!string.IsNullOrEmpty(m_url))
        pEVT = await BOFactory.GetInfoListAsync(m_url) as System.Collections.IList;
      else
        pEVT = EVTInfoList.GetInfoList(null);

			string SelectDT = string.Empty;

			// With no event types the user is told to define one. The method then returns pType,
			// because SelectDT stays empty.
			if(pEVT.Count()==0) {

      	await ConfirmService.ConfirmAsync("Please define at least one event type with function pbs.BO.RE.EVT".Translate());
			}//if
			else if(pEVT.Count()==1) { //  如果有，需要在產生物件
				foreach(object dt in pEVT) {
					SelectDT = dt.ToString();
					break;
				}//for
			}//elseif
			else { //  如果沒有，詢問或回應null
				// With more than one type the user is asked to choose; an empty selection returns
				// pType below.
				SelectDT = await ValueSelector.SelectAsync(pEVT, ResStrConst.SelectItemText("Event Type"), "");
			}//else

			if(!string.IsNullOrEmpty(SelectDT)) {
			// The chosen type is looked up again to read its subform setting, and the Nz fallback
			// uses the chosen type when that setting is empty.
			EVTInfo SelectedInfo = EVTInfoList.GetEVTInfo(SelectDT, false);
				return SelectedInfo.GetSubForm().Nz(SelectDT); // 回應不是空白的 subform 設定, 否則就用  pType
			}  
			 else {
			 return pType;
			}//else

		}//AskForDataTypeAsync

		string IRequireDataType.DataTypeFieldName()
		{
			// Names the property, "EventType", that holds the data type.
			return nameof(EventType);
		}//DataTypeFieldName

		string IRequireDataType.GetSubform()
		{ // 注意 true 如果找不到需使用 dummy object
			// Passing true asks the list for a placeholder when the type is unknown, so GetSubForm
			// can be called without a null check; the result falls back to EventType itself.
			return EVTInfoList.GetEVTInfo(this.EventType, true).GetSubForm().Nz(EventType);
		}//IRequireDataType

    #endregion

    #region ISupportDynamicCaption

    /// <summary>
    /// Caption for a generic field key, taken from the current event type's settings. An empty
    /// EventType, an unknown type or a key not in the switch gives an empty string.
    /// </summary>
    public string GetCaption(string key)
    {
      if( !string.IsNullOrEmpty(this.EventType))
      {
        EVTInfo info = EVTInfoList.GetEVTInfo(this.EventType, false); // Only try to get if exists
        if(info != null) // 如果找到需要的info
        {
          switch (key)
          { 
            // Value, date and description keys map directly to the matching Name field of the
            // event type.
            case "EvValue0": return info.NameEvValue0;
            case "EvValue1": return info.NameEvValue1;
            case "EvValue2": return info.NameEvValue2;
            case "EvValue3": return info.NameEvValue3;
            case "EvValue4": return info.NameEvValue4;
            case "EvValue5": return info.NameEvValue5;
            case "EvValue6": return info.NameEvValue6;
            case "EvValue7": return info.NameEvValue7;
            case "EvValue8": return info.NameEvValue8;
            case "EvValue9": return info.NameEvValue9;
            case "EvDate1": return info.NameEvDate1;
            case "EvDate2": return info.NameEvDate2;
            case "EvDate3": return info.NameEvDate3;
            case "EvDate4": return info.NameEvDate4;
            case "EvDate5": return info.NameEvDate5;
            case "EvDesc1": return info.NameEvDesc1;
            case "EvDesc2": return info.NameEvDesc2;
            case "EvDesc3": return info.NameEvDesc3;
            case "EvDesc4": return info.NameEvDesc4;
            case "EvDesc5": return info.NameEvDesc5;

            // Checks the EvAnalysis setting in a fixed order. "!" is returned as is. A category
            // code gives that category's Descriptn. One capital letter plus one digit, if known to
            // NDInfoList, gives its Description. A value starting with either namespace prefix in
            // the pattern gives its translated leaf. Anything else is returned as written. For
            // example, "K3" that is not a category but is in NDInfoList yields that entry's
            // Description.
            case "NcRe0": { 
              if (!string.IsNullOrEmpty(info.EvAnalysis0)) {
                if (info.EvAnalysis0 == "!")
                { return "!"; } 
                else if (CATEGORYInfoList.ContainsCode(info.EvAnalysis0))
                { return CATEGORYInfoList.GetCATEGORYInfo(info.EvAnalysis0).Descriptn; } 
                else if (info.EvAnalysis0.MatchesRegExp("^[A-Z][0-9]$") && NDInfoList.ContainsCode(info.EvAnalysis0))
                { return NDInfoList.GetNDInfo(info.EvAnalysis0).Description;}	
                else if (info.EvAnalysis0.MatchesRegExp("^JALRATO\\.|^pbs\\.") )
                { return info.EvAnalysis0.Leaf().Translate(); }	
                else
                { return info.EvAnalysis0; }							
              }
              // An empty setting breaks out of the switch and reaches the final empty-string
              // return.
              break;
            }
            // Same checks as NcRe0, applied to EvAnalysis1; the cases for NcRe2 to NcRe9 repeat
            // them with their own setting.
            case "NcRe1": { 
              if (!string.IsNullOrEmpty(info.EvAnalysis1)) {
                if (info.EvAnalysis1 == "!")
                { return "!"; } 
                else if (CATEGORYInfoList.ContainsCode(info.EvAnalysis1))
                { return CATEGORYInfoList.GetCATEGORYInfo(info.EvAnalysis1).Descriptn; } 
                else if (info.EvAnalysis1.MatchesRegExp("^[A-Z][0-9]$") && NDInfoList.ContainsCode(info.EvAnalysis1))
                { return NDInfoList.GetNDInfo(info.EvAnalysis1).Description;}	
                else if (info.EvAnalysis1.MatchesRegExp("^JALRATO\\.|^pbs\\.") )
                { return info.EvAnalysis1.Leaf().Translate(); }	
                else
                { return info.EvAnalysis1; }							
              }
            break;
            }            
            case "NcRe2": { 
              if (!string.IsNullOrEmpty(info.EvAnalysis2)) {
                if (info.EvAnalysis2 == "!")
                { return "!"; } 
                else if (CATEGORYInfoList.ContainsCode(info.EvAnalysis2))
                { return CATEGORYInfoList.GetCATEGORYInfo(info.EvAnalysis2).Descriptn; } 
                else if (info.EvAnalysis2.MatchesRegExp("^[A-Z][0-9]$") && NDInfoList.ContainsCode(info.EvAnalysis2))
                { return NDInfoList.GetNDInfo(info.EvAnalysis2).Description;}	
                else if (info.EvAnalysis2.MatchesRegExp("^JALRATO\\.|^pbs\\.") )
                { return info.EvAnalysis2.Leaf().Translate(); }	
                else
                { return info.EvAnalysis2; }							
              }
            break;
            }
            case "NcRe3": { 
              if (!string.IsNullOrEmpty(info.EvAnalysis3)) {
                if (info.EvAnalysis3 == "!")
                { return "!"; } 
                else if (CATEGORYInfoList.ContainsCode(info.EvAnalysis3))
                { return CATEGORYInfoList.GetCATEGORYInfo(info.EvAnalysis3).Descriptn; } 
                else if (info.EvAnalysis3.MatchesRegExp("^[A-Z][0-9]$") && NDInfoList.ContainsCode(info.EvAnalysis3))
                { return NDInfoList.GetNDInfo(info.EvAnalysis3).Description;}	
                else if (info.EvAnalysis3.MatchesRegExp("^JALRATO\\.|^pbs\\.") )
                { return info.EvAnalysis3.Leaf().Translate(); }	
                else
                { return info.EvAnalysis3; }							
              }
            break;
            }            
            case "NcRe4": { 
              if (!string.IsNullOrEmpty(info.EvAnalysis4)) {
                if (info.EvAnalysis4 == "!")
                { return "!"; } 
                else if (CATEGORYInfoList.ContainsCode(info.EvAnalysis4))
                { return CATEGORYInfoList.GetCATEGORYInfo(info.EvAnalysis4).Descriptn; } 
                else if (info.EvAnalysis4.MatchesRegExp("^[A-Z][0-9]$") && NDInfoList.ContainsCode(info.EvAnalysis4))
                { return NDInfoList.GetNDInfo(info.EvAnalysis4).Description;}	
                else if (info.EvAnalysis4.MatchesRegExp("^JALRATO\\.|^pbs\\.") )
                { return info.EvAnalysis4.Leaf().Translate(); }	
                else
                { return info.EvAnalysis4; }							
              }
            break;
            }            
            case "NcRe5": { 
              if (!string.IsNullOrEmpty(info.EvAnalysis5)) {
                if (info.EvAnalysis5 == "!")
                { return "!"; } 
                else if (CATEGORYInfoList.ContainsCode(info.EvAnalysis5))
                { return CATEGORYInfoList.GetCATEGORYInfo(info.EvAnalysis5).Descriptn; } 
                else if (info.EvAnalysis5.MatchesRegExp("^[A-Z][0-9]$") && NDInfoList.ContainsCode(info.EvAnalysis5))
                { return NDInfoList.GetNDInfo(info.EvAnalysis5).Description;}	
                else if (info.EvAnalysis5.MatchesRegExp("^JALRATO\\.|^pbs\\.") )
                { return info.EvAnalysis5.Leaf().Translate(); }	
                else
                { return info.EvAnalysis5; }							
              }
            break;
            }            
            case "NcRe6": { 
              if (!string.IsNullOrEmpty(info.EvAnalysis6)) {
                if (info.EvAnalysis6 == "!")
                { return "!"; } 
                else if (CATEGORYInfoList.ContainsCode(info.EvAnalysis6))
                { return CATEGORYInfoList.GetCATEGORYInfo(info.EvAnalysis6).Descriptn; } 
                else if (info.EvAnalysis6.MatchesRegExp("^[A-Z][0-9]$") && NDInfoList.ContainsCode(info.EvAnalysis6))
                { return NDInfoList.GetNDInfo(info.EvAnalysis6).Description;}	
                else if (info.EvAnalysis6.MatchesRegExp("^JALRATO\\.|^pbs\\.") )
                { return info.EvAnalysis6.Leaf().Translate(); }	
                else
                { return info.EvAnalysis6; }							
              }
            break;
            }            
            case "NcRe7": { 
              if (!string.IsNullOrEmpty(info.EvAnalysis7)) {
                if (info.EvAnalysis7 == "!")
                { return "!"; } 
                else if (CATEGORYInfoList.ContainsCode(info.EvAnalysis7))
                { return CATEGORYInfoList.GetCATEGORYInfo(info.EvAnalysis7).Descriptn; } 
                else if (info.EvAnalysis7.MatchesRegExp("^[A-Z][0-9]$") && NDInfoList.ContainsCode(info.EvAnalysis7))
                { return NDInfoList.GetNDInfo(info.EvAnalysis7).Description;}	
                else if (info.EvAnalysis7.MatchesRegExp("^JALRATO\\.|^pbs\\.") )
                { return info.EvAnalysis7.Leaf().Translate(); }	
                else
                { return info.EvAnalysis7; }							
              }
            break;
            }            
            case "NcRe8": { 
              if (!string.IsNullOrEmpty(info.EvAnalysis8)) {
                if (info.EvAnalysis8 == "!")
                { return "!"; } 
                else if (CATEGORYInfoList.ContainsCode(info.EvAnalysis8))
                { return CATEGORYInfoList.GetCATEGORYInfo(info.EvAnalysis8).Descriptn; } 
                else if (info.EvAnalysis8.MatchesRegExp("^[A-Z][0-9]$") && NDInfoList.ContainsCode(info.EvAnalysis8))
                { return NDInfoList.GetNDInfo(info.EvAnalysis8).Description;}	
                else if (info.EvAnalysis8.MatchesRegExp("^JALRATO\\.|^pbs\\.") )
                { return info.EvAnalysis8.Leaf().Translate(); }	
                else
                { return info.EvAnalysis8; }							
              }
            break;
            }            
            case "NcRe9": { 
              if (!string.IsNullOrEmpty(info.EvAnalysis9)) {
                if (info.EvAnalysis9 == "!")
                { return "!"; } 
                else if (CATEGORYInfoList.ContainsCode(info.EvAnalysis9))
                { return CATEGORYInfoList.GetCATEGORYInfo(info.EvAnalysis9).Descriptn; } 
                else if (info.EvAnalysis9.MatchesRegExp("^[A-Z][0-9]$") && NDInfoList.ContainsCode(info.EvAnalysis9))
                { return NDInfoList.GetNDInfo(info.EvAnalysis9).Description;}	
                else if (info.EvAnalysis9.MatchesRegExp("^JALRATO\\.|^pbs\\.") )
                { return info.EvAnalysis9.Leaf().Translate(); }	
                else
                { return info.EvAnalysis9; }							
              }
            break;
            }


            // Any other key, including those of the fixed fields, gets no caption from this
            // method.
            default: 
            {
              return string.Empty;
            }

          }

        }
      }

      // Reached when EventType is empty, the event type is unknown, or an analysis setting is
      // empty.
      return "";
    }

    public string GetToolTips(string key)
    {
      
      // No tooltip is supplied for any key.
      return string.Empty;
    }

    public bool HighLight(string key)
    {
      // No field is highlighted for any key.
      return false;
    }

    #endregion
  }// Class
}// Namespace
