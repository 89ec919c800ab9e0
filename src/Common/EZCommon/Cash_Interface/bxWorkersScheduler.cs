/*
 * Record of six public fields and no logic; xWorkersScheduler copies all six of them.
 */
using System;

namespace EZCommon.Cash_Interface
{
    public class bxWorkersScheduler
    {
        public Int16 iItemId;
        public Int32 iLineId;
        public Int16 iWorkerId;
        public DateTime dtStart;
        public DateTime dtEnd;
        public bool bActive;
    }
}
