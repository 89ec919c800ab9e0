/*
 * Tests the export command, which writes an invoice item's invoices, receipts and bank deposits
 * for a period in the file format of the chosen bookkeeping program. Period seeds one item's
 * parameters, clients, extras, barcodes, invoice headers, lines, tenders and one deposit, and each
 * test uses its own item id because the fixture database is shared. Export runs the command into a
 * per-item folder under a temporary directory and returns the printed file paths. Lines asks for
 * the rows on standard output instead. The asserts read fixed-width or pipe-separated columns of
 * the output, and Dispose removes the directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using EZCommon;
using GalvaRix.HashExport;
using Xunit;

namespace GalvaRix.Tests
{
    public class ExportTests : IClassFixture<DatabaseFixture>, IDisposable
    {
        private readonly DatabaseFixture _Db;
        /// <summary>
        /// A new folder name for each test class instance; the Guid keeps instances and runs apart.
        /// </summary>
        private readonly string _sDir = Path.Combine(Path.GetTempPath(), "galvarix_export_" + Guid.NewGuid().ToString("N"));

        public ExportTests(DatabaseFixture Db)
        {
            _Db = Db;
            // Registers the code-page encodings that .NET Core does not provide by default, so the
            // Encoding.GetEncoding calls for ISO-8859-8-I and DOS-862 below can succeed.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public void Dispose()
        {
            if (Directory.Exists(_sDir))
            {
                Directory.Delete(_sDir, true);
            }
        }

        // Invoice 5001 (client 7): a room 1170 and a spa package 468 (massage 300 + dinner 100 of cAdds);
        // invoice 5002 for the no-VAT company 8 (hash client 60008): dinner 500; receipt 7001: cash 438
        // and a visa card 1200 in 3 payments of 400; deposit 1 takes the cash to the bank.
        private void Period(int iItemId, string sParams)
        {
            // sParams is appended right after the last params tuple, so callers pass extra tuples
            // that start with a comma, or an empty string. Barcode type 1 key 1 gives the room
            // account 4010 and type 2 key 2 gives the massage account 4020; dinner, extra 3, has
            // no barcode row and is expected on the 4000 income param.
            _Db.Sql(string.Format(@"
                INSERT INTO ""tblItems"" (""iItemId"",""iParentItemId"",""iInvoiceItemId"",""sName"") VALUES ({0},{0},{0},'Hotel');
                INSERT INTO ""tblParams"" (""iItemId"",""sKey"",""sValue"") VALUES
                    ({0},'HashAcc_0','1001'),({0},'HashAcc_1','1002'),({0},'HashAcc_2','2200'),({0},'sAccIncome_MustVat','4000'),({0},'sAccIncome_NoNeedVat','4100'),
                    ({0},'KupaAcc_1_0','3100'),({0},'KupaAcc_3_2_0','3320'),({0},'BankAcc_0_0','3900'),({0},'bExportBankDeposits','True'),
                    ({0},'bReverseHeb','False'),({0},'sHash_sCompanyCode','05'){1};
                INSERT INTO ""tblClients"" (""iItemId"",""iClientId"",""sFullName"",""sID"",""sTel1"",""sHashClientId"",""bNoVat"") VALUES
                    ({0},7,'Dan Cohen','012345678','03-5551234','',false),({0},8,'Acme Tours','51-1234567','03-5559999','60008',true);
                INSERT INTO ""tblExtras"" (""iItemId"",""iExtraId"",""sDesc"",""iPackageId"") VALUES ({0},1,'Spa package',1),({0},2,'Massage',0),({0},3,'Dinner',0);
                INSERT INTO ""tblBarcodes"" (""iItemId"",""iItemType"",""iItemInternalKey"",""sBarcode"",""sBarcode2"",""sProfitCenter"") VALUES
                    ({0},1,1,'4010','4110','PC10'),({0},2,2,'4020','4120','PC20');
                INSERT INTO ""tblAdds"" (""iItemId"",""iAddsLineId"",""iOrderId"",""iExtraId"",""iQty"",""cAdds"",""bIsPackageHeader"",""iPackageParentLineId"") VALUES
                    ({0},10,100,1,1,400,true,0),({0},11,100,2,1,300,false,10),({0},12,100,3,1,100,false,10);
                INSERT INTO ""tblInvoiceHeader"" (""iItemId"",""iInvoiceInternalKey"",""iInvoiceId"",""iInvoiceType"",""iResItemId"",""iOrderId"",""iClientId"",""bClientNoVat"",""cAmount"",""cVat"",""dtValue"",""dtCreated"") VALUES
                    ({0},1,5001,0,{0},100,7,false,1638,238,'2026-03-05','2026-03-05'),({0},2,5002,0,{0},0,8,true,500,0,'2026-03-06','2026-03-06'),
                    ({0},3,7001,1,{0},100,7,false,1638,0,'2026-03-07','2026-03-07');
                INSERT INTO ""tblInvoiceLines"" (""iItemId"",""iInvoiceInternalKey"",""iLineId"",""iRefType"",""iRefId"",""iItemInternalKey"",""sLineDesc"",""iQty"",""cUnitPrice"",""cAmount"",""cVat"",""cLineAmount"",""cLineAmount_NoVat"") VALUES
                    ({0},1,1,1,0,1,'Room',2,585,1170,17,1170,1000),({0},1,2,2,10,1,'Spa package',1,468,468,17,468,400),({0},2,1,2,0,3,'Dinner',1,500,500,0,500,500);
                INSERT INTO ""tblInvoiceTender"" (""iItemId"",""iInvoiceInternalKey"",""iLineId"",""iTenderId"",""sDetails"",""cAmount"",""cLineAmount"",""dtValue"") VALUES
                    ({0},3,1,1,'',438,438,'2026-03-07'),({0},3,2,3,'2;;3;400;400;4580123412341234',1200,1200,'2026-03-07');
                INSERT INTO ""tblDeposits"" (""iItemId"",""iDepositId"",""dtDate"") VALUES ({0},1,'2026-03-10');
                INSERT INTO ""tblDepositsLines"" (""iItemId"",""iDepositId"",""iLineId"",""iInvoiceTenderLineId"") VALUES ({0},1,1,1);", iItemId, sParams));
        }

        private string[] Export(int iItemId, string sProgram, params string[] args)
        {
            // Puts the item, the program and the output folder first; when a test passes no
            // arguments, a one-month period that covers every seeded row is used.
            string sOut = _Db.Run(new[] { "export", "iInvoiceItemId=" + iItemId, "eBookKeeperSoftware=" + sProgram, "sDirPath=" + Path.Combine(_sDir, iItemId.ToString()) }
                .Concat(args.Length > 0 ? args : new[] { "dtStart=2026-03-01", "dtEnd=2026-03-31" }).ToArray());
            // The command prints one path per written file; each line is trimmed so it compares
            // equal to File_.
            return sOut.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(sPath => sPath.Trim()).ToArray();
        }

        private string[] Lines(int iItemId, string sProgram, params string[] args)
        {
            // lines=true makes the command print the export rows instead of writing files, so no
            // sDirPath is passed. Only the trailing '\r' is removed, because leading and trailing
            // spaces belong to the fixed-width fields.
            return _Db.Run(new[] { "export", "iInvoiceItemId=" + iItemId, "eBookKeeperSoftware=" + sProgram, "lines=true" }
                .Concat(args.Length > 0 ? args : new[] { "dtStart=2026-03-01", "dtEnd=2026-03-31" }).ToArray())
                .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(sLine => sLine.TrimEnd('\r')).ToArray();
        }

        private string File_(int iItemId, string sName)
        {
            return Path.Combine(_sDir, iItemId.ToString(), sName);
        }

        private static string Accounts(string sLine)
        {
            // Reads three fixed-width fields of a MOVEIN.DOC row: the accounts at columns 83 and
            // 99 (8 wide, trimmed) and the 9-wide amount at 115, untrimmed, e.g. "3900 3100
            // 000438.00".
            return sLine.Substring(83, 8).Trim() + " " + sLine.Substring(99, 8).Trim() + " " + sLine.Substring(115, 9);
        }

        private static decimal c(string sLine, int iStart, int iLength)
        {
            // Parses with the invariant culture so the '.' decimal point does not depend on the
            // machine's culture.
            return decimal.Parse(sLine.Substring(iStart, iLength), System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void Hashavshevet_WritesBalancedMoveInLines()
        {
            // The extra param splits card payments into one row per payment;
            // CardPaymentsStayOneLineWithoutTheParam covers the default.
            Period(1, ",(1,'bSapareateValueDate_OnCCPayments','True')");
            Assert.Equal(new[] { File_(1, "MOVEIN.CSV"), File_(1, "MOVEIN.DOC") }, Export(1, "Hahsvshevet"));
            // Checking a raw byte pins the encoding the file was written in, which reading it back
            // as text would not show.
            Assert.Equal(0xE7, File.ReadAllBytes(File_(1, "MOVEIN.DOC"))[0]);
            string[] aLines = File.ReadAllLines(File_(1, "MOVEIN.DOC"), Encoding.GetEncoding("ISO-8859-8-I"));
            // Like the DOC file, the CSV has 9 rows: three for 5001, one for 5002, four for 7001
            // and one for the deposit.
            Assert.Equal(9, File.ReadAllLines(File_(1, "MOVEIN.CSV")).Length);
            // On the first row, 1001 is the client account, 4010 the income and 2200 the VAT
            // account; the amount fields hold the gross 1170, zero, the net 1000 and the VAT 170.
            Assert.Equal("חל 000005001 PC10050326050326$   " + "Dan Cohen-Room".PadRight(50) + "1001            4010    2200    "
                + "001170.00000000.00001000.00000170.00" + "000000.00000000.00000000.00000000.00" + "05032600000100" + "00002.000", aLines[0]);
            foreach (string sLine in aLines)
            {
                Assert.Equal(210, sLine.Length);
                // Every row balances: the amounts at 115 and 124 add up to those at 133 and 142.
                // On the first row, 1170 + 0 equals 1000 + 170.
                Assert.Equal(c(sLine, 115, 9) + c(sLine, 124, 9), c(sLine, 133, 9) + c(sLine, 142, 9));
            }
            // The 468 spa package is split over its two child adds by their cAdds, 300 and 100 out
            // of 400: 468 × 300 / 400 = 351 goes to the massage's 4020, and 468 × 100 / 400 = 117
            // goes to 4000, both against VAT account 2200.
            Assert.Equal(new[] { "4020    2200    000351.00", "4000    2200    000117.00" }, aLines.Skip(1).Take(2).Select(sLine => sLine.Substring(99, 25)));
            // The no-VAT invoice's row begins with a different type prefix than the first row.
            Assert.Equal("חלפ000005002", aLines[3].Substring(0, 12));
            // On the no-VAT invoice the client account moves to column 91 as 1002 and income goes
            // to 4100 with no VAT account. The 500 fills the second and third amount fields, which
            // still balance.
            Assert.Equal("        1002    4100            000000.00000500.00000500.00000000.00", aLines[3].Substring(83, 68));
            // Receipt rows: 438 in cash on 3100 and three 400 card rows on 3320, all against
            // client 1001. The card rows' value dates step one month per payment.
            Assert.Equal(new[] { "070326 3100 1001 000438.00", "070326 3320 1001 000400.00", "070426 3320 1001 000400.00", "070526 3320 1001 000400.00" },
                aLines.Skip(4).Take(4).Select(sLine => sLine.Substring(23, 6) + " " + Accounts(sLine)));
            // Columns 3 to 11 carry deposit id 1 where other rows carry the invoice number, and
            // the row moves the 438 in cash from 3100 to bank account 3900.
            Assert.Equal("000000001", aLines[8].Substring(3, 9));
            Assert.Equal("3900 3100 000438.00", Accounts(aLines[8]));
        }

        [Fact]
        public void HashavshevetCsvKeepsHebrewDetailsInOrderWithoutReversal()
        {
            Period(15, "");
            // Gives the client a Hebrew name; the CSV's seventh comma field must keep its
            // characters in stored order, joined to the line description.
            _Db.Sql(@"UPDATE ""tblClients"" SET ""sFullName"" = 'דן כהן' WHERE ""iItemId"" = 15 AND ""iClientId"" = 7;");
            Export(15, "Hahsvshevet");
            Assert.Equal("דן כהן-Room", File.ReadAllLines(File_(15, "MOVEIN.CSV"), Encoding.GetEncoding("ISO-8859-8-I"))[0].Split(',')[6]);
        }

        [Fact]
        public void HashavshevetDos_WritesTheDosFile()
        {
            Period(2, "");
            // The DOS variant writes MOVEIN.DAT beside the CSV.
            Assert.Equal(new[] { File_(2, "MOVEIN.CSV"), File_(2, "MOVEIN.DAT") }, Export(2, "Hahsvshevet_Dos"));
            byte[] aBytes = File.ReadAllBytes(File_(2, "MOVEIN.DAT"));
            // The first two raw bytes pin the DOS code page, which reading back as text would
            // hide.
            Assert.Equal(new byte[] { 0x87, 0x8C }, aBytes.Take(2).ToArray());
            string sLine = File.ReadAllLines(File_(2, "MOVEIN.DAT"), Encoding.GetEncoding("DOS-862"))[0];
            // The same first row in a shorter layout: a 5-digit invoice number and the description
            // padded to 22, giving rows of 153 characters.
            Assert.Equal("חל 05001 PC10050326050326$ " + "Dan Cohen-Room".PadRight(22) + "1001            4010    2200    001170.00", sLine.Substring(0, 90));
            Assert.Equal(153, sLine.Length);
        }

        /// <summary>
        /// Three client-account modes, as the asserts read them. By default both clients use the
        /// HashAcc params: 1001, and 1002 in column 91 for the no-VAT company. With
        /// bExportClientsList and an offset of 20000, each client gets 20000 plus its id (20007,
        /// 20008), and both go to HESHIN.DAT. With bOpenAccForCompanies only the company gets its
        /// own account, its sHashClientId 60008, and it is the only HESHIN.DAT row.
        /// </summary>
        [Theory]
        [InlineData(3, "", "1001", "        1002", 0)]
        [InlineData(4, ",(4,'bExportClientsList','True'),(4,'HashExp_iClientId_Add','20000')", "20007", "20008   ", 2)]
        [InlineData(5, ",(5,'bOpenAccForCompanies','True')", "1001", "60008   ", 1)]
        public void Hashavshevet_ClientAccountModes(int iItemId, string sParams, string sDanAcc, string sAcmeAcc, int iClientsLines)
        {
            Period(iItemId, sParams);
            Export(iItemId, "Hahsvshevet");
            string[] aLines = File.ReadAllLines(File_(iItemId, "MOVEIN.DOC"), Encoding.GetEncoding("ISO-8859-8-I"));
            Assert.Equal(sDanAcc, aLines[0].Substring(83, 8).Trim());
            Assert.Equal(sAcmeAcc, aLines[3].Substring(83, sAcmeAcc.Length));
            // The receipt's client account, in column 99, follows the same mode as the invoice's.
            Assert.Equal(sDanAcc, aLines[4].Substring(99, 8).Trim());
            Assert.Equal(iClientsLines > 0, File.Exists(File_(iItemId, "HESHIN.DAT")));
            if (iClientsLines > 0)
            {
                string[] aClients = File.ReadAllLines(File_(iItemId, "HESHIN.DAT"));
                Assert.Equal(iClientsLines, aClients.Length);
                // The last HESHIN.DAT row is the company: its account, the name padded to 30, a
                // fixed "130", the phone padded to 20, and 12 blanks.
                Assert.Equal(sAcmeAcc + "Acme Tours".PadRight(30) + "130" + "03-5559999".PadRight(20) + "".PadRight(12), aClients.Last());
            }
        }

        [Fact]
        public void Hashavshevet_ByKeyRangeAndDepositsAfterTheLastExported()
        {
            Period(6, "");
            // Internal keys 1, 2 and 3 belong to 5001, 5002 and 7001. With these bounds the
            // expected rows come from keys 2 and 3, and deposit 1 produces no row.
            string[] aLines = Lines(6, "Hahsvshevet", "iLastHashExport_InvoiceInternalKey=2", "iMax_InvoiceInternalKey=3", "iLastDepositExport_DepositId=1");
            Assert.Equal(new[] { "000005002", "000007001", "000007001" }, aLines.Select(sLine => sLine.Substring(3, 9)));
            // Without the split param the card stays one 1200 row.
            Assert.Equal("3320 1001 001200.00", Accounts(aLines[2]));
        }

        [Fact]
        public void BosaNova_WritesEachInvoiceWithItsOwnLines()
        {
            Period(7, ",(7,'bSapareateValueDate_OnCCPayments','True')");
            // The whole period goes into one file.
            Assert.Equal(new[] { File_(7, "LRec256.txt") }, Export(7, "BosaNova"));
            string[] aLines = File.ReadAllLines(File_(7, "LRec256.txt"), Encoding.GetEncoding("ISO-8859-8-I"));
            // 11 rows: three income rows and a client row for 5001, an income row and a client row
            // for 5002, and four payment rows plus a closing client row for 7001.
            Assert.Equal(11, aLines.Length);
            Assert.Equal(" 31503990326000100100000040100000001001   005001  050326" + "Dan Cohen".PadLeft(20) + "זב1+001000.0087406+0002.00+0000.00+000000.00+000170.00",
                aLines[0].Substring(0, 130));
            // Each row is shown as its two accounts, amount, VAT and value date. Here the spa
            // package is split by net value, 300 and 100, with VAT at the line's cVat of 17: 300 ×
            // 0.17 = 51 and 100 × 0.17 = 17. The 5001 rows add up to 1000 + 170 + 300 + 51 + 100 +
            // 17 = 1638. In this format the company appears under its sHashClientId 60008 without
            // any extra param.
            Assert.Equal(new[] { "4010 1001 +001000.00 +000170.00 050326", "4020 1001 +000300.00 +000051.00 050326", "4000 1001 +000100.00 +000017.00 050326",
                "1001 4000 +001638.00 +000000.00 050326", "4100 60008 +000500.00 +000000.00 060326", "60008 4100 +000500.00 +000000.00 060326",
                "3100 1001 +000438.00 +000000.00 070326", "3320 1001 +000400.00 +000000.00 070326", "3320 1001 +000400.00 +000000.00 070426",
                "3320 1001 +000400.00 +000000.00 070526", "1001 3100 +001638.00 +000000.00 070326" },
                aLines.Select(sLine => string.Join(" ", sLine.Substring(19, 10).TrimStart('0'), sLine.Substring(29, 10).TrimStart('0'), sLine.Substring(79, 10),
                    sLine.Substring(120, 10), sLine.Substring(137, 6))));
        }

        [Fact]
        public void Zoom_WritesVatAndClientLines()
        {
            Period(8, ",(8,'bSapareateValueDate_OnCCPayments','True')");
            Assert.Equal(new[] { File_(8, "LOADFNC") }, Export(8, "Zoom"));
            string[] aLines = File.ReadAllLines(File_(8, "LOADFNC"), Encoding.GetEncoding("ISO-8859-8-I"));
            // 12 rows: invoice 5001 adds a separate VAT row on 2200 for 238. Client rows are
            // debits (D) and income rows credits (C) on invoices, and receipts reverse that.
            Assert.Equal(12, aLines.Length);
            Assert.Equal("    5001001   5001    5001    05/03/26        05/03/26" + "4010".PadRight(16) + "1001".PadRight(32) + "PC10".PadRight(16) + "1000.00", aLines[0].Substring(0, 125));
            // Amounts are compared as printed, so their differing decimal places are part of the
            // expected output.
            Assert.Equal(new[] { "4010 1001 1000.00 C", "4020 1001 300.00 C", "4000 1001 100.00 C", "2200 1001 238.0000 C", "1001 4010 1638.0000 D", "4100 60008 500.00 C",
                "60008 4100 500.0000 D", "3100 1001 438.00 D", "3320 1001 400 D", "3320 1001 400 D", "3320 1001 400 D", "1001 3100 1638.0000 C" },
                aLines.Select(sLine => string.Join(" ", sLine.Substring(54, 16).Trim(), sLine.Substring(70, 16).Trim(), sLine.Substring(118, 13).Trim(), sLine.Substring(180, 1))));
            // The three card rows carry value dates one month apart in columns 46 to 53.
            Assert.Equal(new[] { "07/03/26", "07/04/26", "07/05/26" }, aLines.Skip(8).Take(3).Select(sLine => sLine.Substring(46, 8)));
        }

        [Fact]
        public void One_WritesKaltaWithHeaderAndTotals()
        {
            Period(9, "");
            Assert.Equal(new[] { File_(9, "KALTA212.txt") }, Export(9, "One"));
            string[] aLines = File.ReadAllLines(File_(9, "KALTA212.txt"), Encoding.GetEncoding("ISO-8859-8-I"));
            // 8 rows: a header, six rows for the two invoices and a trailer; receipt 7001 does not
            // appear.
            Assert.Equal(8, aLines.Length);
            Assert.Equal("21205".PadRight(200), aLines[0]);
            Assert.Equal("21205   1 202603052026030520260305     5001         1001", aLines[1].Substring(0, 56));
            // A client row carries only the gross, e.g. 1638. Each income row carries quantity,
            // amount and VAT, e.g. the room's 2, 1170 and 170, and the spa split matches MOVEIN's
            // 351 and 117.
            Assert.Equal(new[] { "1001 1638.00", "4010 2.00 1170.00 170.00", "4020 1.00 351.00 51.00", "4000 1.00 117.00 17.00", "60008 500.00", "4100 1.00 500.00 0.00" },
                aLines.Skip(1).Take(6).Select(sLine => string.Join(" ", new[] { sLine.Substring(52, 9), sLine.Substring(107, 12), sLine.Substring(119, 12), sLine.Substring(131, 12) }
                    .Select(s => s.Trim()).Where(s => s.Length > 0))));
            // The trailer shows 2138 twice, which is 1638 + 500 from the two invoices.
            Assert.Equal("99905000000002000000004     2138.00     2138.00".PadRight(200), aLines[7]);
        }

        [Fact]
        public void NextERP_WritesInvoiceAndSplitTenderLines()
        {
            Period(10, ",(10,'bSapareateValueDate_OnCCPayments','True')");
            Assert.Equal(new[] { File_(10, "NextERP.txt") }, Export(10, "NextERP"));
            string[] aLines = File.ReadAllLines(File_(10, "NextERP.txt"));
            Assert.Equal(8, aLines.Length);
            // Fields are padded inside pipes; the first row shows the room's 1170 beside the 1638
            // total and client 1001 padded to ten digits.
            Assert.Equal("  |   ||        |        |05/03/26|       |     1|   1170.00|    1638.00|          |40|05/03/26|         | Dan Cohen|0000001001|00001|  5001|82", aLines[0]);
            // Rows 5 to 8 are receipt 7001's tenders, compared on fields 4, 5, 7, 8, 11 and 18.
            // Field 7 holds the tender id on the cash row and on the first card row only.
            Assert.Equal(new[] { "        |07/03/26|     1|    438.00|31|79", "    1234|07/03/26|     3|    400.00|33|79", "    1234|07/04/26|      |    400.00|33|79",
                "    1234|07/05/26|      |    400.00|33|79" }, aLines.Skip(4).Select(sLine => string.Join("|", sLine.Split('|').Where((s, i) => new[] { 4, 5, 7, 8, 11, 18 }.Contains(i)))));
        }

        [Fact]
        public void CardPaymentsStayOneLineWithoutTheParam()
        {
            Period(11, "");
            // Without bSapareateValueDate_OnCCPayments the card's three payments stay one 1200
            // row.
            Assert.Equal(new[] { "3100 1001 000438.00", "3320 1001 001200.00" }, Lines(11, "Hahsvshevet").Skip(4).Take(2).Select(Accounts));
        }

        [Fact]
        public void AccKupa_ByTenderCurrencyAndCardType()
        {
            // Item 12 has a base key, a currency key and a card key; item 13 has only a base key.
            _Db.Sql(@"INSERT INTO ""tblParams"" (""iItemId"",""sKey"",""sValue"") VALUES
                (12,'KupaAcc_1_0','3100'),(12,'KupaAcc_1_2','3102'),(12,'KupaAcc_3_2_0','3320'),(13,'KupaAcc_1_0','3199');");
            CAccKupa AccKupa = new CAccKupa(new BCDBInterface(_Db.sConnectionString));
            // The third and fourth arguments select the key: 1,0 reads KupaAcc_1_0 and 1,2 reads
            // KupaAcc_1_2. 1,1 has no key of its own and falls back to KupaAcc_1_0.
            Assert.Equal("3100", AccKupa.GetAccKupa(12, 0, 1, 0, 0));
            Assert.Equal("3102", AccKupa.GetAccKupa(12, 0, 1, 2, 0));
            Assert.Equal("3100", AccKupa.GetAccKupa(12, 0, 1, 1, 0));
            // For tender 3 the fifth argument picks the card key. A value of 6 resolves to
            // KupaAcc_3_2_0, and 1 finds no key and returns an empty string.
            Assert.Equal("3320", AccKupa.GetAccKupa(12, 0, 3, 0, 6));
            Assert.Equal("", AccKupa.GetAccKupa(12, 0, 3, 0, 1));
            // A nonzero second argument reads that item's params instead, so 13 yields its own
            // 3199.
            Assert.Equal("3199", AccKupa.GetAccKupa(12, 13, 1, 0, 0));
        }

        [Fact]
        public void ExportFailsWhenACardHasNoCashBoxAccount()
        {
            Period(14, "");
            // The changed card details no longer resolve to a cash-box account.
            _Db.Sql(@"UPDATE ""tblInvoiceTender"" SET ""sDetails"" = '4;;1;1200;0;4580' WHERE ""iItemId"" = 14 AND ""iLineId"" = 2;");
            StringWriter Err = new StringWriter();
            // Program.Run is called directly so the error writer can be read. It returns 1, and
            // the message names receipt 7001.
            Assert.Equal(1, Program.Run(new BCDBInterface(_Db.sConnectionString), new[] { "export", "iInvoiceItemId=14", "lines=true", "dtStart=2026-03-01", "dtEnd=2026-03-31" },
                new StringWriter(), Err));
            Assert.Contains("7001: חשבון קופה אינו מוגדר", Err.ToString());
        }
    }
}
