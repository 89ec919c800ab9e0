/*
 * Builds the dining queries: guests staying on a given night with their board base and headcounts,
 * meal extras booked for a day, order remarks over a date range, extra lists, and saving per-date
 * meal timing. Every query is parameterized and handed to the shared dsFill or iExecute helpers as
 * alternating name/value pairs. The timing rows written by InsUpdAddsMealsTiming are the ones
 * dsKitchenRpt_Step reads in timing mode, where their date and headcounts replace the add line's
 * own date and quantities. Only active orders (iStatus 1) and active lines (iLineStatus 1) are
 * reported.
 */
using System;
using System.Data;

namespace EZCommon
{
    public partial class BCDBInterface
    {
        /// <summary>
        /// Returns one row per active reservation line of an active order whose stay covers the
        /// target night, with order and line client names, board base, meals and headcounts for
        /// that night.
        /// </summary>
        public DataSet dsMealsRpt_Step(short iItemId, eMealsRpt_Fill_t eMealsRpt_Fill, DateTime dt, int iFilterByOrderId, int iFilterByReservationsLineId)
        {
            // In nightly mode the night is the day before dt and meals come from the room meals
            // plan; in any other mode dt itself is the night and the line's own iMeals is used.
            bool bNightly = eMealsRpt_Fill == eMealsRpt_Fill_t.NightlyMeals;
            // Night rows are matched by day offset from the line start: for a line starting on day
            // D and dt of D+3, nightly mode sets dtNight to D+2 and matches index 2. Headcounts
            // fall back to the line when no night-price row exists, and a board base that is 0 or
            // missing falls back to the order's. Client names are read under the parent item when
            // one is set, nightly mode drops lines without positive planned meals that night, and
            // a filter id of 0 disables that filter.
            return dsFill(@"SELECT L.""iItemId"", O.""iSalesSegment"", L.""iOrderId"", O.""sRemark"" AS ""sORemark"", O.""sPrivateRemark"" AS ""sOPrivateRemark"",
                    L.""iSubItemId"", L.""iReservationsLineId"", L.""iRoomId"", L.""iResLineId"", L.""iBlockSort"",
                    O.""iClientId"" AS ""iO_ClientId"", COALESCE(OC.""sFullName"", '') AS ""sOrderClientName"",
                    L.""iClientId"", COALESCE(LC.""sFullName"", '') AS ""sClientName"",
                    COALESCE(NULLIF(COALESCE(N.""iBoardBase"", L.""iBoardBase""), 0), O.""iBoardBase"") AS ""iBoardBase"",
                    CASE WHEN @bNightly THEN P.""iMeals"" ELSE L.""iMeals"" END AS ""iMeals"",
                    L.""dtStart"", L.""dtEnd"",
                    COALESCE(N.""iAdults"", L.""iAdults"") AS ""iAdults"",
                    COALESCE(N.""iChilds"", L.""iChilds"") AS ""iChilds"",
                    COALESCE(N.""iInfants"", L.""iInfants"") AS ""iInfants""
                FROM ""tblResLines"" L
                JOIN ""tblOrders"" O ON O.""iItemId"" = L.""iItemId"" AND O.""iOrderId"" = L.""iOrderId"" AND O.""iLineType"" = L.""iLineType""
                LEFT JOIN ""tblItems"" I ON I.""iItemId"" = L.""iItemId""
                LEFT JOIN ""tblClients"" OC ON OC.""iItemId"" = COALESCE(I.""iParentItemId"", L.""iItemId"") AND OC.""iClientId"" = O.""iClientId""
                LEFT JOIN ""tblClients"" LC ON LC.""iItemId"" = COALESCE(I.""iParentItemId"", L.""iItemId"") AND LC.""iClientId"" = L.""iClientId""
                LEFT JOIN ""tblResNightPrice"" N ON N.""iItemId"" = L.""iItemId"" AND N.""iReservationsLineId"" = L.""iReservationsLineId""
                    AND N.""iNightIndex"" = @dtNight::date - L.""dtStart""::date
                LEFT JOIN ""tblRoomMealsPlan"" P ON P.""iItemId"" = L.""iItemId"" AND P.""iReservationsLineId"" = L.""iReservationsLineId""
                    AND P.""iIndex"" = @dtNight::date - L.""dtStart""::date
                WHERE L.""iItemId"" = @iItemId AND L.""iOrderId"" > 0 AND O.""iStatus"" = 1 AND L.""iLineStatus"" = 1
                  AND L.""dtStart""::date <= @dtNight::date AND L.""dtEnd""::date >= @dtNight::date
                  AND (NOT @bNightly OR P.""iMeals"" > 0)
                  AND (@iFilterByOrderId = 0 OR L.""iOrderId"" = @iFilterByOrderId)
                  AND (@iFilterByReservationsLineId = 0 OR L.""iReservationsLineId"" = @iFilterByReservationsLineId)
                ORDER BY L.""iOrderId"", L.""iResLineId""",
                "@iItemId", iItemId, "@bNightly", bNightly, "@dtNight", bNightly ? dt.AddDays(-1) : dt,
                "@iFilterByOrderId", iFilterByOrderId, "@iFilterByReservationsLineId", iFilterByReservationsLineId);
        }

        /// <summary>
        /// Returns meal extras (extra types 1 to 4) of active adds on active orders for the day dt,
        /// with sub-item and room taken from the add's reservation line when that line is active,
        /// else 0.
        /// </summary>
        public DataSet dsKitchenRpt_Step(short iItemId, eMealsRpt_Fill_t eMealsRpt_Fill, DateTime dt, bool bByRoom, int iFilterByOrderId, int iFilterByReservationsLineId, string sCaller)
        {
            // FilterKitchenRemarksOnly and FilterKitchenRemarksOnly2 select adds whose iResLineId
            // is below 99; every other mode selects those at 99 or above.
            bool bRoomExtras = eMealsRpt_Fill == eMealsRpt_Fill_t.FilterKitchenRemarksOnly || eMealsRpt_Fill == eMealsRpt_Fill_t.FilterKitchenRemarksOnly2;
            // FilterKitchenRemarksOnly and FilterKitchenRemarksOnly_ByOrder read the day from meal
            // timing rows, so FilterKitchenRemarksOnly sets both flags.
            bool bTiming = eMealsRpt_Fill == eMealsRpt_Fill_t.FilterKitchenRemarksOnly || eMealsRpt_Fill == eMealsRpt_Fill_t.FilterKitchenRemarksOnly_ByOrder;
            // In timing mode an add yields one row per timing entry dated dt, using that entry's
            // adult and child counts; otherwise only adds with no timing rows at all qualify,
            // dated by their own dtValue. The reservation-line filter compares against the
            // left-joined line, so a nonzero value also excludes adds without an active matching
            // line. iInfants is always 0 here.
            return dsFill(@"SELECT O.""iSalesSegment"", A.""iOrderId"", O.""sRemark"" AS ""sORemark"", O.""sPrivateRemark"" AS ""sOPrivateRemark"",
                    COALESCE(L.""iSubItemId"", 0) AS ""iSubItemId"", COALESCE(L.""iRoomId"", 0) AS ""iRoomId"", A.""iResLineId"",
                    A.""iAddsLineId"", E.""iExtraType"", A.""iExtraId"",
                    COALESCE(T.""iAdults"", A.""iQty_Adult"") AS ""iAdults"", COALESCE(T.""iChilds"", A.""iQty_Child"") AS ""iChilds"", 0 AS ""iInfants"",
                    O.""iClientId"", A.""sRemark""
                FROM ""tblAdds"" A
                JOIN ""tblExtras"" E ON E.""iItemId"" = A.""iItemId"" AND E.""iExtraId"" = A.""iExtraId""
                JOIN ""tblOrders"" O ON O.""iItemId"" = A.""iItemId"" AND O.""iOrderId"" = A.""iOrderId"" AND O.""iLineType"" = A.""iLineType""
                LEFT JOIN ""tblResLines"" L ON L.""iItemId"" = A.""iItemId"" AND L.""iOrderId"" = A.""iOrderId"" AND L.""iLineType"" = A.""iLineType""
                    AND L.""iResLineId"" = A.""iResLineId"" AND L.""iLineStatus"" = 1
                LEFT JOIN ""tblAddsMealsTiming"" T ON T.""iItemId"" = A.""iItemId"" AND T.""iAddsLineId"" = A.""iAddsLineId""
                WHERE A.""iItemId"" = @iItemId AND A.""iOrderId"" > 0 AND O.""iStatus"" = 1 AND A.""iLineStatus"" = 1 AND E.""iExtraType"" BETWEEN 1 AND 4
                  AND (A.""iResLineId"" < 99) = @bRoomExtras
                  AND CASE WHEN @bTiming THEN T.""dtDate""::date = @dt::date
                      ELSE T.""iAddsLineId"" IS NULL AND A.""dtValue""::date = @dt::date END
                  AND (@iFilterByOrderId = 0 OR A.""iOrderId"" = @iFilterByOrderId)
                  AND (@iFilterByReservationsLineId = 0 OR L.""iReservationsLineId"" = @iFilterByReservationsLineId)
                ORDER BY A.""iOrderId"", A.""iResLineId"", A.""iAddsLineId""",
                "@iItemId", iItemId, "@bRoomExtras", bRoomExtras, "@bTiming", bTiming, "@dt", dt,
                "@iFilterByOrderId", iFilterByOrderId, "@iFilterByReservationsLineId", iFilterByReservationsLineId);
        }

