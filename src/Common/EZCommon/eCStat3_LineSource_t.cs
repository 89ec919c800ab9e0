/*
 * Line source codes in which several names share one value, for example Room, fromReservationLines
 * and ReservationLine all equal 1. eLineSource_t and eStatsLineSource_t reuse these values, and
 * eLineSource_t adds PackageOrCoupon as 5.
 */
namespace EZCommon
{
    public enum eCStat3_LineSource_t
    {
        Room = 1,
        fromReservationLines = Room,
        ReservationLine = Room,
        Oth = 2,
        fromRoomExtras = Oth,
        Extra = Oth,
        Adds = 3,
        fromOrderExtras = Adds,
        AddsOnServices = Adds,
        AddsOnReservationLine = 4
    }

    public enum eLineSource_t
    {
        OrderItem = eCStat3_LineSource_t.Room,
        PackageOrCoupon = 5
    }

    public enum eStatsLineSource_t
    {
        FromExtras = eCStat3_LineSource_t.Oth
    }
}
