namespace EZCommon
{
    public enum eInvoiceType_t
    {
        eNone = -1,
        eInvoiceType_InvoiceAfterCancel = 3,
        eInvoiceType_CashRegPrint = 25
    }
}
