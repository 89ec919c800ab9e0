/*
 * Reads an order's reservation data: room lines, extras (adds), their timing, coupon and
 * monthly-payment sub-records, cleanings, bills and meal plans, plus invoice payments and item
 * settings. Payment figures come from two shared SQL fragments: sOrderInvoiceLines supplies
 * invoice lines with their headers restricted to invoice type below 6, and sSignedLineAmount
 * negates lines of invoice type 3, so every paid figure is a signed sum. Room lines match invoice
 * lines with iRefType 1 and adds match iRefType 2, each by its own line id. Methods returning a
 * DataView take the default view of the first result table.
 */
using System;
using System.Data;

namespace EZCommon
{
    public partial class BCDBInterface
    {
        /// <summary>
        /// Shortcut for every line of the order: an id of -1 disables the line filter.
        /// </summary>
        public DataSet dsReservationFormLines(short iItemId, eOrderLineType_t eLineType, int iOrderId, short iLang)
        {
            return dsReservationFormLines(iItemId, eLineType, iOrderId, iLang, -1, false, eInvoiceType_t.eNone, false);
        }

        /// <summary>
        /// Returns the order's room lines with sub-item name and flags, picking sName_1 when iLang
        /// is 1 and it is non-empty, else sName, and '' when the sub-item row is missing.
        /// </summary>
        public DataSet dsReservationFormLines(short iItemId, eOrderLineType_t eLineType, int iOrderId, short iLang, int iReservationsLineId,
            bool bWithCPaid, eInvoiceType_t eInvoiceType, bool bWithRoomingListDetails)
        {
            // cPaid sums signed invoice amounts referring to this reservation line from invoices
            // whose reservation item is the line's item; lines of 500 and a type 3 line of 200
            // give 300, and no lines give 0.
            return dsFill(@"SELECT L.""iReservationsLineId"" AS ""iLineId"", L.""iSubItemId"",
                    COALESCE(CASE WHEN @iLang = 1 AND S.""sName_1"" <> '' THEN S.""sName_1"" ELSE S.""sName"" END, '') AS ""sName"",
                    COALESCE(S.""sResFormName"", '') AS ""sSubItemAltName"", COALESCE(S.""iMaxPersons"", 0) AS ""iMaxPersons"",
                    COALESCE(S.""bDorm"", false) AS ""bDorm"", COALESCE(S.""bMngByBed"", false) AS ""bMngByBed"",
                    L.""iAdults"", L.""iChilds"", L.""iInfants"", L.""cPrice"" AS ""cLinePrice"", L.""cUnitPrice"", L.""cDiscount"",
                    L.""dtStart"", L.""dtEnd"", L.""sCheckInTime"", L.""sCheckOutTime"", L.""iPackageId"", L.""iBoardBase"",
                    L.""bBlock"", L.""bPaid"", L.""bCoupon"", L.""iFlag"", L.""iResLineId"", L.""iRoomId"", L.""iClientId"",
                    L.""sRemark"", L.""sOperationRemark"", L.""iRoomStatus"",
                    (SELECT COALESCE(SUM(" + sSignedLineAmount + @"), 0) " + sOrderInvoiceLines + @"
                        AND IH.""iResItemId"" = L.""iItemId"" AND IL.""iRefType"" = 1 AND IL.""iRefId"" = L.""iReservationsLineId"") AS ""cPaid""
                FROM ""tblResLines"" L
                LEFT JOIN ""tblSubItems"" S ON S.""iItemId"" = L.""iItemId"" AND S.""iSubItemId"" = L.""iSubItemId""
                WHERE L.""iItemId"" = @iItemId AND L.""iOrderId"" = @iOrderId AND L.""iLineType"" = @iLineType
                  AND (@iReservationsLineId = -1 OR L.""iReservationsLineId"" = @iReservationsLineId)
                ORDER BY L.""iResLineId"", L.""iReservationsLineId""",
                "@iItemId", iItemId, "@iLineType", (short)eLineType, "@iOrderId", iOrderId, "@iLang", iLang,
                "@iReservationsLineId", iReservationsLineId);
        }

        /// <summary>
        /// Summarizes room lines by sub-item, dates, unit price and discount: iRooms counts the
        /// grouped lines and the headcount sums are cast to smallint.
        /// </summary>
        public DataSet dsReservationFormLines_GroupBy(short iItemId, eOrderLineType_t eLineType, int iOrderId, short iLang, bool bCycled, eResFill_t eResFill)
        {
            // bMaxbCoupon is true if any grouped line is a coupon and bMinbCoupon only if all are;
            // three matching lines with two coupons give iRooms 3, true and false. Groups keep the
            // order of their first line.
            return dsFill(@"SELECT L.""iSubItemId"", COALESCE(S.""bDorm"", false) AS ""bDorm"", COALESCE(S.""bMngByBed"", false) AS ""bMngByBed"",
                    CAST(COUNT(*) AS smallint) AS ""iRooms"", L.""dtStart"", L.""dtEnd"",
                    CAST(SUM(L.""iAdults"") AS smallint) AS ""iAdults"", CAST(SUM(L.""iChilds"") AS smallint) AS ""iChilds"",
                    CAST(SUM(L.""iInfants"") AS smallint) AS ""iInfants"",
                    MAX(L.""sCheckInTime"") AS ""sCheckInTime"", MAX(L.""sCheckOutTime"") AS ""sCheckOutTime"",
                    SUM(L.""cPrice"") AS ""cLinePrice"", L.""cUnitPrice"", L.""cDiscount"",
                    BOOL_OR(L.""bCoupon"") AS ""bMaxbCoupon"", BOOL_AND(L.""bCoupon"") AS ""bMinbCoupon""
                FROM ""tblResLines"" L
                LEFT JOIN ""tblSubItems"" S ON S.""iItemId"" = L.""iItemId"" AND S.""iSubItemId"" = L.""iSubItemId""
                WHERE L.""iItemId"" = @iItemId AND L.""iOrderId"" = @iOrderId AND L.""iLineType"" = @iLineType
                GROUP BY L.""iSubItemId"", S.""bDorm"", S.""bMngByBed"", L.""dtStart"", L.""dtEnd"", L.""cUnitPrice"", L.""cDiscount""
                ORDER BY MIN(L.""iResLineId""), L.""iSubItemId""",
                "@iItemId", iItemId, "@iLineType", (short)eLineType, "@iOrderId", iOrderId);
        }

