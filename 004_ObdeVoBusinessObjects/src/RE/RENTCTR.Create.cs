/*
 * Fills a new contract during the local data portal create. The target database code and the key
 * come from the criteria, and every other field starts from an empty string. The rules are then
 * evaluated once, so empty required values show as broken before the user edits anything.
 */
using System.Runtime.CompilerServices;

using Csla;
using Microsoft.Data.Sqlite;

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

        [Create, RunLocal]
        private void DataPortal_Create(Criteria criteria)
        {
            // Assignments inside this block skip rule checks and authorization, so the many
            // setters below do not each trigger validation.
            using (BypassPropertyChecks) 
            {
               // Code Head Start
                DTB = criteria.DB;
               // Code Head End

               // Fill 
               
				ContractId = criteria.ContractId;
				// Date and number properties accept strings, so they are blanked through their
				// converting setters with an empty string as well.
				OriginalContractId = string.Empty;
				Title = string.Empty;
				ContractType = string.Empty;
				ClientId = string.Empty;
				PropertyId = string.Empty;
				EmplCode = string.Empty;
				SignedBy = string.Empty;
				Dag = string.Empty;
				ContrDate = string.Empty;
				StartDate = string.Empty;
				EndDate = string.Empty;
				AnnualRevDate = string.Empty;
				NotifyDays = string.Empty;
				UnitPrice = string.Empty;
				TaxRate = string.Empty;
				ConvCode = string.Empty;
				PaymtTerms = string.Empty;
				PaymtDesc = string.Empty;
				Status = string.Empty;
				Notes = string.Empty;
				InterestProfile = string.Empty;
				FeeDate = string.Empty;
				DepositAmount = string.Empty;
				RentalPurpose = string.Empty;
				FirstBilling = string.Empty;
				BillingFreq = string.Empty;
				PriceCorrection = string.Empty;
				CorrectionFreq = string.Empty;
				PriceCorrectionStartDate = string.Empty;
				FocMonths = string.Empty;
				FocFreq = string.Empty;
				FocStartDate = string.Empty;
				NcRc0 = string.Empty;
				NcRc1 = string.Empty;
				NcRc2 = string.Empty;
				NcRc3 = string.Empty;
				NcRc4 = string.Empty;
				NcRc5 = string.Empty;
				NcRc6 = string.Empty;
				NcRc7 = string.Empty;
				NcRc8 = string.Empty;
				NcRc9 = string.Empty;
				ExtDesc0 = string.Empty;
				ExtDesc1 = string.Empty;
				ExtDesc2 = string.Empty;
				ExtDesc3 = string.Empty;
				ExtDesc4 = string.Empty;
				ExtDesc5 = string.Empty;
				ExtDesc6 = string.Empty;
				ExtDesc7 = string.Empty;
				ExtDesc8 = string.Empty;
				ExtDesc9 = string.Empty;
				ExtValue0 = string.Empty;
				ExtValue1 = string.Empty;
				ExtValue2 = string.Empty;
				ManagementUnitFee = string.Empty;
				RentArea = string.Empty;
				Updated = string.Empty;
				UpdatedBy = string.Empty;

            }
             
            // Runs after the bypass block closes, so the rules added in AddBusinessRules are
            // checked against the blank values in one pass.
            BusinessRules.CheckRules();
        }
        #endregion
    }
}
