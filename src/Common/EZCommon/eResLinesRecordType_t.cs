/*
 * Three record types numbered 1 to 3; no member has value 0.
 */
namespace EZCommon
{
    public enum eResLinesRecordType_t
    {
        CouponRepaiedValue = 1,
        MonthlyPayment = 2,
        Coupon = 3
    }
}
