namespace EZCommon
{
    public enum eInvoiceType_t
    {
        eInvoiceType_InvoiceAfterCancel = 3,
        eInvoiceType_CashRegPrint = 25
    }
}
