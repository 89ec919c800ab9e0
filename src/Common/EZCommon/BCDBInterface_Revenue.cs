/*
 * Reads order header data: the full order row for one line type, or the sales segment of an order
 * when it is requested by key.
 */
using System;
using System.Data;

namespace EZCommon
{
    public partial class BCDBInterface
    {
        public DataSet dsOrder_SubInfo(string sKey, short iItemId, int iOrderId)
        {
            // Yields a row only when sKey is 'SALES_SEGMENT', taking the order line with the
            // lowest iLineType; any other key gives an empty result.
            return dsFill(@"SELECT ""iSalesSegment"" FROM ""tblOrders""
                WHERE @sKey = 'SALES_SEGMENT' AND ""iItemId"" = @iItemId AND ""iOrderId"" = @iOrderId
                ORDER BY ""iLineType"" LIMIT 1",
                "@sKey", sKey, "@iItemId", iItemId, "@iOrderId", iOrderId);
        }

        public DataSet dsReservationFormHeader(short iItemId, eOrderLineType_t eLineType, int iOrderId)
        {
            return dsFill(@"SELECT * FROM ""tblOrders""
                WHERE ""iItemId"" = @iItemId AND ""iOrderId"" = @iOrderId AND ""iLineType"" = @iLineType",
                "@iItemId", iItemId, "@iOrderId", iOrderId, "@iLineType", (short)eLineType);
        }
    }
}
