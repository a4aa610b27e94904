/*
 * Saves a contract row locally and then its prices. DataPortal_Insert opens a connection, and
 * ExecuteInsert calls a per-database stored procedure named for insert-or-update. The Prices
 * collection is then given the same open connection to write its rows. AddInsertParameters turns
 * each property into a named parameter, converting SmartDate back to int and SmartFloat to
 * decimal, and stamps the audit columns.
 */
using System;
using System.Runtime.CompilerServices;

using System.Data;
using JALRATO.SmartData;
using Csla;
using Microsoft.Data.Sqlite;

using JALRATO.CORE;
using JALRATO.Interfaces;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Database;
namespace JALRATO.BO.RE
{
    public partial class RENTCTR : EBO<RENTCTR>
    {
        #region Factory Methods

        /// <summary>
        /// Also serves updates, because DataPortal_Update calls straight into this method.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection())
            {
                // The contract row goes out before the price rows, and both use the connection
                // opened here.
                ExecuteInsert(cn);
				Prices.Update(cn, this);
            }
        }
        private void ExecuteInsert(IDbConnection cn)
        {
            using (IDbCommand Cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // SetDBCommand switches the command to StoredProcedure although it was created as
                // Text. For DTB "ABC" the procedure is pbs_RE_RENTCTR1_ABC_InsertUpdate; its name
                // carries RENTCTR1, unlike the table name used by fetch and delete.
                Cm.SetDBCommand(CommandType.StoredProcedure, "pbs_RE_RENTCTR1_" + DTB + "_InsertUpdate");

                AddInsertParameters(Cm);

                Cm.ExecuteNonQuery();

				Prices.Update(cn, this);
                
                return;
            }
        } // ExecuteInsert

        /// <summary>
        /// Builds one parameter per column from the raw field values. ReadProperty skips
        /// authorization checks, and the Convert variants turn SmartDate into int and SmartFloat
        /// into decimal, mirroring the conversions in FetchObject.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {

