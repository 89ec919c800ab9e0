/*
 * Checks the income, income-groupby, income-compare, income-xml and extra commands against hotels
 * seeded in the shared database fixture. Hotel inserts exchange rates, two room types, rooms,
 * clients, an agent, extras, a coupon type, three orders, three reservation lines and two extras
 * lines, with {0} set to the test's own hotel id. Income and GroupBy build command lines with a
 * March 2026 window, and Rows parses the XML output into row elements. Many tests add or change
 * rows after Hotel, before they run a report. Helpers built on Single fail whenever the match is
 * not exactly one row.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Npgsql;
using Xunit;

namespace GalvaRix.Tests
{
    public class StatsTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture _Db;

        public StatsTests(DatabaseFixture Db)
        {
            _Db = Db;
        }

        private void Hotel(int iItemId)
        {
            _Db.Sql(string.Format(@"
                INSERT INTO ""tblExchangeRates"" VALUES ('2026-01-01',3.5,4.0,4.5) ON CONFLICT DO NOTHING;
                INSERT INTO ""tblItems"" (""iItemId"",""iParentItemId"",""iInvoiceItemId"",""sName"") VALUES ({0},{0},{0},'Hotel {0}');
                INSERT INTO ""tblParams"" VALUES ({0},'cVat','17');
                INSERT INTO ""tblSubItems"" (""iItemId"",""iSubItemId"",""iItemBranchId"",""sName"",""iQty"") VALUES ({0},1,1,'Double',2),({0},2,2,'Suite',1);
                INSERT INTO ""tblRooms"" VALUES ({0},101,1,'101',1),({0},102,1,'102',2),({0},201,2,'201',3);
                INSERT INTO ""tblClients"" (""iItemId"",""iClientId"",""sFullName"") VALUES ({0},500,'Dan Cohen'),({0},501,'Tours Ltd'),({0},502,'Acme');
                INSERT INTO ""tblAgents"" VALUES ({0},7,501,1,10);
                INSERT INTO ""tblExtras"" (""iItemId"",""iExtraId"",""iExtraType"",""sDesc"",""iDebitType"",""cPrice"") VALUES ({0},1,1,'Breakfast',4,50),({0},2,5,'Massage',1,300);
                INSERT INTO ""tblCouponTypes"" (""iItemId"",""iCouponId"",""sDesc"",""cCouponValue"") VALUES ({0},3,'Spa voucher',800);
                INSERT INTO ""tblOrders"" (""iItemId"",""iOrderId"",""iClientId"",""iPayClientId"",""iSalesSegment"",""iAgentId"",""iCurrency"",""cExchangeRate"",""iCompanyId"",""bCoupon"",""dtCreated"") VALUES
                    ({0},100,500,500,1,0,0,0,0,false,'2026-01-10'),({0},101,501,501,0,7,1,3.6,0,false,'2026-02-15'),({0},102,502,502,0,0,0,0,502,true,'2026-01-10');
                INSERT INTO ""tblResLines"" (""iItemId"",""iReservationsLineId"",""iOrderId"",""iSubItemId"",""iRoomId"",""dtStart"",""dtEnd"",""iAdults"",""cPrice"") VALUES
                    ({0},1,100,1,101,'2026-03-01','2026-03-04',2,1000),({0},2,101,2,201,'2026-03-30','2026-04-02',2,400),({0},3,102,1,102,'2026-03-10','2026-03-11',2,0);
                INSERT INTO ""tblResLinesLines"" VALUES ({0},3,1,3,{0});
                INSERT INTO ""tblAdds"" (""iItemId"",""iAddsLineId"",""iOrderId"",""iReservationsLineId"",""iExtraId"",""iQty"",""cAdds"",""dtValue"") VALUES
                    ({0},1,100,1,1,8,400,'2026-03-01'),({0},2,100,0,2,1,300,'2026-03-02');", iItemId));
        }

        private XElement[] Rows(params string[] args)
        {
            return XElement.Parse(_Db.Run(args)).Elements().ToArray();
        }

        /// <summary>
        /// Single throws when zero rows match or when more than one does, so a lookup also asserts
        /// that the match is unique.
        /// </summary>
        private static XElement Row(XElement[] aRows, string sColumn, string sValue)
        {
            return aRows.Single(e => (string)e.Element(sColumn) == sValue);
        }

        private static XElement Room(XElement[] aRows, string sReservationLineId)
        {
            return aRows.Single(e => (string)e.Element("iReservationLineId") == sReservationLineId && (string)e.Element("iAddsLineId") == "0");
        }

        private static decimal c(XElement Row, string sColumn)
        {
            return Math.Round(decimal.Parse((string)Row.Element(sColumn), NumberStyles.Float, CultureInfo.InvariantCulture), 2);
        }

        /// <summary>
        /// Extra arguments follow the defaults.
        /// </summary>
        private static string[] Income(int iItemId, params string[] args)
        {
            return new[] { "income", "iItemId=" + iItemId, "dtStart=2026-03-01", "dtEnd=2026-04-01", "eLang=English" }.Concat(args).ToArray();
        }

        /// <summary>
        /// Same defaults as Income, plus the grouping in eByWhat.
        /// </summary>
        private static string[] GroupBy(int iItemId, string eByWhat, params string[] args)
        {
            return new[] { "income-groupby", "iItemId=" + iItemId, "dtStart=2026-03-01", "dtEnd=2026-04-01", "eLang=English", "eByWhat=" + eByWhat }.Concat(args).ToArray();
        }

        [Fact]
        public void IncomeGivesRoomNightsInRangeCurrencyAgentCouponAndExtras()
        {
            Hotel(11);
            XElement[] aRows = Rows(Income(11));
            // Five rows: the three reservation lines and the two extras lines.
            Assert.Equal(5, aRows.Length);
            XElement Line = Room(aRows, "1");
            Assert.Equal(1000m, c(Line, "cLina_NoCoupons"));
            Assert.Equal(4m, c(Line, "iNightsInRange"));
            XElement Agent = Room(aRows, "2");
            Assert.Equal(2m, c(Agent, "iNightsInRange"));
            Assert.Equal(3.6m, c(Agent, "cExchangeRate"));
            // A price of 400 at the order's rate of 3.6 gives 1440 over 4 days, or 360 a day, and
            // the 2 days in range give 720.
            Assert.Equal(720m, c(Agent, "cLina_NoCoupons"));
            Assert.Equal(72m, c(Agent, "cAgent"));
            XElement Coupon = Room(aRows, "3");
            Assert.Equal(0m, c(Coupon, "cLina_NoCoupons"));
            // Order 102 is a coupon order with a room price of 0. Its 800 matches the coupon
            // type's value, and it is expected in the coupons-only column.
            Assert.Equal(800m, c(Coupon, "cLina_CouponsOnly"));
            Assert.Equal("3", (string)Coupon.Element("iCouponId"));
            Assert.Equal(400m, c(Row(aRows, "iAddsLineId", "1"), "cExtras_NoCoupons"));
            Assert.Equal(300m, c(Row(aRows, "iAddsLineId", "2"), "cExtras_NoCoupons"));
            // Extra 2 has iExtraType 5, and its row is expected under department 5.
            Assert.Equal("5", (string)Row(aRows, "iAddsLineId", "2").Element("iDeptId"));
        }

        [Fact]
        public void StayReportTakesWholeStaysThatStartInRange()
        {
            Hotel(12);
            // Adds a stay from 27 February to 2 March priced at 400. That is 4 days at 100 each, 2
            // of them in March, which gives the expected 200.
            _Db.Sql(@"INSERT INTO ""tblResLines"" (""iItemId"",""iReservationsLineId"",""iOrderId"",""iSubItemId"",""dtStart"",""dtEnd"",""cPrice"") VALUES (12,4,100,1,'2026-02-27','2026-03-02',400);");
            XElement[] aInRange = Rows(Income(12));
            Assert.Equal(200m, c(Room(aInRange, "4"), "cLina_NoCoupons"));
            XElement[] aStay = Rows(Income(12, "eReportType=Stay"));
            Assert.DoesNotContain(aStay, e => (string)e.Element("iReservationLineId") == "4");
            Assert.Equal(4m, c(Room(aStay, "2"), "iNightsInRange"));
            Assert.Equal(1440m, c(Room(aStay, "2"), "cLina_NoCoupons"));
        }

        [Fact]
        public void PricesWithoutVatAndPricesGivenWithoutVat()
        {
            Hotel(13);
            XElement[] aRows = Rows(Income(13, "eFillSource=fromLive"));
            // With prices shown without VAT: 1000 / 1.17 gives 854.70, and 300 / 1.17 gives
            // 256.41.
            Assert.Equal(854.70m, c(Room(aRows, "1"), "cLina_NoCoupons"));
            Assert.Equal(256.41m, c(Row(aRows, "iAddsLineId", "2"), "cExtras_NoCoupons"));
            _Db.Sql(@"UPDATE ""tblOrders"" SET ""bPriceWithNoVat"" = true, ""cPrice"" = 1000, ""cVat"" = 180 WHERE ""iItemId"" = 13 AND ""iOrderId"" = 100;");
            // Once the order is flagged as priced without VAT, its price of 1000 plus VAT of 180
            // is expected as 1180. The fromLive switch is not passed in this run.
            Assert.Equal(1180m, c(Room(Rows(Income(13)), "1"), "cLina_NoCoupons"));
            _Db.Sql(@"INSERT INTO ""tblParams"" VALUES (13,'bRptsWithNoVat','True');");
            // The hotel parameter bRptsWithNoVat brings the same order back to its price of 1000.
            Assert.Equal(1000m, c(Room(Rows(Income(13)), "1"), "cLina_NoCoupons"));
        }

        [Fact]
        public void PackagesAreSplitOverTheirLinesAndProfitCentresSplitAnExtra()
        {
            Hotel(14);
            _Db.Sql(@"INSERT INTO ""tblExtras"" (""iItemId"",""iExtraId"",""iExtraType"",""sDesc"",""iPackageId"") VALUES (14,10,5,'Spa package',1),(14,11,1,'Half board',0);
                INSERT INTO ""tblJoin"" (""iItemId"",""iJoinType"",""iLeftId"",""iRightId"",""sText"") VALUES (14,3,11,1,'60'),(14,3,11,7,'40');
                INSERT INTO ""tblOrders"" (""iItemId"",""iOrderId"") VALUES (14,103);
                INSERT INTO ""tblAdds"" (""iItemId"",""iAddsLineId"",""iOrderId"",""iExtraId"",""cAdds"",""dtValue"",""iPackageId"",""bIsPackageHeader"",""iPackageParentLineId"") VALUES
                    (14,4,103,10,0,'2026-03-05',1,true,0),(14,5,103,2,250,'2026-03-05',0,false,4),(14,6,103,1,150,'2026-03-05',0,false,4),(14,7,103,11,500,'2026-03-06',0,false,0);");
            XElement[] aRows = Rows(Income(14, "iOrderId=103"));
            Assert.Equal(new[] { "5", "6", "7", "7" }, aRows.Select(e => (string)e.Element("iAddsLineId")));
            Assert.Equal(new[] { 250m, 150m, 300m, 200m }, aRows.Select(e => c(e, "cExtras_NoCoupons")));
            Assert.Equal(new[] { "5", "1", "1", "7" }, aRows.Select(e => (string)e.Element("iDeptId")));
            aRows = Rows(Income(14, "iOrderId=103", "bByPackages=True", "bIgnoreProfitCenters=True"));
            Assert.Equal(new[] { "4", "7" }, aRows.Select(e => (string)e.Element("iAddsLineId")));
            Assert.Equal(new[] { 400m, 500m }, aRows.Select(e => c(e, "cExtras_NoCoupons")));
        }

        [Fact]
        public void BranchCancelledOrdersAndTimePointFilterTheLines()
        {
            Hotel(15);
            // Setting iStatus to 2 on order 102 removes its row from the default run but not when
            // bIncludeCancelaed is passed: 4 rows against 5.
            _Db.Sql(@"UPDATE ""tblOrders"" SET ""iStatus"" = 2 WHERE ""iItemId"" = 15 AND ""iOrderId"" = 102;");
            Assert.Equal(new[] { "2" }, Rows(Income(15, "iItemBranchId=2")).Select(e => (string)e.Element("iReservationLineId")));
            Assert.Equal(4, Rows(Income(15)).Length);
            Assert.Equal(5, Rows(Income(15, "bIncludeCancelaed=True")).Length);
            // Order 101 was created on 15 February, so it is expected to be missing at a time
            // point of 1 February.
            Assert.DoesNotContain(Rows(Income(15, "dtTimePoint=2026-02-01")), e => (string)e.Element("iOrderId") == "101");
        }

        [Fact]
        public void GroupByRoomTypeAgentAndSalesSegmentKeepTheWithoutRows()
        {
            Hotel(16);
            // Gives sales segment 1, which order 100 uses, the name Direct.
            _Db.Sql(@"INSERT INTO ""tblStatus"" VALUES (16,'SalesSegment',1,'Direct');");
            XElement[] aRows = Rows(GroupBy(16, "ByRoomType"));
            Assert.Equal(new[] { "Double", "Suite", "WithNoRoom" }, aRows.Select(e => (string)e.Element("sEntityName")));
            Assert.Equal(new[] { 2200m, 720m, 300m }, aRows.Select(e => c(e, "cTotalLine")));
            Assert.Equal(648m, c(aRows[1], "cTotalLine_Minus_cAgent"));
            // Over the total of 3220, 2200 / 3220 gives 68.32%. The Suite's 720 less the agent's
            // 72 gives 648.
            Assert.Equal(68.32m, c(aRows[0], "cTotal_Percent"));
            aRows = Rows(GroupBy(16, "ByAgent"));
            Assert.Equal(new[] { "Tours Ltd", "Without Agent" }, aRows.Select(e => (string)e.Element("sEntityName")));
            Assert.Equal(new[] { 720m, 2500m }, aRows.Select(e => c(e, "cTotalLine")));
            aRows = Rows(GroupBy(16, "BySalesSegment"));
            Assert.Equal(new[] { "Direct", "Without SalesSegment" }, aRows.Select(e => (string)e.Element("sEntityName")));
            // Order 100 (segment 1) gives 1000 + 400 + 300 = 1700. Orders 101 and 102 give 720 +
            // 800 = 1520.
            Assert.Equal(new[] { 1700m, 1520m }, aRows.Select(e => c(e, "cTotalLine")));
        }

        [Fact]
        public void GroupByDeptUnderATopLevelDepartment()
        {
            Hotel(17);
            // Sub-department 20 belongs to top level 5. Peeling is assigned to it, and a 100 line
            // of Peeling is added.
            _Db.Sql(@"INSERT INTO ""tblExtrasDepartments"" VALUES (17,20,5,'Treatments');
                INSERT INTO ""tblExtras"" (""iItemId"",""iExtraId"",""iExtraType"",""sDesc"",""iSubDeptId"") VALUES (17,8,5,'Peeling',20);
                INSERT INTO ""tblAdds"" (""iItemId"",""iAddsLineId"",""iOrderId"",""iExtraId"",""cAdds"",""dtValue"") VALUES (17,3,100,8,100,'2026-03-03');");
            XElement[] aRows = Rows(GroupBy(17, "ByDeptId"));
            Assert.Equal(new[] { "Room", "Meals", "Spa" }, aRows.Select(e => (string)e.Element("sEntityName")));
            // Room collects 1000 + 720 + 800 = 2520, Meals the breakfast's 400, and Spa the
            // massage's 300 plus the peeling's 100.
            Assert.Equal(new[] { 2520m, 400m, 400m }, aRows.Select(e => c(e, "cExtras")));
            aRows = Rows(GroupBy(17, "ByDeptId", "iTopLevelDeptId=5"));
            Assert.Equal(new[] { "Massage", "Treatments" }, aRows.Select(e => (string)e.Element("sEntityName")));
            Assert.Equal(new[] { "3", "0" }, aRows.Select(e => (string)e.Element("iEntityType")));
        }

        [Fact]
        public void GroupByMonthSplitsAStayCrossingMonths()
        {
            Hotel(18);
            XElement[] aRows = Rows(GroupBy(18, "ByMonth", "dtEnd=2026-05-01"));
            Assert.Equal(new[] { "3/2026", "4/2026" }, aRows.Select(e => (string)e.Element("sEntityName")));
            Assert.Equal(new[] { 2520m, 720m }, aRows.Select(e => c(e, "cLina")));
            Assert.Equal(new[] { 72m, 72m }, aRows.Select(e => c(e, "cAgent")));
        }

        [Fact]
        public void GroupByPayClientPutsClientsUnderTwoPercentInWalkIn()
        {
            Hotel(19);
            // Pay clients 503 and 504 have no client rows. Their 40 and 20 are each under 2% of
            // the new total of 3280 (40 is about 1.2%).
            _Db.Sql(@"INSERT INTO ""tblOrders"" (""iItemId"",""iOrderId"",""iPayClientId"") VALUES (19,104,503),(19,105,504);
                INSERT INTO ""tblAdds"" (""iItemId"",""iAddsLineId"",""iOrderId"",""iExtraId"",""cAdds"",""dtValue"") VALUES (19,3,104,2,40,'2026-03-03'),(19,4,105,2,20,'2026-03-04');");
            XElement[] aRows = Rows(GroupBy(19, "ByPayClientId"));
            Assert.Equal(new[] { "Dan Cohen", "Tours Ltd", "Acme", "WalkInCustomer" }, aRows.Select(e => (string)e.Element("sEntityName")));
            // The two small clients are lumped under a walk-in row, with 40 + 20 = 60 and an
            // entity id of 0.
            Assert.Equal(60m, c(aRows[3], "cTotalLine"));
            Assert.Equal("0", (string)aRows[3].Element("iEntityId"));
            // The all-clients variant lists each pay client separately, giving 5 rows.
            Assert.Equal(5, Rows(GroupBy(19, "ByPayClientId_AllClients")).Length);
        }

        [Fact]
        public void GroupByItemOfAHeadOfficeGivesARowPerHotel()
        {
            Hotel(31);
            Hotel(32);
            // Item 30 is marked as a head office and made the parent of both hotels, and hotel 32
            // loses its extras lines.
            _Db.Sql(@"INSERT INTO ""tblItems"" (""iItemId"",""iParentItemId"",""sName"",""bHeadOffice"") VALUES (30,30,'Chain',true);
                UPDATE ""tblItems"" SET ""iParentItemId"" = 30 WHERE ""iItemId"" IN (31,32);
                DELETE FROM ""tblAdds"" WHERE ""iItemId"" = 32;");
            XElement[] aRows = Rows(GroupBy(30, "ByItem"));
            Assert.Equal(new[] { "Hotel 31", "Hotel 32" }, aRows.Select(e => (string)e.Element("sEntityName")));
            // Hotel 32 drops the 400 and 300 extras lines: 3220 - 700 = 2520.
            Assert.Equal(new[] { 3220m, 2520m }, aRows.Select(e => c(e, "cTotalLine")));
        }

        [Fact]
        public void CompareGivesPreviousPeriodAndDifferences()
        {
            Hotel(20);
            // The current period is March and the previous period is April.
            XElement[] aRows = Rows("income-compare", "iItemId=20", "dtStart=2026-03-01", "dtEnd=2026-04-01", "dtPrevStart=2026-04-01", "dtPrevEnd=2026-05-01", "eByWhat=ByRoomType");
            XElement Suite = Row(aRows, "iSubItemId", "2");
            Assert.Equal(720m, c(Suite, "cTotalLine_Prev"));
            // Suite has 720 in each month. The expected differences read as percentage changes:
            // equal totals give 0, a total that falls to zero gives -100, and a previous total of
            // zero gives 100.
            Assert.Equal(0m, c(Suite, "cTotalLine_Diff"));
            XElement Double = Row(aRows, "iSubItemId", "1");
            Assert.Equal(0m, c(Double, "cTotalLine_Prev"));
            Assert.Equal(100m, c(Double, "cTotalLine_Diff"));
            // The same comparison with the periods swapped.
            aRows = Rows("income-compare", "iItemId=20", "dtStart=2026-04-01", "dtEnd=2026-05-01", "dtPrevStart=2026-03-01", "dtPrevEnd=2026-04-01", "eByWhat=ByRoomType");
            Assert.Equal(-100m, c(Row(aRows, "iSubItemId", "1"), "cTotalLine_Diff"));
            Assert.Equal(2200m, c(Row(aRows, "iSubItemId", "1"), "cTotalLine_Prev"));
        }

        [Fact]
        public void XmlHoldsTheHeaderAndTheGroupedIncome()
        {
            Hotel(21);
            XElement Xml = XElement.Parse(_Db.Run("income-xml", "iItemId=21", "dtStart=2026-03-01", "dtEnd=2026-04-01", "eByWhat=ByAgent", "sRptName=March", "eLang=English"));
            Assert.Equal("March", (string)Xml.Element("sRptName"));
            // The header fields come from the seeded exchange rate row, written with four
            // decimals.
            Assert.Equal("3.5000", (string)Xml.Element("cExchangeRate_1"));
            Assert.Equal("4.0000", (string)Xml.Element("cExchangeRate_2"));
            Assert.Equal("English", (string)Xml.Element("_eLang"));
            // The Table1 elements hold the grouped rows, the same as the ByAgent grouping: 720 and
            // 2500.
            Assert.Equal(new[] { 720m, 2500m }, Xml.Elements("Table1").Select(e => c(e, "cTotalLine")));
        }

        [Fact]
        public void ExtraIsSavedFilledAndDeactivated()
        {
            _Db.Sql(@"INSERT INTO ""tblExtras"" (""iItemId"",""iExtraId"",""sDesc"") VALUES (22,4,'Old');");
            // Item 22 already has extra 4, and InsUpd is expected to return the new id 5.
            Assert.Equal("5", _Db.Run("extra", "method=InsUpd", "iItemId=22", "sDesc=Sauna", "iExtraType=5", "cPrice=120.5", "eDebitType=Normal").Trim());
            // Fill writes one key=value field per line. The lines are trimmed before the checks.
            string[] aFields = _Db.Run("extra", "method=Fill", "iItemId=22", "iExtraId=5").Split('\n').Select(s => s.Trim()).ToArray();
            Assert.Contains("sDesc=Sauna", aFields);
            // The price is expected back with four decimals, and the department is expected to be
            // 5, the same as the saved iExtraType.
            Assert.Contains("cPrice=120.5000", aFields);
            Assert.Contains("iDeptId=5", aFields);
            Assert.Contains("eDebitType=Normal", aFields);
            Assert.Equal("True", _Db.Run("extra", "method=Delete", "iItemId=22", "iExtraId=5").Trim());
            // After Delete returns True, the extra still fills, but with bActive=False.
            Assert.Contains("bActive=False", _Db.Run("extra", "method=Fill", "iItemId=22", "iExtraId=5").Split('\n').Select(s => s.Trim()));
        }

        [Fact]
        public void DeletingAMissingExtraWritesNothing()
        {
            _Db.Sql(@"INSERT INTO ""tblExtras"" (""iItemId"",""iExtraId"",""sDesc"") VALUES (23,4,'Old');");
            // An unknown id and a missing iExtraId both return False.
            Assert.Equal("False", _Db.Run("extra", "method=Delete", "iItemId=23", "iExtraId=99").Trim());
            Assert.Equal("False", _Db.Run("extra", "method=Delete", "iItemId=23").Trim());
            using (NpgsqlConnection Connection = new NpgsqlConnection(_Db.sConnectionString))
            {
                Connection.Open();
                // Only the seeded row may exist, whether under item 23 or under item 0. COUNT(*)
                // comes back from PostgreSQL as bigint, which is why the expected value is the
                // long 1L.
                Assert.Equal(1L, new NpgsqlCommand(@"SELECT COUNT(*) FROM ""tblExtras"" WHERE ""iItemId"" IN (0, 23)", Connection).ExecuteScalar());
            }
        }

        [Fact]
        public void APackageWithTwoProfitCentresCountsEachOfItsLinesOnce()
        {
            Hotel(24);
            _Db.Sql(@"INSERT INTO ""tblExtras"" (""iItemId"",""iExtraId"",""iExtraType"",""sDesc"",""iPackageId"") VALUES (24,10,5,'Spa package',1);
                INSERT INTO ""tblJoin"" (""iItemId"",""iJoinType"",""iLeftId"",""iRightId"",""sText"") VALUES (24,3,10,1,'50'),(24,3,10,5,'50');
                INSERT INTO ""tblOrders"" (""iItemId"",""iOrderId"") VALUES (24,103);
                INSERT INTO ""tblAdds"" (""iItemId"",""iAddsLineId"",""iOrderId"",""iExtraId"",""cAdds"",""dtValue"",""iPackageId"",""bIsPackageHeader"",""iPackageParentLineId"") VALUES
                    (24,4,103,10,0,'2026-03-05',1,true,0),(24,5,103,2,250,'2026-03-05',0,false,4),(24,6,103,1,150,'2026-03-05',0,false,4);");
            Assert.Equal(new[] { "5", "6" }, Rows(Income(24, "iOrderId=103")).Select(e => (string)e.Element("iAddsLineId")));
        }

        [Fact]
        public void ABranchFilterKeepsTheOrderExtrasOfOneExtra()
        {
            Hotel(25);
            Assert.Equal(new[] { "2" }, Rows(Income(25, "iItemBranchId=1", "iExtraId=2")).Select(e => (string)e.Element("iAddsLineId")));
        }

        [Fact]
        public void GroupByOrderTakesAnOrderOfALongId()
        {
            Hotel(26);
            // The new id is written into the order, its reservation lines and its extras lines, so
            // the rows stay joined.
            _Db.Sql(@"UPDATE ""tblOrders"" SET ""iOrderId"" = 300000000 WHERE ""iItemId"" = 26 AND ""iOrderId"" = 100;
                UPDATE ""tblResLines"" SET ""iOrderId"" = 300000000 WHERE ""iItemId"" = 26 AND ""iOrderId"" = 100;
                UPDATE ""tblAdds"" SET ""iOrderId"" = 300000000 WHERE ""iItemId"" = 26 AND ""iOrderId"" = 100;");
            Assert.Contains(Rows(GroupBy(26, "ByOrder")), e => (string)e.Element("iEntityId") == "300000000");
        }
    }
}
