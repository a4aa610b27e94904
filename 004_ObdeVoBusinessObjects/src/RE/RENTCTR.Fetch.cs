/*
 * Loads one contract from the local database. DataPortal_Fetch stores the criteria's database code
 * in DTB and opens one connection. ExecuteFetch then reads the contract row by CONTRACT_ID and, on
 * the same connection, reads the RENT_PRICE lookup rows with that code to build the Prices child
 * collection. FetchObject copies the row's columns onto the properties, turning stored integers
 * and decimals into the SmartDate, SmartInt32 and SmartFloat values behind the string properties.
 */
using System;
using System.Runtime.CompilerServices;

using System.Data;
using JALRATO.SmartData;
using Csla;
using Microsoft.Data.Sqlite;

using Csla.Data;
using JALRATO.CORE;

using JALRATO.Interfaces;
using JALRATO.Helper;
using JALRATO.Database;
using JALRATO.Helper.Extension;

namespace JALRATO.BO.RE
{
    public partial class RENTCTR : EBO<RENTCTR>
    {
        #region Factory Methods

        private void DataPortal_Fetch(Criteria criteria)
        {
            // Must come before ExecuteFetch, which builds both table names from DTB. Without it
            // the queries would name tables with no code suffix, because DTB defaults to an empty
            // string.
            DTB = criteria.DB;
            using (IDbConnection cn = ConnectionFactory.GetDBConnection())
            {
                ExecuteFetch(cn, criteria);
            }
        }

        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (IDbCommand Cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // The key is bound as a parameter, while the table suffix is concatenated into the
                // text; for DTB "ABC" the query reads pbs_RE_RENTCTR_ABC.
                Cm.SetDBCommand(CommandType.Text, @"SELECT * FROM pbs_RE_RENTCTR_" + DTB + " WHERE CONTRACT_ID = @CONTRACT_ID");
                Cm.Parameters.AddWithValue("@CONTRACT_ID", criteria.ContractId ?? string.Empty);
                // SafeDataReader returns empty strings and zeros for database nulls, which lets
                // FetchObject call TrimEnd and the numeric getters without null checks.
                using (var dr = new SafeDataReader(Cm.ExecuteReader()))
                {
                    FetchObject(dr);
                }
            }

			// Runs after the contract reader has been disposed, so only one reader is open on the
			// shared connection at a time.
			using (IDbCommand Cm_RENTING_PRICE = cn.CreateSQLCommand(CommandType.Text))
            {
                Cm_RENTING_PRICE.SetDBCommand(CommandType.Text, @"SELECT * FROM pbs_LKU_DV_" + DTB + @" WHERE CODE = @CONTRACT_ID AND CATEGORY='RENT_PRICE'");
                Cm_RENTING_PRICE.Parameters.AddWithValue("@CONTRACT_ID", criteria.ContractId ?? string.Empty);
                using (var drc = new SafeDataReader(Cm_RENTING_PRICE.ExecuteReader()))
                {
                    // Prices are loaded whether or not a contract row was found, and the
                    // collection is handed this contract as its parent.
                    Prices = JALRATO.BO.RE.RentingPrices.GetChildRentingPrices(drc, this);
                }
            }
        }

