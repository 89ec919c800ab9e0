/*
 * Reference type codes with gaps after 2 and after 7; the two minibar members hold 12 and 13.
 */
namespace EZCommon
{
    public enum eRefType_t
    {
        eRefType_Room = 1,
        eRefType_ExtraId = 2,
        eRefType_ResId = 7,
        eRefType_Coupon = 10,
        eRefType_GetFreeExFix = 11,
        eRefType_MinibarItem_DEPRECATED = 12,
        eRefType_MinibarItem = 13
    }
}
