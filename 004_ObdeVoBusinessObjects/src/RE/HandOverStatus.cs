using System;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// Hand-over of units: a unit to hand over takes the hand-over profile (HOP) of its property type.
    /// </summary>
    public class HandOverStatus
    {
        /// <summary>A unit to hand over: the unit, its property type's hand-over profile and its contract.</summary>
        public class UnitHandOver
        {
            internal UnitHandOver(PRO pUnit)
            {
                PropertyId = pUnit.PropertyId;
                // The profile is taken from the unit's property type, so the property type must
                // resolve to an info.
                HandOverProfile = PropTypeInfoList.GetPropTypeInfo(pUnit.PropType).HandOverProfile;
                UnitInfo = new UnitInfo(pUnit);
            }

            public string PropertyId { get; }
            public string HandOverProfile { get; }
            public UnitInfo UnitInfo { get; }
        }
    }

    /// <summary>The unit (PRO) a hand-over check list is made for; the profile's formulas are evaluated on it.</summary>
    public class UnitInfo
    {
        internal UnitInfo(PRO pUnit)
        {
            Unit = pUnit;
        }

        internal PRO Unit { get; }

        /// <summary>
        /// The contract number is read from the unit on each access, not copied when the UnitInfo
        /// is made.
        /// </summary>
        public string ContrNo => Unit.ContrNo;
    }

    /// <summary>Status of a sales contract (CTR), stored as an int.</summary>
    public enum CTRStatus
    {
        /// <summary>
        /// Draft is stored as 0.
        /// </summary>
        Draft = 0
    }
}