        /// <summary>
        /// Reads at most one row. When the key matches nothing, nothing is loaded and no error is
        /// raised, so the properties keep their registered defaults.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            if (dr.Read())
            {
                // LoadProperty sets values without running rules or marking the object dirty, so a
                // freshly fetched contract starts clean.
                using (BypassPropertyChecks)
                {
                    // String columns lose their trailing spaces, so a padded value such as "C001
                    // " loads as "C001".
                    LoadProperty(ContractIdProperty, dr.GetString("CONTRACT_ID").TrimEnd());
                    LoadProperty(OriginalContractIdProperty, dr.GetString("ORIGINAL_CONTRACT_ID").TrimEnd());
                    LoadProperty(TitleProperty, dr.GetString("TITLE").TrimEnd());
                    LoadProperty(ContractTypeProperty, dr.GetString("CONTRACT_TYPE").TrimEnd());
                    LoadProperty(ClientIdProperty, dr.GetString("CLIENT_ID").TrimEnd());
                    LoadProperty(PropertyIdProperty, dr.GetString("PROPERTY_ID").TrimEnd());
                    LoadProperty(EmplCodeProperty, dr.GetString("EMPL_CODE").TrimEnd());
                    LoadProperty(SignedByProperty, dr.GetString("SIGNED_BY").TrimEnd());
                    LoadProperty(DagProperty, dr.GetString("DAG").TrimEnd());
                    // Dates are stored as integers and converted into SmartDate.
                    // AddInsertParameters converts them back to int the same way on save.
                    LoadPropertyConvert<SmartDate, int>(ContrDateProperty, dr.GetInt32("CONTR_DATE"));
                    LoadPropertyConvert<SmartDate, int>(StartDateProperty, dr.GetInt32("START_DATE"));
                    LoadPropertyConvert<SmartDate, int>(EndDateProperty, dr.GetInt32("END_DATE"));
                    LoadPropertyConvert<SmartDate, int>(AnnualRevDateProperty, dr.GetInt32("ANNUAL_REV_DATE"));
                    // NotifyDays is an integer column held as SmartInt32. Prices and amounts are
                    // decimal columns held as SmartFloat.
                    LoadPropertyConvert<SmartInt32, int>(NotifyDaysProperty, dr.GetInt32("NOTIFY_DAYS"));
                    LoadPropertyConvert<SmartFloat, decimal>(UnitPriceProperty, dr.GetDecimal("UNIT_PRICE"));
                    LoadProperty(TaxRateProperty, dr.GetString("TAX_RATE").TrimEnd());
                    LoadProperty(ConvCodeProperty, dr.GetString("CONV_CODE").TrimEnd());
                    LoadProperty(PaymtTermsProperty, dr.GetString("PAYMT_TERMS").TrimEnd());
                    LoadProperty(PaymtDescProperty, dr.GetString("PAYMT_DESC").TrimEnd());
                    LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd());
                    LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
                    LoadProperty(InterestProfileProperty, dr.GetString("INTEREST_PROFILE").TrimEnd());
                    LoadPropertyConvert<SmartDate, int>(FeeDateProperty, dr.GetInt32("FEE_DATE"));
                    LoadPropertyConvert<SmartFloat, decimal>(DepositAmountProperty, dr.GetDecimal("DEPOSIT_AMOUNT"));
                    LoadProperty(RentalPurposeProperty, dr.GetString("RENTAL_PURPOSE").TrimEnd());
                    LoadProperty(FirstBillingProperty, dr.GetString("FIRST_BILLING").TrimEnd());
                    LoadProperty(BillingFreqProperty, dr.GetString("BILLING_FREQ").TrimEnd());
                    LoadPropertyConvert<SmartFloat, decimal>(PriceCorrectionProperty, dr.GetDecimal("PRICE_CORRECTION"));
                    LoadProperty(CorrectionFreqProperty, dr.GetString("CORRECTION_FREQ").TrimEnd());
                    LoadPropertyConvert<SmartDate, int>(PriceCorrectionStartDateProperty, dr.GetInt32("PRICE_CORRECTION_START_DATE"));
                    LoadProperty(FocMonthsProperty, dr.GetString("FOC_MONTHS").TrimEnd());
                    LoadProperty(FocFreqProperty, dr.GetString("FOC_FREQ").TrimEnd());
                    LoadPropertyConvert<SmartDate, int>(FocStartDateProperty, dr.GetInt32("FOC_START_DATE"));
                    LoadProperty(NcRc0Property, dr.GetString("NC_RC0").TrimEnd());
                    LoadProperty(NcRc1Property, dr.GetString("NC_RC1").TrimEnd());
                    LoadProperty(NcRc2Property, dr.GetString("NC_RC2").TrimEnd());
                    LoadProperty(NcRc3Property, dr.GetString("NC_RC3").TrimEnd());
                    LoadProperty(NcRc4Property, dr.GetString("NC_RC4").TrimEnd());
                    LoadProperty(NcRc5Property, dr.GetString("NC_RC5").TrimEnd());
                    LoadProperty(NcRc6Property, dr.GetString("NC_RC6").TrimEnd());
                    LoadProperty(NcRc7Property, dr.GetString("NC_RC7").TrimEnd());
                    LoadProperty(NcRc8Property, dr.GetString("NC_RC8").TrimEnd());
                    LoadProperty(NcRc9Property, dr.GetString("NC_RC9").TrimEnd());
                    LoadProperty(ExtDesc0Property, dr.GetString("EXT_DESC0").TrimEnd());
                    LoadProperty(ExtDesc1Property, dr.GetString("EXT_DESC1").TrimEnd());
                    LoadProperty(ExtDesc2Property, dr.GetString("EXT_DESC2").TrimEnd());
                    LoadProperty(ExtDesc3Property, dr.GetString("EXT_DESC3").TrimEnd());
                    LoadProperty(ExtDesc4Property, dr.GetString("EXT_DESC4").TrimEnd());
                    LoadProperty(ExtDesc5Property, dr.GetString("EXT_DESC5").TrimEnd());
                    LoadProperty(ExtDesc6Property, dr.GetString("EXT_DESC6").TrimEnd());
                    LoadProperty(ExtDesc7Property, dr.GetString("EXT_DESC7").TrimEnd());
                    LoadProperty(ExtDesc8Property, dr.GetString("EXT_DESC8").TrimEnd());
                    LoadProperty(ExtDesc9Property, dr.GetString("EXT_DESC9").TrimEnd());
                    LoadPropertyConvert<SmartFloat, decimal>(ExtValue0Property, dr.GetDecimal("EXT_VALUE0"));
                    LoadPropertyConvert<SmartFloat, decimal>(ExtValue1Property, dr.GetDecimal("EXT_VALUE1"));
                    LoadPropertyConvert<SmartFloat, decimal>(ExtValue2Property, dr.GetDecimal("EXT_VALUE2"));
                    // The management unit fee and the rent area have no columns of their own. They
                    // live in the generic EXT_VALUE3 and EXT_VALUE4 columns, and
                    // AddInsertParameters writes them back to the same places.
                    LoadPropertyConvert<SmartFloat, decimal>(ManagementUnitFeeProperty, dr.GetDecimal("EXT_VALUE3"));
                    LoadPropertyConvert<SmartFloat, decimal>(RentAreaProperty, dr.GetDecimal("EXT_VALUE4"));
                    // UPDATED and UPDATED_BY are loaded as stored. Every local save replaces both
                    // with today's date and the signed-in user's code.
                    LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
                    LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
                    
                }
            }
        }
        #endregion
    }
}
