using System;
using System.Collections.Generic;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// Abstract cache contract for sub-lines of a reservation line, read as a list or singly by
    /// line id; bxResLinesLines declares no fields.
    /// </summary>
    public abstract class BCCash_ResLinesLines : BCCash_Table
    {
        public abstract void Clear(Int16 iItemId);

        public abstract List<bxResLinesLines> Get(Int16 iItemId, Int32 iReservationLineId, Int16 iLineType);

        public abstract bxResLinesLines Get(Int16 iItemId, Int32 iReservationLineId, Int16 iLineType, Int32 iLineId);
    }
}