        /// <summary>
        /// Passes 0 as reservation line id, which the full overload treats as no filter.
        /// </summary>
        public DataView dvReservationFormAdds(short iItemId, eOrderLineType_t eLineType, int iOrderId, bool bAll)
        {
            return dvReservationFormAdds(iItemId, eLineType, iOrderId, 0, bAll, false, eInvoiceType_t.eNone);
        }

        /// <summary>
        /// Filters by one reservation line when the id is positive; 0 or below returns every add of
        /// the order.
        /// </summary>
        public DataView dvReservationFormAdds(short iItemId, eOrderLineType_t eLineType, int iOrderId, int iReservationsLineId, bool bAll)
        {
            return dvReservationFormAdds(iItemId, eLineType, iOrderId, iReservationsLineId, bAll, false, eInvoiceType_t.eNone);
        }

        /// <summary>
        /// Returns the order's add lines with extra details, using 0, false or '' when the extra
        /// row is missing, and sub-item and room from the reservation line the add is tied to.
        /// </summary>
        public DataView dvReservationFormAdds(short iItemId, eOrderLineType_t eLineType, int iOrderId, int iReservationsLineId, bool bAll,
            bool bWithCPaid, eInvoiceType_t eInvoiceType)
        {
            // cPaid counts invoice lines with iRefType 2 referring to this add line, signed the
            // same way as for room lines.
            return dsFill(@"SELECT A.""iItemId"", A.""iAddsLineId"" AS ""iLineId"", A.""iExtraId"", A.""iResLineId"",
                    A.""iReservationsLineId"" AS ""iReservationLineId"", COALESCE(L.""iSubItemId"", 0) AS ""iSubItemId"",
                    COALESCE(L.""iRoomId"", 0) AS ""iRoomId"", A.""iCurrency"", A.""cAdds"", A.""cMidaliaCommission"", A.""bPaid"",
                    A.""iQty"", A.""iQty_Adult"", A.""iQty_Child"", A.""cUnitPrice"", A.""cDiscount"", A.""cUnitPrice_Adult"", A.""cUnitPrice_Child"",
                    COALESCE(E.""iExtraType"", 0) AS ""iExtraType"", COALESCE(E.""iDebitType"", 0) AS ""iDebitType"", A.""iAddsDebitType"",
                    COALESCE(E.""sDesc"", '') AS ""sExtraDesc"", A.""sAdds"", A.""dtCreated"", A.""dtValue"", A.""sRemark"",
                    A.""bCoupon"", A.""iCouponItemId"", A.""iCouponId"", A.""sCouponNo"", COALESCE(E.""bIsActivity"", false) AS ""bIsActivity"",
                    COALESCE(E.""bTiming"", false) AS ""bTiming"", A.""bIsPackageHeader"", A.""iPackageId"", A.""iPackageParentLineId"",
                    A.""bBonPrinted"", COALESCE(E.""bTuristNoVat"", false) AS ""bTuristNoVat"", A.""iPriceCategory"",
                    (SELECT COALESCE(SUM(" + sSignedLineAmount + @"), 0) " + sOrderInvoiceLines + @"
                        AND IH.""iResItemId"" = A.""iItemId"" AND IL.""iRefType"" = 2 AND IL.""iRefId"" = A.""iAddsLineId"") AS ""cPaid""
                FROM ""tblAdds"" A
                LEFT JOIN ""tblExtras"" E ON E.""iItemId"" = A.""iItemId"" AND E.""iExtraId"" = A.""iExtraId""
                LEFT JOIN ""tblResLines"" L ON L.""iItemId"" = A.""iItemId"" AND L.""iReservationsLineId"" = A.""iReservationsLineId""
                WHERE A.""iItemId"" = @iItemId AND A.""iOrderId"" = @iOrderId AND A.""iLineType"" = @iLineType
                  AND (@iReservationsLineId <= 0 OR A.""iReservationsLineId"" = @iReservationsLineId)
                ORDER BY A.""iAddsLineId""",
                "@iItemId", iItemId, "@iLineType", (short)eLineType, "@iOrderId", iOrderId,
                "@iReservationsLineId", iReservationsLineId).Tables[0].DefaultView;
        }

        /// <summary>
        /// Meal timing entries of one add line in index order, as written by InsUpdAddsMealsTiming.
        /// </summary>
        public DataSet dsReservationFormAddsTiming(short iItemId, int iAddsLineId)
        {
            return dsFill(@"SELECT * FROM ""tblAddsMealsTiming"" WHERE ""iItemId"" = @iItemId AND ""iAddsLineId"" = @iAddsLineId ORDER BY ""iIndex""",
                "@iItemId", iItemId, "@iAddsLineId", iAddsLineId);
        }

