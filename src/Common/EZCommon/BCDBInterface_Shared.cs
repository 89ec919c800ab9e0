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
    }
}
