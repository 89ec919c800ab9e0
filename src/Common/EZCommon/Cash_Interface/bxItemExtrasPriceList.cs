using System;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// Data record for one extra in an item's price list, cached under iExtraId. It holds two
    /// descriptions and a barcode, price, child price, cost, weekend difference and owner percent.
    /// It also has flags for activity, timing, VAT and commission handling, and the package fields
    /// iPack_ExtraId and iPack_Qty.
    /// </summary>
    public class bxItemExtrasPriceList
    {
        public Int16 iItemId;
        public Int32 iExtraId;
        public string sDesc;
        public string sDesc_1;
        public string sBarcode;
        public string sCookOptions;
        public bool bActive;
        public bool bBon;
        public bool bCostOnly;
        public bool bCPI;
        public bool bFixedMenu;
        public bool bIsJoinActivity;
        public bool bNoCommissionToClerk;
        public bool bTiming;
        public bool bTuristNoVat;
        public decimal cChildPrice;
        public decimal cCost;
        public decimal cPrice;
        public decimal cPropertyOwnerPercent;
        public decimal cWeekendDiff;
        public Int16 iActivityDefaultDuiration;
        public Int16 iDebitType;
        public Int16 iDefaultQty;
        public Int16 iSort;
        public Int16 iExtraType;
        public Int16 iPack_ExtraId;
        public Int16 iPack_Qty;
        public Int16 iStock;
        public Int16 iSubDeptId;
        public Int32 iFlag;
    }
}
