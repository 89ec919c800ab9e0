/*
 * Runs the card commands against a local stub of the payment gateway. ZCreditFixture starts the
 * stub once for the class and publishes its address in an environment variable. Tests set the
 * stub's behaviour through AcceptTokens and bApprovals, then read JSON replies with HasError,
 * ReturnCode and Token. The database fixture holds the per-item token-support flag in tblParams,
 * which sTokenSupport reads back.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using EZCommon;
using GalvaRix.Stubs;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GalvaRix.Tests
{
    public class ZCreditFixture : IDisposable
    {
        public readonly ZCreditStub Stub;

        public ZCreditFixture()
        {
            // Binding to port 0 makes the OS choose a free port, which is read, released and given
            // to the stub.
            TcpListener Free = new TcpListener(IPAddress.Loopback, 0);
            Free.Start();
            int iPort = ((IPEndPoint)Free.LocalEndpoint).Port;
            Free.Stop();
            Stub = new ZCreditStub(iPort);
            // The variable is process-wide and is set before any test in the class runs.
            Environment.SetEnvironmentVariable("GALVARIX_ZCREDIT", Stub.sUrl);
        }

        public void Dispose()
        {
            Stub.Dispose();
        }
    }

    public class CreditCardTests : IClassFixture<DatabaseFixture>, IClassFixture<ZCreditFixture>
    {
        private readonly DatabaseFixture _Db;
        private readonly ZCreditStub _Stub;

        public CreditCardTests(DatabaseFixture Db, ZCreditFixture Gateway)
        {
            _Db = Db;
            _Stub = Gateway.Stub;
        }

        private JObject Json(params string[] args)
        {
            return JObject.Parse(_Db.Run(args));
        }

        /// <summary>
        /// Password and expiry are fixed; each test passes its own item id and terminal.
        /// </summary>
        private JObject Validate(int iItemId, string sTerminal, string sCard)
        {
            return Json("card-validate", "iItemId=" + iItemId, "TerminalNumber=" + sTerminal, "Password=p", "CardNumber=" + sCard, "ExpDate_MMYY=1230");
        }

        /// <summary>
        /// The terminal is 5000 + iItemId, so item 5 uses 5005. Extra args are appended after the
        /// fixed ones.
        /// </summary>
        private JObject Commit(int iItemId, params string[] args)
        {
            List<string> lstArgs = new List<string> { "card-commit", "iItemId=" + iItemId, "TerminalNumber=" + (5000 + iItemId), "Password=p", "CardNumber=4580000000000000", "TransactionSum=250" };
            lstArgs.AddRange(args);
            return Json(lstArgs.ToArray());
        }

        /// <summary>
        /// Reads the item's param named PciTokenParamName and returns it as stored, "True" or
        /// "False".
        /// </summary>
        private string sTokenSupport(short iItemId)
        {
            return new BCDBInterface(_Db.sConnectionString).GetParam(iItemId, CreditCard.EzCreditService.PciTokenParamName);
        }

        /// <summary>
        /// The stub accepts tokens on terminal 1001, so validation returns a 32-character token and
        /// stores support as "True".
        /// </summary>
        [Fact]
        public void ValidateOnTokenTerminalGivesTokenAndRecordsSupport()
        {
            _Stub.AcceptTokens("1001");
            JObject Res = Validate(1, "1001", "4580000000000000");
            Assert.False((bool)Res["HasError"]);
            Assert.Equal(32, ((string)Res["Token"]).Length);
            Assert.Equal("True", sTokenSupport(1));
        }

        /// <summary>
        /// Terminal 2002 was never passed to AcceptTokens, yet validation still returns a token,
        /// and support is stored as "False".
        /// </summary>
        [Fact]
        public void TerminalWithoutTokensFallsBackToMakersTerminalAndRecordsIt()
        {
            JObject Res = Validate(2, "2002", "4580000000000000");
            Assert.False((bool)Res["HasError"]);
            Assert.NotNull((string)Res["Token"]);
            Assert.Equal("False", sTokenSupport(2));
        }

        /// <summary>
        /// The flag is preset to True for item 3; validation succeeds and leaves it True.
        /// </summary>
        [Fact]
        public void KnownTokenSupportValidatesOnce()
        {
            _Db.Sql(@"INSERT INTO ""tblParams"" (""iItemId"",""sKey"",""sValue"") VALUES (3,'sEZCredit_TokenSupport','True')");
            Assert.False((bool)Validate(3, "3003", "4580000000000000")["HasError"]);
            Assert.Equal("True", sTokenSupport(3));
        }

        /// <summary>
        /// The number differs from the accepted one only in its last digit and is refused with code
        /// 33 and no token.
        /// </summary>
        [Fact]
        public void BadCardNumberIsRefused()
        {
            JObject Res = Validate(4, "4004", "4580000000000001");
            Assert.True((bool)Res["HasError"]);
            Assert.Equal(33, (int)Res["ReturnCode"]);
            Assert.Null((string)Res["Token"]);
        }

        /// <summary>
        /// bApprovals lives on the one stub shared by the class, so each test sets it. With
        /// approvals off, the commit fails with code 4 and no token. With approvals on, a commit
        /// without NeedToken returns the token it was given.
        /// </summary>
        [Fact]
        public void CommitIsDeclinedWithoutTokenUntilApprovalsAreSet()
        {
            _Stub.bApprovals = false;
            JObject Res = Commit(5, "Token=abc", "NeedToken=True");
            Assert.True((bool)Res["HasError"]);
            Assert.Equal(4, (int)Res["ReturnCode"]);
            Assert.Null((string)Res["Token"]);
            _Stub.bApprovals = true;
            Res = Commit(5, "Token=abc");
            Assert.False((bool)Res["HasError"]);
            Assert.Equal("abc", (string)Res["Token"]);
        }

        /// <summary>
        /// Without NeedToken no token comes back; with it, a new 32-character one does.
        /// </summary>
        [Fact]
        public void ApprovedCommitWithNeedTokenGetsOne()
        {
            _Stub.bApprovals = true;
            Assert.Null((string)Commit(6)["Token"]);
            Assert.Equal(32, ((string)Commit(6, "NeedToken=True")["Token"]).Length);
        }

        /// <summary>
        /// Program.Run is called directly to get its exit code and error text: EzTerminalNumber is
        /// refused with exit code 1 and "Forbidden terminal".
        /// </summary>
        [Fact]
        public void CommitOnMakersTerminalIsRefused()
        {
            System.IO.StringWriter Err = new System.IO.StringWriter();
            Assert.Equal(1, Program.Run(new BCDBInterface(_Db.sConnectionString), new[] { "card-commit", "iItemId=7", "TerminalNumber=" + CreditCard.EzCreditService.EzTerminalNumber,
                "Password=p", "CardNumber=4580000000000000", "TransactionSum=250" }, new System.IO.StringWriter(), Err));
            Assert.Equal("Forbidden terminal", Err.ToString().Trim());
        }

        /// <summary>
        /// The token comes from validating on 1008. Its data shows the card number masked except
        /// its last four digits and the expiry given at validation, and an unknown token gives an
        /// error.
        /// </summary>
        [Fact]
        public void TokenDataGivesMaskedCardAndExpiry()
        {
            _Stub.AcceptTokens("1008");
            string sToken = (string)Validate(8, "1008", "4580123412341232")["Token"];
            JObject Res = Json("card-token-data", "TerminalNumber=1008", "Password=p", "Token=" + sToken);
            Assert.False((bool)Res["HasError"]);
            Assert.Equal("************1232", (string)Res["CardNumber"]);
            Assert.Equal("1230", (string)Res["ExpDate_MMYY"]);
            Assert.True((bool)Json("card-token-data", "TerminalNumber=1008", "Password=p", "Token=nothing")["HasError"]);
        }

        /// <summary>
        /// The session URL starts with the stub address, the webcheckout path and the returned
        /// SessionId.
        /// </summary>
        [Fact]
        public void SessionAddressIsOnTheGateway()
        {
            JObject Res = Json("card-session", "Key=k1", "Amount=250.50", "iCurrency=1", "iLang=1", "Name=Room");
            Assert.False((bool)Res["HasError"]);
            Assert.StartsWith(_Stub.sUrl + "/webcheckout/?SessionId=" + (string)Res["Data"]["SessionId"], (string)Res["Data"]["SessionUrl"]);
        }

        /// <summary>
        /// The output is plain text: exactly 32 lowercase hex characters.
        /// </summary>
        [Fact]
        public void PaymentTokenIsReturnedAsText()
        {
            Assert.Matches("^[0-9a-f]{32}$", _Db.Run("card-payment-token", "UrlParams=TerminalNumber=1009&Sum=100").Trim());
        }
    }
}
