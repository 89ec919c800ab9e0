/*
 * Lets an order record typed as bxOrders become an xOrders: the second constructor assigns
 * fifty-seven fields straight across, covering ids, status codes, money amounts, dates and remark
 * text. The copy is shallow and performs no checks or calculations, so the new object mirrors the
 * source in every listed field.
 */
namespace EZCommon.Cash_Interface
{
    public class xOrders : bxOrders
    {
        public xOrders()
        {
        }

        /// <summary>
        /// A null ToCopy raises NullReferenceException at the first assignment; base fields not
        /// named here keep their defaults.
        /// </summary>
        public xOrders(bxOrders ToCopy)
        {
            iItemId = ToCopy.iItemId;
            iOrderId = ToCopy.iOrderId;
            iLineType = ToCopy.iLineType;
            iStatus = ToCopy.iStatus;
            dtStart = ToCopy.dtStart;
            iNights = ToCopy.iNights;
            iRooms = ToCopy.iRooms;
            iActiveDays = ToCopy.iActiveDays;
            iClientId = ToCopy.iClientId;
            iPayClientId = ToCopy.iPayClientId;
            iCompanyId = ToCopy.iCompanyId;
            iContactId = ToCopy.iContactId;
            iAgentContact = ToCopy.iAgentContact;
            iAgentId = ToCopy.iAgentId;
            iAdvertiserId = ToCopy.iAdvertiserId;
            iBoardBase = ToCopy.iBoardBase;
            iClerkId = ToCopy.iClerkId;
            iCurrency = ToCopy.iCurrency;
            iMarketingLineId = ToCopy.iMarketingLineId;
            iOTH_HU = ToCopy.iOTH_HU;
            iPriceLevel = ToCopy.iPriceLevel;
            iResMode = ToCopy.iResMode;
            iRoomStatus = ToCopy.iRoomStatus;
            iSalesSegment = ToCopy.iSalesSegment;
            iSelfCustFld_0 = ToCopy.iSelfCustFld_0;
            iSelfCustFld_1 = ToCopy.iSelfCustFld_1;
            iSelfCustFld_2 = ToCopy.iSelfCustFld_2;
            iTariffType = ToCopy.iTariffType;
            iUpdateBy = ToCopy.iUpdateBy;
            iFlag = ToCopy.iFlag;
            bMonthly = ToCopy.bMonthly;
            bPriceWithNoVat = ToCopy.bPriceWithNoVat;
            bPaid = ToCopy.bPaid;
            // Money fields, the taxes and cVat are copied as stored; none is recomputed from
            // cPrice, iNights or cExchangeRate.
            cPrice = ToCopy.cPrice;
            cAdds = ToCopy.cAdds;
            cDiscount = ToCopy.cDiscount;
            cAgent = ToCopy.cAgent;
            cAgentFixed = ToCopy.cAgentFixed;
            cCommission = ToCopy.cCommission;
            cCPI = ToCopy.cCPI;
            cExchangeRate = ToCopy.cExchangeRate;
            cPropertyOwnerFixed = ToCopy.cPropertyOwnerFixed;
            cTax_0 = ToCopy.cTax_0;
            cTax_1 = ToCopy.cTax_1;
            cTax_2 = ToCopy.cTax_2;
            cVat = ToCopy.cVat;
            // dtCreated, dtUpdate and iUpdateBy keep the source's values instead of the current
            // time and user.
            dtCreated = ToCopy.dtCreated;
            dtUpdate = ToCopy.dtUpdate;
            sAdds = ToCopy.sAdds;
            sAgentOrderId = ToCopy.sAgentOrderId;
            // Text fields such as sCCard become shared string references, which neither object can
            // change in place because strings are immutable.
            sCCard = ToCopy.sCCard;
            sCheckInTime = ToCopy.sCheckInTime;
            sChnlInfoExt = ToCopy.sChnlInfoExt;
            sChnlRemark = ToCopy.sChnlRemark;
            sPrivateRemark = ToCopy.sPrivateRemark;
            sRemark = ToCopy.sRemark;
            sRemark2 = ToCopy.sRemark2;
        }
    }
}
