/*
 * Session identifier and URL returned when a payment session is created.
 */
namespace EzModel.Data.Types
{
    public class ZCreditCreateSessionData
    {
        public string SessionId { get; set; }
        public string SessionUrl { get; set; }
    }
}
