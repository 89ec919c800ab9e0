/*
 * Contract for five payment operations that take and return types from EzModel.Data.Types, except
 * RequestPaymentToken, which takes and returns plain strings; only RequestTokenData accepts a
 * TimeSpan timeout.
 */
using System;
using EzModel.Data.Types;

namespace EzApi.Iface
{
    public interface IEzCredit
    {
        ZCreditCommitFullTransactionResponse ValidateCard(ZCreditCommitFullTransactionRequest Req);
        ZCreditCommitFullTransactionResponse CommitFullTransaction(ZCreditCommitFullTransactionRequest Req);
        ZCreditCreateSessionResponse GetPaymentSessionUrl(ZCreditCreateSessionRequest Req);
        string RequestPaymentToken(string UrlParams);
        ZCreditTokenDataResponse RequestTokenData(ZCreditTokenDataRequest Request, TimeSpan Timeout);
    }
}
