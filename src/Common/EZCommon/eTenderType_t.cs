/*
 * A single tender code, CreditCard, equal to 3, the same value as eTenderTypes_t.CC.
 */
namespace EZCommon
{
    public enum eTenderType_t
    {
        CreditCard = 3
    }
}
