/*
 * Reads client rows for one item: the single client whose id is given, or every client in id order
 * when iClientId is 0.
 */
using System.Data;

namespace EZCommon
{
    public partial class BCDBInterface
    {
        public DataSet dsClientLight(short iItemId, int iClientId)
        {
            return dsFill(@"SELECT * FROM ""tblClients""
                WHERE ""iItemId"" = @iItemId AND (@iClientId = 0 OR ""iClientId"" = @iClientId)
                ORDER BY ""iClientId""",
                "@iItemId", iItemId, "@iClientId", iClientId);
        }
    }
}
