/*
 * One cart line of a payment session: name, amount, currency, quantity.
 */
namespace EzModel.Data.Types
{
    public class ZCreditCartItem
    {
        public string Name { get; set; }
        public decimal Amount { get; set; }
        public string Currency { get; set; }
        public int Quantity { get; set; }
    }
}
