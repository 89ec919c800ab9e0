/*
 * Text reference type codes 1 to 13, with Kitchen aliasing HotelOrder at 1; no member is 0, so a
 * default-initialised field holds a value with no name.
 */
namespace EZCommon
{
    public enum etblTextRefType_t
    {
        HotelOrder = 1,
        Kitchen = HotelOrder,
        structure = 2,
        BookingCancel_Policy = 3,
        BookingCancel_Reason = 4,
        ItemRateOnlineName = 5,
        NameLine_AdditionalReservationTerms_Header = 6,
        Proposal_AdditionalReservationTerms_Header = 7,
        otherLine_AdditionalReservationTerms_Header = 8,
        QuotationPrices = 9,
        ReservationMode_ResTerms = 10,
        QuotationResMode_ResTerms = 11,
        InnerQuotationReservationModeResTerms = 12,
        InnerQuotationReservationMode_PriceList = 13
    }
}
