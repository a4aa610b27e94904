/*
 * A read-only customer, fetched by code. GetCUSAsync passes a Criteria holding the master entity
 * code for CUS and the customer code. DataPortal_Fetch then sets the code, fills name and e-mail
 * with empty text, and overwrites them from the first matching row of pbs_CRM_CUS_ plus that
 * entity code. When no row matches, the object still comes back with the code and empty name and
 * e-mail.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.Helper.Extension;

namespace JALRATO.BO.CRM
{
    /// <summary>Customer: name and e-mail by customer code (table pbs_CRM_CUS_XXX).</summary>
    [Serializable]
    public class CUS : ReadOnlyBase<CUS>
    {
        public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
        public string Code => ReadProperty(CodeProperty);

        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);
        public string Name => ReadProperty(NameProperty);

        public static readonly PropertyInfo<string> EmailProperty = RegisterProperty<string>(c => c.Email);
        public string Email => ReadProperty(EmailProperty);

        public override string ToString()
        {
            // Trailing spaces are trimmed, so a padded code "AB  " shows as "AB".
            return Code.TrimEnd();
        }

        /// <summary>The customer with this code; an unknown code gives an empty customer.</summary>
        public static async Task<CUS> GetCUSAsync(string pCode)
        {
            // A null code becomes an empty string, so neither the criteria nor the SQL parameter
            // is ever null.
            return await DataPortal.FetchAsync<CUS>(new Criteria { DB = Ctx.EntityInfo.GetMasterEntityCode(typeof(CUS)), Code = pCode ?? string.Empty });
        }

        private void DataPortal_Fetch(Criteria criteria)
        {
            LoadProperty(CodeProperty, criteria.Code);
            // Empty defaults keep Name and Email defined when the query finds no row.
            LoadProperty(NameProperty, string.Empty);
            LoadProperty(EmailProperty, string.Empty);
            using (var cn = ConnectionFactory.GetDBConnection())
            using (var cm = cn.CreateSQLCommand())
            {
                // The table name is built from criteria.DB. The code goes as a parameter.
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_CRM_CUS_" + criteria.DB + " WHERE CUS_CODE = @CUS_CODE");
                cm.Parameters.AddWithValue("@CUS_CODE", criteria.Code);
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // Only the first row is read. Its columns are trimmed at the end, so "AB  "
                    // becomes "AB".
                    if (dr.Read())
                    {
                        LoadProperty(NameProperty, dr.GetString("NAME").TrimEnd());
                        LoadProperty(EmailProperty, dr.GetString("EMAIL").TrimEnd());
                    }
                }
            }
        }

        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
            public string Code
            {
                get { return ReadProperty(CodeProperty); }
                // The setter uses LoadProperty, so setting Code writes the value without the
                // checks SetProperty would run.
                set { LoadProperty(CodeProperty, value); }
            }
        }
    }
}
