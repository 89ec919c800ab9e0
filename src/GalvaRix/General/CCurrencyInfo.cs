/*
 * Groups a currency's numeric code, decimal exchange rate, symbol and short description.
 */
namespace GalvaRix
{
    public struct CCurrencyInfo
    {
        public short iCurrency;
        public decimal cExchangeRate;
        public string sCurrencySymbol;
        public string sShortDesc;
    }
}
