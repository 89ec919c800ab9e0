namespace EZCommon
{
    public enum eJoinType_t
    {
        MealExtra = 1,
        ExtrasByCouponOnly = 2,
        MealsByCouponOnly = 3,
        ExtrasByProfitCenters = 4,
        ExtrasByCategoryPrices = 5,
        TreatsToExtra = 6,
        TreatsByRelatedExtra = 7,
        Tbl_IdToTbl_Id_QuotationOrderId = 8,
        RoomsListLineId_Clients = 9,
        PackagesRef = 10,
        Events = 11,
        ActivityOrder = 12
    }
}
