/*
 * One report day, holding rooms in a dictionary keyed by string. The date is stored as passed,
 * with its time included.
 */
using System;
using System.Collections.Generic;

namespace EZCommon
{
    public class CMealsRpt_Day
    {
        public DateTime dtDate;
        public Dictionary<string, CMealsRpt_Room> dicRooms = new Dictionary<string, CMealsRpt_Room>();

        public CMealsRpt_Day(DateTime a_dtDate)
        {
            dtDate = a_dtDate;
        }
    }
}
