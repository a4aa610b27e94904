/*
 * Ties the Prices child collection into the contract's state. Validity and dirtiness include the
 * collection, and marking the contract new also marks each price new.
 */
using System;
using System.Runtime.CompilerServices;
using Csla;
using JALRATO.Helper;
using JALRATO.CORE;
using JALRATO.SmartData;

namespace JALRATO.BO.RE
{
    public partial class RENTCTR : EBO<RENTCTR>
    {
          #region Child Object

        [System.ComponentModel.Browsable(false)]
        public override bool IsValid
        {
            // A broken price makes the whole contract invalid and therefore not savable.
            get { return base.IsValid && Prices.IsValid; }
        }

        [System.ComponentModel.Browsable(false)]
        public override bool IsDirty
        {
            get { return base.IsDirty || Prices.IsDirty; }
        }

        protected override void MarkNew()
        {
            base.MarkNew();

            // Makes the prices of a copied or API-created contract count as new on save too.
            foreach (RentingPrice price in Prices)
            {
                price.MarkAsNew();
            }
        }

        public static readonly PropertyInfo<RentingPrices> PricesProperty = RegisterProperty<RentingPrices>(c => c.Prices, RelationshipTypes.LazyLoad);
        [JALRATO.CORE.Annotation.TableRangeInfo("Pricing")]
        public RentingPrices Prices
        {
            get
            {
                // Created empty on first read when the field was never loaded, for example on a
                // new contract.
                if (!FieldManager.FieldExists(PricesProperty))
                {
                    Prices = JALRATO.BO.RE.RentingPrices.NewChildRentingPrices(this);
                }

                return GetProperty(PricesProperty);
            }
            private set { LoadProperty(PricesProperty, value); OnPropertyChanged(PricesProperty); }
        }

          #endregion
}
}
