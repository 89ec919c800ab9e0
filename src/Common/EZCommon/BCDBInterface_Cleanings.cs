/*
 * Queries behind cleaning planning: who is in house or leaving on a day, which cleanings fall due
 * from reservations, activities and manual entries, clean and room lookups, and current room
 * states. Most reservation queries keep lines with a positive order id and line status 1, plus
 * order status 1, where a missing order counts as 1. Day comparisons cast to date, so the time of
 * day is ignored.
 */
using System;
using System.Data;

namespace EZCommon
{
    public partial class BCDBInterface
    {
        /// <summary>
        /// Lines in house on dtDate, from arrival day through departure day inclusive. bCheckIn is
        /// true on the arrival day. iNights counts both ends: arrival on day 1 and departure on day
        /// 3 gives 3. iNight is the position of dtDate in the stay, so day 2 gives 2.
        /// </summary>
        public DataSet dsCleaningsReservations(short iItemId, DateTime dtDate)
        {
            return dsFill(@"SELECT L.""iItemId"", L.""iReservationsLineId"", L.""iSubItemId"", L.""iRoomId"",
                    L.""iAdults"", L.""iChilds"", L.""iInfants"", L.""dtStart""::date = @dtDate::date AS ""bCheckIn"",
                    L.""sRemark"", L.""sOperationRemark"" AS ""sOperationRemark2"",
                    L.""dtEnd""::date - L.""dtStart""::date + 1 AS ""iNights"", @dtDate::date - L.""dtStart""::date + 1 AS ""iNight""
                FROM ""tblResLines"" L
                LEFT JOIN ""tblOrders"" O ON O.""iItemId"" = L.""iItemId"" AND O.""iOrderId"" = L.""iOrderId"" AND O.""iLineType"" = L.""iLineType""
                WHERE L.""iItemId"" = @iItemId AND L.""iOrderId"" > 0 AND L.""iLineStatus"" = 1 AND COALESCE(O.""iStatus"", 1) = 1
                  AND L.""dtStart""::date <= @dtDate::date AND L.""dtEnd""::date >= @dtDate::date
                ORDER BY L.""iRoomId"" DESC, L.""iReservationsLineId""",
                "@iItemId", iItemId, "@dtDate", dtDate);
        }

        /// <summary>
        /// Lines whose departure day is dtDate, with the same status filters as the in-house query.
        /// </summary>
        public DataSet dsCheckouts(short iItemId, DateTime dtDate)
        {
            return dsFill(@"SELECT L.""iItemId"", L.""iReservationsLineId"", L.""iSubItemId"", L.""iRoomId""
                FROM ""tblResLines"" L
                LEFT JOIN ""tblOrders"" O ON O.""iItemId"" = L.""iItemId"" AND O.""iOrderId"" = L.""iOrderId"" AND O.""iLineType"" = L.""iLineType""
                WHERE L.""iItemId"" = @iItemId AND L.""iOrderId"" > 0 AND L.""iLineStatus"" = 1 AND COALESCE(O.""iStatus"", 1) = 1
                  AND L.""dtEnd""::date = @dtDate::date
                ORDER BY L.""iRoomId"" DESC, L.""iReservationsLineId""",
                "@iItemId", iItemId, "@dtDate", dtDate);
        }

