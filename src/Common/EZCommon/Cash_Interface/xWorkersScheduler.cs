/*
 * Copies all six bxWorkersScheduler fields into a new xWorkersScheduler; dtStart and dtEnd are
 * taken as they are, without range checks.
 */
namespace EZCommon.Cash_Interface
{
    public class xWorkersScheduler : bxWorkersScheduler
    {
        public xWorkersScheduler()
        {
        }

        public xWorkersScheduler(bxWorkersScheduler ToCopy)
        {
            iItemId = ToCopy.iItemId;
            iLineId = ToCopy.iLineId;
            iWorkerId = ToCopy.iWorkerId;
            dtStart = ToCopy.dtStart;
            dtEnd = ToCopy.dtEnd;
            bActive = ToCopy.bActive;
        }
    }
}
