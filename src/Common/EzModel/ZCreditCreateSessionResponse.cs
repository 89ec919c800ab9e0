/*
 * Response to session creation: error flag, return code and session data.
 */
namespace EzModel.Data.Types
{
    public class ZCreditCreateSessionResponse
    {
        public bool HasError { get; set; }
        public int ReturnCode { get; set; }
        public ZCreditCreateSessionData Data { get; set; }
    }
}