        /// <summary>
        /// Record type 3 rows of one reservation line in tblResLinesLines; dsRoomMonthlyPayments
        /// reads the type 2 rows of the same table.
        /// </summary>
        public DataSet dsReservationFormCoupons(short iItemId, int iReservationsLineId)
        {
            return dsFill(@"SELECT ""iLineId"", ""iCouponItemId"", ""iCouponId"", ""sCouponNo"", ""sValue2"" FROM ""tblResLinesLines""
                WHERE ""iItemId"" = @iItemId AND ""iReservationsLineId"" = @iReservationsLineId AND ""iRecordType"" = 3
                ORDER BY ""iLineId""",
                "@iItemId", iItemId, "@iReservationsLineId", iReservationsLineId);
        }

        public DataSet dsRoomMonthlyPayments(short iItemId, int iReservationsLineId, eInvoiceType_t eInvoiceType)
        {
            // Exposes iLineId as iPaymentIndex so callers read the same column name as from
            // tblAddsMonthlyPayments.
            return dsFill(@"SELECT ""iLineId"" AS ""iPaymentIndex"", ""sValue"", ""cPaid_ByClient"", ""iInvoiceId"" FROM ""tblResLinesLines""
                WHERE ""iItemId"" = @iItemId AND ""iReservationsLineId"" = @iReservationsLineId AND ""iRecordType"" = 2
                ORDER BY ""iLineId""",
                "@iItemId", iItemId, "@iReservationsLineId", iReservationsLineId);
        }

