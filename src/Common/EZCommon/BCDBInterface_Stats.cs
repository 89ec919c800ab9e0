/*
 * Supplies the data for income statistics reports, plus lookup, coupon and extra-maintenance
 * queries, through dsFill and, for the extra upsert, oScalar. The three dsRptIncome_ methods share
 * their filter parameters and return rows with largely the same columns. They cover room lines,
 * adds attached to a room line, and adds attached only to an order. For report type 0, the first
 * two prorate amounts by the share of a line's days that falls inside the report window. dsSwitch
 * picks SQL by name from a static dictionary and turns caller-supplied name/value strings into
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace EZCommon
{
    public partial class BCDBInterface
    {
        public short UserEzlangid;

        /// <summary>
        /// Named queries for dsSwitch. Values from aNameValues arrive as strings, so the SQL casts
        /// them to the column types. A name ending in _All is the variant run when no name/value
        /// pairs are passed; only ResTerms has one here.
        /// </summary>
        private static readonly Dictionary<string, string> dicSwitchQueries = new Dictionary<string, string>
        {
            { "Sum_PackageLines", @"SELECT COALESCE(SUM(""cPrice""), 0) FROM ""tblPackageLines""
                WHERE ""iItemId"" = @iItemId AND ""iPackageId"" = CAST(@iPackageId AS smallint)" },
            { "ResTerms", @"SELECT * FROM ""tblResTerms""
                WHERE ""iItemId"" = @iItemId AND ""ieLineType"" = CAST(@ieLineType AS integer) ORDER BY ""iSort"", ""iLineId""" },
            { "ResTerms_All", @"SELECT * FROM ""tblResTerms"" WHERE ""iItemId"" = @iItemId ORDER BY ""iSort"", ""iLineId""" }
        };

        /// <summary>
        /// Forwards only sKey and iLang to the two-argument Translate.
        /// </summary>
        public string Translate(string sKey, int iClientId, short iLang)
        {
            return Translate(sKey, iLang);
        }

        /// <summary>
        /// Returns one row per reservation line of the item, or also of its child items when
        /// bHeadOffice is set. With report type 0 and a line whose dtEnd is not before its dtStart,
        /// the line dates are clipped to the window, whose last day is dtEnd minus one day. Price
        /// and discount are then scaled by the share of days kept; otherwise the ratio is 1.
        /// Example: a line from 1 to 10 June with a window of 5 to 9 June clips to 5 to 8, so 4/10
        /// of cPrice becomes dcRPrice.
        /// </summary>
        public DataSet dsRptIncome_Lina(short iItemId, bool bHeadOffice, cStat2_ReportType_e eReportType, DateTime dtStart, DateTime dtEnd, DateTime dtTimePoint,
            bool bByPackages, bool bIncludeCanceled, bool bIgnoreProfitCenters, short iExtraId, int iOrderId)
        {
            // iOrderId 0 keeps all orders. Without bIncludeCanceled, only orders with iStatus 1
            // remain. A dtTimePoint on or before 2001-01-01 disables the creation cutoff;
            // otherwise orders created after dtTimePoint are dropped. Report type 1 keeps lines
            // starting in [dtStart, dtEnd). Other types keep lines overlapping the window, using
            // the line's start instead of an earlier end. The returned dtStart and dtEnd are the
            // clipped dates.
            return dsFill(@"SELECT L.""iItemId"", O.""iStatus"", L.""iOrderId"", L.""iLineType"", O.""iResMode"", L.""iResLineId"",
                    L.""iReservationsLineId"" AS ""iReservationLineId"", L.""iSubItemId"", L.""iRoomId"", L.""iLineStatus"" AS ""iRoomStatus"",
                    O.""bPriceWithNoVat"", O.""cDiscount"" AS ""dcODiscount"", O.""cPrice"" AS ""dcOPrice"", O.""cVat"" AS ""dcOVat"",
                    O.""cExchangeRate"", O.""cMidaliaCommission"", O.""cExchangeRate_StatAuto"", L.""cDiscount"" * R.""dRatio"" AS ""dcRDiscount"",
                    L.""iAdults"", L.""iChilds"", L.""iInfants"", O.""iClientId"", O.""iAgentId"", O.""iAdvertiserId"",
                    O.""iSelfCustFld_0"", O.""iSelfCustFld_1"", O.""iSelfCustFld_2"", O.""iPayClientId"", O.""iCompanyId"", O.""iSalesSegment"",
                    O.""iClerkId"", O.""iPriceLevel"", O.""iCallCenter"", O.""bCoupon"", O.""iBoardBase"" AS ""iO_BoardBase"",
                    L.""iBoardBase"" AS ""iR_BoardBase"", O.""iOTH_HU"", O.""bPaid"", O.""dtCreated"", O.""dtUpdate"", O.""iCurrency"",
                    L.""cPrice"" * R.""dRatio"" AS ""dcRPrice"", L.""iClientId"" AS ""R_iClientId"", L.""cPropertyOwnerFixed"", L.""cAgentFixed"",
                    D.""dtStart"", D.""dtEnd""
                FROM ""tblResLines"" L
                JOIN ""tblOrders"" O ON O.""iItemId"" = L.""iItemId"" AND O.""iOrderId"" = L.""iOrderId"" AND O.""iLineType"" = L.""iLineType""
                CROSS JOIN LATERAL (SELECT @eReportType = 0 AND L.""dtEnd"" >= L.""dtStart"" AS ""bInRange"") C
                CROSS JOIN LATERAL (SELECT CASE WHEN C.""bInRange"" THEN GREATEST(L.""dtStart"", @dtStart) ELSE L.""dtStart"" END AS ""dtStart"",
                    CASE WHEN C.""bInRange"" THEN LEAST(L.""dtEnd"", @dtEnd - interval '1 day') ELSE L.""dtEnd"" END AS ""dtEnd"") D
                CROSS JOIN LATERAL (SELECT CASE WHEN C.""bInRange""
                    THEN (D.""dtEnd""::date - D.""dtStart""::date + 1)::numeric / (L.""dtEnd""::date - L.""dtStart""::date + 1) ELSE 1 END AS ""dRatio"") R
                WHERE (L.""iItemId"" = @iItemId OR (@bHeadOffice AND L.""iItemId"" IN (SELECT ""iItemId"" FROM ""tblItems"" WHERE ""iParentItemId"" = @iItemId)))
                  AND (@iOrderId = 0 OR L.""iOrderId"" = @iOrderId)
                  AND (@bIncludeCanceled OR O.""iStatus"" = 1)
                  AND (@dtTimePoint <= '2001-01-01' OR O.""dtCreated"" <= @dtTimePoint)
                  AND CASE WHEN @eReportType = 1 THEN L.""dtStart"" >= @dtStart AND L.""dtStart"" < @dtEnd
                      ELSE L.""dtStart"" < @dtEnd AND GREATEST(L.""dtEnd"", L.""dtStart"") >= @dtStart END
                ORDER BY L.""iItemId"", L.""iReservationsLineId""",
                "@iItemId", iItemId, "@bHeadOffice", bHeadOffice, "@eReportType", (short)eReportType, "@dtStart", dtStart, "@dtEnd", dtEnd,
                "@dtTimePoint", dtTimePoint, "@bIncludeCanceled", bIncludeCanceled, "@iOrderId", iOrderId);
        }

        /// <summary>
        /// Same filters and largely the same columns as dsRptIncome_Lina, but for adds linked to a
        /// reservation line. An add counts as nightly when its extra's iDebitType is between 4 and
        /// 7 and the line's end is not before its start. A missing extra row counts as not nightly.
        /// Only nightly adds under report type 0 are prorated: cAdds is scaled, and iQty is scaled
        /// then rounded, so 10 at ratio 0.3 gives 3.
        /// </summary>
        public DataSet dsRptIncome_RoomExtras(short iItemId, bool bHeadOffice, cStat2_ReportType_e eReportType, DateTime dtStart, DateTime dtEnd, DateTime dtTimePoint,
            bool bByPackages, bool bIncludeCanceled, bool bIgnoreProfitCenters, short iExtraId, int iOrderId)
        {
            // The date filter depends on the kind of add. Report type 1 keeps adds whose line
            // starts in the window, and nightly adds keep lines overlapping it. All other adds are
            // chosen by their own dtValue in the half-open range [dtStart, dtEnd). iExtraId 0
            // keeps every extra. R_dtStart and R_dtEnd carry the clipped line dates, and the order
            // and add currencies are returned as separate columns.
            return dsFill(@"SELECT A.""iItemId"", O.""iStatus"", A.""iOrderId"", A.""iLineType"", O.""iResMode"", L.""iResLineId"",
                    L.""iReservationsLineId"" AS ""iReservationLineId"", L.""iSubItemId"", L.""iRoomId"", L.""iLineStatus"" AS ""iRoomStatus"",
                    O.""bPriceWithNoVat"", O.""cDiscount"" AS ""dcODiscount"", O.""cPrice"" AS ""dcOPrice"", O.""cVat"" AS ""dcOVat"",
                    O.""cExchangeRate"", O.""cMidaliaCommission"", O.""cExchangeRate_StatAuto"", 0 AS ""dcRDiscount"",
                    L.""iAdults"", L.""iChilds"", O.""iClientId"", O.""iAgentId"", O.""iAdvertiserId"",
                    O.""iSelfCustFld_0"", O.""iSelfCustFld_1"", O.""iSelfCustFld_2"", O.""iPayClientId"", O.""iCompanyId"", O.""iSalesSegment"",
                    O.""iClerkId"", O.""iPriceLevel"", O.""iCallCenter"", A.""bCoupon"", O.""iBoardBase"" AS ""iO_BoardBase"",
                    L.""iBoardBase"" AS ""iR_BoardBase"", O.""iOTH_HU"", O.""bPaid"", O.""dtCreated"", O.""dtUpdate"",
                    A.""iAddsLineId"", A.""sRemark"" AS ""sAddsRemark"", A.""iPackageId"" AS ""A_iPackageId"", A.""bIsPackageHeader"" AS ""A_bIsPackageHeader"",
                    A.""iPackageParentLineId"", A.""iExtraId"", O.""iCurrency"" AS ""iOCurrency"", A.""iCurrency"" AS ""iACurrency"",
                    A.""cAdds"" * R.""dRatio"" AS ""cAdds"", ROUND(A.""iQty"" * R.""dRatio"") AS ""iQty"", A.""iCouponId"", A.""iCouponItemId"", A.""dtValue"",
                    D.""dtStart"" AS ""R_dtStart"", D.""dtEnd"" AS ""R_dtEnd""
                FROM ""tblAdds"" A
                JOIN ""tblResLines"" L ON L.""iItemId"" = A.""iItemId"" AND L.""iReservationsLineId"" = A.""iReservationsLineId""
                JOIN ""tblOrders"" O ON O.""iItemId"" = L.""iItemId"" AND O.""iOrderId"" = L.""iOrderId"" AND O.""iLineType"" = L.""iLineType""
                LEFT JOIN ""tblExtras"" E ON E.""iItemId"" = A.""iItemId"" AND E.""iExtraId"" = A.""iExtraId""
                CROSS JOIN LATERAL (SELECT COALESCE(E.""iDebitType"" BETWEEN 4 AND 7, false) AND L.""dtEnd"" >= L.""dtStart"" AS ""bNightly"") N
                CROSS JOIN LATERAL (SELECT N.""bNightly"" AND @eReportType = 0 AS ""bInRange"") C
                CROSS JOIN LATERAL (SELECT CASE WHEN C.""bInRange"" THEN GREATEST(L.""dtStart"", @dtStart) ELSE L.""dtStart"" END AS ""dtStart"",
                    CASE WHEN C.""bInRange"" THEN LEAST(L.""dtEnd"", @dtEnd - interval '1 day') ELSE L.""dtEnd"" END AS ""dtEnd"") D
                CROSS JOIN LATERAL (SELECT CASE WHEN C.""bInRange""
                    THEN (D.""dtEnd""::date - D.""dtStart""::date + 1)::numeric / (L.""dtEnd""::date - L.""dtStart""::date + 1) ELSE 1 END AS ""dRatio"") R
                WHERE (A.""iItemId"" = @iItemId OR (@bHeadOffice AND A.""iItemId"" IN (SELECT ""iItemId"" FROM ""tblItems"" WHERE ""iParentItemId"" = @iItemId)))
                  AND (@iOrderId = 0 OR A.""iOrderId"" = @iOrderId)
                  AND (@iExtraId = 0 OR A.""iExtraId"" = @iExtraId)
                  AND (@bIncludeCanceled OR O.""iStatus"" = 1)
                  AND (@dtTimePoint <= '2001-01-01' OR O.""dtCreated"" <= @dtTimePoint)
                  AND CASE WHEN @eReportType = 1 THEN L.""dtStart"" >= @dtStart AND L.""dtStart"" < @dtEnd
                      WHEN N.""bNightly"" THEN L.""dtStart"" < @dtEnd AND L.""dtEnd"" >= @dtStart
                      ELSE A.""dtValue"" >= @dtStart AND A.""dtValue"" < @dtEnd END
                ORDER BY A.""iItemId"", A.""iAddsLineId""",
                "@iItemId", iItemId, "@bHeadOffice", bHeadOffice, "@eReportType", (short)eReportType, "@dtStart", dtStart, "@dtEnd", dtEnd,
                "@dtTimePoint", dtTimePoint, "@bIncludeCanceled", bIncludeCanceled, "@iExtraId", iExtraId, "@iOrderId", iOrderId);
        }

        /// <summary>
        /// Covers adds attached only to an order, marked by iReservationsLineId 0. Because no line
        /// is joined, the line-level columns are filled with 0.
        /// </summary>
        public DataSet dsRptIncome_ResExtras(short iItemId, bool bHeadOffice, cStat2_ReportType_e eReportType, DateTime dtStart, DateTime dtEnd, DateTime dtTimePoint,
            bool bByPackages, bool bIncludeCanceled, bool bIgnoreProfitCenters, short iExtraId, int iOrderId)
        {
            // No proration and no report-type branching: rows are always selected by dtValue in
            // [dtStart, dtEnd), with the same item, order, extra, cancellation and time-point
            // filters as the other two queries.
            return dsFill(@"SELECT A.""iItemId"", O.""iStatus"", A.""iOrderId"", A.""iLineType"", O.""iResMode"", 0 AS ""iResLineId"",
                    0 AS ""iReservationLineId"", 0 AS ""iSubItemId"", 0 AS ""iRoomId"", 0 AS ""iRoomStatus"",
                    O.""bPriceWithNoVat"", O.""cDiscount"" AS ""dcODiscount"", O.""cPrice"" AS ""dcOPrice"", O.""cVat"" AS ""dcOVat"",
                    O.""cExchangeRate"", O.""cMidaliaCommission"", O.""cExchangeRate_StatAuto"", 0 AS ""dcRDiscount"",
                    0 AS ""iAdults"", 0 AS ""iChilds"", O.""iClientId"", O.""iAgentId"", O.""iAdvertiserId"",
                    O.""iSelfCustFld_0"", O.""iSelfCustFld_1"", O.""iSelfCustFld_2"", O.""iPayClientId"", O.""iCompanyId"", O.""iSalesSegment"",
                    O.""iClerkId"", O.""iPriceLevel"", O.""iCallCenter"", A.""bCoupon"", O.""iBoardBase"" AS ""iO_BoardBase"",
                    O.""iOTH_HU"", O.""bPaid"", O.""dtCreated"", O.""dtUpdate"",
                    A.""iAddsLineId"", A.""sRemark"" AS ""sAddsRemark"", A.""iPackageId"" AS ""A_iPackageId"", A.""bIsPackageHeader"" AS ""A_bIsPackageHeader"",
                    A.""iPackageParentLineId"", A.""iExtraId"", O.""iCurrency"" AS ""iOCurrency"", A.""iCurrency"" AS ""iACurrency"",
                    A.""cAdds"", A.""iQty"", A.""iCouponId"", A.""iCouponItemId"", A.""dtValue""
                FROM ""tblAdds"" A
                JOIN ""tblOrders"" O ON O.""iItemId"" = A.""iItemId"" AND O.""iOrderId"" = A.""iOrderId"" AND O.""iLineType"" = A.""iLineType""
                WHERE A.""iReservationsLineId"" = 0
                  AND (A.""iItemId"" = @iItemId OR (@bHeadOffice AND A.""iItemId"" IN (SELECT ""iItemId"" FROM ""tblItems"" WHERE ""iParentItemId"" = @iItemId)))
                  AND (@iOrderId = 0 OR A.""iOrderId"" = @iOrderId)
                  AND (@iExtraId = 0 OR A.""iExtraId"" = @iExtraId)
                  AND (@bIncludeCanceled OR O.""iStatus"" = 1)
                  AND (@dtTimePoint <= '2001-01-01' OR O.""dtCreated"" <= @dtTimePoint)
                  AND A.""dtValue"" >= @dtStart AND A.""dtValue"" < @dtEnd
                ORDER BY A.""iItemId"", A.""iAddsLineId""",
                "@iItemId", iItemId, "@bHeadOffice", bHeadOffice, "@dtStart", dtStart, "@dtEnd", dtEnd,
                "@dtTimePoint", dtTimePoint, "@bIncludeCanceled", bIncludeCanceled, "@iExtraId", iExtraId, "@iOrderId", iOrderId);
        }

        /// <summary>
        /// A zero iAdvertiserId returns all advertisers of the item.
        /// </summary>
        public DataSet dsAdvertisers(short iItemId, short iAdvertiserId)
        {
            return dsFill(@"SELECT * FROM ""tblAdvertisers""
                WHERE ""iItemId"" = @iItemId AND (@iAdvertiserId = 0 OR ""iAdvertiserId"" = @iAdvertiserId)
                ORDER BY ""iAdvertiserId""",
                "@iItemId", iItemId, "@iAdvertiserId", iAdvertiserId);
        }

        /// <summary>
        /// Returns the item's price levels in level order.
        /// </summary>
        public DataSet dsPriceLevels(short iItemId)
        {
            return dsFill(@"SELECT * FROM ""tblPriceLevels"" WHERE ""iItemId"" = @iItemId ORDER BY ""iPriceLevel""",
                "@iItemId", iItemId);
        }

        /// <summary>
        /// A zero iCouponId returns every coupon type of the item.
        /// </summary>
        public DataSet dsCouponTypes(short iItemId, short iCouponId)
        {
            return dsFill(@"SELECT * FROM ""tblCouponTypes""
                WHERE ""iItemId"" = @iItemId AND (@iCouponId = 0 OR ""iCouponId"" = @iCouponId)
                ORDER BY ""iCouponId""",
                "@iItemId", iItemId, "@iCouponId", iCouponId);
        }

        /// <summary>
        /// Builds a lookup of coupon types for the item and for its parent item, so types defined
        /// at the parent level apply as well. Keys have the form "itemId~couponId", for example
        /// "12~3", which keeps the same coupon id under parent and child apart.
        /// </summary>
        public Dictionary<string, CCouponType> dicCouponTypes(short iItemId, short iCouponId)
        {
            Dictionary<string, CCouponType> dic = new Dictionary<string, CCouponType>();
            DataSet ds = dsFill(@"SELECT * FROM ""tblCouponTypes""
                WHERE (""iItemId"" = @iItemId OR ""iItemId"" IN (SELECT ""iParentItemId"" FROM ""tblItems"" WHERE ""iItemId"" = @iItemId))
                  AND (@iCouponId = 0 OR ""iCouponId"" = @iCouponId)",
                "@iItemId", iItemId, "@iCouponId", iCouponId);
            // Dictionary.Add throws ArgumentException if the same item and coupon id pair appears
            // twice in the result.
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // Only four columns are copied into each CCouponType; its other members are not
                // set here.
                CCouponType CouponType = new CCouponType();
                CouponType.bMultiplyQty = Convert.ToBoolean(dr["bMultiplyQty"]);
                CouponType.bMyCoupons = Convert.ToBoolean(dr["bMyCoupons"]);
                CouponType.eCouponType = (eCouponType_t)Convert.ToInt16(dr["iCouponType"]);
                CouponType.cCouponValue = Convert.ToDecimal(dr["cCouponValue"]);
                dic.Add(dr["iItemId"].ToString() + "~" + dr["iCouponId"].ToString(), CouponType);
            }
            return dic;
        }

        /// <summary>
        /// Returns the sub-lines of one reservation line that have the given record type, in no
        /// fixed order.
        /// </summary>
        public DataSet dsResLinesLines(short iItemId, int iReservationLineId, short iRecordType)
        {
            return dsFill(@"SELECT * FROM ""tblResLinesLines""
                WHERE ""iItemId"" = @iItemId AND ""iReservationsLineId"" = @iReservationLineId AND ""iRecordType"" = @iRecordType",
                "@iItemId", iItemId, "@iReservationLineId", iReservationLineId, "@iRecordType", iRecordType);
        }

        /// <summary>
        /// Returns the most recent rate row dated on or before dtDate. The table is empty when no
        /// row is that old.
        /// </summary>
        public DataSet dsExchangeRates(DateTime dtDate)
        {
            return dsFill(@"SELECT * FROM ""tblExchangeRates"" WHERE ""dtDate"" <= @dtDate ORDER BY ""dtDate"" DESC LIMIT 1",
                "@dtDate", dtDate);
        }

        /// <summary>
        /// Departments are keyed by the parent item, which matches how dsExtraInfo joins them
        /// through iParentItemId.
        /// </summary>
        public DataSet ExtrasDepartments(short iParentItemId)
        {
            return dsFill(@"SELECT ""iParentDeptId"", ""iDeptId"", ""sDesc"" FROM ""tblExtrasDepartments""
                WHERE ""iItemId"" = @iParentItemId ORDER BY ""iDeptId""",
                "@iParentItemId", iParentItemId);
        }

        /// <summary>
        /// Returns the lines of one package sorted by extra id. Sum_PackageLines in
        /// dicSwitchQueries totals their cPrice.
        /// </summary>
        public DataSet dsPackageLines(short iItemId, short iPackageId)
        {
            return dsFill(@"SELECT * FROM ""tblPackageLines"" WHERE ""iItemId"" = @iItemId AND ""iPackageId"" = @iPackageId ORDER BY ""iExtraId""",
                "@iItemId", iItemId, "@iPackageId", iPackageId);
        }

        public DataSet dsSwitch(short iItemId, string sQueryName, string[] aNameValues)
        {
            if (aNameValues == null)
            {
                return dsFill(dicSwitchQueries[sQueryName + "_All"], "@iItemId", iItemId);
            }
            // aNameValues alternates names and values, and two slots at the front hold @iItemId.
            // Example: {"iPackageId", "4"} becomes {"@iItemId", id, "@iPackageId", "4"}.
            object[] aParams = new object[aNameValues.Length + 2];
            aParams[0] = "@iItemId";
            aParams[1] = iItemId;
            for (int i = 0; i < aNameValues.Length; i++)
            {
                // Even positions are names and get the @ prefix. Odd positions pass through as
                // string values, which the SQL casts.
                aParams[i + 2] = i % 2 == 0 ? "@" + aNameValues[i] : aNameValues[i];
            }
            return dsFill(dicSwitchQueries[sQueryName], aParams);
        }

        public DataSet dsCurrency(short iItemId)
        {
            // Returns rows stored under item 0 together with the item's own rows, in currency-id
            // order.
            return dsFill(@"SELECT * FROM ""tblCurrency"" WHERE ""iItemId"" IN (0, @iItemId) ORDER BY ""iCurrencyId""",
                "@iItemId", iItemId);
        }

        /// <summary>
        /// Returns every barcode row of the item, in no fixed order.
        /// </summary>
        public DataSet dstblBarcodes(short iItemId)
        {
            return dsFill(@"SELECT * FROM ""tblBarcodes"" WHERE ""iItemId"" = @iItemId", "@iItemId", iItemId);
        }

        /// <summary>
        /// Upserts one extra and returns its id, which RETURNING yields and Convert.ToInt16 narrows
        /// to a short.
        /// </summary>
        public short InsUpdExtra(BCExtra Extra)
        {
            // When iExtraId is above 0, the caller's id is kept. When it is 0 or less, the id
            // becomes the item's highest id plus one, so an item with ids 1 to 7 gets 8 and an
            // empty item gets 1. On conflict with an existing (iItemId, iExtraId), every listed
            // column is overwritten. dtUpdate is set to now() on both paths, so dsExtraInfo's
            // change filter sees the save. The sCookOptions column is bound from
            // Extra.sBonCookOptions.
            return Convert.ToInt16(oScalar(@"INSERT INTO ""tblExtras"" (""iItemId"", ""iExtraId"", ""iExtraType"", ""sDesc"", ""iDebitType"", ""cPrice"",
                    ""cChildPrice"", ""bActive"", ""bIsActivity"", ""cCost"", ""bCostOnly"", ""cPropertyOwnerPercent"", ""iPackageId"", ""bPackageWithRoom"",
                    ""bPackageVirtual"", ""bPackageDynamic"", ""iActivityDefaultDuiration"", ""bCPI"", ""bTuristNoVat"", ""iSubDeptId"", ""sBarcode"", ""iSort"",
                    ""cWeekendDiff"", ""sCookOptions"", ""iBonType"", ""bFixedMenu"", ""bNoCommissionToClerk"", ""bByCouponOnly"", ""bTiming"",
                    ""bProfitCenters"", ""bPriceCategory"", ""iFlag"", ""iStock"", ""iDefaultQty"", ""iPack_ExtraId"", ""iPack_Qty"", ""dtUpdate"")
                VALUES (@iItemId, CASE WHEN @iExtraId > 0 THEN @iExtraId
                        ELSE (SELECT COALESCE(MAX(""iExtraId""), 0) + 1 FROM ""tblExtras"" WHERE ""iItemId"" = @iItemId) END,
                    @iExtraType, @sDesc, @iDebitType, @cPrice, @cChildPrice, @bActive, @bIsActivity, @cCost, @bCostOnly, @cPropertyOwnerPercent,
                    @iPackageId, @bPackageWithRoom, @bPackageVirtual, @bPackageDynamic, @iActivityDefaultDuiration, @bCPI, @bTuristNoVat, @iSubDeptId,
                    @sBarcode, @iSort, @cWeekendDiff, @sCookOptions, @iBonType, @bFixedMenu, @bNoCommissionToClerk, @bByCouponOnly, @bTiming,
                    @bProfitCenters, @bPriceCategory, @iFlag, @iStock, @iDefaultQty, @iPack_ExtraId, @iPack_Qty, now())
                ON CONFLICT (""iItemId"", ""iExtraId"") DO UPDATE SET ""iExtraType"" = EXCLUDED.""iExtraType"", ""sDesc"" = EXCLUDED.""sDesc"",
                    ""iDebitType"" = EXCLUDED.""iDebitType"", ""cPrice"" = EXCLUDED.""cPrice"", ""cChildPrice"" = EXCLUDED.""cChildPrice"",
                    ""bActive"" = EXCLUDED.""bActive"", ""bIsActivity"" = EXCLUDED.""bIsActivity"", ""cCost"" = EXCLUDED.""cCost"",
                    ""bCostOnly"" = EXCLUDED.""bCostOnly"", ""cPropertyOwnerPercent"" = EXCLUDED.""cPropertyOwnerPercent"",
                    ""iPackageId"" = EXCLUDED.""iPackageId"", ""bPackageWithRoom"" = EXCLUDED.""bPackageWithRoom"",
                    ""bPackageVirtual"" = EXCLUDED.""bPackageVirtual"", ""bPackageDynamic"" = EXCLUDED.""bPackageDynamic"",
                    ""iActivityDefaultDuiration"" = EXCLUDED.""iActivityDefaultDuiration"", ""bCPI"" = EXCLUDED.""bCPI"",
                    ""bTuristNoVat"" = EXCLUDED.""bTuristNoVat"", ""iSubDeptId"" = EXCLUDED.""iSubDeptId"", ""sBarcode"" = EXCLUDED.""sBarcode"",
                    ""iSort"" = EXCLUDED.""iSort"", ""cWeekendDiff"" = EXCLUDED.""cWeekendDiff"", ""sCookOptions"" = EXCLUDED.""sCookOptions"",
                    ""iBonType"" = EXCLUDED.""iBonType"", ""bFixedMenu"" = EXCLUDED.""bFixedMenu"",
                    ""bNoCommissionToClerk"" = EXCLUDED.""bNoCommissionToClerk"", ""bByCouponOnly"" = EXCLUDED.""bByCouponOnly"",
                    ""bTiming"" = EXCLUDED.""bTiming"", ""bProfitCenters"" = EXCLUDED.""bProfitCenters"", ""bPriceCategory"" = EXCLUDED.""bPriceCategory"",
                    ""iFlag"" = EXCLUDED.""iFlag"", ""iStock"" = EXCLUDED.""iStock"", ""iDefaultQty"" = EXCLUDED.""iDefaultQty"",
                    ""iPack_ExtraId"" = EXCLUDED.""iPack_ExtraId"", ""iPack_Qty"" = EXCLUDED.""iPack_Qty"", ""dtUpdate"" = EXCLUDED.""dtUpdate""
                RETURNING ""iExtraId""",
                "@iItemId", Extra.iItemId, "@iExtraId", Extra.iExtraId, "@iExtraType", (short)Extra.eExtraType, "@sDesc", Extra.sDesc,
                "@iDebitType", Extra.iDebitType, "@cPrice", Extra.cPrice, "@cChildPrice", Extra.cChildPrice, "@bActive", Extra.bActive,
                "@bIsActivity", Extra.bIsActivity, "@cCost", Extra.cCost, "@bCostOnly", Extra.bCostOnly, "@cPropertyOwnerPercent", Extra.cPropertyOwnerPercent,
                "@iPackageId", Extra.iPackageId, "@bPackageWithRoom", Extra.bPackageWithRoom, "@bPackageVirtual", Extra.bPackageVirtual,
                "@bPackageDynamic", Extra.bPackageDynamic, "@iActivityDefaultDuiration", Extra.iActivityDefaultDuiration, "@bCPI", Extra.bCPI,
                "@bTuristNoVat", Extra.bTuristNoVat, "@iSubDeptId", Extra.iSubDeptId, "@sBarcode", Extra.sBarcode, "@iSort", Extra.iSort,
                "@cWeekendDiff", Extra.cWeekendDiff, "@sCookOptions", Extra.sBonCookOptions, "@iBonType", Extra.iBonType, "@bFixedMenu", Extra.bFixedMenu,
                "@bNoCommissionToClerk", Extra.bNoCommissionToClerk, "@bByCouponOnly", Extra.bByCouponOnly, "@bTiming", Extra.bTiming,
                "@bProfitCenters", Extra.bProfitCenters, "@bPriceCategory", Extra.bPriceCategory, "@iFlag", Extra.iFlag, "@iStock", Extra.iStock,
                "@iDefaultQty", Extra.iDefaultQty, "@iPack_ExtraId", Extra.iPack_ExtraId, "@iPack_Qty", Extra.iPack_Qty));
        }
    }
}
