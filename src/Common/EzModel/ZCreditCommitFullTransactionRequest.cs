/*
 * Request for committing a card transaction, holding terminal credentials, card data and the sum;
 * every value, TransactionSum included, is carried as a string.
 */
namespace EzModel.Data.Types
{
    public class ZCreditCommitFullTransactionRequest
    {
        public string TerminalNumber { get; set; }
        public string Password { get; set; }
        public string J { get; set; }
        public string CardNumber { get; set; }
        public string ExpDate_MMYY { get; set; }
        public string CVV { get; set; }
        public string HolderID { get; set; }
        public string Track2 { get; set; }
        public string TransactionSum { get; set; }
    }
}
