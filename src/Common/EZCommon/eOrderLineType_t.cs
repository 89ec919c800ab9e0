/*
 * Order line type codes from -1 to 7; eOrderLineType_None aliases Order, which is 0, and UNKNOWN
 * is -1.
 */
namespace EZCommon
{
    public enum eOrderLineType_t
    {
        UNKNOWN = -1,
        Order = 0,
        NameLine = 1,
        Proposal = 2,
        Quotation = 3,
        QuotationResMode = 4,
        Event = 5,
        EventPackages = 6,
        ActivityOrder = 7,
        eOrderLineType_None = Order
    }
}
