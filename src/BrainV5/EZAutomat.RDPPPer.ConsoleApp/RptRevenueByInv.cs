/*
 * Builds revenue report lines for one invoice item over a date range. Each invoice line is split
 * into a VAT-exempt amount, a VAT-liable net amount and a VAT amount, in shekels. Lines reads the
 * invoice rows with one dsInvoiceHeaderLines query, then filters the same DataView twice: first
 * for ordinary lines, then, depending on the inclusion mode, for coupon, GetFreeExFix and minibar
 * lines. Each row is classified to a department through the extras and sub-items in CItems, and
 * extras with profit centers are split into one line per center by percentage. Results collect in
 * the shared _Lines list; Lines_GBDept totals it by department and dsLines flattens it into a
 * DataTable, both after running Lines.
 */
using EZCommon;
using System;
using System.Collections.Generic;
using System.Data;

namespace GalvaRix
{
    /// <summary>
    /// State is per instance: _Items caches item data reached through the database interface and
    /// _Lines collects results, so rows from separate reports built on one instance end up in the
    /// same list.
    /// </summary>
    public class RptRevenueByInv
    {
        private BCDBInterface _DBInterface;
        private eLang_t _eLang;
        /// <summary>
        /// Indexed by the iResItemId values found in the rows and by the invoice item id; its
        /// extras and sub-items are read for every classified row.
        /// </summary>
        private CItems _Items;
        /// <summary>
        /// Lines appends here and nothing in this class clears it, so calling Lines, Lines_GBDept
        /// or dsLines more than once on one instance also returns the rows of earlier calls.
        /// </summary>
        private List<RptRevenueByInvLine> _Lines = new List<RptRevenueByInvLine>();
        public RptRevenueByInv(BCDBInterface a_DBInterface, eLang_t a_eLang)
        {
            _DBInterface = a_DBInterface;
            _eLang = a_eLang;
            // Built once with the same database interface and language, then reused by every call
            // on this instance.
            _Items = new CItems(_DBInterface, _eLang);
        }

