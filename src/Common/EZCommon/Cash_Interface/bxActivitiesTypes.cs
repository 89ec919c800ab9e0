/*
 * Data record for one activity type of an item, cached by BCCash_ActivitiesTypes under
 * iActivityId.
 */
using System;

namespace EZCommon.Cash_Interface
{
    public class bxActivitiesTypes
    {
        public Int16 iItemId;
        public Int16 iActivityId;
        public string sDesc;
        public bool bActive;
        public Int16 iDefaultCleanId;
        public Int16 iDeptId;
        public Int16 iQty;
        public Int16 iSort;
        public Int16 iType;
    }
}
