/*
 * Board base codes with gaps between values; ContinentalBreakfast aliases 3 and SpecialBoard
 * aliases 20, Unlike is -1 and Defualt is 0.
 */
namespace EZCommon
{
    public enum eBoardBase_t
    {
        RoomOnly = 1,
        BedAndBreakfast = 3,
        HalfBoard = 11,
        AllInclusive = 14,
        FullBoard = 15,
        Board_CustomSpecial = 20,
        Unlike = -1,
        Defualt = 0,
        ContinentalBreakfast = BedAndBreakfast,
        SpecialBoard = Board_CustomSpecial
    }
}
