/*
 * Command-line front end that runs one back-office operation per call against the database reached
 * through BCDBInterface. Main picks the connection string and hands control to Run. Run turns
 * every argument after the command name into a name-to-value dictionary and dispatches on the
 * command to one static handler. Handlers read their parameters through the shared sArg, iArg16,
 * iArg32, bArg, dtArg and eArg helpers, which throw UsageException for missing or malformed
 * values. They then call library classes and print the results as XML tables, JSON or
 * tab-separated lines. Run maps normal completion to exit code 0, usage errors to 2 and any other
 * exception to 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using EZCommon;
using EZCommon.Cash_Interface;
using GalvaRix.Cash;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using EzModel.Data.Types;

namespace GalvaRix
{
    public class Program
    {
        /// <summary>
        /// Used by Main only when the GALVARIX_DB environment variable is unset or empty.
        /// </summary>
        public const string sDefaultConnectionString = "Host=localhost;Port=5433;Username=postgres;Database=galvarix";
        /// <summary>
        /// Shared by Occupancy for both of its failure signals, a false return from Rpt.Fill and a
        /// null table from dtbl_FillReservationsByMonth, so both print the same text and end with
        /// exit code 1.
        /// </summary>
        private const string sOccupancyFillError = "the occupancy data could not be read";

        /// <summary>
        /// Marks errors in the command line itself. Run catches it before the general handler so
        /// these errors get the usage prefix and exit code 2 instead of 1.
        /// </summary>
        private class UsageException : Exception
        {
            public UsageException(string sMessage) : base(sMessage) { }
        }

        /// <summary>
        /// Entry point; its return value becomes the process exit code, so the 0, 1 or 2 from Run
        /// reaches the shell unchanged.
        /// </summary>
        public static int Main(string[] args)
        {
            // Makes the extra code-page encodings available to Encoding.GetEncoding; Export later
            // asks for DOS-862 by name, and that lookup needs this provider on .NET Core and
            // later.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // The variable overrides the built-in string. Because IsNullOrEmpty is used, setting
            // it to an empty value falls back to the default rather than opening an empty
            // connection string.
            string sConnectionString = Environment.GetEnvironmentVariable("GALVARIX_DB");
            if (string.IsNullOrEmpty(sConnectionString))
            {
                sConnectionString = sDefaultConnectionString;
            }
            // The console writers are passed in rather than used directly, so Run writes results
            // only to Out and messages only to Err.
            return Run(new BCDBInterface(sConnectionString), args, Console.Out, Console.Error);
        }

        /// <summary>
        /// Dispatches one command and converts every outcome into an exit code. Example: "occupancy
        /// iItemId=3 report=GetXml_ByMonth dtReportStartDate=..." parses the three pairs, runs
        /// Occupancy and returns 0. "occupancy report=x" returns 2 because iItemId is missing. A
        /// database error thrown inside a handler returns 1.
        /// </summary>
        public static int Run(BCDBInterface DBInterface, string[] args, TextWriter Out, TextWriter Err)
        {
            try
            {
                // Checked before ParseArgs and before args[0] is read; with no arguments the
                // switch would index past the end of the array.
                if (args.Length == 0)
                {
                    throw new UsageException("a command is needed");
                }
                // Parameters are parsed before the command is looked up, so a stray word without
                // '=' is reported as a parameter error even when the command name is also unknown.
                Dictionary<string, string> dicArgs = ParseArgs(args);
                // Command names are compared exactly and case-sensitively. Several differ from
                // their handler names: dining-room runs DinningRoom and room-status runs
                // SetRoomStatus.
                switch (args[0])
                {
                    case "occupancy":
                        Occupancy(DBInterface, dicArgs, Out);
                        break;
                    case "digits":
                        Digits(dicArgs, Out);
                        break;
                    case "activity-vacancy":
                        ActivityVacancy(DBInterface, dicArgs, Out);
                        break;
                    case "activity-book":
                        ActivityBook(DBInterface, dicArgs, Out);
                        break;
                    case "activity-worker":
                        ActivityWorker(DBInterface, dicArgs, Out);
                        break;
                    case "activity-room-status":
                        ActivityRoomStatus(DBInterface, dicArgs, Out);
                        break;
                    case "activity-groupby":
                        ActivityGroupBy(DBInterface, dicArgs, Out);
                        break;
                    case "cleanings":
                        CleaningsBoard(DBInterface, dicArgs, Out);
                        break;
                    case "cleanings-report":
                        CleaningsReport(DBInterface, dicArgs, Out);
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
                    case "dining-room":
                        DinningRoom(DBInterface, dicArgs, Out);
                        break;
                    case "dining-room-meals":
                        DinningRoomMeals(DBInterface, dicArgs, Out);
                        break;
                    case "meal-codes":
                        MealCodes(DBInterface, dicArgs, Out);
                        break;
                    case "special-boards":
                        SpecialBoards(DBInterface, dicArgs, Out);
                        break;
                    case "remark":
                        Remark(DBInterface, dicArgs, Out);
                        break;
                    case "text":
                        Text(DBInterface, dicArgs, Out);
                        break;
                    case "join-line":
                        JoinLine(DBInterface, dicArgs, Out);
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
                    case "revenue":
                        Revenue(DBInterface, dicArgs, Out);
                        break;
                    case "revenue-compare":
                        RevenueCompare(DBInterface, dicArgs, Out);
                        break;
                    case "reservation":
                        Reservation(DBInterface, dicArgs, Out);
                        break;
                    case "reservation-form":
                        ReservationForm(DBInterface, dicArgs, Out);
                        break;
                    case "paid-marks":
                        PaidMarks(DBInterface, dicArgs, Out);
                        break;
                    case "paid":
                        Paid(DBInterface, dicArgs, Out);
                        break;
                    case "room-status":
                        SetRoomStatus(DBInterface, dicArgs, Out);
                        break;
                    case "reception-status":
                        ReceptionStatus(DBInterface, dicArgs, Out);
                        break;
                    case "export":
                        Export(DBInterface, dicArgs, Out);
                        break;
                    default:
                        throw new UsageException("unknown command " + args[0]);
                }
                // Reached whenever the handler returns. Handlers that print a library's False or 0
                // result still end here with 0, so only a thrown exception changes the exit code.
                return 0;
            }
            catch (UsageException ex)
            {
                // Only the message follows the fixed usage prefix; exit code 2 lets callers tell
                // usage errors from runtime failures.
                Err.WriteLine("usage: GalvaRix <command> [name=value ...]: " + ex.Message);
                return 2;
            }
            catch (Exception ex)
            {
                // GetBaseException follows InnerException to the innermost exception, so a wrapped
                // database or reflection error prints its root message. No stack trace is written.
                Err.WriteLine(ex.GetBaseException().Message);
                return 1;
            }
        }

        /// <summary>
        /// Skips args[0], which is the command name, and requires every later argument to be
        /// name=value. Names are case-sensitive dictionary keys, so iItemId and iitemid are
        /// different parameters.
        /// </summary>
        private static Dictionary<string, string> ParseArgs(string[] args)
        {
            Dictionary<string, string> dicArgs = new Dictionary<string, string>();
            for (int i = 1; i < args.Length; i++)
            {
                int iPos = args[i].IndexOf('=');
                // IndexOf returns -1 when there is no '=' and 0 when the name is empty, as in
                // "=5"; both are rejected with a usage error.
                if (iPos <= 0)
                {
                    throw new UsageException("parameters are name=value, not " + args[i]);
                }
                // Splits at the first '=' only, so the value keeps any later '=' characters:
                // UrlParams=a=1&b=2 stores key UrlParams with value a=1&b=2. A repeated name
                // overwrites the earlier value, and "sRemark=" stores an empty string.
                dicArgs[args[i].Substring(0, iPos)] = args[i].Substring(iPos + 1);
            }
            return dicArgs;
        }

        /// <summary>
        /// Required string parameter. Absence is a usage error, but a present empty value is
        /// returned as "" without complaint.
        /// </summary>
        private static string sArg(Dictionary<string, string> dicArgs, string sName)
        {
            string sValue;
            if (!dicArgs.TryGetValue(sName, out sValue))
            {
                throw new UsageException("missing parameter " + sName);
            }
            return sValue;
        }

        /// <summary>
        /// Optional string parameter. The default applies only when the name is absent: "Name="
        /// yields "" and not the default. Callers may pass null as the default, as CardRequest
        /// does.
        /// </summary>
        private static string sArg(Dictionary<string, string> dicArgs, string sName, string sDefault)
        {
            return dicArgs.ContainsKey(sName) ? dicArgs[sName] : sDefault;
        }

        /// <summary>
        /// Runs a parser and turns any exception it throws, such as a format or overflow error,
        /// into a usage error that names the parameter and its raw text. Example: iItemId=40000
        /// overflows a short and reports "malformed parameter iItemId=40000" with exit code 2.
        /// </summary>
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

        /// <summary>
        /// Required 16-bit integer parsed with the invariant culture, range -32768 to 32767. The
        /// default integer style allows a leading sign and surrounding white space, but not a
        /// decimal point or group separators.
        /// </summary>
        private static short iArg16(Dictionary<string, string> dicArgs, string sName)
        {
            return Parse(sName, sArg(dicArgs, sName), s => short.Parse(s, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Optional short. A present but malformed value is still an error; it never falls back to
        /// the default.
        /// </summary>
        private static short iArg16(Dictionary<string, string> dicArgs, string sName, short iDefault)
        {
            return dicArgs.ContainsKey(sName) ? iArg16(dicArgs, sName) : iDefault;
        }

        /// <summary>
        /// Required 32-bit integer, parsed the same way as iArg16 but with the int range.
        /// </summary>
        private static int iArg32(Dictionary<string, string> dicArgs, string sName)
        {
            return Parse(sName, sArg(dicArgs, sName), s => int.Parse(s, CultureInfo.InvariantCulture));
        }

        private static int iArg32(Dictionary<string, string> dicArgs, string sName, int iDefault)
        {
            return dicArgs.ContainsKey(sName) ? iArg32(dicArgs, sName) : iDefault;
        }

        /// <summary>
        /// bool.Parse accepts True or False in any letter case, with surrounding white space; "1",
        /// "yes" or an empty value is a usage error.
        /// </summary>
        private static bool bArg(Dictionary<string, string> dicArgs, string sName, bool bDefault)
        {
            return dicArgs.ContainsKey(sName) ? Parse(sName, dicArgs[sName], s => bool.Parse(s)) : bDefault;
        }

        /// <summary>
        /// Dates must follow the yyyy-MM-dd pattern exactly. The result has a zero time of day and
        /// unspecified kind, and no other format or time part is accepted.
        /// </summary>
        private static DateTime dtArg(Dictionary<string, string> dicArgs, string sName)
        {
            return Parse(sName, sArg(dicArgs, sName), s => DateTime.ParseExact(s, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Optional enum parameter. Member names are matched case-sensitively. Enum.TryParse also
        /// accepts numeric text and comma lists, so IsDefined then rejects any value that is not a
        /// declared member: "99" fails unless a member equals 99, while a number equal to a
        /// declared member's value passes. There is no required form; callers that need one check
        /// ContainsKey first, as CashJoins does.
        /// </summary>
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

        /// <summary>
        /// Prints a DataTable as XML through DataTable.WriteXml, or the literal line "null" when no
        /// table is given, as Income does when its DataSet is null.
        /// </summary>
        private static void WriteTable(DataTable dtbl, TextWriter Out)
        {
            if (dtbl == null)
            {
                Out.WriteLine("null");
                return;
            }
            dtbl.WriteXml(Out);
            // WriteXml does not end with a line break, so this line keeps consecutive tables
            // apart, for example the three that Paid prints in a row.
            Out.WriteLine();
        }

        /// <summary>
        /// Builds a COccRpts from the period parameters and prints the report named by report. The
        /// report name is read before the report object is built, so leaving it out fails before
        /// any constructor runs.
        /// </summary>
        private static void Occupancy(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            eLang_t eLang = eArg(dicArgs, "eLang", eLang_t.Hebrew);
            string sReportName = sArg(dicArgs, "sReportName", "occupancy");
            short iItemId = iArg16(dicArgs, "iItemId");
            short iItemBranchId = iArg16(dicArgs, "iItemBranchId", 0);
            string sReport = sArg(dicArgs, "report");
            COccRpts Rpt;
            // Picks the constructor by which parameters are present. iYear or iMonth selects the
            // year-and-month form, and then both are required. Otherwise dtReportEndDate selects
            // the start-and-end form. Otherwise only dtReportStartDate is used. Example: giving
            // iYear without iMonth reports "missing parameter iMonth".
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
                    // This report fills with the same bGroupByMonth flag it then passes to the
                    // getter; GetXml_ByMonth and GetXmlDaily below always fill with true, whatever
                    // bGroupByMonth says.
                    Fill(Rpt, bGroupByMonth);
                    Out.WriteLine(Rpt.GetXml_ByRoomType(bGroupByMonth));
                    break;
                case "GetXml_ByMonth":
                    Fill(Rpt, true);
                    Out.WriteLine(Rpt.GetXml_ByMonth());
                    break;
                case "GetXmlDaily":
                    Fill(Rpt, true);
                    // GetXmlDaily reads iYear and iMonth again, so they are required here even
                    // when the report was built from dtReportStartDate.
                    Out.WriteLine(Rpt.GetXmlDaily(iArg32(dicArgs, "iYear"), iArg32(dicArgs, "iMonth")));
                    break;
                case "GetXml_WeekDays":
                    Fill(Rpt, bGroupByMonth);
                    Out.WriteLine(Rpt.GetXml_WeekDays());
                    break;
                case "dtbl_FillReservationsByMonth":
                    // This report needs no Fill call; a null table is its only failure signal and
                    // becomes the shared error.
                    DataTable dtbl = Rpt.dtbl_FillReservationsByMonth();
                    if (dtbl == null)
                    {
                        throw new Exception(sOccupancyFillError);
                    }
                    WriteTable(dtbl, Out);
                    break;
                default:
                    throw new UsageException("report is GetXml_ByRoomType, GetXml_ByMonth, GetXmlDaily, GetXml_WeekDays or dtbl_FillReservationsByMonth");
            }
        }

        /// <summary>
        /// Turns a false return from the report's Fill into an ordinary exception, so Run prints
        /// the shared message and returns 1.
        /// </summary>
        private static void Fill(COccRpts Rpt, bool bGroupByMonth)
        {
            if (!Rpt.Fill(bGroupByMonth))
            {
                throw new Exception(sOccupancyFillError);
            }
        }

        /// <summary>
        /// Runs one EzEncryptor digit method without touching the database and prints its result as
        /// returned. The encrypt methods take Text and the decrypt methods take Code.
        /// </summary>
        private static void Digits(Dictionary<string, string> dicArgs, TextWriter Out)
        {
            EzEncryptor Encryptor = new EzEncryptor();
            // Salt is read before the method is checked, so a missing Salt is reported even when
            // the method name is also wrong.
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

        /// <summary>
        /// Supplies the activity list for the activity commands. Without sActivities the list is
        /// loaded from the database by iItemId and iAddsLineId. With it, the text is parsed by
        /// FromString, those two ids are not read, and a false return is a usage error.
        /// </summary>
        private static ClstActivities lstActivitiesArg(BCDBInterface DBInterface, Dictionary<string, string> dicArgs)
        {
            ClstActivities lstActivities = new ClstActivities(DBInterface);
            if (!dicArgs.ContainsKey("sActivities"))
            {
                lstActivities.LoadFromDB(iArg16(dicArgs, "iItemId"), iArg32(dicArgs, "iAddsLineId"));
            }
            else if (!lstActivities.FromString(dicArgs["sActivities"]))
            {
                throw new UsageException("malformed parameter sActivities=" + dicArgs["sActivities"]);
            }
            return lstActivities;
        }

        /// <summary>
        /// Checks whether the activities have room. With iIndex only that one line is checked,
        /// optionally ignoring the line id given as iIgnore_AddsLineId. Without iIndex the whole
        /// list is checked. Prints the verdict, the numeric result and a short meaning.
        /// </summary>
        private static void ActivityVacancy(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            ClstActivities lstActivities = lstActivitiesArg(DBInterface, dicArgs);
            int iResult;
            bool bVacancy;
            if (dicArgs.ContainsKey("iIndex"))
            {
                short iIndex = iArg16(dicArgs, "iIndex");
                // iIndex counts lines from 0 in the list's order; negative values and values at or
                // past the count are usage errors rather than index exceptions.
                if (iIndex < 0 || iIndex >= lstActivities.lst.Count)
                {
                    throw new UsageException("iIndex is the place of a line in sActivities, from 0");
                }
                CActivityLine Line = (CActivityLine)lstActivities.lst[iIndex];
                // The line is given the list's item and line ids and its own position before the
                // check, so the single-line check runs against the same ids as the list.
                Line.iItemId = lstActivities.iItemId;
                Line.iAddsLineId = lstActivities.iAddsLineId;
                Line.iIndex = iIndex;
                // 0 is passed when iIgnore_AddsLineId is absent.
                bVacancy = Line.bVacancy(out iResult, dicArgs.ContainsKey("iIgnore_AddsLineId") ? iArg32(dicArgs, "iIgnore_AddsLineId") : 0);
            }
            else
            {
                bVacancy = lstActivities.bVacancy(out iResult);
            }
            // Result 9 means nothing to check and any other result reads as vacant when bVacancy
            // is true. When bVacancy is false, codes 1 to 4 get their own text and any other code
            // reads as refused.
            string sMeaning = iResult == 9 ? "nothing to check" : "vacant";
            if (!bVacancy)
            {
                switch (iResult)
                {
                    case 1:
                        sMeaning = "the activity is full in a slot";
                        break;
                    case 2:
                        sMeaning = "the quantity is more than the activity holds";
                        break;
                    case 3:
                        sMeaning = "the worker does not give this treatment";
                        break;
                    case 4:
                        sMeaning = "the worker is busy or off shift";
                        break;
                    default:
                        sMeaning = "refused";
                        break;
                }
            }
            // Example output: "False 2 the quantity is more than the activity holds". The bool
            // prints as True or False.
            Out.WriteLine(bVacancy + " " + iResult + " " + sMeaning);
        }

        /// <summary>
        /// Saves the list through InsUpd and prints its result. It then prints the list's text form
        /// as reloaded from the database, so the second line shows what was stored.
        /// </summary>
        private static void ActivityBook(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            ClstActivities lstActivities = lstActivitiesArg(DBInterface, dicArgs);
            Out.WriteLine(lstActivities.InsUpd());
            // The reload uses the ids now held by the list, whether they came from the database or
            // from sActivities, and it runs even when InsUpd reported a failure.
            lstActivities.LoadFromDB(lstActivities.iItemId, lstActivities.iAddsLineId);
            Out.WriteLine(lstActivities.ToString());
        }

        /// <summary>
        /// Moves one activity line, found by iItemId, iAddsLineId and iIndex, to another worker.
        /// iNewWorkerId is parsed before the load, so bad input fails before any database read.
        /// </summary>
        private static void ActivityWorker(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CActivityLine Line = new CActivityLine(DBInterface);
            short iNewWorkerId = iArg16(dicArgs, "iNewWorkerId");
            bool bLoaded = Line.LoadFromDB(iArg16(dicArgs, "iItemId"), iArg32(dicArgs, "iAddsLineId"), iArg16(dicArgs, "iIndex"));
            // When the line cannot be loaded, 0 is printed and ChangeWorkerId is never called;
            // otherwise its result is printed.
            Out.WriteLine(bLoaded ? Line.ChangeWorkerId(iNewWorkerId) : 0);
        }

        /// <summary>
        /// Sets the room status of one activity line and prints True only when the line loaded and
        /// the update reported success.
        /// </summary>
        private static void ActivityRoomStatus(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CActivityLine Line = new CActivityLine(DBInterface);
            short iRoomStatus = iArg16(dicArgs, "iRoomStatus");
            bool bLoaded = Line.LoadFromDB(iArg16(dicArgs, "iItemId"), iArg32(dicArgs, "iAddsLineId"), iArg16(dicArgs, "iIndex"));
            Line.iRoomStatus = iRoomStatus;
            // Because && short-circuits, UpdActivity_RoomStatus runs only for a loaded line;
            // setting iRoomStatus beforehand on an unloaded line is harmless.
            Out.WriteLine(bLoaded && Line.UpdActivity_RoomStatus());
        }

        /// <summary>
        /// Passes the activity list, parsed or loaded, to CActivitiesMgr.GetLstActivities_GroupBy
        /// and prints each resulting line's text form. An element that is not a BCActivityLine
        /// fails the foreach cast and ends the run with exit code 1.
        /// </summary>
        private static void ActivityGroupBy(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            ClstActivities lstGroupBy = CActivitiesMgr.GetLstActivities_GroupBy(DBInterface, lstActivitiesArg(DBInterface, dicArgs));
            foreach (BCActivityLine Line in lstGroupBy.lst)
            {
                Out.WriteLine(Line.ToString());
            }
        }

        /// <summary>
        /// Builds a Cleanings board for an item, branch and period and prints its report as
        /// indented JSON. This command's parameter names have no type prefix (Start, End, ItemId,
        /// ItemBranchId, Period), unlike cleanings-report.
        /// </summary>
        private static void CleaningsBoard(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            DateTime Start = dtArg(dicArgs, "Start");
            // Without End the range is the single day given by Start.
            DateTime End = dicArgs.ContainsKey("End") ? dtArg(dicArgs, "End") : Start;
            Cleanings Board = new Cleanings(DBInterface, iArg16(dicArgs, "ItemId"), iArg16(dicArgs, "ItemBranchId", 0), Start, End, eArg(dicArgs, "Period", ePeriod_t.Day));
            CleningReport Report = Board.Report;
            // StringEnumConverter writes enum values by name rather than number. The room
            // projection is lazy, so ToCleaner and ToCleanDesc run while SerializeObject walks it.
            // Rooms come out in the order the ListOfRooms dictionary enumerates its values, and
            // each room's Cleanings array has one description per entry in its Dates.
            Out.WriteLine(JsonConvert.SerializeObject(new
            {
                Report.ShowRoomCleanIcon,
                Report.CleanTypes,
                Report.Cleaners,
                Report.Days,
                Rooms = Report.Rooms.ListOfRooms.Values.Select(R => new
                {
                    Room = R,
                    Cleaner = Board.ToCleaner(R.Cleaner),
                    Cleanings = R.Dates.Select(D => Board.ToCleanDesc(D.CleanId))
                })
            }, Formatting.Indented, new StringEnumConverter()));
        }

        /// <summary>
        /// Fills a CRptCleanings for one start date and prints one tab-separated name=value record
        /// per room per day.
        /// </summary>
        private static void CleaningsReport(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CRptCleanings Rpt = new CRptCleanings(DBInterface);
            DateTime dtDate = dtArg(dicArgs, "dtDate");
            bool bRes = Rpt.Fill(iArg16(dicArgs, "iItemId"), iArg16(dicArgs, "iItemBranchId", 0), eArg(dicArgs, "ePeriod", ePeriod_t.Night), dtDate);
            // The Fill result is printed but not checked; the room loop below runs either way,
            // over whatever lstRooms holds.
            Out.WriteLine("Fill=" + bRes + "\tbShowRoomCleanIcon=" + Rpt.bShowRoomCleanIcon);
            foreach (CRoomCleaningInfo R in Rpt.lstRooms)
            {
                for (int i = 0; i < R.days.Count; i++)
                {
                    CRoomCleaningInfo_Day D = R.days[i];
                    string sClean;
                    // A clean id missing from _dicCleanings leaves sClean null, which the format
                    // prints as an empty value.
                    Rpt._dicCleanings.TryGetValue(D.iCleanId, out sClean);
                    // Day i is dated dtDate plus i days, so the third entry of a room's days list
                    // prints dtDate plus 2. Invariant formatting keeps decimals with a dot.
                    // Newlines in the remark become the two characters backslash and n, so each
                    // record stays on one line.
                    Out.WriteLine(string.Format(CultureInfo.InvariantCulture,
                        "eCleanRoomType={0}\tiSubItemId={1}\tiRoomId={2}\tsRoomName={3}\tdtDate={4:yyyy-MM-dd}\tbClean={5}\tbOOO={6}\tbIsMarkedClean={7}" +
                        "\tbCheckIn={8}\tbCheckOut={9}\tbStay={10}\tbDayUse={11}\tiReservationsLineId={12}\tiCurNight={13}\tiTotalNights={14}" +
                        "\tiAdults={15}\tiCHilds={16}\tiInfants={17}\tiPersons={18}\tiCleanId={19}\tsClean={20}\tdCleanTime={21}" +
                        "\tiServiceWorker={22}\tiCleaningsLines_LineId={23}\tsRemark={24}",
                        R.eCleanRoomType, R.iSubItemId, R.iRoomId, R.sRoomName, dtDate.AddDays(i), D.bClean, D.bOOO, D.bIsMarkedClean,
                        D.bCheckIn, D.bCheckOut, D.bStay, D.bDayUse, D.iReservationsLineId, D.iCurNight, D.iTotalNights,
                        D.iAdults, D.iCHilds, D.iInfants, D.iPersons, D.iCleanId, sClean, D.dCleanTime,
                        D.iServiceWorker, D.iCleaningsLines_LineId, D.sRemark.Replace("\n", "\\n")));
                }
            }
        }

        /// <summary>
        /// Shared setup for dining-room and dining-room-meals. It initialises a CDinningRoomRpt2
        /// for an item, grouping and date range, then fills it. Both Init and Fill have two
        /// overloads, and each is chosen by which parameters are present.
        /// </summary>
        private static CDinningRoomRpt2 FilledDinningRoomRpt(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, eLang_t eLang)
        {
            short iItemId = iArg16(dicArgs, "iItemId");
            eDinningRoomGroupBy_t eGroupBy = eArg(dicArgs, "eGroupBy", eDinningRoomGroupBy_t.ByRoom);
            DateTime dtStart = dtArg(dicArgs, "dtStart");
            DateTime dtEnd = dtArg(dicArgs, "dtEnd");
            CDinningRoomRpt2 Rpt = new CDinningRoomRpt2(DBInterface);
            // With iExtraType the extra-filtered Init is used, with iExtraId defaulting to 0;
            // otherwise the plain Init is used.
            if (dicArgs.ContainsKey("iExtraType"))
            {
                Rpt.Init(iItemId, eLang, eGroupBy, dtStart, dtEnd, iArg32(dicArgs, "iExtraType"), dicArgs.ContainsKey("iExtraId") ? iArg32(dicArgs, "iExtraId") : 0);
            }
            else
            {
                Rpt.Init(iItemId, eLang, eGroupBy, dtStart, dtEnd);
            }
            // Any one of the three names selects the filtered Fill. Each filter flag is true only
            // when its id is above 0, so iFilterByOrderId=0 still picks this overload but disables
            // that filter. Example: only sCaller=x gives Fill(false, 0, false, 0, "x").
            if (dicArgs.ContainsKey("iFilterByOrderId") || dicArgs.ContainsKey("iFilterByReservationsLineId") || dicArgs.ContainsKey("sCaller"))
            {
                int iFilterByOrderId = dicArgs.ContainsKey("iFilterByOrderId") ? iArg32(dicArgs, "iFilterByOrderId") : 0;
                int iFilterByReservationsLineId = dicArgs.ContainsKey("iFilterByReservationsLineId") ? iArg32(dicArgs, "iFilterByReservationsLineId") : 0;
                Rpt.Fill(iFilterByOrderId > 0, iFilterByOrderId, iFilterByReservationsLineId > 0, iFilterByReservationsLineId, sArg(dicArgs, "sCaller", ""));
            }
            else
            {
                Rpt.Fill();
            }
            return Rpt;
        }

        /// <summary>
        /// The same eLang is used both to fill the report and to render its XML, so the data and
        /// the output agree on language. sRptName defaults to dining-room.
        /// </summary>
        private static void DinningRoom(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            eLang_t eLang = eArg(dicArgs, "eLang", eLang_t.Hebrew);
            CDinningRoomRpt2 Rpt = FilledDinningRoomRpt(DBInterface, dicArgs, eLang);
            Out.WriteLine(Rpt.GetXml(sArg(dicArgs, "sRptName", "dining-room"), eLang));
        }

        /// <summary>
        /// Converts the filled dining-room report into a CMealsRpt and prints one tab-separated
        /// line per meal, per room, per day: date, order, sub item, room, client, meal description,
        /// adults, children, infants, meal remark and kitchen remark.
        /// </summary>
        private static void DinningRoomMeals(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CMealsRpt MealsRpt = FilledDinningRoomRpt(DBInterface, dicArgs, eArg(dicArgs, "eLang", eLang_t.Hebrew)).Fill_CMealsRpt();
            foreach (CMealsRpt_Day Day in MealsRpt.lstDays)
            {
                foreach (CMealsRpt_Room Room in Day.dicRooms.Values)
                {
                    foreach (CMealRpt_Meal Meal in Room.lstMeals)
                    {
                        // string.Join writes null values as empty fields. Kitchen-remark newlines
                        // become " | " so each meal stays on one line.
                        Out.WriteLine(string.Join("\t", Day.dtDate.ToString("yyyy-MM-dd"), Room.iOrderId, Room.sSubItemName, Room.sRoomName,
                            Room.sClientName, Meal.sMealDesc, Meal.iAdults, Meal.iChilds, Meal.iInfants, Meal.sRemark, Room.sKitchenRemark.Replace("\n", " | ")));
                    }
                }
            }
        }

        /// <summary>
        /// Builds the part of a transaction request shared by card-validate and card-commit.
        /// TerminalNumber, Password and CardNumber are required, and the other card fields are null
        /// when absent. J and TransactionSum are left unset here; only CardCommit fills them.
        /// </summary>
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

        /// <summary>
        /// Validates a card and prints the service result as JSON. The service user is bound to
        /// iItemId so the service can read and write that item's token-support parameter, and
        /// NeedToken is fixed to false.
        /// </summary>
        private static void CardValidate(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CreditCard.EzCreditService Service = new CreditCard.EzCreditService();
            Service.User = new CreditCard.CEzCreditServiceUser(DBInterface, iArg16(dicArgs, "iItemId"), false);
            Out.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(Service.ValidateCreditCard(CardRequest(dicArgs))));
        }

        /// <summary>
        /// Commits a transaction and prints the result as JSON. NeedToken defaults to false.
        /// TransactionSum is required and is passed as text without numeric parsing. J is passed as
        /// given, without checking it against any enum, and the optional Token goes as a separate
        /// argument.
        /// </summary>
        private static void CardCommit(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CreditCard.EzCreditService Service = new CreditCard.EzCreditService();
            Service.User = new CreditCard.CEzCreditServiceUser(DBInterface, iArg16(dicArgs, "iItemId"), bArg(dicArgs, "NeedToken", false));
            ZCreditCommitFullTransactionRequest Req = CardRequest(dicArgs);
            Req.J = sArg(dicArgs, "J", null);
            Req.TransactionSum = sArg(dicArgs, "TransactionSum");
            Out.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(Service.CommitFullTransaction(Req, sArg(dicArgs, "Token", null))));
        }

        /// <summary>
        /// Creates a payment session without touching the database. The request carries exactly one
        /// cart item with quantity 1, and the service result is printed as JSON.
        /// </summary>
        private static void CardSession(Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CreditCard.CreditCard Credit = new CreditCard.CreditCard();
            ZCreditCartItem Item = new ZCreditCartItem();
            Item.Name = sArg(dicArgs, "Name", "");
            // Parsed with the invariant culture, so the decimal separator is a dot: Amount=12.50
            // gives 12.50.
            Item.Amount = Parse("Amount", sArg(dicArgs, "Amount"), s => decimal.Parse(s, CultureInfo.InvariantCulture));
            // iCurrency and iLang default to 0 and are turned into the request's text values by
            // CreditCard.ToCurrency and CreditCard.ToLang.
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

        /// <summary>
        /// Passes UrlParams through unchanged. Because ParseArgs splits only at the first '=', the
        /// value may itself contain '=' and '&amp;'.
        /// </summary>
        private static void CardPaymentToken(Dictionary<string, string> dicArgs, TextWriter Out)
        {
            Out.WriteLine(new CreditCard.CreditCard().RequestPaymentToken(sArg(dicArgs, "UrlParams")));
        }

        /// <summary>
        /// Requests the card data stored for a token and prints the service result as JSON; this
        /// service instance has no User set.
        /// </summary>
        private static void CardTokenData(Dictionary<string, string> dicArgs, TextWriter Out)
        {
            ZCreditTokenDataRequest Req = new ZCreditTokenDataRequest();
            Req.TerminalNumber = sArg(dicArgs, "TerminalNumber");
            Req.Password = sArg(dicArgs, "Password");
            Req.Token = sArg(dicArgs, "Token");
            // The timeout is read as a short and defaults to 30 seconds, so at most 32767 seconds
            // can be given.
            TimeSpan Timeout = TimeSpan.FromSeconds(iArg16(dicArgs, "iTimeoutSeconds", 30));
            Out.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(new CreditCard.EzCreditService().RequestTokenData(Req, Timeout)));
        }

        /// <summary>
        /// Loads the meal codes of an item and then converts or lists. iExtraId maps to a meal
        /// code, iMealCode maps to an extra id, and with neither every pair is listed. iExtraId
        /// wins when both are given.
        /// </summary>
        private static void MealCodes(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            short iItemId = iArg16(dicArgs, "iItemId");
            CMealsCodes MealsCodes = new CMealsCodes(DBInterface);
            MealsCodes.Fill(iItemId);
            if (dicArgs.ContainsKey("iExtraId"))
            {
                Out.WriteLine(MealsCodes.iMealCode(iItemId, iArg32(dicArgs, "iExtraId")));
            }
            else if (dicArgs.ContainsKey("iMealCode"))
            {
                Out.WriteLine(MealsCodes.iExtraId(iItemId, iArg32(dicArgs, "iMealCode")));
            }
            else
            {
                // lstExtraId and lstCodesId are read as parallel lists, pairing entries by index,
                // and each pair prints as extra id, tab, code.
                for (int i = 0; i < MealsCodes.lstExtraId.Count; i++)
                {
                    Out.WriteLine(MealsCodes.lstExtraId[i] + "\t" + MealsCodes.lstCodesId[i]);
                }
            }
        }

        /// <summary>
        /// Lists an item's special boards as key, tab, text. eDesc defaults to LongDesc, and
        /// bActiveOnly defaults to false, which includes inactive boards.
        /// </summary>
        private static void SpecialBoards(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CSpecialBoards Boards = new CSpecialBoards(iArg16(dicArgs, "iItemId"), DBInterface);
            foreach (CListItem Item in Boards.GetBoardsListForDdl(eArg(dicArgs, "eDesc", eBoardDesc_t.LongDesc), bArg(dicArgs, "bActiveOnly", false)))
            {
                Out.WriteLine(Item.sKey + "\t" + Item.sText);
            }
        }

        /// <summary>
        /// Reads or writes the remark keyed by iItemId, etblTextRefType (default HotelOrder) and
        /// iRefId.
        /// </summary>
        private static void Remark(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CtblRemarkLine RemarkLine = new CtblRemarkLine(DBInterface);
            RemarkLine.iItemId = iArg16(dicArgs, "iItemId");
            RemarkLine.etblTextRefType = eArg(dicArgs, "etblTextRefType", etblTextRefType_t.HotelOrder);
            RemarkLine.iRefId = iArg32(dicArgs, "iRefId");
            // Writing is chosen by the mere presence of sRemark: "sRemark=" stores an empty remark
            // through InsUpd instead of reading. When reading, LoadFromDB's result is ignored and
            // whatever sRemark then holds is printed.
            if (dicArgs.ContainsKey("sRemark"))
            {
                RemarkLine.sRemark = dicArgs["sRemark"];
                Out.WriteLine(RemarkLine.InsUpd());
            }
            else
            {
                RemarkLine.LoadFromDB();
                Out.WriteLine(RemarkLine.sRemark);
            }
        }

        /// <summary>
        /// Same read-or-write pattern as Remark, for the text line: a present sText, even an empty
        /// one, is stored through InsUpd; otherwise the stored text is loaded and printed.
        /// </summary>
        private static void Text(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CtblTextLine TextLine = new CtblTextLine(DBInterface);
            TextLine.iItemId = iArg16(dicArgs, "iItemId");
            TextLine.etblTextRefType = eArg(dicArgs, "etblTextRefType", etblTextRefType_t.HotelOrder);
            TextLine.iRefId = iArg32(dicArgs, "iRefId");
            if (dicArgs.ContainsKey("sText"))
            {
                TextLine.sText = dicArgs["sText"];
                Out.WriteLine(TextLine.InsUpd());
            }
            else
            {
                TextLine.LoadFromDB();
                Out.WriteLine(TextLine.sText);
            }
        }

        /// <summary>
        /// Inserts, updates or deletes a join line keyed by iItemId, eJoinType (default MealExtra),
        /// iLeftId and iRightId. Every field is set before method is examined, so Del also receives
        /// sText and bActive, defaulting to "" and true.
        /// </summary>
        private static void JoinLine(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CtblJoinLine JoinLine = new CtblJoinLine(DBInterface);
            JoinLine.iItemId = iArg16(dicArgs, "iItemId");
            JoinLine.eJoinType = eArg(dicArgs, "eJoinType", eJoinType_t.MealExtra);
            JoinLine.iLeftId = iArg32(dicArgs, "iLeftId");
            JoinLine.iRightId = iArg32(dicArgs, "iRightId");
            JoinLine.sText = sArg(dicArgs, "sText", "");
            JoinLine.bActive = bArg(dicArgs, "bActive", true);
            switch (sArg(dicArgs, "method"))
            {
                case "InsUpd":
                    Out.WriteLine(JoinLine.InsUpd());
                    break;
                case "Del":
                    Out.WriteLine(JoinLine.Del());
                    break;
                default:
                    throw new UsageException("method is InsUpd or Del");
            }
        }

        /// <summary>
        /// Shared income query for income, income-groupby and income-compare. The dates come in as
        /// arguments so IncomeCompare can run the same filters over two ranges.
        /// </summary>
        private static DataSet IncomeDetails(CStat2 Stat, Dictionary<string, string> dicArgs, DateTime dtStart, DateTime dtEnd)
        {
            eFillSource_t eFillSource = eArg(dicArgs, "eFillSource", eFillSource_t.UserRequest);
            short iItemId = iArg16(dicArgs, "iItemId");
            short iItemBranchId = iArg16(dicArgs, "iItemBranchId", 0);
            string sRptName = sArg(dicArgs, "sRptName", "income");
            cStat2_ReportType_e eReportType = eArg(dicArgs, "eReportType", cStat2_ReportType_e.NightsInRange);
            // With dtTimePoint the time-point overload is used; it takes none of the flags,
            // iOrderId, iExtraId or iAgentId below, so those are not read in this case.
            if (dicArgs.ContainsKey("dtTimePoint"))
            {
                return Stat.dsIncomeDetails_WithTimePoint(eFillSource, iItemId, iItemBranchId, sRptName, dtStart, dtEnd, dtArg(dicArgs, "dtTimePoint"), eReportType);
            }
            // All flags default to false, and the three ids default to 0. The name
            // bIncludeCancelaed must be typed exactly as spelled here. iOrderId is an int while
            // iExtraId and iAgentId are shorts.
            return Stat.dsIncomeDetails(eFillSource, iItemId, iItemBranchId, sRptName, dtStart, dtEnd, new DateTime(2001, 1, 1), eReportType,
                bArg(dicArgs, "bRptPropOwner", false), bArg(dicArgs, "bIgnoreProfitCenters", false), bArg(dicArgs, "bIncludeCancelaed", false),
                bArg(dicArgs, "bByPackages", false), dicArgs.ContainsKey("iOrderId") ? iArg32(dicArgs, "iOrderId") : 0,
                iArg16(dicArgs, "iExtraId", 0), iArg16(dicArgs, "iAgentId", 0));
        }

        /// <summary>
        /// Prints only the first table of the income DataSet, or "null" when IncomeDetails returned
        /// no DataSet.
        /// </summary>
        private static void Income(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CStat2 Stat = new CStat2(DBInterface, eArg(dicArgs, "eLang", eLang_t.Hebrew));
            DataSet ds = IncomeDetails(Stat, dicArgs, dtArg(dicArgs, "dtStart"), dtArg(dicArgs, "dtEnd"));
            WriteTable(ds == null ? null : ds.Tables[0], Out);
        }

        /// <summary>
        /// Groups the detailed income rows by eByWhat (default ByItem) under iTopLevelDeptId
        /// (default -1) and prints the first table of the result. The CItem has only iItemId set
        /// before its bHeadOffice is read.
        /// </summary>
        private static void IncomeGroupBy(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CStat2 Stat = new CStat2(DBInterface, eArg(dicArgs, "eLang", eLang_t.Hebrew));
            CItem Item = new CItem(DBInterface);
            Item.iItemId = iArg16(dicArgs, "iItemId");
            CStat2.cStat2_EntityType_e eByWhat = eArg(dicArgs, "eByWhat", CStat2.cStat2_EntityType_e.ByItem);
            DataSet ds = IncomeDetails(Stat, dicArgs, dtArg(dicArgs, "dtStart"), dtArg(dicArgs, "dtEnd"));
            WriteTable(Stat.dsIncome_GroupBy(Item, Item.bHeadOffice, Item.iItemId, ds.Tables[0].DefaultView, eByWhat, iArg16(dicArgs, "iTopLevelDeptId", -1)).Tables[0], Out);
        }

        /// <summary>
        /// Builds grouped income for the period dtStart to dtEnd and for dtPrevStart to dtPrevEnd
        /// with the same other parameters, then prints the first table of their merge. Each period
        /// gets its own CStat2, and the merge is called on the current one. Unlike income-groupby,
        /// no iTopLevelDeptId is passed.
        /// </summary>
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

        /// <summary>
        /// Prints the detailed income XML directly from CStat2 for an item and date range; sRptName
        /// defaults to income and eByWhat to ByItem.
        /// </summary>
        private static void IncomeXml(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CStat2 Stat = new CStat2(DBInterface, eArg(dicArgs, "eLang", eLang_t.Hebrew));
            CItem Item = new CItem(DBInterface);
            Item.iItemId = iArg16(dicArgs, "iItemId");
            Out.WriteLine(Stat.xmlIncome_Detailed(Item, Item.bHeadOffice, Item.iItemId, sArg(dicArgs, "sRptName", "income"),
                dtArg(dicArgs, "dtStart"), dtArg(dicArgs, "dtEnd"), eArg(dicArgs, "eByWhat", CStat2.cStat2_EntityType_e.ByItem)));
        }

        /// <summary>
        /// Shows, saves or deletes one extra chosen by method, working on a CExtra that is loaded
        /// first when iExtraId is above 0.
        /// </summary>
        private static void Extra(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CExtra oExtra = new CExtra(DBInterface);
            short iItemId = iArg16(dicArgs, "iItemId");
            short iExtraId = iArg16(dicArgs, "iExtraId", 0);
            // With iExtraId absent or 0 nothing is loaded, so Fill prints the constructor's values
            // and InsUpd starts from them.
            if (iExtraId > 0)
            {
                oExtra.Fill(iItemId, iExtraId);
            }
            switch (sArg(dicArgs, "method"))
            {
                case "Fill":
                    // Lists the public fields declared by BCExtra, not those of CExtra, and prints
                    // only value-type and string fields, formatted with the invariant culture.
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
                    // Each setting falls back to the loaded value, so InsUpd changes only the
                    // parameters given. Example: iExtraId=5 cPrice=10 loads extra 5, sets cPrice
                    // to 10 and keeps everything else.
                    oExtra.sDesc = sArg(dicArgs, "sDesc", oExtra.sDesc);
                    // The extra type is read as a number and cast, so any short value is accepted
                    // here; the enum parameters use eArg and must be declared member names.
                    oExtra.eExtraType = (eExtraType_t)iArg16(dicArgs, "iExtraType", (short)oExtra.eExtraType);
                    oExtra.eDebitType = eArg(dicArgs, "eDebitType", oExtra.eDebitType);
                    oExtra.cPrice = Parse("cPrice", sArg(dicArgs, "cPrice", oExtra.cPrice.ToString(CultureInfo.InvariantCulture)), s => decimal.Parse(s, CultureInfo.InvariantCulture));
                    oExtra.cChildPrice = Parse("cChildPrice", sArg(dicArgs, "cChildPrice", oExtra.cChildPrice.ToString(CultureInfo.InvariantCulture)), s => decimal.Parse(s, CultureInfo.InvariantCulture));
                    oExtra.iSubDeptId = iArg16(dicArgs, "iSubDeptId", oExtra.iSubDeptId);
                    oExtra.bTuristNoVat = bArg(dicArgs, "bTuristNoVat", oExtra.bTuristNoVat);
                    Out.WriteLine(oExtra.InsUpd());
                    break;
                case "Delete":
                    // Delete runs only for a positive iExtraId; otherwise && short-circuits and
                    // False is printed.
                    Out.WriteLine(oExtra.iExtraId > 0 && oExtra.Delete());
                    break;
                default:
                    throw new UsageException("method is Fill, InsUpd or Delete");
            }
        }

        /// <summary>
        /// Generic dumper used by the cash commands. A null list prints "null", and so does each
        /// null element, which happens when a single-key Get finds nothing. Every other element
        /// becomes one tab-separated line of name=value pairs.
        /// </summary>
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
                // Only public fields of the element's runtime type are printed; properties are
                // skipped.
                foreach (FieldInfo Field in oLine.GetType().GetFields())
                {
                    object oValue = Field.GetValue(oLine);
                    if (oValue is DateTime)
                    {
                        DateTime dtValue = (DateTime)oValue;
                        // A midnight value prints as a date alone; any other time adds hours and
                        // minutes and drops the seconds, so 14:30:59 prints as 14:30. Other values
                        // use invariant formatting, and null prints as empty.
                        oValue = dtValue.ToString(dtValue.TimeOfDay.Ticks == 0 ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                    }
                    lstFields.Add(Field.Name + "=" + Convert.ToString(oValue, CultureInfo.InvariantCulture));
                }
                Out.WriteLine(string.Join("\t", lstFields));
            }
        }

        /// <summary>
        /// Reads order, room-line or extra records from the CCash tables named by table.
        /// Single-record results are wrapped in a one-element array so WriteLines treats them like
        /// lists. iLineType defaults to 0 and is used only by the lookups by order.
        /// </summary>
        private static void CashOrders(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CCash Cash = new CCash(DBInterface);
            short iItemId = iArg16(dicArgs, "iItemId");
            short iLineType = iArg16(dicArgs, "iLineType", 0);
            switch (sArg(dicArgs, "table"))
            {
                case "Orders":
                    // Orders are looked up by iOrderId when given, otherwise by the date in
                    // dtValue.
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
                    // For ResLines the order of precedence is iLineId, then iOrderId, then the
                    // dtStart to dtEnd range; Adds below uses the same order, ending with dtValue.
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

        /// <summary>
        /// Lists the managed extras of an item for one day when dtValue is given, otherwise for the
        /// month given by iYear and iMonth, which are then both required.
        /// </summary>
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

        /// <summary>
        /// Lists activities from CCash at three levels. iIndex selects a single activity and then
        /// needs iAddsLineId too. iAddsLineId alone lists that line's activities. Otherwise dtDate
        /// lists a whole day.
        /// </summary>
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

        /// <summary>
        /// Prints the worker scheduler records of an item for the day given by dtDate.
        /// </summary>
        private static void CashShifts(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CCash Cash = new CCash(DBInterface);
            WriteLines(Cash.WorkersScheduler.Get(iArg16(dicArgs, "iItemId"), dtArg(dicArgs, "dtDate")), Out);
        }

        /// <summary>
        /// Reads item records; method defaults to Get, which returns one item, while GetSons and
        /// GetMe_n_Sons return lists.
        /// </summary>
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

        /// <summary>
        /// Reads join records at three levels of key. iRightId also needs iLeftId and returns one
        /// record; iLeftId alone lists that left id; neither lists the whole join type.
        /// </summary>
        private static void CashJoins(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CCash Cash = new CCash(DBInterface);
            short iItemId = iArg16(dicArgs, "iItemId");
            // eArg has no required form, so presence is checked here first; the MealExtra default
            // passed next is never used.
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

        /// <summary>
        /// Prints the translation that CCash.Dictionary returns for sWord in eLang, which defaults
        /// to Hebrew.
        /// </summary>
        private static void CashTranslate(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CCash Cash = new CCash(DBInterface);
            Out.WriteLine(Cash.Dictionary.Get(eArg(dicArgs, "eLang", eLang_t.Hebrew), sArg(dicArgs, "sWord")));
        }

        /// <summary>
        /// Reads one of the key-value lookup tables in CCash, either one record by key or all
        /// records of the item.
        /// </summary>
        private static void CashLookup(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CCash Cash = new CCash(DBInterface);
            short iItemId = iArg16(dicArgs, "iItemId");
            // Each table's key is parsed with the parser matching its key type; WriteLookup infers
            // that type from the table, so passing the wrong parser would not compile.
            Func<string, short> fnShort = s => short.Parse(s, CultureInfo.InvariantCulture);
            Func<string, int> fnInt = s => int.Parse(s, CultureInfo.InvariantCulture);
            switch (sArg(dicArgs, "table"))
            {
                case "Params":
                    // For Params, method GetParam prints the raw value and GetdtParam prints a
                    // date and time; both need sParam. Any other method, including none, falls
                    // through to the generic lookup with sParam used as the text key.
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

        /// <summary>
        /// Prints one record when the key parameter is present, parsed through Parse so bad text is
        /// a usage error, otherwise every record of the item.
        /// </summary>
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

        /// <summary>
        /// Produces the revenue-by-invoice report in one of three shapes chosen by method, which
        /// defaults to dsLines. All filters are parsed before the method is examined and are shared
        /// by all three. The optional ids must be typed with their a_ prefix.
        /// </summary>
        private static void Revenue(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            RptRevenueByInv Rpt = new RptRevenueByInv(DBInterface, eArg(dicArgs, "eLang", eLang_t.Hebrew));
            short iInvoiceItemId = iArg16(dicArgs, "iInvoiceItemId");
            DateTime dtStart = dtArg(dicArgs, "dtStart");
            DateTime dtEnd = dtArg(dicArgs, "dtEnd");
            eIncludeCouponsAndMimushim_t eIncludeCouponsAndMimushim = eArg(dicArgs, "eIncludeCouponsAndMimushim", eIncludeCouponsAndMimushim_t.None);
            bool bIncSalesSegment = bArg(dicArgs, "bIncSalesSegment", false);
            short iCashRegNo = iArg16(dicArgs, "iCashRegNo", 0);
            short a_iResItemId = iArg16(dicArgs, "a_iResItemId", 0);
            short a_iExtraId = iArg16(dicArgs, "a_iExtraId", 0);
            switch (sArg(dicArgs, "method", "dsLines"))
            {
                case "Lines":
                    foreach (RptRevenueByInvLine Line in Rpt.Lines(iInvoiceItemId, dtStart, dtEnd, eIncludeCouponsAndMimushim, bIncSalesSegment, iCashRegNo, a_iResItemId, a_iExtraId))
                    {
                        // Each line prints every public field declared by RptRevenueByInvLine with
                        // invariant formatting; unlike WriteLines, dates here keep their full
                        // default text.
                        Out.WriteLine(string.Join("\t", typeof(RptRevenueByInvLine).GetFields().Select(Field => Field.Name + "=" + Convert.ToString(Field.GetValue(Line), CultureInfo.InvariantCulture))));
                    }
                    break;
                case "Lines_GBDept":
                    foreach (KeyValuePair<string, RptRevenueByInvLine> Pair in Rpt.Lines_GBDept(iInvoiceItemId, dtStart, dtEnd, eIncludeCouponsAndMimushim, bIncSalesSegment, iCashRegNo, a_iResItemId, a_iExtraId))
                    {
                        // Each group prints its key followed by the three sums in the order
                        // cSumHayav, cSumPatur, cSumVat, with a dot as decimal separator.
                        Out.WriteLine(string.Join("\t", Pair.Key, Pair.Value.cSumHayav.ToString(CultureInfo.InvariantCulture), Pair.Value.cSumPatur.ToString(CultureInfo.InvariantCulture),
                            Pair.Value.cSumVat.ToString(CultureInfo.InvariantCulture)));
                    }
                    break;
                case "dsLines":
                    WriteTable(Rpt.dsLines(iInvoiceItemId, dtStart, dtEnd, eIncludeCouponsAndMimushim, bIncSalesSegment, iCashRegNo, a_iResItemId, a_iExtraId).Tables[0], Out);
                    break;
                default:
                    throw new UsageException("method is Lines, Lines_GBDept or dsLines");
            }
        }

        /// <summary>
        /// Runs the revenue dsLines query for the period dtStart to dtEnd and for dtPrevStart to
        /// dtPrevEnd, each on its own RptRevenueByInv, with identical filters. It prints the first
        /// table of the merge made by CStat2.dsMergeForComparingPeriods_RevenueByInv2.
        /// </summary>
        private static void RevenueCompare(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            eLang_t eLang = eArg(dicArgs, "eLang", eLang_t.Hebrew);
            short iInvoiceItemId = iArg16(dicArgs, "iInvoiceItemId");
            eIncludeCouponsAndMimushim_t eIncludeCouponsAndMimushim = eArg(dicArgs, "eIncludeCouponsAndMimushim", eIncludeCouponsAndMimushim_t.None);
            bool bIncSalesSegment = bArg(dicArgs, "bIncSalesSegment", false);
            short iCashRegNo = iArg16(dicArgs, "iCashRegNo", 0);
            short a_iResItemId = iArg16(dicArgs, "a_iResItemId", 0);
            short a_iExtraId = iArg16(dicArgs, "a_iExtraId", 0);
            DataSet dsRpt = new RptRevenueByInv(DBInterface, eLang).dsLines(iInvoiceItemId, dtArg(dicArgs, "dtStart"), dtArg(dicArgs, "dtEnd"),
                eIncludeCouponsAndMimushim, bIncSalesSegment, iCashRegNo, a_iResItemId, a_iExtraId);
            DataSet dsRpt_prev = new RptRevenueByInv(DBInterface, eLang).dsLines(iInvoiceItemId, dtArg(dicArgs, "dtPrevStart"), dtArg(dicArgs, "dtPrevEnd"),
                eIncludeCouponsAndMimushim, bIncSalesSegment, iCashRegNo, a_iResItemId, a_iExtraId);
            WriteTable(CStat2.dsMergeForComparingPeriods_RevenueByInv2(dsRpt, dsRpt_prev).Tables[0], Out);
        }

        /// <summary>
        /// Loads one reservation through CReservation.Fill and prints it as indented name=value
        /// lines: the Fill result, then the order, then each room with its coupons, nights, monthly
        /// payments and extras, then the order-level extras. Everything is printed even when Fill
        /// returns false.
        /// </summary>
        private static void Reservation(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            short iItemId = iArg16(dicArgs, "iItemId");
            CReservation Res = new CReservation();
            Res.DBInterface = DBInterface;
            DataSet dsReservationFormLines = null;
            // The client item id comes from WhoAmI for iItemId, and eLineType defaults to Order.
            // The monthly-payment flag is true for any value of the MnthlyPay_CoordinatePayments
            // parameter other than "0". dsReservationFormLines starts as null because a ref
            // argument must be assigned first.
            bool bFilled = Res.Fill(DBInterface.WhoAmI(iItemId).iClientsItemId, iItemId, eArg(dicArgs, "eLineType", eOrderLineType_t.Order),
                iArg32(dicArgs, "iOrderId"), iArg16(dicArgs, "iLang", 0), ref dsReservationFormLines,
                DBInterface.GetParam(iItemId, "MnthlyPay_CoordinatePayments") != "0", iArg32(dicArgs, "iReservationsLineId", 0), eResFill_t.DataRead);
            // Prints the prefix followed by " name=value" for each requested member, so the name
            // arrays below fix both the members and their order.
            Action<string, object, string[]> WriteFields = (sPrefix, oObject, aNames) =>
            {
                StringBuilder sb = new StringBuilder(sPrefix);
                foreach (string sName in aNames)
                {
                    System.Reflection.FieldInfo Field = oObject.GetType().GetField(sName);
                    // A public field is tried first, then a public property; a name that is
                    // neither makes GetProperty return null and the call throws, ending the run
                    // with exit code 1.
                    object oValue = Field != null ? Field.GetValue(oObject) : oObject.GetType().GetProperty(sName).GetValue(oObject);
                    string sValue = Convert.ToString(oValue, CultureInfo.InvariantCulture);
                    // Decimals always print with two places, so 12.5 prints as 12.50; dates print
                    // without a time; everything else uses invariant formatting.
                    if (oValue is decimal)
                    {
                        sValue = ((decimal)oValue).ToString("0.00", CultureInfo.InvariantCulture);
                    }
                    else if (oValue is DateTime)
                    {
                        sValue = ((DateTime)oValue).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    }
                    sb.Append(" " + sName + "=" + sValue);
                }
                Out.WriteLine(sb.ToString());
            };
            Out.WriteLine("Fill=" + bFilled);
            WriteFields("Order", Res, new[] { "iItemId", "iOrderId", "eLineType", "iStatus", "iClientId", "iAgentId", "eResMode", "eTariffType",
                "iCurrency", "cPrice", "cDiscount", "bPriceWithNoVat", "sCCard", "sRemark", "sDate", "iNights", "iRooms" });
            // A null room list is treated as empty. The two-space prefixes below mark records that
            // belong to the room above them.
            foreach (CSubItem SubItem in Res.lstSubItems ?? new List<CSubItem>())
            {
                WriteFields("Room", SubItem, new[] { "iLineId", "iResLineId", "iSubItemId", "sName", "iRoomId", "dtStart", "dtEnd", "iNights",
                    "iAdults", "iChilds", "iInfants", "eBoardBase", "cUnitPrice", "cDiscount", "cPrice", "bCoupon", "iClientId" });
                foreach (CCoupon Coupon in SubItem.lstCoupons)
                {
                    WriteFields("  Coupon", Coupon, new[] { "iCouponId", "sCouponNo", "cValue" });
                }
                // A missing night price list is replaced by an empty ArrayList so rooms without
                // one print no night lines.
                foreach (CResNightPrice Night in SubItem.ResNightPriceList == null ? new System.Collections.ArrayList() : SubItem.ResNightPriceList.lst)
                {
                    WriteFields("  Night", Night, new[] { "iIndex", "iAdults", "iChilds", "eBoardBase", "cPrice" });
                }
                foreach (CResMonthlyPaymentLine Payment in SubItem.lstMonthlyPayments)
                {
                    WriteFields("  Payment", Payment, new[] { "iPaymentIndex", "dtDate", "cAmount", "cPaid_ByClient" });
                }
                foreach (CAdd Add in SubItem.lstAdds)
                {
                    WriteFields("  Extra", Add, new[] { "iLineId", "iExtraId", "sDesc", "dtValue", "iQty", "cUnitPrice", "cDiscount", "cPrice", "bCoupon" });
                }
            }
            // Extras attached to the order itself, printed after all rooms without the indent used
            // for room extras.
            foreach (CAdd Add in Res.lstAdds)
            {
                WriteFields("Extra", Add, new[] { "iLineId", "iExtraId", "sDesc", "dtValue", "iQty", "cUnitPrice", "cDiscount", "cPrice", "bCoupon" });
            }
        }

        /// <summary>
        /// Prints the reservation form XML. iReservationLineId (spelled differently from
        /// reservation's iReservationsLineId) defaults to 0, bShowPaid to false and eResFormType to
        /// Booking. An empty result becomes an error with exit code 1.
        /// </summary>
        private static void ReservationForm(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            CReservation Res = new CReservation();
            Res.DBInterface = DBInterface;
            string sXml = Res.xmlReservationForm(iArg16(dicArgs, "iItemId"), iArg32(dicArgs, "iOrderId"), eArg(dicArgs, "eLineType", eOrderLineType_t.Order),
                iArg32(dicArgs, "iReservationLineId", 0), bArg(dicArgs, "bShowPaid", false), eArg(dicArgs, "eResFormType", eResFormType_t.Booking));
            if (sXml.Length == 0)
            {
                throw new Exception("the reservation form could not be built");
            }
            Out.WriteLine(sXml);
        }

        /// <summary>
        /// Recomputes the paid marks of an order through CPaidProcs.Upd_Paid_Marks and prints its
        /// result. It then prints the stored bPaid of every header row, room line and extra line,
        /// so the effect can be seen. iInvoiceItemId is required and iReservationsLineId defaults
        /// to 0.
        /// </summary>
        private static void PaidMarks(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            short iItemId = iArg16(dicArgs, "iItemId");
            int iOrderId = iArg32(dicArgs, "iOrderId");
            int iReservationsLineId = dicArgs.ContainsKey("iReservationsLineId") ? iArg32(dicArgs, "iReservationsLineId") : 0;
            eResPaidMark_WhatChanged_t eResPaidMark_WhatChanged = eArg(dicArgs, "eResPaidMark_WhatChanged", eResPaidMark_WhatChanged_t.General);
            CPaidProcs PaidProcs = new CPaidProcs(DBInterface);
            Out.WriteLine(PaidProcs.Upd_Paid_Marks(iArg16(dicArgs, "iInvoiceItemId"), iItemId, iOrderId, eResPaidMark_WhatChanged, iReservationsLineId));
            // Each header row's iLineType is used to fetch the rooms and extras that belong to it,
            // so an order with several header rows prints one group per row.
            foreach (DataRow dr in DBInterface.dsResHeader(iItemId, iOrderId, 0).Tables[0].Rows)
            {
                short iLineType = Convert.ToInt16(dr["iLineType"]);
                Out.WriteLine("order\tiOrderId=" + iOrderId + "\tbPaid=" + dr["bPaid"]);
                foreach (DataRow drLine in DBInterface.dsResLines(iItemId, iOrderId, iLineType).Tables[0].Rows)
                {
                    Out.WriteLine("room\tiLineId=" + drLine["iReservationsLineId"] + "\tiResLineId=" + drLine["iResLineId"] + "\tbPaid=" + drLine["bPaid"]);
                }
                foreach (DataRow drAdd in DBInterface.dsAdds(iItemId, iOrderId, iLineType).Tables[0].Rows)
                {
                    Out.WriteLine("extra\tiLineId=" + drAdd["iAddsLineId"] + "\tiResLineId=" + drAdd["iResLineId"] + "\tbPaid=" + drAdd["bPaid"]);
                }
            }
        }

        /// <summary>
        /// Prints three CPaidProcs tables in a row: paid per order, amount to pay, and paid per
        /// order by line.
        /// </summary>
        private static void Paid(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            short iItemId = iArg16(dicArgs, "iItemId");
            int iOrderId = iArg32(dicArgs, "iOrderId");
            CPaidProcs PaidProcs = new CPaidProcs(DBInterface);
            WriteTable(PaidProcs.dsPaidPerOrder(iItemId, iOrderId).Tables[0], Out);
            WriteTable(PaidProcs.dsReservationAmount_ToPay(iItemId, iOrderId).Tables[0], Out);
            // iInvoiceItemId is read only here, so when it is missing the first two tables have
            // already been printed before the usage error and exit code 2.
            WriteTable(PaidProcs.dsPaidPerOrderByLine(iArg16(dicArgs, "iInvoiceItemId"), iItemId, iOrderId).Tables[0], Out);
        }

        /// <summary>
        /// Sets a room status through RoomStatus and prints the GeneralResponse as JSON. eOrderType
        /// defaults to UNKNOWN, the order and line ids to 0, bHistory to false and iUpdateBy to 0,
        /// while iRoomStatus is required.
        /// </summary>
        private static void SetRoomStatus(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            GeneralResponse oResult = new RoomStatus(DBInterface).SetRoomStatus(iArg16(dicArgs, "iItemId"), eArg(dicArgs, "eOrderType", eOrderLineType_t.UNKNOWN),
                dicArgs.ContainsKey("iOrderId") ? iArg32(dicArgs, "iOrderId") : 0, iArg16(dicArgs, "iResLineId", 0),
                dicArgs.ContainsKey("iReservationLineId") ? iArg32(dicArgs, "iReservationLineId") : 0, iArg16(dicArgs, "iRoomStatus"),
                bArg(dicArgs, "bHistory", false), iArg16(dicArgs, "iUpdateBy", 0));
            Out.WriteLine(JsonConvert.SerializeObject(oResult));
        }

        /// <summary>
        /// Sets the reception status of one reservation line, with eRoomReceptionStatus defaulting
        /// to RecIn_Customer_noSmoke, and prints the result. It then prints the reception info
        /// table for the whole item, not only this line.
        /// </summary>
        private static void ReceptionStatus(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            short iItemId = iArg16(dicArgs, "iItemId");
            int iReservationsLineId = iArg32(dicArgs, "iReservationsLineId");
            eRoomReceptionStatus_t eRoomReceptionStatus = eArg(dicArgs, "eRoomReceptionStatus", eRoomReceptionStatus_t.RecIn_Customer_noSmoke);
            Out.WriteLine(new RoomStatus(DBInterface).SetRoomReceptionStatus(iItemId, iReservationsLineId, eRoomReceptionStatus));
            WriteTable(DBInterface.dsRoomReceptionInfo(iItemId).Tables[0], Out);
        }

        /// <summary>
        /// Runs a bookkeeping export for an invoice item, either printing its lines (lines=true) or
        /// writing files under sDirPath and printing the paths of the files that are new or changed
        /// in size. The exporter class depends on the bookkeeping software, which comes from the
        /// stored params unless overridden.
        /// </summary>
        private static void Export(BCDBInterface DBInterface, Dictionary<string, string> dicArgs, TextWriter Out)
        {
            // Repeated here so the DOS-862 lookup below also works when Run is called without
            // going through Main.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            short iInvoiceItemId = iArg16(dicArgs, "iInvoiceItemId");
            int iLastDepositExport_DepositId = dicArgs.ContainsKey("iLastDepositExport_DepositId") ? iArg32(dicArgs, "iLastDepositExport_DepositId") : 0;
            bool bLines = bArg(dicArgs, "lines", false);
            // Only file mode needs sDirPath; it is made absolute so the printed paths are
            // absolute. In lines mode the path stays empty.
            string sDirPath = bLines ? "" : Path.GetFullPath(sArg(dicArgs, "sDirPath"));
            HashExport.CBookKeepingExportParams Params = new HashExport.CBookKeepingExportParams(DBInterface, iInvoiceItemId);
            Params.InitParams();
            // InitParams must run first so that an absent eBookKeeperSoftware keeps the stored
            // value as its default.
            Params.eBookKeeperSoftware = eArg(dicArgs, "eBookKeeperSoftware", Params.eBookKeeperSoftware);
            HashExport.BCBookKeepingExport Export;
            switch (Params.eBookKeeperSoftware)
            {
                case HashExport.eBookKeeperSoftware_t.Zoom:
                    Export = new HashExport.CZoom();
                    break;
                case HashExport.eBookKeeperSoftware_t.BosaNova:
                    Export = new HashExport.CBosaNova();
                    break;
                case HashExport.eBookKeeperSoftware_t.One:
                    Export = new HashExport.COne();
                    break;
                case HashExport.eBookKeeperSoftware_t.NextERP:
                    // In lines mode sDirPath is empty, so the file name is just NextERP.txt.
                    Params.sFileName = Path.Combine(sDirPath, "NextERP.txt");
                    Export = new HashExport.CNextERP();
                    break;
                case HashExport.eBookKeeperSoftware_t.Hahsvshevet_Dos:
                    // This case uses the same exporter class as the default and differs only in
                    // these DOS flags and in the DOS-862 encoding for both output kinds.
                    Params.bHashDos = Params.bMOVEIN_DOsEncoding = Params.bHESHIN_DOsEncoding = true;
                    Params.MOVEIN_Encoding = Params.HESHIN_Encoding = Encoding.GetEncoding("DOS-862");
                    Export = new HashExport.CHashavshevet();
                    break;
                default:
                    Export = new HashExport.CHashavshevet();
                    break;
            }
            // With dtStart the export covers a date range and dtEnd is required; otherwise it
            // covers the invoice key range between iLastHashExport_InvoiceInternalKey and
            // iMax_InvoiceInternalKey, both required. iLastDepositExport_DepositId defaults to 0
            // in both cases.
            if (dicArgs.ContainsKey("dtStart"))
            {
                Export.StartParams(iInvoiceItemId, dtArg(dicArgs, "dtStart"), dtArg(dicArgs, "dtEnd"), iLastDepositExport_DepositId, DBInterface, Params);
            }
            else
            {
                Export.StartParams(iInvoiceItemId, iArg32(dicArgs, "iLastHashExport_InvoiceInternalKey"), iArg32(dicArgs, "iMax_InvoiceInternalKey"),
                    iLastDepositExport_DepositId, DBInterface, Params);
            }
            string sErrMsg = "";
            // Fill reports its reason through sErrMsg, which is appended to the exception text.
            if (!Export.Fill(ref sErrMsg))
            {
                throw new Exception("the export failed: " + sErrMsg);
            }
            if (bLines)
            {
                foreach (string sLine in Export.FileLines())
                {
                    Out.WriteLine(sLine);
                }
                return;
            }
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(sDirPath);
            // Records each existing file's size before writing so the loop below can tell which
            // files the export touched. Only the top level of the folder is scanned.
            Dictionary<string, long> dicBefore = Directory.GetFiles(sDirPath).ToDictionary(sPath => sPath, sPath => new FileInfo(sPath).Length);
            if (!Export.WriteToFile(sDirPath))
            {
                throw new Exception("writing the export files failed");
            }
            foreach (string sPath in Directory.GetFiles(sDirPath).OrderBy(sPath => sPath))
            {
                // A file counts as written when it is new or its length changed. A file rewritten
                // with the same length, say 100 bytes before and after, is not listed.
                if (!dicBefore.ContainsKey(sPath) || dicBefore[sPath] != new FileInfo(sPath).Length)
                {
                    Out.WriteLine(sPath);
                }
            }
        }
    }
}
