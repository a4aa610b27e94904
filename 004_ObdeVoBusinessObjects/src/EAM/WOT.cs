/*
 * Holds one work-order type as a single row of the shared pbs_RFMSC table, found by entity code,
 * the EWT table code and the WoType key in KEY_FIELDS. Every other value is packed into a
 * compressed XML document kept in PSM_DATA. Each static factory and SaveBOAsync uses the REST data
 * portal when AppConfig.UseAPIDataPortal is set for WOT, and the CSLA data portal otherwise, which
 * then calls the DataPortal_* handlers. The local-storage members reuse ExecuteInsert and
 * ExecuteFetch against SQLite. A private Criteria object carries the entity code and WoType
 * through all of these paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Threading.Tasks;
using System.Xml.Linq;
using Csla;
using Csla.Data;
using NotUndoableAttribute = Csla.NotUndoableAttribute;
using JALRATO.CORE;using JALRATO.CORE.Annotation;
using JALRATO.Helper;using JALRATO.Helper.Exceptions;using JALRATO.Helper.Extension;using JALRATO.Helper.JALRATOAttributes;
using JALRATO.BO.Serializer;
using static JALRATO.Ctx;
using JALRATO.Database;
using JALRATO.Interfaces;
using JALRATO.Services;
using JALRATO.Services.UI;
using JALRATO.API;

namespace JALRATO.BO.EAM
{

  /// <summary>
  ///   WOT(/Type(s) of Work Order)
  /// </summary>
  /// <seealso cref="JALRATO.CORE.EBO{WOT}" />
  /// <seealso cref="JALRATO.Interfaces.IEditable" />
  [Serializable]
  [LanletecCommand(Desc = "Work-Order Type (EAM)")]
  [DB(TableName = "pbs_RFMSC/EWT")]
  public class WOT : EBO<WOT>, IEditable, IDocLink, ISupportLocalStorage
  {
    public const string Type_CorrectiveWorkOrderType = "CORWO";
    /// <summary>
    /// Command name sent with every RESTDataPortal create, fetch, save and delete call in this
    /// class.
    /// </summary>
    public const string APICommand = "pbs_bo_eam_wot";
    /// <summary>
    /// Table code that marks WOT rows inside pbs_RFMSC for fetch, insert and delete; ExistsAsync
    /// writes the same 'EWT' literal into its SQL, so the two must match.
    /// </summary>
    public const string PBS_TB = "EWT";

    #region Business Properties

    /// <summary>
    /// Entity code written to PBS_DB; private and read or written only through
    /// ReadProperty/LoadProperty, so it takes no part in rules or dirty tracking.
    /// </summary>
    public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);
    private string DTB
    {
      get { return ReadProperty(DTBProperty); }
      set { LoadProperty(DTBProperty, value); }
    }

    /// <summary>
    /// Key of the row, written to KEY_FIELDS; the private setter uses LoadProperty, so it changes
    /// only in create, fetch and CopyBOAsync and never marks the object dirty.
    /// </summary>
    public static readonly PropertyInfo<string> WoTypeProperty = RegisterProperty<string>(c => c.WoType);
    [DataObjectField(true, false)]
    [Rule(Required = true)]
    public string WoType
    {
      get { return GetProperty(WoTypeProperty); }
      private set { LoadProperty(WoTypeProperty, value); }
    }

    public static readonly PropertyInfo<string> LookupProperty = RegisterProperty<string>(c => c.Lookup);
    public string Lookup
    {
      get { return GetProperty(LookupProperty); }
      set { SetProperty(LookupProperty, value); }
    }

    public static readonly PropertyInfo<string> SubFormFormulaProperty = RegisterProperty<string>(c => c.SubFormFormula);
    [CellInfo("FormulaEditor?id=JALRATO.BO.EAM.WOT", ControlType = CtrlType.FormulaEditor, Tips = "This is the expression, which return a subform of a journal of this type. Set - to use the subform provided by user")]
    public string SubFormFormula
    {
      get { return GetProperty(SubFormFormulaProperty); }
      set { SetProperty(SubFormFormulaProperty, value); }
    }

    public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);
    [Rule(Required = true)]
    public string Descriptn
    {
      get { return GetProperty(DescriptnProperty); }
      set { SetProperty(DescriptnProperty, value); }
    }

    public static readonly PropertyInfo<string> DocTemplateProperty = RegisterProperty<string>(c => c.DocTemplate);
    [CellInfo("RD", Tips = "Report template for printing the work order")]
    public string DocTemplate
    {
      get { return GetProperty(DocTemplateProperty); }
      set { SetProperty(DocTemplateProperty, value); }
    }

    public static readonly PropertyInfo<string> SeqNumberingProperty = RegisterProperty<string>(c => c.SeqNumbering);
    [CellInfo("pbs.BO.SEQ", Tips = "The sequence numbering is set for each order type")]
    public string SeqNumbering
    {
      get { return GetProperty(SeqNumberingProperty); }
      set { SetProperty(SeqNumberingProperty, value); }
    }

    public static readonly PropertyInfo<string> DagProperty = RegisterProperty<string>(c => c.Dag);
    [CellInfo("DA", Tips = "Each order type can be access by a limited users only")]
    public string Dag
    {
      get { return GetProperty(DagProperty); }
      set { SetProperty(DagProperty, value); }
    }

    /// <summary>
    /// Stored as the string "Y" or "N" while exposed as bool; AddInsertParameters writes the raw
    /// string and FetchObject converts it back through ToBoolean.
    /// </summary>
    public static readonly PropertyInfo<string> IsFailureReportingProperty = RegisterProperty<string>(c => c.IsFailureReporting);
    [CellInfo(ControlType = CtrlType.Switch, Tips = "Turn on to use for Failure Reporting Only")]
    public bool IsFailureReporting
    {
      get { return GetProperty(IsFailureReportingProperty).ToBoolean(); }
      set { SetProperty(IsFailureReportingProperty, value ? "Y" : "N"); }
    }

    #endregion

    #region Business Methods

    public override string ToString()
    {
      // Trailing spaces are cut because padded keys come back from the table; this value becomes
      // KEY_FIELDS on insert.
      return WoType.TrimEnd();
    }

    string IDocLink.GetDocLinkRef()
    {
      // Builds "<doc type>#<key>", e.g. WoType "PM" gives "<doc type>#PM", with the doc type taken
      // from GetDocType below.
      return string.Format("{0}#{1}", ((IDocLink)this).GetDocType(), WoType);
    }

    string IDocLink.GetDocType()
    {
      return GetType().ToEditableClassName().Leaf();
    }

    #endregion

    #region Validation Rules

    private void AddSharedCommonRules()
    {
    }

    protected override void AddBusinessRules()
    {
      base.AddBusinessRules();
      // Each schema field flagged Required gets a CSLA Required rule, and each with a regex
      // pattern gets a RegExMatch rule, both bound to the registered property of the same name.
      foreach (Field field in ClassSchema<WOT>._fieldList.Values)
      {
        if (field.Required)
        {
          BusinessRules.AddRule(new Csla.Rules.CommonRules.Required(FieldManager.GetRegisteredProperty(field.PropertyName)));
        }
        if (!string.IsNullOrEmpty(field.RegexPattern))
        {
          BusinessRules.AddRule(new Csla.Rules.CommonRules.RegExMatch(FieldManager.GetRegisteredProperty(field.PropertyName), field.RegexPattern));
        }
      }
      AddSharedCommonRules();
    }

    #endregion

    #region Factory Methods

    [RunLocal]
    [Create]
    private void Create() { GetDTB(); }
    
    /// <summary>
    /// Entity code for WOT, used as Criteria.DB by every static factory.
    /// </summary>
    private static string GetDTB() { return EntityInfo.GetMasterEntityCode(typeof(WOT)); }


    /// <summary>
    /// 	create as a new object
    /// </summary>
    public static async Task<WOT> NewWOTAsync(string pWoType)
    {
      // If the entity need to use API connections, change this signature into async overload
      if (AppConfig.UseAPIDataPortal(typeof(WOT)))
      {
        return await APIDataPortalCreateAsync(new Criteria() { DB = GetDTB(), WoType = pWoType});
      }
      else
      {
        return  await Csla.DataPortal.CreateAsync<WOT>(new Criteria() { DB = GetDTB(), WoType = pWoType});
      }
    }


    /// <summary>
    /// 获得指定条件的WOT boreal对象，用于只查询
    /// </summary>
    /// <returns>boreal WOT对象</returns>
    public static async Task<WOT> GetWOTAsync(string pWoType)
    {
      // If the entity need to use API connections, change this signature into async overload
      if (AppConfig.UseAPIDataPortal(typeof(WOT)))
      {
        return await APIDataPortalFetchAsync(new Criteria() { DB = GetDTB(), WoType = pWoType});
      }
      else
      {
        return  await Csla.DataPortal.FetchAsync<WOT>(new Criteria() { DB = GetDTB(), WoType = pWoType});
      }
    }

    /// <summary>
    /// Delete WOT boreal object according to the given criteria from database
    /// </summary>
    /// <returns>deleted WOT boreal key string</returns>
    public static async Task<string> DeleteWOTAsync(string pWoType)
    {
      // If the entity need to use API connections, change this signature into async overload
      if (AppConfig.UseAPIDataPortal(typeof(WOT)))
      {
        // The API path returns the filter as a parameter string, or empty when the server sent
        // nothing; the local path below returns the given key.
        return await APIDataPortalDeleteAsync(new Criteria() { DB = GetDTB(), WoType = pWoType});
      }
      else
      {
       await Csla.DataPortal.DeleteAsync<WOT>(new Criteria() { DB = GetDTB(), WoType = pWoType});
       return pWoType;
      }


    }

	#endregion

	#region Exists Command
	/// <summary>
	/// @ExistsCommand(parameters="WoType")
	/// Determines whether this instance exists.
	/// </summary>
    public static async Task<bool> ExistsAsync(string pWoType)
    {
      // This early test check is just to avoid forced query without filtering
	  // Tailored it when all the parameters used for existense checks be provided.
      if (string.IsNullOrEmpty(pWoType)) { return false; }

      // Counts rows with this entity code, table code and key; single quotes are doubled so the
      // value stays a SQL string literal, e.g. O'X becomes 'O''X'.
      string q = 
"SELECT COUNT(*) " +
"FROM pbs_RFMSC " +
"WHERE PBS_DB='" + EntityInfo.GetMasterEntityCode(typeof(WOT)).Replace("'", "''") + "' " +
@"AND PBS_TB = 'EWT' " +
"AND KEY_FIELDS='" + pWoType.Replace("'", "''") + "'";

      // If the entity need to use API connections, change this signature into async overload
      if (AppConfig.UseAPIDataPortal(typeof(WOT)))
      {
        // The same SQL text is sent to the REST service, which returns the count.
        return await RESTDataPortal.GetScalarIntegerAsync(q) > 0;
      }
      return await SQLCommander.GetScalarIntegerAsync(q, "") > 0;
    }
	#endregion

	#region BO Functional Methods
    /// <summary>
    /// 	Save the boreal modified, using default protected Csla save.
    /// </summary>
    /// <returns></returns>
    public async Task<IEditable> SaveBOAsync()
    {
      // Checks run in order: unchanged objects are refused first, then invalid ones, then new ones
      // whose key is already stored.
      if (!IsDirty) { ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this)); }
      if (!IsSavable) { ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this)); }
      if (IsNew) {
        // Update reuses the insert path, so this check is what keeps a new object from writing to
        // the row of an existing key.
        if (await ExistsAsync(WoType)) { ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(this));}
      }
      // Commits any open edit level so the saved state includes uncommitted edits.
      this.ApplyEdit();
      WOT b = this;

      // If the entity need to use API connections, change this signature into async overload
     
      if (AppConfig.UseAPIDataPortal(typeof(WOT)))
      {
        b = await APIDataPortalPostAsync(this);
      }
      else
      {
        // CSLA save returns a new instance; callers must keep the returned object, not this one.
        b = await base.SaveAsync();
      }
      // Lookup lists are refreshed after each single save but left alone in batch saving mode.
      if (!JALRATO.Ctx.IsBatchSavingMode) { WOTInfoList.InvalidateCache(); }// reset the lookup cache

      return b;
    }

    /// <summary>
    /// Copy current entity into a new one
    /// </summary>
    /// <returns></returns>
    public async Task<WOT> CopyBOAsync(string pWoType)
    {
      if (await ExistsAsync(pWoType)) { ExceptionThower.BusinessRuleStop(String.Format(Voca.Translate("CreateAlreadyExists"), Reflect.LanletecCommandDesc(this.GetType()))); }

      // Clone copies every property, including the source key, so the key and entity code are
      // replaced below.
      var wot = base.Clone();
      wot.DTB = EntityInfo.GetMasterEntityCode(typeof(WOT));// 实体码应从EntityInfo获得，而不从复制的值，因为复制值可能是不匹配的
      wot.WoType = pWoType;
      // Marking new makes the next save an insert and makes SaveBOAsync check the new key again.
      wot.MarkNew();
      wot.BusinessRules.CheckRules();
      wot.ApplyEdit();
      return wot;
    }
    #endregion

	#region API Data Access
    private static async Task<WOT> APIDataPortalCreateAsync(Criteria criteria)
    {
      // A blank object is returned, still marked new, when the server sends no data.
      var ret = Csla.DataPortal.Create<WOT>();
      var reader = await RESTDataPortal.CreateAsync(APICommand, criteria.GetFilter());
      if (reader != null && reader.Data != null)
      {
       ret = Fetch(reader.Data);
      }
      ret.MarkNew();
      return ret;
    }

    private static async Task<WOT> APIDataPortalFetchAsync(Criteria criteria)
    {
      // Returns null when the server has no such row, so callers must check the result.
      var wrapper = await RESTDataPortal.FetchAsync<APIBOReader>(APICommand, criteria.GetFilter());
      if (wrapper != null && wrapper.Data != null)
      {
        var cm = Fetch(wrapper.Data);
        cm.MarkOld();
        return cm;
      }
      return null;
    }

    private static WOT Fetch(Dictionary<string, object> pDic)
    {
      // Non draft data fetch
      var e = Csla.DataPortal.Create<WOT>();
      // Fills properties from the dictionary entries sent by the server.
      JsonSerialization.PopulateObjectData(e, pDic);
      return e;
    }

    private static async Task<WOT> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO)
    {
      // Regular submitting data to Swagger
      var wrapper = await RESTDataPortal.SaveAsync(APICommand, pBO);
      if (wrapper != null && wrapper.Data != null)
      {
        var cm = Fetch(wrapper.Data);
        cm.MarkOld();
        AlertService.Alert(wrapper.Message);
        return cm;
      }
      // When the server returns no data, the posted object comes back as it was, without being
      // marked old.
      return pBO as WOT;
    }

    private static async Task<string> APIDataPortalDeleteAsync(Criteria criteria)
    {
      var reader = await RESTDataPortal.DeleteAsync(APICommand, criteria.GetFilter());
      if (reader != null)
      {
        AlertService.Alert(reader.Message);
        return criteria.GetFilter().ToParametersString(false);
      }
      return string.Empty;
    }
   #endregion

	#region EMT Data Access

	#region Data Access - Create

    [RunLocal]
    [Create]
    private void DataPortal_Create(Criteria criteria)
    {
      // Bypassing checks stops each assignment from running rules and marking the object dirty;
      // rules run once afterwards.
      using (BypassPropertyChecks)
      {
      DTB = criteria.DB;
      WoType = criteria.WoType;
      Lookup = string.Empty;
      SubFormFormula = string.Empty;
      Descriptn = string.Empty;
      DocTemplate = string.Empty;
      SeqNumbering = string.Empty;
      Dag = string.Empty;
      IsFailureReporting = false;
      }

      // Rules run against the blank values, so a new object can start invalid until required
      // fields are filled.
      BusinessRules.CheckRules();
    }

	#endregion

	#region Data Access - Fetch

    
    private void DataPortal_Fetch(Criteria criteria)
    {
      // DTB must be set before ExecuteFetch, which builds its command from it.
      DTB = criteria.DB;// Make sure the metadata has been set to be the current EntityCode
      
      using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
      {
        
        ExecuteFetch(cn, criteria);
      }
    }

    /// <summary>
    /// Executes the fetch.
    /// </summary>
    /// <param name="cn">The cn.</param>
    /// <param name="criteria">The id.</param>
    /// <exception cref="System.Data.DataException"></exception>
    private void ExecuteFetch(IDbConnection cn, Criteria criteria)
    {
      // The row is selected by entity code, EWT and the trimmed WoType from Criteria.ToString.
      using (IDbCommand cm = cn.Get_RFMSCFetchCommand(DTB, PBS_TB, criteria.ToString()))
      {
        
        using (var dr = new SafeDataReader(cm.ExecuteReader()))
        {
          // Only the first row is read; with no row the object keeps the values it already had.
          if (dr.Read()) { FetchObject(dr); }
        }
      }
    }

    private void FetchObject(SafeDataReader dr)
    {
      using (BypassPropertyChecks)
      {

                                LoadProperty(WoTypeProperty, dr.GetString("KEY_FIELDS").TrimEnd());// trim only the pad right spaces       
                 
      LoadProperty(LookupProperty, dr.GetString("LOOKUP").TrimEnd());
      
      // PSM_DATA holds the compressed XML written by AddInsertParameters; an empty value leaves
      // all packed properties unchanged.
      var compressed = dr.GetString("PSM_DATA").TrimEnd();
      if (!string.IsNullOrEmpty(compressed)) {
      try {
      var xel = XElement.Parse(JALRATO.Services.Compressor.Decompress(compressed));
      
                // Each element name comes from GuessFieldName on the property name, matching the
                // names used when writing.
                SubFormFormula = xel.GetString(nameof(SubFormFormula).GuessFieldName()).TrimEnd();// trim only the pad right spaces
      Descriptn = xel.GetString(nameof(Descriptn).GuessFieldName()).TrimEnd();// trim only the pad right spaces
      DocTemplate = xel.GetString(nameof(DocTemplate).GuessFieldName()).TrimEnd();// trim only the pad right spaces
      SeqNumbering = xel.GetString(nameof(SeqNumbering).GuessFieldName()).TrimEnd();// trim only the pad right spaces
      Dag = xel.GetString(nameof(Dag).GuessFieldName()).TrimEnd();// trim only the pad right spaces
      IsFailureReporting = xel.GetString(nameof(IsFailureReporting).GuessFieldName()).ToBoolean();
      }
      catch (Exception) { // Ignore this error when the PSM_DATA for a new WOT is not implemented yet
      }
      }
      
      }
    }

	#endregion

	#region Data Access - Insert

    /// <summary>
    /// Inserts this instance.
    /// </summary>
    protected override void DataPortal_Insert()
    {
      using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
      {
        ExecuteInsert(cn);
      }
    }

    /// <summary>
    /// Executes the insert.
    /// </summary>
    /// <exception cref="System.Data.DataException"></exception>
    private void ExecuteInsert(IDbConnection cn)
    {
      using (var cm = cn.Get_pbs_RFMSC_InsertUpdateCommand())
      {
        AddInsertParameters(cm);
        cm.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Adds the insert parameters.
    /// </summary>
    /// <param name="cm">The cm.</param>
    private void AddInsertParameters(IDbCommand cm)
    {
      // The element names here must stay in step with the reads in FetchObject, or stored values
      // will not load back.
      var root = new XElement("wot");
      ;root.AddWithValue(nameof(WoType).GuessFieldName(), ReadProperty(WoTypeProperty).TrimEnd());
      ;root.AddWithValue(nameof(SubFormFormula).GuessFieldName(), ReadProperty(SubFormFormulaProperty).TrimEnd());
      ;root.AddWithValue(nameof(Descriptn).GuessFieldName(), ReadProperty(DescriptnProperty).TrimEnd());
      ;root.AddWithValue(nameof(DocTemplate).GuessFieldName(), ReadProperty(DocTemplateProperty).TrimEnd());
      ;root.AddWithValue(nameof(SeqNumbering).GuessFieldName(), ReadProperty(SeqNumberingProperty).TrimEnd());
      ;root.AddWithValue(nameof(Dag).GuessFieldName(), ReadProperty(DagProperty).TrimEnd());
      // Writes the raw "Y"/"N" string, not the bool.
      ;root.AddWithValue(nameof(IsFailureReporting).GuessFieldName(), ReadProperty(IsFailureReportingProperty).TrimEnd());
      cm.Parameters.AddWithValue("@PBS_DB", DTB);
      cm.Parameters.AddWithValue("@PBS_TB", PBS_TB);
      // KEY_FIELDS takes the trimmed WoType, the same form Criteria.ToString uses for fetch and
      // delete.
      cm.Parameters.AddWithValue("@KEY_FIELDS", this.ToString());
      cm.Parameters.AddWithValue("@LOOKUP", Lookup);
      // Defined for UPDATED column
      
      cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
      // All packed values travel as one compressed XML string.
      cm.Parameters.AddWithValue("@PSM_DATA", JALRATO.Services.Compressor.Compress(root.ToString()));
    }
	#endregion

	#region Data Access - Update

    /// <summary>
    /// Updates this instance.
    /// </summary>
    protected override void DataPortal_Update()
    {
      // Update runs the same command as insert, the pbs_RFMSC insert/update command.
      DataPortal_Insert();
    }
	#endregion

	#region Data Access - Delete

    
    private void DataPortal_Delete(Criteria criteria)
    {
      using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
      {
        // Deletes by the criteria's entity code, not by DTB of an object.
        using (IDbCommand cm = cn.Get_RFMSC_DeleteCommand(criteria.DB, PBS_TB, criteria.ToString()))
        {
          cm.ExecuteNonQuery();
        }
      }
    }
	#endregion

	#endregion

	#region PSM Mobile Access
	/// <summary>
	/// Writes the current state into SQLite with the same command and parameters as the server
	/// insert; the work is synchronous, so a completed task is returned.
	/// </summary>
	Task ISupportLocalStorage.CopyToLocalStorageAsync()
    {
      // Access the Sqlite connection directly, rather than going via persistence classes
      // to avoid re-entrancy issues.
      using (var cn = SqliteProvider.GetConnection()) { ExecuteInsert(cn); }
      return Task.CompletedTask;
    }

    async Task<ISupportLocalStorage> ISupportLocalStorage.FetchFromLocalStorageAsync(string pObjectId)
    {
      var criteria = new Criteria() { DB = EntityInfo.CurrentBECode, WoType = pObjectId};
      // Creating with criteria runs DataPortal_Create, so every property starts blank before the
      // SQLite row is laid over it.
      var ret = Csla.DataPortal.Create<WOT>(criteria);

      ret.DTB = EntityInfo.CurrentBECode;

      // Access the Sqlite connection directly, rather than going via persistence classes
      // to avoid re-entrancy issues.
      using (var cn = SqliteProvider.GetConnection()) { ret.ExecuteFetch(cn, criteria); }
      // For marking the WOT old or new 

      if (await WOT.ExistsAsync(pObjectId))
      {
        ret.MarkOld();
        ret.MarkDirty();// To make sure it write back
      }
      else { ret.MarkNew(); }

      // Rules run again after the fetch, since the loaded values bypassed them.
      ret.BusinessRules.CheckRules();
      
      return ret;
    }

    Task ISupportLocalStorage.DeleteInLocalStorageAsync(string pObjectId)
    {
      // Uses the current entity code, the same one FetchFromLocalStorageAsync reads with.
      var criteria = new Criteria() { DB = EntityInfo.CurrentBECode, WoType = pObjectId}; 

      // Access the Sqlite connection directly, rather than going via persistence classes
      // to avoid re-entrancy issues.
      using (var cn = SqliteProvider.GetConnection())
      {
        using (IDbCommand cm = cn.Get_RFMSC_DeleteCommand(criteria.DB, PBS_TB, criteria.ToString()))
        {
          cm.ExecuteNonQuery();
        }
      }
      
      return Task.CompletedTask;
    }

    public static async Task<WOT> GetWOTFromLocalStorageAsync(string pObjectId)
    {
      // A blank instance is made only to call the explicit interface method, which builds and
      // returns a separate object.
      return await ((ISupportLocalStorage)Csla.DataPortal.Create<WOT>()).FetchFromLocalStorageAsync(pObjectId) as WOT;
    }

	#endregion

    #region Criteria

    [Serializable]
    private class Criteria : CRB<Criteria>
    {
      public static readonly PropertyInfo<string> WoTypeProperty = RegisterProperty<string>(c => c.WoType);
      public string WoType
      {
        get { return ReadProperty(WoTypeProperty); }
        set { LoadProperty(WoTypeProperty, value); }
      }

      internal Dictionary<string, string> GetFilter()
      {
        // Filter sent to the REST service; the key lookup ignores case.
        return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "WoType", WoType } };
      }

      public override string ToString()
      {
        // Trimmed key used as KEY_FIELDS in the fetch and delete commands.
        return WoType.TrimEnd();
      }
    }

    #endregion

  }
}
