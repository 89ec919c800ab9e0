/*
 * Agent type codes in which Net is an alias for lTypePercent; both equal 1.
 */
namespace EZCommon
{
    public enum eAgentType_t
    {
        Regular = 0,
        lTypePercent = 1,
        ftPercent = 2,
        Net = lTypePercent
    }
}
