/*
 * Record of seventeen public values: Int16 and Int32 ids, flags, decimal amounts and dates.
 * xtblSIRoomsNames copies all seventeen, and a DateTime field that is never set holds
 * DateTime.MinValue.
 */
using System;

namespace EZCommon.Cash_Interface
{
    public class bxtblSIRoomsNames
    {
        public Int16 iItemId;
        public Int16 iRoomId;
        public string sRoomName;
        public Int32 iSubItemId;
        public Int32 iLineId;
        public Int32 iCategories;
        public Int16 iSonRoomId;
        public Int16 iSort;
        public Int16 iBlockSort;
        public Int16 iCleanId;
        public bool bClean;
        public bool bOOO;
        public decimal cManagementFee;
        public decimal cPropertyOwnerPercent;
        public DateTime dtCleanDate;
        public DateTime dtCreated;
        public DateTime dtEnd;
    }
}
