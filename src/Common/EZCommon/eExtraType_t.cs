namespace EZCommon
{
    public enum eExtraType_t
    {
        None = 0,
        BedsPrices = 91,
        CategoryPrices = 92,
        Comments = 93,
        PriceChildsAdults = 94
    }
}
