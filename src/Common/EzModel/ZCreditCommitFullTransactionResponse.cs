/*
 * Result of a transaction commit: error flag, return code and token.
 */
namespace EzModel.Data.Types
{
    public class ZCreditCommitFullTransactionResponse
    {
        public bool HasError { get; set; }
        public int ReturnCode { get; set; }
        public string Token { get; set; }
    }
}
