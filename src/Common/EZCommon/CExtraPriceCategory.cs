/*
 * Data record giving an extra's price for one category, with a separate weekend price.
 */
namespace EZCommon
{
    public class CExtraPriceCategory
    {
        public short iCategoryId;
        public decimal cPrice;
        public decimal cWeekendPrice;
    }
}
