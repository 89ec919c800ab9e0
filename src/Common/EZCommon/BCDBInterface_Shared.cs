using System;
using System.Data;

namespace EZCommon
{
    public partial class BCDBInterface
    {
        private const string sResLinesSelect = @"SELECT L.*, L.""iReservationsLineId"" AS ""iLineId"", COALESCE(O.""iStatus"", 1) AS ""iStatus""
                FROM ""tblResLines"" L
                LEFT JOIN ""tblOrders"" O ON O.""iItemId"" = L.""iItemId"" AND O.""iOrderId"" = L.""iOrderId"" AND O.""iLineType"" = L.""iLineType""
                WHERE L.""iItemId"" = @iItemId ";

        public DataSet dsResHeader(short iItemId, int iOrderId, short iLineType)
        {
            return dsFill(@"SELECT * FROM ""tblOrders"" WHERE ""iItemId"" = @iItemId AND ""iOrderId"" = @iOrderId AND ""iLineType"" = @iLineType",
                "@iItemId", iItemId, "@iOrderId", iOrderId, "@iLineType", iLineType);
        }

        public DataSet dsResHeader(short iItemId, DateTime dtDate)
        {
            return dsFill(@"SELECT * FROM ""tblOrders"" WHERE ""iItemId"" = @iItemId AND ""dtStart""::date = @dtDate::date
                ORDER BY ""iOrderId"", ""iLineType""",
                "@iItemId", iItemId, "@dtDate", dtDate);
        }

        public DataSet dsResHeader(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            return dsFill(@"SELECT * FROM ""tblOrders"" WHERE ""iItemId"" = @iItemId AND ""dtStart""::date BETWEEN @dtStart::date AND @dtEnd::date
                ORDER BY ""dtStart"", ""iOrderId"", ""iLineType""",
                "@iItemId", iItemId, "@dtStart", dtStart, "@dtEnd", dtEnd);
        }

        public DataSet dsResLine(short iItemId, int iLineId)
        {
            return dsFill(sResLinesSelect + @"AND L.""iReservationsLineId"" = @iLineId",
                "@iItemId", iItemId, "@iLineId", iLineId);
        }

        public DataSet dsResLines(short iItemId, int iOrderId, short iLineType)
        {
            return dsFill(sResLinesSelect + @"AND L.""iOrderId"" = @iOrderId AND L.""iLineType"" = @iLineType ORDER BY L.""iReservationsLineId""",
                "@iItemId", iItemId, "@iOrderId", iOrderId, "@iLineType", iLineType);
        }

        public DataSet dsResLines(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            return dsFill(sResLinesSelect + @"AND L.""dtStart""::date <= @dtEnd::date AND L.""dtEnd""::date >= @dtStart::date ORDER BY L.""iReservationsLineId""",
                "@iItemId", iItemId, "@dtStart", dtStart, "@dtEnd", dtEnd);
        }

        public DataSet dsAdds(short iItemId, int iLineId)
        {
            return dsFill(@"SELECT * FROM ""tblAdds"" WHERE ""iItemId"" = @iItemId AND ""iLineId"" = @iLineId",
                "@iItemId", iItemId, "@iLineId", iLineId);
        }

        public DataSet dsAdds(short iItemId, DateTime dtValue)
        {
            return dsFill(@"SELECT * FROM ""tblAdds"" WHERE ""iItemId"" = @iItemId AND ""dtValue""::date = @dtValue::date ORDER BY ""iLineId""",
                "@iItemId", iItemId, "@dtValue", dtValue);
        }

        public DataSet dsAdds(short iItemId, int iOrderId, short iLineType)
        {
            return dsFill(@"SELECT * FROM ""tblAdds"" WHERE ""iItemId"" = @iItemId AND ""iOrderId"" = @iOrderId AND ""iLineType"" = @iLineType ORDER BY ""iLineId""",
                "@iItemId", iItemId, "@iOrderId", iOrderId, "@iLineType", iLineType);
        }

        public DataSet dsActivities(short iItemId, int iAddsLineId, short iIndex)
        {
            return dsFill(@"SELECT * FROM ""tblActivities"" WHERE ""iItemId"" = @iItemId AND ""iAddsLineId"" = @iAddsLineId AND ""iIndex"" = @iIndex",
                "@iItemId", iItemId, "@iAddsLineId", iAddsLineId, "@iIndex", iIndex);
        }

