/*
 * Tests a caching layer, CCash, and the cash-* commands that expose it through the fixture's Run.
 * Run prints one row per line as tab-separated name=value fields. Each test seeds its own item id
 * with Hotel or raw SQL, because the DatabaseFixture instance is shared by every test in the
 * class. Command tests parse the printed rows with Lines, Field and Fields. Cache tests build a
 * CCash on the fixture's connection string, then either change rows behind it and call MarkDirty
 * or Clear, or count Npgsql activities with Calls to tell a cache hit from a database read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using EZCommon;
using EZCommon.Cash_Interface;
using GalvaRix.Cash;
using Xunit;

namespace GalvaRix.Tests
{
    public class CashTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture _Db;
        /// <summary>
        /// The day on which Hotel's three orders and both reservation lines start; tests pass it as
        /// the day key to Orders.Get and MarkDirty.
        /// </summary>
        private static readonly DateTime dt10 = new DateTime(2026, 3, 10);

        public CashTests(DatabaseFixture Db)
        {
            _Db = Db;
        }

        /// <summary>
        /// Seeds one item's rows: the item iItemId and a son iItemId + 50 whose parent is iItemId,
        /// so Hotel(5) gives items 5 and 55. Orders 100 and 101 have status 1 and 102 has status 2.
        /// Extra 5 is timed and extra 6 is not. Adds 1001 to 1003 share one dtValue far before
        /// dt10, while 1000 sits on the day after dt10 and has two activity slots. The type-5 joins
        /// include one inactive row, and the two worker shifts lie on consecutive days.
        /// </summary>
        private void Hotel(int iItemId)
        {
            _Db.Sql(string.Format(@"
                INSERT INTO ""tblItems"" (""iItemId"",""iParentItemId"",""sName"") VALUES ({0},{0},'Sea Hotel'),({1},{0},'Sea Spa');
                INSERT INTO ""tblOrders"" (""iItemId"",""iOrderId"",""iStatus"",""dtStart"",""iClientId"",""sRemark"") VALUES
                    ({0},100,1,'2026-03-10',500,'honeymoon'),({0},101,1,'2026-03-10',501,''),({0},102,2,'2026-03-10',502,'');
                INSERT INTO ""tblResLines"" (""iItemId"",""iReservationsLineId"",""iOrderId"",""iSubItemId"",""dtStart"",""dtEnd"") VALUES
                    ({0},1,100,1,'2026-03-10','2026-03-11'),({0},2,101,1,'2026-03-10','2026-03-10');
                INSERT INTO ""tblExtras"" (""iItemId"",""iExtraId"",""sDesc"",""bTiming"") VALUES ({0},5,'Massage',true),({0},6,'Wine',false);
                INSERT INTO ""tblAdds"" (""iItemId"",""iAddsLineId"",""iOrderId"",""iReservationsLineId"",""iExtraId"",""dtValue"",""sAdds"") VALUES
                    ({0},1000,100,1,5,'2026-03-11','10:30'),({0},1001,100,0,6,'2000-01-01',''),({0},1002,101,0,5,'2000-01-01','16:00'),({0},1003,102,0,5,'2000-01-01','');
                INSERT INTO ""tblActivities"" (""iItemId"",""iAddsLineId"",""iIndex"",""dtStart"",""dtEnd"",""iWorkerId"",""sGuestName"") VALUES
                    ({0},1000,1,'2026-03-11 10:30','2026-03-11 11:20',3,'Dana'),({0},1000,2,'2026-03-11 11:30','2026-03-11 12:20',4,'Avi');
                INSERT INTO ""tblWorkersScheduler"" (""iItemId"",""iLineId"",""iWorkerId"",""dtStart"",""dtEnd"") VALUES
                    ({0},1,3,'2026-03-11 08:00','2026-03-11 16:00'),({0},2,4,'2026-03-12 08:00','2026-03-12 16:00');
                INSERT INTO ""tblJoin"" (""iItemId"",""iJoinType"",""iLeftId"",""iRightId"",""sText"",""bActive"") VALUES
                    ({0},5,9,5,'massage',true),({0},5,9,6,'old',false),({0},5,10,5,'',true);
                INSERT INTO ""tblParams"" (""iItemId"",""sKey"",""sValue"",""dtValue"") VALUES ({0},'bSpa','True',NULL),({0},'dtSeason','','2026-06-01');
                INSERT INTO ""tblClients"" (""iItemId"",""iClientId"",""sFullName"") VALUES ({0},500,'Dana Levi');", iItemId, iItemId + 50));
        }

        /// <summary>
        /// Splits Run's output into rows and drops empty entries, so a trailing newline adds
        /// nothing and a command with no rows gives an empty array, which the Assert.Empty checks
        /// rely on.
        /// </summary>
        private string[] Lines(params string[] args)
        {
            return _Db.Run(args).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Finds the tab-separated field whose text starts with sName followed by "=" and returns
        /// what follows. Including "=" stops a name from matching a longer name with the same
        /// start. First throws when the row has no such field, so an absent column fails the test
        /// instead of yielding an empty value.
        /// </summary>
        private static string Field(string sLine, string sName)
        {
            return sLine.Split('\t').First(s => s.StartsWith(sName + "=")).Substring(sName.Length + 1);
        }

        /// <summary>
        /// Joins one field of every row with commas, so the rows' order is part of each assertion,
        /// e.g. "100,101,102".
        /// </summary>
        private static string Fields(string[] aLines, string sName)
        {
            return string.Join(",", aLines.Select(s => Field(s, sName)));
        }

        /// <summary>
        /// Counts the Npgsql activities started while fn runs as a measure of database round trips;
        /// zero means the call was answered without the database.
        /// </summary>
        private static int Calls(Action fn)
        {
            int iCalls = 0;
            // The listener sees activities from every thread in the process, so only those started
            // on the calling thread are counted and tests running in parallel do not add to the
            // count.
            int iThread = Environment.CurrentManagedThreadId;
            using (ActivityListener Listener = new ActivityListener())
            {
                Listener.ShouldListenTo = Source => Source.Name == "Npgsql";
                // Without a sampling result that records, no activity is created and
                // ActivityStarted never fires, so every count would be zero.
                Listener.Sample = (ref ActivityCreationOptions<ActivityContext> Options) => ActivitySamplingResult.AllData;
                Listener.ActivityStarted = Act => { if (Environment.CurrentManagedThreadId == iThread) { iCalls++; } };
                // Disposing the listener at the end of the using block unregisters it, so nothing
                // after fn is counted.
                ActivitySource.AddActivityListener(Listener);
                fn();
            }
            return iCalls;
        }

        [Fact]
        public void CashOrdersGivesOrdersLinesAndExtras()
        {
            Hotel(1);
            // Listing by day gives all three seeded orders in id order, including 102, whose
            // status is 2.
            string[] aOrders = Lines("cash-orders", "table=Orders", "iItemId=1", "dtValue=2026-03-10");
            Assert.Equal("100,101,102", Fields(aOrders, "iOrderId"));
            Assert.Equal("honeymoon", Field(aOrders[0], "sRemark"));
            Assert.Equal("500", Field(Lines("cash-orders", "table=Orders", "iItemId=1", "iOrderId=100")[0], "iClientId"));
            Assert.Equal("1", Fields(Lines("cash-orders", "table=ResLines", "iItemId=1", "iOrderId=100"), "iLineId"));
            Assert.Equal("1", Fields(Lines("cash-orders", "table=ResLines", "iItemId=1", "dtStart=2026-03-11", "dtEnd=2026-03-12"), "iLineId"));
            Assert.Equal("2026-03-10", Field(Lines("cash-orders", "table=ResLines", "iItemId=1", "iLineId=2")[0], "dtEnd"));
            // Order 100 owns adds 1000 and 1001; 1002 and 1003 belong to other orders.
            Assert.Equal("1000,1001", Fields(Lines("cash-orders", "table=Adds", "iItemId=1", "iOrderId=100"), "iLineId"));
            // By dtValue only 1000 matches the day after dt10; the other adds hold the older
            // seeded value.
            Assert.Equal("1000", Fields(Lines("cash-orders", "table=Adds", "iItemId=1", "dtValue=2026-03-11"), "iLineId"));
        }

        [Fact]
        public void CashBoardListsTheTimedExtrasOfActiveOrders()
        {
            Hotel(2);
            // The board takes adds whose extra is timed and whose order is active. Adds 1000 and
            // 1002 qualify, 1001 is on untimed extra 6, and 1003 belongs to order 102, the only
            // status-2 order. Rows come sorted by their board day.
            string[] aMonth = Lines("cash-board", "iItemId=2", "iYear=2026", "iMonth=3");
            Assert.Equal("1002,1000", Fields(aMonth, "iLineId"));
            // The own dtValue of 1002 is the old seeded one, so its board day is its order's
            // dtStart and bParentdtValue is True. 1000 keeps its own day and shows False. That is
            // why 1002, on dt10, sorts before 1000, on the next day.
            Assert.Equal("2026-03-10,2026-03-11", Fields(aMonth, "dtValue"));
            Assert.Equal("True,False", Fields(aMonth, "bParentdtValue"));
            // The client id comes from each line's order: order 101 belongs to client 501, order
            // 100 to client 500.
            Assert.Equal("501,500", Fields(aMonth, "iParentClientId"));
            // Filtering by dt10 uses the board day, so only 1002, which took its order's day, is
            // left.
            Assert.Equal("1002", Fields(Lines("cash-board", "iItemId=2", "dtValue=2026-03-10"), "iLineId"));
        }

        [Fact]
        public void CashActivitiesGivesASlotTheSlotsOfALineAndOfADay()
        {
            Hotel(3);
            // iAddsLineId together with iIndex picks one slot; without iIndex all slots of the
            // line come in index order.
            Assert.Equal("Avi", Field(Lines("cash-activities", "iItemId=3", "iAddsLineId=1000", "iIndex=2")[0], "sGuestName"));
            Assert.Equal("1,2", Fields(Lines("cash-activities", "iItemId=3", "iAddsLineId=1000"), "iIndex"));
            string[] aDay = Lines("cash-activities", "iItemId=3", "dtDate=2026-03-11");
            Assert.Equal("Dana,Avi", Fields(aDay, "sGuestName"));
            Assert.Equal("2026-03-11 10:30", Field(aDay[0], "dtStart"));
            // The following day has no activities, so the command prints no rows.
            Assert.Empty(Lines("cash-activities", "iItemId=3", "dtDate=2026-03-12"));
        }

        [Fact]
        public void CashShiftsGivesTheShiftsOfADay()
        {
            Hotel(4);
            string[] aShifts = Lines("cash-shifts", "iItemId=4", "dtDate=2026-03-12");
            Assert.Equal("2", Fields(aShifts, "iLineId"));
            Assert.Equal("4", Field(aShifts[0], "iWorkerId"));
        }

        [Fact]
        public void CashItemsGivesTheItemAndItsSons()
        {
            Hotel(5);
            // Item 5 is its own parent, yet GetSons returns only 55; GetMe_n_Sons puts the item
            // itself first. Without a method the command prints the item's own row.
            Assert.Equal("55", Fields(Lines("cash-items", "iItemId=5", "method=GetSons"), "iItemId"));
            Assert.Equal("5,55", Fields(Lines("cash-items", "iItemId=5", "method=GetMe_n_Sons"), "iItemId"));
            Assert.Equal("Sea Hotel", Field(Lines("cash-items", "iItemId=5")[0], "sName"));
        }

        [Fact]
        public void CashJoinsListsActiveRowsAndGivesOnePair()
        {
            Hotel(6);
            // The joins are seeded with iJoinType 5. Listing by TreatsToExtra returns the active
            // rows with left ids 9 and 10, and the inactive pair (9, 6) is left out.
            Assert.Equal("9,10", Fields(Lines("cash-joins", "iItemId=6", "eJoinType=TreatsToExtra"), "iLeftId"));
            // Narrowing to left id 9 leaves only the active right id 5.
            Assert.Equal("5", Fields(Lines("cash-joins", "iItemId=6", "eJoinType=TreatsToExtra", "iLeftId=9"), "iRightId"));
            // Asking for one exact pair returns it even when it is inactive, with its text and
            // bActive False.
            string sPair = Lines("cash-joins", "iItemId=6", "eJoinType=TreatsToExtra", "iLeftId=9", "iRightId=6")[0];
            Assert.Equal("old", Field(sPair, "sText"));
            Assert.Equal("False", Field(sPair, "bActive"));
            // Another join type finds none of these rows, whether or not a left id is given.
            Assert.Empty(Lines("cash-joins", "iItemId=6", "eJoinType=MealExtra", "iLeftId=9"));
            Assert.Empty(Lines("cash-joins", "iItemId=6", "eJoinType=MealExtra"));
        }

        [Fact]
        public void CashTranslateFallsBackToHebrewThenToTheWord()
        {
            // Massage has a text only in language 0 and Wine only in language 1. Trim removes the
            // line end from the printed result.
            _Db.Sql(@"INSERT INTO ""tblTranslate"" (""sKey"",""iLang"",""sText"") VALUES ('Massage',0,'עיסוי'),('Wine',1,'Red wine')");
            // Wine has a text in the requested language, so that text is printed. Massage has only
            // the language-0 text, which is used as the fallback. Pool has no row, so the word
            // itself comes back.
            Assert.Equal("Red wine", _Db.Run("cash-translate", "eLang=English", "sWord=Wine").Trim());
            Assert.Equal("עיסוי", _Db.Run("cash-translate", "eLang=English", "sWord=Massage").Trim());
            Assert.Equal("Pool", _Db.Run("cash-translate", "eLang=English", "sWord=Pool").Trim());
        }

        [Fact]
        public void CashLookupGivesOneRowAllRowsAndParams()
        {
            Hotel(7);
            // Listing Params prints each key as sParam. GetParam prints the raw sValue and
            // GetdtParam prints the dtValue with hours and minutes, each as a single line without
            // field names.
            Assert.Equal("bSpa,dtSeason", Fields(Lines("cash-lookup", "table=Params", "iItemId=7"), "sParam"));
            Assert.Equal("True", _Db.Run("cash-lookup", "table=Params", "iItemId=7", "method=GetParam", "sParam=bSpa").Trim());
            Assert.Equal("2026-06-01 00:00", _Db.Run("cash-lookup", "table=Params", "iItemId=7", "method=GetdtParam", "sParam=dtSeason").Trim());
            Assert.Equal("500", Fields(Lines("cash-lookup", "table=Clients", "iItemId=7"), "iClientId"));
            // ItemExtrasPriceList is read by extra id and carries the extra's description.
            Assert.Equal("Massage", Field(Lines("cash-lookup", "table=ItemExtrasPriceList", "iItemId=7", "iExtraId=5")[0], "sDesc"));
        }

        [Fact]
        public void ASecondReadIsServedWithoutTheDatabase()
        {
            // Each pair reads the same key twice on one CCash: the first read must reach the
            // database and the second must not. The three pairs cover a day list, a parameter and
            // a per-order list.
            Hotel(8);
            CCash Cash = new CCash(new BCDBInterface(_Db.sConnectionString));
            Assert.NotEqual(0, Calls(() => Cash.Orders.Get(8, dt10)));
            Assert.Equal(0, Calls(() => Cash.Orders.Get(8, dt10)));
            Assert.NotEqual(0, Calls(() => Cash.Params.GetParam(8, "bSpa")));
            Assert.Equal(0, Calls(() => Cash.Params.GetParam(8, "bSpa")));
            Assert.NotEqual(0, Calls(() => Cash.Adds.Get(8, 100, 0)));
            Assert.Equal(0, Calls(() => Cash.Adds.Get(8, 100, 0)));
        }

        [Fact]
        public void MarkDirtyMakesTheNextReadReloadTheChangedRow()
        {
            Hotel(9);
            CCash Cash = new CCash(new BCDBInterface(_Db.sConnectionString));
            // Warms the cache for every key checked below before the rows are changed directly in
            // the database.
            Cash.Orders.Get(9, dt10);
            Cash.Adds.Get(9, new DateTime(2026, 3, 11));
            Cash.Adds.Get(9, 100, 0);
            Cash.ResLines.Get(9, 100, 0);
            Cash.Params.Get(9, "bSpa");
            // Order 103 is new and was never cached. The adds update touches 1000 and 1001, and
            // the resline and param updates touch every row of item 9.
            _Db.Sql(@"UPDATE ""tblOrders"" SET ""sRemark"" = 'late' WHERE ""iItemId"" = 9 AND ""iOrderId"" = 100;
                INSERT INTO ""tblOrders"" (""iItemId"",""iOrderId"",""dtStart"") VALUES (9,103,'2026-03-10');
                UPDATE ""tblAdds"" SET ""sAdds"" = '12:00' WHERE ""iItemId"" = 9 AND ""iAddsLineId"" IN (1000, 1001);
                UPDATE ""tblResLines"" SET ""iRoomId"" = 7 WHERE ""iItemId"" = 9;
                UPDATE ""tblParams"" SET ""sValue"" = 'False' WHERE ""iItemId"" = 9");
            // Before any MarkDirty the reads still give the cached values, which shows that the
            // later changes come from the marks.
            Assert.Equal("honeymoon", Cash.Orders.Get(9, dt10)[0].sRemark);
            Assert.Equal("True", Cash.Params.GetParam(9, "bSpa"));

            // Marking 103, a row the cache never held, adds it to the cached day list. Each adds
            // line is marked with the dtValue it holds in the database, so both the list for the
            // day after dt10 and order 100's list are refreshed.
            Cash.Orders.MarkDirty(9, 100, 0, dt10);
            Cash.Orders.MarkDirty(9, 103, 0, dt10);
            Cash.Adds.MarkDirty(9, 1000, 100, 0, new DateTime(2026, 3, 11));
            Cash.Adds.MarkDirty(9, 1001, 100, 0, new DateTime(2000, 1, 1));
            Cash.ResLines.MarkDirty(9, 100, 0);
            Cash.Params.MarkDirty(9, "bSpa");
            // The day list keeps id order after the new order is merged in.
            List<bxOrders> lstOrders = Cash.Orders.Get(9, dt10);
            Assert.Equal("100,101,102,103", string.Join(",", lstOrders.Select(O => O.iOrderId)));
            Assert.Equal("late", lstOrders[0].sRemark);
            Assert.Equal("12:00", Cash.Adds.Get(9, new DateTime(2026, 3, 11)).Single().sAdds);
            Assert.Equal("12:00", Cash.Adds.Get(9, 100, 0).Single(A => A.iLineId == 1001).sAdds);
            // Only order 100's reslines and only bSpa among the params were marked, and the
            // asserts read exactly those keys.
            Assert.Equal(7, Cash.ResLines.Get(9, 100, 0).Single().iRoomId);
            Assert.Equal("False", Cash.Params.GetParam(9, "bSpa"));
        }

        [Fact]
        public void ALineMovedToAnotherDateLeavesTheOldDaysIndex()
        {
            Hotel(10);
            CCash Cash = new CCash(new BCDBInterface(_Db.sConnectionString));
            DateTime dt11 = new DateTime(2026, 3, 11);
            DateTime dt12 = new DateTime(2026, 3, 12);
            // Loads the day lists the rows will leave: orders on dt10, and adds and shifts on the
            // next day.
            Cash.Orders.Get(10, dt10);
            Cash.Adds.Get(10, dt11);
            Cash.WorkersScheduler.Get(10, dt11);
            // Moves order 100, add 1000 and shift 1 to the later day, and inserts order 103 and
            // add 1004 there without marking them.
            _Db.Sql(@"UPDATE ""tblOrders"" SET ""dtStart"" = '2026-03-12' WHERE ""iItemId"" = 10 AND ""iOrderId"" = 100;
                INSERT INTO ""tblOrders"" (""iItemId"",""iOrderId"",""dtStart"") VALUES (10,103,'2026-03-12');
                UPDATE ""tblAdds"" SET ""dtValue"" = '2026-03-12' WHERE ""iItemId"" = 10 AND ""iAddsLineId"" = 1000;
                INSERT INTO ""tblAdds"" (""iItemId"",""iAddsLineId"",""iOrderId"",""dtValue"") VALUES (10,1004,101,'2026-03-12');
                UPDATE ""tblWorkersScheduler"" SET ""dtStart"" = '2026-03-12 07:00', ""dtEnd"" = '2026-03-12 15:00' WHERE ""iItemId"" = 10 AND ""iLineId"" = 1");
            // Each mark passes only the row's new day, so the cache itself has to find and drop
            // the entry under the day it was cached on.
            Cash.Orders.MarkDirty(10, 100, 0, dt12);
            Cash.Adds.MarkDirty(10, 1000, 100, 0, dt12);
            Cash.WorkersScheduler.MarkDirty(10, 1, dt12);
            // The old day lists lose the moved rows without any other mark.
            Assert.Equal("101,102", string.Join(",", Cash.Orders.Get(10, dt10).Select(O => O.iOrderId)));
            Assert.Empty(Cash.Adds.Get(10, dt11));
            Assert.Empty(Cash.WorkersScheduler.Get(10, dt11));
            Assert.Equal("100,103", string.Join(",", Cash.Orders.Get(10, dt12).Select(O => O.iOrderId)));
            Assert.Equal("1000,1004", string.Join(",", Cash.Adds.Get(10, dt12).Select(A => A.iLineId)));
            Assert.Equal("1,2", string.Join(",", Cash.WorkersScheduler.Get(10, dt12).Select(W => W.iLineId)));
            // After that load the later day is cached, so a repeat read costs no database call.
            Assert.Equal(0, Calls(() => Cash.Orders.Get(10, dt12)));
        }

        [Fact]
        public void ClearEmptiesOneItemOnly()
        {
            Hotel(11);
            Hotel(12);
            CCash Cash = new CCash(new BCDBInterface(_Db.sConnectionString));
            // Both items are cached before one update changes order 100 of each.
            Cash.Orders.Get(11, 100, 0);
            Cash.Orders.Get(12, 100, 0);
            _Db.Sql(@"UPDATE ""tblOrders"" SET ""sRemark"" = 'late' WHERE ""iOrderId"" = 100 AND ""iItemId"" IN (11, 12)");
            // Clear drops only item 11's entries: item 11 reloads the new remark, while item 12
            // still returns the cached one.
            Cash.Clear(11);
            Assert.Equal("late", Cash.Orders.Get(11, 100, 0).sRemark);
            Assert.Equal("honeymoon", Cash.Orders.Get(12, 100, 0).sRemark);
        }

        [Fact]
        public void AMissingKeyGivesThePlaceholder()
        {
            // Item 13 is never seeded. Reads of absent keys return a default object: status 0,
            // dtStart of today, the requested key echoed back, an inactive join, and a reservation
            // line status of 0.
            CCash Cash = new CCash(new BCDBInterface(_Db.sConnectionString));
            bxOrders Order = Cash.Orders.Get(13, 999, 0);
            Assert.Equal(0, Order.iStatus);
            Assert.Equal(DateTime.Today, Order.dtStart);
            Assert.Equal("none", Cash.Params.Get(13, "none").sParam);
            Assert.False(Cash.tblJoins.Get(13, eJoinType_t.MealExtra, 1, 2).bActive);
            Assert.Equal(0, Cash.ResLines.Get(13, 999).iLineStatus);
        }

        [Fact]
        public void AnOrderStoredUnderAnotherLineTypeIsNotTheOrderOfLineTypeZero()
        {
            // Order 104 exists only with iLineType 5; no Hotel seed uses that order id.
            _Db.Sql(@"INSERT INTO ""tblOrders"" (""iItemId"",""iOrderId"",""iLineType"",""iStatus"",""iClientId"") VALUES (14,104,5,1,500)");
            // Without iLineType the read does not find the stored row and prints the default
            // status 0. Only with iLineType=5 is the stored client 500 found.
            Assert.Equal("0", Field(Lines("cash-orders", "table=Orders", "iItemId=14", "iOrderId=104")[0], "iStatus"));
            Assert.Equal("500", Field(Lines("cash-orders", "table=Orders", "iItemId=14", "iOrderId=104", "iLineType=5")[0], "iClientId"));
        }

        [Fact]
        public void ReadsReturnCopies()
        {
            Hotel(14);
            CCash Cash = new CCash(new BCDBInterface(_Db.sConnectionString));
            // Each read hands out its own object, so changing a returned order, an order inside a
            // day list or a client leaves later reads unchanged.
            Cash.Orders.Get(14, 100, 0).sRemark = "changed";
            Cash.Orders.Get(14, dt10)[0].sRemark = "changed";
            Cash.Clients.Get(14, 500).sFullName = "changed";
            Assert.Equal("honeymoon", Cash.Orders.Get(14, 100, 0).sRemark);
            Assert.Equal("honeymoon", Cash.Orders.Get(14, dt10)[0].sRemark);
            Assert.Equal("Dana Levi", Cash.Clients.Get(14, 500).sFullName);
        }

        [Fact]
        public void ALaterRangeFindsALineOnDaysAnEarlierRangeLeftOut()
        {
            Hotel(15);
            CCash Cash = new CCash(new BCDBInterface(_Db.sConnectionString));
            Cash.ResLines.Get(15, dt10, dt10);
            Assert.Equal(new[] { 1 }, Cash.ResLines.Get(15, dt10.AddDays(1), dt10.AddDays(1)).Select(L => L.iLineId));
        }
    }
}
