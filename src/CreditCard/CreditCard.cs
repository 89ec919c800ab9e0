/*
 * Wraps the card gateway's HTTP endpoints in blocking calls. ValidateCard, CommitFullTransaction
 * and GetPaymentSessionUrl first store their request in the instance's Request field. A private
 * sender then builds the endpoint URL from the gateway base address, and Send posts the stored
 * object as JSON and returns the raw body, which is deserialized into the matching response type.
 * Because Send reads whatever Request last held, one instance carries one request at a time. The
 * two token methods post their input directly without that field. Each method that opens an
 * HttpClient also sets the process-wide TLS protocol to 1.2 before posting.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading;

using Newtonsoft.Json;

using EzModel.Data.Types;
using EzModel;


using System.Text;
using System.Threading.Tasks;
using EzApi.Iface;

namespace GalvaRix.CreditCard
{
    public class CreditCard : IEzCredit
    {
        /// <summary>
        /// Base address of the gateway, read once when the class is first used. The
        /// GALVARIX_ZCREDIT environment variable overrides the built-in address, and every endpoint
        /// path is appended to it.
        /// </summary>
        private static readonly string _GatewayUrl = Environment.GetEnvironmentVariable("GALVARIX_ZCREDIT") ?? "https://pci.zcredit.co.il";

        /// <summary>
        /// Holds the request object for the next Send. ValidateCard, CommitFullTransaction and
        /// GetPaymentSessionUrl set it right before they send.
        /// </summary>
        object _Request = null;
        private object Request
        {
            get { return _Request; }
            set { _Request = value; }
        }

        /// <summary>
        /// Maps a numeric language code to a short tag: 0 gives "He", 1 "En" and 2 "Ru". Any other
        /// value, including negatives, gives null.
        /// </summary>
        public string ToLang(short Lang)
        {
            switch (Lang)
            {
                case 0: return "He";
                case 1: return "En";
                case 2: return "Ru";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps a numeric currency code: 0 gives "ILS", 1 "USD" and 2 "EUR". Any other value gives
        /// null.
        /// </summary>
        public string ToCurrency(short Currency)
        {
            switch (Currency)
            {
                case 0: return "ILS";
                case 1: return "USD";
                case 2: return "EUR";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Turns the caller's request into a card check by changing the request object itself. J is
        /// set to the verify-existence code and TransactionSum to "1", overwriting whatever the
        /// caller put there.
        /// </summary>
        public ZCreditCommitFullTransactionResponse ValidateCard(ZCreditCommitFullTransactionRequest Req)
        {
            Req.J = ((int)eZCreditCommitFullTransaction_J.VerifyIfCreditCardExistsInPciSystem).ToString();//#2
            Req.TransactionSum = Convert.ToInt32(1).ToString();

            Request = Req;
            return SendToCommit();
        }
        private ZCreditCommitFullTransactionResponse SendToCommit()
        {
            string Content = Send(_GatewayUrl + @"/ZCreditWS/api/Transaction/CommitFullTransaction");
            return JsonConvert.DeserializeObject<ZCreditCommitFullTransactionResponse>(Content);
        }

        /// <summary>
        /// Posts Request as JSON and blocks on .Result for both the response and its body. The body
        /// is returned whatever the HTTP status, so the deserializer sees error bodies too.
        /// </summary>
        private string Send(string Url)
        {
            using (var Client = new HttpClient())
            {
                // ServicePointManager is process-wide, so this setting applies to every later
                // connection in the process, not just this client.
                System.Net.ServicePointManager.SecurityProtocol =
                    SecurityProtocolType.Tls12;

                var Response = Client.PostAsJsonAsync(Url, Request).Result;
                return Response.Content.ReadAsStringAsync().Result;
            }
        }

        public ZCreditCommitFullTransactionResponse CommitFullTransaction(ZCreditCommitFullTransactionRequest Req)
        {
            Request = Req;
            return SendToCommit();
        }

        public ZCreditCreateSessionResponse GetPaymentSessionUrl(ZCreditCreateSessionRequest Req)
        {
            Request = Req;
            return SendToCreateSession();
        }

        private ZCreditCreateSessionResponse SendToCreateSession()
        {
            string Content = Send(_GatewayUrl + @"/webcheckout/api/WebCheckout/CreateSession");
            var Res = JsonConvert.DeserializeObject<ZCreditCreateSessionResponse>(Content);
            return Res;
        }

        /// <summary>
        /// Posts to the token page with UrlParams appended verbatim after "?" and no body. The
        /// caller must pass an already encoded query string, and the raw response text is returned
        /// unparsed.
        /// </summary>
        public string RequestPaymentToken(string UrlParams)
        {
            using (var Client = new HttpClient())
            {
                System.Net.ServicePointManager.SecurityProtocol =
                    SecurityProtocolType.Tls12;

                var Response = Client.PostAsync(_GatewayUrl + @"/WebControl/RequestToken.aspx?" + UrlParams, null).Result;
                return Response.Content.ReadAsStringAsync().Result;
            }
        }

        public async void GetPaymentSessionUrl1(ZCreditCreateSessionRequest Req)
        {
            Request = Req;
            using (var Client = new HttpClient())
            {
                using (var Request = new HttpRequestMessage(HttpMethod.Post, _GatewayUrl + @"/webcheckout/api/WebCheckout/CreateSession"))
                {
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    string str = Newtonsoft.Json.JsonConvert.SerializeObject(Req);

                    using (var StringContent = new System.Net.Http.StringContent(str, Encoding.UTF8, "application/json"))
                    {
                        Request.Content = StringContent;

                        using (var Response = await Client.SendAsync(Request, HttpCompletionOption.ResponseHeadersRead))
                        {
                            string ResStr = Response.Content.ReadAsStringAsync().Result;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Posts the passed request directly rather than through the Request field. Timeout bounds
        /// the whole call on this client; when it elapses, the blocked .Result throws an
        /// AggregateException instead of returning.
        /// </summary>
        public ZCreditTokenDataResponse RequestTokenData(ZCreditTokenDataRequest Request, TimeSpan Timeout)
        {
            using (var Client = new HttpClient())
            {
                Client.Timeout = Timeout;

                System.Net.ServicePointManager.SecurityProtocol =
                    SecurityProtocolType.Tls12;

                var Response = Client.PostAsJsonAsync(_GatewayUrl + @"/ZCreditWS/api/Token/GetTokenData", Request).Result;
                return JsonConvert.DeserializeObject<ZCreditTokenDataResponse>(Response.Content.ReadAsStringAsync().Result);
            }
        }

        public class CustomDelegatingHandler : DelegatingHandler
        {
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
                CancellationToken cancellationToken)
            {
                if (request.Content != null)
                {
                    var content = await request.Content.ReadAsByteArrayAsync();
                    string sResult = System.Text.Encoding.UTF8.GetString(content);
                }

                return await base.SendAsync(request, cancellationToken);
            }
        }
    }
}
