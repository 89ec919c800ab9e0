/*
 * Holds one extra charged against a reservation line: prices, quantities, coupon and package
 * links, meal timing and payment state. Its flags are computed from those fields on each read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GalvaRix;

namespace EZCommon
{
    public class CAdd
    {
        public short iItemId;
        public short iExtraId;
        public short iCurrency;
        public short iResLineId;
        public short iRoomId;
        public short iQty;
        public short iQty_Adult;
        public short iQty_Child;
        public short iCouponItemId;
        public short iCouponId;
        public short iPackageId;
        public short iPriceCategory;
        public int iLineId;
        public int iSubItemId;
        public int iReservationLineId;
        public int iPackageParentLineId;
        public decimal cPrice;
        public decimal cUnitPrice;
        public decimal cDiscount;
        public decimal cUnitPrice_Adult;
        public decimal cUnitPrice_Child;
        public decimal cMidaliaCommission;
        public decimal cPaid;
        public bool bPaid;
        public bool bCoupon;
        public bool bIsPackageHeader;
        public bool bBonPrinted;
        public bool bTuristNoVat;
        public DateTime dtValue;
        public eExtraType_t eExtraType;
        public eDebitType_t eDebitType;
        public eDebitType_t eAddsDebitType;
        public string sDesc = "";
        public string sRemark = "";
        public string sCouponNo = "";
        public string sRealizeCode = "";
        public string sdtTime = "";
        /// <summary>
        /// Created empty, unlike lstMonthlyPayments and lstActivities, which stay null until
        /// assigned.
        /// </summary>
        public List<BCMealTimingLine> lstMealsTiming = new List<BCMealTimingLine>();
        public ArrayList lstMonthlyPayments;
        public ClstActivities lstActivities;

        public bool bIsMeal
        {
            get
            {
                // Delegates to CMisc.IsMeal, so the answer depends only on where eExtraType falls
                // in the enum range checked there.
                return CMisc.IsMeal(eExtraType);
            }
        }

        public bool bIsActivity
        {
            get
            {
                // Having an activity list at all, even an empty one, marks the line as an
                // activity.
                return lstActivities != null;
            }
        }

        public bool bIsPackageLine
        {
            get
            {
                // A line that is itself the package header is excluded, even if it has a parent
                // id. An iPackageParentLineId of 0 or less means no package.
                return iPackageParentLineId > 0 && !bIsPackageHeader;
            }
        }

        public bool bTiming
        {
            get
            {
                // sdtTime starts as an empty string, so an extra with no time set reports false.
                return sdtTime.Length > 0;
            }
        }
    }
}
