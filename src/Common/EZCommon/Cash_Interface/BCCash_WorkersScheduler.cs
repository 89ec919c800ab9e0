using System;
using System.Collections.Generic;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// Abstract cache contract for an item's worker schedule lines by date; MarkDirty takes a line
    /// id and its date.
    /// </summary>
    public abstract class BCCash_WorkersScheduler : BCCash_Table
    {
        public abstract void Clear(short iItemId);

        public abstract List<bxWorkersScheduler> Get(short iItemId, DateTime dtDate);

        public abstract void MarkDirty(short iItemId, int iLineId, DateTime dtDate);
    }
}
