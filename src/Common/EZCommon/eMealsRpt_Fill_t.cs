/*
 * Meals report fill modes 0 to 5; ReservationsMeals is zero and therefore the default.
 */
namespace EZCommon
{
    public enum eMealsRpt_Fill_t
    {
        ReservationsMeals = 0,
        NightlyMeals = 1,
        FilterKitchenRemarksOnly = 2,
        FilterKitchenRemarksOnly_ByOrder = 3,
        FilterKitchenRemarksOnly2 = 4,
        FilterKitchenRemarksOnly3 = 5
    }
}
