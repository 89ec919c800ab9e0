/*
 * Holds one extra's settings and works out its price for a date. A price category found in
 * lstPriceCategorys overrides the list price; otherwise weekend days add cWeekendDiff. Weekend
 * days come as a bitmask indexed by DayOfWeek, and two bits of iFlag drive two of the derived
 * flags.
 */
using System;
using System.Collections.Generic;

namespace EZCommon
{
    public class BCExtra
    {
        public short iItemId;
        public short iExtraId;
        public short iDeptId;
        public short iSubDeptId;
        public short iPackageId;
        public short iActivityDefaultDuiration;
        public short iSort;
        public short iBonType;
        public short iFlag;
        public short iStock;
        public short iDefaultQty;
        public short iPack_ExtraId;
        public short iPack_Qty;
        public eExtraType_t eExtraType;
        public eDebitType_t eDebitType;
        public string sDesc = "";
        public string sSubDeptDesc = "";
        public string sBarcode = "";
        public string sBonCookOptions = "";
        public decimal cPrice;
        public decimal cChildPrice;
        public decimal cCost;
        public decimal cPropertyOwnerPercent;
        public decimal cPrice_PackageLines;
        public decimal cWeekendDiff;
        public bool bActive = true;
        public bool bIsActivity;
        public bool bCostOnly;
        public bool bPackageWithRoom;
        public bool bPackageVirtual;
        public bool bPackageDynamic;
        public bool bCPI;
        public bool bTuristNoVat;
        public bool bFixedMenu;
        public bool bNoCommissionToClerk;
        public bool bByCouponOnly;
        public bool bTiming;
        public bool bProfitCenters;
        public bool bPriceCategory;
        public List<CExtraProfitCenter> lstProfitCenters;
        public Dictionary<int, CExtraPriceCategory> lstPriceCategorys;
        public Dictionary<string, CExtraTreat> lstTreats;

        public bool bIsPackage
        {
            get
            {
                return iPackageId > 0;
            }
        }

        /// <summary>
        /// Bit 0x1 of iFlag; iFlag 3 sets both this and bOverLoadOnRoom.
        /// </summary>
        public bool bHidePackageLines
        {
            get
            {
                return (iFlag & 0x1) > 0;
            }
        }

        /// <summary>
        /// Bit 0x2 of iFlag.
        /// </summary>
        public bool bOverLoadOnRoom
        {
            get
            {
                return (iFlag & 0x2) > 0;
            }
        }

        public decimal cBasePrice
        {
            get
            {
                return cPrice;
            }
        }

        public short iDebitType
        {
            get
            {
                return (short)eDebitType;
            }
        }

        public decimal GetPrice(int iCategoryId, int iPriceLevel, DateTime dtDate, short iWeekendDays)
        {
            return Price(cPrice, iCategoryId, dtDate, iWeekendDays);
        }

        public decimal GetChildPrice(int iCategoryId, int iPriceLevel, DateTime dtDate, short iWeekendDays)
        {
            // Ignores price categories: on a weekend cWeekendDiff is added to cChildPrice.
            bool bWeekend = (iWeekendDays & (1 << (int)dtDate.DayOfWeek)) > 0;
            return bWeekend ? cChildPrice + cWeekendDiff : cChildPrice;
        }

        private decimal Price(decimal cListPrice, int iCategoryId, DateTime dtDate, short iWeekendDays)
        {
            // Bit n of iWeekendDays stands for DayOfWeek n, with Sunday as 0. With 96 (bits 5 and
            // 6), a Friday gives 32 & 96 = 32, so it counts as weekend.
            bool bWeekend = (iWeekendDays & (1 << (int)dtDate.DayOfWeek)) > 0;
            if (lstPriceCategorys != null && lstPriceCategorys.ContainsKey(iCategoryId))
            {
                CExtraPriceCategory Category = lstPriceCategorys[iCategoryId];
                // A category's weekend price applies only when above 0, otherwise its plain
                // cPrice; cWeekendDiff is never added to category prices.
                return bWeekend && Category.cWeekendPrice > 0 ? Category.cWeekendPrice : Category.cPrice;
            }
            return bWeekend ? cListPrice + cWeekendDiff : cListPrice;
        }
    }
}
