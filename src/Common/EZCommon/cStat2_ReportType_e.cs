/*
 * Two report type codes, 0 and 1, so NightsInRange is the default.
 */
namespace EZCommon
{
    public enum cStat2_ReportType_e
    {
        NightsInRange = 0,
        Stay = 1
    }
}
