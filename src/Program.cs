using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using EZCommon;
using EzModel.Data.Types;

namespace GalvaRix
{
    public class Program
    {
        public const string sDefaultConnectionString = "Host=localhost;Port=5433;Username=postgres;Database=galvarix";

        private class UsageException : Exception
        {
            public UsageException(string sMessage) : base(sMessage) { }
        }

        public static int Main(string[] args)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            string sConnectionString = Environment.GetEnvironmentVariable("GALVARIX_DB");
            if (string.IsNullOrEmpty(sConnectionString))
            {
                sConnectionString = sDefaultConnectionString;
            }
            return Run(new BCDBInterface(sConnectionString), args, Console.Out, Console.Error);
        }

        public static int Run(BCDBInterface DBInterface, string[] args, TextWriter Out, TextWriter Err)
        {
            try
            {
                if (args.Length == 0)
                {
                    throw new UsageException("a command is needed");
                }
                Dictionary<string, string> dicArgs = ParseArgs(args);
                switch (args[0])
                {
                    case "occupancy":
                        Occupancy(DBInterface, dicArgs, Out);
                        break;
                    case "digits":
                        Digits(dicArgs, Out);
                        break;
                    case "card-validate":
                        CardValidate(DBInterface, dicArgs, Out);
                        break;
                    case "card-commit":
                        CardCommit(DBInterface, dicArgs, Out);
                        break;
                    case "card-session":
                        CardSession(dicArgs, Out);
                        break;
                    case "card-payment-token":
                        CardPaymentToken(dicArgs, Out);
                        break;
                    case "card-token-data":
                        CardTokenData(dicArgs, Out);
                        break;
                    default:
                        throw new UsageException("unknown command " + args[0]);
                }
                return 0;
            }
            catch (UsageException ex)
            {
                Err.WriteLine("usage: GalvaRix <command> [name=value ...]: " + ex.Message);
                return 2;
            }
        }

        private static Dictionary<string, string> ParseArgs(string[] args)
        {
            Dictionary<string, string> dicArgs = new Dictionary<string, string>();
            for (int i = 1; i < args.Length; i++)
            {
                int iPos = args[i].IndexOf('=');
                if (iPos <= 0)
                {
                    throw new UsageException("parameters are name=value, not " + args[i]);
                }
                dicArgs[args[i].Substring(0, iPos)] = args[i].Substring(iPos + 1);
            }
            return dicArgs;
        }

        private static string sArg(Dictionary<string, string> dicArgs, string sName)
        {
            string sValue;
            if (!dicArgs.TryGetValue(sName, out sValue))
            {
                throw new UsageException("missing parameter " + sName);
            }
            return sValue;
        }

        private static string sArg(Dictionary<string, string> dicArgs, string sName, string sDefault)
        {
            return dicArgs.ContainsKey(sName) ? dicArgs[sName] : sDefault;
        }

        private static T Parse<T>(string sName, string sValue, Func<string, T> fnParse)
        {
            try
            {
                return fnParse(sValue);
            }
            catch (Exception)
            {
                throw new UsageException("malformed parameter " + sName + "=" + sValue);
            }
        }

        private static short iArg16(Dictionary<string, string> dicArgs, string sName)
        {
            return Parse(sName, sArg(dicArgs, sName), s => short.Parse(s, CultureInfo.InvariantCulture));
        }

        private static short iArg16(Dictionary<string, string> dicArgs, string sName, short iDefault)
        {
            return dicArgs.ContainsKey(sName) ? iArg16(dicArgs, sName) : iDefault;
        }

        private static int iArg32(Dictionary<string, string> dicArgs, string sName)
        {
            return Parse(sName, sArg(dicArgs, sName), s => int.Parse(s, CultureInfo.InvariantCulture));
        }

        private static bool bArg(Dictionary<string, string> dicArgs, string sName, bool bDefault)
        {
            return dicArgs.ContainsKey(sName) ? Parse(sName, dicArgs[sName], s => bool.Parse(s)) : bDefault;
        }

