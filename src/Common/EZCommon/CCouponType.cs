/*
 * Data record describing a coupon type: its kind, value and two flags.
 */
namespace EZCommon
{
    public class CCouponType
    {
        public bool bMultiplyQty;
        public bool bMyCoupons;
        public eCouponType_t eCouponType;
        public decimal cCouponValue;
    }
}
