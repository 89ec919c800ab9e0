using System.Data;

namespace EZCommon
{
    public partial class BCDBInterface
    {
        public DataSet dsActivities_ByAddsLine(short iItemId, int iAddsLineId)
        {
            return dsFill(@"SELECT * FROM ""tblActivities""
                WHERE ""iItemId"" = @iItemId AND ""iAddsLineId"" = @iAddsLineId
                ORDER BY ""iIndex""",
                "@iItemId", iItemId, "@iAddsLineId", iAddsLineId);
        }

        public DataSet dsActivities_ByAddsLine(short iItemId, int iAddsLineId, short iIndex)
        {
            return dsFill(@"SELECT * FROM ""tblActivities""
                WHERE ""iItemId"" = @iItemId AND ""iAddsLineId"" = @iAddsLineId AND ""iIndex"" = @iIndex",
                "@iItemId", iItemId, "@iAddsLineId", iAddsLineId, "@iIndex", iIndex);
        }

        public DataSet dsSubItems(short iItemId, int iSubItemId)
        {
            return dsFill(@"SELECT * FROM ""tblSubItems""
                WHERE ""iItemId"" = @iItemId AND (@iSubItemId = 0 OR ""iSubItemId"" = @iSubItemId)
                ORDER BY ""iSort"", ""iSubItemId""",
                "@iItemId", iItemId, "@iSubItemId", iSubItemId);
        }

        public DataSet dsRooms(short iItemId, short iItemBranchId, int iSubItemId, int iRoomId)
        {
            return dsFill(@"SELECT R.""iItemId"", R.""iRoomId"", R.""iSubItemId"", R.""sRoomName"", R.""iSort"", S.""bDorm""
                FROM ""tblRooms"" R
                JOIN ""tblSubItems"" S ON S.""iItemId"" = R.""iItemId"" AND S.""iSubItemId"" = R.""iSubItemId""
                WHERE R.""iItemId"" = @iItemId
                  AND (@iItemBranchId = 0 OR S.""iItemBranchId"" = @iItemBranchId)
                  AND (@iSubItemId = 0 OR R.""iSubItemId"" = @iSubItemId)
                  AND (@iRoomId = 0 OR R.""iRoomId"" = @iRoomId)
                ORDER BY R.""iSort"", R.""iRoomId""",
                "@iItemId", iItemId, "@iItemBranchId", iItemBranchId, "@iSubItemId", iSubItemId, "@iRoomId", iRoomId);
        }

        public DataSet dsServiceWorkers(short iItemId)
        {
            return dsServiceWorkers(iItemId, 0, 0);
        }

        public DataSet dsServiceWorkers(short iItemId, int iWorkerType, int iActive)
        {
            return dsFill(@"SELECT * FROM ""tblServiceWorkers""
                WHERE ""iItemId"" = @iItemId
                  AND (@iWorkerType = 0 OR ""iWorkerType"" = @iWorkerType)
                  AND (@iActive = 0 OR ""bActive"")
                ORDER BY ""iWorkerId""",
                "@iItemId", iItemId, "@iWorkerType", iWorkerType, "@iActive", iActive);
        }

        public DataSet dsActivitiesTypes(short iItemId)
        {
            return dsFill(@"SELECT * FROM ""tblActivitiesTypes"" WHERE ""iItemId"" = @iItemId ORDER BY ""iActivityId""",
                "@iItemId", iItemId);
        }
    }
}
