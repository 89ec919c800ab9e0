/*
 * Adds to bxAdds a copy constructor that assigns forty fields from a source bxAdds, so data typed
 * as the base can become an xAdds. The copy is shallow: value fields are duplicated, while
 * reference fields such as the strings point to the same objects as the source.
 */
namespace EZCommon.Cash_Interface
{
    public class xAdds : bxAdds
    {
        public xAdds()
        {
        }

        /// <summary>
        /// Throws NullReferenceException if ToCopy is null; no value is checked or recomputed here.
        /// </summary>
        public xAdds(bxAdds ToCopy)
        {
            iItemId = ToCopy.iItemId;
            iLineId = ToCopy.iLineId;
            iOrderId = ToCopy.iOrderId;
            iLineType = ToCopy.iLineType;
            iLineStatus = ToCopy.iLineStatus;
            dtValue = ToCopy.dtValue;
            iReservationLineId = ToCopy.iReservationLineId;
            iExtraId = ToCopy.iExtraId;
            iQty = ToCopy.iQty;
            iQty_Adult = ToCopy.iQty_Adult;
            iQty_Child = ToCopy.iQty_Child;
            // Amounts are copied as stored, so cAdds is not rebuilt from iQty times cUnitPrice and
            // keeps whatever the source held.
            cAdds = ToCopy.cAdds;
            cDiscount = ToCopy.cDiscount;
            cMidaliaCommission = ToCopy.cMidaliaCommission;
            cUnitPrice = ToCopy.cUnitPrice;
            cUnitPrice_Adult = ToCopy.cUnitPrice_Adult;
            cUnitPrice_Child = ToCopy.cUnitPrice_Child;
            bCoupon = ToCopy.bCoupon;
            bCouponRecieved = ToCopy.bCouponRecieved;
            bPaid = ToCopy.bPaid;
            dtCreated = ToCopy.dtCreated;
            // dtUpdate and iUpdateBy keep the source's values rather than the current time and
            // user.
            dtUpdate = ToCopy.dtUpdate;
            iCouponId = ToCopy.iCouponId;
            iCouponInvoiceId = ToCopy.iCouponInvoiceId;
            iCouponItemId = ToCopy.iCouponItemId;
            iCouponRecievedBy = ToCopy.iCouponRecievedBy;
            iCreatedBy = ToCopy.iCreatedBy;
            iCurrency = ToCopy.iCurrency;
            iDebitType = ToCopy.iDebitType;
            iPackageId = ToCopy.iPackageId;
            iPriceCategory = ToCopy.iPriceCategory;
            iResLineId = ToCopy.iResLineId;
            iRoomId = ToCopy.iRoomId;
            iUpdateBy = ToCopy.iUpdateBy;
            iPackageParentLineId = ToCopy.iPackageParentLineId;
            iPrevLineId = ToCopy.iPrevLineId;
            iSubItemId = ToCopy.iSubItemId;
            sAdds = ToCopy.sAdds;
            sCouponNo = ToCopy.sCouponNo;
            sRemark = ToCopy.sRemark;
        }
    }
}