        /// <summary>
        /// Returns the shared _Lines list itself after appending to it. a_iResItemId and a_iExtraId
        /// are only passed through to dsInvoiceHeaderLines.
        /// </summary>
        public List<RptRevenueByInvLine> Lines(Int16 iInvoiceItemId
                                     , DateTime dtStart, DateTime dtEnd
                                     , eIncludeCouponsAndMimushim_t eIncludeCouponsAndMimushim
                                     , bool bIncSalesSegment
                                     , Int16 iCashRegNo
            , Int16 a_iResItemId = 0
            , Int16 a_iExtraId = 0)
        {
            // Fixed to true, so profit center splitting applies whenever a row's extra has
            // bProfitCenters set.
            bool bIncStayProfitCenters = true;
            CExtra extra;
            Int16 iResItemId;
            Int16 iSalesSegment = 0;
            Int32 iOrderId, iItemInternalKey;
            Int16 iHPIndex = 0;
            // A missing or unconvertible parameter leaves iHPIndex at 0, and that 0 then becomes
            // the iHPIndex value in both row filters.
            try
            {
                iHPIndex = Convert.ToInt16(_DBInterface.GetParam(iInvoiceItemId, "iHPIndex"));
            }
            catch { }
            // One query feeds both passes; the second pass changes the DataView's RowFilter rather
            // than querying again.
            DataSet ds = _DBInterface.dsInvoiceHeaderLines(iInvoiceItemId, dtStart, dtEnd, a_iResItemId, a_iExtraId);
            DataView dv = ds.Tables[0].DefaultView;
            // First pass keeps only invoice types below 6 that match iHPIndex, and drops rows
            // whose iRefId2 is -999.
            string RowFilter = "iInvoiceType < 6";
            RowFilter += " and iHPIndex = " + iHPIndex;
            RowFilter += " AND iRefType <> 10 AND iRefType <> 11 AND iRefType <> 12 AND iRefType <> 13";//NO COUPONS BECAUSE WE TREAT THEM SEPARATLY IN THE SECOND HALF OF THIS FUNCTION
            RowFilter += " AND iRefId2 <> -999";
            dv.RowFilter = RowFilter;

            eInvoiceType_t eInvoiceType;
            eRefType_t eRefTypeOriginal;
            Int16 iRefTypeOriginal, iRefType;

            // Falls back to 17 when the parameter is missing or not a number. Only the second pass
            // reads this value; the first pass uses each row's own cVat.
            decimal cVat = 17;
            try
            {
                cVat = Convert.ToDecimal(_DBInterface.GetParam(iInvoiceItemId, "cVat"));
            }
            catch { }

            // Sales segment cache keyed "resItem~order", shared by both passes so an order whose
            // segment is found is queried only once. Orders with no segment row are not cached and
            // are queried again for every line that names them.
            Dictionary<string, Int16> dicSalesSegment = new Dictionary<string, Int16>();

            // Maps free-text line descriptions to synthetic item keys for rows that are neither
            // rooms nor extras; it lives only for this call.
            Dictionary<string, Int16> dicItemKeys = new Dictionary<string, Int16>();
            foreach (DataRowView drv in dv)
            {
                iResItemId = Convert.ToInt16(drv["iResItemId"]);
                iOrderId = Convert.ToInt32(drv["iOrderId"]);
                iItemInternalKey = Convert.ToInt32(drv["iItemInternalKey"]);

                // Reset for each row so that a skipped or failed lookup never carries over the
                // previous row's segment.
                iSalesSegment = 0;
                if (bIncSalesSegment)
                {
                    // Any exception in the lookup, such as a missing column or a non-numeric
                    // segment value, leaves the segment at 0.
                    try
                    {
                        // A row without an order can still name one through a base document of
                        // type 100. Example: iOrderId 0, iBaseDocType 100 and iBaseDocId 512 look
                        // up the segment of order 512.
                        if (iOrderId == 0)
                        {
                            int iBaseDocType = Convert.ToInt32(drv["iBaseDocType"]);
                            int iBaseDocId = Convert.ToInt32(drv["iBaseDocId"]);
                            if (iBaseDocType == 100)
                            {
                                iOrderId = iBaseDocId;
                            }
                        }
                        if (iOrderId > 0)
                        {
                            string sKey = string.Format("{0}~{1}", iResItemId, iOrderId);
                            if (dicSalesSegment.ContainsKey(sKey))
                            {
                                iSalesSegment = dicSalesSegment[sKey];
                            }
                            else
                            {
                                DataSet dsSubInfo = _DBInterface.dsOrder_SubInfo("SALES_SEGMENT", iResItemId, iOrderId);
                                if (dsSubInfo.Tables.Count > 0 && dsSubInfo.Tables[0].Rows.Count > 0)
                                {
                                    iSalesSegment = Convert.ToInt16(dsSubInfo.Tables[0].Rows[0][0]);
                                    dicSalesSegment.Add(sKey, iSalesSegment);
                                }
                            }
                        }
                    }
                    catch { iSalesSegment = 0; }
                }

                // iRefType is the mapped type used for classification. iRefTypeOriginal keeps the
                // raw value and is stored as iRealRefType, except that minibar types are rewritten
                // to Coupon in both.
                iRefTypeOriginal = iRefType = Convert.ToInt16(drv["iRefType"]);
                eRefTypeOriginal = (eRefType_t)iRefTypeOriginal;
                eInvoiceType = (eInvoiceType_t)Convert.ToInt16(drv["iInvoiceType"]);

                // Example: a row with raw type 7 is handled as a room line but still records 7 as
                // its real ref type.
                switch (iRefType)
                {
                    case 8:
                        iRefType = (Int16)eRefType_t.eRefType_ExtraId;
                        break;

                    case (Int16)eRefType_t.eRefType_ResId://7
                        iRefType = (Int16)eRefType_t.eRefType_Room;
                        break;

                    case (Int16)eRefType_t.eRefType_MinibarItem_DEPRECATED://12
                    case (Int16)eRefType_t.eRefType_MinibarItem://13
                        iRefType = (Int16)eRefType_t.eRefType_Coupon;
                        iRefTypeOriginal = (Int16)eRefType_t.eRefType_Coupon;
                        break;
                }

                // Stays 1 unless the row's extra has profit centers; in that case the loop below
                // emits one line per center.
                int iProfitCenterIter = 1;//when extra has profit centers
                if (iRefType == (Int16)eRefType_t.eRefType_ExtraId)
                {

                    // When the row has no item key, the extra id is taken from the add-on record
                    // named by iRefId. An unreadable iRefId leaves 0, and then no lookup is made.
                    if (iItemInternalKey == 0)
                    {
                        Int32 iResId = 0;
                        try
                        {
                            iResId = Convert.ToInt32(drv["iRefId"]);
                        }
                        catch { }
                        if (iResId > 0)
                        {
                            iItemInternalKey = Convert.ToInt32(_DBInterface.dsAdds(iResItemId, iResId).Tables[0].Rows[0]["iExtraId"]);
                        }
                    }

                    // extra stays null for key 0 and for every non-extra row, which sends the row
                    // to the room branch or the free-text branch below.
                    if (iItemInternalKey > 0)
                    {
                        extra = _Items[iResItemId].Extras.GetExtraBy_iExtraId(iItemInternalKey);
                    }
                    else
                    {
                        extra = null;
                    }


                    if (extra != null && bIncStayProfitCenters == true && extra.bProfitCenters)
                    {
                        // A null profit center list is swallowed and leaves a single unsplit line.
                        try
                        {
                            iProfitCenterIter = extra.lstProfitCenters.Count;
                        }
                        catch { }
                    }
                }
                else if (iRefType == (Int16)eRefType_t.eRefType_Room)
                {
                    extra = null;
                }
                else
                {
                    extra = null;
                }

                for (int iProfitCenter = 0; iProfitCenter < iProfitCenterIter; iProfitCenter++)
                {
                    RptRevenueByInvLine l = new RptRevenueByInvLine();
                    l.iRefType = iRefType;
                    l.iRealRefType = iRefTypeOriginal;
                    // For room lines the sub-department is iItemInternalKey or, when that is 0,
                    // iSubItemId of the reservation line named by iRefId. Any failure keeps what
                    // was already set, so sItemId may stay null while the department fields are
                    // filled.
                    if (iRefType == (int)eRefType_t.eRefType_Room)
                    {
                        l.sDept = "Room";
                        l.iDeptId = (Int16)eDepartment_t.eDepartment_Rooms;
                        l.iParentDeptId = 97;
                        try
                        {
                            l.iSubDeptId = (Int16)iItemInternalKey;
                            if (l.iSubDeptId == 0)
                            {
                                Int32 iResId;
                                iResId = 0;
                                try
                                {
                                    iResId = Convert.ToInt32(drv["iRefId"]);
                                }
                                catch { }
                                if (iResId > 0)
                                {
                                    DataSet dsRes = _DBInterface.dsResLine(iResItemId, iResId);
                                    l.iSubDeptId = (Int16)Convert.ToInt32(dsRes.Tables[0].Rows[0]["iSubItemId"]);
                                }
                            }
                            // Sub-items are loaded from the database on first use and then reused
                            // for every later row with the same iResItemId.
                            if (_Items[iResItemId].SubItems._lst == null)
                            {
                                _Items[iResItemId].SubItems.LoadFromDB(_DBInterface, iResItemId);
                            }
                            // The list is indexed by sub-item id; a missing id throws into the
                            // catch and leaves sItemId unset.
                            l.sItemId = _Items[iResItemId].SubItems._lst[l.iSubDeptId].sName;
                        }
                        catch { }

                    }

                    else if (extra != null)
                    {
                        // The parent department prefers the extra's sub-department. When that is
                        // 0, the extra type's value is used, or Rooms when the type is None.
                        // Example: sub-department 0 with type Spa gives the Spa type value as
                        // parent.
                        l.sItemId = extra.sDesc;
                        l.iSubDeptId = extra.iSubDeptId;
                        l.iParentDeptId = extra.iSubDeptId > 0 ? extra.iSubDeptId : extra.eExtraType == eExtraType_t.None ? (Int16)eDepartment_t.eDepartment_Rooms : (Int16)extra.eExtraType;

                        // Spa, restaurant and meal types map to their departments with a label.
                        // Any other type uses its own numeric value as department with an empty
                        // label.
                        switch (extra.eExtraType)
                        {
                            case eExtraType_t.eExtraType_Spa:
                                l.sDept = "Spa";
                                l.iDeptId = (Int16)eDepartment_t.eDepartment_Spa;
                                break;
                            case eExtraType_t.eExtraType_Restaurant:
                                l.sDept = "Restaurant";
                                l.iDeptId = (Int16)eDepartment_t.eDepartment_Restaurant;
                                break;
                            case eExtraType_t.eExtraType_Breakfast:
                            case eExtraType_t.eExtraType_Lunch:
                            case eExtraType_t.eExtraType_Dinner:
                            case eExtraType_t.eExtraType_Meals:
                                l.sDept = "Meals";
                                l.iDeptId = (Int16)eDepartment_t.eDepartment_Meals;
                                break;
                            default:
                                l.sDept = "";
                                l.iDeptId = (Int16)extra.eExtraType;
                                break;
                        }


                        // With several profit centers, each line's parent and sub-department are
                        // replaced by that center's department, so one extra spreads across
                        // departments.
                        if (iProfitCenterIter > 1)
                        {
                            l.iParentDeptId = l.iSubDeptId = extra.lstProfitCenters[iProfitCenter].iDeptId;
                        }
                    }
                    else
                    {
                        // Neither room nor extra: the invoice line description becomes the item
                        // name, with "N/A" for empty text.
                        l.sItemId = drv["sLineDesc"].ToString();
                        if (string.IsNullOrEmpty(l.sItemId) == true)
                        {
                            l.sItemId = "N/A";
                        }
                        try
                        {
                            // Each new description gets one more than the highest key so far,
                            // starting above 32000. Example: "Parking" gets 32001, then "Towels"
                            // 32002, and a repeated "Parking" reuses 32001.
                            if (dicItemKeys.ContainsKey(l.sItemId) == false)
                            {
                                Int32 CSS = 32000;
                                foreach (Int16 I in dicItemKeys.Values)
                                {
                                    Int32 CS = I;
                                    if (CS > CSS)
                                    {
                                        CSS = CS;
                                    }
                                }
                                dicItemKeys.Add(l.sItemId, (Int16)(CSS + 1));
                            }
                            l.iItemInternalKey = iItemInternalKey = dicItemKeys[l.sItemId];
                        }
                        catch { }
                        l.iSubDeptId = (Int16)eDepartment_t.eDepartment_OtherSales;
                        l.iParentDeptId = (Int16)eDepartment_t.eDepartment_OtherSales;

                    }


                    // For free-text rows this is the synthetic key assigned above; for other rows
                    // it is the row's own key or the key found through the add-on record.
                    l.iItemInternalKey = iItemInternalKey;
                    l.iInvoiceType = (Int16)eInvoiceType;
                    l.iInvoiceId = Convert.ToInt32(drv["iInvoiceId"]);
                    l.iItemId = iInvoiceItemId;
                    l.iInvoiceInternalKey = Convert.ToInt32(drv["iInvoiceInternalKey"]);
                    l.iSalesSegment = iSalesSegment;

                    decimal cAmount = 0;
                    // Row values are copied as they are; cDiscount is still a percentage here and
                    // is replaced by a money amount further down.
                    l.cVat = Convert.ToDecimal(drv["cVat"]);
                    cAmount = Convert.ToDecimal(drv["IL_cAmount"]);
                    l.cDiscount = Convert.ToDecimal(drv["cDiscount"]);
                    l.iCurrency = Convert.ToInt16(drv["iCurrency"]);
                    l.bPriceWithNoVat = Convert.ToInt16(drv["bPriceWithNoVat"]) == 1;
                    l.cExchangeRate = Convert.ToDecimal(drv["cExchangeRate"]);

                    decimal cAmountAfterDiscount = 0;
                    // Cash register print invoices keep 0 here, so every amount derived from it is
                    // zero for them. Other invoices subtract the percent discount: 200 at 10%
                    // gives 180.
                    if (eInvoiceType != eInvoiceType_t.eInvoiceType_CashRegPrint)
                    {
                        cAmountAfterDiscount = cAmount - ((cAmount) * (l.cDiscount / Convert.ToDecimal(100)));
                    }
                    // Converted with cExchangeRate unless the currency is ShekelOnly, and negated
                    // for InvoiceAfterCancel: 180 at rate 3.5 gives 630, or -630 for a
                    // cancellation.
                    decimal cAmountInShekel = cAmountAfterDiscount * (l.iCurrency != (Int32)eCurOptions_t.eCurOptions_ShekelOnly ? l.cExchangeRate : 1) * (eInvoiceType == eInvoiceType_t.eInvoiceType_InvoiceAfterCancel ? -1 : 1);

                    decimal cSumPatur = 0;
                    // A line with a 0% VAT rate counts wholly as exempt.
                    if (l.cVat == 0 && cAmount != 0)
                    {
                        cSumPatur = cAmountInShekel;
                    }
                    // This profit center's share of the line, or 100 when there is no split.
                    // Exempt, VAT, net, discount and quantity are all scaled by it; for example,
                    // 40% of a 630 exempt amount is 252.
                    decimal cPercent = 100;
                    if (bIncStayProfitCenters && extra != null && extra.bProfitCenters && extra.lstProfitCenters != null && extra.lstProfitCenters.Count > 1)
                    {
                        cPercent = extra.lstProfitCenters[iProfitCenter].cPercent;
                    }
                    cSumPatur = cSumPatur * (cPercent / Convert.ToDecimal(100));
                    l.cSumPatur = cSumPatur;

                    decimal cSumVat = 0;
                    // VAT is added on top of a net price (100 at 17% gives 17) or extracted from a
                    // gross price (117 at 17% gives 117 - 117/1.17 = 17).
                    if (l.cVat > 0)
                    {
                        cSumVat = cAmountInShekel;
                        if (l.bPriceWithNoVat)
                        {
                            cSumVat = cSumVat * (l.cVat / Convert.ToDecimal(100));
                        }
                        else
                        {
                            cSumVat = cSumVat - (cSumVat / (1 + (l.cVat / Convert.ToDecimal(100))));
                        }
                    }
                    cSumVat = cSumVat * (cPercent / Convert.ToDecimal(100));
                    l.cSumVat = cSumVat;

                    decimal cSumHayav = 0;
                    // Exempt lines leave net at 0, because their amount is already in cSumPatur.
                    if (l.cVat == 0 && cAmount != 0)
                    {

                    }
                    else
                    {
                        // Net is gross minus VAT. A net price is grossed up first and scaled by
                        // the share, then the already scaled VAT is subtracted. Net 100 at 17%
                        // gives 117 - 17 = 100, and gross 117 also gives 100.
                        cSumHayav = cAmountInShekel;
                        if (l.bPriceWithNoVat)
                        {
                            cSumHayav = cSumHayav * (1 + (l.cVat / Convert.ToDecimal(100)));
                        }
                        cSumHayav = cSumHayav * (cPercent / Convert.ToDecimal(100));
                        cSumHayav = cSumHayav - l.cSumVat;
                    }
                    l.cSumHayav = cSumHayav;

                    decimal cDiscount = 0;
                    // The money discount is taken on the original cAmount in the row's currency,
                    // without exchange rate or cancellation sign: 200 at 10% gives 20.
                    if (l.cDiscount > 0)
                    {
                        cDiscount = cAmount * (l.cDiscount / Convert.ToDecimal(100));
                    }
                    cDiscount = cDiscount * (cPercent / Convert.ToDecimal(100));
                    l.cDiscount = cDiscount;

                    // Quantity is negated for cancellations and split by share, so 2 units over a
                    // 60/40 split give 1.2 and 0.8.
                    decimal iQty = Convert.ToDecimal(drv["iQty"]) * Convert.ToDecimal(eInvoiceType == eInvoiceType_t.eInvoiceType_InvoiceAfterCancel ? -1 : 1);
                    iQty = iQty * (cPercent / Convert.ToDecimal(100));
                    l.iQty = Convert.ToDouble(iQty);

                    l.iResItemId = iResItemId;
                    // A line counts as cash register when its attribution has the CashReg bit set,
                    // or when it has neither an order nor a base document; otherwise bCashReg
                    // stays false.
                    if ((Convert.ToInt32(drv["iAttribution"]) & (Int32)eLVAttribution_t.eLVAttribution_CashReg) > 0)
                    {
                        l.bCashReg = true;
                    }
                    else if (Convert.ToInt32(drv["iOrderId"]) == 0 &&
                        Convert.ToInt32(drv["iBaseDocType"]) == 0)
                    {
                        l.bCashReg = true;
                    }
                    _Lines.Add(l);
                }
            }

            // The second pass reuses the same view and is skipped entirely when the mode is None.
            if (eIncludeCouponsAndMimushim != eIncludeCouponsAndMimushim_t.None)
            {
                // Also admits invoice type 25, and keeps only coupon, GetFreeExFix and both
                // minibar ref types.
                RowFilter = "(iInvoiceType < 6 OR iInvoiceType = 25)";
                RowFilter += " and iHPIndex = " + iHPIndex;
                RowFilter += " AND (iRefType = " + (Int16)eRefType_t.eRefType_Coupon + " OR iRefType = " + (Int16)eRefType_t.eRefType_GetFreeExFix + " OR iRefType = " + (Int16)eRefType_t.eRefType_MinibarItem_DEPRECATED + " OR iRefType = " + (Int16)eRefType_t.eRefType_MinibarItem + ")";
                RowFilter += " AND iRefId2 <> -999";
                dv.RowFilter = RowFilter;
                foreach (DataRowView drv in dv)
                {
                    iResItemId = Convert.ToInt16(drv["iResItemId"]);
                    iRefTypeOriginal = iRefType = Convert.ToInt16(drv["iRefType"]);
                    eRefTypeOriginal = (eRefType_t)iRefTypeOriginal;

                    // Minibar rows count as coupons only for the inclusion test and the later
                    // eRefTypeOriginal checks; iRefType and iRealRefType keep the raw type.
                    if (eRefTypeOriginal == eRefType_t.eRefType_MinibarItem_DEPRECATED || eRefTypeOriginal == eRefType_t.eRefType_MinibarItem)
                    {
                        eRefTypeOriginal = eRefType_t.eRefType_Coupon;
                    }

                    // All admits every filtered row, IncCoupons admits coupon and minibar rows,
                    // and IncMimushim admits GetFreeExFix rows; any other combination skips the
                    // row.
                    if (eIncludeCouponsAndMimushim == eIncludeCouponsAndMimushim_t.All ||
                        (eRefTypeOriginal == eRefType_t.eRefType_Coupon && eIncludeCouponsAndMimushim == eIncludeCouponsAndMimushim_t.IncCoupons) ||
                        (eRefTypeOriginal == eRefType_t.eRefType_GetFreeExFix && eIncludeCouponsAndMimushim == eIncludeCouponsAndMimushim_t.IncMimushim))
                    {
                        // Same sales segment lookup as the first pass, using the same cache.
                        iOrderId = Convert.ToInt32(drv["iOrderId"]);
                        iSalesSegment = 0;
                        if (bIncSalesSegment)
                        {
                            try
                            {
                                if (iOrderId == 0)
                                {
                                    int iBaseDocType = Convert.ToInt32(drv["iBaseDocType"]);
                                    int iBaseDocId = Convert.ToInt32(drv["iBaseDocId"]);
                                    if (iBaseDocType == 100)
                                    {
                                        iOrderId = iBaseDocId;
                                    }
                                }
                                if (iOrderId > 0)
                                {
                                    string sKey = string.Format("{0}~{1}", iResItemId, iOrderId);
                                    if (dicSalesSegment.ContainsKey(sKey))
                                    {
                                        iSalesSegment = dicSalesSegment[sKey];
                                    }
                                    else
                                    {
                                        DataSet dsSubInfo = _DBInterface.dsOrder_SubInfo("SALES_SEGMENT", iResItemId, iOrderId);
                                        if (dsSubInfo.Tables.Count > 0 && dsSubInfo.Tables[0].Rows.Count > 0)
                                        {
                                            iSalesSegment = Convert.ToInt16(dsSubInfo.Tables[0].Rows[0][0]);
                                            dicSalesSegment.Add(sKey, iSalesSegment);
                                        }
                                    }
                                }
                            }
                            catch { iSalesSegment = 0; }
                        }


                        eInvoiceType = (eInvoiceType_t)Convert.ToInt16(drv["iInvoiceType"]);
                        int iLines = 1;

                        // Switches on the raw type. Extra, GetFreeExFix and minibar rows look up
                        // the extra by iItemInternalKey; coupons and all other types fall to
                        // default with no extra.
                        switch ((eRefType_t)iRefType)
                        {
                            case eRefType_t.eRefType_ExtraId:
                            case eRefType_t.eRefType_GetFreeExFix:
                            case eRefType_t.eRefType_MinibarItem_DEPRECATED:
                            case eRefType_t.eRefType_MinibarItem:
                                extra = _Items[iResItemId].Extras.GetExtraBy_iExtraId(Convert.ToInt32(drv["iItemInternalKey"]));
                                if (extra != null && bIncStayProfitCenters == true && extra.bProfitCenters)
                                {
                                    try
                                    {
                                        // One line per profit center, as in the first pass.
                                        iLines = extra.lstProfitCenters.Count;
                                    }
                                    catch { }
                                }

                                break;

                            case eRefType_t.eRefType_Room:
                                extra = null;
                                break;

                            default:
                                extra = null;
                                break;
                        }


                        for (int i = 0; i < iLines; i++)
                        {
                            RptRevenueByInvLine l = new RptRevenueByInvLine();
                            l.iRefType = iRefType;
                            l.iRealRefType = iRefTypeOriginal;
                            // Room lines here take the sub-department straight from
                            // iItemInternalKey and set iDeptId to 0.
                            if (iRefType == (int)eRefType_t.eRefType_Room)
                            {
                                l.sDept = "Room";
                                l.iDeptId = 0;
                                l.iParentDeptId = 97;
                                try
                                {
                                    l.iSubDeptId = (Int16)Convert.ToInt32(drv["iItemInternalKey"]);
                                    if (_Items[iResItemId].SubItems._lst == null)
                                    {
                                        _Items[iResItemId].SubItems.LoadFromDB(_DBInterface, iResItemId);
                                    }
                                    l.sItemId = _Items[iResItemId].SubItems._lst[l.iSubDeptId].sName;
                                }
                                catch { }

                            }
                            else if (extra != null)
                            {
                                l.sItemId = extra.sDesc;
                                l.iSubDeptId = extra.iSubDeptId;
                                l.iParentDeptId = extra.iSubDeptId > 0 ? extra.iSubDeptId : extra.eExtraType == eExtraType_t.None ? (Int16)eDepartment_t.eDepartment_Rooms : (Int16)extra.eExtraType;

                                switch (extra.eExtraType)
                                {
                                    case eExtraType_t.eExtraType_Spa:
                                        l.sDept = "Spa";
                                        l.iDeptId = (Int16)eDepartment_t.eDepartment_Spa;
                                        break;
                                    case eExtraType_t.eExtraType_Restaurant:
                                        l.sDept = "Restaurant";
                                        l.iDeptId = (Int16)eDepartment_t.eDepartment_Restaurant;
                                        break;
                                    case eExtraType_t.eExtraType_Breakfast:
                                    case eExtraType_t.eExtraType_Lunch:
                                    case eExtraType_t.eExtraType_Dinner:
                                    case eExtraType_t.eExtraType_Meals:
                                        l.sDept = "Meals";
                                        l.iDeptId = (Int16)eDepartment_t.eDepartment_Meals;
                                        break;
                                    default:
                                        l.sDept = "";
                                        l.iDeptId = (Int16)extra.eExtraType;
                                        break;
                                }


                                if (iLines > 1)
                                {
                                    l.iParentDeptId = l.iSubDeptId = extra.lstProfitCenters[i].iDeptId;
                                }
                            }
                            else
                            {
                                // Rows without an extra, such as plain coupons, go under the Rooms
                                // parent department with no label or item name.
                                l.iParentDeptId = (Int16)eDepartment_t.eDepartment_Rooms;
                            }


                            // Unlike the first pass, the key is always the row's raw
                            // iItemInternalKey.
                            l.iItemInternalKey = Convert.ToInt32(drv["iItemInternalKey"]);
                            l.iInvoiceType = (Int16)eInvoiceType;
                            l.iInvoiceId = Convert.ToInt32(drv["iInvoiceId"]);
                            l.iItemId = iInvoiceItemId;
                            l.iInvoiceInternalKey = Convert.ToInt32(drv["iInvoiceInternalKey"]);
                            l.iSalesSegment = iSalesSegment;

                            decimal cAmount = 0;
                            l.cVat = Convert.ToDecimal(drv["cVat"]);
                            cAmount = Convert.ToDecimal(drv["IL_cAmount"]);
                            l.cDiscount = Convert.ToDecimal(drv["cDiscount"]);
                            l.iCurrency = Convert.ToInt16(drv["iCurrency"]);
                            l.bPriceWithNoVat = Convert.ToInt16(drv["bPriceWithNoVat"]) == 1;
                            l.cExchangeRate = Convert.ToDecimal(drv["cExchangeRate"]);
                            // Unit price is stored only in this pass.
                            l.cUnitPrice = Convert.ToDecimal(drv["cUnitPrice"]);

                            decimal cAmountAfterDiscount = 0;
                            if (eInvoiceType != eInvoiceType_t.eInvoiceType_CashRegPrint)
                            {
                                cAmountAfterDiscount = cAmount - ((cAmount) * (l.cDiscount / Convert.ToDecimal(100)));
                            }
                            decimal cAmountInShekel = cAmountAfterDiscount * (l.iCurrency != (Int32)eCurOptions_t.eCurOptions_ShekelOnly ? l.cExchangeRate : 1) * (eInvoiceType == eInvoiceType_t.eInvoiceType_InvoiceAfterCancel ? -1 : 1);

                            // Nothing in this pass is exempt.
                            l.cSumPatur = 0;
                            decimal cPercent = 100;
                            if (bIncStayProfitCenters && extra != null && extra.bProfitCenters && extra.lstProfitCenters != null && extra.lstProfitCenters.Count > 1)
                            {
                                cPercent = extra.lstProfitCenters[i].cPercent;
                            }


                            // Coupons, minibar rows and type 25 invoices are valued as a
                            // VAT-inclusive price of qty × unit price at the parameter rate cVat,
                            // not the row's rate. Example: 2 × 58.5 = 117 at 17% gives VAT 17 and
                            // net 100, both negated for cancellations and scaled by share.
                            if (iRefType == (Int16)eRefType_t.eRefType_Coupon
                                || iRefType == (Int16)eRefType_t.eRefType_MinibarItem_DEPRECATED
                                || iRefType == (Int16)eRefType_t.eRefType_MinibarItem
                                || l.iInvoiceType == 25)
                            {
                                decimal _cVat = cVat;
                                decimal _cAmount = Convert.ToDecimal(drv["iQty"]) * Convert.ToDecimal(drv["cUnitPrice"]);
                                decimal _cSumVat = _cAmount - (_cAmount / (1 + (_cVat / (Convert.ToDecimal(100)))));
                                _cSumVat *= (l.iInvoiceType == (int)eInvoiceType_t.eInvoiceType_InvoiceAfterCancel ? -1 : 1);
                                _cSumVat *= (cPercent / Convert.ToDecimal(100));
                                l.cSumVat = _cSumVat;

                                decimal cSumHayav = 0;
                                cSumHayav = Convert.ToDecimal(drv["iQty"]) * Convert.ToDecimal(drv["cUnitPrice"]) / (1 + (_cVat / (Convert.ToDecimal(100))));
                                cSumHayav *= (l.iInvoiceType == (int)eInvoiceType_t.eInvoiceType_InvoiceAfterCancel ? -1 : 1);
                                cSumHayav *= (cPercent / Convert.ToDecimal(100));
                                l.cSumHayav = cSumHayav;
                            }
                            else
                            {
                                // Other rows carry no VAT, and cSumHayav keeps its default of 0,
                                // which triggers the GetFreeExFix valuation below.
                                l.cSumVat = 0;
                            }

                            decimal cDiscount = 0;
                            // The discount applies only to invoice types up to InvoiceAfterCancel
                            // and is taken on IL_cAmount minus IL_cDiscount.
                            if (l.cDiscount > 0 && l.iInvoiceType <= (Int16)eInvoiceType_t.eInvoiceType_InvoiceAfterCancel)
                            {
                                cDiscount = (Convert.ToDecimal(drv["IL_cAmount"]) - Convert.ToDecimal(drv["IL_cDiscount"])) * (l.cDiscount / Convert.ToDecimal(100));
                                cDiscount *= (l.iInvoiceType == (Int16)eInvoiceType_t.eInvoiceType_InvoiceAfterCancel ? -1 : 1);
                                cDiscount *= (cPercent / Convert.ToDecimal(100));
                            }
                            l.cDiscount = cDiscount;

                            decimal iQty = Convert.ToDecimal(drv["iQty"]) * Convert.ToDecimal(eInvoiceType == eInvoiceType_t.eInvoiceType_InvoiceAfterCancel ? -1 : 1);
                            // GetFreeExFix quantities are not split by share, so each profit
                            // center line carries the full quantity.
                            if (eRefTypeOriginal != eRefType_t.eRefType_GetFreeExFix)
                            {
                                iQty = iQty * (cPercent / Convert.ToDecimal(100));
                            }
                            l.iQty = Convert.ToDouble(iQty);

                            l.iResItemId = iResItemId;


                            // GetFreeExFix rows with no net yet are valued from unit price ×
                            // quantity at the parameter rate, using the VAT mode of the order's
                            // reservation header. When the row has no order, the order is taken
                            // from the add-on record.
                            if (eRefTypeOriginal == eRefType_t.eRefType_GetFreeExFix && l.cSumHayav == 0)
                            {
                                iOrderId = Convert.ToInt32(drv["iOrderId"]);
                                int iResId = Convert.ToInt32(drv["iRefId"]);
                                decimal cUnitPrice = Convert.ToDecimal(drv["cUnitPrice"]);
                                if (iOrderId == 0)
                                {
                                    // Reassigning ds does not disturb the loop, because dv still
                                    // refers to the table from the first query.
                                    ds = _DBInterface.dsAdds(iResItemId, iResId);
                                    try
                                    {
                                        iOrderId = Convert.ToInt32(ds.Tables[0].Rows[0]["iOrderId"]);
                                    }
                                    catch { }
                                }
                                ds = _DBInterface.dsReservationFormHeader(iResItemId, eOrderLineType_t.eOrderLineType_None, iOrderId);
                                bool bPriceWithNoVat = false;
                                // If the header can't be read, the price is treated as
                                // VAT-inclusive.
                                try
                                {
                                    bPriceWithNoVat = Convert.ToBoolean(ds.Tables[0].Rows[0]["bPriceWithNoVat"]);
                                }
                                catch { }
                                // A net price 50 × 2 at 17% gives net 100 and VAT 17; as a gross
                                // price it gives net 100/1.17 ≈ 85.47 and VAT ≈ 14.53. l.iQty
                                // already carries the cancellation sign and is unsplit, so each
                                // profit center line gets the full amount.
                                if (bPriceWithNoVat)
                                {
                                    l.cSumHayav = (cUnitPrice) * Convert.ToDecimal(l.iQty);
                                    l.cSumVat = (cUnitPrice) * Convert.ToDecimal(l.iQty) * (cVat / 100);
                                }
                                else
                                {
                                    l.cSumHayav = (cUnitPrice) * Convert.ToDecimal(l.iQty) / (1 + (cVat / 100));
                                    l.cSumVat = (cUnitPrice) * Convert.ToDecimal(l.iQty) - ((cUnitPrice) * Convert.ToDecimal(l.iQty) / (1 + (cVat / 100)));
                                }

                            }

                            // Same cash register rule as the first pass.
                            if ((Convert.ToInt32(drv["iAttribution"]) & (Int32)eLVAttribution_t.eLVAttribution_CashReg) > 0)
                            {
                                l.bCashReg = true;
                            }
                            else if (Convert.ToInt32(drv["iOrderId"]) == 0 &&
                                Convert.ToInt32(drv["iBaseDocType"]) == 0)
                            {
                                l.bCashReg = true;
                            }


                            _Lines.Add(l);
                        }
                    }
                }
            }

            return _Lines;
        }

