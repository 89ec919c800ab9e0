/*
 * Turns a bxAddsMnged into an xAddsMnged by copying twenty-four fields in the second constructor:
 * the line ids, flags and the parent status fields.
 */
namespace EZCommon.Cash_Interface
{
    public class xAddsMnged : bxAddsMnged
    {
        public xAddsMnged()
        {
        }

        /// <summary>
        /// Nothing is validated here; a null source throws NullReferenceException, and any base
        /// field not listed keeps its default value.
        /// </summary>
        public xAddsMnged(bxAddsMnged ToCopy)
        {
            iItemId = ToCopy.iItemId;
            iLineId = ToCopy.iLineId;
            iOrderId = ToCopy.iOrderId;
            iLineType = ToCopy.iLineType;
            iLineStatus = ToCopy.iLineStatus;
            dtValue = ToCopy.dtValue;
            // bParentdtValue is carried over next to dtValue without being evaluated.
            bParentdtValue = ToCopy.bParentdtValue;
            iReservationLineId = ToCopy.iReservationLineId;
            iExtraId = ToCopy.iExtraId;
            iQty = ToCopy.iQty;
            iResLineId = ToCopy.iResLineId;
            iPackageId = ToCopy.iPackageId;
            bTiming = ToCopy.bTiming;
            bActivity = ToCopy.bActivity;
            bCoupon = ToCopy.bCoupon;
            bIsPackageHeader = ToCopy.bIsPackageHeader;
            sTiming = ToCopy.sTiming;
            iParentClientId = ToCopy.iParentClientId;
            bPaid = ToCopy.bPaid;
            O_iFlag = ToCopy.O_iFlag;
            iAgentId = ToCopy.iAgentId;
            iParentStatus = ToCopy.iParentStatus;
            iParentRoomStatus = ToCopy.iParentRoomStatus;
            bClean = ToCopy.bClean;
        }
    }
}
