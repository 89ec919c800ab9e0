/*
 * Inclusion filter codes 0 to 3, with None as zero.
 */
namespace EZCommon
{
    public enum eIncludeCouponsAndMimushim_t
    {
        None = 0,
        All = 1,
        IncCoupons = 2,
        IncMimushim = 3
    }
}
