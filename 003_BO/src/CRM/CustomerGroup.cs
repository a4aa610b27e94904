/*
 * Keeps one customer group as a single row in pbs_RFMSC. The row is keyed by the master entity
 * code in PBS_DB, the tag CUG in PBS_TB and the trimmed Code in KEY_FIELDS. Name, Dag, SeqCode and
 * the tax-code flag are written as XML and compressed into PSM_DATA. Each static factory first
 * asks AppConfig.UseAPIDataPortal whether to call RESTDataPortal under APICommand or go through
 * the CSLA data portal, whose DataPortal_ methods run SQL directly. Both paths build a private
 * Criteria holding the entity code and the code, and SaveBOAsync clears the CustomerGroupInfoList
 * cache unless batch saving mode is on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.API;
using static JALRATO.Ctx;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services;
using JALRATO.Services.UI;

namespace JALRATO.BO.CRM
{
    [Serializable]
    [PhoebusCommand(Desc = "Customer Group"), DB(TableName = "pbs_RFMSC/" + PBS_TB)]
    public class CustomerGroup : EBO<CustomerGroup>, IEditable, IDocLink
    {
	    #region Constants, Property, ....
	    /// <summary>
	    /// Command name passed to every RESTDataPortal call on the API path.
	    /// </summary>
	    public const string APICommand = "pbs_bo_crm_customergroup";
	    /// <summary>
	    /// Written to PBS_TB and used in every query here, so only rows carrying this tag are read,
	    /// counted, written or deleted by this class.
	    /// </summary>
	    public const string PBS_TB = "CUG";
	    /// <summary>
	    /// DTB starts as an empty string until Create, DataPortal_Create or DataPortal_Fetch sets
	    /// it to the master entity code; the insert writes it as PBS_DB.
	    /// </summary>
	    public static readonly PropertyInfo<string> DTBProperty =  RegisterProperty<string>(c => c.DTB,string.Empty);
	    public static readonly PropertyInfo<string> CodeProperty =  RegisterProperty<string>(c => c.Code);
	    public static readonly PropertyInfo<string> NameProperty =  RegisterProperty<string>(c => c.Name);
	    public static readonly PropertyInfo<string> DagProperty =  RegisterProperty<string>(c => c.Dag);
	    public static readonly PropertyInfo<string> SeqCodeProperty =  RegisterProperty<string>(c => c.SeqCode);
	    public static readonly PropertyInfo<string> AllowTaxCodeDuplicationProperty =  RegisterProperty<string>(c => c.AllowTaxCodeDuplication);

	    private string DTB
	    {
		    get => ReadProperty(DTBProperty);
		    set => LoadProperty(DTBProperty, value);
	    }

	    /// <summary>
	    /// Code is the key; its setter is private, so only creation, fetch and CopyBOAsync assign
	    /// it.
	    /// </summary>
	    [DataObjectField(true, false)]
	    public string Code
	    {
		    get => GetProperty(CodeProperty);
		    private set => LoadProperty(CodeProperty, value);
	    }

	    [Rule(Required = true)]
	    public string Name
	    {
		    get => GetProperty(NameProperty);
		    set => SetProperty(NameProperty, value);
	    }

	    [CellInfo("DA", CellDataType.String, "", CtrlType.Default, Tips = "Data Access Group")]
	    public string Dag
	    {
		    get => GetProperty(DagProperty);
		    set => SetProperty(DagProperty, value);
	    }
	    [CellInfo("JALRATO.BO.SEQ", CellDataType.String, "", CtrlType.Default, Tips = "Select the Sequence code for new customer")]
	    public string SeqCode
	    {
		    get => GetProperty(SeqCodeProperty);
		    set => SetProperty(SeqCodeProperty, value);
	    }
	  
	    /// <summary>
	    /// The setter stores Y for true and N for false, and the getter turns the stored text back
	    /// through ToBoolean, so the persisted XML carries the letter form.
	    /// </summary>
	    [CellInfo(Tips = "Customer of this group will not check the taxcode duplication")]
	    public bool AllowTaxCodeDuplication
	    {
		    get => GetProperty(AllowTaxCodeDuplicationProperty).ToBoolean();
		    set => SetProperty(AllowTaxCodeDuplicationProperty, value ? "Y" : "N");
	    }

	    /// <summary>
	    /// Returns Code without trailing spaces; AddInsertParameters writes this as KEY_FIELDS,
	    /// matching Criteria.ToString, so fetch, delete and the existence check look for the same
	    /// key.
	    /// </summary>
	    public override string ToString()
	    {
		    return Code.TrimEnd();
	    }
	    private void AddSharedCommonRules()
	    {
	    }
	    #endregion Constants, Property, ....

	    #region IDocLink, AddBusinessRules, => DTB
	    /// <summary>
	    /// The link reference is the doc type, a hash sign and the code; for Code VIP it ends in
	    /// #VIP.
	    /// </summary>
	    string IDocLink.GetDocType()=>this.GetType().ToEditableClassName().Leaf();
	    string IDocLink.GetDocLinkRef() => $"{((IDocLink) this).GetDocType()}#{Code}";

	    /// <summary>
	    /// Rules come from field metadata: a CSLA Required rule for each schema field marked
	    /// required and a RegExMatch rule for each field that has a pattern.
	    /// </summary>
	    protected override void AddBusinessRules()
	    {
		    base.AddBusinessRules();
		    foreach (var f in ClassSchema<CustomerGroup>._fieldList.Values) {
			    if (f.Required) {
				    BusinessRules.AddRule(new Csla.Rules.CommonRules.Required(FieldManager.GetRegisteredProperty(f.PropertyName)));
			    }

			    if(!string.IsNullOrEmpty(f.RegexPattern)) {
				    BusinessRules.AddRule(new Csla.Rules.CommonRules.RegExMatch(FieldManager.GetRegisteredProperty(f.PropertyName), f.RegexPattern));
			    }
		    }
		    AddSharedCommonRules();
	    }

	    private static string GetDTB() => EntityInfo.GetMasterEntityCode(typeof(CustomerGroup));
	    /// <summary>
	    /// Runs locally when DataPortal.Create is called without criteria, as
	    /// APIDataPortalCreateAsync and Fetch do; it only stamps DTB and leaves the other
	    /// properties unset.
	    /// </summary>
	    [RunLocal]
	    [Create]
	    private void Create()
	    {
		    DTB = EntityInfo.GetMasterEntityCode(typeof(CustomerGroup));
	    }
	    #endregion Factory Methods
	    #region NewCustomerGroup, GetCustomerGroup, DeleteCustomerGroup, Exists

	    public static async Task<CustomerGroup> NewCustomerGroupAsync(string pCode)
	    {
		    // On the API path the existence check is left to the API; only the direct path calls
		    // ExistsAsync and stops with an AlreadyExists business rule when the code is taken.
		    if (AppConfig.UseAPIDataPortal(typeof(CustomerGroup))) {
			    return await APIDataPortalCreateAsync(new Criteria() {DB = GetDTB(), Code = pCode});
		    }
		    if (await ExistsAsync(pCode)) JALRATO.Helper.Exceptions.ExceptionThower.BusinessRuleStop(JALRATO.Helper.ResStrConst.AlreadyExists(typeof(CustomerGroup).ToString(), pCode));
		    return await DataPortal.CreateAsync<CustomerGroup>(new Criteria { DB = GetDTB(), Code = pCode });
	    }

	    public static async Task<CustomerGroup?> GetCustomerGroupAsync(string pCode)
	    {
		    if (AppConfig.UseAPIDataPortal(typeof(CustomerGroup)))
		    {
			    return await APIDataPortalFetchAsync(new Criteria {DB = GetDTB(), Code = pCode});
		    }
		    return await DataPortal.FetchAsync<CustomerGroup?>(new Criteria {DB = GetDTB(), Code = pCode});
	    }
	    /// <summary>
	    /// After a direct delete pCode is returned; on the API path the result is the filter as a
	    /// parameter string, or an empty string when no response came back.
	    /// </summary>
	    public static async Task<string> DeleteCustomerGroupAsync(string pCode)
	    {
		    
		    if (AppConfig.UseAPIDataPortal(typeof(CustomerGroup)))
		    {
			    return await APIDataPortalDeleteAsync(new Criteria {DB = GetDTB(), Code = pCode});
		    }
		    await DataPortal.DeleteAsync<CustomerGroup>(new Criteria {DB = GetDTB(), Code = pCode});
		    return pCode;
	    }
	    public static async Task<bool> ExistsAsync(string? pCode)
	    {
		    // A null or empty code returns false without running a query.
		    if (string.IsNullOrEmpty(pCode)) return false;
		    var criteria = new Criteria {DB = GetDTB(), Code = pCode!};
		    // Counts rows with the same three key parts the insert writes; single quotes in the
		    // key are doubled inside the literal, so O'Neil becomes O''Neil.
		    string sql = $"SELECT COUNT(*) FROM pbs_RFMSC WHERE PBS_DB='{EntityInfo.GetMasterEntityCode(typeof(CustomerGroup))}' AND PBS_TB = '{PBS_TB}' AND KEY_FIELDS='{criteria.ToString().Replace("'", "''")}'";
        
		    // The same SQL text goes to the REST scalar call or runs locally, and any count above
		    // zero means the code exists.
		    if(AppConfig.UseAPIDataPortal(typeof(CustomerGroup))){
			    return await RESTDataPortal.GetScalarIntegerAsync(sql) > 0;
		    }
		    return await SQLCommander.GetScalarIntegerAsync(sql) > 0;
	    }


	    #endregion NewCustomerGroup, GetCustomerGroup, DeleteCustomerGroup, Exists
	    #region Business first
	    public async Task<IEditable> SaveBOAsync() {
		    // An unchanged or invalid object stops here with a warning, before any existence check
		    // or save.
		    if (!IsDirty) ExceptionThower.WarningAndStop( ResStrConst.NotDirty(this));
		    if (!IsSavable) ExceptionThower.WarningAndStop( ResStrConst.NotSavable(this));
            
		    // Only new objects are checked for a duplicate code; saving an existing object writes
		    // over its own row.
		    if (IsNew) {
			    if (await ExistsAsync(Code)) ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(this));
		    }
		    
		    ApplyEdit();
		    CustomerGroup resultBO = this;
		    if (AppConfig.UseAPIDataPortal(typeof(CustomerGroup)))
		    {
			    resultBO = await APIDataPortalPostAsync(this);
		    } else {
			    resultBO = await SaveAsync();
		    }

		    // Outside batch saving mode every save clears the CustomerGroupInfoList cache; in
		    // batch mode the cache is left as it is.
		    if (!Ctx.IsBatchSavingMode) {
			    CustomerGroupInfoList.InvalidateCache();
		    }
		    return resultBO;
	    }
	
	    #endregion Business first
	    /// <summary>
	    /// Copies this group under a new code: an existing code stops it, the clone gets the
	    /// current master entity code and the new Code, and MarkNew makes its next save an insert.
	    /// Rules are rechecked and edits applied, and the copy is returned unsaved.
	    /// </summary>
	    public async Task<CustomerGroup> CopyBOAsync(string pCode)
	    {
		    if (await ExistsAsync(pCode)) ExceptionThower.BusinessRuleStop(string.Format(JALRATO.Helper.Voca.Translate("CreateAlreadyExists"), this.GetType().PhoebusCommandDesc()));

		    CustomerGroup child = this.Clone();
		    child.DTB =EntityInfo.GetMasterEntityCode(typeof(CustomerGroup));
		    child.Code = pCode;
		    child.MarkNew();
		    child.BusinessRules.CheckRules();
		    child.ApplyEdit();
		    return child;
	    }
	    #region APIDataPortalCreateAsync, APIDataPortalFetchAsync, Fetch, APIDataPortalPostAsync, APIDataPortalDeleteAsync
        /// <summary>
        /// ToString gives the trimmed code used as KEY_FIELDS, and GetFilter gives a
        /// case-insensitive dictionary with the single key Code for REST calls.
        /// </summary>
        [Serializable]
        private class Criteria :CRB<Criteria>
        {
	        #region Expand this region to review the criteria parameters
            public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c=>c.Code); 

            public string Code
            {
	        get => ReadProperty(CodeProperty);
	        set => LoadProperty(CodeProperty,value);
            }

            internal Dictionary<string, string> GetFilter()
            {
	        return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {{nameof(Code), Code}};
            }

            public override string ToString()
            {
	        return Code.TrimEnd();
            }
	        #endregion
        }

        /// <summary>
        /// Starts from a locally created object; if the API returns data, Fetch builds the result
        /// from it instead. MarkNew keeps the result new either way, so its save inserts.
        /// </summary>
        private static async Task<CustomerGroup> APIDataPortalCreateAsync(Criteria criteria){
		    var ret = DataPortal.Create<CustomerGroup>();
	        var reader = await RESTDataPortal.CreateAsync(APICommand,criteria.GetFilter());
	        if (reader?.Data != null) {
		        ret = Fetch(reader.Data);
	        }
	        ret.MarkNew();
	        return ret;
        }
        /// <summary>
        /// Mapped API data is marked old so a later save counts as an update; a response without
        /// data gives null.
        /// </summary>
        private static async Task<CustomerGroup?> APIDataPortalFetchAsync(Criteria criteria){
	        var reader = await RESTDataPortal.FetchAsync<APIBOReader>(APICommand,criteria.GetFilter());
	        
	        if (reader?.Data != null) {
		        var bo = Fetch(reader.Data);
		        bo.MarkOld();
		        return bo;
	        }
	        return null;
        }
        /// <summary>
        /// Copies dictionary entries onto a freshly created object by property name; the true
        /// argument makes DataMapper suppress mapping exceptions.
        /// </summary>
        private static CustomerGroup Fetch(Dictionary<string,object?> pDic){
		    var bo = DataPortal.Create<CustomerGroup>(); 
		    Csla.Data.DataMapper.Map(pDic, bo, true); 
		    return bo;
        }
        private static async Task<CustomerGroup> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO)
        {
	        var reader = await RESTDataPortal.SaveAsync(APICommand,pBO);
	        if (reader?.Data != null) {
		        var resultBO = Fetch(reader.Data);
		        //To avoid multiple saving
		        resultBO.MarkOld();
		        AlertService.Alert(reader.Message);
		        return resultBO;
	        }
	        // Without returned data the object passed in comes back unchanged, with no message
	        // shown.
	        return pBO as CustomerGroup;
        }

        private static async Task<string> APIDataPortalDeleteAsync(Criteria criteria){
	        var reader = await RESTDataPortal.DeleteAsync(APICommand,criteria.GetFilter());
	        if(reader !=null){
		        AlertService.Alert(reader.Message);
		        return criteria.GetFilter().ToParametersString(false);
	        }
	        return string.Empty;
        }
        #endregion APIDataPortalCreateAsync, APIDataPortalFetchAsync, Fetch, APIDataPortalPostAsync, APIDataPortalDeleteAsync
        #region Serilizations related
        [RunLocal]
        private void DataPortal_Create(Criteria criteria)
        {
            // BypassPropertyChecks lets the defaults load without authorization or rule checks;
            // AllowTaxCodeDuplication goes through its setter and so stores N.
            using (BypassPropertyChecks) {
                DTB = criteria.DB;
	            LoadProperty(CodeProperty, criteria.Code); 
                LoadProperty(NameProperty, String.Empty);
                LoadProperty(DagProperty, String.Empty);
                LoadProperty(SeqCodeProperty, String.Empty);
                AllowTaxCodeDuplication = false;
            }
            // Rules run once after every default is loaded, so any required field still empty
            // shows as a broken rule on the new object.
            BusinessRules.CheckRules();
        }

        private void DataPortal_Fetch(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection())
            {
                // DTB must be set before ExecuteFetch, which passes it to the fetch command along
                // with the tag and the trimmed code.
                DTB = criteria.DB; ExecuteFetch(cn, criteria);
            }
        }
	    private void ExecuteFetch(IDbConnection cn, Criteria criteria)
	    {
		    using (var cm = cn.Get_RFMSCFetchCommand(DTB,PBS_TB,criteria.ToString()))
		    using (var dr = new SafeDataReader(cm.ExecuteReader()))
			    FetchObject(dr);
	    }

	    private void FetchObject(SafeDataReader dr)
	    {
		    // Only the first row is read; with no row the object keeps only the DTB set by
		    // DataPortal_Fetch.
		    if (dr.Read()) {
			    using (BypassPropertyChecks) {
				    LoadProperty(CodeProperty, dr.GetString("KEY_FIELDS").TrimEnd());
				    // PSM_DATA holds the compressed XML that AddInsertParameters writes. An empty
				    // value, or one that fails to decompress or parse, leaves Name, Dag, SeqCode
				    // and the flag as they were.
				    var ps = dr.GetString("PSM_DATA").TrimEnd();
				    if (!string.IsNullOrEmpty(ps)) {
					    try {
						    var xml = System.Xml.Linq.XElement.Parse(Compressor.Decompress(ps));
						    LoadProperty(NameProperty, xml.GetString(nameof(Name)).TrimEnd());
						    LoadProperty(DagProperty, xml.GetString(nameof(Dag)).TrimEnd());
						    LoadProperty(SeqCodeProperty, xml.GetString(nameof(SeqCode)).TrimEnd());
						    AllowTaxCodeDuplication = xml.GetString(nameof(AllowTaxCodeDuplication)).ToBoolean();

					    } catch (Exception) {
						    // ignored
					    }
				    }
			    }
		    }
	    }

	    /// <summary>
	    /// DataPortal_Update also calls this, so inserts and updates both go through the
	    /// insert-or-update command and write the same columns.
	    /// </summary>
	    protected override void DataPortal_Insert()
	    {
		    using (var cn = ConnectionFactory.GetDBConnection())
		    {
			    ExecuteInsert(cn);
		    }
	    }
	    
	    private void ExecuteInsert(IDbConnection cn)
	    {
		    using (var cm = cn.Get_pbs_RFMSC_InsertUpdateCommand())
		    {
			    AddInsertParameters(cm);
			    cm.ExecuteNonQuery();
		    }
	    }

	    private void AddInsertParameters(IDbCommand cm)
	    {
		    // Fields become child elements of a data root, trimmed of trailing spaces, and the
		    // flag keeps its Y or N text; FetchObject reads them back by the same names.
		    var xml = new System.Xml.Linq.XElement("data");
		    xml.AddWithValue(nameof(Code), ReadProperty(CodeProperty).TrimEnd());
		    xml.AddWithValue(nameof(Name), ReadProperty(NameProperty).TrimEnd());
		    xml.AddWithValue(nameof(Dag), ReadProperty(DagProperty).TrimEnd());
		    xml.AddWithValue(nameof(SeqCode), ReadProperty(SeqCodeProperty).TrimEnd());
		     xml.AddWithValue(nameof(AllowTaxCodeDuplication), ReadProperty(AllowTaxCodeDuplicationProperty).TrimEnd());
		     
		    cm.Parameters.AddWithValue("@PBS_DB", DTB);
		    cm.Parameters.AddWithValue("@PBS_TB", PBS_TB);
		    cm.Parameters.AddWithValue("@KEY_FIELDS", ToString()); 
		    cm.Parameters.AddWithValue("@LOOKUP", String.Empty);
		    // UPDATED receives today's date converted through ToSunDate, and LOOKUP is always
		    // empty.
		    cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
		    cm.Parameters.AddWithValue("@PSM_DATA", Compressor.Compress(xml.ToString()));
		 }

	    protected override void DataPortal_Update()
	    {
		    DataPortal_Insert();
	    }
	    
	    /// <summary>
	    /// Deletes by the criteria's DB, the CUG tag and the trimmed code, the same key that the
	    /// insert wrote.
	    /// </summary>
	    private void DataPortal_Delete(Criteria criteria)
	    {
		    using (var cn = ConnectionFactory.GetDBConnection())
		    using (var cm = cn.Get_RFMSC_DeleteCommand(criteria.DB, PBS_TB, criteria.ToString()))
			    cm.ExecuteNonQuery();
	    }
	    #endregion Serilizations related
    }
}
