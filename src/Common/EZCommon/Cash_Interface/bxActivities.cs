/*
 * Data record for one activity line, keyed by item, adds line id and index, with its time span,
 * activity, worker, treatment and guest details.
 */
using System;

namespace EZCommon.Cash_Interface
{
    public class bxActivities
    {
        public Int16 iItemId;
        public Int32 iAddsLineId;
        public Int16 iIndex;
        public DateTime dtStart;
        public DateTime dtEnd;
        public Int16 iActivityId;
        public Int16 iActivityItemId;
        public Int16 iQty;
        public Int16 iRoomStatus;
        public Int16 iStatus;
        public Int16 iWorkerId;
        public Int32 iTreatId;
        public string sGuestName;
        public string sRemark;
    }
}