        /// <summary>
        /// Runs Lines, then sums net, exempt and VAT amounts keyed "parent~dept~ref" (for example
        /// "1~3~4") from the invoice item's parent item, the department and the mapped ref type.
        /// Quantity, discount and labels are not carried into the totals.
        /// </summary>
        public Dictionary<string, RptRevenueByInvLine> Lines_GBDept(Int16 iInvoiceItemId, DateTime dtStart, DateTime dtEnd, eIncludeCouponsAndMimushim_t eIncludeCouponsAndMimushim, bool bIncSalesSegment, Int16 iCashRegNo, Int16 a_iResItemId = 0, Int16 a_iExtraId = 0)
        {
            Lines(iInvoiceItemId, dtStart, dtEnd, eIncludeCouponsAndMimushim, bIncSalesSegment, iCashRegNo
                , a_iResItemId, a_iExtraId);
            Dictionary<string, RptRevenueByInvLine> d = new Dictionary<string, RptRevenueByInvLine>();
            RptRevenueByInvLine l;
            foreach (RptRevenueByInvLine _l in _Lines)
            {
                // _Items must resolve iItemId, which every line holds as the invoice item id
                // passed to Lines.
                string sKey = string.Format("{0}~{1}~{2}", _Items[_l.iItemId].Item.iParentItemId, _l.iDeptId, _l.iRefType);
                if (d.ContainsKey(sKey) == false)
                {
                    l = new RptRevenueByInvLine();
                    l.iItemId = _Items[_l.iItemId].Item.iParentItemId;
                    l.iDeptId = _l.iDeptId;
                    l.iRefType = _l.iRefType;
                    d.Add(sKey, l);
                }

                l = d[sKey];
                l.cSumHayav += _l.cSumHayav;
                l.cSumPatur += _l.cSumPatur;
                l.cSumVat += _l.cSumVat;


            }
            return d;
        }


