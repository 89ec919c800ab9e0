/*
 * Exercises the cleaning board, which the "cleanings" command prints as JSON, and the cleaning
 * report, which "cleanings-report" prints as a Fill header followed by tab-separated lines. Each
 * test seeds one hotel with Hotel. Dates are built from DateTime.Today through sDay, so stays,
 * arrivals and check-outs fall on the queried day on every run. Board rooms are looked up by room
 * id, with activity rows under negative ids, and report lines are looked up by room name and day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GalvaRix.Tests
{
    public class CleaningsTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture _Db;

        public CleaningsTests(DatabaseFixture Db)
        {
            _Db = Db;
        }

        /// <summary>
        /// Today plus iDays in the form both the seeded SQL and the command args use; -1 gives
        /// yesterday.
        /// </summary>
        private static string sDay(int iDays)
        {
            return DateTime.Today.AddDays(iDays).ToString("yyyy-MM-dd");
        }

        // Today: 101 arrival, 102 free for the arrival without a room, 103 out of order (last night tonight),
        // 201 stay with a manual deep cleaning, 202 check-out; 101 dirty since yesterday but marked clean by reception.
        private void Hotel(int iItemId)
        {
            _Db.Sql(string.Format(@"
                INSERT INTO ""tblParams"" VALUES ({0}, 'bMarkCleanRooms', 'True');
                INSERT INTO ""tblSubItems"" (""iItemId"",""iSubItemId"",""sName"",""iSort"") VALUES ({0},1,'Double',1),({0},2,'Suite',2);
                INSERT INTO ""tblRooms"" (""iItemId"",""iRoomId"",""iSubItemId"",""sRoomName"",""iSort"") VALUES
                    ({0},101,1,'101',1),({0},102,1,'102',2),({0},103,1,'103',3),({0},201,2,'201',4),({0},202,2,'202',5);
                INSERT INTO ""tblCleanTypes"" VALUES ({0},1,'Departure',true,0),({0},2,'Stay',false,1),({0},3,'Deep',false,0);
                INSERT INTO ""tblRoomsCleanTime"" VALUES ({0},0,101,1,30),({0},0,201,2,20),({0},0,201,3,90),({0},0,202,1,45),({0},1,1,2,25);
                INSERT INTO ""tblServiceWorkers"" (""iItemId"",""iWorkerId"",""sName"",""iWorkerType"") VALUES ({0},1,'Dana',2);
                INSERT INTO ""tblActivitiesTypes"" (""iItemId"",""iActivityId"",""sDesc"",""iDefaultCleanId"") VALUES ({0},1,'Pool',2);
                INSERT INTO ""tblOrders"" (""iItemId"",""iOrderId"") VALUES ({0},100),({0},101),({0},102),({0},103);
                INSERT INTO ""tblResLines"" (""iItemId"",""iReservationsLineId"",""iOrderId"",""iSubItemId"",""iRoomId"",""dtStart"",""dtEnd"",""iAdults"",""iChilds"",""sRemark"",""sOperationRemark"") VALUES
                    ({0},1,100,1,101,'{1}','{2}',2,0,'Late arrival','Extra towels'),
                    ({0},2,101,2,201,'{3}','{2}',2,1,'','Allergic'),
                    ({0},3,102,2,202,'{4}','{5}',2,0,'',''),
                    ({0},4,103,1,0,'{1}','{1}',1,0,'',''),
                    ({0},5,-1,1,103,'{5}','{1}',0,0,'','');
                INSERT INTO ""tblResNightPrice"" VALUES ({0},2,2,1,0,0);
                INSERT INTO ""tblCleaningsLines"" (""iItemId"",""iLineId"",""iRoomId"",""iSubItemId"",""dtDate"",""iCleanId"",""iServiceWorker"",""iLineStatus"",""sCleaningRemark"") VALUES
                    ({0},10,201,2,'{1}',3,1,0,'Carpet'),({0},11,101,1,'{5}',2,1,0,''),({0},12,102,1,'{5}',2,1,1,'');
                INSERT INTO ""tblRoomReceptionInfo"" (""iItemId"",""iRoomId"",""iLastAction"",""dtMarkClean"") VALUES ({0},101,1,'{1} 08:00');",
                iItemId, sDay(0), sDay(1), sDay(-2), sDay(-3), sDay(-1)));
        }

        /// <summary>
        /// Activity rows ("Actv") are stored under their negated id, so the activity with id 1
        /// becomes -1 and can't clash with a room of the same id. ToDictionary throws if a key
        /// repeats.
        /// </summary>
        private static Dictionary<int, JToken> Rooms(JObject Report)
        {
            return Report["Rooms"].ToDictionary(R => (int)R["Room"]["RoomId"] * ((string)R["Room"]["Type"] == "Actv" ? -1 : 1));
        }

        private Dictionary<int, JToken> Board(params string[] args)
        {
            return Rooms(JObject.Parse(_Db.Run(args)));
        }

        /// <summary>
        /// The first line must be the Fill=True header. Each later line is split on tabs, and each
        /// piece on its first '=', so a value that contains '=' is kept whole. TrimEnd removes a
        /// '\r' left by CRLF line ends.
        /// </summary>
        private List<Dictionary<string, string>> Report(params string[] args)
        {
            string[] aLines = _Db.Run(args).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.StartsWith("Fill=True", aLines[0]);
            return aLines.Skip(1).Select(s => s.TrimEnd('\r').Split('\t').ToDictionary(p => p.Substring(0, p.IndexOf('=')), p => p.Substring(p.IndexOf('=') + 1))).ToList();
        }

        /// <summary>
        /// Single throws on zero or several matches, so each call also checks that the room appears
        /// exactly once on that day.
        /// </summary>
        private static Dictionary<string, string> Line(List<Dictionary<string, string>> lstLines, string sRoomName, int iDays)
        {
            return lstLines.Single(L => L["sRoomName"] == sRoomName && L["dtDate"] == sDay(iDays));
        }

        [Fact]
        public void CleaningsBoardGivesArrivalsStaysCheckOutsAndCleanings()
        {
            Hotel(1);
            JObject Report = JObject.Parse(_Db.Run("cleanings", "ItemId=1", "Start=" + sDay(0)));
            Assert.True((bool)Report["ShowRoomCleanIcon"]);
            Assert.Equal(new[] { "Departure", "Stay", "Deep" }, Report["CleanTypes"].Select(T => (string)T["Item2"]));
            Assert.Equal("Dana", (string)Report["Cleaners"][0]["Item2"]);
            Dictionary<int, JToken> dicRooms = Rooms(Report);
            JToken Arrival = dicRooms[101]["Room"];
            Assert.True((bool)Arrival["Arrive"]);
            Assert.Equal("Late arrival  <br />Extra towels", (string)Arrival["Remark"]);
            JToken Stay = dicRooms[201]["Room"];
            Assert.True((bool)Stay["Stay"]);
            Assert.Equal(new[] { 2, 1 }, new[] { (int)Stay["Adults"], (int)Stay["Children"] });
            JToken Out = dicRooms[202];
            Assert.Equal(3, (int)Out["Room"]["ReservationLineId"]);
            Assert.Equal("Departure", (string)Out["Cleanings"][0]);
            Assert.Equal(45.0, (double)Out["Room"]["Dates"][0]["CleanTime"]);
            Assert.Equal("Stay", (string)dicRooms[-1]["Cleanings"][0]);
        }

        [Fact]
        public void BoardGivesFreeRoomManualCleaningAndReceptionMarkAndLeavesOutOfOrderRoomOff()
        {
            Hotel(2);
            Dictionary<int, JToken> dicRooms = Board("cleanings", "ItemId=2", "Start=" + sDay(0));
            Assert.Equal(new[] { -1, 101, 102, 201, 202 }, dicRooms.Keys.OrderBy(i => i));
            Assert.Equal(4, (int)dicRooms[102]["Room"]["ReservationLineId"]);
            Assert.True((bool)dicRooms[102]["Room"]["Arrive"]);
            JToken Manual = dicRooms[201];
            Assert.Equal("Deep", (string)Manual["Cleanings"][0]);
            Assert.Equal("Dana", (string)Manual["Cleaner"]);
            Assert.Equal("Carpet", (string)Manual["Room"]["Remark"]);
            Assert.Equal(90.0, (double)Manual["Room"]["Dates"][0]["CleanTime"]);
            Assert.False((bool)Manual["Room"]["Dates"][0]["Clean"]);
            JToken Marked = dicRooms[101]["Room"]["Dates"][0];
            Assert.True((bool)Marked["Clean"]);
            Assert.True((bool)Marked["IsMarkedClean"]);
        }

        /// <summary>
        /// Each Cleanings array has one entry per day from Start to End, four here, with null on
        /// days that have no cleaning. The activity row gets Stay on all four days.
        /// </summary>
        [Fact]
        public void WeekBoardGivesOneColumnADayWithTheCleanings()
        {
            Hotel(3);
            Dictionary<int, JToken> dicRooms = Board("cleanings", "ItemId=3", "Start=" + sDay(0), "End=" + sDay(3), "Period=Morning");
            Assert.Equal(new[] { "Deep", "Stay", "Departure", null }, dicRooms[201]["Cleanings"].Select(C => (string)C));
            Assert.Equal(new[] { null, "Stay", "Departure", null }, dicRooms[101]["Cleanings"].Select(C => (string)C));
            Assert.Equal(4, dicRooms[-1]["Cleanings"].Count(C => (string)C == "Stay"));
        }

        /// <summary>
        /// Six lines: the five rooms plus the activity row. Unlike the board, the report lists
        /// out-of-order room 103, flagged bOOO. Remarks are joined with a literal backslash-n, and
        /// dCleanTime comes from the same minutes the board shows.
        /// </summary>
        [Fact]
        public void CleaningsReportGivesEachRoomForTheNight()
        {
            Hotel(4);
            List<Dictionary<string, string>> lstLines = Report("cleanings-report", "iItemId=4", "dtDate=" + sDay(0));
            Assert.Equal(6, lstLines.Count);
            Dictionary<string, string> Arrival = Line(lstLines, "101", 0);
            Assert.Equal(new[] { "True", "True", "1", "2", "2" }, new[] { Arrival["bCheckIn"], Arrival["bClean"], Arrival["iCurNight"], Arrival["iTotalNights"], Arrival["iPersons"] });
            Assert.Equal("Late arrival\\n Extra towels", Arrival["sRemark"]);
            Assert.Equal("4", Line(lstLines, "102", 0)["iReservationsLineId"]);
            Assert.Equal("True", Line(lstLines, "103", 0)["bOOO"]);
            Dictionary<string, string> Stay = Line(lstLines, "201", 0);
            Assert.Equal(new[] { "3", "4", "1", "Deep", "90", "1", "Carpet", "False" }, new[] { Stay["iCurNight"], Stay["iTotalNights"], Stay["iAdults"], Stay["sClean"], Stay["dCleanTime"], Stay["iServiceWorker"], Stay["sRemark"], Stay["bClean"] });
            Dictionary<string, string> Out = Line(lstLines, "202", 0);
            Assert.Equal(new[] { "True", "Departure", "45", "3" }, new[] { Out["bCheckOut"], Out["sClean"], Out["dCleanTime"], Out["iReservationsLineId"] });
            Assert.Equal("Stay", Line(lstLines, "Pool", 0)["sClean"]);
        }

        /// <summary>
        /// With ePeriod=Morning the report covers seven days, so there are 42 lines (six rows a
        /// day). The extra out-of-order line puts room 102 out of order on days 2 through 4, so
        /// both its start day and its end day count.
        /// </summary>
        [Fact]
        public void WeekReportGivesSevenDaysOfCleaningsAndOutOfOrder()
        {
            Hotel(5);
            _Db.Sql(string.Format(@"INSERT INTO ""tblResLines"" (""iItemId"",""iReservationsLineId"",""iOrderId"",""iSubItemId"",""iRoomId"",""dtStart"",""dtEnd"") VALUES (5,6,-1,1,102,'{0}','{1}');", sDay(2), sDay(4)));
            List<Dictionary<string, string>> lstLines = Report("cleanings-report", "iItemId=5", "dtDate=" + sDay(0), "ePeriod=Morning");
            Assert.Equal(42, lstLines.Count);
            Assert.Equal(new[] { "Stay", "Departure", "" }, new[] { 1, 2, 3 }.Select(i => Line(lstLines, "101", i)["sClean"]));
            Assert.Equal(new[] { "False", "True", "True", "True", "False" }, new[] { 1, 2, 3, 4, 5 }.Select(i => Line(lstLines, "102", i)["bOOO"]));
        }

        /// <summary>
        /// With bMarkCleanRooms set to False, every line is clean and has no clean id and no
        /// reservation line.
        /// </summary>
        [Fact]
        public void ReportWithoutCleaningMarksLeavesEveryRoomClean()
        {
            Hotel(6);
            _Db.Sql(@"UPDATE ""tblParams"" SET ""sValue"" = 'False' WHERE ""iItemId"" = 6;");
            List<Dictionary<string, string>> lstLines = Report("cleanings-report", "iItemId=6", "dtDate=" + sDay(0));
            Assert.All(lstLines, L => Assert.Equal(new[] { "True", "0", "0" }, new[] { L["bClean"], L["iCleanId"], L["iReservationsLineId"] }));
        }
    }
}
