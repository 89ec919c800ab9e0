/*
 * Data record of adult and child counts for an item, adds line and date.
 */
using System;

namespace EZCommon
{
    public class BCMealTimingLine
    {
        public short iItemId;
        public int iAddsLineId;
        public DateTime dtDate;
        public short iAdults;
        public short iChilds;
    }
}
