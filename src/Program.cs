using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using EZCommon;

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
                    case "income":
                        Income(DBInterface, dicArgs, Out);
                        break;
                    case "income-groupby":
                        IncomeGroupBy(DBInterface, dicArgs, Out);
                        break;
                    case "income-compare":
                        IncomeCompare(DBInterface, dicArgs, Out);
                        break;
                    case "income-xml":
                        IncomeXml(DBInterface, dicArgs, Out);
                        break;
                    case "extra":
                        Extra(DBInterface, dicArgs, Out);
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

        private static DataSet IncomeDetails(CStat2 Stat, Dictionary<string, string> dicArgs, DateTime dtStart, DateTime dtEnd)
        {
            eFillSource_t eFillSource = eArg(dicArgs, "eFillSource", eFillSource_t.UserRequest);
            short iItemId = iArg16(dicArgs, "iItemId");
            short iItemBranchId = iArg16(dicArgs, "iItemBranchId", 0);
            string sRptName = sArg(dicArgs, "sRptName", "income");
            cStat2_ReportType_e eReportType = eArg(dicArgs, "eReportType", cStat2_ReportType_e.NightsInRange);
            if (dicArgs.ContainsKey("dtTimePoint"))
            {
                return Stat.dsIncomeDetails_WithTimePoint(eFillSource, iItemId, iItemBranchId, sRptName, dtStart, dtEnd, dtArg(dicArgs, "dtTimePoint"), eReportType);
            }
            return Stat.dsIncomeDetails(eFillSource, iItemId, iItemBranchId, sRptName, dtStart, dtEnd, new DateTime(2001, 1, 1), eReportType,
                bArg(dicArgs, "bRptPropOwner", false), bArg(dicArgs, "bIgnoreProfitCenters", false), bArg(dicArgs, "bIncludeCancelaed", false),
                bArg(dicArgs, "bByPackages", false), dicArgs.ContainsKey("iOrderId") ? iArg32(dicArgs, "iOrderId") : 0,
                iArg16(dicArgs, "iExtraId", 0), iArg16(dicArgs, "iAgentId", 0));
        }

        private static void Income(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CStat2 Stat = new CStat2(DBInterface, eArg(dicArgs, "eLang", eLang_t.Hebrew));
            DataSet ds = IncomeDetails(Stat, dicArgs, dtArg(dicArgs, "dtStart"), dtArg(dicArgs, "dtEnd"));
            WriteTable(ds == null ? null : ds.Tables[0], Out);
        }

        private static void IncomeGroupBy(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CStat2 Stat = new CStat2(DBInterface, eArg(dicArgs, "eLang", eLang_t.Hebrew));
            CItem Item = new CItem(DBInterface);
            Item.iItemId = iArg16(dicArgs, "iItemId");
            CStat2.cStat2_EntityType_e eByWhat = eArg(dicArgs, "eByWhat", CStat2.cStat2_EntityType_e.ByItem);
            DataSet ds = IncomeDetails(Stat, dicArgs, dtArg(dicArgs, "dtStart"), dtArg(dicArgs, "dtEnd"));
            WriteTable(Stat.dsIncome_GroupBy(Item, Item.bHeadOffice, Item.iItemId, ds.Tables[0].DefaultView, eByWhat, iArg16(dicArgs, "iTopLevelDeptId", -1)).Tables[0], Out);
        }

        private static void IncomeCompare(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            eLang_t eLang = eArg(dicArgs, "eLang", eLang_t.Hebrew);
            CStat2 Stat = new CStat2(DBInterface, eLang);
            CStat2 StatPrev = new CStat2(DBInterface, eLang);
            CItem Item = new CItem(DBInterface);
            Item.iItemId = iArg16(dicArgs, "iItemId");
            CStat2.cStat2_EntityType_e eByWhat = eArg(dicArgs, "eByWhat", CStat2.cStat2_EntityType_e.ByItem);
            DataSet dsRpt = Stat.dsIncome_GroupBy(Item, Item.bHeadOffice, Item.iItemId,
                IncomeDetails(Stat, dicArgs, dtArg(dicArgs, "dtStart"), dtArg(dicArgs, "dtEnd")).Tables[0].DefaultView, eByWhat);
            DataSet dsRpt_prev = StatPrev.dsIncome_GroupBy(Item, Item.bHeadOffice, Item.iItemId,
                IncomeDetails(StatPrev, dicArgs, dtArg(dicArgs, "dtPrevStart"), dtArg(dicArgs, "dtPrevEnd")).Tables[0].DefaultView, eByWhat);
            WriteTable(Stat.dsMergeForComparingPeriods(dsRpt, dsRpt_prev, eByWhat).Tables[0], Out);
        }

        private static void IncomeXml(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CStat2 Stat = new CStat2(DBInterface, eArg(dicArgs, "eLang", eLang_t.Hebrew));
            CItem Item = new CItem(DBInterface);
            Item.iItemId = iArg16(dicArgs, "iItemId");
            Out.WriteLine(Stat.xmlIncome_Detailed(Item, Item.bHeadOffice, Item.iItemId, sArg(dicArgs, "sRptName", "income"),
                dtArg(dicArgs, "dtStart"), dtArg(dicArgs, "dtEnd"), eArg(dicArgs, "eByWhat", CStat2.cStat2_EntityType_e.ByItem)));
        }

        private static void Extra(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CExtra oExtra = new CExtra(DBInterface);
            short iItemId = iArg16(dicArgs, "iItemId");
            short iExtraId = iArg16(dicArgs, "iExtraId", 0);
            if (iExtraId > 0)
            {
                oExtra.Fill(iItemId, iExtraId);
            }
            switch (sArg(dicArgs, "method"))
            {
                case "Fill":
                    foreach (System.Reflection.FieldInfo Field in typeof(BCExtra).GetFields())
                    {
                        if (Field.FieldType.IsValueType || Field.FieldType == typeof(string))
                        {
                            Out.WriteLine(Field.Name + "=" + Convert.ToString(Field.GetValue(oExtra), CultureInfo.InvariantCulture));
                        }
                    }
                    break;
                case "InsUpd":
                    oExtra.iItemId = iItemId;
                    oExtra.iExtraId = iExtraId;
                    oExtra.sDesc = sArg(dicArgs, "sDesc", oExtra.sDesc);
                    oExtra.eExtraType = (eExtraType_t)iArg16(dicArgs, "iExtraType", (short)oExtra.eExtraType);
                    oExtra.eDebitType = eArg(dicArgs, "eDebitType", oExtra.eDebitType);
                    oExtra.cPrice = Parse("cPrice", sArg(dicArgs, "cPrice", oExtra.cPrice.ToString(CultureInfo.InvariantCulture)), s => decimal.Parse(s, CultureInfo.InvariantCulture));
                    oExtra.cChildPrice = Parse("cChildPrice", sArg(dicArgs, "cChildPrice", oExtra.cChildPrice.ToString(CultureInfo.InvariantCulture)), s => decimal.Parse(s, CultureInfo.InvariantCulture));
                    oExtra.iSubDeptId = iArg16(dicArgs, "iSubDeptId", oExtra.iSubDeptId);
                    oExtra.bTuristNoVat = bArg(dicArgs, "bTuristNoVat", oExtra.bTuristNoVat);
                    Out.WriteLine(oExtra.InsUpd());
                    break;
                case "Delete":
                    Out.WriteLine(oExtra.Delete());
                    break;
                default:
                    throw new UsageException("method is Fill, InsUpd or Delete");
            }
        }
    }
}
