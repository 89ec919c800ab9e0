/*
 * Tariff type codes 0 to 8 with stDefault as zero, plus eOthHu_t codes 0 to 2 with houseOnly as
 * its default.
 */
namespace EZCommon
{
    public enum eTariffType_t
    {
        stDefault = 0,
        General = 1,
        BackToBack = 2,
        ByPerson = 3,
        Charters = 4,
        DayUse = 5,
        NightsOnByNights = 6,
        eMonthlyRent = 7,
        eQuarterlyRent = 8
    }

    public enum eOthHu_t
    {
        houseOnly = 0,
        eOTH = 1,
        eHU = 2
    }
}
