/*
 * Keeps the rent prices of a rental contract as child objects, stored in the company's lookup
 * table with category RENT_PRICE and the contract id as code. RentingPrice loads itself from a
 * reader, saves itself with an insert or an update chosen by its line number, and deletes itself
 * by line number. RentingPrices passes those methods to ChildList's Update. That Update first
 * deletes the removed lines that are stored and then saves the new and dirty ones.
 */
using System;
using System.Data;
using Csla;
using Csla.Data;
using JALRATO.Helper.Extension;
using JALRATO.SmartData;

namespace JALRATO.BO.RE
{
    /// <summary>A rent price of a rental contract: a row of pbs_LKU_DV_XXX, CATEGORY 'RENT_PRICE', CODE = the contract id.</summary>
    [Serializable]
    public class RentingPrice : BusinessBase<RentingPrice>
    {
        /// <summary>
        /// Line number of the stored row. Zero means the price has no row yet, and both Save and
        /// the list's Update rely on that.
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        public int LineNo => GetProperty(LineNoProperty);

        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn, string.Empty);
        public string Descriptn
        {
            get { return GetProperty(DescriptnProperty); }
            set { SetProperty(DescriptnProperty, value); }
        }

        /// <summary>
        /// The date is held as a SmartDate but exposed as text: the getter returns its Text and the
        /// setter converts the given text back, so callers deal only in strings.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> FromDateProperty = RegisterProperty<SmartDate>(c => c.FromDate, string.Empty, new SmartDate());
        public string FromDate
        {
            get { return GetProperty(FromDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(FromDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> ToDateProperty = RegisterProperty<SmartDate>(c => c.ToDate, string.Empty, new SmartDate());
        public string ToDate
        {
            get { return GetProperty(ToDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(ToDateProperty, value); }
        }

        public static readonly PropertyInfo<decimal> AmountProperty = RegisterProperty<decimal>(c => c.Amount);
        public decimal Amount
        {
            get { return GetProperty(AmountProperty); }
            set { SetProperty(AmountProperty, value); }
        }

        [RunLocal]
        [Create]
        private void Create()
        {
            // Marks the price as a child, so it is saved through its parent's list rather than on
            // its own.
            MarkAsChild();
        }

        public static RentingPrice NewRentingPrice() => DataPortal.Create<RentingPrice>();

        /// <summary>
        /// Resetting LineNo to zero makes the list's Update treat the item as not stored and makes
        /// the next Save insert a new row, leaving the row it was loaded from untouched.
        /// </summary>
        public void MarkAsNew()
        {
            LoadProperty(LineNoProperty, 0);
            MarkNew();
        }

        /// <summary>
        /// Created through the data portal, and so marked as a child, then filled with LoadProperty
        /// and marked old. A freshly read price is therefore not dirty and is written again only
        /// after a change.
        /// </summary>
        internal static RentingPrice GetRentingPrice(SafeDataReader dr)
        {
            var item = DataPortal.Create<RentingPrice>();
            item.LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
            item.LoadProperty(DescriptnProperty, dr.GetString("DESCRIPTN").TrimEnd());
            item.LoadPropertyConvert<SmartDate, int>(FromDateProperty, dr.GetInt32("FROM_DATE"));
            item.LoadPropertyConvert<SmartDate, int>(ToDateProperty, dr.GetInt32("TO_DATE"));
            item.LoadProperty(AmountProperty, dr.GetDecimal("AMOUNT"));
            item.MarkOld();
            return item;
        }

        internal void Save(IDbConnection cn, RENTCTR pParent)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // "XXX" in either statement becomes the parent's DTB, which names the table. The
                // insert ends with a SELECT of last_insert_rowid(), so ExecuteScalar returns the
                // new row's id; for an update the result is not used.
                cm.CommandText = (LineNo == 0
                    ? "INSERT INTO pbs_LKU_DV_XXX (CATEGORY, CODE, DESCRIPTN, FROM_DATE, TO_DATE, AMOUNT, UPDATED, UPDATED_BY) VALUES ('RENT_PRICE', @CODE, @DESCRIPTN, @FROM_DATE, @TO_DATE, @AMOUNT, @UPDATED, @UPDATED_BY); SELECT last_insert_rowid()"
                    : "UPDATE pbs_LKU_DV_XXX SET CODE = @CODE, DESCRIPTN = @DESCRIPTN, FROM_DATE = @FROM_DATE, TO_DATE = @TO_DATE, AMOUNT = @AMOUNT, UPDATED = @UPDATED, UPDATED_BY = @UPDATED_BY WHERE LINE_NO = @LINE_NO")
                    .Replace("XXX", pParent.DTB);
                // @LINE_NO is added even for an insert, whose statement does not refer to it.
                cm.Parameters.AddWithValue("@LINE_NO", LineNo);
                cm.Parameters.AddWithValue("@CODE", pParent.ContractId);
                cm.Parameters.AddWithValue("@DESCRIPTN", Descriptn);
                cm.Parameters.AddWithValue("@FROM_DATE", ReadPropertyConvert<SmartDate, int>(FromDateProperty));
                cm.Parameters.AddWithValue("@TO_DATE", ReadPropertyConvert<SmartDate, int>(ToDateProperty));
                cm.Parameters.AddWithValue("@AMOUNT", Amount);
                // Every insert and update stamps today's date through ToSunDate and the current
                // user's code.
                cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
                cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
                object id = cm.ExecuteScalar();
                // Only a new line takes the returned id as its line number, so saving it again
                // updates that same row.
                if (LineNo == 0) LoadProperty(LineNoProperty, Convert.ToInt32(id));
            }
            // MarkOld clears the new and dirty flags, so the next list Update skips this price
            // until it changes.
            MarkOld();
        }

        internal void DeleteSelf(IDbConnection cn, RENTCTR pParent)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // Deletes by line number alone within the parent company's table.
                cm.CommandText = "DELETE FROM pbs_LKU_DV_" + pParent.DTB + " WHERE LINE_NO = @LINE_NO";
                cm.Parameters.AddWithValue("@LINE_NO", LineNo);
                cm.ExecuteNonQuery();
            }
        }
    }

    /// <summary>Rent prices (RentingPrice) of a rental contract (RENTCTR).</summary>
    [Serializable]
    public class RentingPrices : ChildList<RentingPrice>
    {
        public static RentingPrices NewChildRentingPrices(RENTCTR pParent) => new RentingPrices();

        public static RentingPrices GetChildRentingPrices(SafeDataReader dr, RENTCTR pParent)
        {
            var list = new RentingPrices();
            while (dr.Read()) list.Add(RentingPrice.GetRentingPrice(dr));
            return list;
        }

        public void Update(IDbConnection cn, RENTCTR pParent)
        {
            // A line number of zero means not stored, so such removed lines are skipped rather
            // than deleted. Save picks insert or update by the same test, which lets one method
            // serve both callbacks.
            Update(c => c.LineNo != 0, c => c.DeleteSelf(cn, pParent), c => c.Save(cn, pParent), c => c.Save(cn, pParent));
        }
    }
}
