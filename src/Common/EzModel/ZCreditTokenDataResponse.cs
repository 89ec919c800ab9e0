/*
 * Card data returned for a token: error flag, return code, token, card number and expiry.
 */
namespace EzModel.Data.Types
{
    public class ZCreditTokenDataResponse
    {
        public bool HasError { get; set; }
        public int ReturnCode { get; set; }
        public string Token { get; set; }
        public string CardNumber { get; set; }
        public string ExpDate_MMYY { get; set; }
    }
}
