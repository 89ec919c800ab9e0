/*
 * Invoice type codes; eInvoiceType_InvoiceAfterCancel shares value 3 with Correction, and eNone is
 * -1.
 */
namespace EZCommon
{
    public enum eInvoiceType_t
    {
        eNone = -1,
        Normal = 0,
        Reciept = 1,
        Coucher = 2,
        Correction = 3,
        CorrectionReciept = 4,
        eInvoiceType_InvoiceAfterCancel = 3,
        eInvoiceType_CashRegPrint = 25
    }
}