        /// <summary>
        /// Lists non-empty remarks of reference type HotelOrder for active orders having a
        /// reservation line that overlaps the range, with dtStart inclusive and dtEnd exclusive by
        /// date.
        /// </summary>
        public DataSet dsKitchenRemarks(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // Grouping by order and remark gives one row per remark, with the earliest start and
            // latest end among the overlapping lines only; lines on days 1 to 3 and 5 to 7 with a
            // range of days 2 to 6 yield start day 1 and end day 7. The name is '' when no client
            // record exists.
            return dsFill(@"SELECT MIN(L.""dtStart"") AS ""dtStart"", MAX(L.""dtEnd"") AS ""dtEnd"", O.""iOrderId"", O.""iClientId"",
                    COALESCE(C.""sFullName"", '') AS ""sFullName"", R.""sRemark""
                FROM ""tblOrders"" O
                JOIN ""tblRemarks"" R ON R.""iItemId"" = O.""iItemId"" AND R.""iRefType"" = @iRefType AND R.""iRefId"" = O.""iOrderId"" AND R.""sRemark"" <> ''
                JOIN ""tblResLines"" L ON L.""iItemId"" = O.""iItemId"" AND L.""iOrderId"" = O.""iOrderId"" AND L.""iLineType"" = O.""iLineType""
                LEFT JOIN ""tblItems"" I ON I.""iItemId"" = O.""iItemId""
                LEFT JOIN ""tblClients"" C ON C.""iItemId"" = COALESCE(I.""iParentItemId"", O.""iItemId"") AND C.""iClientId"" = O.""iClientId""
                WHERE O.""iItemId"" = @iItemId AND O.""iOrderId"" > 0 AND O.""iStatus"" = 1
                  AND L.""dtStart""::date < @dtEnd::date AND L.""dtEnd""::date >= @dtStart::date
                GROUP BY O.""iOrderId"", O.""iClientId"", C.""sFullName"", R.""sRemark""
                ORDER BY MIN(L.""dtStart""), O.""iOrderId""",
                "@iItemId", iItemId, "@iRefType", (short)etblTextRefType_t.HotelOrder, "@dtStart", dtStart, "@dtEnd", dtEnd);
        }

        /// <summary>
        /// Active extras of types 1 to 3 for the item, sorted by type and id.
        /// </summary>
        public DataSet dsMeals_InPrice(short iItemId)
        {
            return dsFill(@"SELECT ""iExtraType"", ""iExtraId"", ""sDesc"" FROM ""tblExtras""
                WHERE ""iItemId"" = @iItemId AND ""bActive"" AND ""iExtraType"" BETWEEN 1 AND 3
                ORDER BY ""iExtraType"", ""iExtraId""",
                "@iItemId", iItemId);
        }

