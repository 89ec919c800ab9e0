// Stand-in for the ZCredit card-payment gateway (pci.zcredit.co.il) that GalvaRix.CreditCard.CreditCard calls.
// It listens on 127.0.0.1 only and answers the four addresses CreditCard posts to, in the gateway's JSON shape:
//   /ZCreditWS/api/Transaction/CommitFullTransaction: J=2 verifies a card; a number that passes the Luhn check gets
//       a new token, which is remembered with the expiry; a remembered token sent as the card number passes only on a
//       terminal that the stand-in was told accepts tokens. Any other J is a charge, declined unless approvals are on.
//   /webcheckout/api/WebCheckout/CreateSession: a session address on this stand-in.
//   /WebControl/RequestToken.aspx?...: a new payment token, as plain text.
//   /ZCreditWS/api/Token/GetTokenData: the remembered card's masked number and expiry.
// ReturnCode 4 is a refusal, 33 a bad card number or an unknown token.
// Settings for a try: POST /stub/Approvals?On=True, POST /stub/TokenTerminal?TerminalNumber=...
// Run: dotnet run --project stubs/ZCreditStub -- [port, 8790] [seconds, 600]; it stops by itself after that time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace GalvaRix.Stubs
{
    public class ZCreditStub : IDisposable
    {
        private const int iRefused = 4;
        private const int iInvalidCard = 33;

        private readonly HttpListener _Listener = new HttpListener();
        private readonly Dictionary<string, string[]> _dicCards = new Dictionary<string, string[]>();
        private readonly HashSet<string> _lstTokenTerminals = new HashSet<string>();
        public readonly string sUrl;
        public volatile bool bApprovals;

        public ZCreditStub(int iPort)
        {
            sUrl = "http://127.0.0.1:" + iPort;
            _Listener.Prefixes.Add(sUrl + "/");
            _Listener.Start();
            Thread Loop = new Thread(Listen);
            Loop.IsBackground = true;
            Loop.Start();
        }

        public static void Main(string[] args)
        {
            int iPort = args.Length > 0 ? int.Parse(args[0]) : 8790;
            int iSeconds = args.Length > 1 ? int.Parse(args[1]) : 600;
            using (ZCreditStub Stub = new ZCreditStub(iPort))
            {
                Console.WriteLine("ZCredit stand-in on " + Stub.sUrl + " for " + iSeconds + " seconds");
                Thread.Sleep(iSeconds * 1000);
            }
        }

        public void AcceptTokens(string sTerminalNumber)
        {
            lock (_dicCards)
            {
                _lstTokenTerminals.Add(sTerminalNumber);
            }
        }

        public void Dispose()
        {
            _Listener.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext Context;
                try
                {
                    Context = _Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    string sAnswer;
                    lock (_dicCards)
                    {
                        sAnswer = Answer(Context.Request);
                    }
                    if (sAnswer == null)
                    {
                        Context.Response.StatusCode = 404;
                        sAnswer = "";
                    }
                    byte[] aBytes = Encoding.UTF8.GetBytes(sAnswer);
                    Context.Response.OutputStream.Write(aBytes, 0, aBytes.Length);
                    Context.Response.Close();
                }
                catch (Exception)
                {
                    Context.Response.Abort();
                }
            }
        }

        private string Answer(HttpListenerRequest Request)
        {
            switch (Request.Url.AbsolutePath)
            {
                case "/stub/Approvals":
                    bApprovals = bool.Parse(Request.QueryString["On"]);
                    return "ok";
                case "/stub/TokenTerminal":
                    _lstTokenTerminals.Add(Request.QueryString["TerminalNumber"]);
                    return "ok";
                case "/WebControl/RequestToken.aspx":
                    return Guid.NewGuid().ToString("N");
            }
            JsonElement Req;
            using (StreamReader Reader = new StreamReader(Request.InputStream))
            {
                Req = JsonDocument.Parse(Reader.ReadToEnd()).RootElement;
            }
            switch (Request.Url.AbsolutePath)
            {
                case "/ZCreditWS/api/Transaction/CommitFullTransaction":
                    return Commit(Req);
                case "/webcheckout/api/WebCheckout/CreateSession":
                    string sSessionId = Guid.NewGuid().ToString("N");
                    return JsonSerializer.Serialize(new { HasError = false, ReturnCode = 0, Data = new { SessionId = sSessionId, SessionUrl = sUrl + "/webcheckout/?SessionId=" + sSessionId } });
                case "/ZCreditWS/api/Token/GetTokenData":
                    string[] aCard;
                    string sToken = sField(Req, "Token") ?? "";
                    if (!_dicCards.TryGetValue(sToken, out aCard))
                    {
                        return Result(iInvalidCard, null);
                    }
                    string sMasked = new string('*', aCard[0].Length - 4) + aCard[0].Substring(aCard[0].Length - 4);
                    return JsonSerializer.Serialize(new { HasError = false, ReturnCode = 0, Token = sToken, CardNumber = sMasked, ExpDate_MMYY = aCard[1] });
            }
            return null;
        }

        private string Commit(JsonElement Req)
        {
            string sCard = sField(Req, "CardNumber") ?? "";
            string sToken = null;
            if (_dicCards.ContainsKey(sCard))
            {
                if (!_lstTokenTerminals.Contains(sField(Req, "TerminalNumber") ?? ""))
                {
                    return Result(iRefused, null);
                }
                sToken = sCard;
            }
            else if (!bLuhn(sCard))
            {
                return Result(iInvalidCard, null);
            }
            if (sField(Req, "J") == "2")
            {
                if (sToken == null)
                {
                    sToken = Guid.NewGuid().ToString("N");
                    _dicCards[sToken] = new string[] { sCard, sField(Req, "ExpDate_MMYY") };
                }
                return Result(0, sToken);
            }
            return Result(bApprovals ? 0 : iRefused, null);
        }

        private static string Result(int iReturnCode, string sToken)
        {
            return JsonSerializer.Serialize(new { HasError = iReturnCode != 0, ReturnCode = iReturnCode, Token = sToken });
        }

        private static string sField(JsonElement Req, string sName)
        {
            JsonElement Value;
            return Req.TryGetProperty(sName, out Value) && Value.ValueKind == JsonValueKind.String ? Value.GetString() : null;
        }

        private static bool bLuhn(string sCard)
        {
            if (sCard.Length < 8 || sCard.Length > 19)
            {
                return false;
            }
            int iSum = 0;
            for (int i = 0; i < sCard.Length; i++)
            {
                int iDigit = sCard[sCard.Length - 1 - i] - '0';
                if (iDigit < 0 || iDigit > 9)
                {
                    return false;
                }
                if (i % 2 == 1)
                {
                    iDigit = iDigit * 2 > 9 ? iDigit * 2 - 9 : iDigit * 2;
                }
                iSum += iDigit;
            }
            return iSum % 10 == 0;
        }
    }
}