        public DataSet dsRoomMonthlyPayments_RoomExtras(short iItemId, int iAddsLineId, eInvoiceType_t eInvoiceType)
        {
            // Returns exactly what dsRoomMonthlyPayments_ResExtras returns.
            return dsRoomMonthlyPayments_ResExtras(iItemId, iAddsLineId, eInvoiceType);
        }

        public DataSet dsRoomMonthlyPayments_ResExtras(short iItemId, int iAddsLineId, eInvoiceType_t eInvoiceType)
        {
            // Monthly payment rows of one add line in payment order.
            return dsFill(@"SELECT * FROM ""tblAddsMonthlyPayments"" WHERE ""iItemId"" = @iItemId AND ""iAddsLineId"" = @iAddsLineId
                ORDER BY ""iPaymentIndex""",
                "@iItemId", iItemId, "@iAddsLineId", iAddsLineId);
        }

        /// <summary>
        /// Sub-records of one record type for every reservation line of the order, each carrying
        /// its line's start date and ordered by it; iRecordType is narrowed to short for the
        /// parameter.
        /// </summary>
        public DataSet dsResLinesLines(short iItemId, int iOrderId, eOrderLineType_t eLineType, int iRecordType)
        {
            return dsFill(@"SELECT L.""dtStart"", X.""sValue"", X.""iLineId"" AS ""iPaymentIndex"", X.""iReservationsLineId""
                FROM ""tblResLinesLines"" X
                JOIN ""tblResLines"" L ON L.""iItemId"" = X.""iItemId"" AND L.""iReservationsLineId"" = X.""iReservationsLineId""
                WHERE L.""iItemId"" = @iItemId AND L.""iOrderId"" = @iOrderId AND L.""iLineType"" = @iLineType AND X.""iRecordType"" = @iRecordType
                ORDER BY L.""dtStart"", X.""iLineId""",
                "@iItemId", iItemId, "@iOrderId", iOrderId, "@iLineType", (short)eLineType, "@iRecordType", (short)iRecordType);
        }

        public DataSet dsRoomCleanings(short iItemId, int iOrderId, short iRoomId, int iReservationsLineId)
        {
            // Cleaning schedule lines of one reservation line, ordered by date and then line id,
            // with iLineId exposed as iCleaningId.
            return dsFill(@"SELECT ""iLineId"" AS ""iCleaningId"", ""iCleanId"", ""iTimingType"", ""iTimingTypeValue"", ""dtDate""
                FROM ""tblCleaningsLines""
                WHERE ""iItemId"" = @iItemId AND ""iReservationsLineId"" = @iReservationsLineId
                ORDER BY ""dtDate"", ""iLineId""",
                "@iItemId", iItemId, "@iReservationsLineId", iReservationsLineId);
        }

        public DataSet dsOrderBills(short iItemId, int iOrderId, short iRoomId)
        {
            // Bills of the order for one room, in line order.
            return dsFill(@"SELECT * FROM ""tblOrderBills""
                WHERE ""iItemId"" = @iItemId AND ""iOrderId"" = @iOrderId AND ""iRoomId"" = @iRoomId
                ORDER BY ""iLineId""",
                "@iItemId", iItemId, "@iOrderId", iOrderId, "@iRoomId", iRoomId);
        }

