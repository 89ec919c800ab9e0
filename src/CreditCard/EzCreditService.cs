/*
 * Chooses which terminal credentials a card request goes out with, based on whether the current
 * user has been found to support card tokens. ValidateCreditCard probes that support and records
 * the result in User.CreditTokeSupport. CommitFullTransaction then reads that flag to choose
 * between a plain pass-through and a commit followed by a token lookup on the service's own
 * terminal. Each gateway call uses a fresh CreditCard, and ValidateCreditCard changes the caller's
 * request object along the way.
 */
using EzApi.Iface;
using EzModel.Data.Types;
using System;

namespace GalvaRix.CreditCard
{
    public class EzCreditService
    {
        public static string PciTokenParamName = "sEZCredit_TokenSupport";

        private static string _EzTerminalNumber = "<TERMINAL_NUMBER>";
        private static string _EzTerminalPass = "<TERMINAL_PASSWORD>";

        /// <summary>
        /// Must be set before ValidateCreditCard or CommitFullTransaction runs, since both read its
        /// flags.
        /// </summary>
        public IEzCreditServiceUser User { get; set; }

        public ZCreditCommitFullTransactionResponse ValidateCreditCard(ZCreditCommitFullTransactionRequest Req)
        {
            if (User.CreditTokeSupport)
            {
                return new CreditCard().ValidateCard(Req);
            }

            // Probe: validate the card as sent, and on success validate again with the returned
            // token in place of the card number. Only when both calls succeed is the user marked
            // token-capable, and the second response is returned.
            var Res = new EzCreditServiceResponse(new CreditCard().ValidateCard(Req));
            // Keeps the original number so it can be put back after the probe overwrites it with
            // the token.
            string CardNumber = string.Copy(Req.CardNumber);
            if (Res.Ok)
            {
                Req.CardNumber = Res.Res.Token;
                Res = new EzCreditServiceResponse(new CreditCard().ValidateCard(Req));
                if (Res.Ok)
                {
                    User.CreditTokeSupport = true;
                    return Res.Res;
                }
            }

            // Fallback after either probe step fails: the original number is restored, token
            // support is recorded as false, and the card is checked once more on the service's own
            // terminal. The caller's request ends up carrying those credentials.
            Req.CardNumber = CardNumber;
            User.CreditTokeSupport = false;
            Req.TerminalNumber = EzTerminalNumber;
            Req.Password = EzTerminalPass;
            return new CreditCard().ValidateCard(Req);
        }

        public ZCreditCommitFullTransactionResponse CommitFullTransaction(ZCreditCommitFullTransactionRequest Req, string Token)
        {
            // A request already carrying the service's own terminal number is refused with a plain
            // Exception, so no commit goes out on that terminal.
            if (Req.TerminalNumber == EzTerminalNumber)
            {
                throw new Exception("Forbidden terminal");
            }

            if (User.CreditTokeSupport)
            {
                return new CreditCard().CommitFullTransaction(Req);
            }

            string CardNumber = string.Copy(Req.CardNumber);
            var Res = new CreditCard().CommitFullTransaction(Req);
            if (!Res.HasError)
            {
                // A token is fetched only when the user needs one and none was passed in. The
                // lookup runs a card check on the service terminal with the number captured before
                // the commit; a failed lookup leaves Res.Token as the gateway returned it.
                // Otherwise the passed Token, possibly null, is copied onto the response.
                if (User.NeedToken && string.IsNullOrEmpty(Token))
                {
                    var TokenRes = new CreditCard().ValidateCard(new ZCreditCommitFullTransactionRequest()
                    {
                        TerminalNumber = EzTerminalNumber,
                        Password = EzTerminalPass,
                        CardNumber = CardNumber,
                        Track2 = Req.Track2,
                        ExpDate_MMYY = Req.ExpDate_MMYY,
                        HolderID = Req.HolderID,
                        CVV = Req.CVV
                    });
                    if (!TokenRes.HasError)
                    {
                        Res.Token = TokenRes.Token;
                    }
                }
                else
                {
                    Res.Token = Token;
                }
            }
            return Res;
        }

        public ZCreditTokenDataResponse RequestTokenData(ZCreditTokenDataRequest Req, TimeSpan Timeout)
        {
            return new CreditCard().RequestTokenData(Req, Timeout);
        }

        public static string EzTerminalNumber { get => _EzTerminalNumber; }
        public static string EzTerminalPass { get => _EzTerminalPass; }
    }

    /// <summary>
    /// Thin view over a commit response: Ok is true exactly when HasError is false, and Error
    /// converts ReturnCode to an int.
    /// </summary>
    public class EzCreditServiceResponse 
    {
        private readonly ZCreditCommitFullTransactionResponse _Res;

        public EzCreditServiceResponse(ZCreditCommitFullTransactionResponse Res)
        {
            _Res = Res;
        }
        public int Error
        {
            get
            {
                return Convert.ToInt32(_Res.ReturnCode);
            }
        }

        public bool Ok
        {
            get
            {
                return !_Res.HasError;
            }
        }

        public ZCreditCommitFullTransactionResponse Res
        {
            get
            {
                return _Res;
            }
        }
    }
}
