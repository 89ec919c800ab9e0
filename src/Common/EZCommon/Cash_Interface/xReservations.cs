/*
 * Turns a bxReservations into an xReservations: the second constructor copies thirty-two fields,
 * spanning ids, status codes, the date range, guest counts, prices and remarks, with no checks.
 */
namespace EZCommon.Cash_Interface
{
    public class xReservations : bxReservations
    {
        public xReservations()
        {
        }

        /// <summary>
        /// Null input throws NullReferenceException; base fields not listed stay at their defaults.
        /// </summary>
        public xReservations(bxReservations ToCopy)
        {
            iItemId = ToCopy.iItemId;
            iLineId = ToCopy.iLineId;
            iOrderId = ToCopy.iOrderId;
            iLineType = ToCopy.iLineType;
            iStatus = ToCopy.iStatus;
            iLineStatus = ToCopy.iLineStatus;
            // dtStart and dtEnd are copied as a pair without checking that the start comes before
            // the end.
            dtStart = ToCopy.dtStart;
            dtEnd = ToCopy.dtEnd;
            iSubItemId = ToCopy.iSubItemId;
            iRoomId = ToCopy.iRoomId;
            iAdults = ToCopy.iAdults;
            iChilds = ToCopy.iChilds;
            iInfants = ToCopy.iInfants;
            iBoardBase = ToCopy.iBoardBase;
            iPackageId = ToCopy.iPackageId;
            iResLineId = ToCopy.iResLineId;
            iRoomStatus = ToCopy.iRoomStatus;
            iUpdateBy = ToCopy.iUpdateBy;
            iClientId = ToCopy.iClientId;
            iFlag = ToCopy.iFlag;
            bBlock = ToCopy.bBlock;
            bCoupon = ToCopy.bCoupon;
            bPaid = ToCopy.bPaid;
            // cPrice is not derived from cUnitPrice or the guest counts; both are taken verbatim.
            cPrice = ToCopy.cPrice;
            cUnitPrice = ToCopy.cUnitPrice;
            cDiscount = ToCopy.cDiscount;
            cMidaliaCommission = ToCopy.cMidaliaCommission;
            dtCreated = ToCopy.dtCreated;
            sCheckInTime = ToCopy.sCheckInTime;
            sCheckOutTime = ToCopy.sCheckOutTime;
            sOperationRemark = ToCopy.sOperationRemark;
            sRemark = ToCopy.sRemark;
        }
    }
}
