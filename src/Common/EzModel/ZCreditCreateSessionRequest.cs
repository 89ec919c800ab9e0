/*
 * Request to create a payment session, carrying a key, locale text, unique id, success URL and
 * cart items.
 */
using System.Collections.Generic;

namespace EzModel.Data.Types
{
    public class ZCreditCreateSessionRequest
    {
        public string Key { get; set; }
        public string Local { get; set; }
        public string UniqueId { get; set; }
        public string SuccessUrl { get; set; }
        public List<ZCreditCartItem> CartItems { get; set; }
    }
}