        /// <summary>
        /// Expands each reservation line into one row per due cleaning per day of the inclusive
        /// range. A checkout type is due on the day after the departure day. A periodic type with
        /// iEveryNights N is due after the arrival day, up to the departure day, whenever the day
        /// distance is a multiple of N. The iEveryNights &gt; 0 test keeps zero out of the modulo.
        /// </summary>
        public DataSet dsRoomsAutoCleanings(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // Example: arrival on day 1, departure on day 7 and N of 3 give days 4 and 7. A
            // matching cleaning line for the same reservation line, day and type fills in worker,
            // status and remark; otherwise these are 0, false and empty.
            return dsFill(@"SELECT L.""iItemId"", L.""iRoomId"", T.""iCleanId"", L.""iReservationsLineId"",
                    COALESCE(C.""iLineId"", 0) AS ""iCleaningsLines_LineId"", L.""iSubItemId"",
                    COALESCE(C.""iServiceWorker"", 0) AS ""iServiceWorker"", COALESCE(C.""iLineStatus"", 0) = 1 AS ""bIsClean"",
                    COALESCE(C.""sCleaningRemark"", '') AS ""sCleaningRemark"", D.""dtDate""
                FROM ""tblResLines"" L
                LEFT JOIN ""tblOrders"" O ON O.""iItemId"" = L.""iItemId"" AND O.""iOrderId"" = L.""iOrderId"" AND O.""iLineType"" = L.""iLineType""
                CROSS JOIN generate_series(@dtStart::date, @dtEnd::date, interval '1 day') AS D(""dtDate"")
                JOIN ""tblCleanTypes"" T ON T.""iItemId"" = L.""iItemId""
                  AND ((T.""bCheckOut"" AND D.""dtDate"" = L.""dtEnd""::date + 1)
                    OR (T.""iEveryNights"" > 0 AND D.""dtDate"" > L.""dtStart""::date AND D.""dtDate"" <= L.""dtEnd""::date
                      AND (D.""dtDate""::date - L.""dtStart""::date) % T.""iEveryNights"" = 0))
                LEFT JOIN ""tblCleaningsLines"" C ON C.""iItemId"" = L.""iItemId"" AND C.""iReservationsLineId"" = L.""iReservationsLineId""
                  AND C.""dtDate""::date = D.""dtDate"" AND C.""iCleanId"" = T.""iCleanId""
                WHERE L.""iItemId"" = @iItemId AND L.""iOrderId"" > 0 AND L.""iLineStatus"" = 1 AND COALESCE(O.""iStatus"", 1) = 1
                ORDER BY D.""dtDate"", L.""iRoomId"" DESC, L.""iReservationsLineId"", T.""iCleanId""",
                "@iItemId", iItemId, "@dtStart", dtStart, "@dtEnd", dtEnd);
        }

        /// <summary>
        /// One row per activity type that has a default clean, for each day of the inclusive range.
        /// The activity id is repeated as iRoomId, so these rows carry the same key column as the
        /// room cleaning rows.
        /// </summary>
        public DataSet dsActvAutoCleanings(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            return dsFill(@"SELECT A.""iItemId"", A.""iActivityId"", A.""iActivityId"" AS ""iRoomId"", A.""iDefaultCleanId"" AS ""iCleanId"", D.""dtDate""
                FROM ""tblActivitiesTypes"" A
                CROSS JOIN generate_series(@dtStart::date, @dtEnd::date, interval '1 day') AS D(""dtDate"")
                WHERE A.""iItemId"" = @iItemId AND A.""iDefaultCleanId"" > 0
                ORDER BY D.""dtDate"", A.""iActivityId""",
                "@iItemId", iItemId, "@dtStart", dtStart, "@dtEnd", dtEnd);
        }

        /// <summary>
        /// Cleaning lines not tied to a reservation line, on days within the inclusive range; an
        /// iLineStatus of 1 becomes bIsClean.
        /// </summary>
        public DataSet dsRoomsManualCleanings(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            return dsFill(@"SELECT ""iRefType"", ""iItemId"", ""iRoomId"", ""iSubItemId"", ""iCleanId"", ""iLineId"" AS ""iCleaningsLines_LineId"",
                    ""iServiceWorker"", ""iLineStatus"" = 1 AS ""bIsClean"", ""sCleaningRemark"", ""dtDate""
                FROM ""tblCleaningsLines""
                WHERE ""iItemId"" = @iItemId AND ""iReservationsLineId"" = 0
                  AND ""dtDate""::date BETWEEN @dtStart::date AND @dtEnd::date
                ORDER BY ""dtDate"", ""iLineId""",
                "@iItemId", iItemId, "@dtStart", dtStart, "@dtEnd", dtEnd);
        }

        /// <summary>
        /// iRefType arrives as a byte column.
        /// </summary>
        public DataSet dsRoomsCleanTime(short iItemId)
        {
            return ToByteColumns(dsFill(@"SELECT * FROM ""tblRoomsCleanTime"" WHERE ""iItemId"" = @iItemId
                ORDER BY ""iRefType"", ""iRoomId"", ""iCleanId""",
                "@iItemId", iItemId), "iRefType");
        }

