using System;
using System.Data;

namespace EZCommon
{
    public partial class BCDBInterface
    {
        public DataSet dsItems(short iItemId)
        {
            return dsFill(@"SELECT * FROM ""tblItems""
                WHERE ""iItemId"" = @iItemId OR ""iParentItemId"" = @iItemId
                ORDER BY ""iItemId""",
                "@iItemId", iItemId);
        }

        public DataSet dsSubItems(short iItemId, int iSubItemId)
        {
            return dsSubItems(iItemId, 0, iSubItemId);
        }

        public DataSet dsRooms(short iItemId)
        {
            return dsFill(@"SELECT ""iItemId"", ""iRoomId"", ""iSubItemId"", ""sRoomName"", ""sRoomName"" AS ""sDesc"", ""iSort""
                FROM ""tblRooms"" WHERE ""iItemId"" = @iItemId
                ORDER BY ""iSort"", ""iRoomId""",
                "@iItemId", iItemId);
        }

        public DataSet dsAgents(short iItemId)
        {
            return dsAgents(iItemId, 0);
        }

        public DataSet dsAgents(short iItemId, short iAgentId)
        {
            return dsFill(@"SELECT * FROM ""tblAgents""
                WHERE ""iItemId"" = @iItemId AND (@iAgentId = 0 OR ""iAgentId"" = @iAgentId)
                ORDER BY ""iAgentId""",
                "@iItemId", iItemId, "@iAgentId", iAgentId);
        }

        public DataSet dstblStatus(short iItemId, string sType)
        {
            return dsFill(@"SELECT ""iStatusId"", ""sDesc"" FROM ""tblStatus""
                WHERE ""iItemId"" = @iItemId AND ""sType"" = @sType
                ORDER BY ""iStatusId""",
                "@iItemId", iItemId, "@sType", sType);
        }

        public DataSet dsExtraInfo(short iItemId, short iExtraId)
        {
            return dsExtraInfo(iItemId, iExtraId, new DateTime(2000, 1, 1));
        }

        public DataSet dsExtraInfo(short iItemId, short iExtraId, DateTime dtChangedSince)
        {
            return dsFill(@"SELECT E.*, COALESCE(D.""sDesc"", '') AS ""sSubDeptDesc""
                FROM ""tblExtras"" E
                LEFT JOIN ""tblItems"" I ON I.""iItemId"" = E.""iItemId""
                LEFT JOIN ""tblExtrasDepartments"" D ON D.""iItemId"" = I.""iParentItemId"" AND D.""iDeptId"" = E.""iSubDeptId""
                WHERE E.""iItemId"" = @iItemId AND (@iExtraId = 0 OR E.""iExtraId"" = @iExtraId)
                  AND E.""dtUpdate"" >= @dtChangedSince
                ORDER BY E.""iSort"", E.""iExtraId""",
                "@iItemId", iItemId, "@iExtraId", iExtraId, "@dtChangedSince", dtChangedSince);
        }

        public DataView dvTblJoin_ByLeftId(short iItemId, eJoinType_t eJoinType, short iLeftId, DateTime dtChangedSince)
        {
            return dsFill(@"SELECT ""iJoinType"", ""iLeftId"", ""iRightId"", ""sText"" FROM ""tblJoin""
                WHERE ""iItemId"" = @iItemId AND ""iJoinType"" = @iJoinType
                  AND (@iLeftId = 0 OR ""iLeftId"" = @iLeftId) AND ""dtUpdate"" >= @dtChangedSince
                ORDER BY ""iLeftId"", ""iRightId""",
                "@iItemId", iItemId, "@iJoinType", (short)eJoinType, "@iLeftId", iLeftId, "@dtChangedSince", dtChangedSince).Tables[0].DefaultView;
        }
    }
}
