/*
 * Extra type codes where the lowercase names and the eExtraType_ names alias the capitalised ones;
 * eExtraType_Meals shares value 4 with Caravan, and codes 91 to 94 stand apart from the rest.
 */
namespace EZCommon
{
    public enum eExtraType_t
    {
        None = 0,
        Breakfast = 1,
        Lunch = 2,
        Dinner = 3,
        Caravan = 4,
        Spa = 5,
        Restaurant = 7,
        breakfast = Breakfast,
        lunch = Lunch,
        dinner = Dinner,
        eExtraType_Breakfast = Breakfast,
        eExtraType_Lunch = Lunch,
        eExtraType_Dinner = Dinner,
        eExtraType_Meals = Caravan,
        eExtraType_Spa = Spa,
        eExtraType_Restaurant = Restaurant,
        BedsPrices = 91,
        CategoryPrices = 92,
        Comments = 93,
        PriceChildsAdults = 94
    }
}
