/*
 * Coupon type codes 0 to 6; None and cct_ez both equal 0.
 */
namespace EZCommon
{
    public enum eCouponType_t
    {
        cct_ez = 0,
        None = cct_ez,
        Min = 1,
        Amount = 2,
        Percent = 3,
        Discount = 4,
        ExtraCharge = 5,
        bNotAssigned = 6
    }
}
