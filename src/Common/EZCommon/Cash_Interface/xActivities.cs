/*
 * Adds to bxActivities a copy constructor that assigns fourteen fields, one at a time, from an
 * existing bxActivities, so the result is an xActivities with the same values.
 */
namespace EZCommon.Cash_Interface
{
    public class xActivities : bxActivities
    {
        public xActivities()
        {
        }

        /// <summary>
        /// A null argument throws NullReferenceException at the first field read.
        /// </summary>
        public xActivities(bxActivities ToCopy)
        {
            iItemId = ToCopy.iItemId;
            iAddsLineId = ToCopy.iAddsLineId;
            iIndex = ToCopy.iIndex;
            dtStart = ToCopy.dtStart;
            dtEnd = ToCopy.dtEnd;
            iActivityId = ToCopy.iActivityId;
            iActivityItemId = ToCopy.iActivityItemId;
            iQty = ToCopy.iQty;
            iRoomStatus = ToCopy.iRoomStatus;
            iStatus = ToCopy.iStatus;
            iWorkerId = ToCopy.iWorkerId;
            iTreatId = ToCopy.iTreatId;
            sGuestName = ToCopy.sGuestName;
            sRemark = ToCopy.sRemark;
        }
    }
}
