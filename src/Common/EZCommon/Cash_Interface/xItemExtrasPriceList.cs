/*
 * Adds to bxItemExtrasPriceList a copy constructor that assigns thirty fields from an existing
 * instance: descriptions, boolean options, prices and packaging values. Fields are assigned
 * directly, so reference fields stay shared with the source.
 */
namespace EZCommon.Cash_Interface
{
    public class xItemExtrasPriceList : bxItemExtrasPriceList
    {
        public xItemExtrasPriceList()
        {
        }

        /// <summary>
        /// Throws NullReferenceException for a null ToCopy; nothing is validated.
        /// </summary>
        public xItemExtrasPriceList(bxItemExtrasPriceList ToCopy)
        {
            iItemId = ToCopy.iItemId;
            iExtraId = ToCopy.iExtraId;
            sDesc = ToCopy.sDesc;
            sDesc_1 = ToCopy.sDesc_1;
            sBarcode = ToCopy.sBarcode;
            sCookOptions = ToCopy.sCookOptions;
            bActive = ToCopy.bActive;
            bBon = ToCopy.bBon;
            bCostOnly = ToCopy.bCostOnly;
            bCPI = ToCopy.bCPI;
            bFixedMenu = ToCopy.bFixedMenu;
            bIsJoinActivity = ToCopy.bIsJoinActivity;
            bNoCommissionToClerk = ToCopy.bNoCommissionToClerk;
            bTiming = ToCopy.bTiming;
            bTuristNoVat = ToCopy.bTuristNoVat;
            // Prices, cost and percentages pass through unchanged; no weekend or child adjustment
            // is applied during the copy.
            cChildPrice = ToCopy.cChildPrice;
            cCost = ToCopy.cCost;
            cPrice = ToCopy.cPrice;
            cPropertyOwnerPercent = ToCopy.cPropertyOwnerPercent;
            cWeekendDiff = ToCopy.cWeekendDiff;
            iActivityDefaultDuiration = ToCopy.iActivityDefaultDuiration;
            iDebitType = ToCopy.iDebitType;
            iDefaultQty = ToCopy.iDefaultQty;
            iSort = ToCopy.iSort;
            iExtraType = ToCopy.iExtraType;
            // iPack_ExtraId and iPack_Qty are copied as plain numbers and are not resolved.
            iPack_ExtraId = ToCopy.iPack_ExtraId;
            iPack_Qty = ToCopy.iPack_Qty;
            iStock = ToCopy.iStock;
            iSubDeptId = ToCopy.iSubDeptId;
            iFlag = ToCopy.iFlag;
        }
    }
}
