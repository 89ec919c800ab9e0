using System;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// Data record for one reservation line, keyed by item and line id and linked to an order and
    /// line type, as returned by BCCash_ResLines. It holds the date span, sub-item and room, and
    /// adult, child and infant counts. It also holds board base, package, statuses, price amounts,
    /// block, coupon and paid flags, and check-in and check-out times and remarks.
    /// </summary>
    public class bxReservations
    {
        public Int16 iItemId;
        public Int32 iLineId;
        public Int32 iOrderId;
        public Int16 iLineType;
        public Int16 iStatus;
        public Int16 iLineStatus;
        public DateTime dtStart;
        public DateTime dtEnd;
        public Int32 iSubItemId;
        public Int16 iRoomId;
        public Int16 iAdults;
        public Int16 iChilds;
        public Int16 iInfants;
        public Int16 iBoardBase;
        public Int16 iPackageId;
        public Int16 iResLineId;
        public Int16 iRoomStatus;
        public Int16 iUpdateBy;
        public Int32 iClientId;
        public Int32 iFlag;
        public bool bBlock;
        public bool bCoupon;
        public bool bPaid;
        public decimal cPrice;
        public decimal cUnitPrice;
        public decimal cDiscount;
        public decimal cMidaliaCommission;
        public DateTime dtCreated;
        public string sCheckInTime;
        public string sCheckOutTime;
        public string sOperationRemark;
        public string sRemark;
    }
}
