/*
 * Tests the reservation and reservation-form commands on one seeded order. reservation prints the
 * loaded order as indented key=value lines, and reservation-form prints the XML that a booking
 * form or voucher is built from. Each test seeds the same hotel under its own iItemId and then
 * adds rows for the case at hand. Expected amounts go through N, which formats in the current
 * culture. A price of -999 marks a line that carries only text.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace GalvaRix.Tests
{
    public class ReservationsTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture _Db;

        public ReservationsTests(DatabaseFixture Db)
        {
            _Db = Db;
        }

        // Order 101, 1-3/3 (three nights): a Double (1500, bed and breakfast, 2+1, a breakfast extra split adults 2x60 / child 30)
        // and a Suite (2400 less a 240 coupon C-77), an airport shuttle for the order (200); a client with address and card
        // (number kept encoded), terms for English sorted by iSort, a Hebrew term, a bottom line and the web site.
        private void Hotel(int iItemId)
        {
            // ON CONFLICT DO NOTHING on the currency and country rows lets every test reseed them,
            // since those rows are not keyed by the test's item id.
            _Db.Sql(string.Format(@"
                INSERT INTO ""tblCurrency"" (""iCurrencyId"",""sCurrencySymbol"") VALUES (1,'$') ON CONFLICT DO NOTHING;
                INSERT INTO ""tblItems"" (""iItemId"",""iParentItemId"",""iRealParentItemId"",""iClientsItemId"",""iInvoiceItemId"",""sName"",""sName_1"",""sCityName"",""sEmailAdd"")
                    VALUES ({0},{0},{0},{0},{0},'Galva','Galva Hotel','Eilat','desk*@galva.example');
                INSERT INTO ""tblSubItems"" (""iItemId"",""iSubItemId"",""sName"",""iMaxPersons"") VALUES ({0},1,'Double',3),({0},2,'Suite',4);
                INSERT INTO ""tblRooms"" (""iItemId"",""iRoomId"",""iSubItemId"",""sRoomName"") VALUES ({0},101,1,'R101'),({0},201,2,'S201');
                INSERT INTO ""tblClients"" (""iItemId"",""iClientId"",""sFullName"",""sAddress"",""sZipCode"",""sID"",""iLang"",""iCountryId"")
                    VALUES ({0},500,'Dana Levi','Herzl 1, Haifa','3100000','012345678',1,972);
                INSERT INTO ""tblCountries"" (""iItemId"",""iCountryId"",""sDesc"") VALUES (1,972,'Israel') ON CONFLICT DO NOTHING;
                INSERT INTO ""tblOrders"" (""iItemId"",""iOrderId"",""dtStart"",""iClientId"",""iCurrency"",""sRemark"",""sCCard"") VALUES
                    ({0},101,'2026-03-01',500,1,'Late arrival','1~RF7888888888QC6R~12/28~012345678~123~True~A1');
                INSERT INTO ""tblResLines"" (""iItemId"",""iReservationsLineId"",""iOrderId"",""iSubItemId"",""iRoomId"",""dtStart"",""dtEnd"",""iAdults"",""iChilds"",
                    ""iClientId"",""iResLineId"",""iBoardBase"",""cUnitPrice"",""cDiscount"",""cPrice"",""bCoupon"") VALUES
                    ({0},1,101,1,101,'2026-03-01','2026-03-03',2,1,500,1,3,1500,0,1500,false),
                    ({0},2,101,2,201,'2026-03-01','2026-03-03',2,0,0,2,1,2400,240,2160,true);
                INSERT INTO ""tblResLinesLines"" (""iItemId"",""iReservationsLineId"",""iRecordType"",""iLineId"",""iCouponItemId"",""iCouponId"",""sCouponNo"",""sValue2"")
                    VALUES ({0},2,3,1,{0},7,'C-77','240');
                INSERT INTO ""tblCouponTypes"" (""iItemId"",""iCouponId"",""sDesc"") VALUES ({0},7,'Club card');
                INSERT INTO ""tblExtras"" (""iItemId"",""iExtraId"",""iExtraType"",""sDesc"",""iDebitType"") VALUES ({0},5,1,'Breakfast',12),({0},6,0,'Airport shuttle',15);
                INSERT INTO ""tblAdds"" (""iItemId"",""iAddsLineId"",""iOrderId"",""iResLineId"",""iReservationsLineId"",""iExtraId"",""iQty"",""iQty_Adult"",""iQty_Child"",
                    ""cUnitPrice"",""cUnitPrice_Adult"",""cUnitPrice_Child"",""cAdds"",""dtValue"",""iCurrency"") VALUES
                    ({0},10,101,1,1,5,3,2,1,50,60,30,150,'2026-03-02',1),({0},11,101,99,0,6,1,0,0,200,0,0,200,'2026-03-01',1);
                INSERT INTO ""tblAddsMealsTiming"" (""iItemId"",""iAddsLineId"",""iIndex"",""dtDate"",""iAdults"",""iChilds"") VALUES ({0},10,0,'2026-03-02',2,1);
                INSERT INTO ""tblResTerms"" (""iItemId"",""iLineId"",""ieLineType"",""iLang"",""iSort"",""sValue_0"",""sValue_1"") VALUES
                    ({0},1,0,1,2,'Cancellation','Free until 48 hours before arrival~Then one night is charged'),({0},2,0,0,1,'Bitul','Hebrew terms'),
                    ({0},3,0,1,1,'Check-in','From 15:00'),({0},4,1,1,1,'See you soon',''),({0},5,8,1,1,'www.galva.example','');", iItemId));
        }

        /// <summary>
        /// Runs reservation-form for one order and parses the whole output as XML; extra args such
        /// as iReservationLineId or eResFormType are appended.
        /// </summary>
        private XElement Form(int iItemId, int iOrderId, params string[] args)
        {
            return XElement.Parse(_Db.Run(new[] { "reservation-form", "iItemId=" + iItemId, "iOrderId=" + iOrderId }.Concat(args).ToArray()));
        }

        /// <summary>
        /// Flattens each Line to "sDesc|cPrice" so a whole section compares as one array in
        /// document order.
        /// </summary>
        private static string[] Lines(XElement Section)
        {
            return Section.Elements("Line").Select(e => (string)e.Element("sDesc") + "|" + (string)e.Element("cPrice")).ToArray();
        }

        /// <summary>
        /// Formats with N2 in the current culture, the way the form's amounts are expected to
        /// appear.
        /// </summary>
        private static string N(decimal cValue)
        {
            return cValue.ToString("N2");
        }

        [Fact]
        public void ReservationLoadsTheHeaderRoomsCouponsAndExtras()
        {
            Hotel(1);
            string[] aLines = _Db.Run("reservation", "iItemId=1", "iOrderId=101").Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("Fill=True", aLines[0]);
            Assert.Contains("iClientId=500 iAgentId=0 eResMode=Standard", aLines[1]);
            Assert.EndsWith("sDate=03/01/2026 iNights=3 iRooms=2", aLines[1]);
            // The first word of each line gives the tree. The breakfast extra is indented under
            // the Double and the coupon under the Suite, while the shuttle, tied to no room, comes
            // last at top level.
            Assert.Equal(new[] { "Room", "  Extra", "Room", "  Coupon", "Extra" }, aLines.Skip(2).Select(s => s.Split(" i")[0]));
            // Three nights, because dtEnd is the last night: 1 to 3 March inclusive.
            Assert.Contains("sName=Double iRoomId=101 dtStart=2026-03-01 dtEnd=2026-03-03 iNights=3 iAdults=2 iChilds=1", aLines[2]);
            // cPrice 150 is iQty 3 at a cUnitPrice of 50.
            Assert.EndsWith("sDesc=Breakfast dtValue=2026-03-02 iQty=3 cUnitPrice=50.00 cDiscount=0.00 cPrice=150.00 bCoupon=False", aLines[3]);
            Assert.EndsWith("cUnitPrice=2400.00 cDiscount=240.00 cPrice=2160.00 bCoupon=True iClientId=0", aLines[4]);
            Assert.EndsWith("iCouponId=7 sCouponNo=C-77 cValue=240.00", aLines[5]);
            Assert.Contains("sDesc=Airport shuttle", aLines[6]);
        }

        [Fact]
        public void BookingFormGroupsTheRoomsAndTotalsTheOrder()
        {
            Hotel(2);
            XElement Root = Form(2, 101);
            XElement Order = Root.Element("Order");
            Assert.Equal("Galva Hotel", (string)Root.Element("ItemHeader").Element("sItemName"));
            // The stored e-mail comes out with its asterisk removed; the web site comes from the
            // term with line type 8.
            Assert.Equal("desk@galva.example", (string)Root.Element("ItemHeader").Element("sEmailAdd"));
            Assert.Equal("www.galva.example", (string)Root.Element("ItemHeader").Element("sWebSite"));
            Assert.Equal("Dana Levi", (string)Order.Element("sGuestName"));
            Assert.Equal("Israel", (string)Order.Element("sCountry"));
            Assert.Contains("Herzl 1, Haifa, 3100000", Order.Element("MyClient").Elements("sDetails").Select(e => (string)e.Element("sLine")));
            // The card is stored encoded, and the form shows it only in masked form.
            Assert.Equal("**1234", (string)Order.Element("CreditCard").Element("CCNo"));
            Assert.Equal("3 nights", (string)Order.Element("sNights"));
            // Guests add up over both rooms: 2 + 2 adults and the Double's 1 child.
            Assert.Equal("4 adults 1 child", (string)Order.Element("sGuests"));
            XElement[] aRooms = Order.Elements("SubItem").ToArray();
            // The shown end date is the morning after the last night: 4 March for a stay through 3
            // March.
            Assert.Equal(new[] { "Double, 01/03/2026 - 04/03/2026|" + N(1500), "3 Nights|-999", "Adults: 2, Childs: 1|-999" }, Lines(aRooms[0]));
            Assert.Equal(N(240), (string)aRooms[1].Element("Line").Element("cDiscount"));
            Assert.Equal(new[] { "Extras to Reservation:|-999", "Airport shuttle|" + N(200) }, Lines(Order.Element("ResExtras")));
            // 3860 is 1500 + 2160 + 200: the Double, the Suite after its 240 coupon, and the
            // shuttle.
            Assert.Equal(new[] { "total - inc VAT|" + N(3860) }, Lines(Order.Element("ResTotal")));
        }

        [Fact]
        public void TermsAreChosenByLineTypeAndLanguageInSortOrder()
        {
            Hotel(3);
            // Term 6 carries iFlag_eOrderLineType 8 and term 7 carries 1; only term 7 is expected
            // on this form.
            _Db.Sql(@"INSERT INTO ""tblResTerms"" (""iItemId"",""iLineId"",""ieLineType"",""iLang"",""iSort"",""iFlag_eOrderLineType"",""sValue_0"",""sValue_1"") VALUES
                (3,6,0,1,3,8,'Quotation only','Valid 7 days'),(3,7,0,1,4,1,'Orders','Paid on arrival');");
            XElement Order = Form(3, 101).Element("Order");
            // English terms come in iSort order, so Check-in (1) precedes Cancellation (2). The
            // Hebrew term with iLang 0 and the flag-8 term are left out.
            Assert.Equal(new[] { "Check-in", "Cancellation", "Orders" }, Order.Elements("ResTerms").Select(e => (string)e.Element("sTermHeader")));
            // sValue_1 is split on '~' into one sTermLines entry per part.
            Assert.Equal(new[] { "Free until 48 hours before arrival", "Then one night is charged" },
                Order.Elements("ResTerms").ElementAt(1).Elements("sTermLines").Select(e => (string)e.Element("sLine")));
            // The bottom line comes from the term with line type 1.
            Assert.Equal("See you soon", (string)Order.Element("BottomLine").Element("sBottomLine"));
        }

        [Fact]
        public void OneRoomVoucherShowsThatRoomWithItsCouponAndTotal()
        {
            Hotel(4);
            XElement Root = Form(4, 101, "iReservationLineId=2", "eResFormType=Voucher");
            Assert.Equal("1", (string)Root.Element("bOneRoomOnly"));
            XElement Room = Root.Element("Order").Elements("SubItem").Single();
            // The coupon line shows its type, number and value with the currency symbol, and the
            // word Coupon in place of a price. The Suite's 2160 is already net of the coupon.
            Assert.Equal(new[] { "Suite - S201, 01/03/2026 - 04/03/2026|" + N(2160), "+ Coupon: Club card (C-77), Value: 240.00$|Coupon",
                "3 Nights|-999", "Adults: 2|-999", "total|" + N(2160) }, Lines(Room));
            Assert.Null(Root.Element("Order").Element("ResTotal"));
        }

        [Fact]
        public void PaidViewListsEachRoomWithItsExtrasDepositAndBalance()
        {
            Hotel(5);
            _Db.Sql(@"INSERT INTO ""tblInvoiceHeader"" (""iItemId"",""iInvoiceInternalKey"",""iResItemId"",""iOrderId"",""iCurrency"") VALUES (5,1,5,101,1);
                INSERT INTO ""tblInvoiceLines"" (""iItemId"",""iInvoiceInternalKey"",""iLineId"",""iRefType"",""iRefId"",""cLineAmount"") VALUES (5,1,1,1,1,500),(5,1,2,7,101,100);");
            XElement Order = Form(5, 101, "bShowPaid=True").Element("Order");
            XElement[] aRooms = Order.Elements("SubItem").ToArray();
            // With bShowPaid the room lists its guest and its breakfast by person: the child at 1
            // x 30 and the adults at 2 x 60 = 120. The total is 1500 + 150 = 1650, and less the
            // 500 deposit it leaves 1150.
            Assert.Equal(new[] { "Double - R101, 01/03/2026 - 04/03/2026|" + N(1500), "3 Nights|-999", "Adults: 2, Childs: 1|-999", "Dana Levi|-999",
                "Breakfast|" + N(30), "|" + N(120), "total|" + N(1650), "Deposit|" + N(500), "Balance|" + N(1150) }, Lines(aRooms[0]));
            // The adults' breakfast line is dated 2 March, the date both its add line and its meal
            // timing row hold.
            Assert.Equal("02/03/2026", (string)aRooms[0].Elements("Line").ElementAt(5).Element("sDate"));
            // The order total of 4010 is 3860 plus the 150 breakfast. The deposit sums the 500 and
            // 100 invoice lines, leaving 3410.
            Assert.Equal(new[] { "total - inc VAT|" + N(4010), "Deposit|" + N(600), "Balance|" + N(3410) }, Lines(Order.Element("ResTotal")));
            Order = Form(5, 101, "bShowPaid=True", "eResFormType=NoPrices").Element("Order");
            // NoPrices puts the text Coupon - Agent where the room's price would be.
            Assert.Equal("Double - R101, 01/03/2026 - 04/03/2026|Coupon - Agent", Lines(Order.Element("SubItem"))[0]);
        }

        [Fact]
        public void VatIsTakenOutOfPricesWithVatAndAddedToPricesWithoutAfterTheOrderDiscount()
        {
            Hotel(6);
            // With bShowVatOnResConf and a cVat of 17, order 102 is priced without VAT and has a
            // 10% discount, while order 103's prices include VAT.
            _Db.Sql(@"INSERT INTO ""tblParams"" (""iItemId"",""sKey"",""sValue"") VALUES (6,'bShowVatOnResConf','True'),(6,'cVat','17');
                INSERT INTO ""tblOrders"" (""iItemId"",""iOrderId"",""dtStart"",""iClientId"",""iCurrency"",""bPriceWithNoVat"",""cDiscount"") VALUES (6,102,'2026-04-01',500,1,true,10),(6,103,'2026-04-01',500,1,false,0);
                INSERT INTO ""tblResLines"" (""iItemId"",""iReservationsLineId"",""iOrderId"",""iSubItemId"",""dtStart"",""dtEnd"",""cUnitPrice"",""cPrice"") VALUES
                    (6,3,102,1,'2026-04-01','2026-04-02',1000,1000),(6,4,103,1,'2026-04-01','2026-04-02',1000,1000);");
            // On order 102 the discount takes 100 off 1000, the VAT is 17% of the remaining 900
            // (153), and the balance line shows the 900.
            Assert.Equal(new[] { "total - WithNoVat|" + N(1153), "Discount 10.0000%|" + N(100), "total WithNoVat|" + N(747), "vat|" + N(153),
                "Balance - WithNoVat|" + N(900) }, Lines(Form(6, 102).Element("Order").Element("ResTotal")));
            // On order 103 the 1000 already includes VAT, so 1000 / 1.17 gives 854.70 net and
            // 145.30 VAT.
            Assert.Equal(new[] { "total|" + N(854.70m), "vat|" + N(145.30m), "total - inc VAT|" + N(1000) }, Lines(Form(6, 103).Element("Order").Element("ResTotal")));
        }

        [Fact]
        public void ExtraLoadedOnTheRoomGoesIntoItsPriceAndNightPricesAreListed()
        {
            Hotel(7);
            _Db.Sql(@"INSERT INTO ""tblOrders"" (""iItemId"",""iOrderId"",""dtStart"",""iClientId"",""iCurrency"") VALUES (7,103,'2026-05-01',500,1);
                INSERT INTO ""tblResLines"" (""iItemId"",""iReservationsLineId"",""iOrderId"",""iSubItemId"",""iRoomId"",""dtStart"",""dtEnd"",""cUnitPrice"",""cPrice"")
                    VALUES (7,4,103,1,101,'2026-05-01','2026-05-02',800,800);
                INSERT INTO ""tblExtras"" (""iItemId"",""iExtraId"",""sDesc"",""iFlag"") VALUES (7,7,'Parking',2);
                INSERT INTO ""tblAdds"" (""iItemId"",""iAddsLineId"",""iOrderId"",""iResLineId"",""iReservationsLineId"",""iExtraId"",""iQty"",""cUnitPrice"",""cAdds"",""dtValue"",""iCurrency"")
                    VALUES (7,20,103,1,4,7,1,100,100,'2026-05-01',1);
                INSERT INTO ""tblResNightPrice"" (""iItemId"",""iReservationsLineId"",""iNightIndex"",""iAdults"",""cPrice"",""sChnlRate"") VALUES (7,4,0,2,380,'BAR'),(7,4,1,2,420,'BAR');");
            XElement Room = Form(7, 103, "iReservationLineId=4").Element("Order").Element("SubItem");
            // The Parking line has an empty price because its 100 is folded into the room line:
            // 800 + 100 = 900.
            Assert.Equal(new[] { "Double - R101, 01/05/2026 - 03/05/2026|" + N(900), "2 Nights|-999", "Adults: 2|-999", "Parking|", "total|" + N(900) }, Lines(Room));
            Assert.Equal(new[] { "01 - 02 May|380.00 $|2|BAR", "02 - 03 May|420.00 $|2|BAR" },
                Room.Elements("Night").Select(e => e.Element("Date").Value + "|" + e.Element("Price").Value + "|" + e.Element("Adults").Value + "|" + e.Element("Rate").Value));
            // sSubTotal is the room's own 800, also the sum of its nightly 380 + 420, without the
            // parking.
            Assert.Equal("800.00 $", (string)Room.Element("sSubTotal"));
        }

        [Fact]
        public void PackageHeaderComesBeforeItsLinesWhichShowNoPrice()
        {
            Hotel(8);
            _Db.Sql(@"INSERT INTO ""tblExtras"" (""iItemId"",""iExtraId"",""sDesc"") VALUES (8,8,'Spa package'),(8,9,'Massage'),(8,10,'Sauna');
                INSERT INTO ""tblAdds"" (""iItemId"",""iAddsLineId"",""iOrderId"",""iResLineId"",""iExtraId"",""iQty"",""cUnitPrice"",""cAdds"",""dtValue"",""iCurrency"",
                    ""bIsPackageHeader"",""iPackageId"",""iPackageParentLineId"") VALUES
                    (8,21,101,99,9,1,0,0,'2026-03-02',1,false,3,22),(8,22,101,99,8,1,300,300,'2026-03-02',1,true,3,0),(8,23,101,99,10,1,0,0,'2026-03-03',1,false,3,22);");
            XElement Order = Form(8, 101).Element("Order");
            Assert.Equal(new[] { "Extras to Reservation:|-999", "Airport shuttle|" + N(200), "Spa package|" + N(300), "Massage|-999", "Sauna|-999" },
                Lines(Order.Element("ResExtras")));
            Assert.Equal("2", (string)Order.Element("ResExtras").Elements("Line").Last().Element("eFontSize"));
            // The package adds its 300 to the 3860 of the other lines, giving 4160.
            Assert.Equal(new[] { "total - inc VAT|" + N(4160) }, Lines(Order.Element("ResTotal")));
        }

        [Fact]
        public void ChartersFormListsTheMonthlyPaymentSchedule()
        {
            Hotel(9);
            // Tariff type 4 with record type 2 rows gives one payment per row. The first falls on
            // the order's start date and each later one on the first of the following month.
            _Db.Sql(@"INSERT INTO ""tblOrders"" (""iItemId"",""iOrderId"",""dtStart"",""iClientId"",""iCurrency"",""iTariffType"") VALUES (9,104,'2026-06-10',500,1,4);
                INSERT INTO ""tblResLines"" (""iItemId"",""iReservationsLineId"",""iOrderId"",""iSubItemId"",""dtStart"",""dtEnd"",""cUnitPrice"",""cPrice"")
                    VALUES (9,5,104,2,'2026-06-10','2026-09-09',9000,9000);
                INSERT INTO ""tblResLinesLines"" (""iItemId"",""iReservationsLineId"",""iRecordType"",""iLineId"",""sValue"") VALUES
                    (9,5,2,0,'3000'),(9,5,2,1,'3000'),(9,5,2,2,'3000.5');");
            // Dates use ToShortDateString and amounts use N, both in the current culture; 3000.5
            // keeps its fraction.
            Assert.Equal(new[] { new DateTime(2026, 6, 10).ToShortDateString() + " " + N(3000), new DateTime(2026, 7, 1).ToShortDateString() + " " + N(3000),
                new DateTime(2026, 8, 1).ToShortDateString() + " " + N(3000.5m) },
                Form(9, 104).Element("Order").Elements("Payment").Select(e => e.Element("sdtStart").Value + " " + e.Element("cAmount").Value));
        }

        [Fact]
        public void MonthlyRentLoadsTheRoomsPaymentsFromTheFirstOfEachMonthWithWhatAnInvoicePaid()
        {
            Hotel(10);
            // Tariff type 7; the first payment row carries invoice id 77 and the second none.
            _Db.Sql(@"INSERT INTO ""tblOrders"" (""iItemId"",""iOrderId"",""dtStart"",""iClientId"",""iCurrency"",""iTariffType"") VALUES (10,105,'2026-06-10',500,1,7);
                INSERT INTO ""tblResLines"" (""iItemId"",""iReservationsLineId"",""iOrderId"",""iSubItemId"",""dtStart"",""dtEnd"",""cUnitPrice"",""cPrice"")
                    VALUES (10,6,105,1,'2026-06-10','2026-08-09',6000,6000);
                INSERT INTO ""tblResLinesLines"" (""iItemId"",""iReservationsLineId"",""iRecordType"",""iLineId"",""sValue"",""iInvoiceId"") VALUES
                    (10,6,2,0,'3000',77),(10,6,2,1,'3000',NULL);");
            // The first payment falls on the stay's start and counts 3000 paid by the client
            // through its invoice; the second falls on 1 July and shows 0.00 paid.
            Assert.Equal(new[] { "  Payment iPaymentIndex=0 dtDate=2026-06-10 cAmount=3000.00 cPaid_ByClient=3000.00",
                "  Payment iPaymentIndex=1 dtDate=2026-07-01 cAmount=3000.00 cPaid_ByClient=0.00" },
                _Db.Run("reservation", "iItemId=10", "iOrderId=105").Split(new[] { Environment.NewLine }, StringSplitOptions.None).Where(s => s.StartsWith("  Payment")));
        }

        [Fact]
        public void RealizeCodeOfAnExtraIsPrintedWithItsQrImage()
        {
            Hotel(11);
            _Db.Sql(@"INSERT INTO ""tblParams"" (""iItemId"",""sKey"",""sValue"") VALUES (11,'bDisplay_RealizeCode','True');
                UPDATE ""tblAdds"" SET ""dtCreated"" = '2026-01-01 10:00:07' WHERE ""iItemId"" = 11 AND ""iAddsLineId"" = 11;");
            XElement Line = Form(11, 101).Element("Order").Element("ResExtras").Elements("Line").Last();
            // The expected code is built by EzEncryptor.SoftlyEncryptDigits, so the test holds no
            // encoded literal.
            Assert.Equal("07" + new EzEncryptor().SoftlyEncryptDigits("10711", 7), (string)Line.Element("sDesc"));
            Assert.Equal("1", (string)Line.Element("bPic"));
            // The image is checked only by its first four bytes, the PNG file signature.
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, Convert.FromBase64String((string)Line.Element("sImage")).Take(4));
        }

        [Fact]
        public void AnOrderThatIsNotStoredDoesNotLoad()
        {
            Hotel(12);
            // Order 999 was never seeded, so reservation reports Fill=False and nothing more is
            // asserted.
            Assert.StartsWith("Fill=False", _Db.Run("reservation", "iItemId=12", "iOrderId=999"));
        }
    }
}
