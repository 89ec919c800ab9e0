/*
 * Read-only lookups, each limited to one item id: board rows of ordered extras, worker schedules,
 * parameters, the extras price list, treatment types, rooms and branches. Most list queries treat
 * a zero id as no filter on that id.
 */
using System;
using System.Data;

namespace EZCommon
{
    public partial class BCDBInterface
    {
        /// <summary>
        /// Extras tied to a reservation line, limited to order status 1 and line status 1. The
        /// board date is dtValue, or the line's start when dtValue is before the cutoff literal,
        /// truncated to midnight. The outer query filters on that derived date as [dtStart, dtEnd).
        /// The raw value stays in A_dtValue.
        /// </summary>
        public DataSet dsAttractionsBoard_RoomExtras(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            return dsFill(@"SELECT * FROM (
                    SELECT A.""iItemId"", A.""iExtraId"", A.""iAddsLineId"",
                        (CASE WHEN A.""dtValue"" < '2001-01-01' THEN R.""dtStart"" ELSE A.""dtValue"" END)::date::timestamp AS ""dtValue"",
                        A.""dtValue"" AS ""A_dtValue"", A.""iLineStatus"", A.""iLineType"", A.""iOrderId"", A.""iQty"", A.""iReservationsLineId"" AS ""iReservationLineId"",
                        A.""sAdds"", A.""bCoupon"", A.""iResLineId"", A.""bIsPackageHeader"", A.""iPackageId"",
                        O.""iClientId"", O.""bPaid"", O.""iFlag"", O.""iAgentId"", R.""iRoomStatus""
                    FROM ""tblAdds"" A
                    JOIN ""tblResLines"" R ON R.""iItemId"" = A.""iItemId"" AND R.""iReservationsLineId"" = A.""iReservationsLineId""
                    JOIN ""tblOrders"" O ON O.""iItemId"" = A.""iItemId"" AND O.""iOrderId"" = A.""iOrderId"" AND O.""iLineType"" = A.""iLineType""
                    WHERE A.""iItemId"" = @iItemId AND A.""iReservationsLineId"" > 0 AND O.""iStatus"" = 1 AND R.""iLineStatus"" = 1) B
                WHERE ""dtValue"" >= @dtStart AND ""dtValue"" < @dtEnd ORDER BY ""dtValue"", ""iAddsLineId""",
                "@iItemId", iItemId, "@dtStart", dtStart, "@dtEnd", dtEnd);
        }

        /// <summary>
        /// Same columns for extras with no reservation line. It falls back to the order's start
        /// date and takes the room status from the order.
        /// </summary>
        public DataSet dsAttractionsBoard_ResExtras(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            return dsFill(@"SELECT * FROM (
                    SELECT A.""iItemId"", A.""iExtraId"", A.""iAddsLineId"",
                        (CASE WHEN A.""dtValue"" < '2001-01-01' THEN O.""dtStart"" ELSE A.""dtValue"" END)::date::timestamp AS ""dtValue"",
                        A.""dtValue"" AS ""A_dtValue"", A.""iLineStatus"", A.""iLineType"", A.""iOrderId"", A.""iQty"", A.""iReservationsLineId"" AS ""iReservationLineId"",
                        A.""sAdds"", A.""bCoupon"", A.""iResLineId"", A.""bIsPackageHeader"", A.""iPackageId"",
                        O.""iClientId"", O.""bPaid"", O.""iFlag"", O.""iAgentId"", O.""iRoomStatus""
                    FROM ""tblAdds"" A
                    JOIN ""tblOrders"" O ON O.""iItemId"" = A.""iItemId"" AND O.""iOrderId"" = A.""iOrderId"" AND O.""iLineType"" = A.""iLineType""
                    WHERE A.""iItemId"" = @iItemId AND A.""iReservationsLineId"" = 0 AND O.""iStatus"" = 1) B
                WHERE ""dtValue"" >= @dtStart AND ""dtValue"" < @dtEnd ORDER BY ""dtValue"", ""iAddsLineId""",
                "@iItemId", iItemId, "@dtStart", dtStart, "@dtEnd", dtEnd);
        }

        public DataSet dsWorkersScheduler(short iItemId, int iLineId)
        {
            return dsFill(@"SELECT * FROM ""tblWorkersScheduler"" WHERE ""iItemId"" = @iItemId AND ""iLineId"" = @iLineId",
                "@iItemId", iItemId, "@iLineId", iLineId);
        }

        /// <summary>
        /// Schedule lines that start on the calendar day of dtDate, whatever their time part.
        /// </summary>
        public DataSet dsWorkersScheduler(short iItemId, DateTime dtDate)
        {
            return dsFill(@"SELECT * FROM ""tblWorkersScheduler"" WHERE ""iItemId"" = @iItemId AND ""dtStart""::date = @dtDate::date
                ORDER BY ""dtStart"", ""iLineId""",
                "@iItemId", iItemId, "@dtDate", dtDate);
        }

        /// <summary>
        /// An empty sParam returns every parameter of the item; sKey is returned under the name
        /// sParam.
        /// </summary>
        public DataSet dsParams(short iItemId, string sParam)
        {
            return dsFill(@"SELECT ""iItemId"", ""sKey"" AS ""sParam"", ""sValue"", ""dtValue"" FROM ""tblParams""
                WHERE ""iItemId"" = @iItemId AND (@sParam = '' OR ""sKey"" = @sParam) ORDER BY ""sKey""",
                "@iItemId", iItemId, "@sParam", sParam);
        }

        /// <summary>
        /// A zero iExtraId returns the whole price list in sort order.
        /// </summary>
        public DataSet dsItemExtrasPriceList(short iItemId, int iExtraId)
        {
            return dsFill(@"SELECT * FROM ""tblExtras""
                WHERE ""iItemId"" = @iItemId AND (@iExtraId = 0 OR ""iExtraId"" = @iExtraId) ORDER BY ""iSort"", ""iExtraId""",
                "@iItemId", iItemId, "@iExtraId", iExtraId);
        }

        public DataSet dsActvTreatTypes(short iItemId, int iTreatId)
        {
            return dsFill(@"SELECT * FROM ""tblActvTreatTypes""
                WHERE ""iItemId"" = @iItemId AND (@iTreatId = 0 OR ""iTreatId"" = @iTreatId) ORDER BY ""iTreatId""",
                "@iItemId", iItemId, "@iTreatId", iTreatId);
        }

        /// <summary>
        /// A zero room id returns all rooms of the item.
        /// </summary>
        public DataSet dstblSIRoomsNames(short iItemId, short iRoomId)
        {
            return dsFill(@"SELECT * FROM ""tblRooms""
                WHERE ""iItemId"" = @iItemId AND (@iRoomId = 0 OR ""iRoomId"" = @iRoomId) ORDER BY ""iSort"", ""iRoomId""",
                "@iItemId", iItemId, "@iRoomId", iRoomId);
        }

        public DataSet dsItemBranches(short iItemId, short iItemBranchId)
        {
            return dsFill(@"SELECT * FROM ""tblItemBranches""
                WHERE ""iItemId"" = @iItemId AND (@iItemBranchId = 0 OR ""iItemBranchId"" = @iItemBranchId) ORDER BY ""iItemBranchId""",
                "@iItemId", iItemId, "@iItemBranchId", iItemBranchId);
        }
    }
}