			// The contract key goes in first. Code outside this class cannot change it after
			// creation, because its setter is private.
			cm.Parameters.AddWithValue("@CONTRACT_ID", ReadProperty(ContractIdProperty));
			cm.Parameters.AddWithValue("@ORIGINAL_CONTRACT_ID", ReadProperty(OriginalContractIdProperty));
			cm.Parameters.AddWithValue("@TITLE", ReadProperty(TitleProperty));
			cm.Parameters.AddWithValue("@CONTRACT_TYPE", ReadProperty(ContractTypeProperty));
			cm.Parameters.AddWithValue("@CLIENT_ID", ReadProperty(ClientIdProperty));
			cm.Parameters.AddWithValue("@PROPERTY_ID", ReadProperty(PropertyIdProperty));
			cm.Parameters.AddWithValue("@EMPL_CODE", ReadProperty(EmplCodeProperty));
			cm.Parameters.AddWithValue("@SIGNED_BY", ReadProperty(SignedByProperty));
			cm.Parameters.AddWithValue("@DAG", ReadProperty(DagProperty));
			cm.Parameters.AddWithValue("@CONTR_DATE", ReadPropertyConvert<SmartDate, int>(ContrDateProperty));
			cm.Parameters.AddWithValue("@START_DATE", ReadPropertyConvert<SmartDate, int>(StartDateProperty));
			cm.Parameters.AddWithValue("@END_DATE", ReadPropertyConvert<SmartDate, int>(EndDateProperty));
			cm.Parameters.AddWithValue("@ANNUAL_REV_DATE", ReadPropertyConvert<SmartDate, int>(AnnualRevDateProperty));
			// NotifyDays is sent as an int from its SmartInt32 value, and UnitPrice as a decimal
			// from its SmartFloat value.
			cm.Parameters.AddWithValue("@NOTIFY_DAYS", ReadPropertyConvert<SmartInt32, int>(NotifyDaysProperty));
			cm.Parameters.AddWithValue("@UNIT_PRICE", ReadPropertyConvert<SmartFloat, decimal>(UnitPriceProperty));
			cm.Parameters.AddWithValue("@TAX_RATE", ReadProperty(TaxRateProperty));
			cm.Parameters.AddWithValue("@CONV_CODE", ReadProperty(ConvCodeProperty));
			cm.Parameters.AddWithValue("@PAYMT_TERMS", ReadProperty(PaymtTermsProperty));
			cm.Parameters.AddWithValue("@PAYMT_DESC", ReadProperty(PaymtDescProperty));
			cm.Parameters.AddWithValue("@STATUS", ReadProperty(StatusProperty));
			cm.Parameters.AddWithValue("@NOTES", ReadProperty(NotesProperty));
			cm.Parameters.AddWithValue("@INTEREST_PROFILE", ReadProperty(InterestProfileProperty));
			cm.Parameters.AddWithValue("@FEE_DATE", ReadPropertyConvert<SmartDate, int>(FeeDateProperty));
			cm.Parameters.AddWithValue("@DEPOSIT_AMOUNT", ReadPropertyConvert<SmartFloat, decimal>(DepositAmountProperty));
			cm.Parameters.AddWithValue("@RENTAL_PURPOSE", ReadProperty(RentalPurposeProperty));
			cm.Parameters.AddWithValue("@FIRST_BILLING", ReadProperty(FirstBillingProperty));
			cm.Parameters.AddWithValue("@BILLING_FREQ", ReadProperty(BillingFreqProperty));
			cm.Parameters.AddWithValue("@PRICE_CORRECTION", ReadPropertyConvert<SmartFloat, decimal>(PriceCorrectionProperty));
			cm.Parameters.AddWithValue("@CORRECTION_FREQ", ReadProperty(CorrectionFreqProperty));
			cm.Parameters.AddWithValue("@PRICE_CORRECTION_START_DATE", ReadPropertyConvert<SmartDate, int>(PriceCorrectionStartDateProperty));
			cm.Parameters.AddWithValue("@FOC_MONTHS", ReadProperty(FocMonthsProperty));
			cm.Parameters.AddWithValue("@FOC_FREQ", ReadProperty(FocFreqProperty));
			cm.Parameters.AddWithValue("@FOC_START_DATE", ReadPropertyConvert<SmartDate, int>(FocStartDateProperty));
			cm.Parameters.AddWithValue("@NC_RC0", ReadProperty(NcRc0Property));
			cm.Parameters.AddWithValue("@NC_RC1", ReadProperty(NcRc1Property));
			cm.Parameters.AddWithValue("@NC_RC2", ReadProperty(NcRc2Property));
			cm.Parameters.AddWithValue("@NC_RC3", ReadProperty(NcRc3Property));
			cm.Parameters.AddWithValue("@NC_RC4", ReadProperty(NcRc4Property));
			cm.Parameters.AddWithValue("@NC_RC5", ReadProperty(NcRc5Property));
			cm.Parameters.AddWithValue("@NC_RC6", ReadProperty(NcRc6Property));
			cm.Parameters.AddWithValue("@NC_RC7", ReadProperty(NcRc7Property));
			cm.Parameters.AddWithValue("@NC_RC8", ReadProperty(NcRc8Property));
			cm.Parameters.AddWithValue("@NC_RC9", ReadProperty(NcRc9Property));
			cm.Parameters.AddWithValue("@EXT_DESC0", ReadProperty(ExtDesc0Property));
			cm.Parameters.AddWithValue("@EXT_DESC1", ReadProperty(ExtDesc1Property));
			cm.Parameters.AddWithValue("@EXT_DESC2", ReadProperty(ExtDesc2Property));
			cm.Parameters.AddWithValue("@EXT_DESC3", ReadProperty(ExtDesc3Property));
			cm.Parameters.AddWithValue("@EXT_DESC4", ReadProperty(ExtDesc4Property));
			cm.Parameters.AddWithValue("@EXT_DESC5", ReadProperty(ExtDesc5Property));
			cm.Parameters.AddWithValue("@EXT_DESC6", ReadProperty(ExtDesc6Property));
			cm.Parameters.AddWithValue("@EXT_DESC7", ReadProperty(ExtDesc7Property));
			cm.Parameters.AddWithValue("@EXT_DESC8", ReadProperty(ExtDesc8Property));
			cm.Parameters.AddWithValue("@EXT_DESC9", ReadProperty(ExtDesc9Property));
			cm.Parameters.AddWithValue("@EXT_VALUE0", ReadPropertyConvert<SmartFloat, decimal>(ExtValue0Property));
			cm.Parameters.AddWithValue("@EXT_VALUE1", ReadPropertyConvert<SmartFloat, decimal>(ExtValue1Property));
			cm.Parameters.AddWithValue("@EXT_VALUE2", ReadPropertyConvert<SmartFloat, decimal>(ExtValue2Property));
			// ManagementUnitFee and RentArea fill the generic EXT_VALUE3 and EXT_VALUE4
			// parameters, matching the columns FetchObject reads them from.
			cm.Parameters.AddWithValue("@EXT_VALUE3", ReadPropertyConvert<SmartFloat, decimal>(ManagementUnitFeeProperty));
			cm.Parameters.AddWithValue("@EXT_VALUE4", ReadPropertyConvert<SmartFloat, decimal>(RentAreaProperty));
			// The audit date is always today's date at save time, converted by ToSunDate. The
			// Updated property's own value is never sent.
			cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
			// The user code comes from the ambient context, not from UpdatedBy, so each save
			// records whoever is signed in.
			cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);

        }
        #endregion
    }
}