        private static DateTime dtArg(Dictionary<string, string> dicArgs, string sName)
        {
            return Parse(sName, sArg(dicArgs, sName), s => DateTime.ParseExact(s, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        }

        private static T eArg<T>(Dictionary<string, string> dicArgs, string sName, T eDefault) where T : struct
        {
            T eValue;
            if (!dicArgs.ContainsKey(sName))
            {
                return eDefault;
            }
            if (!Enum.TryParse(dicArgs[sName], false, out eValue) || !Enum.IsDefined(typeof(T), eValue))
            {
                throw new UsageException("malformed parameter " + sName + "=" + dicArgs[sName]);
            }
            return eValue;
        }

        private static void WriteTable(DataTable dtbl, TextWriter Out)
        {
            if (dtbl == null)
            {
                Out.WriteLine("null");
                return;
            }
            dtbl.WriteXml(Out);
            Out.WriteLine();
        }

        private static void Occupancy(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            eLang_t eLang = eArg(dicArgs, "eLang", eLang_t.Hebrew);
            string sReportName = sArg(dicArgs, "sReportName", "occupancy");
            short iItemId = iArg16(dicArgs, "iItemId");
            short iItemBranchId = iArg16(dicArgs, "iItemBranchId", 0);
            string sReport = sArg(dicArgs, "report");
            COccRpts Rpt;
            if (dicArgs.ContainsKey("iYear") || dicArgs.ContainsKey("iMonth"))
            {
                Rpt = new COccRpts(DBInterface, eLang, sReportName, iItemId, iItemBranchId, iArg32(dicArgs, "iYear"), iArg32(dicArgs, "iMonth"));
            }
            else if (dicArgs.ContainsKey("dtReportEndDate"))
            {
                Rpt = new COccRpts(DBInterface, eLang, sReportName, iItemId, iItemBranchId, dtArg(dicArgs, "dtReportStartDate"), dtArg(dicArgs, "dtReportEndDate"));
            }
            else
            {
                Rpt = new COccRpts(DBInterface, eLang, sReportName, iItemId, iItemBranchId, dtArg(dicArgs, "dtReportStartDate"));
            }
            bool bGroupByMonth = bArg(dicArgs, "bGroupByMonth", false);
            switch (sReport)
            {
                case "GetXml_ByRoomType":
                    Rpt.Fill(bGroupByMonth);
                    Out.WriteLine(Rpt.GetXml_ByRoomType(bGroupByMonth));
                    break;
                case "GetXml_ByMonth":
                    Rpt.Fill(true);
                    Out.WriteLine(Rpt.GetXml_ByMonth());
                    break;
                case "GetXmlDaily":
                    Rpt.Fill(true);
                    Out.WriteLine(Rpt.GetXmlDaily(iArg32(dicArgs, "iYear"), iArg32(dicArgs, "iMonth")));
                    break;
                case "GetXml_WeekDays":
                    Rpt.Fill(bGroupByMonth);
                    Out.WriteLine(Rpt.GetXml_WeekDays());
                    break;
                case "dtbl_FillReservationsByMonth":
                    WriteTable(Rpt.dtbl_FillReservationsByMonth(), Out);
                    break;
                default:
                    throw new UsageException("report is GetXml_ByRoomType, GetXml_ByMonth, GetXmlDaily, GetXml_WeekDays or dtbl_FillReservationsByMonth");
            }
        }

        private static void Digits(Dictionary<string, string> dicArgs, TextWriter Out)
        {
            EzEncryptor Encryptor = new EzEncryptor();
            int Salt = iArg32(dicArgs, "Salt");
            switch (sArg(dicArgs, "method"))
            {
                case "EncryptDigits":
                    Out.WriteLine(Encryptor.EncryptDigits(sArg(dicArgs, "Text"), Salt));
                    break;
                case "DecryptDigits":
                    Out.WriteLine(Encryptor.DecryptDigits(sArg(dicArgs, "Code"), Salt));
                    break;
                case "SoftlyEncryptDigits":
                    Out.WriteLine(Encryptor.SoftlyEncryptDigits(sArg(dicArgs, "Text"), Salt));
                    break;
                case "SoftlyDecryptDigits":
                    Out.WriteLine(Encryptor.SoftlyDecryptDigits(sArg(dicArgs, "Code"), Salt));
                    break;
                default:
                    throw new UsageException("method is EncryptDigits, DecryptDigits, SoftlyEncryptDigits or SoftlyDecryptDigits");
            }
        }

        private static ZCreditCommitFullTransactionRequest CardRequest(Dictionary<string, string> dicArgs)
        {
            ZCreditCommitFullTransactionRequest Req = new ZCreditCommitFullTransactionRequest();
            Req.TerminalNumber = sArg(dicArgs, "TerminalNumber");
            Req.Password = sArg(dicArgs, "Password");
            Req.CardNumber = sArg(dicArgs, "CardNumber");
            Req.ExpDate_MMYY = sArg(dicArgs, "ExpDate_MMYY", null);
            Req.CVV = sArg(dicArgs, "CVV", null);
            Req.HolderID = sArg(dicArgs, "HolderID", null);
            Req.Track2 = sArg(dicArgs, "Track2", null);
            return Req;
        }

        private static void CardValidate(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CreditCard.EzCreditService Service = new CreditCard.EzCreditService();
            Service.User = new CreditCard.CEzCreditServiceUser(DBInterface, iArg16(dicArgs, "iItemId"), false);
            Out.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(Service.ValidateCreditCard(CardRequest(dicArgs))));
        }

        private static void CardCommit(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CreditCard.EzCreditService Service = new CreditCard.EzCreditService();
            Service.User = new CreditCard.CEzCreditServiceUser(DBInterface, iArg16(dicArgs, "iItemId"), bArg(dicArgs, "NeedToken", false));
            ZCreditCommitFullTransactionRequest Req = CardRequest(dicArgs);
            Req.J = sArg(dicArgs, "J", null);
            Req.TransactionSum = sArg(dicArgs, "TransactionSum");
            Out.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(Service.CommitFullTransaction(Req, sArg(dicArgs, "Token", null))));
        }

