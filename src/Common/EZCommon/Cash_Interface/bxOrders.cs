using System;

namespace EZCommon.Cash_Interface
{
    /// <summary>
    /// Data record for one order line, keyed by item, order id and line type, as returned by
    /// BCCash_Orders. It holds stay counts and the client, payer, company, contact and agent ids.
    /// It also holds decimal amounts for price, tax, VAT, commission and exchange rate, along with
    /// status and mode codes and remark and channel text.
    /// </summary>
    public class bxOrders
    {
        public Int16 iItemId;
        public Int32 iOrderId;
        public Int16 iLineType;
        public Int16 iStatus;
        public DateTime dtStart;
        /// <summary>
        /// No end date is stored; the stay is given by dtStart together with iNights.
        /// </summary>
        public Int16 iNights;
        public Int16 iRooms;
        public Int16 iActiveDays;
        public Int32 iClientId;
        public Int32 iPayClientId;
        public Int32 iCompanyId;
        public Int32 iContactId;
        public Int32 iAgentContact;
        public Int16 iAgentId;
        public Int16 iAdvertiserId;
        public Int16 iBoardBase;
        public Int16 iClerkId;
        public Int16 iCurrency;
        public Int16 iMarketingLineId;
        public Int16 iOTH_HU;
        public Int16 iPriceLevel;
        public Int16 iResMode;
        public Int16 iRoomStatus;
        public Int16 iSalesSegment;
        public Int16 iSelfCustFld_0;
        public Int16 iSelfCustFld_1;
        public Int16 iSelfCustFld_2;
        public Int16 iTariffType;
        public Int16 iUpdateBy;
        public Int32 iFlag;
        public bool bMonthly;
        public bool bPriceWithNoVat;
        public bool bPaid;
        public decimal cPrice;
        public decimal cAdds;
        public decimal cDiscount;
        public decimal cAgent;
        public decimal cAgentFixed;
        public decimal cCommission;
        public decimal cCPI;
        public decimal cExchangeRate;
        public decimal cPropertyOwnerFixed;
        /// <summary>
        /// The three tax amounts are separate fields numbered 0 to 2, as are the three self custom
        /// fields.
        /// </summary>
        public decimal cTax_0;
        public decimal cTax_1;
        public decimal cTax_2;
        public decimal cVat;
        public DateTime dtCreated;
        public DateTime dtUpdate;
        public string sAdds;
        public string sAgentOrderId;
        public string sCCard;
        public string sCheckInTime;
        public string sChnlInfoExt;
        public string sChnlRemark;
        public string sPrivateRemark;
        public string sRemark;
        public string sRemark2;
    }
}
