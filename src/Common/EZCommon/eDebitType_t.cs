/*
 * Debit type codes running without gaps from 0 to 18, each a distinct value with no aliases;
 * RateAll is 0 and therefore the value of any unset field.
 */
namespace EZCommon
{
    public enum eDebitType_t
    {
        RateAll = 0,
        Normal = 1,
        HalfRateAll = 2,
        HalfRateFirstNight = 3,
        Extras_Nights_NoVat = 4,
        Extras_Nights_Vat = 5,
        Extras_Nights_Builtin_NoVat = 6,
        Extras_Nights_Builtin_Vat = 7,
        Extras_Days_NoVat = 8,
        Extras_ByChild = 9,
        Extras_Child_Builtin = 10,
        Coupons = 11,
        byPerson = 12,
        byChilds = 13,
        Nightly = 14,
        Once = 15,
        dtBU = 16,
        dtUnitsChildUnitsAdult = 17,
        dtByUnitsHHMMPerActivity = 18
    }
}
