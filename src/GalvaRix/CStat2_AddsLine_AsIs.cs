/*
 * Holds one price line as read from the database, either a room line or an extras line, for
 * statistics. Package structure is kept on the objects themselves: a header holds its children in
 * PackageLines, and each child points back through ParentPackage. The cAdds and bCoupon getters
 * use these links, so a header reports the sum of its children and a child reports its header's
 * coupon flag. CStat3.Fill_AsIs builds these links.
 */
using System;
using System.Collections.Generic;

namespace GalvaRix
{
    public class CStat2_AddsLine_AsIs
    {
        public int iLineSource;
        public Int16 iStatus;
        public Int16 iItemId;
        public Int32 iAddsLineId;
        public string sAddRemark;
        public Int16 iPackageId;
        public bool bIsPackageHeader;
        public Int32 iPackageParentLineId;
        public Int32 iOrderId;
        public Int16 iLineType;
        public Int16 iExtraId;
        public Int16 iResMode;
        public Int32 iResLineId;
        public Int32 iReservationLineId;
        public Int32 iSubItemId;
        public Int16 iRoomId;
        public Int16 iRoomStatus;
        public Int16 iOCurrency;
        public Int16 iACurrency;
        public bool bPriceWithNoVat;
        public decimal dcODiscount;
        public decimal dcOPrice;
        public decimal dcRPrice;
        public decimal dcOVat;
        public decimal cExchangeRate;
        public decimal cExchangeRate_StatAuto;
        /// <summary>
        /// Value set through cAdds. The getter ignores it while this line is a header that has
        /// children.
        /// </summary>
        private decimal _cAdds;
        /// <summary>
        /// Set alongside cAdds when the row is read, and unaffected by the package sum.
        /// </summary>
        public decimal cAdds_OriginalValue;
        public decimal dcRDiscount;
        public decimal cMidaliaCommission;
        public Int16 iQty;
        public Int16 iQty_Adult;
        public Int16 iQty_Child;
        public Int16 iInfants;
        public Int32 R_iClientId;
        public decimal cPropertyOwnerFixed;
        public decimal cAgentFixed;
        public Int32 iClientId;
        public Int16 iAgentId;
        public Int16 iAdvertiserId;
        public Int32 iSelfCustFld_0;
        public Int32 iSelfCustFld_1;
        public Int32 iSelfCustFld_2;
        public Int32 iPayClientId;
        public Int32 iCompanyId;
        public Int16 iSalesSegment;
        public Int16 iClerkId;
        public Int16 iPriceLevel;
        public Int16 iCallCenter;
        private bool _bCoupon;
        public Int16 iO_BoardBase;
        public Int16 iR_BoardBase;
        public Int16 iOTH_HU;
        public Int16 iCouponId;
        public Int16 iCouponItemId;
        public bool bPaid;
        public Int32 iBaseClientId;
        public EZCommon.cStat2_ReportType_e eCStat_ReportsMode;
        public string sPriceExpList;
        public DateTime R_dtStart;
        public DateTime R_dtEnd;
        public DateTime dtCreated;
        public DateTime dtUpdate;
        public DateTime dtValue;
        /// <summary>
        /// Keyed by item id and adds line id; stays null until a first child is attached.
        /// </summary>
        public Dictionary<Tuple<short, int>, CStat2_AddsLine_AsIs> PackageLines;
        public CStat2_AddsLine_AsIs ParentPackage;

        /// <summary>
        /// On a package header - the sum of its package lines.
        /// </summary>
        public decimal cAdds
        {
            set
            {
                _cAdds = value;
            }
            get
            {
                decimal cResult = 0;
                // Sums recursively, so a child that is itself a header adds its own children. A
                // header with its own value 100 and children of 30 and 20 returns 50. A
                // non-header, or a header whose map is null or empty, returns its own value.
                if (bIsPackageHeader && PackageLines != null && PackageLines.Count > 0)
                {
                    foreach (CStat2_AddsLine_AsIs packageLine in PackageLines.Values)
                    {
                        cResult += packageLine.cAdds;
                    }
                }
                else
                {
                    cResult = _cAdds;
                }
                return cResult;
            }
        }

        public bool bCoupon
        {
            set
            {
                _bCoupon = value;
            }
            get
            {
                // A child always follows its header's flag, whatever was set on the child itself.
                if (bIsPackageLine)
                {
                    return ParentPackage.bCoupon;
                }
                return _bCoupon;
            }
        }

        public bool bHouseUse
        {
            get
            {
                // iOTH_HU 2 means house use and 1 means OTH; any other value makes both flags
                // false.
                return iOTH_HU == 2;
            }
        }

        public bool bOTH
        {
            get
            {
                return iOTH_HU == 1;
            }
        }

        public bool bIsPackageLine
        {
            get
            {
                return ParentPackage != null;
            }
        }
    }
}
