/*
 * One meal's headcounts by age group in the meals report, with its description and remark.
 */
namespace EZCommon
{
    public class CMealRpt_Meal
    {
        public short iMealId;
        public string sMealDesc = "";
        public short iAdults;
        public short iChilds;
        public short iInfants;
        public string sRemark = "";
    }
}
