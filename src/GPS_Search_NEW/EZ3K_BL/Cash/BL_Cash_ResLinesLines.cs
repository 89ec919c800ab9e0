/*
 * Meets the BCCash_ResLinesLines contract without reading any data. Both Get overloads return
 * newly created empty results: a new list or a new xResLinesLines. Clear does nothing. Each call
 * returns a distinct object, so callers never share state through these results.
 */
using System;
using System.Collections.Generic;

namespace GalvaRix.Cash
{
    public class CCash_ResLinesLines : EZCommon.Cash_Interface.BCCash_ResLinesLines
    {
        private EZCommon.BCDBInterface _DBInterface = null;

        public CCash_ResLinesLines(EZCommon.BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        public override void Clear(Int16 iItemId)
        {
        }

        public override List<EZCommon.Cash_Interface.bxResLinesLines> Get(Int16 iItemId, Int32 iReservationLineId, Int16 iLineType)
        {
            return new List<EZCommon.Cash_Interface.bxResLinesLines>();
        }

        public override EZCommon.Cash_Interface.bxResLinesLines Get(Int16 iItemId, Int32 iReservationLineId, Int16 iLineType, Int32 iLineId)
        {
            return new EZCommon.Cash_Interface.xResLinesLines();
        }
    }
}
