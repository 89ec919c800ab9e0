/*
 * A single attribution code with value 1; zero has no name.
 */
namespace EZCommon
{
    public enum eLVAttribution_t
    {
        eLVAttribution_CashReg = 1
    }
}
