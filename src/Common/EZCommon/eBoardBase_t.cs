namespace EZCommon
{
    public enum eBoardBase_t
    {
        BedAndBreakfast = 3,
        AllInclusive = 11,
        FullBoard = 15
    }
}
