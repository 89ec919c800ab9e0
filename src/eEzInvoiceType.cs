/*
 * DirectInvoice is another name for TaxInvoice, both 1; Credit is 3.
 */
namespace GalvaRix
{
    public enum eEzInvoiceType
    {
        TaxInvoice = 1,
        DirectInvoice = TaxInvoice,
        Credit = 3
    }
}
