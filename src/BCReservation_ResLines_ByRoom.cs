/*
 * Builds the room-by-room part of a reservation confirmation or invoice as XML elements under
 * OrderNode, and returns false if any step throws. It first reads settings (client currency, VAT
 * rates, line-discount style), then builds lstSISort by merging the reservation's sub-item lines.
 * In paid mode it also loads payment rows and flags those paid by coupon. Each sorted line then
 * gets a SubItem element holding summary fields, ByRoomLine rows written through Xsl, extras from
 * Process_Adds_Line and per-night data from ByNightRooms. Reservation-level extras, unassigned
 * payments and a ResTotal block with VAT, discount, taxes, deposit and balance follow, then
 * quotation extras when requested.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using EZCommon;
using System.Data;
using System.Globalization;
using System.Threading;

namespace GalvaRix
{
    public abstract partial class BCReservation : BCBase
    {

        #region ResLines_ByRoom(internal)
        /// <summary>
        /// Writes into xmlDoc under OrderNode and changes Res along the way: eResMode can switch to
        /// DepositInvoice, merged CSubItem objects get summed counts and prices, and
        /// lstSubItems_GroupBy entries get new names. A positive iReservationLineId shows only that
        /// line's totals and skips reservation extras and the ResTotal block. bShowPaid switches on
        /// the payment and deposit figures.
        /// </summary>
        private bool ResLines_ByRoom(ref XmlDocument xmlDoc, ref XmlElement OrderNode, CWhoAmI Item, eLang_t eLang, BCReservation Res, int iReservationLineId, ResConfirmationParams Params, bool bShowPaid, eResFormType_t eResFormType)
        {
            // Stays true unless the outer catch runs. Any exception in the body, such as an empty
            // DataTable row lookup, turns the result into false, and the caller keeps whatever XML
            // was already appended.
            bool bRes = true;
            // Holds coupon type descriptions. It is reused for both the extra-charge coupon text
            // and the discount-coupon rows, and cleared before each lookup.
            string sRoomType = "";

            try
            {
                CSubItem SubItemAllRooms;
                CAdd Add = null;


                ByRoomLine ByRoomRec;
                XmlElement xml, XmlSubItem, XmlElementAdd;
                XmlText textNode;

                DataRow row;

                // Running total for one sub-item (rooms plus converted extras). It is reset at the
                // top of every room iteration and reused later as the total of reservation-level
                // extras.
                decimal cTotalSoFar = 0;
                // Grand total of all sub-items and reservation extras, in the reservation
                // currency. It feeds the ResTotal rows.
                decimal cTotalOrder = 0;
                // Amount paid for the current line, or, after the room loop, for payments not tied
                // to any line. At the end it is replaced by the commission or deposit shown in
                // ResTotal.
                decimal cDepositOrder = 0;
                // Amounts whose currency equals the client's country currency. Amounts in any
                // other currency go to cOrderOther. Both are shown as separate subtotals only when
                // both are positive.
                decimal cOrderCurrency = 0;
                decimal cOrderOther = 0;
                // Sum of room prices for lines whose client is not marked bNoVat. Extras are
                // summed into cTotalOrder_NoVat instead. Both drive the room and extras VAT
                // amounts.
                decimal cTotalSoFar_NoVat = 0;

                decimal cTotalOrder_NoVat = 0;

                // Currency-split sums carried across lines when per-line totals are not printed.
                // They are used for the two subtotal rows in ResTotal.
                decimal cTotalOrderCur = 0;
                decimal cTotalOrderOther = 0;

                // Sums every deposit figure computed per line and for unassigned payments. It is
                // used as the ResTotal deposit when there is no commission and bShowPaid is set.
                decimal cDeposit = 0;
                decimal cInvoice = 0;

                // VAT rates, read only when bChargeCoupons is true. Otherwise they stay 0 and the
                // computed VAT is zero.
                decimal cVatRate, cVatRateRooms;
                cVatRate = cVatRateRooms = 0;


                bool bNoVatClient = false;


                List<CSubItem> lstSISort = null;

                // Counts guests (for bed-managed lines) or rooms. It is printed as the quantity of
                // the grand total row when positive.
                int iAllRooms = 0;

                DataSet ds = null;
                DataView dvPaid = null;

                bool bChargeCoupons;
                CClient Client = null;

                // Short id of the client's country currency. If the parameter is missing or not a
                // number, it stays 0 and all amounts fall into the "other currency" bucket unless
                // their currency id is also 0.
                short iClientCurrency = 0;
                try
                {
                    iClientCurrency = Convert.ToInt16(_DBInterface.GetParam(iItemId, "iCountryCurrency"));
                }
                catch { }

                // Default check-in and check-out times. A sub-item uses them when it has no time
                // of its own, and the late-checkout test compares against the default check-out
                // time.
                string sCheckOutTime = _DBInterface.sCheckOutTime_Default(iItemId);
                string sCheckInTime = _DBInterface.sCheckInTime_Default(iItemId);

                // When true, room and extra rows hide their own price. This happens only on a
                // group form set to hide line prices, in default mode, and without paid figures.
                bool bNoDisplayTotalInLines = Params.bGroupResForm_HideLinePrice && ! bShowPaid && Res.eResMode == FormResMode_t.Default;

                eLineDiscountType_t eLineDiscountType;
                eCouponType_t eCoupons;
                bool bSetupNoVat;

                try
                {
                    // The setting counts as true only when its string equals bool's "True" text
                    // ("" + true). Any other value gives false, and a failed read also gives
                    // false.
                    string sX = _DBInterface.GetParam(Item.iInvoiceItemId, "bShowVatOnResConf");
                    bool bX = true;
                    bChargeCoupons = sX == "" + bX;
                }
                catch { bChargeCoupons = false; }


                // Discount display style for lines. Default copies raw unit price and discount
                // amount; any other value shows the discount as a percentage of the unit price.
                eLineDiscountType = eLineDiscountType_t.Default;
                try
                {
                    // A missing or non-numeric parameter throws inside the try. eLineDiscountType
                    // then keeps Default.
                    eLineDiscountType = (eLineDiscountType_t)Convert.ToInt32(_DBInterface.GetParam(Res.iItemId, "eResFrmLineDiscountType"));
                }
                catch { }


                if (bChargeCoupons)
                {
                    try
                    {
                        cVatRate = Convert.ToDecimal(_DBInterface.GetParam(Item.iInvoiceItemId, "cVat"));
                    }
                    catch { }
                    try
                    {
                        cVatRateRooms = Convert.ToDecimal(_DBInterface.GetParam(Item.iInvoiceItemId, "cVatRooms"));
                    }
                    catch { }

                    // When no separate room VAT rate is set, rooms use the general rate. With cVat
                    // 17 and cVatRooms 0, both rates become 17.
                    if (cVatRateRooms == 0) cVatRateRooms = cVatRate;
                }

                // The reservation's own client. Its bNoVat flag is the fallback VAT status for
                // lines that have no client of their own.
                CClient cl = new CClient();
                cl.Fill(_DBInterface, Item.iParentItemId, Res.iClientId);
                bNoVatClient = cl.bNoVat;


                // This changes Res itself, so the caller sees DepositInvoice afterwards. The
                // branch below then keeps the actual lines rather than the grouped view.
                if (bShowPaid && Res.eResMode == FormResMode_t.Default) Res.eResMode = FormResMode_t.DepositInvoice;

                // creaty subitem lists
                if (Res.eResMode == FormResMode_t.DepositInvoice || iReservationLineId > 0)
                {
                    // Looks for any bed-managed line and stops at the first one. When
                    // iReservationLineId is positive the loop does not run, so the actual lines
                    // are used unmerged.
                    bool bHasRooms = false;
                    for (int t = 0; iReservationLineId == 0 && t < Res.lstSubItems.Count && !bHasRooms; t++)
                        bHasRooms = Res.lstSubItems[t].bMngByBed;

                    if (!bHasRooms) lstSISort = Res.lstSubItems; // get the actual lines
                    else
                    {
                        lstSISort = new List<CSubItem>();


                        // Lines not managed by bed are copied as they are. Bed-managed lines with
                        // the same sub-item, start, nights and board base are folded into the
                        // first such line. For example, two lines with 2 adults each, priced 300
                        // and 200, become one line with 4 adults and price 500.
                        for (int t = 0; t < Res.lstSubItems.Count; t++)
                        {
                            if (! Res.lstSubItems[t].bMngByBed) // if not mng by beds copy line as is
                                lstSISort.Add(Res.lstSubItems[t]);
                            else // copy line to temp grid and group during copy
                            {
                                bool bFound = false;
                                int t1 = 0;
                                for (int i2 = 0; ! bFound && i2 < lstSISort.Count; i2++)
                                {
                                    if (Res.lstSubItems[t].iSubItemId == lstSISort[i2].iSubItemId &&
                                        Res.lstSubItems[t].dtStart == lstSISort[i2].dtStart &&
                                        Res.lstSubItems[t].iNights == lstSISort[i2].iNights &&
                                        Res.lstSubItems[t].eBoardBase == lstSISort[i2].eBoardBase)
                                    {
                                        t1 = i2;
                                        bFound = true;
                                    }
                                }
                                if (! bFound)
                                    lstSISort.Add(Res.lstSubItems[t]);
                                else
                                {
                                    // lstSISort holds the same CSubItem objects as
                                    // Res.lstSubItems, so these sums change the first matching
                                    // line in the reservation itself, not a copy.
                                    lstSISort[t1].iAdults += Res.lstSubItems[t].iAdults;
                                    lstSISort[t1].iChilds += Res.lstSubItems[t].iChilds;

                                    lstSISort[t1].cPrice += Res.lstSubItems[t].cPrice;

                                    lstSISort[t1].cPaid += Res.lstSubItems[t].cPaid;

                                    // The folded line's extras are appended to the kept line. The
                                    // room loop then lists and totals them under that single
                                    // SubItem.
                                    for (int i3 = 0; Res.lstSubItems[t].lstAdds != null && i3 < Res.lstSubItems[t].lstAdds.Count; i3++)
                                        lstSISort[t1].lstAdds.Add(Res.lstSubItems[t].lstAdds[i3]);

                                }


                            }
                        }

                    }
                }
                else if (Res.eResMode == FormResMode_t.Default)
                {
                    // Grouped view: names are resolved on each grouped line first, because the
                    // grouping below compares sAltName.
                    for (int i = 0; i < Res.lstSubItems_GroupBy.Count; i++)
                    {
                        SubItemAllRooms = Res.lstSubItems_GroupBy[i];

                        // Takes the first row of the sub-item's data. If there is no row, the
                        // index throws and the whole method returns false.
                        row = _DBInterface.dsSubItems(iItemId, SubItemAllRooms.iSubItemId).Tables[0].Rows[0];

                        switch (eLang)
                        {
                            case eLang_t.Hebrew:
                                // Hebrew uses sName_1 for both the name and the alternate name. A
                                // missing column leaves them empty, and the fallbacks below then
                                // use sName.
                                try { SubItemAllRooms.sName = row["sName_1"].ToString(); } catch { SubItemAllRooms.sName = ""; }
                                try { SubItemAllRooms.sAltName = row["sName_1"].ToString(); } catch { SubItemAllRooms.sAltName = ""; }
                                break;

                            default:
                                SubItemAllRooms.sName = row["sName"].ToString();
                                // Other languages use sName and the form-specific name
                                // sResFormName. The form name falls back to sName below when it is
                                // empty.
                                try { SubItemAllRooms.sAltName = row["sResFormName"].ToString(); } catch { SubItemAllRooms.sAltName = ""; }
                                break;
                        }

                        if (string.IsNullOrEmpty(SubItemAllRooms.sName))
                            SubItemAllRooms.sName = row["sName"].ToString();

                        if (string.IsNullOrEmpty(SubItemAllRooms.sAltName))
                            SubItemAllRooms.sAltName = row["sName"].ToString();
                    }

                    CSubItem s;

                    // Merges grouped lines that print the same: same alternate name, check-in,
                    // check-out, unit price and discount. Two grouped lines of one room type at
                    // 400 per night, with 1 room each, become one line with iRooms 2 and the
                    // prices added.
                    lstSISort = new List<CSubItem>();
                    for (int t = 0; t < Res.lstSubItems_GroupBy.Count; t++)
                    {
                        SubItemAllRooms = Res.lstSubItems_GroupBy[t];
                        bool bFound = false;
                        s = null;
                        for (int i = 0; ! bFound && i < lstSISort.Count; i++)
                        {
                            // After the scan, s is the matching entry when bFound is true.
                            // Otherwise the grouped line itself is added as a new entry.
                            s = lstSISort[i];

                            if (SubItemAllRooms.sAltName == s.sAltName &&
                                SubItemAllRooms.dtCheckIn == s.dtCheckIn &&
                                SubItemAllRooms.dtCheckOut == s.dtCheckOut &&
                                SubItemAllRooms.cUnitPrice == s.cUnitPrice &&
                                SubItemAllRooms.cDiscount == s.cDiscount

                                )
                                bFound = true;
                        }

                        if (bFound)
                        {
                            s.cPrice += SubItemAllRooms.cPrice;
                            s.iAdults += SubItemAllRooms.iAdults;
                            s.iChilds += SubItemAllRooms.iChilds;
                            s.iInfants += SubItemAllRooms.iInfants; 
                            s.iRooms += SubItemAllRooms.iRooms;
                        }
                        else
                            lstSISort.Add(SubItemAllRooms);

                        
                    }

                }



                // Loads all room payment rows for the order. The rows get flags such as bCoupon
                // and bMarkUsed written into the DataView, and later filters read them.
                if (bShowPaid)
                {
                    ds = _DBInterface.dsRoomsPaid(Item.iInvoiceItemId, Res.iItemId, (int)Res.iOrderId);
                    dvPaid = ds.Tables[0].DefaultView;

                    // find items that were copupns
                    DataView dv = null;
                    try
                    {
                        // Active reservation lines that were paid by coupon. If loading fails, dv
                        // stays null and no room payment is flagged.
                        dv = _DBInterface.dsResLines(Res.iItemId, Res.iOrderId, (short)Res.eLineType).Tables[0].DefaultView;
                        dv.RowFilter = "iLineStatus = 1 and bCoupon = 1";
                    }
                    catch { }

                    for (int i = 0; dv != null && i < dv.Count; i++)
                    {
                        int iResLineId = Convert.ToInt32(dv[i]["iLineId"]);
                        DataView dvCouponIds = null;
                        try
                        {
                            // Each invoice line tied to that coupon line marks its payment row
                            // bCoupon = 1. Later filters on "bCoupon = 0" then leave it out of
                            // deposits.
                            dvCouponIds = _DBInterface.dsOrder_InvoiceLines(Item.iInvoiceItemId, Res.iItemId, Res.iOrderId, (int)eInvLineType_t.Room, (short)SectionNumber_t.Room, iResLineId).Tables[0].DefaultView;
                        }
                        catch { }
                        for (int i1 = 0; dvCouponIds != null && i1 < dvCouponIds.Count; i1++)
                        {
                            int iInvLineId = Convert.ToInt32(dvCouponIds[i1]["iLineId"]);
                            // The filter is replaced for each invoice line. Every later use of
                            // dvPaid sets its own filter before reading.
                            dvPaid.RowFilter = "iLineId = " + iInvLineId;
                            if (dvPaid.Count > 0) dvPaid[0]["bCoupon"] = 1;
                        }
                    }

                    // find extras that were copupns
                    dv = null;
                    try
                    {
                        // Same marking for reservation extras paid by coupon. These use the
                        // package line type and the additional section.
                        dv = _DBInterface.dvReservationFormAdds(Res.iItemId, Res.eLineType, Res.iOrderId, true);
                        dv.RowFilter = "bCoupon = 1";
                    }
                    catch { }

                    for (int i = 0; dv != null && i < dv.Count; i++)
                    {
                        int iAdditionalLineId = Convert.ToInt32(dv[i]["iLineId"]);
                        DataView dvCouponIds = null;
                        try
                        {
                            dvCouponIds = _DBInterface.dsOrder_InvoiceLines(Item.iInvoiceItemId, Res.iItemId, Res.iOrderId,
                                (int)eInvLineType_t.Package, (short)SectionNumber_t.Additional, iAdditionalLineId).Tables[0].DefaultView;
                        }
                        catch { }
                        for (int i1 = 0; dvCouponIds != null && i1 < dvCouponIds.Count; i1++)
                        {
                            int iInvLineId = Convert.ToInt32(dvCouponIds[i1]["iLineId"]);
                            dvPaid.RowFilter = "iLineId = " + iInvLineId;
                            if (dvPaid.Count > 0) dvPaid[0]["bCoupon"] = 1;
                        }
                    }
                }


                // Set once before the room loop. Only coupon lines change it, and it decides
                // whether discount coupon rows are printed.
                eCoupons = eCouponType_t.bNotAssigned;

                // Lines without their own client keep the reservation client's VAT status.
                bSetupNoVat = bNoVatClient;




                for (int i = 0; lstSISort != null && i < lstSISort.Count; i++)
                {
                    // Subtotal per line item
                    cTotalSoFar = cDepositOrder = cOrderCurrency = cOrderOther = 0;

                    CSubItem SubItem = lstSISort[i];

                    // Each sorted line gets its own SubItem element. The summary fields and all
                    // ByRoomLine rows for the line go under it.
                    XmlSubItem = xmlDoc.CreateElement("SubItem");
                    OrderNode.AppendChild(XmlSubItem);

                    xml = xmlDoc.CreateElement("sRoomName");
                    // Shown as "(first remark segment) name". Only the text before the first '|'
                    // of sRemark is used, and an empty remark gives "() name".
                    textNode = xmlDoc.CreateTextNode(string.Format("({0}) {1}", (string.IsNullOrEmpty(SubItem.sRemark) ? string.Empty : SubItem.sRemark.Split('|')[0]), SubItem.sName));
                    xml.AppendChild(textNode);
                    XmlSubItem.AppendChild(xml);

                    // The line price plus every extra's price, added as they stand with no
                    // currency conversion, formatted to two decimals with the reservation currency
                    // symbol.
                    decimal cSubTotal_0 = SubItem.cPrice;
                    foreach (CAdd Add1 in SubItem.lstAdds)
                        cSubTotal_0 += Add1.cPrice;

                    xml = xmlDoc.CreateElement("sTotal");
                    textNode = xmlDoc.CreateTextNode(string.Format("{0} {1}", cSubTotal_0.ToString("N2"), _DBInterface.GetCurrencySymbol(Res.iCurrency)));
                    xml.AppendChild(textNode);
                    XmlSubItem.AppendChild(xml);

                    xml = xmlDoc.CreateElement("sFrom");
                    // Uses the en-US culture explicitly, so day and month names come out in
                    // English whatever the thread culture is.
                    textNode = xmlDoc.CreateTextNode(SubItem.dtCheckIn.ToString("ddd dd MMM yyyy", new CultureInfo("en-US")));
                    xml.AppendChild(textNode);
                    XmlSubItem.AppendChild(xml);

                    xml = xmlDoc.CreateElement("sTo");
                    textNode = xmlDoc.CreateTextNode(SubItem.dtCheckOut.ToString("ddd dd MMM yyyy", new CultureInfo("en-US")));
                    xml.AppendChild(textNode);
                    XmlSubItem.AppendChild(xml);

                    string sMeals = null;
                    // For room-only lines, the meal extras (breakfast, lunch, dinner) are joined
                    // with " + ", for example "Breakfast + Dinner". "No meals" is used when there
                    // are none. Board types not listed here leave sMeals null.
                    if (SubItem.eBoardBase == eBoardBase_t.RoomOnly)
                    {
                        foreach (CAdd Add1 in SubItem.lstAdds)
                            if (Add1.eExtraType == eExtraType_t.breakfast || Add1.eExtraType == eExtraType_t.lunch || Add1.eExtraType == eExtraType_t.dinner)
                            {
                                if (string.IsNullOrEmpty(sMeals))
                                    sMeals = Add1.sDesc;
                                else
                                    sMeals = string.Format("{0} + {1}", sMeals, Add1.sDesc);
                            }
                        if (string.IsNullOrEmpty(sMeals))
                            sMeals = "No meals";
                    }
                    else if (SubItem.eBoardBase == eBoardBase_t.ContinentalBreakfast)
                    {
                        sMeals = "Breakfast (included in rate)";
                    }
                    else if (SubItem.eBoardBase == eBoardBase_t.HalfBoard)
                    {
                        sMeals = "Breakfast + dinner (included in rate)";
                    }
                    else if (SubItem.eBoardBase == eBoardBase_t.FullBoard)
                    {
                        sMeals = "Breakfast, lunch and dinner (included in rate)";
                    }

                    xml = xmlDoc.CreateElement("sMeals");
                    textNode = xmlDoc.CreateTextNode(sMeals);
                    xml.AppendChild(textNode);
                    XmlSubItem.AppendChild(xml);

                    xml = xmlDoc.CreateElement("sSmoking");
                    textNode = xmlDoc.CreateTextNode(SubItem.bSmoking ? "Smoking" : "Non smoking");
                    xml.AppendChild(textNode);
                    XmlSubItem.AppendChild(xml);

                    // The guest name is loaded only when the line has its own client. This also
                    // sets Client, which later steps reuse when it is not null.
                    string sGuest = "Not specified";
                    if (SubItem.iClientId > 0)
                    {
                        Client = new CClient();
                        Client.Fill(_DBInterface, Item.iParentItemId, SubItem.iClientId);
                        sGuest = Client.sFullName;
                    }
                    xml = xmlDoc.CreateElement("sGuest");
                    textNode = xmlDoc.CreateTextNode(sGuest);
                    xml.AppendChild(textNode);
                    XmlSubItem.AppendChild(xml);

                    // Joins only the non-zero counts, with singular or plural words. 2 adults and
                    // 1 child give "2 adults 1 child". All zero leaves sGuests null.
                    string sGuests = null;
                    if (SubItem.iAdults > 0)
                        sGuests = string.Format("{0} {1}", SubItem.iAdults, (SubItem.iAdults == 1) ? "adult" : "adults");
                    if (SubItem.iChilds > 0)
                    {
                        if (!string.IsNullOrEmpty(sGuests)) sGuests += " ";
                        sGuests += string.Format("{0} {1}", SubItem.iChilds, (SubItem.iChilds == 1) ? "child" : "children");
                    }
                    if (SubItem.iInfants > 0)
                    {
                        if (!string.IsNullOrEmpty(sGuests)) sGuests += " ";
                        sGuests += string.Format("{0} {1}", SubItem.iInfants, (SubItem.iInfants == 1) ? "infant" : "infants");
                    }


                    // Policies are added only for agent 251, a non-empty agent order id longer
                    // than four characters, and a remark on the line.
                    if (!string.IsNullOrEmpty(Res.sAgentOrderId) && Res.sAgentOrderId.Length > 4 && Res.iAgentId == 251 && !string.IsNullOrEmpty(SubItem.sRemark) )
                    {
                        string[] s1 = SubItem.sRemark.Split('|');
                        if (s1.Length > 1)
                        {
                            // The second '|' segment of the remark is read as a text id. A
                            // non-numeric segment or a missing text row throws, and the method
                            // returns false.
                            string sText = _DBInterface.dstblTexts(Res.iItemId, etblTextRefType_t.ItemRateOnlineName, Convert.ToInt32(s1[1])).Tables[0].Rows[0]["sText"].ToString();
                            if (! string.IsNullOrEmpty(sText))
                            {
                                string[] sTextPolicy = sText.Split('|');

                                if (sTextPolicy != null)
                                {
                                    foreach (string s2 in sTextPolicy)
                                    {
                                        XmlElement xml1 = xmlDoc.CreateElement("Policy");
                                        XmlSubItem.AppendChild(xml1);

                                        // Each '|' segment of the text is "name:value". A segment
                                        // with no ':' makes s3[1] throw, which the outer catch
                                        // turns into a false result.
                                        string[] s3 = s2.Split(':');
                                        xml = xmlDoc.CreateElement("Name");
                                        textNode = xmlDoc.CreateTextNode(s3[0]);
                                        xml.AppendChild(textNode);
                                        xml1.AppendChild(xml);

                                        xml = xmlDoc.CreateElement("Value");
                                        textNode = xmlDoc.CreateTextNode(s3[1]);
                                        xml.AppendChild(textNode);
                                        xml1.AppendChild(xml);
                                    }
                                }
                            }


                        }
                    }

                    xml = xmlDoc.CreateElement("sGuests");
                    textNode = xmlDoc.CreateTextNode(sGuests);
                    xml.AppendChild(textNode);
                    XmlSubItem.AppendChild(xml);

                    xml = xmlDoc.CreateElement("iMaxOcc");
                    // Shows the larger of the room's maximum occupancy and the actual head count.
                    // 2 adults and 1 child in a room for 2 give 3.
                    textNode = xmlDoc.CreateTextNode((SubItem.iAdults + SubItem.iChilds + SubItem.iInfants <= SubItem.iMaxPersons) ? SubItem.iMaxPersons.ToString() : (SubItem.iAdults + SubItem.iChilds + SubItem.iInfants).ToString());
                    xml.AppendChild(textNode);
                    XmlSubItem.AppendChild(xml);

                    ByRoomRec = new ByRoomLine();
                    // The first row of each line starts with a divider.
                    ByRoomRec.bLineDevider = true;



                    string sDesc = "";
                    string sRoom = "";
                    // When sub-item names are hidden, the item parameter sResConf_AlternateSIName
                    // is used. A missing value gives an empty description.
                    if (Params.bDoNotDisplaySIName)
                    {
                        try
                        {
                            sDesc = _DBInterface.GetParam(SubItem.iItemId, "sResConf_AlternateSIName");
                        }
                        catch { }
                        if (sDesc == null) sDesc = "";
                    }
                    else
                    {
                        // A non-default language, or an empty alternate name, reloads the name
                        // from the database. Otherwise the alternate name set earlier is used.
                        if (SubItem.sAltName.Length == 0 || eLang != eLang_t.Default)
                        {
                            DataSet dsSubItem = _DBInterface.dsSubItems(iItemId, SubItem.iSubItemId);
                            try
                            {
                                if (eLang == eLang_t.Default) sDesc = dsSubItem.Tables[0].Rows[0]["sName"].ToString();
                                else
                                {
                                    sDesc = dsSubItem.Tables[0].Rows[0]["sName_1"].ToString();
                                    if (string.IsNullOrEmpty(sDesc)) sDesc = dsSubItem.Tables[0].Rows[0]["sName"].ToString();
                                }
                            }
                            catch { }
                        }
                        else sDesc = SubItem.sAltName;
                    }
                    ByRoomRec.sDesc = sDesc;

                    // The room's name is appended only when room names are shown, a room is
                    // assigned and the line is not day use.
                    if (!Params.bDoNotDisplayRoomsName && SubItem.iRoomId > 0 && ! SubItem.bDayUse)
                    {
                        try
                        {
                            sRoom = _DBInterface.dsRooms_Room(iItemId, SubItem.iRoomId).Tables[0].Rows[0]["sRoomName"].ToString();
                        }
                        catch { sRoom = ""; }
                        ByRoomRec.sDesc += " - " + sRoom;
                    }

                    // Shows a date range unless the line is day use and the reservation tariff is
                    // day use too. The end shown is dtEnd plus one day, so a stay from day 1
                    // through night 3 prints day 1 to day 4.
                    if (! SubItem.bDayUse || Res.eTariffType != eTariffType_t.DayUse)
                    {

                        string sFrom = SubItem.dtStart.ToString("dd/MM/yyyy");
                        string sTo = SubItem.dtEnd.AddDays(1).ToString("dd/MM/yyyy");


                        // For Hebrew, the thread culture is switched to en-US only to produce long
                        // English dates. The finally block restores the previous culture even if
                        // formatting throws.
                        if (eLang == eLang_t.Hebrew)
                        {
                            CultureInfo ciCurr = Thread.CurrentThread.CurrentCulture;
                            sFrom = SubItem.dtStart.ToShortDateString();
                            try
                            {
                                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                                sFrom = SubItem.dtStart.ToLongDateString();
                                sTo = SubItem.dtEnd.AddDays(1).ToLongDateString();
                            }
                            catch
                            {
                            }
                            finally
                            {
                                Thread.CurrentThread.CurrentCulture = ciCurr;
                            }
                        }
                        else
                        {
                            sFrom = SubItem.dtStart.ToString("dd/MM/yyyy");
                            sTo = SubItem.dtEnd.AddDays(1).ToString("dd/MM/yyyy");
                        }

                        ByRoomRec.sDesc += (ByRoomRec.sDesc.Length > 0 ? ", " : "") + sFrom;
                        // For item 3084, only the start date is shown.
                        if (Res.iItemId != 3084)
                            ByRoomRec.sDesc += " - " + sTo;
                    }
                    else ByRoomRec.sDesc += ", " + SubItem.dtStart.ToString("dd/MM/yyyy");


                    // A coupon with zero discount is an extra-charge coupon; one with a discount
                    // is a discount coupon. The result stays in eCoupons for later steps.
                    if (SubItem.bCoupon)
                    {
                        if (SubItem.cDiscount == 0)
                            eCoupons = eCouponType_t.ExtraCharge;
                        else
                            eCoupons = eCouponType_t.Discount;
                    }

                    // Extra-charge coupon lines get the sentinel price -888 and add nothing to any
                    // total. The first coupon's type description can be appended to the text.
                    if (SubItem.bCoupon && eCoupons == eCouponType_t.ExtraCharge)
                    {
                        sRoomType = "";
                        try
                        {
                            // Reads the first coupon only. An empty list or a missing row is
                            // swallowed and leaves the description empty.
                            sRoomType = _DBInterface.dsCouponTypes(((CCoupon)SubItem.lstCoupons[0]).iCouponItemId, ((CCoupon)SubItem.lstCoupons[0]).iCouponId).Tables[0].Rows[0]["sDesc"].ToString();
                        }
                        catch { }
                        if (sRoomType == null) sRoomType = "";
                        ByRoomRec.cPrice = -888;

                        if (Params.bResForm_Display_CouponName && sRoomType.Length > 0) ByRoomRec.sDesc += ", " + _DBInterface.Translate("Coupon", eLang) + ": " + sRoomType;
                    }
                    else if (!SubItem.bIsPackageLine || _DBInterface.IsVirtualPackage(SubItem.iItemId, SubItem.iPackageId))
                    {
                        if (eResFormType == eResFormType_t.NoPrices)
                        {
                            // With the no-prices form type, the row carries the sentinel -777 and
                            // the line adds nothing to the totals.
                            ByRoomRec.cPrice = -777;
                        }
                        else
                        {

                            // Default style copies the unit price and the discount amount. For
                            // nights-on-nights and by-person tariffs the quantity becomes the
                            // sentinel -998.
                            if (eLineDiscountType == eLineDiscountType_t.Default)
                            {
                                if (Res.eTariffType == eTariffType_t.NightsOnByNights)
                                {
                                    ByRoomRec.cUnitPrice = SubItem.cUnitPrice;
                                    ByRoomRec.cDiscount = SubItem.cDiscount;
                                    ByRoomRec.iQty = -998;
                                }
                                else if (Res.eTariffType == eTariffType_t.ByPerson)
                                {
                                    ByRoomRec.cUnitPrice = SubItem.cUnitPrice;
                                    ByRoomRec.cDiscount = SubItem.cDiscount;
                                    ByRoomRec.iQty = -998;
                                }
                                else
                                {
                                    ByRoomRec.cUnitPrice = SubItem.cUnitPrice;
                                    ByRoomRec.cDiscount = SubItem.cDiscount;
                                }
                            }
                            else
                            {
                                // Percentage style applies only to lines with a positive price.
                                // Zero-priced lines keep the empty defaults.
                                if (SubItem.cPrice > 0)
                                {
                                    if (Res.eTariffType == eTariffType_t.NightsOnByNights)
                                    {
                                        bool bDiscountIsCoupon = false;

                                        try
                                        {
                                            if (SubItem.bCoupon)
                                            {
                                                bDiscountIsCoupon = SubItem.cDiscount > 0;
                                                // For a coupon line the per-night discount is taken
                                                // off the unit price. A discount of 300 over 3
                                                // nights on a unit price of 500 gives 400.
                                                ByRoomRec.cUnitPrice = SubItem.cUnitPrice - (SubItem.cDiscount / (bDiscountIsCoupon ? SubItem.iNights : 1));
                                            }
                                        }
                                        catch { }

                                        if (!SubItem.bCoupon)
                                        {
                                            ByRoomRec.iQty = 1;
                                            ByRoomRec.cUnitPrice = SubItem.cUnitPrice;

                                            try
                                            {
                                                // The discount becomes a percentage of the unit
                                                // price. A discount of 40 on 400 gives 10, with
                                                // bDiscountPercent set. A zero unit price gives 0.
                                                ByRoomRec.cDiscount = (SubItem.cUnitPrice == 0 ? 0 : (SubItem.cDiscount / SubItem.cUnitPrice * 100));
                                            }
                                            catch { }
                                            ByRoomRec.bDiscountPercent = true;
                                        }
                                    }
                                    else if (Res.eTariffType == eTariffType_t.ByPerson)
                                    {
                                        ByRoomRec.cUnitPrice = SubItem.cUnitPrice;
                                        ByRoomRec.cDiscount = (SubItem.cUnitPrice == 0 ? 0 : (SubItem.cDiscount / SubItem.cUnitPrice * 1 * 100));
                                        ByRoomRec.iQty = -998;
                                        ByRoomRec.bDiscountPercent = true;
                                    }
                                    else
                                    {
                                        ByRoomRec.cUnitPrice = SubItem.cUnitPrice;
                                        try
                                        {
                                            ByRoomRec.cDiscount = (SubItem.cUnitPrice == 0 ? 0 : (SubItem.cDiscount / SubItem.cUnitPrice * 1 * 100));
                                        }
                                        catch { }
                                        ByRoomRec.bDiscountPercent = true;
                                    }
                                }
                            }

                            ByRoomRec.iCurrency = Res.iCurrency;
                            if (!bNoDisplayTotalInLines) ByRoomRec.cPrice = SubItem.cPrice;
                            // The room price counts toward the line total and also toward one
                            // currency bucket. The bucket depends on whether the reservation
                            // currency is the client's currency.
                            cTotalSoFar += SubItem.cPrice;
                            if (ByRoomRec.iCurrency == iClientCurrency)
                                cOrderCurrency += SubItem.cPrice;
                            else
                                cOrderOther += SubItem.cPrice;


                            // The VAT status comes from the line's client when it has one. Client
                            // is filled here only if no earlier step set it.
                            if (SubItem.iClientId > 0)
                            {
                                if (Client == null)
                                {
                                    Client = new CClient();
                                    Client.Fill(_DBInterface, Item.iParentItemId, SubItem.iClientId);
                                }
                                bSetupNoVat = Client.bNoVat;
                            }
                            else
                                bSetupNoVat = bNoVatClient;

                            // Only lines subject to VAT add to the room VAT base.
                            if (!bSetupNoVat)
                            {
                                cTotalSoFar_NoVat += SubItem.cPrice;
                            }
                        }
                    }


                    // In default mode on the whole reservation, the quantity is the guest count
                    // for bed-managed lines and the room count otherwise. In all other cases each
                    // line counts as one.
                    if (Res.eResMode == FormResMode_t.Default && iReservationLineId == 0)
                    {
                        ByRoomRec.iQty = SubItem.bMngByBed ? Convert.ToInt16(SubItem.iAdults + SubItem.iChilds) : SubItem.iRooms;
                        iAllRooms += SubItem.bMngByBed ? SubItem.iAdults + SubItem.iChilds : SubItem.iRooms;
                    }
                    else iAllRooms++;
                    // Writes the main row of the line. The coupon, nights, guest, owner and extras
                    // rows follow in this order under the same element.
                    ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);

                    // Lists every coupon of the line as its own "+" row with sentinel price -888,
                    // so none of them change the totals.
                    if (eCoupons == eCouponType_t.Discount)
                    {
                        for (int i1 = 0; i1 < SubItem.lstCoupons.Count; i1++)
                        {
                            ByRoomRec = new ByRoomLine();
                            string sCoupon = "";
                            sRoomType = "";
                            try
                            {
                                sRoomType = _DBInterface.dsCouponTypes(((CCoupon)SubItem.lstCoupons[i1]).iCouponItemId, ((CCoupon)SubItem.lstCoupons[i1]).iCouponId).Tables[0].Rows[0]["sDesc"].ToString();
                            }
                            catch { }
                            if (sRoomType == null) sRoomType = "";
                            if (sRoomType.Length > 0)
                            {
                                sRoomType = _DBInterface.Translate("Coupon", eLang) + ": " + sRoomType;
                                sCoupon += sRoomType;
                            }
                            if (((CCoupon)SubItem.lstCoupons[i1]).sCouponNo.Length > 0)
                                sCoupon += " (" + ((CCoupon)SubItem.lstCoupons[i1]).sCouponNo + ")";
                            if (sCoupon.Length > 0) sCoupon += ", ";
                            // Text such as "Coupon: type (number), Value: 50.00" plus the currency
                            // symbol. The parts are left out when empty.
                            sCoupon += _DBInterface.Translate("Value", eLang) + ": " + ((CCoupon)SubItem.lstCoupons[i1]).cValue.ToString("N2") + _DBInterface.GetCurrencySymbol(Res.iCurrency);

                            ByRoomRec.sDesc = "+ " + sCoupon;

                            ByRoomRec.cPrice = -888;
                            ByRoomRec.eFontSize = eFontSize_t.Medium;
                            ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);
                        }
                    }







                    // The nights and board row, skipped for day-use lines on a day-use tariff.
                    if (!SubItem.bDayUse || Res.eTariffType != eTariffType_t.DayUse)
                    {
                        ByRoomRec = new ByRoomLine();
                        ByRoomRec.eFontSize = eFontSize_t.Medium;
                        ByRoomRec.sDesc = "";

                        if (Res.iItemId != 3084 && !Params.bDonNotDisplayNightCount)
                            ByRoomRec.sDesc += (SubItem.dtEnd - SubItem.dtStart).Days + 1 + " " + _DBInterface.Translate("Nights", eLang);

                        if (Params.bDisplay_BoardBase)
                        {
                            // The line's board base is used, and the reservation board is used
                            // when the line has the default value. Standard boards print their
                            // translated enum name.
                            if (SubItem.eBoardBase > eBoardBase_t.Defualt || Res.iBoardBase > 0)
                            {
                                eBoardBase_t eBoardBase = SubItem.eBoardBase;
                                if (eBoardBase == eBoardBase_t.Defualt)
                                    eBoardBase = (eBoardBase_t)Res.iBoardBase;

                                // Board values from SpecialBoard upward are looked up in the
                                // special boards table. A failed lookup prints an empty board text
                                // after the comma.
                                if (Convert.ToInt32(eBoardBase) < Convert.ToInt32(eBoardBase_t.SpecialBoard))
                                {
                                    if (! string.IsNullOrEmpty(ByRoomRec.sDesc)) ByRoomRec.sDesc += ", ";
                                    ByRoomRec.sDesc += _DBInterface.Translate(eBoardBase.ToString(), eLang);
                                }
                                else
                                {
                                    string sBoard = "";
                                    BCSpecialBoards bc = new BCSpecialBoards(_DBInterface, iItemId);
                                    try
                                    {
                                        sBoard = bc.GetBoard(Convert.ToInt16(eBoardBase)).sBoardShortDesc; 
                                    }
                                    catch { }

                                    if (!string.IsNullOrEmpty(ByRoomRec.sDesc)) ByRoomRec.sDesc += ", ";
                                    ByRoomRec.sDesc += sBoard;
                                }
                            }
                        }
                        // The row is written only when it has nights or board text.
                        if (! string.IsNullOrEmpty(ByRoomRec.sDesc))
                            ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);
                    }

                    if (SubItem.iSubItemId != 8140)
                    {
                        // True whenever the reservation has any sub-item lines. Children and
                        // infants then go on the adults row; otherwise each gets its own row.
                        bool bSameRoomAsPrev = Res.lstSubItems.Count > 0;

                        ByRoomRec = new ByRoomLine();
                        ByRoomRec.sDesc = _DBInterface.Translate("Adults", eLang) + ": " + SubItem.iAdults.ToString();
                        ByRoomRec.eFontSize = eFontSize_t.Medium;

                        if (bSameRoomAsPrev)
                        {
                            if (SubItem.iChilds > 0)
                                ByRoomRec.sDesc += ", " + _DBInterface.Translate("Childs", eLang) + ": " + SubItem.iChilds;
                            if (SubItem.iInfants > 0)
                                ByRoomRec.sDesc += ", " + _DBInterface.Translate("Infants", eLang) + ": " + SubItem.iInfants;
                            ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);
                        }
                        else
                        {
                            ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);

                            if (SubItem.iChilds > 0)
                            {
                                ByRoomRec.sDesc = _DBInterface.Translate("Childs", eLang) + ": " + SubItem.iChilds;
                                ByRoomRec.eFontSize = eFontSize_t.Medium;
                                ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);
                            }
                            if (SubItem.iInfants > 0)
                            {
                                ByRoomRec.sDesc = _DBInterface.Translate("Infant", eLang) + ": " + SubItem.iInfants;
                                ByRoomRec.eFontSize = eFontSize_t.Medium;
                                ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);
                            }
                        }
                    }


                    // Builds an owner row from the client's name, the remark, and check-in/out
                    // details. The row is written only when something was added.
                    string sOwner = "";

                    if (SubItem.iClientId > 0)
                    {
                        if (Client == null)
                        {
                            Client = new CClient();
                            Client.Fill(_DBInterface, Item.iParentItemId, SubItem.iClientId);
                        }
                        sOwner += Client.sFullName;
                    }


                    if (SubItem.sRemark.Length > 0)
                    {
                        if (sOwner.Length > 0) sOwner += ", ";
                        sOwner += SubItem.sRemark;
                    }

                    // Mode 1 shows times only when the line has its own check-in or check-out
                    // time. Mode 2 always shows them, using the defaults wherever the line has
                    // none.
                    if (Params.iShowCheckInOutTime_1YesWhenDifffromDefault_2YesAllways > 0)
                    {
                        string sCheckinCheckout = "";
                        try
                        {
                            if (Params.iShowCheckInOutTime_1YesWhenDifffromDefault_2YesAllways == 1)
                            {
                                if (SubItem.sCheckInTime.Length > 0 || SubItem.sCheckOutTime.Length > 0)
                                {
                                    if (sOwner.Length > 0)
                                        sCheckinCheckout += ", ";

                                    sCheckinCheckout += _DBInterface.Translate("CheckInTime", eLang) + ": " + (SubItem.sCheckInTime.Length > 0 ? SubItem.sCheckInTime : sCheckInTime)
                                     + ", " + _DBInterface.Translate("CheckoutTime", eLang) + ": " + (SubItem.sCheckOutTime.Length > 0 ? SubItem.sCheckOutTime : sCheckOutTime);
                                }
                            }
                            else
                            {
                                if (sOwner.Length > 0)
                                    sCheckinCheckout += ", ";
                                sCheckinCheckout += _DBInterface.Translate("CheckInTime", eLang) + ": " + (SubItem.sCheckInTime.Length > 0 ? SubItem.sCheckInTime : sCheckInTime)
                                    + ", " + _DBInterface.Translate("CheckoutTime", eLang) + ": " + (SubItem.sCheckOutTime.Length > 0 ? SubItem.sCheckOutTime : sCheckOutTime);
                            }

                        }
                        catch { sCheckinCheckout = ""; }
                        sOwner += sCheckinCheckout;
                    }
                    else if (SubItem.sCheckOutTime.Length > 0 && !SubItem.bDayUse)
                    {
                        try
                        {
                            DateTime dtStd = Convert.ToDateTime("2001-01-01 " + sCheckOutTime);
                            if (Convert.ToDateTime("2001-01-01 " + SubItem.sCheckOutTime) > dtStd)
                            {
                                if (sOwner.Length > 0) sOwner += ", ";
                                sOwner += _DBInterface.Translate("LateCheckOut", eLang);
                            }
                        }
                        catch { }
                    }
                    if (sOwner.Length > 0)
                    {
                        ByRoomRec = new ByRoomLine();
                        ByRoomRec.sDesc = sOwner;
                        ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);
                    }


                    // Extras are skipped on the mobile-print form type. Each extra can produce
                    // several rows from Process_Adds_Line, and all of them are written.
                    for (int i2 = 0; eResFormType != eResFormType_t.OnlyMobilePrint && i2 < SubItem.lstAdds.Count; i2++)
                    {
                        Add = SubItem.lstAdds[i2];

                        foreach (ByRoomLine BRL in Process_Adds_Line(eExtrasSection_t.RoomExtras, Add, SubItem.lstAdds, Params, eResFormType, eLang, bNoDisplayTotalInLines, eLineDiscountType, Res))
                        {

                            // Rows with sentinel prices -888 or -999 are written but not totalled.
                            // Rows with -777 are not filtered out here.
                            if (BRL.cPrice != -888 && BRL.cPrice != -999)
                            {
                                // Amounts in another currency are divided by the reservation
                                // exchange rate. An extra of 100 at rate 4 adds 25. The currency
                                // buckets take the unconverted amount.
                                cTotalSoFar += BRL.cPrice / (Res.iCurrency == Add.iCurrency ? 1 : Res.cExchangeRate);
                                if (Add.iCurrency == iClientCurrency)
                                    cOrderCurrency += BRL.cPrice;
                                else
                                    cOrderOther += BRL.cPrice;

                                // An extra is left out of the VAT base only when both the client
                                // is VAT-free and the extra is marked tourist-no-VAT.
                                if (!(bSetupNoVat && Add.bTuristNoVat))
                                {
                                    cTotalOrder_NoVat += BRL.cPrice / (Res.iCurrency == Add.iCurrency ? 1 : Res.cExchangeRate);
                                }
                            }
                            BRL.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);
                        }
                    }

                    if (bShowPaid)
                    {
                        dvPaid = ds.Tables[0].DefaultView;
                        // Payments for this line that were not paid by coupon. Each used row gets
                        // bMarkUsed = 1, so the unassigned-payments pass after the loop skips it.
                        dvPaid.RowFilter = "bCoupon = 0 and iReservationsLineId = " + SubItem.iLineId;

                        for (int i1 = 0; i1 < dvPaid.Count; i1++)
                        {
                            cInvoice = Convert.ToDecimal(dvPaid[i1]["cInvoices"]);

                            short iCurrency = Convert.ToInt16(dvPaid[i1]["iCurrency"]);
                            decimal cExchangeRate = Convert.ToDecimal(dvPaid[i1]["cExchangeRate"]);
                            // A payment in the client currency with rate 1 uses the reservation's
                            // rate instead. Amounts are divided by the rate only when the
                            // reservation currency differs from the client currency.
                            if (iCurrency == iClientCurrency && cExchangeRate == 1) cExchangeRate = Res.cExchangeRate;

                            if (Res.iCurrency != iClientCurrency)
                                cDepositOrder += cInvoice / cExchangeRate;
                            else
                                cDepositOrder += cInvoice;
                            dvPaid[i1]["bMarkUsed"] = 1;
                        }
                    }
                    else if (iReservationLineId > 0)
                    {
                        // For a single requested line, the deposit is the amount paid so far on
                        // that line. A failed lookup leaves it at 0.
                        cDepositOrder = 0;
                        if (iReservationLineId > 0)
                        {
                            cDepositOrder = 0;
                            try
                            {
                                cDepositOrder = _DBInterface.cPaidSoFar(Res.iItemId, Res.iOrderId, iReservationLineId);
                            }
                            catch { }
                        }
                        else
                        {
                            try
                            {
                                cDepositOrder = _DBInterface.cPaidSoFar(Res.iItemId, Res.iOrderId);
                            }
                            catch { }
                        }
                    }

                    if (iReservationLineId > 0 || bShowPaid)
                    {
                        // Two currency subtotals are printed only when the line has amounts in
                        // both currencies.
                        if (cOrderCurrency > 0 && cOrderOther > 0)
                        {
                            ByRoomRec = new ByRoomLine();
                            ByRoomRec.sDesc = _DBInterface.Translate("subtotal", eLang) + " " + _DBInterface.GetCurrencySymbol(iClientCurrency);
                            ByRoomRec.bTotal = true;
                            ByRoomRec.cPrice = cOrderCurrency;
                            ByRoomRec.iCurrency = iClientCurrency;
                            ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);

                            ByRoomRec = new ByRoomLine();
                            ByRoomRec.sDesc = _DBInterface.Translate("subtotal", eLang) + " " + _DBInterface.GetCurrencySymbol(Res.iCurrency);
                            ByRoomRec.bTotal = false;
                            ByRoomRec.cPrice = cOrderOther;
                            ByRoomRec.iCurrency = Res.iCurrency;
                            ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);
                        }

                        ByRoomRec = new ByRoomLine();
                        ByRoomRec.sDesc = _DBInterface.Translate("total", eLang);
                        // "With no VAT" is added to the label when prices exclude VAT and the
                        // first tax is zero.
                        if (Res.bPriceWithNoVat && Res.cTax_0 == 0)
                            ByRoomRec.sDesc += " - " + _DBInterface.Translate("WithNoVat", eLang);
                        ByRoomRec.bTotal = true;
                        ByRoomRec.cPrice = cTotalSoFar;
                        ByRoomRec.iCurrency = Res.iCurrency;
                        cTotalOrder += cTotalSoFar;
                        ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);

                        decimal cdVat2 = 0;
                        if (Res.cDiscount > 0)
                        {
                            ByRoomRec = new ByRoomLine();
                            ByRoomRec.sDesc = _DBInterface.Translate("Discount", eLang) + " " + Res.cDiscount.ToString() + "%";
                            ByRoomRec.bBold = true;
                            ByRoomRec.iCurrency = Res.iCurrency;
                            // The discount row shows the percentage of the line total. A 10%
                            // discount on 1000 shows 100.
                            ByRoomRec.cPrice = cdVat2 = cTotalSoFar * Res.cDiscount / 100;
                            ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);
                        }

                        if (cDepositOrder > 0)
                        {
                            ByRoomRec = new ByRoomLine();
                            ByRoomRec.sDesc = _DBInterface.Translate("Deposit", eLang);
                            ByRoomRec.bBold = true;
                            ByRoomRec.iCurrency = Res.iCurrency;
                            ByRoomRec.cPrice = cDepositOrder;
                            cDeposit += cDepositOrder;
                            ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);
                        }

                        if (cdVat2 > 0 || cDepositOrder > 0)
                        {
                            ByRoomRec = new ByRoomLine();
                            ByRoomRec.sDesc = _DBInterface.Translate("Balance", eLang);
                            ByRoomRec.bBold = true;
                            ByRoomRec.iCurrency = Res.iCurrency;

                            // The balance is total minus discount minus deposit. For 1000 with 10%
                            // off and 200 paid, it is 700. It is printed only when a discount or
                            // deposit exists.
                            ByRoomRec.cPrice = cTotalSoFar - cdVat2 - cDepositOrder;
                            ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);
                        }
                    }
                    else
                    {
                        // Without per-line totals, the line's figures roll into the order-wide
                        // sums used by ResTotal.
                        cTotalOrder += cTotalSoFar;
                        cTotalOrderCur += cOrderCurrency;
                        cTotalOrderOther += cOrderOther;
                    }

                    // ByNightRooms returns the element to continue with and a subtotal. The
                    // element replaces XmlSubItem, so sSubTotal is appended to whatever it
                    // returned.
                    Tuple<XmlElement, decimal> bn = ByNightRooms(xmlDoc, XmlSubItem, SubItem, _DBInterface.GetCurrencySymbol(Res.iCurrency));
                    XmlSubItem = bn.Item1;

                    xml = xmlDoc.CreateElement("sSubTotal");
                    textNode = xmlDoc.CreateTextNode(string.Format("{0} {1}", bn.Item2.ToString("0.00"), _DBInterface.GetCurrencySymbol(Res.iCurrency)).ToString());
                    xml.AppendChild(textNode);
                    XmlSubItem.AppendChild(xml);
                }

                // Resets the per-section sums so they now total the reservation-level extras.
                cOrderOther = cOrderCurrency = cTotalSoFar = 0;



                // Reservation extras are listed only for whole-reservation forms, under a
                // ResExtras element.
                if (Res.lstAdds.Count > 0 && iReservationLineId == 0)
                {
                    XmlSubItem = xmlDoc.CreateElement("ResExtras");
                    OrderNode.AppendChild(XmlSubItem);

                    for (int i = 0; i < Res.lstAdds.Count; i++)
                    {
                        sRoomType = "";
                        eCoupons = eCouponType_t.bNotAssigned;

                        // A bold header row comes before the first extra, except on invoices.
                        if (i == 0 && Res.eResMode != FormResMode_t.Invoice)
                        {
                            ByRoomRec = new ByRoomLine();
                            ByRoomRec.bLineDevider = true;
                            ByRoomRec.sDesc = _DBInterface.Translate("Extras", eLang) + " " + _DBInterface.Translate("to", eLang) + " " + _DBInterface.Translate("Reservation", eLang) + ":";
                            ByRoomRec.bBold = true;
                            ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);
                        }

                        Add = Res.lstAdds[i];
                        foreach (ByRoomLine BRL in Process_Adds_Line(eExtrasSection_t.ResExtras, Add, Res.lstAdds, Params, eResFormType, eLang, bNoDisplayTotalInLines, eLineDiscountType, Res))
                        {
                            // Here -777 rows are also left out of the totals. Conversion and VAT
                            // handling match the room extras.
                            if (BRL.cPrice != -888 && BRL.cPrice != -999 && BRL.cPrice != -777)
                            {
                                cTotalSoFar += BRL.cPrice / (Res.iCurrency == Add.iCurrency ? 1 : Res.cExchangeRate);

                                if (Add.iCurrency == iClientCurrency)
                                    cOrderCurrency += BRL.cPrice;
                                else
                                    cOrderOther += BRL.cPrice;

                                if (!(bSetupNoVat && Add.bTuristNoVat))
                                {
                                    cTotalOrder_NoVat += BRL.cPrice / (Res.iCurrency == Add.iCurrency ? 1 : Res.cExchangeRate);
                                }
                            }
                            BRL.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);
                        }
                    }

                    // The extras' sums join the order-wide totals.
                    cTotalOrder += cTotalSoFar;
                    cTotalOrderCur += cOrderCurrency;
                    cTotalOrderOther += cOrderOther;
                }



                // Adds payments not tied to any line, or whose line was not printed (bMarkUsed
                // still 0). Coupon payments stay out. The same exchange-rate rule as the per-line
                // pass applies.
                if (bShowPaid)
                {
                    cDepositOrder = 0;
                    dvPaid = ds.Tables[0].DefaultView;
                    dvPaid.RowFilter = "bCoupon = 0 and (iReservationsLineId = 0 or iReservationsLineId is null or bMarkUsed = 0)";

                    for (int i = 0; i < dvPaid.Count; i++)
                    {
                        cInvoice = Convert.ToDecimal(dvPaid[i]["cInvoices"]);

                        short iCurrency = Convert.ToInt16(dvPaid[i]["iCurrency"]);
                        decimal cExchangeRate = Convert.ToDecimal(dvPaid[i]["cExchangeRate"]);
                        if (iCurrency == iClientCurrency && cExchangeRate == 1) cExchangeRate = Res.cExchangeRate;

                        if (Res.iCurrency != iClientCurrency)
                            cDepositOrder += cInvoice / cExchangeRate;
                        else
                            cDepositOrder += cInvoice;
                    }
                    cDeposit += cDepositOrder;
                }



                bool bNoVat_Printed = false;
                // The ResTotal block is built only for the whole reservation. It is skipped for
                // quotations when quotation totals are turned off.
                if (iReservationLineId == 0) 
                {
                    if (Res.eLineType != eOrderLineType_t.Quotation || ! Params.bNoTotals_Quotation)
                    {
                        XmlSubItem = xmlDoc.CreateElement("ResTotal");
                        OrderNode.AppendChild(XmlSubItem);

                        decimal cVat, cVat1;
                        cVat = cVat1 = 0;





                        // Order-wide currency subtotals are printed only when both currencies
                        // carry amounts.
                        if (cTotalOrderCur > 0 && cTotalOrderOther > 0)
                        {
                            ByRoomRec = new ByRoomLine();
                            ByRoomRec.bLineDevider = true;
                            ByRoomRec.sDesc = _DBInterface.Translate("subtotal", eLang) + " " + _DBInterface.GetCurrencySymbol(iClientCurrency);
                            ByRoomRec.bBold = false;
                            ByRoomRec.bTotal = false;
                            ByRoomRec.iCurrency = iClientCurrency;
                            if (!Res.bPriceWithNoVat)
                                ByRoomRec.cPrice = cTotalOrderCur;
                            else
                                ByRoomRec.cPrice = cTotalOrderCur + cVat + cVat1;
                            ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);

                            ByRoomRec = new ByRoomLine();
                            ByRoomRec.sDesc = _DBInterface.Translate("subtotal", eLang) + " " + _DBInterface.GetCurrencySymbol(Res.iCurrency);
                            ByRoomRec.bGrandTotal = false;
                            ByRoomRec.iCurrency = Res.iCurrency;
                            if (!Res.bPriceWithNoVat)
                                ByRoomRec.cPrice = cTotalOrderOther;
                            else
                                ByRoomRec.cPrice = cTotalOrderOther + cVat + cVat1;
                            ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);
                        }


                        // VAT is computed only when the VAT setting read earlier is on. The
                        // reservation discount first reduces both VAT bases by the same
                        // percentage.
                        if (bChargeCoupons)
                        {
                            if (Res.cDiscount > 0)
                            {
                                cTotalSoFar_NoVat -= cTotalSoFar_NoVat * Res.cDiscount / 100;
                                cTotalOrder_NoVat -= cTotalOrder_NoVat * Res.cDiscount / 100;
                            }


                            // When prices exclude VAT, VAT is added on top: 100 at 17% gives 17.
                            // When prices include VAT, it is taken out: 117 gives 117 - 117 / 1.17
                            // = 17. Rooms use the room rate and extras the general rate.
                            if (Res.bPriceWithNoVat)
                            {
                                cVat = cTotalSoFar_NoVat * cVatRateRooms / Convert.ToDecimal(100);
                                cVat1 = cTotalOrder_NoVat * cVatRate / Convert.ToDecimal(100);
                            }
                            else
                            {
                                cVat = cTotalSoFar_NoVat - cTotalSoFar_NoVat / (1 + cVatRateRooms / 100);
                                cVat1 = cTotalOrder_NoVat - cTotalOrder_NoVat / (1 + cVatRate / 100);
                            }


                            // Without a discount, a net total row and a VAT row are printed before
                            // the main total. With a discount they come after the discount row.
                            if (Res.cDiscount == 0)
                            {
                                ByRoomRec = new ByRoomLine();
                                ByRoomRec.sDesc = _DBInterface.Translate("total", eLang);
                                
                                if (Res.bPriceWithNoVat)
                                {
                                    ByRoomRec.sDesc += " " + (Res.bPriceWithNoVat ? _DBInterface.Translate("WithNoVat", eLang) : "");
                                    bNoVat_Printed = true;
                                }
                                ByRoomRec.bBold = true;
                                ByRoomRec.bGrandTotal = true;
                                ByRoomRec.iCurrency = Res.iCurrency;
                                if (!Res.bPriceWithNoVat)
                                {
                                    ByRoomRec.cPrice = (cTotalOrder - (cTotalOrder * Res.cDiscount / 100)) - cVat - cVat1;
                                }
                                else
                                    ByRoomRec.cPrice = cTotalOrder;
                                
                                ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);


                                ByRoomRec = new ByRoomLine();
                                ByRoomRec.sDesc = _DBInterface.Translate("vat", eLang);
                                ByRoomRec.bBold = true;
                                ByRoomRec.bGrandTotal = true;
                                ByRoomRec.iCurrency = Res.iCurrency;
                                ByRoomRec.cPrice = cVat + cVat1;
                                ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);
                            }
                        }

                        ByRoomRec = new ByRoomLine();
                        ByRoomRec.bLineDevider = true;
                        ByRoomRec.sDesc = _DBInterface.Translate("total", eLang);
                        // Labels the total "with no VAT" or "inc VAT" when the first tax is zero,
                        // the client is not VAT-free, and no earlier row already printed that
                        // label.
                        if (Res.bPriceWithNoVat && Res.cTax_0 == 0 && ! bNoVatClient && ! bNoVat_Printed)
                        {
                            ByRoomRec.sDesc += " - " + _DBInterface.Translate("WithNoVat", eLang);
                            bNoVat_Printed = true;
                        }
                        else  if (!Res.bPriceWithNoVat && Res.cTax_0 == 0 && ! bNoVatClient && ! bNoVat_Printed)
                        {
                            ByRoomRec.sDesc += " - " + _DBInterface.Translate("inc VAT", eLang);
                            bNoVat_Printed = true;
                        }
                        ByRoomRec.bBold = true;
                        ByRoomRec.bGrandTotal = true;
                        ByRoomRec.iCurrency = Res.iCurrency;
                        // When prices exclude VAT, the VAT computed above is added. If VAT is not
                        // charged, it stays 0 and the total is unchanged.
                        if (!Res.bPriceWithNoVat)
                            ByRoomRec.cPrice = cTotalOrder;
                        else
                            ByRoomRec.cPrice = cTotalOrder + cVat + cVat1;
                        if (iAllRooms > 0)
                            ByRoomRec.iQty = Convert.ToInt16(iAllRooms);

                        ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);

                        decimal cdVat = 0;
                        if (Res.cDiscount > 0)
                        {
                            ByRoomRec = new ByRoomLine();
                            ByRoomRec.sDesc = _DBInterface.Translate("Discount", eLang) + " " + Res.cDiscount.ToString() + "%";
                            ByRoomRec.bBold = true;
                            ByRoomRec.iCurrency = Res.iCurrency;
                            // The order discount is a percentage of the grand total. It also feeds
                            // the balance below.
                            ByRoomRec.cPrice = cdVat = cTotalOrder * Res.cDiscount / 100;
                            ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);

                            if (bChargeCoupons)
                            {
                                ByRoomRec = new ByRoomLine();
                                ByRoomRec.sDesc = _DBInterface.Translate("total", eLang) + " " + _DBInterface.Translate("WithNoVat", eLang);
                                ByRoomRec.bBold = true;
                                ByRoomRec.bGrandTotal = true;
                                ByRoomRec.iCurrency = Res.iCurrency;
                                ByRoomRec.cPrice = cTotalOrder - (cTotalOrder * Res.cDiscount / 100) - cVat - cVat1;
                                ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);

                                ByRoomRec = new ByRoomLine();
                                ByRoomRec.sDesc = _DBInterface.Translate("vat", eLang);
                                ByRoomRec.bBold = true;
                                ByRoomRec.bGrandTotal = true;
                                ByRoomRec.iCurrency = Res.iCurrency;
                                ByRoomRec.cPrice = cVat + cVat1;
                                ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);
                            }
                        }

                        if (Res.cTax_0 > 0)
                        {
                            ByRoomRec = new ByRoomLine();
                            // Each non-zero tax gets a row labelled from tax settings 1, 2 or 3. A
                            // missing settings row throws and the method returns false.
                            ByRoomRec.sDesc = (_DBInterface.dsTaxSettings(iItemId, 1).Tables[0].Rows[0]["sDesc"]).ToString();
                            ByRoomRec.bBold = true;
                            ByRoomRec.iCurrency = Res.iCurrency;
                            ByRoomRec.cPrice = Res.cTax_0;
                            ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);
                        }

                        if (Res.cTax_1 > 0)
                        {
                            ByRoomRec = new ByRoomLine();
                            ByRoomRec.sDesc = (_DBInterface.dsTaxSettings(iItemId, 2).Tables[0].Rows[0]["sDesc"]).ToString();
                            ByRoomRec.bBold = true;
                            ByRoomRec.iCurrency = Res.iCurrency;
                            ByRoomRec.cPrice = Res.cTax_1;
                            ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);
                        }

                        if (Res.cTax_2 > 0)
                        {
                            ByRoomRec = new ByRoomLine();
                            ByRoomRec.sDesc = (_DBInterface.dsTaxSettings(iItemId, 3).Tables[0].Rows[0]["sDesc"]).ToString();
                            ByRoomRec.bBold = true;
                            ByRoomRec.iCurrency = Res.iCurrency;
                            ByRoomRec.cPrice = Res.cTax_2;
                            ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);
                        }



                        // The deposit shown is the reservation commission. Only when the
                        // commission is zero and bShowPaid is set are the collected payments used
                        // instead.
                        cDepositOrder = Res.cCommission;
                        if (Res.cCommission == 0 & bShowPaid) cDepositOrder = cDeposit;
                        if (cDepositOrder > 0)
                        {
                            ByRoomRec = new ByRoomLine();
                            ByRoomRec.sDesc = _DBInterface.Translate("Deposit", eLang);
                            ByRoomRec.bBold = true;
                            ByRoomRec.iCurrency = Res.iCurrency;
                            ByRoomRec.cPrice = cDepositOrder;
                            ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);
                        }



                        if (cdVat > 0 || cDepositOrder > 0 || Res.cTax_0 > 0)
                        {
                            ByRoomRec = new ByRoomLine();
                            ByRoomRec.sDesc = _DBInterface.Translate("Balance", eLang);

                            if (Res.bPriceWithNoVat && Res.cTax_0 == 0 && !bNoVatClient)
                            {
                                ByRoomRec.sDesc += " - " + _DBInterface.Translate("WithNoVat", eLang);
                            }
                            ByRoomRec.bGrandTotal = true;
                            ByRoomRec.bBold = true;
                            ByRoomRec.iCurrency = Res.iCurrency;
                            // Balance is total minus discount minus deposit plus all three taxes.
                            // For 1000 with 100 off, 200 deposit and 50 tax, it is 750.
                            ByRoomRec.cPrice = cTotalOrder - cdVat - cDepositOrder + Res.cTax_0 + Res.cTax_1 + Res.cTax_2;
                            ByRoomRec.Xsl(ref xmlDoc, ref XmlSubItem, _DBInterface, eLang, ref OrderNode);
                        }
                    }

                }

                // For quotations with events, every column of each extra row is copied as a child
                // element named after the column.
                if (Res.eLineType == eOrderLineType_t.Quotation && Params.bEventsNConferences)
                {
                    DataView dv = _DBInterface.dvReservationFormAdds(Res.iItemId, Res.eLineType, Res.iOrderId, -1, true);
                    if (dv != null)
                    {
                        bool bHaveVatAdds = false;
                        bool bHaveNoVatAdds = false;
                        for (int r = 0; r < dv.Count; r++)
                        {

                            XmlElementAdd = xmlDoc.CreateElement("Adds");
                            OrderNode.AppendChild(XmlElementAdd);

                            for (int c = 0; c < dv.Table.Columns.Count; c++)
                            {
                                // Scans cAdds until both kinds have been seen. A positive price
                                // marks "with price"; zero, negative or unreadable values mark
                                // "zero price".
                                if (dv.Table.Columns[c].ColumnName == "cAdds" && ! (bHaveNoVatAdds  && bHaveVatAdds)  )
                                {
                                    decimal cPrice = 0;
                                    try
                                    {
                                        cPrice = Convert.ToDecimal(dv.Table.Rows[r][c]);
                                    }
                                    catch { }
                                    if (cPrice > 0) bHaveVatAdds = true;
                                    else bHaveNoVatAdds = true;
                                }


                                xml = xmlDoc.CreateElement(dv.Table.Columns[c].ColumnName);
                                textNode = xmlDoc.CreateTextNode(dv.Table.Rows[r][c].ToString());
                                xml.AppendChild(textNode);
                                XmlElementAdd.AppendChild(xml);
                            }
                        }

                        int iAddsCount = 0;
                        // The extras count and the two flags go under OrderNode itself, not under
                        // each Adds element.
                        try { iAddsCount = dv.Count; } catch { iAddsCount = 0; }


                        xml = xmlDoc.CreateElement("iAdds");
                        textNode = xmlDoc.CreateTextNode(iAddsCount.ToString());
                        xml.AppendChild(textNode);
                        OrderNode.AppendChild(xml);

                        xml = xmlDoc.CreateElement("iAdds_WithPrice");
                        textNode = xmlDoc.CreateTextNode(bHaveVatAdds ? "1" : "0");
                        xml.AppendChild(textNode);
                        OrderNode.AppendChild(xml);

                        xml = xmlDoc.CreateElement("iAdds_ZeroPrice");
                        textNode = xmlDoc.CreateTextNode(bHaveNoVatAdds ? "1" : "0");
                        xml.AppendChild(textNode);
                        OrderNode.AppendChild(xml);
                    }
                }

            }
            catch (Exception)
            {
                // Any exception ends the build. The method reports false, and the XML written so
                // far stays in the document.
                bRes = false;
            }

            return bRes;
        }
        #endregion
    }
}
