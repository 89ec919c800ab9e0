using System;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// Data record for one sub-item of an item, cached by BCCash_SubItems under iSubItemId. It
    /// holds names, colour, branch, quantity and sort order, standard and maximum occupancy per
    /// adult, child, infant and total, booking flags and an owner percent.
    /// </summary>
    public class bxSubItems
    {
        public Int16 iItemId;
        public Int32 iSubItemId;
        public string sName;
        public string sName_1;
        public string sResFormName;
        public string sColor;
        public Int16 iItemBranchId;
        public Int16 iQty;
        public Int16 iSort;
        public Int16 iStandardPersons;
        public Int16 iMaxAdults;
        public Int16 iMaxChilds;
        public Int16 iMaxInfants;
        public Int16 iMaxPersons;
        public Int16 iResFormDefaultAdults;
        public Int16 iSIPriceMirror;
        public bool bAllowOverBooking;
        public bool bDorm;
        public bool bExcStat;
        public bool bHide;
        public bool bMngByBed;
        public decimal cPropertyOwnerPercent;
    }
}
