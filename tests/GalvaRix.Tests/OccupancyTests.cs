/*
 * Checks the occupancy command's reports by seeding rows for one hotel through the shared
 * DatabaseFixture, running the command with key=value arguments and reading the XML it prints. The
 * fixture is shared by the whole class, so each test seeds under its own iItemId to keep its rows
 * out of the other tests' reports. The expected figures count a stay's nights from dtStart to
 * dtEnd inclusive, over a 31-night March for three rooms.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EZCommon;
using Xunit;

namespace GalvaRix.Tests
{
    public class OccupancyTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture _Db;

        public OccupancyTests(DatabaseFixture Db)
        {
            _Db = Db;
        }

        private void Hotel(int iItemId)
        {
            _Db.Sql(string.Format(@"
                INSERT INTO ""tblSubItems"" (""iItemId"",""iSubItemId"",""sName"",""iQty"",""iSort"",""iStandardPersons"") VALUES ({0},1,'Double',2,1,2),({0},2,'Suite',1,2,3);
                INSERT INTO ""tblOrders"" (""iItemId"",""iOrderId"",""iStatus"",""iOTH_HU"") VALUES ({0},100,1,0),({0},101,1,0),({0},102,2,0),({0},103,1,2);
                INSERT INTO ""tblResLines"" (""iItemId"",""iReservationsLineId"",""iOrderId"",""iSubItemId"",""dtStart"",""dtEnd"",""iAdults"",""iChilds"") VALUES
                    ({0},1,100,1,'2026-03-01','2026-03-03',2,0),
                    ({0},2,101,2,'2026-03-05','2026-03-06',2,1),
                    ({0},3,102,1,'2026-03-10','2026-03-11',2,0),
                    ({0},4,103,1,'2026-03-20','2026-03-20',1,0),
                    ({0},5,-1,2,'2026-03-15','2026-03-16',0,0);", iItemId));
        }

        /// <summary>
        /// Runs the command through the fixture and parses the whole output as one XML element, so
        /// any text printed around the report makes the parse throw.
        /// </summary>
        private XElement Xml(params string[] args)
        {
            return XElement.Parse(_Db.Run(args));
        }

        /// <summary>
        /// Picks the room type whose Name matches; Single throws when none or several match, which
        /// also fails the test on duplicate names.
        /// </summary>
        private static XElement SubItem(XElement Rpt, string sName)
        {
            return Rpt.Element("SubItems").Elements("SubItem").Single(e => (string)e.Element("Name") == sName);
        }

        [Fact]
        public void OccupancyByRoomTypeGivesNightsAndPercentages()
        {
            Hotel(1);
            XElement Rpt = Xml("occupancy", "iItemId=1", "iYear=2026", "iMonth=3", "report=GetXml_ByRoomType");
            XElement Double = SubItem(Rpt, "Double");
            Assert.Equal("3", (string)Double.Element("Occ"));
            Assert.Equal("6", (string)Double.Element("OccPersons"));
            Assert.Equal("4.92", (string)Double.Element("OccPercent"));
            XElement Total = Rpt.Element("SubItemTotal");
            Assert.Equal("5", (string)Total.Element("Occ"));
            Assert.Equal("12", (string)Total.Element("OccPersons"));
            Assert.Equal("90", (string)Total.Element("iNightsInRange"));
        }

        [Fact]
        public void OutOfOrderHouseUseAndCancelledAreKeptApart()
        {
            Hotel(2);
            XElement Month = Xml("occupancy", "iItemId=2", "iYear=2026", "iMonth=3", "report=dtbl_FillReservationsByMonth").Element("dtblOccMonth");
            // Only orders 100 and 101 feed iOcc (3 + 2). The two nights of the order -1 line go to
            // iOOO and the one night of order 103 to iOTH_OU, so both stay apart from iOcc. Order
            // 102 is the single cancellation.
            Assert.Equal("5", (string)Month.Element("iOcc"));
            Assert.Equal("2", (string)Month.Element("iOOO"));
            Assert.Equal("1", (string)Month.Element("iOTH_OU"));
            Assert.Equal("90", (string)Month.Element("iNightsInRange"));
            Assert.Equal("2", (string)Month.Element("iReservations"));
            Assert.Equal("1", (string)Month.Element("iCancellations"));
        }

        [Fact]
        public void RoomTypeFoundOnlyInReservationsIsADeletedRoom()
        {
            Hotel(3);
            _Db.Sql(@"INSERT INTO ""tblTranslate"" VALUES ('DeletedRoom', 1, 'Deleted room');
                INSERT INTO ""tblResLines"" (""iItemId"",""iReservationsLineId"",""iOrderId"",""iSubItemId"",""dtStart"",""dtEnd"") VALUES (3,6,100,9,'2026-03-25','2026-03-26');");
            XElement Rpt = Xml("occupancy", "iItemId=3", "iYear=2026", "iMonth=3", "report=GetXml_ByRoomType", "eLang=English");
            XElement Deleted = SubItem(Rpt, "Deleted room");
            Assert.Equal("9", (string)Deleted.Element("SubItemId"));
            Assert.Equal("2", (string)Deleted.Element("Occ"));
            Assert.Equal("7", (string)Rpt.Element("SubItemTotal").Element("Occ"));
        }

        [Fact]
        public void StayCrossingMonthsIsSplitBetweenThem()
        {
            Hotel(4);
            // 30 March to 2 April inclusive is four nights, two in each month. March goes from 5
            // to 7 and April holds 2; April's 30 nights times 3 rooms give 90 with no out-of-order
            // lines.
            _Db.Sql(@"INSERT INTO ""tblResLines"" (""iItemId"",""iReservationsLineId"",""iOrderId"",""iSubItemId"",""dtStart"",""dtEnd"") VALUES (4,6,101,1,'2026-03-30','2026-04-02');");
            XElement Rpt = Xml("occupancy", "iItemId=4", "dtReportStartDate=2026-03-01", "dtReportEndDate=2026-05-01", "report=GetXml_ByMonth");
            XElement[] aMonths = Rpt.Elements("Month").ToArray();
            Assert.Equal(new[] { "03/26", "04/26" }, aMonths.Select(e => (string)e.Element("sDesc")));
            Assert.Equal("7", (string)aMonths[0].Element("iOcc"));
            Assert.Equal("2", (string)aMonths[1].Element("iOcc"));
            Assert.Equal("90", (string)aMonths[1].Element("iNightsInRange"));
        }

        [Fact]
        public void WeekDaysCountRoomAndBedNights()
        {
            Hotel(5);
            XElement Rpt = Xml("occupancy", "iItemId=5", "dtReportStartDate=2026-03-01", "dtReportEndDate=2026-03-08", "report=GetXml_WeekDays");
            XElement[] aDays = Rpt.Elements("Day").ToArray();
            Assert.Equal("5", (string)Rpt.Element("iTotalNights"));
            Assert.Equal(new[] { "1", "1", "1", "0", "1", "1", "0" }, aDays.Select(e => (string)e.Element("iRooms")));
            Assert.Equal("3", (string)aDays[4].Element("iBeds"));
        }

        [Fact]
        public void OccupancyThatCannotReadItsDataFails()
        {
            // Nothing is expected to answer on port 1, so the report cannot read its rows. Run
            // must then return 1, print nothing to the output writer and only the message to the
            // error writer.
            BCDBInterface DBInterface = new BCDBInterface("Host=localhost;Port=1;Username=postgres;Database=galvarix");
            foreach (string sReport in new[] { "GetXml_ByRoomType", "dtbl_FillReservationsByMonth" })
            {
                StringWriter Out = new StringWriter();
                StringWriter Err = new StringWriter();
                Assert.Equal(1, Program.Run(DBInterface, new[] { "occupancy", "iItemId=1", "iYear=2026", "iMonth=3", "report=" + sReport }, Out, Err));
                Assert.Equal("", Out.ToString());
                Assert.Equal("the occupancy data could not be read", Err.ToString().Trim());
            }
        }
    }
}
