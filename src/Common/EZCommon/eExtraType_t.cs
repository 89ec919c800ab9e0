namespace EZCommon
{
    public enum eExtraType_t
    {
        None = 0,
        eExtraType_Breakfast = 1,
        eExtraType_Lunch = 2,
        eExtraType_Dinner = 3,
        eExtraType_Meals = 4,
        eExtraType_Spa = 5,
        eExtraType_Restaurant = 7,
        BedsPrices = 91,
        CategoryPrices = 92,
        Comments = 93,
        PriceChildsAdults = 94
    }
}
