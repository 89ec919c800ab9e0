/*
 * Runs the revenue report commands against small hotels seeded in the shared database fixture and
 * checks the figures they return. Each test seeds its own hotel id through Hotel. It then calls
 * Revenue, which adds a March 2026 window and English language to the command line, and parses the
 * output either as tab-separated key=value lines or as XML rows. The c helpers parse numbers with
 * the invariant culture and round them to two places, so the assertions compare plain decimals.
 * Distinct hotel ids keep one test's rows apart from another's, because xUnit shares one fixture
 * instance across all tests of the class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace GalvaRix.Tests
{
    public class RevenueTests : IClassFixture<DatabaseFixture>
    {
        /// <summary>
        /// Shared by every test of the class through IClassFixture, so rows a test inserts stay in
        /// the database for the tests that run after it.
        /// </summary>
        private readonly DatabaseFixture _Db;

        public RevenueTests(DatabaseFixture Db)
        {
            _Db = Db;
        }

        /// <summary>
        /// Seeds one hotel with the VAT parameter 17, one room type, four extras, a 60/40 join of
        /// extra 2 onto 20 and 21, two orders, eight invoice headers and their lines. Every {0} is
        /// the same id, so the hotel is its own parent and invoice item. Invoice 1002 is in
        /// currency 1 at rate 3.5 with prices given without VAT. Headers 5 and 6 fall in February,
        /// outside the March window, and feed the previous period of the compare test.
        /// </summary>
        private void Hotel(int iItemId)
        {
            _Db.Sql(string.Format(@"
                INSERT INTO ""tblItems"" (""iItemId"",""iParentItemId"",""iInvoiceItemId"",""sName"") VALUES ({0},{0},{0},'Hotel {0}');
                INSERT INTO ""tblParams"" (""iItemId"",""sKey"",""sValue"") VALUES ({0},'cVat','17');
                INSERT INTO ""tblSubItems"" (""iItemId"",""iSubItemId"",""sName"") VALUES ({0},1,'Double');
                INSERT INTO ""tblExtras"" (""iItemId"",""iExtraId"",""iExtraType"",""sDesc"",""bProfitCenters"") VALUES
                    ({0},1,5,'Massage',false),({0},2,3,'Dinner',true),({0},3,0,'Cola',false),({0},4,2,'Lunch',false);
                INSERT INTO ""tblJoin"" (""iItemId"",""iJoinType"",""iLeftId"",""iRightId"",""sText"") VALUES ({0},3,2,20,'60'),({0},3,2,21,'40');
                INSERT INTO ""tblOrders"" (""iItemId"",""iOrderId"",""iSalesSegment"",""bPriceWithNoVat"") VALUES ({0},100,4,false),({0},101,5,true);
                INSERT INTO ""tblResLines"" (""iItemId"",""iReservationsLineId"",""iOrderId"",""iSubItemId"",""dtStart"",""dtEnd"") VALUES ({0},1,100,1,'2026-03-01','2026-03-03');
                INSERT INTO ""tblAdds"" (""iItemId"",""iAddsLineId"",""iOrderId"",""iExtraId"",""iQty"",""cAdds"",""dtValue"") VALUES ({0},10,101,2,2,100,'2026-03-05');
                INSERT INTO ""tblInvoiceHeader"" (""iItemId"",""iInvoiceInternalKey"",""iInvoiceId"",""iInvoiceType"",""iHPIndex"",""iResItemId"",""iOrderId"",""iCurrency"",""cExchangeRate"",""bPriceWithNoVat"",""dtCreated"") VALUES
                    ({0},1,1001,0,0,{0},100,0,1,false,'2026-03-04'),({0},2,1002,0,0,{0},101,1,3.5,true,'2026-03-06'),({0},3,2001,3,0,{0},100,0,1,false,'2026-03-10'),
                    ({0},4,1003,0,0,{0},100,0,1,false,'2026-03-11'),({0},7,1004,0,0,{0},0,0,1,false,'2026-03-12'),({0},8,1005,0,1,{0},100,0,1,false,'2026-03-12'),
                    ({0},5,901,0,0,{0},100,0,1,false,'2026-02-10'),({0},6,902,0,0,{0},100,0,1,false,'2026-02-12');
                INSERT INTO ""tblInvoiceLines"" (""iItemId"",""iInvoiceInternalKey"",""iLineId"",""iRefType"",""iRefId"",""iRefId2"",""iItemInternalKey"",""sLineDesc"",""iQty"",""cUnitPrice"",""cAmount"",""cVat"") VALUES
                    ({0},1,1,1,1,0,1,'Room',3,390,1170,17),({0},1,2,2,0,0,1,'Massage',1,351,351,17),({0},1,3,1,1,-999,1,'Room',1,999,999,17),
                    ({0},2,1,2,10,0,0,'Dinner',2,50,100,17),({0},2,2,0,0,0,0,'Parking',1,50,50,0),({0},3,1,1,1,0,0,'Room',1,585,585,17),
                    ({0},4,1,10,0,0,0,'Coupon',1,234,0,17),({0},4,2,13,0,0,3,'Cola',2,11.7,23.4,17),({0},7,1,11,10,0,1,'Free massage',1,100,0,17),
                    ({0},8,1,1,1,0,1,'Room',1,1170,1170,17),({0},5,1,1,1,0,1,'Room',2,1170,2340,17),({0},5,2,2,0,0,4,'Lunch',1,117,117,17),
                    ({0},6,1,1,1,0,1,'Room',1,1170,1170,17),({0},6,2,2,0,0,1,'Massage',1,117,117,17),({0},6,3,2,0,0,4,'Lunch',2,117,234,17);", iItemId));
        }

        /// <summary>
        /// Extra arguments are appended after the defaults, so callers only pass the method or
        /// switch under test.
        /// </summary>
        private string Revenue(int iItemId, params string[] args)
        {
            return _Db.Run(new[] { "revenue", "iInvoiceItemId=" + iItemId, "dtStart=2026-03-01", "dtEnd=2026-04-01", "eLang=English" }.Concat(args).ToArray());
        }

        /// <summary>
        /// Returns the children of the root element, each one a report row.
        /// </summary>
        private XElement[] Rows(string sXml)
        {
            return XElement.Parse(sXml).Elements().ToArray();
        }

        /// <summary>
        /// A missing column makes the cast yield null, and decimal.Parse then throws rather than
        /// returning zero. NumberStyles.Float accepts a decimal point, a sign and an exponent.
        /// </summary>
        private static decimal c(XElement Row, string sColumn)
        {
            return Math.Round(decimal.Parse((string)Row.Element(sColumn), NumberStyles.Float, CultureInfo.InvariantCulture), 2);
        }

        /// <summary>
        /// This overload takes raw text from the tab-separated Lines output, and it is the one
        /// chosen when c is passed as a method group over strings.
        /// </summary>
        private static decimal c(string sValue)
        {
            return Math.Round(decimal.Parse(sValue, NumberStyles.Float, CultureInfo.InvariantCulture), 2);
        }

        [Fact]
        public void LinesGiveDepartmentsAndCountCreditDocumentNegative()
        {
            Hotel(31);
            // Each output line is a set of tab-separated key=value fields. The key is the text
            // before the first '=' and the value is everything after it, so a value that contains
            // '=' stays whole. A repeated key in one line would make ToDictionary throw.
            List<Dictionary<string, string>> lstLines = Revenue(31, "method=Lines").Trim().Split('\n')
                .Select(s => s.Trim().Split('\t').ToDictionary(f => f.Split('=')[0], f => f.Substring(f.IndexOf('=') + 1))).ToList();
            Assert.Equal(6, lstLines.Count);
            Dictionary<string, string> Room = lstLines.Single(l => l["iInvoiceId"] == "1001" && l["iRefType"] == "1");
            Assert.Equal(new[] { "17", "97", "Double" }, new[] { Room["iDeptId"], Room["iParentDeptId"], Room["sItemId"] });
            // The room line of invoice 1001 totals 1170 at VAT 17, and 1170 / 1.17 gives 1000 net
            // and 170 VAT.
            Assert.Equal(new[] { 1000m, 170m }, new[] { c(Room["cSumHayav"]), c(Room["cSumVat"]) });
            Dictionary<string, string> Spa = lstLines.Single(l => l["iInvoiceId"] == "1001" && l["iRefType"] == "2");
            Assert.Equal(new[] { "Spa", "5", "Massage" }, new[] { Spa["sDept"], Spa["iDeptId"], Spa["sItemId"] });
            // The massage line's 351 / 1.17 gives 300.
            Assert.Equal(300m, c(Spa["cSumHayav"]));
            Dictionary<string, string> Credit = lstLines.Single(l => l["iInvoiceId"] == "2001");
            Assert.Equal("Double", Credit["sItemId"]);
            // Invoice 2001 has type 3, and its room line of 585 is expected back negated: 585 /
            // 1.17 gives 500, with VAT 85, and the quantity becomes -1.
            Assert.Equal(new[] { -500m, -85m, -1m }, new[] { c(Credit["cSumHayav"]), c(Credit["cSumVat"]), c(Credit["iQty"]) });
        }

        [Fact]
        public void LinesByDepartmentSumTheLinesOfEachDepartment()
        {
            Hotel(32);
            // The first field of each line becomes the key, and the remaining fields go through
            // the string overload of c.
            Dictionary<string, decimal[]> dicDepts = Revenue(32, "method=Lines_GBDept").Trim().Split('\n')
                .Select(s => s.Trim().Split('\t')).ToDictionary(a => a[0], a => a.Skip(1).Select(c).ToArray());
            // The keys are compared as an ordered sequence, so this relies on the dictionary
            // yielding keys in the order the lines arrived.
            Assert.Equal(new[] { "32~17~1", "32~5~2", "32~4~2", "32~0~0" }, dicDepts.Keys);
            // These figures match the Lines test: room 1000 / 170 plus the credit -500 / -85 gives
            // 500 net and 85 VAT.
            Assert.Equal(new[] { 500m, 0m, 85m }, dicDepts["32~17~1"]);
            // Two dinners at 50 without VAT, converted at rate 3.5, give 350, and 17% of 350 gives
            // the 59.5 VAT.
            Assert.Equal(new[] { 350m, 0m, 59.5m }, dicDepts["32~4~2"]);
            // Parking of 50 at VAT 0 is converted at 3.5 into 175, and it lands in the middle
            // column rather than the first.
            Assert.Equal(new[] { 0m, 175m, 0m }, dicDepts["32~0~0"]);
        }

        [Fact]
        public void PriceWithoutVatInSecondCurrencyIsConvertedAndSplitByProfitCenters()
        {
            Hotel(33);
            XElement[] aRows = Rows(Revenue(33));
            Assert.Equal(6, aRows.Length);
            // Sorting by parent department puts the row for 20 (the 60% share) first and the row
            // for 21 (the 40% share) second.
            XElement[] aDinner = aRows.Where(e => (string)e.Element("sItemId") == "Dinner").OrderBy(e => (int)e.Element("iParentDeptId")).ToArray();
            Assert.Equal(new[] { "20", "21" }, aDinner.Select(e => (string)e.Element("iParentDeptId")));
            // 60% of the converted 350 gives 210, and VAT of 17% on that gives 35.7. The quantity
            // 2 is split too, giving 1.2.
            Assert.Equal(new[] { 210m, 35.7m, 1.2m }, new[] { c(aDinner[0], "cSumHayav"), c(aDinner[0], "cSumVat"), c(aDinner[0], "iQty") });
            // The 40% share gives 140, 23.8 and a quantity of 0.8.
            Assert.Equal(new[] { 140m, 23.8m, 0.8m }, new[] { c(aDinner[1], "cSumHayav"), c(aDinner[1], "cSumVat"), c(aDinner[1], "iQty") });
            XElement Parking = aRows.Single(e => (string)e.Element("sItemId") == "Parking");
            Assert.Equal(new[] { 175m, 0m, 0m }, new[] { c(Parking, "cSumPatur"), c(Parking, "cSumHayav"), c(Parking, "cSumVat") });
        }

        [Fact]
        public void CouponsMinibarAndFreeExtrasComeByTheSwitch()
        {
            Hotel(34);
            // Runs the report with the given coupon switch and sales segment on, and keeps only
            // rows whose iRealRefType is 10 or more, sorted by that type.
            Func<string, XElement[]> Second = s => Rows(Revenue(34, "eIncludeCouponsAndMimushim=" + s, "bIncSalesSegment=True"))
                .Where(e => (int)e.Element("iRealRefType") >= 10).OrderBy(e => (int)e.Element("iRealRefType")).ToArray();
            Assert.Empty(Second("None"));
            XElement[] aCoupons = Second("IncCoupons");
            Assert.Equal(new[] { "10", "13" }, aCoupons.Select(e => (string)e.Element("iRealRefType")));
            // The coupon line has an amount of 0 but a unit price of 234, and 234 / 1.17 gives 200
            // net and 34 VAT. The sales segment 4 comes from order 100.
            Assert.Equal(new[] { 200m, 34m, 4m }, new[] { c(aCoupons[0], "cSumHayav"), c(aCoupons[0], "cSumVat"), c(aCoupons[0], "iSalesSegment") });
            // The cola line's 23.4 / 1.17 gives 20 net and 3.4 VAT, with a quantity of 2.
            Assert.Equal(new[] { 20m, 3.4m, 2m }, new[] { c(aCoupons[1], "cSumHayav"), c(aCoupons[1], "cSumVat"), c(aCoupons[1], "iQty") });
            XElement Free = Second("IncMimushim").Single();
            // The free massage line has an amount of 0, but its unit price of 100 is expected as
            // the sum, with 17 VAT on top.
            Assert.Equal(new[] { 11m, 100m, 17m }, new[] { c(Free, "iRealRefType"), c(Free, "cSumHayav"), c(Free, "cSumVat") });
            // All combines the two coupon rows and the free-extra row.
            Assert.Equal(3, Second("All").Length);
        }

        [Fact]
        public void CompareAddsThePreviousPeriodByParentDepartment()
        {
            Hotel(35);
            XElement[] aRows = Rows(_Db.Run("revenue-compare", "iInvoiceItemId=35", "dtStart=2026-03-01", "dtEnd=2026-04-01", "dtPrevStart=2026-02-01", "dtPrevEnd=2026-03-01"));
            // A first-period room row also exists, which is why First rather than Single is used
            // to pick the row for parent department 97.
            Assert.Equal(7, aRows.Length);
            XElement Room = aRows.First(e => (string)e.Element("iParentDeptId") == "97");
            // The February room lines are 2340 and 1170, and 3510 / 1.17 gives 3000 net, 510 VAT
            // and a quantity of 2 + 1.
            Assert.Equal(new[] { 1000m, 3000m, 510m, 3m }, new[] { c(Room, "cSumHayav"), c(Room, "cSumHayav_Prev"), c(Room, "cSumVat_Prev"), c(Room, "iQty_Prev") });
            XElement Lunch = aRows.Single(e => (string)e.Element("iParentDeptId") == "2");
            // The February lunch lines of 117 and 234 make 351, which is 300 net, with a quantity
            // of 1 + 2. Nothing is expected for the current period.
            Assert.Equal(new[] { 0m, 300m, 3m }, new[] { c(Lunch, "cSumHayav"), c(Lunch, "cSumHayav_Prev"), c(Lunch, "iQty_Prev") });
            Assert.Equal(100m, c(aRows.Single(e => (string)e.Element("iParentDeptId") == "5"), "cSumHayav_Prev"));
        }
    }
}
