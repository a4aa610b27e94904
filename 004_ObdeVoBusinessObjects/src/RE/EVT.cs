/*
 * Keeps one event type record as a CSLA editable object. Its key sits in the KEY_FIELDS column of
 * the shared pbs_RFMSC table, with PBS_TB set to "PEV" and PBS_DB set to the master entity code;
 * every other field is a child element of one XML element stored in PSM_DATA. On each call the
 * static factory methods choose between a REST path (RESTDataPortal with APICommand and a filter
 * built from Criteria) and the local CSLA data portal, which runs the DataPortal_ methods further
 * down. Reading goes through DataPortal_Fetch, ExecuteFetch and FetchObject, which decompresses
 * and parses PSM_DATA. Writing always goes through DataPortal_Insert, which rebuilds the whole XML
 * from the current property values, so a save replaces the stored document rather than patching
 * it. Callers create or fetch through the factories, edit, then call SaveBOAsync, which checks
 * dirtiness, validity and duplicates and afterwards clears the EVTInfoList cache unless batch
 * saving is on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Linq;
using System.Threading.Tasks;

using Csla;
using Csla.Data;
using Csla.Serialization;
using Csla.Rules.CommonRules;

using JALRATO.CORE;
using JALRATO.Interfaces;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Database;
using JALRATO.Services;
using JALRATO.Services.UI;
using JALRATO.CORE.Annotation;
using JALRATO.Helper.Exceptions;
using Resx = JALRATO.Helper.ResStrConst;
using Rules = Csla.Rules;
using JALRATO.API;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// The DB attribute names the shared table and the PEV sub-table. The same pair appears as a
    /// literal in the SQL built by ExistsAsync and as PBS_TB in the insert and fetch commands, so
    /// changing one of them means changing all of them.
    /// </summary>
    [Serializable]
    [DB(TableName = "pbs_RFMSC/PEV")]
    [PhoebusCommand(Desc = "Event Type (RE)")]
    public class EVT : EBO<EVT>, IEditable, IDocLink
    {
        /// <summary>
        /// Command name sent with every RESTDataPortal call in the API Data Portal region (create,
        /// fetch, save and delete), so the server can pick the matching handler for this object.
        /// </summary>
        public const string APICommand = "pbs_bo_re_evt";

        #region Business Properties and Methods
        #region DTB

        /// <summary>
        /// Holds the PBS_DB value, the master entity code that scopes every row this object reads
        /// or writes. It defaults to an empty string and is set by Create, DataPortal_Create,
        /// DataPortal_Fetch and CopyBOAsync before any database command uses it.
        /// </summary>
        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);
        /// <summary>
        /// Sub-table code written to the PBS_TB column on insert and passed to the fetch and delete
        /// commands; it matches the 'PEV' literal in ExistsAsync.
        /// </summary>
        public const string PBS_TB = "PEV";
        /// <summary>
        /// Private because only the data access code sets it. It is read and written with
        /// ReadProperty and LoadProperty, so it triggers no rules or change notifications and never
        /// makes the object dirty.
        /// </summary>
        private string DTB
        {
            get { return ReadProperty(DTBProperty); }
            set { LoadProperty(DTBProperty, value); }
        }

        #endregion

        #region Event Type

        /// <summary>
        /// Primary key of the record. Trimmed, it becomes KEY_FIELDS in the table, the value
        /// returned by ToString and the filter value in Criteria.
        /// </summary>
        public static readonly PropertyInfo<string> EventTypeProperty = RegisterProperty<string>(c => c.EventType);

        /// <summary>
        /// The DataObjectField attribute marks this as the key for data binding. The setter is
        /// private, so after creation the key changes only through DataPortal_Create, FetchObject
        /// or CopyBOAsync.
        /// </summary>
        [Helper.Rule(Required = true)]
        [System.ComponentModel.DataObjectField(true,false)]
        public string EventType
        {
            get { return GetProperty(EventTypeProperty); }
            private set { LoadProperty(EventTypeProperty, value); }
        }

        #endregion

        #region Descriptn

        /// <summary>
        /// Free-text description. It is serialized into PSM_DATA like every non-key field, and is
        /// marked required, as EventType is.
        /// </summary>
        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);

        [Helper.Rule(Required = true)]
        public string Descriptn
        {
            get { return GetProperty(DescriptnProperty); }
            set { SetProperty(DescriptnProperty, value); }
        }

        #endregion

        #region Suspend

        /// <summary>
        /// Stored as a plain string; this code gives it no meaning beyond copying it into and out
        /// of the XML.
        /// </summary>
        public static readonly PropertyInfo<string> SuspendProperty = RegisterProperty<string>(c => c.Suspend);

        public string Suspend
        {
            get { return GetProperty(SuspendProperty); }
            set { SetProperty(SuspendProperty, value); }
        }

        #endregion

        #region NameEvValue0

        /// <summary>
        /// NameEvValue0 to NameEvValue9 form a block of ten string settings handled identically:
        /// DataPortal_Create sets each to empty, FetchObject reads each back trimmed from its XML
        /// element, and AddInsertParameters writes each trimmed. Adding another one means touching
        /// all three places.
        /// </summary>
        public static readonly PropertyInfo<string> NameEvValue0Property = RegisterProperty<string>(c => c.NameEvValue0);

        public string NameEvValue0
        {
            get { return GetProperty(NameEvValue0Property); }
            set { SetProperty(NameEvValue0Property, value); }
        }

        #endregion

        #region NameEvValue1

        public static readonly PropertyInfo<string> NameEvValue1Property = RegisterProperty<string>(c => c.NameEvValue1);

        public string NameEvValue1
        {
            get { return GetProperty(NameEvValue1Property); }
            set { SetProperty(NameEvValue1Property, value); }
        }

        #endregion

        #region NameEvValue2

        public static readonly PropertyInfo<string> NameEvValue2Property = RegisterProperty<string>(c => c.NameEvValue2);

        public string NameEvValue2
        {
            get { return GetProperty(NameEvValue2Property); }
            set { SetProperty(NameEvValue2Property, value); }
        }

        #endregion

        #region NameEvValue3

        public static readonly PropertyInfo<string> NameEvValue3Property = RegisterProperty<string>(c => c.NameEvValue3);

        public string NameEvValue3
        {
            get { return GetProperty(NameEvValue3Property); }
            set { SetProperty(NameEvValue3Property, value); }
        }

        #endregion

        #region NameEvValue4

        public static readonly PropertyInfo<string> NameEvValue4Property = RegisterProperty<string>(c => c.NameEvValue4);

        public string NameEvValue4
        {
            get { return GetProperty(NameEvValue4Property); }
            set { SetProperty(NameEvValue4Property, value); }
        }

        #endregion

        #region NameEvValue5

        public static readonly PropertyInfo<string> NameEvValue5Property = RegisterProperty<string>(c => c.NameEvValue5);

        public string NameEvValue5
        {
            get { return GetProperty(NameEvValue5Property); }
            set { SetProperty(NameEvValue5Property, value); }
        }

        #endregion

        #region NameEvValue6

        public static readonly PropertyInfo<string> NameEvValue6Property = RegisterProperty<string>(c => c.NameEvValue6);

        public string NameEvValue6
        {
            get { return GetProperty(NameEvValue6Property); }
            set { SetProperty(NameEvValue6Property, value); }
        }

        #endregion

        #region NameEvValue7

        public static readonly PropertyInfo<string> NameEvValue7Property = RegisterProperty<string>(c => c.NameEvValue7);

        public string NameEvValue7
        {
            get { return GetProperty(NameEvValue7Property); }
            set { SetProperty(NameEvValue7Property, value); }
        }

        #endregion

        #region NameEvValue8

        public static readonly PropertyInfo<string> NameEvValue8Property = RegisterProperty<string>(c => c.NameEvValue8);

        public string NameEvValue8
        {
            get { return GetProperty(NameEvValue8Property); }
            set { SetProperty(NameEvValue8Property, value); }
        }

        #endregion

        #region NameEvValue9

        public static readonly PropertyInfo<string> NameEvValue9Property = RegisterProperty<string>(c => c.NameEvValue9);

        public string NameEvValue9
        {
            get { return GetProperty(NameEvValue9Property); }
            set { SetProperty(NameEvValue9Property, value); }
        }

        #endregion

        #region NameEvDate1

        /// <summary>
        /// NameEvDate1 to NameEvDate5 are plain strings despite the name; nothing here parses them
        /// as dates. They follow the same create, fetch and insert pattern as the NameEvValue
        /// block.
        /// </summary>
        public static readonly PropertyInfo<string> NameEvDate1Property = RegisterProperty<string>(c => c.NameEvDate1);

        public string NameEvDate1
        {
            get { return GetProperty(NameEvDate1Property); }
            set { SetProperty(NameEvDate1Property, value); }
        }

        #endregion

        #region NameEvDate2

        public static readonly PropertyInfo<string> NameEvDate2Property = RegisterProperty<string>(c => c.NameEvDate2);

        public string NameEvDate2
        {
            get { return GetProperty(NameEvDate2Property); }
            set { SetProperty(NameEvDate2Property, value); }
        }

        #endregion

        #region NameEvDate3

        public static readonly PropertyInfo<string> NameEvDate3Property = RegisterProperty<string>(c => c.NameEvDate3);

        public string NameEvDate3
        {
            get { return GetProperty(NameEvDate3Property); }
            set { SetProperty(NameEvDate3Property, value); }
        }

        #endregion

        #region NameEvDate4

        public static readonly PropertyInfo<string> NameEvDate4Property = RegisterProperty<string>(c => c.NameEvDate4);

        public string NameEvDate4
        {
            get { return GetProperty(NameEvDate4Property); }
            set { SetProperty(NameEvDate4Property, value); }
        }

        #endregion

        #region NameEvDate5

        public static readonly PropertyInfo<string> NameEvDate5Property = RegisterProperty<string>(c => c.NameEvDate5);

        public string NameEvDate5
        {
            get { return GetProperty(NameEvDate5Property); }
            set { SetProperty(NameEvDate5Property, value); }
        }

        #endregion

        #region NameEvDesc1

        /// <summary>
        /// NameEvDesc1 to NameEvDesc5 are five more string settings with the same create, fetch and
        /// insert handling as the blocks above.
        /// </summary>
        public static readonly PropertyInfo<string> NameEvDesc1Property = RegisterProperty<string>(c => c.NameEvDesc1);

        public string NameEvDesc1
        {
            get { return GetProperty(NameEvDesc1Property); }
            set { SetProperty(NameEvDesc1Property, value); }
        }

        #endregion

        #region NameEvDesc2

        public static readonly PropertyInfo<string> NameEvDesc2Property = RegisterProperty<string>(c => c.NameEvDesc2);

        public string NameEvDesc2
        {
            get { return GetProperty(NameEvDesc2Property); }
            set { SetProperty(NameEvDesc2Property, value); }
        }

        #endregion

        #region NameEvDesc3

        public static readonly PropertyInfo<string> NameEvDesc3Property = RegisterProperty<string>(c => c.NameEvDesc3);

        public string NameEvDesc3
        {
            get { return GetProperty(NameEvDesc3Property); }
            set { SetProperty(NameEvDesc3Property, value); }
        }

        #endregion

        #region NameEvDesc4

        public static readonly PropertyInfo<string> NameEvDesc4Property = RegisterProperty<string>(c => c.NameEvDesc4);

        public string NameEvDesc4
        {
            get { return GetProperty(NameEvDesc4Property); }
            set { SetProperty(NameEvDesc4Property, value); }
        }

        #endregion

        #region NameEvDesc5

        public static readonly PropertyInfo<string> NameEvDesc5Property = RegisterProperty<string>(c => c.NameEvDesc5);

        public string NameEvDesc5
        {
            get { return GetProperty(NameEvDesc5Property); }
            set { SetProperty(NameEvDesc5Property, value); }
        }

        #endregion

        #region AssetEntry

        /// <summary>
        /// Backing store is a string, not a bool, so the database and XML keep the same "Y"/"N"
        /// text that the setter writes. ContractEntry, PropertyEntry and ClientEntry below work the
        /// same way.
        /// </summary>
        public static readonly PropertyInfo<string> AssetEntryProperty = RegisterProperty<string>(c => c.AssetEntry);

        /// <summary>
        /// Shown as a check box in the grid. The tip text describes the intended effect on event
        /// entry, but nothing in this class enforces it.
        /// </summary>
        [CellInfo(ControlType = CtrlType.CheckBox, Tips = "Asset code is mandatory when entering this event type")]
        public bool AssetEntry
        {
            // Converts the stored text with the ToBoolean extension, so whatever text came from
            // the database or the REST mapping is interpreted by that helper rather than compared
            // with "Y" directly.
            get { return GetProperty(AssetEntryProperty).ToBoolean(); }
            // Writes "Y" for true and "N" for false. For example, ticking the box stores "Y", and
            // that exact string is what AddInsertParameters puts into the XML.
            set { SetProperty(AssetEntryProperty, value ? "Y" : "N"); }
        }

        #endregion AssetEntry

        #region ContractEntry

        public static readonly PropertyInfo<string> ContractEntryProperty = RegisterProperty<string>(c => c.ContractEntry);

        [CellInfo(ControlType = CtrlType.CheckBox, Tips = "Contract code is mandatory when entering this event type")]
        public bool ContractEntry
        {
            get { return GetProperty(ContractEntryProperty).ToBoolean(); }
            set { SetProperty(ContractEntryProperty, value ? "Y" : "N"); }
        }

        #endregion ContractEntry

        #region PropertyEntry

        public static readonly PropertyInfo<string> PropertyEntryProperty = RegisterProperty<string>(c => c.PropertyEntry);

        [CellInfo(ControlType = CtrlType.CheckBox, Tips = "Property code is mandatory when entering this event type")]
        public bool PropertyEntry
        {
            get { return GetProperty(PropertyEntryProperty).ToBoolean(); }
            set { SetProperty(PropertyEntryProperty, value ? "Y" : "N"); }
        }

        #endregion PropertyEntry
        
        #region ClientEntry

        public static readonly PropertyInfo<string> ClientEntryProperty = RegisterProperty<string>(c => c.ClientEntry);

        [CellInfo(ControlType = CtrlType.CheckBox, Tips = "Client code is mandatory when entering this event type")]
        public bool ClientEntry
        {
            get { return GetProperty(ClientEntryProperty).ToBoolean(); }
            set { SetProperty(ClientEntryProperty, value ? "Y" : "N"); }
        }

        #endregion ClientEntry
        
        #region EvAnalysis0

        /// <summary>
        /// EvAnalysis0 to EvAnalysis9 are ten string fields sharing one tip pattern, and they get
        /// the same create, fetch and insert handling as the other string blocks.
        /// </summary>
        public static readonly PropertyInfo<string> EvAnalysis0Property = RegisterProperty<string>(c => c.EvAnalysis0);

        [CellInfo(Tips = "This is description of the meaning of Event Analysis0")]
        public string EvAnalysis0
        {
            get { return GetProperty(EvAnalysis0Property); }
            set { SetProperty(EvAnalysis0Property, value); }
        }

        #endregion

        #region EvAnalysis1

        public static readonly PropertyInfo<string> EvAnalysis1Property = RegisterProperty<string>(c => c.EvAnalysis1);

        [CellInfo(Tips = "This is description of the meaning of Event Analysis1")]
        public string EvAnalysis1
        {
            get { return GetProperty(EvAnalysis1Property); }
            set { SetProperty(EvAnalysis1Property, value); }
        }

        #endregion

        #region EvAnalysis2

        public static readonly PropertyInfo<string> EvAnalysis2Property = RegisterProperty<string>(c => c.EvAnalysis2);

        [CellInfo(Tips = "This is description of the meaning of Event Analysis2")]
        public string EvAnalysis2
        {
            get { return GetProperty(EvAnalysis2Property); }
            set { SetProperty(EvAnalysis2Property, value); }
        }

        #endregion

        #region EvAnalysis3

        public static readonly PropertyInfo<string> EvAnalysis3Property = RegisterProperty<string>(c => c.EvAnalysis3);

        [CellInfo(Tips = "This is description of the meaning of Event Analysis3")]
        public string EvAnalysis3
        {
            get { return GetProperty(EvAnalysis3Property); }
            set { SetProperty(EvAnalysis3Property, value); }
        }

        #endregion

        #region EvAnalysis4

        public static readonly PropertyInfo<string> EvAnalysis4Property = RegisterProperty<string>(c => c.EvAnalysis4);

        [CellInfo(Tips = "This is description of the meaning of Event Analysis4")]
        public string EvAnalysis4
        {
            get { return GetProperty(EvAnalysis4Property); }
            set { SetProperty(EvAnalysis4Property, value); }
        }

        #endregion

        #region EvAnalysis5

        public static readonly PropertyInfo<string> EvAnalysis5Property = RegisterProperty<string>(c => c.EvAnalysis5);

        [CellInfo(Tips = "This is description of the meaning of Event Analysis5")]
        public string EvAnalysis5
        {
            get { return GetProperty(EvAnalysis5Property); }
            set { SetProperty(EvAnalysis5Property, value); }
        }

        #endregion

        #region EvAnalysis6

        public static readonly PropertyInfo<string> EvAnalysis6Property = RegisterProperty<string>(c => c.EvAnalysis6);

        [CellInfo(Tips = "This is description of the meaning of Event Analysis6")]
        public string EvAnalysis6
        {
            get { return GetProperty(EvAnalysis6Property); }
            set { SetProperty(EvAnalysis6Property, value); }
        }

        #endregion

        #region EvAnalysis7

        public static readonly PropertyInfo<string> EvAnalysis7Property = RegisterProperty<string>(c => c.EvAnalysis7);

        [CellInfo(Tips = "This is description of the meaning of Event Analysis7")]
        public string EvAnalysis7
        {
            get { return GetProperty(EvAnalysis7Property); }
            set { SetProperty(EvAnalysis7Property, value); }
        }

        #endregion

        #region EvAnalysis8

        public static readonly PropertyInfo<string> EvAnalysis8Property = RegisterProperty<string>(c => c.EvAnalysis8);

        [CellInfo(Tips = "This is description of the meaning of Event Analysis8")]
        public string EvAnalysis8
        {
            get { return GetProperty(EvAnalysis8Property); }
            set { SetProperty(EvAnalysis8Property, value); }
        }

        #endregion

        #region EvAnalysis9

        public static readonly PropertyInfo<string> EvAnalysis9Property = RegisterProperty<string>(c => c.EvAnalysis9);

        [CellInfo(Tips = "This is description of the meaning of Event Analysis9")]
        public string EvAnalysis9
        {
            get { return GetProperty(EvAnalysis9Property); }
            set { SetProperty(EvAnalysis9Property, value); }
        }

        #endregion

        #region DataAccessGroup

        /// <summary>
        /// String field given the "DA" cell info. It is persisted inside PSM_DATA like the other
        /// non-key fields.
        /// </summary>
        public static readonly PropertyInfo<string> DataAccessGroupProperty = RegisterProperty<string>(c => c.DataAccessGroup);

        [CellInfo("DA")]
        public string DataAccessGroup
        {
            get { return GetProperty(DataAccessGroupProperty); }
            set { SetProperty(DataAccessGroupProperty, value); }
        }

        #endregion

        #region SubFormFormula

        /// <summary>
        /// The cell info points the editor at a formula editor page keyed to the EVTInfo type. The
        /// value itself is kept as an opaque string and stored trimmed.
        /// </summary>
        public static readonly PropertyInfo<string> SubFormFormulaProperty = RegisterProperty<string>(c => c.SubFormFormula);

        [CellInfo("FormulaEditor?id=pbs.BO.RE.EVTInfo", Tips = "This formula is using for calculating the subform, which is used for editing a concret event")]
        public string SubFormFormula
        {
            get { return GetProperty(SubFormFormulaProperty); }
            set { SetProperty(SubFormFormulaProperty, value); }
        }

        #endregion SubFormFormula
       
        #endregion // Business Properties and Methods
        #region IBO		

        /// <summary>
        /// Returns the key without trailing spaces. AddInsertParameters uses this as KEY_FIELDS, so
        /// changing it changes the stored key.
        /// </summary>
        public override string ToString()
        {
            return EventType.TrimEnd();
        }
        /// <summary>
        /// Builds a reference of the form doc type, "#", key; for a doc type T and key MAINT the
        /// result is "T#MAINT". Unlike ToString, the key is not trimmed here.
        /// </summary>
        string IDocLink.GetDocLinkRef()
        {
            return (this as IDocLink).GetDocType() + "#" + EventType;
        }
        /// <summary>
        /// Derives the doc type from the runtime type through ToEditableClassName and Leaf, so the
        /// value follows the class rather than a stored string.
        /// </summary>
        string IDocLink.GetDocType()
        {
            return GetType().ToEditableClassName().Leaf();
        }

        #endregion	// IBO
        #region Validation Rules

        /// <summary>
        /// Empty hook called last from AddBusinessRules. Rules added here would sit on top of the
        /// schema-driven ones.
        /// </summary>
        private void AddSharedCommonRules()
        {
        }

        /// <summary>   Adds the business rules. </summary>
        protected override void AddBusinessRules()
        {
            // Base rules are registered first, then the schema rules, then the shared hook.
            base.AddBusinessRules();

            // Reads the field list from the class schema for EVT and turns each field's flags into
            // CSLA rules, so validation is driven by that schema rather than by rules written out
            // here.
            foreach (Field field in ClassSchema<EVT>._fieldList.Values)
            {
                // A required field gets a CSLA Required rule on the registered property with the
                // same name. If no property with that name is registered, the lookup does not find
                // a matching property.
                if (field.Required)
                {
                    BusinessRules.AddRule(new Required(FieldManager.GetRegisteredProperty(field.PropertyName)));
                }
                // A field that has a regex pattern also gets a RegExMatch rule. A field can end up
                // with both rules, one, or none.
                if (!String.IsNullOrEmpty(field.RegexPattern))
                {
                    BusinessRules.AddRule(new RegExMatch(FieldManager.GetRegisteredProperty(field.PropertyName), field.RegexPattern));
                }
            }

            AddSharedCommonRules();
        }

        #endregion Validation Rules	
        #region Database Connection String        
        /// <summary>
        /// Shared by the static factories so that every Criteria they build carries the master
        /// entity code as its DB value.
        /// </summary>
        private static string GetDTB()
        {
            return Ctx.EntityInfo.GetMasterEntityCode(typeof(EVT));
        }
        #endregion Database Connection String
        #region Factory Methods

        #region Create

        /// <summary>   Creates a new object. </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
            // Runs when the object is created without criteria, as APIDataPortalCreateAsync and
            // Fetch do through DataPortal.Create. It sets only DTB and leaves every other property
            // at its registered default.
            DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(EVT));
        }

        /// <summary>
        /// Returns a new, unsaved object for the given key. Nothing is written to the database
        /// until SaveBOAsync runs.
        /// </summary>
        public static async Task<EVT> NewEVTAsync(string pEventType)
        {
            // On the REST path the duplicate check below is skipped here; the object comes from
            // the server through APIDataPortalCreateAsync.
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(EVT)))
            {
                Criteria Criteria = new Criteria() { DB = GetDTB(), EventType = pEventType };
                return await APIDataPortalCreateAsync(Criteria);
            }

            // Locally, an existing key is reported as an already-exists business rule error before
            // any object is built. An empty or null key passes, because ExistsAsync returns false
            // for it.
            if (await ExistsAsync(pEventType))
            {
                ExceptionThower.BusinessRuleStop(Resx.AlreadyExists(typeof(EVT).ToString(), pEventType));
            }

            // The CSLA create call routes this Criteria to DataPortal_Create, which fills in
            // defaults and runs the rules.
            Criteria _criteria = new Criteria() { DB = GetDTB(), EventType = pEventType };
            return await Csla.DataPortal.CreateAsync<EVT>(_criteria);
        }

        #endregion

        #region Fetch

        /// <summary>
        /// Loads the record for one key. On the REST path the result is null when the server
        /// returns no data.
        /// </summary>
        public static async Task<EVT> GetEVTAsync(string pEventType)
        {
            // The REST path fetches by the filter dictionary from Criteria instead of running SQL.
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(EVT)))
            {
                Criteria Criteria = new Criteria() { DB = GetDTB(), EventType = pEventType };
                return await APIDataPortalFetchAsync(Criteria);
            }

            // The local path goes through DataPortal_Fetch, which reads the row matching DTB, PEV
            // and the trimmed key.
            Criteria _criteria = new Criteria() { DB = GetDTB(), EventType = pEventType };
            return await Csla.DataPortal.FetchAsync<EVT>(_criteria);
        }

        #endregion

        #region DeleteEVT
        /// <summary>   Deletes the EVT. </summary>
        public static async Task<string> DeleteEVTAsync(string pEventType)
        {
            // Returns a string either way: on the REST path it is the filter parameters text, or
            // empty when there is no reply.
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(EVT)))
            {
                Criteria Criteria = new Criteria() { DB = GetDTB(), EventType = pEventType };
                return await APIDataPortalDeleteAsync(Criteria);
            }

            // The local path runs DataPortal_Delete with this Criteria and then returns the key it
            // was given, whether or not a row actually existed.
            Criteria _criteria = new Criteria() { DB = GetDTB(), EventType = pEventType };
            await Csla.DataPortal.DeleteAsync<EVT>(_criteria);
            return pEventType;
        }
        #endregion DeleteEVT
        
        #region Exists

        /// <summary>   Query if 'pEventType' exists. </summary>
        /// <param name="pEventType">   Type of the p event. </param>
        /// <returns>   True if exists, false if not. </returns>
        public static async Task<bool> ExistsAsync(string pEventType)
        {
            // Short-circuits to false for null or empty keys without touching the database.
            if (String.IsNullOrEmpty(pEventType))
            {
                return false;
            }

            // The Criteria is built only for its ToString, which supplies the trimmed key compared
            // against KEY_FIELDS.
            Criteria _criteria = new Criteria() { DB = GetDTB(), EventType = pEventType };
            // Counts matching rows in pbs_RFMSC. Single quotes in the key are doubled so they stay
            // inside the string literal; for example, a key of O'K is sent as O''K.
            String sql = "SELECT COUNT(*) "
                    + "FROM pbs_RFMSC "
                    + "WHERE PBS_DB='" + Ctx.EntityInfo.GetMasterEntityCode(typeof(EVT)) + "' "
                        + "AND PBS_TB = 'PEV' "
                        + "AND KEY_FIELDS='" + _criteria.ToString().Replace("'", "''") + "'";
            // The same SQL text goes either to the REST scalar endpoint or to SQLCommander, and
            // any count above zero means the key exists.
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(EVT)))
            {
                return await RESTDataPortal.GetScalarIntegerAsync(sql) > 0;
            }
            else
            {
                return await SQLCommander.GetScalarIntegerAsync(sql) > 0;
            }
        }

        #endregion

        #region Save
        /// <summary>
        /// Single save entry point for callers. It returns the saved object, which may be a
        /// different instance than this one, so callers should keep the returned value.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            // A clean object is reported as a warning through WarningAndStop before any save is
            // attempted.
            if (!IsDirty)
            {
                ExceptionThower.WarningAndStop(Resx.NotDirty(this));
            }

            // IsSavable covers broken rules as well as other state, so an object failing the
            // schema-driven rules is reported here.
            if (!IsSavable)
            {
                ExceptionThower.WarningAndStop(Resx.NotSavable(this));
            }

            // The duplicate check runs only for new objects, since an existing object's key cannot
            // be changed through the public API.
            if (IsNew)
            {
                if (await ExistsAsync(EventType))
                {
                    ExceptionThower.BusinessRuleStop(Resx.AlreadyExists(this));
                }
            }

            // Commits any pending edit level before the object is sent, so that what gets saved
            // matches the committed values.
            ApplyEdit();
            EVT obj = this;
            // The REST save returns a fresh object mapped from the server's reply, while CSLA's
            // SaveAsync returns the updated object from the data portal.
            if (Ctx.AppConfig.UseAPIDataPortal(typeof(EVT)))
            {
                obj = await APIDataPortalPostAsync(this);
            }
            else
            {
                obj = await SaveAsync();
            }

            // In batch saving mode the EVTInfoList cache is left alone, leaving its invalidation
            // to the caller.
            if (!Ctx.IsBatchSavingMode)
            {
                EVTInfoList.InvalidateCache();
            }
            return obj;
        }

        #endregion
        #region CopyBO

        /// <summary>   Creates a copy of the BO. </summary>
        public async Task<EVT> CopyBOAsync(string pEventType)
        {
            // Checks the target key before cloning. The message comes from the
            // "CreateAlreadyExists" translation, formatted with the command description of this
            // type.
            if (await ExistsAsync(pEventType))
            {
                ExceptionThower.BusinessRuleStop(String.Format(Voca.Translate("CreateAlreadyExists"), this.GetType().PhoebusCommandDesc()));
            }

            // Clone copies every field, so the copy keeps all settings of the source and gets a
            // new DTB and key below.
            EVT copy = Clone();
            // The copy is rescoped to the current master entity code, which may differ from the
            // database the source was loaded from.
            copy.DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(EVT));
            // Direct assignment works here because the private EventType setter is visible inside
            // this class.
            copy.EventType = pEventType;

            // MarkNew makes the next save go through DataPortal_Insert as a new record and
            // triggers the duplicate check in SaveBOAsync.
            copy.MarkNew();
            // Rules are re-run because the new key and DTB were set after cloning.
            copy.BusinessRules.CheckRules();
            // The copy is returned unsaved; the caller has to call SaveBOAsync on it.
            copy.ApplyEdit();

            return copy;
        }
        #endregion CopyBO
        #region API Data Portal

        /// <summary>
        /// Builds a local default object first so that something is returned even when the server
        /// sends no data. When it does send data, that data replaces the default entirely.
        /// </summary>
        private static async Task<EVT> APIDataPortalCreateAsync(Criteria criteria)
        {
            EVT ret = Csla.DataPortal.Create<EVT>();

            // The server is sent only the filter dictionary, holding the key; the DB value in
            // criteria is not included.
            APIBOReader _R = await RESTDataPortal.CreateAsync(APICommand, criteria.GetFilter());
            if (_R != null)
            {
                if (_R.Data != null)
                {
                    ret = EVT.Fetch(_R.Data);
                }
            }

            // Marked new in both cases, so the first save is treated as an insert and goes through
            // the duplicate check.
            ret.MarkNew();
            return ret;
        }
        /// <summary>
        /// Mirrors the local fetch but maps the server's dictionary into a new object instead of
        /// reading a data reader.
        /// </summary>
        private static async Task<EVT> APIDataPortalFetchAsync(Criteria criteria)
        {
            APIBOReader _R = await RESTDataPortal.FetchAsync<APIBOReader>(APICommand, criteria.GetFilter());
            if (_R != null)
            {
                if (_R.Data != null)
                {
                    EVT obj = EVT.Fetch(_R.Data);
                    obj.MarkOld();
                    return obj;
                }
            }
            // A null reply or empty data becomes null rather than an error; callers of GetEVTAsync
            // must handle it.
            return null;
        }

        /// <summary>
        /// Turns a name/value dictionary from the REST layer into an object. The object is created
        /// without criteria, so Create sets DTB before the mapping runs.
        /// </summary>
        private static EVT Fetch(Dictionary<string, object> pDic)
        {
            EVT obj = Csla.DataPortal.Create<EVT>();
            // CSLA's DataMapper copies each dictionary entry onto the property with the same name;
            // the true flag suppresses mapping exceptions, so entries that do not fit are skipped
            // instead of failing the whole mapping.
            Csla.Data.DataMapper.Map(pDic, obj, true);
            return obj;
        }

        /// <summary>
        /// Sends the object to the server and, when data comes back, returns a new object mapped
        /// from it and marked old, after showing the server's message.
        /// </summary>
        private static async Task<EVT> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO)
        {
            APIBOReader _R = await RESTDataPortal.SaveAsync(APICommand, pBO);

            if (_R != null)
            {
                if (_R.Data != null)
                {
                    EVT obj = EVT.Fetch(_R.Data);
                    obj.MarkOld();
                    AlertService.Alert(_R.Message);
                    return obj;
                }
            }

            // Without returned data the original object is handed back unchanged, still in
            // whatever new or dirty state it had.
            return pBO as EVT;
        }

        /// <summary>
        /// Shows the server's message when a reply arrives. The returned string is the filter
        /// rendered by ToParametersString.
        /// </summary>
        private static async Task<string> APIDataPortalDeleteAsync(Criteria criteria)
        {
            APIDataReader _R = await RESTDataPortal.DeleteAsync(APICommand, criteria.GetFilter());

            if (_R != null)
            {
                AlertService.Alert(_R.Message);
                return criteria.GetFilter().ToParametersString(false);
            }
            else
            {
                return String.Empty;
            }
        }
        #endregion API Data Portal
        #region Data Access

        #region Create

        /// <summary>   Initialises a new object with default values. </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // BypassPropertyChecks lets the private key setter and the SetProperty calls run
            // without authorization checks or rule runs for each property.
            using (BypassPropertyChecks)
            {
                DTB = criteria.DB;
                EventType = criteria.EventType;
                Descriptn = String.Empty;
                Suspend = String.Empty;
                NameEvValue0 = String.Empty;
                NameEvValue1 = String.Empty;
                NameEvValue2 = String.Empty;
                NameEvValue3 = String.Empty;
                NameEvValue4 = String.Empty;
                NameEvValue5 = String.Empty;
                NameEvValue6 = String.Empty;
                NameEvValue7 = String.Empty;
                NameEvValue8 = String.Empty;
                NameEvValue9 = String.Empty;
                NameEvDate1 = String.Empty;
                NameEvDate2 = String.Empty;
                NameEvDate3 = String.Empty;
                NameEvDate4 = String.Empty;
                NameEvDate5 = String.Empty;
                NameEvDesc1 = String.Empty;
                NameEvDesc2 = String.Empty;
                NameEvDesc3 = String.Empty;
                NameEvDesc4 = String.Empty;
                NameEvDesc5 = String.Empty;
                AssetEntry = false;
                ContractEntry = false;
                PropertyEntry = false;
                ClientEntry = false;
                EvAnalysis0 = String.Empty;
                EvAnalysis1 = String.Empty;
                EvAnalysis2 = String.Empty;
                EvAnalysis3 = String.Empty;
                EvAnalysis4 = String.Empty;
                EvAnalysis5 = String.Empty;
                EvAnalysis6 = String.Empty;
                EvAnalysis7 = String.Empty;
                EvAnalysis8 = String.Empty;
                EvAnalysis9 = String.Empty;
                DataAccessGroup = String.Empty;
                SubFormFormula = String.Empty;
            }
            // Rules run once after all defaults are in place, so any rule that fails on empty
            // values marks the new object broken from the start.
            BusinessRules.CheckRules();
        }
        #endregion
        #region Fetch

        /// <summary>
        /// DTB is taken from the criteria before the query because ExecuteFetch passes DTB to the
        /// fetch command.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            DTB = criteria.DB;
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteFetch(cn, criteria);
            }
        }

        /// <summary>
        /// The helper that builds the command receives the entity code, the sub-table and the
        /// trimmed key, and returns the matching pbs_RFMSC rows.
        /// </summary>
        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.Get_RFMSCFetchCommand(DTB, PBS_TB, criteria.ToString()))
            {
                using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    FetchObject(dr);
                }
            }
        }

        /// <summary>
        /// Only the first row is read. If there is none, the object keeps its create-time values
        /// and no error is raised here.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            if (dr.Read())
            {
                using (BypassPropertyChecks)
                {
                    // The key is loaded directly, bypassing the private setter, and trimmed
                    // because the column may be padded.
                    LoadProperty(EventTypeProperty, dr.GetString("KEY_FIELDS").TrimEnd());
                    // PSM_DATA holds the rest of the record. An empty value leaves all non-key
                    // fields as they were.
                    string psmData = dr.GetString("PSM_DATA").TrimEnd();
                    if (!string.IsNullOrEmpty(psmData))
                    {
                        try
                        {
                            // The stored text is decompressed first and then parsed as XML.
                            XElement psm = XElement.Parse(Compressor.Decompress(psmData));
                            // Each element name is passed through GuessFieldName, the same mapping
                            // AddInsertParameters uses, so reads and writes agree on the element
                            // names.
                            Descriptn = psm.GetString("Descriptn".GuessFieldName()).TrimEnd();
                            Suspend = psm.GetString("Suspend".GuessFieldName()).TrimEnd();
                            NameEvValue0 = psm.GetString("NameEvValue0".GuessFieldName()).TrimEnd();
                            NameEvValue1 = psm.GetString("NameEvValue1".GuessFieldName()).TrimEnd();
                            NameEvValue2 = psm.GetString("NameEvValue2".GuessFieldName()).TrimEnd();
                            NameEvValue3 = psm.GetString("NameEvValue3".GuessFieldName()).TrimEnd();
                            NameEvValue4 = psm.GetString("NameEvValue4".GuessFieldName()).TrimEnd();
                            NameEvValue5 = psm.GetString("NameEvValue5".GuessFieldName()).TrimEnd();
                            NameEvValue6 = psm.GetString("NameEvValue6".GuessFieldName()).TrimEnd();
                            NameEvValue7 = psm.GetString("NameEvValue7".GuessFieldName()).TrimEnd();
                            NameEvValue8 = psm.GetString("NameEvValue8".GuessFieldName()).TrimEnd();
                            NameEvValue9 = psm.GetString("NameEvValue9".GuessFieldName()).TrimEnd();
                            NameEvDate1 = psm.GetString("NameEvDate1".GuessFieldName()).TrimEnd();
                            NameEvDate2 = psm.GetString("NameEvDate2".GuessFieldName()).TrimEnd();
                            NameEvDate3 = psm.GetString("NameEvDate3".GuessFieldName()).TrimEnd();
                            NameEvDate4 = psm.GetString("NameEvDate4".GuessFieldName()).TrimEnd();
                            NameEvDate5 = psm.GetString("NameEvDate5".GuessFieldName()).TrimEnd();
                            NameEvDesc1 = psm.GetString("NameEvDesc1".GuessFieldName()).TrimEnd();
                            NameEvDesc2 = psm.GetString("NameEvDesc2".GuessFieldName()).TrimEnd();
                            NameEvDesc3 = psm.GetString("NameEvDesc3".GuessFieldName()).TrimEnd();
                            NameEvDesc4 = psm.GetString("NameEvDesc4".GuessFieldName()).TrimEnd();
                            NameEvDesc5 = psm.GetString("NameEvDesc5".GuessFieldName()).TrimEnd();
                            // The four flags are read as text and converted with ToBoolean, then
                            // stored back as "Y" or "N" by their setters.
                            AssetEntry = psm.GetString("AssetEntry".GuessFieldName()).ToBoolean();
                            ContractEntry = psm.GetString("ContractEntry".GuessFieldName()).ToBoolean();
                            PropertyEntry = psm.GetString("PropertyEntry".GuessFieldName()).ToBoolean();
                            ClientEntry = psm.GetString("ClientEntry".GuessFieldName()).ToBoolean();
                            EvAnalysis0 = psm.GetString("EvAnalysis0".GuessFieldName()).TrimEnd();
                            EvAnalysis1 = psm.GetString("EvAnalysis1".GuessFieldName()).TrimEnd();
                            EvAnalysis2 = psm.GetString("EvAnalysis2".GuessFieldName()).TrimEnd();
                            EvAnalysis3 = psm.GetString("EvAnalysis3".GuessFieldName()).TrimEnd();
                            EvAnalysis4 = psm.GetString("EvAnalysis4".GuessFieldName()).TrimEnd();
                            EvAnalysis5 = psm.GetString("EvAnalysis5".GuessFieldName()).TrimEnd();
                            EvAnalysis6 = psm.GetString("EvAnalysis6".GuessFieldName()).TrimEnd();
                            EvAnalysis7 = psm.GetString("EvAnalysis7".GuessFieldName()).TrimEnd();
                            EvAnalysis8 = psm.GetString("EvAnalysis8".GuessFieldName()).TrimEnd();
                            EvAnalysis9 = psm.GetString("EvAnalysis9".GuessFieldName()).TrimEnd();
                            DataAccessGroup = psm.GetString("DataAccessGroup".GuessFieldName()).TrimEnd();
                            SubFormFormula = psm.GetString("SubFormFormula".GuessFieldName()).TrimEnd();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }
        #endregion
        #region Insert

        /// <summary>   Inserts a new EVT object to the database. </summary>
        protected override void DataPortal_Insert()
        {
            // Also used for updates, because DataPortal_Update calls this method.
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteInsert(cn);
            }
        }

        private void ExecuteInsert(IDbConnection cn)
        {
            // One insert-or-update command serves both new and existing rows; the parameters
            // decide which row is affected.
            using (var cm = cn.Get_pbs_RFMSC_InsertUpdateCommand())
            {
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
            }
        }

        private void AddInsertParameters(IDbCommand cm)
        {
            // Builds one XML element named d with a child for every property, the key included.
            XElement psm = new XElement("d");
            // Every value is trimmed before it is written, matching the trimming done when the
            // values are read back.
            psm.AddWithValue("EventType".GuessFieldName(), ReadProperty(EventTypeProperty).TrimEnd());
            psm.AddWithValue("Descriptn".GuessFieldName(), ReadProperty(DescriptnProperty).TrimEnd());
            psm.AddWithValue("Suspend".GuessFieldName(), ReadProperty(SuspendProperty).TrimEnd());
            psm.AddWithValue("NameEvValue0".GuessFieldName(), ReadProperty(NameEvValue0Property).TrimEnd());
            psm.AddWithValue("NameEvValue1".GuessFieldName(), ReadProperty(NameEvValue1Property).TrimEnd());
            psm.AddWithValue("NameEvValue2".GuessFieldName(), ReadProperty(NameEvValue2Property).TrimEnd());
            psm.AddWithValue("NameEvValue3".GuessFieldName(), ReadProperty(NameEvValue3Property).TrimEnd());
            psm.AddWithValue("NameEvValue4".GuessFieldName(), ReadProperty(NameEvValue4Property).TrimEnd());
            psm.AddWithValue("NameEvValue5".GuessFieldName(), ReadProperty(NameEvValue5Property).TrimEnd());
            psm.AddWithValue("NameEvValue6".GuessFieldName(), ReadProperty(NameEvValue6Property).TrimEnd());
            psm.AddWithValue("NameEvValue7".GuessFieldName(), ReadProperty(NameEvValue7Property).TrimEnd());
            psm.AddWithValue("NameEvValue8".GuessFieldName(), ReadProperty(NameEvValue8Property).TrimEnd());
            psm.AddWithValue("NameEvValue9".GuessFieldName(), ReadProperty(NameEvValue9Property).TrimEnd());
            psm.AddWithValue("NameEvDate1".GuessFieldName(), ReadProperty(NameEvDate1Property).TrimEnd());
            psm.AddWithValue("NameEvDate2".GuessFieldName(), ReadProperty(NameEvDate2Property).TrimEnd());
            psm.AddWithValue("NameEvDate3".GuessFieldName(), ReadProperty(NameEvDate3Property).TrimEnd());
            psm.AddWithValue("NameEvDate4".GuessFieldName(), ReadProperty(NameEvDate4Property).TrimEnd());
            psm.AddWithValue("NameEvDate5".GuessFieldName(), ReadProperty(NameEvDate5Property).TrimEnd());
            psm.AddWithValue("NameEvDesc1".GuessFieldName(), ReadProperty(NameEvDesc1Property).TrimEnd());
            psm.AddWithValue("NameEvDesc2".GuessFieldName(), ReadProperty(NameEvDesc2Property).TrimEnd());
            psm.AddWithValue("NameEvDesc3".GuessFieldName(), ReadProperty(NameEvDesc3Property).TrimEnd());
            psm.AddWithValue("NameEvDesc4".GuessFieldName(), ReadProperty(NameEvDesc4Property).TrimEnd());
            psm.AddWithValue("NameEvDesc5".GuessFieldName(), ReadProperty(NameEvDesc5Property).TrimEnd());
            // The flag fields are written as their stored "Y"/"N" text, not as booleans.
            psm.AddWithValue("AssetEntry".GuessFieldName(), ReadProperty(AssetEntryProperty).TrimEnd());
            psm.AddWithValue("ContractEntry".GuessFieldName(), ReadProperty(ContractEntryProperty).TrimEnd());
            psm.AddWithValue("PropertyEntry".GuessFieldName(), ReadProperty(PropertyEntryProperty).TrimEnd());
            psm.AddWithValue("ClientEntry".GuessFieldName(), ReadProperty(ClientEntryProperty).TrimEnd());
            psm.AddWithValue("EvAnalysis0".GuessFieldName(), ReadProperty(EvAnalysis0Property).TrimEnd());
            psm.AddWithValue("EvAnalysis1".GuessFieldName(), ReadProperty(EvAnalysis1Property).TrimEnd());
            psm.AddWithValue("EvAnalysis2".GuessFieldName(), ReadProperty(EvAnalysis2Property).TrimEnd());
            psm.AddWithValue("EvAnalysis3".GuessFieldName(), ReadProperty(EvAnalysis3Property).TrimEnd());
            psm.AddWithValue("EvAnalysis4".GuessFieldName(), ReadProperty(EvAnalysis4Property).TrimEnd());
            psm.AddWithValue("EvAnalysis5".GuessFieldName(), ReadProperty(EvAnalysis5Property).TrimEnd());
            psm.AddWithValue("EvAnalysis6".GuessFieldName(), ReadProperty(EvAnalysis6Property).TrimEnd());
            psm.AddWithValue("EvAnalysis7".GuessFieldName(), ReadProperty(EvAnalysis7Property).TrimEnd());
            psm.AddWithValue("EvAnalysis8".GuessFieldName(), ReadProperty(EvAnalysis8Property).TrimEnd());
            psm.AddWithValue("EvAnalysis9".GuessFieldName(), ReadProperty(EvAnalysis9Property).TrimEnd());
            psm.AddWithValue("DataAccessGroup".GuessFieldName(), ReadProperty(DataAccessGroupProperty).TrimEnd());
            psm.AddWithValue("SubFormFormula".GuessFieldName(), ReadProperty(SubFormFormulaProperty).TrimEnd());
            // DTB and the PEV constant place the row in the shared table.
            cm.Parameters.AddWithValue("@PBS_DB", DTB);
            cm.Parameters.AddWithValue("@PBS_TB", PBS_TB);
            // ToString gives the trimmed EventType, so keys differing only in trailing spaces land
            // on the same row.
            cm.Parameters.AddWithValue("@KEY_FIELDS", ToString());
            cm.Parameters.AddWithValue("@LOOKUP", String.Empty);
            // The update stamp is today's date converted with ToSunDate; the time of day is not
            // recorded.
            cm.Parameters.AddWithValue("@UPDATED", System.DateTime.Today.ToSunDate());
            // The XML is passed as its string form.
            cm.Parameters.AddWithValue("@PSM_DATA", psm.ToString());
        }
        #endregion
        #region Save_Update

        /// <summary>   Updates in the database all changes made to the EVT object. </summary>
        protected override void DataPortal_Update()
        {
            // Update reuses the insert path, so the insert-or-update command above handles both
            // cases.
            DataPortal_Insert();
        }

        #endregion
        #region Delete

        /// <summary>
        /// Deletes by the criteria's DB value and trimmed key rather than by this object's DTB, so
        /// it needs no loaded object.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
            {
                using (IDbCommand cm = cn.Get_RFMSC_DeleteCommand(criteria.DB, PBS_TB, criteria.ToString()))
                {
                    cm.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #endregion
        #region Fetch Criteria

        /// <summary>
        /// Criteria carries the key to every data portal call. Its DB value comes from the CRB base
        /// and is set by the factories through GetDTB.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            /// <summary>
            /// Read and written with ReadProperty and LoadProperty, so setting the key on criteria
            /// runs no rules.
            /// </summary>
            public static readonly PropertyInfo<string> EventTypeProperty = RegisterProperty<string>(c => c.EventType);

            public string EventType
            {
                get { return ReadProperty(EventTypeProperty); }
                set { LoadProperty(EventTypeProperty, value); }
            }

            /// <summary>
            /// Trims trailing spaces so the key matches how KEY_FIELDS is written and compared.
            /// </summary>
            public override string ToString()
            {
                return EventType.TrimEnd();
            }
            /// <summary>
            /// Builds the REST filter for the key alone. Because the dictionary ignores case,
            /// lookups of the "EventType" entry on the receiving side are case-insensitive; the DB
            /// value is not included.
            /// </summary>
            internal Dictionary<string,string> GetFilter()
            {
                return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    {"EventType",EventType}
                };
            }
        }
        #endregion

        #endregion
    }
}
