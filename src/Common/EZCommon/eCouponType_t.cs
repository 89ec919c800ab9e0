namespace EZCommon
{
    public enum eCouponType_t
    {
        cct_ez = 0
    }
}
