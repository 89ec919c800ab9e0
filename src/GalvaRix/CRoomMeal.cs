/*
 * Holds meal counts for a room: totals for each age group, the part of each that is included in
 * the price, a free-text remark, and an untyped list lstLines.
 */
using System;
using System.Collections;

namespace GalvaRix
{
    public class CRoomMealLines
    {
        public int iAdults;
        public int iChilds;
        public int iReservationsLineId;
        public int iAddsLineId;
        public Int16 iExtraId;
    }

    public class CRoomMeal
    {
        public Int16 iAdults;
        public Int16 iChilds;
        public Int16 iInfants;
        public Int16 iAdults_IncludeInPrice;
        public Int16 iChilds_IncludeInPrice;
        public Int16 iInfants_IncludeInPrice;

        public string sRemark = "";

        public ArrayList lstLines;
    }
}
