namespace EZCommon
{
    public enum eResLinesRecordType_t
    {
        CouponRepaiedValue = 1
    }
}
