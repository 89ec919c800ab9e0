/*
 * Drives the paid-marks, paid, room-status and reception-status commands against rows seeded per
 * test under a distinct iItemId, and compares their printed text, JSON or XML with the expected
 * values. Stay dates are built relative to today by sDay, because the check-in and check-out rules
 * compare against the current date. Seeded invoice lines point back at reservation lines with
 * iRefType 1 and at added extras with iRefType 2. The tests show which of these each command
 * counts as paid or clears.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using EZCommon;
using Npgsql;
using Xunit;

namespace GalvaRix.Tests
{
    public class PaidTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture _Db;

        public PaidTests(DatabaseFixture Db)
        {
            _Db = Db;
        }

        /// <summary>
        /// Formats today plus iDays as a yyyy-MM-dd literal for SQL; negative values give past
        /// days.
        /// </summary>
        private static string sDay(int iDays)
        {
            return DateTime.Today.AddDays(iDays).ToString("yyyy-MM-dd");
        }

        // Order 100: room line 1 (room 101, 1000, in its stay), room line 2 (no room, 600, in 5 days), order extra 10 (200).
        private void Order(int iItemId, int iAgentId)
        {
            _Db.Sql(string.Format(@"
                INSERT INTO ""tblItems"" (""iItemId"",""iParentItemId"",""iInvoiceItemId"",""sName"") VALUES ({0},{0},{0},'Hotel {0}');
                INSERT INTO ""tblSubItems"" (""iItemId"",""iSubItemId"",""sName"",""bDorm"") VALUES ({0},1,'Double',false),({0},2,'Dorm',true);
                INSERT INTO ""tblOrders"" (""iItemId"",""iOrderId"",""iAgentId"") VALUES ({0},100,{1});
                INSERT INTO ""tblResLines"" (""iItemId"",""iReservationsLineId"",""iOrderId"",""iSubItemId"",""iRoomId"",""iResLineId"",""dtStart"",""dtEnd"",""cPrice"") VALUES
                    ({0},1,100,1,101,1,'{2}','{3}',1000),({0},2,100,1,0,2,'{4}','{5}',600);
                INSERT INTO ""tblAdds"" (""iItemId"",""iAddsLineId"",""iOrderId"",""iResLineId"",""iExtraId"",""cAdds"") VALUES ({0},10,100,99,5,200);",
                iItemId, iAgentId, sDay(-1), sDay(1), sDay(5), sDay(7)));
        }

        private void Invoice(int iItemId, int iKey, string sLines)
        {
            _Db.Sql(string.Format(@"
                INSERT INTO ""tblInvoiceHeader"" (""iItemId"",""iInvoiceInternalKey"",""iInvoiceId"",""iInvoiceType"",""iResItemId"",""iOrderId"") VALUES ({0},{1},{1},0,{0},100);
                INSERT INTO ""tblInvoiceLines"" (""iItemId"",""iInvoiceInternalKey"",""iLineId"",""iRefType"",""iRefId"",""cLineAmount"") VALUES {2};",
                iItemId, iKey, sLines.Replace("@", iItemId + "," + iKey)));
        }

        /// <summary>
        /// Runs paid-marks for order 100, using the same id for item and invoice item; extra
        /// key=value args are appended after eResPaidMark_WhatChanged.
        /// </summary>
        private string PaidMarks(int iItemId, string sWhatChanged, params string[] args)
        {
            return _Db.Run(new[] { "paid-marks", "iInvoiceItemId=" + iItemId, "iItemId=" + iItemId, "iOrderId=100", "eResPaidMark_WhatChanged=" + sWhatChanged }.Concat(args).ToArray());
        }

        private static string sMarks(bool bOrder, bool bRoom1, bool bRoom2, bool bExtra)
        {
            return string.Format("True\norder\tiOrderId=100\tbPaid={0}\nroom\tiLineId=1\tiResLineId=1\tbPaid={1}\nroom\tiLineId=2\tiResLineId=2\tbPaid={2}\n" +
                "extra\tiLineId=10\tiResLineId=99\tbPaid={3}\n", bOrder, bRoom1, bRoom2, bExtra);
        }

        /// <summary>
        /// Reads the stored reservation line back through BCDBInterface. Rows[0] throws if the line
        /// is missing, and the callers' (short) casts need the columns to come back as Int16.
        /// </summary>
        private DataRow ResLine(int iItemId, int iLineId)
        {
            return new BCDBInterface(_Db.sConnectionString).dsResLine((short)iItemId, iLineId).Tables[0].Rows[0];
        }

        [Fact]
        public void PaidMarksFollowTheInvoicesOfTheOrder()
        {
            Order(1, 0);
            Invoice(1, 1, "(@,1,1,1,1000)");
            Assert.Equal(sMarks(false, true, false, false), PaidMarks(1, "InvoiceCreated"));
            Invoice(1, 2, "(@,1,1,2,600),(@,2,2,10,200)");
            Assert.Equal(sMarks(true, true, true, true), PaidMarks(1, "InvoiceCreated"));
        }

        [Fact]
        public void PaidGivesDocumentsAmountToPayAndInvoicedPerLine()
        {
            Order(2, 0);
            Invoice(2, 1, "(@,1,1,1,1000)");
            _Db.Sql(@"INSERT INTO ""tblInvoiceTender"" (""iItemId"",""iInvoiceInternalKey"",""iLineId"",""iTenderId"",""cAmount"") VALUES (2,1,1,1,400)");
            // paid prints several tables one after another, so the text is wrapped in a root
            // element before parsing. The tables come in this order: documents, amount to pay,
            // then invoiced per line.
            XElement[] aTables = XElement.Parse("<r>" + _Db.Run("paid", "iInvoiceItemId=2", "iItemId=2", "iOrderId=100") + "</r>").Elements().ToArray();
            XElement Document = aTables[0].Elements().Single();
            Assert.Equal(new[] { "1000", "400" }, new[] { c(Document, "cAmount"), c(Document, "cReceived") });
            XElement ToPay = aTables[1].Elements().Single();
            // cRooms (1000 + 600) and cAdds (200) give a cTotal of 1800. cPaid is the 400
            // tendered, not the 1000 invoiced, so cToPay is 1800 - 400 = 1400.
            Assert.Equal(new[] { "1600", "200", "1800", "400", "1400" }, new[] { "cRooms", "cAdds", "cTotal", "cPaid", "cToPay" }.Select(s => c(ToPay, s)));
            Assert.Equal(new[] { "1 1 1000 1000", "1 2 600 0", "2 10 200 0" },
                aTables[2].Elements().Select(L => string.Join(" ", (string)L.Element("iRefType"), (string)L.Element("iRefId"), c(L, "cNeed"), c(L, "cInvoiced"))));
        }

        /// <summary>
        /// Parses the column with the invariant culture and prints it with at most two decimals, so
        /// 1000.0000 and 1000 both compare as "1000".
        /// </summary>
        private static string c(XElement Row, string sColumn)
        {
            return decimal.Parse((string)Row.Element(sColumn), CultureInfo.InvariantCulture).ToString("0.##", CultureInfo.InvariantCulture);
        }

        [Fact]
        public void ReceiptsOnlyModeMarksWhatTheTendersPaid()
        {
            Order(3, 0);
            _Db.Sql(@"INSERT INTO ""tblParams"" (""iItemId"",""sKey"",""sValue"") VALUES (3,'bRecieptsOnly','True')");
            Invoice(3, 1, "(@,1,1,1,1000)");
            Invoice(3, 2, "(@,1,1,2,600),(@,2,2,10,200)");
            _Db.Sql(@"INSERT INTO ""tblInvoiceTender"" (""iItemId"",""iInvoiceInternalKey"",""iLineId"",""iTenderId"",""cAmount"") VALUES (3,1,1,1,1000)");
            Assert.Equal(sMarks(false, true, false, false), PaidMarks(3, "General"));
            // The 800 tendered on the second invoice covers its 600 + 200, so everything is then
            // marked.
            _Db.Sql(@"INSERT INTO ""tblInvoiceTender"" (""iItemId"",""iInvoiceInternalKey"",""iLineId"",""iTenderId"",""cAmount"") VALUES (3,2,1,3,800)");
            Assert.Equal(sMarks(true, true, true, true), PaidMarks(3, "General"));
        }

        [Fact]
        public void NetAgentShareIsLeftOutOfWhatIsNeeded()
        {
            Order(4, 7);
            // Agent type 1 with cAgent 10 leaves 10% out of what each line needs. Invoice amounts
            // of 900, 540 and 180 therefore cover 1000, 600 and 200 in full.
            _Db.Sql(@"INSERT INTO ""tblAgents"" (""iItemId"",""iAgentId"",""iAgentType"",""cAgent"") VALUES (4,7,1,10)");
            Invoice(4, 1, "(@,1,1,1,900),(@,2,1,2,540),(@,3,2,10,180)");
            Assert.Equal(sMarks(true, true, true, true), PaidMarks(4, "ResChanged"));
            // With agent type 0 the full amounts are needed again, so the same invoices leave
            // every line and the order short.
            _Db.Sql(@"UPDATE ""tblAgents"" SET ""iAgentType"" = 0 WHERE ""iItemId"" = 4");
            Assert.Equal(sMarks(false, false, false, false), PaidMarks(4, "ResChanged"));
        }

        [Fact]
        public void ChangesClearTheMarksOfTheRoomTheOrderExtrasOrTheWholeOrder()
        {
            Order(5, 0);
            _Db.Sql(@"INSERT INTO ""tblAdds"" (""iItemId"",""iAddsLineId"",""iOrderId"",""iResLineId"",""iReservationsLineId"",""cAdds"",""bPaid"") VALUES (5,11,100,1,1,50,true);
                UPDATE ""tblOrders"" SET ""bPaid"" = true WHERE ""iItemId"" = 5; UPDATE ""tblResLines"" SET ""bPaid"" = true WHERE ""iItemId"" = 5;
                UPDATE ""tblAdds"" SET ""bPaid"" = true WHERE ""iItemId"" = 5;");
            Assert.Equal("True\norder\tiOrderId=100\tbPaid=False\nroom\tiLineId=1\tiResLineId=1\tbPaid=False\nroom\tiLineId=2\tiResLineId=2\tbPaid=True\n" +
                "extra\tiLineId=10\tiResLineId=99\tbPaid=True\nextra\tiLineId=11\tiResLineId=1\tbPaid=False\n", PaidMarks(5, "DebitRoom", "iReservationsLineId=1"));
            // ResExtrasAdded clears the order extra 10 and leaves room 2 marked;
            // Before_Res_Changed then clears room 2 as well.
            string sMarksAfter = PaidMarks(5, "ResExtrasAdded");
            Assert.Contains("extra\tiLineId=10\tiResLineId=99\tbPaid=False\n", sMarksAfter);
            Assert.Contains("room\tiLineId=2\tiResLineId=2\tbPaid=True\n", sMarksAfter);
            Assert.Contains("room\tiLineId=2\tiResLineId=2\tbPaid=False\n", PaidMarks(5, "Before_Res_Changed"));
        }

        [Fact]
        public void RoomStatusChecksALineInWithAHistoryRow()
        {
            Order(6, 0);
            // A successful change answers with iErr 0, no message and bStatus true. It stores the
            // status and the updater and writes one history row.
            Assert.Equal("{\"iErr\":0,\"sErrMsg\":null,\"bStatus\":true}\n",
                _Db.Run("room-status", "iItemId=6", "iReservationLineId=1", "iRoomStatus=1", "bHistory=true", "iUpdateBy=3"));
            Assert.Equal(1, (short)ResLine(6, 1)["iRoomStatus"]);
            Assert.Equal(3, (short)ResLine(6, 1)["iUpdateBy"]);
            using (NpgsqlConnection Connection = new NpgsqlConnection(_Db.sConnectionString))
            {
                Connection.Open();
                // concat_ws joins the history columns so a single scalar checks item, line, status
                // and updater at once.
                Assert.Equal("6 1 1 3", Convert.ToString(new NpgsqlCommand(@"SELECT concat_ws(' ', ""iItemId"", ""iReservationsLineId"", ""iRoomStatus"", ""iUpdateBy"") FROM ""tblRoomStatusHistory""",
                    Connection).ExecuteScalar()));
            }
        }

        [Fact]
        public void RoomStatusRefusesCheckInWithoutRoomOrBeforeTheStartAndCheckOutBeforeTheEnd()
        {
            Order(7, 0);
            Assert.Equal("{\"iErr\":1,\"sErrMsg\":\"NoRoomId\",\"bStatus\":false}\n", _Db.Run("room-status", "iItemId=7", "iReservationLineId=2", "iRoomStatus=1"));
            _Db.Sql(@"UPDATE ""tblResLines"" SET ""iSubItemId"" = 2 WHERE ""iItemId"" = 7 AND ""iReservationsLineId"" = 2");
            Assert.Equal("{\"iErr\":2,\"sErrMsg\":\"Not_CheckIn_FutureDate\",\"bStatus\":false}\n", _Db.Run("room-status", "iItemId=7", "iReservationLineId=2", "iRoomStatus=1"));
            Assert.Equal("{\"iErr\":3,\"sErrMsg\":\"Not_CheckOut_FutureDate\",\"bStatus\":false}\n", _Db.Run("room-status", "iItemId=7", "iReservationLineId=1", "iRoomStatus=2"));
            Assert.Equal(0, (short)ResLine(7, 1)["iRoomStatus"]);
            Assert.Equal(0, (short)ResLine(7, 2)["iRoomStatus"]);
        }

        [Fact]
        public void ReceptionStatusMarksTheGuestInTheRoom()
        {
            Order(8, 0);
            // reception-status prints True on its own line before the XML data set, so that prefix
            // is cut off before parsing.
            XElement[] aRows = XElement.Parse(_Db.Run("reception-status", "iItemId=8", "iReservationsLineId=1", "eRoomReceptionStatus=RecIn_Customer_Smoke")
                .Substring("True\n".Length)).Elements().ToArray();
            Assert.Equal("101 4 1", string.Join(" ", aRows.Select(R => (string)R.Element("iRoomId") + " " + (string)R.Element("iLastAction") + " " + (string)R.Element("iReservationsLineId"))));
        }

        [Fact]
        public void ReceptionStatusIsRefusedOutsideTheStayAndBeforeAnEarlierLineHoldingTheRoom()
        {
            Order(9, 0);
            _Db.Sql(string.Format(@"UPDATE ""tblResLines"" SET ""iRoomId"" = 101 WHERE ""iItemId"" = 9 AND ""iReservationsLineId"" = 2;
                INSERT INTO ""tblResLines"" (""iItemId"",""iReservationsLineId"",""iOrderId"",""iSubItemId"",""iRoomId"",""dtStart"",""dtEnd"",""iLineStatus"") VALUES
                    (9,3,100,1,101,'{0}','{1}',1),(9,4,100,1,101,'{0}','{1}',0);", sDay(-3), sDay(1)));
            // True followed by an empty data set is the output when nothing is marked.
            string sNone = "True\n<NewDataSet />\n";
            Assert.Equal(sNone, _Db.Run("reception-status", "iItemId=9", "iReservationsLineId=2"));
            Assert.Equal(sNone, _Db.Run("reception-status", "iItemId=9", "iReservationsLineId=4"));
            _Db.Run("reception-status", "iItemId=9", "iReservationsLineId=3");
            Assert.Contains("<iReservationsLineId>1</iReservationsLineId>", _Db.Run("reception-status", "iItemId=9", "iReservationsLineId=1"));
            Assert.Contains("<iReservationsLineId>1</iReservationsLineId>", _Db.Run("reception-status", "iItemId=9", "iReservationsLineId=3"));
        }
    }
}
