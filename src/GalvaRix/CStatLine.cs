/*
 * Holds one statistics line with its identifiers, counts, dates, and amounts split into coupon and
 * non-coupon parts. Totals such as cLina, cExtras and iQty_Adults are computed on each read from
 * the stored parts. The as-is start and end dates fall back to dtStart and dtEnd until they are
 * set, and Copy transfers most fields from another line onto this one.
 */
using System;
using EZCommon;

namespace GalvaRix
{
    public class CStatLine
    {
        /// <summary>
        /// A new line starts with status 1, and both night counts below also start at 1.
        /// </summary>
        public Int16 iStatus = 1;//msCStatLine_Status
        public short iItemId;
        public short iLineSource;
        public short iBoardBase;
        public short iAdvertiserId;
        public int iPayClientId;//msCStatLine_PayClientId
        public Int32 iSubItemId;
        /// <summary>
        /// On OTH line - number of actual usages.
        /// </summary>
        public Int16 iTotalNights = 1;//msCStatLine_TotalNights
        public Int16 iNightsInRange = 1;//msCStatLine_NightsInRange
        public int iOrderId;
        public Int16 iResMode;
        public Int16 iRoomId;
        public Int16 iExtraId;
        public string sAddsRemark = "";
        /// <summary>
        /// Any date in the year 2000, including this default, counts as unset, and the dtStart_AsIs
        /// getter then returns dtStart instead.
        /// </summary>
        private DateTime _dtStart_AsIs = new DateTime(2000, 1, 1);//msCStatLine_Start_AsIs
        private DateTime _dtEnd_AsIs = new DateTime(2000, 1, 1);//msCStatLine_End_AsIs
        public decimal cLina_NoCoupons;//msCStatLine_Lina_NoCoupons
        /// <summary>
        /// Sum of the coupon and non-coupon parts, recomputed on each read: 80 without coupons plus
        /// 20 from coupons gives 100.
        /// </summary>
        public decimal cLina
        {
            get
            {
                return cLina_CouponsOnly + cLina_NoCoupons;
            }
        }
        public decimal cLina_CouponsOnly;//msCStatLine_LinaNoCoupons
        public decimal cExtras_NoCoupons;//msCStatLine_Exs_NoCoupons
        /// <summary>
        /// Built the same way as cLina, from the two extras parts.
        /// </summary>
        public decimal cExtras
        {
            get
            {
                return cExtras_CouponsOnly + cExtras_NoCoupons;
            }
        }
        public decimal cExtras_CouponsOnly;//msCStatLine_Exs_CouponsOnly
        public decimal cAgent;//msCStatLine_Agent
        public decimal cAgent_NoVat;//msCStatLine_Agent_NoVat
        public decimal cLina_Turists;//msCStatLine_Lina_Turists
        public decimal cExtras_Turists;//msCStatLine_Exs_Turists
        /// <summary>
        /// Representing the currency that were specified Lina+Extras - for the order/suborder at the time of the calculation. tblusers.iCurrencyEx
        /// </summary>
        public short iCurrency;
        public int iReservationLineId;//msCStatLine_ReservationLineId
        public int iAddsLineId;//msCStatLine_AddsLineId
        public int iClientId;//msCStatLine_ClientId
        public int iRoomClientId;//msCStatLine_RoomClientId
        public int iAgentId;//msCStatLine_AgentId
        public String sClientName;
        public short iSalesSegment;
        public short iPriceLevel;//msCStatLine_PriceLevel
        public short iCouponId;
        public short iCouponItemId;
        public short iDeptId;//msCStatLine_DeptId
        public string sDeptDesc;//msCStatLine_DeptDesc
        public double iQty;//msCStatLine_Qty
        public double iQty_Childs;//msCStatLine_Qty_Childs
        /// <summary>
        /// Derived from the total and the child count: iQty 5 with 2 children gives 3. The result
        /// is negative when iQty_Childs exceeds iQty.
        /// </summary>
        public double iQty_Adults { get { return iQty - iQty_Childs; } }
        public double iQtyBeds;//msCStatLine_QtyBeds
        public bool bCoupon;
        public Int16 iRoomStatus;
        public Int32 iCompanyId;
        public DateTime dtStart;
        public DateTime dtEnd;
        public DateTime dtCreated;
        public DateTime dtUpdate;
        public DateTime dtStart_AsIs
        {
            set
            {
                _dtStart_AsIs = value;
            }
            get
            {
                if (_dtStart_AsIs.Year != 2000)
                {
                    return _dtStart_AsIs;
                }
                else
                {
                    // Falls back to the current dtStart, so changes to dtStart show through until
                    // a date outside the year 2000 is set.
                    return dtStart;
                }
            }
        }
        public DateTime dtEnd_AsIs
        {
            set
            {
                _dtEnd_AsIs = value;
            }
            get
            {
                // Same fallback as dtStart_AsIs, using dtEnd.
                if (_dtEnd_AsIs.Year != 2000)
                {
                    return _dtEnd_AsIs;
                }
                else
                {
                    return dtEnd;
                }
            }
        }
        public decimal cExchangeRate = decimal.One;
        public decimal cLina_NoCoupons_ForiegnCurrency;
        public decimal cExtras_PropertyOwner;
        public decimal cPropertyOwnerFixed;
        public decimal cAgentFixed;
        public decimal cDiscount;
        public Int32 iSelfCustFld_0;//msCStatLine_SelfField_0
        public Int32 iSelfCustFld_1;
        public Int32 iSelfCustFld_2;
        public eDebitType_t eExtraDebitType;
        public Int16 iAdults;
        public Int16 iChilds;
        public Int16 iInfants;
        public bool bPaid;
        public Int32 iBaseClientId;
        public cStat2_ReportType_e eCStat_ReportsMode;
        public Int16 iDebitType;
        public string sPriceExpList;

