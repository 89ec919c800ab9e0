/*
 * Data record for a coupon applied to a reservation line: ids, number and value.
 */
namespace EZCommon
{
    public class CCoupon
    {
        public int iReservationLineId;
        public short iLineId;
        public short iCouponItemId;
        public short iCouponId;
        public string sCouponNo = "";
        public decimal cValue;
    }
}
