/*
 * Builds parts of a reservation confirmation from the reservation's data. It turns one extra (add)
 * line into display rows: child and adult price rows, coupon rows, activity time slots, meal dates
 * and a voucher barcode row. It writes payment schedules into an XML order node and moves the
 * price of extras flagged for it onto room sub-items. It also picks the stored card text for the
 * order. The methods share instance state such as _DBInterface, iItemId, lstSubItems, lstAdds and
 * sCCard, and most of them swallow exceptions, so a failure leaves partial output rather than
 * stopping the caller.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using EZCommon;
using System.Data;

namespace GalvaRix
{
    public abstract partial class BCReservation
    {
        // ----------------------- Process_Adds_Line
        private List<ByRoomLine> Process_Adds_Line(eExtrasSection_t eExtrasSection, CAdd A, List <CAdd> lstAdds, ResConfirmationParams Params, eResFormType_t eResFormType, eLang_t eLang, Boolean bHideLinePrice, eLineDiscountType_t eLineDiscountType, BCReservation Res)
        {
            // Rows for this add, in display order. The list is returned empty when a package
            // line's extra is set to hide package lines.
            List<ByRoomLine> lstByRoomLines = new List<ByRoomLine>();
            // True when the add is shown as a separate child row followed by an adult row instead
            // of one combined row.
            Boolean bDevided = false;
            String sCoupon = "";
            ByRoomLine LastLine = null;
            eCouponType_t eCouponType = eCouponType_t.None;

            // For a package line, finds the parent line by matching iLineId to
            // iPackageParentLineId and loads that line's extra. Any exception here is ignored and
            // the line is processed normally.
            try
            {
                if (A.bIsPackageLine)
                {
                    int iExtraId = 0;
                    // The search ends at the first parent line with a non-zero extra id. If none
                    // matches, Fill receives extra id 0.
                    for (int i = 0; iExtraId == 0 && i < lstAdds.Count; i++)
                        if (lstAdds[i].iLineId == A.iPackageParentLineId)
                        {
                            iExtraId = lstAdds[i].iExtraId;
                        }

                    CExtra Extra = new CExtra (_DBInterface);
                    Extra.Fill (A.iItemId, (short) iExtraId);
                    if (Extra.bHidePackageLines)
                        return lstByRoomLines;
                }
            }
            catch { }

            LastLine = null;
            // A split is only tried when both children and adults are present at different unit
            // prices and the line is not a coupon.
            if (A.iQty_Child > 0 && A.iQty_Adult > 0 && A.cUnitPrice_Adult != A.cUnitPrice_Child && !A.bCoupon)
            {
                // The split happens only if the parts add up exactly to the line price. Example: 2
                // children at 50 plus 1 adult at 100, minus discount 20, equals cPrice 180, so
                // bDevided is true.
                bDevided = (A.cUnitPrice_Child * ((decimal)A.iQty_Child) + A.cUnitPrice_Adult * ((decimal)A.iQty_Adult) - A.cDiscount == A.cPrice);
                if (bDevided)
                {
                    LastLine = new ByRoomLine();
                    LastLine.sDesc = A.sDesc;
                    LastLine.iQty = A.iQty_Child;
                    Decimal cLastLineDiscount = 0;
                    Decimal cLastDiscountPercent = 0;
                    if (A.cDiscount > 0)
                    {
                        // Derives the discount percent from the price against the gross. Example:
                        // a gross of 200 and cPrice 180 give 10.
                        cLastDiscountPercent = 100 - A.cPrice * 100 / (A.cUnitPrice_Adult * ((decimal)A.iQty_Adult) + A.cUnitPrice_Child * ((decimal)A.iQty_Child));
                        Decimal cTmp = cLastDiscountPercent * (A.cUnitPrice_Adult * ((Decimal)A.iQty_Adult)) / 100;
                        cTmp += cLastDiscountPercent * (A.cUnitPrice_Child * ((decimal)A.iQty_Child)) / 100;
                        // If that percent reproduces cDiscount exactly, the child row gets the
                        // percent of its own gross. Otherwise it gets cDiscount scaled by the
                        // child share of the gross, e.g. 20 * 100/200 = 10.
                        if (A.cDiscount == cTmp)
                            cLastLineDiscount = A.cUnitPrice_Child * ((decimal)A.iQty_Child) * cLastDiscountPercent / 100;
                        else
                            cLastLineDiscount = (A.cDiscount) * ((decimal)(A.cUnitPrice_Child * ((Decimal)A.iQty_Child) / (A.cUnitPrice_Child * (Decimal)A.iQty_Child + A.cUnitPrice_Adult * ((Decimal)A.iQty_Adult))));
                    }
                    // The child discount is rounded to 2 places, and the adult row later takes the
                    // remainder, so the two row discounts add up to cDiscount.
                    LastLine.cDiscount = Math.Round ( cLastLineDiscount, 2);
                    LastLine.cUnitPrice = A.cUnitPrice_Child;
                    LastLine.iCurrency = A.iCurrency;
                    LastLine.cPrice = ((decimal)A.iQty_Child) * A.cUnitPrice_Child - LastLine.cDiscount;
                    LastLine.bLineDevider = true;
                    lstByRoomLines.Add(LastLine);
                }
            }

            // In a split this is the adult row with an empty description, because the child row
            // above carries the description and the divider flag.
            ByRoomLine L = new ByRoomLine();
            L.bLineDevider = !A.bIsPackageLine && !bDevided;
            L.eFontSize = (A.bIsPackageLine == true ? eFontSize_t.Size10toZero : eFontSize_t.Size12);

            L.sDesc = bDevided == true ? "" : A.sDesc;
            L.iQty = (bDevided == true ? A.iQty_Adult : A.iQty);

            sCoupon = "";
            // Min stays the coupon type for non-coupon lines. Only coupons become Percent or
            // Amount.
            eCouponType = eCouponType_t.Min;
            if (A.bCoupon)
            {
                try
                {
                    // The coupon name comes from the first row of the coupon type data. Any
                    // failure leaves it empty.
                    sCoupon = _DBInterface.dsCouponTypes(A.iCouponItemId, A.iCouponId).Tables[0].Rows[0]["sDesc"].ToString();
                }
                catch { }
                if (sCoupon == null)
                    sCoupon = "";

                // A coupon with a positive discount counts as Percent and later gets an extra
                // detail row. Otherwise it counts as Amount.
                eCouponType = A.cDiscount > System.Decimal.Zero ? eCouponType_t.Percent : eCouponType_t.Amount;
            }


            // Package lines get no price fields at all.
            if (!A.bIsPackageLine)
            {
                if (A.bCoupon == true)
                {
                    if (eCouponType == eCouponType_t.Amount)
                    {
                        // Amount coupons get a fixed negative price and no unit price. Their
                        // coupon name is appended to the description only when the parameters
                        // allow it.
                        L.cPrice = -888;
                        if (Params.bResForm_Display_CouponName && sCoupon.Length > 0)
                            L.sDesc += ", " + _DBInterface.Translate("Coupon", eLang) + ": " + sCoupon;
                    }
                    else
                    {
                        // Percent coupons get a fixed negative unit price. Their price is the
                        // adult share in a split, or the full line price otherwise.
                        L.cUnitPrice = -999;
                        L.iCurrency = A.iCurrency;
                        L.cPrice = (bDevided == true ? ((decimal)A.iQty_Adult) * A.cUnitPrice_Adult : A.cPrice);
                        if (bHideLinePrice)
                        {
                            L.cUnitPrice = L.cPrice = -999;
                        }
                    }
                }
                else
                {
                    // In the Rooms section of a Simple form the row only gets a fixed negative
                    // price, with no unit price or discount.
                    if (eExtrasSection == eExtrasSection_t.Rooms && eResFormType == eResFormType_t.Simple)
                    {
                        L.cPrice = -777;
                    }
                    else
                    {
                        L.cUnitPrice = (bDevided == true ? A.cUnitPrice_Adult : A.cUnitPrice);
                        L.iCurrency = A.iCurrency;
                        Decimal cLastLineDiscount = 0;
                        if (bDevided)
                        {
                            // The adult discount is the remainder after the child row's rounded
                            // discount. Example: with cDiscount 20 and a child share of 6.67, the
                            // adult row gets 13.33.
                            cLastLineDiscount = A.cDiscount - (LastLine == null ? 0 : LastLine.cDiscount);
                            L.cPrice = ((decimal)A.iQty_Adult) * A.cUnitPrice_Adult - cLastLineDiscount;
                        }
                        else
                        {
                            L.cPrice = A.cPrice;
                            cLastLineDiscount = A.cDiscount;
                        }

                        if (eLineDiscountType == eLineDiscountType_t.Amount)
                            L.cDiscount = cLastLineDiscount;
                        else
                        {
                            // The percent is taken against unit price times quantity. Example:
                            // discount 10 on 2 x 100 gives 5. A zero quantity or zero unit price
                            // gives 0 instead of dividing by zero.
                            L.cDiscount = L.iQty == 0 || L.cUnitPrice == 0 ? 0 : ((cLastLineDiscount) / (L.cUnitPrice * (decimal)L.iQty)) * 100;
                            L.bDiscountPercent = true;
                        }
                        // Computed before the hide step below, so the net unit price survives even
                        // when the price fields are hidden.
                        L.cUnitPrice_AfterDiscount = L.iQty == 0 ? 0 : (L.cPrice / (decimal)L.iQty);

                        // Hiding overwrites only the unit price and the price. The discount and
                        // the net unit price are left as set.
                        if (bHideLinePrice)
                        {
                            L.cUnitPrice = L.cPrice = -999;
                        }
                    }
                }
            }

            // A date is set only for adds that are not activities or meals and are not charged per
            // person or nightly.
            if (!A.bIsActivity && !A.bIsMeal && A.eDebitType != eDebitType_t.byPerson && A.eDebitType != eDebitType_t.Nightly)
            {
                if (eExtrasSection == eExtrasSection_t.Rooms)
                {
                    // For event packages the date is blanked when it matches the reservation date.
                    // The match compares dtValue formatted as MM/dd/yyyy against the Res.sDate
                    // string.
                    if (Res.eLineType == eOrderLineType_t.EventPackages && A.dtValue.ToString("MM/dd/yyyy") == Res.sDate)
                        L.sDate = "";
                    else
                    {
                        // A dtValue earlier than the fixed cutoff date is not shown. The
                        // reservation's own date, parsed through CDateTime, is shown instead.
                        if (A.dtValue < Convert.ToDateTime("2001-02-02"))
                        {
                            CDateTime R = new CDateTime();
                            R.SetDate(Res.sDate);
                            L.sDate = R.dtDate.ToString("dd/MM/yyyy");
                        } else
                            L.sDate = A.dtValue.ToString("dd/MM/yyyy");

                    }
                }
                else
                    L.sDate = A.dtValue.ToString("dd/MM/yyyy");

                // A timed add with a "~" range becomes a SpecialLine with the time range put in
                // front of the date. Example: "10:00~12:00" and date d give "10:00-12:00 d".
                if (A.bTiming && A.sdtTime.Length > 1 && A.sdtTime.Contains("~"))
                {
                    L.eLineType = eResConfLineType_t.SpecialLine;
                    L.sDate = A.sdtTime + " " + L.sDate;
                    L.sDate = L.sDate.Replace("~", "-");
                }
            }
            // A meal with exactly one timing shows that timing's date. Outside Agenda mode,
            // Caravan extras move it one day later. Meals with several timings get one row per
            // date further down.
            if (A.bIsMeal && A.lstMealsTiming != null && A.lstMealsTiming.Count == 1)
            {
                if (Res.eResMode != FormResMode_t.Agenda)
                {
                    L.sDate = ((BCMealTimingLine)A.lstMealsTiming[0]).dtDate.AddDays(A.eExtraType == eExtraType_t.Caravan ? 1 : 0).ToString("dd/MM/yyyy");
                }
                else
                {
                    L.sDate = ((BCMealTimingLine)A.lstMealsTiming[0]).dtDate.ToString("dd/MM/yyyy");
                }
            }
            // bAdd is true only for adds without meal timings.
            L.bAdd = A.lstMealsTiming == null || A.lstMealsTiming.Count == 0 ? true : false;

            // The per-unit wording comes from eAddsDebitType. Debit types not listed leave
            // sDescDate unset.
            switch (A.eAddsDebitType)
            {
                case eDebitType_t.byPerson:
                    L.sDescDate = "per person each night";
                    break;
                case eDebitType_t.byChilds:
                    L.sDescDate = "per person";
                    break;
                case eDebitType_t.Nightly:
                    L.sDescDate = "per night";
                    break;
                case eDebitType_t.Once:
                    L.sDescDate = "per stay";
                    break;
            }
            lstByRoomLines.Add(L);

            // Percent coupons get a small extra row. Example text: "+ Coupon: Name (No), Value:
            // 20.00" followed by the currency symbol. Each part is left out when its source is
            // empty.
            if (A.bCoupon == true && eCouponType == eCouponType_t.Percent)
            {
                L = new ByRoomLine();
                String sLine = "";
                if (sCoupon.Length > 0)
                {
                    sCoupon = _DBInterface.Translate("Coupon", eLang) + ": " + sCoupon;
                    sLine += sCoupon;
                }
                if(A.sCouponNo.Length >0)
                    sLine += " (" + A.sCouponNo + ")";
                if (sLine.Length > 0)
                    sLine += ", ";
                sLine += _DBInterface.Translate("Value", eLang) + ": " + A.cDiscount.ToString("N2") + _DBInterface.GetCurrencySymbol(A.iCurrency);
                L.sDesc = "+ " + sLine;
                L.cPrice = -888;
                L.eFontSize = eFontSize_t.Size10toZero;
                lstByRoomLines.Add(L);
            }

            // For event activities, rows are grouped by runs of equal start and end times. Each
            // group becomes one row whose quantity is the sum of the group's quantities.
            if (A.bIsActivity && A.iQty > 0 && Res.eLineType == eOrderLineType_t.Event)
            {
                DataSet ds = null;
                ds = _DBInterface.dsActivities_ByAddsLine(Res.iItemId, A.iLineId);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    L = new ByRoomLine();
                    L.eFontSize = eFontSize_t.Size10toZero;
                    // The first row's start time is kept as an unformatted string. A missing or
                    // empty value falls back to the fixed default date.
                    try { L.sDate = ds.Tables[0].Rows[0]["dtStart"].ToString(); }
                    catch { L.sDate = "2001-01-01"; }
                    if (string.IsNullOrEmpty(L.sDate))
                        L.sDate = "2001-01-01";
                    DateTime dtEnd = Convert.ToDateTime("2001-01-01");

                    try { dtEnd = Convert.ToDateTime( ds.Tables[0].Rows[0]["dtEnd"].ToString()); }
                    catch { dtEnd = Convert.ToDateTime("2001-01-01"); }

                    DateTime dtTemp = Convert.ToDateTime(L.sDate);
                    try { L.iQty = Convert.ToInt16(ds.Tables[0].Rows[0]["iQty"].ToString()); }
                    catch { L.iQty = 0; }
                    L.sDesc = " - " + _DBInterface.Translate("dtAndTime", eLang);

                    // Rows are taken in the order the query returns them and are not sorted here,
                    // so equal time slots that are not next to each other become separate rows.
                    for (int i = 1; ds != null && i < ds.Tables[0].Rows.Count; i++)
                    {
                        DateTime dtStart = Convert.ToDateTime("2001-01-01");
                        try { dtStart = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtStart"]); }
                        catch { dtStart = Convert.ToDateTime("2001-01-01"); }
                        DateTime dtEnd2 = Convert.ToDateTime("2001-01-01");
                        try { dtEnd2 = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtEnd"]); }
                        catch { dtEnd2 = Convert.ToDateTime("2001-01-01"); }
                        int iQty = 0;
                        try { iQty = Convert.ToInt32(ds.Tables[0].Rows[i]["iQty"]); }
                        catch { iQty = 0; }

                        // The current group's start is re-parsed from L.sDate, which holds an
                        // unformatted DateTime string until the row is emitted.
                        if (Convert.ToDateTime(L.sDate) != dtStart || dtEnd != dtEnd2)
                        {
                            L.sDesc = " - " + _DBInterface.Translate("dtAndTime", eLang);
                            dtTemp = Convert.ToDateTime(L.sDate);
                            // Non-English output puts the date before the time. English output
                            // puts the time first.
                            if (eLang != eLang_t.English)
                                L.sDate = "  " + dtTemp.ToString("dd/MM/yyyy") + " " + dtTemp.ToShortTimeString();
                            else
                                L.sDate = "  " + dtTemp.ToString("HH:mm") + " " + dtTemp.ToString("dd/MM/yyyy");

                            lstByRoomLines.Add(L);
                            L = new ByRoomLine();
                            L.eFontSize = eFontSize_t.Size10toZero;
                            L.iQty = (short)iQty;
                            L.sDate = (dtStart).ToString();
                            dtEnd = dtEnd2;
                            L.sDesc = " - " + _DBInterface.Translate("dtAndTime", eLang);
                        }
                        else
                        {
                            L.iQty += (short)iQty;
                        }
                    }
                    // Emits the last group, which the loop never adds.
                    L.sDesc = " - " + _DBInterface.Translate("dtAndTime", eLang);
                    dtTemp = Convert.ToDateTime(L.sDate);
                    if (eLang != eLang_t.English)
                        L.sDate = "  " + dtTemp.ToString("dd/MM/yyyy") + " " + dtTemp.ToShortTimeString();
                    else
                        L.sDate = "  " + dtTemp.ToString("HH:mm") + " " + dtTemp.ToString("dd/MM/yyyy");

                    lstByRoomLines.Add(L);
                }
            }
            else if (eExtrasSection == eExtrasSection_t.Rooms && A.bIsMeal && A.iQty > 0 && A.lstMealsTiming != null && A.lstMealsTiming.Count > 1)
            {
                // In the Rooms section, a meal with several timings gets one row per timing. Each
                // row's quantity is adults plus children, and Caravan extras move the date one day
                // later here without any check on Agenda mode.
                for (int i = 0; i < A.lstMealsTiming.Count; i++)
                {
                    L = new ByRoomLine();
                    L.sDesc = " - " + _DBInterface.Translate("date", eLang);
                    L.iQty = Convert.ToInt16(((BCMealTimingLine)A.lstMealsTiming[i]).iAdults + ((BCMealTimingLine)A.lstMealsTiming[i]).iChilds);

                    L.sDate = "  " + ((BCMealTimingLine)A.lstMealsTiming[i]).dtDate.AddDays(A.eExtraType == eExtraType_t.Caravan ? 1 : 0).ToString("dd/MM/yyyy");

                    lstByRoomLines.Add(L);
                }
            }

            // A voucher row whose description is the realize code in both language branches. Its
            // quantity is a fixed negative value and its date is empty.
            if (!string.IsNullOrEmpty(A.sRealizeCode) && !A.bIsPackageHeader)
            {
                L = new ByRoomLine();
                if (eLang == eLang_t.English)
                {
                    L.sDesc = A.sRealizeCode;
                }
                else
                {
                    L.sDesc = A.sRealizeCode;
                }
                L.iQty = -999;
                L.sDate = "";
                try
                {
                    // The barcode encodes the voucher address with the realize code appended as
                    // the query string. If generation fails, the row is still added, just without
                    // a picture.
                    EzBarcode oBarCodeGen = new EzBarcode();
                    String sTmp = String.Format("https://secure.voucher.example/Secure/RealizeVoucher_2?{0}", A.sRealizeCode);
                    oBarCodeGen.Generate(sTmp);
                    L.sImage = oBarCodeGen.ImageAsString();
                    L.bPic = true;
                }
                catch { }
                lstByRoomLines.Add(L);
            }
            return lstByRoomLines;
        }

        // ----------------------- XmlPaymentList []
        private void xmlPaymentList(DataSet ds, ref XmlDocument xmlDoc, ref XmlElement OrderNode, Boolean bMnthlyPay_CoordinatePayments)
        {
            // Writes one Payment element per stored row, in dtStart order, each holding sdtStart
            // and cAmount children. An exception ends the loop, and elements already appended stay
            // in the document.
            try
            {
                XmlElement subNode, PaymentNode;
                XmlText text;
                String sAmount;
                Decimal cAmount;
                int iMnthFromStart = 0;

                DateTime dtPaymentStartDate;
                DataRowView R;
                DataView dv = ds.Tables[0].DefaultView;
                dv.Sort = "dtStart";

                for (int i = 0; i < dv.Count; i++)
                {
                    PaymentNode = xmlDoc.CreateElement("Payment");
                    OrderNode.AppendChild(PaymentNode);
                    R = dv[i];
                    dtPaymentStartDate = Convert.ToDateTime(R["dtStart"]);
                    sAmount = R["sValue"].ToString();
                    // 7/2 = 3.5 formats with N2 as "3.50" in the current culture, so the character
                    // at index 1 is that culture's decimal separator. The stored "." is swapped
                    // for it, e.g. "12.5" becomes "12,5" under a comma culture.
                    String sTmp = (Convert.ToDecimal(7) / Convert.ToDecimal(2)).ToString("N2").Substring(1, 1);
                    sAmount = sAmount.Replace(".", sTmp);
                    // An amount that does not parse is written as 0.00.
                    try { cAmount = Convert.ToDecimal(sAmount); }
                    catch { cAmount = 0; }
                    iMnthFromStart = Convert.ToInt32 (R["iPaymentIndex"]);
                    // The payment date is the row start plus iPaymentIndex months.
                    dtPaymentStartDate = dtPaymentStartDate.AddMonths(iMnthFromStart);
                    // When payments are coordinated, every payment after index 0 moves to the
                    // first day of its month. Example: day 17 minus 16 days gives day 1.
                    if (bMnthlyPay_CoordinatePayments && iMnthFromStart > 0)
                        dtPaymentStartDate = dtPaymentStartDate.AddDays(-1 * dtPaymentStartDate.Day + 1);

                    subNode = xmlDoc.CreateElement("sdtStart");
                    text = xmlDoc.CreateTextNode(dtPaymentStartDate.ToShortDateString());
                    subNode.AppendChild(text);
                    PaymentNode.AppendChild(subNode);

                    subNode = xmlDoc.CreateElement("cAmount");
                    text = xmlDoc.CreateTextNode(Convert.ToDecimal(cAmount).ToString("N2"));
                    subNode.AppendChild(text);
                    PaymentNode.AppendChild(subNode);
                }
                return;
            }
            catch (Exception)
            {

            }
        }

        // ----------------------- xmlPaymentList_NoRLL []
        private void xmlPaymentList_NoRLL(DateTime dtStart, short iNights, Decimal cMonthlyFee, Decimal cTotal, ref  XmlDocument xmlDoc, ref XmlElement OrderNode)
        {
            // Builds a schedule from the stay itself. With a monthly fee it writes one payment per
            // whole month and then the remainder. Without one it charges actual calendar-month
            // lengths at a daily rate and then the remainder.
            try
            {
                XmlElement subNode, PaymentNode;
                XmlText text;

                Int32 iCountOfMonths = 0;
                Int32 iDays = 0;
                DateTime dtDateTo = dtStart;
                Decimal cDayPrice = 0;
                // The daily rate is used only when there is no monthly fee. Zero nights throws
                // here, the exception is caught, and no payments are written.
                if (cMonthlyFee == 0)
                    cDayPrice = cTotal / iNights;
                Decimal cCount = 0;

                // CMisc.SetiMonthiDays splits the stay into whole months and leftover days. Each
                // month payment is dated one calendar month after the previous one.
                if (cMonthlyFee > 0)
                {
                    // ---- Setting  Monthes and Days
                    CMisc.SetiMonthiDays(dtStart, iNights, ref iCountOfMonths, ref iDays);
                    // --- Setting Monthes
                    for (int i = 0; i < iCountOfMonths; i++)
                    {
                        PaymentNode = xmlDoc.CreateElement("Payment");
                        OrderNode.AppendChild(PaymentNode);

                        subNode = xmlDoc.CreateElement("sdtStart");
                        text = xmlDoc.CreateTextNode(dtDateTo.ToShortDateString());
                        subNode.AppendChild(text);
                        PaymentNode.AppendChild(subNode);

                        subNode = xmlDoc.CreateElement("cAmount");
                        text = xmlDoc.CreateTextNode(Convert.ToDecimal(cMonthlyFee).ToString("N2"));
                        subNode.AppendChild(text);
                        PaymentNode.AppendChild(subNode);

                        dtDateTo = dtDateTo.AddMonths(1);
                    }

                    // -- Setting the Days
                    if (iDays > 0)
                    {
                        PaymentNode = xmlDoc.CreateElement("Payment");
                        OrderNode.AppendChild(PaymentNode);

                        subNode = xmlDoc.CreateElement("sdtStart");
                        text = xmlDoc.CreateTextNode(dtDateTo.ToShortDateString());
                        subNode.AppendChild(text);
                        PaymentNode.AppendChild(subNode);

                        subNode = xmlDoc.CreateElement("cAmount");
                        // The remainder is total minus the fees already charged. It is written
                        // only when there are leftover days, even if the total differs from months
                        // times fee.
                        text = xmlDoc.CreateTextNode((cTotal - iCountOfMonths * cMonthlyFee).ToString("N2"));
                        subNode.AppendChild(text);
                        PaymentNode.AppendChild(subNode);
                    }
                }
                else
                {
                    // Whole months are charged while a full month from the current date still ends
                    // before the last night (start + nights - 1). Example: 45 nights starting at
                    // the beginning of a 31-day month give one 31-day payment, then the remainder
                    // a month later.
                    if (dtDateTo.AddMonths(1) < dtStart.AddDays(iNights - 1))
                        while (dtDateTo.AddMonths(1) < dtStart.AddDays(iNights - 1))
                        {
                            // The day count is the real length of that calendar month, so payments
                            // vary between 28 and 31 days' worth.
                            iDays = (dtDateTo.AddMonths(1) - dtDateTo).Days;
                            PaymentNode = xmlDoc.CreateElement("Payment");
                            OrderNode.AppendChild(PaymentNode);

                            subNode = xmlDoc.CreateElement("sdtStart");
                            text = xmlDoc.CreateTextNode(dtDateTo.ToShortDateString());
                            subNode.AppendChild(text);
                            PaymentNode.AppendChild(subNode);

                            subNode = xmlDoc.CreateElement("cAmount");
                            text = xmlDoc.CreateTextNode((iDays * cDayPrice).ToString("N2"));
                            subNode.AppendChild(text);
                            PaymentNode.AppendChild(subNode);
                            cCount += (iDays * cDayPrice);
                            dtDateTo = dtDateTo.AddMonths(1);
                        }
                    // The remainder payment is written only when something is still left.
                    if (cTotal - cCount > 0)
                    {
                        PaymentNode = xmlDoc.CreateElement("Payment");
                        OrderNode.AppendChild(PaymentNode);

                        subNode = xmlDoc.CreateElement("sdtStart");
                        text = xmlDoc.CreateTextNode(dtDateTo.ToShortDateString());
                        subNode.AppendChild(text);
                        PaymentNode.AppendChild(subNode);

                        subNode = xmlDoc.CreateElement("cAmount");
                        text = xmlDoc.CreateTextNode((cTotal - cCount).ToString("N2"));
                        subNode.AppendChild(text);
                        PaymentNode.AppendChild(subNode);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        // ----------------------------------------
        private Boolean OverLoad_Extras_On_Rooms()
        {
            // Moves the price of extras whose CExtra has bOverLoadOnRoom onto rooms and zeroes the
            // extra. The method returns false on any exception, possibly after some prices have
            // already moved.
            Boolean bRes = true;
            try
            {
                // -------------- merge extras into rooms
                for (int iSubItem = 0; lstSubItems != null && iSubItem < lstSubItems.Count; iSubItem++)
                {
                    // For adds on a sub-item, the net price is added to that sub-item and the add
                    // is cleared. Example: price 50 with discount 5 adds 45.
                    for (int iIndex = 0; iIndex < lstSubItems[iSubItem].lstAdds.Count; iIndex++)
                    {
                        CAdd A = lstSubItems[iSubItem].lstAdds[iIndex];

                        CExtra E = new CExtra(_DBInterface);
                        E.Fill(iItemId, A.iExtraId);
                        if (E.bOverLoadOnRoom && !A.bIsPackageLine)
                        {
                            decimal cThisPrice = lstSubItems[iSubItem].lstAdds[iIndex].cPrice - lstSubItems[iSubItem].lstAdds[iIndex].cDiscount; ;
                            lstSubItems[iSubItem].cPrice += cThisPrice;
                            lstSubItems[iSubItem].cUnitPrice += cThisPrice;

                            lstSubItems[iSubItem].lstAdds[iIndex].cPrice = 0;
                            lstSubItems[iSubItem].lstAdds[iIndex].cUnitPrice = 0;
                            lstSubItems[iSubItem].lstAdds[iIndex].cDiscount = 0;
                        }
                    }
                }

                // Top-level adds are spread over sub-items only when at least one sub-item exists.
                if (lstSubItems != null && lstSubItems.Count > 0)
                {
                    for (int iAdds = 0; lstAdds != null && iAdds < lstAdds.Count; iAdds++)
                    {
                        CAdd A = lstAdds[iAdds];
                        CExtra E = new CExtra(_DBInterface);
                        E.Fill(iItemId, A.iExtraId);
                        if (E.bOverLoadOnRoom && !A.bIsPackageLine)
                        {
                            int iAdults = A.iQty;
                            int iAdultsTaked = A.iQty_Adult;
                            int iChildsTaked = A.iQty_Child;
                            // Coupons move no money, but their price fields are still zeroed at
                            // the end.
                            decimal cLeftMoney = A.bCoupon ? 0 : A.cPrice;


                            // ---------------- split by rooms
                            int iIndex = 0;
                            CSubItem RoomIndex = null;
                            // Round-robin over rooms. Each turn, a room gets its per-person amount
                            // or the unit price, capped at what is left, and a zero or negative
                            // amount takes all that is left. Example: price 300, unit 100 and 2
                            // rooms give 100, 100, then 100 again to the first room. Discount
                            // follows in the same proportion, and cPrice is positive whenever the
                            // loop runs.
                            while (cLeftMoney > 0)
                            {
                                RoomIndex = lstSubItems[iIndex++];
                                if (iIndex >= lstSubItems.Count)
                                    iIndex = 0;
                                decimal cMoneyForLine = 0;
                                switch (E.eDebitType)
                                {
                                    case eDebitType_t.byPerson:
                                    case eDebitType_t.byChilds:
                                        cMoneyForLine = ((decimal)RoomIndex.iAdults) * A.cUnitPrice_Adult + RoomIndex.iChilds * A.cUnitPrice_Child;
                                        break;
                                    default:
                                        cMoneyForLine = A.cUnitPrice;
                                        break;
                                }

                                if (cMoneyForLine > cLeftMoney || cMoneyForLine <= 0)
                                {
                                    cMoneyForLine = cLeftMoney;
                                }
                                RoomIndex.cPrice += cMoneyForLine;
                                RoomIndex.cUnitPrice += cMoneyForLine;
                                RoomIndex.cDiscount += A.cDiscount * cMoneyForLine / A.cPrice;
                                cLeftMoney -= cMoneyForLine;
                            }

                            // ----------------- group by
                            cLeftMoney = A.bCoupon ? 0 : A.cPrice;
                            iIndex = 0;
                            while (cLeftMoney > 0)
                            {
                                RoomIndex = lstSubItems_GroupBy[iIndex++];
                                if (iIndex >= lstSubItems_GroupBy.Count)
                                    iIndex = 0;
                                decimal cMoneyForLine = 0;
                                switch (E.eDebitType)
                                {
                                    case eDebitType_t.byPerson:
                                    case eDebitType_t.byChilds:
                                        cMoneyForLine = ((decimal)RoomIndex.iAdults) * A.cUnitPrice_Adult + RoomIndex.iChilds * A.cUnitPrice_Child;
                                        break;
                                    default:
                                        cMoneyForLine = A.cUnitPrice;
                                        break;
                                }
                                if (cMoneyForLine > cLeftMoney || cMoneyForLine <= 0)
                                {
                                    cMoneyForLine = cLeftMoney;
                                }
                                RoomIndex.cPrice += cMoneyForLine;
                                RoomIndex.cUnitPrice += cMoneyForLine;
                                RoomIndex.cDiscount += A.cDiscount * cMoneyForLine / A.cPrice;
                                cLeftMoney -= cMoneyForLine;
                            }

                            // Clears every price field of the add, leaving the amount only on the
                            // rooms.
                            A.cUnitPrice_Child = A.cUnitPrice_Adult = A.cUnitPrice = A.cPrice = A.cDiscount = 0;
                        }
                    }
                }
            }
            catch (Exception)
            {
                bRes = false;
            }
            return bRes;
        }

        // -------------------------------------------------------------
        private eJoinType_t GetJoinType()
        {
            // Maps the order line type to a join type. Any other type throws, which GetCCard
            // catches and reports as false.
            switch (eLineType)
            {
                case eOrderLineType_t.EventPackages: return eJoinType_t.PackagesRef;
                case eOrderLineType_t.Event: return eJoinType_t.Events;
                case eOrderLineType_t.ActivityOrder: return eJoinType_t.ActivityOrder;
            }
            throw new Exception();
        }

        // ---------------------------------------------------------
        private Boolean GetCCard()
        {
            // Scans the join rows for this item and order. The first active row with non-empty
            // text fills an empty sCCard. Later active rows replace it only when the parsed card
            // is checked and has an authorization number, so the last such row wins.
            Boolean bRes = true;
            try
            {
                DataView dv = _DBInterface.dvTblJoin_ByLeftId(iItemId, GetJoinType(), iOrderId);

                if (dv.Count > 0)
                {
                    foreach (DataRowView drv in dv)
                    {

                        String sCCard = "";
                        try { sCCard = drv["sText"].ToString(); }
                        catch { }
                        // A bActive value that cannot be converted throws, which ends the scan and
                        // makes the method return false.
                        if (!string.IsNullOrEmpty(sCCard) && Convert.ToBoolean(drv["bActive"]))
                        {
                            if (string.IsNullOrEmpty(this.sCCard))
                            {
                                this.sCCard = drv["sText"].ToString();
                            }
                            else
                            {
                                CCard oCCard = new CCard();
                                oCCard.FromString(drv["sText"].ToString());

                                if(oCCard.bChecked && !string.IsNullOrEmpty(oCCard.sAouthorizationNo))
                                    this.sCCard = drv["sText"].ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                bRes = false;
            }
            return bRes;
        }
    }
}
