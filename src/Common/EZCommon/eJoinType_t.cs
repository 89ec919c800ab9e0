namespace EZCommon
{
    public enum eJoinType_t
    {
        ExtrasByCouponOnly = 1,
        MealsByCouponOnly = 2,
        ExtrasByProfitCenters = 3,
        ExtrasByCategoryPrices = 4,
        TreatsToExtra = 5,
        TreatsByRelatedExtra = 6,
        MealExtra = 7
    }
}
