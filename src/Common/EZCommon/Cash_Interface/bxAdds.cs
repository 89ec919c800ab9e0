/*
 * Data record for one adds line, identified by item and line id and tied to an order, a line type
 * and a reservation line. It carries quantities split into total, adult and child with matching
 * unit prices, plus discount and commission amounts. It also holds coupon, package and payment
 * fields, and creation and update stamps.
 */
using System;

namespace EZCommon.Cash_Interface
{
    public class bxAdds
    {
        public Int16 iItemId;
        public Int32 iLineId;
        public Int32 iOrderId;
        public Int16 iLineType;
        public Int16 iLineStatus;
        public DateTime dtValue;
        public Int32 iReservationLineId;
        public Int16 iExtraId;
        public Int16 iQty;
        public Int16 iQty_Adult;
        public Int16 iQty_Child;
        public decimal cAdds;
        public decimal cDiscount;
        public decimal cMidaliaCommission;
        public decimal cUnitPrice;
        public decimal cUnitPrice_Adult;
        public decimal cUnitPrice_Child;
        public bool bCoupon;
        public bool bCouponRecieved;
        public bool bPaid;
        public DateTime dtCreated;
        public DateTime dtUpdate;
        public Int16 iCouponId;
        public Int16 iCouponInvoiceId;
        public Int16 iCouponItemId;
        public Int16 iCouponRecievedBy;
        public Int16 iCreatedBy;
        public Int16 iCurrency;
        public Int16 iDebitType;
        public Int16 iPackageId;
        public Int16 iPriceCategory;
        public Int16 iResLineId;
        public Int16 iRoomId;
        public Int16 iUpdateBy;
        public Int32 iPackageParentLineId;
        /// <summary>
        /// iPackageParentLineId and iPrevLineId are Int32 like iLineId, so they can hold any line
        /// id.
        /// </summary>
        public Int32 iPrevLineId;
        public Int32 iSubItemId;
        public string sAdds;
        public string sCouponNo;
        public string sRemark;
    }
}