        public DataSet dsCleanTypes(short iItemId)
        {
            return dsFill(@"SELECT * FROM ""tblCleanTypes"" WHERE ""iItemId"" = @iItemId ORDER BY ""iCleanId""",
                "@iItemId", iItemId);
        }

        /// <summary>
        /// Rooms of the item, or of one branch when iItemBranchId is non-zero, with iSort as a byte
        /// column.
        /// </summary>
        public DataSet dsRoomNames(short iItemId, short iItemBranchId)
        {
            return ToByteColumns(dsFill(@"SELECT R.""iSubItemId"", R.""iRoomId"", R.""bClean"", R.""sRoomName"", R.""iSort""
                FROM ""tblRooms"" R
                JOIN ""tblSubItems"" S ON S.""iItemId"" = R.""iItemId"" AND S.""iSubItemId"" = R.""iSubItemId""
                WHERE R.""iItemId"" = @iItemId AND (@iItemBranchId = 0 OR S.""iItemBranchId"" = @iItemBranchId)
                ORDER BY R.""iSort"", R.""iRoomId""",
                "@iItemId", iItemId, "@iItemBranchId", iItemBranchId), "iSort");
        }

        /// <summary>
        /// For each room with iRefType 0, returns the rows at its latest cleaning timestamp whose
        /// day is on or before today. A room yields several rows when they share that exact
        /// timestamp. iLineStatus arrives as a byte column.
        /// </summary>
        public DataSet dsCleaningsLines(short iItemId)
        {
            return ToByteColumns(dsFill(@"SELECT C.""iItemId"", C.""iRoomId"", C.""iCleanId"", C.""iLineStatus"", C.""dtDate""
                FROM ""tblCleaningsLines"" C
                WHERE C.""iItemId"" = @iItemId AND C.""iRefType"" = 0
                  AND C.""dtDate"" = (SELECT MAX(C2.""dtDate"") FROM ""tblCleaningsLines"" C2
                    WHERE C2.""iItemId"" = C.""iItemId"" AND C2.""iRefType"" = 0 AND C2.""iRoomId"" = C.""iRoomId"" AND C2.""dtDate""::date <= CURRENT_DATE)
                ORDER BY C.""dtDate"", C.""iLineStatus"", C.""iRoomId""",
                "@iItemId", iItemId), "iLineStatus");
        }