        /// <summary>
        /// Copies values field by field from A. Eleven fields are not copied and keep this line's
        /// values: iResMode, dtCreated, dtUpdate, iAdults, iChilds, iInfants, bPaid, iBaseClientId,
        /// eCStat_ReportsMode, iDebitType and sPriceExpList. cLina, cExtras and iQty_Adults follow
        /// automatically from the copied parts.
        /// </summary>
        public void Copy(CStatLine A)
        {
            this.bCoupon = A.bCoupon;
            this.cAgent = A.cAgent;
            this.cAgentFixed = A.cAgentFixed;
            this.cAgent_NoVat = A.cAgent_NoVat;
            this.cDiscount = A.cDiscount;
            this.cExchangeRate = A.cExchangeRate;
            this.cExtras_CouponsOnly = A.cExtras_CouponsOnly;
            this.cExtras_NoCoupons = A.cExtras_NoCoupons;
            this.cExtras_PropertyOwner = A.cExtras_PropertyOwner;
            this.cExtras_Turists = A.cExtras_Turists;
            this.cLina_CouponsOnly = A.cLina_CouponsOnly;
            this.cLina_NoCoupons = A.cLina_NoCoupons;
            this.cLina_NoCoupons_ForiegnCurrency = A.cLina_NoCoupons_ForiegnCurrency;
            this.cLina_Turists = A.cLina_Turists;
            this.cPropertyOwnerFixed = A.cPropertyOwnerFixed;
            // A's as-is getters return resolved dates. So when A's as-is start was unset, this
            // line stores A.dtStart explicitly instead of falling back to its own dtStart later.
            this.dtEnd = A.dtEnd;
            this.dtStart = A.dtStart;
            this.dtStart_AsIs = A.dtStart_AsIs;
            this.dtEnd_AsIs = A.dtEnd_AsIs;
            this.eExtraDebitType = A.eExtraDebitType;
            this.iAddsLineId = A.iAddsLineId;
            this.sAddsRemark = A.sAddsRemark;
            this.iAdvertiserId = A.iAdvertiserId;
            this.iAgentId = A.iAgentId;
            this.iBoardBase = A.iBoardBase;
            this.iClientId = A.iClientId;
            this.iRoomClientId = A.iRoomClientId;
            this.iCompanyId = A.iCompanyId;
            this.iCouponId = A.iCouponId;
            this.iCouponItemId = A.iCouponItemId;
            this.iCurrency = A.iCurrency;
            this.iDeptId = A.iDeptId;
            this.iExtraId = A.iExtraId;
            this.iItemId = A.iItemId;
            this.iLineSource = A.iLineSource;
            this.iNightsInRange = A.iNightsInRange;
            this.iOrderId = A.iOrderId;
            this.iPayClientId = A.iPayClientId;
            this.iPriceLevel = A.iPriceLevel;
            this.iQty = A.iQty;
            this.iQty_Childs = A.iQty_Childs;
            this.iQtyBeds = A.iQtyBeds;
            this.iReservationLineId = A.iReservationLineId;
            this.iRoomId = A.iRoomId;
            this.iRoomStatus = A.iRoomStatus;
            this.iSalesSegment = A.iSalesSegment;
            this.iSelfCustFld_0 = A.iSelfCustFld_0;
            this.iSelfCustFld_1 = A.iSelfCustFld_1;
            this.iSelfCustFld_2 = A.iSelfCustFld_2;
            this.iStatus = A.iStatus;
            this.iSubItemId = A.iSubItemId;
            this.iTotalNights = A.iTotalNights;
            this.sClientName = A.sClientName;
            this.sDeptDesc = A.sDeptDesc;
        }
    }
}
