using System;
using System.Collections.Generic;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// Abstract cache contract for an item's adds lines, read by order and line type, by line id,
    /// or by date; MarkDirty receives all of these keys in one call.
    /// </summary>
    public abstract class BCCash_Adds : BCCash_Table
    {
        public abstract void Clear(short iItemId);

        public abstract List<bxAdds> Get(Int16 iItemId, Int32 iOrderId, Int16 iLineType);

        public abstract bxAdds Get(Int16 iItemId, Int32 iLineId);

        public abstract List<bxAdds> Get(Int16 iItemId, DateTime dtValue);

        public abstract void MarkDirty(Int16 iItemId, Int32 iLineId, Int32 iOrderId, Int16 iLineType, DateTime dtValue);
    }
}