        /// <summary>
        /// Same as dsMeals_InPrice but also includes active type 4 extras.
        /// </summary>
        public DataSet dsMeals_NotInPrice(short iItemId)
        {
            return dsFill(@"SELECT ""iExtraType"", ""iExtraId"", ""sDesc"" FROM ""tblExtras""
                WHERE ""iItemId"" = @iItemId AND ""bActive"" AND ""iExtraType"" BETWEEN 1 AND 4
                ORDER BY ""iExtraType"", ""iExtraId""",
                "@iItemId", iItemId);
        }

        public DataSet dsMealsCode(short iItemId)
        {
            // Pairs each type 4 extra with the iRightId of its active MealExtra join as the meal
            // code, 0 when there is none; coded extras sort first, and an extra with several
            // active joins appears once per join.
            return dsFill(@"SELECT E.""iExtraId"", COALESCE(J.""iRightId"", 0) AS ""iMealCode""
                FROM ""tblExtras"" E
                LEFT JOIN ""tblJoin"" J ON J.""iItemId"" = E.""iItemId"" AND J.""iJoinType"" = @iJoinType AND J.""iLeftId"" = E.""iExtraId"" AND J.""bActive""
                WHERE E.""iItemId"" = @iItemId AND E.""iExtraType"" = 4
                ORDER BY ""iMealCode"" DESC, E.""iExtraId""",
                "@iItemId", iItemId, "@iJoinType", (short)eJoinType_t.MealExtra);
        }

        /// <summary>
        /// Stores one timing entry keyed by item, add line and list position: the position becomes
        /// iIndex, so saving a list again overwrites rows at the same positions but leaves rows
        /// beyond the new list's end untouched. Returns true when iExecute reports a positive
        /// count.
        /// </summary>
        public bool InsUpdAddsMealsTiming(BCMealTimingLine MealTimingLine, int iIndexOnList)
        {
            return iExecute(@"INSERT INTO ""tblAddsMealsTiming"" (""iItemId"", ""iAddsLineId"", ""iIndex"", ""dtDate"", ""iAdults"", ""iChilds"")
                VALUES (@iItemId, @iAddsLineId, @iIndex, @dtDate, @iAdults, @iChilds)
                ON CONFLICT (""iItemId"", ""iAddsLineId"", ""iIndex"")
                DO UPDATE SET ""dtDate"" = EXCLUDED.""dtDate"", ""iAdults"" = EXCLUDED.""iAdults"", ""iChilds"" = EXCLUDED.""iChilds""",
                "@iItemId", MealTimingLine.iItemId, "@iAddsLineId", MealTimingLine.iAddsLineId, "@iIndex", (short)iIndexOnList,
                "@dtDate", MealTimingLine.dtDate, "@iAdults", MealTimingLine.iAdults, "@iChilds", MealTimingLine.iChilds) > 0;
        }
    }
}
