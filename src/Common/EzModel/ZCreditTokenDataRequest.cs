/*
 * Terminal credentials plus the token whose stored card data is requested.
 */
namespace EzModel.Data.Types
{
    public class ZCreditTokenDataRequest
    {
        public string TerminalNumber { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
    }
}