        public DataSet dsRoomMealsPlan(short iItemId, int iReservationsLineId)
        {
            // Per-night meal plan rows of a reservation line; dsMealsRpt_Step matches their iIndex
            // against the night's day offset from the stay start.
            return dsFill(@"SELECT * FROM ""tblRoomMealsPlan""
                WHERE ""iItemId"" = @iItemId AND ""iReservationsLineId"" = @iReservationsLineId
                ORDER BY ""iIndex""",
                "@iItemId", iItemId, "@iReservationsLineId", iReservationsLineId);
        }

        /// <summary>
        /// Shared FROM/WHERE fragment ending in a space so callers can append AND conditions; it
        /// restricts invoice type only, not the invoicing item.
        /// </summary>
        private const string sOrderInvoiceLines = @"FROM ""tblInvoiceLines"" IL
                JOIN ""tblInvoiceHeader"" IH ON IH.""iItemId"" = IL.""iItemId"" AND IH.""iInvoiceInternalKey"" = IL.""iInvoiceInternalKey""
                WHERE IH.""iInvoiceType"" < 6 ";

        /// <summary>
        /// Signed amount: lines of invoice type 3 subtract and all others add.
        /// </summary>
        private const string sSignedLineAmount = @"CASE WHEN IH.""iInvoiceType"" = 3 THEN -IL.""cLineAmount"" ELSE IL.""cLineAmount"" END";

        public DataSet dsRoomsPaid(short iInvoiceItemId, short iItemId, int iOrderId)
        {
            // iReservationsLineId is set only for iRefType 1 lines and NULL otherwise; bCoupon and
            // bMarkUsed are fixed at 0, and ORDER BY 1 sorts by the composite id.
            return dsFill(@"SELECT IL.""iInvoiceInternalKey"" * 1000 + IL.""iLineId"" AS ""iLineId"",
                    CASE WHEN IL.""iRefType"" = 1 THEN IL.""iRefId"" END AS ""iReservationsLineId"", " + sSignedLineAmount + @" AS ""cInvoices"",
                    IH.""iCurrency"", IH.""cExchangeRate"", 0 AS ""bCoupon"", 0 AS ""bMarkUsed"" " + sOrderInvoiceLines + @"
                  AND IH.""iItemId"" = @iInvoiceItemId AND IH.""iResItemId"" = @iItemId AND IH.""iOrderId"" = @iOrderId
                ORDER BY 1",
                "@iInvoiceItemId", iInvoiceItemId, "@iItemId", iItemId, "@iOrderId", iOrderId);
        }

        public DataSet dsOrder_InvoiceLines(short iInvoiceItemId, short iItemId, int iOrderId, int iInvLineType, short iSectionNumber, int iLineId)
        {
            // Returns composite ids of invoice lines referring to one order line: section 1 looks
            // in room lines (iRefType 1), any other section in adds (iRefType 2).
            return dsFill(@"SELECT IL.""iInvoiceInternalKey"" * 1000 + IL.""iLineId"" AS ""iLineId"" " + sOrderInvoiceLines + @"
                  AND IH.""iItemId"" = @iInvoiceItemId AND IH.""iResItemId"" = @iItemId AND IH.""iOrderId"" = @iOrderId
                  AND IL.""iRefType"" = CASE WHEN @iSectionNumber = 1 THEN 1 ELSE 2 END AND IL.""iRefId"" = @iLineId",
                "@iInvoiceItemId", iInvoiceItemId, "@iItemId", iItemId, "@iOrderId", iOrderId, "@iSectionNumber", iSectionNumber, "@iLineId", iLineId);
        }

        public decimal cPaidSoFar(short iItemId, int iOrderId, int iReservationsLineId)
        {
            // Signed total paid for one reservation line of the order across any invoicing item, 0
            // when nothing is invoiced.
            return Convert.ToDecimal(oScalar(@"SELECT COALESCE(SUM(" + sSignedLineAmount + @"), 0) " + sOrderInvoiceLines + @"
                  AND IH.""iResItemId"" = @iItemId AND IH.""iOrderId"" = @iOrderId AND IL.""iRefType"" = 1 AND IL.""iRefId"" = @iReservationsLineId",
                "@iItemId", iItemId, "@iOrderId", iOrderId, "@iReservationsLineId", iReservationsLineId));
        }

        public decimal cPaidSoFar(short iItemId, int iOrderId)
        {
            // Signed total over every invoice line of the order, whatever it refers to.
            return Convert.ToDecimal(oScalar(@"SELECT COALESCE(SUM(" + sSignedLineAmount + @"), 0) " + sOrderInvoiceLines + @"
                  AND IH.""iResItemId"" = @iItemId AND IH.""iOrderId"" = @iOrderId",
                "@iItemId", iItemId, "@iOrderId", iOrderId));
        }

        public bool IsVirtualPackage(short iItemId, short iPackageId)
        {
            // True when any extra of the item belongs to the package and is flagged
            // bPackageVirtual.
            return Convert.ToBoolean(oScalar(@"SELECT EXISTS (SELECT 1 FROM ""tblExtras""
                WHERE ""iItemId"" = @iItemId AND ""iPackageId"" = @iPackageId AND ""bPackageVirtual"")",
                "@iItemId", iItemId, "@iPackageId", iPackageId));
        }

        public string sCheckInTime_Default(short iItemId)
        {
            // Convert.ToString turns a null or DBNull result into an empty string.
            return Convert.ToString(oScalar(@"SELECT ""sCheckInTime"" FROM ""tblItems"" WHERE ""iItemId"" = @iItemId", "@iItemId", iItemId));
        }

        public string sCheckOutTime_Default(short iItemId)
        {
            return Convert.ToString(oScalar(@"SELECT ""sCheckOutTime"" FROM ""tblItems"" WHERE ""iItemId"" = @iItemId", "@iItemId", iItemId));
        }

        public DataSet dsTaxSettings(short iItemId, int iTaxId)
        {
            // iTaxId is narrowed to short for the parameter.
            return dsFill(@"SELECT * FROM ""tblTaxSettings"" WHERE ""iItemId"" = @iItemId AND ""iTaxId"" = @iTaxId",
                "@iItemId", iItemId, "@iTaxId", (short)iTaxId);
        }

        public DataSet dsRooms_Room(short iItemId, short iRoomId)
        {
            return dsFill(@"SELECT * FROM ""tblRooms"" WHERE ""iItemId"" = @iItemId AND ""iRoomId"" = @iRoomId",
                "@iItemId", iItemId, "@iRoomId", iRoomId);
        }

        public DataSet dsClientDetails(short iItemId, int iClientId)
        {
            return dsFill(@"SELECT * FROM ""tblClients"" WHERE ""iItemId"" = @iItemId AND ""iClientId"" = @iClientId",
                "@iItemId", iItemId, "@iClientId", iClientId);
        }

        public DataSet dsCountries(short iItemId, int iCountryId)
        {
            return dsFill(@"SELECT * FROM ""tblCountries"" WHERE ""iItemId"" = @iItemId AND ""iCountryId"" = @iCountryId",
                "@iItemId", iItemId, "@iCountryId", iCountryId);
        }

        public DataView MarketingHeader(short iItemId, short iMarketingLineId)
        {
            // Returns the default view of the first result table.
            return dsFill(@"SELECT * FROM ""tblMarketing"" WHERE ""iItemId"" = @iItemId AND ""iMarketingLineId"" = @iMarketingLineId",
                "@iItemId", iItemId, "@iMarketingLineId", iMarketingLineId).Tables[0].DefaultView;
        }

        public DataView dvItemBranches(short iItemId, short iItemBranchId)
        {
            return dsFill(@"SELECT * FROM ""tblItemBranches"" WHERE ""iItemId"" = @iItemId AND ""iItemBranchId"" = @iItemBranchId",
                "@iItemId", iItemId, "@iItemBranchId", iItemBranchId).Tables[0].DefaultView;
        }

        public DataSet dsResItemInfo(short iItemId, short iItemBranchId, short iLang)
        {
            // sItemName_1 is filled only when iLang is 1 and is '' otherwise.
            return dsFill(@"SELECT ""sName"" AS ""sItemName"", CASE WHEN @iLang = 1 THEN ""sName_1"" ELSE '' END AS ""sItemName_1"",
                    ""sCityName"", ""sTel1"", ""sTel2"", ""sFax"", ""sEmailAdd"", ""iSMSCredit""
                FROM ""tblItems"" WHERE ""iItemId"" = @iItemId",
                "@iItemId", iItemId, "@iLang", iLang);
        }
    }
}
