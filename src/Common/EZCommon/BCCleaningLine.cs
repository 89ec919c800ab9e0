/*
 * Plain data holder for one cleaning line: identifiers, timing settings, date and status, with no
 * behaviour.
 */
using System;

namespace EZCommon
{
    public class BCCleaningLine
    {
        public int iCleaningId;
        public short iCleanId;
        public int iOrderId;
        public short iRoomId;
        public int iTimingType;
        public int iTimingTypeValue;
        public DateTime dtDate;
        public short iLineStatus;
    }
}
