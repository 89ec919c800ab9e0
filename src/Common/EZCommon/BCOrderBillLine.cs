/*
 * Data record for one bill line of an order: room, payer code, amount and status.
 */
namespace EZCommon
{
    public class BCOrderBillLine
    {
        public int iLineId;
        public short iBillId;
        public int iOrderId;
        public short iRoomId;
        public short iWhoPays;
        public decimal cAmount;
        public short iLineStatus;
    }
}
