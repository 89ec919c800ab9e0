/*
 * One room's entry in the meals report: order, client, remarks and a list of meals.
 */
using System.Collections.Generic;

namespace EZCommon
{
    public class CMealsRpt_Room
    {
        public int iSubItemId;
        public string sSubItemName = "";
        public short iRoomId;
        public string sRoomName = "";
        public int iOrderId;
        public int iClientId;
        public string sClientName = "";
        public string sORemark = "";
        public string sOPrivateRemark = "";
        public string sKitchenRemark = "";
        public List<CMealRpt_Meal> lstMeals = new List<CMealRpt_Meal>();

        public string sKey
        {
            get
            {
                // Joins order, sub-item and room with underscores, so order 120, sub-item 5 and
                // room 3 give "120_5_3". The separator keeps keys such as 1_23 and 12_3 apart.
                return iOrderId.ToString() + "_" + iSubItemId.ToString() + "_" + iRoomId.ToString();
            }
        }
    }
}