        /// <summary>
        /// Sub items, with sName renamed to sSubItemName.
        /// </summary>
        public DataSet dsCleaningRooms(short iItemId, short iItemBranchId)
        {
            return dsFill(@"SELECT ""iSubItemId"", ""sName"" AS ""sSubItemName"", ""bDorm"" FROM ""tblSubItems""
                WHERE ""iItemId"" = @iItemId AND (@iItemBranchId = 0 OR ""iItemBranchId"" = @iItemBranchId)
                ORDER BY ""iSort"", ""iSubItemId""",
                "@iItemId", iItemId, "@iItemBranchId", iItemBranchId);
        }

        /// <summary>
        /// iLastAction arrives as a byte column.
        /// </summary>
        public DataSet dsRoomReceptionInfo(short iItemId)
        {
            return ToByteColumns(dsFill(@"SELECT * FROM ""tblRoomReceptionInfo"" WHERE ""iItemId"" = @iItemId ORDER BY ""iRoomId""",
                "@iItemId", iItemId), "iLastAction");
        }

        /// <summary>
        /// Lines covering dtDate with no line or order status filter, unlike the other reservation
        /// queries. iLineStatus and iStatus arrive as byte columns, and iSubItemId arrives as
        /// smallint.
        /// </summary>
        public DataSet dsReservationsToday(short iItemId, DateTime dtDate)
        {
            return ToByteColumns(dsFill(@"SELECT L.""iItemId"", L.""iLineStatus"", L.""iOrderId"", L.""iRoomId"",
                    COALESCE(O.""iStatus"", 1) AS ""iStatus"", L.""iSubItemId""::smallint AS ""iSubItemId""
                FROM ""tblResLines"" L
                LEFT JOIN ""tblOrders"" O ON O.""iItemId"" = L.""iItemId"" AND O.""iOrderId"" = L.""iOrderId"" AND O.""iLineType"" = L.""iLineType""
                WHERE L.""iItemId"" = @iItemId AND L.""dtStart""::date <= @dtDate::date AND L.""dtEnd""::date >= @dtDate::date
                ORDER BY L.""iRoomId"", L.""iReservationsLineId""",
                "@iItemId", iItemId, "@dtDate", dtDate), "iLineStatus", "iStatus");
        }

        public DataSet dsActivities(short iItemId)
        {
            return dsFill(@"SELECT ""iActivityId"", ""sDesc"" FROM ""tblActivitiesTypes"" WHERE ""iItemId"" = @iItemId ORDER BY ""iActivityId""",
                "@iItemId", iItemId);
        }

        /// <summary>
        /// Lines overlapping the range by day: arrival before the end day, and departure day plus
        /// one on or after the start day. Example: a range starting on day 10 keeps a line
        /// departing on day 9 but drops one departing on day 8. The line id is returned as iLineId.
        /// </summary>
        public DataSet dsReservations(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            return dsFill(@"SELECT L.""iItemId"", L.""iRoomId"", L.""iSubItemId"", L.""dtStart"", L.""dtEnd"", L.""iReservationsLineId"" AS ""iLineId"",
                    L.""iAdults"", L.""iChilds"", L.""sRemark"" AS ""sRoomRemark"", L.""sOperationRemark"", L.""iOrderId""
                FROM ""tblResLines"" L
                LEFT JOIN ""tblOrders"" O ON O.""iItemId"" = L.""iItemId"" AND O.""iOrderId"" = L.""iOrderId"" AND O.""iLineType"" = L.""iLineType""
                WHERE L.""iItemId"" = @iItemId AND L.""iLineStatus"" = 1 AND COALESCE(O.""iStatus"", 1) = 1
                  AND L.""dtStart""::date < @dtEnd::date AND L.""dtEnd""::date + 1 >= @dtStart::date
                ORDER BY L.""iRoomId"" DESC, L.""iReservationsLineId""",
                "@iItemId", iItemId, "@dtStart", dtStart, "@dtEnd", dtEnd);
        }

        /// <summary>
        /// Night rows whose night falls on dtDate. iNightIndex counts from the arrival day, so
        /// index 0 is the arrival night.
        /// </summary>
        public DataSet dsNightPrice(short iItemId, DateTime dtDate)
        {
            return dsFill(@"SELECT N.""iItemId"", N.""iReservationsLineId"", N.""iAdults"", N.""iChilds"", N.""iInfants""
                FROM ""tblResNightPrice"" N
                JOIN ""tblResLines"" L ON L.""iItemId"" = N.""iItemId"" AND L.""iReservationsLineId"" = N.""iReservationsLineId""
                WHERE N.""iItemId"" = @iItemId AND L.""dtStart""::date + N.""iNightIndex"" = @dtDate::date",
                "@iItemId", iItemId, "@dtDate", dtDate);
        }
    }
}