        public DataSet dsActivities(short iItemId, DateTime dtDate)
        {
            return dsFill(@"SELECT * FROM ""tblActivities"" WHERE ""iItemId"" = @iItemId AND ""dtStart""::date = @dtDate::date
                ORDER BY ""dtStart"", ""iAddsLineId"", ""iIndex""",
                "@iItemId", iItemId, "@dtDate", dtDate);
        }

        public DataSet dsActivities_ByAddsLine(short iItemId, int iAddsLineId)
        {
            return dsFill(@"SELECT * FROM ""tblActivities"" WHERE ""iItemId"" = @iItemId AND ""iAddsLineId"" = @iAddsLineId ORDER BY ""iIndex""",
                "@iItemId", iItemId, "@iAddsLineId", iAddsLineId);
        }

        public DataSet dsActivitiesTypes(short iItemId)
        {
            return dsActivitiesTypes(iItemId, 0);
        }

        public DataSet dsActivitiesTypes(short iItemId, short iActivityId)
        {
            return dsFill(@"SELECT * FROM ""tblActivitiesTypes""
                WHERE ""iItemId"" = @iItemId AND (@iActivityId = 0 OR ""iActivityId"" = @iActivityId) ORDER BY ""iSort"", ""iActivityId""",
                "@iItemId", iItemId, "@iActivityId", iActivityId);
        }

        public DataSet dsServiceWorkers(short iItemId, short iWorkerId)
        {
            return dsFill(@"SELECT * FROM ""tblServiceWorkers""
                WHERE ""iItemId"" = @iItemId AND (@iWorkerId = 0 OR ""iWorkerId"" = @iWorkerId) ORDER BY ""iWorkerId""",
                "@iItemId", iItemId, "@iWorkerId", iWorkerId);
        }

        public DataSet dsUsers(short iItemId)
        {
            return dsUsers(iItemId, 0);
        }

        public DataSet dsUsers(short iItemId, int iUserId)
        {
            return dsFill(@"SELECT * FROM ""tblUsers""
                WHERE ""iItemId"" = @iItemId AND (@iUserId = 0 OR ""iUserId"" = @iUserId) ORDER BY ""iUserId""",
                "@iItemId", iItemId, "@iUserId", iUserId);
        }

        public DataSet dsItems(short iItemId)
        {
            return dsFill(@"SELECT * FROM ""tblItems"" WHERE ""iItemId"" = @iItemId OR ""iParentItemId"" = @iItemId ORDER BY ""iItemId""",
                "@iItemId", iItemId);
        }

        public DataSet dsSubItems(short iItemId)
        {
            return dsSubItems(iItemId, 0, 0);
        }

        public DataSet dsSubItems(short iItemId, int iSubItemId)
        {
            return dsSubItems(iItemId, 0, iSubItemId);
        }

        public DataSet dsTblJoin(short iItemId, eJoinType_t eJoinType)
        {
            return dsFill(@"SELECT * FROM ""tblJoin"" WHERE ""iItemId"" = @iItemId AND ""iJoinType"" = @iJoinType ORDER BY ""iLeftId"", ""iRightId""",
                "@iItemId", iItemId, "@iJoinType", (short)eJoinType);
        }

        public DataSet dsTblJoin_ByLeftId(short iItemId, eJoinType_t eJoinType, int iLeftId)
        {
            return dsFill(@"SELECT * FROM ""tblJoin"" WHERE ""iItemId"" = @iItemId AND ""iJoinType"" = @iJoinType AND ""iLeftId"" = @iLeftId ORDER BY ""iRightId""",
                "@iItemId", iItemId, "@iJoinType", (short)eJoinType, "@iLeftId", iLeftId);
        }

        public DataSet dsTblJoin_ByLeftId_n_RightId(short iItemId, eJoinType_t eJoinType, int iLeftId, int iRightId)
        {
            return dsFill(@"SELECT * FROM ""tblJoin""
                WHERE ""iItemId"" = @iItemId AND ""iJoinType"" = @iJoinType AND ""iLeftId"" = @iLeftId AND ""iRightId"" = @iRightId",
                "@iItemId", iItemId, "@iJoinType", (short)eJoinType, "@iLeftId", iLeftId, "@iRightId", iRightId);
        }
    }
}
