/*
 * Numbers the form modes; no member has 4, 6, 8 or 9, and Default shares Standard's value 0.
 */
namespace EZCommon
{
    public enum FormResMode_t
    {
        Standard = 0,
        Monthly = 1,
        ChannelManagerOTH = 2,
        ChannelManagerHU = 3,
        MonthyAirbnb = 5,
        Flight = 7,
        Search_Results = 10,
        DepositInvoice = 11,
        Agenda = 12,
        ByProposal = 13,
        Group = 14,
        Invoice = 15,
        ManualQuotation = 16,
        Default = Standard
    }
}
