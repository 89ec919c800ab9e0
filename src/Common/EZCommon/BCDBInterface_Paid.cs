/*
 * Builds SQL for the payment state of one order and runs it through dsFill, iExecute and oScalar
 * with name/value parameter pairs. The constant fragments below are joined into the queries of
 * dicResLinesPaidQueries, which dsResLines_Paid picks by a mode string, so changing one fragment
 * changes every query that uses it. The read queries set what the active room lines and adds of an
 * order cost (need) against what its invoices and tenders cover (paid). Some queries convert
 * amounts into one wanted currency and some keep them per currency. The write methods set paid
 * flags, room status with optional history, and reception status.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace EZCommon
{
    public partial class BCDBInterface
    {
        private const string sPaid_Discount = @" * (1 - @cDiscount / 100)";

        /// <summary>
        /// Counts only room lines with iLineStatus 1 that match the order row on item, order and
        /// line type; the trailing space lets a GROUP BY follow directly.
        /// </summary>
        private const string sPaid_Rooms = @" FROM ""tblOrders"" O
                JOIN ""tblResLines"" L ON L.""iItemId"" = O.""iItemId"" AND L.""iOrderId"" = O.""iOrderId"" AND L.""iLineType"" = O.""iLineType"" AND L.""iLineStatus"" = 1
                WHERE O.""iItemId"" = @iItemId AND O.""iOrderId"" = @iOrderId ";

        /// <summary>
        /// Same joining rule as sPaid_Rooms, applied to adds lines.
        /// </summary>
        private const string sPaid_Adds = @" FROM ""tblOrders"" O
                JOIN ""tblAdds"" A ON A.""iItemId"" = O.""iItemId"" AND A.""iOrderId"" = O.""iOrderId"" AND A.""iLineType"" = O.""iLineType"" AND A.""iLineStatus"" = 1
                WHERE O.""iItemId"" = @iItemId AND O.""iOrderId"" = @iOrderId ";

        /// <summary>
        /// Factor for room prices: 1 when the order is already in the wanted currency or has a rate
        /// of 0, so a missing rate keeps the amount instead of zeroing it; otherwise the order's
        /// cExchangeRate. Example: a rate of 3.5 turns a price of 100 into 350.
        /// </summary>
        private const string sPaid_RoomRate = @"CASE WHEN O.""iCurrency"" = @iWantedCurrency OR O.""cExchangeRate"" = 0 THEN 1 ELSE O.""cExchangeRate"" END";

        /// <summary>
        /// Tests the currency of each adds line, but multiplies by the order's exchange rate, not a
        /// rate of the line.
        /// </summary>
        private const string sPaid_AddRate = @"CASE WHEN A.""iCurrency"" = @iWantedCurrency OR O.""cExchangeRate"" = 0 THEN 1 ELSE O.""cExchangeRate"" END";

        /// <summary>
        /// Joins each invoice header to its lines and works out per header a sign, -1 for invoice
        /// type 3 so its amounts subtract, and a rate, 1 in the wanted currency or else the
        /// header's cExchangeRate.
        /// </summary>
        private const string sPaid_InvoiceLines = @" FROM ""tblInvoiceHeader"" H
                JOIN ""tblInvoiceLines"" IL ON IL.""iItemId"" = H.""iItemId"" AND IL.""iInvoiceInternalKey"" = H.""iInvoiceInternalKey""
                CROSS JOIN LATERAL (SELECT CASE WHEN H.""iInvoiceType"" = 3 THEN -1 ELSE 1 END AS ""iSign"",
                    CASE WHEN H.""iCurrency"" = @iWantedCurrency THEN 1 ELSE H.""cExchangeRate"" END AS ""cRate"") R ";

        /// <summary>
        /// Matches invoices to the order through iResItemId rather than the header's own iItemId,
        /// and keeps only invoice types below 6.
        /// </summary>
        private const string sPaid_InvoiceLinesWhere = @" WHERE H.""iResItemId"" = @iItemId AND H.""iOrderId"" = @iOrderId AND H.""iInvoiceType"" < 6 ";

        /// <summary>
        /// Signed, converted totals without and with VAT; COALESCE gives 0 when no line matches.
        /// Example in the wanted currency: an invoice of 100 and a type 3 invoice of 30 give 70.
        /// </summary>
        private const string sPaid_InvoiceAmounts = @"COALESCE(SUM(IL.""cLineAmount_NoVat"" * R.""iSign"" * R.""cRate""), 0) AS ""cAmountNoVat"",
                COALESCE(SUM(IL.""cLineAmount"" * R.""iSign"" * R.""cRate""), 0) AS ""cAmountIncVat""";

        /// <summary>
        /// Keeps only invoices that have at least one tender row; used by the by-receipt variants.
        /// </summary>
        private const string sPaid_WithTender = @" AND EXISTS (SELECT 1 FROM ""tblInvoiceTender"" T
                WHERE T.""iItemId"" = H.""iItemId"" AND T.""iInvoiceInternalKey"" = H.""iInvoiceInternalKey"") ";

        /// <summary>
        /// LEFT JOIN from an invoice line to the room line its iRefId names, so invoice lines whose
        /// reference finds no room line stay in the sums with a null line, which the queries count
        /// under iResLineId 0.
        /// </summary>
        private const string sPaid_RoomOfLine = @" LEFT JOIN ""tblResLines"" L ON L.""iItemId"" = H.""iResItemId"" AND L.""iReservationsLineId"" = IL.""iRefId"" ";

        /// <summary>
        /// Same for adds lines; invoice lines with no matching add are counted under 99.
        /// </summary>
        private const string sPaid_AddOfLine = @" LEFT JOIN ""tblAdds"" A ON A.""iItemId"" = H.""iResItemId"" AND A.""iAddsLineId"" = IL.""iRefId"" ";

        /// <summary>
        /// Query text by mode. Order_iResLineId_List lists the active lines plus fixed rows 0 and
        /// 99 with zeroed columns; dsInvRes and dsInvAdds count invoice lines with no matching line
        /// under those two numbers, and Need_Per_Order_Adds splits adds at 99 into room extras
        /// (below) and reservation extras (99 and up). Paid_Per_Order returns the lowest and
        /// highest header currency, which are equal only when every matched invoice shares one. The
        /// Group_by_Currency queries leave amounts unconverted; Paid_Per_Order_Group_by_Currency
        /// takes bPriceWithNoVat from the order row with the lowest line type to choose net or
        /// gross line amounts.
        /// </summary>
        private static readonly Dictionary<string, string> dicResLinesPaidQueries = new Dictionary<string, string>
        {
            { "Order_iResLineId_List", @"SELECT ""iResLineId"", ""iReservationsLineId"" AS ""iLineId"", 0 AS ""bPaid"", 0.0 AS ""cInv"", 0.0 AS ""cNeed""
                FROM ""tblResLines"" WHERE ""iItemId"" = @iItemId AND ""iOrderId"" = @iOrderId AND ""iLineStatus"" = 1
                UNION ALL SELECT 0, 0, 0, 0.0, 0.0 UNION ALL SELECT 99, 0, 0, 0.0, 0.0
                ORDER BY 1, 2" },
            { "Need_Per_Order_Rooms", @"SELECT O.""bPriceWithNoVat"", O.""iCurrency"", SUM(L.""cPrice"" * " + sPaid_RoomRate + ")" + sPaid_Discount + @" AS ""cAmount""" +
                sPaid_Rooms + @"GROUP BY O.""iLineType"", O.""bPriceWithNoVat"", O.""iCurrency""" },
            { "Need_Per_Order_Adds", @"SELECT O.""bPriceWithNoVat"", SUM(A.""cAdds"" * " + sPaid_AddRate + ")" + sPaid_Discount + @" AS ""cAmount"",
                COALESCE(SUM(A.""cAdds"" * " + sPaid_AddRate + @") FILTER (WHERE A.""iResLineId"" < 99), 0)" + sPaid_Discount + @" AS ""cAmount_RoomsExtras"",
                COALESCE(SUM(A.""cAdds"" * " + sPaid_AddRate + @") FILTER (WHERE A.""iResLineId"" >= 99), 0)" + sPaid_Discount + @" AS ""cAmount_ResExtras""" +
                sPaid_Adds + @"GROUP BY O.""iLineType"", O.""bPriceWithNoVat""" },
            { "Paid_Per_Order", "SELECT " + sPaid_InvoiceAmounts + @", MIN(H.""iCurrency"") AS ""iMinCurrency"", MAX(H.""iCurrency"") AS ""iMaxCurrency""" +
                sPaid_InvoiceLines + sPaid_InvoiceLinesWhere },
            { "Paid_Per_Order_by_Reciepts", @"SELECT COALESCE(SUM(T.""cAmount"" * CASE WHEN T.""iCurrency"" = @iWantedCurrency THEN 1 ELSE T.""cExchangeRate"" END), 0) AS ""cAmount"",
                MIN(T.""iCurrency"") AS ""iMinCurrency"", MAX(T.""iCurrency"") AS ""iMaxCurrency""
                FROM ""tblInvoiceHeader"" H
                JOIN ""tblInvoiceTender"" T ON T.""iItemId"" = H.""iItemId"" AND T.""iInvoiceInternalKey"" = H.""iInvoiceInternalKey""
                WHERE H.""iResItemId"" = @iItemId AND H.""iOrderId"" = @iOrderId" },
            { "Paid_Per_Order_Group_by_Currency", @"SELECT H.""iCurrency"",
                SUM(CASE WHEN O.""bPriceWithNoVat"" THEN IL.""cLineAmount_NoVat"" ELSE IL.""cLineAmount"" END * R.""iSign"") AS ""cAmount""" +
                sPaid_InvoiceLines + @"JOIN LATERAL (SELECT O1.""bPriceWithNoVat"" FROM ""tblOrders"" O1 WHERE O1.""iItemId"" = H.""iResItemId"" AND O1.""iOrderId"" = H.""iOrderId"" ORDER BY O1.""iLineType"" LIMIT 1) O ON true" +
                sPaid_InvoiceLinesWhere + @"GROUP BY H.""iCurrency""" },
            { "Need_Per_Order_Group_by_Currency", @"SELECT O.""iCurrency"", SUM(L.""cPrice"")" + sPaid_Discount + @" AS ""cAmount""" + sPaid_Rooms + @"GROUP BY O.""iCurrency""" },
            { "Adds_Group_by_Currency", @"SELECT A.""iCurrency"", SUM(A.""cAdds"")" + sPaid_Discount + @" AS ""cAmount""" + sPaid_Adds + @"GROUP BY A.""iCurrency""" },
            { "dsInvRes", @"SELECT COALESCE(L.""iResLineId"", 0) AS ""iResLineId"", " + sPaid_InvoiceAmounts + sPaid_InvoiceLines + sPaid_RoomOfLine +
                sPaid_InvoiceLinesWhere + @"AND IL.""iRefType"" = 1 GROUP BY 1 ORDER BY 1" },
            { "dsInvAdds", @"SELECT COALESCE(A.""iResLineId"", 99) AS ""iResLineId"", " + sPaid_InvoiceAmounts + sPaid_InvoiceLines + sPaid_AddOfLine +
                sPaid_InvoiceLinesWhere + @"AND IL.""iRefType"" = 2 GROUP BY 1 ORDER BY 1" },
            { "PaidPerRoom_by_Reciepts", @"SELECT COALESCE(L.""iResLineId"", 0) AS ""iResLineId"", " + sPaid_InvoiceAmounts + sPaid_InvoiceLines + sPaid_RoomOfLine +
                sPaid_InvoiceLinesWhere + sPaid_WithTender + @"AND IL.""iRefType"" = 1 GROUP BY 1 ORDER BY 1" },
            { "Paid_Per_Adds_by_Reciepts", @"SELECT COALESCE(A.""iResLineId"", 99) AS ""iResLineId"", " + sPaid_InvoiceAmounts + sPaid_InvoiceLines + sPaid_AddOfLine +
                sPaid_InvoiceLinesWhere + sPaid_WithTender + @"AND IL.""iRefType"" = 2 GROUP BY 1 ORDER BY 1" },
            { "dsRes", @"SELECT L.""iResLineId"", SUM(L.""cPrice"" * " + sPaid_RoomRate + ")" + sPaid_Discount + @" AS ""cNeed""" +
                sPaid_Rooms + @"GROUP BY L.""iResLineId"" ORDER BY 1" },
            { "dsAdds", @"SELECT A.""iResLineId"", SUM(A.""cAdds"" * " + sPaid_AddRate + ")" + sPaid_Discount + @" AS ""cNeed""" +
                sPaid_Adds + @"GROUP BY A.""iResLineId"" ORDER BY 1" }
        };

        /// <summary>
        /// Runs the query stored under sMode with the same four parameters for every mode; an sMode
        /// that is not a key makes the dictionary indexer throw KeyNotFoundException before dsFill
        /// is called.
        /// </summary>
        public DataSet dsResLines_Paid(string sMode, short iItemId, int iOrderId, short iWantedCurrency, decimal cDiscount)
        {
            // Paid_Per_Order_by_Reciepts differs from the invoice-based modes: it sums tender
            // amounts, each at its own rate, with no invoice type filter and no sign.
            return dsFill(dicResLinesPaidQueries[sMode],
                "@iItemId", iItemId, "@iOrderId", iOrderId, "@iWantedCurrency", iWantedCurrency, "@cDiscount", cDiscount);
        }

        /// <summary>
        /// Sets bPaid by mode on an order's room lines, adds and order rows. SET_PAID_RES marks all
        /// of them true. BY_ARRAY marks true only the lines and adds whose iReservationsLineId is
        /// in aLineIds and false the rest. Zero_ALL_ROOMS clears all. Zero_ROOM clears only the
        /// line and adds numbered iReservationsLineId. Zero_RES clears only adds whose
        /// iReservationsLineId is 0. Order rows get true only for SET_PAID_RES, so every other mode
        /// clears them. An unknown mode also clears them, while it leaves the lines untouched.
        /// </summary>
        public bool Res_Mark_Paid(short iItemId, string sMode, int iOrderId, int iReservationsLineId, int[] aLineIds)
        {
            // PostgreSQL runs data-modifying WITH parts to completion even though the outer
            // statement never reads R or A. The row count it reports for the statement is that of
            // the outer UPDATE of tblOrders, not of the line updates.
            return iExecute(@"WITH ""R"" AS (UPDATE ""tblResLines""
                    SET ""bPaid"" = CASE @sMode WHEN 'SET_PAID_RES' THEN true WHEN 'BY_ARRAY' THEN ""iReservationsLineId"" = ANY(@aLineIds) ELSE false END
                    WHERE ""iItemId"" = @iItemId AND ""iOrderId"" = @iOrderId
                      AND (@sMode IN ('SET_PAID_RES', 'BY_ARRAY', 'Zero_ALL_ROOMS') OR (@sMode = 'Zero_ROOM' AND ""iReservationsLineId"" = @iReservationsLineId))
                    RETURNING 1),
                ""A"" AS (UPDATE ""tblAdds""
                    SET ""bPaid"" = CASE @sMode WHEN 'SET_PAID_RES' THEN true WHEN 'BY_ARRAY' THEN ""iReservationsLineId"" = ANY(@aLineIds) ELSE false END
                    WHERE ""iItemId"" = @iItemId AND ""iOrderId"" = @iOrderId
                      AND (@sMode IN ('SET_PAID_RES', 'BY_ARRAY', 'Zero_ALL_ROOMS') OR (@sMode = 'Zero_ROOM' AND ""iReservationsLineId"" = @iReservationsLineId)
                        OR (@sMode = 'Zero_RES' AND ""iReservationsLineId"" = 0))
                    RETURNING 1)
                UPDATE ""tblOrders"" SET ""bPaid"" = @sMode = 'SET_PAID_RES' WHERE ""iItemId"" = @iItemId AND ""iOrderId"" = @iOrderId",
                "@iItemId", iItemId, "@sMode", sMode, "@iOrderId", iOrderId, "@iReservationsLineId", iReservationsLineId, "@aLineIds", aLineIds) > 0;
        }

        /// <summary>
        /// Lists each invoice header of the order, oldest first, with its line total and tender
        /// total from correlated subqueries; both fall back to 0, and neither is signed, converted
        /// or filtered by invoice type.
        /// </summary>
        public DataSet dsPaidPerOrder(short iItemId, int iOrderId)
        {
            return dsFill(@"SELECT H.""iItemId"", H.""iInvoiceInternalKey"", H.""iInvoiceId"", H.""iInvoiceType"", H.""iCurrency"", H.""cExchangeRate"", H.""dtCreated"",
                    COALESCE((SELECT SUM(IL.""cLineAmount"") FROM ""tblInvoiceLines"" IL
                        WHERE IL.""iItemId"" = H.""iItemId"" AND IL.""iInvoiceInternalKey"" = H.""iInvoiceInternalKey""), 0) AS ""cAmount"",
                    COALESCE((SELECT SUM(T.""cAmount"") FROM ""tblInvoiceTender"" T
                        WHERE T.""iItemId"" = H.""iItemId"" AND T.""iInvoiceInternalKey"" = H.""iInvoiceInternalKey""), 0) AS ""cReceived""
                FROM ""tblInvoiceHeader"" H
                WHERE H.""iResItemId"" = @iItemId AND H.""iOrderId"" = @iOrderId
                ORDER BY H.""dtCreated"", H.""iItemId"", H.""iInvoiceInternalKey""",
                "@iItemId", iItemId, "@iOrderId", iOrderId);
        }

        /// <summary>
        /// Returns one row per order row with rooms, adds, discounted total, tendered amount and
        /// remainder, rounded to 4 places. Rooms and adds are summed for the row's line type, while
        /// cPaid sums the tenders of the whole order without conversion, so it repeats on each row.
        /// Example: rooms 800, adds 200 and discount 10 give cTotal 900; with 300 tendered, cToPay
        /// is 600, and overpayment makes it negative.
        /// </summary>
        public DataSet dsReservationAmount_ToPay(short iItemId, int iOrderId)
        {
            return dsFill(@"SELECT O.""iOrderId"", O.""iCurrency"", O.""cDiscount"", S.""cRooms"", S.""cAdds"",
                    ROUND((S.""cRooms"" + S.""cAdds"") * (1 - O.""cDiscount"" / 100), 4) AS ""cTotal"", S.""cPaid"",
                    ROUND((S.""cRooms"" + S.""cAdds"") * (1 - O.""cDiscount"" / 100) - S.""cPaid"", 4) AS ""cToPay""
                FROM ""tblOrders"" O
                CROSS JOIN LATERAL (SELECT
                    COALESCE((SELECT SUM(L.""cPrice"") FROM ""tblResLines"" L
                        WHERE L.""iItemId"" = O.""iItemId"" AND L.""iOrderId"" = O.""iOrderId"" AND L.""iLineType"" = O.""iLineType"" AND L.""iLineStatus"" = 1), 0) AS ""cRooms"",
                    COALESCE((SELECT SUM(A.""cAdds"") FROM ""tblAdds"" A
                        WHERE A.""iItemId"" = O.""iItemId"" AND A.""iOrderId"" = O.""iOrderId"" AND A.""iLineType"" = O.""iLineType"" AND A.""iLineStatus"" = 1), 0) AS ""cAdds"",
                    COALESCE((SELECT SUM(T.""cAmount"") FROM ""tblInvoiceHeader"" H
                        JOIN ""tblInvoiceTender"" T ON T.""iItemId"" = H.""iItemId"" AND T.""iInvoiceInternalKey"" = H.""iInvoiceInternalKey""
                        WHERE H.""iResItemId"" = O.""iItemId"" AND H.""iOrderId"" = O.""iOrderId""), 0) AS ""cPaid"") S
                WHERE O.""iItemId"" = @iItemId AND O.""iOrderId"" = @iOrderId",
                "@iItemId", iItemId, "@iOrderId", iOrderId);
        }

        /// <summary>
        /// Pairs each active room line (ref type 1, id iReservationsLineId) and adds line (ref type
        /// 2, id iAddsLineId) with what invoices of header item iInvoiceItemId billed against it.
        /// Type 3 is negated and types 6 and up are left out. The LEFT JOIN gives 0 to lines never
        /// invoiced, and invoiced references that match no active line are dropped. Amounts stay in
        /// each invoice's own currency.
        /// </summary>
        public DataSet dsPaidPerOrderByLine(short iInvoiceItemId, short iItemId, int iOrderId)
        {
            return dsFill(@"WITH ""I"" AS (SELECT IL.""iRefType"", IL.""iRefId"",
                        SUM(IL.""cLineAmount"" * CASE WHEN H.""iInvoiceType"" = 3 THEN -1 ELSE 1 END) AS ""cInvoiced""
                    FROM ""tblInvoiceHeader"" H
                    JOIN ""tblInvoiceLines"" IL ON IL.""iItemId"" = H.""iItemId"" AND IL.""iInvoiceInternalKey"" = H.""iInvoiceInternalKey""
                    WHERE H.""iItemId"" = @iInvoiceItemId AND H.""iResItemId"" = @iItemId AND H.""iOrderId"" = @iOrderId AND H.""iInvoiceType"" < 6
                    GROUP BY IL.""iRefType"", IL.""iRefId""),
                ""X"" AS (SELECT 1 AS ""iRefType"", ""iReservationsLineId"" AS ""iRefId"", ""iResLineId"", ""cPrice"" AS ""cNeed"", ""bPaid""
                    FROM ""tblResLines"" WHERE ""iItemId"" = @iItemId AND ""iOrderId"" = @iOrderId AND ""iLineStatus"" = 1
                    UNION ALL SELECT 2, ""iAddsLineId"", ""iResLineId"", ""cAdds"", ""bPaid""
                    FROM ""tblAdds"" WHERE ""iItemId"" = @iItemId AND ""iOrderId"" = @iOrderId AND ""iLineStatus"" = 1)
                SELECT X.*, COALESCE(I.""cInvoiced"", 0) AS ""cInvoiced""
                FROM ""X"" X LEFT JOIN ""I"" I ON I.""iRefType"" = X.""iRefType"" AND I.""iRefId"" = X.""iRefId""
                ORDER BY X.""iRefType"", X.""iRefId""",
                "@iInvoiceItemId", iInvoiceItemId, "@iItemId", iItemId, "@iOrderId", iOrderId);
        }

        /// <summary>
        /// With a positive iReservationLineId only that line of the item is updated, and the order,
        /// line type and iResLineId arguments are ignored. Otherwise all lines of the order are
        /// updated, narrowed by line type when it is above 0 and by iResLineId when it is not 0.
        /// Returns true when at least one line changed.
        /// </summary>
        public bool UpdReservation_iRoomStatus(short iItemId, int iReservationLineId, eOrderLineType_t eLineType, int iOrderId, short iResLineId, short iRoomStatus, bool bHistory, short iUpdateBy)
        {
            // The history insert reads the updated rows from U and runs to completion though the
            // outer query does not reference it; WHERE @bHistory makes it add one row per updated
            // line, or none.
            return Convert.ToInt64(oScalar(@"WITH ""U"" AS (UPDATE ""tblResLines"" SET ""iRoomStatus"" = @iRoomStatus, ""iUpdateBy"" = @iUpdateBy
                    WHERE ""iItemId"" = @iItemId
                      AND CASE WHEN @iReservationLineId > 0 THEN ""iReservationsLineId"" = @iReservationLineId
                          ELSE ""iOrderId"" = @iOrderId AND (@iLineType <= 0 OR ""iLineType"" = @iLineType) AND (@iResLineId = 0 OR ""iResLineId"" = @iResLineId) END
                    RETURNING ""iItemId"", ""iReservationsLineId""),
                ""H"" AS (INSERT INTO ""tblRoomStatusHistory"" (""iItemId"", ""iReservationsLineId"", ""iRoomStatus"", ""iUpdateBy"")
                    SELECT ""iItemId"", ""iReservationsLineId"", @iRoomStatus, @iUpdateBy FROM ""U"" WHERE @bHistory)
                SELECT COUNT(*) FROM ""U""",
                "@iItemId", iItemId, "@iReservationLineId", iReservationLineId, "@iLineType", (short)eLineType, "@iOrderId", iOrderId,
                "@iResLineId", iResLineId, "@iRoomStatus", iRoomStatus, "@bHistory", bHistory, "@iUpdateBy", iUpdateBy)) > 0;
        }

        /// <summary>
        /// Returns every stored reception column for the room, or no row when none was stored.
        /// </summary>
        public DataSet dsReceptionStatus(short iItemId, short iRoomId)
        {
            return dsFill(@"SELECT * FROM ""tblRoomReceptionInfo"" WHERE ""iItemId"" = @iItemId AND ""iRoomId"" = @iRoomId",
                "@iItemId", iItemId, "@iRoomId", iRoomId);
        }

        /// <summary>
        /// Upserts one row per item and room: the first call inserts, and later calls overwrite the
        /// last action, the line and dtCheckIn. dtNow is written to dtCheckIn for every status, not
        /// only check-in. ON CONFLICT needs a unique index or constraint on those two columns.
        /// </summary>
        public bool SetRoomReceptionStatus(short iItemId, int iReservationsLineId, short iRoomId, eRoomReceptionStatus_t eRoomReceptionStatus, DateTime dtNow)
        {
            return iExecute(@"INSERT INTO ""tblRoomReceptionInfo"" (""iItemId"", ""iRoomId"", ""iLastAction"", ""iReservationsLineId"", ""dtCheckIn"")
                VALUES (@iItemId, @iRoomId, @iLastAction, @iReservationsLineId, @dtNow)
                ON CONFLICT (""iItemId"", ""iRoomId"") DO UPDATE SET ""iLastAction"" = EXCLUDED.""iLastAction"",
                    ""iReservationsLineId"" = EXCLUDED.""iReservationsLineId"", ""dtCheckIn"" = EXCLUDED.""dtCheckIn""",
                "@iItemId", iItemId, "@iRoomId", iRoomId, "@iLastAction", (short)eRoomReceptionStatus, "@iReservationsLineId", iReservationsLineId,
                "@dtNow", dtNow) > 0;
        }
    }
}
