/*
 * VAT inclusion mode codes 0 to 3, with NotInc as zero.
 */
namespace EZCommon
{
    public enum eExtraPriceListIncVat_e
    {
        NotInc = 0,
        ForeignCustomersOnly_NotFail = 1,
        NoVatPrice_UseForSuppliers = 2,
        NoVatPrice_NotUseForSuppliers = 3
    }
}
