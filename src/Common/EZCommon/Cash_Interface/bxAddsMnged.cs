using System;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// Slim data record cached by BCCash_AddsMnged. It holds the key fields of an adds line plus
    /// parent-named values such as status, room status, client, paid flag, flag word and agent.
    /// </summary>
    public class bxAddsMnged
    {
        public Int16 iItemId;
        public Int32 iLineId;
        public Int32 iOrderId;
        public Int16 iLineType;
        public Int16 iLineStatus;
        public DateTime dtValue;
        public bool bParentdtValue;
        public Int32 iReservationLineId;
        public Int16 iExtraId;
        public Int16 iQty;
        public Int16 iResLineId;
        public Int16 iPackageId;
        public bool bTiming;
        public bool bActivity;
        public bool bCoupon;
        public bool bIsPackageHeader;
        public string sTiming;
        public Int32 iParentClientId;
        public bool bPaid;
        public Int32 O_iFlag;
        public Int16 iAgentId;
        public Int16 iParentStatus;
        public Int16 iParentRoomStatus;
        /// <summary>
        /// Each record carries its own clean flag.
        /// </summary>
        public bool bClean;
    }
}
