using System.Data;
using EZCommon;
using Xunit;

namespace GalvaRix.Tests
{
    public class ActivitiesTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture _Db;

        public ActivitiesTests(DatabaseFixture Db)
        {
            _Db = Db;
        }

        private void Spa(int iItemId)
        {
            _Db.Sql(string.Format(@"
                INSERT INTO ""tblActivitiesTypes"" (""iItemId"",""iActivityId"",""sDesc"",""iQty"") VALUES ({0},1,'Treatment room',2);
                INSERT INTO ""tblServiceWorkers"" (""iItemId"",""iWorkerId"",""sName"") VALUES ({0},1,'Dana'),({0},2,'Noa');
                INSERT INTO ""tblServiceWorkersTreats"" (""iItemId"",""iWorkerId"",""iTreatId"") VALUES ({0},1,1),({0},1,2),({0},2,1);
                INSERT INTO ""tblWorkersScheduler"" (""iItemId"",""iLineId"",""iWorkerId"",""dtStart"",""dtEnd"") VALUES
                    ({0},1,1,'2026-03-02 08:00','2026-03-02 16:00'),({0},2,2,'2026-03-02 12:00','2026-03-02 20:00');
                INSERT INTO ""tblActivities"" (""iItemId"",""iAddsLineId"",""iIndex"",""iActivityItemId"",""iActivityId"",""iTreatId"",""iWorkerId"",""iQty"",""sGuestName"",""dtStart"",""dtEnd"")
                    VALUES ({0},10,0,{0},1,1,1,1,'Cohen','2026-03-02 10:00','2026-03-02 11:00');", iItemId));
        }

        /// <summary>
        /// One activity line: item, 1, treatment, worker, start, end, quantity and two empty
        /// trailing fields, always on the same day.
        /// </summary>
        private static string sLine(int iItemId, int iTreatId, int iWorkerId, string sStart, string sEnd, int iQty)
        {
            return iItemId + "~1~" + iTreatId + "~" + iWorkerId + "~2026-03-02 " + sStart + "~2026-03-02 " + sEnd + "~" + iQty + "~~";
        }

        private string Run(params string[] args)
        {
            return _Db.Run(args).Trim();
        }

        private DataRow Stored(int iItemId, int iAddsLineId, short iIndex)
        {
            return new BCDBInterface(_Db.sConnectionString).dsActivities_ByAddsLine((short)iItemId, iAddsLineId, iIndex).Tables[0].Rows[0];
        }

        [Fact]
        public void VacancyOfABookingRefusesAFullSlotOrTooLargeAQuantity()
        {
            Spa(1);
            // Two new lines from 10:00 to 11:00 plus the seeded booking make three in a type that
            // holds 2; a single new line makes two, which still fits.
            Assert.Equal("False 1 the activity is full in a slot", Run("activity-vacancy",
                "sActivities=1%20%7%" + sLine(1, 1, 2, "10:00", "11:00", 1) + "^" + sLine(1, 1, 2, "10:00", "12:00", 1)));
            // A quantity of 3 alone exceeds the 2 the type holds.
            Assert.Equal("False 2 the quantity is more than the activity holds", Run("activity-vacancy", "sActivities=1%20%7%" + sLine(1, 1, 2, "12:00", "13:00", 3)));
            Assert.Equal("True 0 vacant", Run("activity-vacancy", "sActivities=1%20%7%" + sLine(1, 1, 2, "10:00", "11:00", 1)));
            Assert.Equal("True 0 vacant", Run("activity-vacancy", "iItemId=1", "iAddsLineId=10"));
        }

        [Fact]
        public void VacancyOfALineRefusesATreatmentNotGivenAndABusyWorker()
        {
            Spa(2);
            // Worker 2 gives only treatment 1, so treatment 2 is refused.
            Assert.Equal("False 3 the worker does not give this treatment", Run("activity-vacancy", "sActivities=2%20%7%" + sLine(2, 2, 2, "13:00", "14:00", 1), "iIndex=0"));
            string sBusy = "sActivities=2%20%7%" + sLine(2, 1, 1, "10:00", "11:00", 1);
            Assert.Equal("False 4 the worker is busy or off shift", Run("activity-vacancy", sBusy, "iIndex=0"));
            Assert.Equal("True 0 vacant", Run("activity-vacancy", sBusy, "iIndex=0", "iIgnore_AddsLineId=10"));
        }

        [Fact]
        public void OutsideTheShiftIsRefusedOnlyWithTheWorkersScheduler()
        {
            Spa(3);
            string sEarly = "sActivities=3%20%7%" + sLine(3, 1, 2, "10:00", "11:00", 1);
            // Worker 2's shift starts at 12:00, but shifts are checked only once
            // bUseWorkersScheduler is True for the item.
            Assert.Equal("True 0 vacant", Run("activity-vacancy", sEarly, "iIndex=0"));
            _Db.Sql(@"INSERT INTO ""tblParams"" VALUES (3, 'bUseWorkersScheduler', 'True')");
            Assert.Equal("False 4 the worker is busy or off shift", Run("activity-vacancy", sEarly, "iIndex=0"));
            Assert.Equal("True 0 vacant", Run("activity-vacancy", "sActivities=3%20%7%" + sLine(3, 1, 2, "13:00", "14:00", 1), "iIndex=0"));
        }

        [Fact]
        public void BookStoresTheFreeLinesAndReadsThemBackInStringForm()
        {
            Spa(4);
            string sBooking = "4%20%7%" + sLine(4, 1, 2, "13:00", "14:00", 1).Replace("~~", "~quiet~Levi") + "^" + sLine(4, 2, 1, "14:00", "15:30", 2);
            Assert.Equal("True\n" + sBooking, Run("activity-book", "sActivities=" + sBooking).Replace("\r", ""));
            // Worker 1 clashes with the seeded booking, so the returned string ends right after
            // its header, with no line kept.
            Assert.EndsWith("4%21%7%", Run("activity-book", "sActivities=4%21%7%" + sLine(4, 1, 1, "10:30", "11:00", 1)));
            Assert.EndsWith("4%10%0%4~1~1~1~2026-03-02 10:00~2026-03-02 11:00~1~~Cohen", Run("activity-book", "iItemId=4", "iAddsLineId=10"));
            Assert.EndsWith("4%20%7%" + sLine(4, 1, 2, "16:00", "17:00", 1), Run("activity-book", "sActivities=4%20%7%" + sLine(4, 1, 2, "16:00", "17:00", 1)));
        }

        [Fact]
        public void WorkerChangeIsWrittenOnlyForAWorkerWhoGivesTheTreatment()
        {
            Spa(5);
            // Only workers 1 and 2 exist, so worker 3 gives 0 and nothing is written; worker 2
            // gives treatment 1 and is stored.
            Assert.Equal("0", Run("activity-worker", "iItemId=5", "iAddsLineId=10", "iIndex=0", "iNewWorkerId=3"));
            Assert.Equal(1, (short)Stored(5, 10, 0)["iWorkerId"]);
            Assert.Equal("1", Run("activity-worker", "iItemId=5", "iAddsLineId=10", "iIndex=0", "iNewWorkerId=2"));
            Assert.Equal(2, (short)Stored(5, 10, 0)["iWorkerId"]);
        }

        [Fact]
        public void RoomStatusIsStoredOnTheLine()
        {
            Spa(6);
            Assert.Equal("True", Run("activity-room-status", "iItemId=6", "iAddsLineId=10", "iIndex=0", "iRoomStatus=3"));
            Assert.Equal(3, (short)Stored(6, 10, 0)["iRoomStatus"]);
        }

        [Fact]
        public void GroupByMergesSlotsOfOneActivityAndAddsQuantities()
        {
            string sBooking = "sActivities=7%20%7%" + sLine(7, 1, 2, "13:00", "14:00", 1) + "^" + sLine(7, 2, 1, "13:00", "15:00", 1)
                + "^" + sLine(7, 2, 1, "16:00", "17:00", 1);
            // Treatment and worker become 0, and the 13:00 to 15:00 line is split at 14:00, so the
            // 13:00 slot adds up to 2 and the 14:00 slot holds 1.
            Assert.Equal(new[] { sLine(7, 0, 0, "13:00", "14:00", 2), sLine(7, 0, 0, "14:00", "15:00", 1), sLine(7, 0, 0, "16:00", "17:00", 1) },
                Run("activity-groupby", sBooking).Replace("\r", "").Split('\n'));
        }
    }
}
