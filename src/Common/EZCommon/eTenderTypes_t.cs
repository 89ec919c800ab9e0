/*
 * Tender type codes 1 to 4; CC equals eTenderType_t.CreditCard at 3.
 */
namespace EZCommon
{
    public enum eTenderTypes_t
    {
        Cash = 1,
        Cheque = 2,
        CC = 3,
        BankTransfer = 4
    }
}
