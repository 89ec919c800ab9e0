/*
 * Codes 0 to 2 for a part of the day, with Day as the default.
 */
namespace EZCommon
{
    public enum ePeriod_t
    {
        Day = 0,
        Morning = 1,
        Night = 2
    }
}
