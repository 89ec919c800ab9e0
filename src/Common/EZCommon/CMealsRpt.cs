/*
 * Root of the meals report: a list of days, created empty.
 */
using System.Collections.Generic;

namespace EZCommon
{
    public class CMealsRpt
    {
        public List<CMealsRpt_Day> lstDays = new List<CMealsRpt_Day>();
    }
}
