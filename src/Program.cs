using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using EZCommon;
using EZCommon.Cash_Interface;
using GalvaRix.Cash;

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
                    case "cash-orders":
                        CashOrders(DBInterface, dicArgs, Out);
                        break;
                    case "cash-board":
                        CashBoard(DBInterface, dicArgs, Out);
                        break;
                    case "cash-activities":
                        CashActivities(DBInterface, dicArgs, Out);
                        break;
                    case "cash-shifts":
                        CashShifts(DBInterface, dicArgs, Out);
                        break;
                    case "cash-items":
                        CashItems(DBInterface, dicArgs, Out);
                        break;
                    case "cash-joins":
                        CashJoins(DBInterface, dicArgs, Out);
                        break;
                    case "cash-translate":
                        CashTranslate(DBInterface, dicArgs, Out);
                        break;
                    case "cash-lookup":
                        CashLookup(DBInterface, dicArgs, Out);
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

        private static void WriteLines(IEnumerable lst, TextWriter Out)
        {
            if (lst == null)
            {
                Out.WriteLine("null");
                return;
            }
            foreach (object oLine in lst)
            {
                if (oLine == null)
                {
                    Out.WriteLine("null");
                    continue;
                }
                List<string> lstFields = new List<string>();
                foreach (FieldInfo Field in oLine.GetType().GetFields())
                {
                    object oValue = Field.GetValue(oLine);
                    if (oValue is DateTime)
                    {
                        DateTime dtValue = (DateTime)oValue;
                        oValue = dtValue.ToString(dtValue.TimeOfDay.Ticks == 0 ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                    }
                    lstFields.Add(Field.Name + "=" + Convert.ToString(oValue, CultureInfo.InvariantCulture));
                }
                Out.WriteLine(string.Join("\t", lstFields));
            }
        }

        private static void CashOrders(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CCash Cash = new CCash(DBInterface);
            short iItemId = iArg16(dicArgs, "iItemId");
            short iLineType = iArg16(dicArgs, "iLineType", 0);
            switch (sArg(dicArgs, "table"))
            {
                case "Orders":
                    if (dicArgs.ContainsKey("iOrderId"))
                    {
                        WriteLines(new object[] { Cash.Orders.Get(iItemId, iArg32(dicArgs, "iOrderId"), iLineType) }, Out);
                    }
                    else
                    {
                        WriteLines(Cash.Orders.Get(iItemId, dtArg(dicArgs, "dtValue")), Out);
                    }
                    break;
                case "ResLines":
                    if (dicArgs.ContainsKey("iLineId"))
                    {
                        WriteLines(new object[] { Cash.ResLines.Get(iItemId, iArg32(dicArgs, "iLineId")) }, Out);
                    }
                    else if (dicArgs.ContainsKey("iOrderId"))
                    {
                        WriteLines(Cash.ResLines.Get(iItemId, iArg32(dicArgs, "iOrderId"), iLineType), Out);
                    }
                    else
                    {
                        WriteLines(Cash.ResLines.Get(iItemId, dtArg(dicArgs, "dtStart"), dtArg(dicArgs, "dtEnd")), Out);
                    }
                    break;
                case "Adds":
                    if (dicArgs.ContainsKey("iLineId"))
                    {
                        WriteLines(new object[] { Cash.Adds.Get(iItemId, iArg32(dicArgs, "iLineId")) }, Out);
                    }
                    else if (dicArgs.ContainsKey("iOrderId"))
                    {
                        WriteLines(Cash.Adds.Get(iItemId, iArg32(dicArgs, "iOrderId"), iLineType), Out);
                    }
                    else
                    {
                        WriteLines(Cash.Adds.Get(iItemId, dtArg(dicArgs, "dtValue")), Out);
                    }
                    break;
                default:
                    throw new UsageException("table is Orders, ResLines or Adds");
            }
        }

        private static void CashBoard(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CCash Cash = new CCash(DBInterface);
            short iItemId = iArg16(dicArgs, "iItemId");
            if (dicArgs.ContainsKey("dtValue"))
            {
                WriteLines(Cash.AddsMnged.Get(iItemId, dtArg(dicArgs, "dtValue")), Out);
            }
            else
            {
                WriteLines(Cash.AddsMnged.Get(iItemId, iArg32(dicArgs, "iYear"), iArg32(dicArgs, "iMonth")), Out);
            }
        }

        private static void CashActivities(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CCash Cash = new CCash(DBInterface);
            short iItemId = iArg16(dicArgs, "iItemId");
            if (dicArgs.ContainsKey("iIndex"))
            {
                WriteLines(new object[] { Cash.Activities.Get(iItemId, iArg32(dicArgs, "iAddsLineId"), iArg16(dicArgs, "iIndex")) }, Out);
            }
            else if (dicArgs.ContainsKey("iAddsLineId"))
            {
                WriteLines(Cash.Activities.Get(iItemId, iArg32(dicArgs, "iAddsLineId")), Out);
            }
            else
            {
                WriteLines(Cash.Activities.Get(iItemId, dtArg(dicArgs, "dtDate")), Out);
            }
        }

        private static void CashShifts(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CCash Cash = new CCash(DBInterface);
            WriteLines(Cash.WorkersScheduler.Get(iArg16(dicArgs, "iItemId"), dtArg(dicArgs, "dtDate")), Out);
        }

        private static void CashItems(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CCash Cash = new CCash(DBInterface);
            short iItemId = iArg16(dicArgs, "iItemId");
            switch (sArg(dicArgs, "method", "Get"))
            {
                case "Get":
                    WriteLines(new object[] { Cash.Items.Get(iItemId) }, Out);
                    break;
                case "GetSons":
                    WriteLines(Cash.Items.GetSons(iItemId), Out);
                    break;
                case "GetMe_n_Sons":
                    WriteLines(Cash.Items.GetMe_n_Sons(iItemId), Out);
                    break;
                default:
                    throw new UsageException("method is Get, GetSons or GetMe_n_Sons");
            }
        }

        private static void CashJoins(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CCash Cash = new CCash(DBInterface);
            short iItemId = iArg16(dicArgs, "iItemId");
            if (!dicArgs.ContainsKey("eJoinType"))
            {
                throw new UsageException("missing parameter eJoinType");
            }
            eJoinType_t eJoinType = eArg(dicArgs, "eJoinType", eJoinType_t.MealExtra);
            if (dicArgs.ContainsKey("iRightId"))
            {
                WriteLines(new object[] { Cash.tblJoins.Get(iItemId, eJoinType, iArg32(dicArgs, "iLeftId"), iArg32(dicArgs, "iRightId")) }, Out);
            }
            else if (dicArgs.ContainsKey("iLeftId"))
            {
                WriteLines(Cash.tblJoins.Get(iItemId, eJoinType, iArg32(dicArgs, "iLeftId")), Out);
            }
            else
            {
                WriteLines(Cash.tblJoins.Get(iItemId, eJoinType), Out);
            }
        }

        private static void CashTranslate(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CCash Cash = new CCash(DBInterface);
            Out.WriteLine(Cash.Dictionary.Get(eArg(dicArgs, "eLang", eLang_t.Hebrew), sArg(dicArgs, "sWord")));
        }

        private static void CashLookup(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CCash Cash = new CCash(DBInterface);
            short iItemId = iArg16(dicArgs, "iItemId");
            Func<string, short> fnShort = s => short.Parse(s, CultureInfo.InvariantCulture);
            Func<string, int> fnInt = s => int.Parse(s, CultureInfo.InvariantCulture);
            switch (sArg(dicArgs, "table"))
            {
                case "Params":
                    if (sArg(dicArgs, "method", "") == "GetParam")
                    {
                        Out.WriteLine(Cash.Params.GetParam(iItemId, sArg(dicArgs, "sParam")));
                    }
                    else if (sArg(dicArgs, "method", "") == "GetdtParam")
                    {
                        Out.WriteLine(Cash.Params.GetdtParam(iItemId, sArg(dicArgs, "sParam")).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        WriteLookup(Cash.Params, iItemId, dicArgs, "sParam", s => s, Out);
                    }
                    break;
                case "Clients":
                    WriteLookup(Cash.Clients, iItemId, dicArgs, "iClientId", fnInt, Out);
                    break;
                case "ItemExtrasPriceList":
                    WriteLookup(Cash.ItemExtrasPriceList, iItemId, dicArgs, "iExtraId", fnInt, Out);
                    break;
                case "ActivitiesTypes":
                    WriteLookup(Cash.ActivitiesTypes, iItemId, dicArgs, "iActivityId", fnShort, Out);
                    break;
                case "ActvTreatTypes":
                    WriteLookup(Cash.ActvTreatTypes, iItemId, dicArgs, "iTreatId", fnInt, Out);
                    break;
                case "ServiceWorkers":
                    WriteLookup(Cash.ServiceWorkers, iItemId, dicArgs, "iWorkerId", fnShort, Out);
                    break;
                case "Users":
                    WriteLookup(Cash.Users, iItemId, dicArgs, "iUserId", fnInt, Out);
                    break;
                case "SubItems":
                    WriteLookup(Cash.SubItems, iItemId, dicArgs, "iSubItemId", fnInt, Out);
                    break;
                case "tblSIRoomsNames":
                    WriteLookup(Cash.tblSIRoomsNames, iItemId, dicArgs, "iRoomId", fnShort, Out);
                    break;
                case "ItemBranches":
                    WriteLookup(Cash.ItemBranches, iItemId, dicArgs, "iItemBranchId", fnShort, Out);
                    break;
                default:
                    throw new UsageException("table is Params, Clients, ItemExtrasPriceList, ActivitiesTypes, ActvTreatTypes, ServiceWorkers, Users, SubItems, tblSIRoomsNames or ItemBranches");
            }
        }

        private static void WriteLookup<TKey, TLine>(BCCash_KeyValueTbl<TKey, TLine> Table, short iItemId, Dictionary<string, string> dicArgs, string sKey, Func<string, TKey> fnParse, TextWriter Out)
        {
            if (dicArgs.ContainsKey(sKey))
            {
                WriteLines(new object[] { Table.Get(iItemId, Parse(sKey, dicArgs[sKey], fnParse)) }, Out);
            }
            else
            {
                WriteLines(Table.Get(iItemId), Out);
            }
        }
    }
}
