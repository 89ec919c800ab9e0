/*
 * Plain data holder of five short item ids, with no behaviour of its own.
 */
namespace EZCommon
{
    public class CWhoAmI
    {
        public short iItemId;
        public short iParentItemId;
        public short iRealParentItemId;
        public short iClientsItemId;
        public short iInvoiceItemId;
    }
}