        /// <summary>
        /// Runs Lines and copies the accumulated lines into one new DataTable, one row per line
        /// with the columns below. cAmount is not stored and can be rebuilt as cSumHayav +
        /// cSumPatur.
        /// </summary>
        public DataSet dsLines(Int16 iInvoiceItemId, DateTime dtStart, DateTime dtEnd, eIncludeCouponsAndMimushim_t eIncludeCouponsAndMimushim, bool bIncSalesSegment, Int16 iCashRegNo, Int16 a_iResItemId = 0, Int16 a_iExtraId = 0)
        {
            Lines(iInvoiceItemId, dtStart, dtEnd, eIncludeCouponsAndMimushim, bIncSalesSegment, iCashRegNo
                , a_iResItemId, a_iExtraId);
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();
            ds.Tables.Add(dt);
            dt.Columns.Add("iItemId", typeof(Int16));
            dt.Columns.Add("iInvoiceInternalKey", typeof(Int32));
            dt.Columns.Add("iInvoiceType", typeof(Int16));
            dt.Columns.Add("iInvoiceId", typeof(Int32));
            dt.Columns.Add("bPriceWithNoVat", typeof(bool));
            dt.Columns.Add("iItemInternalKey", typeof(Int32));
            dt.Columns.Add("iRefType", typeof(Int16));
            dt.Columns.Add("iRealRefType", typeof(Int16));
            dt.Columns.Add("cVat", typeof(Decimal));
            dt.Columns.Add("iCurrency", typeof(Int16));
            dt.Columns.Add("cExchangeRate", typeof(Decimal));
            dt.Columns.Add("iDeptId", typeof(Int16));
            dt.Columns.Add("sDept", typeof(string));
            dt.Columns.Add("iSubDeptId", typeof(Int16));
            dt.Columns.Add("sSubDept", typeof(string));
            dt.Columns.Add("sItemId", typeof(string));
            dt.Columns.Add("cSumPatur", typeof(Decimal));
            dt.Columns.Add("cSumHayav", typeof(Decimal));
            dt.Columns.Add("cSumVat", typeof(Decimal));
            dt.Columns.Add("cDiscount", typeof(Decimal));
            dt.Columns.Add("iSalesSegment", typeof(Int16));
            dt.Columns.Add("sSalesSegment", typeof(string));
            dt.Columns.Add("iQty", typeof(double));
            dt.Columns.Add("iParentDeptId", typeof(Int16));
            dt.Columns.Add("iResItemId", typeof(Int16));
            dt.Columns.Add("bCashReg", typeof(bool));
            // Includes lines left from earlier calls on this instance, since _Lines is shared.
            foreach (RptRevenueByInvLine l in _Lines)
            {
                DataRow dr = dt.NewRow();
                dr["bCashReg"] = l.bCashReg;
                dr["bPriceWithNoVat"] = l.bPriceWithNoVat;
                dr["cDiscount"] = l.cDiscount;
                dr["cExchangeRate"] = l.cExchangeRate;
                dr["cSumHayav"] = l.cSumHayav;
                dr["cSumPatur"] = l.cSumPatur;
                dr["cSumVat"] = l.cSumVat;
                dr["cVat"] = l.cVat;
                dr["iCurrency"] = l.iCurrency;
                dr["iDeptId"] = l.iDeptId;
                dr["iInvoiceId"] = l.iInvoiceId;
                dr["iInvoiceInternalKey"] = l.iInvoiceInternalKey;
                dr["iInvoiceType"] = l.iInvoiceType;
                dr["iItemId"] = l.iItemId;
                dr["iItemInternalKey"] = l.iItemInternalKey;
                dr["iParentDeptId"] = l.iParentDeptId;
                dr["iQty"] = l.iQty;
                dr["iRealRefType"] = l.iRealRefType;
                dr["iRefType"] = l.iRefType;
                dr["iResItemId"] = l.iResItemId;
                dr["iSalesSegment"] = l.iSalesSegment;
                dr["iSubDeptId"] = l.iSubDeptId;
                dr["sDept"] = l.sDept;
                dr["sItemId"] = l.sItemId;
                dr["sSalesSegment"] = l.sSalesSegment;
                dr["sSubDept"] = l.sSubDept;
                dt.Rows.Add(dr);
            }
            return ds;
        }




    }
    /// <summary>
    /// One report row. After Lines, amounts are in shekels and cDiscount holds a money amount, not
    /// the percentage read from the invoice row.
    /// </summary>
    public class RptRevenueByInvLine
    {
        /// <summary>
        /// Holds the invoice item id passed to Lines; in the grouped totals it holds that item's
        /// parent item.
        /// </summary>
        public Int16 iItemId;
        public Int32 iInvoiceInternalKey;
        public Int16 iInvoiceType;
        public Int32 iInvoiceId;
        public bool bPriceWithNoVat;
        public Int32 iItemInternalKey;
        /// <summary>
        /// Mapped type used for classification; iRealRefType holds the row's raw type.
        /// </summary>
        public Int16 iRefType;
        public Int16 iRealRefType;

        public decimal cVat;
        public Int16 iCurrency;
        public decimal cExchangeRate;
        public decimal cUnitPrice;

        public Int16 iDeptId;
        public string sDept;
        public Int16 iSubDeptId;
        public string sSubDept;
        public string sItemId;

        public Int16 iSalesSegment;
        public string sSalesSegment;

        public double iQty;
        public Int16 iParentDeptId;
        public Int16 iResItemId;
        public bool bCashReg;

        /// <summary>
        /// Exempt, net-liable and VAT amounts, each scaled by the profit center share.
        /// </summary>
        public decimal cSumPatur;
        public decimal cSumHayav;
        public decimal cSumVat;
        public decimal cDiscount;

        /// <summary>
        /// Revenue excluding VAT: the liable net amount plus the exempt amount.
        /// </summary>
        public decimal cAmount
        {
            get
            {
                return cSumHayav + cSumPatur;
            }
        }

    }
}