        private static void CardSession(Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CreditCard.CreditCard Credit = new CreditCard.CreditCard();
            ZCreditCartItem Item = new ZCreditCartItem();
            Item.Name = sArg(dicArgs, "Name", "");
            Item.Amount = Parse("Amount", sArg(dicArgs, "Amount"), s => decimal.Parse(s, CultureInfo.InvariantCulture));
            Item.Currency = Credit.ToCurrency(iArg16(dicArgs, "iCurrency", 0));
            Item.Quantity = 1;
            ZCreditCreateSessionRequest Req = new ZCreditCreateSessionRequest();
            Req.Key = sArg(dicArgs, "Key");
            Req.Local = Credit.ToLang(iArg16(dicArgs, "iLang", 0));
            Req.UniqueId = sArg(dicArgs, "UniqueId", null);
            Req.SuccessUrl = sArg(dicArgs, "SuccessUrl", null);
            Req.CartItems = new List<ZCreditCartItem> { Item };
            Out.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(Credit.GetPaymentSessionUrl(Req)));
        }

        private static void CardPaymentToken(Dictionary<string, string> dicArgs, TextWriter Out)
        {
            Out.WriteLine(new CreditCard.CreditCard().RequestPaymentToken(sArg(dicArgs, "UrlParams")));
        }

        private static void CardTokenData(Dictionary<string, string> dicArgs, TextWriter Out)
        {
            ZCreditTokenDataRequest Req = new ZCreditTokenDataRequest();
            Req.TerminalNumber = sArg(dicArgs, "TerminalNumber");
            Req.Password = sArg(dicArgs, "Password");
            Req.Token = sArg(dicArgs, "Token");
            TimeSpan Timeout = TimeSpan.FromSeconds(iArg16(dicArgs, "iTimeoutSeconds", 30));
            Out.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(new CreditCard.EzCreditService().RequestTokenData(Req, Timeout)));
        }
    }
}
