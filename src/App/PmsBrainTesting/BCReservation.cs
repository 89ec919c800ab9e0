/*
 * Loads a reservation from database DataSets into this object's fields and sub-item lines, and
 * renders the loaded reservation as an XML confirmation form. Fill_ResHeader copies the header row
 * into instance fields such as iItemId, bMonthly, iBoardBase and bPaid. Fill_ResLines turns each
 * line row into a CSubItem and makes further _DBInterface queries for its coupons, cleanings,
 * bills, monthly payments, night prices and meal plan. Fill_ResLines reads bMonthly and
 * iBoardBase, which Fill_ResHeader sets, so the header must be filled first for them to take
 * effect. xmlReservationForm refills through Fill only when the requested item, order or line type
 * differs from the loaded one, then appends settings, header and room elements to one XmlDocument.
 * SortAddsList and TranslateExtras work on extras lists before they are shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using EZCommon;
using EzModel.Data.Entity;

namespace GalvaRix
{
    public abstract partial class BCReservation
    {
        #region "Private"
        #region "Filling"
        /// <summary>
        /// Appends one CSubItem to lstSubItems for each row of the first table in ds, and appends
        /// its iResLineId to lstSIResLineId_Index in the same order, so position n in both lists
        /// refers to the same line. Returns false if any step throws; lines appended before the
        /// failing row stay in both lists. bWithRoomingListDetails and bWithCPaid decide whether
        /// the bStaff, iNoVat and cPaid columns are read, so datasets without those columns can be
        /// passed with the flags off.
        /// </summary>
        private bool Fill_ResLines(DataSet ds, ref ArrayList lstSIResLineId_Index, short iParentItemId, bool bWithRoomingListDetails, eInvoiceType_t eInvoiceType, bool bMnthlyPay_CoordinatePayments, bool bWithCPaid)
        {
            bool RetVal = true;
            try
            {
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    DataRow DrLine = ds.Tables[0].Rows[i];
                    CSubItem SubItem = new CSubItem();
                    SubItem.iItemId = this.iItemId;
                    SubItem.iSubItemId = Convert.ToInt32(DrLine["iSubItemId"]);
                    // A sub-item id of zero or below gets the placeholder name "Unknown", and its
                    // name columns are not read.
                    if (SubItem.iSubItemId > 0)
                    {
                        SubItem.sName = DrLine["sName"].ToString();
                        SubItem.sAltName = DrLine["sSubItemAltName"].ToString();
                    }
                    else
                    {
                        SubItem.sName = SubItem.sAltName = "Unknown";
                    }

                    SubItem.iRooms = 100;
                    SubItem.iMaxPersons = Convert.ToInt16(DrLine["iMaxPersons"]);
                    SubItem.iAdults = Convert.ToInt16(DrLine["iAdults"]);
                    SubItem.iChilds = Convert.ToInt16(DrLine["iChilds"]);
                    SubItem.iInfants = Convert.ToInt16(DrLine["iInfants"]);
                    SubItem.cPrice = Convert.ToDecimal(DrLine["cLinePrice"]);
                    SubItem.dtStart = Convert.ToDateTime(DrLine["dtStart"]);
                    SubItem.dtEnd = Convert.ToDateTime(DrLine["dtEnd"]);
                    SubItem.sCheckInTime = DrLine["sCheckInTime"].ToString();
                    SubItem.sCheckOutTime = DrLine["sCheckOutTime"].ToString();
                    SubItem.iPackageId = Convert.ToInt16(DrLine["iPackageId"]);

                    SubItem.eBoardBase = (eBoardBase_t)Convert.ToInt32(DrLine["iBoardBase"]);
                    // Keeps the lowest positive board base across all lines in the iBoardBase
                    // field, which Fill_ResHeader may already have set. A zero field takes the
                    // line's value as is. Example: field 3, then lines with 2 and 4 leave 2; a
                    // line with 0 never replaces a nonzero field.
                    if (iBoardBase == 0 || ((short)(int)SubItem.eBoardBase > 0 && iBoardBase > (short)(int)SubItem.eBoardBase))
                    {
                        iBoardBase = (short)(int)SubItem.eBoardBase;
                    }
                    SubItem.bBlock = Convert.ToBoolean(DrLine["bBlock"]);
                    // A missing column or a DBNull makes Convert throw; the catch turns that into
                    // a zero commission instead of failing the whole line.
                    try
                    {
                        SubItem.cMidaliaCommission = Convert.ToDecimal(DrLine["cMidaliaCommission"]);
                    }
                    catch
                    {
                        SubItem.cMidaliaCommission = 0;
                    }


                    SubItem.bPaid = Convert.ToBoolean(DrLine["bPaid"]);


                    if (bWithCPaid)
                    {
                        SubItem.cPaid = Convert.ToDecimal(DrLine["cPaid"]);
                    }

                    if (bWithRoomingListDetails)
                        SubItem.bStaff = Convert.ToBoolean(DrLine["bStaff"]);

                    // Marks the reservation as paid when any one line is paid; this loop never
                    // clears the flag.
                    if (SubItem.bPaid)
                        bPaid = true;
                    SubItem.iLineId = Convert.ToInt32(DrLine["iLineId"]);
                    SubItem.bCoupon = Convert.ToBoolean(DrLine["bCoupon"]);

                    // Bit 0x2 of the line's iFlag column marks a smoking room, e.g. iFlag 6
                    // (binary 110) gives true and iFlag 5 (binary 101) gives false.
                    SubItem.bSmoking = ((Convert.ToInt32(DrLine["iFlag"]) & 0x2) > 0);
                    // Coupons List יצירת 
                    DataSet dsCoupons = _DBInterface.dsReservationFormCoupons(iItemId, SubItem.iLineId);
                    // Clears the list before adding, so the line's coupon list holds only the rows
                    // from this query.
                    SubItem.lstCoupons.Clear();
                    // A null coupon DataSet is treated as having no coupons.
                    for (int j = 0; dsCoupons != null && j < dsCoupons.Tables[0].Rows.Count; j++)
                    {
                        CCoupon Coupon = new CCoupon();
                        Coupon.iReservationLineId = SubItem.iLineId;
                        Coupon.iLineId = Convert.ToInt16(dsCoupons.Tables[0].Rows[j]["iLineId"]);
                        Coupon.iCouponItemId = Convert.ToInt16(dsCoupons.Tables[0].Rows[j]["iCouponItemId"]);
                        // A coupon row with item id 0 is attributed to the parent item passed in
                        // by the caller.
                        if (Coupon.iCouponItemId == 0)
                        {
                            Coupon.iCouponItemId = iParentItemId;
                        }
                        Coupon.iCouponId = Convert.ToInt16(dsCoupons.Tables[0].Rows[j]["iCouponId"]);
                        Coupon.sCouponNo = dsCoupons.Tables[0].Rows[j]["sCouponNo"].ToString();
                        try
                        {
                            // The coupon value comes from the sValue2 column; a value that doesn't
                            // convert becomes 0.
                            Coupon.cValue = Convert.ToDecimal(dsCoupons.Tables[0].Rows[j]["sValue2"]);
                        }
                        catch
                        {
                            Coupon.cValue = 0;
                        }
                        SubItem.lstCoupons.Add(Coupon);
                    }

                    SubItem.iResLineId = Convert.ToInt16(DrLine["iResLineId"]);
                    SubItem.iRoomId = Convert.ToInt16(DrLine["iRoomId"]);
                    SubItem.iClientId = Convert.ToInt32(DrLine["iClientId"]);
                    // Only lines with an assigned client collect the joined client ids and take
                    // their VAT exemption from that client.
                    if (SubItem.iClientId > 0)
                    {

                        DataView dvJoin = _DBInterface.dvTblJoin_ByLeftId(SubItem.iItemId, eJoinType_t.RoomsListLineId_Clients, SubItem.iLineId);
                        for (int iL = 0; iL < dvJoin.Count; iL++)
                        {
                            SubItem.lstClientIds.Add(Convert.ToInt32(dvJoin[iL]["iRightId"]));
                        }

                        CClientLight Client = new CClientLight(SubItem.iItemId, _DBInterface);
                        Client.iClientId = SubItem.iClientId;
                        SubItem.eNoVat = (Client.bClientNoVat ? eNoVat_t.Yes : eNoVat_t.No);
                    }

                    // The line's own iNoVat column is a fallback, used only when the client step
                    // above left eNoVat at NotSet.
                    if (bWithRoomingListDetails && SubItem.eNoVat == eNoVat_t.NotSet)
                        SubItem.eNoVat = (eNoVat_t)Convert.ToInt32(DrLine["iNoVat"]);

                    SubItem.sRemark = DrLine["sRemark"].ToString();
                    SubItem.sOperationRemark = DrLine["sOperationRemark"].ToString();

                    // Missing or unconvertible unit price and discount become 0, so a bad value in
                    // one column doesn't abort the line.
                    try
                    {
                        SubItem.cUnitPrice = Convert.ToDecimal(DrLine["cUnitPrice"]);
                    }
                    catch
                    {
                        SubItem.cUnitPrice = 0;
                    }
                    try
                    {
                        SubItem.cDiscount = Convert.ToDecimal(DrLine["cDiscount"]);
                    }
                    catch
                    {
                        SubItem.cDiscount = 0;
                    }

                    SubItem.iRoomStatus = Convert.ToInt16(DrLine["iRoomStatus"]);


                    // Dorm and bed-management flags are read only for real sub-items; placeholder
                    // lines get false for both.
                    if (SubItem.iSubItemId > 0)
                    {
                        SubItem.bDorm = Convert.ToBoolean(DrLine["bDorm"]);
                        SubItem.bMngByBed = Convert.ToBoolean(DrLine["bMngByBed"]);
                    }
                    else
                        SubItem.bDorm = SubItem.bMngByBed = false;
                    // Cleanings List יצירת 
                    DataSet dsCleanings = _DBInterface.dsRoomCleanings(iItemId, iOrderId, SubItem.iRoomId, SubItem.iLineId);
                    // Each cleaning row of this room and line becomes a BCCleaningLine with line
                    // status 1 and the reservation's order id.
                    for (int j = 0; j < dsCleanings.Tables[0].Rows.Count; j++)
                    {
                        BCCleaningLine Cleaning = new BCCleaningLine();
                        Cleaning.iCleaningId = Convert.ToInt32(dsCleanings.Tables[0].Rows[j]["iCleaningId"]);
                        Cleaning.iCleanId = Convert.ToInt16(dsCleanings.Tables[0].Rows[j]["iCleanId"]);
                        Cleaning.iOrderId = iOrderId;
                        Cleaning.iRoomId = SubItem.iRoomId;
                        Cleaning.iTimingType = Convert.ToInt32(dsCleanings.Tables[0].Rows[j]["iTimingType"]);
                        Cleaning.iTimingTypeValue = Convert.ToInt32(dsCleanings.Tables[0].Rows[j]["iTimingTypeValue"]);
                        Cleaning.dtDate = Convert.ToDateTime(dsCleanings.Tables[0].Rows[j]["dtDate"]);
                        Cleaning.iLineStatus = 1;
                        SubItem.lstCleanings.Add(Cleaning);
                    }
                    // Bills List יצירת 
                    DataSet dsBills = _DBInterface.dsOrderBills(iItemId, iOrderId, SubItem.iRoomId);
                    // Bills are queried by order and room, not by line, so lines that share a room
                    // get the same bills. Each bill's amount comes from the cOnHotel column.
                    for (int j = 0; j < dsBills.Tables[0].Rows.Count; j++)
                    {
                        BCOrderBillLine Bill = new BCOrderBillLine();
                        Bill.iLineId = Convert.ToInt32(dsBills.Tables[0].Rows[j]["iLineId"]);
                        Bill.iBillId = Convert.ToInt16(dsBills.Tables[0].Rows[j]["iBillId"]);
                        Bill.iOrderId = iOrderId;
                        Bill.iRoomId = SubItem.iRoomId;
                        Bill.iWhoPays = Convert.ToInt16(dsBills.Tables[0].Rows[j]["iWhoPays"]);
                        Bill.cAmount = Convert.ToDecimal(dsBills.Tables[0].Rows[j]["cOnHotel"]);
                        Bill.iLineStatus = 1;
                        SubItem.lstBills.Add(Bill);
                    }
                    // MonthlyPayments List יצירת 
                    if (bMonthly)
                    {
                        // Monthly payment lines are loaded only when Fill_ResHeader set bMonthly;
                        // a null DataSet adds none.
                        DataSet dsMonthlyPayments = _DBInterface.dsRoomMonthlyPayments(this.iItemId, SubItem.iLineId, eInvoiceType);
                        for (int j1 = 0; dsMonthlyPayments != null && j1 < dsMonthlyPayments.Tables[0].Rows.Count; j1++)
                        {
                            CResMonthlyPaymentLine MonthlyPayment = new CResMonthlyPaymentLine();
                            MonthlyPayment.iPaymentIndex = Convert.ToInt32(dsMonthlyPayments.Tables[0].Rows[j1]["iPaymentIndex"]);

                            string sAmount = dsMonthlyPayments.Tables[0].Rows[j1]["sValue"].ToString();


                            // Finds the current culture's decimal separator: 17/2 is 8.5, its "N2"
                            // text is "8.50" or "8,50", and the character at index 1 is the
                            // separator.
                            decimal temp = Convert.ToDecimal(17) / Convert.ToDecimal(2);
                            string str_17_2 = temp.ToString("N2").Substring(1, 1);
                            // The stored amount uses '.', and Convert.ToDecimal parses with the
                            // current culture, so the point is swapped first; e.g. "1250.75"
                            // becomes "1250,75" under a comma culture. If the text still fails to
                            // parse, cAmount keeps its default.
                            sAmount = sAmount.Replace(".", str_17_2);

                            try
                            {

                                MonthlyPayment.cAmount = Convert.ToDecimal(sAmount);
                            }
                            catch { }

                            decimal cPaid_ByClient = 0;
                            try
                            {
                                cPaid_ByClient = Convert.ToDecimal(dsMonthlyPayments.Tables[0].Rows[j1]["cPaid_ByClient"]);
                            }
                            catch { }
                            // A positive client-paid amount takes precedence: the invoice column
                            // is not read, and the invoice key is set to a fixed nonzero value.
                            if (cPaid_ByClient > 0)
                            {
                                MonthlyPayment.cPaid_ByClient = cPaid_ByClient;
                                MonthlyPayment.iInvoiceInternalKey = 999999999;
                            }
                            else
                            {
                                if (!dsMonthlyPayments.Tables[0].Rows[j1].IsNull("iInvoiceId"))
                                {
                                    MonthlyPayment.iInvoiceInternalKey = Convert.ToInt32(dsMonthlyPayments.Tables[0].Rows[j1]["iInvoiceId"]);
                                }

                                // A line with a positive invoice key counts as paid in full, so
                                // its paid amount equals its amount.
                                if (MonthlyPayment.iInvoiceInternalKey > 0)
                                {
                                    MonthlyPayment.cPaid_ByClient = MonthlyPayment.cAmount;
                                }
                            }

                            // Payment n falls n months after the line start; index 0 is the start
                            // date itself.
                            MonthlyPayment.dtDate = SubItem.dtStart.AddMonths(MonthlyPayment.iPaymentIndex);
                            if (bMnthlyPay_CoordinatePayments && MonthlyPayment.iPaymentIndex > 0)
                            {
                                // When coordinated payments are on, every payment after the first
                                // moves back to day 1 of its month. Example: start on the 15th
                                // with index 2 gives the 15th two months later, then AddDays(-15 +
                                // 1) gives the 1st.
                                MonthlyPayment.dtDate = MonthlyPayment.dtDate.AddDays(-1 * MonthlyPayment.dtDate.Day + 1);
                            }
                            SubItem.lstMonthlyPayments.Add(MonthlyPayment);
                        }
                    }
                    // NightPrice List יצירת 
                    DataView dvNightPrice = _DBInterface.dvResNightPrice(this.iItemId, SubItem.iLineId);
                    for (int iNP = 0; iNP < dvNightPrice.Count; iNP++)
                    {
                        CResNightPrice item = new CResNightPrice();
                        item.iItemId = Convert.ToInt16(dvNightPrice[iNP]["iItemId"]);
                        item.iReservationsLineId = Convert.ToInt32(dvNightPrice[iNP]["iReservationsLineId"]);
                        item.iIndex = Convert.ToInt16(dvNightPrice[iNP]["iNightIndex"]);
                        item.iAdults = Convert.ToInt16(dvNightPrice[iNP]["iAdults"]);
                        item.iChilds = Convert.ToInt16(dvNightPrice[iNP]["iChilds"]);
                        item.iInfants = Convert.ToInt16(dvNightPrice[iNP]["iInfants"]);
                        try
                        {
                            // A board base that doesn't convert becomes Unlike instead of failing
                            // the line.
                            item.eBoardBase = (eBoardBase_t)Convert.ToInt32(dvNightPrice[iNP]["iBoardBase"]);
                        }
                        catch
                        {
                            item.eBoardBase = eBoardBase_t.Unlike;
                        }
                        item.cPrice = Convert.ToDecimal(dvNightPrice[iNP]["cPrice"]);

                        // The list is created on the first night-price row, so a line with no rows
                        // keeps the ResNightPriceList it was constructed with.
                        if (SubItem.ResNightPriceList == null)
                        {
                            SubItem.ResNightPriceList = new CResNightPriceList(_DBInterface);
                            SubItem.ResNightPriceList.lst = new ArrayList();
                        }
                        try
                        {
                            // A missing channel-rate column gives an empty string.
                            item.sChnlRate = dvNightPrice[iNP]["sChnlRate"].ToString();
                        }
                        catch
                        {
                            item.sChnlRate = "";
                        }

                        SubItem.ResNightPriceList.lst.Add(item);
                    }

                    // רשימת סודות הארוחות יצירת 
                    DataSet dsMealsPlan = _DBInterface.dsRoomMealsPlan(iItemId, SubItem.iLineId);
                    for (int i2 = 0; i2 < dsMealsPlan.Tables[0].Rows.Count; i2++)
                    {
                        CMealPlanLine item = new CMealPlanLine();
                        item.iItemId = Convert.ToInt16(dsMealsPlan.Tables[0].Rows[i2]["iItemId"]);
                        item.iReservationsLineId = Convert.ToInt32(dsMealsPlan.Tables[0].Rows[i2]["iReservationsLineId"]);
                        item.iIndex = Convert.ToInt16(dsMealsPlan.Tables[0].Rows[i2]["iIndex"]);
                        item.iMeals = Convert.ToInt16(dsMealsPlan.Tables[0].Rows[i2]["iMeals"]);

                        // As with night prices, the meal plan list is created only when the line
                        // has at least one meal-plan row.
                        if (SubItem.MealsPlan == null)
                        {
                            SubItem.MealsPlan = new CMealsPlan(_DBInterface);
                            SubItem.MealsPlan.lst = new ArrayList();
                        }

                        // Pads with lines whose index equals their list position until the count
                        // reaches i2, so row i2 is added at position i2.
                        while (i2 > SubItem.MealsPlan.lst.Count)
                        {
                            CMealPlanLine item_2 = new CMealPlanLine();
                            item_2.iItemId = Convert.ToInt16(dsMealsPlan.Tables[0].Rows[i2]["iItemId"]);
                            item_2.iReservationsLineId = Convert.ToInt32(dsMealsPlan.Tables[0].Rows[i2]["iReservationsLineId"]);
                            item_2.iIndex = Convert.ToInt16(SubItem.MealsPlan.lst.Count);
                            SubItem.MealsPlan.lst.Add(item_2);
                        }

                        SubItem.MealsPlan.lst.Add(item);
                    }

                    // SubItems List הוספת 
                    if (lstSubItems == null) lstSubItems = new List<CSubItem>();
                    lstSubItems.Add(SubItem);
                    lstSIResLineId_Index.Add(SubItem.iResLineId);
                }
            }
            catch
            {
                RetVal = false;
            }
            return RetVal;
        }
        /// <summary>
        /// Returns true without reading ds.
        /// </summary>
        private bool Fill_ResLines_GroupBy(DataSet ds)
        {
            return true;
        }
        /// <summary>
        /// Returns true without reading ds.
        /// </summary>
        private bool Fill_ResExtras(DataSet ds)
        {
            return true;
        }
        /// <summary>
        /// Copies the first row of ds into this object's header fields and sets bCycleRes to
        /// whether the reservation has active days. Most fields are read in their own try block, so
        /// a missing column or a DBNull leaves that field at its previous value. Returns false when
        /// the table has no row, when iItemId, the client id or dtStart can't be read, or when the
        /// channel info column is missing or can't be parsed.
        /// </summary>
        private bool Fill_ResHeader(DataSet ds, ref bool bCycleRes)
        {
            DataRow DrHeader;
            bool RetVal = true;
            try
            {
                DrHeader = ds.Tables[0].Rows[0];
                iItemId = Convert.ToInt16(DrHeader["iItemId"]);

                try
                {
                    // Falls back to the iItemClientId column when iClientId is missing or null; if
                    // both fail, the outer catch returns false.
                    iClientId = Convert.ToInt32(DrHeader["iClientId"]);
                }
                catch
                {
                    iClientId = Convert.ToInt32(DrHeader["iItemClientId"]);
                }
                try
                {
                    iContactId = Convert.ToInt32(DrHeader["iContactId"]);
                }
                catch { }

                // dtStart has no try of its own, so a missing start date fails the whole header.
                DateTime dt_date = Convert.ToDateTime(DrHeader["dtStart"]);
                var Date = new CDateTime();
                Date.SetDate(dt_date);
                sDate = Date.sDate;
                try
                {
                    dtCreated = Convert.ToDateTime(DrHeader["dtCreated"]);
                }
                catch { }
                try
                {
                    dtUpdate = Convert.ToDateTime(DrHeader["dtUpdate"]);
                }
                catch { }
                try
                {
                    cPrice = Convert.ToDecimal(DrHeader["cPrice"]);
                }
                catch { }
                try
                {
                    cVat = Convert.ToDecimal(DrHeader["cVat"]);
                }
                catch { }
                try
                {
                    cTax_0 = Convert.ToDecimal(DrHeader["cTax_0"]);
                }
                catch { }
                try
                {
                    cTax_1 = Convert.ToDecimal(DrHeader["cTax_1"]);
                }
                catch { }
                try
                {
                    cTax_2 = Convert.ToDecimal(DrHeader["cTax_2"]);
                }
                catch { }
                try
                {
                    cCommission = Convert.ToDecimal(DrHeader["cCommission"]);
                }
                catch { }
                try
                {
                    cDiscount = Convert.ToDecimal(DrHeader["cDiscount"]);
                }
                catch { }
                try
                {
                    cPaid = Convert.ToDecimal(DrHeader["cPaid"]);
                }
                catch { }
                try
                {
                    sRemark = DrHeader["sRemark"].ToString();
                }
                catch { }
                try
                {
                    sRemark2 = DrHeader["sRemark2"].ToString();
                }
                catch { }
                try
                {
                    sCCard = DrHeader["sCCard"].ToString();
                }
                catch { }
                try
                {
                    sPrivateRemark = DrHeader["sPrivateRemark"].ToString();
                }
                catch { }
                try
                {
                    sChnlRemark = DrHeader["sChnlRemark"].ToString();
                }
                catch { }
                try
                {
                    iPriceLevel = Convert.ToInt16(DrHeader["iPriceLevel"]);
                }
                catch { }
                // A stored price level of 255 is mapped to -1.
                if (iPriceLevel == 255) iPriceLevel = -1;

                try
                {
                    iAgentId = Convert.ToInt16(DrHeader["iAgentId"]);
                }
                catch { }
                try
                {
                    cAgent = Convert.ToDecimal(DrHeader["cAgent"]);
                }
                catch { }
                try
                {
                    iStatus = Convert.ToInt16(DrHeader["iStatus"]);
                }
                catch { }
                try
                {
                    iCompanyId = Convert.ToInt32(DrHeader["iCompanyId"]);
                }
                catch { }
                try
                {
                    sCheckinTime = DrHeader["sCheckinTime"].ToString();
                }
                catch { }
                int ResMode = 0;
                try
                {
                    ResMode = Convert.ToInt32(DrHeader["iResMode"]);
                }
                catch { }

                try
                {
                    eOTH_HU = (eOthHu_t)Convert.ToInt16(DrHeader["iOTH_HU"]);
                }
                catch { }
                try
                {
                    eTariffType = (eTariffType_t)Convert.ToInt16(DrHeader["iTariffType"]);
                }
                catch { }
                try
                {
                    // bMonthly comes from the tariff read above; the switch below changes it only
                    // for the Airbnb monthly mode.
                    bMonthly = eTariffType == eTariffType_t.eMonthlyRent;
                }
                catch { }
                // Normalizes the stored mode. Standard, Monthly and Flight are kept as they are.
                // Every other value, including a mode missing from the row (which reads as 0 only
                // if iResMode has no value), is mapped to Monthly, and some values also set a
                // tariff or channel flag.
                switch (ResMode)
                {
                    case (int)FormResMode_t.Standard: //0
                    case (int)FormResMode_t.Monthly:  //1
                    case (int)FormResMode_t.Flight: //7
                        eResMode = (FormResMode_t)ResMode;
                        break;

                    // Mode value 4 sets a quarterly tariff. bMonthly was already computed from the
                    // stored tariff, so it is not updated here.
                    case 4:
                        {
                            eTariffType = eTariffType_t.eQuarterlyRent;
                            eResMode = FormResMode_t.Monthly;
                            break;
                        }
                    case (int)FormResMode_t.ChannelManagerOTH:
                        {
                            eOTH_HU = eOthHu_t.eOTH;
                            eResMode = FormResMode_t.Monthly;
                            break;
                        }
                    case (int)FormResMode_t.ChannelManagerHU:
                        {
                            eOTH_HU = eOthHu_t.eHU;
                            eResMode = FormResMode_t.Monthly;
                            break;
                        }
                    case (int)FormResMode_t.MonthyAirbnb:
                        {
                            eTariffType = eTariffType_t.eMonthlyRent;
                            bMonthly = true;
                            eResMode = FormResMode_t.Monthly;
                            break;
                        }
                    default:
                        eResMode = FormResMode_t.Monthly;
                        break;
                }

                try
                {
                    iCurrency = Convert.ToInt16(DrHeader["iCurrency"]);
                }
                catch { }
                try
                {
                    cExchangeRate = Convert.ToDecimal(DrHeader["cExchangeRate"]);
                }
                catch { }
                try
                {
                    iPayClientId = Convert.ToInt32(DrHeader["iPayClientId"]);
                }
                catch { }

                try
                {
                    bPriceWithNoVat = (Convert.ToInt16(DrHeader["bPriceWithNoVat"]) == 1);
                }
                catch { }

                try
                {
                    iClerkId = Convert.ToInt16(DrHeader["iClerkId"]);
                }
                catch { }
                try
                {
                    iAdvertiserId = Convert.ToInt16(DrHeader["iAdvertiserId"]);
                }
                catch { }
                try
                {
                    sAgentOrderId = DrHeader["sAgentOrderId"].ToString();
                }
                catch { }
                try
                {
                    iAgentContact = Convert.ToInt32(DrHeader["iAgentContact"]);
                }
                catch { }

                try
                {
                    iActiveDays = Convert.ToInt32(DrHeader["iActiveDays"]);
                }
                catch { }
                // A positive iActiveDays marks a cycle reservation for the caller through the ref
                // parameter.
                bCycleRes = (iActiveDays > 0);
                try
                {
                    iMarketingLineId = Convert.ToInt16(DrHeader["iMarketingLineId"]);
                }
                catch { }

                try { iSelfCustFld_0 = Convert.ToInt16(DrHeader["iSelfCustFld_0"]); }
                catch { }
                try { iSelfCustFld_1 = Convert.ToInt16(DrHeader["iSelfCustFld_1"]); }
                catch { }
                try { iSelfCustFld_2 = Convert.ToInt16(DrHeader["iSelfCustFld_2"]); }
                catch { }
                try { iSalesSegment = Convert.ToInt16(DrHeader["iSalesSegment"]); }
                catch { }
                try { iBoardBase = Convert.ToInt16(DrHeader["iBoardBase"]); }
                catch { }

                try { cPropertyOwnerFixed = Convert.ToDecimal(DrHeader["cPropertyOwnerFixed"]); }
                catch { }
                try { cAgentFixed = Convert.ToDecimal(DrHeader["cAgentFixed"]); }
                catch { }



                try
                {
                    iCallCntr_ItemId = Convert.ToInt16(DrHeader["iCallCntr_ItemId"]);
                }
                catch { }
                try
                {
                    iCallCntr_ClientId = Convert.ToInt32(DrHeader["iCallCntr_ClientId"]);
                }
                catch { }
                try
                {
                    iCallCntr_ClerkId = Convert.ToInt16(DrHeader["iCallCntr_ClerkId"]);
                }
                catch { }


                try { cCPI = Convert.ToDecimal(DrHeader["cCPI"]); }
                catch { }

                // Only when the status is 0 is the row's updater id stored as the cancel clerk.
                if (iStatus == 0)
                {
                    try
                    {
                        iCancelClerkId = Convert.ToInt16(DrHeader["iUpdateBy"]);
                    }
                    catch { }
                }

                int iFlag = 0;
                try
                {
                    iFlag = Convert.ToInt32(DrHeader["iFlag"]);
                }
                catch { }
                // All header flag bits are wrapped in ExtFlags; a missing iFlag column gives an
                // empty flag set.
                Flags = new ExtFlags(iFlag);

                try
                {
                    sGroupName = Convert.ToString(DrHeader["sAdds"]);
                }
                catch { }
                try
                {
                    iCompanyId = Convert.ToInt32(DrHeader["iCompanyId"]);
                }
                catch { }
                try
                {
                    bPaid = Convert.ToBoolean(DrHeader["bPaid"]);
                }
                catch { }

                ChannelInfoExtension channelInfo = new ChannelInfoExtension();
                // This column is read outside any inner try, so a header row without sChnlInfoExt
                // fails the whole method.
                if (!string.IsNullOrEmpty(DrHeader["sChnlInfoExt"].ToString()))
                {

                    EzSerializer<EzModel.Data.Entity.ChannelInfoExtension.Conainter> xml = new EzSerializer<EzModel.Data.Entity.ChannelInfoExtension.Conainter>();
                    channelInfo.Container = xml.Deserialize(DrHeader["sChnlInfoExt"].ToString()) as EzModel.Data.Entity.ChannelInfoExtension.Conainter;
                    // With a Creation value, received takes Creation and last update takes
                    // TimeStamp; without one, received takes TimeStamp and dtLastUpdate is left as
                    // it was. A text that DateTime.Parse rejects makes the method return false.
                    if (!string.IsNullOrEmpty(channelInfo.Creation))
                    {
                        dtReceived = DateTime.Parse(channelInfo.Creation);
                        dtLastUpdate = DateTime.Parse(channelInfo.TimeStamp);
                    }
                    else
                    {
                        dtReceived = DateTime.Parse(channelInfo.TimeStamp);
                    }
                }

            }
            catch
            {
                RetVal = false;
            }
            return RetVal;
        }
        /// <summary>
        /// Reorders extras so that each package header is directly followed by its package lines.
        /// Non-package items and headers keep their relative order. Package lines whose parent
        /// header isn't in the list are detached (package and parent ids set to 0) and moved to the
        /// end. Example: [A, L1→5, H(5), L2→9] becomes [A, H, L1, L2 detached]. A list without any
        /// header is left untouched. The ref parameter is replaced by a new list only after sorting
        /// completes; if an exception is thrown before then, the caller's list is kept.
        /// </summary>
        public void SortAddsList(ref List<CAdd> lstAdds)
        {
            bool bPackageFound = false;
            List<int> lstPackageIDs = new List<int>();
            try
            {
                if (lstAdds != null && lstAdds.Count > 0)
                {
                    CAdd item;
                    //main loop, Check package
                    for (int i = 0; !bPackageFound && i < lstAdds.Count; i++)
                    {
                        item = lstAdds[i];
                        if (item.bIsPackageHeader)
                            bPackageFound = true;
                    }

                    if (bPackageFound)
                    {
                        //Main loop
                        ArrayList lstIndex = new ArrayList();
                        for (int i = 0; i < lstAdds.Count; i++)
                        {
                            item = lstAdds[i];//non package
                            // Non-package items keep their original position relative to the
                            // headers.
                            if (!item.bIsPackageHeader && !item.bIsPackageLine)
                            {
                                lstIndex.Add(i);
                                continue;
                            }

                            if (item.bIsPackageHeader)
                            {//package
                                lstIndex.Add(i);
                                CAdd itemLine;
                                for (int j = 0; j < lstAdds.Count; j++)
                                {
                                    itemLine = lstAdds[j];
                                    // Matches lines to a header by the header's iLineId, scanning
                                    // the whole list, so a line placed before its header still
                                    // follows it in the result.
                                    if (itemLine.bIsPackageLine && itemLine.iPackageParentLineId == item.iLineId)
                                    {
                                        lstIndex.Add(j);
                                    }
                                }
                                lstPackageIDs.Add(item.iLineId);
                            }
                        }
                        //package line without header
                        for (int i = 0; i < lstAdds.Count; i++)
                        {
                            item = lstAdds[i];//non package
                            // Package lines whose parent id matches no header collected above are
                            // reset and appended at the end.
                            if (item.bIsPackageLine && !lstPackageIDs.Contains(item.iPackageParentLineId))
                            {
                                item.iPackageId = 0;
                                item.iPackageParentLineId = 0;
                                lstIndex.Add(i);
                            }
                        }

                        List<CAdd> lstSorted = new List<CAdd>();
                        for (int i = 0; i < lstIndex.Count; i++)
                        {
                            int index = Convert.ToInt32(lstIndex[i]);
                            item = lstAdds[index];
                            lstSorted.Add(item);
                        }
                        lstAdds = lstSorted;
                    }
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Builds the XML confirmation form for an order and returns its OuterXml, or "" if an
        /// exception escapes the outer block. The cached reservation is refilled only when the
        /// item, order or line type differs from the loaded one. A positive iReservationLineId
        /// marks a single-room form and makes the first line's client decide the language. Failures
        /// inside ResHeader and ResLines_ByRoom are swallowed, so the returned XML may be missing
        /// those parts.
        /// </summary>
        public string xmlReservationForm(short iItemId, int iOrderId, eOrderLineType_t eLineType, int iReservationLineId, bool bShowPaid, eResFormType_t eResFormType)
        {
            bool RetVal = true;
            try
            {
                CWhoAmI WhoAmI = _DBInterface.WhoAmI(iItemId);
                short iLang = 0;
                DataSet dsViewRes_ClientCategory = null;

                bool bMnthlyPay_CoordinatePayments = true;
                // Coordinated monthly payments are on unless the item parameter is exactly "0".
                if (_DBInterface.GetParam(iItemId, "MnthlyPay_CoordinatePayments") == "0")
                {
                    bMnthlyPay_CoordinatePayments = false;
                }


                if (iItemId != this.iItemId || iOrderId != this.iOrderId || eLineType != this.eLineType)
                {
                    // A new load reads with language 0 and passes the coordination setting
                    // through, so monthly payment dates are built with it.
                    RetVal = Fill(WhoAmI.iClientsItemId, iItemId, eLineType, iOrderId, iLang, ref dsViewRes_ClientCategory, bMnthlyPay_CoordinatePayments, iReservationLineId, eResFill_t.DataRead);
                }

                if (RetVal)
                {
                    RetVal = OverLoad_Extras_On_Rooms();
                }

                if (String.IsNullOrEmpty(sCCard))
                {
                    // Loads the card text only when the header left sCCard empty.
                    RetVal = GetCCard();
                }

                short iLinkedItemBranchId = 0;
                try
                {
                    // Looks up the branch of the first line's sub-item. Without lines, or with a
                    // failed lookup, the branch stays 0.
                    CSubItem SI = this.lstSubItems[0];
                    iLinkedItemBranchId = Convert.ToInt16(_DBInterface.dsSubItems(iItemId, SI.iSubItemId).Tables[0].Rows[0]["iItemBranchId"]);
                }
                catch { }

                ResConfirmationParams resConfirmationParams = new ResConfirmationParams();
                resConfirmationParams.Fill(_DBInterface, iItemId, iLinkedItemBranchId);

                int iClientIdForLang = iClientId;
                try
                {
                    // For a single-room form, the first line's client replaces the reservation
                    // client when that line has a client id.
                    if (iReservationLineId > 0 && this.lstSubItems != null && this.lstSubItems.Count > 0 && this.lstSubItems[0].iClientId > 0)
                    {
                        iClientIdForLang = this.lstSubItems[0].iClientId;
                    }
                }
                catch { }
                var Client = new CClient();
                Client.Fill(_DBInterface, WhoAmI.iClientsItemId, iClientIdForLang);
                // iLang is 0 here, so extras are translated whenever the client's language is not
                // 0.
                if (iLang != Client.iLang)
                {
                    TranslateExtras();
                }
                XmlDocument doc = new XmlDocument();
                XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", "utf-8", null);

                XmlElement ItemName, ElName2;

                XmlElement root = doc.CreateElement("root");
                doc.AppendChild(root);

                string sResFormFontSize = _DBInterface.GetParam(iItemId, "ResFormFontSize");
                ItemName = doc.CreateElement("ResFormFontSize");
                XmlText xmlTxtFontSize = doc.CreateTextNode(sResFormFontSize);
                ItemName.AppendChild(xmlTxtFontSize);
                root.AppendChild(ItemName);


                // The confirmation settings write their own elements using the client's language
                // and the branch.
                resConfirmationParams.Xml(ref doc, ref root, Client.iLang, iLinkedItemBranchId);

                ItemName = doc.CreateElement("bOneRoomOnly");
                var xmlTxt1 = doc.CreateTextNode(iReservationLineId > 0 ? "1" : "0");
                ItemName.AppendChild(xmlTxt1);
                root.AppendChild(ItemName);

                ItemName = doc.CreateElement("iLineType");
                var xmlTxt = doc.CreateTextNode(((int)eLineType).ToString());
                ItemName.AppendChild(xmlTxt);
                root.AppendChild(ItemName);

                // Extended signature is on when it is enabled globally, or when the bit for the
                // sales segment is set in the by-segment mask. Example: segment 3 gives 2^3 = 8,
                // and mask 10 (binary 1010) & 8 = 8, so "1".
                var bIsExtendedSignature = resConfirmationParams.bExtendedSignature || (Convert.ToInt32(Math.Pow(2, iSalesSegment)) & resConfirmationParams.iExtendedSignature_BySalesSegment) > 0;
                ItemName = doc.CreateElement("bExtendedSignature");
                var xmlTxtbExtendedSignature = doc.CreateTextNode(bIsExtendedSignature ? "1" : "0");
                ItemName.AppendChild(xmlTxtbExtendedSignature);
                root.AppendChild(ItemName);

                ItemName = doc.CreateElement("isAltReservationForm_Len");
                // The length and text of the alternate form come from variant _0 for language 0
                // and from _1 for any other language.
                var xmlTxt3 = doc.CreateTextNode(Client.iLang == 0 ? resConfirmationParams.sAltReservationForm_0.Length.ToString() : resConfirmationParams.sAltReservationForm_1.Length.ToString());
                ItemName.AppendChild(xmlTxt3);
                root.AppendChild(ItemName);
                ItemName = doc.CreateElement("sAltReservationForm");
                var xmlTxt4 = doc.CreateTextNode(Client.iLang == 0 ? resConfirmationParams.sAltReservationForm_0 : resConfirmationParams.sAltReservationForm_1);
                ItemName.AppendChild(xmlTxt4);
                root.AppendChild(ItemName);

                ItemName = doc.CreateElement("bIsAgent");
                var xmlTxt2 = doc.CreateTextNode(iAgentId > 0 ? "1" : "0");
                ItemName.AppendChild(xmlTxt2);
                root.AppendChild(ItemName);

                ItemName = doc.CreateElement("bHasHeaderClr");
                // bHasHeaderClr is "1" only when a header background value is configured; HBK and
                // HFC carry the raw values either way.
                var xmlTxt5 = doc.CreateTextNode(resConfirmationParams.sHeader_BK.Length > 0 ? "1" : "0");
                ItemName.AppendChild(xmlTxt5);
                root.AppendChild(ItemName);
                ItemName = doc.CreateElement("HBK");
                var xmlTxt6 = doc.CreateTextNode(resConfirmationParams.sHeader_BK);
                ItemName.AppendChild(xmlTxt6);
                root.AppendChild(ItemName);
                ItemName = doc.CreateElement("HFC");
                var xmlTxt7 = doc.CreateTextNode(resConfirmationParams.sHeader_FC);
                ItemName.AppendChild(xmlTxt7);
                root.AppendChild(ItemName);

                ItemName = doc.CreateElement("bHasDiscount");
                var xmlTxtDisc = doc.CreateTextNode(HasDiscount() ? "1" : "0");
                ItemName.AppendChild(xmlTxtDisc);
                root.AppendChild(ItemName);

                // bForGuest is written only for guest forms; for other form types the element is
                // absent rather than "0".
                if (eResFormType == eResFormType_t.eHotelForGuest || eResFormType == eResFormType_t.eAgentForGuest)
                {
                    ItemName = doc.CreateElement("bForGuest");
                    xmlTxtDisc = doc.CreateTextNode("1");
                    ItemName.AppendChild(xmlTxtDisc);
                    root.AppendChild(ItemName);
                }


                // Header and room elements go under one Order element that is appended to root.
                ElName2 = doc.CreateElement("Order");
                root.AppendChild(ElName2);
                try
                {
                    RetVal = ResHeader(ref doc, ref ElName2, WhoAmI, iLinkedItemBranchId, Client.iLang, this, iReservationLineId, resConfirmationParams, eResFormType);
                }
                catch
                {
                }
                try
                {
                    RetVal = ResLines_ByRoom(ref doc, ref ElName2, WhoAmI, (eLang_t)Client.iLang, this, iReservationLineId, resConfirmationParams, bShowPaid, eResFormType);
                }
                catch (Exception)
                {
                }

                return doc.OuterXml;
            }
            catch (Exception)
            {
                RetVal = false;
            }
            return "";
        }
        #endregion
        #endregion
        #region "Public"
        #region "Public Subs & Functions"
        /// <summary>
        /// Replaces each extra's description with its sDesc_1 text, for both line-level and
        /// reservation-level extras. An empty text or a failed lookup for one extra keeps its
        /// current description and doesn't stop the rest.
        /// </summary>
        private void TranslateExtras()
        {
            try
            {
                if (this.lstSubItems != null)
                {
                    foreach (var subItem in this.lstSubItems)
                    {
                        if (subItem.lstAdds != null)
                        {
                            foreach (var adds in subItem.lstAdds)
                            {
                                try
                                {
                                    var extra = this._DBInterface.dsExtraInfo(adds.iItemId, adds.iExtraId);
                                    var sDesc = extra.Tables[0].Rows[0]["sDesc_1"].ToString();
                                    if (!String.IsNullOrEmpty(sDesc))
                                    {
                                        adds.sDesc = sDesc;
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
                // Reservation-level extras are handled the same way as the line-level ones above.
                if (lstAdds != null)
                {
                    foreach (var adds in lstAdds)
                    {
                        try
                        {
                            var extra = this._DBInterface.dsExtraInfo(adds.iItemId, adds.iExtraId);
                            var sDesc = extra.Tables[0].Rows[0]["sDesc_1"].ToString();
                            if (!String.IsNullOrEmpty(sDesc))
                            {
                                adds.sDesc = sDesc;
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }
        #endregion
        #endregion
    }
}
