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
        MealExtra = 7,
        ActivityOrder = 8,
        Events = 9,
        PackagesRef = 10,
        RoomsListLineId_Clients = 11,
        Tbl_IdToTbl_Id_QuotationOrderId = 12
    }
}
