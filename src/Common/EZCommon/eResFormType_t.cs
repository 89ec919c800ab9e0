/*
 * Four small enums for reservation form output: form type codes 0 to 6, a confirmation line type,
 * a discount type and a font size. Each starts at 0, so zero is its default.
 */
namespace EZCommon
{
    public enum eResFormType_t
    {
        Simple = 0,
        Booking = 1,
        Voucher = 2,
        NoPrices = 3,
        OnlyMobilePrint = 4,
        eHotelForGuest = 5,
        eAgentForGuest = 6
    }

    public enum eResConfLineType_t
    {
        Regular = 0,
        SpecialLine = 1
    }

    public enum eLineDiscountType_t
    {
        Default = 0,
        Amount = 1
    }

    public enum eFontSize_t
    {
        Normal = 0,
        Medium = 1,
        Size10toZero = 2,
        Size12 = 3
    }
}
