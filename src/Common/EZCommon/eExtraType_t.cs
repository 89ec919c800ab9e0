namespace EZCommon
{
    public enum eExtraType_t
    {
        None = 0,
        Breakfast = 1,
        Lunch = 2,
        Dinner = 3,
        Caravan = 4,
        breakfast = Breakfast,
        lunch = Lunch,
        dinner = Dinner,
        eExtraType_Breakfast = Breakfast,
        eExtraType_Lunch = Lunch,
        eExtraType_Dinner = Dinner,
        BedsPrices = 91,
        CategoryPrices = 92,
        Comments = 93,
        PriceChildsAdults = 94
    }
}
